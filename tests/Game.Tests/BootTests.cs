using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootsToTheTitleScreen()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				Assert.Empty(EngineLoop.Exceptions);
				string shown = game.Look();
				Assert.Contains("screens: Title", shown);
				Assert.Contains("Play", shown);
			}
		});
	}
}
