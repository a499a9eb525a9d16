/*
 * Map nodes take touches through InputManager. Start registers the node when a manager exists and
 * keeps one finger at a time. pressed(true) runs when that finger goes down and pressed(false)
 * when it is lost, but released() runs only when it lifts without a cancel; subclasses override
 * these and the unlock hooks. addGate puts a gate child on the node, OpenGate unregisters the
 * gate, sends it away and runs the unlock chain that ends in
 * MapManager.NodeUnlockedAnimationFinished, and Unload unregisters both handlers before destroying
 * the object.
 */
using System.Collections.Generic;
using UnityEngine;

// A node on the world map (a level or a letter).
public abstract class MapNode : MonoBehaviour, IInputHandler
{
	public GameObject tweenTarget;

	protected InputManager inputManager;
	protected Vector3 originPos;
	protected Vector3 originScale;
	protected bool isNodeLocked = true;
	protected MapLocation mapLocation;
	protected string mLevelName = string.Empty;
	protected LevelType levelType;
	protected Gate gate;

	/// <summary>
	/// -2 means no finger is held, so a second touch is refused until the first one ends.
	/// </summary>
	private int fingerID = -2;

	protected virtual void Start()
	{
		inputManager = MapManager.Instance.inputManager;
		if (inputManager != null)
		{
			inputManager.registerHandler(this);
		}
		originPos = transform.position;
		originScale = transform.localScale;
	}

	bool IInputHandler.acceptFingerDown(int id, Vector3 localPos)
	{
		if (fingerID == -2)
		{
			fingerID = id;
			pressed(true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returning false means a finger that slides onto the node never presses it; only a touch that
	/// starts on it does.
	/// </summary>
	bool IInputHandler.acceptFingerEntered(int id, Vector3 localPos)
	{
		return false;
	}

	void IInputHandler.fingerStayed(int id, Vector3 localPos)
	{
	}

	/// <summary>
	/// A finger sliding off the node unpresses it without a tap, because released() is not called
	/// here.
	/// </summary>
	bool IInputHandler.releaseFingerLeft(int id)
	{
		if (fingerID == id)
		{
			fingerID = -2;
			pressed(false);
			return true;
		}
		return false;
	}

	void IInputHandler.fingerUp(int id, bool wasCancel)
	{
		if (fingerID == id)
		{
			fingerID = -2;
			pressed(false);
			// A cancelled touch is not a tap.
			if (!wasCancel)
			{
				released();
			}
		}
	}

	/// <summary>
	/// Another handler taking the finger unpresses the node, and it counts as no tap.
	/// </summary>
	void IInputHandler.fingerStolen(int id)
	{
		if (fingerID == id)
		{
			fingerID = -2;
			pressed(false);
		}
	}

	GameObject IInputHandler.getGameObject()
	{
		return gameObject;
	}

	int IInputHandler.getPriority()
	{
		return 1;
	}

	bool IInputHandler.getEnabled()
	{
		return enabled && gameObject.activeInHierarchy;
	}

	public virtual void released()
	{
	}

	public virtual void pressed(bool isPressed)
	{
	}

	public virtual bool Locked
	{
		get { return isNodeLocked; }
		set { isNodeLocked = value; }
	}

	public virtual LevelType LevelType
	{
		get { return levelType; }
		set { levelType = value; }
	}

	public MapLocation MapLocation
	{
		get { return mapLocation; }
		set { mapLocation = value; }
	}

	public string LevelName
	{
		get { return mLevelName; }
		set { mLevelName = value; }
	}

	// True while a gate blocks this node.
	public bool HasGate
	{
		get { return gate != null; }
	}

	/// <summary>
	/// The base version has no animation: it unlocks and reports finished at once. Animating
	/// overrides can end with UnlockAnimationFinished so MapManager still hears of it.
	/// </summary>
	public virtual void PlayUnlockAnimation()
	{
		Locked = false;
		UnlockAnimationFinished();
	}

	public virtual void UnlockAnimationFinished()
	{
		MapManager.Instance.NodeUnlockedAnimationFinished();
	}

	public virtual void NotifyCameraIsRotating()
	{
	}

	public virtual void GetBatchableGameObjects(ref List<GameObject> woodObjects, ref List<GameObject> starObjects)
	{
	}

	// The gate is a child of the node, so Gate.ShouldUnlockLevelNode finds the node as its parent.
	public void addGate(string gateTicketStoreID)
	{
		// A node never gets a second gate, and nothing happens when MapManager has no gate prefab.
		if (gate != null || MapManager.Instance.gateReference == null)
		{
			return;
		}
		GameObject go = Instantiate(MapManager.Instance.gateReference) as GameObject;
		// The prefab's local position is read before parenting and set again after it, so it
		// becomes the offset from the node; setting the parent alone keeps the world position
		// instead.
		Vector3 offset = go.transform.localPosition;
		go.transform.parent = transform;
		go.transform.localPosition = offset;
		gate = go.GetComponent<Gate>();
		// The gate copies the location the node has now, so MapLocation must be set before
		// addGate.
		gate.MapLocation = mapLocation;
		gate.GateTicketStoreID = gateTicketStoreID;
	}

	// The gate walks away and the node unlocks; used once its ticket is held.
	public void OpenGate()
	{
		if (gate == null)
		{
			return;
		}
		if (inputManager != null)
		{
			// The gate is unregistered before the reference is cleared, because afterwards Unload
			// can no longer reach it.
			inputManager.unregisterHandler(gate);
		}
		gate.WalkAway();
		// Clearing the gate makes HasGate false before the unlock starts.
		gate = null;
		PlayUnlockAnimation();
	}

	public void Unload()
	{
		if (inputManager != null)
		{
			inputManager.unregisterHandler(this);
		}
		// The gate is a handler of its own, so it is unregistered separately; destroying this
		// object also destroys the gate child.
		if (gate != null && inputManager != null)
		{
			inputManager.unregisterHandler(gate);
		}
		Destroy(gameObject);
	}
}
