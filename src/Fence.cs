using UnityEngine;
using Fabric;

/// <summary>
/// Fence that blocks off paths.
/// </summary>
public class Fence : MonoBehaviour, IGridValue, IPoolable {
	
	/// <summary>
	/// Perimeter is pinned to 0 and the rest count up from it, so reordering the members changes
	/// the numeric value of each.
	/// </summary>
	public enum FenceTypes {
		Perimeter = 0,
		PerimeterCorner,
		Post,
		Slat,
		MotorSlat
	};
	
	//// MEMBERS ////
	
	// Reference to pool.
	private PoolManager poolManager;
	
	// Prefab name.
	// FORMAT : FNCE-Prefabname
	private string prefabName = string.Empty;
	
	// Type of the fence.
	public FenceTypes fenceType = FenceTypes.Perimeter;
	
	// Various parts of the fence.
	public GameObject normalSlat;
	/// <summary>
	/// Only Slat and MotorSlat fences use these objects; other fence types never touch them.
	/// </summary>
	public GameObject brokenSlat;
	
	// Whether the fence is enabled.
	private bool isEnabled = true;
	
	// Light that changes colors.
	public Renderer motorRenderer;
	
	//// MEMBER METHODS ////
	
	/// <summary>
	/// Initialize the fence.
	/// </summary>
	/// <param name='newName'>
	/// New name.
	/// </param>
	public void init (string newName, PoolManager pManager) {
		// Assign the name for the prefab.
		prefabName = newName;
		
		// Assign reference to pool.
		poolManager = pManager;

		// Set the fence to enabled.
		enableFence(true);
	}
	
	/// <summary>
	/// Enables the fence.
	/// </summary>
	/// <param name='isFenceEnabled'>
	/// Whether the fence is enabled.
	/// </param>
	public void enableFence(bool isFenceEnabled) {
		
		// The flag is recorded for every fence type, but only slat types change what is shown.
		isEnabled = isFenceEnabled;
		
		// A Slat swaps between its whole and broken models, so exactly one of the two is active.
		if(fenceType == FenceTypes.Slat) {
			normalSlat.SetActive(isEnabled);
			brokenSlat.SetActive(!isEnabled);
		}
		else if(fenceType == FenceTypes.MotorSlat) {
			normalSlat.SetActive(isEnabled);
		}
	}
	
	/// <summary>
	/// Sets the index of the fence at matching the switch.
	/// </summary>
	/// <param name='newIndex'>
	/// New index.
	/// </param>
	/// <param name='newMaterial'>
	/// New material.
	/// </param>
	public void setFenceIndex(int newIndex, Material newMaterial) {
		// Only a MotorSlat has a motor light, so other fence types ignore the call.
		if(fenceType == FenceTypes.MotorSlat) {
			// Set material to match index.
			motorRenderer.material = newMaterial;
		}
	}
	
	/// <summary>
	/// Gets whether this fence is enabled.
	/// </summary>
	/// <returns>
	/// Whether this fence is enabled.
	/// </returns>
	public bool getIsEnabled() {
		return isEnabled;
	}
	
	//// PUBLIC METHODS ////
	
	public void turnTaken (int turns) {
		// noop.
	}
	
	/// <summary>
	/// The fence is restored to enabled before it goes back to the pool, so a reused fence never
	/// starts out open.
	/// </summary>
	public void removeFromScene () {
		// Set positions to lowered position.
		enableFence(true);
		
		// release reference to block object.
		poolManager.storeObject(this, transform);
	}
	
	public void externalUpdate (float deltaTime) {
		// noop.
	}
	
	public LevelParser.GridTypes getGridType () {
		return LevelParser.GridTypes.Fence;	
	}
	
	public string getPoolName () {
		return getPoolName (prefabName);
	}
	
	/// <summary>
	/// For example, prefab name Gate gives pool name "FNCE-Gate".
	/// </summary>
	public string getPoolName (string newPrefabName) {
		// FORMAT : FNCE-Prefabname
		return "FNCE-" + newPrefabName;
	}
}
