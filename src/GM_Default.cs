/*
 * Default grid rule: removing a Matchable or a Rock returns SeedStart, and removing any other
 * value, null included, returns Null.
 */
using UnityEngine;

public class GM_Default : GridMod
{
	public override void init (Grid nGrid, GameStateManager nGameStateManager)
	{
		base.init (nGrid, nGameStateManager);
		this.gridModType = GridModTypes.Type.Default;
	}
	
	public override LevelParser.GridTypes onGridValueRemoved(IGridValue gridValue, IGridValue byCharacter)
	{
		if (gridValue is Matchable || gridValue is Rock)
		{
			return LevelParser.GridTypes.SeedStart;
		}
		
		return LevelParser.GridTypes.Null;
	}
}
