/*
 * Lets the player choose low, medium or high quality, with a check mark placed beside the chosen
 * option. Each choice opens a confirmation prompt: yes writes the level to PlayerPrefs and
 * SystemManager and exits the app, while no or close moves the mark back to the saved level.
 */
using System.Collections.Generic;

using UnityEngine;

public class UIElementSettingsQualityOptions : UIElementBase
{
	private int qualityLevel;
	public GameObject checkMark;
	public GameObject lowObj;
	public GameObject medObj;
	public GameObject highObj;
	
	public Vector3 offset = new Vector3(10, 0, -20);
	
	public override void Enable (Dictionary<string, string> propertyList)
	{	 
		base.Enable (propertyList);
		
		// Overwrites any inspector value of offset each time the element is enabled.
		offset = new Vector3(10, 5, -20); 
	
		UpdateSelectedState(SystemManager.userSelectedQuality);
	}
	
	private void UpdateSelectedState(int idx)
	{
		switch(idx)
		{
			// -1 uses the low position; other values outside 0 to 2 leave the mark where it is.
			case -1:
				checkMark.transform.localPosition = lowObj.transform.localPosition + offset;
				break;
			
			case 0:
				checkMark.transform.localPosition = lowObj.transform.localPosition + offset;
				break;
			
			case 1:
				checkMark.transform.localPosition = medObj.transform.localPosition + offset;
				break;
			
			case 2:
				checkMark.transform.localPosition = highObj.transform.localPosition + offset;
				break;
		}
	}
	
	public void OnBtnLowQuality()
	{
		UpdateSelectedState(0);
		RestartConfirm(0);
	}
	
	public void OnBtnMediumQuality()
	{
		UpdateSelectedState(1);
		RestartConfirm(1);
	}
	
	public void OnBtnHighQuality()
	{
		UpdateSelectedState(2);
		RestartConfirm(2);
	}
	
	private void RestartConfirm(int level)
	{
		// Held until the prompt is answered, since the callbacks take no arguments.
		qualityLevel = level;
		UIControlPrompt uicp
			= (UIControlPrompt)UIManagerMS.Instance.GoToScreen( ScreenType.ST_PromptSmall, true, null, string.Empty );
		uicp.InitButtons(true, true, true, false);
		uicp.SetMessageLocalized("ARE_YOU_SURE_EXIT");

        uicp.onYesCallback = SaveQualityLevel;
        uicp.onNoCallback = CancelQualityLevel;
        uicp.onCloseCallback = CancelQualityLevel;
	}
	
	private void CancelQualityLevel()
	{
		Debug.LogError("Cancelled");
		
		UpdateSelectedState(SystemManager.userSelectedQuality);
	}
	
	private void SaveQualityLevel()
	{
			PlayerPrefs.SetInt("UserSetQuality",qualityLevel);
			SystemManager.userSelectedQuality = qualityLevel;
			
			SystemManager.Instance.UpdateLoadStatus(1);
			
			SystemManager.Instance.ExitApp();
	} 
}
