/*
 * Legal screen that transitions in on enable, closes by button or escape through a transition out
 * that pops the screen, and has two buttons opening the privacy and terms URLs read from game
 * parameters.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIControlLegal : UIControlBase
{
	private static Notify notify = null;
	
	public UIControlLegal()
	{
	}
   
   	protected override  void Awake() 
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}	
		
		base.Awake();
	}
	
	public override void EnableUI(Dictionary<string,string> propertyList)
	{
		base.EnableUI();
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
		// Clears the transition flag set in OnBtnClose before popping.
		isInTransition = false;
		UIManagerMS.Instance.PopScreen();
	}
	
	public void OnPrivacy()
	{
		// Without an internet connection the prompt is shown and no URL opens; an empty parameter
		// string opens nothing either.
		if (!UIManagerMS.CheckInternetAndPrompt(true))
			return;
		
		string url = GameData.GetGameParameterString(GameParameters.PRIVACY_URL, "http://www.publisher.example");
		if(url != string.Empty)
		{
			Application.OpenURL(url);
		}
	}
	
	public void OnTerm()
	{
		// Same checks as OnPrivacy, with the TERM_URL parameter.
		if (!UIManagerMS.CheckInternetAndPrompt(true))
			return;
		
		string url = GameData.GetGameParameterString(GameParameters.TERM_URL, "http://www.publisher.example");
		if(url != string.Empty)
		{
			Application.OpenURL(url);
		}	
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
