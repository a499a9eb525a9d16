/*
 * Sets the assigned scroll bar's scroll value from a given float.
 */
using UnityEngine;

public class UIElementScrollBar : UIElementBase
{
	public UIScrollBar scrollBar;
	
	public void SetPosition(float f)
	{
		scrollBar.scrollValue = f;
	}
}
