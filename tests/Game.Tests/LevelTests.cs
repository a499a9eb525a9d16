using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class LevelTests
{
	// The board, top row first: b<colour> block, c<colour> crate, s<step> seed, . empty; '@' marks the rabbit's cell.
	static string Board()
	{
		Grid grid = Object.FindObjectOfType(typeof(Grid)) as Grid;
		Vector2 at = grid.getCellOf(Object.FindObjectOfType(typeof(Player)) as Player);
		StringBuilder sb = new StringBuilder();
		for (int r = grid.getRows() - 1; r >= 0; r--)
		{
			for (int c = 0; c < grid.getCols(); c++)
			{
				IGridValue v = grid.getGridCell(c, r);
				string cell = v is Block ? (((Block)v).isCrate() ? "c" : "b") + ((Block)v).getMatchIndex() : v is Seed ? "s" + ((Seed)v).getSeedStep() : v == null ? "." : v.getGridType().ToString();
				sb.Append(c == (int)at.x && r == (int)at.y ? "@" : " ").Append(cell.PadRight(3));
			}
			sb.Append('\n');
		}
		return sb.ToString();
	}

	static GS_Turns Turns()
	{
		return (GS_Turns)GameStateManager.Instance.getGameStateType(BaseGameState.GameStateTypes.Turns);
	}

	static GS_Score Score()
	{
		return (GS_Score)GameStateManager.Instance.getGameStateType(BaseGameState.GameStateTypes.Score);
	}

	// A new player's first level: Play on the title, the cinematic, then the level and its intro.
	const string Start = "wait 3|click ButtonPlay|wait 3|click ButtonContinue|wait 6";

	static void Play(GameRun game, string lines)
	{
		game.Run(lines.Split('|'));
	}

	static Player Rabbit()
	{
		return Object.FindObjectOfType(typeof(Player)) as Player;
	}

	// A returning player on the map opens a 3x3 test level of the tests' own data (left column x=0, bottom row y=0)
	// at node 3 as a map node does, and plays it from its pre-level screen.
	static GameRun Open(string level)
	{
		GameRun game = new GameRun();
		game.Run("wait 3");
		GameData.Instance.PlayerInfo.Progress = new MapLocation(0, 2);
		game.Run("click ButtonPlay", "wait 3");
		GameData.Instance.CurrentPlayingLevelLocation = new MapLocation(0, 2);
		DataHolder.getSingleton().setLevel(level);
		LevelReader.Instance.loadLevelFromFile(level, false);
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_PreLevel, true, new Dictionary<string, string>());
		game.Run("wait 2", "click ButtonPlay", "wait 6");
		return game;
	}

	// Arrow keys by their first letters (L U R D), a wait after each.
	static void Keys(GameRun game, string moves, string wait = "1")
	{
		foreach (char m in moves)
			game.Run("key " + (m == 'L' ? "Left" : m == 'U' ? "Up" : m == 'R' ? "Right" : "Down") + "Arrow", "wait " + wait);
	}

	[Fact]
	public void FirstLevelOpensWithItsGridGoalsAndTutorial()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				// A new player's powerup buttons are greyed out: a tap on one does nothing.
				Play(game, Start + "|click Powerup1|wait 1");
				Assert.Empty(EngineLoop.Exceptions);
				Assert.Equal(" b0  b0  b0 \n b0 @s0  b0 \n b0  b0  b0 \n", Board());
				Assert.Equal(10, Turns().getRemainingTurns());
				string shown = game.Look();
				Assert.Contains("screens: InGameV2\n", shown);
				Assert.Contains("LabelGoal: \"3000\"", shown);
				Assert.Contains("Swipe to hop onto a veggie", shown);
			}
		});
	}

	// One hint at a time: the move hint alone at the start, the match hint alone once the first match is counted.
	[Fact]
	public void TutorialHintsShowOneStepAtATime()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				Play(game, Start);
				string shown = game.Look();
				Assert.Contains("Swipe to hop onto a veggie", shown);
				Assert.DoesNotContain("Stack three of a kind", shown);
				Play(game, "swipe left|wait 1|swipe up|wait 1|key RightArrow|wait 5");
				shown = game.Look();
				Assert.DoesNotContain("Swipe to hop onto a veggie", shown);
				Assert.Contains("Stack three of a kind", shown);
			}
		});
	}

	[Fact]
	public void RabbitMovesBySwipeAndByKeys()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				Play(game, Start + "|swipe left|wait 1");
				Assert.StartsWith(" b0  b0  b0 \n@s0  s0  b0 \n", Board());
				Play(game, "swipe up|wait 1");
				Assert.StartsWith("@s0  b0  b0 \n", Board());
				Play(game, "key RightArrow|wait 1|key DownArrow|wait 3");
				Assert.Equal(" s1  s1  b0 \n s1 @s0  b0 \n b0  b0  b0 \n", Board());
				// Back from the background, the level shows its pause prompt.
				Play(game, "pause|wait 1");
				Assert.Contains("LabelMessage: \"Game paused\"", game.Look());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	[Fact]
	public void ThreeOfAKindClearScoreAndTakeATurn()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				Play(game, Start + "|swipe left|wait 1|swipe up|wait 1|key RightArrow|wait 3");
				Assert.Equal(1500, Score().CurrentScore);
				Assert.Equal(9, Turns().getRemainingTurns());
				Player player = Object.FindObjectOfType(typeof(Player)) as Player;
				Assert.Equal(0, player.matchStack.getUnclearedStackCount());
				// The turn grew every seed one step.
				Assert.Equal(" s1 @s0  b0 \n s1  s1  b0 \n b0  b0  b0 \n", Board());
				// The score's notice card flies into the HUD score.
				Play(game, "wait 4");
				Assert.Contains("LabelScore: \"1500\"", game.Look());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	[Fact]
	public void WinShowsResultsAndSavesProgress()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				Play(game, Start + "|swipe left|wait 1|swipe up|wait 1|key RightArrow|wait 3|key RightArrow|wait 1|key DownArrow|wait 1|key DownArrow|wait 9");
				Assert.Equal(3000, Score().CurrentScore);
				Assert.Contains("screens: InGameV2 > LevelResultsWin", game.Look());
				Assert.DoesNotContain("Stack three of a kind", game.Look());
				Assert.Equal(1, GameData.Instance.PlayerInfo.Progress.GetProgress());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// One match left: the last counted match loses the level; extra moves cannot be bought (billing answers
	// unpaid), so the purchase-failed prompt shows; ending the game opens the lose results, whose retry spends a life.
	[Fact]
	public void OutOfMovesOffersExtraMovesThenLoses()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				Play(game, Start);
				GameManager gm = Object.FindObjectOfType(typeof(GameManager)) as GameManager;
				gm.turnTaken(9, false);
				int lives = GameData.Instance.PlayerInfo.Lives;
				Play(game, "swipe left|wait 1|swipe up|wait 1|key RightArrow|wait 9");
				Assert.Equal(0, Turns().getRemainingTurns());
				Assert.Contains("InGameV2 > OuttaMoves", game.Look());
				Play(game, "click ButtonBuy|wait 2");
				Assert.Contains("The purchase did not go through.", game.Look());
				Play(game, "click PanelPromptOk|wait 2|click ButtonEndGame|wait 4");
				Assert.Contains("> LevelResultsLose", game.Look());
				Play(game, "click ButtonReload|wait 3");
				Assert.Contains("> PreLevel", game.Look());
				Assert.Equal(lives, GameData.Instance.PlayerInfo.Lives);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// The pause slider's settings stack a screen over the level, which suspends play until it closes;
	// exit asks first and goes to the map.
	[Fact]
	public void PauseResumeAndExitToTheMap()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				Play(game, Start + "|click ButtonPause|wait 1|click ButtonSettings|wait 2");
				Assert.Contains("InGameV2 > Settings", game.Look());
				string before = Board();
				Play(game, "swipe left|wait 1");
				Assert.Equal(before, Board());
				Play(game, "click PanelDlgCloseBtn|wait 2|swipe left|wait 1");
				Assert.NotEqual(before, Board());
				Play(game, "click ButtonExitLevel|wait 1");
				Assert.Contains("Are you sure you want to leave this level?", game.Look());
				Play(game, "click PanelPromptYes|wait 4");
				Assert.StartsWith("screens: Map", game.Look());
			}
		});
	}

	// A tap hops in place (swipe controls); the gamepad's stick (the default axes' A/D/S/W keys) moves and its Jump
	// button (Space) hops.
	[Fact]
	public void RabbitHopsByTapAndMovesByGamepad()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				Play(game, Start + "|tap 320 480");
				Assert.Equal("HopInPlace", Rabbit().subAnimator.getCurrentAnimationName());
				Play(game, "wait 1|key A|wait 1|key W|wait 1");
				Assert.StartsWith("@s0  b0  b0 \n s0  s0  b0 \n", Board());
				Play(game, "key Space");
				Assert.Equal("HopInPlace", Rabbit().subAnimator.getCurrentAnimationName());
				Play(game, "wait 1|key D|wait 1");
				Assert.StartsWith(" s0 @s0  b0 \n", Board());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// Going round the rabbit fills the stack of 7 with no three of a kind; the eighth pickup overstacks: the stack
	// falls, its crates go back to their cells, and three turns are charged.
	[Fact]
	public void OverstackDropsTheStackAndCostsThreeTurns()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = Open("level_goal_crates"))
			{
				Keys(game, "LURRDDLL");
				Assert.NotEmpty(Rabbit().subAnimator.getCurrentAnimationName());
				Assert.Equal(0, Rabbit().matchStack.getStackCount());
				Assert.Equal(7, Turns().getRemainingTurns());
				Assert.StartsWith(" c0  s0  s0 \n c0  s0  s0 \n c0 @s0  s0 \n", Board());
				Assert.Equal(new[] { "InGameV2" }, HostPlayer.ScreenStack());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// Crates: three crates matched. Order: colour 0, then 1. Recipe: colour 2, then 0 under 1; after the first
	// recipe clears, the stack holds 0 1 0, a run of the second recipe with a piece above it. A treasure level ends on
	// its first pickup, a loss where its goal is not met yet.
	[Fact]
	public void CrateOrderAndRecipeGoalsWinWhenMet()
	{
		string[][] runs = { new[] { "level_goal_crates", "LUDD", "LevelResultsWin" }, new[] { "level_goal_order", "LUDDRUUR", "LevelResultsWin" }, new[] { "level_goal_recipe", "LURRD", "LevelResultsWin" }, new[] { "level_treasure_1", "U", "LevelResultsLose" } };
		foreach (string[] run in runs)
		{
			System.AppDomain.CurrentDomain.SetData("level-run", run);
			GameRun.Fresh(() =>
			{
				string[] r = (string[])System.AppDomain.CurrentDomain.GetData("level-run");
				using (GameRun game = Open(r[0]))
				{
					Keys(game, r[1]);
					game.Run("wait 6");
					Assert.Equal(new[] { "InGameV2", r[2] }, HostPlayer.ScreenStack().Take(2));
					Assert.Empty(EngineLoop.Exceptions);
				}
			});
		}
	}

	// A board that can never hold three blocks (3x1, one void cell): a pickup finds it out of blocks, and play goes on.
	[Fact]
	public void ABoardThatCannotHoldThreeBlocksPlaysOn()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = Open("level_too_small"))
			{
				game.Run("key RightArrow", "wait 2");
				Assert.Equal(" b0 @s0  .  \n", Board());
				Assert.Contains("screens: InGameV2\n", game.Look());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// The session's third win opens Rate this app on the map; after Later, the way back from a win does not.
	[Fact]
	public void RateThisAppOpensAfterTheThirdWinAndNotAgainAfterLater()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = Open("level_goal_crates"))
			{
				PlayerPrefs.SetInt("LEVELS_PLAYED", 2);
				Keys(game, "LUDD");
				game.Run("wait 12", "click ButtonNext", "wait 5");
				Assert.Equal(new[] { "Map", "RateThisApp" }, HostPlayer.ScreenStack());
				game.Run("click ButtonRateLater", "wait 1");
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_Map, false, new Dictionary<string, string>(), "PreLevelClose");
				game.Run("wait 5");
				Assert.Equal(new[] { "Map" }, HostPlayer.ScreenStack());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// Orders count only in turn: three of colour 1 first leave the first order (colour 0) undone.
	[Fact]
	public void OrdersCountOnlyInTurn()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = Open("level_goal_order"))
			{
				BaseGameState order = GameStateManager.Instance.getGameStateType(BaseGameState.GameStateTypes.Order);
				Keys(game, "URLDD");
				game.Run("wait 3");
				Assert.Equal(9, Turns().getRemainingTurns());
				Assert.Equal(0f, order.getPercentComplete());
				Keys(game, "LUU");
				game.Run("wait 3");
				Assert.Equal(0.5f, order.getPercentComplete());
			}
		});
	}

	// Three of colour 1 reach the top and blink; a crate of colour 0 caps them, so they clear at once, and the crates
	// below and above then touch: that sandwich clears and wins without a turn. The full results count the turns
	// left into the score, save score and stars, and Next goes to the map.
	[Fact]
	public void SandwichSavesItsTurnAndTheResultsSaveAndGoOn()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = Open("level_goal_crates"))
			{
				Keys(game, "LURRLDD");
				Keys(game, "L", "0.5");
				game.Run("wait 12");
				Assert.Equal(9, Turns().getRemainingTurns());
				Assert.Equal(1500 + 1500 + 1000, Score().CurrentScore); // two matches of 3 and the sandwich bonus
				string shown = game.Look();
				Assert.Contains("LevelResultsWin", shown);
				MapLocation here = new MapLocation(0, 2);
				Assert.InRange(PlayerProfileData.Instance.GetLevelScore(here), 3501u, 99999u);
				Assert.Contains("LabelScore: \"" + PlayerProfileData.Instance.GetLevelScore(here) + "\"", shown);
				Assert.Equal(3u, PlayerProfileData.Instance.GetLevelStarNumber(here));
				Assert.Equal(3, GameData.Instance.PlayerInfo.Progress.GetProgress());
				SubAnimator rabbit = World3DManager.Instance.getScene(World3DManager.SceneType.LevelResults_Win).GetComponentInChildren<SubAnimator>();
				Assert.Equal("WinLoop", rabbit.CurrentAnimation.Name);
				game.Run("click ButtonNext", "wait 5");
				Assert.Equal(new[] { "Map" }, HostPlayer.ScreenStack());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}
}
