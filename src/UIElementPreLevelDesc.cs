using System.Collections.Generic;
using UnityEngine;

public class UIElementPreLevelDesc : UIElementBase
{
	public UISysFontLabel title;
	public UISprite descriptionSprite;
	public UISprite[] starsBG;
	public UISprite starReference;
	public UISprite[] stars;
	
	#region NOTIFY
    static private Notify notify = null;
    protected override void Awake()
    {
        if (notify == null)
            notify = new Notify(GetType().Name);

        base.Awake();

        // The reference star stays hidden until a level has at least one star.
        starReference.gameObject.SetActive(false);
    }
    #endregion
	
	/// <summary>
	/// Init and Enable share the same setup.
	/// </summary>
	public override void Init(Dictionary<string, string> propertyList)
	{
		Enable(propertyList);
	}
	
	public override void Enable(Dictionary<string, string> propertyList)
	{
		base.Enable(propertyList);
	
		// SCORE is used when levelType is absent.
		LevelType type = LevelType.SCORE;
		
		
		if(propertyList != null)
		{
			if (propertyList.ContainsKey("levelType"))
			{
				 // levelType must be the numeric enum value. Convert.ToInt32 throws on other text.
				 type = (LevelType)System.Convert.ToInt32(propertyList["levelType"]);
			}
			
			if(propertyList.ContainsKey("mapID"))
			{
			}
			
			if(propertyList.ContainsKey("nodeID"))
			{
			}
			
			if(propertyList.ContainsKey("starGained"))
			{
				setStars(int.Parse(propertyList["starGained"]));
			}
			
		}
		descriptionSprite.spriteName = GCSDataHelper.getLevelObjectTextureName(type);
		title.Text = TextManager.Instance.getStringWithParams(controller.GetUIIdentifier(), "PRE_LEVEL_TITLE", new object[]{GameData.Instance.getCurrentLevelIndex()});
	}
	
	private void setStars(int num)
	{		
		// Counts above 3 show 3 stars, and zero or less shows none. Both arrays need at least 3
		// entries.
		num = num > 3 ? 3 : num;
		
		UISprite goalSprite		= null;
		UISprite originalSprite = null;
		
		if(num >= 1)
		{
			// setStars never hides the reference star again once it is shown.
			starReference.gameObject.SetActive(true);
		}
		
		for (int i = 0; i < 3; i++)
		{
			
			originalSprite = starsBG[i];
			goalSprite = stars[i];
			
			//Transform.localPosition is readonly so we have to deal with the returned copy instead.
			//Apply the reference GO's z-coordinate to the original position of the stars so that they appear in front of the background of the popup.
			Vector3 pos = originalSprite.transform.localPosition;
			// Only z is taken from the reference, so each star keeps its slot's x and y.
			pos.z = starReference.transform.localPosition.z;
			goalSprite.transform.localPosition = pos;
			goalSprite.transform.localRotation = originalSprite.transform.localRotation;
			
			//Guard SetActive just in case there is something weird going on in one of the prefabs
			if(i < num)
			{
				goalSprite.gameObject.SetActive(true);
			}
			else
			{
				goalSprite.gameObject.SetActive(false);
			}
		}
		
	}
	
	public string LevelTitle
	{
		set
		{
			title.Text = value;
		}
	}
}
