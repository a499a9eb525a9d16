using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Obstacle switch the player can hit to rotate logic gaps on the path.
/// </summary>
public class Obs_Switch : Obstacle {
	
	// Settings.
	public Renderer mainRenderer;
	public Material[] switchMaterials;
	public Material[] slatMaterials;
	
	private List<ConnectionInformation> connectedFences;
	
	private static Notify notify = null;
	protected override void Awake() {
		if(notify == null) {
			notify = new Notify(this.GetType().Name);
		}
		base.Awake ();
	}

	public override void init () {
		base.init ();
		
		obstacleType = ObstacleTypes.Type.Switch;
	}
	
	/// <summary>
	/// Sets the index.
	/// </summary>
	/// <param name='index'>
	/// Index.
	/// </param>
	/// <param name='grid'>
	/// Grid.
	/// </param>
	public void setIndex(int index, Grid grid) {
		// Set material to match given index.
		mainRenderer.material = switchMaterials[index];
		// The index must be valid in both switchMaterials and slatMaterials. connectedFences must
		// already have been built by applyTags.
		for(int i = 0; i < connectedFences.Count; i++) {
			grid.setFenceIndex(connectedFences[i].getPosition(), index, slatMaterials[index]);
		}
	}
	
	/// <summary>
	/// Struct containing connection information.
	/// </summary>
	private struct ConnectionInformation {
		
		private Vector2 position;
		private bool permanent;
		
		public ConnectionInformation(Vector2 pos, bool perm) {
			position = pos;
			permanent = perm;
		}
		
		public Vector2 getPosition() {
			return position;
		}
		
		public bool getPermanent() {
			return permanent;
		}
	}
	
	/// <summary>
	/// Applies the tags.
	/// </summary>
	/// <param name='namesToValues'>
	/// Names to values.
	/// </param>
	public override void applyTags(Dictionary<string, string> namesToValues) {
		base.applyTags(namesToValues);
		
		// The list is rebuilt on every call, so any earlier connections are dropped.
		connectedFences = new List<ConnectionInformation>();
		
		// Properties that might apply.
		if(namesToValues == null) {
			return;
		}
		
		foreach (KeyValuePair<string, string> tag in namesToValues) {
			string value = tag.Value;
			
			switch(tag.Key.ToLower()) {
				case "connections": {
					// Should have format of : x,y;x,y;...
					string[] positions = value.Split(';');
					for(int index = 0; index < positions.Length; index++) {
						string[] axis = positions[index].Split(',');
						// A third part is optional and marks whether the fence stays open after
						// the player leaves.
						if(axis.Length == 2 || axis.Length == 3) {
							float xPos = 0.0f;
							float yPos = 0.0f;
							// Positions are parsed as floats here but are used as grid cells.
							if(float.TryParse(axis[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out xPos) && float.TryParse(axis[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out yPos)) {
								// A fence is permanent unless the third part parses to an integer
								// other than 1.
								bool perm = true;
								if(axis.Length == 3) {
									// Handle permanent flag.
									int perm_int = 0;
									if(int.TryParse(axis[2], out perm_int)) {
										perm = (perm_int == 1) ? true : false;
									}
								}
								
								ConnectionInformation connInfo = new ConnectionInformation(new Vector2(xPos, yPos), perm);
								connectedFences.Add(connInfo);
							}
						}
						else {
							notify.Error("ERROR: obstacle given invalid position [" + positions[index] + "], expecting length 2 to 3");
						}
					}
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Appends the fence connections.
	/// </summary>
	/// <param name='masterList'>
	/// Master list, by reference.
	/// </param>
	public void appendFenceConnections(ref List<Vector2> masterList) {
		for(int index = 0; index < connectedFences.Count; index++) {
			// This relies on Vector2 equality, so a position is added only once even if several
			// switches share it.
			if(!masterList.Contains(connectedFences[index].getPosition())) {
				masterList.Add(connectedFences[index].getPosition());
			}
		}
	}
	
	public override void onEnter(Grid grid) {
		// Disable all connected fences.
		for(int index = 0; index < connectedFences.Count; index++) {
			// Every connected fence opens while the player is on the switch.
			grid.setFenceEnabled(connectedFences[index].getPosition(), false);
		}
	}
	
	public override void onExit (Grid grid) {
		// Re-enable any fences that are not permanent.
		for(int index = 0; index < connectedFences.Count; index++) {
			// Only non-permanent fences close again, so a permanent fence stays open after the
			// first visit.
			if(connectedFences[index].getPermanent() == false) {
				grid.setFenceEnabled(connectedFences[index].getPosition(), true);
			}
		}
	}
}
