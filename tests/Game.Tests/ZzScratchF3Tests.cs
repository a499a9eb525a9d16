using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ZzScratchF3Tests
{
	[Fact]
	public void MapPresent()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				GameData.Instance.PlayerInfo.Progress = new MapLocation(0, 6);
				game.Run("click ButtonPlay", "wait 3");
				MapNode node = MapManager.Instance.GetLevelIcon(new MapLocation(0, 6));
				System.Console.Error.WriteLine("NODE " + node.LevelName + " present " + (node.GetComponentInChildren<MapPresent>() != null));
				Vector3 p = MapManager.Instance.CameraInMap.WorldToScreenPoint(node.transform.position);
				game.Run(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", p.x, p.y), "wait 0.5");
				System.Console.Error.WriteLine(game.Look());
				game.Run("wait 3");
				System.Console.Error.WriteLine(game.Look());
				game.Run("wait 3");
				System.Console.Error.WriteLine(game.Look());
				System.Console.Error.WriteLine("OWNED " + PlayerProfileData.Instance.AmountOfPowerUp(ItemType.SeedPacket));
				foreach (var e in EngineLoop.Exceptions) System.Console.Error.WriteLine("EXC " + e);
			}
		});
	}
}
