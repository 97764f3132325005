/*
 * Debug overlay that runs only in the editor or a debug build: static Log calls feed a short
 * rolling message list and ten keyed data slots, and OnGUI draws both at the bottom of the screen.
 * Awake sets the shared enabled flag and creates the working data only when it is on, so every
 * static entry point checks the flag before touching that data. Holding Tab and pressing D shows
 * or hides the overlay.
 */
using UnityEngine;
using System.Collections.Generic;

public class SystemDebug : Singleton<SystemDebug> {

	/// <summary>
	/// Static so the static helpers can test it without an instance; Awake overwrites it from the
	/// build type.
	/// </summary>
	private static bool m_enabled = true;

	[SerializeField]
	private DebugData m_data;

	private DebugWorkingData m_workingData;
	private DebugData m_defaultData = new DebugData();

	/// <summary>
	/// Runtime-only state, created in Awake only when debugging is enabled, so it stays null
	/// otherwise.
	/// </summary>
	private class DebugWorkingData {
		public bool m_debugGuiEnabled = false;
		public Vector2 m_scrollPos = Vector2.zero;
		/// <summary>
		/// Ten keyed slots written by Log(index, message) and joined into one "Data:" line by
		/// OnGUI.
		/// </summary>
		public string[] m_debugStrings = new string[10];

		public List<string> m_log = new List<string>();
	};

	[System.Serializable]
	public class DebugData {	
		public bool m_hudDisabled = false;
		public bool m_showLog = true;
	};

	public SystemDebug() {
		SetSingleton(this);
	}

	private static DebugWorkingData WorkingData {
		get { return Instance.m_workingData; }
	}

	public bool Enabled {
		get { return m_enabled; }
	}
	public static bool GetEnabled() {
		return m_enabled;
	}

	public static void ShowGUI() {
		if(m_enabled)
			WorkingData.m_debugGuiEnabled = true;
	}
	public static void HideGUI() {
		if(m_enabled)
			WorkingData.m_debugGuiEnabled = false;
	}

	/// <summary>
	/// When debugging is off the serialized settings are ignored and a default instance applies,
	/// with the HUD not disabled and the log shown.
	/// </summary>
	public static DebugData Data {
		get { return m_enabled ? Instance.m_data : Instance.m_defaultData; }
	}

	public static void Log(string message) {
		if(!m_enabled)
			return;

		Debug.Log (message);

		if (Instance == null || WorkingData == null)
			return;

		// Removing earlier copies before appending moves a repeated message to the end instead of
		// duplicating it; logging A, B, A leaves B, A.
		WorkingData.m_log.RemoveAll (item => item == message);
		WorkingData.m_log.Add (message);
		// Keeps at most ten entries by dropping the oldest, so an eleventh distinct message pushes
		// out the first.
		if (WorkingData.m_log.Count > 10)
			WorkingData.m_log.RemoveAt (0);
	}

	public static void Log(int index, string message) {
		if(!m_enabled || Instance == null || WorkingData == null)
			return;

		// Writes only when IsIndexValid accepts the index for the ten-slot array; a slot keeps its
		// text until overwritten.
		if (WorkingData.m_debugStrings.IsIndexValid (index))
			WorkingData.m_debugStrings [index] = message;
	}

	private void Awake() {
		DontDestroyOnLoad (this);

		m_enabled = Application.isEditor || Debug.isDebugBuild;

		if(m_enabled) {
			m_workingData = new DebugWorkingData();
		}
	}

	private void Update() {
		// GetKeyDown fires once on the frame D goes down, so holding both keys toggles only once.
		if(m_enabled && Input.GetKey(KeyCode.Tab) && Input.GetKeyDown(KeyCode.D)) {
			if(WorkingData.m_debugGuiEnabled)
				HideGUI();
			else
				ShowGUI();
		}

	}

	private void OnGUI() {
		if(!m_enabled || !Data.m_showLog || !WorkingData.m_debugGuiEnabled)
			return;

		GUI.color = Color.black;

		// The area covers the bottom 200 pixels and 90% of the width; on a 1920x1080 screen it
		// starts at y 880 and is 1728 wide.
		GUILayout.BeginArea(new Rect(0, Screen.height - 200, Screen.width * 0.9f, 200));

		GUILayout.Label("Log:");
		m_workingData.m_scrollPos = GUILayout.BeginScrollView(m_workingData.m_scrollPos);

		for(int i=0; i<m_workingData.m_log.Count; i++) {
			GUILayout.Label("   " + m_workingData.m_log[i]);
		}

		GUILayout.EndScrollView();

		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("Data: ");
		bool first = true;
		// Empty slots are skipped and the rest joined with " | "; slots 0 = "fps 60" and 3 = "hp
		// 5" give "Data: fps 60 | hp 5".
		for(int i=0; i<m_workingData.m_debugStrings.Length; i++) {
			if(!string.IsNullOrEmpty(m_workingData.m_debugStrings[i])) {
				if(first)
					first = false;
				else
					stringBuilder.Append(" | ");

				stringBuilder.Append(m_workingData.m_debugStrings[i]);
			}
		}

		GUILayout.Label(stringBuilder.ToString());
			
		GUILayout.EndArea();
	}
};
