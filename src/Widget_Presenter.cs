/*
 * Slides a widget between its original local position (shown) and that position plus dismissOffset
 * (hidden). It moves either along an AnimationCurve over animationDuration or with a per-axis
 * spring. present and dismiss send OnPresentStart or OnDismissStart to sendMessagesTo; in both
 * modes, Update sends OnPresentComplete or OnDismissComplete once the timer reaches the duration.
 * A UIAnchor is disabled during movement, with its placement kept as the new original position,
 * and is re-enabled after a present finishes. _init runs lazily and only once, so present or
 * dismiss may be called before Start.
 */
using UnityEngine;

public class Widget_Presenter : MonoBehaviour
{
	/// <summary>
	/// Squared distance: the spring writes the transform only after moving at least about 0.39
	/// units since the last write.
	/// </summary>
	private const float POS_SET_THRESHOLD_SQR = .15f;

	private enum WidgetStates
	{
		None = 0,
		Present,
		Dismiss
	}

	public UIAnchor anchor;
    private Transform cachedTransform;
    public AnimationCurve presentCurve, dismissCurve;
    public bool useSprings;

    private WidgetStates widgetState;
	private bool initialized;
	
	public GameObject sendMessagesTo;
	
	private Vector3 originalPosition = Vector3.zero;
	public Vector3 dismissOffset = Vector3.zero;

    private Vector3 lastPosSet = Vector3.zero;
    private float animT = -1;
	public float animationDuration = 3f;

    public float angularFrequency = 10f;
    public float dampingRatio = 0.375f;
    private Vector3 velocity = Vector3.zero;

	void Awake()
	{
        this.cachedTransform = this.transform;
	}
	
	void Start()
	{
		_init();
	}
	private void _init()
	{
		if (initialized)
		{
			return;
		}
		
		originalPosition = cachedTransform.localPosition;
		if (anchor == null)
		{
			anchor = GetComponent<UIAnchor>();
		}

        // A CurvePool in the scene replaces both curves with its bounceCurve.
        CurvePool curvePool = FindObjectOfType(typeof(CurvePool)) as CurvePool;
        if (curvePool)
        {
            this.presentCurve = curvePool.bounceCurve;
            this.dismissCurve = curvePool.bounceCurve;
        }

		// Messages go to this object when no receiver is set.
		if (!sendMessagesTo)
		{
			sendMessagesTo = this.gameObject;
		}

		initialized = true;
	}
	
	void Update()
	{
		float deltaTime = Time.deltaTime;
        // Capped at 1/30 s, so one long frame advances the animation by at most that much.
        deltaTime = Mathf.Min(deltaTime, (1f/30f));

        if (animT >= 0)
        {
            animT += deltaTime;
        }

        if (useSprings)
        {
            _springUpdate(deltaTime);
        }
        else
        {
            _curveUpdate(deltaTime);
        }

        // Completion is timed by animT even with springs, so the message can come before the
        // spring settles.
        if (animT >= 0 && animT >= animationDuration) {
            animT = -1;
            if (widgetState == WidgetStates.Present && anchor)
            {
                anchor.enabled = true;
            }
            if (widgetState == WidgetStates.Present) {
                sendMessagesTo.SendMessage("OnPresentComplete", this, SendMessageOptions.DontRequireReceiver);
            } else if (widgetState == WidgetStates.Dismiss) {
                sendMessagesTo.SendMessage("OnDismissComplete", this, SendMessageOptions.DontRequireReceiver);
            }
        }
        
	}
	
    public void present(bool instant = false, float duration = -1f) {
 		
		this._init();
		
		// Repeated calls for the current state are ignored, so no start message is sent twice.
		if (this.widgetState == WidgetStates.Present) {
            return;
        }

        this.sendMessagesTo.SendMessage("OnPresentStart", this, SendMessageOptions.DontRequireReceiver);

		this.widgetState = WidgetStates.Present;
        
        _setupAnimation(instant, duration, this.originalPosition);
    }
    public void dismiss(bool instant = false, float duration = -1f) {
		
		this._init();
		
		if (this.widgetState == WidgetStates.Dismiss) {
            return;
        }

        this.sendMessagesTo.SendMessage("OnDismissStart", this, SendMessageOptions.DontRequireReceiver);

		this.widgetState = WidgetStates.Dismiss;

        _setupAnimation(instant, duration, this.originalPosition + this.dismissOffset);
    }

    private void _setupAnimation(bool instant, float duration, Vector3 goalPosition) {
        float prevDur = this.animationDuration;
        // A positive duration replaces animationDuration for later animations too.
        if (duration > 0) {
            this.animationDuration = duration;
        }
        // Instant: the widget jumps to the goal and animT is set to the full duration, so the next
        // Update sends the completion message. If the anchor is still active, its current offset
        // from originalPosition is carried into the goal and becomes the new original.
        if (instant) {
            this.animT = this.animationDuration;
            if (this.anchor && this.anchor.enabled) {
                goalPosition += this.cachedTransform.localPosition - this.originalPosition;
                this.originalPosition = this.cachedTransform.localPosition;
                this.anchor.enabled = false;
            }
            this.cachedTransform.localPosition = goalPosition;
            
        } else if (this.animT < 0) {
            this.animT = 0;
        } else {
            // Reversing mid-animation mirrors the progress: 1 s into a 3 s present, a dismiss
            // starts at (1 - 1/3) * 3 = 2 s.
            this.animT = (1 - this.animT / prevDur) * this.animationDuration;
        }  
    }

    private void _curveUpdate(float deltaTime) {
        if (this.animT >= 0) {
            // On the first animated frame the anchor's placement becomes originalPosition, and the
            // anchor is turned off so it no longer repositions the widget.
            if (this.anchor && this.anchor.enabled) {
                this.originalPosition = this.cachedTransform.localPosition;
                this.anchor.enabled = false;
            }

            float t = Mathf.Clamp(this.animT / this.animationDuration, 0f, 1f);

            Vector3 position = Vector3.zero;
            switch(this.widgetState)
            {
                case WidgetStates.Dismiss:
                    if (this.dismissCurve != null) {
                        t = this.dismissCurve.Evaluate(t);
                    }
                    // Without a dismissCurve the dismiss is linear.
                    position = Vector3.Lerp(this.originalPosition, this.originalPosition + this.dismissOffset, t);
                    break;
                case WidgetStates.Present:
                    t = this.presentCurve.Evaluate(t);
                    // A curve value of 0 is the hidden position and 1 the shown one.
                    position = (this.originalPosition + this.dismissOffset) - (this.dismissOffset * t);
                    break;
            }

            this.cachedTransform.localPosition = position;
        }
    }

    private void _springUpdate(float deltaTime) {
        Vector3 goalPosition = Vector3.zero;

        // The spring runs every frame, independent of animT; velocity carries over between states,
        // so a reversal is continuous.
        switch (this.widgetState)
        {
            case WidgetStates.Present:
                goalPosition = this.originalPosition;
                break;
            case WidgetStates.Dismiss:
                goalPosition = this.originalPosition + this.dismissOffset;
                break;
        }

        Vector3 currPosition = this.cachedTransform.localPosition;
        // Each axis is stepped separately, with position and velocity passed by reference.
        WelleniaMath.calcDampedSimpleHarmonicMotion(ref currPosition.x, ref this.velocity.x, goalPosition.x, deltaTime, this.angularFrequency, this.dampingRatio);
        WelleniaMath.calcDampedSimpleHarmonicMotion(ref currPosition.y, ref this.velocity.y, goalPosition.y, deltaTime, this.angularFrequency, this.dampingRatio);
        WelleniaMath.calcDampedSimpleHarmonicMotion(ref currPosition.z, ref this.velocity.z, goalPosition.z, deltaTime, this.angularFrequency, this.dampingRatio);

        if ((currPosition - this.lastPosSet).sqrMagnitude >= POS_SET_THRESHOLD_SQR)
        {
            this.cachedTransform.localPosition = currPosition;
            this.lastPosSet = currPosition;
        }
    }
}
