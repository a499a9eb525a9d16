using UnityEngine;

// Flies a cleared piece's particle along an arc to its goal on the HUD, then reports typeIndex to the goal.
public class SlamParticle : MonoBehaviour
{
	private const float FLIGHT_DURATION = 0.75f;
	private const float DELAY_DURATION = 0.1f;
	private const float BEZIER_STRENGTH = 1.0f;

	public AnimationCurve timeCurve;
	public TrailRenderer trailRenderer;
	public ParticleGroupPrime particleGroup;

	private float animT = -1;
	private float delay = 0;
	private float originalTime = 0;

	private Vector3 fromPos = Vector3.zero;
	private Vector3 toPos = Vector3.zero;
	private Vector3 fromBezierHandle = Vector3.zero;
	private Vector3 toBezierHandle = Vector3.zero;

	private int notifyType = -1;
	private SlamCompleteCallback completeCallback;

	void Awake()
	{
		if (trailRenderer)
		{
			originalTime = trailRenderer.time;
		}
	}

	void Update()
	{
		if (animT < 0)
		{
			return;
		}
		animT += Time.deltaTime;
		float t = Mathf.Clamp01((animT - delay) / FLIGHT_DURATION);
		if (timeCurve != null && timeCurve.length > 0)
		{
			t = timeCurve.Evaluate(t);
		}
		// The trail starts once the particle leaves, so the jump to the start leaves no streak.
		if (trailRenderer && animT >= delay)
		{
			trailRenderer.time = originalTime;
		}
		Vector3 interpPos = Vector3.zero;
		WelleniaMath.bezierInterp(ref fromPos, ref fromBezierHandle, ref toPos, ref toBezierHandle, t, ref interpPos);
		transform.position = interpPos;
		if (particleGroup && particleGroup.hasSingle())
		{
			particleGroup.setPosition(interpPos);
		}
		if (animT >= delay + FLIGHT_DURATION)
		{
			_animationComplete();
		}
	}

	public void setAnimation(Vector3 fPos, Vector3 tPos, int delayIndex, SlamCompleteCallback callback, int typeIndex, Color trailColor)
	{
		// A flight still running is finished first, so its goal still gets counted.
		if (animT >= 0)
		{
			_animationComplete();
		}

		// The start is on the board: it is carried to the same spot of the screen in the HUD's space.
		fromPos = fPos;
		Camera worldCamera = Camera.main;
		if (worldCamera != null && UIManagerMS.Instance != null && UIManagerMS.Instance.cameraUI != null)
		{
			Vector2 viewportFromPos = (Vector2)worldCamera.WorldToViewportPoint(fPos);
			fromPos = UIManagerMS.Instance.cameraUI.ViewportToWorldPoint(viewportFromPos);
		}
		toPos = tPos;

		transform.position = fromPos;
		fromBezierHandle = fromPos + Vector3.up * BEZIER_STRENGTH;
		toBezierHandle = toPos + Vector3.up * BEZIER_STRENGTH;

		completeCallback = callback;
		notifyType = typeIndex;
		delay = delayIndex * DELAY_DURATION;

		if (trailRenderer)
		{
			trailRenderer.material.color = trailColor;
			trailRenderer.time = 0;
		}
		animT = 0;
	}

	private void _animationComplete()
	{
		// Cleared first, so a callback that starts a new flight is not completed twice.
		animT = -1;
		if (particleGroup && particleGroup.hasSingle())
		{
			particleGroup.stop();
		}
		if (completeCallback != null)
		{
			completeCallback(notifyType);
		}
	}
}
