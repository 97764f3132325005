/*
 * Keeps one PlayerInput per input device and answers menu-button queries by asking the player
 * system first, then the most recently used device, then the primary keyboard. Start creates the
 * keyboard input and sets the left-stick lower dead zone on the devices present; Update adds an
 * input whenever the active device has none yet. ClearMenuInput makes every menu query return
 * false until this object's LateUpdate clears the flag again.
 */
using UnityEngine;
using InControl;
using System.Collections.Generic;

public class SystemInput : Singleton<SystemInput> {
	private PlayerInput m_primaryKeyboardInput;

	[SerializeField]
	private float m_lowerDeadZone = 0.4f;

	/// <summary>
	/// One entry per device seen; entries are added by Start and Update and never removed here.
	/// </summary>
	private List<PlayerInput> m_playerInputs = new List<PlayerInput>();

	private bool m_skipMenuInput = false;

	public static List<PlayerInput> GetPlayerInputs() {
		return Instance.m_playerInputs;
	}

	public static PlayerInput GetActivePlayerInput() {
		return Instance.m_playerInputs.Find(item => item.Device == InputManager.ActiveDevice);
	}
	public static PlayerInput GetPrimaryKeyboardPlayerInput() {
		return Instance.m_primaryKeyboardInput;
	}

	public static bool GetMenuInputDown(eInputButton input) {
		PlayerInput playerInput;
		return GetMenuInputDown(input, out playerInput);
	}
	/// <summary>
	/// The out parameter names the input that produced the press, or null when false; WasPressed
	/// makes this an edge query, while GetMenuInputState uses IsPressed for the held state.
	/// </summary>
	public static bool GetMenuInputDown(eInputButton input, out PlayerInput playerInput) {
		if(Instance != null && Instance.m_skipMenuInput) {
			playerInput = null;
			return false;
		}

		PlayerData playerData;
		if(Systems.Players.GetInputDown(input, out playerData)) {
			playerInput = playerData.GetInput();
			return true;
		} else {
			playerInput = GetActivePlayerInput();
			if(playerInput != null && playerInput.GetPlayerAction(input).WasPressed)
				return true;

			playerInput = GetPrimaryKeyboardPlayerInput();
			if(playerInput != null && playerInput.GetPlayerAction(input).WasPressed)
				return true;

			playerInput = null;
			return false;
		}
	}
	
	public static bool GetMenuInputState(eInputButton input) {
		PlayerInput playerInput;
		return GetMenuInputState(input, out playerInput);
	}
	public static bool GetMenuInputState(eInputButton input, out PlayerInput playerInput) {
		if(Instance != null && Instance.m_skipMenuInput) {
			playerInput = null;
			return false;
		}

		PlayerData playerData;
		if(Systems.Players != null && Systems.Players.GetInputState(input, out playerData)) {
			playerInput = playerData.GetInput();
			return true;
		} else {
			playerInput = GetActivePlayerInput();
			if(playerInput != null && playerInput.GetPlayerAction(input).IsPressed)
				return true;

			playerInput = GetPrimaryKeyboardPlayerInput();
			if(playerInput != null && playerInput.GetPlayerAction(input).IsPressed)
				return true;

			playerInput = null;
			return false;
		}
	}

	public void ClearMenuInput() {
		m_skipMenuInput = true;
	}

	private void Awake() {
		DontDestroyOnLoad(gameObject);
		SetSingleton(this);
	}

	private void Start() {
		m_primaryKeyboardInput = CreatePlayerInput(eInputDevice.KeyboardPrimary);

		// Set the deadzone
		foreach(InputDevice device in InputManager.Devices) {
			device.LeftStick.LowerDeadZone = m_lowerDeadZone;
		}
	}

	private void Update() {
		if(InputManager.ActiveDevice == null)
			return;

		// The enum value is the device's position in InputManager.Devices, so the active device at
		// index 2 becomes (eInputDevice)2; if no position matches, the value stays None and no
		// input is created.
		if(!Instance.m_playerInputs.Exists(item => item.Device == InputManager.ActiveDevice)) {
			eInputDevice newInputDevice = eInputDevice.None;

			for(int i=0; i<InputManager.Devices.Count; i++) {
				if(InputManager.Devices[i] == InputManager.ActiveDevice)
					newInputDevice = (eInputDevice)i;
			}

			if(newInputDevice == eInputDevice.None)
				return;

			CreatePlayerInput(newInputDevice);
		}
	}

	private void LateUpdate() {
		// Runs after the frame's Update calls, so a ClearMenuInput suppresses menu input for the
		// rest of that frame only.
		m_skipMenuInput = false;
	}

	private PlayerInput CreatePlayerInput(eInputDevice deviceType) {
		PlayerInput playerInput = PlayerInput.CreatePlayerInput(deviceType);
		m_playerInputs.Add(playerInput);
		return playerInput;
	}
}
