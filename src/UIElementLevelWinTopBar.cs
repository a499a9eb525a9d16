/*
 * Win results top bar: on enable it sets the title from PRE_LEVEL_TITLE with the current level
 * index and starts its spring widget at its current local x and y; other elements read its star
 * arrays.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIElementLevelWinTopBar : UIElementBase
{
	public UISysFontLabel title = null;
	public SpringWidget topBar = null;
	
	public UISprite[] starBGs;
	
	public UISprite[] starSprites;
	
	public override void Enable(Dictionary<string, string> propertyList)
	{
		
		int levelIndex = GameData.Instance.getCurrentLevelIndex();
		
		title.Text = TextManager.Instance.getStringWithParams(this.controller.GetUIIdentifier(), "PRE_LEVEL_TITLE", levelIndex);

		this.topBar.Init((new Vector2(this.topBar.transform.localPosition.x, this.topBar.transform.localPosition.y)));
	}
}
