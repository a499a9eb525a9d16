using UnityEngine;

/// <summary>
/// Wild block that cycles through the block colors until it is given a color to match.
/// </summary>
public class GP_Wild : GrownPowerup {
	
	//// MEMBERS ////
	
	// Const variables.
	private const float COLOR_DURATION = 1.25f;

	// Game object reference.
	private ObjectMaker objectMaker;
	
	// Particle pool reference.
	private ParticlePool particlePool;
	
	// Variables for the random blinking.
	private Color[] colors;
	private float colorT = 0.0f;
	
	// Particle group to use as effect when assigned.
	private ParticleGroupPrime particleGroup;
	private Vector3 particleOffset = Vector3.zero;
	private bool particlePlayed = false;
	
	// Whether we're in a stack.
	private bool inStack = false;
	
	// Match index.
	private int goalIndex = -1;
	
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
		
		// Get references.
		objectMaker = (ObjectMaker)FindObjectOfType(typeof(ObjectMaker));
		// The wild block has no colour of its own. Any index passed in is replaced with -1, and
		// the block data is read for that index.
		particlePool = (ParticlePool)FindObjectOfType(typeof(ParticlePool));
		
		index = -1;
		blockData = objectMaker.getBlockData(index);
		
		base.init(index, col, row, crateBool, blockData, nGrid, pManager, batch, crateBatch);
		
		grownPowerupType = GrownPowerupTypes.Type.WildBlock;
		
		// Init.
		goalIndex = -1;
		
		// The block cycles through block data indices 0 to 5. This assumes at least six colours
		// exist.
		colors = new Color[6];
		for(int i = 0; i < colors.Length; i++) {
			colors[i] = objectMaker.getBlockData(i).blockColor;
		}
		
		particleGroup = null;
		// This places the particles half a block below the centre. For example, a block size of
		// (2,2,2) gives (0,-1,0).
		particleOffset = Vector3.Scale(Vector3.down * 0.5f, blockSize);
		particlePlayed = false;
		inStack = false;
	}
	
	/// <summary>
	/// Externals the update.
	/// </summary>
	/// <param name='deltaTime'>
	/// Delta time.
	/// </param>
	public override void externalUpdate(float deltaTime) {
		base.externalUpdate(deltaTime);
		
		// See if a match index has been assigned.
		if(goalIndex >= 0) {
			// Figure color from given data.
			Color newColor = Color.Lerp(mainModel.renderer.material.color, objectMaker.getBlockData(goalIndex).blockColor, 0.5f);
			setBlinkColor(newColor);
			
			// Update particle position.
			if(particleGroup) {
				particleGroup.setPosition(transform.position + particleOffset);
			}
		}
		else if(colors != null) {
			// Update color loop.
			colorT += deltaTime;
			// colorT wraps to stay within one 1.25 s cycle.
			while(colorT >= COLOR_DURATION) {
				// Keep.
				colorT -= COLOR_DURATION;
			}
			
			// Each colour gets 1.25 / 6 ≈ 0.208 s. At colorT 0.5, totalT is 2.4, which blends
			// colour 2 to colour 3 at 0.4.
			float colorLength = COLOR_DURATION / (colors.Length * 1.0f);
			float totalT = colorT / colorLength;
			
			int startI = Mathf.FloorToInt(totalT) % colors.Length;
			// In the last segment endI wraps to 0. For example, totalT 5.4 blends colour 5 toward
			// colour 0.
			int endI = Mathf.CeilToInt(totalT) % colors.Length;
			// This keeps only the fraction. An exact whole number becomes 1.0, which is harmless
			// because startI then equals endI.
			while(totalT > 1.0f) {
				totalT--;
			}
			
			Color newColor = Color.Lerp(colors[startI], colors[endI], totalT);
			setBlinkColor(newColor);
		}
	}
	
	/// <summary>
	/// Notified of the color to match.
	/// </summary>
	/// <param name='index'>
	/// Index.
	/// </param>
	public void notifyMatchIndex(int index) {
		// Set index.
		goalIndex = index;
		
		// See if the special can be played now.
		playParticleEffect();
	}
	
	/// <summary>
	/// Landeds the on stack.
	/// </summary>
	public void LandedOnStack () {
		// The particle effect needs both a goal index and a landing on the stack. Whichever
		// arrives second triggers it.
		inStack = true;
		
		// See if the special can be played now.
		if(goalIndex != -1) {
			playParticleEffect();
		}
	}
	
	/// <summary>
	/// Plas the particle effect.
	/// </summary>
	private void playParticleEffect() {
		// Check conditions.
		if(!particlePlayed && inStack) {
			// Make a particle group to follow this object.
			particleGroup = particlePool.getParticleGroupUsingName("WildBlockGroup");
			if(particleGroup) {
				particleGroup.setPosition(transform.position + particleOffset);
				particleGroup.play(objectMaker.getBlockData(goalIndex).particleHue, objectMaker.getBlockData(goalIndex).particleBrightness);
			}
			
			// This is set even if no group was available, so the effect is tried only once per
			// match.
			particlePlayed = true;
		}
	}
	
	/// <summary>
	/// Gets the goal color.
	/// </summary>
	/// <returns>
	/// The goal color.
	/// </returns>
	public int getGoalIndex() {
		return goalIndex;
	}
	
	/// <summary>
	/// Ends the match.
	/// </summary>
	public override void endMatch() {
		base.endMatch();
		
		// These are reset so a pooled wild block can play its effect again when reused.
		particleGroup = null;
		particlePlayed = false;
		
		inStack = false;
	}
}
