using UnityEngine;
using Fabric;

/// <summary>
/// Specialized block that the player can walk onto.
/// </summary>
public class GridSquare : MonoBehaviour, IGridValue, IPoolable {
	
	//// MEMBERS ////
	
	// Reference to pool.
	private PoolManager poolManager;
	
	// Prefab name.
	// FORMAT : GDSQ-Prefabname
	private string prefabName = string.Empty;
	
	//// MEMBER METHODS ////
	
	/// <summary>
	/// Initialize the grid square.
	/// </summary>
	/// <param name='newName'>
	/// New prefab name.
	/// </param>
	/// <param name='pManager'>
	/// Pool manager.
	/// </param>
	public void init (string newName, PoolManager pManager) {
		// Assign the name for the prefab.
		prefabName = newName;
		
		// Assign reference to pool.
		poolManager = pManager;
	}
	
	/// <summary>
	/// Turn taken.
	/// </summary>
	public void turnTaken (int turns) {
		// noop.
	}
	
	public void externalUpdate (float deltaTime) {
		// noop.
	}
	
	public LevelParser.GridTypes getGridType () {
		return LevelParser.GridTypes.GridSquare;	
	}
	
	/// <summary>
	/// A square holds no state beyond its name and pool, so storing it back is all that removal
	/// needs.
	/// </summary>
	public void removeFromScene () {
		// release reference to block object.
		poolManager.storeObject(this, transform);
	}
	
	public string getPoolName () {
		return getPoolName (prefabName);
	}
	
	/// <summary>
	/// For example, prefab name Dirt gives "GDSQ-Dirt", the same key that GrassTuft builds.
	/// </summary>
	public string getPoolName (string newPrefabName) {
		// FORMAT : GDSQ-Prefabname
		return "GDSQ-" + newPrefabName;
	}
}
