using UnityEngine;

/// <summary>
/// Slides this object like UITransitionSimpleSlideSelf and scales it from startScale to endScale
/// on the way.
/// </summary>
public class UITransitionSlideAndScaleSelf : UITransitionSimpleSlideSelf
{
	public Vector3 startScale = Vector3.zero;
	public Vector3 endScale = Vector3.one;

	protected override void Apply(float t)
	{
		base.Apply(t);
		float k = Eval(t);
		Vector3 from = forward ? startScale : endScale;
		Vector3 to = forward ? endScale : startScale;
		transform.localScale = from + (to - from) * k;
	}
}
