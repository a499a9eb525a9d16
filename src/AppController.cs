using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using com.cytera.mobile.gcs;

using System;

public class AppController : MonoBehaviour 
{
	public struct TextureInfo
	{
		public TextureInfo(int sizeParam, string descParam)
		{
			size = sizeParam;
			desc = descParam;
		}
		public int size;
		public string desc;
	}
	
	private int promptID = -1;
	public bool isStarting = true;
	private int showCounter = 0;
	private bool nextPromptReady = false;
	private static Notify notify;
	
	private bool showingMoreCytera = false;
	
    public string DeepLinkTest = string.Empty;
    private float UpdateCheckInterval= 0.5f; // seconds
    private float updateCheckTimer = 0f; // seconds

	public static void TextureReport(string name)
	{
		if(notify.CurLevel <= Notify.LEVEL.INFO)
		{
			string output = name +" texture report:\n";
			List<TextureInfo> infoList = new List<TextureInfo>();
			
			UnityEngine.Object[] textures  = Resources.FindObjectsOfTypeAll(typeof(Texture2D));
			string texInfo = "Found " + textures.Length + " textures" +"\n" + "Name,Size,Mip maps,Format" + "\n";
			output+=texInfo;
			int count = 1;
			foreach(object o in textures)
			{
				Texture2D tex = o as Texture2D;
				texInfo = tex.name +"," + tex.width +" X "+tex.height +"," + tex.mipmapCount +"," + tex.format + "\n";
				output+=texInfo;
				
				TextureInfo ti = new TextureInfo(tex.width*tex.height, texInfo);
				infoList.Add(ti);
				
				++count;
			}
			infoList.Sort((TextureInfo p1, TextureInfo p2)=>{return p2.size-p1.size;});
			int count2 = 1;
			foreach(TextureInfo ti in infoList)
			{
				++count2;
			}
			
			//	END TEXTURE REPORTING
			
			//	Render textures
			string outputRT = name +" render texture report:\n";
			UnityEngine.Object[] renderTextures  = Resources.FindObjectsOfTypeAll(typeof(RenderTexture));
			texInfo = "Found " + renderTextures.Length + " textures" +"\n" + "Name,Size,Mip maps,Format" + "\n";
			outputRT+=texInfo;
			count = 1;
			foreach(object o in renderTextures)
			{
				RenderTexture tex = o as RenderTexture;
				texInfo = count +"," + tex.name +"," + tex.width +" X "+tex.height +"," + tex.texelSize +"," + tex.format + "\n";
				outputRT+=texInfo;
				
				++count;
			}
		}
	}	
	
    void Update()
    {
		if (nextPromptReady)
		{
			nextPromptReady = false;
			ProcessNextPrompt();
		}
        updateCheckTimer -= Time.deltaTime;
        if (updateCheckTimer <= 0)
        {
            updateCheckTimer = UpdateCheckInterval;
            if (DeepLinkTest != string.Empty)
            {
                deepLinkingURL = DeepLinkTest;
                DeepLinkTest = string.Empty;
            }
			if(PlayerProfileData.needUpdateLastPlayedime && PlayerProfileData.Instance != null)
			{
				PlayerProfileData.Instance.UpdateLastPlayedTime();
			}
        }
		
	}

	private static bool isGCSLoading = false;
	public static bool IsGCSLoading {
		get{ return isGCSLoading; }
	}
	
	void Awake()
	{
		Instance = this;
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
		notify.Info("Build version [ " + GetBundleVersion() + "]");
		ComScore.Init();
		bool isGeoBeta = IsGeoBeta();
		if (isGeoBeta)
		{
			ABTestManager.ForceUseEditor = true;
			FacebookSELLARIA.ForceUseEditor = true;
			BurstlyManager.ForceUseEditor = true;
			SystemManager.DisableHD();
			TextManager.forceUseLanguage = Language.ENGLISH_NTSC;
			MIGSInterface.ForceUseEditor = true;
		}
		
		ABTestManager.ForceUseEditor = true;

		SystemManager.Instance.Init();
		TextureReport("AppController.Awake()");
        MIGSInterface.Instance.Init("MS1", GetMIGSEnv(), GetMIGSPrivateKey(),GetBundleVersion(),GetMIGSLayer());
		MIGSInterface.Instance.SetCanUseNetwork(Application.internetReachability != NetworkReachability.NotReachable );
		MIGSInterface.Instance.SetLanguageCode (TextManager.GetLanguageCode());
		
		string isSandbox = Settings.GetString("migs-IAP-sandbox", "false");
		
		if(isSandbox == "true"){
			MIGSInterface.Instance.SetIAPSandbox(true);	
		}else{
			MIGSInterface.Instance.SetIAPSandbox(false);	
		}
		
	}

    /// <summary>
    /// When this value is true, specific behaviors are enabled.
    /// </summary>
    /// <returns></returns>
    public static bool IsGeoBeta()
    {
        return Settings.GetBool("geobeta", false);
    }

    void Start()
    {
		TextureReport("AppController.Start()");
		DataHolder dh = DataHolder.getSingleton();
		dh.setFirstLoad(true);
		if (PlayerPrefs.HasKey ("RATE_THIS_LATER"))
		{
			PlayerPrefs.DeleteKey("RATE_THIS_LATER");
		}
		
		if (PlayerPrefs.HasKey("LEVELS_PLAYED"))
		{
			PlayerPrefs.SetInt("LEVELS_PLAYED", 0);	
		}
           
        AnalyticsManager.LogFirstTime ("1_first_boot",false);
		if (Settings.GetBool("urban-airship-deep-linking", true))
		{
			deepLinkingURL = UrbanAirshipManager.GetPushNotificationDestination();
		}
		           
		if (BurstlyManager.Instance != null)
		{
			BurstlyManager.Instance.Init();
		}
		           
		GCSManager.Instance.Init(GetGCSSettings(), GCSCheckDone);
			           
		GCSManager.Instance.LockDBSwitch(false); // lock the DB switch when new release based on dev and stage
		isGCSLoading = true;
		GCSManager.Instance.LoadGameConfig();
			           
			// each level's difficulty, like how many blocks a row has
		GameData.LoadGameParameters();
			           
			//Load already downloaded fonts if it exists
		SysFontText._LoadedFontName = DownloadManagerFont.GetFontData()._FontName;
			           
			//Load to main menu
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_MainMenu, false);
			
			//================ A/B Testing ===================
		BurstlyManager.IsOn = GameData.GetGameParameterString(GameParameters.DISABLE_BURSTLY,"false")=="false";

		// initialize Achievement Manager
		if (AchievementManager.Instance != null && !IsGeoBeta())
		{
			AchievementManager.Instance.Init(AchievementInitHandler);
		}
		   
		StartDownloadPrompts();
		
		if(!PlayerPrefs.HasKey("IAPDISCLAIMERSHOWED")) {
			PlayerPrefs.SetInt("IAPDISCLAIMERSHOWED", 1);
			ShowIAPDisclaimer();
		}	
		
		StartCoroutine("DelayedInitItems");
    }
	
	
	public IEnumerator DelayedInitItems()
	{
		yield return new WaitForSeconds(1.0f);
		if (MusicManager.Instance!=null)
	    {
			MusicManager.Instance.init();
	    }
		if(System.DateTime.Now.Hour == 5){
			StackRabbitAchievements.Report( StackRabbitAchievements.AchievementID.PlayBetween5And6AM, 1.0f);	
		}
	}

    public bool IsSafeToLaunchDownloadDialog()
    {
        if (IsPromptSequenceInProgress()) return false;
        if (UIManagerMS.Instance == null) return false;
        if (UIManagerMS.Instance.CurrentScreen == null) return false;
        if (UIManagerMS.Instance.CurrentScreen.ScreenType == ScreenType.ST_MainMenu ||
            UIManagerMS.Instance.CurrentScreen.ScreenType == ScreenType.ST_Map)
        {
            return true;
        }
        return false;
    }

    public void OnApplicationPause(bool pause)
    {
        if (isStarting) return;//NOTE. unity will send out onAppPause(true) and onAppPause(false) on loading

        notify.Info("AppController::onApplicationPause("+pause+")  showingMoreCytera:"+showingMoreCytera);
		if (pause == true)
		{
			MIGSInterface.Instance.FlushProfile();
            
            ScheduleLocalNotificationForCarrots();
        }
        else
        {
            CancelLocalNotificationForCarrots();
        }
		
		if (!pause)
        {
            if (MIGSInterface.isCalled)
            {
                MIGSInterface.isCalled = false;
            }
            else if (IAPManager.isPurchaseCalled)
            {
                IAPManager.isPurchaseCalled = false;
            }
            else if (FBBHVRManager.isCalled)
            {
                FBBHVRManager.isCalled = false;
            }
            else if (IsSafeToLaunchDownloadDialog() == true)
            {
				StartDownloadPrompts();
			}
        }
	}
	
	public void OnApplicationFocus(bool focus)
    {
        if (isStarting) return;//NOTE. unity will send out onAppPause(true) and onAppPause(false) on loading

        if (notify != null)
        {
            notify.Info("AppController::onApplicationFocus(" + focus + ")  showingMoreCytera:" + showingMoreCytera);
        }
		if(MusicManager.Instance && !ShowingMoreCytera)
		{
			MusicManager.Instance.OnApplicationPause(!focus);
		}
	}
		
	
	public static bool IsPromptSequenceInProgress()
    {
		return !(Instance.promptID == -1);
    }

	protected GameObject downloadDoneMsgObject = null;
	public void StartDownloadPrompts(GameObject msgobj = null)
	{
       if (promptID == -1)
       {
			downloadDoneMsgObject = msgobj;
			++showCounter;
			PlayerPrefs.SetInt("DownloadPromptCounter", showCounter);
			PlayerPrefs.Save();
			NextPrompt("StartDownloadPrompts");
       }
	}
	
	private void OnProfileLoadCheckDone ()
	{
		NextPrompt("OnProfileLoadCheckDone");
	}
		
	public void OnFontDownloadDone (bool success)
	{
	}
	
	public void OnUIDownloadDone (bool success)
	{
		NextPrompt("OnUIDownloadDone");
	}
	
	#region FB handling
	private void FBSignedInHandler(FacebookSELLARIA.LoginResult result)
	{
		if ( UIControlTitle.Instance != null )
		{
			UIControlTitle.Instance.UpdateFBStatus();
		}
		
		NextPrompt("FBSignedInHandler");
	}
	#endregion
	
	public void ABTestingInitDone(bool success)
	{
		GameData.LoadGameParameters();
	}
	
	public void GCSCheckDone (bool success, string result) 
	{
		if(GCSManager.Instance.IsNewDBToParse()){
			GCSManager.Instance.ParseDB(GCSInitDone);
		}else{
			GCSInitDone(success, result);	
		}
	}
	
	public void GCSInitDone (bool success, string result) 
	{
		isGCSLoading = false;
		if (UIControlTitle.Instance != null)
		{
			UIControlTitle.Instance.GCSDownloadDone();
		}
	}
	
	int curGiftIdx = 0;
	public void OnGiftDlgOK()
	{
		++curGiftIdx;
		NextGift();
	}
	
	public void PromptGiftBonusPowerup (string itemID, int amount )
	{		
		StoreItemData itemData = StoreItemData.GetItemByID(itemID);
		if (itemData == null)
		{
			notify.Error ("PromptGiftBonusPowerup:: Item data not found " + itemID);
			return;
		}
		notify.Info("!!!!!!!!!!!!!!!!!!!!!!!!!!!PromptGiftBonusPowerup type = " + itemID); 
		Dictionary<string, string> msgboxModes = new Dictionary<string, string>();

		msgboxModes.Add("spriteName", itemData.IconSpriteName);
		msgboxModes.Add("afterPurchaseText", itemData.Name);
		msgboxModes.Add("titleText", "GIFT_FROM_CYTERA");
		msgboxModes.Add("closeMessage", "OnGiftDlgOK");
        UIControlBase control = UIManagerMS.Instance.GoToScreen(ScreenType.ST_PurchaseSucceed, true, msgboxModes);
        UIControlPurchaseSucceed msgBox = (UIControlPurchaseSucceed)control;
		msgBox.messageObject = gameObject;
       GameData.Instance.PlayerInfo.AddPowerupAndSave(itemData.Type, (uint)amount);
	}
	
	public void ConsumGiftResult (MIGSInterface.Result status, int giftId)
	{		
		if (status == MIGSInterface.Result.Success)
		{
			Dictionary<string, object> giftDict = MiniJSON.Json.Deserialize(gifts[curGiftIdx]) as Dictionary<string, object>;
			string itemID = DMUtils.GetValueFromDict(giftDict, StoreItemData.ID_KEY, string.Empty);
			if (itemID != string.Empty)
			{
				PromptGiftBonusPowerup(itemID, 1);
				return;
			}
		}
		
		++curGiftIdx;
		NextGift();
	}
	
   string[] gifts = null;
	  
	private void NextGift()
	{
		
		if(curGiftIdx < gifts.Length)
		{
			MIGSInterface.Instance.ConsumeGift(DMUtils.GetIntValueFromDict(MiniJSON.Json.Deserialize(gifts[curGiftIdx]) as Dictionary<string, object>, "giftId", 0), ConsumGiftResult);
		}else{
			NextPrompt("NextGift");
		}
	}
	
	public void AchievementInitHandler(bool success, string result)
	{
		if (!success)
		{
			notify.Warning(result);
		}
	}
	
	private void TestNext()
	{
		NextPrompt("TestNext");
	}
	
	private void NextPrompt(string caller)
	{
		notify.Info("Prompting step " + promptID+" finished by " + caller);
		nextPromptReady = true;
	}
	
	private void ProcessNextPrompt()
	{
		promptID++;
		PlayerProfileData.needUpdateLastPlayedime = true;
		switch(promptID)
		{	
			case 0:
				NextPrompt("p0");
				// no fontdownload. removed.
				break;
			case 1:
				ABTestManager.InitStatic(gameObject);
				NextPrompt("p1");
				break;
			case 2:
				if (DownloadManagerFont.Instance == null)
				{
					NextPrompt("P" + promptID);
				}
				else
				{
					SysFontText._LoadedFontName = DownloadManagerFont.GetFontData()._FontName;
					if (DownloadManagerFont.Instance.NeedResource())
					{
						if (DownloadManagerFont.CheckAndLoadFont())// preloaded the font
						{
							UIManagerMS.Instance.BroadcastMessage("LocalizeAndForceRedraw",SendMessageOptions.DontRequireReceiver);
							NextPrompt("P" + promptID);
						}
						else	// have to download
						{
							DownloadManagerFont.Instance.DownloadCurrentFont(null, OnFontDownloadDone);	
							NextPrompt("P" + promptID);
						}
					}
					else
					{
						NextPrompt("P" + promptID);
					}
				}
				break;
			case 3:
				if (!FacebookSELLARIA.Instance.IsConnected && !IsGeoBeta())
				{
					if (FacebookSELLARIA.Instance.IsTokenValid())
					{
						FBBHVRManager.Login(ScreenType.ST_Splash.ToString(), FBSignedInHandler);
					}
					else
					{
						FBSignedInHandler(FacebookSELLARIA.LoginResult.Fail);
					}
				}
				else
				{
					NextPrompt("P" + promptID);
				}
				break;
			case 4: // Gifts
				MIGSInterface.Result result = MIGSInterface.Instance.GetGifts(out gifts);
				if (result == MIGSInterface.Result.Success)
				{
					if(gifts.Length>0)
					{
						curGiftIdx = 0;
						NextGift();
					}else{
						NextPrompt("P" + promptID);	
					}
				}
				else
				{
					NextPrompt("P" + promptID);
				}
				break;
			case 5: // Show burstly interstitial last so that the previous prompts have more time to filling the request.
				if(isStarting)
				{
					if(!GameData.Instance.PlayerInfo.IsPayingCustomer())
					{
						BurstlyManager.Instance.ShowInterstitial(BurstlyZoneID.pregame_interstitial, string.Empty);
					}
				}
				NextPrompt("P" + promptID);
				break;
			case 6:
				promptID = -1;
				if (Application.internetReachability != NetworkReachability.NotReachable && PlayerPrefs.GetInt("HAS_CALLED_MIGS", 0) == 0)
				{
					string[] storeItems;
					MIGSInterface.Instance.GetStoreItems(out storeItems);
					PlayerPrefs.SetInt("HAS_CALLED_MIGS", 1);
				}
				isStarting = false;
				if(downloadDoneMsgObject)
				{
					downloadDoneMsgObject.SendMessage("OnPromptSequenceDone");
					downloadDoneMsgObject = null;
				}
				break;
		}
	}
	
	public void OnGCConnected()
	{
	}
	
	public void _MIGSGetLeaderboardHandler()
	{
	}
	
	public void _MIGSGetLeaderboardHandler(string str)
	{
	}
	
	public static void ShowIAPDisclaimer()
	{
		string title = TextManager.Instance.getString(string.Empty, "INAPP_NAME");
		string message = TextManager.Instance.getString(string.Empty, "INAPP_DESC");
		string okButton = TextManager.Instance.getString(string.Empty, "OKAY");
	}
	
	private static bool isShowingBusyIndicator;
	public static bool IsShowingBusyIndicator {
		get{ return isShowingBusyIndicator; }
	}

	public static void ShowBusyIndicator(string caption) {
		isShowingBusyIndicator = true;
	}
	
	public static void HideBusyIndicator() {
		isShowingBusyIndicator = false;
	}

	public void ShowRemoteNotificationAlert(string message)
	{
		UrbanAirshipManager.ShowRemoteNotificationAlert(message);
	}
	
	public void ReceivedRemoteNotification(string destinationScreen)
	{
		UIManagerMS.Instance.DeepLinkToScreen(destinationScreen, false);
	}
	
	public static string deepLinkingURL   = string.Empty;
	public bool DidLaunchViaPushNotification { get; set; }
	
	public void HandleOpenURL(string url)
	{
		deepLinkingURL = url;
	}
	
	private void ShowBurstlyNotificationAd()
	{
		
		if (BurstlyManager.Instance.BannerAdIsCached(BurstlyZoneID.icon_banner))
		{
			BurstlyManager.Instance.ShowBannerAd(BurstlyZoneID.icon_banner, true);
		}
		else
		{
			BurstlyManager.Instance.LoadBannerAd(BurstlyZoneID.icon_banner); 
		}
		
		if (!DidLaunchViaPushNotification)
		{
			BurstlyManager.Instance.LoadInterstitial(BurstlyZoneID.pregame_interstitial);
		}
	}
	
	public static string GetPriceString(StoreItemData item, string defaultKey)
	{
		string formattedPrice = item.formattedPrice;
		if (formattedPrice == string.Empty)
		{
			formattedPrice = TextManager.Instance.getStringExt(defaultKey);
		}
		
		return formattedPrice;
	}
	
	public void OnNewDMOIDReady(string cyteraMobileID)
	{
		PlayerPrefs.SetString("DMID", cyteraMobileID);
		AnalyticsManager.LogUserInfo(cyteraMobileID, "cyteraMobile");
		ABTestManager.InitStatic(gameObject);
	}

	
	public static bool RateApp()
	{
		string url = string.Empty;
		if (Application.platform == RuntimePlatform.Android)
		{
			bool isAmazon = Settings.GetString("android-store", string.Empty) == "amazon";
			if (isAmazon)
			{
				url = GameData.GetGameParameterString(GameParameters.RATE_APP_URL_AMAZON, string.Empty);
			}
			else
			{
				url = GameData.GetGameParameterString(GameParameters.RATE_APP_URL_GOOGLE, string.Empty);
			}
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.isEditor) 
		{
			url = GameData.GetGameParameterString(GameParameters.RATE_APP_URL_IOS, string.Empty);
		}

		if (url != string.Empty)
		{
			Application.OpenURL(url);
			return true;
		}
		
		return false;
	}

	
	#region singleton
	public void DeviceOrientationChange(string orientation) 
	{	// Called from native code:
		BurstlyManager.Instance.DeviceOrientationChange(Screen.orientation);
	}
	
	public static bool CheckDeepLinking( ScreenType sc )
	{
		if ( !String.IsNullOrEmpty( deepLinkingURL) && UIManagerMS.Instance.CurrentScreen.ScreenType==sc)
		{
			bool result = (UIManagerMS.Instance.DeepLinkToScreen(deepLinkingURL, false) != null);
			Debug.LogError("Deeplink result = "+result);
			deepLinkingURL = string.Empty;
			return result;
		}
		return false;
	}

	/// <summary>
	/// Pauses background music to make room for the MoreCytera video
	/// </summary>
	public void DidShowMoreCytera()
	{	// MoreCytera started
		notify.Info("DidShowMoreCytera...");
		showingMoreCytera = true;
		if(MusicManager.Instance)
		{
			MusicManager.Instance.setMusicPaused(true);
		}
	}
	
	/// <summary>
	/// Restarts the background music after the MoreCytera has finished
	/// </summary>
	public void DidHideMoreCytera()
	{	// MoreCytera closed
		notify.Info("DidHideMoreCytera...");
		showingMoreCytera = false;
		if(MusicManager.Instance)
		{
			MusicManager.Instance.setMusicPaused(false);
			MusicManager.Instance.resumeCurrentMusic();
		}
	}
	
	public bool ShowingMoreCytera {
		get { return showingMoreCytera; }
	}
	#endregion singleton

	#region generic CSharp wrapper around OSNative stuff
	
	public static string GetBundleVersion ()
	{
		string retVal = string.Empty;
		
#if UNITY_ANDROID
		AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jObj = cls.GetStatic<AndroidJavaObject> ("currentActivity");
		retVal = jObj.Call<string> ("getBundleVersion");
#endif
		
		return retVal;
	}
	
	public static MIGSInterface.ServerEnvironment GetMIGSEnv()
	{
		string envString = Settings.GetString("migs-server", "staging");
		if (envString == "production")
		{
			return MIGSInterface.ServerEnvironment.PRODUCTION;
		}
		else if (envString == "qaload")
		{
			return MIGSInterface.ServerEnvironment.QALOAD;
		}
		else if (envString == "qafunc")
		{
			return MIGSInterface.ServerEnvironment.QAFUNCTIONAL;
		}
		else if (envString == "staging")
		{
			return MIGSInterface.ServerEnvironment.STAGING;
		}
		else // only default to dev, but not expect to get here
		{
			return MIGSInterface.ServerEnvironment.DEVELOPMENT;
		}
	}

	public static string GetMIGSLayer()
	{
		string layerString = Settings.GetString("migs-layer", string.Empty);
		if (layerString == "dev")
		{
			return "Development";
		}
		else if (layerString == "qa")
		{
			return "QA";
		}
		else if (layerString == "stage")
		{
			return "Stage";
		}
		else if (layerString == "Hotfix")
		{
			return "Stage";
		}
		else 
		{
			return string.Empty;
		}
	}
	
	public static string GetMIGSPrivateKey()
	{
		string keyString = Settings.GetString("migs-private-key", string.Empty);
		return keyString;
	}
	
	public static ServerStatus GetGCSEnv()
	{
		string envString = Settings.GetString("gcs-server", "staging");
		if (envString == "production")
		{
			return ServerStatus.ServerStatus_Prod;
		}
		else if (envString == "qa" || envString == "qafunc")
		{
			return ServerStatus.ServerStatus_QAFunc;
		}
		else if (envString == "staging")
		{
			return ServerStatus.ServerStatus_Staging;
		}
		else
		{
			return ServerStatus.ServerStatus_Dev;
		}
	}

	public static List<DataStatus> GetGCSStatusList()
	{
		List<DataStatus> statusList = new List<DataStatus>();
		
		
		string statusString = Settings.GetString("gcs-status", "hotfix");
		if (statusString.Contains("devfeature"))
		{
			statusList.Add(DataStatus.DataStaus_DevFeat);
		}
		if (statusString.Contains("devtuning"))
		{
			statusList.Add(DataStatus.DataStaus_DevTune);
		}
		if (statusString.Contains("hotfix"))
		{
			statusList.Add(DataStatus.DataStatus_Hotfix);
		}
		if (statusString.Contains("qatuning"))
		{
			statusList.Add(DataStatus.DataStatus_QATune);
		}
		if (statusString.Contains("qafeature"))
		{
			statusList.Add(DataStatus.DataStatus_QAFeat);
		}
		if (statusString.Contains("staged"))
		{
			statusList.Add(DataStatus.DataStatus_Staged);
		}
		if (statusString.Contains("live"))
		{
			statusList.Add(DataStatus.DataStatus_live);
		}
		
		return statusList;
	}
	
	public static GcsSettings GetGCSSettings()
	{
		GcsSettings settings = new GcsSettings
		{
			appName = "stack-rabbit",
			gcsAppVersion = GetBundleVersion(),
			server = GetGCSEnv(),
			dataStatuses = GetGCSStatusList(),
			defaultLanguage = Settings.GetString("gcs-default-language", "ge"),
			defaultPropertyGroup = Settings.GetString("gcs-default-property-group", "none"),
			defaultSectionDevon = Settings.GetString("gcs-default-section-devon", "devon_Strings")
				};

		return settings;
	}
	
	void ScheduleLocalNotificationForCarrots()
	{
		int numberOfCarrots;
		System.DateTime refillTime = GameData.Instance.PlayerInfo.GetTimeWhenEnergyWillBeFull(out numberOfCarrots);
		string alertBody = TextManager.Instance.getString(string.Empty, "CARROT_REFILLED_LOCAL_NOTIFICATION_TEXT");
		string alertAction = TextManager.Instance.getString(string.Empty, "CARROT_REFILLED_LOCAL_NOTIFICATION_ACT");
		int secondsOffset = (int)(refillTime - System.DateTime.Now).TotalSeconds + 60;//1 minute delay
		int energyCap = 4;
		if(numberOfCarrots >= energyCap)
		{
#if UNITY_ANDROID && !UNITY_EDITOR
			AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
			jo.Call("scheduleLocalNotificationForCarrots", secondsOffset, alertBody, alertAction);
#endif
		}
	}
	
	void CancelLocalNotificationForCarrots()
	{
#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("cancelLocalNotificationForCarrots");
#endif
	}

	public static bool isBonusLevelMode = false;
	
	public static AppController Instance;

	#endregion generic CSharp wrapper around OSNative stuff
}
