/*
 * Moves a UI-space particle from a start point to a target along a curve built by
 * WelleniaMath.bezierInterp from both endpoints and their handles. setAnimation must run first: it
 * places the particle, sets the duration and UI handle, and starts a small bob. slam then starts
 * the flight, which drives the UI transform's position and scale and an optional particle group.
 * When the flight ends, the group stops, the UI object is deactivated and the callback receives
 * the type index.
 */
using UnityEngine;

public class SlamParticleGrown : MonoBehaviour
{
	private const float FLOAT_STRENGTH = 0.001f;
	private const float FLOAT_FREQUENCY = 5.0f;
	private const float MAX_DURATION = 1.25f;
	private const float DELAY_DURATION = 0.15f;
	
	private const float FROM_BEZIER_STRENGTH = 1.0f;
	private const float TO_BEZIER_STRENGTH = 1.0f;

	private float animationDuration;
	public AnimationCurve timeCurve;
	public AnimationCurve sizeCurve;
	private float animT = -1;
	private float floatT = -1;
	private Vector3 originalSize = Vector3.one;
	private float originalTime = -1;
	
	private Transform uiHandle;
	
	private Vector3 fromPos = Vector3.zero;
	private Vector3 toPos = Vector3.zero;
	private Vector3 fromBezierHandle = Vector3.zero;
	private Vector3 toBezierHandle = Vector3.zero;
	
	public TrailRenderer trailRenderer;
	public ParticleGroupPrime particleGroup;
	
	private int notifyType = -1;
	private SlamCompleteCallback completeCallback;
	
	void Awake()
	{
		// Stores the trail's configured lifetime so it can be zeroed in setAnimation and restored
		// during flight.
		originalTime = trailRenderer.time;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (animT >= 0)
		{
			// Holds the trail at zero length for the first 0.01 seconds of flight.
			if (animT >= (0.01f))
			{
				trailRenderer.time = originalTime;
			}
			animT += Time.deltaTime;
			// With delayIndex 2 the duration is 1.25 + 2 * 0.15 = 1.55 s. animT may overshoot it
			// on the last frame before completion.
			float t = animT / animationDuration;
			t = timeCurve.Evaluate(t);
			//interpolate the position
			Vector3 interpPos = Vector3.zero;
			WelleniaMath.bezierInterp(ref fromPos, ref fromBezierHandle, ref toPos, ref toBezierHandle, t, ref interpPos);
			if (particleGroup && particleGroup.hasSingle())
			{
				// adjust z position manually between 
				// cutscene and gameplay levels
				particleGroup.setPosition(interpPos + Vector3.forward);
			}
			this.transform.position = interpPos;
			uiHandle.position = interpPos;
			uiHandle.localScale = originalSize * sizeCurve.Evaluate(t);
			
			if (animT >= animationDuration)
			{
				_animationComplete();
			}
		}
		else if (floatT >= 0)
		{
			floatT += Time.deltaTime;
			// Bobbing waits for delayIndex * 0.15 s. With delayIndex 0 it starts at once.
			float start = animationDuration - MAX_DURATION;
			if (floatT >= start)
			{
				float floatDeltaY = Mathf.Sin((floatT - start) * FLOAT_FREQUENCY);
				// The step is added to the current local position each frame, so the displacement
				// builds up over frames.
				this.transform.localPosition += Vector3.up * floatDeltaY * FLOAT_STRENGTH;
				if (uiHandle)
				{
					uiHandle.position = this.transform.position;
				}
			}
		}
	}
	
	public void setAnimation(Vector3 fPos, Vector3 tPos, int delayIndex, SlamCompleteCallback callback, int typeIndex, Transform uiReference, Camera worldCamera, bool fromInWorld = false, bool toInWorld = true)
	{
		// Completes a running flight first, so its callback still fires with the old type index.
		if (animT >= 0)
		{
			//we are already animating, finish the current one
			_animationComplete();
		}
		this.fromPos = fPos;
		this.toPos = tPos;
		//UIVector coords
		
		if (fromInWorld)
		{
			Vector2 viewportFromPos = (Vector2)worldCamera.WorldToViewportPoint(fPos);
			Vector3 fromWorld = UIManagerMS.Instance.cameraUI.ViewportToWorldPoint(viewportFromPos);
			fromPos = fromWorld;
		}
		if (toInWorld)
		{
			Vector2 viewportToPos = (Vector2)worldCamera.WorldToViewportPoint(tPos);
			Vector3 toWorld = UIManagerMS.Instance.cameraUI.ViewportToWorldPoint(viewportToPos);
			toPos = toWorld;
		}
		
		this.transform.position = fromPos;
		// Each handle offsets its endpoint by one unit of world up expressed in this transform's
		// local axes.
		fromBezierHandle = fromPos + (this.transform.InverseTransformDirection(Vector3.up) * FROM_BEZIER_STRENGTH);
		toBezierHandle = toPos + (this.transform.InverseTransformDirection(Vector3.up) * TO_BEZIER_STRENGTH);
		this.completeCallback = callback;
		this.notifyType = typeIndex;
		
		trailRenderer.time = 0;
		
		this.uiHandle = uiReference;
		
		// uiReference must not be null. sizeCurve later scales relative to the scale captured
		// here.
		this.originalSize = uiHandle.localScale;
		
		animationDuration = MAX_DURATION;
		animationDuration += delayIndex * DELAY_DURATION;
		
		floatT = 0;
	}
	
	public void slam()
	{
		// Flight starts from wherever the bob left the particle, not from the position set in
		// setAnimation.
		fromPos = this.transform.position;
		animT = 0;
		floatT = -1;
	}
	
	private void _animationComplete()
	{
		animT = -1;
	
		if (particleGroup && particleGroup.hasSingle())
		{
			particleGroup.stop();
		}
		
		// The UI object is hidden before the callback runs.
		NGUITools.SetActive(uiHandle.gameObject, false);
	
		if (completeCallback != null)
		{
			completeCallback(notifyType);
		}
	}
	
	public void OnDrawGizmos()
	{
		WelleniaUtils.drawBezierGizmos(fromPos, fromBezierHandle, toPos, toBezierHandle, 10);
	}
	


}
