using UnityEngine;

// The half of InputManager that reads the fingers and finds which handler a finger falls on.
public partial class InputManager
{
	// Phase and screen position of a finger (-1 is the mouse, any other id a touch); false when there is none.
	public bool getTouchInfo(int id, out TouchPhase phase, out Vector3 scrPos)
	{
		phase = TouchPhase.Canceled;
		scrPos = Vector3.zero;
		if (id < 0)
		{
			if (!MouseDown && !MouseReleased)
			{
				return false;
			}
			phase = MousePhase;
			scrPos = Input.mousePosition;
			return true;
		}
		Touch[] touches = Input.touches;
		if (id >= touches.Length)
		{
			return false;
		}
		phase = touches[id].phase;
		scrPos = touches[id].position;
		return true;
	}

	// The first enabled handler with a priority in [minPriority, maxPriority) that the finger hits through a camera.
	public IInputHandler findPotentialOwner(Vector3 scrPos, out Ray fingerRay, out int camIndex, out Vector3 localPos, int minPriority, int maxPriority)
	{
		fingerRay = new Ray(Vector3.zero, Vector3.forward);
		camIndex = -1;
		localPos = Vector3.zero;
		for (int h = 0; h < HandlerList.Count; h++)
		{
			IInputHandler handler = HandlerList[h];
			int priority = handler.getPriority();
			if (priority < minPriority)
			{
				continue;
			}
			if (priority >= maxPriority)
			{
				break;
			}
			GameObject go = handler.getGameObject();
			if (!handler.getEnabled() || go == null || !go.activeInHierarchy)
			{
				continue;
			}
			for (int c = 0; c < cameras.Count; c++)
			{
				Camera cam = cameras[c];
				if (cam == null || !cam.enabled || !cam.gameObject.activeInHierarchy)
				{
					continue;
				}
				if (!IgnoreCameraLayers && (cam.cullingMask & (1 << go.layer)) == 0)
				{
					continue;
				}
				Ray ray = cam.ScreenPointToRay(scrPos);
				Vector3 hitLocal;
				if (collisionCheck(ray, handler, out hitLocal))
				{
					fingerRay = ray;
					camIndex = c;
					localPos = hitLocal;
					return handler;
				}
			}
		}
		return null;
	}
}
