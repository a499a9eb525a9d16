/*
 * Touch handler that sends a configurable message when its object is tapped, either on finger down
 * or on finger up. It registers with the InputManager found in Start and unregisters in OnDestroy.
 * touchID tracks the one finger it owns, with -2 meaning none, and is cleared when that finger
 * leaves, lifts or is stolen.
 */
using UnityEngine;

public class TouchMeAlert : MonoBehaviour, IInputHandler
{
	public GameObject messageReciever;
	public string fireMessageName = "TouchedAlert";
	
	public bool fireOnDown = true;
	
	/// <summary>
	/// -2 marks no finger held; only the first finger down is taken until it is released.
	/// </summary>
	private int touchID = -2;
	
	///////////////////////////
	// IInputHandler Members
	///////////////////////////
	bool IInputHandler.acceptFingerDown(int id, Vector3 localPos)
	{
		if (touchID == -2)
		{
			touchID = id;
			
			if (fireOnDown)
			{
				fireEvent();
			}
			
			return true;
		}

		// A second finger while one is held is still accepted, but it is neither stored nor fired
		// on.
		return true;
	}
	
	bool IInputHandler.acceptFingerEntered(int id, Vector3 localPos)
	{
		// Fingers sliding in from elsewhere are refused; only a press that begins here counts.
		return false;
	}
	
	void IInputHandler.fingerStayed(int id, Vector3 localPos)
	{
	}
	
	bool IInputHandler.releaseFingerLeft(int id)
	{
		if (touchID == id)
		{
			touchID = -2;
		}
		
		return false; // this handler doesn't use the "released" state, because it's all or nothing.
	}
	
	void IInputHandler.fingerUp(int id, bool wasCancel)
	{
		if (touchID == id)
		{
			touchID = -2;
			
			// With fireOnDown off, the message is sent only if the finger lifts without leaving
			// first, since leaving clears touchID; wasCancel is not checked, so a cancelled touch
			// fires too.
			if (!fireOnDown)
			{
				fireEvent();
			}
		}
	}
	
	void IInputHandler.fingerStolen(int id)
	{
		if (touchID == id)
		{
			touchID = -2;
		}
	}
	
	GameObject IInputHandler.getGameObject()
	{
		return this.gameObject;
	}
	
	int IInputHandler.getPriority()
	{
		return 10;
	}
	
	bool IInputHandler.getEnabled()
	{
		// Uses activeSelf, so an object under an inactive parent still reports enabled.
		return this.gameObject.activeSelf;
	}	
	///////////////////////////
	// Inherited Members
	///////////////////////////
	void Start () 
	{
		InputManager inputMngr = (InputManager)GameObject.FindObjectOfType(typeof(InputManager));
		if(inputMngr)
			inputMngr.registerHandler(this);
	}
	
	void fireEvent()
	{
		GameObject recvGameObject = this.gameObject;
		if(messageReciever)
			recvGameObject = messageReciever;
		recvGameObject.SendMessage(fireMessageName, UnityEngine.SendMessageOptions.DontRequireReceiver);
	}
	
	
	void OnDestroy()
	{
		InputManager inputMngr = (InputManager)GameObject.FindObjectOfType(typeof(InputManager));
		if(inputMngr)
			inputMngr.unregisterHandler(this);
	}
}
