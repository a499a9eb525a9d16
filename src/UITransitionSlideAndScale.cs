using UnityEngine;

/// <summary>
/// Screen transition that also scales the screen from startScale to endScale while it slides, so
/// a popup can grow out of the button that opened it (StartPos).
/// </summary>
public class UITransitionSlideAndScale : UITransitionSimpleSlide
{
	public Vector3 startScale = new Vector3(0.1f, 0.1f, 0.1f);
	public Vector3 endScale = Vector3.one;

	protected override void Apply(float t)
	{
		base.Apply(t);
		float k = Eval(t);
		Vector3 from = forward ? startScale : endScale;
		Vector3 to = forward ? endScale : startScale;
		Target.localScale = from + (to - from) * k;
	}
}
