/*
 * Displays the in-game score, counting the shown number up toward the real total, with a
 * three-star progress bar, a score-change notifier, a blink flash and a damped shake of the score
 * panel. SetScore either snaps the score (zero or forced) or hands the change to the notifier,
 * whose scoreCallback later adds it to delayedScore and sets the counting speed. Update then
 * advances animatedScore toward delayedScore each frame, redraws the bar and stars, eases the bar
 * color and integrates the shake. setParScores positions the star markers and must follow Init,
 * because Init's progress update with the default par values of -1 marks every star complete.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UI_InGameScore : UIElementBase
{
	#region Inspector Properties
	public Transform scoreHandle = null;
	public UILabel scoreUI = null;
	public UI_ScoreNotifier scoreNotice = null;
	public GameObject progressBarHandle = null;
	public UISprite progressBar = null;
	public UISprite progressBackground = null;
	public Transform starMarker1 = null;
	public Transform starMarker2 = null;
	public UISprite starMarkerSprite1 = null;
	public UISprite starMarkerSprite2 = null;
	public UISprite starMarkerSprite3 = null;
	public Transform resultsAnimationHandle = null;
	public GameObject blinkHandle = null;
	#endregion
	#region Public Variables
	public bool shouldShowNewScoreNotice = true;
	public Color completedProgressColor = Color.white; //NOTE: This is a backup value in case one is not specified in the prefab.
	public string starUncompletedName = string.Empty; //NOTE: This is a backup value in case one is not specified in the prefab.
	public string starCompletedName = string.Empty; //NOTE: This is a backup value in case one is not specified in the prefab.
	#endregion
	#region Private Variables
	/// <summary>
	/// Target total the counter is heading to; animatedScore is what the label shows.
	/// </summary>
	private int delayedScore = 0;
	private int animatedScore = 0;
	/// <summary>
	/// Star thresholds in ascending order, -1 until setParScores; parScore3 is the full-bar value.
	/// </summary>
	private int parScore = -1;
	private int parScore2 = -1;
	private int parScore3 = -1;
	/// <summary>
	/// Counting speed in points per second before the speed-up factor, set in scoreCallback.
	/// </summary>
	private int countBy = 0;
	private bool progressComplete = false;
	/// <summary>
	/// Seconds of uninterrupted counting; each full 1.25 s multiplies currentCountFactor by 1.1.
	/// </summary>
	private float consequtiveCountTime = 0f;
	private float blinkT = -1f;
	private Quaternion originalBlinkAngle = Quaternion.identity;
	/// <summary>
	/// Last position written to scoreHandle, so moves below the threshold can skip the write.
	/// </summary>
	private Vector3 lastPosSet = Vector3.zero;
	private Color originalProgressColor = Color.white;
	private float currentCountFactor = 1;
	private float countRemainder = 0f;
	// "Shake" test variables.
	// The basic approach will be to animate a damped harmonic oscillator.
	private Vector3 originalPosition = Vector3.zero;
	private Vector3 shakeVelocity = Vector3.zero;
	#endregion
	#region Constants
	private const float BLINK_DURATION = 0.1f;
	private const float BLINK_ANGLE_RANGE = 30f * Mathf.Deg2Rad;
	/// <summary>
	/// Squared distance, so the panel only moves once it is about 0.39 units from where it was last
	/// placed.
	/// </summary>
	private const float POS_SET_THRESHOLD_SQR = 0.15f;
	
	private const float MIN_COUNT_TIME = 1.0f;
	private const float MAX_COUNT_TIME = 2.5f;
	private const float COUNT_SPEED_STEP = 1.25f;
	private const float COUNT_FACTOR = 1.1f;
	/// <summary>
	/// Gap at which the count duration reaches MAX_COUNT_TIME.
	/// </summary>
	private const int maxScore = 6500;
	
	// "Shake" test defines.
	private const float SHAKE_STRENGTH = 75.0f;
	private const float SHAKE_ANGULAR_FREQUENCY = 10.0f;
	private const float SHAKE_DAMPING_RATIO = 0.25f;
	#endregion

	
	#region P31 Framework
	private static Notify notify = null;
	protected override void Awake()
	{
        if (notify == null) 
        {
            notify = new Notify(this.GetType().Name);
        }
		
		base.Awake();
		if (progressBar) 
		{
			originalProgressColor = progressBar.color;
		}
		if (blinkHandle) 
		{
			originalBlinkAngle = blinkHandle.transform.rotation;
		}
	}

	public override void Init( Dictionary<string, string> propertyList )
	{
		delayedScore = 0;
		scoreUI.text = "0";
		setProgressBar(0);
		if (!shouldShowNewScoreNotice) 
		{
			scoreNotice.gameObject.SetActive(false);
		}
		NGUITools.SetActive(blinkHandle, false);
		blinkT = -1.0f;
		// Rest point the shake oscillator pulls the score panel back to.
		originalPosition = scoreHandle.localPosition;
	}
	#endregion

	#region Public Methods
	public void setParScores(int newParScore, int newParScore2, int newParScore3) //NOTE: Sorted by ascending order.
	{
		parScore = newParScore;
		parScore2 = newParScore2;
		parScore3 = newParScore3;
		// The bar is hidden when there is no positive first par.
		NGUITools.SetActive(progressBarHandle, parScore > 0);

		setProgressBar(0);

		float interp = getProgressInterp(parScore, parScore3);

		// Markers sit at their fraction of parScore3 along the background width: pars 1000, 2000,
		// 4000 place markers 1 and 2 at 0.25 and 0.5.
		Vector3 offsetPosition = Vector3.Scale(Vector3.right, interp * progressBackground.cachedTransform.localScale);
		starMarker1.localPosition = progressBar.cachedTransform.localPosition + offsetPosition;

		interp = getProgressInterp(parScore2, parScore3);
		offsetPosition = Vector3.Scale(Vector3.right, interp * progressBackground.cachedTransform.localScale);
		starMarker2.localPosition = progressBar.cachedTransform.localPosition + offsetPosition;

		// Stars are reset after setProgressBar(0), which marks any non-positive par as done.
		starMarkerSprite1.spriteName = starUncompletedName;
		starMarkerSprite2.spriteName = starUncompletedName;
		starMarkerSprite3.spriteName = starUncompletedName;
	}
	#endregion

	#region Private Methods
	private void Update()
	{
		if (animatedScore != delayedScore) //NOTE: Check if counting is needed.
		{
			// Points per second, growing during a long count: countBy 500 after 2.5 s of counting
			// gives 500 × 1.21 = 605.
			float jumpCount = countBy * currentCountFactor;
			// The fraction left after truncating to int is carried to the next frame, so small
			// steps such as countBy 30 at 0.016s (0.48) still add up. Min stops the count from
			// passing delayedScore.
			float exactStep = jumpCount * Time.deltaTime + countRemainder;
			int wholeStep = (int)exactStep;
			countRemainder = exactStep - wholeStep;
			int countStep = Mathf.Min(delayedScore - animatedScore, wholeStep);
			animatedScore += countStep;
			scoreUI.text = animatedScore + string.Empty;
			setProgressBar(animatedScore);

			consequtiveCountTime += Time.deltaTime;
			// A loop, so a long frame still applies every 1.25 s step it covered.
			while (consequtiveCountTime >= COUNT_SPEED_STEP) 
			{
				consequtiveCountTime -= COUNT_SPEED_STEP;
				currentCountFactor *= COUNT_FACTOR;
			}
		}
		else if (consequtiveCountTime > 0f)
		{
			// Caught up: the speed-up, the carried fraction and the timer reset for the next
			// count.
			consequtiveCountTime = 0f;
			currentCountFactor = 1f;
			countRemainder = 0f;
		}

		//NOTE: Always since Lerp will stop softly.
		Color targetProgressColor = originalProgressColor;
		if (progressComplete) 
		{
			targetProgressColor = completedProgressColor;
		}
		// Moves a quarter of the remaining distance toward the target color each frame, so the
		// change eases out and stops writing once equal.
		Color lerpedProgressColor = Color.Lerp(progressBar.color, targetProgressColor, SHAKE_DAMPING_RATIO);
		if (progressBar.color != lerpedProgressColor) 
		{
			progressBar.color = lerpedProgressColor;
		}

		Vector3 newPos = scoreHandle.localPosition;
		// Each axis is a damped spring pulled toward originalPosition; scoreCallback's velocity
		// kick sets it swinging.
		WelleniaMath.calcDampedSimpleHarmonicMotion(ref newPos.x, ref shakeVelocity.x, originalPosition.x, Time.deltaTime, SHAKE_ANGULAR_FREQUENCY, SHAKE_DAMPING_RATIO);
		WelleniaMath.calcDampedSimpleHarmonicMotion(ref newPos.y, ref shakeVelocity.y, originalPosition.y, Time.deltaTime, SHAKE_ANGULAR_FREQUENCY, SHAKE_DAMPING_RATIO);

		if ((newPos - lastPosSet).sqrMagnitude >= POS_SET_THRESHOLD_SQR) //NOTE: Avoid spamming UpdateAnchor calls. This is mild, but should help here/on device etc.
		{
			scoreHandle.localPosition = newPos;
			lastPosSet = newPos;
		}

		//NOTE: Blink threshold
		if (blinkT >= 0f) 
		{
			// The flash hides 0.1 s after scoreCallback shows it.
			blinkT += Time.deltaTime;
			if (blinkT >= BLINK_DURATION) 
			{
				blinkT = -1;
				NGUITools.SetActive(blinkHandle, false);
			}
		}
	}

	public void SetScore(int newScore, int delta, Color matchColor, bool forceUpdate = false)
	{
		// Zero or forced scores apply at once with no count; any other score reaches delayedScore
		// only through the notifier's scoreCallback, using delta rather than newScore.
		if (newScore == 0 || forceUpdate) 
		{
			delayedScore = newScore;
			scoreUI.text = newScore + string.Empty;
			animatedScore = newScore;
			setProgressBar(newScore);
		}
		if (newScore != 0 && delta != 0 && scoreNotice) 
		{
			scoreNotice.setNotice(delta, matchColor, scoreCallback);
		}
	}
	public void scoreCallback(int amount, Vector3 direction, bool showBlink)
	{
		delayedScore += amount;
		int diff = delayedScore - animatedScore;
		// Count time grows with the gap from 1 s up to 2.5 s at 6500 or more: a gap of 650 gives
		// 1.15, so countBy is 565 points per second.
		float minMaxInterp = Mathf.Lerp(1f, MAX_COUNT_TIME, (float)(diff /(float)maxScore));
		countBy = (int)(diff / minMaxInterp);
		// "Shake" test.
		shakeVelocity = direction * SHAKE_STRENGTH;
		if (showBlink) 
		{
			// Rotation is reset first so random turns don't accumulate across blinks.
			blinkHandle.transform.rotation = originalBlinkAngle;
			blinkHandle.transform.RotateAround(Vector3.forward, UnityEngine.Random.Range(-BLINK_ANGLE_RANGE, BLINK_ANGLE_RANGE));
			NGUITools.SetActive(blinkHandle.gameObject, true);
			blinkT = 0f;
		}
	}

	private void setProgressBar(int val)
	{
		// Bar width is the background's x scale times the fraction of parScore3, and the bar is
		// hidden at zero progress.
		if (parScore > 0) {
			float interp = getProgressInterp(val, parScore3);
			NGUITools.SetActive(progressBar.gameObject, interp > 0f);
			if (interp > 0f) {
				Vector3 scale = progressBackground.transform.localScale;
				scale.x *= interp;
				progressBar.transform.localScale = scale;
			}
		}

		// Stars are only ever marked complete here; setParScores is where they are reset.
		if (val >= parScore3)
		{
			starMarkerSprite3.spriteName = starCompletedName;
		}
		if (val >= parScore2)
		{
			starMarkerSprite2.spriteName = starCompletedName;
		}
		if (val >= parScore) 
		{
			starMarkerSprite1.spriteName = starCompletedName;
		}

		progressComplete = val >= parScore3;
	}

	private float getProgressInterp(int val, int max)
	{
		return Mathf.Clamp(val / (max * 1f), 0f, 1f);
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// True while the shown score still lags the real total.
	/// </summary>
	public bool isCounting()
	{
		return animatedScore != delayedScore;
	}
    #endregion

	#region JSON
	public override Dictionary<string, string> WriteAttributesToDictionary()
	{
		Dictionary<string, string> entries = base.WriteAttributesToDictionary();
		UIAnchor anchor = transform.GetComponent<UIAnchor>();
		if (anchor != null)
		{
			// Dictionary.Add throws if the base dictionary already holds either key.
			entries.Add("anchorRelativeOffset", StringUtils.formatVector3((Vector3)anchor.relativeOffset));
		}
		entries.Add("showNewScoreNotice", this.shouldShowNewScoreNotice ? "1" : "0");

		return entries;
	}
	
	public override void ReadAttributesFromDictionary(Dictionary<string, string> attributes)
	{
		base.ReadAttributesFromDictionary(attributes);
		if (attributes.ContainsKey("anchorRelativeOffset"))
		{
			UIAnchor anchor = transform.GetComponent<UIAnchor>();
			if (anchor != null)
			{
				// Stored as a Vector3 string; only x and y reach the Vector2 offset.
				anchor.relativeOffset = (Vector2)StringUtils.stringToVector3(attributes["anchorRelativeOffset"]);
			}
		}
		if (attributes.ContainsKey("showNewScoreNotice"))
		{
			// Any value other than "0" turns the notice on.
			this.shouldShowNewScoreNotice = attributes["showNewScoreNotice"] == "0" ? false : true;
		}
	}
	#endregion
}
