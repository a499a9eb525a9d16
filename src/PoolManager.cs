using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Each pool is a child GameObject named after the pool, and its inactive children are the stored
/// objects. init must run before any other call, or the dictionary is null.
/// </summary>
public class PoolManager : MonoBehaviour 
{
	//////////////
	// Datamembers
	//////////////
	private Dictionary<string, Transform> poolNameToTransform;
	
	//////////////
	// Methods
	//////////////
    public void init()
    {
        poolNameToTransform = new Dictionary<string, Transform>();
    }
    
    public GameObject getObjectUsingName(string poolName)
    {
        // Check that we have an entry for this named pool
        if (poolNameToTransform.ContainsKey(poolName))
        {
            // Check that there is an object in this named pool
            Transform poolTransform = poolNameToTransform[poolName];
            if (poolTransform.childCount > 0)
            {
                // The object is activated but not reparented. The caller must move it out of the
                // pool transform, or the next request returns the same object.
                GameObject obj = poolTransform.GetChild(0).gameObject;
                obj.SetActive(true);
                return obj;
            }   
        }
        
        // No object in pool, return null
        return null;
    }
    
    public void storeObject(IPoolable obj, Transform trans)
    {
        string poolName = obj.getPoolName();
        
        // Make new object pool if one doesn't exist
        if (!poolNameToTransform.ContainsKey(poolName))
        {
            GameObject newPool = new GameObject();
            poolNameToTransform.Add(poolName, newPool.transform);
            newPool.transform.parent = gameObject.transform;
            newPool.transform.localPosition = Vector3.zero;
            newPool.name = poolName;
        }
        
        // Include it in the pool
        Transform poolTransform = poolNameToTransform[poolName];
        // Storing reparents the object under its pool, zeroes its local position and deactivates
        // it.
        trans.parent = poolTransform;
        trans.localPosition = Vector3.zero;
        trans.gameObject.SetActive(false);
    }
}
