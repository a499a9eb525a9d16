using UnityEngine;
using System.Collections.Generic;

//for use with buttons, provides basic functionality to go to screen. 
public class GoToScreen : MonoBehaviour{

	public ScreenType goToScreenType;
	public bool showDarkMask;

	//propertyList keys
	public string[] keys;
	//propertyList values
	public string[] values;
	
	public void onPressed()
	{
		Dictionary<string, string> propertyList = new Dictionary<string,string>();

		// Entries beyond the shorter array are ignored, and a repeated key makes Add throw.
		for(int i = 0; i < Mathf.Min(keys.Length, values.Length); i++)
		{
			propertyList.Add(keys[i], values[i]);
		}
		
		UIManagerMS.Instance.GoToScreen(goToScreenType, showDarkMask, propertyList, string.Empty);
	}
}
