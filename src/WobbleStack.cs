/*
 * Stacks pieces parented to this object in local y by their heights. Each piece has a sideways
 * lean in x and z, which a damped spring pulls toward a goal against the object's local velocity.
 * Four parallel lists hold pieces, heights, leans and lean velocities by index. Each change and
 * each LateUpdate ends in _layout, which places every piece and puts topTransform above the last
 * piece. While sweat is on, its particles follow that top.
 */
using UnityEngine;
using System.Collections.Generic;

// Carries the pieces on the rabbit's back.
public class WobbleStack : MonoBehaviour
{
	public Transform topTransform;

	// How far the top of a full stack leans per unit of rabbit speed, and the most it may lean.
	public float leanPerSpeed = 0.08f;
	public float maxLean = 1.0f;
	public float angularFrequency = 12.0f;
	public float dampingRatio = 0.3f;
	public string sweatGroupName = "SweatGroup";

	/// <summary>
	/// These four lists are indexed alike; add, remove and _forget change them together so their
	/// lengths stay equal.
	/// </summary>
	private List<Transform> pieces = new List<Transform>();
	private List<float> heights = new List<float>();
	private List<Vector2> leans = new List<Vector2>();
	private List<Vector2> leanVelocities = new List<Vector2>();

	/// <summary>
	/// Divides the piece rank in LateUpdate; init keeps it at least 1. Pieces beyond it get a share
	/// above 1.
	/// </summary>
	private int maxHeight = 7;
	private ParticlePool particlePool;
	private ParticleGroupPrime sweatGroup;

	private int noWaggleStart = -1;
	private int noWaggleCount = 0;

	private Vector3 lastPosition;
	private bool hasLastPosition = false;

	public void init(int maxStackHeight, int minMatchHeight, ParticlePool pPool)
	{
		maxHeight = Mathf.Max(1, maxStackHeight);
		particlePool = pPool;
		clear();
	}

	public void addTransform(Transform piece, float height)
	{
		// The piece is reparented and straightened, and the layout runs at once, so the piece
		// appears on top of the stack.
		piece.parent = transform;
		piece.localRotation = Quaternion.identity;
		pieces.Add(piece);
		heights.Add(height);
		leans.Add(Vector2.zero);
		leanVelocities.Add(Vector2.zero);
		_layout();
	}

	public void removeTransform(Transform piece)
	{
		int index = pieces.IndexOf(piece);
		if (index < 0)
		{
			return;
		}
		pieces.RemoveAt(index);
		heights.RemoveAt(index);
		leans.RemoveAt(index);
		leanVelocities.RemoveAt(index);
		_layout();
	}

	// Pieces from start on, count of them, stay upright; a start of -1 lets all of them lean.
	public void setNoWaggleRange(int start, int count)
	{
		noWaggleStart = start;
		noWaggleCount = count;
	}

	// The stack topples: every piece is let go where it is, to fall on its own.
	public void overstack()
	{
		for (int i = 0; i < pieces.Count; i++)
		{
			if (pieces[i])
			{
				// Setting the parent to null keeps each piece's world position.
				pieces[i].parent = null;
			}
		}
		_forget();
	}

	public void clear()
	{
		_forget();
		setSweatActive(false);
	}

	public void setSweatActive(bool val)
	{
		if (val)
		{
			if (sweatGroup == null && particlePool)
			{
				sweatGroup = particlePool.getParticleGroupUsingName(sweatGroupName);
			}
			if (sweatGroup)
			{
				sweatGroup.setPosition(_topPosition());
				sweatGroup.play(-1, -1);
			}
		}
		else if (sweatGroup)
		{
			sweatGroup.stop();
			// Clearing the reference makes the next activation fetch a group from the pool again.
			sweatGroup = null;
		}
	}

	// Stands the stack straight at once, e.g. after the rabbit pops out of a burrow.
	public void SnapTop()
	{
		for (int i = 0; i < leans.Count; i++)
		{
			leans[i] = Vector2.zero;
			leanVelocities[i] = Vector2.zero;
		}
		// The next LateUpdate then reads zero velocity, instead of treating a jump as motion.
		hasLastPosition = false;
		_layout();
	}

	void LateUpdate()
	{
		float deltaTime = Time.deltaTime;
		Vector3 position = transform.position;
		Vector3 velocity = Vector3.zero;
		if (hasLastPosition && deltaTime > 0f)
		{
			// This is velocity in local space; only x and z feed the lean.
			velocity = transform.InverseTransformDirection(position - lastPosition) / deltaTime;
		}
		lastPosition = position;
		hasLastPosition = true;

		for (int i = 0; i < leans.Count; i++)
		{
			Vector2 lean = leans[i];
			Vector2 leanVelocity = leanVelocities[i];
			if (_isNoWaggle(i))
			{
				lean = Vector2.zero;
				leanVelocity = Vector2.zero;
			}
			else
			{
				// Higher pieces trail further behind the rabbit's motion.
				float share = (i + 1) / (float)maxHeight;
				// Example: local x speed 5, piece index 2 and maxHeight 7 give a share of 3/7. The
				// goal x is then -5 × 0.08 × 3/7 ≈ -0.171, under the limit of 0.43.
				Vector2 goal = new Vector2(-velocity.x, -velocity.z) * leanPerSpeed * share;
				float limit = maxLean * share;
				if (goal.magnitude > limit)
				{
					goal = goal.normalized * limit;
				}
				// Each axis runs its own spring with the same frequency and damping.
				WelleniaMath.calcDampedSimpleHarmonicMotion(ref lean.x, ref leanVelocity.x, goal.x, deltaTime, angularFrequency, dampingRatio);
				WelleniaMath.calcDampedSimpleHarmonicMotion(ref lean.y, ref leanVelocity.y, goal.y, deltaTime, angularFrequency, dampingRatio);
			}
			leans[i] = lean;
			leanVelocities[i] = leanVelocity;
		}
		_layout();

		if (sweatGroup)
		{
			sweatGroup.setPosition(_topPosition());
		}
	}

	private bool _isNoWaggle(int index)
	{
		// A negative start turns the range off.
		return noWaggleStart >= 0 && index >= noWaggleStart && index < noWaggleStart + noWaggleCount;
	}

	private void _layout()
	{
		float y = 0f;
		Vector2 lean = Vector2.zero;
		for (int i = 0; i < pieces.Count; i++)
		{
			// The lean stays set after the loop, so the top follows the last piece. With no
			// pieces, the top sits at this object's origin.
			lean = leans[i];
			if (pieces[i])
			{
				pieces[i].localPosition = new Vector3(lean.x, y, lean.y);
			}
			y += heights[i];
		}
		if (topTransform)
		{
			topTransform.localPosition = new Vector3(lean.x, y, lean.y);
		}
	}

	private Vector3 _topPosition()
	{
		return topTransform ? topTransform.position : transform.position;
	}

	private void _forget()
	{
		pieces.Clear();
		heights.Clear();
		leans.Clear();
		leanVelocities.Clear();
		noWaggleStart = -1;
		noWaggleCount = 0;
		_layout();
	}
}
