// One short test a job, through the host's scenes and the game's own code.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebGameServer;
using Xunit;

public class JobTests
{
	// Skips the intro with OK until the main menu shows.
	private static void ToMenu()
	{
		Assert.True(H.Until(() => { if (!H.Drew("\"QUIT\"")) H.Tap(KeyCode.Return); return H.Drew("\"QUIT\""); }, 10));
	}

	[Fact]
	public void IntroAdvancesToTheMenu_ModeItemCycles()
	{
		H.Boot("SceneMenuMain");
		H.Frames(3);
		Assert.NotNull(H.Find<SystemPlayers>());
		Assert.True(H.Drew("SpriteRenderer Cyleria"));

		// No input: logo, intro text, title, then the menu.
		Assert.True(H.Until(() => H.Drew("Only love can stop it"), 6));
		Assert.True(H.Until(() => H.Drew("\"QUIT\""), 20));
		foreach (string item in new[] { "START", "MODE: SOLO/CO-OP", "COMPLEMENTS: ON", "OPTIONS", "CREDITS", "HOW TO PLAY", "QUIT" })
		{
			Assert.True(H.Drew("\"" + item + "\""), item);
		}

		H.Tap(KeyCode.DownArrow);
		H.Tap(KeyCode.Return);
		Assert.True(H.Until(() => H.Drew("\"MODE: VERSES\""), 1));
		Assert.True(Systems.OptionsData.m_verses);
		H.Seconds(0.5f);
		H.Tap(KeyCode.Return);
		Assert.True(H.Until(() => H.Drew("\"MODE: SOLO/CO-OP\""), 1));

		// A point at the right edge of the menu camera's view is at the right of the screen.
		CameraMenu camera = CameraMenu.Get;
		Camera pixel = camera.GetComponentsInChildren<Camera>().First(item => item != camera.GetCamera());
		Assert.Equal(1, camera.WorldToScreenPoint((Vector2)camera.transform.position + Vector2.right * pixel.aspect * pixel.orthographicSize).x, 3);
	}

	[Fact]
	public void OptionsVolumeIsSavedOnBackAndReadAfterRestart()
	{
		string data = H.Boot("SceneMenuMain");
		ToMenu();
		for (int i = 0; i < 3; i++)
		{
			H.Tap(KeyCode.DownArrow);
		}
		H.Tap(KeyCode.Return);
		Assert.True(H.Until(() => H.Drew("\"SFX: 100\""), 1));

		H.Tap(KeyCode.LeftArrow);
		Assert.True(H.Until(() => H.Drew("\"SFX: 95\""), 1));
		H.Seconds(0.5f);
		H.Tap(KeyCode.Escape);
		Assert.True(H.Until(() => H.Drew("\"QUIT\""), 2));
		Assert.Contains("vol.s=0.95", File.ReadAllText(Path.Combine(data, "save.txt")));

		// Only the complements switched: Back saves that too.
		H.Tap(KeyCode.Return);
		H.Seconds(1);
		for (int i = 0; i < 4; i++)
		{
			H.Tap(KeyCode.UpArrow);
		}
		H.Tap(KeyCode.RightArrow);
		Assert.True(H.Until(() => H.Drew("\"COMPLEMENTS: OFF\""), 1));
		H.Seconds(0.5f);
		H.Tap(KeyCode.Escape);
		Assert.True(H.Until(() => H.Drew("\"QUIT\""), 2));

		H.Boot("SceneMenuMain", data);
		H.Frames(3);
		Assert.Equal(0.95f, SystemAudio.GetVolume(AudioCue.eAudioType.Sound), 3);
		Assert.False(Systems.OptionsData.m_complementsEnabled);
	}

	[Fact]
	public void LobbyJoinPickTeamAllReadyStartsTheMatch()
	{
		H.Boot("SceneMenuJoin");
		H.Frames(3);
		Systems.OptionsData.m_complementsEnabled = false;
		Assert.True(H.Drew("\"Press JUMP to join\""));

		H.Tap(KeyCode.UpArrow);
		Assert.True(H.Drew("\"Player 1\""));
		Assert.True(H.Drew("\"Choose your teams\""));

		// A team picked can be changed until OK readies the player.
		H.Tap(KeyCode.RightArrow);
		PlayerData player = Systems.Players.GetPlayer(0);
		Assert.Equal(1, player.GetTeam());
		Assert.False(player.GetReady());
		H.Tap(KeyCode.LeftArrow);
		Assert.Equal(-1, player.GetTeam());
		H.Tap(KeyCode.RightArrow);
		H.Tap(KeyCode.Return);
		Assert.True(player.GetReady());
		Assert.True(H.Drew("\"Ready...\""));

		Assert.True(H.Until(() => SceneManager.GetActiveScene().name == "SceneGame", 5));
		Assert.Equal(1, Systems.Players.GetPlayer(0).GetTeam());
	}

	// Joins the keyboard player in a match scene and waits for the match to start.
	private static Player JoinKeyboard()
	{
		H.Frames(10);
		H.Tap(KeyCode.UpArrow);
		Assert.True(H.Until(() => Systems.Game.GetGameStarted(), 2));
		return Systems.Players.GetPlayer(0).GetPlayer();
	}

	// Parts of a type, the others moved out of the way.
	private static Part[] Only(Part.ePartType type, int count)
	{
		Part[] all = UnityEngine.Object.FindObjectsOfType<Part>();
		Part[] chosen = all.Where(part => part.GetPartType() == type).Take(count).ToArray();
		foreach (Part part in all.Except(chosen))
		{
			part.transform.position = new Vector3(40, 0.5f, 0);
		}
		return chosen;
	}

	private static void EndMatch()
	{
		Engine.SetKey(KeyCode.Tab, true);
		H.Tap(KeyCode.E);
		Engine.SetKey(KeyCode.Tab, false);
	}

	[Fact]
	public void CoopCollectWeldSwitchOnDriveToTheEndTally()
	{
		H.Boot("SceneGame");
		Player player = JoinKeyboard();
		// The game camera follows a lone player walking right.
		Engine.SetKey(KeyCode.RightArrow, true);
		Assert.True(H.Until(() => player.transform.position.x > 0, 6));
		Engine.SetKey(KeyCode.RightArrow, false);
		Part chassis = Only(Part.ePartType.PTChasis, 1)[0];
		Part wheel = UnityEngine.Object.FindObjectsOfType<Part>().First(part => part.GetPartType() == Part.ePartType.PTWheel);
		player.TeleportThroughPipe(new Vector2(-10, 0), Vector2.zero);
		wheel.transform.position = new Vector3(-10.5f, 0.5f, 0);
		H.Frames(2);

		H.Tap(KeyCode.X);
		H.Frames(2);
		Assert.Same(wheel, H.Field<Part>(player, "m_heldPart"));
		chassis.transform.position = wheel.transform.position;
		H.Frames(2);
		H.Tap(KeyCode.X);
		Assert.Null(H.Field<Part>(player, "m_heldPart"));
		Assert.True(wheel.GetAttached());
		Assert.True(H.Until(() => Systems.Game.GetMainRobotRoot() == chassis, 3));

		// Switched on once parts can be: the robot drives right past the end line (the monster's x less 15), the match ends by itself.
		Assert.True(H.Until(() => Systems.Game.GetCanActivate(), 8));
		H.Frames(2);
		H.Tap(KeyCode.Space);
		Assert.True(wheel.GetActivated());
		Assert.True(H.Until(() => Systems.Game.GetEndReached(), 8));
		Assert.True(chassis.transform.position.x > -3);
		// At a steady speed the velocity does not change from step to step.
		Assert.InRange(chassis.GetVelocityChange(), 0, 0.1f);
		// A 20 and a 10 point part, then the height penalty: the robot is under the height requirement.
		Assert.True(H.Until(() => H.Drew("\"ROMANCE\n30\""), 15), H.Screen());
		Assert.True(H.Until(() => H.Drew("\"ROMANCE\n-970\""), 5));
		Assert.True(H.Until(() => H.Drew("\"FAIL!\""), 5));
		Assert.False(H.Drew("\"PASS!\""));
	}

	// Welds the parts into a robot of that team, each onto the one before.
	private static void Robot(int team, params Part[] parts)
	{
		for (int i = 1; i < parts.Length; i++)
		{
			Assert.True(parts[i].Weld(parts[i - 1], team));
		}
	}

	[Fact]
	public void VersesKeyboardAndGamepadTeamsBothTalliedWinner()
	{
		H.Boot("SceneGameVerses");
		Engine.SetJoystickNames("Gamepad 1");
		H.Frames(10);
		H.Tap(KeyCode.UpArrow);
		H.Tap(KeyCode.Joystick1Button0);
		Assert.Equal(0, Systems.Players.GetPlayer(eInputDevice.KeyboardPrimary).GetTeam());
		Assert.Equal(1, Systems.Players.GetPlayer((eInputDevice)0).GetTeam());
		Assert.True(H.Until(() => Systems.Game.GetGameStarted(), 4));

		Part[] chassis = Only(Part.ePartType.PTChasis, 4);
		Part wheel = UnityEngine.Object.FindObjectsOfType<Part>().First(part => part.GetPartType() == Part.ePartType.PTWheel);
		Vector3[] places = { new Vector3(-12, 0.5f), new Vector3(-16, 0.5f), new Vector3(-16, 1.5f), new Vector3(-16, 2.5f) };
		for (int i = 0; i < 4; i++)
		{
			chassis[i].transform.position = places[i];
		}
		wheel.transform.position = places[0];
		Robot(0, chassis[0], wheel);
		Robot(1, chassis[1], chassis[2], chassis[3]);
		Assert.True(H.Until(() => Systems.Game.GetMainRobotRoot(0) == chassis[0] && Systems.Game.GetMainRobotRoot(1) == chassis[1], 3));

		// Team A's robot, switched on in the left half of the level, drives past the end line; the match ends by itself.
		Systems.Players.GetPlayer(eInputDevice.KeyboardPrimary).GetPlayer().TeleportThroughPipe(new Vector2(-12, 0), Vector2.zero);
		Assert.True(H.Until(() => Systems.Game.GetCanActivate(), 8));
		H.Frames(2);
		H.Tap(KeyCode.Space);
		Assert.True(wheel.GetActivated());
		Assert.True(H.Until(() => Systems.Game.GetEndReached(), 10));
		Assert.True(chassis[0].transform.position.x > -3);
		// Team A: two parts and arriving first; team B: three parts and the best height, so B wins.
		Assert.True(H.Until(() => H.Drew("\"ROMANCE\n1060\"") && H.Drew("\"PASS!\""), 40), H.Screen());
		Assert.Equal(530, Systems.Game.GetTeamData(0).m_score);
		Assert.Equal(1060, Systems.Game.GetTeamData(1).m_score);
	}

	[Fact]
	public void AudienceComplementIsCensoredShownAtTallyAndGameDeletedOnQuit()
	{
		H.Boot("SceneMenuMain");
		using (WebApplication app = H.WebService(out WebGameService service))
		{
			ToMenu();
			H.Tap(KeyCode.Return);
			Assert.True(H.Until(() => SceneManager.GetActiveScene().name == "SceneGame" && Systems.WebGameController.GetGameActive(), 5, 20));
			string name = Systems.Main.GetWebGameName();
			Assert.Contains("\"PlayerId\":1", service.JoinGame(name.ToLower(), "Ann"));

			JoinKeyboard();
			Part[] chassis = Only(Part.ePartType.PTChasis, 2);
			chassis[1].transform.position = chassis[0].transform.position + Vector3.up;
			Robot(-1, chassis[0], chassis[1]);
			Assert.True(H.Until(() => Systems.Game.GetMainRobotRoot() == chassis[0], 3));
			Assert.True(H.Until(() => H.Drew(name.ToUpper() + "</COLOR>"), 8));

			Assert.Contains("Ok", service.AddInput(null, name, "1", "TeamA:what a bloody lovely robot"));
			Assert.True(H.Until(() => chassis.Any(part => part.GetHasComplement()), 5, 20));

			EndMatch();
			Assert.True(H.Until(() => H.Drew("\"WHAT A ****** LOVELY ROBOT\""), 10));

			Engine.Quit();
			Assert.True(H.Until(() => service.JoinGame(name, "Bo").Contains("Unknown game"), 5, 20));
		}
	}

	[Fact]
	public void PartsSpreadAlongTheTerrain()
	{
		H.Boot("SceneGame");
		H.Frames(10);
		Part[] parts = UnityEngine.Object.FindObjectsOfType<Part>();
		Part[] start = parts.Where(part => part.GetTeam() == 0).ToArray();
		Part[] spread = parts.Except(start).ToArray();

		// The start area: six parts for the one team, between the level start and the end of the start area.
		Assert.Equal(6, start.Length);
		Assert.All(start, part => Assert.InRange(part.transform.position.x, -19, -14));
		// The rest: every type, along the terrain after the start area (released half a unit above it), late-only parts late.
		Assert.All(spread, part => Assert.InRange(part.transform.position.x, -14, 15));
		Assert.All(spread, part => Assert.InRange(part.transform.position.y, 0, 0.5f));
		Assert.All(spread.Where(part => part.GetSpawnLateInLevelOnly()), part => Assert.True(part.transform.position.x >= 5));
		Assert.Equal(6, spread.Select(part => part.GetPartType() == Part.ePartType.PTChasisResizable ? Part.ePartType.PTChasis : part.GetPartType()).Distinct().Count());

		// Left at -1, the level start and the start area's end come from the terrain (x -20 to 20): its first five units.
		H.Boot("SceneGame");
		H.Find<PartDistributor>().Set("m_levelStartPos", -1f).Set("m_startAreaEndPos", -1f);
		H.Frames(10);
		start = UnityEngine.Object.FindObjectsOfType<Part>().Where(part => part.GetTeam() == 0).ToArray();
		Assert.Equal(6, start.Length);
		Assert.All(start, part => Assert.InRange(part.transform.position.x, -20, -15));
	}

	[Fact]
	public void GuiCountdownGoAndHeightText()
	{
		H.Boot("SceneGame");
		JoinKeyboard();
		H.Frames(2);
		Assert.True(H.Drew("\"6\""));
		Part[] chassis = Only(Part.ePartType.PTChasis, 2);
		chassis[0].transform.position = new Vector3(-16, 0.5f, 0);
		chassis[1].transform.position = new Vector3(-16, 1.5f, 0);
		Robot(-1, chassis[0], chassis[1]);

		H.Seconds(3);
		Assert.True(H.Drew("\"3\""));
		Assert.True(H.Until(() => H.Drew("SpriteRenderer ImgVersesIntroGo"), 4));
		Assert.True(Systems.Game.GetCanActivate());
		Assert.True(H.Until(() => H.Drew("\"GO!\""), 6));
		// Two parts one above the other: 2 units, shown as 2 * 1.42 metres.
		Assert.True(H.Drew("\"2m\""));
		// The height marker's conversion: a point at the right edge of the camera's view is at the right of the screen.
		CameraGame camera = CameraGame.Get;
		Assert.Equal(1, camera.WorldToScreenPoint((Vector2)camera.transform.position + Vector2.right * camera.GetOrthoWidth() * 0.5f).x, 3);
	}

	[Fact]
	public void TabDShowsTheDebugPanelWithLoggedLines()
	{
		H.Boot("SceneMenuMain");
		H.Frames(2);
		for (int i = 1; i <= 12; i++)
		{
			SystemDebug.Log("line " + i);
		}
		SystemDebug.Log(0, "fps 50");
		H.Frames(1);
		Assert.False(H.Drew("GUI: Log:"));

		Engine.SetKey(KeyCode.Tab, true);
		H.Tap(KeyCode.D);
		Assert.True(H.Drew("GUI: Log:"));
		Assert.True(H.Drew("GUI:    line 12"));
		Assert.True(H.Drew("GUI:    line 3"));
		Assert.False(H.Drew("GUI:    line 2"));
		Assert.True(H.Drew("GUI: Data: fps 50"));
		H.Tap(KeyCode.D);
		Assert.False(H.Drew("GUI: Log:"));

		// A data string logged before the debug system has woken is skipped.
		GameObject early = new GameObject("SystemDebug");
		early.SetActive(false);
		early.AddComponent<SystemDebug>();
		SystemDebug.Log(1, "early");
	}

	[Fact]
	public void MouseToolPicksUpWeldsAndActivates()
	{
		H.Boot("SceneGame");
		H.Frames(10);
		Part[] chassis = Only(Part.ePartType.PTChasis, 2);
		Vector3 left = new Vector3(400, 500, 0), right = new Vector3(800, 500, 0);
		chassis[0].transform.position = Camera.main.ScreenToWorldPoint(left).WithZ(0);
		chassis[1].transform.position = Camera.main.ScreenToWorldPoint(right).WithZ(0);
		MouseTest tool = H.Find<MouseTest>();

		Engine.SetMousePosition(left);
		H.Frames(2);
		// Released in a frame of two physics steps: picked up once, not dropped again.
		Engine.SetKey(KeyCode.Mouse0, true);
		Engine.Step(2 * H.DT);
		Engine.SetKey(KeyCode.Mouse0, false);
		Engine.Step(2 * H.DT);
		Assert.Same(chassis[0], H.Field<Part>(tool, "heldPart"));
		Engine.SetMousePosition(right);
		H.Frames(3);
		// The held part follows the mouse (the camera drifts a little as it settles).
		Assert.InRange(Vector3.Distance(chassis[1].transform.position, chassis[0].transform.position), 0, 0.5f);
		H.Tap(KeyCode.Mouse0);
		Assert.Null(H.Field<Part>(tool, "heldPart"));
		Assert.True(chassis[0].GetAttached());
		Assert.Same(chassis[1], chassis[0].GetRoot());

		H.Tap(KeyCode.Mouse1);
		Assert.True(chassis[0].GetActivated() || chassis[1].GetActivated());
	}

	[Fact]
	public void SpinnerTurnsAndTinterFlashes()
	{
		H.Boot("SceneGame");
		H.Frames(10);
		GameObject spark = SystemPool.Spawn(Singleton<SystemPool>.Get.m_poolData[0].m_prefab, Vector3.zero);
		H.Seconds(0.5f);
		Assert.Equal(180, spark.transform.localEulerAngles.z, 1);

		SpriteRenderer sprite = Only(Part.ePartType.PTChasis, 1)[0].GetComponent<SpriteRenderer>();
		SpriteTinter tinter = sprite.GetComponent<SpriteTinter>();
		tinter.AddTint(Color.red);
		Assert.Equal(Color.red.ToString(), sprite.color.ToString());
		tinter.StartFlash(new SpriteTinter.FlashTintData { m_colour = Color.yellow, m_duration = 0.3f, m_rate = 0.1f });
		// Flash colour and tint take turns every 0.1 s until the 0.3 s are over (checked at 0.06, 0.16, 0.26, 0.36 s).
		Color[] expected = { Color.yellow, Color.red, Color.yellow, Color.red };
		for (int i = 0; i < 4; i++)
		{
			H.Frames(i == 0 ? 3 : 5);
			Assert.Equal(expected[i].ToString(), sprite.color.ToString());
		}
		tinter.Clear();
		Assert.Equal(Color.white.ToString(), sprite.color.ToString());
	}

	[Fact]
	public void JsonParseChangeWrite()
	{
		JSONNode node = JSON.Parse("{ \"name\": \"Bo \\\"B\\\"\", \"list\": [1, 2.5, {\"ok\": true}], \"none\": null }");
		Assert.Equal("Bo \"B\"", node["name"].Value);
		Assert.Equal(3, node["list"].Count);
		Assert.Equal(1, node["list"][0].AsInt);
		Assert.Equal("true", node["list"][2]["ok"].Value);
		Assert.True(node["missing"] == null);
		Assert.True(node["none"] == null);

		node["name"] = "Ann";
		node["list"].Remove(1);
		node["new"]["deep"] = "v";
		node["list"].AsArray.Add("x");
		string compact = node.ToString();
		Assert.Equal("{\"name\":\"Ann\", \"list\":[ 1, {\"ok\":true}, \"x\" ], \"none\":null, \"new\":{\"deep\":\"v\"}}", compact);
		Assert.Equal(compact, JSON.Parse(compact).ToString());
		Assert.Equal("{ \n   \"name\" : \"Ann\", \n   \"new\" : { \n      \"deep\" : \"v\"\n   }\n}", JSON.Parse("{\"name\":\"Ann\",\"new\":{\"deep\":\"v\"}}").ToString(""));
		Assert.Equal("[ \n  1, \n  [ \n    2\n    ]\n  ]", JSON.Parse("[1,[2]]").ToJSON(0));

		MemoryStream stream = new MemoryStream();
		JSON.Parse("{\"a\":[\"s\", 2]}").Serialize(new BinaryWriter(stream));
		byte[] expected = { (byte)JSONBinaryTag.Class, 1, 0, 0, 0, 1, (byte)'a', (byte)JSONBinaryTag.Array, 2, 0, 0, 0, (byte)JSONBinaryTag.Value, 1, (byte)'s', (byte)JSONBinaryTag.DoubleValue };
		Assert.Equal(expected, stream.ToArray().Take(expected.Length));
		Assert.Equal(2.0, BitConverter.ToDouble(stream.ToArray(), expected.Length));
	}
}
