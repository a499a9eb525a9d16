using UnityEngine;

// Pops this object up from nothing to the scale it woke with (forward), or shrinks it away
// (backward), after an optional delay; sfxName is posted when the scaling starts.
public class ScaleSelf : UITransitionTimed
{
	public AnimationCurve InterpCurveForward;
	public bool PlayOnStart = true;
	public string sfxName = string.Empty;

	private Vector3 fullScale;

	public ScaleSelf()
	{
		Duration = 0.5f;
	}

	void Awake()
	{
		fullScale = transform.localScale;
	}

	void Start()
	{
		if (PlayOnStart)
		{
			Play(true, 0f, null, string.Empty);
		}
	}

	// Hidden (or at full size) until the delay has passed.
	public void Play(bool forward, float delay, MonoBehaviour target, string callbackMethod)
	{
		Begin(forward, delay, target, callbackMethod);
	}

	protected override void OnRun()
	{
		if (sfxName != string.Empty && Fabric.EventManager.Instance != null)
		{
			Fabric.EventManager.Instance.PostEvent(sfxName);
		}
	}

	protected override void Apply(float t)
	{
		float k = (InterpCurveForward != null) ? InterpCurveForward.Evaluate(forward ? t : 1f - t) : (forward ? t : 1f - t);
		transform.localScale = fullScale * k;
	}
}
