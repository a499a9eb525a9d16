using UnityEngine;

// Screen transition that also scales the screen from startScale to endScale while it slides, so a
// popup can grow out of the button that opened it (StartPos).
public class UITransitionSlideAndScale : UITransitionSimpleSlide
{
	public Vector3 startScale = new Vector3(0.1f, 0.1f, 0.1f);
	public Vector3 endScale = Vector3.one;

	protected override void Apply(float t)
	{
		base.Apply(t);
		Target.localScale = UITransitionTimed.Blend(startScale, endScale, forward, Eval(t));
	}
}
