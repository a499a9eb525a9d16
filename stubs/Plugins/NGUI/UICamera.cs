// Replacement of NGUI: UICamera.
using UnityEngine;

// The component on the UI camera. The host finds the tapped object and sends it OnPress/OnClick,
// setting currentTouchID first; a touch that hits nothing goes to fallThrough.
public class UICamera : MonoBehaviour
{
	public static int currentTouchID = -1;
	public static GameObject fallThrough;

	public bool allowMultiTouch = true;

	// The views have no widget colliders, so every device touch falls through: pressed as it
	// begins, released as it ends.
	void Update()
	{
		foreach (Touch touch in Input.touches)
		{
			if (fallThrough == null || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
				continue;
			currentTouchID = touch.fingerId;
			fallThrough.SendMessage("OnPress", touch.phase == TouchPhase.Began, SendMessageOptions.DontRequireReceiver);
		}
	}
}
