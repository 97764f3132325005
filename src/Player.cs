/*
 * Runs one player character: per-frame input in Update sets jump and drop flags and picks up,
 * welds, drops or rotates parts, and FixedUpdate turns nearby parts into a selection and moves the
 * Rigidbody2D. The trigger callbacks fill the nearby-part lists, and the next FixedUpdate uses
 * them and then clears them. Button flags set in Update stay set until the end of the next
 * FixedUpdate, so a press made between physics steps is not lost. Movement splits velocity into a
 * control part and a ground-carried part, both found from circle casts against the land layers.
 * Animation states are driven through callbacks registered with AnimStateMachine. Player data is
 * fetched lazily once Initialise has set an id.
 */
using UnityEngine;
using System.Collections.Generic;
using InControl;
using PowerTools;
using System;
using Object = UnityEngine.Object;

public class Player : MonoBehaviour
{
    //Enums, structs and ignorelists
    #region Enums, structs and ignorelists

    private enum ePartDir
    {
        Right,
        Left,
        Up,
        Down
    }

    /// <summary>
    /// Indexed by casting an ePartDir to int, so entries must stay in the enum's order.
    /// </summary>
    private static readonly Vector2[] PART_DIRECTION =
    {
        Vector2.right,
        Vector2.left,
        Vector2.up,
        Vector2.down
    };

    /// <summary>
    /// m_anims and m_animsHolding are indexed by SetHoldingPart with the same integers as these
    /// values, so the clip arrays follow this order.
    /// </summary>
    private enum eState
    {
        None,
        Idle,
        Run,
        Jump,
        Fall,
        Land,
    }

    /// <summary>
    /// Set on each landing from m_metalSurfaceMask.
    /// </summary>
    private enum eSurfaceType
    {
        None,
        Metal,
        Other
    }

    #endregion

    // Public vars
    #region Public vars

    [Header("Parts")] [SerializeField] private float m_partRotateSpeed = 45.0f;
    /// <summary>
    /// Index i pairs with ePartDir value i.
    /// </summary>
    [Tooltip("In order: Right, Left, Up, Down")]
    [SerializeField] private Vector2[]          m_heldPartOffsets;

    [Header("Other")]
    [SerializeField] private Transform m_visuals;
    [SerializeField] private CircleCollider2D m_bodyCollider;
    [SerializeField] private GameObject m_prefabActionIndicator;

    [Header("Movement")]
    [SerializeField] private float m_speed = 5.0f;

    [Header("Jumping")]
    [SerializeField] private float m_gravity                    = 40;
    [SerializeField] private float m_maxFallSpeed               = 120;
    [Tooltip("When jump button pressed, this vertical impulse is applied")]
    [SerializeField] private float m_jumpImpulse                = 12.67f;
    [Tooltip("While holding the button down an additional force is added to the vert movement")]
    [SerializeField] private float m_jumpHoldForce              = 20;
    [SerializeField] private float m_jumpHoldTimeMin            = 0.1f;
    [SerializeField] private float m_jumpHoldTimeMax            = 0.8f;
    [Tooltip("When jump button released, current upward speed is multiplied by this")]
    [SerializeField] private float m_jumpReleaseSpeedMultiplier = 0.8f;
    [Tooltip("When jump button released, this vertical impulse is applied")]
    [SerializeField] private float m_jumpReleaseImpulse         = -0.33f;
    [Tooltip("How fast the player loses the ground velocity when in the air")]
    [SerializeField] private float m_groundVelAirDampening      = 0.2f;
    /// <summary>
    /// Colliders on these layers make the landing surface count as Metal, anything else as Other.
    /// </summary>
    [SerializeField] private LayerMask m_metalSurfaceMask       = new LayerMask();

    [Header("Audio")] [SerializeField] private AudioCue m_soundJump;
    [SerializeField]                   private AudioCue m_soundLandMetal;

    /// <summary>
    /// Element i is given to state index i of the AnimStateMachine when the held state changes.
    /// </summary>
    [Header("Anims- in order of state enum")]
    [SerializeField] private AnimationClip[] m_anims;
    [SerializeField] private AnimationClip[] m_animsHolding;

    #endregion

    // Private vars
    #region Private vars

    [Header("Ground detection")]
    [SerializeField] private float m_groundDetectorStartOffset = 0.24f;
    [SerializeField] private float m_groundDetectorRadius = 0.24f;
    [SerializeField] private float m_groundDetectorDist   = 0.1f;
    /// <summary>
    /// Compared against m_groundStateTimer, so it measures time since the on-ground flag last
    /// changed.
    /// </summary>
    [Tooltip("How long after walking off an edge before can't jump anymore")]
    [SerializeField] private float m_jumpLateTime         = 0.1f;
    /// <summary>
    /// Converted to a cosine threshold on the hit normal's y. At 60 degrees the threshold is 0.5,
    /// so surfaces steeper than 60 degrees are not ground.
    /// </summary>
    [SerializeField] private float m_groundMinAngle       = 60;
    [SerializeField] private float m_groundMinAngleForOffset       = 60;

    /// <summary>
    /// Minus one means unassigned. GetInitialised, Update and InitPlayerData all test for it.
    /// </summary>
    private int m_playerId = -1;
    private PlayerData m_data;

    private Rigidbody2D      m_body;
    private SpriteRenderer   m_sprite;
    private AnimStateMachine m_states;

    /// <summary>
    /// Velocity last written to the body. Comparing it with the body's velocity on the next step
    /// shows what physics changed in between.
    /// </summary>
    private Vector2 m_velocity;
    /// <summary>
    /// Input- and jump-driven part of the velocity. It is rebuilt or adjusted every FixedUpdate.
    /// </summary>
    private Vector2 m_controlVelocity;
    /// <summary>
    /// Velocity taken from the surface stood on. It decays while airborne instead of being dropped.
    /// </summary>
    private Vector2 m_groundVelocity;
    private Vector2 m_groundNormal = Vector2.up;
    private Vector2 m_textNameOffset = Vector2.zero;
    private Vector2 m_spriteOffset = Vector2.zero;
    /// <summary>
    /// Position at the end of the previous UpdateMovement. It is used for the fall-distance fudge
    /// and the camera range check.
    /// </summary>
    private Vector2 m_positionPrev = Vector2.zero;

    private bool m_dropDownButtonPressed;
    private bool m_jumpButtonPressed;
    /// <summary>
    /// Set when jump is pressed in the air and turned into a jump on landing while the button is
    /// still held.
    /// </summary>
    private bool m_jumpButtonQueued;
    private bool m_onGround;
    private bool m_jumping;
    private eSurfaceType m_landSurfaceType;
    /// <summary>
    /// Seconds since m_onGround last changed. It is reset to zero on every change.
    /// </summary>
    private float m_groundStateTimer;
    private float m_jumpTimer;

    private Part m_selectedPart;
    private Part m_selectedActionable;
    private Part m_heldPart;
    private List<Part> m_nearbyParts = new List<Part>();
    private List<Part> m_nearbyActionables = new List<Part>();

    private ePartDir m_heldPartDir                       = ePartDir.Up;
    private Vector2  m_heldPartOffset                    = Vector2.zero;
    
    /// <summary>
    /// Colliders being dropped through. Ground hits on these are ignored until no ground cast
    /// touches any of them.
    /// </summary>
    private List<Collider2D> m_dropThroughColliders = new List<Collider2D>();

    // Bone links
    #region bone links

    private SpriteAnimNodes     m_nodes;

    #endregion
    #endregion
    
    // Functions
    #region Functions

    public bool        GetInitialised()               { return m_playerId != -1; }
    /// <summary>
    /// Null until Update or Start finds the data for the assigned id, and again after OnTallyStart
    /// or OnResetPlayerData.
    /// </summary>
    public PlayerData  GetData()                      { return m_data; }
    
    // Set vars
    #region Set vars

    #region Other
    
    public void SetSpawnVel(Vector2 velocity)
    {
        // Writing the ground velocity as well means the launch speed is carried and decays with
        // air dampening, instead of being overwritten by control input on the next step.
        m_body.velocity = velocity;
        m_velocity = velocity;
        m_groundVelocity = velocity;
    }
    
    /// <summary>
    /// Both the body and the transform are moved, because UpdateMovement reads transform.position
    /// at the start of the next step and writes it back.
    /// </summary>
    public void TeleportThroughPipe(Vector2 position, Vector2 velocity)
    {
        m_body.position = position;
        m_body.velocity = velocity;
        transform.position = position;
        m_velocity = velocity;
        m_groundVelocity = velocity;
    }
    
    /// <summary>
    /// Only the data is cleared. The id stays, so Update fetches the data again on the next frame.
    /// </summary>
    public void OnTallyStart()
    {
        m_data = null;
    }
    
    /// <summary>
    /// Update picks up this id on the next frame and fetches the matching PlayerData.
    /// </summary>
    public void Initialise(int playerId)
    {
        m_playerId       = playerId;
    }
    
    /// <summary>
    /// Both are cleared, so Update returns early until Initialise is called again.
    /// </summary>
    public void OnResetPlayerData()
    {
        m_data = null;
        m_playerId = -1;
    }

    #endregion

    #endregion

    #region Unity methods

    /// <summary>
    /// m_visuals must be assigned and carry a SpriteRenderer. The sprite's local position is stored
    /// because UpdateMovement places the sprite at transform plus that offset every step.
    /// </summary>
    private void Awake()
    {
        m_body          = GetComponent<Rigidbody2D>();
        m_sprite        = m_visuals.GetComponent<SpriteRenderer>();
        m_states        = GetComponent<AnimStateMachine>();
        m_nodes         = GetComponentInChildren<SpriteAnimNodes>();

        m_spriteOffset  = m_sprite.transform.localPosition;

        // The trail is drawn one sorting order below the sprite so it appears behind the
        // character.
        TrailRenderer tr = GetComponentInChildren<TrailRenderer>();
        if (tr != null)
        {
            tr.sortingOrder = m_sprite.sortingOrder - 1;
        }
    }

    /// <summary>
    /// The callbacks must be registered before the state machine can drive OnEnterState and
    /// UpdateState. The removal subscription is undone in OnDestroy.
    /// </summary>
    private void Start()
    {
        InitPlayerData();
        
        m_states.RegisterCallbacks(OnEnterState, OnExitState, UpdateState);
        
        Systems.Players.CallbackPlayerRemoved += OnPlayerUnassigned;
    }
    
    #region Input handling functions

    /// <summary>
    /// Input is only recorded here. Movement and selection changes happen in FixedUpdate.
    /// </summary>
    private void Update()
    {
        // Covers an id assigned after Start, or data cleared by OnTallyStart.
        if (m_data == null && m_playerId != -1)
        {
            InitPlayerData();
        }
        if (m_data == null)
        {
            return;
        }

        
        // Input
        #region Input handling

        // Drop down
        if (m_data.GetButtonPressed(eInputButton.DropDown) && !m_heldPart)
        {
            // The checks form one chain, so drop-down wins over jump. The DropDown button counts
            // only when nothing is held. Otherwise down on the stick (y below -0.5 and |x| below
            // 0.5) plus Jump counts as a drop instead of a jump.
            m_dropDownButtonPressed = true;
        }
        else if (m_data.GetDirection().y < -0.5f && Mathf.Abs(m_data.GetDirection().x) < 0.5f)
        {
            if (m_data.GetButtonPressed(eInputButton.Jump))
            {
                m_dropDownButtonPressed = true;
            }
        }
        else if (m_data.GetButtonPressed(eInputButton.Jump))
        {
            m_jumpButtonPressed = true;
        }

        // Overrides any drop flag set above while the game hasn't started.
        if (!Systems.Game.GetGameStarted())
        {
            m_dropDownButtonPressed = false; // default to false because don't want player falling immediately when game starts
        }

        // Part direction
        if (Systems.Game.GetGameStarted())
        {
            // Only Up or Down are chosen here, from whether the stick points below -0.5.
            m_heldPartDir = m_data.GetDirection().y < -0.5f ? ePartDir.Down : ePartDir.Up;
        }

        // Activatable
        if (Systems.Game.GetGameStarted() && m_data.GetButtonPressed(eInputButton.Activate) && m_selectedActionable != null && m_selectedActionable.GetActivateable(m_data.GetTeam()))
        {
            // After toggling, the part's new activated state picks which sound plays.
            m_selectedActionable.Activate();
            
            if (m_selectedActionable.GetActivated()) SystemAudio.Play("AudioActivate");
            else SystemAudio.Play("AudioDeactivate");
        }

        #endregion

        // Player controlling own part
        #region Player controlling own part
        if (m_heldPart == null)
        {
            // Grab an unattached part
            if (Systems.Game.GetGameStarted())
            {
                // Picking up needs a selection that UpdateSelectedPart made on an earlier physics
                // step, and the part must still accept this team.
                if (m_data.GetButtonPressed(eInputButton.Collect) && m_selectedPart != null && m_selectedPart.GetSelectable(m_data.GetTeam()))
                {
                    if (m_selectedPart.GetWelded())
                    {
                        SystemAudio.Play("AudioUnweld");
                    }
                    else
                    {
                        SystemAudio.Play("AudioCollect");
                    }
                   
                    // The selection highlight is removed before the part becomes the held one. The
                    // gap between part and player is stored at pickup.
                    m_heldPart = m_selectedPart;
                    m_selectedPart.SetSelected(false, m_playerId);
                    m_selectedPart = null;

                    m_heldPart.Collect(this);
                    m_heldPartOffset = m_heldPart.transform.position - transform.position;
                    SetHoldingPart(true);
                }
                // While nothing is held, a selected thruster can be turned in place with the
                // rotate buttons.
                if (m_selectedActionable && m_selectedActionable.GetPartType() == Part.ePartType.PTThruster )
                {
                    //Rotate thrusters
                    if (m_data.GetButton(eInputButton.RotateRight))
                    {
                        // The FixedJoint2D is removed, the part is rotated and a new joint is
                        // added to the same connected body. The joint is rebuilt at the new angle
                        // rather than holding the part at the old one.
                        FixedJoint2D joint = m_selectedActionable.GetComponent<FixedJoint2D>();
                        if (joint)
                        {
                            Rigidbody2D previousBody = joint.connectedBody;
                            Destroy(joint);
                            // m_partRotateSpeed is in degrees per second. At 45 and 60 fps each
                            // frame turns about 0.75 degrees. Right lowers z, Left raises it.
                            float new_z_rot = m_selectedActionable.transform.localEulerAngles.z - m_partRotateSpeed * Time.deltaTime;
                            m_selectedActionable.transform.localEulerAngles = m_selectedActionable.transform.localEulerAngles.WithZ(new_z_rot);
                            
                            joint = m_selectedActionable.gameObject.AddComponent<FixedJoint2D>();
                            joint.connectedBody = previousBody;
                        }
                    }
                    else if (m_data.GetButton(eInputButton.RotateLeft))
                    {
                        FixedJoint2D joint = m_selectedActionable.GetComponent<FixedJoint2D>();
                        if (joint)
                        {
                            Rigidbody2D previousBody = joint.connectedBody;
                            Destroy(joint);
                            float new_z_rot = m_selectedActionable.transform.localEulerAngles.z + m_partRotateSpeed * Time.deltaTime;
                            m_selectedActionable.transform.localEulerAngles = m_selectedActionable.transform.localEulerAngles.WithZ(new_z_rot);

                            joint = m_selectedActionable.gameObject.AddComponent<FixedJoint2D>();
                            joint.connectedBody = previousBody;
                        }
                    }
                }
            }
        }
        // Player controlling held part
        else
        {
            // Ducking places the part 0.5 units above the player's origin. Otherwise it sits past
            // animation node 0, pushed out along the hold direction.
            m_heldPart.SetPlayerDucking(m_heldPartDir == ePartDir.Down);
            
            Vector2 pos = Vector2.up * 0.5f;
            if (m_heldPartDir != ePartDir.Down)
            {
                pos = m_nodes.GetPosition(0) - transform.position;
                Vector2 dir = PART_DIRECTION[(int)m_heldPartDir];

                // A linecast runs from 100 units behind the part to its pivot along the hold
                // direction, and only hits on the part's own layer are kept.
                RaycastHit2D[] raycastHits = Physics2D.LinecastAll(m_heldPart.transform.position - ((Vector3)dir) * 100, m_heldPart.transform.position, 1 << m_heldPart.gameObject.layer);

                RaycastHit2D raycastHit = new RaycastHit2D();
                float closestRaycastHitDist = float.MaxValue;
                
                Transform root = m_heldPart.transform;
                
                // Only hits whose transform is the part or a direct child of it are kept.
                foreach (var raycastHit2D in raycastHits)
                {
                    if (raycastHit2D.collider == null || raycastHit2D.distance < closestRaycastHitDist)
                    {
                        if (raycastHit2D.transform == root || raycastHit2D.transform.parent == root)
                        {
                            closestRaycastHitDist = raycastHit.distance;
                            raycastHit = raycastHit2D;
                        }
                    }
                }
                
                // 100 minus the hit distance is how far the part's near edge lies behind its
                // pivot. For example, with an edge 0.6 below the pivot and dir up, the distance is
                // 99.4, so pos moves up 0.6 and the edge rests on the node.
                float dist = 100 - raycastHit.distance;
                pos += dir * dist;
            }
            
            // Only x and y follow the player. The part keeps its own z.
            m_heldPart.transform.position = ((Vector2)transform.position + pos).WithZ(m_heldPart.transform.position.z);

            // Collect with a weld target welds the held part. Collect with no target, or the game
            // not being started, drops it. Otherwise the rotate buttons turn it.
            if (m_data.GetButtonPressed(eInputButton.Collect) && m_selectedPart != null && Systems.Game.GetGameStarted())
            {
                m_heldPart.Weld(m_selectedPart, m_data.GetTeam());
                SetHoldingPart(false);
                
                SystemAudio.Play("AudioWeld");
            }
            else if (m_data.GetButtonPressed(eInputButton.Collect) || !Systems.Game.GetGameStarted())
            {
                // The part is dropped with the player's last velocity so it keeps the player's
                // momentum.
                m_heldPart.Drop(m_velocity);
                SetHoldingPart(false);
                
                SystemAudio.Play("AudioDrop");
            }
            else
            {
                // Rotate
                if (m_data.GetButton(eInputButton.RotateRight) && Systems.Game.GetGameStarted())
                {
                    // Same rate and direction as thruster rotation, applied straight to the held
                    // part's local angle.
                    float new_z_rot = m_heldPart.transform.localEulerAngles.z - m_partRotateSpeed * Time.deltaTime;
                    m_heldPart.transform.localEulerAngles = m_heldPart.transform.localEulerAngles.WithZ(new_z_rot);
                }
                else if (m_data.GetButton(eInputButton.RotateLeft) && Systems.Game.GetGameStarted())
                {
                    float new_z_rot = m_heldPart.transform.localEulerAngles.z + m_partRotateSpeed * Time.deltaTime;
                    m_heldPart.transform.localEulerAngles = m_heldPart.transform.localEulerAngles.WithZ(new_z_rot);
                }
            }
        }
        
        #endregion
    }

    #endregion

    /// <summary>
    /// Swaps every state's clip between the normal and holding sets by state index. Releasing also
    /// clears the held part's selection and forgets it.
    /// </summary>
    private void SetHoldingPart(bool holding)
    {
        if (holding)
        {
            for (int i = 0; i < m_animsHolding.Length; i++)
            {
                m_states.SetStateAnim(i, m_animsHolding[i]);
            }
        }
        else
        {
            for (int i = 0; i < m_animsHolding.Length; i++)
            {
                m_states.SetStateAnim(i, m_anims[i]);
            }
            if (m_heldPart != null)
            {
                m_heldPart.SetSelected(false, m_playerId);
            }
            m_heldPart = null;
        }
    }

    /// <summary>
    /// Selection runs before movement, and both use the lists filled by the trigger callbacks since
    /// the last step.
    /// </summary>
    private void FixedUpdate()
    {
        if (m_data == null)
        {
            return;
        }

        UpdateSelectedPart();
        UpdateActionablePart();
        UpdateMovement();


        if (m_data.GetMoveInput() != 0)
        {
            // Relational operators bind tighter than !=, so the sprite flips when the sign of the
            // input differs from the sign of the x scale. Zero input leaves the facing unchanged.
            if (m_data.GetMoveInput() < 0 != transform.localScale.x < 0)
            {
                transform.localScale = transform.localScale.WithX(transform.localScale.x * -1);
            }
        }
        
        // Cleared here so each press is used by exactly one physics step.
        m_jumpButtonPressed = false;
        m_dropDownButtonPressed = false;
    }
    
    /// <summary>
    /// Without a held part, the nearest collectable nearby part by squared distance is chosen. With
    /// a held part, the held part's FindWeldablePart result is chosen. Highlight calls go to the
    /// held part when there is one, else to the selected part.
    /// </summary>
    private void UpdateSelectedPart()
    {
        Part selectedPart = null;
        if (m_heldPart == null)
        {
            float closestDist = float.MaxValue;
            foreach (Part p in m_nearbyParts)
            {
                if ( p.GetCollectable(m_data.GetTeam() ) )
                {
                    if (selectedPart == null || ((Vector2)(transform.position - p.transform.position)).sqrMagnitude < closestDist)
                    {
                        closestDist = ((Vector2)(transform.position - p.transform.position)).sqrMagnitude;
                        selectedPart = p;
                    }
                }
            }
        }
        else
        {
            selectedPart = m_heldPart.FindWeldablePart(m_data.GetTeam());
        }

        // Deselects when the target changed or no longer matches the team. Selecting again happens
        // below, so an unchanged target is only re-marked.
        if (m_selectedPart != null)
        {
            if (m_selectedPart != selectedPart || !m_selectedPart.CheckTeam(m_data.GetTeam()) )
            {
                (m_heldPart ?? m_selectedPart).SetSelected(false, m_playerId);
            }
        }

        m_selectedPart = selectedPart;
        if (m_selectedPart != null)
        {
            (m_heldPart ?? m_selectedPart).SetSelected(true, m_playerId);
        }

        // The list is rebuilt by OnTriggerStay2D before the next step, so a part stays selectable
        // only while it keeps touching the trigger.
        m_nearbyParts.Clear();
    }

    /// <summary>
    /// Spawned on first need and reused afterwards. It is hidden rather than despawned until
    /// OnDestroy.
    /// </summary>
    private GameObject m_actionIndicator;
    
    /// <summary>
    /// Picks the nearest activatable part the same way UpdateSelectedPart does, and moves the
    /// shared indicator onto it.
    /// </summary>
    private void UpdateActionablePart()
    {
        Part selectedPart = null;
        float closestDist = float.MaxValue;
        foreach (Part p in m_nearbyActionables)
        {
            if ( p.GetActivateable(m_data.GetTeam() ) )
            {
                if (selectedPart == null || ((Vector2)(transform.position - p.transform.position)).sqrMagnitude < closestDist)
                {
                    closestDist = ((Vector2)(transform.position - p.transform.position)).sqrMagnitude;
                    selectedPart = p;
                }
            }
        }

        if (m_selectedActionable != null)
        {
            if (m_selectedActionable != selectedPart || !m_selectedActionable.CheckTeam(m_data.GetTeam()) )
            {
                if ( m_actionIndicator != null) m_actionIndicator.SetActive(false);
            }
        }

        m_selectedActionable = selectedPart;

        if (m_selectedActionable != null)
        {
            if (m_actionIndicator == null)
            {
                m_actionIndicator = m_prefabActionIndicator.Spawn();
                // The layer is set to 16 or 17 from the team, and the same is done for the direct
                // children below. The tint uses the color for this player's id.
                m_actionIndicator.layer = m_data.GetTeam() < 1 ? 16 : 17;
                SpriteTinter t = m_actionIndicator.GetComponentInChildren<SpriteTinter>();
                t.AddTint(Constants.Get.GetPlayerColor(m_playerId));
                for (int i = 0; i < m_actionIndicator.transform.childCount; i++)
                {
                    m_actionIndicator.transform.GetChild(i).gameObject.layer = m_data.GetTeam() == 0 ? 16 : 17;
                }
            }
            // Shown every step a target exists and placed on that part's position.
            m_actionIndicator.SetActive(true);
            m_actionIndicator.transform.position = selectedPart.transform.position;
        }

        // Like m_nearbyParts, this list is refilled by the trigger callbacks before the next step.
        m_nearbyActionables.Clear();
    }

    /// <summary>
    /// Ground state is found first, then control velocity, then the camera clamp. The sum of
    /// control and ground velocity is written to the body and the transform is set to the position
    /// that UpdateGroundState may have snapped.
    /// </summary>
    private void UpdateMovement()
    {
        Vector2 position = transform.position;

        // This is what physics took from the commanded velocity, for example a hit ceiling. If the
        // body was sent up at 8 and its y velocity is now 0, this is 8 on y, and taking it from
        // the control velocity stops the rise.
        Vector2 externalVelocity = m_velocity - m_body.velocity;

        Vector2 oldGroundVelocity = m_groundVelocity;
        UpdateGroundState(ref position);
        if (!m_onGround)
        {
            // Proportional decay. With a dampening of 0.2 and a fixed step of 0.02 s, the ground
            // velocity loses 0.4 percent per step.
            m_groundVelocity -= m_groundVelocity * m_groundVelAirDampening * Time.fixedDeltaTime;
        }
        Vector2 velGroundDif = m_groundVelocity - oldGroundVelocity;

        // The change in ground velocity is taken from the control velocity, so the summed velocity
        // doesn't jump when the carried speed changes. On ground, UpdateControlledMovement then
        // replaces the control vector.
        m_controlVelocity -= velGroundDif;
        m_controlVelocity -= externalVelocity;

        UpdateControlledMovement();

        // Env edge check
        if (m_positionPrev.x > Systems.Game.GetCamera(m_data.GetTeam()).transform.position.x + Systems.Game.GetPlayerRange(m_data.GetTeam()))
        {
            // Past the right bound (camera x plus the team's player range, tested on last step's
            // position), only rightward speed is zeroed. The left branch mirrors this, so moving
            // back inward stays possible.
            if (m_groundVelocity.x > 0)
            {
                 m_groundVelocity.x = 0;
            }
            if (m_controlVelocity.x > 0)
            {
                m_controlVelocity.x = 0;
            }
        }
        else if (m_positionPrev.x < Systems.Game.GetCamera(m_data.GetTeam()).transform.position.x - Systems.Game.GetPlayerRange(m_data.GetTeam()))
        {
            if (m_groundVelocity.x < 0)
            {
                 m_groundVelocity.x = 0;
            }
            if (m_controlVelocity.x < 0)
            {
                m_controlVelocity.x = 0;
            }
        }
        
        m_velocity = m_controlVelocity + m_groundVelocity;
        
        m_body.velocity = m_velocity;

        // The z of the transform is kept. Only the ground snap changes position here.
        transform.position = position.WithZ(transform.position.z);
        m_positionPrev = position;

        // The sprite is placed at an absolute position from the stored local offset, so a flipped
        // x scale does not mirror that offset.
        Vector3 offset = m_spriteOffset;
        m_sprite.transform.position = transform.position + offset;
    }

    /// <summary>
    /// Finds the nearest walkable hit below the player and sets m_onGround, the ground normal, the
    /// surface type and the ground velocity. It may also pull position down onto the surface.
    /// Drop-through colliders are tracked here too.
    /// </summary>
    private void UpdateGroundState(ref Vector2 position)
    {
        bool oldGround = m_onGround;
        
        // The fudge is how far the player fell since the last step. It is only used when falling
        // from the air without a jump in progress.
        Vector2 groundPointDelta = position - m_positionPrev;
        float fudge = -groundPointDelta.y;

        // With the fudge, the cast starts higher and reaches further by the fall distance. For
        // example, after falling 0.3 the cast starts at 0.54 above the origin and travels 0.4, so
        // ground crossed between steps is still found.
        if (oldGround || m_jumping || fudge < 0)
        {
            fudge = 0;
        }
        
        // Reset each step, so the previous normal is not kept when no ground is found.
        m_groundNormal = Vector3.up;
        
        m_onGround = false;

        // Grounded detection with circle cast
        RaycastHit2D[] raycastHits = Physics2D.CircleCastAll((Vector2) transform.position + new Vector2(0, m_groundDetectorStartOffset + fudge), m_groundDetectorRadius,
            Vector2.down,
            m_groundDetectorDist + fudge, Constants.LAYER_PLAYER_LAND);
        
        // The default hit has a null collider, which is what marks "no ground found" below.
        RaycastHit2D raycastHit = new RaycastHit2D();
        float dotThreshold = Mathf.Cos(m_groundMinAngle * Mathf.Deg2Rad);
        float dotThresholdForOffset = Mathf.Cos(m_groundMinAngleForOffset * Mathf.Deg2Rad);

        // Set when any cast hit is in the drop-through list. It decides whether that list survives
        // this step.
        bool dropping = false;
        foreach (RaycastHit2D hit in raycastHits)
        {
            if (hit.collider != null && hit.collider.isTrigger == false && hit.distance > 0)
            {
                // Solid hits with a positive distance, a normal within the angle limit and a
                // team-valid collider count. The nearest one wins.
                if (hit.normal.y > dotThreshold)
                {
                    if (raycastHit.collider == null || hit.distance < raycastHit.distance)
                    {
                        if (!m_dropThroughColliders.Exists(ddc => ddc == hit.collider) )
                        {
                            if ( CheckGroundTeam(hit.collider) )
                            {
                                raycastHit = hit;
                            }
                        }
                    }
                }
            }
            
            // Drop through
            if (hit.collider != null && CheckGroundTeam(hit.collider) && m_dropDownButtonPressed && hit.collider.gameObject.layer != (int)eLayers.Ground)
            {
                // Pressing drop marks every team-valid hit collider as drop-through, except those
                // on the Ground layer.
                m_dropThroughColliders.Add(hit.collider);
            }

            if (hit.collider != null && m_dropThroughColliders.Exists(ddc => ddc == hit.collider) )
            {
                dropping = true;
            }
        }

        // Once the cast no longer touches any dropped collider, the list is emptied and those
        // platforms are solid again.
        if ( !dropping )
        {
            m_dropThroughColliders.Clear();
        }
        
        // Landed state
        if (raycastHit.collider != null)
        {
            if (ExtentionMethods.IsInLayerMask(raycastHit.collider.gameObject, m_metalSurfaceMask))
            {
                m_landSurfaceType = eSurfaceType.Metal;
            }
            else
            {
                m_landSurfaceType = eSurfaceType.Other;
            }
            
            m_onGround = true;
            
            m_groundNormal = raycastHit.normal;
            
            // The velocity is taken from the collider's own Rigidbody2D, or else from the root of
            // its hierarchy.
            Rigidbody2D surfaceBody = raycastHit.collider.GetComponent<Rigidbody2D>();
            if (surfaceBody == null)
            {
                surfaceBody = raycastHit.collider.transform.root.GetComponent<Rigidbody2D>();
            }
            
            if (surfaceBody)
            {
                // Colliders named "Bracket" use the body's linear velocity. Others use the point
                // velocity at the contact, which includes the body's spin.
                if (raycastHit.collider.gameObject.name == "Bracket")
                {
                    m_groundVelocity = surfaceBody.velocity;
                }
                else
                {
                    m_groundVelocity = surfaceBody.GetPointVelocity(raycastHit.point);
                }
            }
            else
            {
                m_groundVelocity = Vector3.zero;
            }
            
            // While jumping there is no snap, so the upward jump is not pulled back onto the
            // surface.
            if (!m_jumping)
            {
                // A second cast uses the body collider's own offset and radius, reaching the first
                // hit's distance plus the start offset and fudge. It finds where the real collider
                // would meet the ground.
                raycastHits = Physics2D.CircleCastAll((Vector2) transform.position + m_bodyCollider.offset + new Vector2(0, m_groundDetectorStartOffset + fudge), m_bodyCollider.radius,
                    Vector2.down,
                raycastHit.distance + m_groundDetectorStartOffset + fudge, Constants.LAYER_PLAYER_LAND);
        
                // This cast is filtered by the same rules as the first.
                raycastHit = new RaycastHit2D();

                foreach (RaycastHit2D hit in raycastHits)
                {
                    if (hit.collider != null && hit.collider.isTrigger == false && hit.distance > 0)
                    {

                        if (hit.normal.y > dotThreshold)
                        {
                            if (raycastHit.collider == null || hit.distance < raycastHit.distance)
                            {
                                if (!m_dropThroughColliders.Exists(ddc => ddc == hit.collider))
                                {
                                    if (CheckGroundTeam(hit.collider))
                                    {
                                        raycastHit = hit;
                                    }
                                }
                            }
                        }
                    }
                }

                if (raycastHit.collider != null && raycastHit.collider.isTrigger == false && raycastHit.distance > 0)
                {
                    if (raycastHit.normal.y > dotThresholdForOffset)
                    {
                        // With the cast starting at position plus offset plus (startOffset +
                        // fudge), and a contact under the circle's lowest point, this sets
                        // position.y to the contact height. That places the transform's origin on
                        // the surface.
                        position.y -= raycastHit.distance - (m_groundDetectorStartOffset + fudge + m_bodyCollider.offset.y - m_bodyCollider.radius);
                    }
                }
            }
        }
        
        // Left out of m_onGround changes, the timer grows by the fixed step, so it measures how
        // long the current ground state has lasted.
        m_groundStateTimer += Time.fixedDeltaTime;
        if (oldGround != m_onGround)
        {
            m_groundStateTimer = 0;
        }
    }

    /// <summary>
    /// Team -1 treats every collider as ground. Otherwise a collider on a layer outside
    /// LAYER_PART_ENABLED that carries a Part, on itself or its parent, is ground only if that part
    /// passes CheckTeam. Any other collider is ground.
    /// </summary>
    private bool CheckGroundTeam(Collider2D collider)
    {
        if (m_data.GetTeam() == -1)
        {
            return true;
        }
        
        bool teamResult = true;
        
        if (collider.gameObject != null && !BitMask.IsSet(Constants.LAYER_PART_ENABLED, collider.gameObject.layer))
        {
            Part p = collider.transform.GetComponent<Part>();
            
            if (p == null && collider.transform.parent != null)
            {
                p = collider.transform.parent.GetComponent<Part>();
            }
            
            if (p != null)
            {
                teamResult = p.CheckTeam(m_data.GetTeam());
            }
        }

        return teamResult;
    }

    /// <summary>
    /// Rebuilds the control velocity from move input, then handles jump start, hold, release and
    /// gravity in that order.
    /// </summary>
    private void UpdateControlledMovement()
    {
        if (m_data == null) return;
        
        float speed = m_speed;
        float input = m_data.GetMoveInput();

        if (m_onGround && !m_jumping)
        {
            // On ground, the whole vector, including y, is replaced by input times speed along
            // GetTangentR of the ground normal, so leftover vertical speed is dropped.
            m_controlVelocity = input * speed * ExtentionMethods.GetTangentR(m_groundNormal);
        }
        else
        {
            // In the air only x follows input, and y keeps its jump or fall speed.
            m_controlVelocity.x = input * speed;
        }

        bool jump = false;
        // && binds tighter than ||. A jump is allowed on ground, or while moving down within
        // m_jumpLateTime of the ground state changing, which covers walking off an edge.
        if (m_onGround || m_controlVelocity.y < 0 && m_groundStateTimer < m_jumpLateTime)
        {
            jump = m_jumpButtonPressed || (m_jumpButtonQueued && m_data.GetButtonA());
        }
        else if (m_jumpButtonPressed)
        {
            // A press that can't jump yet is remembered and fires on landing if GetButtonA still
            // reports true then.
            m_jumpButtonQueued = true;
        }
        else if (m_jumpButtonQueued && !m_data.GetButtonA()) // Might release due to drop down also being pressed
        {
            m_jumpButtonQueued = false;
        }

        if (jump)
        {
            // The state change plays the jump sound through OnEnterState. The impulse replaces any
            // vertical speed.
            m_jumping = true;
            m_jumpButtonQueued = false;
            m_jumpTimer = 0;
            m_states.SetState(eState.Jump);
            m_controlVelocity.y = m_jumpImpulse;
        }

        if (m_jumping)
        {
            // Time.deltaTime equals the fixed step when read during FixedUpdate.
            m_jumpTimer += Time.deltaTime;
        }
        if (m_jumping)
        {
            // Apply less gravity while held
            if (m_jumpTimer < m_jumpHoldTimeMin || (m_data.GetButtonA() && m_jumpTimer < m_jumpHoldTimeMax))
            {
                // Extra upward force is always added for the first 0.1 s, and after that only
                // while the button is held, up to 0.8 s by default.
                m_controlVelocity.y += m_jumpHoldForce * Time.fixedDeltaTime;
            }
            // Release jump
            else
            {
                // The jump ends once hold time runs out.
                m_jumping = false;
                // For example, 6 upward becomes 6 × 0.8 − 0.33 = 4.47. A downward speed only gets
                // the impulse.
                if (m_controlVelocity.y > 0)
                {
                    m_controlVelocity.y *= m_jumpReleaseSpeedMultiplier;
                }
                m_controlVelocity.y += m_jumpReleaseImpulse;
            }
        }

        if (!m_onGround || m_controlVelocity.y > 0)
        {
            // Gravity runs while airborne or still rising. Standing on ground with zero or
            // downward y skips it, and the ground snap holds the player there instead.
            m_controlVelocity.y = Utils.AccelerateWithDampening(m_controlVelocity.y, -m_maxFallSpeed, -m_gravity, Time.fixedDeltaTime, 1.0f);
        }
    }
    
    // State machine
    #region State machine

    private void OnEnterState(string oldState, string newState)
    {
        // The new state is read back from the state machine rather than from the string arguments.
        eState state = m_states.GetState<eState>();
        switch (state)
        {
            case eState.Land:
                SystemAudio.Play("AudioLand");
                break;
            case eState.Jump:
                SystemAudio.Play("AudioJump", transform);
                break;
        }
    }

    /// <summary>
    /// Registered with the state machine but does nothing.
    /// </summary>
    private void OnExitState(string oldState, string newState)
    {
    }

    /// <summary>
    /// Called by AnimStateMachine for the current state. It moves between the eState values from
    /// ground, input and jump data computed in FixedUpdate.
    /// </summary>
    private void UpdateState(string state)
    {
        if (m_data == null) return;
        
        eState playerState = m_states.GetState<eState>();
        switch (playerState)
        {
            case eState.Idle:
                // The 0.2 s wait means short gaps or bumps don't switch to the fall animation.
                if (!m_onGround && m_groundStateTimer > 0.2f)
                {
                    m_states.SetState(eState.Fall);
                }
                else
                {
                    if (!Utils.ApproximatelyZero(m_data.GetMoveInput()))
                    {
                        m_states.SetState(eState.Run);
                    }
                }
                break;

            case eState.Run:
                if (!m_onGround && m_groundStateTimer > 0.2f)
                {
                    m_states.SetState(eState.Fall);
                }
                else
                {
                    if (Utils.ApproximatelyZero(m_data.GetMoveInput()))
                    {
                        m_states.SetState(eState.Idle);
                    }
                }
                break;

            case eState.Jump:
                // The 0.1 s wait lets the jump leave the ground before landing is tested.
                if (m_states.GetStateTime() > 0.1f)
                {
                    if (m_onGround && !m_jumping)
                    {
                        m_states.SetState(eState.Land);
                    }
                    else if (m_controlVelocity.y < 0)
                    {
                        m_states.SetState(eState.Fall);
                    }
                }
                break;

            case eState.Fall:
                if (m_onGround)
                {
                    m_states.SetState(eState.Land);
                }
                break;

            case eState.Land:
                // Land has no timed exit here. It only leaves for Fall.
                if (!m_onGround)
                {
                    m_states.SetState(eState.Fall);
                }
                break;
        }
    }

    #endregion
    
    #endregion

    #region Player management

    /// <summary>
    /// Does nothing until an id is set and while data is already present. Once found, the data is
    /// given this GameObject, and in verses mode the sprite's team is set.
    /// </summary>
    private void InitPlayerData()
    {
        if (m_data == null && m_playerId != -1)
        {
            m_data = Systems.Players.GetPlayer(m_playerId);
            if (m_data != null)
            {
                m_data.SetGameObject(gameObject);
            }
            
            if (Game.VersesMode)
            {
                // Set sprite team accordingly
                if (m_data != null) m_sprite.GetComponent<TeamSpriteManager>().SetTeam(m_data.GetTeam());
            }
        }
    }

    #endregion

    // collision detection functions
    private void OnTriggerStay2D(Collider2D other)
    {
        // Before data exists there is no team, so contacts are ignored.
        if (m_data == null)
        {
            return;
        }
        
        if ( BitMask.IsSet(Constants.LAYER_PART_ENABLED, other.gameObject.layer) )
        {
            Part part = other.gameObject.GetComponent<Part>();
            if (part != null)
            {
                // A circle cast of zero distance works as an overlap test: radius 0.6, centred 0.5
                // above the origin. Only parts inside it count as in reach for pickup.
                RaycastHit2D[] rays = Physics2D.CircleCastAll(transform.position + Vector3.up * 0.5f, 0.6f, Vector2.right, 0,
                                                              Constants.LAYER_PART_ENABLED);
                bool verticalRangeOk = rays != null && rays.Length > 0 && Array.Exists(rays, item => item.collider == other);
                
                if (verticalRangeOk  &&
                    part.CheckTeam(m_data.GetTeam()))
                {
                    m_nearbyParts.Add(part);
                }
                
                // Activation is not limited by that reach test. It needs only the game's
                // permission and the part accepting the team.
                if ( Systems.Game.GetCanActivate() && part.GetActivateable(m_data.GetTeam()) )
                {
                    m_nearbyActionables.Add(part);
                }
            }
        }
    }
    
    /// <summary>
    /// Forwarding the first contact lets the part count on the same physics step it arrives.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (m_data == null)
        {
            return;
        }

        OnTriggerStay2D(other);
    }

    /// <summary>
    /// Nothing to undo on exit, because the nearby lists are cleared every FixedUpdate anyway.
    /// </summary>
    private void OnTriggerExit2D(Collider2D other)
    {
    }

    // collision debugging
    private void OnDrawGizmos()
    {
        // The fudge is worked out as in UpdateGroundState, so the gizmo shows the current cast
        // start. The second circle shows the end without the fudge.
        Vector2 groundPointDelta = (Vector2)transform.position - m_positionPrev;
        float fudge = -groundPointDelta.y;

        if (m_onGround || m_jumping || fudge < 0)
        {
            fudge = 0;
        }
        
        InControl.Utility.DrawCircleGizmo((Vector2) transform.position + new Vector2(0, m_groundDetectorStartOffset + fudge),
            m_groundDetectorRadius, 
            (m_onGround ? Color.yellow : Color.white).WithAlpha(0.5f));
        
        InControl.Utility.DrawCircleGizmo((Vector2) transform.position + new Vector2(0, m_groundDetectorStartOffset - m_groundDetectorDist),
            m_groundDetectorRadius, 
            (m_onGround ? Color.yellow : Color.white).WithAlpha(0.5f));
    }
    
    
    // Helpers
    #region Helpers

    private Vector2 FindRespawnPosition()
    {
        return Vector2.zero;
    }

    // Utility STATIC functions
    public static byte ConvertAnalogInput(float value)
    {
        // -1.0f to 1.0f  -->  0 to 255

        return (byte) Mathf.RoundToInt((value + 1) * 0.5f * 255);
    }

    /// <summary>
    /// Inverse of the float overload. 0f maps to 128 (127.5 rounds to the even 128), and both 127
    /// and 128 decode to 0 so centre reads exactly zero. 255 decodes to 1 and 0 decodes to -1.
    /// </summary>
    public static float ConvertAnalogInput(byte value)
    {
        // 0 to 255  -->  -1.0f to 1.0f

        if (value == 127 || value == 128)
        {
            return 0;
        }
        else
        {
            // For example, 64 gives 64 / 127.5 − 1 ≈ −0.498.
            return value / 127.5f - 1;
        }
    }

    private void OnPlayerUnassigned(PlayerData data)
    {
        if (data != m_data) // Check this is the player we actually want to destroy
        {
            return;
        }

        // The object is destroyed only when the removed data is this player's, and OnDestroy then
        // drops the held part.
        Object.Destroy(gameObject);
    }

    #endregion

    private void OnDestroy()
    {
        // A held part is released with zero velocity so it isn't left attached to a destroyed
        // player.
        if (m_heldPart)
        {
            m_heldPart.Drop(Vector2.zero);
        }
        if (m_actionIndicator != null)
        {
            m_actionIndicator.Despawn();
        }

        // Pairs with the subscription in Start, so the Players system keeps no callback into this
        // destroyed object.
        Systems.Players.CallbackPlayerRemoved -= OnPlayerUnassigned;
    }

    #endregion
}
