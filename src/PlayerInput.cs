/*
 * Defines one player's InControl action set and the factory that binds it to a device.
 * CreatePlayerInput treats any eInputDevice value below KeyboardPrimary as an index into
 * InputManager.Devices and gives it gamepad bindings. KeyboardPrimary gets key bindings, and any
 * other value returns null. Game code then looks actions up by eInputButton through
 * GetPlayerAction.
 */
using InControl;

public class PlayerInput : PlayerActionSet
{
	public PlayerAction Left;
	public PlayerAction Right;
	public PlayerAction Up;
	public PlayerAction Down;
	/// <summary>
	/// Combines the four direction actions into one two-axis value.
	/// </summary>
	public PlayerTwoAxisAction Direction;

	public PlayerAction Jump;
	public PlayerAction DropDown;
	public PlayerAction Activate;
	public PlayerAction Collect;
	public PlayerAction Weld;

	public PlayerAction RotateRight;
	public PlayerAction RotateLeft;

	public PlayerAction MenuOk;
	public PlayerAction MenuBack;
	public PlayerAction MenuPause;
	public PlayerAction MenuQuit;

	/// <summary>
	/// Stays None until a factory sets it, so an instance built directly reports None.
	/// </summary>
	private eInputDevice m_deviceId = eInputDevice.None;

	/// <summary>
	/// Creates each action with no bindings; the static factories add the bindings for each device.
	/// </summary>
	public PlayerInput()
	{
		Left = CreatePlayerAction( "Left" );
		Right = CreatePlayerAction( "Right" );
		Up = CreatePlayerAction( "Up" );
		Down = CreatePlayerAction( "Down" );
		Direction = CreateTwoAxisPlayerAction( Left, Right, Up, Down );
		Jump = CreatePlayerAction( "Jump" );
		Activate = CreatePlayerAction( "Switch" );
		MenuOk = CreatePlayerAction( "Ok" );
		MenuBack = CreatePlayerAction( "Back" );
		MenuPause = CreatePlayerAction( "Pause" );
		MenuQuit = CreatePlayerAction( "Quit" );
		DropDown = CreatePlayerAction( "DropDown" );
		Activate = CreatePlayerAction( "Activate" );
		Collect = CreatePlayerAction( "Collect" );
		Weld = CreatePlayerAction( "Weld" );
		RotateRight = CreatePlayerAction( "RotateRight" );
		RotateLeft = CreatePlayerAction( "RotateLeft" );
	}

	public eInputDevice GetDeviceId()
	{
		return m_deviceId;
	}

	public static PlayerInput CreatePlayerInput( eInputDevice deviceType )
	{
		PlayerInput input = null;
		int deviceTypeInt = (int)deviceType;

		// For example, value 0 takes the first entry in InputManager.Devices, while
		// KeyboardPrimary itself gets the keyboard layout.
		if ( deviceTypeInt < (int)eInputDevice.KeyboardPrimary )
		{
			input = PlayerInput.CreatePlayerInput(deviceTypeInt);
		}
		else
		{
			switch ( deviceType )
			{
			case eInputDevice.KeyboardPrimary:
				input = CreatePlayerInputKeyboardA();
				break;
			}
		}

		return input;
	}

	/// <summary>
	/// ButtonB and Activate both resolve to the Activate action, and any button without a case
	/// returns null.
	/// </summary>
	public PlayerAction GetPlayerAction( eInputButton input )
	{
		switch ( input )
		{
		case eInputButton.Left: return Left;
		case eInputButton.Right: return Right;
		case eInputButton.Up: return Up;
		case eInputButton.Down: return Down;
		case eInputButton.Jump: return Jump;
		case eInputButton.ButtonB: return Activate;
		case eInputButton.MenuOk: return MenuOk;
		case eInputButton.MenuBack: return MenuBack;
		case eInputButton.MenuPause: return MenuPause;
		case eInputButton.MenuQuit: return MenuQuit;
		case eInputButton.DropDown: return DropDown;
		case eInputButton.Activate: return Activate;
		case eInputButton.Collect: return Collect;
		case eInputButton.Weld: return Weld;
		case eInputButton.RotateRight: return RotateRight;
		case eInputButton.RotateLeft: return RotateLeft;
		}
		return null;
	}

	private static PlayerInput CreatePlayerInput( int deviceId )
	{
		PlayerInput input = new PlayerInput();

		input.m_deviceId = (eInputDevice)deviceId;
		// Ties this set to one physical pad, which needs at least deviceId + 1 attached devices or
		// the list indexer throws.
		input.Device = InputManager.Devices[deviceId];

		// DPAD
		input.Left.AddDefaultBinding( InputControlType.DPadLeft );
		input.Right.AddDefaultBinding( InputControlType.DPadRight );
		input.Up.AddDefaultBinding( InputControlType.DPadUp );
		input.Down.AddDefaultBinding( InputControlType.DPadDown );

		// LEFT STICK
		input.Left.AddDefaultBinding( InputControlType.LeftStickLeft );
		input.Right.AddDefaultBinding( InputControlType.LeftStickRight );
		input.Up.AddDefaultBinding( InputControlType.LeftStickUp );
		input.Down.AddDefaultBinding( InputControlType.LeftStickDown );

		// Jump
		input.Jump.AddDefaultBinding( InputControlType.Action1 );

		// ACTIVATE
		input.Activate.AddDefaultBinding( InputControlType.Action2 );

		input.Collect.AddDefaultBinding( InputControlType.Action3 );
		input.Weld.AddDefaultBinding( InputControlType.Action4 );


		// ROTATE RIGHT
		input.RotateRight.AddDefaultBinding( InputControlType.RightTrigger );
		// Triggers and bumpers are alternative bindings for the same two rotate actions.
		input.RotateLeft.AddDefaultBinding( InputControlType.LeftTrigger );

		input.RotateRight.AddDefaultBinding( InputControlType.RightBumper );
		input.RotateLeft.AddDefaultBinding( InputControlType.LeftBumper );

		// MENU
		input.MenuOk.AddDefaultBinding( InputControlType.Action1 );
		input.MenuOk.AddDefaultBinding( InputControlType.Start );
		input.MenuBack.AddDefaultBinding( InputControlType.Action2 );
		input.MenuBack.AddDefaultBinding( InputControlType.Back );

		// QUIT
		input.MenuQuit.AddDefaultBinding( InputControlType.Back );

		// PAUSE
		input.MenuPause.AddDefaultBinding( InputControlType.Start );
		input.MenuPause.AddDefaultBinding( InputControlType.Back );
		input.MenuPause.AddDefaultBinding( InputControlType.Menu );
		input.MenuPause.AddDefaultBinding( InputControlType.Command );
		input.MenuPause.AddDefaultBinding( InputControlType.Home );

		return input;
	}

	private static PlayerInput CreatePlayerInputKeyboardA()
	{
		PlayerInput input = new PlayerInput();

		// No Device is assigned here, and every binding below is a key.
		input.m_deviceId = eInputDevice.KeyboardPrimary;

		// Left
		input.Left.AddDefaultBinding( Key.LeftArrow );
		input.Right.AddDefaultBinding( Key.RightArrow );
		input.Up.AddDefaultBinding( Key.UpArrow );
		input.Down.AddDefaultBinding( Key.DownArrow );

		// The Up and Down arrows double as Jump and DropDown, so pressing up to move also jumps.
		input.Jump.AddDefaultBinding( Key.UpArrow );
		input.DropDown.AddDefaultBinding( Key.DownArrow );

		input.MenuOk.AddDefaultBinding( Key.Return );
		input.MenuOk.AddDefaultBinding( Key.Space );
		input.MenuBack.AddDefaultBinding( Key.Escape );
		input.MenuBack.AddDefaultBinding( Key.Backspace );

		// Escape fires MenuBack, MenuQuit and MenuPause together, and Space fires both MenuOk and
		// Activate.
		input.MenuQuit.AddDefaultBinding( Key.Escape );

		input.MenuPause.AddDefaultBinding( Key.Escape );

		input.Activate.AddDefaultBinding( Key.Space );
		input.Collect.AddDefaultBinding( Key.X );

		input.RotateLeft.AddDefaultBinding( Key.Z );
		input.RotateRight.AddDefaultBinding( Key.C );

		return input;
	}

	private static PlayerInput CreatePlayerInputKeyboardB()
	{
		PlayerInput input = new PlayerInput();
		return input;
	}

	private static PlayerInput CreatePlayerInputKeyboardC()
	{
		PlayerInput input = new PlayerInput();
		return input;
	}

	private static PlayerInput CreatePlayerInputKeyboardD()
	{
		PlayerInput input = new PlayerInput();
		return input;
	}
}
