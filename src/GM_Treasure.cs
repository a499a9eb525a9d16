/*
 * Treasure rule: removing any non-null value ends the round as Lose_OutOfBlocks, and the result
 * still comes from the base, which returns Null.
 */
using UnityEngine;

public class GM_Treasure : GridMod
{
	public override void init (Grid nGrid, GameStateManager nGameStateManager)
	{
		base.init (nGrid, nGameStateManager);
		this.gridModType = GridModTypes.Type.Treasure;
	}
	
	public override LevelParser.GridTypes onGridValueRemoved(IGridValue gridValue, IGridValue byCharacter)
	{
		if (gridValue != null)
		{
			gameStateManager.roundComplete(BaseGameState.WinLoseTypes.Lose_OutOfBlocks);
		}
		
		return base.onGridValueRemoved(gridValue, byCharacter);
	}
}
