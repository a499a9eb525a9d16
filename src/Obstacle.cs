/*
 * Abstract base for static grid obstacles, filling in IGridValue with defaults: no movement
 * change, every direction allowed in and out, and no reaction to entering, leaving or turns.
 * Subclasses set obstacleType and override the hooks they need. The grid type is the obstacle type
 * shifted by 25, so Ramp (1) reports grid type 26.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Obstacle : MonoBehaviour, IGridValue
{
	private const int OBSTACLE_GRID_TYPE_OFFSET = 25;

	protected ObstacleTypes.Type obstacleType;
	public float height = 0f;
	public Transform cachedTransform;

	protected Obstacle() {}//just to suppress the baseclass initialiser warning

	protected virtual void Awake()
	{
		cachedTransform = transform;
	}
	
	public virtual void init()
	{
	}

	public void externalUpdate(float deltaTime){}

	public ObstacleTypes.Type getObstacleType() {
		return obstacleType;
	}

	public virtual void applyTags(Dictionary<string, string> namesToValues) 
	{
		if (namesToValues == null) {return;}
	}

	/// <summary>
	/// By default the character stays in place: zero move, connections respected and an empty sound
	/// trigger.
	/// </summary>
	public virtual void setMovement(Grid grid, int charX, int charZ, int xCharDir, int zCharDir, out int xMove, out int zMove, 
									out bool ignoreConnections, out string soundTriggerName) {
		xMove = 0;
		zMove = 0;
		ignoreConnections = false;
		soundTriggerName = string.Empty;
	}

	public Vector3 getOffset() {
		// Height is measured along the obstacle's own up axis and converted to a world-space
		// offset.
		return transform.TransformDirection(Vector3.up*height);
	}

	public virtual bool validDirectionOut(int dx, int dy) {
		return true;
	}

	public virtual bool validDirectionIn(int dx, int dy, IGridValue fromGridValue) {
		return true;
	}

	public virtual void onEnter(Grid grid) {
		
	}

	public virtual void onExit(Grid grid) {
		
	}

	public void turnTaken(int turns) 
	{
	}

	public LevelParser.GridTypes getGridType() {
		return (LevelParser.GridTypes)(OBSTACLE_GRID_TYPE_OFFSET + (int)obstacleType);
	}

	/// <summary>
	/// Detaches from its parent before destroying the object.
	/// </summary>
	public void removeFromScene() 
	{
		if (transform) {
			transform.parent = null;
		}
		Destroy(gameObject);
	}

	public virtual bool isStaticObject() {
		return true;
	}
}
