// Replacement of NGUI: UICamera.
using System.Collections.Generic;
using UnityEngine;

// The component on the UI camera: a device touch goes to the UI collider in front of it, one that hits
// nothing to fallThrough (currentTouchID set first).
public class UICamera : MonoBehaviour
{
	public static int currentTouchID = -1;
	public static GameObject fallThrough;

	public bool allowMultiTouch = true;
	// A touch that moved further (a swipe) clicks nothing.
	public float touchClickThreshold = 40f;

	// The object each finger pressed as it began, and where.
	Dictionary<int, GameObject> pressed = new Dictionary<int, GameObject>();
	Dictionary<int, Vector2> pressedAt = new Dictionary<int, Vector2>();

	// The object a touch meets through this camera (its culling mask) is pressed as the touch begins, released
	// as it ends, and clicked if the touch ends on it no further than touchClickThreshold from where it began.
	void Update()
	{
		foreach (Touch touch in Input.touches)
		{
			if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
				continue;
			currentTouchID = touch.fingerId;
			GameObject current = Raycast(touch.position);
			if (touch.phase == TouchPhase.Began)
			{
				pressed[touch.fingerId] = current;
				pressedAt[touch.fingerId] = touch.position;
				if (current != null)
					current.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
				continue;
			}
			GameObject target;
			if (!pressed.TryGetValue(touch.fingerId, out target) || target == null)
				continue;
			pressed.Remove(touch.fingerId);
			target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			if (target == current && (touch.position - pressedAt[touch.fingerId]).magnitude <= touchClickThreshold)
				target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
	}

	GameObject Raycast(Vector2 position)
	{
		Camera cam = GetComponent<Camera>();
		Ray ray = cam.ScreenPointToRay(position);
		RaycastHit hit;
		if (Physics.Raycast(ray.origin, ray.direction, out hit, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask))
			return hit.collider.gameObject;
		return fallThrough;
	}
}
