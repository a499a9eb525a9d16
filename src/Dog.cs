/*
 * Grid character that sleeps on the board, flipping its pose on a timer and snoring at a volume
 * set by the player's distance, and after inGrid turns into a boss that tracks the player's column
 * and charges down the rows. externalUpdate picks a branch by comparing the state's enum value
 * with WarmUp, so the order of DogStates decides which states count as boss states.
 * _bossBattleUpdate makes choices only between moves, while onLand handles leaving the bottom,
 * re-entering above the board and the hard stop. onMove sets the animation and duration for each
 * step. Reaching the player loses the round. Awake captures the transform, onPrefabsLoaded finds
 * the player and registers matchCallback, and init restores the captured transform for each round.
 */
using UnityEngine;

public class Dog : GridCharacter
{
	/// <summary>
	/// Declaration order matters: states are compared as integers, everything before WarmUp runs
	/// the sleeping logic, and matchCallback uses the order of the first two.
	/// </summary>
	private enum DogStates
	{
		Sleeping,
		SleepingOnBack,
		Barking,
		
		// Start of boss only states
		WarmUp,
		Searching,
		Revving,
		Running,
		Looping,
		HardStop,
		Recovery,
		Finished,
		
		SIZE
	}
	
	/// <summary>
	/// Used twice: as the wait after inGrid before Searching, and as the time revTimer must pass
	/// before Revving.
	/// </summary>
	private const float REV_DURATION = 3.0f;
	private const DogStates BOSS_START_STATE = DogStates.WarmUp;
	
	private Player player 	= null;
	private float revTimer 	= 0.0f;
	
	private bool flippable 			= true;
	/// <summary>
	/// Seconds between sleeping pose flips; playIntro turns flipping off for good.
	/// </summary>
	private float flipFrequency 	= 15.0f;
	private float timeSinceFlip 	= 0.0f;
	
	public string[] sleepingFrontToBack;
	public string[] sleepingBackToFront;
	
	public string[] matchAnimations;
	public string[] matchOnBackAnimations;
	
	public Transform particlePosition;
	private ParticleGroupPrime sleepParticlesGroup;

	public Transform lookAtMeTransform;
	public ConstrainedLook[] lookScriptsNeck;

	public string bossIdle = string.Empty;
	public string[] sideStepAnimations;
	public string[] rollLeftAnimations;
	public string[] rollRightAnimations;
	public string[] runningAnimations;
	public string[] hardStopAnimations;
	
	public string[] winAnimations;
	
	private float sideStepDuration 	= 0.30f;
	private float sideStepDelay 	= 0.175f;
	
	private float rollDuration = 0.20f;
	private float rollDelay = 0.1f;
	
	private float runningDuration = 0.1333f;
	
	private float hardStopDuration 	= 0.65f;

	private float loopDuration 		= 1.50f;
	
	private float tiredDuration 	= 0.75f;
	
	/// <summary>
	/// moveDuration multipliers applied each step: running speeds up, since 0.1333 becomes about
	/// 0.1266 and then 0.1203, while looping slows down by 1.15 per step.
	/// </summary>
	private float runFactor 		= 0.95f;
	private float tiredFactor 		= 1.15f;
	
	private float revSize 			= 1.25f;
	private float loopSize 			= 0.35f;
	
	/// <summary>
	/// Scale reached while looping; HardStop lerps from it back to 1.
	/// </summary>
	private float lastSize 			= 0.0f;
	private float warmUpStart       = -1.0f;
	
	private DogStates dogState;

	public Transform boneHandle;
	
	public Transform lunchboxTransform;
	public CharacterCallback copyLunchboxCallback;
	public CharacterCallback introBarkCallback;

	/// <summary>
	/// Captured once in Awake so init can put the dog back after a boss run.
	/// </summary>
	private Vector3 originalPosition 		= Vector3.zero;
	private Quaternion originalRotation 	= Quaternion.identity;
	private Vector3 originalScale 			= Vector3.one;
	private Quaternion originalLocalRotation = Quaternion.identity;
	
	private bool isOutro = false;

	private Fabric.EventManager FabricEventMgr;

	private float lastInterp = 0.0f;

	/// <summary>
	/// Volume is recomputed only when the player's cell changes from this one.
	/// </summary>
	private Vector2 lastRabbitCell = Vector2.zero;

	static private Notify notify = null;

	void Awake ()
	{
		if (notify == null)
		{
			// Static, so every Dog shares one Notify, created by the first Awake.
			notify = new Notify(this.GetType().Name);
		}

		this._awake();

		this.originalPosition = this.transform.position;
		this.originalRotation = this.transform.rotation;
		this.originalScale = this.transform.localScale;
		this.originalLocalRotation = modelHandle.localRotation;
	}

	public override void onPrefabsLoaded ()
	{
		base.onPrefabsLoaded ();
		
		// Takes the first Player in the scene and subscribes to its matches.
		player = FindObjectOfType(typeof(Player)) as Player;
		player.registerMatchCallback(matchCallback);
		
		forceThrough = true;

		this.FabricEventMgr = Fabric.EventManager.Instance;
	}

	public override void init ()
	{
		base.init ();
		
		restoreLookTarget();
		setLookWeight (0.0f);
		
		dogState = DogStates.Sleeping;
		
		this.transform.position = originalPosition;
		this.transform.rotation = originalRotation;
		this.transform.localScale = originalScale;
		modelHandle.localRotation = originalLocalRotation;
		
		flippable = true;
		isOutro = false;
		
		// Fetched and positioned only once and then kept across inits; stopSnore and
		// startSleepParticles depend on it.
		if (!sleepParticlesGroup)
		{
			sleepParticlesGroup = particlePool.getParticleGroupUsingName("SleepZGroup");
			sleepParticlesGroup.setPosition(particlePosition.position);
		}
	}
	
	public override void externalUpdate (float deltaTime)
	{
		base.externalUpdate (deltaTime);
		
		if ((int)dogState < (int)BOSS_START_STATE)
		{
			_normalUpdate(deltaTime);
		}
		else
		{
			_bossBattleUpdate(deltaTime);
		}
	}
	
	private void _normalUpdate (float deltaTime)
	{
		if(flippable) {
			timeSinceFlip += deltaTime;
		}
		
		// The timer resets every flipFrequency in any normal state, but the pose changes only in
		// the two sleeping states.
		if(timeSinceFlip >= flipFrequency) {
			timeSinceFlip = 0.0f;
			
			if(dogState == DogStates.Sleeping) {
				dogState = DogStates.SleepingOnBack;
				
				playRandomAnimationFrom(ref sleepingFrontToBack, false, true);
			}
			else if(dogState == DogStates.SleepingOnBack) {
				dogState = DogStates.Sleeping;
				
				playRandomAnimationFrom(ref sleepingBackToFront, false, true);
			}
		}
		if (this.sleepParticlesGroup != null && this.sleepParticlesGroup.isPlaying())
		{
			if (this.FabricEventMgr != null)
			{
				Vector2 rabbitCell = this.grid.getCellOf(this.player);

				// re-calculate/adjust volume if rabbit has moved
				if (this.lastRabbitCell != rabbitCell)
				{
					Vector2 dogCell = this.grid.getCellOf(this);

					// consider 'x' and 'y' coordinates of both rabbit and dog for distance
					// calculation
					float dist = (dogCell - rabbitCell).sqrMagnitude;

					// 16 distance considered 0 for volume setting
					float distMax = 16f;
					// dist is squared, so volume hits 0 at four cells in a straight line; dog at
					// (3,5) and rabbit at (1,4) give 5, and Lerp(1,0,5/16) gives 0.6875.
					float vol = Mathf.Lerp(1f, 0f, dist / distMax);

					this.FabricEventMgr.PostEvent("Dog/Snore", Fabric.EventAction.SetVolume, vol);

					this.lastInterp = vol;

					this.lastRabbitCell = rabbitCell;
				}

				// if not longer playing the snore event, start it
				if (!this.FabricEventMgr.IsEventActive("Dog/Snore", gameObject) && this.lastInterp > 0f)
				{
					// Only restarted while the last volume was above zero, so an out-of-range
					// player leaves it silent.
					this.FabricEventMgr.PostEvent("Dog/Snore", Fabric.EventAction.PlaySound, gameObject);
				}

			}
		}

	}
	
	private void _bossBattleUpdate (float deltaTime)
	{
		if (dogState == DogStates.Searching) {
			if (!pauseMovement) {
				// Accumulates only while searching and not paused, including the time spent
				// stepping sideways.
				revTimer += deltaTime;	
			}
		}
		else if(dogState == DogStates.HardStop) {
			if(subAnimator.getCurrentAnimationName() == "HardStop") {
				// The factor of 2 finishes the return to full size halfway through the animation;
				// at interp 0.25 the scale is midway between lastSize and 1.
				this.transform.localScale = Vector3.one * Mathf.Lerp(lastSize, 1.0f, 2.0f * subAnimator.getCurrentAnimationInterp());
			}
		}
		else if(dogState == DogStates.WarmUp) {
			// Uses level time since inGrid, not deltaTime, so the wait runs even without updates.
			if(Time.timeSinceLevelLoad - warmUpStart > REV_DURATION) {
				dogState = DogStates.Searching;
			}
		}
		
		// Choices are made only between moves, so each step lands and runs onLand before the next
		// is chosen.
		if(!isMoving()) {
			
			if(dogState != DogStates.Sleeping) {
				Vector2 dogPos = grid.getCellOf(this);
				
				switch(dogState) {
					case DogStates.Searching:
						Vector2 rabbitPos = grid.getCellOf(player);
						
						int xDiff = (int) (rabbitPos.x - dogPos.x);
						
						if(xDiff != 0) {
							// dir is the sign of xDiff: -3 gives -1, so the dog closes one column
							// per step.
							int dir = xDiff / Mathf.Abs(xDiff);
							
							moveRelative(dir, 0);
						}
						else {	//if we're clean and ready, rev up
							// Revving needs both the same column and more than REV_DURATION of
							// searching.
							if(revTimer > REV_DURATION) {
								revTimer = 0.0f;
								dogState = DogStates.Revving;
								subAnimator.play("RevvingUp", false, true);
							}
						}
						setLookWeight(0.8f);
						break;
					case DogStates.Revving:
						// Revving ends once the sub animator has left RevvingUp; scale meanwhile
						// tracks its progress from 1 to revSize.
						if(subAnimator.getCurrentAnimationName() != "RevvingUp") {
							dogState = DogStates.Running;
							playRandomAnimationFrom(ref runningAnimations, true, true);
							setMoveDuration(runningDuration);
						}
						
						float interp = subAnimator.getCurrentAnimationInterp();
						this.transform.localScale = Vector3.one * Mathf.Lerp(1.0f, revSize, interp);
						break;
					case DogStates.Running:
						moveRelative(0, -1);
						moveDuration *= runFactor;
						// With 8 rows and the dog on row 4 the scale is Lerp(1,1.25,0.5), which is
						// 1.125.
						this.transform.localScale = Vector3.one * Mathf.Lerp(1.0f, revSize, dogPos.y / grid.getRows());
						setLookWeight(1.0f);
						break;
					case DogStates.Looping:
						moveRelative(0, -1);
						
						//reduce jiggaliness...			
						if(dogPos.y > 0) {
							// Only rows above 0 are scaled. On row rows+4 the fraction is 0.8,
							// giving 0.48; on rows+1 it is 0.2, giving 0.87; rows below the top
							// clamp to 0 and give 1.
							lastSize = Mathf.Lerp(1.0f, loopSize, (dogPos.y - grid.getRows()) / 5.0f);
							this.transform.localScale = Vector3.one * lastSize;
							
							moveDuration *= tiredFactor;
						}
						setLookWeight(0.0f);
						break;
					case DogStates.HardStop:
						if(subAnimator.getCurrentAnimationName() != "HardStop") {
							dogState = DogStates.Recovery;
							subAnimator.play("Tired", false, true);
						}
						break;
					case DogStates.Recovery:
						if(subAnimator.getCurrentAnimationName() != "Tired") {
							dogState = DogStates.Searching;
						}
						break;
						
				}
			}
		}
		
	}
	
	public void inGrid() {
		dogState = DogStates.WarmUp;
		warmUpStart = Time.timeSinceLevelLoad;	
		subAnimator.setDefaultIdle(bossIdle);

		
		this.stopSnore();
	}
	
	/// <summary>
	/// Running turns to Looping on row 0. Looping continues off the bottom to row -5, then jumps
	/// rows+9 up to row rows+4, which is also the row that sets the tired duration. It steps down
	/// again and, landing on rows+1, takes one more step onto the top row as HardStop.
	/// </summary>
	protected override void onLand ()
	{
		base.onLand ();
		
		Vector2 boardPos = grid.getCellOf(this);
		
		if (dogState == DogStates.Running) {
			if(boardPos.y == 0) {
				dogState = DogStates.Looping;
			}
		}
		else if (dogState == DogStates.Looping) {
			if(boardPos.y == -5) {
				//reset to top...
				moveRelative(0, ((grid.getRows() + 10) - 1));
				setMoveDuration(loopDuration);
				
				this.transform.localScale = Vector3.one * loopSize;
			}
			else if(boardPos.y == grid.getRows() + 5 - 1) {
				setMoveDuration(tiredDuration);
			}
			else if(boardPos.y == grid.getRows() + 1) {
				moveRelative(0, -1);
				playRandomAnimationFrom(ref hardStopAnimations, false, true);
				setMoveDuration(hardStopDuration);
				dogState = DogStates.HardStop;
			}
		}
	}
	
	/// <summary>
	/// Sets the animation and duration for each step. Normal states walk in over one second, or run
	/// during the outro. A horizontal search step rolls while the player is at least a column away
	/// and sidesteps otherwise; a negative dirX picks rollRightAnimations. Other boss moves keep
	/// the duration set when the move was ordered.
	/// </summary>
	protected override void onMove (int dirX, int dirZ, IGridValue gridValue, LevelParser.GridTypes fromGridType, LevelParser.GridTypes toGridType, bool animationCalled)
	{
		if ((int)dogState < (int)BOSS_START_STATE)
		{
			if(!isOutro) {
				setMoveDuration(1.0f);
				subAnimator.play("IntroWalk", true, true);
			}
			else {
				setMoveDuration(runningDuration);
				subAnimator.play (runningAnimations[0], true, true);
			}
		}
		else if (dirX != 0 && dogState == DogStates.Searching) {
			Vector2 rabbitCell = this.grid.getCellOf(this.player);
			
			Vector2 dogCell = this.grid.getCellOf(this);

			if (Mathf.Abs((rabbitCell - dogCell).x) >= 1f)
			{
				string[] animList = rollLeftAnimations;
				if (dirX < 0) {
					animList = rollRightAnimations;
				}
				
				playRandomAnimationFrom(ref animList, false, true);
				setMoveDuration(rollDuration, rollDelay);
			}
			else {
				playRandomAnimationFrom(ref sideStepAnimations, false, true);
				setMoveDuration(sideStepDuration, sideStepDelay);
			}
		}
		else {
			//already preset when kicking down...
		}
	}
	
	public override bool moveRelative (int xMove, int zMove, bool ignoreConnections = false)
	{
		Vector2 boardPos = grid.getCellOf(this);
		// Half the move vector points at the edge being crossed: from (2,3) a step of (0,-1)
		// checks (2,2.5), and any fence found there is turned off before the move.
		Vector2 lookAheadCell = boardPos + new Vector2(xMove, zMove) / 2.0f;
		
		if (this.grid.hasFence(lookAheadCell))
		{
			this.grid.setFenceEnabled(lookAheadCell, false);
		}
		
		return base.moveRelative (xMove, zMove, false);
	}
	
	protected override bool addGridValue (IGridValue gridValue, int x, int y)
	{
		// The gridValue passed in is replaced by what the grid returns; -1 in either coordinate
		// means the dog's current cell.
		if(x == -1 || y == -1) {
			gridValue = grid.requestGridValueAt(this);
		}
		else {
			gridValue = grid.requestGridValueAt(x, y, this);
		}
		
		// Seeds and matchables in the way are removed from the scene, and the move always
		// succeeds.
		if(gridValue is Seed) {
			gridValue.removeFromScene();
		}
		else if(gridValue is Matchable) {
			gridValue.removeFromScene();
		}
		
		return true;
	}
	
	public override void faceDirection (int xDir, int zDir)
	{
		if ((int)dogState < (int)BOSS_START_STATE)
		{
			base.faceDirection(xDir, zDir);
		}
		else
		{
			// In boss states the model always faces a yaw of 180 degrees, whatever direction is
			// passed.
			float rotation = 180.0f;
			
			Vector3 localEulerAngle = modelHandle.localEulerAngles;
			
			localEulerAngle.y = rotation;
			modelHandle.localEulerAngles = localEulerAngle;
		}
	}
	
	public override bool spotOccupiedBy (IGridValue gridValue, int xDir, int zDir)
	{
		// Reaching the player kicks it in the move direction and loses the round; Finished has no
		// case in the boss update, so the dog stops acting.
		if(gridValue is Player) {
			player.kickoff(xDir, zDir);
			
			dogState = DogStates.Finished;
			
			gameStateManager.roundComplete(BaseGameState.WinLoseTypes.Lose_KnockedOut);
			
			return true;
		}
		
		return false;
	}
	
	public void matchCallback(bool preMatch, int matchIndex, int matchSize, int crates, bool isSandwich, bool pendingSandwich, bool ignoreTurn) {
		//match behind, do animation...
		if(dogState <= DogStates.SleepingOnBack && !preMatch) {
			if(dogState == DogStates.Sleeping) {
				playRandomAnimationFrom(ref matchAnimations, false, true);
			}
			else {
				playRandomAnimationFrom(ref matchOnBackAnimations, false, true);	
			}
		}
	}
	
	public void restoreLookTarget ()
	{
		if (player) {
			setLookTarget(player.lookAtMeTransform);
		}
	}
	
	public void setLookTarget (Transform target)
	{
		for (int i = 0; i < lookScriptsNeck.Length; i++) {
			lookScriptsNeck[i].Target = target;
		}		
	}
	
	public void setLookWeight (float neckLookWeight)
	{
		for (int i = 0; i < lookScriptsNeck.Length; i++) {
			lookScriptsNeck[i].LookWeightFactor = neckLookWeight;
		}
	}
	
	public override void notifyRoundComplete (BaseGameState.WinLoseTypes winLoseType)
	{
		if (!isOutro)
		{
			base.notifyRoundComplete (winLoseType);
		}

		if (!isOutro)
		{
			faceDirection(0, -1);
		}

		// Barking sorts before WarmUp, so after a round the dog runs the sleeping update again.
		dogState = DogStates.Barking;
		this.stopSnore();
	}


	public void dogBoneCallback ()
	{
		subAnimator.play(onExtraMovesAnimation, false, false);
		boneHandle.GetComponent<Renderer>().enabled = false;
	}
	
	public override void onExtraMoves ()
	{
		//don't do this...
	}
	
	
	public void renableBone ()
	{
		boneHandle.GetComponent<Renderer>().enabled = true;
	}
	
	public void CopyLunchbox ()
	{
		if (copyLunchboxCallback != null) {
			copyLunchboxCallback();
		}
	}
	
	public void onExit ()
	{
		this.stopSnore();
	}

	/// <summary>
	/// Called by inGrid, playIntro, playOutro, onExit and notifyRoundComplete, so leaving sleep
	/// always silences the snore and clears the Z particles.
	/// </summary>
	private void stopSnore()
	{
		if (this.FabricEventMgr != null)
		{
			if (this.FabricEventMgr.IsEventActive("Dog/Snore", gameObject))
			{
				this.FabricEventMgr.PostEvent("Dog/Snore", Fabric.EventAction.StopSound);
			}
		}

		this.sleepParticlesGroup.clearParticles();
		this.sleepParticlesGroup.stop();
	}

	/// <summary>
	/// Acts only in boss states. Outside WarmUp it snaps the dog to row getRows with zero move
	/// duration and enters Recovery, which returns to Searching once Tired finishes. The pause flag
	/// and scale reset apply in WarmUp too.
	/// </summary>
	public void resetToTop (bool doPauseMovement)
	{
		if((int)dogState >= (int)BOSS_START_STATE) {	
			if(dogState != DogStates.WarmUp) {
				Vector2 boardPos = grid.getCellOf(this);
				Vector2 targetPos = boardPos;
				targetPos.y = grid.getRows();
				
				if(boardPos.y != targetPos.y) {
					moveRelative(0, (int) (targetPos.y - boardPos.y), true);
					
					setMoveDuration(0.0f);
				}
				
				dogState = DogStates.Recovery;
				
				subAnimator.play ("Tired", false, true);
			}
			setPauseMovement(doPauseMovement);
			this.transform.localScale = originalScale;
		}
	}
	
	public void playIntro ()
	{
		this.stopSnore();

		flippable = false;
		// Turning off flipping keeps the pose timer from changing the pose during the intro.
		subAnimator.play ("Idle2Look", true, false);
	}
	
	public void playIntroAnim (string animationName)
	{
		subAnimator.play (animationName, false);
	}
	
	public void playOutro ()
	{
		subAnimator.play ("EndLevelWakeUp", true, false);
		isOutro = true;

		this.stopSnore();
	}
	
	public void startSleepParticles() {
		// Cleared first so a restart does not show leftover Zs.
		sleepParticlesGroup.clearParticles();
		sleepParticlesGroup.play(-1, -1);
	}
}
