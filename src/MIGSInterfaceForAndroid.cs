/*
 * Implements each MIGSInterface operation by calling the same-named method on a Java singleton
 * fetched from the MIGSBridgeForUnity class. Integer results from Java are cast directly to
 * Result, and string results are passed back unchanged. The constructor looks up the current
 * activity and the bridge. Awake then registers both the activity and this GameObject's name with
 * the bridge before the base class runs. Asynchronous calls pass the name of a C# handler method
 * as a string argument. App store purchase, restore and currency formatting are not bridged and
 * only log a warning.
 */
using System;
using System.IO;
using UnityEngine;

class MIGSInterfaceForAndroid : MIGSInterface
{
	/// <summary>
	/// Current activity of the Unity player; only used when registering with the bridge in Awake.
	/// </summary>
	AndroidJavaObject currentActivity;
	AndroidJavaObject bridge;	// AndroidJavaClass does not implement IDispose so use AndroidJavaObject

	public MIGSInterfaceForAndroid() : base()
	{
		// Both Java objects are fetched at construction, before Awake needs the bridge.
		var up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass migsBridge = new AndroidJavaClass("com.sellaria.MIGSBridge.MIGSBridgeForUnity");
		bridge = migsBridge.GetStatic<AndroidJavaObject>("instance");
	}

	// Cache the notify calls
	private static Notify notify = null;

	override protected void Awake ()
	{
		// Registers the activity and this GameObject's name with the bridge before any other
		// bridge call is made; the GameObject is set up only by the time Awake runs.
		bridge.Call ("setObjectName", currentActivity, gameObject.name);
		// Static cache: the first instance to wake creates the Notify and later instances reuse
		// it.
		if( notify == null ) {
			notify = new Notify( GetType ().Name );
		}
		// Runs after the bridge registration, so anything the base Awake triggers already finds
		// the bridge set up.
		base.Awake ();
	}

	override protected Result _Init(string gameID, ServerEnvironment serverEnvironment, string privateKey, string version, string layer)
	{
		// Passes a data directory built from the app data path plus the platform separator and
		// "MIGS", e.g. "X" becomes "X/MIGS" on Android. The environment is sent as its integer
		// value. The version and layer arguments are not forwarded. The Java int result is cast to
		// Result, so both sides must use the same numeric codes.
		return (Result)bridge.Call<int>("init", gameID, DMUtils.GetAppDataPath() + Path.DirectorySeparatorChar + "MIGS", (int)serverEnvironment, privateKey);
	}

	override protected void _SetLanguageCode(string languageCode)
	{
        bridge.Call("setLanguageCode", languageCode);
    }

	override protected Result _FabricateDMOId(string id)
	{
        bridge.Call("fabricateDMOId", id);
        // Reports success regardless of what the Java call did, since it returns nothing.
        return Result.Success;
	}

	override protected string _GetCurrentUsersDMOId()
	{
		// Returned exactly as Java gives it; no status prefix is added here.
		return bridge.Call<string>("getCurrentUsersDMOId");
	}

	override protected void _SetFacebook(string facebookId, string facebookToken)
	{
		bridge.Call("setFacebook", facebookId, facebookToken);
	}

	override protected string _GetProfile(string[] fieldsToReturn)
	{
		return bridge.Call<string>("getProfile", fieldsToReturn);
	}

	override protected Result _UpdateProfile(string json)
	{
		// Need to only handle profile values that can be handled in native code.
		return (Result)bridge.Call<Int32>("updateProfile", json);
	}

	override protected Result _ResetProfile()
	{
		// Clears every local PlayerPrefs key before asking the bridge to reset the native profile.
		PlayerPrefs.DeleteAll();
		return (Result)bridge.Call<Int32>("resetProfile");
	}

	override protected Result _FlushProfile()
	{
		return (Result)bridge.Call<Int32>("flushProfile");
	}

	override protected string _GetLeaderboard(string[] fields, string fieldToSortBy, bool ascending, int entriesToReturnCount, int surroundingEntriesCount)
	{
		return bridge.Call<string>("getLeaderboard", fields, fieldToSortBy, ascending, entriesToReturnCount, surroundingEntriesCount);
	}

	override protected Result _EmailSupport(string subject, string bodyText)
	{
		return (Result)bridge.Call<Int32>("emailSupport", subject, bodyText);
	}

	override protected Result _GetRewardsBalance()
	{
		// The string names the C# handler that should receive the balance later; the returned
		// Result only reflects the request.
		return (Result)bridge.Call<Int32>("getRewardsBalance", "_GetRewardsBalanceHandler");
	}

	override protected Result _ConsumeReward(int amount)
	{
		return (Result)bridge.Call<Int32>("consumeReward", amount, "_ConsumeRewardHandler");
	}

	override protected string _GetStoreItems(string category, bool applyIncentives)
	{
		// send the request to the bridge, which will call the onGet method with the information
		return bridge.Call<string>("getStoreItems", category, applyIncentives);
	}

	override protected string _GetStoreItemsWithInternalID(string internalID)
	{
		return bridge.Call<string>("getStoreItemsWithInternalID", internalID);
	}

	override protected string _GetNews()
	{
		return bridge.Call<string>("getNews");
	}

	override protected String _GetGifts()
	{
		return bridge.Call<string>("getGifts");
	}

	override protected Result _ConsumeGift(int giftId)
	{
		return (Result)bridge.Call<Int32>("consumeGift", giftId, "_ConsumeGiftHandler");
	}

	override protected Result _PurchaseAppStoreProduct(string product)
	{
		// Not supported on Android.
		notify.Warning("Not supported for Android!!!!");
		// Returns Success so callers carry on as if the purchase had been issued.
		return Result.Success;
	}

	override protected Result _RestoreAppStorePurchases()
	{
		// Not supported on Android.
		notify.Warning("Not supported for Android!!!!");
		 return Result.Success;
	}

	override protected string _GetFormattedCurrencyString(String locale, float num)
	{
		notify.Warning("Not supported for Android!!!!");
		// Ignores the locale and always formats as dollars, e.g. 4.99f gives "$4.99".
		return "$" + num.ToString();
	}

	override protected string _GetPurchaseToken()
	{
		// Hands back the static token held by the base class without asking Java.
		return MIGSInterface.purchaseToken;
	}
	
	/// <summary>
	/// Intentionally empty on this platform.
	/// </summary>
	override protected void _SetIAPSandbox (int falseIs0)
	{
	}

}  // MIGSInterfaceForAndroid
