/*
 * Holds the object at the x and y it had in Awake; each LateUpdate puts them back but keeps the z
 * set during that frame.
 */
using UnityEngine;

	
public class UITransitionNoMove : MonoBehaviour
{
	public Vector3 StartPos = Vector3.zero;
	private static Notify notify = null;
	void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
		StartPos = transform.position;
	}

	void LateUpdate () 
	{
		StartPos.z = transform.position.z;
		transform.position = StartPos;
	}
}
