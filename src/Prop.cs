/*
 * A grid decoration that places itself at a cell when init runs and ignores turns, updates and
 * removal.
 */
using UnityEngine;

public class Prop : MonoBehaviour, IGridValue
{
	private Grid grid;
	public Vector2 startCell = Vector2.zero;
	public Vector2 anchorToSide = Vector2.zero;

	public void init(Grid nGrid) 
	{
		grid = nGrid;
		
		Vector2 cellPos = startCell;
		
		// anchorToSide shifts the start cell by whole grid widths: with 8 columns, anchor x 1 and
		// start x -1 give column 6. The floats are truncated to int when placing.
		cellPos.x += anchorToSide.x * (grid.getCols()-1);
		cellPos.y += anchorToSide.y * (grid.getRows()-1);
		
		grid.placeTransformAt( transform, (int)cellPos.x, (int)cellPos.y);
	}

	public void externalUpdate(float deltaTime){}

	public void turnTaken(int turns) 
	{
	}

	public LevelParser.GridTypes getGridType() {
		return LevelParser.GridTypes.Prop;
	}

	public void removeFromScene() 
	{
	}
}
