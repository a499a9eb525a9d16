using UnityEngine;

// Base of the platform ad managers. The subclass whose IsCurrentPlatform is true becomes the
// single persistent Instance; Init then creates the placements of its platform's zones.
public class BurstlyManager : MonoBehaviour
{
	// Placement name of the offer wall; it is not one of the BurstlyZoneID zones.
	protected const string kZoneNameOfferWall = "offerwall";

	public static BurstlyManager Instance = null;

	// Makes the platform managers stand aside so the editor manager takes over. It must be set
	// before Awake runs.
	public static bool ForceUseEditor = false;

	// General kill switch, set from the game parameter DISABLE_BURSTLY.
	public static bool IsOn = true;

	// Set when an ad or the offer wall is shown, so the app's next resume is known to come from it.
	public static bool isCalled = false;

	private static Notify notify = null;

	// Store the app is published on, set by IsCurrentPlatform: "google", "amazon" or "ios".
	protected string platform = string.Empty;
	protected string pubId = null;
	// Zone ids indexed by (int)BurstlyZoneID.
	protected string[] zoneIDs = new string[] { string.Empty, string.Empty, string.Empty };

	public virtual bool IsCurrentPlatform()
	{
		return false;
	}

	public virtual void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(typeof(BurstlyManager).Name);
		}

		// A component for another platform disables itself and leaves Instance untouched.
		if (!IsCurrentPlatform())
		{
			enabled = false;
			return;
		}

		if (Instance != null)
		{
			Destroy(gameObject);
			return;
		}

		Instance = this;
		DontDestroyOnLoad(gameObject);
		LoadPlatformIDs();
	}

	// Publisher and zone ids per store; the values are the account's placeholders.
	protected void LoadPlatformIDs()
	{
		switch (platform)
		{
			case "google":
				pubId = "BURSTLY_PUB_ID_GOOGLE";
				zoneIDs = new string[] { "BURSTLY_ZONE_GOOGLE_ICON", "BURSTLY_ZONE_GOOGLE_PREGAME", "BURSTLY_ZONE_GOOGLE_POSTGAME" };
				break;
			case "amazon":
				pubId = "BURSTLY_PUB_ID_AMAZON";
				zoneIDs = new string[] { "BURSTLY_ZONE_AMAZON_ICON", "BURSTLY_ZONE_AMAZON_PREGAME", "BURSTLY_ZONE_AMAZON_POSTGAME" };
				break;
			case "ios":
				pubId = "BURSTLY_PUB_ID_IOS";
				zoneIDs = new string[] { "BURSTLY_ZONE_IOS_ICON", "BURSTLY_ZONE_IOS_PREGAME", "BURSTLY_ZONE_IOS_POSTGAME" };
				break;
			default:
				notify.Warning("No ad ids for platform [" + platform + "]");
				break;
		}
	}

	// Creates the banner and interstitial placements of every zone.
	public virtual void Init()
	{
		AddBannerZone(BurstlyZoneID.icon_banner, zoneIDs[(int)BurstlyZoneID.icon_banner]);
		AddInterstitialZone(BurstlyZoneID.pregame_interstitial, zoneIDs[(int)BurstlyZoneID.pregame_interstitial]);
		AddInterstitialZone(BurstlyZoneID.postgame_interstitial, zoneIDs[(int)BurstlyZoneID.postgame_interstitial]);
	}

	public virtual void AddInterstitialZone(BurstlyZoneID zoneName, string zoneId)
	{
	}

	public virtual void ShowInterstitial(BurstlyZoneID zoneName, string customTargeting = "")
	{
	}

	public virtual void ShowRewards(string customTargeting = "")
	{
	}

	public virtual void AddBannerZone(BurstlyZoneID zoneName, string zoneId)
	{
	}

	public virtual void ShowBannerAd(BurstlyZoneID zoneName, bool show = true, string customTargeting = "")
	{
	}

	public virtual void LoadBannerAd(BurstlyZoneID zoneName, string customTargeting = "")
	{
	}

	public virtual bool BannerAdIsCached(BurstlyZoneID zoneName)
	{
		return false;
	}

	public virtual void LoadInterstitial(BurstlyZoneID zoneName, string customTargeting = "")
	{
	}

	public virtual void DecreaseRewardsBalance(int amount)
	{
	}

	public virtual void DeviceOrientationChange(ScreenOrientation neworientation)
	{
	}
}
