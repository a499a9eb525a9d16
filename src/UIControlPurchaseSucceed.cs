/*
 * Runs a purchase-confirmation screen. EnableUI plays the intro and may take closeMessage from the
 * property list. Closing plays the outro, whose end pops the screen and sends closeMessage to
 * messageObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIControlPurchaseSucceed : UIControlBase {

	public GameObject messageObject;
	public string closeMessage = string.Empty;

 	#region UIControlBase implementation
	public override void LoadUI (Dictionary<string, string> propertyList = null)
	{
		base.LoadUI(propertyList);
	}
	public override void EnableUI(Dictionary<string, string> propertyList = null)
	{
		base.EnableUI(propertyList);
		playScreenTransition(true, string.Empty);
		
		if(propertyList != null && propertyList.ContainsKey("closeMessage"))
		{
			closeMessage = propertyList["closeMessage"];
		}
	}
	
	public override bool OnBtnClose ()
	{
		if(!base.OnBtnClose())
			return false;

		isInTransition = true;
		// The end callback named here pops this screen and then relays closeMessage.
		playScreenTransition(false, "OnTransitionOutEnd");
		return true;
	}
	
	public void OnTransitionOutEnd()
	{
		UIManagerMS.Instance.PopScreen();

		if(closeMessage != null)
		{
			if(this.messageObject != null)
			{
				this.messageObject.SendMessage(closeMessage);
			}
		}
	}

	public override void OnEscapeButtonClickedHigh()
	{
		// Acts only when this is the top screen and no other handler has taken this escape press,
		// then marks the press as taken.
		if(UIManagerMS.Instance.CurrentScreen == this && UIManagerMS.escapeHandled == false)
		{
			OnBtnClose();
			UIManagerMS.escapeHandled = true;
		}
	}

	public override void OnEscapeButtonClickedLow ()
	{
	}
	#endregion
}
