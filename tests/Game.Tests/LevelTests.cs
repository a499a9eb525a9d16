using System.Collections.Generic;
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

	[Fact]
	public void FirstLevelOpensWithItsGridGoalsAndTutorial()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				Play(game, Start);
				Assert.Empty(EngineLoop.Exceptions);
				Assert.Equal(" b0  b0  b0 \n b0 @s0  b0 \n b0  b0  b0 \n", Board());
				Assert.Equal(10, Turns().getRemainingTurns());
				string shown = game.Look();
				Assert.Contains("screens: InGameV2", shown);
				Assert.Contains("LabelGoal: \"3000\"", shown);
				Assert.Contains("Swipe to hop onto a veggie", shown);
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
}
