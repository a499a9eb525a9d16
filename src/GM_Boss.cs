using UnityEngine;

public class GM_Boss : GridMod
{
	private Dog dog;
	
	public override void init (Grid nGrid, GameStateManager nGameStateManager)
	{
		base.init (nGrid, nGameStateManager);
		this.gridModType = GridModTypes.Type.Boss;
		
		// Find our dog (disabled dogs don't properly register, so have to find manually)
		dog = FindObjectOfType(typeof(Dog)) as Dog;
	}
	
	/// <summary>
	/// When active, the dog is placed at (0, getRows()). Otherwise it is placed at (-2,
	/// getRows()-1). The manager calls this for inactive mods too.
	/// </summary>
	public override void activeMod(bool isActive)
	{
		dog.init();
		
		if (isActive)
		{
			grid.initCharacter(0, grid.getRows(), dog);
			dog.inGrid();
        }
        else
        {
            grid.initCharacter(-2, grid.getRows()-1, dog);
        }
	}
    
	/// <summary>
	/// Always returns false, so the move is cancelled and no turn is taken. Zero blocks also ends
	/// the round as a loss.
	/// </summary>
	public override bool outOfBlocks(int numBlocks, IGridValue removedValue)
	{
		// If out of blocks, this is actually a fail
		if (numBlocks <= 0)
		{
			gameStateManager.roundComplete(BaseGameState.WinLoseTypes.Lose_OutOfBlocks);
		}
		
		return false;
	}

    /// <summary>
    /// Removals by anyone other than the dog follow the Default mod's rules.
    /// </summary>
    public override bool preferDefault(IGridValue byCharacter)
    {
        if (byCharacter != dog)
        {
            return true;
        }

        return base.preferDefault(byCharacter);
    }
}
