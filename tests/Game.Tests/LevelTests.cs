using System.Text;
using UnityEngine;
using Xunit;

public class LevelTests
{
	// The board as rows of cells (top row first): '.' empty, 'b'+colour block, 'c' crate, 's' seed, 'r' rock, '@' the rabbit.
	static string Board()
	{
		Grid grid = Object.FindObjectOfType(typeof(Grid)) as Grid;
		Player player = Object.FindObjectOfType(typeof(Player)) as Player;
		Vector2 at = grid.getCellOf(player);
		StringBuilder sb = new StringBuilder();
		for (int r = grid.getRows() - 1; r >= 0; r--)
		{
			for (int c = 0; c < grid.getCols(); c++)
			{
				IGridValue v = grid.getGridCell(c, r);
				string cell = v == null ? "." : v is Block ? (((Block)v).isCrate() ? "c" : "b") + ((Block)v).getMatchIndex() : v is Seed ? "s" : v is Rock ? "r" : v.getGridType().ToString();
				sb.Append(c == (int)at.x && r == (int)at.y ? "@" : " ").Append(cell.PadRight(3));
			}
			sb.Append('\n');
		}
		return sb.ToString();
	}

	[Fact]
	public void Debug1()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3", "click ButtonPlay", "wait 3", "click ButtonContinue", "wait 6");
				string log = Board();
				foreach (string l in new string[] { "swipe left", "swipe right", "swipe right", "swipe up", "key LeftArrow", "key DownArrow", "key DownArrow", "key RightArrow", "key RightArrow" })
				{
					game.Run(l, "wait 1");
					log += l + "\n" + Board() + "\n";
				}
				for (int i = 0; i < 6; i++)
				{
					game.Run("wait 2");
					log += game.Look();
				}
				log += "lives " + GameData.Instance.PlayerInfo.Lives + " progress " + GameData.Instance.PlayerInfo.Progress.GetProgress() + "\n";
				game.Run("click ButtonNext", "wait 3");
				log += game.Look();
				System.IO.File.WriteAllText("/tmp/issE/out.txt", log + "\n" + string.Join("\n", EngineLoop.Exceptions));
			}
		});
	}
}
