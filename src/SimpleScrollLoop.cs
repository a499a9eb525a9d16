/*
 * Loops the object from a start point to start plus moveAmount over moveTime seconds, then snaps
 * back. startOffset places the current position part-way along the path. Both ends are fixed once
 * in Start, either in world space or through the object's own transform.
 */
using UnityEngine;

public class SimpleScrollLoop : MonoBehaviour 
{
	public Vector3 moveAmount = Vector3.zero;
	public float moveTime = 2f;
	public float startOffset = 0.0f;
	public bool calculateInLocalSpace = false;
	private float t;
	private Vector3 startPos = Vector3.zero;
	private Vector3 endPos = Vector3.zero;

	void Start () 
	{
		startPos = calculateStartPosition();
		endPos = calculateEndPosition();
		
		// Example: startOffset 0.25 with moveTime 2 starts at t 0.5, matching the current
		// position, which sits a quarter of moveAmount past the start point.
		t = Mathf.Clamp(startOffset, 0f, 1.0f) * moveTime;
	}

	void Update () 
	{
		t += Time.deltaTime;
	
		if (t > moveTime) 
		{
			t -= moveTime;
		}
		
		transform.position = Vector3.Lerp(startPos, endPos, t/moveTime);
	}

	private Vector3 calculateStartPosition()
	{
		if (!calculateInLocalSpace)
		{
			return transform.position - moveAmount*startOffset;
		}
		else
		{
			// In local space, moveAmount passes through the object's rotation and scale as they
			// are when Start runs.
			return transform.TransformPoint(-moveAmount * startOffset);
		}
	}

	private Vector3 calculateEndPosition()
	{
		if (!calculateInLocalSpace)
		{
			return transform.position + moveAmount*(1-startOffset);
		}
		else
		{
			return transform.TransformPoint(moveAmount * (1-startOffset));
		}
	}


	void OnDrawGizmos()
	{
		// Draw a simple line representing the movement
		Gizmos.color = Color.yellow;
		
		if (Application.isPlaying)
		{
			Gizmos.DrawLine(startPos,endPos);
		}
		else
		{
			Gizmos.DrawLine(calculateStartPosition(),calculateEndPosition());
		}	
	}		
}
