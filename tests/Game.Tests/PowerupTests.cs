using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PowerupTests
{
	static Grid Grid { get { return (Grid)Object.FindObjectOfType(typeof(Grid)); } }
	static Player Rabbit { get { return (Player)Object.FindObjectOfType(typeof(Player)); } }
	static GameManager Manager { get { return (GameManager)Object.FindObjectOfType(typeof(GameManager)); } }
	static uint Owned(ItemType t) { return PlayerProfileData.Instance.AmountOfPowerUp(t); }

	// Boots at this progress on the first farm (its presents already collected unless presents is true) with these
	// powerups owned, goes to the map and taps the node there as a player does.
	static GameRun TapNode(int nodeID, bool presents, params ItemType[] owned)
	{
		return TapNode(new GameRun().Run("wait 3"), nodeID, presents, owned);
	}

	static GameRun TapNode(GameRun game, int nodeID, bool presents, params ItemType[] owned)
	{
		UnityEngine.Random.seed = 7;
		GameData.Instance.PlayerInfo.Progress = new MapLocation(0, nodeID);
		for (int i = 1; i <= 6 && !presents; i++)
			GameData.Instance.PlayerInfo.presentCollected("present_" + i);
		foreach (ItemType t in owned)
			GameData.Instance.PlayerInfo.AddPowerupAndSave(t, 1);
		game.Run("click ButtonPlay", "wait 3");
		MapNode node = MapManager.Instance.GetLevelIcon(new MapLocation(0, nodeID));
		Assert.Equal(presents, node.GetComponentInChildren<MapPresent>() != null);
		return game.Run(TapNode(nodeID), "wait 0.5");
	}

	// The "tap X Y" line on a first-farm node through the map camera.
	static string TapNode(int nodeID)
	{
		Vector3 p = MapManager.Instance.CameraInMap.WorldToScreenPoint(MapManager.Instance.GetLevelIcon(new MapLocation(0, nodeID)).transform.position);
		return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", p.x, p.y);
	}

	// Map nodes: 6 the powerup level, 7 the puzzle, 8 the obstacles, 9 the boss.
	static GameRun PreLevel(int nodeID, params ItemType[] owned)
	{
		return TapNode(nodeID, false, owned).Run("wait 2");
	}

	static GameRun Play(int nodeID, params ItemType[] owned)
	{
		return PreLevel(nodeID, owned).Run("click ButtonPlay", "wait 6");
	}

	static Vector2 At() { return Grid.getCellOf(Rabbit); }

	static IEnumerable<Vector2> Cells<T>()
	{
		for (int c = 0; c < Grid.getCols(); c++)
			for (int r = 0; r < Grid.getRows(); r++)
				if (Grid.getGridCell(c, r) is T && new Vector2(c, r) != At())
					yield return new Vector2(c, r);
	}

	// The "tap X Y" line on a board cell through the game camera.
	static string Tap(Vector2 cell)
	{
		Vector3 p = Manager.getGameCamera(0).WorldToScreenPoint(Grid.getPositionAt((int)cell.x, (int)cell.y));
		return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", p.x, p.y);
	}

	// A gift granted at the start prompts of a restart goes to the one profile the level's buttons read: usable at once.
	[Fact]
	public void GiftGrantedOnARestartIsUsableAtOnce()
	{
		System.AppDomain.CurrentDomain.SetData("gift-dir", Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N")));
		GameRun.Fresh(() =>
		{
			string dir = (string)System.AppDomain.CurrentDomain.GetData("gift-dir");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "device-id.txt"), System.Guid.NewGuid().ToString("N"));
			GameRun.Server.AddGift(File.ReadAllText(Path.Combine(dir, "device-id.txt")), "ClearStack");
			using (GameRun game = new GameRun(dir, GameRun.Server))
				game.Run("wait 3");
		});
		GameRun.Fresh(() =>
		{
			string dir = (string)System.AppDomain.CurrentDomain.GetData("gift-dir");
			using (GameRun game = new GameRun(dir, GameRun.Server).Run("wait 3", "click PanelDlgCloseBtn", "wait 1"))
			{
				TapNode(game, 6, false).Run("wait 2", "click ButtonPlay", "wait 6", "key LeftArrow", "wait 1", "click Powerup4", "wait 4");
				Assert.Equal(0, Rabbit.matchStack.getStackCount());
				Assert.Equal(0u, Owned(ItemType.ClearStack));
			}
			Directory.Delete(dir, true);
		});
	}

	// Each on-demand powerup does what its class says (telepathy's taps launch their water spouts); the three with buttons use one owned each.
	[Fact]
	public void OnDemandPowerupsActAndTheirCountsGoDown()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = Play(6, ItemType.ClearStack, ItemType.CropDuster, ItemType.Telepathy))
			{
				game.Run("key LeftArrow", "wait 1");
				Assert.Equal(1, Rabbit.matchStack.getStackCount());
				game.Run("click Powerup4", "wait 4");
				Assert.Equal(0, Rabbit.matchStack.getStackCount());
				Assert.Equal(0u, Owned(ItemType.ClearStack));

				Assert.NotEmpty(Cells<Seed>());
				game.Run("click Powerup1", "wait 8");
				Assert.Empty(Cells<Seed>());
				Assert.Equal(0u, Owned(ItemType.CropDuster));

				game.Run("click Powerup3", "wait 3");
				Assert.True(Grid.isLevitating());
				List<Vector2> picked = Cells<Block>().Take(3).ToList();
				List<IGridValue> blocks = picked.Select(c => Grid.getGridCell((int)c.x, (int)c.y)).ToList();
				foreach (Vector2 cell in picked)
				{
					game.Run(Tap(cell), "wait 0.5");
					Assert.True(Grid.getWaterSpoutAt((int)cell.x, (int)cell.y).position.y > Grid.getWaterSpoutAt((int)At().x, (int)At().y).position.y + 1f);
				}
				game.Run("wait 6");
				Assert.All(Enumerable.Range(0, 3), i => Assert.NotSame(blocks[i], Grid.getGridCell((int)picked[i].x, (int)picked[i].y)));
				Assert.False(Grid.isLevitating());
				Assert.Equal(0u, Owned(ItemType.Telepathy));

				// The three without buttons, applied as a button would.
				List<Vector2> seedCells = Cells<Seed>().Take(2).ToList();
				Assert.True(Manager.applyOnDemandPowerup(OnDemandPowerupTypes.Type.Fertilizer));
				foreach (Vector2 cell in seedCells)
					game.Run(Tap(cell), "wait 0.5");
				Assert.All(seedCells, c => Assert.IsAssignableFrom<Block>(Grid.getGridCell((int)c.x, (int)c.y)));

				List<Vector2> painted = Cells<Block>().Take(3).ToList();
				Assert.True(Manager.applyOnDemandPowerup(OnDemandPowerupTypes.Type.BlockPainter));
				foreach (Vector2 cell in painted)
					game.Run(Tap(cell), "wait 0.5");
				Assert.All(painted, c => Assert.Equal(-1, ((Matchable)Grid.getGridCell((int)c.x, (int)c.y)).getMatchIndex()));
				Assert.True(Manager.applyOnDemandPowerup(OnDemandPowerupTypes.Type.BlackHole));
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// The wild block joins a red pair, the weed wacker strikes every block of its colour, the seed packet recolours its neighbours.
	[Fact]
	public void GrownPowerupsFireWhenPickedUp()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = Play(6))
			{
				Assert.IsType<GP_Wild>(Grid.getGridCell(4, 0));
				game.Run("key RightArrow", "wait 1", "key RightArrow", "wait 1", "key DownArrow", "wait 4");
				Assert.Equal(0, Rabbit.matchStack.getStackCount());

				int struck = ((Matchable)Grid.getGridCell(2, 0)).getMatchIndex();
				game.Run("key LeftArrow", "wait 1", "key LeftArrow", "wait 4");
				Assert.Equal(new Vector2(2, 0), At());
				Assert.DoesNotContain(Cells<Block>(), c => !(Grid.getGridCell((int)c.x, (int)c.y) is GrownPowerup) && ((Block)Grid.getGridCell((int)c.x, (int)c.y)).getMatchIndex() == struck);

				int packet = ((Matchable)Grid.getGridCell(0, 0)).getMatchIndex();
				game.Run("key LeftArrow", "wait 1", "key LeftArrow", "wait 4");
				Assert.Equal(new Vector2(0, 0), At());
				Assert.All(new[] { new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) }.Where(c => Grid.getGridCell((int)c.x, (int)c.y) is Matchable), c => Assert.Equal(packet, ((Matchable)Grid.getGridCell((int)c.x, (int)c.y)).getMatchIndex()));
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// Grown powerups chosen on the pre-level screen are placed on the board and used up.
	[Fact]
	public void ChosenGrownPowerupsArePutInTheLevel()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = PreLevel(8, ItemType.SeedPacket, ItemType.WildBlock))
			{
				game.Run("click Powerup1", "click Powerup3", "click ButtonPlay", "wait 6");
				List<GrownPowerupTypes.Type> placed = Cells<GrownPowerup>().Select(c => ((GrownPowerup)Grid.getGridCell((int)c.x, (int)c.y)).getGrownPowerupType()).ToList();
				Assert.Equal(new[] { GrownPowerupTypes.Type.SeedPacket, GrownPowerupTypes.Type.WildBlock }, placed.OrderBy(t => t));
				Assert.Equal(0u, Owned(ItemType.SeedPacket));
				Assert.Equal(0u, Owned(ItemType.WildBlock));
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// A pick on the pre-level takes touch from all three slots; the next pre-level gives it back to each slot enabled
	// then, here the Wild Block a map present gave since.
	[Fact]
	public void APresentsSlotAnswersAfterAnEarlierPick()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun().Run("wait 3"))
			{
				GameData.Instance.PlayerInfo.setRecentPowerup(true, "WeedWhacker");
				GameData.Instance.PlayerInfo.AddPowerupAndSave(ItemType.WeedWhacker, 1);
				GameData.Instance.PlayerInfo.Progress = new MapLocation(0, 4);
				game.Run("click ButtonPlay", "wait 3").Run(TapNode(1), "wait 2", "click Powerup2", "wait 3");
				Assert.Contains("LabelTitle: \"Weed Whacker\"", game.Look());
				game.Run("click PanelDlgCloseBtn", "wait 3", "click ButtonClose", "wait 3").Run(TapNode(4), "wait 7");
				UI_GrownPowerup wildBlock = GameObject.Find("Powerup3").GetComponent<UI_GrownPowerup>();
				Assert.Equal("PowerupInfo", HostPlayer.ScreenStack().Last());
				Assert.True(wildBlock.getIsEnabled());
				game.Run("click PanelDlgCloseBtn", "wait 3", "click Powerup3");
				Assert.False(wildBlock.getIsEnabled());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// The preview shows the offer's price and description; buying meets the unpaid billing stand-in.
	[Fact]
	public void PreviewShowsPriceAndBuyingFailsUnpaid()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				Dictionary<string, string> p = new Dictionary<string, string>();
				p["itemType"] = "CropDuster";
				p["icon"] = "ms_ui_power_cropduster";
				p["startPos"] = "0,0,20";
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_PowerupPreview, true, p);
				game.Run("wait 1");
				string shown = game.Look();
				Assert.Contains("screens: Title > PowerupPreview", shown);
				Assert.Contains("LabelDesc: \"Grows all the seeds on the field.\"", shown);
				Assert.Contains("LabelPrice: \"Buy now\"", shown);
				Assert.Contains("ms_ui_power_cropduster", shown);
				game.Run("click PanelPUpPreviewBuy", "wait 1");
				Assert.Contains("PromptMedium", game.Look());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// Mud slides the rabbit on, the ramp lets it in from below, the burrow sends it to its exit, the rock topples the stack.
	// (The Gate obstacle is the map's pig gate, tested in MapTests; levels have no gate obstacle.)
	[Fact]
	public void ObstaclesActWhenMet()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = Play(8))
			{
				game.Run("key LeftArrow", "wait 1.5", "key UpArrow", "wait 1.5");
				Assert.Equal(new Vector2(1, 2), At());
				game.Run("key UpArrow", "wait 1.5");
				Assert.Equal(new Vector2(1, 3), At());
				game.Run("key RightArrow", "wait 1.5", "key RightArrow", "wait 2");
				Assert.Equal(new Vector2(0, 5), At());
				Assert.NotEqual(0, Rabbit.matchStack.getStackCount());
				game.Run("key DownArrow", "wait 1.5", "key DownArrow", "wait 1.5", "key DownArrow", "wait 3");
				Assert.Equal(new Vector2(0, 2), At());
				Assert.Equal(0, Rabbit.matchStack.getStackCount());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
		// The switch opens its fence for good; the rabbit then passes it.
		GameRun.Fresh(() =>
		{
			using (GameRun game = Play(8))
			{
				Vector2 fence = new Vector2(4, 4.5f);
				Assert.True(Grid.hasFence(fence));
				game.Run("key UpArrow", "wait 1.5", "key UpArrow", "wait 1.5", "key UpArrow", "wait 1.5", "key UpArrow", "wait 1.5");
				Assert.Equal(new Vector2(2, 4), At());
				Assert.False(Grid.hasFence(fence));
				game.Run("key RightArrow", "wait 1.5", "key RightArrow", "wait 1.5", "key UpArrow", "wait 1.5");
				Assert.False(Grid.hasFence(fence));
				Assert.Equal(new Vector2(4, 5), At());
			}
		});
		// The spring carries the rabbit two cells on, here onto the burrow; one that would throw it off the board refuses it.
		GameRun.Fresh(() =>
		{
			using (GameRun game = Play(8))
			{
				game.Run("key UpArrow", "wait 1.5", "key RightArrow", "wait 1.5");
				Assert.Equal(new Vector2(2, 1), At());
				game.Run("key DownArrow", "wait 1.5", "key RightArrow", "wait 1.5", "key UpArrow", "wait 2");
				Assert.Equal(new Vector2(0, 5), At());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// The dog knocks out a rabbit that stays in its column; a puzzle level wins on its goal and loses when the board runs out.
	[Fact]
	public void SpecialModesWinAndLose()
	{
		string[][] runs =
		{
			new[] { "9", "LevelResultsLose", "wait 12" },
			new[] { "7", "LevelResultsWin", "key UpArrow", "wait 1", "key RightArrow", "wait 1", "key RightArrow", "wait 6" },
			new[] { "7", "LevelResultsLose", "key RightArrow", "wait 1", "key RightArrow", "wait 1", "key UpArrow", "wait 1", "key UpArrow", "wait 1", "key LeftArrow", "wait 1", "key DownArrow", "wait 1", "key LeftArrow", "wait 6" },
		};
		foreach (string[] run in runs)
		{
			System.AppDomain.CurrentDomain.SetData("powerup-run", run);
			GameRun.Fresh(() =>
			{
				string[] r = (string[])System.AppDomain.CurrentDomain.GetData("powerup-run");
				using (GameRun game = Play(int.Parse(r[0])))
				{
					Assert.Equal(new[] { "InGameV2" }, HostPlayer.ScreenStack());
					game.Run(r.Skip(2).ToArray());
					Assert.Contains(r[1], HostPlayer.ScreenStack());
					Assert.DoesNotContain("*S*", game.Look());
				}
			});
		}
	}

	// A grown powerup present on a map node opens, counts up, flies to its slot and closes on to the pre-level;
	// an on-demand one on a node opens in the level after the objectives and flies to the level's powerup bar.
	[Fact]
	public void PresentsFlyToTheirSlotsAndClose()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = TapNode(6, true))
			{
				Assert.Equal(new[] { "Map", "MapPresent" }, HostPlayer.ScreenStack());
				game.Run("wait 3");
				Assert.Contains("Count: \"1\"", game.Look());
				Assert.Contains("Name: \"Color Splash\"", game.Look());
				game.Run("wait 2");
				Assert.DoesNotContain("MapPresent", HostPlayer.ScreenStack());
				Assert.Contains("PreLevel", HostPlayer.ScreenStack());
				Assert.Null(MapManager.Instance.GetLevelIcon(new MapLocation(0, 6)).GetComponentInChildren<MapPresent>());
				Assert.Equal(1u, Owned(ItemType.SeedPacket));
				Assert.Contains("present_1", GameData.Instance.PlayerInfo.collectedMapPresents);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
		GameRun.Fresh(() =>
		{
			using (GameRun game = TapNode(8, true))
			{
				Assert.Equal(new[] { "Map", "Leaderboard", "PreLevel" }, HostPlayer.ScreenStack());
				game.Run("click ButtonPlay", "wait 5");
				Assert.Equal(new[] { "InGameV2", "PresentInGame" }, HostPlayer.ScreenStack());
				Assert.Equal(0u, Owned(ItemType.ClearStack));
				game.Run("wait 4");
				Assert.DoesNotContain("PresentInGame", HostPlayer.ScreenStack());
				Assert.Equal(1u, Owned(ItemType.ClearStack));
				Assert.Equal("1", GameObject.Find("Powerup4").GetComponent<UI_OnDemandPowerup>().counterText.text);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// Before the gate, presents give each powerup that has a button or a pre-level choice: the grown ones open on the
	// map, the on-demand ones in the level.
	[Fact]
	public void PresentsBeforeTheGateGiveEveryPowerup()
	{
		string[][] presents = { new[] { "2", "WeedWhacker" }, new[] { "3", "CropDuster" }, new[] { "4", "WildBlock" }, new[] { "6", "SeedPacket" }, new[] { "7", "Telepathy" }, new[] { "8", "ClearStack" } };
		foreach (string[] present in presents)
		{
			System.AppDomain.CurrentDomain.SetData("present-run", present);
			GameRun.Fresh(() =>
			{
				string[] r = (string[])System.AppDomain.CurrentDomain.GetData("present-run");
				using (GameRun game = TapNode(int.Parse(r[0]), true))
				{
					game.Run("wait 5");
					if (GrownPowerupTypes.stringToType(r[1]) == GrownPowerupTypes.Type.NONE)
						game.Run("click ButtonPlay", "wait 10");
					Assert.Equal(1u, Owned(StoreItemData.FindTypeByString(r[1])));
					Assert.Empty(EngineLoop.Exceptions);
				}
			});
		}
	}
}
