using UnityEngine;

/// <summary>
/// Re-matches two seeds. Each tap on a seed cell counts. Other cells are ignored and cost no tap.
/// </summary>
public class OD_Fertilizer : OnDemandPowerup
{

    protected override void Awake()
    {
        onDemandPowerupType = OnDemandPowerupTypes.Type.Fertilizer;
    }

    override public bool applyPowerup(Grid grid, Player player)
    {
        //notify the parent class
        base.applyPowerup(grid, player);

        //number of seeds needed
        this.numberTaps = 2;

        return true;   //we started the powerup successfully
    }

    override public bool tapPosition(int x, int y, Grid grid, Player player)
    {
        IGridValue gridValue = grid.getGridCell(x, y);
        if (    gridValue != null && 
                gridValue is Seed
            )
        {
            grid.setGridCellMatchIndex(x, y, ((Matchable)gridValue).getMatchIndex(), true);

            //check if the powerup is finished
            this.numberTaps -= 1;
            // The second seed tap returns true.
            return this.numberTaps <= 0;
        }

        return false;
    }
}
