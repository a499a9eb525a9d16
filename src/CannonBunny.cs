/*
 * Moves a projectile across a grid in hops, one row per hop, and clears its target matchable when
 * it lands on the player's cell. On each hop its column snaps to the player's current column. init
 * supplies the grid, player, match stack and callback, and must come before setTarget, which arms
 * a flight. Update then cycles between choosing the next cell, an optional start delay and a short
 * interpolated move, while easing the model's height toward a goal. Leaving the grid ends the
 * flight and deactivates the object.
 */
using UnityEngine;

public class CannonBunny : MonoBehaviour
{
	private readonly float HEIGHT_STRENGTH = 1.5f; 
	private readonly float HEIGHT_THRESHOLD = 0.1f;
	private readonly float moveDuration = 0.1f;

	/// <summary>
	/// moveTime and delayTime use -1 for "not running"; isMoving is true while either is zero or
	/// more.
	/// </summary>
	private float moveTime = -1;
	private float delayTime = -1;
	private float delayDuration = 0f;

	Vector3 fromPos = Vector3.one;
	Vector3 toPos = Vector3.one;

	Quaternion fromRot = Quaternion.identity;
	Quaternion toRot = Quaternion.identity;

	private Grid grid;
	private Player player;
	private MatchStack matchStack;
	private Matchable target;
	private int deltaCol;

	private int currentCol = -1;
	private int currentRow = -1;
	private int deltaRow = -1;
	
	private float goalHeight;
	private bool airborne;
	private bool cleared;
	private bool fired;
	
	public Transform model;
	public SubAnimator subAnimator;
	public string idleAnim = string.Empty;
	public string eatAnim = string.Empty;
	
	private FireCannonCallback cannonCallback;
	
	void Start()
	{
		subAnimator.setDefaultIdle(idleAnim);
		subAnimator.play(idleAnim, false, true);
	}
	
	public void init(Grid nGrid, Player nPlayer, MatchStack nMatchStack, FireCannonCallback callback)
	{
		grid = nGrid;
		player = nPlayer;
		matchStack = nMatchStack;
		cannonCallback = callback;
	}

	private void Update()
	{
		if (!airborne)
		{
			return;
		}

		if (!isMoving())
		{
			fromPos = grid.getPositionAt(currentCol, currentRow);
			fromRot = grid.getRotationAt(currentCol, currentRow);

			// The column jumps straight to the player's column, while the row steps by deltaRow.
			deltaCol = (int)grid.getCellOf(player).x - currentCol;
		
			currentCol += deltaCol;
			currentRow += deltaRow;

			if (!grid.inBounds(currentCol, currentRow))
			{
				airborne = false;
				gameObject.SetActive(false);
			}
			else
			{
				moveTime = 0;
				
				// Only the first hop waits: once the delay elapses, delayDuration is reset to 0,
				// so later hops start at once.
				if (delayDuration > 0)
				{
					delayTime = 0;
				}
				
				toPos = grid.getPositionAt(currentCol, currentRow);
				toRot = grid.getRotationAt(currentCol, currentRow);
				
				// The target is cleared at most once per flight, the first time the new cell
				// matches the player's cell.
				if (!cleared && grid.getCellOf(player) == new Vector2((float)currentCol, (float)currentRow))
				{
					cleared = true;
					matchStack.clearMatchable(target);
					subAnimator.play(eatAnim, false, true);
				}
			}
		}
		else if (moveTime >= 0)
		{
			if (delayTime >= 0)
			{
				delayTime += Time.deltaTime;
				if (delayTime >= delayDuration)
				{
					delayDuration = 0f;
					delayTime = -1;
				}
				else
				{
					return;
				}
			}

			// cannonCallback runs once per flight, on the first frame of real movement after any
			// delay.
			if (!fired)
			{
				fired = true;
				cannonCallback();
			}

			moveTime += Time.deltaTime;
			// t runs from 0 to 1 over moveDuration; 0.05 s into a 0.1 s move, t is 0.5, halfway
			// between the two cells.
			float t = moveTime / moveDuration;
			if (isMoving())
			{
				transform.position = Vector3.Slerp(fromPos, toPos, t);
				transform.rotation = Quaternion.Lerp(fromRot, toRot, t);
			}
			if (moveTime >= moveDuration)
			{
				moveTime = -1;
			}
		}

		Vector3 goal = Vector3.up * goalHeight;
		Vector3 heightDelta = goal - model.localPosition;
		// Each frame the model closes heightDelta times 1.5 times the frame time, until the
		// squared gap is at most 0.1. From a gap of 4 at 0.02 s per frame, it rises 0.12. Delay
		// frames return early and skip this.
		if (heightDelta.sqrMagnitude > HEIGHT_THRESHOLD)
		{
			model.localPosition += (heightDelta * HEIGHT_STRENGTH * Time.deltaTime);
		}
	}
	
	public bool isMoving()
	{
		if (moveTime >= 0 || delayTime >= 0)
		{
			return true;
		}
		
		return false;
	}
	
	public void setTarget(Matchable target, float delay, int startCol, int startRow)
	{
		this.target = target;

		Vector3 targetPos = target.transform.position;
		Vector3 playerPos = grid.getPositionOf(player);
		
		// The model starts 1 unit up and eases toward goalHeight, the straight-line distance from
		// the player to the target.
		model.localPosition = Vector3.up * 1f;
		
		goalHeight = (targetPos - playerPos).magnitude;

		currentCol = startCol;
		currentRow = startRow;
		airborne = false;
		cleared = false;
		fired = false;

		gameObject.SetActive(true);
		
		delayDuration = delay;

		// Setting airborne last means the next Update begins the first hop from startCol,
		// startRow.
		airborne = true;
	}
}
