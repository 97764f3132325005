using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The players taking part, each bound to one PlayerInput (keyboard or gamepad) from SystemInput.
/// Players stay assigned across scene loads; their Player objects are remade in each game scene.
/// </summary>
public class SystemPlayers : Singleton<SystemPlayers> {
	public System.Action<PlayerData> CallbackPlayerRemoved;

	private List<PlayerData> m_players = new List<PlayerData>();

	#region External
	/// <summary>
	/// Assigns the first input whose Jump was pressed and that no player has yet; returns the new
	/// player, or null when nobody joined.
	/// </summary>
	public PlayerData UpdateAssignPlayersOnButtonPress() {
		foreach(PlayerInput input in SystemInput.GetPlayerInputs()) {
			if(input.Jump.WasPressed && !m_players.Exists(item => item.GetInput() == input)) {
				PlayerData player = new PlayerData(GetFreeId(), input);
				m_players.Add(player);
				m_players.Sort((a, b) => a.GetId().CompareTo(b.GetId()));
				return player;
			}
		}
		return null;
	}

	public void UnassignPlayer(PlayerData player) {
		if(!m_players.Remove(player))
			return;

		player.OnUnassigned();
		if(CallbackPlayerRemoved != null)
			CallbackPlayerRemoved(player);
	}

	/// <summary>
	/// Drops every player at once (leaving a match); their Player objects forget them.
	/// </summary>
	public void Reset() {
		foreach(PlayerData player in m_players) {
			if(player.GetPlayer() != null)
				player.GetPlayer().OnResetPlayerData();
			player.OnUnassigned();
		}
		m_players.Clear();
	}

	public List<PlayerData> GetPlayers() {
		return m_players;
	}

	public int GetNumPlayers() {
		return m_players.Count;
	}

	public int GetNumPlayersInTeam(int team) {
		return m_players.FindAll(item => item.GetTeam() == team).Count;
	}

	public PlayerData GetPlayer(int id) {
		return m_players.Find(item => item.GetId() == id);
	}

	public PlayerData GetPlayer(eInputDevice device) {
		return m_players.Find(item => item.GetInput().GetDeviceId() == device);
	}

	public bool GetInputDown(eInputButton button, out PlayerData player) {
		player = m_players.Find(item => item.GetButtonPressed(button));
		return player != null;
	}

	public bool GetInputState(eInputButton button, out PlayerData player) {
		player = m_players.Find(item => item.GetButton(button));
		return player != null;
	}
	#endregion

	private int GetFreeId() {
		int id = 0;
		while(GetPlayer(id) != null)
			id++;
		return id;
	}

	private void Awake() {
		SetSingleton();
		DontDestroyOnLoad(this);
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
	}

	private void OnDestroy() {
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	/// <summary>
	/// A Player object spawned just before the load never registered; let the new scene make one.
	/// </summary>
	private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode) {
		m_players.ForEach(item => item.OnSceneLoaded());
	}
}

/// <summary>
/// One assigned player: id, name, team (-1 until assigned), lobby ready state, its input and the
/// Player object representing it in the current scene.
/// </summary>
public class PlayerData {
	private int m_id;
	private string m_name;
	private int m_team = -1;
	private bool m_ready = false;
	private bool m_assigned = true;
	private PlayerInput m_input;
	private GameObject m_gameObject;
	private bool m_creatingGameObject = false;

	public PlayerData(int id, PlayerInput input) {
		m_id = id;
		m_input = input;
		m_name = "Player " + (id + 1);
	}

	public int GetId() {
		return m_id;
	}

	public string GetName() {
		return m_name;
	}

	public int GetTeam() {
		return m_team;
	}

	public void AssignTeam(int team) {
		m_team = team;
	}

	public bool GetReady() {
		return m_ready;
	}

	public void SetReady(bool ready) {
		m_ready = ready;
	}

	/// <summary>
	/// Every player plays on this machine.
	/// </summary>
	public bool GetLocal() {
		return true;
	}

	public bool GetAssigned() {
		return m_assigned;
	}

	public PlayerInput GetInput() {
		return m_input;
	}

	#region GameObject
	public bool GetNeedsGameObject() {
		return m_assigned && !m_creatingGameObject && m_gameObject == null;
	}

	public void OnCreatingGameObject() {
		m_creatingGameObject = true;
	}

	public void SetGameObject(GameObject gameObject) {
		m_gameObject = gameObject;
		m_creatingGameObject = false;
	}

	public GameObject GetGameObject() {
		return m_gameObject;
	}

	public Player GetPlayer() {
		return m_gameObject != null ? m_gameObject.GetComponent<Player>() : null;
	}
	#endregion

	#region Input
	public bool GetButtonPressed(eInputButton button) {
		InControl.PlayerAction action = m_input.GetPlayerAction(button);
		return action != null && action.WasPressed;
	}

	public bool GetButton(eInputButton button) {
		InControl.PlayerAction action = m_input.GetPlayerAction(button);
		return action != null && action.IsPressed;
	}

	public bool GetButtonA() {
		return m_input.Jump.IsPressed;
	}

	public Vector2 GetDirection() {
		return m_input.Direction.Value;
	}

	public float GetMoveInput() {
		return m_input.Direction.Value.x;
	}
	#endregion

	public void OnUnassigned() {
		m_assigned = false;
		m_ready = false;
	}

	public void OnSceneLoaded() {
		m_creatingGameObject = false;
	}
}
