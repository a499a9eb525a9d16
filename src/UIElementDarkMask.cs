/*
 * Closes the current screen when the dark mask is touched, but only if a UI manager and a current
 * screen both exist.
 */
using UnityEngine;

public class UIElementDarkMask : MonoBehaviour
{
	public void touchOnDarkMask()
	{
        if (UIManagerMS.Instance && UIManagerMS.Instance.CurrentScreen)
		{
			UIManagerMS.Instance.CurrentScreen.OnBtnClose();
		}
	}
}
