// The start program's scenes: what the game's scenes hold (menus, lobby, co-op and verses matches), built with the game's classes and blank art.
using System;
using System.Collections.Generic;
using System.Reflection;
using PowerTools;
using UnityEngine;
using static SceneParts;

public static class Scenes
{
	private static readonly string[] CUES =
	{
		"AudioActivate", "AudioClank", "AudioCollect", "AudioDeactivate", "AudioDrop", "AudioGuiGo", "AudioGuiTimer", "AudioIntroText",
		"AudioJump", "AudioLand", "AudioMenuTransitionIn", "AudioMenuTransitionOut", "AudioMusic", "AudioResultFail",
		"AudioResultSuccess", "AudioSchwing", "AudioSiren", "AudioSirenLong", "AudioTallyBase", "AudioTallyBig", "AudioTallyEnd",
		"AudioTallyFail", "AudioTallyInc", "AudioTallyTooLow", "AudioTitleSchwing", "AudioUnweld", "AudioVocCredits",
		"AudioVocMatchIntro", "AudioVocWeld", "AudioVocWeldTooLow", "AudioWeld",
	};

	private static List<Component> s_systems;
	private static GameObject s_menuItem, s_joinPlayer, s_player, s_startArea;
	private static Dictionary<string, GameObject> s_parts;

	public static void RegisterAll()
	{
		MakePrefabs();
		Engine.RegisterScene("SceneMenuMain", () => BuildScene(MenuMainScene));
		Engine.RegisterScene("SceneMenuJoin", () => BuildScene(MenuJoinScene));
		Engine.RegisterScene("SceneGame", () => BuildScene(() => GameScene(false)));
		Engine.RegisterScene("SceneGameVerses", () => BuildScene(() => GameScene(true)));
	}

	// ---- prefabs (assets shared by the scenes) ----

	private static void MakePrefabs()
	{
		Dictionary<string, AudioCue> cues = new Dictionary<string, AudioCue>();
		GameObject audio = Engine.MakePrefab("SystemAudio", go =>
		{
			foreach (string name in CUES)
			{
				bool music = name == "AudioMusic";
				cues[name] = Go(name, go).Add<AudioCue>()
					.Set("m_clips", new List<AudioClip> { Sound(name, music ? 120 : name == "AudioIntroText" ? 3 : 0.5f) })
					.Set("m_type", music ? AudioCue.eAudioType.Music : AudioCue.eAudioType.Sound).Set("m_loop", music);
			}
			go.Add<SystemAudio>().Set("m_cues", new List<AudioCue>(cues.Values));
		});

		GameObject container = Engine.MakePrefab("SpawnGroupContainer", go => go.Add<SpawnGroupContainer>());
		GameObject spark = Engine.MakePrefab("Spark", go => { Img(go, 0.3f, 0.3f, 3000); go.Add<SimpleSpin>(); });
		GameObject tallyEffect = Engine.MakePrefab("TallyEffect", go => go.Add<SpawnGroup>().m_items = new List<SpawnItem>
		{
			new SpawnItem { m_object = spark, m_offsetX = MinMax(-0.5f, 0.5f) }, new SpawnItem { m_object = spark, m_offsetY = MinMax(0.5f, 1) },
		});
		int[] scores = { 0, 10, 20, 50, 100, 200, 400 };
		GameObject[] scoreEffects = Array.ConvertAll(scores, score => score == 0 ? null : TextPrefab("Score" + score, "+" + score));

		GameObject transition = Engine.MakePrefab("MenuTransition", go =>
		{
			Img(go, 20, 12, 5000);
			go.Add<SpriteAnim>();
			GameObject blackout = Hidden(Go("Blackout", go));
			Img(blackout, 20, 12, 5001);
			go.Add<MenuTransition>().Set("m_animOut", Clip("TransitionOut", 0.5f)).Set("m_animIn", Clip("TransitionIn", 0.5f)).Set("m_spriteBlackout", blackout);
		});

		Func<string, Action<GameObject>, Component> system = (name, build) => Engine.MakePrefab(name, build).transform;
		s_systems = new List<Component>
		{
			system("SystemPlayers", go => go.Add<SystemPlayers>()),
			system("SystemInput", go => go.Add<SystemInput>()),
			audio.transform,
			system("SystemSave", go => go.Add<SystemSave>()),
			system("SystemDebug", go => go.Add<SystemDebug>().Set("m_data", new SystemDebug.DebugData())),
			system("SystemPool", go => go.Add<SystemPool>().m_poolData = new List<SystemPool.PoolData>
			{
				new SystemPool.PoolData { m_prefab = spark, m_preallocate = 4 }, new SystemPool.PoolData { m_prefab = container, m_preallocate = 2 },
			}),
			system("SystemWebGameController", go => go.Add<SystemWebGameController>().Set("m_inputPollMinTime", 1)),
			system("SystemTime", go => go.Add<SystemTime>()),
			system("Constants", go =>
			{
				Constants constants = go.Add<Constants>();
				constants.m_spawnGroupContainer = container;
				constants.m_materialSpriteTint = new Material { name = "SpriteTint" };
				constants.m_outlineHighlightColors = new List<Color> { Color.red, new Color(0, 1, 1), new Color(0, 1, 0), Color.yellow };
				constants.m_partTallyEffect = tallyEffect;
				constants.m_partTallyScoreEffect = scoreEffects;
				constants.m_partTallyTooLowEffect = TextPrefab("TooLowEffect", "TOO LOW");
				constants.m_prefabTextEffect = TextPrefab("TextEffect", string.Empty);
				constants.m_txtMonsterNames = Data("MonsterNames.txt");
				constants.m_prefabMenuTransition = transition;
			}),
		};

		s_menuItem = Engine.MakePrefab("MenuItem", go => { go.Add<TextMesh>(); go.Add<ListMenuItemText>(); });
		s_joinPlayer = Engine.MakePrefab("MenuJoinPlayer", go =>
		{
			Func<string, float, SpriteRenderer> img = (name, x) => Img(Go(name, go, x), x == 0 ? 4 : 0.5f, 0.5f);
			go.Add<MenuJoinPlayer>().Set("m_text", Text(Go("Name", go), string.Empty)).Set("m_imgBG", img("BG", 0))
				.Set("m_imgArrowL", img("ArrowL", -2.5f)).Set("m_imgArrowR", img("ArrowR", 2.5f)).Set("m_xOffset", 3)
				.Set("m_colorSelectA", Color.red).Set("m_colorReadyA", new Color(1, 0, 1)).Set("m_colorSelectB", new Color(0, 0, 1)).Set("m_colorReadyB", new Color(0, 1, 1));
		});

		MakePartPrefabs(cues["AudioClank"]);
		MakePlayerPrefab();
	}

	private static GameObject TextPrefab(string name, string text)
	{
		return Engine.MakePrefab(name, go => Text(go, text));
	}

	// One prefab per part type, as PartDistributor and the start area spawn them.
	private static void MakePartPrefabs(AudioCue clank)
	{
		Type soundType = typeof(VelocitySound).GetNestedType("SoundData", BindingFlags.NonPublic);
		Func<string, Part.ePartType, Part.eScore, Part.eScoreHeight, float, float, GameObject> part = (name, type, score, scoreHeight, w, h) =>
			Engine.MakePrefab(name, go =>
			{
				go.layer = 8;
				Img(go, w, h);
				if (type == Part.ePartType.PTWheel)
				{
					go.Add<CircleCollider2D>().radius = w * 0.5f;
					go.Add<WheelJoint2D>().useMotor = true;
					Img(Go("Bracket", go, 0, 0, 8), 0.4f, 0.6f).gameObject.Add<UprightWheelBracket>().Set("m_activeAnimationLeft", Clip("BracketLeft", 0.5f))
						.Set("m_activeAnimationRight", Clip("BracketRight", 0.5f)).Set("m_inactiveAnimation", Clip("BracketIdle", 0.5f)).Set("m_unattached", Clip("BracketLoose", 0.5f));
				}
				else
				{
					go.Add<BoxCollider2D>().size = new Vector2(w, h);
				}
				go.Add<Rigidbody2D>();
				go.Add<SpriteAnim>();
				go.Add<Outline>();
				go.Add<SpriteTinter>();
				object sound = Activator.CreateInstance(soundType, true).Set("cue", clank).Set("m_minVelocity", 15).Set("m_screenShakeIntensity", 0.5f);
				Array sounds = Array.CreateInstance(soundType, 1);
				sounds.SetValue(sound, 0);
				go.Add<VelocitySound>().Set("m_data", sounds).Set("m_minRepeatTime", 0.2f);
				bool activatable = type == Part.ePartType.PTWheel || type == Part.ePartType.PTThruster || type == Part.ePartType.PTTurbo;
				go.Add<Part>().Set("m_partType", type).Set("m_score", score).Set("m_scoreHeightReq", scoreHeight)
					.Set("m_activeAnimation", activatable ? Clip(name + "On", 0.5f) : null).Set("m_inactiveAnimation", activatable ? Clip(name + "Off", 0.5f) : null);
			});

		s_parts = new Dictionary<string, GameObject>
		{
			{ "Chassis", part("Chassis", Part.ePartType.PTChasis, Part.eScore.ChassisMid, Part.eScoreHeight.Any, 2, 1) },
			{ "ChassisWide", part("ChassisWide", Part.ePartType.PTChasisResizable, Part.eScore.ChassisSmall, Part.eScoreHeight.Any, 1, 1) },
			{ "Wheel", part("Wheel", Part.ePartType.PTWheel, Part.eScore.ChassisSmall, Part.eScoreHeight.Any, 1, 1) },
			{ "Thruster", part("Thruster", Part.ePartType.PTThruster, Part.eScore.ChassisSmall, Part.eScoreHeight.Any, 0.6f, 1) },
			{ "Platform", part("Platform", Part.ePartType.PTPlatform, Part.eScore.Zero, Part.eScoreHeight.Any, 3, 0.4f) },
			{ "Flower", part("Flower", Part.ePartType.PTDecoration, Part.eScore.DecorationSmall, Part.eScoreHeight.Low, 1, 1) },
			{ "Crown", part("Crown", Part.ePartType.PTDecoration, Part.eScore.DecorationLarge, Part.eScoreHeight.Mid, 1, 1) },
			{ "Turbo", part("Turbo", Part.ePartType.PTTurbo, Part.eScore.DecorationMid, Part.eScoreHeight.Any, 0.8f, 0.8f) },
		};
		s_parts["ChassisWide"].GetComponent<Part>().Set("m_smallChasisWidth", 2);
		s_parts["Crown"].GetComponent<Part>().Set("m_spawnLateInLevelOnly", true);
		// A switched-on wheel drives its robot at 3 units a second (its motor turns m_maxSpeed / (2 pi r) degrees a second: m_maxSpeed / 360 units).
		s_parts["Wheel"].GetComponent<Part>().Set("m_maxSpeed", 1080f);

		s_startArea = Engine.MakePrefab("StartAreaParts", go =>
		{
			SpawnGroup group = go.Add<SpawnGroup>();
			group.m_spawnAll = true;
			group.m_items = new List<SpawnItem>();
			foreach (string name in new[] { "Chassis", "Chassis", "Wheel", "Wheel", "Thruster", "Flower" })
			{
				group.m_items.Add(new SpawnItem { m_object = s_parts[name] });
			}
		});
	}

	private static void MakePlayerPrefab()
	{
		string[] states = { "None", "Idle", "Run", "Jump", "Fall", "Land" };
		Func<string, AnimationClip[]> clips = suffix => Array.ConvertAll(states, state => state == "None" ? null : Clip(state + suffix, state == "Land" ? 0.2f : 0.5f));
		GameObject indicator = Engine.MakePrefab("ActionIndicator", go => { Img(go, 0.5f, 0.5f, 3000); go.Add<SpriteTinter>(); go.Add<SimpleSpin>(); });

		s_player = Engine.MakePrefab("Player", go =>
		{
			go.layer = 9;
			go.Add<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
			CircleCollider2D body = go.Add<CircleCollider2D>();
			body.offset = new Vector2(0, 0.5f);
			CircleCollider2D pickUp = go.Add<CircleCollider2D>();
			pickUp.offset = new Vector2(0, 0.5f);
			pickUp.radius = 1.2f;
			pickUp.isTrigger = true;

			GameObject visuals = Go("Visuals", go, 0, 0.5f, 9);
			Img(visuals, 1, 1, 2000);
			visuals.Add<TeamSpriteManager>();
			visuals.Add<SpriteAnim>();
			visuals.Add<SpriteAnimNodes>();

			go.Add<AnimStateMachine>().Set("m_anims", clips(string.Empty))
				.Set("m_states", new List<StateMachine.State>(Array.ConvertAll(states, state => State(state, 0, state == "None" || state == "Land" ? "Idle" : string.Empty))));
			go.Add<Player>().Set("m_visuals", visuals.transform).Set("m_bodyCollider", body).Set("m_prefabActionIndicator", indicator)
				.Set("m_anims", clips(string.Empty)).Set("m_animsHolding", clips("Holding")).Set("m_groundDetectorStartOffset", 0.3f);
		});
	}

	// ---- scenes ----

	private static void SystemMainObject()
	{
		// Switched on before the rest of the scene is made, so the systems update before the scene's scripts.
		GameObject main = Go("SystemMain");
		main.Add<SystemMain>().Set("m_systems", s_systems).Set("m_gameScenes", new List<string> { "SceneGame", "SceneGameVerses" });
		main.SetActive(true);
	}

	private static void MenuMainScene()
	{
		SystemMainObject();
		Cam<CameraGame>("CameraGame", 0, 0);
		Cam<CameraMenu>("CameraMenu", 0, 0);

		GameObject root = Go("MenuMain");
		GameObject title = Go("Title", root);
		Img(title, 6, 2).gameObject.Add<ScreenShake2D>();
		title.Add<SpriteTinter>();
		GameObject logo = Go("Cyleria", root);
		Img(logo, 4, 4).gameObject.Add<SpriteTinter>();
		QuestText introText = Text(Go("IntroText", root), "A monster is coming.\nOnly love can stop it.\nBuild it a robot.");
		GameObject pressStart = Text(Go("PressStart", root, 0, -3), "PRESS START").gameObject;

		GameObject menu = Go("Menu", root, 0, -2);
		menu.Add<ListMenu>().Set("m_owner", root).Set("m_prefabDefaultItem", s_menuItem.GetComponent<ListMenuItem>()).Set("m_itemSpacing", 1).m_itemsData =
			new List<ListMenuItemData>
			{
				Item("Start", "START", "MsgStart"), Item("Mode", "MODE", "MsgMode", ListMenu.eActionInput.OkLeftRight),
				Item("Complements", "COMPLEMENTS", "MsgComplements"), Item("Options", "OPTIONS", "MsgOptions"), Item("Credits", "CREDITS", "MsgCredits"),
				Item("Tute", "HOW TO PLAY", "MsgTute"), Item("Quit", "QUIT", "MsgQuit"),
			};

		GameObject options = Go("Options", root, 0, -2);
		options.Add<ListMenu>().Set("m_prefabDefaultItem", s_menuItem.GetComponent<ListMenuItem>()).Set("m_itemSpacing", 1).Set("m_backItemName", "Back").m_itemsData =
			new List<ListMenuItemData>
			{
				Item("Sound", "SFX", "MsgSound", ListMenu.eActionInput.LeftRightOnly), Item("Music", "MUSIC", "MsgMusic", ListMenu.eActionInput.LeftRightOnly),
				Item("Complements", "COMPLEMENTS", "MsgComplements", ListMenu.eActionInput.OkLeftRight),
				Item("Resolution", "RESOLUTION", "MsgResolution", ListMenu.eActionInput.LeftRightOnly),
				Item("Fullscreen", "FULLSCREEN", "MsgFullscreen", ListMenu.eActionInput.OkLeftRight),
				Item("Vsync", "VSYNC", "MsgVSync", ListMenu.eActionInput.OkLeftRight), Item("Apply", "APPLY", "MsgApply"), Item("Back", "BACK", "MsgBack"),
			};
		MenuOptions menuOptions = options.Add<MenuOptions>();

		GameObject credits = Text(Go("Credits", root), "CREDITS\nMade with love by the robot party crew").gameObject;
		GameObject[] tutes = new GameObject[4];
		string[] pages = { "Press JUMP to join", "Collect parts with X, rotate with Z and C", "Weld parts onto each other with X", "Switch on wheels and thrusters with SPACE\nand drive to the monster" };
		for (int i = 0; i < 4; i++)
		{
			tutes[i] = Text(Go("Tute" + (i + 1), root), "HOW TO PLAY " + (i + 1) + "/4\n" + pages[i]).gameObject;
		}

		root.Add<StateMachine>().Set("m_states", new List<StateMachine.State>
		{
			State("Start", 0.5f, "Cyleria", logo), State("Cyleria", 4, "IntroText", logo), State("IntroText", 0, "", introText.gameObject),
			State("Title", 1.5f, "TitlePressStart"), State("TitlePressStart", 2, "Menu", pressStart), State("Menu", 0, "", menu),
			State("Options", 0, "", options), State("Credits", 0, "", credits),
			State("Tute1", 0, "", tutes[0]), State("Tute2", 0, "", tutes[1]), State("Tute3", 0, "", tutes[2]), State("Tute4", 0, "", tutes[3]),
		});
		root.Add<MenuMain>().Set("m_introTextScrollTime", 3).Set("m_title", title.transform).Set("m_imgCyleria", logo.transform)
			.Set("m_introText", introText).Set("m_menu", menu.GetComponent<ListMenu>()).Set("m_menuOptions", menuOptions);
	}

	private static void MenuJoinScene()
	{
		SystemMainObject();
		GameObject root = Go("MenuJoin");
		root.Add<MenuJoin>().Set("m_playerContainer", Go("Players", root).transform).Set("m_txtStatus", Text(Go("Status", root, 0, 4), string.Empty))
			.Set("m_prefabPlayer", s_joinPlayer.GetComponent<MenuJoinPlayer>());
	}

	// A flat, short level: the start area at the left, a one-way ledge, the monster a short walk to the right.
	private static void GameScene(bool verses)
	{
		SystemMainObject();
		// The co-op view takes a player in with room to walk on, and stays over the ground (x -25 to 25).
		CameraGame[] cameras = verses
			? new[] { Cam<CameraGame>("CameraGameA", -12, 2).Set("m_team", 0), Cam<CameraGame>("CameraGameB", -12, 2).Set("m_team", 1) }
			: new[] { Cam<CameraGame>("CameraGame", -12, 2).Set("m_radiusPlayer", 3).Set("m_edgeLeft", -25).Set("m_edgeRight", 25) };
		foreach (CameraGame camera in cameras)
		{
			camera.Set("m_edgeBottom", -3);
		}
		Go("CameraGUI", null, 0, 100).Add<Camera>();

		GameObject ground = Go("Ground", null, 0, -1, (int)eLayers.Ground);
		Img(ground, 50, 2);
		ground.Add<BoxCollider2D>().size = new Vector2(50, 2);
		GameObject ledge = Go("Ledge", null, -12, 2, 11);
		Img(ledge, 4, 0.3f);
		ledge.Add<BoxCollider2D>().size = new Vector2(4, 0.3f);
		Go("Terrain").Add<Ferr2D_Path>().pathVerts = new List<Vector2> { new Vector2(-20, 0), new Vector2(20, 0) };
		// The monster at the level's end: robots driving on stop against it.
		Img(Go("Godzilla", null, 12, 4), 6, 8).gameObject.Add<BoxCollider2D>().size = new Vector2(6, 8);

		Func<string, float, float, PartTypeChoice> choice = (type, min, max) => new PartTypeChoice
		{
			m_partType = (Part.ePartType)Enum.Parse(typeof(Part.ePartType), type), m_distBetweenMin = min, m_distBetweenMax = max,
		};
		Func<string[], List<PrefabChoice>> prefabs = names => new List<PrefabChoice>(Array.ConvertAll(names, name => new PrefabChoice { m_prefab = s_parts[name], m_weight = name == "Crown" || name == "ChassisWide" ? 50 : 100 }));
		Go("PartDistributor", null, 0, 0.5f).Add<PartDistributor>().Set("m_releaseHeight", 0.5f).Set("m_startAreaParts", s_startArea.GetComponent<SpawnGroup>())
			.Set("m_levelStartPos", -19).Set("m_startAreaEndPos", -14).Set("m_lateLevelItemsSpawnPos", 5)
			.Set("m_partTypeChoices", new List<PartTypeChoice>
			{
				choice("PTChasis", 3, 6), choice("PTWheel", 4, 8), choice("PTThruster", 6, 10), choice("PTPlatform", 8, 12), choice("PTDecoration", 5, 9), choice("PTTurbo", 8, 12),
			})
			.Set("m_chasisPrefabs", prefabs(new[] { "Chassis", "ChassisWide" })).Set("m_wheelPrefabs", prefabs(new[] { "Wheel" }))
			.Set("m_thrusterPrefabs", prefabs(new[] { "Thruster" })).Set("m_platformPrefabs", prefabs(new[] { "Platform" }))
			.Set("m_decorationPrefabs", prefabs(new[] { "Flower", "Crown" })).Set("m_turboPrefabs", prefabs(new[] { "Turbo" }));

		GameObject join = Go("GuiJoin", null, -17, 0.5f);
		QuestText joinText = Text(Go("JoinText", join, 0, 2), "JOIN?");

		GameObject game = Go("Game");
		GameObject score = Hidden(Text(Go("Score", game, 0, 8), "ROMANCE\n0").gameObject);
		GameObject pass = Hidden(Text(Go("Pass", game, 0, 4), "PASS!").gameObject);
		GameObject fail = Hidden(Text(Go("Fail", game, 0, 4), "FAIL!").gameObject);
		game.Add<StateMachine>().Set("m_states", new List<StateMachine.State> { State("Start"), State("Game"), State("GameEndTimer"), State("GameOver") });
		Game gameScript = verses ? game.Add<GameVerses>() : game.Add<Game>();
		gameScript.Set("m_guiJoin", join).Set("m_guiJoinText", joinText).Set("m_playerRange", 20).Set("m_gameEndTime", 5)
			.Set("m_naughtySwears", Data("CensoredWords.txt")).Set("m_prefabPlayer", s_player).Set("m_scoreHeightRequirement", 2)
			.Set("m_versesMode", verses).Set("m_teamSpawnOffset", new float[] { -17, -17 }).Set("m_timeToActivation", 6)
			.Set("m_textScore", score.GetComponent<QuestText>()).Set("m_textPass", pass).Set("m_textFail", fail);
		if (verses)
		{
			GameObject guiVerses = Hidden(Go("CameraGUIVerses", null, 0, 100));
			guiVerses.Add<Camera>().targetDisplay = 1;
			gameScript.Set("m_cameraGuiVerses", guiVerses);
		}

		GuiScene();
		if (!verses)
		{
			GameObject mouse = Go("MouseTest");
			Img(mouse, 0.2f, 0.2f, 4000);
			mouse.Add<CircleCollider2D>().isTrigger = true;
			mouse.Add<MouseTest>();
		}
	}

	// The match GUI seen by the GUI camera: countdown, GO, end timer, heights, progress bars, audience text, hold-to-quit hint.
	private static void GuiScene()
	{
		GameObject gui = Go("GuiGame", null, 0, 100);
		GameObject intro = Go("VersesIntro", gui, 0, 2);
		QuestText introTime = Text(Go("IntroTime", intro), string.Empty);
		QuestText instructions = Text(Go("IntroInstructions", intro, 0, -1), "BUILD A ROBOT FOR THE MONSTER!");
		GameObject go = Text(Go("VersesIntroGo", gui, 0, 2), "GO!").gameObject;
		GameObject goImage = Img(Go("ImgVersesIntroGo", gui, 0, 2), 3, 1).gameObject;
		GameObject endTimer = Go("VersesEndTimer", gui, 0, 3);
		QuestText endTime = Text(Go("EndTime", endTimer), string.Empty);

		GameObject[] indicators = new GameObject[2];
		QuestText[] heights = new QuestText[2];
		Transform[] barPlayers = new Transform[2], barHeights = new Transform[2];
		GameObject bar = Go("ProgressBar", gui, 0, -4);
		Img(bar, 10, 0.2f);
		for (int i = 0; i < 2; i++)
		{
			indicators[i] = Go("HeightIndicator" + i, gui, i * 4 - 6, 0);
			heights[i] = Text(Go("Height", indicators[i]), string.Empty);
			Img(indicators[i], 1, 0.5f).gameObject.Add<GUIContain>().Set("m_containX", heights[i].gameObject);
			barPlayers[i] = Img(Go("BarPlayer" + i, bar), 0.3f, 0.3f).transform;
			barHeights[i] = Img(Go("BarHeight", barPlayers[i].gameObject), 0.1f, 0.01f).transform;
		}

		GameObject partyPanel = Go("PartyPanel", gui, 0, 4);
		QuestText party = Text(Go("PartyText", partyPanel), string.Empty);
		Img(partyPanel, 1, 1).gameObject.Add<GUIContainAll>().Set("m_containX", new[] { party.gameObject }).Set("m_containY", new[] { party.gameObject }).Set("m_padding", new Vector2(0.5f, 0.5f));
		GameObject holdToQuit = Hidden(Text(Go("HoldToQuit", gui, 0, -5), "HOLD ESC TO QUIT").gameObject);
		GameObject splitBar = Img(Go("SplitScreenBar", gui), 20, 0.1f).gameObject;

		gui.Add<StateMachine>().Set("m_states", new List<StateMachine.State>
		{
			State("Start"), State("NotActive", 0, "", intro), State("Go", 0, "", go, goImage), State("Active"), State("EndTimer", 0, "", endTimer), State("End"),
		});
		gui.Add<GuiGame>().Set("m_guiSplitScreenBar", splitBar).Set("m_guiVersesIntro", intro).Set("m_guiVersesIntroGo", go).Set("m_imgVersesIntroGo", goImage)
			.Set("m_txtVersesIntroTime", introTime).Set("m_txtVersesIntroInstructions", instructions).Set("m_guiVersesEndTimer", endTimer).Set("m_txtVersesEndTime", endTime)
			.Set("m_guiHeightIndicator", indicators).Set("m_txtHeight", heights).Set("m_guiProgressBar", bar)
			.Set("m_progressBarLength", MinMax(-5, 5)).Set("m_progressLevelLength", MinMax(-20, 20)).Set("m_progressBarHeight", MinMax(0, 3)).Set("m_progressLevelHeight", MinMax(0, 20))
			.Set("m_guiProgressBarPlayer", barPlayers).Set("m_guiProgressBarPlayerHeight", barHeights).Set("m_partyText", party).Set("m_holdToQuit", holdToQuit);
	}
}
