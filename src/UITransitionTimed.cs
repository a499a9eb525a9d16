using UnityEngine;

// Clock of the transitions that play on this object: Apply(t) runs t from 0 to 1 over Duration,
// after an optional delay; at the end the callback goes by name to the target, or to this object.
public abstract class UITransitionTimed : MonoBehaviour
{
	public float Duration = 0.4f;

	protected bool forward = true;
	private bool playing = false;
	private float delay = 0f;
	private float elapsed = 0f;
	private MonoBehaviour target;
	private string callbackMethod = string.Empty;

	protected void Begin(bool forward, float delay, MonoBehaviour target, string callbackMethod)
	{
		this.forward = forward;
		this.delay = delay;
		this.target = target;
		this.callbackMethod = callbackMethod;
		elapsed = 0f;
		playing = true;
		enabled = true;
		Apply(0f);
		if (delay <= 0f)
		{
			OnRun();
		}
	}

	void Update()
	{
		if (!playing)
		{
			return;
		}
		if (delay > 0f)
		{
			delay -= Time.deltaTime;
			if (delay > 0f)
			{
				return;
			}
			OnRun();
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

	// The run starts (the delay has passed).
	protected virtual void OnRun()
	{
	}

	protected abstract void Apply(float t);

	// Start to end going forward, end to start going backward.
	public static Vector3 Blend(Vector3 start, Vector3 end, bool forward, float k)
	{
		return forward ? start + (end - start) * k : end + (start - end) * k;
	}
}
