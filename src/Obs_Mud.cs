using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A mud obstacle the player moves through in the same direction.
/// </summary>
public class Obs_Mud : Obstacle {

	public override void init () {
		base.init ();
		
		obstacleType = ObstacleTypes.Type.Mud;
	}
	
	/// <summary>
	/// Applies the tags.
	/// </summary>
	/// <param name='namesToValues'>
	/// Names to values.
	/// </param>
	public override void applyTags(Dictionary<string, string> namesToValues) {
		base.applyTags(namesToValues);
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
		// The player keeps going one cell in the direction they entered.
		xMove = xCharDir;
		zMove = zCharDir;
		// Unlike the burrow and the spring, mud respects connections, so a blocked path stops the
		// move.
		ignoreConnections = false;
		soundTriggerName = "Rabbit/Obstacle/Mud";
	}
}
