using UnityEngine;

// The map's touch handler: drags the map camera sideways and pans it on request.
public class MapNodeTouch : MonoBehaviour, IInputHandler
{
	private InputManager inputManager;
	private int fingerID = -2;
	private Vector3 lastScreenPos;

	private bool isPanning = false;
	private float panT;
	private float panDuration;
	private Vector3 panFrom;
	private Vector3 panTo;
	private MonoBehaviour panCallbackObj;
	private string panCallbackMethod;

	// Registered while the map is shown: a level's swipe controls clear the handlers meanwhile.
	private void OnEnable()
	{
		inputManager = MapManager.Instance.inputManager;
		if (inputManager != null)
		{
			inputManager.registerHandler(this);
		}
	}

	private void OnDisable()
	{
		fingerID = -2;
		if (inputManager != null)
		{
			inputManager.unregisterHandler(this);
		}
	}

	// Moves the camera's look position over duration seconds, then sends callbackMethod to callbackObj.
	public void PanCamera(Vector3 from, Vector3 to, float duration, MonoBehaviour callbackObj, string callbackMethod)
	{
		panFrom = from;
		panTo = to;
		panDuration = duration;
		panT = 0f;
		panCallbackObj = callbackObj;
		panCallbackMethod = callbackMethod;
		isPanning = true;
		if (duration <= 0f)
		{
			_endPan();
		}
	}

	private void Update()
	{
		if (isPanning)
		{
			panT += Time.deltaTime;
			if (panT >= panDuration)
			{
				_endPan();
			}
			else
			{
				MapManager.Instance.SetCameraLookPos(Vector3.Lerp(panFrom, panTo, Mathf.SmoothStep(0f, 1f, panT / panDuration)));
			}
		}
	}

	private void _endPan()
	{
		isPanning = false;
		MapManager.Instance.SetCameraLookPos(panTo);
		if (panCallbackObj != null && !string.IsNullOrEmpty(panCallbackMethod))
		{
			panCallbackObj.SendMessage(panCallbackMethod, SendMessageOptions.DontRequireReceiver);
		}
	}

	private bool canDrag()
	{
		return MapManager.Instance.CanDragMap && !isPanning;
	}

	bool IInputHandler.acceptFingerDown(int id, Vector3 localPos)
	{
		if (fingerID != -2 || !canDrag())
		{
			return false;
		}
		fingerID = id;
		lastScreenPos = inputManager.requestScreenPosition(id);
		return true;
	}

	bool IInputHandler.acceptFingerEntered(int id, Vector3 localPos)
	{
		return ((IInputHandler)this).acceptFingerDown(id, localPos);
	}

	void IInputHandler.fingerStayed(int id, Vector3 localPos)
	{
		if (fingerID != id)
		{
			return;
		}
		Vector3 pos = inputManager.requestScreenPosition(id);
		if (canDrag())
		{
			// The ground point under the finger stays under it: the camera moves by the opposite
			// of the finger's movement on the ground, along X only.
			Vector3 delta = MapManager.Instance.ScreenToGround(pos) - MapManager.Instance.ScreenToGround(lastScreenPos);
			Vector3 look = MapManager.Instance.GetCameraLookPos();
			look.x -= delta.x;
			MapManager.Instance.SetCameraLookPos(look);
		}
		lastScreenPos = pos;
	}

	bool IInputHandler.releaseFingerLeft(int id)
	{
		return false;
	}

	void IInputHandler.fingerUp(int id, bool wasCancel)
	{
		if (fingerID == id)
		{
			fingerID = -2;
		}
	}

	void IInputHandler.fingerStolen(int id)
	{
		if (fingerID == id)
		{
			fingerID = -2;
		}
	}

	GameObject IInputHandler.getGameObject()
	{
		return gameObject;
	}

	int IInputHandler.getPriority()
	{
		return 10;
	}

	bool IInputHandler.getEnabled()
	{
		return enabled && gameObject.activeInHierarchy;
	}
}
