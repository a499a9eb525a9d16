using UnityEngine;

/// <summary>
/// Fades the colours of every widget under this object toward GrayColor going forward, and back
/// to their own colours going backward, over Duration along InterpCurve. At the end the callback
/// is sent by name to the target, or to this object when there is none.
/// </summary>
public class UITransitionGrayOut : MonoBehaviour
{
	public Color GrayColor = Color.gray;
	public float Duration = 0.3f;
	public AnimationCurve InterpCurve;

	private UIWidget[] widgets;
	private Color[] colors;
	private bool forward = true;
	private bool playing = false;
	private float elapsed = 0f;
	private MonoBehaviour target;
	private string callbackMethod = string.Empty;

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
		this.forward = forward;
		this.target = target;
		this.callbackMethod = callbackMethod;
		elapsed = 0f;
		playing = true;
		enabled = true;
		Apply(0f);
	}

	void Update()
	{
		if (!playing)
		{
			return;
		}
		elapsed += Time.deltaTime;
		float t = (Duration > 0f) ? Mathf.Clamp01(elapsed / Duration) : 1f;
		Apply(t);
		if (t >= 1f)
		{
			playing = false;
			if (string.IsNullOrEmpty(callbackMethod))
			{
				return;
			}
			if (target != null)
			{
				target.SendMessage(callbackMethod);
			}
			else
			{
				SendMessage(callbackMethod, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private void Apply(float t)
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
