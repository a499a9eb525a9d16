using UnityEngine;

/// <summary>
/// Pops this object up from nothing to the scale it had when it woke (forward), or shrinks it
/// away (backward), over Duration along InterpCurveForward, after an optional delay. The sound
/// sfxName is posted when the scaling starts; at the end the callback is sent by name to the
/// target, or to this object when there is none.
/// </summary>
public class ScaleSelf : MonoBehaviour
{
	public float Duration = 0.5f;
	public AnimationCurve InterpCurveForward;
	public bool PlayOnStart = true;
	public string sfxName = string.Empty;

	private Vector3 fullScale;
	private bool forward = true;
	private bool playing = false;
	private float delay = 0f;
	private float elapsed = 0f;
	private MonoBehaviour target;
	private string callbackMethod = string.Empty;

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

	public void Play(bool forward, float delay, MonoBehaviour target, string callbackMethod)
	{
		this.forward = forward;
		this.delay = delay;
		this.target = target;
		this.callbackMethod = callbackMethod;
		elapsed = 0f;
		playing = true;
		enabled = true;
		// Hidden (or at full size) until the delay has passed.
		Apply(0f);
		if (delay <= 0f)
		{
			PostSound();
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
			PostSound();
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

	private void PostSound()
	{
		if (sfxName != string.Empty && Fabric.EventManager.Instance != null)
		{
			Fabric.EventManager.Instance.PostEvent(sfxName);
		}
	}

	private void Apply(float t)
	{
		float k = (InterpCurveForward != null) ? InterpCurveForward.Evaluate(forward ? t : 1f - t) : (forward ? t : 1f - t);
		transform.localScale = fullScale * k;
	}
}
