using UnityEngine;

public class BookendMap : MonoBehaviour {

	// for the map itself it is of normal depth, but for the dependencies between the bookends we're going to need custom
	// depth
	public GameObject groundPlane;
	
	private float depth;
	private float width;
	private Vector3 center;

	void Awake()
	{
		// The ground plane is measured while still active, then hidden. The center is stored
		// relative to this object's position.
		var size = groundPlane.renderer.bounds.size;
		width = size.x;
		depth = size.z;
		center = groundPlane.renderer.bounds.center - transform.position;
		groundPlane.SetActive(false);
	}
	
	public float Width {
		get {
			return width;
		}
	}

	public float Depth {
		get {
			return depth;
		}
	}

	public Vector2 Size {
		get {
			return new Vector2(width, depth);
		}
	}

	public Vector3 Center {
		get {
			return center;
		}
	}
}
