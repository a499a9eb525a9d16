/*
 * Pooled grid piece that builds its models once per instance, registers them with shader batches
 * and animates a grow bounce and an optional shimmer. init sets it up for a cell. setOwner lifts
 * it off the grid. returnToGrid or removeFromScene puts it back or returns it to the pool.
 * externalUpdate advances both animations and has to be driven every frame by whoever owns the
 * block. clearParticle plays clear effects and sends a slam particle toward a UI target, counting
 * crates and orders through ref arguments.
 */
using UnityEngine;

public class Block : Matchable, IGridValue, IPoolable {
	/// <summary>
	/// The delay passed to shimmer is added on top of this, so with a delay of 0.2 the countdown
	/// starts at 0.6 and the interpolation runs from -0.5 up to 1; the negative stretch covers the
	/// delay.
	/// </summary>
	private const float SHIMMER_DURATION = 0.4f;
	protected const float GROW_BOUNCE_DURATION = 0.33f;
	
	protected Vector3 blockSize = Vector3.one;
	/// <summary>
	/// Cell recorded by init; returnToGrid writes the block back here.
	/// </summary>
	private int originalCol = -1;
	private int originalRow = -1;
	
	protected PoolManager poolManager;
	protected Grid grid;
	private bool crate = false;
	
	protected GameObject mainModel;
	private GameObject crateModel;
	protected GameObject shadowModel;

	/// <summary>
	/// Collider radius restored by removeFromScene, after activateRigidbody shrank it to
	/// smallRadius.
	/// </summary>
	private float originalRadius = 1.0f;
	private float smallRadius = 0.9f;
	
	/// <summary>
	/// -1 means no shimmer is running; shimmer only starts a new one from this idle value.
	/// </summary>
	private float shimmerT = -1.0f;
	private float shimmerStrength = 1.0f;
	private Vector3 originalShimmerPosition = Vector3.zero;
	
	public AnimationCurve shimmerCurve;

	/// <summary>
	/// -1 means idle; init sets it to 0, which starts the grow bounce on the next externalUpdate.
	/// </summary>
	protected float growBounceT = -1.0f;
	public AnimationCurve growCurve;

	private ShaderBatch batchRef;
	private ShaderBatch crateBatchRef;

	/// <summary>
	/// Runs for fresh and pooled blocks alike, so every field that changes per use is reassigned
	/// here before the models and batches are touched.
	/// </summary>
	public virtual void init(int index, int col, int row, bool crateBool, BlockData blockData, Grid nGrid, PoolManager pManager, ShaderBatch batch, ShaderBatch crateBatch) {
		init();
		
		setMatchIndex(index);
		originalCol = col;
		originalRow = row;
		
		crate = crateBool;
		poolManager = pManager;
		grid = nGrid;
		batchRef = batch;
		crateBatchRef = crateBatch;
		
		
		// Models are built only on the first init of this instance; later inits reuse them, so the
		// model and name come from the first blockData and index.
		if(mainModel == null) {
			mainModel = (GameObject) Instantiate(blockData.blockModel);
			mainModel.name = "Block-"+index;
			mainModel.transform.parent = cachedTransform;
			mainModel.transform.localPosition = Vector3.zero;
			
			// Taken from the first renderer's world bounds once, at creation, and returned by
			// getSize afterwards.
			blockSize = mainModel.GetComponentInChildren<Renderer>().bounds.size;
			
			shadowModel = (GameObject) Instantiate(blockData.shadowModel);
			shadowModel.name = "Block-"+index+"{shadow}";
			shadowModel.transform.parent = cachedTransform;
			shadowModel.transform.localPosition = Vector3.zero;
			shadowModel.renderer.enabled = false;
		}
		
		// A crate model is built the first time the block is a crate and is then only toggled, so
		// a pooled block can switch between crate and plain.
		if(crateModel == null && crate) {
			crateModel = (GameObject) Instantiate(blockData.crateModel);
			crateModel.name = "Crate";
			crateModel.transform.parent = cachedTransform;
			crateModel.transform.localPosition = Vector3.zero;
			crateModel.transform.localRotation = Quaternion.identity;
		}
		else if(crateModel) { //existing crate model...
			crateModel.SetActive(crate);
		}
		
		//growth bounce...
		growBounceT = 0.0f;
		// Starts at half scale; externalUpdate grows it along growCurve and then snaps it to
		// exactly one.
		cachedTransform.localScale = Vector3.one * 0.5f;


		// handle adding and removing it to the batch
		if(batchRef) {
			// A pooled block's model is still in the batch, only ignored since removeFromScene, so
			// it is un-ignored instead of being added a second time.
			if(batchRef.objectInBatch(mainModel)) {
				batchRef.stopIgnoringObject(mainModel);
			}
			else {
				batchRef.addObjectToBatch(mainModel);
			}
		}
		if(crateBatchRef && crateModel && crate) {
			if(crateBatchRef.objectInBatch(crateModel)) {
				crateBatchRef.stopIgnoringObject(crateModel);
			}
			else {
				crateBatchRef.addObjectToBatch(crateModel);
			}
		}
	}
	
	/// <summary>
	/// A call while a shimmer runs is dropped; the start position is captured so each frame's
	/// offset is applied to that position and not accumulated.
	/// </summary>
	public void shimmer(float delay, float strength) {
		if(shimmerT == -1.0f) {
			shimmerT = SHIMMER_DURATION + delay;
			shimmerStrength = strength;
			originalShimmerPosition = cachedTransform.localPosition;
		}
	}
	
	public bool isCrate() {
		return crate;
	}
	
	
	public override Vector3 getSize() {
		return blockSize;
	}
	
	public override void setOwner(IGridValue newOwner) {
		base.setOwner(newOwner);
		
		// Picking the block up cancels any shimmer and shows the shadow until returnToGrid or
		// removeFromScene hides it again.
		shimmerT = -1;
		if(batchRef) {
			batchRef.ignoreObject(mainModel);
		}
		
		if(crateBatchRef && crate) {
			crateBatchRef.ignoreObject(crateModel);
		}
		
		shadowModel.renderer.enabled = true;
	}
	
	public void returnToGrid() {
		// The cell is written as GridTypes.Crate with the block's match index, whatever
		// getGridType returns.
		grid.setGridCell(LevelParser.GridTypes.Crate, originalCol, originalRow, matchIndex);
		shadowModel.renderer.enabled = false;
		if(batchRef) {
			batchRef.stopIgnoringObject(mainModel);
		}
		
		if(crateBatchRef && crate) {
			crateBatchRef.stopIgnoringObject(crateModel);
		}
	}
	
	
	public void setColliderEnabled(bool on) {
		cachedTransform.GetComponent<SphereCollider>().enabled = on;
	}
	
	public void activateRigidbody() {
		setColliderEnabled(true);
		// Shrinks the radius to smallRadius; removeFromScene restores originalRadius.
		cachedTransform.GetComponent<SphereCollider>().radius = smallRadius;
	}


	public override void externalUpdate(float deltaTime) {
		base.externalUpdate(deltaTime);
		
		//the shimmer...  Just for fun at the end of the match.
		if(shimmerT >= 0) {
			shimmerT -= deltaTime;
			float currentInterp = 1 - (shimmerT/SHIMMER_DURATION);
			
			// TransformDirection gives the block's up axis in world space, and that vector is
			// added to the local position.
			Vector3 offset = cachedTransform.TransformDirection(Vector3.up) * shimmerStrength;
			offset *= shimmerCurve.Evaluate(currentInterp);
			
			cachedTransform.localPosition = originalShimmerPosition + offset;

			if(shimmerT <= 0) {
				shimmerT = -1;
			}
		}
		
		//bounce growth when being added to grid...
		if(growBounceT >= 0) {
			// Clamping makes the last frame evaluate the curve at exactly 1: with steps of 0.1 the
			// timer reads 0.1, 0.2, 0.3 and then clamps to 0.33, which ends the bounce.
			growBounceT = Mathf.Clamp(growBounceT + deltaTime, 0, GROW_BOUNCE_DURATION);
			
			float currentInterp = growBounceT/GROW_BOUNCE_DURATION;
			
			Vector3 newScale = Vector3.one * growCurve.Evaluate(currentInterp);
			cachedTransform.localScale = newScale;
			
			if(growBounceT >= GROW_BOUNCE_DURATION) {
				growBounceT = -1;
				cachedTransform.localScale = Vector3.one;
			}
		}

		
		
	}

	
	/// <summary>
	/// Immediate blocks return false at once. A pMatchIndex of -1 means the block's own index, or
	/// the goal index for a GP_Wild. After the clear particles, at most one of the crate, order or
	/// recipe branches sends a slam particle, and the return value says whether one did.
	/// </summary>
	public bool clearParticle(int pMatchIndex, int amount, bool isSandwich, ref int crates, ref int ordersFound, int orders, int recipeIndex, ParticlePool particlePool, ObjectMaker objectMaker, GameStateManager gameStateManager) {
		if(isImmediate()) {
			return false;
		}
		
		bool didAnything = false;
		if(pMatchIndex == -1) {
			pMatchIndex = getMatchIndex();
			if(this is GP_Wild) {
				pMatchIndex = ((GP_Wild) this).getGoalIndex();
			}
		}
		
		BlockData bData = objectMaker.getBlockData(pMatchIndex);
		
		ParticleGroupPrime normalParticles = particlePool.getParticleGroupUsingName("BlockClearGroup");
		if(normalParticles) {
			normalParticles.setPosition(cachedTransform.position);
			
			float hueForRange1 = bData.particleStemHue;
			float brightnessForRange1 = bData.particleStemBrightness;
			
			normalParticles.setHueBrightnessOfType(ParticleTypes.Type.VeggieStem, (int)hueForRange1, (int)brightnessForRange1);
			normalParticles.play(bData.particleHue, bData.particleBrightness);
		}
		
		if(isSandwich) {
			ParticleGroupPrime newSandwichParticle = particlePool.getParticleGroupUsingName("SandwichClearGroup");
			if(newSandwichParticle) {
				newSandwichParticle.setPosition(cachedTransform.position);
				newSandwichParticle.play();
			}
		}
		
		if(isCrate()) {
			ParticleGroupPrime newParticleGroup = particlePool.getParticleGroupUsingName("CrateClearGroup");;
			if(newParticleGroup) {
				newParticleGroup.setPosition(cachedTransform.position);
				newParticleGroup.play();
			}
				
			// The current crates count becomes the slam sort offset, and -1 is passed for hue and
			// brightness.
			Transform targetUI = gameStateManager.getSlamTarget(BaseGameState.GameStateTypes.Crates);
			slamIntoUI(gameStateManager, particlePool, targetUI, "UI_CrateSlamGroup", crates,
				-1, -1,
				bData.blockColor);
			
			crates++;
			didAnything = true;
		}
		else if(ordersFound < orders) {	//found an order...
			Transform targetUI = gameStateManager.getSlamTarget(BaseGameState.GameStateTypes.Order);
			// Offsets count down across the clears of one match: with amount 3, orders 5 and
			// ordersFound 0, 1, 2 the offsets are 2, 1 and 0.
			int uiSortOffset = Mathf.Min(amount, orders) - ordersFound - 1;
			slamIntoUI(gameStateManager, particlePool, targetUI, "UI_VeggieSlamGroup", uiSortOffset,
				bData.particleHue, bData.particleBrightness,
				bData.blockColor);
			ordersFound++;
			didAnything = true;
		}
		else if(recipeIndex >= 0) {	//recipe order...
			Transform targetUI = gameStateManager.getSlamTarget(BaseGameState.GameStateTypes.Recipe, recipeIndex);
			slamIntoUI(gameStateManager, particlePool, targetUI, "UI_VeggieSlamGroup", 0,
				bData.particleHue, bData.particleBrightness,
				bData.blockColor);
			didAnything = true;
		}
		
		return didAnything;
	}
	
	public void slamIntoUI(GameStateManager gameStateManager, ParticlePool particlePool, Transform targetUI, string particleName, int offset,
										int hue, int brightness, Color trailColor) {
		// If the pool returns no group, or no slam particle for it, nothing is shown and the
		// target is not used.
		ParticleGroupPrime particleGroup = particlePool.getParticleGroupUsingName(particleName);
		if(particleGroup) {
			particleGroup.setPosition(cachedTransform.position);
			particleGroup.play(hue, brightness);
			
			SlamParticle slamParticle = particlePool.getSlamParticleFromGroup(particleGroup);
			if(slamParticle) {
				slamParticle.setAnimation(cachedTransform.position, targetUI.position, offset,
					gameStateManager.getSlamCallback(), 1, trailColor);
			}
		}
	}
	
	public override void endMatch() {
		base.endMatch();
		removeFromScene();
	}
	
	public void turnTaken(int turns) {
		
	}
	
	
	public virtual void removeFromScene() {
		// Undoes the per-use state (collider, rigidbody, batches, spin particles, shimmer, shadow)
		// before handing the block to the pool, where init can pick it up again.
		SphereCollider col = transform.GetComponent<SphereCollider>();
		Rigidbody rigidbody = transform.rigidbody;
		if(col) {
			col.radius = originalRadius;
			col.enabled = false;
		}
		if(rigidbody) {
			rigidbody.isKinematic = true;
		}
		
		if(batchRef) {
			batchRef.ignoreObject(mainModel);
		}
		
		if(crateBatchRef && crate) {
			crateBatchRef.ignoreObject(crateModel);
		}
		
		if(spinParticles) {
			spinParticles.stop();
		}
		setSpinParticles(null);
		
		shimmerT = -1;
		shadowModel.renderer.enabled = false;
		
		// Kept last, once every cleanup step has run.
		poolManager.storeObject(this, transform);
	}
	
	public virtual LevelParser.GridTypes getGridType() {
		return LevelParser.GridTypes.Block;
	}
	
	//retrieve pooled prefab given the object...(need correct pool name per object)
	public virtual string getPoolName() {
		return getPoolName(matchIndex);
	}
	/// <summary>
	/// The pool is chosen by match index: index 3 gives BLCK-3.
	/// </summary>
	public virtual string getPoolName(int nMatchIndex) {
		return "BLCK-" + nMatchIndex;
	}
	
	protected override void setBlinkColor(Color color) {
		mainModel.renderer.material.color = color;
	}
}
