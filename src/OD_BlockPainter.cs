using UnityEngine;
using System;

public class OD_BlockPainter : OnDemandPowerup
{
	protected override void Awake()
	{
		onDemandPowerupType = OnDemandPowerupTypes.Type.BlockPainter;
	}

	public override bool applyPowerup(Grid grid, Player player)
	{
		base.applyPowerup(grid, player);
		// Three taps are allowed per use.
		numberTaps = 3;

		return true;
	}

	//Called every time a player taps a position when a Power up is applied
	public override bool tapPosition(int x, int y, Grid grid, Player player)
	{
		IGridValue gridValue = grid.getGridCell(x, y);
		// Only a tap on a Matchable cell uses a tap. Other taps return false and keep the power-up
		// waiting.
		if (gridValue != null && gridValue is Matchable)
		{
			int newGrid = 42;
			// Match index -1 is the value Matchable treats as wild.
			grid.setGridCell((LevelParser.GridTypes)newGrid, x, y, -1);
			
			numberTaps--;
			if (numberTaps <= 0)
			{
				//Finished AOE effect
				return true;
			}
		}
		return false;
	}
}
