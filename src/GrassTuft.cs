using UnityEngine;
using Fabric;

/// <summary>
/// Grass tuft that blocks off paths.
/// </summary>
public class GrassTuft : MonoBehaviour, IGridValue, IPoolable {
	
	//// MEMBERS ////
	
	// Reference to pool.
	private PoolManager poolManager;
	
	// Reference to shader batch system.
	private ShaderBatch shaderBatch;
	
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
	public void init (string newName, PoolManager pManager, ShaderBatch batch) {
		// Assign the name for the prefab.
		prefabName = newName;
		
		// Assign reference to pool.
		poolManager = pManager;
		
		// Assign shader batch system.
		shaderBatch = batch;
		
		// Add ourselves to the batches.
		if(shaderBatch != null) {
			// This must stay paired with the removal in removeFromScene, or a pooled tuft stays in
			// the batch.
			shaderBatch.addObjectAndChildrenToBatch(gameObject, false);
		}
		
		// choose random grass mesh, if available
		RandomMesh randomMeshComponent = GetComponentInChildren<RandomMesh>();
		// The mesh is picked again on every init, so a tuft taken from the pool can change its
		// look.
		if ( randomMeshComponent ) {
			randomMeshComponent.Choose();
		}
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
		return LevelParser.GridTypes.GrassTuft;	
	}
	
	public void removeFromScene () {
		// Remove ourselves from the batches.
		if(shaderBatch != null) {
			// This mirrors the add in init and must run before the tuft is stored back in the
			// pool.
			shaderBatch.removeObjectAndChildrenFromBatch(gameObject);
		}
		
		// release reference to block object.
		poolManager.storeObject(this, transform);
	}
	
	public string getPoolName () {
		return getPoolName (prefabName);
	}
	
	/// <summary>
	/// This uses the same GDSQ- prefix as GridSquare, so a tuft and a square with the same prefab
	/// name give the same pool name.
	/// </summary>
	public string getPoolName (string newPrefabName) {
		// FORMAT : GDSQ-Prefabname
		return "GDSQ-" + newPrefabName;
	}
}
