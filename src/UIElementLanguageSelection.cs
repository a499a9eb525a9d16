/*
 * Builds the language picker. Enable places one button per supported language in a grid inside
 * AreaSize and records each in languageList, hides the template button and the divider, then puts
 * the indicator on the current language. ChangeLanguage, also called by the buttons, moves the
 * indicator; only for a new language does it update TextManager, the MIGS language code and the
 * font and broadcast LocalizeAndForceRedraw.
 */
using UnityEngine;
using System.Collections.Generic;


public class UIElementLanguageSelection : UIElementBase
{   
	public Vector2 AreaSize;
    public Vector2 buttonSize;
	public int ColumnNum = 2;
	public GameObject LanguageButtonRef;
    public GameObject Indicator;
    public UISprite dividerRef;

    private Vector3 padding;

    private Dictionary<Language, UIElementLanguageButton> languageList = new Dictionary<Language, UIElementLanguageButton>();	

	public Language currentSelectedLanguage;

    private static Notify notify = null;

    protected override void Awake()
    {
        if (notify == null) notify = new Notify(GetType().Name);
        base.Awake();
    }

	public override void Enable(Dictionary<string,string> propertyList)
	{
		base.Enable(propertyList);

        // Only the dictionary is cleared; buttons from an earlier Enable stay as children.
        this.languageList.Clear();
        var supportLanguages = TextManager.Instance.SupportedLanguages;
		
		Vector2 gridLayout = new Vector2(0, 0);
		// E.g. 5 languages in 2 columns give (5-1)/2+1 = 3 rows; fewer languages than columns give
		// one row.
		if(supportLanguages.Length < ColumnNum)
		{
			gridLayout.x = supportLanguages.Length;
			gridLayout.y = 1;
		}
		else
		{
			gridLayout.x = ColumnNum;
			gridLayout.y = (supportLanguages.Length-1)/(ColumnNum)+1;			
		}
		
		padding = new Vector3(0, 0);
		padding.x = (AreaSize.x - gridLayout.x * buttonSize.x) / (gridLayout.x);
		padding.y = (AreaSize.y - gridLayout.y * buttonSize.y) / (gridLayout.y);
		
		GameObject languageBtnObj = null;
		Vector3 pos = Vector3.zero;
		int x,y;
		UIElementLanguageButton languageBtnScript = null;
		for(int i = 0; i < supportLanguages.Length; i++)
		{
            languageBtnObj = NGUITools.AddChild(this.gameObject, LanguageButtonRef);
            x = i % ((int)gridLayout.x);
            y = i / ((int)gridLayout.x);
            // Cell centres in local space, with the origin at the area centre, rows going down and
            // padding split half on each side of a cell.
            pos.x = padding.x * ((float)0.5 + x) + buttonSize.x * ((float)x + 0.5f) - AreaSize.x/2;
            pos.y = (padding.y * ((float)0.5 + y) + buttonSize.y * ((float)y + 0.5f)) * -1 + AreaSize.y/2;
            languageBtnObj.transform.localPosition = pos;
            
            languageBtnScript = languageBtnObj.GetComponent<UIElementLanguageButton>();
            languageBtnScript.Language = supportLanguages[i];	
			languageBtnScript.Controller = this.controller;
            
            // Add throws if SupportedLanguages lists a language twice.
            languageList.Add(supportLanguages[i], languageBtnScript);
        }
		
		//close
		dividerRef.gameObject.SetActive(false);
		LanguageButtonRef.SetActive(false);
        this.currentSelectedLanguage = TextManager.Instance.CurrentLanguage;
        // An unsupported current language falls back to ENGLISH_NTSC, which then needs its own
        // button for the lookup in ChangeLanguage.
        if (!languageList.ContainsKey(currentSelectedLanguage))
        {
            TextManager.Instance.CurrentLanguage = Language.ENGLISH_NTSC;
            notify.Error("Dosen't support language: " + currentSelectedLanguage);
            currentSelectedLanguage = Language.ENGLISH_NTSC;
        }
		// currentSelectedLanguage already equals the current language here, so this call only
		// places the indicator and does not broadcast.
		ChangeLanguage(TextManager.Instance.CurrentLanguage);
    }

    public void OnFontDownloadDone(bool success)
    {
        notify.Info("Localized font loaded = " + success);
    }

    public void ChangeLanguage(Language language)
    {
        notify.Info("Language set to " + language);
        // The indexer throws if the language has no button; the indicator sits 50 left of and 9 up
        // from the button, at z -10.
        Vector3 tmpPos = languageList[language].transform.localPosition + new Vector3(-50f, 9, 0);

        tmpPos.z = -10;

        Indicator.transform.localPosition = tmpPos;

        if (language != this.currentSelectedLanguage)
        {

			this.currentSelectedLanguage = language;
            TextManager.Instance.CurrentLanguage = this.currentSelectedLanguage;
			MIGSInterface.Instance.SetLanguageCode(TextManager.GetLanguageCode());						
			
			SysFontText._LoadedFontName = DownloadManagerFont.GetFontData()._FontName;
			// A font download starts only when a resource is needed and the font cannot be loaded
			// locally; OnFontDownloadDone only logs the result.
			if (DownloadManagerFont.Instance.NeedResource() && ! DownloadManagerFont.CheckAndLoadFont())
			{
				DownloadManagerFont.Instance.DownloadCurrentFont(null, OnFontDownloadDone);
			}
			
            UIManagerMS.Instance.BroadcastMessage("LocalizeAndForceRedraw");
        }
    }	
}
