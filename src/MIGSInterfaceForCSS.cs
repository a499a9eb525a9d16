using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using Cytera.MIGS;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Wraps MIGSClient and receives its callbacks through IMIGSClient. Replies to the caller are
/// "code::payload" strings, so most calls add "0::" in front of the client's result.
/// </summary>
class MIGSInterfaceForCSS : MIGSInterface, IMIGSClient
{
// Private variables	
	protected MIGSClient clientInstance = null;
	// Test to see it works. Replace this with devicetoken.
	protected string testingDeviceID = string.Empty;
	
// Constructors
	public MIGSInterfaceForCSS() : base()
	{
	}
	
	//----------------------------------------------------------
	//-- Private Functions
	//----------------------------------------------------------
	// Cache the notify calls
	private static Notify notify = null;

	override protected void Awake ()
	{
		if( notify == null ) {
			notify = new Notify( GetType ().Name );
		}
		base.Awake ();
	}

	// public so the callback can call on the correct object - used to be string.
	public string selectProfile(string localProfileJSON, string serverProfileJSON)
	{
		return mySelectProfile(localProfileJSON, serverProfileJSON, false);
	}

	// Returns a boolean to indicate if we prefer the string with the longest length when choosing which of 2 strings (with the same key) to take.
	private bool PreferLongerString(string sKey)
	{
		if (sKey == "facebookMessages")
			return false;	// Life ammount can go down so use latest
		
		if (sKey == "lastPlayedTimeUTC")
			return false;
		
		if (sKey == "powerupsTimeStamp")
			return false;
		
		// Most other string values do not change once set.
		return true;
	}
	
	/// <summary>
	/// Merges two profile JSON objects key by key. If one side fails to parse, the other JSON
	/// string is returned unchanged, and an empty string is returned if both fail.
	/// </summary>
	private string mySelectProfile(string localProfileJSON, string serverProfileJSON, bool isFactoryCheck)
	{
		Dictionary<string, object> localProfile = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(localProfileJSON);
		Dictionary<string, object> serverProfile = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(serverProfileJSON);
		if (null == localProfile) 
		{
			if (null == serverProfile) 
			{
				return string.Empty;
			} else {
				return serverProfileJSON;
			}
		} else
		if (null == serverProfile) 
		{
			if (null == localProfile) 
			{
				return string.Empty;
			} else {
				return localProfileJSON;
			}
		}
		
		Dictionary<string, object> mergedProfile = new Dictionary<string, object>();

		// Figure out who has the more up to date Powerups (maybe also lives)
		uint localTimeStamp = DMUtils.GetUintValueFromDict(localProfile, "powerupsTimeStamp", 0);
		uint serverTimeStamp = DMUtils.GetUintValueFromDict(serverProfile, "powerupsTimeStamp", 0);
		// A missing timestamp reads as 0. Equal timestamps count as local, so ties keep the local
		// powerups.
		bool localIsMoreRecent = localTimeStamp >= serverTimeStamp;		// could the times be the same?
		
		foreach (KeyValuePair<string, object> keyVal in localProfile) 
		{
			string key = keyVal.Key;
			object localValue = keyVal.Value;
			object serverValue = null;
			if (serverProfile.ContainsKey(key))
			{
				serverValue = serverProfile[key];
			}
			
			// If server does not have the value (or server's value is null) then take the local value
			if (null == serverValue)
			{
				mergedProfile.Add(key, localValue);
				continue;
			}
			
			// Handle powerups - Use the newest one
			if (	(key == ItemType.SeedPacket.ToString()) ||
			   		(key == ItemType.WeedWhacker.ToString()) ||
			   		(key == ItemType.WildBlock.ToString()) ||
			   		(key == ItemType.ClearStack.ToString()) ||
			   		(key == ItemType.CropDuster.ToString()) ||
			   		(key == ItemType.Telepathy.ToString()) 
				)
			{
				if (localIsMoreRecent)
				{
					mergedProfile.Add(key, localValue);
				} else {
					mergedProfile.Add(key, serverValue);
				}
				continue;
			}
			
			string localStr = System.Convert.ToString(localValue);
			string serverStr = System.Convert.ToString(serverValue);
			double localNum;
			double serverNum;
			// Invariant culture makes "1.5" parse the same under any device locale. The original
			// object is stored, not the parsed double. For example, local "12" and server "9" keep
			// local "12".
			bool localIsNum = double.TryParse(localStr, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out localNum);
			bool serverIsNum = double.TryParse(serverStr, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out serverNum);
			if (localIsNum && serverIsNum) 
			{
				// if this is a number, take the higher number
				if (localNum > serverNum) 
				{
					mergedProfile.Add(key, localValue);
				} else {
					mergedProfile.Add(key, serverValue);
				}
			} else {
				notify.Info(	"Processing String key [" 
				                + key 
				                + " A (" + localStr + ")"
				                + " B (" + serverStr + ")"
				);
				// 1) Only one is valid
				if (serverStr == string.Empty)
				{
					mergedProfile.Add(key, localValue);				
				} else if (localStr == string.Empty) {
					mergedProfile.Add(key, serverValue);				
				} else if (PreferLongerString(key)) {
				// 2) Times and times change, but no specifics on powers etc. Prefer longer string.
					if (localStr.Length >= serverStr.Length) 
					{
						mergedProfile.Add(key, localValue);
					} else {
						mergedProfile.Add(key, serverValue);
					}
				} else {
				// 3) String values where respecting last one is the correct action.
					mergedProfile.Add(key, localValue);
				}
				
				
				
				continue;
			}
		}  // for local profile keys.

		// Take missing keys from server, could be new in server merged in from other device.			
		foreach (KeyValuePair<string, object> keyVal in serverProfile) 
		{
			string key = keyVal.Key;
			object serverValue = keyVal.Value;
			object localValue = null;
			if (localProfile.ContainsKey(key))
			{
				localValue = localProfile[key];
			}
			// If local does not have the value (or local's value is null) then take the server value
			if (null == localValue && !mergedProfile.ContainsKey(key))
			{
				mergedProfile.Add(key, serverValue);
			}
		}
						
		string jsonMergedProfile = MIGSMiniJsonExtensions.toMIGSJson(mergedProfile);
		// Only the serialized lengths are compared, and only to log. The merged profile is
		// returned either way.
		if (jsonMergedProfile.Length < localProfileJSON.Length || jsonMergedProfile.Length < serverProfileJSON.Length)
		{
			// The merged profile is smaller than the largest input value! Somehow we have lost part of the info by getting rid of a key most likely.
			notify.Error("selectProfile merge is smaller than largest input profile.");
		}
		
		return jsonMergedProfile;
	}  // mySelectProfile

	/// <summary>
	/// The factory profile takes the server slot. Factory values fill keys missing locally, and
	/// larger factory numbers replace smaller local ones.
	/// </summary>
	public string ensureProfileContainsFactorySettings(string localProfileJSON, string factoryProfileJSON)
	{
		// same as select profile, but marked as factory check and will leave power-ups alone instead of updating their times.
		return mySelectProfile(localProfileJSON, factoryProfileJSON, true);
	}

	public void onSetCyteraMobileId(string cyteraMobileId)
	{
		_SetCyteraMobileIdHandler(cyteraMobileId);
	}

	public void onSetFacebookId(int errorCode)
	{
		// The payload is empty, so success reaches the handler as "0::".
		_SetFacebookHandler(errorCode.ToString() + "::");
		if( errorCode == 0 ) {
			// After a successful link, goes to the main menu unless the link began on the main
			// menu, on settings, or with no recorded location.
			if( UIElementFB.location != ScreenType.ST_MainMenu.ToString() && UIElementFB.location != ScreenType.ST_Settings.ToString() && UIElementFB.location != string.Empty) {
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_MainMenu, false, null, string.Empty);
			}
		}
	}

	public override void SetCanUseNetwork( bool canUseNetwork )
	{
		clientInstance.setCanUseNetwork( canUseNetwork );
	}

	public void onGetLeaderboard(string leaderboardJSON, int errorCode)
	{
		// An empty leaderboard is passed on as a failure reply carrying the error code, even when
		// that code is 0.
		if (string.IsNullOrEmpty(leaderboardJSON) || (0 != errorCode))
		{
			_GetLeaderboardHandler(errorCode.ToString() + "::");
		} else {
			_GetLeaderboardHandler("0::" + leaderboardJSON);
		}
	}

	public void onConsumeGift(int giftId, int errorCode)
	{
		
		_ConsumeGiftHandler(errorCode.ToString() + "::" + giftId.ToString());
	}

	public void onGetRewardsBalance(int amount, int errorCode)
	{
		_GetRewardsBalanceHandler(errorCode.ToString() + "::" + amount.ToString());
	}

	public void onConsumeRewards(int amount, int errorCode)
	{
		_ConsumeRewardHandler(errorCode.ToString() + "::" + amount.ToString());
	}

	override protected Result _Init(string gameId, ServerEnvironment serverEnvironment, string privateKey, string version, string layer)
	{
		// Only the first init reads the device identifier. Later inits reuse it.
		if (testingDeviceID == string.Empty) {
			testingDeviceID = SystemInfo.deviceUniqueIdentifier;	
		}

		// Debug logging follows the "migs-debug-log" setting, off by default, and is set before
		// the client exists.
		MIGSClient.setShowDebugLog( Settings.GetBool("migs-debug-log", false) );
		// serverEnvironment is cast between two enums by value, so their members must line up.
		clientInstance = new MIGSClient(this, gameId, (MIGSClient.ServerEnvironment)serverEnvironment, privateKey, version, layer, testingDeviceID);
		return Result.Success;
	}

	private void ReceivedLeaderboardDataFromMigs(Result status, string[] leaderboard)
	{			
		// This MUST be disabled. It conflicts with onDataComplete and will destroy all assets that are still loaded.
		if( UIControlMap.Instance != null && UIControlMap.Instance.gameObject != null && UIControlMap.Instance.gameObject.activeSelf ) {
			if ((leaderboard != null) && (0 < leaderboard.Length))
			{
			}
		}
	}

	override protected void _SetLanguageCode(string languageCode)
	{
		clientInstance.setLanguageCode(languageCode);
	}

	override protected void _SetFacebook(string facebookId, string facebookToken)
	{
		clientInstance.setFacebookId(facebookId, facebookToken);
	}

	override protected string _GetProfile(string[] fieldsToReturn)
	{
		// Results need success/failure at the top.
        return "0::" + clientInstance.getProfile(fieldsToReturn);	// Does this return file format?
	}

	override protected Result _UpdateProfile(string json)
	{
		clientInstance.updateProfile(json);
		return Result.Success; // SWF code computes this by scanning the results.
	}

	override protected Result _ResetProfile()
	{
		PlayerPrefs.DeleteAll();
		clientInstance.resetProfile();
		return Result.Success; // SWF code computes this by scanning the results.
	}

	override protected Result _FlushProfile()
	{
		clientInstance.flushProfile();
		return Result.Success;
	}

	override protected string _GetLeaderboard(string[] fields, string fieldToSortBy,
		bool ascending, int entriesToReturn, int surroundingEntries)
	{
		// Results need success/failure at the top.
		if (ascending)
		{
			return "0::" + clientInstance.getLeaderboard(fields, fieldToSortBy, MIGSClient.SortOrder.Ascending, entriesToReturn, surroundingEntries);
		}
		return "0::" + clientInstance.getLeaderboard(fields, fieldToSortBy, MIGSClient.SortOrder.Descending, entriesToReturn, surroundingEntries);
	}

	override protected Result _EmailSupport(string subject, string bodyText)
	{
		// A false return maps to SendMailFail.
		if (clientInstance.emailCustomerSupportNoExceptions(subject, bodyText))
		{
			return Result.Success;
		}
		
		return Result.SendMailFail;
	}

	override protected Result _GetRewardsBalance()
	{
		// Results need success/failure at the top.
        clientInstance.getRewardsBalance();
		// The balance arrives later through onGetRewardsBalance. Success here only means the
		// request was issued.
		return Result.Success;
	}

	override protected Result _ConsumeReward(int amount)
	{
		// Results need success/failure at the top.
        clientInstance.consumeRewards(amount);
		// The outcome arrives later through onConsumeRewards.
		return Result.Success;
	}

	override protected string _GetStoreItems(string category, bool applyIncentives)
	{
		// send the request to the clientInstance, which will call the onGet method with the information
		// Results need success/failure at the top.
		return "0::" + clientInstance.getStoreItems(category, applyIncentives);
	}

	override protected string _GetStoreItemsWithInternalID(string internalID)
	{
		// send the request to the clientInstance, which will call the onGet method with the information
		// Results need success/failure at the top.
		return "0::" + clientInstance.getStoreItem(internalID);
	}

	override protected string _GetNews()
	{
		// send the request to the clientInstance, which will call the onGet method with the information
		// Results need success/failure at the top.
		return "0::" + clientInstance.getNews();
	}

	override protected string _GetCurrentUsersDMOId()
	{
		return "0::" + clientInstance.getCurrentUsersDMOId();
	}

	override protected string _GetGifts()
	{
		return "0::" + clientInstance.getGifts();
	}

	override protected Result _ConsumeGift(int giftId)
	{
		clientInstance.consumeGift(giftId);
		return Result.Success;
	}

	/// <summary>
	/// Maps IAP outcomes to codes 12 to 15. Only success appends the purchase token after a comma,
	/// as "0::result,token". Unknown codes are reported as 14, the same as FAILED.
	/// </summary>
	void IAPPurchaseCallback(string result , IAPReturnCode code)
	{
		switch(code)
		{			
		case IAPReturnCode.SUCCESSFUL:
			_PurchaseAppStoreProductHandler("0::" + result + "," + IAPManager.purchaseToken);
			break;
			
		case IAPReturnCode.NOTAVAIABLE:
			_PurchaseAppStoreProductHandler("12::" + result);
			break;
			
		case IAPReturnCode.CANCELED:
			_PurchaseAppStoreProductHandler("13::" + result);
			break;

		case IAPReturnCode.FAILED:
			_PurchaseAppStoreProductHandler("14::" + result);
			break;
			
		case IAPReturnCode.ALREADYPURCHASED:
			_PurchaseAppStoreProductHandler("15::" + result);
			break;
							
		default:
			notify.Error("Invalid IAP return code = " + code);
			_PurchaseAppStoreProductHandler("14::" + result);			
			break;
		}
	}

	override protected Result _PurchaseAppStoreProduct(string product)
	{
		if (IAPManager.Instance == null)
		{
			notify.Error("IAPManager not initialized");
			return Result.InternalError;
		}

		if (IAPManager.Instance.DoPurchase(product, IAPPurchaseCallback))
		{
			return Result.Success;
		}

		return Result.InternalError;
	}

	override protected Result _RestoreAppStorePurchases()
	{
		if (IAPManager.Instance == null)
		{
			notify.Error("IAPManager not initialized");
			return Result.InternalError;
		}
		
		Result res = Result.Success;
		// Returns Success as soon as the restore starts. The outcome is delivered to
		// _RestoreAppStorePurchasesHandler.
		IAPManager.Instance.DoRestorePurchases(_RestoreAppStorePurchasesHandler);
		
		return res;
	}

	override protected Result _FabricateDMOId(string id)
	{
		// CSS doesn't yet fabricate DMO IDs.
		return Result.Success;
	}

	override protected string _GetFormattedCurrencyString(String locale, float num)
	{
        // CSS has a precomputed & formatted local currency in the queried store items.
        
		CultureInfo culture = new CultureInfo(locale);
		return num.ToString("c", culture);
	}

	override protected string _GetPurchaseToken()
	{
		return MIGSInterface.purchaseToken;
	}
	
	override protected void _SetIAPSandbox (int falseIs0)
	{
	}

}  // MIGSInterfaceForCSS
