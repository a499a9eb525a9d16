/*
 * Moves a simple grid character one cell at a time: moveRelative takes start and end poses from
 * the grid, and Update interpolates the transform between them over moveDuration after an optional
 * delay. A move is in progress while moveTime or delayTime is non-negative, and new moves are
 * refused until both are back at -1. Automated movement steps toward goalCell one cell at a time,
 * columns first, and fires its callback on arrival. The grid is looked up in onPrefabsLoaded,
 * which must run before any move or setCell.
 */
using UnityEngine;

public class SimpleCharacter : World3DMember {

    private Grid grid;
    public Transform modelHandle;

    /// <summary>
    /// Seconds a move lasts; set by setAnimationTiming.
    /// </summary>
    protected float moveDuration = 2f;
    /// <summary>
    /// Elapsed move time; -1 when no move is running.
    /// </summary>
    protected float moveTime = -1f;
	protected float delayDuration;
	/// <summary>
	/// Elapsed delay before a move; moveRelative sets 0, and Update counts it up to delayDuration,
	/// then sets -1.
	/// </summary>
	protected float delayTime = -1f;

    protected int col = -1;
    protected int row = -1;

    protected int lastMoveX = 0;
    protected int lastMoveZ = 0;

    private Vector3 originalScale = Vector3.one;

    protected Vector3 fromPos = Vector3.one;
    protected Vector3 toPos = Vector3.one;
    protected Quaternion fromRot = Quaternion.identity;
    protected Quaternion toRot = Quaternion.identity;

    protected bool doAutomate;
    protected Vector2 goalCell = Vector2.zero;
	protected AutomatedMovementCompleteCallback automatedMovementCallback;
     
    static Notify notify = null;
    void Awake() {
        if(notify == null) {
            notify = new Notify(GetType().Name);
        }
    }
    void Start () {
        // The scale that the per-row scaling in moveRelative multiplies.
        originalScale = modelHandle.localScale;
    }

    /// <summary>
    /// Called when prefabs are done getting preloaded. (and executed by the service locator)
    /// </summary>
    public override void onPrefabsLoaded() {
        grid = GameObject.FindObjectOfType(typeof(Grid)) as Grid;
    }
    
    void Update() {
        if(doAutomate) {
            // Automation issues the next step only when no move is running.
            _updateAutoMove(Time.deltaTime);
        }
        if(moveTime >= 0) {
            // While the delay runs the move clock doesn't advance; e.g. delayDuration 0.1 holds
            // the start pose for the first 0.1 s.
            if(delayTime >= 0) {
				delayTime += Time.deltaTime;
				if(delayTime >= delayDuration) {
					delayTime = -1;
				} else {
					return;
				}
			}
            moveTime += Time.deltaTime;
            float t = moveTime / moveDuration;


            if(isMoving()) {
 				transform.position = Vector3.Slerp(fromPos, toPos, t);
                transform.rotation = Quaternion.Lerp(fromRot, toRot, t);
            }
            // Ends the move and runs the landing hook once moveTime reaches moveDuration.
            if(moveTime >= moveDuration) {
                moveTime = -1;
                onLand();
            }
        }
    }
    
    void _updateAutoMove(float deltaTime) {
        if(isMoving()) { return; }
        Vector2 currentCell = new Vector2(col, row);
        if(goalCell == currentCell) {
            doAutomate = false;
			if(automatedMovementCallback != null) {
				automatedMovementCallback();
			}
        } else {
            Vector2 cellDiff = goalCell - currentCell;
            // Columns first; e.g. from (1,4) to goal (3,1) the difference (2,-3) becomes (1,0)
            // after normalising.
            if(cellDiff.x != 0) { cellDiff.y = 0; } else { cellDiff.x = 0; }
            cellDiff.Normalize();
            // Steps ignore grid connections; an out-of-bounds step returns false and the next
            // frame tries again.
            moveRelative((int)cellDiff.x, (int)cellDiff.y, true);
        }
    }

    public virtual bool moveRelative(int xMove, int zMove, bool ignoreConnections = false) {

        if(isMoving()) {
            return false;
        }
        fromPos = grid.getPositionAt(col, row);
        fromRot = grid.getRotationAt(col, row);
        // Facing changes even when the move is refused for being out of bounds.
        faceDirection(xMove, zMove);

        Vector2 landingCell = new Vector2(col + xMove, row + zMove);

        if(grid.inBounds((int)landingCell.x, (int)landingCell.y, true)) {

            moveTime = 0;
			// The delay starts at zero, so every move first waits delayDuration.
			delayTime = 0;

            lastMoveX = xMove;
            lastMoveZ = zMove;


            col += xMove;
            row += zMove;
            toPos = grid.getPositionAt(col, row);
            toRot = grid.getRotationAt(col, row);

            // Mathf.Lerp clamps its factor to 0..1, so the model scale stays between the original
            // and a quarter of it.
            float normalizedRow = ((row - (grid.getRows() + 1)) / 5f);            
            float rowOffset = Mathf.Lerp(1.00f, 0.25f, normalizedRow);
            modelHandle.localScale = originalScale * rowOffset;            
            
            onMove(xMove, zMove);

            return true;
        } else {
            return false;
        }
    }

    void onMove(int x, int y) {
    }

    void onLand() {
    }



    public void setCell(int col, int row) {
        this.col = col;
        this.row = row;
        modelHandle.position = grid.getPositionAt(col, row);
        modelHandle.rotation = grid.getRotationAt(col, row);
    }

    /// <summary>
    /// Positive x is checked first, then negative z, then negative x; anything else faces 0
    /// degrees, and e.g. (-1,-1) faces 180.
    /// </summary>
    public virtual void faceDirection(int xDir, int zDir) {
        float rotationValue = 0;
        if(xDir > 0) {
            rotationValue = 90;
        } else if(zDir < 0) {
            rotationValue = 180;
        } else if(xDir < 0) {
            rotationValue = 270;
        }
        Vector3 currentEuler = modelHandle.localEulerAngles;
        currentEuler.y = rotationValue;
        modelHandle.localEulerAngles = currentEuler;

    }

    public bool isMoving() {
        if(moveTime >= 0 || delayTime >= 0) { return true; }
        return false;
    }

    public void automateMovementToCell(Vector2 endCell, bool preAnimated, AutomatedMovementCompleteCallback callback = null) {
        // Automation starts on the next Update and replaces any earlier goal and callback.
        goalCell = endCell;
        doAutomate = true;
		automatedMovementCallback = callback;
    }

	public void setAnimationTiming(float newDuration, float newDelay = 0) {
		moveDuration = newDuration;
		delayDuration = newDelay;
	}

    public int getCol() {
        return col;
    }
}
