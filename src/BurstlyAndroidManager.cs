using UnityEngine;

/// <summary>
/// Android ad manager. It becomes active only when IsCurrentPlatform holds: ads are allowed, the
/// editor is not forced, and the game runs on Android.
/// </summary>
public class BurstlyAndroidManager : BurstlyManager {
	// Offsets from the edge of the screen for the banner ad based on orientation
	private const float OFFSET_PORTRAIT = 40;
	private const float OFFSET_LANDSCAPE = 30;
	private const float OFFSET_LANDSCAPE_AMAZON = 12;

	public static BurstlyAndroidManager Instance;
	
	private ScreenOrientation orientation = ScreenOrientation.Portrait;
	private static Notify notify = null;

	public override void Awake()
	{
		// The notifier is static, so the first instance of this type creates it and later
		// instances share it.
		if(notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
		base.Awake();

		// Instance is assigned only on the active platform, so on other platforms it is not set
		// here.
		if(IsCurrentPlatform())
		{
			Instance = this;
		}
	}

	public override bool IsCurrentPlatform()
	{
		// The "allow-burstly" setting defaults to true when absent, so only an explicit false
		// turns the Android manager off.
		if(!Settings.GetBool("allow-burstly", true))
		{
			return false;
		}
		
		if(BurstlyManager.ForceUseEditor)
		{
			return false;
		}
		
		// check if this platform deploy is Android
		if(Application.platform == RuntimePlatform.Android)
		{
			// load the platform
			platform = Settings.GetString("android-store", string.Empty);
			// This check also sets platform, as a side effect, from "android-store". It is an
			// empty string when that setting is missing.
			return true;
		}
		return false;
	}
  
	/// <summary>
	/// initialize the Burstly interfaces when activating the Initial scene
	/// Android : Instantiate, Load & Cache media for the reward/coins
	/// </summary>
	public override void Init()
	{
		// With a null pubId nothing is set up, including base.Init, and the plugins stay
		// uninitialised.
		if(pubId != null)
		{
			// A static reference to the current Android activity
			AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

			// A static reference to the Burstly Android wrapper object
			AndroidJavaClass adWrapper = new AndroidJavaClass("com.burstly.plugins.BurstlyAdWrapper");
			adWrapper.CallStatic("init", jo);

			AndroidJavaClass currencyWrapper = new AndroidJavaClass("com.burstly.plugins.BurstlyCurrencyWrapper");
			currencyWrapper.CallStatic("init", jo);

			// call UI creation of Burstly on UI thread to avoid exceptions
			jo.Call("runOnUiThread", new AndroidJavaRunnable(() => 
			{
			    // base.Init runs inside the UI-thread runnable, after the layout exists. It may
			    // therefore finish after Init has returned and after the currency setup below.
			    adWrapper.CallStatic("createViewLayout");

	            // Now let's call the base initialization
				base.Init();
			})
			);

			// Set the name of the GameObject which will receive messages from the java plugin's callbacks
			BurstlyAds.setCallbackGameObjectName(this.name);
			
			// Set the name of the GameObject which will receive messages from the java plugin's callbacks
			BurstlyCurrency.setCallbackGameObjectName(this.name);
	      
			// Detach the game object from the parent, for it to survive scene changes
			// for the callbacks on the reward/coins updates
			this.transform.parent = null;
      
			// Init the Burstly reward/coins manager
			BurstlyCurrency.initialize(pubId, string.Empty);
		}
	}
  
	/// <summary>
	/// Add interstitial's zoneID & name
	/// </summary>
	public override void AddInterstitialZone(BurstlyZoneID zoneName, string zoneId)
	{
		// General kill switch
		if(!BurstlyManager.IsOn)
		{
			// Interrupt the execution of this method
			return;
		}
		
		// Define interstitial placement empty origin
		BurstlyAds.createInterstitialPlacement(zoneName.ToString(), pubId, zoneId);
	}

	/// <summary>
	/// Show interstitial
	/// </summary>
	public override void ShowInterstitial(BurstlyZoneID zoneName, string customTargeting = "")
	{
		// General kill switch
		if(!BurstlyManager.IsOn)
		{
			// Interrupt the execution of this method
			return;
		}
		BurstlyManager.isCalled = true;
		// Only an empty string skips targeting. A null value is not empty and is passed to the
		// plugin.
		if(customTargeting != string.Empty)
		{
			BurstlyAds.setTargettingParameters(zoneName.ToString(), customTargeting);
		}
		// Interstitials go through the same add-to-view step as banners before being shown.
		BurstlyAds.addBannerToView(zoneName.ToString());
		BurstlyAds.showAd(zoneName.ToString());
	}

	/// <summary>
	/// Show rewards (offerwall)
	/// </summary>
	public override void ShowRewards(string customTargeting = "")
	{
		// General kill switch
		if(!BurstlyManager.IsOn)
		{
			// Interrupt the execution of this method
			return;
		}
		BurstlyManager.isCalled = true;

		if(customTargeting != string.Empty)
		{
			BurstlyAds.setTargettingParameters(kZoneNameOfferWall, customTargeting);
		}
		BurstlyAds.addBannerToView(kZoneNameOfferWall);
		BurstlyAds.showAd(kZoneNameOfferWall);
	}

	/// <summary>
	/// Add banner's zoneID
	/// </summary>
	public override void AddBannerZone(BurstlyZoneID zoneName, string zoneId)
	{
		// Unlike the show and load methods, this ignores the general kill switch and checks only
		// pubId.
		if (pubId != null)
		{
			// Default IAB size of the banner for Android 
			float width = 236;
			float height = 333;
			float size = 72;
			float offset = OFFSET_PORTRAIT;
			// Convert everything following pixel density & dpi
			width = Screen.width * 0.55f;
			height = Screen.height - offset - size;
			BurstlyAds.createBannerPlacement(zoneName.ToString(), pubId, zoneId, width, height, size, size);
			// Each banner is cached as soon as its placement exists.
			BurstlyAds.cacheAd(zoneName.ToString());
		}
	}

	/// <summary>
	/// Show or hide an ad banner
	/// </summary>
	public override void ShowBannerAd(BurstlyZoneID zoneName, bool show = true, string customTargeting = "")
	{
		// General kill switch
		if(!BurstlyManager.IsOn)
		{
			// Interrupt the execution of this method
			return;
		}

		// Banner kill switch
		if(Settings.GetBool("show-banner-ads", true))
		{
			// With "show-banner-ads" false, hiding is skipped too, so a banner already on screen
			// stays there.
			if(show)
			{
				if(customTargeting != string.Empty)
				{
					BurstlyAds.setTargettingParameters(zoneName.ToString(), customTargeting);
				}
				// Load the ad
				BurstlyAds.addBannerToView(zoneName.ToString());
				BurstlyAds.showAd(zoneName.ToString());
			}
			else
			{
				BurstlyAds.removeBannerFromView(zoneName.ToString());
			}
		}
	}

	/// <summary>
	/// Load an ad banner
	/// </summary>
	public override void LoadBannerAd(BurstlyZoneID zoneName, string customTargeting = "")
	{
		// General kill switch
		if(!BurstlyManager.IsOn)
		{
			// Interrupt the execution of this method
			return;
		}
		
		// Loading a banner also shows it.
		this.ShowBannerAd(zoneName, true, customTargeting);
	}

	/// <summary>
	/// This method returns true if an ad banner is ready to circulate in the server
	/// </summary>
	public override bool BannerAdIsCached(BurstlyZoneID zoneName)
	{
		bool cached = false;
		cached = BurstlyAds.isAdCached(zoneName.ToString());
		return cached;
	}

	/// <summary>
	/// Load an interstitial
	/// </summary>
	public override void LoadInterstitial(BurstlyZoneID zoneName, string customTargeting = "")
	{
		// General kill switch
		if(!BurstlyManager.IsOn)
		{
			// Interrupt the execution of this method
			return;
		}
		
		// Load the ad
		this.ShowInterstitial(zoneName, customTargeting);
	}
  
	/// <summary>
	/// Decrease by the specified amount the caller's balance
	/// </summary>
	public override void DecreaseRewardsBalance(int amount)
	{
		// The balance is always taken from the "coin" currency.
		BurstlyCurrency.decreaseBalance("coin", amount);
	}
  
	/// <summary>
	/// Callback from the plugin subscription
	/// </summary>
	private void BurstlyCallback(string msg)
	{
		int type = 0;
    	string descr = string.Empty;
    	string method = string.Empty;
    	// Messages take the form "description|type", where type is a flag from 1 to 128. int.Parse
    	// throws if the part after '|' is not an integer. The event goes on to this object as method(descr).
    	string[] typestring = msg.Split(new char[]{'|'});
    	if(typestring.Length == 2)
    	{
			descr = typestring[0];
			type = int.Parse(typestring[1]);
			switch(type)
	        {
	        	case 1:
	      			method =  "BurstlyEventSucceeded";
	        		break;
	        	case 2:
	      			method =  "BurstlyEventFailed";
	        		break;
	        	case 4:
	      			method =  "BurstlyEventTakeoverFullscreen";
	        		break;
	        	case 8:
	      			// Closing a fullscreen ad also refreshes the currency balance from the server.
	      			method =  "BurstlyEventDismissFullscreen";
	        		// Refresh the currency balance after an interstitial/rewarded video/offerwall
	        		BurstlyCurrency.updateBalancesFromServer();
	        		break;
	        	case 16:
	      			method =  "BurstlyEventHidden";
	        		break;
	        	case 32:
	      			method =  "BurstlyEventShown";
	        		break;
	        	case 64:
	      			method =  "BurstlyEventCached";
	        		break;
	        	case 128:
	      			method =  "BurstlyEventClicked";
	        		break;
	        	default:
	        		break;
	        }
			SendMessage(method, descr, SendMessageOptions.DontRequireReceiver);
    	}
		else if(msg == "FAILED")
		{
			// A bare "FAILED" reports a currency update failure. Any other message without exactly
			// one '|' is ignored.
			notify.Warning ("Burstly callback - Currency Update FAILED");
		}
		
	}

	/// <summary>
	/// Compute banner dimensions pending on the screen orientation
	/// </summary>
	public void PositionAd(BurstlyZoneID zonename)
	{
		#region Global Offsets
		// IAB size
		float originx = 236;
		float originy = 333;
		
		float size = 72;
		
		// Default spacing
		float offset = OFFSET_PORTRAIT;
		#endregion
		
		float percent = 0.65f;
		if(orientation == ScreenOrientation.Landscape
			|| orientation == ScreenOrientation.LandscapeLeft
			|| orientation == ScreenOrientation.LandscapeRight)
		{
			// Both orientations use the same formula. On a 768x1024 screen this gives origin 500 -
			// 36 = 464, 970 - 36 = 934.
			originx = Screen.width * 500f/768f - (size/2);
			originy = Screen.height * 970f/1024f - (size/2);
		}
		else
		{
			originx = Screen.width * 500f/768f - (size/2);
			originy = Screen.height * 970f/1024f - (size/2);
		}
		BurstlyAds.setBannerOrigin(zonename.ToString(), originx, originy);
	}

	public override void DeviceOrientationChange(ScreenOrientation neworientation)
	{
		// Repositioning happens only on tablets, and only when the stored orientation differs from
		// Screen.orientation. Unknown orientations keep the last known value, and only icon_banner
		// is moved.
		if(orientation != Screen.orientation && SystemManager.Instance.IsTablet())
		{
			if(Screen.orientation != ScreenOrientation.Unknown)
			{
				orientation = Screen.orientation;

				PositionAd(BurstlyZoneID.icon_banner);
			}
		}
	}
}
