/*
 * Drives one win-screen board: it slides the board in or out along hiddenOffset, then either flies
 * the star icon to a target or pauses when no star was won. Each coroutine ends by sending the
 * given callback name to the caller, so the caller can run boards one after another. The shown
 * position is read on the first slide, so that slide must start while the board sits at its shown
 * place.
 */
using UnityEngine;
using System.Collections;

// One task board of the win screen with its star.
public class Star : MonoBehaviour
{
	public bool GetStar = false;
	public GameObject targetFlyTo;
	public AnimationCurve flyCurve;
	public ParticleSystem particle;
	public SpringWidget targetFlyToWidget;

	// The board slides between its place in the view and that place plus hiddenOffset.
	public Transform board;
	public Vector3 hiddenOffset = new Vector3(-1000f, 0f, 0f);
	public Transform starIcon;
	public float flyDuration = 0.6f;
	// How long a board without a star stays before the next one.
	public float noStarPause = 0.3f;

	private Vector3 shownPosition;
	private bool positionKnown = false;

	public void SlideInStarBoard(AnimationCurve curve, MonoBehaviour caller, string callback)
	{
		StartCoroutine(_slide(curve, true, caller, callback));
	}

	public void SlideOutStarBoard(AnimationCurve curve, MonoBehaviour caller, string callback)
	{
		StartCoroutine(_slide(curve, false, caller, callback));
	}

	public void PlayStarAnimation(MonoBehaviour caller, string callback)
	{
		StartCoroutine(_fly(caller, callback));
	}

	private Transform _board()
	{
		Transform t = board ? board : transform;
		// Cached once, so later slides are measured from this first position and not from wherever
		// the board is.
		if (!positionKnown)
		{
			shownPosition = t.localPosition;
			positionKnown = true;
		}
		return t;
	}

	private IEnumerator _slide(AnimationCurve curve, bool slideIn, MonoBehaviour caller, string callback)
	{
		Transform t = _board();
		// The slide lasts until the curve's last key time; a null or empty curve gives 0, so the
		// loop is skipped and the board snaps to its end place.
		float duration = _duration(curve);
		float time = 0f;
		while (time < duration)
		{
			// The curve is read at elapsed seconds and clamped, so overshoot never passes either
			// end; a value of 0.5 with the default offset puts the board at shown plus (-500, 0,
			// 0) in both directions.
			float amount = Mathf.Clamp01(curve.Evaluate(time));
			// In: from hidden to shown; out: from shown to hidden.
			t.localPosition = shownPosition + hiddenOffset * (slideIn ? 1f - amount : amount);
			yield return null;
			time += Time.deltaTime;
		}
		// Sets the exact end place, since the loop stops on whichever frame passes the duration.
		t.localPosition = shownPosition + (slideIn ? Vector3.zero : hiddenOffset);
		caller.SendMessage(callback, SendMessageOptions.DontRequireReceiver);
	}

	private IEnumerator _fly(MonoBehaviour caller, string callback)
	{
		if (GetStar && starIcon && targetFlyTo)
		{
			Vector3 start = starIcon.position;
			float time = 0f;
			while (time < flyDuration)
			{
				// Normalized time from 0 to 1; flyCurve remaps it only when it has keys.
				float t = time / flyDuration;
				if (flyCurve != null && flyCurve.length > 0)
				{
					t = flyCurve.Evaluate(t);
				}
				// The target's position is read each frame, so a target that moves is still
				// reached.
				starIcon.position = Vector3.Lerp(start, targetFlyTo.transform.position, t);
				yield return null;
				time += Time.deltaTime;
			}
			starIcon.position = targetFlyTo.transform.position;
			if (particle)
			{
				particle.transform.position = starIcon.position;
				particle.Play();
			}
			if (targetFlyToWidget)
			{
				// The force is the icon's whole flight, from its start to where it landed.
				targetFlyToWidget.ApplyForce(starIcon.position - start);
			}
		}
		else
		{
			// A board without a star still calls back, after this pause, so the chain of boards
			// goes on.
			yield return new WaitForSeconds(noStarPause);
		}
		caller.SendMessage(callback, SendMessageOptions.DontRequireReceiver);
	}

	private float _duration(AnimationCurve curve)
	{
		if (curve == null || curve.length == 0)
		{
			return 0f;
		}
		return curve.keys[curve.length - 1].time;
	}
}
