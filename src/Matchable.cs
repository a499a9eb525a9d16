/*
 * Drives the match-and-clear life cycle of a grid piece as a small state machine over
 * MatchAnimations. match() starts a blink phase and clear() jumps straight to the spin phase.
 * externalUpdate, called by the owner each frame, advances the timer and steps to the next enum
 * value when each phase's duration runs out. Entering Spin, by either route, raises requestClear,
 * which freezes the animation until the owner calls clearGranted(). After that, Spin and Shrink
 * play and the piece ends at Done. Subclasses supply the blink tint through setBlinkColor.
 */
using UnityEngine;

public class Matchable : World3DMember
{

	protected const float BLINK_SPEED 			= 4f;
	protected const float BLINK_FAST_SPEED 		= 9f;
	/// <summary>
	/// Degrees per second passed to Transform.Rotate; 1260 is three and a half turns a second, and
	/// the sign sets the direction.
	/// </summary>
	protected const float SPINS_PER_SECOND 		= -1260f;

	/// <summary>
	/// Order matters: state checks compare enum values with &lt; and &gt;=, and externalUpdate
	/// advances a state by adding one.
	/// </summary>
	protected enum MatchAnimations {None, Blink, BlinkFast, Spin, Shrink, Done, SIZE};
	protected const MatchAnimations MATCH_START 	= MatchAnimations.Blink;
	protected const MatchAnimations CLEAR_START 	= MatchAnimations.Spin;
	protected const MatchAnimations REMOVE_START 	= MatchAnimations.Done;
	/// <summary>
	/// -1 marks a wild piece that matches any index.
	/// </summary>
	protected int matchIndex = -1;

	protected MatchAnimations matchAnimation;
	protected float animationTimer = -1f;
	protected bool immediate;
	/// <summary>
	/// Indexed by MatchAnimations value: None, Blink, BlinkFast, Spin, Shrink. Done has no entry,
	/// because the timer stops before that index could be read.
	/// </summary>
	protected float[] matchAnimationDurations = {-1f, 1.25f, 0.5f, 0.3f, 0.175f};
	protected Color blinkColor 					= Color.white;
	protected Color blinkColor0 				= new Color(0.5f, 0.5f, 0.5f, 1f);
	protected Color blinkColor1 				= new Color(0.2f, 0.2f, 0.2f, 1f);
	protected Color blinkWhiteColor1 			= new Color(0.95f, 0.95f, 0.95f, 1f);
	protected Vector3 spinAxis 					= Vector3.up;
	protected Vector3 normalScale				= Vector3.one;
	protected Vector3 shrinkScale 				= Vector3.zero;
	protected Transform removeParent;

	protected ParticleGroupPrime spinParticles;

	protected bool requestClear;
	
	protected IGridValue owner;
	protected bool scaleSet;
	public Transform cachedTransform;

	public void init() 
	{
		// Captures the authored scale only once, so a pooled piece reinitialised after shrinking
		// to zero gets its original scale back rather than zero.
		if (!scaleSet)
		{
			scaleSet = true;
			normalScale = transform.localScale;
		}

		cachedTransform = transform;
		animationTimer = -1f;
		matchAnimation = MatchAnimations.None;
		transform.localScale = normalScale;
	}

	public bool canMatch(Matchable other)
	{
		// An immediate piece never matches, not even against a wild piece.
		if (isImmediate() || other.isImmediate())
		{
			return false;
		}
		return (matchIndex == other.getMatchIndex() || isWild() || other.isWild());
	}

	public virtual void setOwner(IGridValue newOwner) {
		owner = newOwner;
	}

	#region Matching
	/// <summary>
	/// Only None, Blink or BlinkFast restart the blink, and an already blinking piece has its timer
	/// reset; a spinning or shrinking piece ignores further matches.
	/// </summary>
	public void match() {
		//START MATCH ANIMATION
		if (matchAnimation < CLEAR_START) {
			animationTimer = 0f;
			matchAnimation = MatchAnimations.Blink;
		}
	}

	public virtual void clear() {
		//START REMOVE ANIMATION
		if (matchAnimation < CLEAR_START) {
			animationTimer = 0f;
			matchAnimation = MatchAnimations.Spin;
			// Spin stays frozen until the owner calls clearGranted().
			requestClear = true;
		}
	}

	public bool isWild() {
		return (matchIndex == -1);
	}

	public bool isImmediate() {
		return immediate;
	}
	
	public void setMatchIndex(int index)
	{
		matchIndex = index;
	}

	public int getMatchIndex() {
		return matchIndex;
	}
	#endregion
	
	#region Update
	public virtual void externalUpdate(float deltaTime)
	{
		//Go through any Matchable animations
		if (animationTimer >= 0f && !requestClear)
		{
			// A negative timer means idle, and a pending clear request pauses everything,
			// including the timer.
			animationTimer += deltaTime;
			
			float duration = matchAnimationDurations[(int)matchAnimation];
			float interp = animationTimer/duration;

			float blinkInterp = 0f;
			bool whiteBlink = false;
			switch (matchAnimation)
			{
			case MatchAnimations.Blink:
				blinkInterp = calculateBlinkInterp(animationTimer, BLINK_SPEED, out whiteBlink);
				break;
			case MatchAnimations.BlinkFast:
				blinkInterp = calculateBlinkInterp(animationTimer, BLINK_FAST_SPEED, out whiteBlink);
				// The fast blink drops the white lead-in and always tints toward blinkColor1.
				whiteBlink = false;
				break;
			case MatchAnimations.Spin:
				transform.Rotate(spinAxis*SPINS_PER_SECOND*deltaTime);
				if (spinParticles)
				{
					spinParticles.setPosition(cachedTransform.position);
				}
				break;
			case MatchAnimations.Shrink:
				transform.Rotate(spinAxis*SPINS_PER_SECOND*deltaTime);
				transform.localScale = Vector3.Lerp(normalScale, shrinkScale, interp);
				break;
			default:
				break;
			}
			
			if (whiteBlink)
			{
				blinkColor = Color.Lerp(blinkColor0, blinkWhiteColor1, blinkInterp);
			}
			else 
			{
				blinkColor = Color.Lerp(blinkColor0, blinkColor1, blinkInterp);
			}
			setBlinkColor(blinkColor);
			
			if (interp >= 1f)
			{
				animationTimer = 0f;
				
				// Steps to the next state; for example, BlinkFast becomes Spin, which raises
				// requestClear and halts updates until granted.
				matchAnimation = matchAnimation+1;
				if (matchAnimation >= MatchAnimations.Done)
				{
					// Reaching Done stops the animation, and the particles are parked 100 units
					// below the origin.
					animationTimer = -1f;

					if (spinParticles)
					{
						spinParticles.setPosition(Vector3.down*100f);
					}
				}
				else if (matchAnimation == MatchAnimations.Spin)
				{
					requestClear = true;
				}
			}
		}
	}

	public virtual void endMatch()
	{
		if (spinParticles)
		{
			spinParticles.stop();
		}
		// Passing null only drops the reference; no particles are started.
		setSpinParticles(null);
	}

	protected virtual void setBlinkColor(Color color)
	{
	}

	public virtual Vector3 getSize()
	{
		return Vector3.one;
	}

	/// <summary>
	/// Returns sin(time*speed*pi). For the first 1/speed seconds it reports a white blink, and for
	/// the first half of that the angle is held at pi/2, so the value stays 1 and then falls to 0.
	/// With speed 4, white holds for 0.125 s and has faded by 0.25 s. After that the sine swings
	/// between -1 and 1, and Color.Lerp clamps the negative half to blinkColor0.
	/// </summary>
	protected float calculateBlinkInterp(float time, float speed, out bool whiteBlink)
	{
		float x = time*speed*Mathf.PI;
		whiteBlink = false;

		if (x < Mathf.PI)
		{
			whiteBlink = true;
			x = Mathf.Max(x, Mathf.PI*0.5f);
		}
		return Mathf.Sin(x);
	}
	#endregion

	#region External calls

	public bool requestingClear()
	{
		return requestClear;
	}
	
	public void clearGranted()
	{
		requestClear = false;
	}

	public void setSpinParticles(ParticleGroupPrime ps)
	{
		spinParticles = ps;

		if (spinParticles)
		{
			spinParticles.play(-1, -1);
		}
	}

	public bool isMatched() 
	{
		// Matched covers blinking and every later state, so cleared and removed pieces also count
		// as matched.
		return (matchAnimation >= MatchAnimations.Blink);
	}

	public bool isCleared()
	{
		return (matchAnimation >= CLEAR_START);
	}

	public bool isRemoved()
	{
		return (matchAnimation >= REMOVE_START);
	}

	public float getAnimationTimer()
	{
		return animationTimer;
	}

	/// <summary>
	/// Copies only the timer, not the animation state.
	/// </summary>
	public void copyAnimationTimeFrom(Matchable other)
	{
		animationTimer = other.getAnimationTimer();
	}

	#endregion

	#region From World3DMember

	public override void onPrefabsLoaded() 
	{
	}

	#endregion

	#region Set

	public void setImmediate(bool val)
	{
		immediate = val;
	}

	#endregion
}
