/*
 * Puzzle rule: once the block count is zero or below, the round ends as Lose_OutOfBlocks, and
 * every out-of-blocks query cancels the move.
 */
using UnityEngine;

public class GM_Puzzle : GridMod
{
	public override void init (Grid nGrid, GameStateManager nGameStateManager)
	{
		base.init (nGrid, nGameStateManager);
		this.gridModType = GridModTypes.Type.Puzzle;
	}
	
	public override bool outOfBlocks(int numBlocks, IGridValue removedValue)
	{
		if (numBlocks <= 0)
		{
			gameStateManager.roundComplete(BaseGameState.WinLoseTypes.Lose_OutOfBlocks);
		}
		
		return false;
	}
}
