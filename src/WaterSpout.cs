/*
 * Animates a water spout. Each frame the top part pulses in scale and sways about its local up
 * axis, using a random per-instance phase. launch plays a one-shot rise along launchCurve from the
 * current position, and setPosition is ignored during it. updateUVs scrolls both materials'
 * textures when called.
 */
using UnityEngine;

public class WaterSpout : MonoBehaviour
{
	private const float BOUNCE_SPEED = 10.0f;
	private const float MIN_SCALE = 0.8f;
	private const float MAX_SCALE = 0.85f;
	private const float SPIN_SPEED = 1.5f;
	private const float TOP_UV_SPEED = 0.15f;
	private const float BOTTOM_UV_SPEED = 1.0f;
	private const float LAUNCH_DURATION = 0.75f;
	private const float LAUNCH_HEIGHT = 5.0f;
	
	public Transform top;
	public Transform bottom;
	private Transform thisTransform;
	public Renderer topRenderer;
	public Renderer bottomRenderer;
	private Material topMaterial;
	private Material bottomMaterial;
	private float offset;
	
	private Vector3 basePosition = Vector3.zero;
	
	public AnimationCurve launchCurve;
	
	private float launchT = -1.0f;
	
	void Awake()
	{
		// Because these are shared materials, the scrolling in updateUVs affects every renderer
		// that uses them.
		topMaterial = topRenderer.sharedMaterial;
		bottomMaterial = bottomRenderer.sharedMaterial;
		thisTransform = transform;
		// A random phase of 0 to 3 seconds keeps spouts from pulsing in step.
		offset = Random.Range(0f, 3f);
	}
	
	void Update ()
	{
		if (launchT >= 0.0f)
		{
			launchT += Time.deltaTime;
			// For example, at 0.375 s launchCurve is sampled at 0.5 and its value is scaled by 5
			// units.
			float percentDone = launchT / LAUNCH_DURATION;
			Vector3 newPos = basePosition;
			Vector3 upDir = thisTransform.InverseTransformDirection(Vector3.up);
			//flip the z
			upDir.z *= -1.0f;
			newPos += upDir * (launchCurve.Evaluate(percentDone) * LAUNCH_HEIGHT);
			thisTransform.position = newPos;
			if (launchT >= LAUNCH_DURATION)
			{
				// Setting launchT back to -1 ends the launch and lets setPosition move the spout
				// again.
				launchT = -1.0f;
			}
		}
		
		// Uses |sin| to stay between 0.8 and 0.85, peaking twice per sine cycle. The top's y scale
		// is kept.
		Vector3 newScale = (Vector3.one * Mathf.Lerp(MIN_SCALE, MAX_SCALE, Mathf.Abs(Mathf.Sin((Time.time + offset) * BOUNCE_SPEED))));
		newScale.y = top.localScale.y;
		top.localScale = newScale;
		top.RotateAroundLocal(Vector3.up,Mathf.Sin((Time.time + offset)* SPIN_SPEED) * Time.deltaTime);
	}
	
	public void updateUVs()
	{
		if (topMaterial)
		{
			topMaterial.SetTextureOffset("_MainTex",new Vector2(0,TOP_UV_SPEED*Time.time));
		}
		if (bottomMaterial)
		{
			bottomMaterial.SetTextureOffset("_MainTex",new Vector2(0,-BOTTOM_UV_SPEED*Time.time));
		}
	}
	
	public void setPosition(Vector3 newPos)
	{
		// Update owns the position during a launch.
		if (launchT == -1.0f)
		{
			thisTransform.position = newPos;
		}
	}
	
	public void launch()
	{
		launchT = 0.0f;
		basePosition = thisTransform.position;
	}
}
