/*
 * A screen that plays its enter transition when enabled; closing, by button or by an unhandled
 * escape while it is current, plays the exit transition, and OnTransitionOutEnd pops the screen
 * once that transition reports back.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIControlLanguage : UIControlBase
{
	
	public UIControlLanguage()
	{
	}
	
	public override void EnableUI(Dictionary<string,string> propertyList = null)
	{
		base.EnableUI(propertyList);
		playScreenTransition(true);
	}
	
	public override bool OnBtnClose()
	{
		if(!base.OnBtnClose()) {
			return false;
		}
		
		isInTransition = true;
		playScreenTransition(false, "OnTransitionOutEnd");
		return true;
	}
	
	public void OnTransitionOutEnd()
	{
		UIManagerMS.Instance.PopScreen();
	}

	public override void OnEscapeButtonClickedHigh()
	{
		if(UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled)
		{	
			OnBtnClose();
			UIManagerMS.escapeHandled = true;
		}
	}

	public override void OnEscapeButtonClickedLow()
	{
	}
}
