using UnityEngine;

// Slides this object from StartPos to EndPos (offsets from where it woke up) going forward, and
// back going backward.
public class UITransitionSimpleSlideSelf : UITransitionTimed
{
	public Vector3 StartPos = Vector3.zero;
	public Vector3 EndPos = Vector3.zero;
	public AnimationCurve InterpCurve;

	protected Vector3 homePos;

	protected virtual void Awake()
	{
		homePos = transform.localPosition;
	}

	public void Play(bool forward, MonoBehaviour target, string callbackMethod)
	{
		Begin(forward, 0f, target, callbackMethod);
	}

	protected float Eval(float t)
	{
		return (InterpCurve != null) ? InterpCurve.Evaluate(t) : t;
	}

	protected override void Apply(float t)
	{
		transform.localPosition = homePos + Blend(StartPos, EndPos, forward, Eval(t));
	}
}
