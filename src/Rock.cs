/*
 * A pooled rock that builds its model on first init and returns itself to the pool when removed.
 */
using UnityEngine;

public class Rock : MonoBehaviour, IGridValue, IPoolable
{
	private PoolManager poolManager;
	private GameObject mainModel;

    public void init(int index, BlockData blockData, PoolManager pManager)
	{
		poolManager = pManager;

		// A reused rock keeps its first model, so a later index or block data does not change it.
		if (mainModel == null)
		{
			mainModel = (GameObject)GameObject.Instantiate(blockData.rockModel);
			mainModel.name = "Rock-" + index;
			mainModel.transform.parent = transform;
			mainModel.transform.localPosition = Vector3.zero;
		}
	}

	public LevelParser.GridTypes getGridType() 
	{
		return LevelParser.GridTypes.Rock;
	}

	public void turnTaken(int turns) {
		
	}

	public void externalUpdate(float deltaTime){}

	public void removeFromScene() 
	{
		poolManager.storeObject(this, transform);
	}

	public string getPoolName() 
	{
		// Includes the model name set at creation; for example, index 3 gives ROCK-Rock-3.
		return "ROCK-" + mainModel.name;
	}
}
