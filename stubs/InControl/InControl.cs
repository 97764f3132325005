// Small working replacement of the InControl input library: only the members the game's scripts call.
//
// Keys read the engine's Input. A device is one joystick the engine reports (Input.GetJoystickNames):
// device i is joystick i+1, and every control of it is one of that joystick's buttons
// (KeyCode JoystickNButtonM), as the table below says. Sticks and triggers count as buttons too.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl {
	public enum Key {
		LeftArrow, RightArrow, UpArrow, DownArrow, Return, Space, Escape, Backspace, X, Z, C
	}

	public enum InputControlType {
		Action1, Action2, Action3, Action4,
		LeftBumper, RightBumper, LeftTrigger, RightTrigger,
		Back, Start, Menu, Command, Home,
		DPadUp, DPadDown, DPadLeft, DPadRight,
		LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight
	}

	public static class Utility {
		public static void DrawCircleGizmo(Vector2 center, float radius, Color color) {
		}
	}

	public class TwoAxisInputControl {
		// Kept as set; the stick reads as buttons here, so there is nothing analog to cut.
		public float LowerDeadZone { get; set; }
	}

	public class InputDevice {
		// Joystick button number of each control.
		private static readonly Dictionary<InputControlType, int> ButtonOfControl = new Dictionary<InputControlType, int> {
			{ InputControlType.Action1, 0 },
			{ InputControlType.Action2, 1 },
			{ InputControlType.Action3, 2 },
			{ InputControlType.Action4, 3 },
			{ InputControlType.LeftBumper, 4 },
			{ InputControlType.RightBumper, 5 },
			{ InputControlType.Back, 6 },
			{ InputControlType.Start, 7 },
			{ InputControlType.Menu, 7 },
			{ InputControlType.LeftTrigger, 8 },
			{ InputControlType.RightTrigger, 9 },
			{ InputControlType.DPadUp, 10 },
			{ InputControlType.DPadDown, 11 },
			{ InputControlType.DPadLeft, 12 },
			{ InputControlType.DPadRight, 13 },
			{ InputControlType.LeftStickUp, 14 },
			{ InputControlType.LeftStickDown, 15 },
			{ InputControlType.LeftStickLeft, 16 },
			{ InputControlType.LeftStickRight, 17 },
			{ InputControlType.Home, 18 },
			{ InputControlType.Command, 19 },
		};
		internal const int ButtonCount = 20;

		private readonly KeyCode[] m_buttons = new KeyCode[ButtonCount];

		public TwoAxisInputControl LeftStick { get; } = new TwoAxisInputControl();

		internal InputDevice(int joystickNumber) {
			for (int i = 0; i < ButtonCount; i++)
				m_buttons[i] = (KeyCode)Enum.Parse(typeof(KeyCode), "Joystick" + joystickNumber + "Button" + i);
		}

		internal bool IsPressed(InputControlType control) {
			return Input.GetKey(m_buttons[ButtonOfControl[control]]);
		}

		internal bool WasPressed(InputControlType control) {
			return Input.GetKeyDown(m_buttons[ButtonOfControl[control]]);
		}

		internal bool AnyButtonWasPressed() {
			foreach (KeyCode button in m_buttons) {
				if (Input.GetKeyDown(button))
					return true;
			}
			return false;
		}
	}

	public static class InputManager {
		// The engine names joysticks 1 to 8 in its key codes.
		private const int MaxDevices = 8;

		private static readonly List<InputDevice> s_devices = new List<InputDevice>();
		private static InputDevice s_activeDevice;
		private static int s_activeFrame = -1;

		// One device per joystick the engine reports; devices stay the same objects while their joystick stays.
		public static List<InputDevice> Devices {
			get {
				int count = Math.Min(Input.GetJoystickNames().Length, MaxDevices);
				while (s_devices.Count > count)
					s_devices.RemoveAt(s_devices.Count - 1);
				while (s_devices.Count < count)
					s_devices.Add(new InputDevice(s_devices.Count + 1));
				return s_devices;
			}
		}

		// The device whose button went down last; null until a gamepad button is pressed.
		public static InputDevice ActiveDevice {
			get {
				if (s_activeFrame != Time.frameCount) {
					List<InputDevice> devices = Devices;
					// Time going back means the engine started over.
					if (Time.frameCount < s_activeFrame || !devices.Contains(s_activeDevice))
						s_activeDevice = null;
					s_activeFrame = Time.frameCount;
					foreach (InputDevice device in devices) {
						if (device.AnyButtonWasPressed())
							s_activeDevice = device;
					}
				}
				return s_activeDevice;
			}
		}
	}

	public class PlayerActionSet {
		public InputDevice Device { get; set; }

		protected PlayerAction CreatePlayerAction(string name) {
			return new PlayerAction(this);
		}

		protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction left, PlayerAction right, PlayerAction up, PlayerAction down) {
			return new PlayerTwoAxisAction(left, right, up, down);
		}
	}

	public class PlayerAction {
		private static readonly Dictionary<Key, KeyCode> KeyCodeOfKey = new Dictionary<Key, KeyCode> {
			{ Key.LeftArrow, KeyCode.LeftArrow },
			{ Key.RightArrow, KeyCode.RightArrow },
			{ Key.UpArrow, KeyCode.UpArrow },
			{ Key.DownArrow, KeyCode.DownArrow },
			{ Key.Return, KeyCode.Return },
			{ Key.Space, KeyCode.Space },
			{ Key.Escape, KeyCode.Escape },
			{ Key.Backspace, KeyCode.Backspace },
			{ Key.X, KeyCode.X },
			{ Key.Z, KeyCode.Z },
			{ Key.C, KeyCode.C },
		};

		private readonly PlayerActionSet m_owner;
		private readonly List<Key> m_keys = new List<Key>();
		private readonly List<InputControlType> m_controls = new List<InputControlType>();

		internal PlayerAction(PlayerActionSet owner) {
			m_owner = owner;
		}

		public void AddDefaultBinding(Key key) {
			m_keys.Add(key);
		}

		public void AddDefaultBinding(InputControlType control) {
			m_controls.Add(control);
		}

		// Held now.
		public bool IsPressed {
			get {
				foreach (Key key in m_keys) {
					if (Input.GetKey(KeyCodeOfKey[key]))
						return true;
				}
				InputDevice device = m_owner.Device;
				if (device != null) {
					foreach (InputControlType control in m_controls) {
						if (device.IsPressed(control))
							return true;
					}
				}
				return false;
			}
		}

		// A bound key or button went down this frame.
		public bool WasPressed {
			get {
				foreach (Key key in m_keys) {
					if (Input.GetKeyDown(KeyCodeOfKey[key]))
						return true;
				}
				InputDevice device = m_owner.Device;
				if (device != null) {
					foreach (InputControlType control in m_controls) {
						if (device.WasPressed(control))
							return true;
					}
				}
				return false;
			}
		}

		// 1 while held, else 0.
		internal float Value {
			get { return IsPressed ? 1.0f : 0.0f; }
		}
	}

	public class PlayerTwoAxisAction {
		private readonly PlayerAction m_left;
		private readonly PlayerAction m_right;
		private readonly PlayerAction m_up;
		private readonly PlayerAction m_down;

		internal PlayerTwoAxisAction(PlayerAction left, PlayerAction right, PlayerAction up, PlayerAction down) {
			m_left = left;
			m_right = right;
			m_up = up;
			m_down = down;
		}

		// x = right - left, y = up - down.
		public Vector2 Value {
			get { return new Vector2(m_right.Value - m_left.Value, m_up.Value - m_down.Value); }
		}
	}
}
