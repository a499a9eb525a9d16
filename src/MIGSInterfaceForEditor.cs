/*
 * Stands in for the MIGS service inside the Unity editor using only local data. The profile lives
 * in PlayerPrefs under keys prefixed with "PF_". The leaderboard is generated fake data, store
 * items come from the MIGS/store resource, and gifts are an empty list. String results carry a
 * "code::" status prefix, with 0 meaning success. Purchases go through IAPManager, or fall back to
 * a simulated success shortly afterwards. Public static helpers let other code read and write the
 * stored profile without an instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

class MIGSInterfaceForEditor : MIGSInterface
{
	/// <summary>
	/// Prepended to every profile field name, e.g. field "level" is stored as "PF_level". The
	/// "PF_Saved" marker uses the same prefix, so HasKey("Saved") reports it too.
	/// </summary>
	private const string PROFILE_PRE = "PF_";
	
	// can do anything from editor

	public MIGSInterfaceForEditor() : base()
	{
	}

	// Cache the notify calls
	private static Notify notify = null;

	override protected void Awake ()
	{
		if( notify == null ) {
			notify = new Notify( GetType ().Name );
		}
		base.Awake ();
	}

	override protected Result _Init(string gameID, ServerEnvironment serverEnvironment, string privateKey, string version, string layer)
	{
		// The editor needs no connection, so init only flags the interface as running in the
		// editor.
		IsEditor = true;
		return Result.Success;
	}

	override protected void _SetLanguageCode(string languageCode)
	{
	}

	override protected void _SetFacebook(string facebookId, string facebookToken)
	{
	}

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(PROFILE_PRE+key);
	}
		
	public static void SetHasData()						// Used to check if a new profile from server is needed
	{
		// Marker read by HasData and removed by DataConvertDone; its stored value is never read,
		// only its presence.
		PlayerPrefs.SetInt("PF_Saved", 1);
	}
	
	public static bool HasData()
	{
		return PlayerPrefs.HasKey("PF_Saved");
	}
	
	public static void DataConvertDone()
	{
		PlayerPrefs.DeleteKey("PF_Saved");
	}
		
	public static string _GetProfileEditor(string[] fieldsToReturn)
	{
		string[] fieldList = fieldsToReturn;
		// Null or empty means every field that ProfileData knows about.
		if ((null == fieldList) || (fieldList.Length==0) )
		{
			fieldList = ProfileData.GetAllFieldKeys();
		}
		
		Dictionary<string, object> _profile = new Dictionary<string, object>();
		foreach (string _field in fieldList)
		{
			string _prefskey = PROFILE_PRE + _field;
			object _value = null;
			Type _fieldType = ProfileData.GetFieldType(_field);
			
			// Picks the PlayerPrefs getter from the field's declared type. Missing strings read as
			// "N/A" and missing numbers read as 0. A type other than these four leaves the value
			// null.
			if (typeof(string) == _fieldType) {
				_value = PlayerPrefs.GetString(_prefskey, "N/A");
			} else
			if (typeof(uint) == _fieldType)	{
				// PlayerPrefs only stores int, so uint round-trips through a cast, e.g. a stored
				// -1 reads back as 4294967295.
				_value =(uint)PlayerPrefs.GetInt(_prefskey, 0);
			} else
			if (typeof(int) == _fieldType)	{
				_value = PlayerPrefs.GetInt(_prefskey, 0);
			} else
			if (typeof(float) == _fieldType)	{
				_value = PlayerPrefs.GetFloat(_prefskey, 0);
			}
			_profile.Add(_field, _value);
		}
		
		string _profJSON = MiniJSON.Json.Serialize(_profile);
		// The "0::" prefix marks success for callers that split off the status.
		return "0::" + _profJSON;
	}
	
	// Test editor call:
	
	public static MIGSInterface.Result GetProfileEditor(string[] fieldsToReturn, out string profile)
	{
		string _resultStr = _GetProfileEditor(fieldsToReturn);
		// The response is passed by ref so this call can rewrite it. profile receives the string
		// as it stands afterwards.
		MIGSInterface.Result _status = MIGSInterface.ExtractResultFromResponse(ref _resultStr);
		
		if (Result.Success != _status)
		{
			notify.Error("GetProfile error: " + _status);
		}
		profile = _resultStr;
		return _status;
	}

	override protected string _GetProfile(string[] fieldsToReturn)
	{
		return _GetProfileEditor(fieldsToReturn);
	}

	override protected Result _UpdateProfile(string json)
	{
		// Marks saved data before writing; SetProfile sets the same marker again.
		SetHasData();
		
		// Json.Deserialize returns null for JSON that is not an object, so the cast yields null
		// here.
		SetProfile( Json.Deserialize(json) as Dictionary<string, object> );
		return Result.Success;
	}

	public static void SetProfile(Dictionary<string, object> dict)
	{
		PlayerPrefs.SetInt("PF_Saved", 1);
		
		foreach (KeyValuePair<string, object> _keyval in dict)
		{
			string _prefskey = PROFILE_PRE + _keyval.Key;
			object _fieldvalue = _keyval.Value;
			Type _fieldType = _fieldvalue.GetType();
			if (typeof(string) == _fieldType) {
				PlayerPrefs.SetString(_prefskey, (string)_fieldvalue);
			} else
			if ((typeof(int) == _fieldType) || (typeof(uint) == _fieldType) || (typeof(long) == _fieldType))
			{
				// MiniJSON yields integers as long, and all three integer types are narrowed to
				// int; values outside int range make Convert.ToInt32 throw OverflowException.
				PlayerPrefs.SetInt(_prefskey, Convert.ToInt32(_fieldvalue));
			} else
			if ((typeof(float) == _fieldType) || (typeof(double) == _fieldType)) {
				PlayerPrefs.SetFloat(_prefskey, Convert.ToSingle(_fieldvalue));
			} else
			if (typeof(Dictionary<string, object>) == _fieldType) {
				// Nested objects are flattened using only the inner key, e.g. {"a":{"b":1}} stores
				// "PF_b" = 1 and nothing under "a".
				SetProfile((Dictionary<string, object>) _fieldvalue);
            } else {
                notify.Error("Unhandled type " + _fieldvalue.GetType());
            }
			
		}
	}
	
	override protected Result _ResetProfile()
	{
		// Removes every PlayerPrefs key, not only the "PF_" profile ones.
		PlayerPrefs.DeleteAll();
		return Result.Success;
	}

	override protected Result _FlushProfile()
	{
		return Result.Success;
	}

	override protected string _GetLeaderboard(string[] fields, string fieldToSortBy, 
		bool ascending, int entriesToReturnCount, int surroundingEntriesCount)
	{
		// Nine fake rows by default. When Facebook is connected and the friends list is loaded,
		// there is one row per friend instead.
		int count = 9;
		if (FacebookSELLARIA.Instance.IsConnected && (null != FBBHVRManager.friendsInfo)) {
			count = FBBHVRManager.friendsInfo.Count;
		}

		// The complete dict holds the list of fake users under the key "leaderboard"
		Dictionary<string, object> complete_friends_dict = new Dictionary<string, object>();

		List<object> players = new List<object>();
		for( int i = 0; i < count; i++ ) {
			Dictionary<string, System.Object> player_dict = new Dictionary<string, System.Object>();

			if (i==5)
			{
				// Row index 5 is flagged as the current user, so with five or fewer rows no row
				// carries the flag.
				player_dict.Add ("migsLeaderboardIsUser", 1);		// Tag record #5 as the user for Unity editor.
			}

			if (FacebookSELLARIA.Instance.IsConnected && (null != FBBHVRManager.friendsInfo))
			{
				// Uses the friend's id at the same index as the row.
				player_dict.Add( "fbId", FBBHVRManager.friendsInfo[i].id );
			} else {
				player_dict.Add( "username", "Name" + i );
	
				// Without Facebook, rows alternate between two fixed ids: even indexes get one and
				// odd indexes the other.
				if (0 == i%2){
					player_dict.Add( "fbId", "1000000001" );
				} else {
					player_dict.Add( "fbId", "1000000002" );
				}				
			}

			player_dict.Add ("migsLeaderboardRank", i + 1);

			// Row i reports progress for i + 2 levels and gets i + 2 score entries, where score j
			// is j * 1000, e.g. row 0 gets scores 0 and 1000.
			player_dict.Add( "progress", MapLocation.GetProgress(0, i + 2) );

			for( int j = 0; j < i + 2; j++ ) 
			{
				string score_key = ProfileData.GetScoreKey(j.ToString());
				player_dict.Add( score_key, j * 1000 );
			}
			players.Add( player_dict );
		}

		// Add the friends details to the final dictionary and serialise the data as JSON
		complete_friends_dict.Add( "leaderboard", players );
		// Output shape is "0::" followed by {"leaderboard":[rows...]}.
		return "0::"+Json.Serialize(complete_friends_dict);
	}

	override protected Result _EmailSupport(string subject, string bodyText)
	{
		return Result.Success;
	}

	override protected Result _GetRewardsBalance()
	{
		// Not supported
		return Result.Success;
	}

	override protected Result _ConsumeReward(int amount)
	{
		// Not supported
		return Result.Success;
	}

	/// <summary>
	/// Reads from the bundled asset; applyIncentives is ignored.
	/// </summary>
	override protected string _GetStoreItems(string category, bool applyIncentives)
	{
		// load the storeitems from assets
        return GetStoreItemsFromAsset(category);
	}

	override protected string _GetStoreItemsWithInternalID(string internalID)
	{
        TextAsset text = (TextAsset) Resources.Load ("MIGS/store");
        // The asset must hold a "storeItems" list of objects; each item is matched on its ID_KEY
        // value.
        var storeDict = Json.Deserialize( text.text ) as Dictionary<string,System.Object>;
        var   dictObj = storeDict["storeItems"];                        
        List< object >  list = (List< object >) dictObj;
        foreach (object  list_elem in list ) {
            var dict = (Dictionary<string,System.Object>)list_elem;
            var storeItemID = DMUtils.GetValueFromDict(dict, StoreItemData.ID_KEY, string.Empty);
			if (internalID == storeItemID ) {
			    // The first matching item is returned alone with a success prefix.
			    return "0::"+Json.Serialize(dict);
            }
        }
		// Status 1 with an empty payload when no item has that ID.
		return "1::";
	}

	/// <summary>
	/// Returns an empty string with no status prefix.
	/// </summary>
	override protected string _GetNews()
	{
		// Not supported
		return string.Empty;
	}
	
	private void AddTestGift(List<Dictionary<string, object>> list, ItemType id)
	{
		// Builds a gift entry that holds only the item type's name under ID_KEY.
		Dictionary<string, object> giftItem = new Dictionary<string, object>();
		giftItem.Add(StoreItemData.ID_KEY, id.ToString());
		list.Add(giftItem);
	}
	
	override protected string _GetCurrentUsersDMOId()
	{
		// Not supported
		return "0::dismoid";
	}
	
	override protected string _GetGifts()
	{
		// Returns empty list
		
		Dictionary<string, System.Object> gifts_dict = new Dictionary<string, System.Object>();
	
		List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
		gifts_dict.Add( "gifts", list );
	
		// Yields "0::" followed by {"gifts":[]}.
		return "0::"+Json.Serialize(gifts_dict);
	}

	override protected Result _ConsumeGift(int giftId)
	{
        // Calls the handler immediately with success and the same gift id, instead of waiting for
        // a later callback.
        _ConsumeGiftHandler("0::"+giftId.ToString()); // return non-generic for now
        return Result.Success;
	}

	private void IAPPurchaseCallback(string result , IAPReturnCode code)
	{
		// Turns the IAP outcome into the handler's status prefix: 0 with the result and purchase
		// token, or 12 to 15 for not available, cancelled, failed and already purchased. Unknown
		// codes are logged and treated like a failure, 14.
		switch(code)
		{			
		case IAPReturnCode.SUCCESSFUL:
			_PurchaseAppStoreProductHandler("0::"+result + "," + IAPManager.purchaseToken);
			break;
		
		case IAPReturnCode.NOTAVAIABLE:
			_PurchaseAppStoreProductHandler("12::"+result);
			break;

		case IAPReturnCode.CANCELED:
			_PurchaseAppStoreProductHandler("13::"+result);
			break;
		
		case IAPReturnCode.FAILED:
			_PurchaseAppStoreProductHandler("14::"+result);
			break;
		
		case IAPReturnCode.ALREADYPURCHASED:
			_PurchaseAppStoreProductHandler("15::"+result);
			break;
			
		default:
			notify.Error("Invalid IAP return code = " + code);
			_PurchaseAppStoreProductHandler("14::"+result);			
			break;
		}
	}

	override protected Result _PurchaseAppStoreProduct(string product)
	{
		// Without an IAPManager the purchase handler is still fed a success after 0.5 seconds, so
		// a purchase flow waiting on it can finish.
		if (IAPManager.Instance == null)
		{
			notify.Error("IAPManager not initialized");
			
			// so that we don't block it forever
			Invoke("PurchaseSuccessful", 0.5f);
			return Result.Success;
		}

		// When DoPurchase returns true, the real outcome arrives later through
		// IAPPurchaseCallback; when it returns false, InternalError is returned now.
		if (IAPManager.Instance.DoPurchase(product, IAPPurchaseCallback))
		{
			return Result.Success;
		}

		return Result.InternalError;
	}
	
	override protected Result _RestoreAppStorePurchases()
	{
		return Result.Success;
	}
	
	// This is a private function that doesn't exist in all implementations, but we use it for Editor testing.
	private void PurchaseSuccessful()
	{
		// Success with no payload after the prefix, so there is no product or token.
		_PurchaseAppStoreProductHandler("0::");
	}

	override protected Result _FabricateDMOId(string id)
	{
		// Not supported
		return Result.Success;
	}

	override protected string _GetFormattedCurrencyString(String locale, float num)
	{
		// The locale is ignored, e.g. 2.5f gives "$2.5".
		return "$" + num.ToString();
	}

	override protected string _GetPurchaseToken()
	{
		// Fixed token, so editor purchases never depend on a store.
		return "EditorPurchaseToken";
	}
	
	override protected void _SetIAPSandbox (int falseIs0)
	{
	}
}
