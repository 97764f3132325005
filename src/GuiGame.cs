/*
 * Drives the in-game HUD through a state machine that is read every frame. It waits for the game
 * to start play, shows a countdown, flashes the go graphics, tracks each team's robot and then
 * counts down the ending. OnEnterState is registered in Start and launches CoroutineGo on entering
 * Go, and only that coroutine moves the machine to Active. UpdateGameGui runs in every playing
 * state and switches to End once the game reports GameOver.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuiGame : MonoBehaviour
{
	/// <summary>
	/// States are entered in the listed order, but End can also be reached from any state that
	/// calls UpdateGameGui.
	/// </summary>
	enum eState
	{
		Start,
		NotActive,
		Go,
		Active,
		EndTimer,
		End,
	}
	
	[SerializeField] private GameObject m_guiSplitScreenBar;
	[SerializeField] private GameObject m_guiVersesIntro;
	[SerializeField] private GameObject m_guiVersesIntroGo;
	[SerializeField] private GameObject m_imgVersesIntroGo;
	[SerializeField] private QuestText m_txtVersesIntroTime;
	[SerializeField] private QuestText m_txtVersesIntroInstructions;
	[SerializeField] private GameObject m_guiVersesEndTimer;
	[SerializeField] private QuestText m_txtVersesEndTime;

	[SerializeField] private GameObject[] m_guiHeightIndicator;
	[SerializeField] private QuestText[] m_txtHeight;

	[SerializeField] private GameObject m_guiProgressBar;
	[SerializeField] private MinMaxRange m_progressBarLength;
	[SerializeField] private MinMaxRange m_progressLevelLength;
	[SerializeField] private MinMaxRange m_progressBarHeight;
	[SerializeField] private MinMaxRange m_progressLevelHeight;
	[SerializeField] private Transform[] m_guiProgressBarPlayer;
	[SerializeField] private Transform[] m_guiProgressBarPlayerHeight;

	[SerializeField] private QuestText m_partyText;

	[SerializeField] private GameObject m_holdToQuit;
	/// <summary>
	/// Seconds left before the hold-to-quit prompt hides; it is reset to 1 on every frame Escape is
	/// held.
	/// </summary>
	private float m_holdToQuitTimer;

    private StateMachine m_states = null;
    private Camera m_guiCamera = null;

    private void Start()
    {
        m_states = GetComponent<StateMachine>();
        m_states.CallbackOnEnter += OnEnterState;

		m_guiCamera = GameObject.Find("CameraGUI").GetComponent<Camera>();

		// Both player slots start hidden, so each array needs at least two entries; UpdateGameGui
		// reveals them once a robot exists.
		for ( int i = 0; i < 2; ++i )
		{
			m_guiProgressBarPlayer[i].gameObject.SetActive(false);
			m_guiHeightIndicator[i].SetActive(false);
		}

		m_partyText.gameObject.SetActive(false);
	}

	/// <summary>
	/// Ticks once for each visible change in the last four seconds, so it must run before the label
	/// is overwritten: text "5" against time 4 differs and ticks, while the next frame's "4"
	/// against 4 stays silent.
	/// </summary>
	private void PlayTimerSounds(string oldTime, float time)
	{
		if (time <= 4 && oldTime != time + "")
		{
			SystemAudio.Play ("AudioGuiTimer");
		}
	}

    private void Update()
    {
		Game _game = Systems.Game;

		if ( Input.GetKey(KeyCode.Escape) )
		{
			m_holdToQuitTimer = 1.0f;
			m_holdToQuit.SetActive(true);
		}
		else if ( m_holdToQuitTimer > 0.0f )
		{
			m_holdToQuitTimer -= Time.deltaTime;
			if ( m_holdToQuitTimer <= 0.0f )
			{
				m_holdToQuit.SetActive(false);
			}
		}

        switch(m_states.GetState<eState>())
        {
	        case eState.Start:

				m_guiSplitScreenBar.SetActive(Game.VersesMode && !Systems.Main.DualScreenActive);

				if ( Systems.Game.GetState() == Game.eState.Game )
				{
					m_states.SetState<eState>(eState.NotActive);
				}
				break;

			case eState.NotActive:
				UpdateGameGui();

				// Ceil keeps a partial second on screen, so 2.3 seconds shows as 3.
				float time = Mathf.CeilToInt(_game.GetTimeToActivation());
				PlayTimerSounds(m_txtVersesIntroTime.text, time);
				m_txtVersesIntroTime.SetText(time+"");

				if ( _game.GetCanActivate() )
				{
					m_states.SetState<eState>(eState.Go);
				}
				
				m_guiSplitScreenBar.SetActive(Game.VersesMode && !Systems.Main.DualScreenActive);
				break;

			case eState.Go:
				if (Singleton<SystemWebGameController>.Get.GetGameActive())
				{
					m_partyText.gameObject.SetActive(true);
					m_partyText.SetText("<color=#f30063>AUDIENCE!!</color> RATE THE ROBOTS NOW!\nGO TO: <color=#f30063>VOTE.ROBOTSHOW.EXAMPLE</color> CODE: <color=#f30063>" + Singleton<SystemWebGameController>.Get.GetGameName().ToUpper() + "</COLOR> ");
				}

				UpdateGameGui();
				break;

			case eState.Active:
				if ( Systems.Game.GetEndReached() )
				{
					m_states.SetState<eState>(eState.EndTimer);
				}
				UpdateGameGui();
				break;

			case eState.EndTimer:
				UpdateGameGui();

				// Clamped at 0, so the label never goes negative and stops changing, and ticking,
				// once it reaches 0.
				int timer = Mathf.Max(0, Mathf.CeilToInt(Singleton<Game>.Get.GetGameEndTimer()));
				PlayTimerSounds(m_txtVersesEndTime.text, timer);
				m_txtVersesEndTime.SetText(timer+"");
				break;
        }
    }

	private void UpdateGameGui()
	{
		for ( int i = 0; i < 2; ++i )
		{
			if ( Game.VersesMode || i == 0 )
			{
				Part part = Systems.Game.GetMainRobotRoot(i);

				m_guiHeightIndicator[i].SetActive(part != null);

				if ( part == null )
				{
					continue;
				}

				m_guiProgressBarPlayer[i].gameObject.SetActive(true);

				Game.TeamWorkingData workingData = Systems.Game.GetTeamData(i);

				if ( workingData.m_topPart == null )
				{
					// should never happen, but was getting a seed which triggered a null but not sure why
					continue;
				}
				// Scales the raw height by 1.42 and floors it for display: m_height 10 gives 14.2
				// and the label 14m.
				float height = (workingData.m_height)*(2.0f*0.71f);
				m_txtHeight[i].SetText(string.Format("{0:D}m", Mathf.FloorToInt(height)));

				// Projects the top of the topmost part's collider through that team's camera, then
				// maps the result through the GUI camera so the indicator can follow that height.
				Vector2 topOfPart = workingData.m_camera.WorldToScreenPoint((Vector2)workingData.m_topPart.GetComponent<Collider2D>().bounds.max);
				topOfPart = m_guiCamera.ViewportToWorldPoint(topOfPart);

				m_guiHeightIndicator[i].transform.position = m_guiHeightIndicator[i].transform.position.WithY(Utils.Snap(topOfPart.y, 1.0f));


				// InverseLerp clamps both fractions to 0..1; for example, x 50 in a level range of
				// 0..200 gives 0.25, which places the marker a quarter of the way along the bar.
				float lenProg = Mathf.InverseLerp(m_progressLevelLength.Min, m_progressLevelLength.Max, part.transform.position.x);
				float hghProg = Mathf.InverseLerp(m_progressLevelHeight.Min, m_progressLevelHeight.Max, height);
				float barHeight = Utils.Snap(m_progressBarHeight.Lerp(hghProg),1.0f);

				m_guiProgressBarPlayer[i].localPosition = new Vector3(Utils.Snap(m_progressBarLength.Lerp(lenProg), 1.0f), m_guiProgressBarPlayer[i].localPosition.y, hghProg);
				m_guiProgressBarPlayerHeight[i].localScale = m_guiProgressBarPlayerHeight[i].localScale.WithY(barHeight);
				// Lifting the bar by half its scale plus 1 keeps a centre-pivoted bar's base at 1;
				// for example, scale 20 puts its centre at 11.
				m_guiProgressBarPlayerHeight[i].localPosition = m_guiProgressBarPlayerHeight[i].localPosition.WithY(barHeight*0.5f+1.0f);
			}
		}

		if ( Systems.Game.GetState() == Game.eState.GameOver )
		{
			m_states.SetState<eState>(eState.End);
		}
	}
	private void OnEnterState()
	{
		// Reacts to the state being entered: Go starts the flashing coroutine and End hides the
		// audience message.
		switch(m_states.GetNewState<eState>())
        {
			case eState.Go:
				StartCoroutine(CoroutineGo());
				break;
			case eState.End:
				m_partyText.gameObject.SetActive(false);
				break;
		}
	}
			
	/// <summary>
	/// Flashes the first image for ten half-second cycles, then the second image for ten more,
	/// about ten seconds in all, before handing over to Active.
	/// </summary>
	IEnumerator CoroutineGo()
	{
		SystemAudio.Play("AudioGuiGo");
		for ( int i = 0; i < 10; ++i )
		{
			m_imgVersesIntroGo.SetActive(true);
			yield return new WaitForSeconds(0.25f);
			m_imgVersesIntroGo.SetActive(false);
			yield return new WaitForSeconds(0.25f);
		}

		for ( int i = 0; i < 10; ++i )
		{
			m_guiVersesIntroGo.SetActive(true);
			yield return new WaitForSeconds(0.25f);
			m_guiVersesIntroGo.SetActive(false);
			yield return new WaitForSeconds(0.25f);
		}
		m_states.SetState<eState>(eState.Active);
	}
}
