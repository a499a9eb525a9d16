using UnityEngine;

/// <summary>
/// Slides this object from StartPos to EndPos (offsets from where it woke up) going forward, and
/// back going backward, over Duration along InterpCurve. At the end the callback is sent by name
/// to the target, or to this object when there is none.
/// </summary>
public class UITransitionSimpleSlideSelf : MonoBehaviour
{
	public Vector3 StartPos = Vector3.zero;
	public Vector3 EndPos = Vector3.zero;
	public float Duration = 0.4f;
	public AnimationCurve InterpCurve;

	protected Vector3 homePos;
	protected bool forward = true;
	private bool playing = false;
	private float elapsed = 0f;
	private MonoBehaviour target;
	private string callbackMethod = string.Empty;

	protected virtual void Awake()
	{
		homePos = transform.localPosition;
	}

	public void Play(bool forward, MonoBehaviour target, string callbackMethod)
	{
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

	protected float Eval(float t)
	{
		return (InterpCurve != null) ? InterpCurve.Evaluate(t) : t;
	}

	protected virtual void Apply(float t)
	{
		float k = Eval(t);
		Vector3 from = forward ? StartPos : EndPos;
		Vector3 to = forward ? EndPos : StartPos;
		transform.localPosition = homePos + from + (to - from) * k;
	}
}
