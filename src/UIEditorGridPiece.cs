using UnityEngine;

// A touchable cell (or fence) of the level editor.
public class UIEditorGridPiece : MonoBehaviour, IInputHandler
{
	public GameObject MessageTarget;
	public string FunctionName = "OnGridTouch";

	private bool isEnabled = true;
	// The finger on this piece, -2 for none; it paints the piece once until it leaves.
	private int touchID = -2;
	private InputManager inputManager;

	bool IInputHandler.acceptFingerDown(int id, Vector3 localPos)
	{
		touchID = id;
		fireEvent();
		return true;
	}

	bool IInputHandler.acceptFingerEntered(int id, Vector3 localPos)
	{
		if (touchID == id)
		{
			return false;
		}
		touchID = id;
		fireEvent();
		return true;
	}

	void IInputHandler.fingerStayed(int id, Vector3 localPos)
	{
	}

	// Lets go of a finger that slides off, so the next cell can take it.
	bool IInputHandler.releaseFingerLeft(int id)
	{
		releaseFinger(id);
		return true;
	}

	void IInputHandler.fingerUp(int id, bool wasCancel)
	{
		releaseFinger(id);
	}

	void IInputHandler.fingerStolen(int id)
	{
		releaseFinger(id);
	}

	void releaseFinger(int id)
	{
		if (touchID == id)
		{
			touchID = -2;
		}
	}

	GameObject IInputHandler.getGameObject()
	{
		return gameObject;
	}

	// Asked before the level's swipe controls (10), which take any touch.
	int IInputHandler.getPriority()
	{
		return 0;
	}

	bool IInputHandler.getEnabled()
	{
		return isEnabled && enabled && gameObject.activeInHierarchy;
	}

	void Start()
	{
		inputManager = (InputManager)FindObjectOfType(typeof(InputManager));
		if (inputManager)
		{
			inputManager.registerHandler(this);
		}
	}

	public void setEnabled(bool t)
	{
		isEnabled = t;
	}

	public void unregister()
	{
		if (inputManager)
		{
			inputManager.unregisterHandler(this);
		}
	}

	void OnDestroy()
	{
		unregister();
	}

	void fireEvent()
	{
		if (MessageTarget != null)
		{
			MessageTarget.SendMessage(FunctionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
