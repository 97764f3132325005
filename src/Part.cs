/*
 * A robot part that players pick up, carry, drop and weld onto one another to build a robot.
 * Welding links parts into a tree through m_parentPart and m_immediateChildParts, and connects
 * them with a physics joint. Most robot-wide queries first climb to the root with GetRoot and then
 * walk every descendant recursively. FixedUpdate drives wheel motors and thruster force while a
 * part is activated. Tally scores each part at most once, depending on its height above the
 * robot's lowest part. Start fills m_bodies, so it must run before Collect, Drop or Weld toggle
 * physics.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using PowerTools;
using System.Linq;

public class Part : MonoBehaviour
{

        /// <summary>
        /// Each value indexes SCORES and Constants.Get.m_partTallyScoreEffect, so the order must
        /// match those arrays; for example ChassisLarge is index 3 and is worth 50.
        /// </summary>
        public enum eScore
        {
                Zero,
                ChassisSmall,
                ChassisMid,
                ChassisLarge,
                DecorationSmall,
                DecorationMid,
                DecorationLarge,
        };

        /// <summary>
        /// Each value indexes SCORE_HEIGHTS; for example Mid is index 2, so the part must sit more
        /// than 5 units above the robot's lowest part to score.
        /// </summary>
        public enum eScoreHeight
        {
                Any,
                Low,
                Mid,
                High,
        }

	/// <summary>
	/// The type picks the part's depth band, whether it can be a weld target, whether it can be
	/// activated, and its FixedUpdate behaviour.
	/// </summary>
	public enum ePartType
	{
		PTNull,
		PTWheel,
		PTThruster,
		PTChasis,
		PTPlatform,
		PTChasisResizable,
                PTDecoration,
                PTTurbo
	}

	[Header("General")]
	[SerializeField] private ePartType m_partType;
	[SerializeField] private bool m_spawnLateInLevelOnly = false;

        [Header("Score")]
        [SerializeField] private eScore m_score;
        [SerializeField] private eScoreHeight m_scoreHeightReq;

        /// <summary>
        /// When false, a part that fails its height requirement in ShowScoreEffect shows no effect
        /// and still reports a pass.
        /// </summary>
        [SerializeField] private bool m_showTooLowEffect = true;

        [Header("Activation")]
        [SerializeField] private AnimationClip m_activeAnimation;
        [SerializeField] private AnimationClip m_inactiveAnimation;

        /// <summary>
        /// Base motor torque for wheels, and thruster force at zero speed.
        /// </summary>
        [SerializeField] private float m_maxForce = 30.0f;
	/// <summary>
	/// Thruster force once its speed reaches m_maxSpeed.
	/// </summary>
	[SerializeField] private float m_minForce = 10.0f;
	/// <summary>
	/// For thrusters this is the speed at which force bottoms out; for wheels it is a linear speed,
	/// converted to a motor speed by dividing by the wheel circumference.
	/// </summary>
	[SerializeField] private float m_maxSpeed = 1.0f;
        /// <summary>
        /// Suspension frequency that TightenSuspensionCoroutine ramps up to after a wheel is
        /// welded.
        /// </summary>
        [SerializeField] private float m_targetWheelSuspension = 100.0f;

        /// <summary>
        /// Each active turbo on the robot adds one multiple of these; for example two turbos with a
        /// multiplier of 0.5 double the torque or speed.
        /// </summary>
        [SerializeField] private float m_turboForceMult = 1.0f;
        [SerializeField] private float m_turboSpeedMult = 1.0f;

        [Header("Old")]
        [Range(1, 4)]
        [SerializeField] private int m_smallChasisWidth = 1;

        /// <summary>
        /// Parts welded onto this one; together with m_parentPart this forms the robot tree.
        /// Entries are null-checked wherever they are walked.
        /// </summary>
        List<Part> m_immediateChildParts = new List<Part>();
        /// <summary>
        /// The Rigidbody2D on this object, cached in Start and used for thruster force, wheel
        /// angular speed and chassis velocity.
        /// </summary>
        Rigidbody2D m_rootBody;

        /// <summary>
        /// Every Rigidbody2D in the hierarchy, filled in Start; TogglePhysics switches each of them
        /// between dynamic and kinematic.
        /// </summary>
        List<Rigidbody2D> m_bodies;
        /// <summary>
        /// Colliders that TogglePhysics switched off on pickup, so that exactly those are switched
        /// back on later.
        /// </summary>
        private List<Collider2D> m_disabledColliders = new List<Collider2D>();

        float m_speed;
        float m_force;
        Vector2 m_lastPos;

        /// <summary>
        /// Sorting order claimed from this type's depth band by SetDepthByType.
        /// </summary>
        int m_normalOrderInLayer;
        /// <summary>
        /// Sorting order of the holding player's sprite, recorded in Collect and used again by
        /// SetPlayerDucking.
        /// </summary>
        int m_playerOrderInLayer;
        private Part m_parentPart;
        private bool m_activated;
        private SpriteAnim m_animator;
        /// <summary>
        /// A value of -1 means no team, and CheckTeam treats it as matching any team.
        /// </summary>
        private int m_team = -1;
        private bool m_tallied = false;
        /// <summary>
        /// While set, SetTeam ignores requests to clear the team back to -1.
        /// </summary>
        private bool m_forceTeam = false;
        /// <summary>
        /// Upper-cased text from Complement; Tally shows it again when asked to.
        /// </summary>
        private string m_complement;

        private WheelJoint2D m_wheelJoint;

        private float m_wheelRadius =1.0f;

        /// <summary>
        /// Magnitude of this body's velocity change over one physics step, updated only on welded
        /// chassis.
        /// </summary>
        private float m_velocityChange;
        private Vector2 m_prevVelocity = Vector2.zero;
        
        /// <summary>
        /// Flipped on every deactivation of a wheel, so successive activations drive it in opposite
        /// directions.
        /// </summary>
        private float m_motorDirection = 1.0f;
        private float m_suspensionAngle = 90.0f;

        /// <summary>
        /// These counters are static, so all Part instances share them; each part takes the next
        /// sorting order in its type's band. Thruster and turbo both start at 500 but advance
        /// separately.
        /// </summary>
        private static readonly int DEPTH_INCREMENT = 1; //gap between depth of parts (overkill)
        private static int DECORATION_DEPTH_CURRENT = 1500;
        private static int WHEEL_DEPTH_CURRENT = 1000;
        private static int THRUSTER_DEPTH_CURRENT = 500;
        private static int TURBO_DEPTH_CURRENT = 500;
        private static int PLATFORM_DEPTH_CURRENT = 400;
        private static int CHASIS_DEPTH_CURRENT = 300;
        private static int CHASISRESIZABLE_DEPTH_CURRENT = 200;
        private static int NULL_DEPTH_CURRENT = 100;

        /// <summary>
        /// Indexed by eScore.
        /// </summary>
        private static readonly int[] SCORES = new int[] { 0, 10, 20, 50, 100, 200, 400 }; //by quest type
        /// <summary>
        /// Indexed by eScoreHeight; a part's height is measured above the robot's lowest part.
        /// </summary>
        private static readonly float[] SCORE_HEIGHTS = new float[] { 0f, 3.5f, 5f, 7f }; //by score height

        public override string ToString()
        {
                return name;
        }

        public bool GetSpawnLateInLevelOnly()
	{
		return m_spawnLateInLevelOnly;
        }

	public int GetTeam()
	{
		return m_team;
        }

	public bool CheckTeam(int team)
	{
		// A -1 on either side matches anything. For example, team 1 against a part on team 0
		// fails, but team 1 against an unteamed part passes.
		return (team == -1) || (m_team == -1) || (team == m_team);
	}

        public void ForceTeam(int team)
        {
                // The flag is set before SetTeam, so later attempts to clear the team, such as
                // from Drop or from Collect with a null player, leave it in place.
                m_forceTeam = true;
                SetTeam(team);
        }

        public eScore GetScore()
        {
                return m_score;
        }

        public eScoreHeight GetScoreHeightReq()
        {
                return m_scoreHeightReq;
        }

	public ePartType GetPartType()
	{
		return m_partType;
        }

        public float GetVelocityChange()
        {
                return m_velocityChange;
        }
         
        /// <summary>
        /// Puts the part in a player's hands: it renders just behind the player, is switched off if
        /// active, loses its physics, detaches from its parent and takes the player's team. Only
        /// the link to the parent is cut; GetCollectable already refuses parts that have children.
        /// </summary>
        public void Collect(Player player)
        {         
                // With no player, the stored player order becomes the normal order plus one, so
                // the depth applied next is the normal order. For example, normal 300 gives player
                // 301 and a depth of 300.
                m_playerOrderInLayer = player != null ? player.GetComponentInChildren<SpriteRenderer>().sortingOrder : m_normalOrderInLayer + DEPTH_INCREMENT; //render behind player
                AdjustDepth(m_playerOrderInLayer - DEPTH_INCREMENT, false);

                // Activate toggles, so calling it here switches the part off and plays its
                // inactive animation; a wheel also flips its motor direction.
                if (m_activated)
                {
                        Activate(); //reset state when collected   
                }

                TogglePhysics(false);

                // A wheel keeps its WheelJoint2D component but is disconnected, its suspension
                // coroutine is stopped so it cannot raise the frequency again, and the frequency
                // is zeroed. Other types destroy the FixedJoint2D that Weld added.
                if (m_parentPart != null)
                {
                        m_parentPart.RemoveImmediateChild(this);
                        m_parentPart = null;
                        if (m_partType==ePartType.PTWheel)
                        {                              
                                WheelJoint2D wj = gameObject.GetComponent<WheelJoint2D>();
                                wj.connectedBody = null;
                                StopAllCoroutines(); // the suspension tightening

                                JointSuspension2D suspension = wj.suspension;
                                suspension.frequency = 0;
                                wj.suspension = suspension;
                        }
                        else
                        {
                                FixedJoint2D fj = gameObject.GetComponent<FixedJoint2D>();

                                Destroy(fj);
                        }
                }

		// Team -1 is ignored while the team is forced.
		SetTeam(player != null ? player.GetData().GetTeam() : -1);

                //disable the sound when being held
                VelocitySound velocitySound = GetComponent<VelocitySound>();
                if (velocitySound != null)
                {
                        velocitySound.enabled = false;
                }

        }

        /// <summary>
        /// Gives physics back with the throw velocity and clears the team unless it is forced. The
        /// parent link is not touched here, because Collect already cut it.
        /// </summary>
        public void Drop(Vector2 velocity)
	{
                AdjustDepth(m_normalOrderInLayer, false);

                TogglePhysics(true, velocity);

		SetTeam(-1);
	}
        
	 public bool GetActivated()
	 {
                return m_activated;
         }

	public void Activate()
	{
                // Each call toggles the state. For a wheel with direction 1, activating drives at
                // 1, deactivating flips the direction to -1, and the next activation drives at -1.
                m_activated = !m_activated;

                if (m_animator != null)
                {
                        if (m_activated && m_activeAnimation != null)
                        {
				m_animator.Play(m_activeAnimation);
                        } else if (!m_activated && m_inactiveAnimation != null)
			{
				m_animator.Play(m_inactiveAnimation);
			}
                }

		switch (m_partType)
		{
                        case ePartType.PTWheel:
                        {
                                if (!m_activated)
                                    m_motorDirection *= -1;

                                break;
                        }
                }

                Debug.Log(gameObject.name + " activated: " + m_activated);
        }
          
        /// <summary>
        /// Welds this part onto selection and returns false only when selection is null. Wheels
        /// connect through their existing WheelJoint2D; every other type gets a new FixedJoint2D.
        /// </summary>
        public bool Weld(Part selection, int team = -1)
	{
		//parent transform to selection and make rigidbody kinematic
		if (selection != null)
		{						
                        switch(m_partType)
			{
                                case ePartType.PTWheel:
                                {
                                        WheelJoint2D wj = GetComponent<WheelJoint2D>();
                                        wj.connectedBody = selection.GetComponent <Rigidbody2D>();
                               
                                        Vector3 anchorPos = transform.position - selection.transform.position;
                                        // connectedAnchor is expressed in the connected body's
                                        // frame, so the world offset is rotated back by the
                                        // selection's local rotation.
                                        anchorPos = Quaternion.Inverse(selection.transform.localRotation) * anchorPos;
                                        wj.connectedAnchor = anchorPos;


                                        //interpolate the suspension
                                        StartCoroutine(TightenSuspensionCoroutine(2, wj));

                                        
                                        break;
                                }
                                default:
                                {
                                        FixedJoint2D fj = gameObject.AddComponent<FixedJoint2D>();
                                        fj.connectedBody = selection.GetComponent <Rigidbody2D>();
                                        fj.anchor = Vector3.zero;
                                        break;
                                }
			}
          
			SetTeam(team);

			m_parentPart = selection;
			// AddImmediateChild also gives the parent the same team.
			m_parentPart.AddImmediateChild(this, team);

			//change the box colliders to child colliders
			TogglePhysics(true);
                        ToggleAllGameObjectPhysics(m_parentPart.gameObject, true);

                        SetDepthByType(true);
                        // ShowScoreEffect runs only when ShouldTally is true, because &&
                        // short-circuits. When it returns false it has already played its own
                        // too-low sound, so the weld sound is skipped.
                        bool isEffecting = false;
                        if (ShouldTally() && !ShowScoreEffect())
                        {
                                isEffecting = true;
                        }

                        if(!isEffecting)
                                SystemAudio.Play("AudioVocWeld");
			
                        Systems.Game.OnWelded(this, m_team);

                        //enable velocity sound when welded
                        VelocitySound velocitySound = GetComponent<VelocitySound>();
                        if (velocitySound != null)
                        {
                                velocitySound.enabled = true;
                        }

                        //started welding
                        return true;
		}
		return false;
	   }

        public bool GetAttached()
        {
                return m_parentPart != null;
        }
	
	public bool GetWelded()
	{
		// True in either direction, so a root chassis with parts attached counts as welded even
		// though it has no parent.
		return m_parentPart != null || m_immediateChildParts.Count > 0;
	}

	public void SetSelected(bool enabled, int playerId)
	{   
                // An unknown player gives team -1. The Outline component must be present on this
                // object.
                PlayerData player = Systems.Players.GetPlayer(playerId);
                int team = (player != null) ? player.GetTeam() : -1;
		
                if (enabled)
                {
			GetComponent<Outline>().TurnOn(Constants.Get.GetPlayerColor(playerId), GetComponent<SpriteRenderer>().sortingOrder, team);
                }
                else
                {
			GetComponent<Outline>().TurnOff(team);
		}
	}

	public bool GetSelectable(int team)
	{
		return CheckTeam(team);
	}

	public bool GetCollectable(int team)
	{
		// Only leaf parts can be picked up; a part with welded children cannot.
		if (m_immediateChildParts.Count > 0)
		{
			return false;
		}
                		
		return CheckTeam(team);
	}

        public bool GetWeldable(int team)
        {
                // These types can never be weld targets, which leaves the chassis types and
                // PTNull.
                switch (m_partType)
                {
                        case ePartType.PTThruster:
                        case ePartType.PTWheel:
                        case ePartType.PTPlatform:
                        case ePartType.PTDecoration:
                        case ePartType.PTTurbo:
                                return false;
                }

                return CheckTeam(team);
        }

        public bool GetActivateable(int team)
        {
                // A part must be welded, to a parent or to children, before it can be switched on.
                return (((m_partType == ePartType.PTThruster) ||
                        (m_partType == ePartType.PTWheel) ||
                        (m_partType == ePartType.PTTurbo) ||
                        (m_partType == ePartType.PTDecoration && m_activeAnimation != null && m_inactiveAnimation != null)) &&
                        (GetWelded()) &&
                        (CheckTeam(team)));
        }
        
        public List<Part> GetImmediateChildParts()
        {
                return m_immediateChildParts;
        }

        public int GetTotalRobotParts()
        {
                // Counts this part plus every descendant, skipping null child entries.
                int num = 1; //this

                foreach (Part child in m_immediateChildParts)
                {
                        if (child != null)
                        {
                                num += child.GetTotalRobotParts();
                        }
                }

                return num;
        }

        public Part GetRoot()
	{
		// Climbs the parent chain, so the result is this part when it has no parent.
		if (m_parentPart != null)
		{
			return m_parentPart.GetRoot();
		}
		return this;
        }

	public List<Part> GetAllRobotParts()
	{
		List<Part> parts = new List<Part>();
		// Always collects the whole robot in pre-order starting from the root, whichever part it
		// is called on.
		GetRoot().GetAllRobotPartsRecursive(ref parts);
		return parts;
        }

	private void GetAllRobotPartsRecursive(ref List<Part> parts)
	{
		parts.Add(this);
		foreach (Part child in m_immediateChildParts)
		{
			if (child != null)
			{
				child.GetAllRobotPartsRecursive(ref parts);
			}
		}
	}

        /// <summary>
        /// Counts active turbos across the whole robot; FixedUpdate uses this count to scale wheel
        /// torque and speed.
        /// </summary>
        public int GetNumActiveTurbos()
        {
                int num = 0;

                Part root = GetRoot();
                if (root != null)
                {
                        root.GetNumActiveTurbosRecursive(ref num);
                }
                return num;
        }

        private void GetNumActiveTurbosRecursive(ref int num)
        {
                if(m_partType == Part.ePartType.PTTurbo)
                {
                        if (m_activated)
                                num++;
                }

                foreach (Part child in m_immediateChildParts)
                {
                        if (child != null)
                        {
                                child.GetNumActiveTurbosRecursive(ref num);
                        }
                }
        }

        /// <summary>
        /// Counts active wheels across the whole robot; inactive wheels use this to decide how
        /// freely they spin.
        /// </summary>
        public int GetNumActiveWheels()
        {
                int num = 0;

                Part root = GetRoot();
                if (root != null)
                {
                        root.GetNumActiveWheelsRecursive(ref num);
                }
                return num;
        }

        private void GetNumActiveWheelsRecursive(ref int num)
        {
                if (m_partType == Part.ePartType.PTWheel)
                {
                        if (m_activated)
                                num++;
                }

                foreach (Part child in m_immediateChildParts)
                {
                        if (child != null)
                        {
                                child.GetNumActiveWheelsRecursive(ref num);
                        }
                }
        }

        /// <summary>
        /// Sets the depth one step above or below the player order saved in Collect; for example,
        /// with a player order of 301 it uses 302 while ducking and 300 otherwise.
        /// </summary>
        public void SetPlayerDucking(bool ducking)
        {
                if (ducking)
                {
                        //raise depth above player
                        AdjustDepth(m_playerOrderInLayer + DEPTH_INCREMENT, false);
                }
                else
                {
                        //back to original depth
                        AdjustDepth(m_playerOrderInLayer - DEPTH_INCREMENT, false);
                }
        }

        private bool GetPassesScoreHeightReq()
        {
                if (m_scoreHeightReq == eScoreHeight.Any) //No requirement
                {
                        return true;
                }

                // Height is measured above the lowest part of the robot. For example, a part at y
                // 6 with the lowest part at y 1 has height 5, which fails Mid because the test is
                // strictly greater than 5.
                float height = transform.position.y - CalcRobotBaseHeight();
                
                Debug.Log("Welded part at height: " + height);

                return height > SCORE_HEIGHTS[(int)m_scoreHeightReq];
        }

        /// <summary>
        /// Same test, but against a base height supplied by the caller instead of recomputing it
        /// from the robot.
        /// </summary>
        private bool GetPassesScoreHeightReq(float baseHeight)
        {
                if (m_scoreHeightReq == eScoreHeight.Any) //No requirement
                {
                        return true;
                }

                float height = transform.position.y - baseHeight;

                return height > SCORE_HEIGHTS[(int)m_scoreHeightReq];
        }

        public bool ShouldTally()
        {
                // Platforms never tally, and no part tallies twice.
                return !m_tallied && //only ever tally once
                        !(m_partType == ePartType.PTPlatform);
        }

	/// <summary>
	/// Scores this part at most once; later calls return 0. It flashes the sprites, spawns effects,
	/// shakes every camera and can show the stored complement. It returns the SCORES entry only
	/// when the height requirement passes; for example, DecorationMid gives 200.
	/// </summary>
	public float Tally(float baseHeight, bool showComplement)
	{
		if (!m_tallied)
		{
                        m_tallied = true;

                        //flash up
                        SpriteTinter[] spriteTinters = GetComponentsInChildren<SpriteTinter>(true);
                        foreach (SpriteTinter st in spriteTinters)
                        {
                                //dont flash up if this sprite is rim tinted
                                if (st.GetCurrentTint() != Constants.Get.m_otherTeamBackgroundColor)
                                {
                                        st.StartFlash(new SpriteTinter.FlashTintData() { m_colour = Color.white, m_duration = 0.2f, m_rate = 0.2f });
                                }
                        }

                        if (Constants.Get.m_partTallyEffect != null)
                        {
                                ExtentionsMethodsPool.Spawn(Constants.Get.m_partTallyEffect, transform.position);
                        }

                        bool passesScorePossible = GetPassesScoreHeightReq(baseHeight);
                        if(!passesScorePossible)
                        {
                                if (m_showTooLowEffect)
                                {
                                        GameObject go = ExtentionsMethodsPool.Spawn(Constants.Get.m_partTallyTooLowEffect, transform.position);
                                        // Team 0 puts the effect on one layer and any other team
                                        // on the other; AdjustDepth uses the same pair of layers
                                        // to skip the other team's renderers.
                                        go.layer = (m_team == 0) ? 16 : 17;
                                        SystemAudio.Play("AudioTallyTooLow");
                                }
                        }
                        else if (SCORES[(int)m_score] > 0 &&
                                Constants.Get.m_partTallyScoreEffect.Length > (int)m_score &&
                                Constants.Get.m_partTallyScoreEffect[(int)m_score] != null)
                        {
                                GameObject go = ExtentionsMethodsPool.Spawn(Constants.Get.m_partTallyScoreEffect[(int)m_score], transform.position);
                                go.layer = (m_team == 0) ? 16 : 17;
                        }

                        foreach (CameraGame c in Systems.Game.GetCameras())
                                c.Shake(0.6f, 0, 0.15f);

                        if (GetHasComplement() && showComplement)
			{
				GameObject go = ExtentionsMethodsPool.Spawn(Constants.Get.m_prefabTextEffect, transform.position);
				go.layer = (m_team == 0) ? 16 : 17;
				go.GetComponent<QuestText>().SetText(m_complement);
                        }

			if (passesScorePossible == false)
			{
				return 0;
			}			

			return SCORES[(int)m_score];
		}
		return 0;
	}

	public bool GetHasComplement()
	{
		return (!String.IsNullOrEmpty(m_complement));
	}

	public void OnTallyStart()
	{
		// Hides every sprite renderer of platforms and thrusters, including those on inactive
		// child objects.
		if (m_partType == ePartType.PTPlatform || m_partType == ePartType.PTThruster)
		{
			Array.ForEach(GetComponentsInChildren<SpriteRenderer>(true), item =>
			{
				item.enabled = false;
			});
		}
	}

	/// <summary>
	/// Plays the same flash and effects as Tally but neither marks the part as tallied nor returns
	/// a score. It measures height against the robot's current base, and returns false only when
	/// the height fails and m_showTooLowEffect is set.
	/// </summary>
	public bool ShowScoreEffect()
	{
		//flash up
                SpriteTinter[] spriteTinters = GetComponentsInChildren<SpriteTinter>(true);
		foreach (SpriteTinter st in spriteTinters)
		{
                        //dont flash up if this sprite is rim tinted
                        if (st.GetCurrentTint() != Constants.Get.m_otherTeamBackgroundColor)
			{
				st.StartFlash(new SpriteTinter.FlashTintData() { m_colour = Color.white, m_duration = 0.2f, m_rate = 0.2f });
			}			
		}

		if (Constants.Get.m_partTallyEffect != null)
		{
			ExtentionsMethodsPool.Spawn(Constants.Get.m_partTallyEffect, transform.position);
		}

		bool passesScorePossible = GetPassesScoreHeightReq();
		if (!passesScorePossible)
		{
			if (m_showTooLowEffect)
			{
				GameObject go = ExtentionsMethodsPool.Spawn(Constants.Get.m_partTallyTooLowEffect, transform.position);
				go.layer = (m_team == 0) ? 16 : 17;
				SystemAudio.Play("AudioVocWeldTooLow");
			}
                        else
                        {
                                // With the too-low effect turned off, a failed height is reported
                                // as a pass.
                                passesScorePossible = true;
                        }
		}
		else if (Constants.Get.m_partTallyScoreEffect.Length > (int)m_score &&
			Constants.Get.m_partTallyScoreEffect[(int)m_score] != null)
		{
			GameObject go = ExtentionsMethodsPool.Spawn(Constants.Get.m_partTallyScoreEffect[(int)m_score], transform.position);
                        go.layer = (m_team == 0) ? 16 : 17;
        }

		return (passesScorePossible);
	}

	public void Complement(string text)
	{
		// text must not be null, because ToUpper is called on it.
		m_complement = text.ToUpper();

		//flash up
                SpriteTinter[] spriteTinters = GetComponentsInChildren<SpriteTinter>(true);
		foreach (SpriteTinter st in spriteTinters)
		{
                        //dont flash up if this sprite is rim tinted
                        if (st.GetCurrentTint() != Constants.Get.m_otherTeamBackgroundColor)
                        {
                                st.StartFlash(new SpriteTinter.FlashTintData() { m_colour = Color.white, m_duration = 0.2f, m_rate = 0.2f });
                        }
		}

		if (Constants.Get.m_partTallyEffect != null)
		{
			ExtentionsMethodsPool.Spawn(Constants.Get.m_partTallyEffect, transform.position);
		}

		if (Constants.Get.m_prefabTextEffect != null)
		{
			// Shows the text right away; Tally can show the same text again later.
			GameObject go = ExtentionsMethodsPool.Spawn(Constants.Get.m_prefabTextEffect, transform.position);
                        go.layer = (m_team == 0) ? 16 : 17;
                        go.GetComponent<QuestText>().SetText(m_complement);
		}
	}

        //--------------------------------------------------------
        void Start()
	{

		// Claims the next sorting order in this type's band without sending helper children to the
		// back.
		SetDepthByType(false);

		m_rootBody = GetComponent<Rigidbody2D>();
                m_animator = GetComponent<SpriteAnim>();

		if (m_partType == ePartType.PTChasisResizable)
		{
			SpriteRenderer sr = GetComponent<SpriteRenderer>();
			Vector2 spriteSize = sr.size;
			spriteSize.x *= m_smallChasisWidth;
			sr.size = spriteSize;

			BoxCollider2D bc = GetComponent<BoxCollider2D>();
			spriteSize = bc.size;
			spriteSize.x *= m_smallChasisWidth;
			bc.size = spriteSize;
                }
                else if (m_partType == ePartType.PTWheel)
                {
                        // The radius is used in FixedUpdate to turn m_maxSpeed into a motor speed.
                        m_wheelRadius = GetComponent<CircleCollider2D>().radius;
                }

                // Physics calls that use m_bodies depend on this list being filled first.
                m_bodies = new List<Rigidbody2D>(GetComponentsInChildren<Rigidbody2D>());

                //add pool of team sprite managers
                if (Systems.Game.GetVersesMode())
                {
                        SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
                        foreach (SpriteRenderer sr in spriteRenderers)
                        {
                                // Added before the ForceTeam call below, so that call can push the
                                // team onto these managers.
                                sr.gameObject.AddComponent<TeamSpriteManager>();
                        }
                }

                if (m_forceTeam)
                {
                        // ForceTeam may have run before Start, when no TeamSpriteManager existed
                        // yet; repeating it here applies the team to the managers just added.
                        ForceTeam(m_team); //force to current team
                }
        }
        //--------------------------------------------------------
        void FixedUpdate()
	{       
                //default wheel behaviour
                if (m_partType == ePartType.PTWheel)
                {
                        if (m_wheelJoint == null)
                        {
                                // The joint is looked up lazily on the first physics step and then
                                // cached.
                                m_wheelJoint = GetComponent<WheelJoint2D>();
                        }

                        // Damping and frequency are copied through, so the ramp from
                        // TightenSuspensionCoroutine survives. Only the angle follows the wheel's
                        // local rotation: a local z of 0 gives 90.
                        m_wheelJoint.suspension = new JointSuspension2D()
                        {
                                dampingRatio = m_wheelJoint.suspension.dampingRatio,
                                frequency = m_wheelJoint.suspension.frequency,
                                angle = -transform.localEulerAngles.z + 90
                        };


                        //get current motor values
                        JointMotor2D motor = m_wheelJoint.motor;

                        if (m_activated)
                        {
                                int numTurbos = GetNumActiveTurbos();

                                float newMaxTorque = m_maxForce * (1 + numTurbos * m_turboForceMult);
                                // With m_maxSpeed 1, radius 0.5 and one turbo with both
                                // multipliers at 1, the speed is 1/π ≈ 0.318 doubled to about
                                // 0.637, and the torque is 30 doubled to 60.
                                float newMotorSpeed = m_maxSpeed / (2 * Mathf.PI * m_wheelRadius) * (1 + numTurbos * m_turboSpeedMult);

                                motor.motorSpeed = m_motorDirection * newMotorSpeed;
                                motor.maxMotorTorque = newMaxTorque;

                                //slow down faster if we are a little over max speed
                                float currentMotorSpeed = -m_rootBody.angularVelocity; // (2 * Mathf.PI) * revs per second
                                // The Lerp t is clamped to 0..1. At rest t is 0, giving four times
                                // the torque; once the current speed in the motor direction
                                // reaches 10% of the target, t is at least 1 and the base torque
                                // applies. A speed against the motor direction gives a negative
                                // ratio, which clamps to 0.
                                motor.maxMotorTorque = Mathf.Lerp(newMaxTorque * 4, newMaxTorque, 
                                        currentMotorSpeed / (newMotorSpeed * 0.1f * (m_motorDirection)));

                                if(Mathf.Abs(currentMotorSpeed) > newMotorSpeed)
                                {
                                        // Above the target speed, torque drops to 10% of
                                        // m_maxForce, with no turbo scaling.
                                        motor.maxMotorTorque = (m_maxForce * 0.1f);
                                }
                        }
                        else
                        {
                                // An inactive wheel brakes toward zero speed. It nearly freewheels
                                // when another wheel on the robot is driving, and otherwise holds
                                // with half force.
                                motor.motorSpeed = 0;

                                //let inactive wheels spin much more if there is a wheel assising in movement
                                if (GetNumActiveWheels() > 0)
                                {
                                        motor.maxMotorTorque = 0.1f;
                                }
                                else
                                {
                                        motor.maxMotorTorque = m_maxForce * 0.5f;
                                }
                        }

                        //send individual updated properties to joint
                        m_wheelJoint.motor = motor;                
                }
                else if(m_partType == ePartType.PTChasis)
                {
                        if (GetWelded())
                        {
                                // CalcHighestVelocityChange reads this value across the robot.
                                m_velocityChange = (m_rootBody.velocity - m_prevVelocity).magnitude;
                                m_prevVelocity = m_rootBody.velocity;
                        }
                }
                
		//thruster behavior
                if (m_activated)
                {
                        m_lastPos = transform.position;

                        //apply force (accelerates while not at full speed)
                        float lerp = Mathf.Clamp01(m_speed / m_maxSpeed);
                        // Force falls from max to min along a 1.5 power curve. At half speed,
                        // 0.5^1.5 ≈ 0.354, so with 30 and 10 the force is about 22.9.
                        m_force = Mathf.Lerp(m_maxForce, m_minForce, Mathf.Pow(lerp, 1.5f));

                        switch (m_partType)
		        {
		                case ePartType.PTThruster:
		                {
                                        // Speed is updated after the force is computed, so each
                                        // step's force uses the previous step's speed.
                                        m_speed = Mathf.Max(Vector2.Dot(transform.up, m_rootBody.velocity) / Time.fixedDeltaTime, 0);

                                        m_rootBody.AddForce(transform.up * m_force);

                                        break;
                                }
                                case ePartType.PTWheel:
                                {
                                        break;
		                        }
                        }
		

		//deactivate if passed the player by certain distance                
                        if (m_lastPos.x > Systems.Game.GetCamera(m_team).transform.position.x + Systems.Game.GetPlayerRange(m_team))
			{
				Activate();
			}
                        else if (m_lastPos.x < Systems.Game.GetCamera(m_team).transform.position.x - Systems.Game.GetPlayerRange(m_team))
			{
				Activate();
			}

                    

			if (transform.position.y > 18.0f)
			{
				Activate();
			}
		}
        }

        public float CalcRobotBaseHeight()
        {
                // Starting from float.MaxValue means the first part visited always replaces it.
                float height = float.MaxValue;
                GetRoot().GetLowestPartHeightRecursive(ref height);
                return height;                
        }

        private void GetLowestPartHeightRecursive(ref float lowest)
        {
                if (transform.position.y < lowest)
                {
                        lowest = transform.position.y;
                }

                foreach (Part child in m_immediateChildParts)
                {
                        if (child != null)
                        {
                                child.GetLowestPartHeightRecursive(ref lowest);
                        }
                }
        }

        public float CalcHighestVelocityChange()
        {
                // Starts at 0, so the result is never negative; only welded chassis update
                // m_velocityChange.
                float highest = 0;
                GetRoot().GetHighestVelocityChangeRecursive(ref highest);
                return highest;
        }

        private void GetHighestVelocityChangeRecursive(ref float highest)
        {
                if (m_velocityChange > highest)
                {
                        highest = m_velocityChange;
                }

                foreach (Part child in m_immediateChildParts)
                {
                        if (child != null)
                        {
                                child.GetHighestVelocityChangeRecursive(ref highest);
                        }
                }
        }

        private void SetTeam(int team)
	{
                // A forced team can still be changed to another team; only clearing it is ignored.
                if (m_forceTeam && team == -1)
                {
                        return;
                }

		m_team = team;

                // Includes managers on inactive child objects.
                Array.ForEach(GetComponentsInChildren<TeamSpriteManager>(true), item =>
                {
                        item.SetTeam(team);
                });
	}

        /// <summary>
        /// Also re-teams this parent part, but not the rest of the robot.
        /// </summary>
        private void AddImmediateChild(Part child, int team = -1)
	{
		SetTeam(team);
                m_immediateChildParts.Add(child);
	}

	private void RemoveImmediateChild(Part orphan)
	{
		if (m_immediateChildParts.Contains(orphan))
		{
			m_immediateChildParts.Remove(orphan);
		}
	}
        
	private void TogglePhysics(bool enabled)
	{
		TogglePhysics(enabled, Vector2.zero);
        }

	/// <summary>
	/// Switches layers recursively, then colliders, then bodies. The velocity is written whether
	/// physics is turned on or off: Collect gives zero, Drop gives the throw velocity.
	/// </summary>
	private void TogglePhysics(bool enabled, Vector2 velocity)
	{
                
		ToggleAllGameObjectPhysics(gameObject, enabled);

                if (enabled)
                {
                        //re-enable what we disabled
                        m_disabledColliders.ForEach(item =>
                        {
                                if(item != null)
                                {
                                        item.enabled = true;
                                }
                        });
                        m_disabledColliders.Clear();
                }
                else
                {
                        //only disable ones that claim to be enabled
                        Component[] colls = GetComponentsInChildren(typeof(Collider2D), true);
                        foreach (Collider2D c in colls)
                        {
                                if (c.enabled && c.gameObject != null && !Utils.MaskIsSet(Constants.LAYER_PART, c.gameObject.layer))
                                {
                                        c.enabled = false;
                                        m_disabledColliders.Add(c);
                                }
                        }
                }

                // m_bodies is filled in Start, so this loop needs Start to have run.
                foreach (Rigidbody2D body in m_bodies)
                {
                        if (enabled == true)
                        {
                                body.bodyType = RigidbodyType2D.Dynamic;
                                body.gravityScale = 1;
                        }
                        else
                        {
                                body.bodyType = RigidbodyType2D.Kinematic;
                                body.gravityScale = 0;
                        }

                        //always set new values
                        body.velocity = velocity;
                        body.angularVelocity = 0;    
                }
        }
        //--------------------------------------------------------
        private void ToggleAllGameObjectPhysics(GameObject root, bool enabled)
	{
                if(root == null)
                {
                        return;
                }
                //change layers
                if (enabled == true)
                {
                        //only change to enabled physics if it's not being held
                        if (BitMask.IsSet(Constants.LAYER_PART, root.layer))
                        {
                                root.layer = (GetWelded()) ? 15 : 8;
                        }
                }
                else if (enabled == false)
                {
                        if (BitMask.IsSet(Constants.LAYER_PART_ENABLED, root.layer))
                        {
			                root.layer = 14;
                        }
                }

                //handle children recursively
                for (int i = 0; i < root.transform.childCount; i++)
                {
                        ToggleAllGameObjectPhysics(root.transform.GetChild(i).gameObject, enabled);
                }
        }
        //--------------------------------------------------------
        public Part FindWeldablePart(int team)
	{
		//get the box collider 
		Collider2D boxCollider = GetComponent<Collider2D>();
                
                if(boxCollider == null)
                {
                        return null;
                }
                
		ContactFilter2D filter;
		filter = new ContactFilter2D();
		filter.useLayerMask = true;
                filter.layerMask = Constants.LAYER_PART_ENABLED;

                //find overlapping children
                Collider2D[] overlapped = new Collider2D[10];                
		// At most 10 overlaps are returned; any beyond that are not seen.
		int num = Physics2D.OverlapCollider(boxCollider, filter, overlapped);
                        
                Part bestPart = null;
                bool bestPartIsWelded = false;
                float bestPartSqrDistance = float.MaxValue;
   
		for (int i = 0; i < num; i++)
		{
                        Collider2D col = overlapped[i];
			if (col != null)
			{
				Part weldablePart = col.GetComponent<Part>();
                                if (weldablePart != null && weldablePart.GetWeldable(team))
				{
                                        // The cast to Vector2 ignores depth (z) when comparing
                                        // distances.
                                        float sqrDistance =
                                                ((Vector2)(transform.position - weldablePart.transform.position)).sqrMagnitude;

					bool hasBetterCandiate = false;
                                        if (bestPart == null)
                                        {                                                
                                                hasBetterCandiate = true;
                                        }
					else if (bestPartIsWelded == false && weldablePart.GetWelded() == true) //prefer welded parts
					{
						hasBetterCandiate = true;
					}
					else if (bestPartIsWelded == weldablePart.GetWelded() && //when candidates have the same status - find closest
							sqrDistance < bestPartSqrDistance)
					{
						hasBetterCandiate = true;
					}

					if (hasBetterCandiate == true)
                                        {
                                                bestPart = weldablePart;
						bestPartIsWelded = weldablePart.GetWelded();
						bestPartSqrDistance = sqrDistance;
                                	}
                                }
                        }
                }

		return bestPart;
	}


        /// <summary>
        /// Sets every active child sprite renderer to newDepth, skipping renderers on the other
        /// team's layer. When sendChildToBack is set, renderers with a PartDepthHelper get order 0
        /// instead.
        /// </summary>
        private void AdjustDepth(int newDepth, bool sendChildToBack)
        {
                //handle child rend
                SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
                for(int i =0; i < spriteRenderers.Length; i++)
                {
                        //avoid changing other team's parts
                        if (m_team == 0 && spriteRenderers[i].gameObject.layer == 17)
                        {
                                continue;
                        }
                        if (m_team == 1 && spriteRenderers[i].gameObject.layer == 16)
                        {
                                continue;
                        }

                        spriteRenderers[i].sortingOrder = newDepth;

			PartDepthHelper depthHelper = spriteRenderers[i].GetComponent<PartDepthHelper>();
			if (depthHelper != null && sendChildToBack)
			{
				spriteRenderers[i].sortingOrder = 0;
			}
				
                }
        }

        /// <summary>
        /// Each call claims a fresh slot from the type's static counter, so Weld gives the part a
        /// new, higher order within its band before applying it.
        /// </summary>
        private void SetDepthByType(bool sendChildToBack)
        {            
                switch (m_partType)
                {
                        case Part.ePartType.PTNull:
                        {
                                m_normalOrderInLayer = NULL_DEPTH_CURRENT;
                                NULL_DEPTH_CURRENT += DEPTH_INCREMENT;
                                break;
                        }
                        case Part.ePartType.PTWheel:
                        {
                                m_normalOrderInLayer = WHEEL_DEPTH_CURRENT;
                                WHEEL_DEPTH_CURRENT += DEPTH_INCREMENT;
                                break;
                        }
                        case Part.ePartType.PTThruster:
                        {
                                m_normalOrderInLayer = THRUSTER_DEPTH_CURRENT;
                                THRUSTER_DEPTH_CURRENT += DEPTH_INCREMENT;
                                break;
                        }
                        case Part.ePartType.PTChasis:
                        {

                                m_normalOrderInLayer = CHASIS_DEPTH_CURRENT;
                                CHASIS_DEPTH_CURRENT += DEPTH_INCREMENT;
                                break;
                        }
                        case Part.ePartType.PTTurbo:
                        {
                                m_normalOrderInLayer = TURBO_DEPTH_CURRENT;
                                TURBO_DEPTH_CURRENT += DEPTH_INCREMENT;
                                break;
                        }
                        case Part.ePartType.PTPlatform:
                        {
                        
                                m_normalOrderInLayer = PLATFORM_DEPTH_CURRENT;
                                PLATFORM_DEPTH_CURRENT += DEPTH_INCREMENT;
                                break;
                        }
                        case Part.ePartType.PTChasisResizable:
                        {
                                m_normalOrderInLayer = CHASISRESIZABLE_DEPTH_CURRENT;
                                CHASISRESIZABLE_DEPTH_CURRENT += DEPTH_INCREMENT;
                                break;
                        }
                        case Part.ePartType.PTDecoration:
                        {

                                m_normalOrderInLayer = DECORATION_DEPTH_CURRENT;
                                DECORATION_DEPTH_CURRENT += DEPTH_INCREMENT;
                                break;
                        }
                }

                AdjustDepth(m_normalOrderInLayer, sendChildToBack);
        }

	/// <summary>
	/// Draws an X made of two diagonal lines around the point.
	/// </summary>
	private static void DebugDrawPoint(Vector3 point, Color color, float size =0.4f, float duration = 0.4f)
	{
		Debug.DrawLine(new Vector3(point.x - size, point.y + size, point.z), new Vector3(point.x + size, point.y - size, point.z), color, duration);
		Debug.DrawLine(new Vector3(point.x - size, point.y - size, point.z), new Vector3(point.x + size, point.y + size, point.z), color, duration);

	}

	//---- Custom coroutines      
        IEnumerator TightenSuspensionCoroutine(float duration, WheelJoint2D wj)
	{
		float elapsedTime = 0.0f;
                m_suspensionAngle = transform.eulerAngles.z + 90 + transform.localEulerAngles.z;
                do
		{
                        JointSuspension2D js = wj.suspension;
                        js.frequency = Mathf.Lerp(0, m_targetWheelSuspension, elapsedTime/ duration);
                        wj.suspension = js;
                        yield return new WaitForFixedUpdate();
			elapsedTime += Time.fixedDeltaTime;
		} while (elapsedTime < duration);
	}
 }
