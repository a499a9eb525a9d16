/*
 * Settings buttons that open language selection or the profile reset confirmation, each ignoring
 * presses while the controller is mid-transition. Awake creates one Notify logger shared by the
 * class.
 */
using UnityEngine;

using static FacebookSELLARIA;

public class UIElementSettingsButtons : UIElementBase
{

	public GameObject hdDownloadObject;

	#region NOTIFY
    static private Notify notify = null;
    protected override void Awake()
    {
        if (notify == null)
            notify = new Notify(GetType().Name);

        base.Awake();

    }
    #endregion
	
	 
	public void OnBtnHD()
	{
	}
	
	public void OnLanguageClicked()
	{
		if(controller.isInTransition)
		{
			return;
		}

		UIManagerMS.Instance.GoToScreen(ScreenType.ST_LanguageSelection, false, null, "SettingsLanguage");
	}
	
	public void OnEraseProfile()
	{
		if(controller.isInTransition)
		{
			return;
		}
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_ResetConfirmation, false, null, "ResetProfile");
	}
}
