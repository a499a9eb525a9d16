using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An obstacle that moves the player automatically.
/// </summary>
public class Obs_Spring : Obstacle {
	
	/// <summary>
	/// Springs move two cells unless a strength tag changes this.
	/// </summary>
	private int strength = 2;
	
	public override void init () {
		base.init ();
		
		obstacleType = ObstacleTypes.Type.Spring;
	}
	
	/// <summary>
	/// Applies the tags.
	/// </summary>
	/// <param name='namesToValues'>
	/// Names to values.
	/// </param>
	public override void applyTags(Dictionary<string, string> namesToValues) {
		base.applyTags(namesToValues);
		
		// Properties that might apply.
		if(namesToValues == null) {
			return;
		}
		
		// Make sure tags were passed.
		foreach (KeyValuePair<string, string> tag in namesToValues) {
			string value = tag.Value;
			
			switch(tag.Key.ToLower()) {
				case "strength": {
					// Should have format of : n
					int val = -1;
					// A value that does not parse leaves the current strength. Zero and negative
					// numbers are accepted as given.
					if(int.TryParse(value, out val)) {
						strength = val;
					}
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Sets the movement.
	/// </summary>
	/// <param name='grid'>
	/// Grid.
	/// </param>
	/// <param name='charX'>
	/// Char x.
	/// </param>
	/// <param name='charZ'>
	/// Char z.
	/// </param>
	/// <param name='xCharDir'>
	/// X char dir.
	/// </param>
	/// <param name='zCharDir'>
	/// Z char dir.
	/// </param>
	/// <param name='xMove'>
	/// X move.
	/// </param>
	/// <param name='zMove'>
	/// Z move.
	/// </param>
	/// <param name='ignoreConnections'>
	/// Ignore connections.
	/// </param>
	public override void setMovement (Grid grid, int charX, int charZ, int xCharDir, int zCharDir, out int xMove, out int zMove, out bool ignoreConnections, out string soundTriggerName) {
		// For example, moving (1,0) with strength 2 gives a move of (2,0).
		xMove = xCharDir * strength;
		zMove = zCharDir * strength;
		// Connections are ignored, so the spring can carry the player over cells that are not
		// linked.
		ignoreConnections = true;
		soundTriggerName = "Obstacle/Spring";
	}
	
	public override void onExit(Grid grid) {
		// Animation.
		animation.Play();
	}
}
