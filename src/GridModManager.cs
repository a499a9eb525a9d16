/*
 * Holds the level's grid mods and routes grid queries to one of them. init gives every mod the
 * grid and the state manager, notes the index of the Default mod, and asks the level reader for
 * the active index. It then enables only that mod and tells each mod whether it is active. A
 * removal goes to the active mod unless that mod prefers the Default mod for the character that
 * removed the value.
 */
using System;
using UnityEngine;

// Keeps track of the active grid mod
public class GridModManager : MonoBehaviour
{
	public GridMod[] gridMods;
	private int activeModIndex = -1;
	private int defaultIndex = -1;
	
	public void init(LevelReader levelReader, Grid grid, GameStateManager gameStateManager)
	{
		for (int i = 0; i < gridMods.Length; i++)
		{
			// Define them...
			gridMods[i].init(grid, gameStateManager);
			if (gridMods[i].getModType() == GridModTypes.Type.Default)
			{
				// When several mods are of type Default, the last one found is used.
				defaultIndex = i;
			}
		}
		
		activeModIndex = levelReader.getActiveMod(gridMods);
		
		// Disable all other ones
		for (int i = 0; i < gridMods.Length; i++)
		{
			bool isThis = (i == activeModIndex);
			gridMods[i].enabled = isThis;
			gridMods[i].activeMod(isThis);
		}
	}
	
	public LevelParser.GridTypes onGridValueRemoved(IGridValue gridValue, IGridValue byCharacter)
	{
		int modIndex = activeModIndex;
		if (activeModIndex != defaultIndex && gridMods[activeModIndex].preferDefault(byCharacter))
		{
			modIndex = defaultIndex;
		}
		
		return gridMods[modIndex].onGridValueRemoved(gridValue, byCharacter);
	}
	
	public bool outOfBlocks(int numBlocks, IGridValue removedValue)
	{
		return gridMods[activeModIndex].outOfBlocks(numBlocks, removedValue);
	}
	
	public GridModTypes.Type getGridModType()
	{
		return this.gridMods[this.activeModIndex].getModType();
	}
	
}
