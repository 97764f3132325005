/*
 * Drives the title screen through states held by a StateMachine component on the same object.
 * OnEnterState runs one-off effects when a state is entered: sounds, camera shakes, white flashes
 * and title moves. Update runs per-frame motion and input checks for the current state. The intro
 * goes from Start to IntroText on a press and then to Title, and Start jumps straight to Menu when
 * m_skipIntro is set. Credits, TitlePressStart and the Tute1 to Tute4 chain return to Menu on a
 * confirm or pause press. The Msg methods change shared data in Systems.OptionsData and relabel
 * menu rows, and menu and options-back events are only hooked once Start has finished its frame
 * delays.
 */
using System.Collections;
using UnityEngine;

public class MenuMain : MonoBehaviour
{
	/// <summary>
	/// Rows whose labels this class rewrites through ListMenu.SetItemText; Count only bounds the
	/// loop in UpdateMenuItems.
	/// </summary>
	private enum eMenu
	{
		Start,
		Mode,
		Complements,
		Quit,

		Count,
	}

	/// <summary>
	/// Each state's entry behaviour lives in OnEnterState and its per-frame behaviour in Update.
	/// </summary>
	private enum eState
	{
		Start,
		Cyleria,
		IntroText,
		Title,
		TitlePressStart,
		Menu,
		Options,
		Credits,
		Tute1,
		Tute2,
		Tute3,
		Tute4,
	}

    [SerializeField]
    private bool m_skipIntro;
    [SerializeField]
    private float m_introTextStartPos = -100;
    [SerializeField]
	private float m_introTextEndPos;
    [SerializeField]
    private float m_introTextScrollTime;
    /// <summary>
    /// Height the title moves to when Menu is entered; the Title state puts it at y 0.
    /// </summary>
    [SerializeField]
    private float m_titleOffsetMenu = 57;
    /// <summary>
    /// Starting vertical camera offset; UpdateCameraOffset moves from here to m_cameraOffsetEnd
    /// over m_cameraOffsetTime seconds.
    /// </summary>
    [SerializeField]
    private float m_cameraOffsetStart = 50;
    [SerializeField]
	private float m_cameraOffsetTime = 30;
    [SerializeField]
	private float m_cameraOffsetEnd;
    [SerializeField]
	private Transform m_title;
    [SerializeField]
    private Transform m_imgCyleria;
    [SerializeField]
    private QuestText m_introText;
    [SerializeField]
    private ListMenu m_menu;
    [SerializeField]
    private MenuOptions m_menuOptions;

	private StateMachine m_state;
	/// <summary>
	/// Handle of the narration started on entering IntroText; the end of its playback is one way
	/// out of that state.
	/// </summary>
	private AudioHandle m_adrian;
	/// <summary>
	/// Both cameras are listed so that every shake hits the game and menu views together.
	/// </summary>
	private ICameraGame[] m_cameras;
	/// <summary>
	/// Seconds added up by UpdateCameraOffset in Cyleria and IntroText; this class never resets it,
	/// so the pan carries on across both states.
	/// </summary>
	private float m_cameraOffsetTimer;
	/// <summary>
	/// Lets UpdateTransitionOutCyleria play its sound once, although it runs every frame.
	/// </summary>
	private bool m_startedPhoofTrans;

    private void Awake()
    {
        // The fade-in starts in Awake, ahead of the frame delays in Start.
        MenuTransition.StartTransitionIn();
    }

    /// <summary>
    /// Runs as a coroutine: state entry is hooked at once, but the camera offset and the menu hooks
    /// are set only after four frames, so menu actions and options-back events in that window are
    /// not handled here.
    /// </summary>
    private IEnumerator Start ()
	{
        m_state = GetComponent<StateMachine>();
        m_state.CallbackOnEnter += OnEnterState;

        m_cameras = new ICameraGame[] { CameraGame.Get, CameraMenu.Get };

        // Wait for systems to initialise
        yield return null;
		yield return null;
		yield return null;
		yield return null;

		CameraGame.Get.Snap();
		CameraGame.Get.SetExternalOffset(new Vector2(0, m_cameraOffsetStart));
		CameraGame.Get.Snap();

		m_menu.OnAction += OnMenuAction;
		m_menuOptions.CallbackOnBack += OnOptionsBack;
	}

	private void OnEnterState()
	{
		switch (m_state.GetState<eState>())
		{
			case eState.Start:
				// Update repeats this check for as long as the state stays Start.
				if (m_skipIntro)
				{
					m_state.SetState(eState.Menu);
				}
				break;
			case eState.Cyleria:
				{
					SystemAudio.Play("AudioSchwing");
					foreach (var camera in m_cameras)
					{
						camera.Shake(0.6f, 0, 0.15f);
					}
					FlashWhite(0.15f, 0.15f);
				}
				break;
			case eState.IntroText:
				{
					// Handle kept so that Update can see when the narration ends.
					m_adrian = SystemAudio.Play("AudioIntroText");
				}
				break;
			case eState.Title:
				{
					SystemAudio.Play("AudioTitleSchwing");
					m_title.position = m_title.position.WithY(0);
					// Jumps the offset to its end value, cutting short whatever pan
					// UpdateCameraOffset left.
					CameraGame.Get.SetExternalOffset(new Vector2(0, m_cameraOffsetEnd));
					foreach (var camera in m_cameras)
					{
						camera.Shake(1f, 0.2f, 0.15f);
					}
					FlashWhite(0.3f, 0.1f);
				}
				break;
			case eState.Menu:
				{
					SystemAudio.Play("AudioSchwing");
					// Labels are rebuilt from OptionsData on each entry, including the return from
					// Options, where complements may have changed.
					UpdateMenuItems();
					foreach (var camera in m_cameras)
					{
						camera.Shake(1f, 0.2f, 0.15f);
					}
					FlashWhite(0.3f, 0.1f);
					// The title rises to m_titleOffsetMenu (57 by default) from the y 0 set on
					// Title.
					m_title.position = m_title.position.WithY(m_titleOffsetMenu);
				}
				break;
			case eState.Options:
				break;
		}
	}

	private void Update ()
	{
		switch (m_state.GetState<eState>())
		{
			case eState.Start:
				{
					if (m_skipIntro)
					{
						m_state.SetState(eState.Menu);
					}
					if (SystemInput.GetMenuInputDown(eInputButton.MenuOk) ||
						SystemInput.GetMenuInputDown(eInputButton.MenuPause))
					{
						m_state.SetState(eState.IntroText);
					}
				}
				break;
			case eState.Cyleria:
				{
					UpdateCameraOffset();
					if (SystemInput.GetMenuInputDown(eInputButton.MenuOk) ||
						SystemInput.GetMenuInputDown(eInputButton.MenuPause))
					{
						m_state.SetState(eState.IntroText);
					}

					// In the last 3.15 seconds of this state's timer the logo begins its exit
					// animation.
					if (m_state.GetStateTimeRemaining() < 3.15f)
					{
                        UpdateTransitionOutCyleria();
                    }
				}
				break;
			case eState.IntroText:
				{
					UpdateTransitionOutCyleria();
					// Scrolls linearly from m_introTextStartPos to m_introTextEndPos over
					// m_introTextScrollTime, passed through Utils.Snap with 1. Example: start
					// -100, end 100 and 20 s give -50 at 5 s. Mathf.Lerp clamps t, so the text
					// stays at the end position after that.
					m_introText.transform.position = m_introText.transform.position.WithY
					(
						Utils.Snap
						(
							Mathf.Lerp(m_introTextStartPos,
									   m_introTextEndPos,
									   m_state.GetStateTime() / m_introTextScrollTime),
							1
						)
					);
					UpdateCameraOffset(); 
					// Leaves by itself only once the narration has stopped and more than 5 s have
					// passed since the scroll ended; with a 20 s scroll that is no earlier than 25
					// s. A confirm or pause press leaves at once, and Stop runs on both paths.
					if ((m_adrian != null && !m_adrian.isPlaying && m_state.GetStateTime() - m_introTextScrollTime > 5.0f) ||
						SystemInput.GetMenuInputDown(eInputButton.MenuOk) ||
						SystemInput.GetMenuInputDown(eInputButton.MenuPause))
					{
						SystemAudio.Stop(m_adrian);
						m_state.SetState(eState.Title);
					}
				}
				break;
			case eState.TitlePressStart:
				{
					// Frame-rate dependent ease: each frame closes deltaTime*10 of the remaining
					// gap, about a sixth of it at 60 fps.
					CameraGame.Get.SetExternalOffset(new Vector2(0, Mathf.Lerp(CameraGame.Get.GetExternalOffset().y, m_cameraOffsetEnd, Time.deltaTime*10.0f)));
					if (SystemInput.GetMenuInputDown(eInputButton.MenuOk) ||
						SystemInput.GetMenuInputDown(eInputButton.MenuPause))
					{
						m_state.SetState(eState.Menu);
					}
				}
				break;
			case eState.Menu:
				{
					// Eases the offset back to 0 in the same way, settling the camera on the menu.
					CameraGame.Get.SetExternalOffset(new Vector2(0, Mathf.Lerp(CameraGame.Get.GetExternalOffset().y, 0, Time.deltaTime*10.0f)));
				}
				break;
			case eState.Credits:
				{
					if (SystemInput.GetMenuInputDown(eInputButton.MenuOk) ||
						SystemInput.GetMenuInputDown(eInputButton.MenuPause))
					{
						m_state.SetState(eState.Menu);
					}
				}
				break;
			case eState.Tute1:
				{
					if (SystemInput.GetMenuInputDown(eInputButton.MenuOk) ||
						SystemInput.GetMenuInputDown(eInputButton.MenuPause))
					{
						m_state.SetState(eState.Tute2);
					}
				}
				break;
			case eState.Tute2:
				{
					if (SystemInput.GetMenuInputDown(eInputButton.MenuOk) ||
						SystemInput.GetMenuInputDown(eInputButton.MenuPause))
					{
						m_state.SetState(eState.Tute3);
					}
				}
				break;
			case eState.Tute3:
				{
					if (SystemInput.GetMenuInputDown(eInputButton.MenuOk) ||
						SystemInput.GetMenuInputDown(eInputButton.MenuPause))
					{
						m_state.SetState(eState.Tute4);
					}
				}
				break;
			case eState.Tute4:
				{
					if (SystemInput.GetMenuInputDown(eInputButton.MenuOk) ||
						SystemInput.GetMenuInputDown(eInputButton.MenuPause))
					{
						m_state.SetState(eState.Menu);
					}
				}
				break;
		}
	}

	/// <summary>
	/// Disables the menu so that no further input lands during the fade, then starts a new game
	/// once the out transition completes.
	/// </summary>
	private void MsgStart()
	{
        m_menu.SetMenuActive(false);
        MenuTransition.StartTransitionOut(() =>
        {
            Systems.Main.StartNewGame();
        });
    }

	private void MsgModeLeft()
	{
		MsgMode();
	}

	private void MsgModeRight()
	{
		MsgMode();
	}

	/// <summary>
	/// Cycles the mode: solo/co-op goes to verses; verses goes to dual-screen verses when possible,
	/// otherwise back to solo/co-op; dual-screen goes back to solo/co-op.
	/// </summary>
	private void MsgMode()
	{
		if (!Systems.OptionsData.m_verses)
		{
			Systems.OptionsData.m_verses = true;
			Systems.OptionsData.m_dualScreen = false;
		}
		else if (!Systems.OptionsData.m_dualScreen)
		{
			// Dual-screen is only offered with more than one display or in the editor.
			if (Display.displays.Length > 1 ||
				Application.isEditor)
			{
			 	Systems.OptionsData.m_verses = true;
			 	Systems.OptionsData.m_dualScreen = true;
			}
			else
			{
				Systems.OptionsData.m_verses = false;
				Systems.OptionsData.m_dualScreen = false;
			}
		}
		else
		{
			Systems.OptionsData.m_verses = false;
			Systems.OptionsData.m_dualScreen = false;
		}
		
		UpdateMenuItem(eMenu.Mode);
	}

	private void MsgTute()
	{
		m_state.SetState(eState.Tute1);
	}

	private void MsgComplements()
	{
		// Flips the same shared flag that MenuOptions shows.
		Systems.OptionsData.m_complementsEnabled = !Systems.OptionsData.m_complementsEnabled;
		UpdateMenuItem(eMenu.Complements);
	}

	private void MsgCredits()
	{
		m_state.SetState(eState.Credits);
		SystemAudio.Play("AudioVocCredits");
	}

	private void MsgQuit()
	{
		Application.Quit();
	}

	private void MsgOptions()
	{
		m_state.SetState(eState.Options);
	}

	private void OnOptionsBack()
	{
		m_state.SetState(eState.Menu);
	}

	/// <summary>
	/// Called every frame during the last seconds of Cyleria and all through IntroText. It forces a
	/// white tint and a 0.5 by 2 scale, and moves the logo toward y 280 at 280/0.15 units per
	/// second, so the trip from y 0 takes 0.15 s.
	/// </summary>
	private void UpdateTransitionOutCyleria()
	{
		if (!m_startedPhoofTrans)
		{
			SystemAudio.Play("AudioSchwing");
			m_startedPhoofTrans = true;
		}
		m_imgCyleria.GetComponent<SpriteTinter>().AddTint(Color.white);
		m_imgCyleria.localScale = m_imgCyleria.localScale.WithXY(0.5f, 2);
		m_imgCyleria.position = m_imgCyleria.position.WithY(Mathf.MoveTowards(m_imgCyleria.position.y, 280, Time.deltaTime * 280 / 0.15f));
	}

	/// <summary>
	/// Visits every id below Count, but only Mode and Complements have labels to change.
	/// </summary>
	private void UpdateMenuItems()
	{
		for (eMenu i = 0; i < eMenu.Count; i++)
		{
			UpdateMenuItem(i);
		}
	}

	private void UpdateMenuItem(eMenu item)
	{
		switch (item)
		{
			case eMenu.Mode:
				if (!Systems.OptionsData.m_verses)
				{
					m_menu.SetItemText(item, "MODE: SOLO/CO-OP");
				}
				else
				{
					m_menu.SetItemText(item, (Systems.OptionsData.m_dualScreen ? "MODE: DUAL-SCREEN VERSES" : "MODE: VERSES"));
				}
				break;
			case eMenu.Complements:
				m_menu.SetItemText(item, Systems.OptionsData.m_complementsEnabled ? "COMPLEMENTS: ON" : "COMPLEMENTS: OFF");
				break;
		}
	}

	/// <summary>
	/// Takes inactive children too, and clears each tinter before starting its white flash with the
	/// given duration and rate.
	/// </summary>
	private void FlashWhite(float duration, float rate)
	{
		var tinters = GetComponentsInChildren<SpriteTinter>(true);
		foreach (var tinter in tinters)
		{
			tinter.Clear();
			tinter.StartFlash(new SpriteTinter.FlashTintData()
			{
				m_colour = Color.white,
				m_duration = duration,
				m_rate = rate,
			});
		}
	}

	/// <summary>
	/// Small shake on both cameras as feedback for any menu action.
	/// </summary>
	private void OnMenuAction()
	{
		foreach (var camera in m_cameras)
		{
			camera.Shake(0.6f, 0, 0.15f);
		}
	}

	/// <summary>
	/// Mathf.Lerp clamps t, so the offset holds at m_cameraOffsetEnd once the timer passes
	/// m_cameraOffsetTime. With the defaults 50 and 30 and an end of 0, the offset is 25 after 15
	/// s.
	/// </summary>
	private void UpdateCameraOffset()
	{
		m_cameraOffsetTimer += Time.deltaTime;
		CameraGame.Get.SetExternalOffset(new Vector2(0, Mathf.Lerp(m_cameraOffsetStart, m_cameraOffsetEnd, m_cameraOffsetTimer / m_cameraOffsetTime)));
	}
}
