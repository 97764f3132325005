/*
 * Persistent root object: the first instance spawns each prefab listed in m_systems as a named
 * child and starts the music, while a later duplicate destroys itself. It holds the game options
 * saved through ISaveable, named shared shuffled indexes created on demand, and the list of scenes
 * that count as game scenes. StartNewGame saves, may activate a second display, creates or
 * destroys the web game to match the complements option, then loads the versus or normal game
 * scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SystemMain : Singleton<SystemMain>, ISaveable {
	[ReorderableArray]
	[SerializeField]
	private List<Component> m_systems;

	[SerializeField]
	private List<string> m_gameScenes;

	#region SharedShuffles
	/// <summary>
	/// Keyed by source name; every call with the same name returns the same instance, so separate
	/// callers share one shuffle.
	/// </summary>
	private Dictionary<string, WeightedShuffledIndex> m_sharedShuffledIndexes = new Dictionary<string, WeightedShuffledIndex>();
	#endregion

	#region Options
	[SerializeField]
	private OptionsData m_optionsData = new OptionsData();

	private string m_webGameName = string.Empty;

	[System.Serializable]
	public class OptionsData {
		public bool m_verses = false;
		public bool m_dualScreen = false;
		public bool m_splitScreenVertical = false;
		public bool m_complementsEnabled = true;

		/// <summary>
		/// m_splitScreenVertical has no key here, so only the other three options go through the
		/// save helper.
		/// </summary>
		public void Sync(SaveHelper save) {
			save.Sync("opt.v", ref m_verses);
			save.Sync("opt.d", ref m_dualScreen);
			save.Sync("opt.c", ref m_complementsEnabled);
		}
	}
	#endregion

	#region External
	public static bool GetIsGameScene() {
		if(Instance == null)
			return false;

		string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		// Exact match of the active scene name against the serialized list.
		return Instance.m_gameScenes.Exists(item => item == sceneName);

	}
	#endregion

	public WeightedShuffledIndex GetShuffledIndex(string source) {
		if(!m_sharedShuffledIndexes.ContainsKey(source))
			m_sharedShuffledIndexes.Add(source, new WeightedShuffledIndex());

		return m_sharedShuffledIndexes[source];
	}

	public OptionsData GetOptionsData() {
		return m_optionsData;
	}

	public bool DualScreenActive {
		// In the editor the display count is not checked; in a build a second display must be
		// connected.
		get { return m_optionsData.m_dualScreen && (Application.isEditor || Display.displays.Length > 1); }
	}

	public string GetWebGameName() {
		return m_webGameName;
	}

	public void StartNewGame() {
		Systems.Save.Save();

		if(GetOptionsData().m_dualScreen) {
			Debug.Log("displays connected: " + Display.displays.Length);
			if(Display.displays.Length > 1)
				Display.displays[1].Activate();
		}

		// If the option and the game's active state already agree, neither branch runs; the name
		// is read from the "MonsterName" entry of a parsed text asset.
		if(Systems.OptionsData.m_complementsEnabled && !Systems.WebGameController.GetGameActive()) {
			PowerTools.PowerText pt = new PowerTools.PowerText();
			pt.Parse(Singleton<Constants>.Get.m_txtMonsterNames.text);
			m_webGameName = pt.GetString("MonsterName");

			Systems.WebGameController.CreateGame(m_webGameName, null);
		} else if(!Systems.OptionsData.m_complementsEnabled && Systems.WebGameController.GetGameActive()) {
			Systems.WebGameController.DestroyGame();
		}

		UnityEngine.SceneManagement.SceneManager.LoadScene(Systems.OptionsData.m_verses ? "SceneGameVerses" : "SceneGame");
	}

	#region Initialization
	private void Awake() {
		SetSingleton();

		// A second copy removes itself, so only the first instance spawns systems and starts
		// music.
		if(Instance != null && Instance != this) {
			Destroy(gameObject);
		}
		else {
			DontDestroyOnLoad(this);

			OnStartGame();
		}
	}

	private IEnumerator Start() {
		Systems.Save.RegisterSaveable(this);
		// Registers first so the later Load includes these options, and waits for the end of the
		// first frame before loading.
		yield return new WaitForEndOfFrame();
		yield return Systems.Save.Load();
	}

	private void Update() {
	}

	private void OnStartGame() {
		if(!Application.isEditor)
			Cursor.visible = false;

		foreach(Component component in m_systems) {
			// Copies the prefab name so the clone is not suffixed "(Clone)", and parents it under
			// this object, whose Awake called DontDestroyOnLoad.
			Transform newSystem = Instantiate(component.gameObject).transform;
			newSystem.name = component.name;
			newSystem.parent = transform;
		}

		SystemAudio.PlayMusic("AudioMusic", 0);
	}

	private void OnApplicationQuit() {

	}

	private void OnApplicationFocus(bool focus) {
		
	}
	#endregion

	#region Save
	public virtual void Sync(SaveHelper save) {
		// Options are the only state this object saves; PostSync does nothing after load or save.
		m_optionsData.Sync(save);
	}

	public virtual void PostSync(bool loading) {
	}
	#endregion
}
