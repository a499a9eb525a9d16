/*
 * Moves the object along its parent's local x axis from MinX to MaxX, keeping its local y and z,
 * then jumps back to MinX and repeats. Start derives the initial progress from the current
 * position, and wider renderers travel faster.
 */
using UnityEngine;

public class SimpleClouds : MonoBehaviour 
{
	public float MinX = -13.0f, MaxX = 13.0f;
	private float t;
	private float MoveSpeed = 1f;
	private Vector3 startPos = Vector3.zero;
	private Vector3 endPos = Vector3.zero;

	void Start () 
	{
		startPos = calculateStartPosition();
		endPos = calculateEndPosition();
		
		// Progress is the distance from the start point over the whole span, so a cloud placed
		// mid-span continues from there.
		t = Vector3.Distance(transform.position, startPos) / Vector3.Distance(endPos, startPos);
		// A width of 0.5 or less gives 0.002 and a width of 3.5 or more gives 0.015; a width of
		// 2.0 lands halfway, at 0.0085 progress per second.
		MoveSpeed = Mathf.Lerp(0.002f, 0.015f, Mathf.Clamp((renderer.bounds.size.x-0.5f)/3.0f, 0, 1));
	}

	void Update () 
	{
		t += Time.deltaTime * MoveSpeed;
	
		while (t > 1.0f)
		{
			t -= 1;
		}
		
		transform.position = Vector3.Lerp(startPos, endPos, t);
	}

	private Vector3 calculateStartPosition()
	{
		return transform.parent.TransformPoint(new Vector3(MinX, transform.localPosition.y, transform.localPosition.z));
	}

	private Vector3 calculateEndPosition()
	{
		return transform.parent.TransformPoint(new Vector3(MaxX, transform.localPosition.y, transform.localPosition.z));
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
