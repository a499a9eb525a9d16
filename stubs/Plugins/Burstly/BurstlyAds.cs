// Replacement of Burstly ads plugin: BurstlyAds, an ads stand-in that shows nothing and logs each call.
using System.Collections.Generic;

public static class BurstlyAds
{
	// Every call that reached the stand-in, in order: "method arg1 arg2 ...".
	public static readonly List<string> Log = new List<string>();

	internal static void Record(string call, params object[] args)
	{
		Log.Add(args.Length == 0 ? call : call + " " + string.Join(" ", args));
	}

	public static void setCallbackGameObjectName(string gameObjectName)
	{
		Record("setCallbackGameObjectName", gameObjectName);
	}

	public static void createInterstitialPlacement(string placementName, string appId, string zoneId)
	{
		Record("createInterstitialPlacement", placementName, appId, zoneId);
	}

	public static void createBannerPlacement(string placementName, string appId, string zoneId, float originX, float originY, float width, float height)
	{
		Record("createBannerPlacement", placementName, appId, zoneId, originX, originY, width, height);
	}

	public static void setTargettingParameters(string placementName, string targetingParameters)
	{
		Record("setTargettingParameters", placementName, targetingParameters);
	}

	public static void cacheAd(string placementName)
	{
		// cacheAd only records the call here, so isAdCached on the same placement still answers
		// false afterwards; the Burstly plugin would start loading an ad.
		Record("cacheAd", placementName);
	}

	// No ad is ever loaded.
	public static bool isAdCached(string placementName)
	{
		Record("isAdCached", placementName);
		return false;
	}

	public static void showAd(string placementName)
	{
		Record("showAd", placementName);
	}

	public static void addBannerToView(string placementName)
	{
		Record("addBannerToView", placementName);
	}

	public static void removeBannerFromView(string placementName)
	{
		Record("removeBannerFromView", placementName);
	}

	public static void setBannerOrigin(string placementName, float originX, float originY)
	{
		Record("setBannerOrigin", placementName, originX, originY);
	}
}
