/*
 * Runs the clear-stack powerup as a short cutscene. It swaps to its own camera, fires a projectile
 * at every piece in the player's match stack, then flies the camera back and hands control to the
 * game. applyPowerup sets up the cameras and counts the stack. fireFirstBunny, an animation
 * callback, fires at the top piece and starts the camera follow in Update; when the follow ends,
 * the rest are fired. Each projectile reports through bunnyComplete, and when the count reaches
 * zero Update returns the camera and calls powerupFinished.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class OD_ClearStack : OnDemandPowerup
{
	private const float FOLLOW_DURATION = 1.25f;
	private const float RETURN_GAME_DURATION = 1f;
	private const float DELAY_DURATION = 0.33f;

	public GameObject animationObject;
	public GameObject mainHandle;
	public SubAnimator subAnimator;
	public Camera powerupCamera;
	public Transform originalTarget;
	public Transform goalTarget;
	public Transform goalParent;
	public AnimationCurve followPositionCurve;
	public AnimationCurve followRotationCurve;
	public AnimationCurve returnToGameRotationCurve;
	public GameObject projectilePrefab;
	public Transform bunnyLaunchTransform;
	public Transform projectileParent;

	public string defaultAnim = "";
	public string enterAnim = "";
	public string fireAnim = "";
	public string endAnim = "";

	private MatchStack matchStack;
	/// <summary>
	/// The follow and return phases are idle while their timers are negative; Update runs at most
	/// one of them per frame, checking the follow first.
	/// </summary>
	private float followT = -1f;
	private float returnGameT = -1f;
	private GameManager gameManager;
	private Camera gameCamera;
	private Vector3 returnToGameStartHandle = Vector3.forward;
	private Vector3 returnToGameEndHandle = Vector3.down;
	private List<CannonBunnyLite> projectilesLite = new List<CannonBunnyLite>();
	/// <summary>
	/// Number of projectile completions still awaited; it is set to the stack size when the powerup
	/// is applied.
	/// </summary>
	private float queuedCallbacks = -1f;

	protected override void Awake() {
		onDemandPowerupType = OnDemandPowerupTypes.Type.ClearStack;
	}

	private void Start()
	{
		subAnimator.setDefaultIdle(defaultAnim);
		mainHandle.SetActive(false);
		// applyPowerup reads gameManager, so Start must have run before the powerup is applied.
		gameManager = FindObjectOfType(typeof(GameManager)) as GameManager;
		
		// The targets serve only as pose markers; their transforms are still read while hidden.
		originalTarget.gameObject.SetActive(false);
		goalTarget.gameObject.SetActive(false);
		
		soundTypeSupported[0] = true;
	}

	/// <summary>
	/// Refuses while a match is pending, while the player is moving, or when the stack is empty.
	/// </summary>
	public override bool canApplyPowerup(Grid grid, Player player)
	{
		//Don't do it if a Match is pending
		if (player.matchStack.isMatchPending())
		{
			return false;
		}
		else if (player.isMoving())
		{
			return false;
		}
		else if (player.matchStack.getStackCount() <= 0)
		{
			return false;
		}
		
		return true;
	}

	public override bool applyPowerup(Grid grid, Player player)
	{
		base.applyPowerup(grid, player);

		// Cached for the animation callbacks, which read the stack later.
		matchStack = player.GetComponentInChildren<MatchStack>();

		gameCamera = gameManager.getGameCamera(0);
		gameCamera.enabled = false;
		powerupCamera.enabled = true;

		mainHandle.SetActive(true);
		subAnimator.play(enterAnim, false, true);
		
		player.faceDirection(0, -1);

		//Set the camera position to the original target and start moving
		powerupCamera.transform.position = originalTarget.position;
		powerupCamera.transform.rotation = originalTarget.rotation;
		goalParent.position = player.transform.position;

		// One completion is expected per stack entry, including entries whose piece is missing.
		queuedCallbacks = matchStack.getStackCount();

		return false;
	}
	
	void Update()
	{
		if (followT >= 0f)
		{
			followT += Time.deltaTime;
			float interp = followT/FOLLOW_DURATION;
			
			float positionInterp = followPositionCurve.Evaluate(interp);
			float rotationInterp = followRotationCurve.Evaluate(interp);
			
			Vector3 newPos = Vector3.Lerp(originalTarget.position, goalTarget.position, positionInterp);
			Quaternion newRotation = Quaternion.Lerp(originalTarget.rotation, goalTarget.rotation, rotationInterp);
			
			powerupCamera.transform.position = newPos;
			powerupCamera.transform.rotation = newRotation;
			
			if (interp >= 1f)
			{
				followT = -1f;
				// The top piece was fired before the follow began; the rest launch once the camera
				// arrives.
				fireRemainingBunnies();
			}
		}
		else if (returnGameT >= 0f)
		{
			returnGameT += Time.deltaTime;
			float interp = returnGameT/RETURN_GAME_DURATION;
			
			float rotationInterp = returnToGameRotationCurve.Evaluate(interp);
			
			// Position uses a plain linear blend while rotation follows the curve; the end pose is
			// the disabled game camera's.
			Vector3 newPos = Vector3.Lerp(goalTarget.position, gameCamera.transform.position, interp);
			Quaternion newRotation = Quaternion.Lerp(goalTarget.rotation, gameCamera.transform.rotation, rotationInterp);
			
			powerupCamera.transform.position = newPos;
			powerupCamera.transform.rotation = newRotation;
			
			if (interp >= 1f)
			{
				returnGameT = -1f;
				powerupFinished();
			}
		}
	}

	#region Call backs from animations

	public void fireFirstBunny()
	{
		subAnimator.play(fireAnim, false, true);

		// The top of the stack is index count-1. A missing piece is counted as complete straight
		// away, so the total still reaches zero.
		Matchable matchable = matchStack.getMatchableAt(matchStack.getStackCount()-1);
		if (matchable)
		{
			makeBunny(bunnyLaunchTransform.position, matchable, 0f);
		}
		else
		{
			bunnyComplete();
		}

		// Example: with a one-entry stack whose piece is missing, bunnyComplete has already armed
		// the return. The follow still runs first because Update checks it before the return
		// phase, and fireRemainingBunnies then has nothing to fire.
		followT = 0f;
	}

	private void fireRemainingBunnies()
	{
		// Fires from the second-highest entry downward with a stagger: with four entries, indices
		// 2, 1 and 0 get delays of 0, 0.33 and 0.66 seconds.
		int lastPlace = matchStack.getStackCount()-2;
		for (int i = lastPlace; i >= 0; i--)
		{
			Matchable matchable = matchStack.getMatchableAt(i);

			if (matchable)
			{
				Vector3 position = matchable.cachedTransform.position;
				// Each of these projectiles starts 30 units to the left of its target piece.
				position += Vector3.left*30f;

				float delay = (lastPlace-i)*DELAY_DURATION;
				makeBunny(position, matchable, delay);
			}
			else
			{
				bunnyComplete();
			}
		}
	}

	private void makeBunny(Vector3 fromPosition, Matchable toMatch, float delay)
	{
		GameObject newBunny = (GameObject)GameObject.Instantiate(projectilePrefab);
		CannonBunnyLite cannonBunny = newBunny.GetComponent<CannonBunnyLite>();
		
		newBunny.transform.parent = projectileParent;
		
		// bunnyComplete is handed over as the projectile's completion callback.
		cannonBunny.setTarget(matchStack, fromPosition, toMatch, delay, gameCamera, bunnyComplete);
		projectilesLite.Add(cannonBunny);
	}

	public void bunnyComplete()
	{
		// Arms the return phase once all expected completions have arrived; the two handle points
		// feed only the gizmo curve.
		queuedCallbacks -= 1;
		if (queuedCallbacks <= 0f)
		{
			returnGameT = 0f;
			returnToGameStartHandle = goalTarget.position + Vector3.back*10f;
			returnToGameEndHandle = gameCamera.transform.position + Vector3.down;
		}
	}
	#endregion

	public override void powerupFinished()
	{
		base.powerupFinished();

		// Restores the game camera that applyPowerup disabled.
		mainHandle.SetActive(false);
		gameCamera.enabled = true;
		powerupCamera.enabled = false;
		
		gameManager.disableOnDemandPowerup();
	}

	public override bool allowControls()
	{
		// This powerup always reports controls as not allowed.
		return false;
	}

	void OnDrawGizmos()
	{
		if (gameCamera)
		{
			// Draws the return path as a Bezier from goalTarget to the game camera, with ten
			// segments.
			WelleniaUtils.drawBezierGizmos(goalTarget.position, returnToGameStartHandle, gameCamera.transform.position, returnToGameEndHandle, 10);
		}
	}
}
