using UnityEngine;

/// <summary>
/// Strikes every block of its color on the grid with lightning.
/// </summary>
public class GP_WeedWacker : GrownPowerup {
	
	//// MEMBERS ////
	
	// Const variables.
	private const float LAUNCH_STRENGTH = 3.0f;
	/// <summary>
	/// The launch stops once the object is 10% of the viewport height above the top edge.
	/// </summary>
	private const float VIEWPORT_TOP_THRESHOLD = 1.1f;
	
	// Reference to player.
	private Player player;
	
	// Particle pool reference.
	private ParticlePool particlePool;
	
	// Game object reference.
	private ObjectMaker objectMaker;
	
	// Reference to game state manager.
	private GameStateManager gameStateManager;
	
	// Reference to game manager.
	private GameManager gameManager;
	
	// Looped particle group.
	private ParticleGroupPrime loopingGroup;
	
	// Lightning settings.
	public GameObject lightningPrefab;
	/// <summary>
	/// This is created once per pooled instance and parented here, so it goes into the pool with
	/// the block and is reused.
	/// </summary>
	private Transform lightningTransform;
	
	// Strike values.
	private Vector2[] strikeCells;
	private int crates = 0;
	private int ordersFound = 0;
	
	// Reference to cloud manager.
	private LightningClouds cloudManager;
	
	// Timers.
	private bool striking = false;
	private float strikeTimer = -1.0f;
	private float strikeDuration = 1.0f;
	
	// Launch settings.
	private bool launching = false;
	private bool offscreen = false;
	
	// Strike properties.
	private int strikeIndex = -1;
	private int strikeOrders = -1;

	//// UNITY METHODS ////
	
	/// <summary>
	/// Initializes the block before it's used.
	/// </summary>
	/// <param name='col'>Position of the block.</param>
	/// <param name='row'>Position of the block.</param>
	/// <param name='blockData'>Blocks data with color information.</param>
	/// <param name='pManager'>Reference to pool manager.</param>
	/// <param name='batch'>Reference to the shader batch system.</param>
	public override void init(int index, int col, int row, bool crateBool, BlockData blockData, Grid nGrid, PoolManager pManager, ShaderBatch batch, ShaderBatch crateBatch) {
		
		// SFX.
		soundTypeSupported[(int)SoundType.Loop] = true;
		
		base.init(index, col, row, crateBool, blockData, nGrid, pManager, batch, crateBatch);
		
		grownPowerupType = GrownPowerupTypes.Type.WeedWhacker;
		
		// Set self to activate immediately.
		immediate = true;
		
		// Get a reference to player.
		player = (Player)FindObjectOfType(typeof(Player));
		
		// Get reference to particle pool.
		particlePool = (ParticlePool)FindObjectOfType(typeof(ParticlePool));
		
		// Get reference to object maker.
		objectMaker = (ObjectMaker)FindObjectOfType(typeof(ObjectMaker));
		
		// Get reference to game state manager.
		gameStateManager = (GameStateManager)FindObjectOfType(typeof(GameStateManager));
		
		// Get a reference to game manager.
		gameManager = (GameManager)FindObjectOfType(typeof(GameManager));
		
		// These are reset so a reused instance must launch and leave the screen again before it
		// can apply.
		launching = false;
		offscreen = false;
		
		// Instantiate the lightning as needed.
		if(lightningTransform == null) {
			GameObject lightningMadeObject = (GameObject)Instantiate(lightningPrefab);
			lightningTransform = lightningMadeObject.transform;
			lightningTransform.parent = transform;
		}
		
		lightningTransform.gameObject.SetActive(false);
		
		// Try to get reference to cloud manager.
		GameObject cameraHandle = GameObject.Find("CameraHandle");
		
		// Try to find the testbed version of camera rig.
		if(!cameraHandle) {
			// If the scene has no CameraHandle, this looks for a spawned copy of the rig instead.
			cameraHandle = GameObject.Find("CameraHandle(Clone)");
		}
		
		// Get the script involved.
		if(cameraHandle) {
			cloudManager = cameraHandle.GetComponentInChildren<LightningClouds>();
		}
		
		// Kill previous sound.
		if(loopingGroup) {
			loopingGroup.stop();
			loopingGroup = null;
		}
		
		// Make a particle group to follow this object.
		loopingGroup = particlePool.getParticleGroupUsingName("SparkGroup");
		loopingGroup.setPosition(nGrid.getPositionAt(col, row));
		loopingGroup.setRotation(nGrid.getRotationAt(col, row));
		// Play.
		loopingGroup.play(-1, -1);
	}
	
	/// <summary>
	/// Externals the update.
	/// </summary>
	/// <param name='deltaTime'>
	/// Delta time.
	/// </param>
	public override void externalUpdate(float deltaTime) {
		// Reset animation if clouds are present.
		if(striking || (cloudManager && cloudManager.isPresented())) {
			// animationTimer is held at zero while strikes run or the clouds are showing.
			animationTimer = 0.0f;
		}
		
		// Timer for strikes.
		if(strikeTimer >= 0.0f) {
			strikeTimer += deltaTime;
			if(strikeTimer >= strikeDuration) {
				// Move to next strike.
				nextStrike();
			}
		}
		
		// Strike timing runs before the base update, so a strike and its removal happen before the
		// base logic in the same frame.
		base.externalUpdate(deltaTime);
		
		// Update for launching.
		if(launching) {
			// The object rises 3 units on every update, not scaled by deltaTime, until it passes
			// the viewport threshold.
			cachedTransform.localPosition += (Vector3.up * LAUNCH_STRENGTH);
			
			// Figure when this objects is off the top of the screen.
			if(gameManager.getGameCamera(0).WorldToViewportPoint(cachedTransform.position).y >= VIEWPORT_TOP_THRESHOLD) {
				// Stop launching.
				launching = false;
				offscreen = true;
				
				// Show the lightning.
				cloudManager.present(cloudsPresented);
			}
		}
	}
	
	/// <summary>
	/// Clouds have been presented.
	/// </summary>
	public void cloudsPresented() {
		// The clouds call this back when they have finished presenting. Launching has already set
		// offscreen by then, so the apply can go ahead.
		applyPowerup();
	}
	
	/// <summary>
	/// Applies the powerup.
	/// </summary>
	protected override void applyPowerup() {
		
		// Wait for things.
		if(offscreen == false || cloudManager.isPresented() == false) {
			// clear() also calls this. That call returns here until the launch is offscreen and
			// the clouds are up, so the effect waits for both.
			return;
		}
		
		base.applyPowerup();
		
		// Modify the grid layout.
		int orders;
		Vector2[] found = grid.clearAllOfMatchIndex(matchIndex, player, out orders);
		
		// Randomize order in which strikes happen.
		for(int index = 0; index < found.Length; index++) {
			// Each slot is swapped with a random slot anywhere in the array. This gives a random
			// strike order.
			int otherIndex = Random.Range(0, found.Length);
			
			if(otherIndex != index) {
				Vector2 temp = found[index];
				found[index] = found[otherIndex];
				found[otherIndex] = temp;
			}
		}
		
		// Mark time to wait during strikes.
		gameStateManager.setGameDelay(true, "lightning_strike");
		
		// Turn on lightning.
		lightningTransform.gameObject.SetActive(true);
		
		// Start strikes.
		strikeValues(found, orders);
	}
	
	/// <summary>
	/// Strike at each cell in the given cells.
	/// </summary>
	/// <param name='cells'>
	/// Cells.
	/// </param>
	private void strikeValues(Vector2[] cells, int orders) {
		// Save values.
		striking = true;
		// Strikes are always played from the start of this array.
		strikeIndex = 0;
		strikeCells = cells;
		strikeOrders = orders;
		
		// Strike first cell.
		nextStrike();
	}
	
	/// <summary>
	/// Proceed to the next strike.
	/// </summary>
	private void nextStrike() {
		// Cell.
		if(strikeIndex < strikeCells.Length) {
			// Object.
			IGridValue target = grid.getGridCell((int)strikeCells[strikeIndex].x, (int)strikeCells[strikeIndex].y);
			
			// Cells that hold nothing, or hold something other than a Block, still take up one
			// strike interval.
			if(target != null) {
				if(target is Block) {
					// This will ensure the block gets removed from sight.
					Block targetAsBlock = (Block)grid.requestGridValueAt((int)strikeCells[strikeIndex].x, (int)strikeCells[strikeIndex].y, player);
					
					// Move lightning.
					lightningTransform.position = targetAsBlock.transform.position;
					
					// Clear the target now.			
					targetAsBlock.clearParticle(targetAsBlock.getMatchIndex(), 1, false, ref crates, ref ordersFound, strikeOrders, -1, particlePool, objectMaker, gameStateManager);
					
					// This will take care of freeing up the block.
					int orderInc = targetAsBlock.isCrate() ? 1 : 0;
					// A crate adds one to the order count passed to the game manager.
					gameManager.matchCallback(false, targetAsBlock.getMatchIndex(), 1, orderInc, false, false, true);
					
					// Immediately remove the block.
					targetAsBlock.removeFromScene();
					
					// SFX.
					_playSound("Strike", true);
				}
			}
			
			// Restart the strike timer.
			strikeTimer = 0.0f;
			// After the first strike, strikes are 0.125 s apart. Eight cells strike from 0 s to
			// 0.875 s, and the powerup ends at 1.0 s.
			strikeDuration = 0.125f;
		}
		
		// Go to next strike value.
		strikeIndex++;
		
		// If this is the last one, make sure we can continue game.
		if(strikeIndex > strikeCells.Length) {
			// This runs one call after the last cell, so the powerup ends one interval after the
			// final strike. With no cells it ends at once.
			striking = false;
			strikeTimer = -1.0f;
			
			// Clear off this block and continue the game.
			this.endMatch();
		}
	}
	
	/// <summary>
	/// Ends the powerup.
	/// </summary>
	protected override void endPowerup() {
		base.endPowerup();
		
		// Cut off lightning.
		lightningTransform.gameObject.SetActive(false);
		
		// Cut of clouds that may be in front of view.
		cloudManager.dismiss(false);
		
		// Tell player to continue movement.
		player.setPauseMovement(false);
		
		// Continue game.
		gameStateManager.setGameDelay(false, "lightning_strike");
	}
	
	/// <summary>
	/// Launch this instance.
	/// </summary>
	public void launch() {
		// Do it.
		launching = true;
		
		// The spark particles stop when the launch starts, so they do not stay behind at the grid
		// cell.
		if(loopingGroup) {
			loopingGroup.stop();
			loopingGroup = null;
		}
	}
	
	/// <summary>
	/// Removes from scene.
	/// </summary>
	public override void removeFromScene() {
		base.removeFromScene();
		
		// This releases the spark group if the block is removed without launching.
		if(loopingGroup) {
			loopingGroup.stop();
			loopingGroup = null;
		}
	}
}
