using UnityEngine;

// Think of this as a singleton...
public abstract class GridMod : MonoBehaviour
{
	protected Grid grid;
	protected GameStateManager gameStateManager;
	protected GridModTypes.Type gridModType = GridModTypes.Type.NONE;
	
	/// <summary>
	/// Must run before any other call, since grid and gameStateManager are set only here.
	/// gridModType stays NONE until a subclass sets it.
	/// </summary>
	public virtual void init(Grid nGrid, GameStateManager nGameStateManager)
	{
		this.grid = nGrid;
		this.gameStateManager = nGameStateManager;
	}
	
	public virtual void activeMod(bool isActive)
	{
	}
	
	// Removed Value = IGridValue that has been removed (Matchable, Crate, or Rock)
	// ByCharacter = Who removed the removedValue
	public virtual LevelParser.GridTypes onGridValueRemoved(IGridValue gridValue, IGridValue byCharacter)
	{
		return LevelParser.GridTypes.Null;
	}
	
	// If there are no blocks left of removedValue type to get rid of, mod can choose which "row of 3" to enable
	// Returns true if the request is honored, False to cancel the move. (Cancelled moves will not use a turn!)
	// NOTE: It's the GridModManager's call on whether a turn should be done. It just queries grid.turnTaken(), which
	// will return false if returned false by a triggered GridMod!
	public virtual bool outOfBlocks(int numBlocks, IGridValue removedValue)
	{
		// A count of 3 or more cancels the move. Otherwise one turn is taken and the flags it
		// fills are not read.
		int numMulti = grid.highestBlockCount(removedValue);
		if (numMulti >= 3)
		{
			// Cancel move
			return false;
		}
		
		bool[] flags = new bool[3];
		grid.turnTaken(1, ref flags);
		
		// Don't cancel move
		return true;
	}
	
	// Return true to make the game prefer default grid mod
	public virtual bool preferDefault(IGridValue byCharacter)
	{
		// By default the active mod handles its own removals.
		return false;
	}
	
	public GridModTypes.Type getModType()
	{
		return this.gridModType;
	}
}
