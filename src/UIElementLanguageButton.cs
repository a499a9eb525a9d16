/*
 * A single language button: setting Language stores the language and shows its sprite from
 * TextManager, and a press passes the language to LanguageSelectionScript.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIElementLanguageButton : UIElementBase
{
    private Language language;
    public UISprite languageLabel;
    public UIElementLanguageSelection LanguageSelectionScript;


    /// <summary>
    /// Empty; it does not call the base Enable.
    /// </summary>
    public override void Enable(Dictionary<string,string> propertyList)
    { 
    }	

	public void OnLanguageSelected()
    {
        LanguageSelectionScript.ChangeLanguage(language);		
	}


    public Language Language
    {
        set 
		{
			language = value;
            languageLabel.spriteName = TextManager.Instance.GetLanguageNameString(language);
        }
    }
}
