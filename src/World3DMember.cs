using UnityEngine;

// Base of the 3D scene members; onPrefabsLoaded runs once the scene's prefabs are in place.
public class World3DMember : MonoBehaviour
{
	public virtual void onPrefabsLoaded()
	{
	}
}
