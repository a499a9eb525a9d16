using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An obstacle that moves the player on a ramp.
/// </summary>
public class Obs_Ramp : Obstacle {
	
	// XY direction of movement.
	private int xDir = 0;
	/// <summary>
	/// With no direction tag, the ramp points along +y.
	/// </summary>
	private int yDir = 1;
	
	private static Notify notify = null;
	protected override void Awake() {
		if(notify == null) {
			notify = new Notify(this.GetType().Name);
		}
		base.Awake ();
	}

	public override void init () {
		base.init ();
		
		obstacleType = ObstacleTypes.Type.Ramp;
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
		
		foreach (KeyValuePair<string, string> tag in namesToValues) {
			string value = tag.Value;
			
			switch(tag.Key.ToLower()) {
				case "direction": {
					// Should have format of : x,y
					string[] axis = value.Split(',');
					if(axis.Length == 2) {
						// Both parts are cleared before parsing. TryParse also sets a failed part
						// to 0.
						xDir = 0;
						yDir = 0;
						
						if(int.TryParse(axis[0], out xDir) && int.TryParse(axis[1], out yDir)) {
							// This generates rotation until we get a better model.
							float rotationAmount = 0.0f;
							// An x direction takes priority. A ramp with (0,1) is left unrotated.
							if(xDir > 0) {
								rotationAmount = 90.0f;
							}
							else if(xDir < 0) {
								rotationAmount = -90.0f;
							}
							else if(yDir < 0) {
								rotationAmount = 180.0f;
							}
							// Rotate is relative, so this turn is added to whatever rotation the
							// object already has.
							transform.Rotate(new Vector3(0.0f, rotationAmount, 0.0f));
						}
					}
					else {
						notify.Error("ERROR: obstacle gievn invalid direction [" + value + "], expecting length 2");
					}
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Valids the player direction.
	/// </summary>
	/// <returns>
	/// Whether the ramp accepts the given player direction.
	/// </returns>
	/// <param name='playerDir'>
	/// Player direction.
	/// </param>
	public override bool validDirectionIn(int dx, int dy, IGridValue fromGridValue) {
		// Check if input matches the ramp direction.
		if(dx == xDir && dy == yDir) {
			return true;
		}
		
		// Entry against or across the ramp is allowed only when coming from another ramp.
		if(fromGridValue != null && fromGridValue is Obs_Ramp) {
			// Check if we can turn.
			Vector2 otherDir = ((Obs_Ramp)fromGridValue).getDirection();
			// Single-cell steps give a dot product of 0 for a sideways entry and -1 for an entry
			// against the ramp direction.
			float dot = Vector2.Dot(new Vector2(dx, dy), getDirection());
			if(dot == 0.0f) {
				// Check if moving same direction.
				if(otherDir == getDirection()) {
					return true;
				}
				
				// Check if a left or right turn.
				if(otherDir == new Vector2(dx, dy)) {
					return true;
				}
			}
			else if(dot == -1.0f) {
				// Make sure it's going down 180.
				if(getDirection() == otherDir * -1.0f) {
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Gets the direction of this ramp.
	/// </summary>
	/// <returns>
	/// XY direction.
	/// </returns>
	public Vector2 getDirection() {
		return new Vector2(xDir, yDir);
	}
}
