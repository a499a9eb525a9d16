using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System;
using System.Reflection;
using UnityEngine;
using MiniJSON;

public abstract class MIGSInterface : MonoBehaviour
{
	/// enums
	public enum DefaultJsonFile
	{
		NEWS,
		PROFILE,
		STORE
	}

	/// enums
	public enum Result
	{
		[Description("Success")]
		Success = 0,

		[Description("Invalid function parameters")]
		InvalidFunctionParameters = 1,

		[Description("MIGS sub-directory couldn't be created on the device's file system")]
		MIGSSubDirError = 2,

		[Description("Couldn't get the device's MAC address")]
		MACAddressNotFound = 3,

		[Description("No Cytera Mobile ID yet (needed in order to email customer support)")]
		NoCyteraMobileID = 4,

		[Description("Mail Composer is not available on this device (iOS)")]
		MailComposerNotAvailable = 5,

		[Description("Send mail failed")]
		SendMailFail = 6,

		[Description("No cached data was available (informative error only. Non-fatal)")]
		NoCachedData = 7,

		[Description("Internal error (please send the details to support@mobile-games.example)")]
		InternalError = 8,

		[Description("Connection error (sent when attempting to get rewards or verify store receipts)")]
		ConnectionError = 9,

		[Description("Disk IO error")]
		DiskError = 10,

		[Description("Bad JOSN string")]
		InvalidJSON = 11,

		[Description("In app purchase not allowed")]
		IAPNotAllowed = 12,

		[Description("In app purchase cancelled")]
		IAPCanceled = 13,

		[Description("In app purchase failed")]
		IAPFailed = 14,

		[Description("In app purchase purchased before")]
		IAPAlreadyPurchased = 15,

		[Description("Already connected")]
		AlreadyConnected = 16,

		[Description("Request already in progress")]
		RequestAlreadyInProgress = 17,

		[Description("Not connected to MIGS")]
		IsNotConnected = 18,

		[Description("Parsing error")]
		ParseError = 19,

		[Description("Purchase time out")]
		IAPTimeOut = 20
	}


	public enum ServerEnvironment
	{
		DEVELOPMENT = 1,
		QALOAD = 2,
		QAFUNCTIONAL = 3,
		STAGING = 4,
		PRODUCTION = 5
	}

	public enum SortOrder
	{
		Ascending,
		Descending
	}

	public delegate void DelegateConsumeGiftResult (Result status, int giftId);

	public delegate void DelegateConsumeRewardResult (Result status, int amount);

	public delegate void DelegateGetLeaderboardResult (Result status, string[] leaderboard);

	public delegate void DelegateGetRewardsBalanceResult (Result status, int balance);

	public delegate void DelegatePurchaseAppStoreProductResult (Result status, string internalId);

	public delegate void DelegateRestoreAppStorePurchasesResult (Result status, string internalId);

	/// <summary>
	/// Created in Awake and used by the static helpers below, so those expect an instance to have
	/// woken first.
	/// </summary>
	private static Notify notify = null;

	/// <summary>
	/// Gets a value indicating whether this instance is called. When called (isCalled returns true), you don't have
	/// to call Init anymore
	/// </summary>
	/// <value><c>true</c> if this instance is called; otherwise, <c>false</c>.</value>
	public static bool isCalled;

	/// <summary>
	/// set true to force using MIGS editor even you are using Paris SDK instead of CSS SDK
	/// </summary>
	public static bool ForceUseEditor;

	protected bool ConsumeGiftInProgress = false;

	protected bool GetRewardsBalanceInProgress = false;

	protected bool ConsumeRewardInProgress = false;

	protected bool PurchaseAppStoreProductInProgress = false;

	protected bool RestoreAppStorePurchasesInProgress = false;

	protected string gameId;

	/// <summary>
	/// Overwritten in Awake with the system language name.
	/// </summary>
	public static string IAPLocale = "US";

	/// <summary>
	/// Only non-empty while a purchase callback is running.
	/// </summary>
	public static string purchaseToken = string.Empty;

	protected static string serverType = "none";

	public static bool IsEditor = false;

	private static MIGSInterface instance = null;


	public void SetDefaultJSON(DefaultJsonFile type, string json, bool overwrite)
	{
		// The folder is created before the file is written, because File.CreateText does not
		// create missing directories.
		string path = DMUtils.GetAppDataPath () + Path.DirectorySeparatorChar + "MIGS"; 

		if (!Directory.Exists (path))
		{
			Directory.CreateDirectory (path);
		}

		string filename = null;

		switch (type)
		{
		case DefaultJsonFile.NEWS: 
			filename = "news.json"; 
			break;
		case DefaultJsonFile.PROFILE:
			filename = "profile.json";
			break;
		case DefaultJsonFile.STORE:
			filename = "store.json";
			break;
		}

		string filePath = path + Path.DirectorySeparatorChar + filename;

		// An existing file is kept unless overwrite is true.
		if (!File.Exists (filePath) || overwrite)
		{
			StreamWriter writer = File.CreateText (filePath);
			
			try
			{
				writer.Write (json);
			}
			finally
			{
				if (writer != null)
				writer.Dispose ();
			}
		}
	}

	protected virtual void Awake()
	{
		// notify is shared by all instances and named after the concrete type of the first one to
		// wake.
		if (notify == null)
		{
			notify = new Notify (GetType ().Name);
		}
		// This replaces the "US" default with the system language name, for example "English".
		IAPLocale = Application.systemLanguage.ToString ();
	}

	/// <summary>
	/// Init the specified gameId, server and environment. This function can be called only once and 
	/// </summary>
	/// <param name="gameId">Game identifier.</param>
	/// <param name="serverEnvironment">Server environment.</param>
	/// <param name="privateKey">Private key.</param>
	/// <param name="version">Version.</param>
	/// <param name="layer">Layer.</param>

	public Result Init(string gameId, ServerEnvironment serverEnvironment, string privateKey, string version, string layer)
	{
		// gameId is stored before the platform call, so it is set even if _Init fails.
		this.gameId = gameId;
		return _Init(gameId, serverEnvironment, privateKey, version, layer);
	}
	protected abstract Result _Init(string gameId, ServerEnvironment serverEnvironment, string privateKey, string version, string layer);

	/// <summary>
	/// Sets the language code. The language can be changed anytime you want. This change is permanent  
	/// </summary>
	/// <param name="languageCode">Language code.</param>
	public void SetLanguageCode(string languageCode)
	{
		_SetLanguageCode(languageCode);
	}
	protected abstract void _SetLanguageCode(string languageCode);

	/// <summary>
	/// Sets the facebook. It is used for friendsBridge in order to merge different account together
	/// </summary>
	/// <param name="facebookId">Facebook identifier.</param>
	/// <param name="facebookToken">Facebook token.</param>
	public void SetFacebook(string facebookId, string facebookToken)
	{
		_SetFacebook(facebookId, facebookToken);
	}

	protected abstract void _SetFacebook(string facebookId, string facebookToken);
	
	/// <summary>
	/// Gets the profile.
	/// </summary>
	/// <returns>The profile.</returns>
	/// <param name="profile">Profile.</param>
	public Result GetProfile(out string profile)
	{
		// An empty field list is passed through to _GetProfile.
		return GetProfile (new string[0], out profile);
	}

	/// <summary>
	/// Gets the profile with fields. Setting fieldsToReturn to empty string returns all the data JSON including non listed data. It
	/// will also return the value stored in the database on server recently. Please use GetProfile instead
	/// </summary>
	/// <returns>The profile.</returns>
	/// <param name="fieldsToReturn">Fields to return.</param>
	/// <param name="profile">Profile.</param>

	public Result GetProfile(string[] fieldsToReturn, out string profile)
	{
		string profileFromDevice = _GetProfile (fieldsToReturn);
		// The profile is handed back even on failure. In that case it holds the reply body after
		// "::".
		Result result = ExtractResultFromResponse (ref profileFromDevice);

		if (result != Result.Success)
		{
			notify.Warning("GetProfile error: " + result.ToString());
		}

		profile = profileFromDevice;
		return result;
	}

	protected abstract string _GetProfile(string[] fieldsToReturn);

	/// <summary>
	/// Updates the profile. If the MIGS network routines are active, then the profile is returned once the save request is processed.
	/// to the caller.
	/// </summary>
	/// <returns>The profile.</returns>
	/// <param name="key">Parameter name.</param>
	/// <param name="value">Value.</param>
	public Result UpdateProfile(string key, string value)
	{
		// Builds a one-field JSON object whose value is always a string, so ("level","5") gives
		// {"level":"5"}.
		return UpdateProfile(Json.Serialize(new Dictionary<string, object> { { key, value } }));
	}
	
	/// <summary>
	/// Updates the profile.
	/// </summary>
	/// <returns>The profile.</returns>
	/// <param name="parametersJSON">Parameters JSON.</param>
	public Result UpdateProfile(string parametersJSON)
	{
		return _UpdateProfile(parametersJSON);
	}
	protected abstract Result _UpdateProfile(string json);

	/// <summary>
	/// Resets the profile.
	/// </summary>
	/// <returns>The profile.</returns>
	public Result ResetProfile()
	{
		return _ResetProfile();
	}
	protected abstract Result _ResetProfile();

	/// <summary>
	/// Manually flush profile to persist profile in device
	/// </summary>
	/// <returns>The profile.</returns>
	public Result FlushProfile()
	{
		return _FlushProfile();
	}
	protected abstract Result _FlushProfile();

	/// <summary>
	/// Sets the can use network.
	/// </summary>
	/// <param name="canUseNetwork">If set to <c>true</c> can use network.</param>
	public virtual void SetCanUseNetwork(bool canUseNetwork)
	{
		notify.Warning("MigsInterface.SetCanUseNetwork is NOT implemented");
	}

	/// <summary>
	/// Gets the leadeboard. Handy for games that have a fixed leaderboard where the style/layout of leaderboards doesn't change much.
	/// </summary>
	/// <returns>The leadeboard.</returns>
	/// <param name="leaderboard">Leaderboard.</param>
	/// <param name="numEntries">Number entries.</param>
	public Result GetLeadeboard(out string[] leaderboard, int numEntries)
	{
		// Passes an empty field list.
		return GetLeaderboard(new string[0], numEntries, out leaderboard);
	}

	/// <summary>
	/// Gets the leaderboard. Retrieve the server's fields
	/// </summary>
	/// <returns>The leaderboard.</returns>
	/// <param name="fields">Fields.</param>
	/// <param name="numEntries">Number entries.</param>
	/// <param name="leadeboard">Leadeboard.</param>
	public Result GetLeaderboard(string[] fields, int numEntries, out string[] leadeboard)
	{
		// The default sort is by "migsLeaderboardRank", ascending.
		return GetLeaderboard(fields, "migsLeaderboardRank", SortOrder.Ascending, numEntries, out leadeboard);
	}

	/// <summary>
	/// Gets the leaderboard. Sorting the leaderboard. E.g. get the players with the highest level
	/// </summary>
	public Result GetLeaderboard(string[] fields, string fieldToSortBy, SortOrder order, int numEntries, out string[] leaderboard)
	{	
		// Ascending maps to true. One surrounding entry is always requested.
		string lb = _GetLeaderboard (fields, fieldToSortBy, order == SortOrder.Ascending, numEntries, 1);
		// A null reply counts as an empty leaderboard with Success, not as an error.
		if (lb == null)
		{
			notify.Info("GetLeaderboard response null ");
			leaderboard = new string[0];
			return Result.Success;
		}

		var outLeaderboardEntries = new List<string>();
		Result result = ExtractResultFromResponse (ref lb);

		if (result == Result.Success)
		{
			// Success with an empty body is still treated as ParseError.
			if (lb != string.Empty)
			{
				try
				{
					outLeaderboardEntries = ExtractJsonUnderTagFromResponse(lb, "leaderboard");
				}
				catch
				{
					notify.Warning("Mandatory elements from the JSON is missing,"
					               + " while parsing leaderboard message [" + lb + "]");
					result = Result.ParseError;
				}
			}
			else
			{
				result = Result.ParseError;
			}
		}

		leaderboard = outLeaderboardEntries.ToArray();
		return result;
	}
	protected abstract string _GetLeaderboard(string[] fields, string fieldToSortBy, bool ascending, int entriesToReturn, int surroundingEntries);

	/// <summary>
	/// Sends an email to customer support.
	/// </summary>
	/// <returns>The result.</returns>
	/// <param name="subject">Subject.</param>
	/// <param name="bodyText">Body text.</param>
	public Result EmailSupport(string subject, string bodyText)
	{
		return _EmailSupport(subject, bodyText);
	}
	protected abstract Result _EmailSupport(string subject, string bodyText);
	
	/// <summary>
	/// Gets the rewards balance. 
	/// </summary>
	/// <returns>The rewards balance.</returns>
	/// <param name="callback">Callback.</param>
	/// You must register event GetRewardsBalanceResult before you call GetRewardsBalance and CALL IT EVERY TIME WHEN YOU SCENE STARTED
	public Result GetRewardsBalance(DelegateGetRewardsBalanceResult callback)
	{
		// A null callback becomes a no-op, so the handler can always be invoked without a null
		// check.
		if (callback == null)
		{
			// dummy void function to avoid checks later
			callback = (delegate(Result _, int __){});
		}
		
		// Only one balance request may be pending. The flag is cleared only by
		// _GetRewardsBalanceHandler.
		if (this.GetRewardsBalanceInProgress)
		{
			return Result.RequestAlreadyInProgress;
		}
		else
		{
			this.GetRewardsBalanceInProgress = true;
			// Assigning replaces any earlier callback, so only the latest caller is notified.
			this.GetRewardsBalanceHandler = callback;

			return _GetRewardsBalance();
		}
	}
	protected abstract Result _GetRewardsBalance();
	/// <summary>
	/// Starts as a no-op so invoking it is never a null call.
	/// </summary>
	protected event DelegateGetRewardsBalanceResult GetRewardsBalanceHandler = delegate(Result _, int __){};

	/// <summary>
	/// Consumes the reward. It is used for virtual currency
	/// </summary>
	/// <returns>The reward.</returns>
	/// <param name="amount">Amount.</param>
	/// <param name="callback">Callback.</param>
	public Result ConsumeReward(int amount, DelegateConsumeRewardResult callback)
	{
		if (callback == null)
		{
			// dummy void function to avoid checks later
			callback = (delegate(Result _, int __){});
		}
		
		// Only one consume may be pending. The flag is cleared only by _ConsumeRewardHandler.
		if (this.ConsumeRewardInProgress)
		{
			return Result.RequestAlreadyInProgress;
		}
		else
		{
			this.ConsumeRewardInProgress = true;
			this.ConsumeRewardHandler = callback;
	
			return _ConsumeReward(amount);
		}
	}
	protected abstract Result _ConsumeReward(int amount);
	protected event DelegateConsumeRewardResult ConsumeRewardHandler = delegate(Result _, int __){};

	/// <summary>
	/// Gets the store items.
	/// </summary>
	public Result GetStoreItems(string category, out string[] storeItems)
	{
		return GetStoreItems (category, false, out storeItems);
	}

	/// <summary>
	/// Gets the store items.
	/// </summary>
	public Result GetStoreItems(out string[] storeItems)
	{
		return GetStoreItems (string.Empty, false, out storeItems);
	}

	public Result GetStoreItemsFromDefault(out string[] storeItems)
	{
		// Reads the bundled store asset instead of the service.
		string storeData = GetStoreItemsFromAsset(string.Empty);
		List<string> storeList = new List<string> ();
		Result result = ExtractResultFromResponse (ref storeData);

		if (result == Result.Success)
		{
			if (storeData != string.Empty)
			{
				try
				{
					storeList = ExtractJsonUnderTagFromResponse(storeData, "storeItems");
				}
				catch
				{
					notify.Warning("Mandatory elements from the JSON is missing,"
					               + " while parsing GetStoreItems message [" + storeData + "]");
					result = Result.ParseError;
				}
			}
			else
			{
				result = Result.ParseError;
			}
		}
		storeItems = storeList.ToArray();
		return Result.Success;
	}
	/// <summary>
	/// Gets the store items.
	/// </summary>
	/// <returns>The store items.</returns>
	/// <param name="applyIncentives">If set to <c>true</c> apply incentives.</param>
	/// <param name="storeItems">Store items.</param>
	public Result GetStoreItems(bool applyIncentives, out string[] storeItems)
	{
		return GetStoreItems (string.Empty, applyIncentives, out storeItems);
	}

	/// <summary>
	/// Gets the store items. The JSON can be cache in memory or disk. The caching logic is determined
	/// </summary>
	/// <returns>The store items.</returns>
	/// <param name="category">Category.</param>
	/// <param name="applyIncentives">If set to <c>true</c> apply incentives.</param>
	/// <param name="storeItems">Store items.</param>
	public Result GetStoreItems(string category, bool applyIncentives, out string[] storeItems)
	{
		string storeData = _GetStoreItems(category, applyIncentives);
		List<string> storeList = new List<string> ();
		Result result = ExtractResultFromResponse (ref storeData);
		
		if (result == Result.Success)
		{
			if (storeData != string.Empty)
			{
				try
				{
					storeList = ExtractJsonUnderTagFromResponse(storeData, "storeItems");
				}
				catch
				{
					notify.Warning("Mandatory elements from the JSON is missing,"
					               + " while parsing GetStoreItems message [" + storeData + "]");
					result = Result.ParseError;
				}
			}
			else
			{
				result = Result.ParseError;
			}
		}
		storeItems = storeList.ToArray();
		return result;
	}
	protected abstract string _GetStoreItems(string category, bool applyIncentives);
	
	/// <summary>
	/// Gets the store items.
	/// </summary>
	/// <returns>The store items.</returns>
	/// <param name="category">Category.</param>
	/// <param name="applyIncentives">If set to <c>true</c> apply incentives.</param>
	/// <param name="storeItems">Store items.</param>
	public Result GetStoreItemsRes(string category, bool applyIncentives, out string[] storeItems)
	{
		string storeData = _GetStoreItemsRes(category, applyIncentives);
		List<string> storeList = new List<string> ();
		Result result = ExtractResultFromResponse (ref storeData);
		
		if (result == Result.Success)
		{
			if (storeData != string.Empty)
			{
				try
				{
					storeList = ExtractJsonUnderTagFromResponse(storeData, "storeItems");
				}
				catch
				{
					notify.Warning("Mandatory elements from the JSON is missing,"
					               + " while parsing GetStoreItems message [" + storeData + "]");
					result = Result.ParseError;
				}
			}
			else
			{
				result = Result.ParseError;
			}
		}
		storeItems = storeList.ToArray();
		return result;
	}
	
	private string _GetStoreItemsRes(string category, bool applyIncentives)
	{
		// Same filtering as GetStoreItemsFromAsset, over the bundled store asset.
		var s = (TextAsset)Resources.Load("MIGS/store");
		var rootDict = Json.Deserialize(s.text) as Dictionary<string, object>;
		var sios = (List<object>)rootDict["storeItems"];
		List<Dictionary<string, object>> filteredSIs = new List<Dictionary<string, object>>();
		foreach (var si in sios) {
			var siDict = (Dictionary<string, object>)si;
			if (category == string.Empty) {
				filteredSIs.Add(siDict);
			} else {
				var siCategory = DMUtils.GetValueFromDict<string>(siDict, StoreItemData.CATEGORY_KEY, string.Empty);
				if (siCategory == category) {
					filteredSIs.Add(siDict);
				}
			}
		}
		
		var jsonRoot = new Dictionary<string, object>();
		jsonRoot.Add("storeItems", filteredSIs);

		return "0::" + Json.Serialize(jsonRoot);
	}

	/// <summary>
	/// Gets the store items with internal I. This is the prefer method to retrieve one StoreItem
	/// </summary>
	/// <returns>The store items with internal I.</returns>
	/// <param name="internalID">Internal I.</param>
	/// <param name="item">Item.</param>
	public Result GetStoreItemsWithInternalID(string internalID, out string item)
	{
		string itemData = _GetStoreItemsWithInternalID(internalID);
		Result result = ExtractResultFromResponse (ref itemData);
		
		if (result != Result.Success)
		{
			notify.Warning("GetStoreItemsWithInternalID error: " + result.ToString());
		}

		item = itemData;
		return result;
	}
	protected abstract string _GetStoreItemsWithInternalID(string internalID);

	/// <summary>
	/// Gets the store items with internal resource I. This function is only use for testing purpose
	/// </summary>
	/// <returns>The store items with internal resource I.</returns>
	/// <param name="internalID">Internal I.</param>
	/// <param name="item">Item.</param>
	public Result GetStoreItemsWithInternalIDRes(string internalID, out string item)
	{
		string itemData = _GetStoreItemsWithInternalIDRes(internalID);
		Result result = ExtractResultFromResponse (ref itemData);
		
		if (result != Result.Success)
		{
			notify.Warning("GetStoreItemsWithInternalID error: " + result.ToString());
		}
		
		item = itemData;
		return result;
	}
	private string _GetStoreItemsWithInternalIDRes(string internalID)
	{
		notify.Warning("_GetStoreItemsWithInternalIDRes SHOULD NOT BE CALLED!!");
		var s = (TextAsset)Resources.Load("MIGS/store");
		var rootDict = Json.Deserialize(s.text) as Dictionary<string, object>;
		var sios = (List<object>)rootDict["storeItems"];
		foreach (var si in sios) {
			var siDict = (Dictionary<string, object>)si;
			// Items with no id value are read as empty.
			string id = DMUtils.GetValueFromDict<string>(siDict, StoreItemData.ID_KEY, string.Empty);
			if (internalID == id) {
				return "0::" + Json.Serialize(siDict);
			}
		}
		// When no item has that id, the reply "1::" gives InvalidFunctionParameters and an empty
		// item.
		return "1::";
	}

	/// <summary>
	/// Gets the news.
	/// </summary>
	/// <returns>The news.</returns>
	/// <param name="news">News.</param>
	public Result GetNews(out string[] news)
	{
		string newsData = _GetNews();
		List<string> newsList = new List<string> ();
		Result result = ExtractResultFromResponse (ref newsData);

		if (result == Result.Success)
		{
			if (newsData != string.Empty)
			{
				try
				{
					newsList = ExtractJsonUnderTagFromResponse(newsData, "news");
				}
				catch
				{
					notify.Warning("Mandatory elements from the JSON is missing,"
					               + " while parsing GetNews message [" + newsData + "]");
					result = Result.ParseError;
				}
			}
			else
			{
				result = Result.ParseError;
			}
		}

		news = newsList.ToArray();
		return result;
	}
	protected abstract string _GetNews();

	public Result GetCurrentUsersDMOId(out string id)
	{
		string dmoid = _GetCurrentUsersDMOId();
		Result result = ExtractResultFromResponse (ref dmoid);
		
		if (result == Result.Success)
		{
			// On failure the id is empty, never the raw reply body.
			id = dmoid;
		}
		else
		{
			id = string.Empty;
		}
		return result;
	}
	protected abstract string _GetCurrentUsersDMOId();

	/// <summary>
	/// Gets the gifts.
	/// </summary>
	/// <returns>The gifts.</returns>
	/// <param name="gifts">Gifts.</param>
	public Result GetGifts(out string[] gifts)
	{
		string giftsData = _GetGifts();
		List<string> giftList = new List<string> ();
		Result result = ExtractResultFromResponse (ref giftsData);
		
		if (result == Result.Success)
		{
			if (giftsData != string.Empty)
			{
				try
				{
					giftList = ExtractJsonUnderTagFromResponse(giftsData, "gifts");
				}
				catch
				{
					notify.Warning("Mandatory elements from the JSON is missing,"
					               + " while parsing GetGifts message [" + giftsData + "]");
					result = Result.ParseError;
				}
			}
			else
			{
				result = Result.ParseError;
			}
		}
		
		gifts = giftList.ToArray();
		return result;
	}
	protected abstract string _GetGifts();

	/// <summary>
	/// Consumes the gift.
	/// </summary>
	/// <returns>The gift.</returns>
	/// <param name="giftId">Gift identifier.</param>
	/// <param name="callback">Callback.</param>
	public Result ConsumeGift(int giftId, DelegateConsumeGiftResult callback)
	{
		if (callback == null)
		{
			// dummy void function to avoid checks later
			callback = (delegate(Result _, int __){});
		}
		
		// Only one gift consume may be pending. The flag is cleared only by _ConsumeGiftHandler.
		if (this.ConsumeGiftInProgress)
		{
			return Result.RequestAlreadyInProgress;
		}
		else
		{
			this.ConsumeGiftInProgress = true;
			this.ConsumeGiftHandler = callback;

			return _ConsumeGift(giftId);
		}
	}
	protected abstract Result _ConsumeGift(int giftId);
	protected event DelegateConsumeGiftResult ConsumeGiftHandler = delegate(Result _, int __){};

	/// <summary>
	/// Sets the iap sandbox.
	/// </summary>
	/// <param name="t">If set to <c>true</c> t.</param>
	/// This function needs to be called before Init function
	public void SetIAPSandbox(bool t)
	{
		if (t)
		{
			// The sandbox flag is passed on as 1 for true and 0 for false.
			_SetIAPSandbox(1);
		}
		else 
		{
			_SetIAPSandbox(0);
		}
	}

	protected abstract void _SetIAPSandbox (int falseIs0);

	/// <summary>
	/// Lets the game release the purchase lock itself when no reply arrives. It is safe to call
	/// when nothing is pending.
	/// </summary>
	public void UnlockPurchaseInProgress()
	{
		if (PurchaseAppStoreProductInProgress)
		{
			notify.Warning("MIGS PurchaseAppStoreProductInProgress UNLOCKED");
		}
		PurchaseAppStoreProductInProgress = false;
	}

	/// <summary>
	/// Purchases the product from apple store
	/// </summary>
	/// <returns>The apple store product.</returns>
	/// <param name="product">Product.</param>
	/// <param name="callback">Callback.</param>
	/// This should only be called if CanMakePayments() return true
	public Result PurchaseAppStoreProduct(string product, DelegatePurchaseAppStoreProductResult callback)
	{
		if (callback == null)
		{
			// dummy void function to avoid checks later
			callback = (delegate(Result _, string __){});
		}

		// The flag is cleared only by _PurchaseAppStoreProductHandler or UnlockPurchaseInProgress.
		if (this.PurchaseAppStoreProductInProgress)
		{
			notify.Warning("Calling purchase when previous purchase not return yet.");
			return Result.RequestAlreadyInProgress;
		}
		else
		{
			this.PurchaseAppStoreProductInProgress = true;
			this.PurchaseAppStoreProductHandler = callback;

			// A purchase that did not start gets no reply, so it must not keep the lock.
			Result result = _PurchaseAppStoreProduct(product);
			if (result != Result.Success) PurchaseAppStoreProductInProgress = false;
			return result;
		}
	}
	protected abstract Result _PurchaseAppStoreProduct(string product);
	protected event DelegatePurchaseAppStoreProductResult PurchaseAppStoreProductHandler = delegate(Result _, string __){};

	/// <summary>
	/// Restores the app store purchases. This only works on apple platform. You can restore the items that you
	/// bought before
	/// </summary>
	/// <returns>The app store purchases.</returns>
	/// <param name="callback">Callback.</param>
	public Result RestoreAppStorePurchases(DelegateRestoreAppStorePurchasesResult callback)
	{
		if (callback == null)
		{
			// dummy void function to avoid checks later
			callback = (delegate(Result _, string __){});
		}
		
		// The flag is cleared only by _RestoreAppStorePurchasesHandler.
		if (this.RestoreAppStorePurchasesInProgress)
		{
			return Result.RequestAlreadyInProgress;
		}
		else
		{
			this.RestoreAppStorePurchasesInProgress = true;
			this.RestoreAppStorePurchasesHandler = callback;
			
			Result result = _RestoreAppStorePurchases();
			if (result != Result.Success) RestoreAppStorePurchasesInProgress = false;
			return result;
		}
	}
	protected abstract Result _RestoreAppStorePurchases();
	protected event DelegateRestoreAppStorePurchasesResult RestoreAppStorePurchasesHandler = delegate(Result _, string __){};

	public Result FabricateDMOId(string id)
	{
		return _FabricateDMOId(id);
	}
	protected abstract Result _FabricateDMOId(string id);
	protected abstract string _GetFormattedCurrencyString(string locale, float num);
	protected abstract string _GetPurchaseToken();

	public string GetFormattedCurrencyString(string locale, float num)
	{
		return _GetFormattedCurrencyString(locale, num);
	}

	public string GetPurchaseToken()
	{
		return _GetPurchaseToken();
	}

	/// <summary>
	/// The first access builds the hosting object. ForceUseEditor must therefore be set before
	/// then, because later changes have no effect.
	/// </summary>
	public static MIGSInterface Instance
	{
		get
		{
			if (instance == null)
			{
				// Create a global object to host the MIGS instance
				var go = new GameObject ();
				go.name = "__MIGS";

				if (ForceUseEditor)
				{					
					// AddComponent runs Awake at once, so notify is set by the time it is used on
					// the next line.
					instance = go.AddComponent<MIGSInterfaceForEditor> ();
					notify.Warning("Force To use MIGS Editor");
				}
				else
				{
					instance = go.AddComponent<MIGSInterfaceForCSS> ();
				}

				// Attach the event manager with the initialise method.
				MIGSEventManager.Instance = go.AddComponent<MIGSEventManager> ();
				// The event manager lives on the same object as the service instance.
				// _GetLeaderboardHandler depends on that.
				MIGSEventManager.Instance.Init();
			}
			return instance;
		}
	}

	/// <summary>
	/// Gets the result description.
	/// </summary>
	/// <returns>The result description.</returns>
	/// <param name="enumerationValue">Enumeration value.</param>
	public static string GetResultDescription(System.Enum enumerationValue)
	{
		
		// An undefined value such as (Result)42 has no member, so its ToString, "42", is returned.
		var memberInfo = enumerationValue.GetType ()
			.GetMember (enumerationValue.ToString ());
		if (null != memberInfo && memberInfo.Length > 0)
		{
			// Reads the Description text written on each Result value.
			object[] attrs = memberInfo [0].GetCustomAttributes (typeof(DescriptionAttribute), false);
			
			if (null != attrs && attrs.Length > 0)
			{
				//Pull out the description value
				return ((DescriptionAttribute)attrs [0]).Description;
			}
		}
		
		//If we have no description attribute, just return the ToString of the enum
		return enumerationValue.ToString ();
	}
	
	/// <summary>
	/// Extracts the result from response. The message has a format like: "xx::response" where xx is the result and response
	/// is JSON string
	/// </summary>
	/// <returns>The result from response.</returns>
	/// <param name="message">Message.</param>
	public static Result ExtractResultFromResponse(ref string message)
	{
		// Service replies have the form "code::body". For "0::{...}" this returns Success and
		// leaves message as "{...}". For "1::" it returns InvalidFunctionParameters with an empty
		// message. Only the text between the first and second "::" is kept as the body. A null
		// message throws, and a code that is not an integer makes int.Parse throw.
		string[] tuple = message.Split(new string[] { "::" }, StringSplitOptions.None);
		if (tuple.Length < 2)
		{
			// A reply with no "::" is reported as ParseError and message is left unchanged.
			notify.Error("Response is empty = " + message);
			return Result.ParseError;
		}
		message = tuple [1];

		return (Result) (int.Parse (tuple [0]));
	}
	
	/// <summary>
	/// A missing tag gives an empty list, not an error. If the body is not a JSON object, dict is
	/// null and ContainsKey throws. If an element is not an object, the cast throws. Callers catch
	/// both and report ParseError. Each element is serialized back into its own JSON string.
	/// </summary>
	public List<string> ExtractJsonUnderTagFromResponse(string message, string tag)
	{
		var subItems = new List<string> ();
		// Parse out the JSON ports
		var dict = Json.Deserialize (message) as Dictionary<string, object>;
		if (!dict.ContainsKey (tag))
		{
			return subItems;
		}

		var items = (List<object>)dict [tag];
		foreach (var item in items)
		{
			subItems.Add (Json.Serialize ((Dictionary<string, object>)item));
		}
		return subItems;
	}

	protected void _SetCyteraMobileIdHandler(string dmoid)
	{
	}

	protected void _SetFacebookHandler(string message)
	{
	}

	protected void _GetLeaderboardHandler(string message)
	{
		var outLeaderboardEntries = new List<string>();
		// Keeps a reference to the raw "code::body" text, because the call below replaces message
		// with the body only. The event manager is given the raw form.
		var response = (string)message.Clone();

		Result result = ExtractResultFromResponse(ref message);
		if (result == Result.Success)
		{
			if (message != string.Empty)
			{
				try
				{
					outLeaderboardEntries = ExtractJsonUnderTagFromResponse(message, "leaderboard");
					
					MIGSEventManager evtManager;
					// The event manager is added to the same GameObject by Instance, which is why
					// it is found with GetComponent. It is only notified when the entries parse.
					evtManager = gameObject.GetComponent<MIGSEventManager>();
					if (evtManager)
					{
						evtManager._GetLeaderboardHandler(response);
					}
				}
				catch
				{
					notify.Info("Mandatory elements from the JSON is missing,"
					            + " while parsing leaderboard message [" + message + " ]");
					result = Result.ParseError;
				}
			}
			else
			{
				result = Result.ParseError;
			}
		}
		
		// Invoked on every path. On failure the array is empty.
		GetLeaderboardHandler(result, outLeaderboardEntries.ToArray());
	}
	protected event DelegateGetLeaderboardResult GetLeaderboardHandler = delegate(Result _, string[] __){};

	protected void _GetRewardsBalanceHandler(string message)
	{
		// Cleared before the callback runs, so the callback may start a new balance request.
		GetRewardsBalanceInProgress = false;
		// -1 is what the callback receives whenever result is not Success.
		int rewardsBalance = -1;

		Result result = ExtractResultFromResponse(ref message);
		if (result == Result.Success)
		{
			try {
				// On success the body must be a bare integer, not JSON.
				rewardsBalance = int.Parse(message);
			}
			catch
			{
				notify.Warning("Mandatory elements from the JSON is missing,"
				               + " while parsing get rewards balance message [" + message + " ]");
				result = Result.ParseError;
			}
		}
		
		GetRewardsBalanceHandler(result, rewardsBalance);
	}
	
	protected void _ConsumeRewardHandler(string message)
	{
		// Cleared before the callback, as in the rewards balance handler.
		ConsumeRewardInProgress = false;
		int consumedReward = -1;

		Result result = ExtractResultFromResponse(ref message);
		if (result == Result.Success)
		{
			try {
				consumedReward = int.Parse(message);
			}
			catch
			{
				notify.Warning("Mandatory elements from the JSON is missing,"
				               + " while parsing get consume reward message [" + message + " ]");
				result = Result.ParseError;
			}
		}
		
		ConsumeRewardHandler(result, consumedReward);
	}
	
	protected void _ConsumeGiftHandler(string message)
	{
		// Cleared before the callback, as in the rewards balance handler.
		ConsumeGiftInProgress = false;
		int consumedGift = -1;

		Result result = ExtractResultFromResponse(ref message);
		if (result == Result.Success)
		{
			try {
				consumedGift = int.Parse(message);
			}
			catch
			{
				notify.Warning("Mandatory elements from the JSON is missing,"
				               + " while parsing get consume gift message [" + message + " ]");
				result = Result.ParseError;
			}
		}
		
		ConsumeGiftHandler(result, consumedGift);
	}
	
	/// <summary>
	/// Clears the lock before anything else, so a purchase reply unlocks the next purchase even if
	/// parsing below fails or the callback throws.
	/// </summary>
	protected void _PurchaseAppStoreProductHandler(string message)
	{
		// IAP inProgress flag was to be cleared in the 'store observer' on receipt
		// verification. We've seen cases where receipt verification would hang
		// in such a way as to leave an IAP in-progress state that would never be
		// cleared.  It was agreed that wherever the calls are made is in-fact
		// a fairly intuitive place to release the in-progress .. particularly if
		// accompanied by updates to the UI to show an error / timeout has occurred
		PurchaseAppStoreProductInProgress = false;
		
		// We have three types of strings passed to this method.
		// Android JavaScript error (which have a different result code)
		// A JSON purchase receipt
		// An error string

		Result result = ExtractResultFromResponse(ref message);

		// Clear out any previous purchase tokens
		MIGSInterface.purchaseToken = string.Empty;

		// A reply body with exactly one comma is read as "purchase,token", so "0::abc,tok1" gives
		// purchase "abc" and token "tok1". Any other comma count, such as a JSON receipt with
		// several fields, goes to the callback whole.
		string[] parts = message.Split(new char[] {','});
		
		// Hack ... pass the receipt token back as a separate qualifier
		if (parts.Length == 2)
		{
			string purchase = parts[0];
			// The token can only be read through purchaseToken while the callback below runs,
			// because it is emptied again right after.
			MIGSInterface.purchaseToken = parts[1];
			PurchaseAppStoreProductHandler(result, purchase);	
		}
		else
		{
			// Pass a JSON purchase receipt or error as well as a Javascript error
			PurchaseAppStoreProductHandler(result, message);
		}
		
		// Clear it after passing it so it doesn't interfere with a later transaction
		MIGSInterface.purchaseToken = string.Empty;
	}
	
	protected void _RestoreAppStorePurchasesHandler(string message)
	{
		// See previous comment
		RestoreAppStorePurchasesInProgress = false;
		
		Result result = ExtractResultFromResponse(ref message);
		RestoreAppStorePurchasesHandler(result, message);
	}

	/// <summary>
	/// Reads the bundled Resources "MIGS/store" asset. An empty category keeps every item.
	/// Otherwise only items whose category value matches exactly are kept, and items without one
	/// are read as empty. The result is prefixed "0::" so it passes through
	/// ExtractResultFromResponse like a service reply.
	/// </summary>
	public static string GetStoreItemsFromAsset(string category)
	{
		var s = (TextAsset)Resources.Load("MIGS/store");
		var rootDict = Json.Deserialize(s.text) as Dictionary<string, object>;
		var sios = (List<object>)rootDict["storeItems"];
		List<Dictionary<string, object>> filteredSIs = new List<Dictionary<string, object>>();
		foreach (var si in sios) {
			var siDict = (Dictionary<string, object>)si;
			if (category == string.Empty) {
				filteredSIs.Add(siDict);
			} else {
				var siCategory = DMUtils.GetValueFromDict<string>(siDict, StoreItemData.CATEGORY_KEY, string.Empty);
				if (siCategory == category) {
					filteredSIs.Add(siDict);
				}
			}
		}
		
		var jsonRoot = new Dictionary<string, object>();
		jsonRoot.Add("storeItems", filteredSIs);
		return "0::" + Json.Serialize(jsonRoot);
	}
}
