/*
 * Options screen, run through a ListMenu on the same object, that edits volumes, complements,
 * vsync (as a quality level), fullscreen and resolution. UpdateText reads the live screen, the
 * saved monitor and the audio state into fields and relabels every row, and each Msg handler then
 * changes one setting and relabels its row. Volume and complements changes apply at once and set
 * m_dirty so that Back saves them. Fullscreen and resolution are only staged and enable the Apply
 * row. Back raises CallbackOnBack, which MenuMain hooks to return to its menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MenuOptions : MonoBehaviour
{
	private enum eMenu
	{
		None,

		Back,
		Sound,
		Music,
		Complements,
		Resolution,
		Fullscreen,
		Vsync,
		Apply,

		Count,
	}

	/// <summary>
	/// PlayerPrefs key for the saved monitor index.
	/// </summary>
	private static readonly string PLAYERPREFS_MONITOR = "UnitySelectMonitor";

	public Action CallbackOnBack;

	private ListMenu m_menu;
	/// <summary>
	/// Indices into Screen.resolutions, one for each distinct width and height.
	/// </summary>
	private List<int> m_uniqueResolutions = new List<int>();
	/// <summary>
	/// Index into m_uniqueResolutions, not into Screen.resolutions.
	/// </summary>
	private int m_currentRes;
	/// <summary>
	/// Pending fullscreen choice, only applied when MsgApply calls SetResolution.
	/// </summary>
	private bool m_fullScreen;
	private int m_monitor;
	/// <summary>
	/// Set by volume or complements changes; Back saves only when it is true.
	/// </summary>
	private bool m_dirty;

	private void Awake()
	{
		m_menu = GetComponent<ListMenu>();
		m_menu.SetOwner(gameObject);
		m_menu.SetItemEnabled(eMenu.Apply, false);
	}

	private void Start()
	{
		m_dirty = false;
		UpdateText();
	}

	/// <summary>
	/// On first activation OnEnable runs before Start, so this refresh waits for Systems.Valid and
	/// Start repeats it.
	/// </summary>
	private void OnEnable()
	{
		m_dirty = false;
		if (Systems.Valid)
		{
			UpdateText();
		}
	}

	private void UpdateText()
	{
		// The saved monitor index wins, with the current value as fallback.
		m_monitor = PlayerPrefs.GetInt(PLAYERPREFS_MONITOR, m_monitor);

		var w = Screen.width;
		var h = Screen.height;
		m_menu.SetItemEnabled(eMenu.Apply, false);
		m_uniqueResolutions.Clear();
		Resolution[] resolutions = Screen.resolutions;
		m_currentRes = 0;
		// lastRes starts at 0x0, so the first entry is always kept, and later entries are kept
		// only when their size differs from the previous one. Example: 1280x720, 1280x720,
		// 1920x1080 give [0, 2], and a 1920x1080 screen sets m_currentRes to 1.
		var lastRes = new Resolution();
		for (int i = 0; i < resolutions.Length; i++)
		{
			Resolution res = resolutions[i];
			if (lastRes.width != res.width ||
				lastRes.height != res.height)
			{
				lastRes = res;
				m_uniqueResolutions.Add(i);
				if (res.width == w && res.height == h)
				{
					// With no size matching the screen, the selection stays at the first entry.
					m_currentRes = m_uniqueResolutions.Count - 1;
				}
			}
		}
		m_fullScreen = Screen.fullScreen;

		for (eMenu i = 0; i < eMenu.Count; i++)
		{
			UpdateText(i);
		}
	}

	private void UpdateText(eMenu item)
	{
		switch (item)
		{
			case eMenu.Sound:
				// Volume from 0 to 1 shown as a percentage, e.g. 0.35 shows "SFX: 35".
				SetItemData(item, "SFX: " + Mathf.RoundToInt(SystemAudio.GetVolume(AudioCue.eAudioType.Sound) * 100));
				break;
			case eMenu.Music:
				SetItemData(item, "MUSIC: " + Mathf.RoundToInt(SystemAudio.GetVolume(AudioCue.eAudioType.Music) * 100));
				break;
			case eMenu.Fullscreen:
				SetItemData(item, "FULLSCREEN: " + (m_fullScreen ? "On" : "Off"));
				break;
			case eMenu.Vsync:
				// Quality level 0 is treated as vsync off and any other level as on.
				SetItemData(item, "VSYNC: " + (QualitySettings.GetQualityLevel() == 0 ? "Off" : "On"));
				break;
			case eMenu.Resolution:
				SetItemData
				(
					eMenu.Resolution,
					string.Empty +
					Screen.resolutions[m_uniqueResolutions[m_currentRes]].width +
					" x " +
					Screen.resolutions[m_uniqueResolutions[m_currentRes]].height,
					true,
					true
				);
				break;
			case eMenu.Complements:
				SetItemData(item, Systems.OptionsData.m_complementsEnabled ? "COMPLEMENTS: ON" : "COMPLEMENTS: OFF");
				break;
		}
	}

	private void MsgBack()
	{
		Back();
	}

	private void Back()
	{
		if (m_dirty)
		{
			Systems.Save.Save();
		}
		if (CallbackOnBack != null)
		{
			CallbackOnBack();
		}
	}

	private void MsgComplementsLeft()
	{
		MsgComplements();
	}

	private void MsgComplementsRight()
	{
		MsgComplements();
	}

	private void MsgComplements()
	{
		m_dirty = true;
		Systems.OptionsData.m_complementsEnabled = !Systems.OptionsData.m_complementsEnabled;
		UpdateText(eMenu.Complements);
	}

	private void MsgSoundLeft()
	{
		m_dirty = true;
		var value = SystemAudio.GetVolume(AudioCue.eAudioType.Sound);
		// Steps of 0.05 clamped to 0..1, so from 0.1 two presses reach 0 and later presses stay
		// there; the same applies to the other volume handlers.
		value -= 0.05f;
		value = Mathf.Clamp01(value);
		SystemAudio.SetVolume(AudioCue.eAudioType.Sound, value);
		UpdateText(eMenu.Sound);
	}

	private void MsgSoundRight()
	{
		m_dirty = true;
		var value = SystemAudio.GetVolume(AudioCue.eAudioType.Sound);
		value += 0.05f;
		value = Mathf.Clamp01(value);
		SystemAudio.SetVolume(AudioCue.eAudioType.Sound, value);
		UpdateText(eMenu.Sound);
	}

	private void MsgMusicLeft()
	{
		m_dirty = true;
		var value = SystemAudio.GetVolume(AudioCue.eAudioType.Music);
		value -= 0.05f;
		value = Mathf.Clamp01(value);
		SystemAudio.SetVolume(AudioCue.eAudioType.Music, value);
		UpdateText(eMenu.Music);
	}

	private void MsgMusicRight()
	{
		m_dirty = true;
		var value = SystemAudio.GetVolume(AudioCue.eAudioType.Music);
		value += 0.05f;
		value = Mathf.Clamp01(value);
		SystemAudio.SetVolume(AudioCue.eAudioType.Music, value);
		UpdateText(eMenu.Music);
	}

	private void MsgFullscreenLeft()
	{
		MsgFullscreen();
	}

	private void MsgFullscreenRight()
	{
		MsgFullscreen();
	}

	private void MsgFullscreen()
	{
		m_fullScreen = !m_fullScreen;
		m_menu.SetItemEnabled(eMenu.Apply, true);
		UpdateText(eMenu.Fullscreen);
	}

	private void MsgVSyncLeft()
	{
		MsgVSync();
	}

	private void MsgVSyncRight()
	{
		MsgVSync();
	}

	private void MsgVSync()
	{
		int qualityLevel;
		// Toggles between quality levels 0 and 1; the label is refreshed after the end of the
		// frame so that it reads the new level.
		if (QualitySettings.GetQualityLevel() == 0)
		{
			qualityLevel = 1;
		}
		else
		{
			qualityLevel = 0;
		}
		QualitySettings.SetQualityLevel(qualityLevel, true);
		StartCoroutine(CoroutineQualityChange());
	}

	private System.Collections.IEnumerator CoroutineQualityChange()
	{
		yield return new WaitForEndOfFrame();
		UpdateText(eMenu.Vsync);
	}

	private void MsgResolutionLeft()
	{
		// Stops at either end of the list instead of wrapping.
		if (m_currentRes > 0)
		{
			--m_currentRes;
			m_menu.SetItemEnabled(eMenu.Apply, true);
			UpdateText(eMenu.Resolution);
		}
	}

	private void MsgResolutionRight()
	{
		if (m_currentRes < m_uniqueResolutions.Count - 1)
		{
			++m_currentRes;
			m_menu.SetItemEnabled(eMenu.Apply, true);
			UpdateText(eMenu.Resolution);
		}
	}

	private void MsgApply()
	{
		// Moves the selection one row on, off the Apply row that is disabled next.
		m_menu.SetSelectedItem(m_menu.GetSelectedId() + 1);
		m_menu.SetItemEnabled(eMenu.Apply, false);

		// Check for monitor change
		if (Display.displays.IsIndexValid(m_monitor))
		{
			Display monitor = Display.displays[m_monitor];
			if (monitor != null &&
				PlayerPrefs.GetInt(PLAYERPREFS_MONITOR, m_monitor) != m_monitor)
			{
				PlayerPrefs.SetInt(PLAYERPREFS_MONITOR, m_monitor);
				monitor.Activate();

				if (Screen.fullScreen)
				{
					Screen.SetResolution(monitor.systemWidth, monitor.systemHeight, true);
				}
				else
				{
					Screen.SetResolution(Screen.width, Screen.height, false);
				}

				Invoke("UpdateText", 1.01f);
				return;
			}
		}

		// Resolution change
		if (m_currentRes < m_uniqueResolutions.Count &&
			Screen.resolutions.IsIndexValid(m_uniqueResolutions[m_currentRes]))
		{
			Resolution res = Screen.resolutions[m_uniqueResolutions[m_currentRes]];
			Screen.SetResolution(res.width, res.height, m_fullScreen);
		}
	}

	private void SetItemData(eMenu item, string text, bool left = false, bool right = false)
	{
		m_menu.SetItemText(item, text);
	}
}
