using UnityEngine;

// Screen transition: slides the screen (the controller's object) in x and y from StartPos to EndPos
// and back; z stays with the screen stack. At the end the callback is sent by name to the screen.
public class UITransitionSimpleSlide : UIElementBase, IScreenTransition
{
	public Vector3 StartPos = Vector3.zero;
	public Vector3 EndPos = Vector3.zero;
	public float Duration = 0.4f;
	public AnimationCurve InterpCurve;

	protected bool forward = true;
	private bool playing = false;
	private float elapsed = 0f;
	private string callbackMethod = string.Empty;

	public void Play(bool forward, string callbackMethod)
	{
		this.forward = forward;
		this.callbackMethod = callbackMethod;
		elapsed = 0f;
		playing = true;
		enabled = true;
		Apply(0f);
	}

	public void PlayInstant(bool forward)
	{
		this.forward = forward;
		playing = false;
		Apply(1f);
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
			if (!string.IsNullOrEmpty(callbackMethod))
			{
				Target.SendMessage(callbackMethod);
			}
		}
	}

	protected Transform Target
	{
		get { return (controller != null) ? controller.transform : transform; }
	}

	protected float Eval(float t)
	{
		return (InterpCurve != null) ? InterpCurve.Evaluate(t) : t;
	}

	protected virtual void Apply(float t)
	{
		Vector3 b = UITransitionTimed.Blend(StartPos, EndPos, forward, Eval(t));
		Target.localPosition = new Vector3(b.x, b.y, Target.localPosition.z);
	}
}
