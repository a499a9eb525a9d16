using UnityEngine;
using System.Collections.Generic;

// Store screens: the item lists fill themselves; the screen slides in on enable and pops itself
// once the out transition ends.
public class UIControlStore : UIControlBase
{
	public override void EnableUI(Dictionary<string, string> propertyList = null)
	{
		base.EnableUI(propertyList);
		playScreenTransition(true);
	}

	public override bool OnBtnClose()
	{
		if (!base.OnBtnClose())
		{
			return false;
		}

		isInTransition = true;
		playScreenTransition(false, "OnTransitionOutEnd");
		return true;
	}

	public void OnTransitionOutEnd()
	{
		isInTransition = false;
		UIManagerMS.Instance.PopScreen();
	}

	public override void OnEscapeButtonClickedHigh()
	{
		if (UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled)
		{
			OnBtnClose();
			UIManagerMS.escapeHandled = true;
		}
	}
}
