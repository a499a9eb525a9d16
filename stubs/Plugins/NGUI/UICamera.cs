// Replacement of NGUI: UICamera.
using UnityEngine;

// The component on the UI camera. The host finds the tapped object and sends it OnPress/OnClick,
// setting currentTouchID first; a tap that hits nothing goes to fallThrough.
public class UICamera : MonoBehaviour
{
	public static int currentTouchID = -1;
	public static GameObject fallThrough;

	public bool allowMultiTouch = true;
}
