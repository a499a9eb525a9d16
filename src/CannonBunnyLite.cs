/*
 * Flies a creature from a start point to a target matchable, along a straight path whose height
 * follows an animation curve. setTarget arms the flight. Update advances it, posts sound events
 * once any delay has passed, and plays a random eat animation three quarters of the way. It
 * attaches the matchable when close enough, or clears it on arrival otherwise. The object then
 * drifts at its last velocity until it is past the camera's right edge. There it runs the
 * callback, returns any carried matchable to its parent and clears it, and deactivates itself.
 */
using System;
using UnityEngine;

public class CannonBunnyLite : MonoBehaviour
{
	enum GagType
	{
		Eat,
		Grab,
		SIZE
	}

	Transform toTransform;
	public AnimationCurve heightCurve;
	public string startAnim = string.Empty;
	public SubAnimator subAnimator;
	public string[] eatAnims;

	const float ANIM_DURATION = 1.5f;

	/// <summary>
	/// animT is -1 while idle; it starts at 0 and counts seconds, delay included.
	/// </summary>
	float animT = -1;
	Vector3 fromPosition = Vector3.zero;
	Vector3 lastPosition = Vector3.zero;
	float delay;
	GagType gagType = GagType.Eat;
	Transform matchableParent;
	bool finished;
	bool eaten;
	bool fired;
	MatchStack matchStack;
	Matchable matchableToClear;
	Camera gameCamera;
	Vector3 lastVector = Vector3.one;
	FireCannonCallback completeCallback;

	void Update()
	{
		if (animT >= 0)
		{
			// This is used by what we are eating
			lastPosition = transform.position;

			animT += Time.deltaTime;

			// Subtracting delay keeps normalized negative during the delay, and Vector3.Lerp and
			// Mathf.Lerp clamp to 0..1, so the object holds at fromPosition. With delay 0.5, animT
			// 1.25 gives 0.5.
			float normalized = ((animT - delay) / ANIM_DURATION);
			Vector3 position = Vector3.Lerp(fromPosition, toTransform.position, normalized);
			float verticalLerp = heightCurve.Evaluate(normalized);
			position.y = Mathf.Lerp(fromPosition.y, toTransform.position.y, verticalLerp);
			transform.position = position;

			if (normalized > 0 && !fired)
			{
				fired = true;

				Fabric.EventManager eventManager = Fabric.EventManager.Instance;
				if (eventManager)
				{
					// A zero delay posts the first-emote event; any other delay posts the regular
					// emote event.
					if (delay == 0f)
					{
						eventManager.PostEvent("PowerUps/OD_ClearStack/FirstEmote");
					}
					else
					{
						eventManager.PostEvent("PowerUps/OD_ClearStack/Emotes");
					}
					eventManager.PostEvent("PowerUps/OD_ClearStack/Fire");
				}
			}

			if (normalized >= 0.75f && !eaten)
			{
				eaten = true;
				int randomEat = UnityEngine.Random.Range(0, eatAnims.Length);
				subAnimator.play(eatAnims[randomEat], false, true);
			}

			// matchableParent doubles as the not-yet-grabbed flag; setTarget resets it to null.
			if (gagType == GagType.Grab && matchableParent == null)
			{
				Vector3 vectorToTarget = transform.position - matchableToClear.cachedTransform.position;
				Vector3 matchableSize = matchableToClear.getSize();
				matchableSize.z = 0;
				// Grabs once the squared distance is below three quarters of the squared x-y size,
				// that is, within about 0.87 of that size's length.
				if (vectorToTarget.sqrMagnitude < matchableSize.sqrMagnitude * 0.75f)
				{
					animT = -1;
					finished = true;
					// After a grab, the drift velocity is the flight's average: total displacement
					// over ANIM_DURATION.
					lastVector = (toTransform.position - fromPosition) / ANIM_DURATION;

					matchStack.removeMatchableVisuals(matchableToClear);
					matchableParent = matchableToClear.cachedTransform.parent;
					matchableToClear.cachedTransform.parent = transform;
				}
			}

			if (normalized >= 1)
			{
				animT = -1;
				finished = true;
				// lastPosition was read before this frame's move, so this is the velocity of the
				// final step.
				lastVector = (transform.position - lastPosition) / Time.deltaTime;

				if (gagType == GagType.Eat)
				{
					transform.localScale *= ANIM_DURATION;
				}
				if (matchableParent == null)
				{
					matchStack.clearMatchable(matchableToClear);
				}
			}
		}
		else if (finished)
		{
			transform.position += lastVector * Time.deltaTime;

			Vector2 cameraPosition = gameCamera.WorldToViewportPoint(transform.position);
			// Viewport x above 1.2 means a fifth of the view width past the right edge.
			if (cameraPosition.x > 1.2f)
			{
				completeCallback();
				if (matchableParent != null)
				{
					matchableToClear.cachedTransform.parent = matchableParent;
					matchStack.clearMatchable(matchableToClear);
				}
				gameObject.SetActive(false);
			}
		}
	}

	public void setTarget(MatchStack matchStack, Vector3 fromPosition, Matchable toMatch, float delay, Camera gameCamera, FireCannonCallback callback)
	{
		this.fromPosition = fromPosition;
		toTransform = toMatch.cachedTransform;
		this.matchStack = matchStack;
		this.gameCamera = gameCamera;
		this.delay = delay;
		
		completeCallback = callback;
		
		matchableToClear = toMatch;
		// Faces the target once at launch; nothing here rotates it during the flight.
		transform.LookAt(toTransform.position);
		gagType = GagType.Grab;
		matchableParent = null;

		animT = 0;
		subAnimator.play(startAnim, true, true);
	}
}
