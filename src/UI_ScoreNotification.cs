/*
 * Animates one score card. setScore slides it from goal plus offset to the goal, and dismiss
 * slides it from where it is to another goal after a delay. When a dismissal ends, the stored
 * callback gets the score with Vector3.down. Update moves the card only while a state is active.
 */
using UnityEngine;

public class UI_ScoreNotification : MonoBehaviour {
	private enum CardStates {
		None = 0,
		Present,
		Dismiss,
		
		SIZE
	}
	
	private int score;
	
	private ScoreNotificationComplete scoreCallback;

	public UILabel scoreLabel;
	public UISprite background;
	public AnimationCurve presentCurve, dismissCurve;
	public Color mixWithColor = new Color(0.33f, 0.33f, 0.33f);
	public float mixColorWeight = 0.5f;
	
	private bool scoreToReport = false;
	private CardStates cardState = CardStates.None;
	private float animT = -1, delayT = -1;
	private Vector3 fromPosition = Vector3.one, toPosition = Vector3.one;
	public Vector3 offset = Vector3.zero;
	
	/// <summary>
	/// Indexed by CardStates; each entry is that state's length in seconds.
	/// </summary>
	private float[] stateDurations = {
		-1,		// None
		.75f,	// Present
		.325f	// Dismiss
	};
	
	public void init() {
		this.toPosition += offset;
		this.transform.localPosition = toPosition;
	}
	
	void Update()
	{
		if (isMoving() && animT >= 0)
		{
			float deltaTime = Time.deltaTime;
			// A positive dismiss delay holds the card still until it has elapsed; the animation
			// timer starts after that.
			if (delayT >= 0)
			{
				delayT -= deltaTime;
				if (delayT <= 0)
				{
					delayT = -1;
				}
				else
				{
					return;
				}
			}
			animT += deltaTime;
			float t = animT / stateDurations[(int)cardState];

			switch(cardState)
			{
			case CardStates.Present:
				t = presentCurve.Evaluate(t);
				break;
			case CardStates.Dismiss:
				t = dismissCurve.Evaluate(t);
				break;
			}
			
			// The final frame still applies the position below; the score is reported only once
			// per setScore.
			if (animT >= stateDurations[(int)cardState])
			{
				if (cardState == CardStates.Dismiss && scoreToReport)
				{
					scoreCallback(this.score, Vector3.down, false);
					scoreToReport = false;
				}

				cardState = CardStates.None;
				animT = -1;
			}
			Debug.DrawLine(this.transform.TransformPoint(fromPosition), this.transform.TransformPoint(toPosition), Color.red);
			
			// Curve value 1 places the card at fromPosition and 0 at toPosition; e.g. from
			// (0,50,0) to (0,0,0), a value of 0.25 gives (0,12.5,0).
			Vector3 offset = (fromPosition - toPosition);
			offset *= t;
			this.transform.localPosition = (toPosition + offset);
		}
	}
	
	public void setScore(int score, Color matchColor, Vector3 goalPosition, ScoreNotificationComplete callback) {
		
		// An unreported earlier score goes to the new callback with Vector3.zero before it is
		// replaced.
		if (scoreToReport && callback != null && this.score > 0) {
			callback(this.score, Vector3.zero, false);
		}
		
		this.score = score;
		this.fromPosition = goalPosition + offset;
		this.toPosition = goalPosition;
		this.scoreCallback = callback;

		this.scoreLabel.text = "+" + score;
		// With the defaults, pure red becomes (0.665, 0.165, 0.165).
		this.background.color = Color.Lerp(matchColor, mixWithColor, mixColorWeight);
		
		this.cardState = CardStates.Present;
		this.scoreToReport = true;
		this.animT = 0;
	}
	public void dismiss(Vector3 goalPosition, float delay) {
		this.fromPosition = this.transform.localPosition;
		this.toPosition = goalPosition;
		this.delayT = delay;

		cardState = CardStates.Dismiss;
		animT = 0f;
	}
	
	public bool isMoving() {
		return cardState != CardStates.None;
	}
}
