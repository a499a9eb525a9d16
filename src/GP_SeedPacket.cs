using UnityEngine;

/// <summary>
/// Creates a cross shape on the grid that can change a single block's color.
/// </summary>
public class GP_SeedPacket : GrownPowerup {
	
	//// MEMBERS ////
	
	// Const variables.
	private const float SCROLL_SPEED = 0.05f;
	
	// Reference to player.
	private Player player;
	
	// Particle pool reference.
	private ParticlePool particlePool;
	
	// Display object that scrolls to show what block color is connected.
	public Renderer scrollingRenderer;
	/// <summary>
	/// This is the shared material, so changing its offset scrolls every renderer that uses it.
	/// </summary>
	private Material scrollingMaterial;
	
	// Particle group to use with effect.
	private ParticleGroupPrime particleGroup;
	
	// Color values for particle.
	private int particleHue = 0;
	private int particleBrightness = 0;
	
	// Timer.
	private float effectT = -1.0f;
	/// <summary>
	/// A timer below zero means no effect is running. This default is used only when no expand
	/// particle group is available.
	/// </summary>
	private float effectDuration = 0.65f;
	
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
		soundTypeSupported[(int)SoundType.Apply] = true;
		
		// The Apply sound flag is set before base init. GrownPowerup.applyPowerup reads it to post
		// the Apply event.
		base.init(index, col, row, crateBool, blockData, nGrid, pManager, batch, crateBatch);
		
		grownPowerupType = GrownPowerupTypes.Type.SeedPacket;
		
		// Get a reference to player.
		player = (Player)FindObjectOfType(typeof(Player));
		
		// Get reference to particle pool.
		particlePool = (ParticlePool)FindObjectOfType(typeof(ParticlePool));
		
		// Set self to activate immediately.
		immediate = true;
		
		// Get reference to scrolling material.
		scrollingMaterial = scrollingRenderer.sharedMaterial;
		
		// Store esential data.
		particleHue = blockData.particleHue;
		particleBrightness = blockData.particleBrightness;
		
		// Make envelope movement particles.
		ParticleGroupPrime newParticleGroup = particlePool.getParticleGroupUsingName("SquareEnvelopeGroup");
		// The envelope particles play once, at the cell where the block is created.
		newParticleGroup.setPosition(nGrid.getPositionAt(col, row));
		newParticleGroup.setRotation(nGrid.getRotationAt(col, row));
		// Play.
		newParticleGroup.play(blockData.particleHue, blockData.particleBrightness);
	}
	
	/// <summary>
	/// Externals the update.
	/// </summary>
	/// <param name='deltaTime'>
	/// Delta time.
	/// </param>
	public override void externalUpdate(float deltaTime) {
		base.externalUpdate(deltaTime);
		
		// UV scroll.
		if(scrollingMaterial) {
			// The offset comes from Time.time rather than deltaTime, so it grows by 0.05 every
			// second of game time.
			scrollingMaterial.SetTextureOffset("_MainTex", new Vector2(0.0f, SCROLL_SPEED * Time.time));
		}
		
		// Timer.
		if(effectT >= 0.0f) {
			effectT += deltaTime;
			// The seed packet changes the grid only when the timer runs out, not when the powerup
			// is applied.
			if(effectT >= effectDuration) {
				// End.
				effectT = -1.0f;
				
				// Apply the effect now.
				grid.applySeedPacket(matchIndex, owner, particlePool, particleHue, particleBrightness);
				
				// Clear this powerup off.
				this.endMatch();
			}
		}
	}
	
	/// <summary>
	/// Applys the powerup.
	/// </summary>
	protected override void applyPowerup() {
		base.applyPowerup();
		
		// Expand particle movement.
		particleGroup = particlePool.getParticleGroupUsingName("SquareExpandGroup");
		if(particleGroup) {
			particleGroup.setPosition(cachedTransform.position + cachedTransform.InverseTransformDirection(Vector3.up));
			particleGroup.play(particleHue, particleBrightness);
			
			// The grid is changed three quarters of the way through the particle effect. For
			// example, a 2.0 s group gives 1.5 s.
			effectDuration = particleGroup.getDuration() * 0.75f;
		}
		
		// Start effect timer.
		effectT = 0.0f;
	}
	
	/// <summary>
	/// Ends the powerup.
	/// </summary>
	protected override void endPowerup() {
		// The base call stops any loop sound before the player is released.
		base.endPowerup();
		
		// Tell player to continue movement.
		player.setPauseMovement(false);
		
		// Stop particles.
		if(particleGroup) {
			particleGroup.stop();
		}
	}
}
