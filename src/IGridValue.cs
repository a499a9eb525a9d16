// A value that sits in a grid cell.
public interface IGridValue
{
	LevelParser.GridTypes getGridType();
	void turnTaken(int turns);
	void externalUpdate(float deltaTime);
	void removeFromScene();
}
