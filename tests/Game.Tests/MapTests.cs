/*
 * Xunit tests that drive a booted game through text commands such as "wait", "click", "tap", "key"
 * and "send", then check the map screen, node locks, deep links, gates and unlocking against live
 * singletons. Each test runs its body inside GameRun.Fresh and disposes its GameRun through a
 * using block. The ToMap helpers boot the game, set the player's progress and gate ticket, press
 * Play and confirm the map is showing. Tap turns a map object's world position into a "tap X Y"
 * command through the map camera. Progress numbers pack the farm and the node: 1003 is farm 1,
 * node 3.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MapTests
{
	// Boots, gives the player this progress and presses Play: a returning player goes to the map.
	static GameRun ToMap(int mapID, int nodeID, string gateTicket = null)
	{
		return ToMap(new GameRun(), mapID, nodeID, gateTicket);
	}

	/// <summary>
	/// The order matters: the boot wait runs first, then progress and the ticket are set, then Play
	/// is pressed. The map that opens after that press is the one the tests check against the
	/// progress just set.
	/// </summary>
	static GameRun ToMap(GameRun game, int mapID, int nodeID, string gateTicket)
	{
		game.Run("wait 3");
		GameData.Instance.PlayerInfo.Progress = new MapLocation(mapID, nodeID);
		if (gateTicket != null)
		{
			GameData.Instance.PlayerInfo.collectPigGateTicket(gateTicket);
		}
		game.Run("click ButtonPlay", "wait 3");
		Assert.Contains("screens: Map", game.Look());
		return game;
	}

	static MapNode Node(int mapID, int nodeID)
	{
		return MapManager.Instance.GetLevelIcon(new MapLocation(mapID, nodeID));
	}

	// The "tap X Y" line on an object's screen position through the map camera.
	static string Tap(Component target)
	{
		// The position is projected through the map camera, not the game camera, because the nodes
		// live in the map's world space.
		Vector3 p = MapManager.Instance.CameraInMap.WorldToScreenPoint(target.transform.position);
		// A point off the screen fails here, so a tap cannot silently hit nothing.
		Assert.InRange(p.x, 0f, Screen.width);
		Assert.InRange(p.y, 0f, Screen.height);
		// InvariantCulture keeps the decimal point a "." whatever the host locale is, so the
		// command parser reads the coordinates correctly.
		return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", p.x, p.y);
	}

	static int StarsShown(LevelNode node)
	{
		// A hidden panel counts as 0 stars, even if its star objects are still active.
		return node.starPanel.activeSelf ? node.stars.Count(s => s.activeSelf) : 0;
	}

	[Fact]
	public void TitleToMapShowsNodesLockedBeyondProgressWithStars()
	{
		GameRun.Fresh(() =>
		{
			GameRun game = new GameRun();
			game.Run("wait 3");
			GameData.Instance.PlayerInfo.Progress = new MapLocation(0, 3);
			GameData.Instance.PlayerInfo.SetLevelStars(new MapLocation(0, 2), 2);
			game.Run("click ButtonPlay", "wait 3");
			using (game)
			{
				Assert.Contains("screens: Map", game.Look());
				Assert.Equal(new[] { 11, 9 }, MapManager.Instance.mapLogicList.Select(m => m.MapNodeList.Length));
				Assert.False(Node(0, 3).Locked);
				Assert.True(Node(0, 4).Locked);
				Assert.True(Node(1, 0).Locked);
				Assert.Equal("level_4", Node(0, 3).LevelName);
				// The node types of farm 0 in order. Index 5 is LETTERS, which matches the
				// LetterNode type checked on the next line.
				Assert.Equal("SCORE SCORE CRATE ORDER RECIPE LETTERS SCORE SCORE SCORE BOSSBATTLE SCORE", string.Join(" ", MapManager.Instance.mapLogicList[0].MapNodeList.Select(n => n.LevelType)));
				Assert.IsType<LetterNode>(Node(0, 5));
				Assert.Equal(2, StarsShown((LevelNode)Node(0, 2)));
				Assert.Equal(0, StarsShown((LevelNode)Node(0, 4)));
				Assert.Null(World3DManager.Instance.getScene(World3DManager.SceneType.Title));
				game.Run("click ButtonMapBack", "wait 2");
				Assert.Equal(new[] { "Title" }, HostPlayer.ScreenStack());
				Assert.NotNull(World3DManager.Instance.getScene(World3DManager.SceneType.Title));
				// Any exception caught by the engine loop during the run fails the test.
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	[Fact]
	public void TappingAnUnlockedNodeOpensItsPreLevelAndALockedOneNothing()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = ToMap(0, 1))
			{
				// With progress at node 1, node 2 is locked, so tapping it leaves only the map on
				// the stack.
				game.Run(Tap(Node(0, 2)), "wait 1");
				Assert.Equal(new[] { "Map" }, HostPlayer.ScreenStack());
				// Out of carrots, two grown back since: the tap credits them and opens the level.
				GameData.Instance.PlayerInfo.NoLife();
				GameData.Instance.PlayerInfo.lastLiveRewardTime = System.DateTime.Now.AddMinutes(-PlayerProfileData.lifeTimer * 2);
				game.Run(Tap(Node(0, 1)), "wait 1");
				Assert.Equal(2, GameData.Instance.PlayerInfo.Lives);
				Assert.Equal("PreLevel", HostPlayer.ScreenStack().Last());
				// The look output has no check icon line for this level.
				Assert.DoesNotContain("Check: [ms_ui_check]", game.Look());
				Assert.Equal("level_1", DataHolder.getSingleton().getLevelName());
				// The location's progress number for farm 0, node 1 is 1.
				Assert.Equal(1, GameData.Instance.CurrentPlayingLevelLocation.GetProgress());
				Assert.Contains("Title: \"Level 1\"", game.Look());
				// The open pre-level takes a second tap on its node; a tap outside it lands on the dark mask, which closes it.
				game.Run(Tap(Node(0, 1)), "wait 1");
				// With a pre-level already open, the second tap stacks the leaderboard under it.
				Assert.Equal(new[] { "Map", "Leaderboard", "PreLevel" }, HostPlayer.ScreenStack());
				game.Run("tap 320 40", "wait 2");
				Assert.Equal(new[] { "Map" }, HostPlayer.ScreenStack());
				game.Run(Tap(Node(0, 1)), "wait 1", "click ButtonPlay", "wait 3");
				Assert.StartsWith("InGame", string.Join(" > ", HostPlayer.ScreenStack()));
				Assert.Contains("Title: \"Level 1\"", game.Look());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	[Fact]
	public void WinningTheFurthestLevelUnlocksTheNextNodeOnTheMap()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = ToMap(0, 1))
			{
				// What a won level does (GameStateManager) and its results screen's way back to the map.
				GameData.Instance.CurrentPlayingLevelLocation = new MapLocation(0, 1);
				Assert.True(GameData.Instance.UnlockNextLevel());
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_Map, false, new Dictionary<string, string> { { "unlockLevel", "1" } }, "Test");
				// Right after the screen change, node 2 is still locked and touches are off. Both
				// change only after the wait lets the unlock play out.
				Assert.True(Node(0, 2).Locked);
				Assert.False(MapManager.Instance.CanAcceptTouch);
				game.Run("wait 3");
				Assert.False(Node(0, 2).Locked);
				Assert.True(MapManager.Instance.CanAcceptTouch);
				// The player marker ends on the newly unlocked node.
				Assert.Equal(Node(0, 2).transform.position, MapManager.Instance.PlayerPosition);
				Assert.Equal(2, GameData.Instance.PlayerInfo.Progress.GetProgress());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
		GameRun.Fresh(() =>
		{
			using (GameRun game = ToMap(0, 10, "ProgressionGate1"))
			{
				// The last level of a farm opens the next farm, whose landmarks pop up on the way.
				GameData.Instance.CurrentPlayingLevelLocation = new MapLocation(0, 10);
				Assert.True(GameData.Instance.UnlockNextLevel());
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_Map, false, new Dictionary<string, string> { { "unlockLevel", "1" } }, "Test");
				// The wait is longer than for a plain unlock because the next farm's landmarks
				// appear on the way.
				game.Run("wait 12");
				Assert.False(Node(1, 0).Locked);
				Assert.True(MapManager.Instance.CanAcceptTouch);
				Assert.True(GameObject.Find("LandMark2").activeSelf);
				// Winning node 10 of farm 0 moves progress to farm 1, node 0, which packs to 1000.
				Assert.Equal(1000, GameData.Instance.PlayerInfo.Progress.GetProgress());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
		GameRun.Fresh(() =>
		{
			// A server whose last node available is the next farm's first, left of all that farm's landmarks.
			string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
			string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
			Directory.CreateDirectory(Path.Combine(dir, "server", "GCS"));
			Directory.CreateDirectory(Path.Combine(dir, "server", "MIGS"));
			File.Copy(Path.Combine(resources, "MIGS", "store.json"), Path.Combine(dir, "server", "MIGS", "store.json"));
			string gcs = File.ReadAllText(Path.Combine(resources, "GCS", "GCS.json"));
			File.WriteAllText(Path.Combine(dir, "server", "GCS", "GCS.json"), gcs.Replace("\"LastAvailableNode\":{\"type\":\"numeric\",\"values\":{\"ge\":\"2009\"}", "\"LastAvailableNode\":{\"type\":\"numeric\",\"values\":{\"ge\":\"2001\"}"));
			// The shared server is restarted before this test's own server starts on
			// HostPlayer.ServerPort.
			GameRun.RestartServer();
			ServerStandIn server = ServerStandIn.Start(HostPlayer.ServerPort, Path.Combine(dir, "server"));
			// The finally block stops the server and deletes the temp folder even when an assert
			// inside throws.
			try
			{
				using (GameRun game = ToMap(new GameRun(Path.Combine(dir, "data"), server), 0, 10, "ProgressionGate1"))
				{
					Assert.Equal("2001", GCSManager.Instance.queryValue("GlobalTable", "LastAvailableNode", false, "ge"));
					GameData.Instance.CurrentPlayingLevelLocation = new MapLocation(0, 10);
					Assert.True(GameData.Instance.UnlockNextLevel());
					UIManagerMS.Instance.GoToScreen(ScreenType.ST_Map, false, new Dictionary<string, string> { { "unlockLevel", "1" } }, "Test");
					game.Run("wait 12");
					// The map takes taps again: the new node opens its pre-level.
					Assert.True(MapManager.Instance.CanAcceptTouch);
					// Tapping the first node of farm 1 must open its pre-level. This shows the
					// unlock finished even with the lowered last available node.
					game.Run(Tap(Node(1, 0)), "wait 1");
					Assert.Equal("PreLevel", HostPlayer.ScreenStack().Last());
					Assert.Empty(EngineLoop.Exceptions);
				}
			}
			finally
			{
				server.Stop();
				Directory.Delete(dir, true);
			}
		});
	}

	[Fact]
	public void ALetterNodeOpensItsLetterAndClosesBackToTheMap()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = ToMap(0, 5))
			{
				LetterNode letter = (LetterNode)Node(0, 5);
				Assert.False(letter.Locked);
				game.Run(Tap(letter), "wait 2");
				Assert.Equal(new[] { "Map", "Letters" }, HostPlayer.ScreenStack());
				Assert.NotNull(World3DManager.Instance.getScene(World3DManager.SceneType.Letter));
				game.Run("click PanelDlgCloseBtn", "wait 4");
				Assert.Equal(new[] { "Map" }, HostPlayer.ScreenStack());
				Assert.Null(World3DManager.Instance.getScene(World3DManager.SceneType.Letter));
				// The time the letter stayed open is logged under the name its timer started with.
				Assert.Contains(AndroidJavaObject.CallLog, c => c.Contains("(timing, device_id,NULL,player_id,NULL,location,ldog_01,elapsed_time,"));
				// Reading the letter at the player's progress moves on to the next level.
				Assert.Equal(6, GameData.Instance.PlayerInfo.Progress.GetProgress());
				Assert.False(Node(0, 6).Locked);
				Assert.True(MapManager.Instance.CanAcceptTouch);
				// The node unlocked comes with its present at once.
				game.Run(Tap(Node(0, 6)), "wait 1");
				// The newly unlocked node first opens its map present, not the pre-level.
				Assert.Equal(new[] { "Map", "MapPresent" }, HostPlayer.ScreenStack());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// A tap on a node's treasure room marker plays the room as a bonus level; its win goes back to the map and
	// moves no progress (here the player's furthest node, so no gate can be passed this way), and gives the node
	// no score or stars and the player no carrot (the room spends none).
	[Fact]
	public void ATreasureRoomPlaysFromItsMarkerAndGoesBackToTheMap()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = ToMap(0, 1))
			{
				LevelNode node = (LevelNode)Node(0, 1);
				GameData.Instance.PlayerInfo.NoLife();
				// Tap takes any Component, so the marker's Transform can be passed directly.
				game.Run(Tap(node.treasureRoomMarker.transform), "wait 4");
				Assert.Equal(new[] { "InGameV2" }, HostPlayer.ScreenStack());
				Assert.Equal("level_treasure_2", LevelReader.Instance.getCurrentLevelName());
				game.Run("key UpArrow", "wait 8", "click ButtonNext", "wait 6");
				Assert.Equal(new[] { "Map" }, HostPlayer.ScreenStack());
				Assert.Equal(1, GameData.Instance.PlayerInfo.Progress.GetProgress());
				// The bonus win leaves node 2 locked and progress at 1.
				Assert.True(Node(0, 2).Locked);
				Assert.Equal(0u, GameData.Instance.PlayerInfo.GetLevelScore(new MapLocation(0, 1)));
				Assert.Equal(0, StarsShown(node));
				Assert.Equal(0, GameData.Instance.PlayerInfo.Lives);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	[Fact]
	public void AGateBlocksItsNodeUntilItsTicketIsHeld()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = ToMap(0, 10))
			{
				MapNode node = Node(0, 10);
				Gate gate = node.GetComponentInChildren<Gate>();
				Assert.True(node.Locked && node.HasGate);
				game.Run(Tap(node), "wait 1");
				Assert.Equal(new[] { "Map" }, HostPlayer.ScreenStack());
				game.Run(Tap(gate), "wait 2");
				Assert.Equal(new[] { "Map", "Gating" }, HostPlayer.ScreenStack());
				game.Run("click ButtonAskFriends", "wait 1");
				// requestType is a private field, so it is read by reflection and compared as
				// text.
				Assert.Equal("REQUEST_TICKET", typeof(UIControlAskFriend).GetField("requestType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UIControlAskFriend.Instance).ToString());
				// There are two closes: one for the ask-friends dialog and one for the Gating
				// screen. After both, only the map is left.
				game.Run("click PanelDlgCloseBtn", "wait 1");
				game.Run("click PanelDlgCloseBtn", "wait 1");
				Assert.Equal(new[] { "Map" }, HostPlayer.ScreenStack());
				Assert.True(node.Locked);

				GoogleIAB.TestPayAll(true);
				game.Run(Tap(gate), "wait 2", "click ButtonGatingBuy", "wait 3");
				Assert.Equal(new[] { "Map" }, HostPlayer.ScreenStack());
				Assert.True(GameData.Instance.PlayerInfo.isPigGateTicketCollected("ProgressionGate1"));
				Assert.False(node.Locked || node.HasGate);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	[Fact]
	public void DeepLinksOpenTheMapAtANodeTheInboxAndTheStore()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("send AppController HandleOpenURL map/level_12", "wait 4");
				Assert.Equal(new[] { "Map" }, HostPlayer.ScreenStack());
				Assert.Equal(Node(1, 6).transform.position.x, MapManager.Instance.GetCameraLookPos().x, 3);
				AppController.Instance.HandleOpenURL("inbox");
				// The inbox link is stored first and acted on when deep links are checked for the
				// map screen. After that, Messages sits on top of Map.
				AppController.CheckDeepLinking(ScreenType.ST_Map);
				game.Run("wait 2");
				Assert.Equal(new[] { "Map", "Messages" }, HostPlayer.ScreenStack());
			}
		});
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				// A store link sent before any boot wait still ends with Store on top of the map.
				AppController.Instance.HandleOpenURL("store");
				game.Run("wait 5");
				Assert.Equal(new[] { "Map", "Store" }, HostPlayer.ScreenStack());
			}
		});
	}

	[Fact]
	public void DeepLinkParsingIgnoresUnknownAndIncompleteLocations()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = ToMap(0, 1))
			{
				// A bare "map" link and an unknown "farm/3" link both return no screen. Looking at
				// a level name that does not exist returns false.
				Assert.Null(UIManagerMS.Instance.DeepLinkToScreen("map", false));
				Assert.Null(UIManagerMS.Instance.DeepLinkToScreen("farm/3", false));
				Assert.False(MapManager.Instance.LookAtNode("level_99", 0f));
				// A node given by its progress number, on the second farm.
				Assert.Same(UIControlMap.Instance, UIManagerMS.Instance.DeepLinkToScreen("map/1003", false));
				game.Run("wait 2");
				Assert.Equal(Node(1, 3).transform.position.x, MapManager.Instance.GetCameraLookPos().x, 3);
				Assert.Equal(new[] { "Map" }, HostPlayer.ScreenStack());
			}
		});
	}

	[Fact]
	public void GatesAndLocksFollowTicketsProgressAndTheLastAvailableNode()
	{
		GameRun.Fresh(() =>
		{
			// The returned GameRun is not kept, but the using block still disposes it.
			using (ToMap(0, 10, "ProgressionGate1"))
			{
				// A collected ticket leaves no gate.
				Assert.False(Node(0, 10).Locked || Node(0, 10).HasGate);
			}
		});
		GameRun.Fresh(() =>
		{
			using (GameRun game = ToMap(1, 8))
			{
				// Past the gate without its ticket: no gate. The last node available is the end.
				Assert.False(Node(0, 10).Locked || Node(0, 10).HasGate);
				Assert.False(Node(1, 8).Locked);
				GameData.Instance.CurrentPlayingLevelLocation = new MapLocation(1, 8);
				// Node 8 is the last of farm 1's 9 nodes, so there is nothing to unlock and the
				// call returns false.
				Assert.False(GameData.Instance.UnlockNextLevel());
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_Map, false, new Dictionary<string, string> { { "unlockLevel", "1" } }, "Test");
				Assert.True(MapManager.Instance.CanAcceptTouch);
				Assert.Equal(new[] { 11, 9 }, MapManager.Instance.mapLogicList.Select(m => m.MapNodeList.Length));
				// Every node on both farms is open at this progress.
				Assert.True(MapManager.Instance.mapLogicList.All(m => m.MapNodeList.All(n => !n.Locked)));
			}
		});
	}
}
