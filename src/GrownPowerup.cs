using UnityEngine;
using System;
using System.Collections.Generic;
using Fabric;

/// <summary>
/// Base class for all powerups to be grown on grid. Powerups are created when a crate is destroyed. 
/// While on the grid powerups have the same properties as blocks and connect to other types of blocks but not powerups.
/// </summary>
public abstract class GrownPowerup : Block {
	//// MEMBERS ////

	// Type of powerup.
	protected GrownPowerupTypes.Type grownPowerupType = GrownPowerupTypes.Type.NONE;
	
	// Sound support.
	protected enum SoundType {
		Apply = 0,
		Loop
	};
	/// <summary>
	/// The size must match the number of SoundType members, because the array is indexed by them.
	/// </summary>
	protected bool[] soundTypeSupported = new bool[2];
	
	private static Notify notify = null;
	private void Awake() {
		if(notify == null) {
			notify = new Notify(this.GetType().Name);
		}
	}
	
	/// <summary>
	/// Init the specified col, row and blockData.
	/// </summary>
	/// <param name='col'>Position of the block.</param>
	/// <param name='row'>Position of the block.</param>
	/// <param name='blockData'>Block data.</param>
	/// <param name='pManager'>Reference to the pool manager.</param>
	/// <param name='batch'>Reference to the shader batch system.</param>
	public override void init(int index, int col, int row, bool crateBool, BlockData blockData, Grid nGrid, PoolManager pManager, ShaderBatch batch, ShaderBatch crateBatch) {
		// Every grown powerup model is turned 45 degrees about the vertical axis after base setup.
		base.init(index, col, row, crateBool, blockData, nGrid, pManager, batch, crateBatch);
		
		// Set values.
		mainModel.transform.localEulerAngles = Vector3.up * 45.0f;
	}
	
	/// <summary>
	/// Apply effect of powerup to game.
	/// </summary>
	protected virtual void applyPowerup() {
		// SFX.
		if(soundTypeSupported[(int)SoundType.Apply]) {
			// The event name is the member name, for example "PowerUps/GP_SeedPacket/Apply".
			_playSound(SoundType.Apply);
		}
		if(soundTypeSupported[(int)SoundType.Loop]) {
			_playSound(SoundType.Loop);
		}
	}
	
	/// <summary>
	/// Ends the given powerup.
	/// </summary>
	protected virtual void endPowerup() {
		// SFX.
		if(soundTypeSupported[(int)SoundType.Loop]) {
			// Only the Loop sound is stopped. The Apply sound is fired once and left to finish.
			_stopSound(SoundType.Loop);
		}
	}
	
	//// GETTERS ////
	
	/// <summary>
	/// Gets type of powerup.
	/// </summary>
	/// <returns>Type of powerup.</returns>
	public GrownPowerupTypes.Type getGrownPowerupType() {
		return grownPowerupType;
	}
	
	//// SUPERCLASS OVERRIDES ////
	
	public override void clear () {
		base.clear();
		// The base clear runs first, and then the powerup applies. A subclass may defer its effect
		// inside applyPowerup.
		applyPowerup();
	}
	
	public override LevelParser.GridTypes getGridType () {
		// Grid types for powerups follow GrownPowerupStart in enum order. For example, WildBlock
		// (2) maps to GrownPowerupStart + 2.
		return LevelParser.GridTypes.GrownPowerupStart + (int)grownPowerupType;
	}
	
	public override void endMatch () {
		base.endMatch();
		// The base match ends before the powerup-specific teardown, so subclasses clean up after
		// the block is released.
		endPowerup();
	}
	
	/// <summary>
	/// For example, a WeedWhacker with match index 3 gives "GRNP-1-3".
	/// </summary>
	public override string getPoolName () {
		return getPoolName (matchIndex);
	}
	
	/// <summary>
	/// Gets the name of the pool.
	/// </summary>
	/// <returns>Name of the pool.</returns>
	/// <param name="nMatchIndex">Match index.</param>
	public override string getPoolName (int nMatchIndex) {
		return "GRNP-" + (int)grownPowerupType + "-" + nMatchIndex;
	}
	
	// SOUND WORK //
	
	/// <summary>
	/// Initiate a sound event.
	/// </summary>
	/// <param name='name'>
	/// Name.
	/// </param>
	/// <param name='play'>
	/// Play.
	/// </param>
	protected void _playSound(string name, bool play) {
		EventManager evManager = EventManager.Instance;
		// With no audio event manager present, the sound request is dropped without an error.
		if(evManager != null) {
			// The key uses the runtime class name, so renaming a powerup class changes which audio
			// events it posts.
			string soundKey = "PowerUps/" + this.GetType().Name + "/" + name;
			evManager.PostEvent(soundKey, (play ? EventAction.PlaySound : EventAction.StopSound));
		}
	}
	
	protected void _playSound(SoundType t) {
		_playSound(t.ToString(), true);
	}
	
	protected void _stopSound(SoundType t) {
		_playSound(t.ToString(), false);
	}
	
	
	
	///// STATIC METHODS /////
		
	/// <summary>
	/// Gets a random type.
	/// </summary>
	/// <returns>
	/// The random type.
	/// </returns>
	public static GrownPowerupTypes.Type getRandomType() {
		// Get a list of all types.
		List<GrownPowerupTypes.Type> possibleTypes = new List<GrownPowerupTypes.Type>();
		// This walks every real type from 0 up to SIZE - 1 and never includes NONE.
		for(int index = 0; index <= (int)(GrownPowerupTypes.Type.SIZE - 1); index++) {
			// Make sure this type is enabled.
			if(isGrownPowerupTypeEnabled((GrownPowerupTypes.Type)index)) {
				possibleTypes.Add((GrownPowerupTypes.Type)index);
			}
		}
		
		if(possibleTypes.Count > 0) {
			// The result is uniform over the enabled types. WildBlock is enabled here, so it can
			// be picked too.
			return possibleTypes[UnityEngine.Random.Range(0, possibleTypes.Count)];
		}
		
		// NONE is returned only when no type is enabled.
		return GrownPowerupTypes.Type.NONE;
	}
	
	/// <summary>
	/// Determines whether a grown powerup type is enabled.
	/// </summary>
	/// <returns>
	/// Returns whether the grown powerup is enabled.
	/// </returns>
	/// <param name='type'>
	/// Given type.
	/// </param>
	public static bool isGrownPowerupTypeEnabled(GrownPowerupTypes.Type type) {
		if(type == GrownPowerupTypes.Type.SeedPacket ||
			type == GrownPowerupTypes.Type.WeedWhacker ||
			type == GrownPowerupTypes.Type.WildBlock) {
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Gets a sprite name to match this type.
	/// </summary>
	/// <returns>
	/// Name of sprite.
	/// </returns>
	/// <param name='type'>
	/// Type.
	/// </param>
	public static string getSpriteName(GrownPowerupTypes.Type type) {
		switch(type) {
			case GrownPowerupTypes.Type.SeedPacket: {
				return "ms_ui_power_color_changer";
			}
			case GrownPowerupTypes.Type.WeedWhacker: {
				return "ms_ui_power_color_collector";
			}
			case GrownPowerupTypes.Type.WildBlock: {
				return "ms_ui_power_wild";
			}
		}
		
		// Any type without a sprite, including NONE, falls through to this marker.
		return "NOT_FOUND";
	}
	
	/// <summary>
	/// Gets name for text localization, matching key found in the language file
	/// </summary>
	public static string getTextKey(GrownPowerupTypes.Type type) {
		switch(type) {
		case GrownPowerupTypes.Type.SeedPacket: {
			return "COLOR_SPLASH";
			}
		case GrownPowerupTypes.Type.WeedWhacker: {
			return "WeedWhacker";
			}
		case GrownPowerupTypes.Type.WildBlock: {
			return "WildBlock";
			}
		}
		
		return "NOT_FOUND";
	}
}

//// SUPPORTING CLASS ////

public class GrownPowerupTypes {
	
	// Types that powerups may be.
	public enum Type {
		/// <summary>
		/// NONE sits outside the 0..SIZE-1 range that the loops use. SIZE must stay last, because
		/// it is used as the count.
		/// </summary>
		NONE = -1,
		SeedPacket = 0,
		WeedWhacker,
		WildBlock,		// Special block, not really a grown powerup.
		SIZE
	}
	
	/// <summary>
	/// Converts a string to type.
	/// </summary>
	/// <param name='name'>
	/// Name.
	/// </param>
	public static Type stringToType(string name) {
		// The name must match the enum member exactly, with the same case. "SIZE" never matches,
		// and unknown names give NONE.
		for(int index = 0; index < (int)Type.SIZE; index++) {
			if(((Type)index).ToString() == name) {
				return (Type)index;
			}
		}
		
		return Type.NONE;
	}
}
