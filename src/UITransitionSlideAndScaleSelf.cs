using UnityEngine;

// Slides this object like UITransitionSimpleSlideSelf and scales it from startScale to endScale on
// the way.
public class UITransitionSlideAndScaleSelf : UITransitionSimpleSlideSelf
{
	public Vector3 startScale = Vector3.zero;
	public Vector3 endScale = Vector3.one;

	protected override void Apply(float t)
	{
		base.Apply(t);
		transform.localScale = Blend(startScale, endScale, forward, Eval(t));
	}
}
