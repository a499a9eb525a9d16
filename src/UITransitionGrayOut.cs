using UnityEngine;

// Fades the colours of every widget under this object toward GrayColor going forward, and back to
// their own colours going backward.
public class UITransitionGrayOut : UITransitionTimed
{
	public Color GrayColor = Color.gray;
	public AnimationCurve InterpCurve;

	private UIWidget[] widgets;
	private Color[] colors;

	public UITransitionGrayOut()
	{
		Duration = 0.3f;
	}

	public void Play(bool forward, MonoBehaviour target, string callbackMethod)
	{
		// The widgets' own colours are taken once, before the first fade changes them.
		if (widgets == null)
		{
			widgets = GetComponentsInChildren<UIWidget>();
			colors = new Color[widgets.Length];
			for (int i = 0; i < widgets.Length; i++)
			{
				colors[i] = widgets[i].color;
			}
		}
		Begin(forward, 0f, target, callbackMethod);
	}

	protected override void Apply(float t)
	{
		float k = (InterpCurve != null) ? InterpCurve.Evaluate(t) : t;
		if (!forward)
		{
			k = 1f - k;
		}
		for (int i = 0; i < widgets.Length; i++)
		{
			if (widgets[i] != null)
			{
				Color gray = colors[i] * GrayColor;
				widgets[i].color = colors[i] + (gray - colors[i]) * k;
			}
		}
	}
}
