/*
 * A matchable seed that grows through three step models, advancing with turns, and then replaces
 * its own grid cell with a block or grown powerup of the same match index. init builds the step
 * models once per pooled object and resets meshes, materials, batching and particles on each
 * reuse. applySeedStep shows the current step and starts a grow bounce. externalUpdate layers the
 * grow bounce, a delayed trample squash and, for wild blocks, a colour cycle over the base match
 * animation. removeFromScene undoes batching and particles and returns the seed to the pool.
 */
using UnityEngine;

public class Seed : Matchable, IGridValue, IPoolable
{
	private const float COLOR_DURATION 			= 1.25f;
	private const float GROW_BOUNCE_DURATION 	= 0.33f;
	private const float GROW_SCALE_FACTOR_Y		= 0.5f;
	private const float GROW_SCALE_FACTOR_XZ 	= -0.3f;

	private const float TRAMPLE_BOUNCE_DURATION = 0.1f;
	private const float TRAMPLE_SCALE_FACTOR_Y	= 0.05f;
	private const float TRAMPLE_SCALE_FACTOR_XZ = 1.3f;
	private const float TRAMPLE_DOWN_START_DELAY = 0.2f;
	private const float TRAMPLE_UP_START_DELAY = 0.1f;

	/// <summary>
	/// Grid type numbering: grown powerups report 40 plus their type.
	/// </summary>
	private const int GROWN_POWERUP_GRID_TYPE_OFFSET = 40;
	/// <summary>
	/// Seeds report 20 plus their current step.
	/// </summary>
	private const int SEED_GRID_TYPE_OFFSET = 20;

	public SeedData[] seedSteps = new SeedData[3];
	
	private int col 			= -1;
	private int row 			= -1;
	private Grid grid;
	private PoolManager poolManager;
	private ParticleGroupPrime grownParticleGroup;

	//Grow bounce animation stuff
	private float growBounceT = -1f;

	//Trampled/stepped on
	private float trampleT = -1f;
	private int trampleDir = 0;//down is positive
	private float trampleStartDelay = 0f;

	//Colors for when colored
	private Color[] colors;
	/// <summary>
	/// Position within the 1.25 second wild colour cycle.
	/// </summary>
	private float colorT;

	/// <summary>
	/// Per-step components taken from the instantiated models, not from the seedSteps templates.
	/// </summary>
	private SeedData[] seedDatas = new SeedData[3];
	private GameObject[] seedStepModels = new GameObject[3];
	/// <summary>
	/// Original bud materials, cached on first build and restored on every init, so a wild seed's
	/// swapped material does not carry into reuse.
	/// </summary>
	private Material[] budMaterials = new Material[3];
	private GrownPowerupTypes.Type grownPowerupType = GrownPowerupTypes.Type.NONE;
	public Material wildRenderer;

	private int seedStep;
	private ShaderBatch batchRef;

	/// <summary>
	/// Shared by all seeds; the first seed to wake creates it.
	/// </summary>
	private static Notify notify = null;
	void Awake() {
		if (notify == null) {
			notify = new Notify(GetType().Name);
		}
	}

	public void init(int index, int c, int r, Grid nGrid, ObjectMaker objectMaker, PoolManager pManager, ShaderBatch batch, GrownPowerupTypes.Type gpType = GrownPowerupTypes.Type.NONE)
	{	
		col = c;
		row = r;
		grid = nGrid;
		poolManager = pManager;
		grownPowerupType = gpType;
		batchRef = batch;
		seedStep = 0;

		setMatchIndex(index);

		ParticlePool particlePool = FindObjectOfType(typeof(ParticlePool)) as ParticlePool;
		// A reused seed stops any particle group left over from its previous use.
		if (grownParticleGroup)
		{
			grownParticleGroup.stop();
			grownParticleGroup = null;
		}

		for (int i = 0; i < seedStepModels.Length; i++)
		{
			// Models are created only for a fresh object; pooled seeds keep theirs.
			if (seedStepModels[i] == null)
			{
				GameObject stepModel = (GameObject)GameObject.Instantiate(seedSteps[i].model);
				stepModel.name = "SeedStepModel-" + i;
				stepModel.transform.parent = transform;
				stepModel.transform.localPosition = Vector3.zero;

				seedDatas[i] = stepModel.GetComponent<SeedData>();
				budMaterials[i] = seedDatas[i].budRenderer.sharedMaterial;

				seedStepModels[i] = stepModel;
			}

			seedDatas[i].budRenderer.sharedMaterial = budMaterials[i];

			//Setup batching stuff
			if (SystemManager.AllowBatching(ShaderBatch.BatchedObjectTypes.Grid))
			{
				// The bud mesh depends on the match index, so it is reassigned on every init even
				// when the models are reused.
				seedDatas[i].budRenderer.gameObject.GetComponent<MeshFilter>().mesh = objectMaker.getBlockData(matchIndex).seedBudMeshes[i];
			}
			else
			{
				MeshFilter mFilter = objectMaker.getBlockData(matchIndex).crunchedSeedbudPrefabs[i].GetComponent<MeshFilter>();
				seedDatas[i].budRenderer.gameObject.GetComponent<MeshFilter>().mesh = mFilter.sharedMesh;
			}
		}

		// Plain seeds join the shared batch, with membership checked so reuse does not add them
		// twice; applySeedStep then toggles which renderers the batch ignores.
		if (grownPowerupType == GrownPowerupTypes.Type.NONE && batchRef != null)
		{
			for (int i = 0; i < seedStepModels.Length; i++)
			{
				if (!batchRef.objectInBatch(seedDatas[i].stemRenderer.gameObject))
				{
					batchRef.addObjectToBatch(seedDatas[i].stemRenderer.gameObject);
				}
				if (!batchRef.objectInBatch(seedDatas[i].budRenderer.gameObject))
				{
					batchRef.addObjectToBatch(seedDatas[i].budRenderer.gameObject);
				}
			}
		}

		if (grownPowerupType != GrownPowerupTypes.Type.NONE)
		{
			if (particlePool)
			{
				if (grownPowerupType == GrownPowerupTypes.Type.WeedWhacker)
				{
					grownParticleGroup = particlePool.getParticleGroupUsingName("SparkGroup");
					grownParticleGroup.play(-1,-1);
				}
				else if ((int)grownPowerupType == 0)
				{
					grownParticleGroup = particlePool.getParticleGroupUsingName("SquareIdleGroup");
					BlockData blockData = objectMaker.getBlockData(matchIndex);
					grownParticleGroup.play(blockData.particleHue, blockData.particleBrightness);
				}
			}

			if (grownPowerupType == GrownPowerupTypes.Type.WildBlock)
			{
				// Six block colours, from block data indices 0 to 5, form the wild cycle. Every
				// bud shares wildRenderer, so the cycle recolours them together.
				colors = new Color[6];
				for (int i = 0; i < colors.Length; i++)
				{
					colors[i] = objectMaker.getBlockData(i).blockColor;
				}

				for (int i = 0; i < seedDatas.Length; i++)
				{
					seedDatas[i].budRenderer.sharedMaterial = wildRenderer;
				}
			} 
		}

		applySeedStep(seedStep);
	}

	private void applySeedStep(int step)
	{
		for (int i = 0; i < seedStepModels.Length; i++)
		{
			// Only the model for the current step is shown; at step 3 or beyond, none is.
			bool activate = i == step;
			seedStepModels[i].SetActive(activate);
			seedStepModels[i].transform.localPosition = Vector3.zero;

			if (grownPowerupType == GrownPowerupTypes.Type.NONE && batchRef != null)
			{
				if (activate)
				{
					batchRef.stopIgnoringObject(seedDatas[i].budRenderer.gameObject);
					batchRef.stopIgnoringObject(seedDatas[i].stemRenderer.gameObject);
				}
				else
				{
					batchRef.ignoreObject(seedDatas[i].budRenderer.gameObject);
					batchRef.ignoreObject(seedDatas[i].stemRenderer.gameObject);
				}
			}
		}

		if (grownParticleGroup)
		{
			grownParticleGroup.transform.position = transform.position;
			grownParticleGroup.transform.rotation = transform.rotation;
		}

		// Every step change, including the initial one, starts a grow bounce.
		growBounceT = 0f;
	}

	public int getSeedStep()
	{
		return seedStep;
	}
	
	#region Update
	public override void externalUpdate(float deltaTime)
	{
		base.externalUpdate(deltaTime);

		if (growBounceT >= 0f)
		{
			// Scale follows a sine over 0.33 s. At the midpoint it peaks at (0.7, 1.5, 0.7),
			// squashing sideways and stretching up, then it returns to one.
			growBounceT = Mathf.Clamp(growBounceT + deltaTime, 0f, GROW_BOUNCE_DURATION);
			float interp = Mathf.Sin(growBounceT/GROW_BOUNCE_DURATION * Mathf.PI);
			
			transform.localScale = Vector3.one + new Vector3(interp*GROW_SCALE_FACTOR_XZ, interp*GROW_SCALE_FACTOR_Y, interp*GROW_SCALE_FACTOR_XZ);
			
			if (growBounceT >= GROW_BOUNCE_DURATION)
			{
				growBounceT = -1f;
				transform.localScale = Vector3.one;
			}
		}

		if (trampleT >= 0f)
		{
			// The trample waits 0.2 s before squashing and 0.1 s before springing back.
			if (trampleStartDelay > 0f)
			{
				trampleStartDelay -= deltaTime;
			}
			else
			{
				trampleT = Mathf.Clamp(trampleT + deltaTime, 0f, TRAMPLE_BOUNCE_DURATION);
				if (trampleDir > 0)
				{
					// Squashes from normal scale toward (1.3, 0.05, 1.3) over 0.1 s.
					transform.localScale = Vector3.Slerp(Vector3.one, new Vector3(TRAMPLE_SCALE_FACTOR_XZ, TRAMPLE_SCALE_FACTOR_Y, TRAMPLE_SCALE_FACTOR_XZ),trampleT/TRAMPLE_BOUNCE_DURATION);
				}
				else
				{
					transform.localScale = Vector3.Slerp(new Vector3(TRAMPLE_SCALE_FACTOR_XZ, TRAMPLE_SCALE_FACTOR_Y, TRAMPLE_SCALE_FACTOR_XZ), Vector3.one,trampleT/TRAMPLE_BOUNCE_DURATION);
				}
				
				if (trampleT >= TRAMPLE_BOUNCE_DURATION)
				{
					trampleT = -1f;
					if (trampleDir > 0)
					{
						// Snaps to the exact end pose and clears the direction, so setTrampled
						// sees nothing in progress.
						transform.localScale = new Vector3(TRAMPLE_SCALE_FACTOR_XZ, TRAMPLE_SCALE_FACTOR_Y, TRAMPLE_SCALE_FACTOR_XZ);
					}
					else
					{
						transform.localScale = Vector3.one;
					}
					trampleDir = 0;
				}
			}
		}

		// Runs only for wild blocks whose colours were set up in init.
		if (grownPowerupType != GrownPowerupTypes.Type.NONE && grownPowerupType == GrownPowerupTypes.Type.WildBlock && colors != null)
		{
			colorT += deltaTime;
			while (colorT >= COLOR_DURATION)
				colorT -= COLOR_DURATION;
			
			//Determine the two color we are lerping between
			float interval = COLOR_DURATION/(colors.Length*1f);
			float colorInterp = colorT/interval;
			int colorIndex0 = Mathf.FloorToInt(colorInterp) % colors.Length;
			int colorIndex1 = Mathf.CeilToInt(colorInterp) % colors.Length;
			
			// Keeps only the fractional part for the blend. An exact whole number stays at 1,
			// where both indices are equal.
			while (colorInterp > 1f) {
				colorInterp -= 1f;
			}
			Color color = Color.Lerp(colors[colorIndex0], colors[colorIndex1], colorInterp);
			wildRenderer.color = color;
		}
	}

	#endregion

	#region Match
	//Called when clearing. Remove the Seed
	public override void endMatch()
	{
		// The base stops and drops the spin particles before the seed goes back to the pool.
		base.endMatch();

		removeFromScene();
	}
	#endregion
	
	#region External calls

	public void turnTaken(int turns) {
		// One call may advance several steps; from step 3 upward the seed has finished growing.
		seedStep += turns;

		applySeedStep(seedStep);

		if (seedStep >= 3)
		{
			if (grownPowerupType != GrownPowerupTypes.Type.NONE)
			{
				// Replaces the cell with the grown piece and keeps this seed's match index; for
				// example, a grown powerup of type 2 becomes grid type 42.
				grid.setGridCell((LevelParser.GridTypes)(GROWN_POWERUP_GRID_TYPE_OFFSET+(int)grownPowerupType), col, row, matchIndex);
			}
			else
			{
				grid.setGridCell(LevelParser.GridTypes.Block, col, row, matchIndex);
			}

			//Stop the particleGroup
			if (grownParticleGroup)
			{
				grownParticleGroup.stop();
				grownParticleGroup = null;
			}
		}
	}

	public void removeFromScene()
	{
		// Every step's renderers are ignored by the batch while the seed sits in the pool.
		if (grownPowerupType == GrownPowerupTypes.Type.NONE && batchRef != null)
		{
			for (int i = 0; i < seedStepModels.Length; i++)
			{
				batchRef.ignoreObject(seedDatas[i].stemRenderer.gameObject);
				batchRef.ignoreObject(seedDatas[i].budRenderer.gameObject);
			}
		}

		// Cleared before pooling; init sets it again from its argument.
		grownPowerupType = GrownPowerupTypes.Type.NONE;

		if (grownParticleGroup)
		{
			grownParticleGroup.stop();
			grownParticleGroup = null;
		}

		// The scale reset undoes any bounce or trample left partway through.
		transform.localScale = Vector3.one;
		poolManager.storeObject(this, transform);
	}

	public LevelParser.GridTypes getGridType()
	{
		if (grownPowerupType != GrownPowerupTypes.Type.NONE)
		{
			return (LevelParser.GridTypes)(GROWN_POWERUP_GRID_TYPE_OFFSET+(int)grownPowerupType);
		}

		// For example, step 0 is grid type 20 and step 2 is grid type 22.
		return (LevelParser.GridTypes)(SEED_GRID_TYPE_OFFSET+seedStep);
	}

	public string getPoolName() 
	{
		return getPoolName(matchIndex);
	}

	/// <summary>
	/// Pool names group seeds by match index, for example SEED-4.
	/// </summary>
	public string getPoolName(int nMatchIndex)
	{
		return "SEED-" + nMatchIndex;
	}

	public void setTrampled(bool trampled)
	{
		// Any trample in progress is finished first by snapping to its end pose.
		if (trampleDir != 0)
		{
			if (trampleDir > 0)
				transform.localScale = new Vector3(TRAMPLE_SCALE_FACTOR_XZ, TRAMPLE_SCALE_FACTOR_Y, TRAMPLE_SCALE_FACTOR_XZ);
			else
				transform.localScale = Vector3.one;
		}

		trampleDir = trampled ? 1 : -1;
		trampleT = 0f;
		trampleStartDelay = trampled ? TRAMPLE_DOWN_START_DELAY : TRAMPLE_UP_START_DELAY;
	}
	#endregion
}
