using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An obstacle that moves the player to one of its connected burrows at random.
/// </summary>
public class Obs_Burrow : Obstacle {
	
	private static Notify notify = null;
	protected override void Awake() {
		if(notify == null) {
			notify = new Notify(this.GetType().Name);
		}
		base.Awake ();
	}

	public override void init () {
		base.init ();
		
		obstacleType = ObstacleTypes.Type.Hole;
	}
	
	// Remembers connection tags.
	private List<Vector2> connectedBurrows;
	
	/// <summary>
	/// Applies the tags.
	/// </summary>
	/// <param name='namesToValues'>
	/// Names to values.
	/// </param>
	public override void applyTags(Dictionary<string, string> namesToValues) {
		base.applyTags(namesToValues);
		
		// The list is rebuilt on every call, even when the tags are null, so earlier connections
		// are always dropped.
		connectedBurrows = new List<Vector2>();
		
		// Properties that might apply.
		if(namesToValues == null) {
			return;
		}
		
		foreach (KeyValuePair<string, string> tag in namesToValues) {
			string value = tag.Value;
			
			// Tag keys are compared in lower case, so "Connections" and "connections" both work.
			switch(tag.Key.ToLower()) {
				case "connections": {
					// Should have format of : x,y;x,y;...
					string[] positions = value.Split(';');
					for(int index = 0; index < positions.Length; index++) {
						string[] axis = positions[index].Split(',');
						if(axis.Length == 2) {
							int xPos = 0;
							int yPos = 0;
							// Entries with two parts that are not numbers are dropped without an
							// error.
							if(int.TryParse(axis[0], out xPos) && int.TryParse(axis[1], out yPos)) {
								connectedBurrows.Add(new Vector2(xPos, yPos));
							}
						}
						else {
							notify.Error("ERROR: obstacle given invalid position [" + positions[index] + "], expecting length 2");
						}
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
		// With no connections, the index is 0 and fails the check below, so the player stays where
		// they are.
		int burrowIndex = Random.Range(0, connectedBurrows.Count);
		
		Vector2 dest = new Vector2(charX, charZ);
		if(burrowIndex < connectedBurrows.Count) {
			dest = connectedBurrows[burrowIndex];
		}
		
		// The move is relative. For example, the destination (5,2) from (3,4) gives a move of
		// (2,-2).
		xMove = (int)dest.x - charX;
		zMove = (int)dest.y - charZ;
		// Connections are ignored, so the jump can cross cells that are not linked to this one.
		ignoreConnections = true;
		soundTriggerName = string.Empty;
	}
}
