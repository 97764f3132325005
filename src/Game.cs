using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;
using InControl;

/// <summary>
/// Runs one match: players join during Start, robots are built and tracked in Game, and a scripted
/// tally plays out in GameOver. Its state handlers hang off a StateMachine on the same GameObject,
/// so that component must be present. In verses mode every per-team lookup goes through
/// GetTeamData, which maps any team id onto one of two TeamWorkingData entries.
/// </summary>
public class Game : Singleton<Game>
{
    [Header("Debug")]
    [SerializeField]
    private bool m_skipBuildTime = true;

    [Header("Intro Sequence")]
    [SerializeField]
    private GameObject m_guiJoin;
    [SerializeField]
    private QuestText m_guiJoinText;
    /// <summary>
    /// GetPlayerRange caps this by half the team camera's view width minus 2.
    /// </summary>
    [SerializeField]
    private float m_playerRange;
    [Header("Settings")]
    [SerializeField]
    private float m_guiOrthoSize = 540;
    [SerializeField]
    private float m_gameEndTime = 10;
    [SerializeField]
    private TextAsset m_naughtySwears;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject m_prefabPlayer;
    [SerializeField]
    private GameObject m_prefabTextEffect;
    [SerializeField]
    private GameObject m_prefabEffectScoreHeightFail;
    [SerializeField]
    private GameObject m_prefabEffectScoreHeightSuccess;
    [SerializeField]
    private GameObject m_prefabEffectScoreArriveFirst;
    [SerializeField]
    private GameObject m_prefabEffectBestHeightVerses;
    [SerializeField]
    private GameObject m_prefabEffectMostComplemented;

    [Header("Co-op Mode")]
    [SerializeField]
    private float m_scoreZoneGodzillaOffset = -15;
    [Header("Score values")]
    [SerializeField]
    private int m_winScoreRequired = 1000;
    [SerializeField]
    private float m_scoreHeightRequirement = 10;
    [SerializeField]
    private int m_scoreHeightFail = -1000;
    [SerializeField]
    private int m_scoreHeightSucceed = 1000;
    [SerializeField]
    private int m_scoreArriveFirst = 500;

    [Header("Verses Mode")]
    [SerializeField]
    private bool m_versesMode;
    [SerializeField]
    private float[] m_teamSpawnOffset;
    [SerializeField]
    private float m_timeToActivation;
    [SerializeField]
    private QuestText m_textScore;
    [SerializeField]
    private GameObject m_textPass;
    [SerializeField]
    private GameObject m_textFail;

    [Header("Instances")]
    [SerializeField]
    private CameraGame[] m_cameras;
    [SerializeField]
    private GameObject m_cameraGuiVerses;


    private StateMachine m_state;
    private Part[] m_allParts;
    private Transform m_godzilla;
    /// <summary>
    /// Score shown in m_textScore. Co-op adds to it across the tally; verses resets it per robot
    /// and mirrors that team's m_score.
    /// </summary>
    private float m_score = 0;
    /// <summary>
    /// Dirty flag; while in GameOver, OnUpdateState redraws the score text and flashes it white
    /// whenever this is true. It starts true so the first GameOver frame draws once.
    /// </summary>
    private bool m_scoreChanged = true;
    private Color m_scoreColour = Color.white;
    /// <summary>
    /// Team whose robot first crossed the finish line; the verses tally shows this team first and
    /// gives it the arrive-first bonus.
    /// </summary>
    private int m_firstTeam;
    /// <summary>
    /// Counts down during Game; while above zero, players can still join and GetCanActivate returns
    /// false.
    /// </summary>
    private float m_activationTimer;
    private bool m_reachedEnd = false;
    /// <summary>
    /// Stays -1 until a finish is reached, so GetEndReached reports false before then.
    /// </summary>
    private float m_gameEndTimer = -1;
    /// <summary>
    /// Time Escape has been held; only a hold longer than 0.6 s returns to the menu.
    /// </summary>
    private float m_escapeHeldTimer = 0;
    private StringCensor m_stringCensor;
    private MenuTransition m_transition;
    /// <summary>
    /// Time the Start state has had enough players, reset to 0 whenever the count drops too low.
    /// </summary>
    private float m_startTimer;

    // Team data
    private TeamWorkingData[] m_teams = new TeamWorkingData[]
    {
        new TeamWorkingData() { m_id = 0},
        new TeamWorkingData() { m_id = 1}
    };

    //-----------------------------------------------------------------------------
    // Complements
    //-----------------------------------------------------------------------------
    private List<ComplementPlr> m_complementPlrs = new List<ComplementPlr>();

    /// <summary>
    /// Per web-controller player record of accepted compliments: one count per team and the time of
    /// the last accepted one, used for the 8 second cooldown and the most-complemented vote.
    /// </summary>
    class ComplementPlr
    {
        public int m_countA;
        public int m_countB;
        public float m_lastCommentTime;
        public int m_id     = -1;
    }
    //-----------------------------------------------------------------------------
    // Public static access functions
    //-----------------------------------------------------------------------------
    public static bool VersesMode
    {
        // Static so other objects can query the mode without a reference; false when no instance
        // has registered yet.
        get { return m_instance == null ? false : m_instance.m_versesMode; }
    }

    //-----------------------------------------------------------------------------
    // Public access functions
    //-----------------------------------------------------------------------------
    public Transform GetGodzilla()
    {
        return m_godzilla;
    }
    public float GetPlayerRange(int team = -1)
    {
        // Takes the smaller of the configured range and half the camera width minus 2. Example:
        // range 20, camera width 30 gives min(20, 13) = 13; without a camera the configured range
        // is returned.
        return Mathf.Min(m_playerRange, GetCamera(team) == null ? m_playerRange : GetCamera(team).GetOrthoWidth() * 0.5f - 2);
    }
    public Part GetMainRobotRoot(int team = -1)
    {
        return GetTeamData(team).m_robotRoot;
    }
    public bool GetGameStarted()
    {
        // True only in the Game state, not during Start or GameOver.
        return m_state.GetInState(eState.Game);
    }
    public bool GetVersesMode()
    {
        return m_versesMode;
    }
    public CameraGame[] GetCameras()
    {
        return m_cameras;
    }
    public CameraGame GetCamera(int team = -1)
    {
        return GetTeamData(team).m_camera;
    }
    public bool GetCanActivate()
    {
        return m_activationTimer <= 0;
    }
    public float GetTimeToActivation()
    {
        return m_activationTimer;
    }
    public bool GetEndReached()
    {
        // True only while the end countdown is still running, since m_gameEndTimer starts at -1
        // and counts down to zero or below.
        return m_gameEndTimer > 0;
    }
    public float GetGameEndTimer()
    {
        return m_gameEndTimer;
    }
    public eState GetState()
    {
        return m_state.GetState<eState>();
    }
    public float GetSpawnOffset(int team)
    {
        return m_teamSpawnOffset[team];
    }
    public TeamWorkingData GetTeamData(int teamId)
    {
        // Ids below 1 and every id in co-op map to entry 0, and any id of 1 or more in verses maps
        // to entry 1. So team -1 gives entry 0, and team 3 in verses gives entry 1.
        return m_teams[teamId < 1 || !m_versesMode ? 0 : 1];
    }
    //-----------------------------------------------------------------------------
    public void OnWelded(Part part, int team)
    {
        // Records the weld time against the part; Complement later uses these entries to pick a
        // part that has been welded long enough.
        GetTeamData(team).m_weldedParts.Add(part, Time.timeSinceLevelLoad);
    }
    //-----------------------------------------------------------------------------
    // Unity Functions
    //-----------------------------------------------------------------------------
    void Awake()
    {
        // Registered first so VersesMode and other singleton lookups work for objects that start
        // after this one.
        SetSingleton();
        // Get camera
        if (m_cameras == null || m_cameras.Length == 0)
        {
            // Falls back to every CameraGame in the scene when none were assigned in the
            // inspector.
            m_cameras = FindObjectsOfType<CameraGame>();
        }
        foreach (CameraGame camera in m_cameras)
        {
            // Binds each camera to its team entry; in co-op every camera maps to entry 0, so the
            // last one found wins.
            GetTeamData(camera.GetTeam()).m_camera = camera;
        }

        // Swear filter
        m_stringCensor = new StringCensor(m_naughtySwears);
        if (Systems.Main.DualScreenActive && m_cameraGuiVerses != null)
        {
            m_cameraGuiVerses.SetActive(true);
        }
    }
    //-----------------------------------------------------------------------------
    IEnumerator Start()
    {
        // The screen starts covered by the transition, which is only lifted after the 2 second
        // wait below.
        m_transition = MenuTransition.StartMiddle(new Vector2(0, 500));

        m_state = GetComponent<StateMachine>();
        // The state machine invokes these handlers, so all per-state logic runs from OnEnterState
        // and OnUpdateState rather than from Update.
        m_state.m_actionsOnEnterState += OnEnterState;
        m_state.m_actionsUpdateState += OnUpdateState;
        m_state.CallbackOnExit += OnExitState;

        // Find godzilla
        var godzilla = GameObject.Find("Godzilla");
        if (godzilla != null)
        {
            m_godzilla = godzilla.transform;
        }

        // Saves the authored text colour so UncolourText can restore it after each white flash.
        m_scoreColour = m_textScore.GetComponent<TextMesh>().color;


        // Activation
        if (m_skipBuildTime && Application.isEditor)
        {
            m_activationTimer = 1.0f;
        }
        else
        {
            m_activationTimer = m_timeToActivation;
        }

        yield return new WaitForSeconds(2);

        // Parts are gathered after the wait; OnEnterState gathers them again on entering Game so
        // parts spawned since then are included.
        m_allParts = FindObjectsOfType<Part>();

        m_transition.TransitionIn(null, true);

        UpdateGuiJoin();
    }

    void OnEnterState(string oldState, string newState)
    {
        switch (m_state.GetState<eState>())
        {
            case eState.Game:
                {
                    StartCoroutine(CoroutinePlaySirenLoop(4));
                    // Start shake
                    foreach (var camera in m_cameras)
                    {
                        camera.Shake(0.6f, 0, 0.15f);
                    }

                    SystemAudio.Play("AudioVocMatchIntro");

                    // Get all parts
                    m_allParts          = FindObjectsOfType<Part>();

                    // Complements
                    Singleton<SystemWebGameController>.Get.AddInputCallback("TeamA", CallbackComplementTeamA);
                    Singleton<SystemWebGameController>.Get.AddInputCallback("TeamB", CallbackComplementTeamB);
                }
                break;

            case eState.GameOver:
                // Remove callback
                Singleton<SystemWebGameController>.Get.RemoveInputCallbacks("TeamA");
                Singleton<SystemWebGameController>.Get.RemoveInputCallbacks("TeamB");
                StartCoroutine(CoroutinePlaySirenLoop(4));

                // Co-op and verses use separate tally coroutines; both end by reloading the scene.
                if (VersesMode)
                {
                    StartCoroutine(CoroutineGameOverVerses());
                }
                else 
                {
                    StartCoroutine(CoroutineGameOver()); 
                }
                break;
        }
    }
    void OnUpdateState(string name)
    {
        switch (m_state.GetState<eState>())
        {
            case eState.Start:
                UpdatePlayerAssign();
                // Verses needs two players outside the editor, while the editor and co-op need
                // one. The countdown then must exceed 3 s in verses or 0.5 s in co-op before Game
                // starts.
                if (Systems.Players.GetNumPlayers() >= (VersesMode && !Application.isEditor ? 2 : 1))
                {
                    m_startTimer += Time.deltaTime;
                    if (m_startTimer > (m_versesMode?3:0.5f))
                    {
                        m_state.SetState(eState.Game);
                    }
                }
                else
                {
                    // Falling below the required count restarts the countdown from zero.
                    m_startTimer = 0;
                }
                break;

            case eState.Game:
                UpdateGame();
                break;

            case eState.GameOver:
                if (m_scoreChanged)
                {
                    m_scoreChanged = false;

                    // Only redraws when a tally step flagged a change, which avoids setting the
                    // text every frame.
                    m_textScore.SetText("ROMANCE\n" + m_score.ToString());

                    m_textScore.GetComponent<TextMesh>().color = Color.white;
                    // Invoke finds the method by name, so renaming UncolourText breaks the flash
                    // revert silently.
                    Invoke("UncolourText", 0.15f);
                }
                break;
        }
    }
    void OnExitState()
    {
    }
    void OnDestroy()
    {
        // Remove callback
        if (Singleton<SystemWebGameController>.GetValid())
        {
            Singleton<SystemWebGameController>.Get.RemoveInputCallbacks("TeamA");
            Singleton<SystemWebGameController>.Get.RemoveInputCallbacks("TeamB");
        }
    }

    //-----------------------------------------------------------------------------
    private void UpdateGuiJoin()
    {
        if(m_versesMode)
        {
            int team = 0;
            if (m_versesMode)
            {
                // The next joiner's team follows player-count parity: 0 players gives team A, 1
                // gives team B, 2 gives team A again.
                team = Systems.Players.GetNumPlayers() % 2;
            }

            // Layer 16 for team 0 and 17 for team 1, the same layers the verses game-over toggles
            // in each camera's culling mask.
            m_guiJoin.layer                 = team == 0 ? 16 : 17;
            for (int i = 0; i < m_guiJoin.transform.childCount; i++)
            {
                var child                   = m_guiJoin.transform.GetChild(i).gameObject;
                int layer                   = team == 0 ? 16 : 17;
                m_guiJoin.layer             = layer;
                child.layer                 = layer;
            }
            m_guiJoinText.text              = team == 0 ? "JOIN\n TEAM A?" : "JOIN\n TEAM B?";
        }
    }
    private void UpdatePlayerAssign()
    {
        // Work out team assignment
        int team                            = 0;
        if(m_versesMode)
        {
            int numA                            = Systems.Players.GetNumPlayersInTeam(0);
            int numB                            = Systems.Players.GetNumPlayersInTeam(1);
            // A new player joins the smaller team, and ties go to team 0. Example: A has 2 and B
            // has 1, so the joiner goes to B.
            if(numB < numA)
            {
                team                            = 1;
            }
        }

        // Flash text
        if(Utils.GetTimeIncrementPassed(0.5f))
        {
            // Toggles visibility on each 0.5 s step to make the join prompt blink.
            m_guiJoin.SetActive(!m_guiJoin.activeSelf);
        }

        // Update new player assignments
        var playerData = Systems.Players.UpdateAssignPlayersOnButtonPress();
        if(playerData != null && m_versesMode)
        {
            // Only done in verses mode; co-op players keep their default team.
            playerData.AssignTeam(team);

            UpdateGuiJoin();
        }

        // Create players
        foreach (var player in Systems.Players.GetPlayers())
        {
            if(player.GetNeedsGameObject())
            {
                player.OnCreatingGameObject();
                // New players spawn at the join prompt's position.
                Vector2 initPos                 = m_guiJoin.transform.position;

                // Create player object
                GameObject go                   = ExtentionsMethodsPool.Spawn(m_prefabPlayer, initPos);
                Player p                        = go.GetComponent<Player>();
                p.Initialise(player.GetId());
                if(!m_versesMode)
                {
                    // In co-op the prompt moves one unit right after each spawn, so the next
                    // player appears beside the last rather than on top of them.
                    m_guiJoin.transform.Translate(Vector3.right);
                }

            }
        }

        // Remove
        foreach (var player in Systems.Players.GetPlayers())
        {
            // A player pressing quit has their object destroyed and is unassigned. The loop breaks
            // after the first such player, so at most one leaves per call.
            if(player.GetInput().MenuQuit.IsPressed)
            {
                if (player.GetGameObject() != null)
                {
                    Destroy(player.GetGameObject());
                }
                Systems.Players.UnassignPlayer(player);

                UpdateGuiJoin();
                break;
            }
        }
    }
    //-----------------------------------------------------------------------------
    void UpdateGame()
    {
        // During the activation window, UpdateGame keeps handling joins and quits exactly as the
        // Start state did.
        if (m_activationTimer > 0)
        {
            // Update player join
            UpdatePlayerAssign();

            m_activationTimer -= Time.deltaTime;
        }
        else
        {
            m_guiJoin.SetActive(false);
        }

        // Main logic
        foreach (var teamData in m_teams)
        {
            // Skips a team that already has a robot when the state is not Game.
            if (teamData.m_robotRoot != null && !m_state.GetInState(eState.Game))
            {
                continue;
            }

            // Look for new robot
            if (Utils.GetTimeIncrementPassed(1.1344354f))
            {
                // Search
                int mostParts = 1;
                float rangeTotal = GetPlayerRange(teamData.m_id) + 5;
                // Cleared before the scan, so a team whose robot broke up or left view ends up
                // with no robot.
                teamData.m_robotRoot = null;
                foreach (var part in m_allParts)
                {
                    // Attached parts are skipped, so only the root of each robot is considered.
                    if (part == null || part.GetAttached())
                    {
                        continue;
                    }

                    if (!part.GetWelded() || !part.CheckTeam(teamData.m_id))
                    {
                        continue;
                    }
                    int partCount = part.GetTotalRobotParts();
                    // Strictly greater, so of two equal robots the one found first in m_allParts
                    // wins. Example: candidates with 3 and 5 parts give the 5-part robot.
                    if (partCount > mostParts) // Prioritises the robot with the most parts
                    {
                        // The robot must be within the player range plus 5 units horizontally and
                        // within 15 units vertically of the team's camera.
                        if (teamData.m_camera != null && Mathf.Abs(part.transform.position.x - teamData.m_camera.transform.position.x) < rangeTotal)
                        {
                            if (Mathf.Abs(part.transform.position.y - teamData.m_camera.transform.position.y) < 15)
                            {
                                mostParts = partCount;
                                teamData.m_robotRoot = part;
                            }
                        }
                    }
                }
            }

            // Check for finish
            if (teamData.m_robotRoot != null && !m_reachedEnd)
            {
                RunningAverage avg = new RunningAverage();
                // Uses the mean x of every part in the tree, so one part reaching out ahead is not
                // enough to finish.
                GetAvgPartX(ref avg, teamData.m_robotRoot);

                if (avg.GetAverage() > (m_godzilla.position.x + m_scoreZoneGodzillaOffset))
                {
                    // Records the crossing team even when the end does not start, such as in
                    // verses while the other team has no robot.
                    m_firstTeam = teamData.m_id;
       
                    // End condition different depending on mode
                    if (!m_versesMode)
                    {
                        m_reachedEnd = true;
                        m_gameEndTimer = m_gameEndTime;
                    }
                    else if (m_versesMode && GetTeamData(GetOtherTeam(m_firstTeam)).m_robotRoot != null)
                    {
                        m_reachedEnd = true;
                        m_gameEndTimer = m_gameEndTime;
                    }
                }

                // Siren
                if (m_reachedEnd)
                {
                    // Runs once: after m_reachedEnd is set, later teams and frames skip this
                    // block.
                    SystemAudio.Play("AudioSirenLong");
                }
            }

        }

        // End
        if (m_reachedEnd)
        {
            // Counts down from m_gameEndTime. GameOver needs team 0's robot, and in verses also
            // team 1's; if one is missing, the check repeats each frame.
            m_gameEndTimer -= Time.deltaTime;
            if (m_gameEndTimer <= 0)
            {
                m_gameEndTime = 0;

                // Only allow end if the robots are still alive
                if (GetMainRobotRoot(0) != null)
                {
                    if(!m_versesMode || GetMainRobotRoot(1) != null)
                    {
                        m_state.SetState(eState.GameOver);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Depth-first walk over the part tree that adds each part's x to avg. Parts at x 2, 4 and 9
    /// average to 5, and a null root adds nothing.
    /// </summary>
    void GetAvgPartX(ref RunningAverage avg, Part part)
    {
        if (part == null)
        {
            return;
        }

        avg.AddValue(part.transform.position.x);
        foreach (var child in part.GetImmediateChildParts())
        {
            GetAvgPartX(ref avg, child);
        }
    }
    //-----------------------------------------------------------------------------
    void Update()
    {
        // Escape hatch
        if (Input.GetKey(KeyCode.Tab) && Input.GetKeyDown(KeyCode.E))
        {
            // Tab plus E forces GameOver with team 0 treated as first across.
            m_firstTeam = 0;
            m_state.SetState(eState.GameOver);
        }

        // Return to menu
        if (Input.GetKey(KeyCode.Escape))
        {
            m_escapeHeldTimer += Time.deltaTime;
            if (m_escapeHeldTimer > 0.6f)
            {
                // Players are reset before loading the menu so joins are not carried into the next
                // scene.
                Systems.Players.Reset();
                SceneManager.LoadScene("SceneMenuMain");
            }
        }
        else
        {
            m_escapeHeldTimer = 0;
        }

        // Reset level
        if(Input.GetKeyUp(KeyCode.F5))
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        // About 16 times a second, measures each tracked robot's height. Co-op only measures
        // m_firstTeam, which stays 0 unless a crossing set it.
        if (Utils.GetTimeIncrementPassed(0.0632164f))
        {
            for(int b = 0; b < (VersesMode ? 2 : 1); b++)
            {
                int team = (b == 0 ? m_firstTeam : GetOtherTeam(m_firstTeam));
                // Indexes m_teams directly by team id rather than going through GetTeamData.
                TeamWorkingData teamData = m_teams[team];
                var part = teamData.m_robotRoot;
                if (part == null) { continue; }

                var parts = part.GetAllRobotParts();

                Part bottom = null;
                Part top = null;
                float maxTop = float.MinValue;
                float minBottom = float.MaxValue;
                foreach (Part child in parts)
                {
                    var bounds = child.GetComponent<Collider2D>().bounds;
                    // The lowest collider bottom and highest collider top are tracked separately,
                    // possibly on different parts.
                    if (bottom == null || minBottom > bounds.min.y)
                    {
                        bottom = child;
                        minBottom = bounds.min.y;
                    }

                    if (top == null || maxTop < bounds.max.y)
                    {
                        top = child;
                        maxTop = bounds.max.y;
                    }
                }

                teamData.m_topPart = top;
                if (top != null)
                {
                    // Height spans the lowest bottom to the highest top. Bottoms at -1 and 0.5
                    // with tops at 3 and 4 give 4 - (-1) = 5, and the verses tally compares this
                    // value to pick best height.
                    teamData.m_height = maxTop - minBottom;
                }
            }
        }
    }
    void LateUpdate()
    {
        // Set position
        transform.position = m_cameras[0].GetPositionWithoutShake().WithZ(20);

        // Rescale based on ortho camera
        float camOrtho = m_cameras[0].GetOrthoSize();
        // Scales with the first camera's zoom. Ortho 11.25 with m_guiOrthoSize 540 gives 11.25 *
        // 48 / 540 = 1, and doubling the ortho doubles the scale.
        float scale = (camOrtho * 24 * 2) / m_guiOrthoSize;
        transform.localScale = Vector3.one * scale;
    }
    //-----------------------------------------------------------------------------
    // Helpers
    //-----------------------------------------------------------------------------
    private static int GetOtherTeam(int team)
    {
        // Any id other than 1 maps to 1, so -1 and 0 both give 1.
        return (team == 1) ? 0 : 1;
    }
    //-----------------------------------------------------------------------------
    // Coroutines
    //-----------------------------------------------------------------------------
    private IEnumerator CoroutineGameOver()
    {
        // Waits up to 100 polls of 0.1 s, about 10 seconds, for the first team's robot and
        // Godzilla to exist.
        for (int i = 0; i < 100 && (GetMainRobotRoot(m_firstTeam) == null || m_godzilla == null); i++ )
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (GetMainRobotRoot(m_firstTeam) == null || m_godzilla == null)
        {
            Debug.LogError("no robot!");
            // Without a robot or Godzilla the tally cannot run, so the scene reloads.
            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            yield break;
        }

        // Enable Winner / Loser animations
        foreach(var player in Systems.Players.GetPlayers())
        {
            if(player.GetGameObject())
            {
                // Team -1 is passed to every TeamSpriteManager on each player, including inactive
                // ones.
                System.Array.ForEach(player.GetGameObject().GetComponentsInChildren<TeamSpriteManager>(true), item => item.SetTeam(-1));
            }
            player.GetPlayer().OnTallyStart();
        }

        foreach(var workingData in m_teams)
        {
            if(workingData.m_robotRoot != null)
            {
                workingData.m_robotRoot.GetAllRobotParts().ForEach(item => item.OnTallyStart());
            }
        }

        // Show stats
        int teamId                      = 0;
        // GetMainRobotRoot with no argument resolves to team 0, which holds the only robot in
        // co-op.
        float height                    = GetGroundHeightUnderBot(GetMainRobotRoot());
        foreach (var camera in m_cameras)
        {
            camera.SetGameOverCameraHeight(height);
            camera.StartGameOver(GetMainRobotRoot(teamId));
        }
        StartCoroutine(CoroutinePlaySirenLoop(3));

        yield return new WaitForSeconds(2.5f);

        // Start shake
        foreach (var camera in m_cameras)
        {
            camera.Shake(0.6f, 0, 0.15f);
        }

        // Show score
        m_textScore.gameObject.SetActive(true);
        m_textScore.SetText("ROMANCE\n0");
        m_scoreChanged                  = true;

        SystemAudio.Play("AudioSchwing");
        SystemAudio.StopMusic(0.2f);
        yield return new WaitForSeconds(0.5f);

        // The line starts at the ground under the robot and rises 1.5 units a second, and parts
        // are scored as it passes them.
        height                          = GetGroundHeightUnderBot(GetMainRobotRoot());
        float heightStart               = height;
        foreach (var camera in m_cameras)
        {
            camera.SetGameOverCameraHeight(height);
        }
        float speed                     = 1.5f;
        int tallySoundInc               = 0;

        // Display all parts
        var teamData                    = m_teams[teamId];
        Part root                       = teamData.m_robotRoot;
        var parts                       = root.GetAllRobotParts();
        // Parts that opt out of tallying are dropped, and the rest are ordered bottom to top so
        // they are reached in the same order the line rises.
        parts.RemoveAll(item => !item.ShouldTally());
        parts.Sort((a, b) => a.transform.position.y.CompareTo(b.transform.position.y));

        float lastComplementHeight      = -100;
        int partIndex                   = 0;
        float timeToNextTally           = 0;
        while (partIndex < parts.Count)
        {
            timeToNextTally             -= Time.deltaTime;
            // At most one part is scored per 0.2 s. A part waits until the line has passed its y,
            // and the loop runs one step per frame.
            if(timeToNextTally <= 0)
            {
                Part target = parts[partIndex];
                if (height > target.transform.position.y)
                {
                    // Compliments are only allowed after the line has risen more than 2 units
                    // since the last part that had one. The height is recorded only when the
                    // scored part actually has a compliment.
                    bool allowComplement    = (height - lastComplementHeight) > 2;
                    if (allowComplement)
                    {
                        if(target.GetHasComplement())
                        {
                            lastComplementHeight    = height;
                        }
                    }

                    float newScore          = target.Tally(heightStart, allowComplement);
                    m_score                 += newScore;
                    m_scoreChanged          = true;

                    timeToNextTally         = 0.2f;
                    partIndex++;

                    SystemAudio.Play("AudioTallyBase");
                    if (newScore > 0)
                    {
                        List<AudioHandle> handles = null;
                        // Pitch rises from 0.65 to 1.5 over the first 30 scoring parts and then
                        // holds. For example, the 16th scoring part has tallySoundInc 15, which
                        // gives pitch 1.075.
                        SystemAudio.Play(SystemAudio.GetCue("AudioTallyInc"), null, 0.0f, out handles, 1.0f, Mathf.Lerp(0.65f, 1.5f, Mathf.InverseLerp(0, 30, tallySoundInc)));
                        tallySoundInc++;
                    }
                    if (newScore >= 100)
                    {
                        SystemAudio.Play(SystemAudio.GetCue("AudioTallyBig"));
                    }
                }
            }

            height                          += speed * Time.deltaTime;
            foreach(CameraGame camera in m_cameras)
            {
                camera.SetGameOverCameraHeight(height);
            }
            yield return null;
        }

        SystemAudio.Play("AudioSirenLong");
        yield return new WaitForSeconds(0.5f);

        // Check score
        float scoreHeight               = height - heightStart;
        if (scoreHeight > m_scoreHeightRequirement)
        {
            if (m_prefabEffectScoreHeightSuccess != null)
            {
                ExtentionsMethodsPool.Spawn(m_prefabEffectScoreHeightSuccess, transform.position + new Vector3(0, 0.5f));
            }
            m_score                         += m_scoreHeightSucceed;
            SystemAudio.Play("AudioTallyEnd");
        }
        else
        {
            if (m_prefabEffectScoreHeightFail != null)
            {
                ExtentionsMethodsPool.Spawn(m_prefabEffectScoreHeightFail, transform.position + new Vector3(0, 0.5f));
            }
            m_score                         += m_scoreHeightFail;
            SystemAudio.Play("AudioTallyFail");

        }
        m_scoreChanged = true;

        // Shake
        foreach (var camera in m_cameras)
        {
            camera.Shake(0.6f, 0, 0.15f);
        }
        yield return new WaitForSeconds(1.5f);

        // Back to tiny
        foreach (var camera in m_cameras)
        {
            camera.EndGameOver();
        }
        yield return new WaitForSeconds(1.0f);
        // Flash result text until user input
        bool first                      = true;
        // Decided once, from the score after the height bonus or penalty.
        bool didWin                     = m_score >= m_winScoreRequired;
        GameObject gameOverText         = didWin ? m_textPass : m_textFail;
        
        // Blinks the result until MenuOk is pressed. The first visible blink alone triggers shake,
        // sounds, music and sirens.
        while(!SystemInput.GetMenuInputDown(eInputButton.MenuOk))
        {
            if(Utils.GetTimeIncrementPassed(0.3f))
            {
                gameOverText.SetActive(!gameOverText.activeSelf);
                if (first && gameOverText.activeSelf)
                {
                    foreach (var camera in m_cameras)
                    {
                        camera.Shake(1, 0.3f, 0.15f);
                    }

                    SystemAudio.Play("AudioSchwing");
                    if (didWin)
                    {
                        SystemAudio.Play("AudioResultSuccess");
                    }
                    else
                    {
                        SystemAudio.Play("AudioResultFail");
                    }
                    SystemAudio.PlayMusic("AudioMusic", 0);

                    StartCoroutine(CoroutinePlaySirenLoop(4, 0.6f));
                    first                   = false;
                }
            }
            yield return null;
        }

        // Restart
        MenuTransition.StartTransitionOut(() =>
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }, new Vector2(0, 500));
    }
    /// <summary>
    /// Casts down from y 25 for 50 units at the robot's x against Ground layers and returns the y
    /// of the hit. A hit 22 units down gives 3, and a miss or null bot gives 0.
    /// </summary>
    private float GetGroundHeightUnderBot(Part bot)
    {
        if(bot == null)
        {
            Debug.LogError("GetGroundHeightUnderBot: bot is null");
            return 0;
        }
        float start         = 25;
        float distance      = 50;
        RaycastHit2D hit    = Physics2D.Raycast(new Vector2(bot.transform.position.x, start), Vector2.down, distance, Constants.GetLayerMask(eLayers.Ground));
        if (hit.collider != null)
        {
            return start - hit.distance;
        }
        return 0;
    }
    private IEnumerator CoroutineGameOverVerses()
    {
        for (int i = 0; i < 100 && (GetMainRobotRoot(m_firstTeam) == null || m_godzilla == null); i++)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (GetMainRobotRoot(m_firstTeam) == null || m_godzilla == null)
        {
            Debug.LogError("no robot!");
            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            yield break;
        }

        // Enable Winner / Loser animations
        foreach (var player in Systems.Players.GetPlayers())
        {
            player.GetPlayer().OnTallyStart();
        }

        foreach (var teamData in m_teams)
        {
            if (teamData.m_robotRoot != null)
            {
                teamData.m_robotRoot.GetAllRobotParts().ForEach(item => item.OnTallyStart());
            }
        }

        // Scores
        int bestHeightTeam              = m_teams[0].m_height > m_teams[1].m_height ? 0 : 1;

        // Most complemented
        UpdateMostComplemented();
        int mostComplementedTeam        = -1;
        // An equal count leaves -1, so neither team gets the bonus.
        if(m_teams[0].m_complements != m_teams[1].m_complements)
        {
            mostComplementedTeam        = m_teams[0].m_complements > m_teams[1].m_complements ? 0 : 1;
        }

        // Tally robot
        for (int robotsTallied = 0; robotsTallied < (VersesMode ? 2 : 1); robotsTallied++)
        {
            int teamId                      = (robotsTallied == 0 ? m_firstTeam : GetOtherTeam(m_firstTeam));
            TeamWorkingData teamData        = m_teams[teamId];
            Part root                       = teamData.m_robotRoot;
            float height                    = GetGroundHeightUnderBot(GetMainRobotRoot(teamId));
            foreach (CameraGame presentCamera in m_cameras)
            {
                presentCamera.SetGameOverCameraHeight(height);
                presentCamera.StartGameOver(GetMainRobotRoot(teamId));
                // Each camera shows the tallied team's layer (16 or 17) and hides the other, so
                // only that team's layer-tagged objects are visible.
                presentCamera.GetCamera().cullingMask = BitMask.SetAt(presentCamera.GetCamera().cullingMask, teamId == 0 ? 16 : 17);
                presentCamera.GetCamera().cullingMask = BitMask.UnsetAt(presentCamera.GetCamera().cullingMask, teamId == 0 ? 17 : 16);
            }
            StartCoroutine(CoroutinePlaySirenLoop(3));

            yield return new WaitForSeconds(2.5f);

            // Start shake
            foreach (var camera in m_cameras)
            {
                camera.Shake(0.6f, 0, 0.15f);
            }

            // Show score
            m_textScore.gameObject.SetActive(true);
            m_textScore.SetText("ROMANCE\n0");

            SystemAudio.Play("AudioSchwing");
            // The display resets for each robot; below, it mirrors the team's own running score.
            m_score         = 0;
            m_scoreChanged                  = true;
            SystemAudio.StopMusic(0.2f);
            yield return new WaitForSeconds(0.5f);

            height                          = GetGroundHeightUnderBot(GetMainRobotRoot(teamId));
            float heightStart               = height;
            foreach (var camera in m_cameras)
            {
                camera.SetGameOverCameraHeight(height);
            }
            float speed                     = 1.5f;

            // Start giving points
            {
                // Display all parts
                var parts                       = root.GetAllRobotParts();
                // Same bottom-to-top tally as co-op, with the points added to the team's m_score.
                parts.RemoveAll(item => !item.ShouldTally());
                parts.Sort((a, b) => a.transform.position.y.CompareTo(b.transform.position.y));

                float lastComplementHeight      = -100;
                int partIndex                   = 0;
                float timeToNextTally           = 0;
                int tallySoundInc               = 0;
                while (partIndex < parts.Count)
                {
                    timeToNextTally             -= Time.deltaTime;
                    if (timeToNextTally <= 0)
                    {
                        Part target = parts[partIndex];
                        if (height > target.transform.position.y)
                        {
                            bool allowComplement    = (height - lastComplementHeight) > 2;
                            if(allowComplement)
                            {
                                if(target.GetHasComplement())
                                {
                                    lastComplementHeight    = height;
                                }
                            }
                            float newScore          = target.Tally(heightStart, allowComplement);
                            teamData.m_score        += newScore;
                            m_score                 = teamData.m_score;
                            // The display only reflashes when the part earned points.
                            m_scoreChanged          = newScore > 0;

                            timeToNextTally = 0.2f;
                            partIndex++;

                            SystemAudio.Play("AudioTallyBase");
                            if (newScore > 0)
                            {
                                List<AudioHandle> handles = null;
                                SystemAudio.Play(SystemAudio.GetCue("AudioTallyInc"), null, 0.0f, out handles, 1.0f, Mathf.Lerp(0.65f, 1.5f, Mathf.InverseLerp(0, 30, tallySoundInc)));
                                tallySoundInc++;
                            }
                            if(newScore > 100)
                            {
                                SystemAudio.Play(SystemAudio.GetCue("AudioTallyBig"));
                            }
                        }
                    }

                    height += speed * Time.deltaTime;
                    foreach (CameraGame camera in m_cameras)
                    {
                        camera.SetGameOverCameraHeight(height);
                    }
                    yield return null;
                }
            }

            SystemAudio.Play("AudioSirenLong");
            yield return new WaitForSeconds(1.8f);

            // Check arrive first
            if (m_firstTeam == teamId)
            {
                if (m_prefabEffectScoreArriveFirst != null)
                {
                    ExtentionsMethodsPool.Spawn(m_prefabEffectScoreArriveFirst, transform.position + new Vector3(0, 2));
                }
                SystemAudio.Play("AudioTallyEnd");
                teamData.m_score += m_scoreArriveFirst;
                m_score                         = teamData.m_score;
                m_scoreChanged                  = true;
                yield return new WaitForSeconds(1.8f);
            }

            // Check best height
            if (bestHeightTeam == teamId)
            {
                if(m_prefabEffectBestHeightVerses != null)
	            {
                    ExtentionsMethodsPool.Spawn(m_prefabEffectBestHeightVerses, transform.position + new Vector3(0, 1));
                }
                teamData.m_score                += m_scoreHeightSucceed;
                SystemAudio.Play("AudioTallyEnd");
                m_score                         = teamData.m_score;
                m_scoreChanged                  = true;

                // Shake
                foreach (var camera in m_cameras)
                {
                    camera.Shake(0.6f, 0, 0.15f);
                }
                yield return new WaitForSeconds(1.8f);
            }

            // Most complements
            if (mostComplementedTeam == teamId)
            {
                if (m_prefabEffectMostComplemented != null)
                {
                    ExtentionsMethodsPool.Spawn(m_prefabEffectMostComplemented, transform.position + new Vector3(0, 1));
                }
                teamData.m_score                += m_scoreHeightSucceed;
                SystemAudio.Play("AudioTallyEnd");
                m_score                         = teamData.m_score;
                m_scoreChanged                  = true;

                // Shake
                foreach (var camera in m_cameras)
                {
                    camera.Shake(0.6f, 0, 0.15f);
                }
                yield return new WaitForSeconds(2f);
            }
        }

        yield return new WaitForSeconds(0.5f);

        // Who won?
        int winningTeam                 = m_teams[1].m_score > m_teams[0].m_score ? 1 : 0;
        foreach (var camera in m_cameras)
        {
            camera.EndGameOver(winningTeam);
            // Cameras switch to the winner's layer and hide the loser's.
            camera.GetCamera().cullingMask = BitMask.SetAt(camera.GetCamera().cullingMask, winningTeam == 0 ? 16 : 17);
            camera.GetCamera().cullingMask = BitMask.UnsetAt(camera.GetCamera().cullingMask, winningTeam == 0 ? 17 : 16);
        }
        m_textScore.gameObject.SetActive(false);
        yield return new WaitForSeconds(1.5f);

        // Show winning score
        m_score                         = m_teams[winningTeam].m_score;
        m_scoreChanged                  = true;
        m_textScore.gameObject.SetActive(true);

        // Flash result text until user input
        bool first                      = true;
        GameObject gameOverText         = m_textPass;

        while (!SystemInput.GetMenuInputDown(eInputButton.MenuOk))
        {
            if (Utils.GetTimeIncrementPassed(0.3f))
            {
                gameOverText.SetActive(!gameOverText.activeSelf);
                if (first && gameOverText.activeSelf)
                {
                    foreach (var camera in m_cameras)
                    {
                        camera.Shake(1, 0.3f, 0.15f);
                    }

                    SystemAudio.Play("AudioSchwing");
                    SystemAudio.Play("AudioResultSuccess");
                    SystemAudio.PlayMusic("AudioMusic", 0);

                    StartCoroutine(CoroutinePlaySirenLoop(4, 0.6f));
                    first                   = false;
                }
            }
            yield return null;
        }

        // Restart
        MenuTransition.StartTransitionOut(() =>
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);

        }, new Vector2(0, 500));
    }
    //-----------------------------------------------------------------------------
    // Util
    //-----------------------------------------------------------------------------
    private void FlashWhite(float duration, float rate)
    {
        // Includes inactive children; every tint is cleared before the white flash starts.
        var tinters = GetComponentsInChildren<SpriteTinter>(true);
        foreach(var tinter in tinters)
        {
            tinter.Clear();
            tinter.StartFlash(
                new SpriteTinter.FlashTintData()
                {
                    m_colour    = Color.white,
                    m_duration  = duration,
                    m_rate      = rate,
                });
        }
    }
    private void UncolourText()
    {
        m_textScore.GetComponent<TextMesh>().color = m_scoreColour;
    }
    //-----------------------------------------------------------------------------
    // Input
    //-----------------------------------------------------------------------------
    private void CallbackComplementTeamA(int plr, string complement)
    {
        // The web controller's two callbacks differ only in the team id they pass to Complement.
        Debug.Log("Complemented Team A: " + complement);
        Complement(0, complement, plr);
    }
    private void CallbackComplementTeamB(int plr, string complement)
    {
        Debug.Log("Complemented Team B: " + complement);
        Complement(1, complement, plr);
    }
    private void Complement(int team, string complement, int plrId)
    {
        // Compliments that are null, empty or under 4 characters are ignored.
        if(string.IsNullOrEmpty(complement)) { return; }
        if(complement.Length < 4) { return; }

        complement                  = m_stringCensor.CensorText(complement);
        // Length is checked after censoring, and long text is cut to 47 characters plus "...", so
        // 60 characters become exactly 50.
        if(complement.Length > 50)
        {
            complement              = complement.Substring(0, 47) + "...";
        }

        ComplementPlr complePlr     = m_complementPlrs.Find(item => item.m_id == plrId);
        if(complePlr == null)
        {
            // NegativeInfinity guarantees a new player's first compliment passes the cooldown
            // check.
            complePlr               = new ComplementPlr() { m_id = plrId, m_lastCommentTime = float.NegativeInfinity };
            m_complementPlrs.Add(complePlr);
        }

        // Wait time limit
        if ((Time.timeSinceLevelLoad - complePlr.m_lastCommentTime) < 8)
        {
            return;
        }
        complePlr.m_lastCommentTime = Time.timeSinceLevelLoad;

        if(team == 0) { complePlr.m_countA++; }
        else { complePlr.m_countB++; }

        // find last welded part
        Part part                   = GetMainRobotRoot(team);

        // remove lose parts
        var partList                = m_teams[team].m_weldedParts.GetList();
        // Drops destroyed, unwelded and platform parts, and parts now on another team.
        partList.RemoveAll(item => item.m_Source == null || !item.m_Source.GetWelded() || item.m_Source.GetPartType() == Part.ePartType.PTPlatform || item.m_Source.GetTeam() != team);

        // Sort by time
        partList.Sort((a, b) =>-a.m_TimeRemaining.CompareTo(b.m_TimeRemaining));

        // Find first part that has existed over 4 seconds
        foreach (var item in partList)
        {
            if(item.m_Source != null && item.m_Source.GetWelded() && (Time.timeSinceLevelLoad - item.m_TimeRemaining) > 4)
            {
                part                = item.m_Source;
                break;
            }
        }

        // Add text
        if (part)
        {
            part.Complement(complement);
        }
    }
    /// <summary>
    /// Each player votes for the team they complimented more, and equal counts cast no vote. A
    /// player with 3 for A and 1 for B adds one to team 0. Co-op returns before the counts are
    /// reset.
    /// </summary>
    private void UpdateMostComplemented()
    {
        if(!m_versesMode) { return; }

        m_teams[0].m_complements        = 0;
        m_teams[1].m_complements        = 0;
        foreach (var item in m_complementPlrs)
        {
            if(item.m_countA > item.m_countB)
            {
                m_teams[0].m_complements++;
            }
            else if (item.m_countB > item.m_countA)
            {
                m_teams[1].m_complements++;
            }
        }
    }
    //-------------------------------------------------------------------------
    private IEnumerator CoroutinePlaySirenLoop(int num, float time = 0.55f)
    {
        // Plays num sirens spaced time seconds apart; four with the default gap span about 2.2 s.
        for (int i = 0; i < num; i++)
        {
            SystemAudio.Play("AudioSiren");
            yield return new WaitForSeconds(time);
        }
    }
    //-------------------------------------------------------------------------
    // Data
    //-------------------------------------------------------------------------
    public class TeamWorkingData
    {
        /// <summary>
        /// Equals this entry's index in m_teams and is passed as the team id to range and team
        /// checks.
        /// </summary>
        public int m_id;
        /// <summary>
        /// Rebuilt by the periodic robot search in UpdateGame, and null while the team has no
        /// qualifying robot.
        /// </summary>
        public Part m_robotRoot;
        public CameraGame m_camera;
        /// <summary>
        /// Highest part and top-to-bottom span, recomputed in Update about 16 times a second.
        /// </summary>
        public Part m_topPart;
        public float m_height;
        /// <summary>
        /// Running total, used only by the verses tally.
        /// </summary>
        public float m_score;
        /// <summary>
        /// Fed by OnWelded; Complement reads and filters these entries to choose which part shows a
        /// compliment.
        /// </summary>
        public TimedList<Part> m_weldedParts = new TimedList<Part>();
        /// <summary>
        /// Number of players whose votes favour this team, set by UpdateMostComplemented.
        /// </summary>
        public int m_complements;
    }

    public enum eState
    {
        Start,
        Game,
        /// <summary>
        /// OnEnterState and OnUpdateState have no case for this state, so entering it runs none of
        /// the per-state logic.
        /// </summary>
        GameEndTimer,
        GameOver,
    }
}
