/*
 * Settings screen that shows the app version, Android quality options, debug toggles and either
 * Facebook controls or a reduced geo-beta layout. isInTransition serves as the input lock for
 * every button. The lock is released by transition callbacks, by the Facebook login result, by
 * resuming from pause and by the turnBackOnFrames countdown in Update. The debug toggles read and
 * write Settings values and label their buttons through localization keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIControlSettings : UIControlBase
{
	private static Notify notify = null;
	
	public UIElementFB FBUI;
	
	/// <summary>
	/// Frames left before Update clears isInTransition, where 0 means no countdown is running.
	/// </summary>
	private int turnBackOnFrames;
	
	private UIElementSettingsQualityOptions qualityPanel;
	
	public override void LoadUI (Dictionary<string, string> propertyList)
	{
		base.LoadUI(propertyList);
		FBUI = (UIElementFB)FindElement("PanelFacebookLogin");
		qualityPanel = (UIElementSettingsQualityOptions)FindElement("PanelSettingsQualityOptions");
	}
	
	public override void EnableUI(Dictionary<string, string> propertyList)
	{
		base.EnableUI(propertyList);

		//show quality settings only on android above api level 10
		UIElementText versionText = (UIElementText)FindElement("PanelSettingsText");
		versionText.SetText(AppController.GetBundleVersion());
		if(qualityPanel != null) {
			// The editor is treated like Android here. API level 10 or lower hides the panel, for
			// example 10 hides it and 11 shows it.
			if(Application.isEditor || Application.platform == RuntimePlatform.Android)
			{
				if(AndroidDeviceSupport.GetAPILevel() <= 10)
					qualityPanel.gameObject.SetActive(false);
			} else {
				qualityPanel.gameObject.SetActive(false);		
			}
		}
		
		//show debug options if enabled
		bool showDebugOptions = Settings.GetBool("cheat-UI-enabled", false);
		GameObject unlockButton = FindElementObject("PanelUnlockButton");
		// The debug button group is visible only when cheat-UI-enabled is set, and it defaults to
		// false.
		NGUITools.SetActive(unlockButton, showDebugOptions);
		if (showDebugOptions) {
			updateConsoleToggle();
			updateGCSToggle();
			updateUnlockToggle();
		}

		if (AppController.IsGeoBeta()) {
			//remove all FB buttons
			{
				UIElementBase fbTokenUI = FindElement("PanelSettingsRebate");
				if (fbTokenUI != null && fbTokenUI.gameObject != null) {
					// The panels are destroyed rather than hidden, so they stay gone for the life
					// of this screen object even if it is shown again.
					GameObject.Destroy(fbTokenUI.gameObject);
				}
			}
			{
				UIElementSettingsButtons fbButtonsUI = (UIElementSettingsButtons)FindElement("PanelSettingsButtons");
				if (fbButtonsUI != null && fbButtonsUI.gameObject != null) {
					GameObject.Destroy(fbButtonsUI.gameObject);
				}
			}
			if (FBUI != null && FBUI.gameObject != null) {
				GameObject.Destroy(FBUI.gameObject);
			}

			//remove crash report
			{
				UIElementBase reportHistoryUI = FindElement("PanelSettingsReport");
				if (reportHistoryUI != null && reportHistoryUI.gameObject != null) {
					GameObject.Destroy(reportHistoryUI.gameObject);
				}
			}

			//move legal button to the center
			{
				UIElementBase legalUI = FindElement("PanelSettingsLegal");
				if (legalUI != null) {
					Vector3 pos = legalUI.transform.localPosition;
					// Only the local x is set to 0, which centres the button horizontally within
					// its parent.
					pos.x = 0f;
					legalUI.transform.localPosition = pos;
				}
			}
		} else if (FBUI != null && FBUI.gameObject != null) {
			FBUI.UpdateConnectState(ScreenType.ST_Settings.ToString(), true);
			FBUI.callBackScript = this;
			// The Facebook element calls back by method name, so OnFBLoginChanged and
			// OnFBButtonClicked must keep these exact names.
			FBUI.callBackMethod = "OnFBLoginChanged";
			FBUI.callbackClickedMethod = "OnFBButtonClicked";

		}
		// The achievement is reported every time the settings screen opens.
		StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.ViewTheCredits, 1);
		turnBackOnFrames = 0;
		isInTransition = true;
		playScreenTransition(true, "OnTransitionFinished");
	}

	public void OnFBButtonClicked() {
		// Input stays locked from the Facebook click until OnFBLoginChanged reports a result.
		isInTransition = true;
	}

	public void OnFBLoginChanged(bool success) {
		isInTransition = false;
		if (success) {
			// A successful login change closes the settings screen.
			OnBtnClose();
		}
	}
	
	public override bool OnBtnClose ()
	{
		if (!base.OnBtnClose()) {
			return false;
		}		
		if (UIControlTitle.Instance != null) {
			UIControlTitle.Instance.ShowBurstlyBanner(true);	
		}
		
		isInTransition = true;
		playScreenTransition(false, "OnTransitionOutFinished");
		return true;
	}
	
	public void RestoreAppStorePurchasesResult(MIGSInterface.Result status, string internalId)
	{
		// These early returns leave isInTransition alone, and the two-frame countdown started in
		// OnRestorePurchase releases it.
		if (status != MIGSInterface.Result.Success) {
			notify.Error("Restoring purchased itemID MIGS failed = " + internalId + " error =" + status.ToString());
			return;
		}
		
		StoreItemData itemData = StoreItemData.GetItemByID(internalId);
		if(itemData == null)
		{
			notify.Error("Restoring purchased itemID not found = " + internalId);
			return;
		}
		
		if (!itemData.CanBeRestored())
		{
			notify.Warning("Purchased restored and canBeRestored is false itemID = " + internalId);
			return;
		}

		// The item is granted only when the player holds none of that type, so a restore never
		// adds a second copy.
		if (GameData.Instance.PlayerInfo.AmountOfPowerUp(itemData.Type) == 0) {
			GameData.Instance.PlayerInfo.FinishBuyItem(itemData, false, true);
		} else {
			notify.Warning("Purchased already exist ID = " + internalId);
		}
		
		isInTransition = false;
	}
	
	public void OnRestorePurchase()
	{
		if (isInTransition) {
			return;	
		}
		isInTransition = true;
		if (!UIManagerMS.CheckInternetAndPrompt()) {
			return;
		}
		MIGSInterface.Instance.RestoreAppStorePurchases(RestoreAppStorePurchasesResult);
		// Input unlocks two frames later, whenever the restore result arrives.
		turnBackOnFrames = 2;
	}
	
	public void OnClickLegal() {
		if (isInTransition) {
			return;
		}
		isInTransition = true;
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_Legal, false, null, "Legal");
	}
	
	public void OnEmailSupport() {
		if (isInTransition) {
			return;
		}
		if (!UIManagerMS.CheckInternetAndPrompt(false)) {
			isInTransition = true;
			return;
		}
		isInTransition = true;
		
		//kick off mail app to send player support email
		string supportEmail = GameData.GetGameParameterString(GameParameters.SUPPORT_EMAIL, "");
		// If no support email is configured, the mail call is skipped but the two-frame countdown
		// still runs.
		if (supportEmail != "") {
			MIGSInterface.Result result = MIGSInterface.Instance.EmailSupport("\"Stack Rabbit\" Support", "");
			if (result != MIGSInterface.Result.Success) {
				//error
				notify.Info("MailComposerNotAvailable");
				Dictionary<string, string> plist = new Dictionary<string, string>();
				plist.Add("showOK","1");
				plist.Add("messageKey","NEED_EMAIL");
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_PromptMedium, true, plist);
				return;
			}
		}
		turnBackOnFrames = 2;
		isInTransition = true;
	}
	
	public void OnFB() {
		if (isInTransition) {
			return;
		}
		isInTransition = true;
		
		//open FB page
		string url = GameData.GetGameParameterString(GameParameters.FB_URL, "");
		if (url != "") {
			Application.OpenURL(url);	
		}
	}
	
	public void OnUnlockPressed() {
		if (isInTransition) {
			return;
		}
		GameData.Instance.UnlockCurrentMap(1);
		updateUnlockToggle();
		for (int i = 0; i < 3; i ++) {
			// Each int is cast to the enum and turned into a string, which gives the member's name
			// for defined values. The first 3 grown types and the first 6 on-demand types are
			// marked as used.
			GameData.Instance.PlayerInfo.powerupUsed((GrownPowerupTypes.Type)i +"");
		}
		for (int i = 0; i < 6; i ++) {
			GameData.Instance.PlayerInfo.powerupUsed((OnDemandPowerupTypes.Type)i+"");
		}
	}
	
	public void OnShowDebugConsole() {
		if (isInTransition) {
			return;
		}
		bool showConsole = Settings.GetBool("console-enabled", true);
		showConsole = !showConsole;
		Settings.SetBool("console-enabled", showConsole);
		updateConsoleToggle();
	}
	
	void updateConsoleToggle() {
		bool b = Settings.GetBool("console-enabled", false);
		// The label names the action the button will take, so the OFF text shows while the console
		// is on.
		updateToggle("ButtonDebugConsole", b?"TOGGLE_CONSOLE_OFF":"TOGGLE_CONSOLE_ON");
	}
	
	void updateGCSToggle() {
		bool b = GCSState.isShowing();
		updateToggle("ButtonGCS", b?"GCS_STATUS_OFF":"GCS_STATUS");
	}
	
	void updateUnlockToggle() {
		int unlockedLevel = 0;
		if (PlayerProfileData.Instance != null) {
			unlockedLevel = PlayerProfileData.Instance.Progress.mapID;
		}
		// The next map number is shown, so mapID 3 displays 4 in the UNLOCK_MAP text.
		updateToggle("ButtonUnlockLevels", "UNLOCK_MAP", unlockedLevel+1);
	}
	
	/// <summary>
	/// An insertInt of -1 means no number is inserted. Otherwise the localized text is used as a
	/// format string, with the number filling {0}.
	/// </summary>
	void updateToggle(string buttonName, string textKey, int insertInt = -1) {
		GameObject buttons = FindElementObject("PanelUnlockButton");
		if (buttons) {
			Transform button = buttons.transform.FindChild(buttonName);
			if (button) {
				DMUILocalize dmLocalize = button.GetComponentInChildren<DMUILocalize>();
				if (dmLocalize) {
					dmLocalize.setKey(textKey);
					// Localize runs before the number is inserted, so string.Format works on fresh
					// localized text rather than on a previously formatted label.
					dmLocalize.Localize();
					
					if (insertInt >= 0) {
						UISysFontLabel labelInsert = button.GetComponentInChildren<UISysFontLabel>();
						if (labelInsert) {
							string strWithInt = string.Format(labelInsert.Text, insertInt);
							labelInsert.Text = strWithInt;
						}
					}
				}
			}
		}
	}
	
	public void OnGCSStatusPressed() {
		GCSState.ToggleShow();
		updateGCSToggle();
	}
	
	public void OnPoppedToTopTransitionFinished() {
		isInTransition = false;
	}
	
	public void OnStackedTransitionFinished() {
		isInTransition = false;
	}
	
	public void OnTransitionFinished() {
		isInTransition = false;
	}
	
	public void OnTransitionOutFinished() {
		isInTransition = false;
		UIManagerMS.Instance.PopScreen();
	}
	
	public void OnApplicationPause(bool pause) {
		if (!pause) {
			Debug.LogError("application pause called.");
			// Returning from a pause always clears the input lock, which also frees any action
			// that set it without starting a countdown.
			isInTransition = false;
		}
	}
	
	public static UIControlSettings Instance;
	protected override void Awake () {
		if (notify == null) {
			notify = new Notify(this.GetType().Name);
		}
		base.Awake();
		// Instance is set only after base.Awake has run.
		Instance = this;
	}
	
	public override void OnToBePoppedToTop (ScreenType prevTopType) {
		isInTransition = true;
		// The stacked transition is played with false when this screen returns to the top and with
		// true when another screen is stacked over it.
		playStackedScreenTransition(false, "OnPoppedToTopTransitionFinished");
	}
	
	public override void OnStacked (ScreenType newTopType) {
		isInTransition = true;
		playStackedScreenTransition(true, "OnStackedTransitionFinished");
	}
	
	// Update is called once per frame
	void Update ()
	{
		// A countdown of 2 becomes 1 on the next frame and 0 on the frame after, and the lock is
		// cleared at 0.
		if (turnBackOnFrames > 0) {
			turnBackOnFrames --;
			if (turnBackOnFrames <= 0) {
				isInTransition = false;
			}
		}
	}
	
	public override void OnEscapeButtonClickedHigh () {
		if (UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled) {
			OnBtnClose();
			UIManagerMS.escapeHandled = true;
		}
	}
	
	public override void OnEscapeButtonClickedLow () {
	}
}
