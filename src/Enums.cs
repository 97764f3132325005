public enum eInputButton {
	None,

	Left,
	Right,
	Up,
	Down,
	Jump,
	ButtonB,
	DropDown,
	Activate,
	Collect,
	Weld,
	RotateLeft,
	RotateRight,

	MenuOk,
	MenuBack,
	MenuPause,
	MenuQuit,
}

public enum eInputDevice {
	None = -1,
	// 0 to 10: the joystick at that index of InputManager.Devices (cast from the index)
	KeyboardPrimary = 11,
}

public enum eLayers {
	Ground = 10,
}

public enum ePlatform {
	PC,
}
