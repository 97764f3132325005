// The rules, branches and error paths the jobs rest on, related cases grouped.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using WebGameServer;
using Xunit;

/// <summary>
/// Each case boots a scene through H, drives the game with taps, frames and private fields, and
/// checks one rule of the game's own code.
/// </summary>
public class RuleTests
{
	// A new part in the scene from the level's prefab lists (e.g. "m_chasisPrefabs", 0).
	private static Part Make(string list, int index, float y = 0.5f)
	{
		// Reads the named private prefab list from the scene's PartDistributor and takes the entry
		// at index; Object here is UnityEngine.Object, because System is not imported.
		GameObject prefab = H.Field<List<PrefabChoice>>(H.Find<PartDistributor>(), list)[index].m_prefab;
		// A plain Instantiate, not a pool spawn, so each call makes a fresh part at x 0 and the
		// given height.
		Part part = Object.Instantiate(prefab).GetComponent<Part>();
		part.transform.position = new Vector3(0, y, 0);
		return part;
	}

	private static string State(StateMachine machine)
	{
		// Reads the private state list and current index and returns that state's name, so cases
		// can compare states by name.
		return H.Field<List<StateMachine.State>>(machine, "m_states")[H.Field<int>(machine, "m_current")].m_name;
	}

	[Fact]
	public void PartTallyScoresByTypeAboveItsHeightRequirementOnce()
	{
		H.Boot("SceneGame");
		H.Frames(10);
		// Base height 1: flowers need 3.5 above it, crowns 5, chassis and turbos nothing; platforms are not tallied.
		Assert.Equal(20, Make("m_chasisPrefabs", 0, 1).Tally(1, false));
		// At height 1 above base 1, a turbo tallies 200 with no height needed.
		Assert.Equal(200, Make("m_turboPrefabs", 0, 1).Tally(1, false));
		// 4.4 - 1 = 3.4 is under the 3.5 a flower needs, so it scores 0.
		Assert.Equal(0, Make("m_decorationPrefabs", 0, 4.4f).Tally(1, false));
		H.Frames(1);
		// The TOO LOW text only shows once a frame has been drawn after the failed tally.
		Assert.True(H.Drew("\"TOO LOW\""));
		// 4.6 - 1 = 3.6 clears 3.5, so the flower scores 100.
		Assert.Equal(100, Make("m_decorationPrefabs", 0, 4.6f).Tally(1, false));
		// A crown at 5.9 is 4.9 above base, under its 5, so it scores 0; at 6.1 it is 5.1 above.
		Assert.Equal(0, Make("m_decorationPrefabs", 1, 5.9f).Tally(1, false));
		Part crown = Make("m_decorationPrefabs", 1, 6.1f);
		Assert.True(crown.ShouldTally());
		Assert.Equal(400, crown.Tally(1, false));
		// Once tallied, a part reports it should not tally again, and a second Tally returns 0.
		Assert.False(crown.ShouldTally());
		Assert.Equal(0, crown.Tally(1, false));
		Assert.False(Make("m_platformPrefabs", 0).ShouldTally());
	}

	[Fact]
	public void CollectWeldActivateFollowTypesAndTeams()
	{
		H.Boot("SceneGame");
		H.Frames(10);
		// All three parts start at the same point, x 0 and height 0.5.
		Part chassis = Make("m_chasisPrefabs", 0), wheel = Make("m_wheelPrefabs", 0), thruster = Make("m_thrusterPrefabs", 0);
		// One frame passes before the checks so the new parts have run their start-up code.
		H.Frames(1);
		Assert.True(chassis.GetWeldable(-1));
		Assert.False(wheel.GetWeldable(-1));
		Assert.False(thruster.GetWeldable(-1));
		Assert.False(wheel.GetActivateable(-1));
		// Welding onto null returns false rather than throwing.
		Assert.False(wheel.Weld(null));

		// Welded for team 1: both parts join the team; the part with a child can't be collected.
		Assert.True(wheel.Weld(chassis, 1));
		// The part welded onto takes the team given to Weld as well.
		Assert.Equal(1, chassis.GetTeam());
		// CheckTeam(-1) passes for a team-1 part, while CheckTeam(0) fails.
		Assert.True(wheel.CheckTeam(1) && wheel.CheckTeam(-1));
		Assert.False(wheel.CheckTeam(0));
		// The chassis now has the wheel as a child, so it cannot be collected; the wheel itself
		// can, but only by its own team.
		Assert.False(chassis.GetCollectable(1));
		Assert.True(wheel.GetCollectable(1));
		Assert.False(wheel.GetCollectable(0));
		Assert.True(wheel.GetActivateable(1));
		Assert.False(wheel.GetActivateable(0));
		wheel.Activate();
		// Activating the wheel is counted on the chassis it is welded to.
		Assert.Equal(1, chassis.GetNumActiveWheels());

		// Collecting a welded part unwelds and switches it off; dropping frees its team unless the team was forced.
		wheel.Collect(null);
		Assert.False(wheel.GetAttached());
		Assert.False(chassis.GetWelded());
		Assert.False(wheel.GetActivated());
		// After a plain drop the wheel is back to team -1.
		wheel.Drop(Vector2.zero);
		Assert.Equal(-1, wheel.GetTeam());
		thruster.ForceTeam(0);
		// ForceTeam keeps team 0 through the drop.
		thruster.Drop(Vector2.zero);
		Assert.Equal(0, thruster.GetTeam());
	}

	// A menu of the main menu's item prefab with one setting changed, built from the items when it starts.
	private static ListMenu Menu(string field, int value, IEnumerable<ListMenuItemData> items)
	{
		// Takes the default item prefab from the main menu's private ListMenu, so new menus build
		// items that look like the real ones.
		ListMenuItem item = H.Field<ListMenuItem>(H.Field<ListMenu>(H.Find<MenuMain>(), "m_menu"), "m_prefabDefaultItem");
		GameObject go = new GameObject("Menu");
		// The object is inactive while the component is added and its fields set, so the menu's
		// start-up code only runs after the setting and items are in place.
		go.SetActive(false);
		ListMenu menu = go.AddComponent<ListMenu>().Set("m_prefabDefaultItem", item).Set(field, value);
		menu.m_itemsData = items.ToList();
		go.SetActive(true);
		// One frame lets the menu build its items before it is used.
		H.Frames(1);
		return menu;
	}

	private static IEnumerable<ListMenuItemData> Items(int count)
	{
		// Makes count enabled items named and labelled I0, I1 and so on, with an empty third
		// argument.
		return Enumerable.Range(0, count).Select(i => SceneParts.Item("I" + i, "I" + i, string.Empty));
	}

	[Fact]
	public void ListMenuSkipsDisabledItemsAcrossRowsAndColumns()
	{
		H.Boot("SceneMenuMain");
		H.Frames(3);
		// Two columns, three rows: I0 I1 / I2 I3 / I4 I5.
		ListMenu grid = Menu("m_columns", 2, Items(6));
		// Taps one key, then checks which item's text is selected.
		System.Action<KeyCode, string> press = (key, selected) =>
		{
			H.Tap(key);
			Assert.Equal(selected, grid.GetSelectedText());
		};

		grid.SetItemEnabled(2, false);
		// Down from I0 passes over the disabled I2 and stops at I4 in the same column.
		press(KeyCode.DownArrow, "I4");
		press(KeyCode.UpArrow, "I0");
		press(KeyCode.RightArrow, "I1");
		// Right from I1, the end of its row, does not wrap, so I1 stays selected.
		press(KeyCode.RightArrow, "I1");
		grid.SetItemEnabled(3, false);
		// With I3 and I5 off, nothing in the right column below I1 is enabled.
		grid.SetItemEnabled(5, false);
		// Nothing enabled below in this column: the last enabled item after it.
		press(KeyCode.DownArrow, "I4");
		// Left from I4, already in the first column, and Down from the last row both keep I4.
		press(KeyCode.LeftArrow, "I4");
		press(KeyCode.DownArrow, "I4");
		// Hiding the selected item selects the first enabled one.
		grid.SetItemVisible(4, false);
		Assert.Equal("I0", grid.GetSelectedText());
		// Hiding one of the six items leaves five counted.
		Assert.Equal(5, grid.GetItemCount());
	}

	[Fact]
	public void ListMenuKeepsItsSelectionThroughInsertsRemovesScrollingAndPlayerInput()
	{
		H.Boot("SceneMenuMain");
		H.Frames(3);
		// One row shown at a time: moving down scrolls the selected item into view.
		ListMenu list = Menu("m_maxItems", 1, Items(3));
		H.Tap(KeyCode.DownArrow);
		// With one row shown, only the selected I1 has a built item under the menu.
		Assert.Equal(new[] { "I1" }, list.GetComponentsInChildren<ListMenuItem>().Select(item => item.GetText()));

		// Inserting or removing other items keeps the selection; removing it selects the first enabled item.
		list.InsertItem(0, SceneParts.Item("New", "New", string.Empty));
		// Inserting at index 0 moves I1 to a new index, but I1 stays selected.
		Assert.Equal("I1", list.GetSelectedText());
		list.RemoveItem(0);
		Assert.Equal("I1", list.GetSelectedText());
		// After New is removed the items are I0, I1, I2, so index 1 removes the selected I1 and I0
		// is chosen.
		list.RemoveItem(1);
		Assert.Equal("I0", list.GetSelectedText());
		// Added to an empty menu, a disabled item is not selected.
		list.Clear();
		// The disabled item is added first into the cleared menu and is not selected; the enabled
		// one added next is.
		list.AddItem(new ListMenuItemData { m_name = "Off", m_text = "Off", m_enabled = false });
		list.AddItem(SceneParts.Item("On", "On", string.Empty));
		Assert.Equal("On", list.GetSelectedText());

		// Bound to a player, left and right reach a single column's option item; bound to one with no input, any input drives it.
		ListMenu options = Menu("m_columns", 1, new[] { SceneParts.Item("Opt", "Opt", string.Empty, ListMenu.eActionInput.OkLeftRight), SceneParts.Item("Next", "Next", string.Empty) });
		int actions = 0;
		options.OnAction = () => actions++;
		// Binds the menu to a player on the primary keyboard input.
		options.SetPlayerData(new PlayerData(0, SystemInput.GetPrimaryKeyboardPlayerInput()));
		// Right on the OkLeftRight item fires OnAction once.
		H.Tap(KeyCode.RightArrow);
		Assert.Equal(1, actions);
		H.Seconds(0.5f);
		// A player with null input lets any input drive the menu, so Down moves to Next.
		options.SetPlayerData(new PlayerData(1, null));
		H.Tap(KeyCode.DownArrow);
		Assert.Equal("Next", options.GetSelectedText());
	}

	[Fact]
	public void SpawnGroupsPickByWeightAndContainersClearThemselves()
	{
		H.Boot("SceneGame");
		H.Frames(10);
		GameObject leaf = Engine.MakePrefab("Leaf", null), never = Engine.MakePrefab("Never", null);
		// A group whose only item is the leaf prefab.
		GameObject nested = Engine.MakePrefab("Nested", go => go.AddComponent<SpawnGroup>().m_items = new List<SpawnItem> { new SpawnItem { m_object = leaf } });
		// Chance 0 against chance 100: only the nested group can be picked.
		SpawnGroup weighted = Engine.MakePrefab("Weighted", go => go.AddComponent<SpawnGroup>().m_items = new List<SpawnItem>
		{
			new SpawnItem { m_object = never, m_chance = 0 }, new SpawnItem { m_object = nested, m_chance = 100 },
		}).GetComponent<SpawnGroup>();
		// Fifty draws all return the leaf, so GetObject goes through the nested group to its item
		// and never picks a chance-0 entry.
		Assert.All(Enumerable.Range(0, 50), i => Assert.Same(leaf, weighted.GetObject()));

		// One pick: the object itself.
		GameObject one = SystemPool.Spawn(Constants.Get.m_partTallyEffect, Vector3.zero);
		// The tally effect spawns as a single object, its name starting with Spark and with no
		// parent.
		Assert.StartsWith("Spark", one.name);
		Assert.Null(one.transform.parent);

		// Spawn all: a pooled container holding every item.
		GameObject container = SystemPool.Spawn(H.Field<SpawnGroup>(H.Find<PartDistributor>(), "m_startAreaParts").gameObject, new Vector3(30, 5, 0));
		Assert.NotNull(container.GetComponent<SpawnGroupContainer>());
		Part[] parts = container.GetComponentsInChildren<Part>();
		// The start-area group spawns all six of its parts under the container, two of them
		// wheels.
		Assert.Equal(6, parts.Length);
		Assert.Equal(2, parts.Count(part => part.GetPartType() == Part.ePartType.PTWheel));
		H.Seconds(2.5f);
		// At 2.5 s, with its children still there, the container stays active.
		Assert.True(container.activeSelf);

		// Its children gone, it goes back to the pool within its 2 s check.
		foreach (Part part in parts)
		{
			SystemPool.Despawn(part.gameObject);
		}
		// 2.1 s covers at least one of the 2-second checks after the children are despawned.
		H.Seconds(2.1f);
		Assert.False(container.activeSelf);
		// A container back in the pool is inactive and parented under the pool's transform.
		Assert.Same(Singleton<SystemPool>.Get.transform, container.transform.parent);
	}

	[Fact]
	public void SystemPoolReusesDespawnedInstancesAndDestroysUnpooledOnes()
	{
		H.Boot("SceneGame");
		H.Frames(10);
		SystemPool pool = Singleton<SystemPool>.Get;
		// Entry 0 of the pool's data is used as the pooled prefab.
		GameObject spark = pool.m_poolData[0].m_prefab;

		GameObject first = SystemPool.Spawn(spark, new Vector3(1, 2, 0));
		Assert.True(first.activeSelf);
		Assert.Null(first.transform.parent);
		SystemPool.Despawn(first);
		Assert.False(first.activeSelf);
		// Despawn deactivates the instance and parents it under the pool.
		Assert.Same(pool.transform, first.transform.parent);
		GameObject again = SystemPool.Spawn(spark, new Vector3(3, 4, 0));
		// The despawned instance is handed out again and moved to the new position.
		Assert.Same(first, again);
		Assert.Equal(new Vector3(3, 4, 0), again.transform.position);

		// Four preallocated: a fifth at once is a new instance.
		GameObject[] more = Enumerable.Range(0, 4).Select(i => SystemPool.Spawn(spark, Vector3.zero)).ToArray();
		// again is still active, so the four come from elsewhere; five distinct references show
		// none was handed out twice.
		Assert.Equal(5, more.Append(again).Distinct().Count());

		// A chassis prefab is not in the pool's data.
		GameObject unpooled = SystemPool.Spawn(H.Field<List<PrefabChoice>>(H.Find<PartDistributor>(), "m_chasisPrefabs")[0].m_prefab, Vector3.zero);
		SystemPool.Despawn(unpooled);
		// Unity destroys objects at the end of the frame, so a frame passes before the destroyed
		// object compares equal to null.
		H.Frames(1);
		Assert.True(unpooled == null);
	}

	[Fact]
	public void WebControllerParsesPlayersAndInputsRoutesCallbacksAndReportsErrors()
	{
		H.Boot("SceneMenuMain");
		using (WebApplication app = H.WebService(out WebGameService service))
		{
			H.Frames(3);
			SystemWebGameController web = Systems.WebGameController;
			// The "none" marker tells apart a callback not yet called from one called with a null
			// error.
			string created = "none", duplicate = "none", polled = "none";
			web.CreateGame("Testzilla", error => created = error);
			Assert.True(H.Until(() => created != "none", 5, 20));
			// A null error means the game was created.
			Assert.Null(created);
			Assert.True(web.GetGameActive());

			List<string> teamA = new List<string>(), ready = new List<string>();
			// Callbacks are registered as "teama" and "READY" while inputs arrive as "TeamA" and
			// "ready", so keys match regardless of case.
			web.AddInputCallback("teama", (id, data) => teamA.Add(id + ":" + data));
			web.AddInputCallback("READY", (id, data) => ready.Add(id + ":" + (data ?? "null")));
			// Joining by "TESTZILLA" and by "testzilla" both reach the game created as Testzilla.
			service.JoinGame("TESTZILLA", "Ann & <Bo>");
			service.JoinGame("testzilla", "Cy");
			service.AddInput("1", null, "1", "TeamA:so \"nice\": really");
			service.AddInput("1", null, "2", "ready");
			service.AddInput("1", null, "2", "vote:a");
			// Polled by itself once a second.
			Assert.True(H.Until(() => teamA.Count > 0 && ready.Count > 0, 5, 20));
			// Only the first colon splits key from data; later colons and quotes stay in the data.
			Assert.Equal(new[] { "1:so \"nice\": really" }, teamA);
			// An input with no colon reaches its callback with null data.
			Assert.Equal(new[] { "2:null" }, ready);
			List<SystemWebGameController.WebPlayer> players = web.GetPlayers().OrderBy(player => player.m_id).ToList();
			Assert.Equal(new[] { "Ann & <Bo>", "Cy" }, players.Select(player => player.m_name));
			Assert.True(H.Until(() => players[1].m_input.Count == 2, 3, 20));
			// "vote:a" has no callback but is still stored in the player's input list.
			Assert.Equal(new[] { "ready", "vote:a" }, players[1].m_input);

			// Removing "TeamA" drops the callback added as "teama", so the next teama input is
			// stored but not passed on.
			web.RemoveInputCallbacks("TeamA");
			service.AddInput("1", null, "1", "teama:again");
			Assert.True(H.Until(() => players[0].m_input.Count == 2, 3, 20));
			Assert.Single(teamA);

			string data;
			// ParseInput splits at the colon and matches JUMP to Jump regardless of case; an
			// unknown name gives None.
			Assert.Equal(eInputButton.Jump, web.ParseInput<eInputButton>("JUMP:left", out data));
			Assert.Equal("left", data);
			Assert.Equal(eInputButton.None, web.ParseInput<eInputButton>("fly", out data));

			// Error answers reach the callbacks; nothing is thrown.
			web.CreateGame("testzilla", error => duplicate = error);
			Assert.True(H.Until(() => duplicate != "none", 5, 20));
			// The server's error text reaches the callback with a prefix naming the request.
			Assert.Equal("Error creating game: Game name already in use", duplicate);
			// After game 1 is deleted, the next poll gets an Unknown game error.
			service.DeleteGame("1");
			web.GetInput(error => polled = error);
			Assert.True(H.Until(() => polled != "none", 5, 20));
			Assert.Equal("Error getting input: Unknown game", polled);
		}
	}

	[Fact]
	public void StateMachineMovesOnWhenTheTimeLimitRunsOut()
	{
		H.Boot("SceneMenuMain");
		StateMachine machine = H.Find<MenuMain>().GetComponent<StateMachine>();
		H.Frames(1);
		// After one frame the menu's machine is in Start, and it moves to Cyleria at about 0.5 s.
		Assert.Equal("Start", State(machine));
		Assert.True(H.Until(() => State(machine) == "Cyleria", 1));
		Assert.InRange(Time.time, 0.5f, 0.54f);
		H.Seconds(1);
		// One second into Cyleria's four, about 3 s remain.
		Assert.InRange(machine.GetStateTimeRemaining(), 2.9f, 3.1f);
		Assert.False(H.Drew("Only love can stop it"));

		// Four seconds in Cyleria, then the intro text, which has no limit and shows its object.
		Assert.True(H.Until(() => State(machine) == "IntroText", 3.1f));
		// 0.5 s in Start plus 4 s in Cyleria gives about 4.5 s.
		Assert.InRange(Time.time, 4.5f, 4.54f);
		Assert.Equal(float.PositiveInfinity, machine.GetStateTimeRemaining());
		H.Frames(1);
		// The intro text only counts as drawn a frame after its state starts.
		Assert.True(H.Drew("Only love can stop it"));
	}

	[Fact]
	public void SaveRoundTripKeepsDefaultsForMissingOrDamagedValues()
	{
		// Boot returns the data folder, which later boots reuse to read the same save.
		string data = H.Boot("SceneMenuMain");
		string file = Path.Combine(data, "save.txt");
		H.Frames(3);
		// No save file exists before the first save; the defaults are verses off and complements
		// on.
		Assert.False(File.Exists(file));
		Assert.False(Systems.OptionsData.m_verses);
		Assert.True(Systems.OptionsData.m_complementsEnabled);

		Systems.OptionsData.m_verses = true;
		Systems.OptionsData.m_complementsEnabled = false;
		SystemAudio.SetVolume(AudioCue.eAudioType.Music, 0.35f);
		Systems.Save.Save();
		// Each setting is saved as a key=value line; verses on is written as 1.
		Assert.Contains("opt.v=1", File.ReadAllLines(file));

		// Booting again on the same folder loads the saved values.
		H.Boot("SceneMenuMain", data);
		H.Frames(3);
		Assert.True(Systems.OptionsData.m_verses);
		Assert.False(Systems.OptionsData.m_complementsEnabled);
		Assert.Equal(0.35f, SystemAudio.GetVolume(AudioCue.eAudioType.Music));

		// Damaged music volume, no complements key, and a line with no equals sign.
		File.WriteAllLines(file, new[] { "vol.m=loud", "opt.v=1", "no value" });
		H.Boot("SceneMenuMain", data);
		H.Frames(3);
		// The unreadable volume falls back to 1, the missing complements key stays at its default
		// of on, and the readable verses line still loads.
		Assert.Equal(1, SystemAudio.GetVolume(AudioCue.eAudioType.Music));
		Assert.True(Systems.OptionsData.m_verses);
		Assert.True(Systems.OptionsData.m_complementsEnabled);
	}

	[Fact]
	public void PlayersJoinWithTheLowestFreeIdAndLeaveOnlyBeforeActivation()
	{
		H.Boot("SceneGame");
		Engine.SetJoystickNames("Gamepad 1");
		H.Frames(10);
		H.Tap(KeyCode.UpArrow);
		// The keyboard joins first and takes id 0, so the gamepad gets id 1.
		H.Tap(KeyCode.Joystick1Button0);
		Assert.Equal(1, Systems.Players.GetPlayer((eInputDevice)0).GetId());
		GameObject keyboard = Systems.Players.GetPlayer(0).GetGameObject();
		Assert.NotNull(keyboard);

		H.Tap(KeyCode.Escape);
		Assert.Null(Systems.Players.GetPlayer(eInputDevice.KeyboardPrimary));
		// Leaving before activation removes the player and destroys its game object.
		Assert.True(keyboard == null);
		H.Tap(KeyCode.UpArrow);
		// Rejoining takes the lowest free id, 0, again.
		Assert.Equal(0, Systems.Players.GetPlayer(eInputDevice.KeyboardPrimary).GetId());

		// After the countdown nobody leaves that way.
		Assert.True(H.Until(() => Systems.Game.GetCanActivate(), 8));
		H.Tap(KeyCode.Escape);
		// After activation Escape removes nobody, so both players stay.
		Assert.Equal(2, Systems.Players.GetNumPlayers());
	}

	// The keyboard player joined and a two-part robot welded at x, found by the match (made before the match takes its part list, 2 s in).
	private static Part[] MatchWithRobot(float x)
	{
		H.Frames(10);
		H.Tap(KeyCode.UpArrow);
		Assert.True(H.Until(() => Systems.Game.GetGameStarted(), 2));
		// The second chassis is made at height 1.5; both are then moved to x.
		Part[] robot = { Make("m_chasisPrefabs", 0), Make("m_chasisPrefabs", 0, 1.5f) };
		robot[0].transform.position = new Vector3(x, 0.5f, 0);
		robot[1].transform.position = new Vector3(x, 1.5f, 0);
		// One frame passes before the weld so the new parts have run their start-up code.
		H.Frames(1);
		robot[1].Weld(robot[0], -1);
		Assert.True(H.Until(() => Systems.Game.GetMainRobotRoot() == robot[0], 3));
		return robot;
	}

	[Fact]
	public void MatchEndsWhenTheRobotReachesTheEndAfterTheEndTimer()
	{
		H.Boot("SceneGame");
		// At x -10 the robot has not reached the end after 2 s.
		MatchWithRobot(-10);
		Part[] robot = Systems.Game.GetMainRobotRoot().GetAllRobotParts().ToArray();
		H.Seconds(2);
		Assert.False(Systems.Game.GetEndReached());

		// Past the monster's score zone (its x less 15): the end timer runs, then the tally starts.
		foreach (Part part in robot)
		{
			// Each part moves from -10 to -2.
			part.transform.position += new Vector3(8, 0, 0);
		}
		Assert.True(H.Until(() => Systems.Game.GetEndReached(), 2));
		H.Seconds(4.5f);
		Assert.Equal(Game.eState.Game, Systems.Game.GetState());
		// Still in play 4.5 s after the end is reached, then game over within one more second.
		Assert.True(H.Until(() => Systems.Game.GetState() == Game.eState.GameOver, 1));
	}

	[Fact]
	public void ComplementsNeedFourCharactersAreCutAt50AndCountOncePer8Seconds()
	{
		H.Boot("SceneGame");
		using (WebApplication app = H.WebService(out WebGameService service))
		{
			Part[] robot = MatchWithRobot(-16);
			// The game is created with only a name and no callback.
			Systems.WebGameController.CreateGame("Cupid");
			Assert.True(H.Until(() => Systems.WebGameController.GetGameActive(), 5, 20));
			Assert.Contains("PlayerId", service.JoinGame("Cupid", "Ann"));
			// Waits until level time passes 8.5 s before sending.
			H.Until(() => Time.timeSinceLevelLoad > 8.5f, 10);
			// "abc" has three characters, under four, so it never becomes a complement.
			service.AddInput(null, "Cupid", "1", "TeamA:abc");
			// 20 x's, a space and 40 y's: 61 characters after the TeamA: prefix.
			string praise = "TeamA:" + new string('x', 20) + " " + new string('y', 40);
			service.AddInput(null, "Cupid", "1", praise);
			// Sent right after the accepted one, inside its 8 seconds, so it does not count.
			service.AddInput(null, "Cupid", "1", "TeamA:too soon after the last one");
			// All three inputs reach the players' input lists even though only one becomes a
			// complement.
			Assert.True(H.Until(() => Systems.WebGameController.GetPlayers().Sum(player => player.m_input.Count) == 3, 5, 20));

			// Reads each robot part's private complement and keeps the non-null ones.
			string[] complements = robot.Select(part => H.Field<string>(part, "m_complement")).Where(text => text != null).ToArray();
			// Skipping the 6-character TeamA: prefix and keeping 47 characters plus "..." gives
			// 50, in upper case.
			Assert.Equal(new[] { praise.Substring(6, 47).ToUpper() + "..." }, complements);
		}
	}

	[Fact]
	public void LobbyBackLeavesBeforeATeamIsPicked()
	{
		H.Boot("SceneMenuJoin");
		H.Frames(3);
		H.Tap(KeyCode.UpArrow);
		// Up joins the keyboard player in the lobby; Escape before a team is picked removes it and
		// brings back the join prompt.
		Assert.Equal(1, Systems.Players.GetNumPlayers());
		H.Tap(KeyCode.Escape);
		Assert.Equal(0, Systems.Players.GetNumPlayers());
		Assert.True(H.Drew("\"Press JUMP to join\""));
		Assert.False(H.Drew("\"Player 1\""));
	}
}
