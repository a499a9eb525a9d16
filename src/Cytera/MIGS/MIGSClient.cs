using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Timers;
using Timer = System.Timers.Timer;
namespace Cytera.MIGS {
	/// <summary>
	/// MIGS API class
	/// </summary>
	/// <remarks>
	/// The MIGSClient object is an interface to MIGS. This class handles all of the details
	/// of talking to the MIGS server and caching the results. This class needs to be instantiated
	/// before any of its methods can be called. The idea is that this object lives for the entire
	/// time that your game (or a part of your game that uses MIGS) is running. 
	/// In addition, all MIGSClient method calls are "asynchronous" (they return immediately), which
	/// means that you need to implement a delegate method to receive the result of that method call.
	/// </remarks>
	/// <example>
	/// The following is a sample call to create the object:
	/// <code>
	/// mMIGSClient = new MIGSClient(this, appGameId, MIGSClient.ServerEnvironment.Development, appPrivateKey, appVersion, appLayer, deviceId);
	/// </code>
	/// </example>
	public class MIGSClient
 	{
		//////////////////////////////
		// Declarations
		//////////////////////////////

		/// <summary>
		/// Specifies server environment
		/// </summary>
		public enum ServerEnvironment 
		{ 
			/// <summary>
			/// If the server is running in Development mode
			/// </summary>
			Development = 1, 

			/// <summary>
			/// If the server is running in QA Load Test mode
			/// </summary>
			QALoad = 2,

			/// <summary>
			/// If the server is running in QA Functional Test mode
			/// </summary>
			QAFunctional = 3,

			/// <summary>
			/// If the server is running in Staging mode
			/// </summary>
			Staging = 4,

			/// <summary>
			/// If the server is running in Production mode
			/// </summary>
			Production = 5
		}

		/// <summary>
		/// Specifies which sort order to use when getting leaderboards
		/// </summary>
		public enum SortOrder 
		{ 
			/// <summary>
			/// Specifies ascending order for sorting
			/// </summary>
			Ascending = 1, 

			/// <summary>
			/// Specifies descending order for sorting
			/// </summary>
			Descending = 2
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		// Error codes
		static int kErrorCodeInvalidParameters = 1;
		/// <summary>
		/// These numbers appear in exception messages as "errorCode=N" and are returned by
		/// getLastError and delegate callbacks, so their values are part of the API.
		/// </summary>
		static int kErrorCodeNoError = 0;
		static int kErrorCodeMIGSDirectoryNotFound = 2;
		static int kErrorCodeNoMACAddress = 3;
		static int kErrorCodeNoCyteraMobileId = 4;
		static int kErrorCodeNoCachedData = 7;
		static int kErrorCodeInternalError = 8;
		static int kErrorCodeConnectionError = 9;
		static int kErrorCodeDiskError = 10;
		static int kErrorCodeInvalidJSON = 11;

		// HTTP response codes
		static int kResponseCodeOK = 200;
		/// <summary>
		/// Compared against the "responseCode" field inside the response body. A 304 means the
		/// cached file stays.
		/// </summary>
		static int kResponseCodeNotModified = 304;
		static int kResponseCodeNotFound = 404;

		/// <summary>
		/// Static, so the setting is shared by every client instance.
		/// </summary>
		static private bool mShowDebugLogging;


		// Server containing the MIGS API. The developer defines where this comes from
		// when this class is instantiated.
		private string kDevelopmentServerUrl = "https://int.api.example/dev/mobile/migs";
		private string kDevelopmentServerAuthHeader = "<DEVELOPMENT_AUTH_HEADER>";

		private string kQALoadServerUrl = "https://int.api.example/qa/mobile/migs";
		private string kQALoadServerAuthHeader = "<QA_LOAD_AUTH_HEADER>";

		private string kQAFunctionalServerUrl = "https://int.api.example/qafunc/mobile/migs";
		private string kQAFunctionalServerAuthHeader = "<QA_FUNCTIONAL_AUTH_HEADER>";

		private string kStagingServerUrl = "https://stage.api.example/stage/mobile/migs";
		private string kStagingServerAuthHeader = "<STAGING_AUTH_HEADER>";

		private string kProductionServerUrl = "https://api.example/mobile/migs";
		private string kProductionServerAuthHeader = "<PRODUCTION_AUTH_HEADER>";	

		/// <summary>
		/// Inserted by _doInit between each environment URL and the request path.
		/// </summary>
		private string kServerVersion = "v1";



		/////////////////////////////////////////////////////////
		// State
		/////////////////////////////////////////////////////////
		private MonoBehaviour mGameObject;
		private IMIGSClient mDelegate;
		private string mGameId;
		private string mServerUrl;
		private string mAuthHeader;
		private string mPrivateKey;
		private string mAppVersion;
		private string mAppLayer;
		private string mMIGSDirectory;
		private string mLanguageCode;
		private bool mCanUseNetwork = false;
		private string mDeviceId = null;
		private string mCyteraMobileId = null;
		private string mFacebookId = null;
		private string mFactoryProfileJSON = null;
		private Dictionary<string, object> mTrafficReducerCodes;
		private int mErrorCode = kErrorCodeNoError;
		private bool mIsInitializing = false;
		private bool mProfileSyncTimerHasElapsed;
		private Timer mProfileSyncTimer; 
		private Timer mCallbackDelayTimer;
		private DateTime mAppStoreSyncDate;
		private List<string> mPendingProductInfoIds;
		private string mPendingPurchaseItemId;
		private bool mNeedInitialAppStoreSync;
		private bool mUseAppStoreSandbox;


		private double kMillisecondsPerSecond = 1000;
		private int kProfileSyncIntervalSeconds = 300;  	// 5 minutes
		private string kTimestampFormat = "yyyy-MM-dd HH:mm:ss";	// e.g. "2012-08-27 14:36:56"

		private string kExternalIdTypeFacebook = "facebook";

		/// <summary>
		/// Known placeholder identifiers; _getDeviceId swaps any of them for a random UUID.
		/// </summary>
		private string kBadIDFV = "00000000-0000-0000-0000-000000000000";
		private string kBadSerialNumber = "unknown";
		private string kBadMACAddress = "02:00:00:00:00:00";

		//////////////////////////////
		// Constructors
		//////////////////////////////
		
		/// <summary>
		/// Constructor for MIGSClient
		/// </summary>
		/// <remarks>
		/// The constructor must be called with a unique device ID.
		/// </remarks>
		/// <param name="gameObject">The MonoBehaviour that implements IMIGSClient. Usually 'this'.</param>
		/// <param name="gameId">The game ID - a string that uniquely identifies each game</param>
		/// <param name="serverEnvironment"><c>MIGSClient.ServerEnvironment.Development</c>, <c>ServerEnvironment.QALoad</c>, <c>ServerEnvironment.QAFunctional</c>, <c>ServerEnvironment.Staging</c>, or <c>ServerEnvironment.Production</c></param>
		/// <param name="privateKey">The private hashing key supplied by MIGS</param>
		/// <param name="appVersion">The game version</param>
		/// <param name="appLayer">Currently ignored, can be set to null</param>
		/// <param name="deviceId">Must be provided but can be a different unique device id</param>
		public MIGSClient(MonoBehaviour gameObject, string gameId, ServerEnvironment serverEnvironment, string privateKey, string appVersion, string appLayer, string deviceId) 
		{ 
			_doInit(gameObject, gameId, serverEnvironment, privateKey, appVersion, appLayer, deviceId);
		}
		
		/// <summary>
		/// Warning! This constructor is deprecated--use <c>MIGSClient(MonoBehaviour gameObject, string gameId, ServerEnvironment serverEnvironment, string privateKey, string appVersion, string appLayer, string deviceId)</c>
		/// </summary>
		/// <remarks>
		/// The empty device id has been deprecated.  The constructor must be called with a unique device ID, which also includes the new bad device ids
		/// </remarks>
		/// <param name="gameObject">The MonoBehaviour that implements IMIGSClient. Usually 'this'.</param>
		/// <param name="gameId">The game ID - a string that uniquely identifies each game</param>
		/// <param name="serverEnvironment">Use the enum <c>MIGSClient.ServerEnvironment.Development</c>, <c>ServerEnvironment.QALoad</c>, <c>ServerEnvironment.QAFunctional</c>, <c>ServerEnvironment.Staging</c>, or <c>ServerEnvironment.Production</c></param>
		/// <param name="privateKey">The private hashing key supplied by MIGS</param>
		/// <param name="appVersion">The game version</param>
		/// <param name="appLayer">Currently ignored, can be set to null</param>
		[Obsolete("The empty device ID has been deprecated. The constructor must be called with a unique device ID, which also includes the new bad device ids")]
		public MIGSClient(MonoBehaviour gameObject, string gameId, ServerEnvironment serverEnvironment, string privateKey, string appVersion, string appLayer) 
		{ 
			_doInit(gameObject, gameId, serverEnvironment, privateKey, appVersion, appLayer, null);
		}
		
		//////////////////////////////
		// Public methods
		//////////////////////////////

		/// <summary>
		/// Gets the current users dmo id on the server.
		/// </summary>
		/// <returns>The current users dmo id on the server.</returns>
		public string getCurrentUsersDMOId()
		{
			// Null until a DMOId is loaded from data.json at construction or arrives from the
			// server.
			return mCyteraMobileId;
		}

		/// <summary>
		/// Sets 'lang' parameter for GetStore and GetNews functions. Defaults to 'en_US'
		/// </summary>
		/// <param name="languageCode">new language code</param>
		public void setLanguageCode(string languageCode) 
		{
			// Sent as "lang" with store, news and gift requests. _doInit sets "en_US" before any
			// of them.
			if (languageCode != null) {
				mLanguageCode = languageCode;
			}  else {
				throw new Exception("errorCode=" + kErrorCodeInvalidParameters);
			}
		}

		/// <summary>
		/// Sets 'lang' parameter for GetStore and GetNews functions. Defaults to 'en_US'
		/// </summary>
		/// <returns><c>false</c> if there was an error and <c>getLastError</c> method must be used.</returns>
		/// <param name="languageCode">new language code</param> 
		public bool setLanguageCodeNoExceptions(string languageCode)
		{
			bool success = false;
			try
			{
				setLanguageCode(languageCode);
				success = true;
			}
			catch (Exception exception)
			{
				success = false;
				if(exception != null)
				{
				}
			}
			return success;
		}

		/// <summary>
		/// Sets the Facebook ID of the current user
		/// </summary>
		/// <remarks>
		/// If this is a new Facebook ID, the system will go fetch a new profile (the code
		/// for fetching a profile with a different external ID is handled internally). If
		/// the game has already generated a DMOID, that is associated with the new
		/// Facebook ID. If not, a new DMOID will be requested from the server.
		/// </remarks>
		/// <param name="facebookId">Facebook ID of the current user</param>
		/// <param name="authToken">Facebook authorization token</param>
		public bool setFacebookId(string facebookId, string authToken)
		{
			MIGSUtils.debugLog("setFacebookId");
			bool isAValidFacebookId = false;
			if (facebookId != null)
			{
				// A repeat of the current ID, or an empty string, sends nothing and returns false.
				// mFacebookId changes only when the get-profile-with-external-id response is
				// handled, so every call made before that response arrives sends another request.
				if (mFacebookId == null || mFacebookId.CompareTo(facebookId) != 0)
				{
					if (facebookId.Length > 0)
					{
						isAValidFacebookId = true;
						string externalIdType = kExternalIdTypeFacebook;
						string externalId = facebookId;
						// The auth token is not sent with the profile lookup. It rides on the
						// connection and is later passed on as fbAuth for update-friends.
						string extraData = authToken;
						_externalIdChangeDetected(externalIdType, externalId, extraData);
					}
				}
			}
			else 
			{
				MIGSUtils.errorLog("setFacebookId error: missing 'facebookId' parameter");
				throw new Exception("errorCode=" + kErrorCodeInvalidParameters);
			}	
			return isAValidFacebookId;
		}
		
		/// <summary>
		/// Sets the Facebook ID of the current user
		/// </summary>
		/// <remarks>
		/// If this is a new Facebook ID, the system will go fetch a new profile (the code
		/// for fetching a profile with a different external ID is handled internally). If
		/// the game has already generated a DMOID, that is associated with the new
		/// Facebook ID. If not, a new DMOID will be requested from the server.
		/// </remarks>
		/// <returns><c>false</c> if there was an error and <c>getLastError</c> method must be used.</returns>
		/// <param name="facebookId">Facebook ID of the current user</param>
		/// <param name="authToken">Facebook authorization token</param>
		public bool setFacebookIdNoExceptions(string facebookId, string authToken)
		{
			bool isAValidFacebookId = false;
			try {
				isAValidFacebookId = setFacebookId(facebookId, authToken);
			}
			catch (Exception exception)
			{
				isAValidFacebookId = false;
				if(exception != null)
				{
				}
			}
			return isAValidFacebookId;
		}

		/// <summary>
		/// Gets the user's profile for the game
		/// </summary>
		/// <remarks>
		/// A profile is a key-value pair of things that you need to know about
		/// the player. For example, <c>{"pl":33}</c> is a key-value pair where
		/// the player level is 33 (<c>"pl"</c> means 'player level'). A MIGS profile
		/// is created when the DMOID is associated with the device
		/// (in _parseFindOrCreateDMOIdResponse), and subsequently synchronized with the server.
		/// </remarks>
		/// <param name="fieldNames">Optional - an array of strings containing the key names of the profile to be included in the return value.</param>
		public string getProfile(string[] fieldNames) 
		{
			MIGSUtils.debugLog("getProfile");

			mErrorCode = kErrorCodeNoError;
			string profileStr = null;

			// Read the profile that should already be cached
			string str = _readStringFromFile("profile.json");
			// Served only from profile.json; this never waits for the server.
			if (str != null)
			{
				profileStr = _getFieldsFromJSONString(str, fieldNames);
			}
			else
			{
				MIGSUtils.errorLog("getProfile error: profile.json not found");
				mErrorCode = kErrorCodeNoCachedData;
			}

			// Sync with the server, if necessary.
			if (mErrorCode == kErrorCodeNoError) 
			{
				// Sync rides on reads and updates. It happens at most once per 300-second
				// interval, and only when a call comes after the timer fires.
				if (mProfileSyncTimerHasElapsed)
				{
					MIGSUtils.debugLog("mProfileSyncTimerHasElapsed == true");
					flushProfile();
				}
				else
				{
					MIGSUtils.debugLog("mProfileSyncTimerHasElapsed == false");
				}
			}
			else
			{
				// Thrown with code 7 when profile.json is missing; mErrorCode keeps the same code
				// for getLastError.
				throw new Exception("errorCode=" + mErrorCode);
			}
			return profileStr;
		}

		/// <summary>
		/// Gets the user's profile for the game
		/// </summary>
		/// <remarks>
		/// A profile is a key-value pair of things that you need to know about
		/// the player. For example, <c>{"pl":33}</c> is a key-value pair where
		/// the player level is 33 (<c>"pl"</c> means 'player level'). A MIGS profile
		/// is created when the DMOID is associated with the device
		/// (in _parseFindOrCreateDMOIdResponse), and subsequently synchronized with the server.
		/// </remarks>
		/// <returns><c>null</c> if there was an error and <c>getLastError</c> method must be used.</returns>
		/// <param name="fieldNames">Optional - an array of strings containing the key names of the profile to be included in the return value.</param>
		public string getProfileNoExceptions(string[] fieldNames)
		{
			string profileStr = null;
			try
			{
				// Any exception becomes null, including ones that are not coded errors.
				// getLastError reflects only the codes getProfile itself recorded.
				profileStr = getProfile(fieldNames);
			}
			catch (Exception exception)
			{
				profileStr = null;
				if(exception != null)
				{
				}
			}
			return profileStr;
		}

		/// <summary>
		/// Flushes the profile (send to server and update setProfile)
		/// </summary>
		public void flushProfile()
		{
			MIGSUtils.debugLog("flushProfile");
			// Does nothing when the network is disabled. The elapsed flag stays set, so the next
			// getProfile or updateProfile tries again.
			if (mCanUseNetwork)
			{
				// Restarted before sending, so the next automatic sync is 300 seconds away
				// whatever the outcome. Nothing is uploaded here. The get-profile response decides
				// whether to send update-profile, and without a DMOId find-or-create runs instead.
				_restartProfileSyncTimer();

				if (mCyteraMobileId != null)
				{
					MIGSServerConnection connection = _createMIGSServerConnection();
					_sendGetProfileRequest(connection);
				}
				else 
				{
					MIGSServerConnection connection = _createMIGSServerConnection();
					_sendFindOrCreateDMOIdRequest(connection);
				}
			}
		}

		/// <summary>
		/// Resets the user's profile to the original state supplied with the game
		/// </summary>
		/// <remarks>
		/// This method first uses the profile from the initial file ('factory_profile.json'), and sets 'lastResetDate' to the current data/time. 
		/// </remarks>
		public void resetProfile() 
		{
			MIGSUtils.debugLog("resetProfile");

			// Overwrite profile.json with factory_profile.json
			_restoreFactoryProfileCacheFile();

			// Set 'lastResetDate' to the current time
			DateTime currentTime = DateTime.UtcNow;
			string timestampStr = currentTime.ToString(kTimestampFormat);
			// Produces {"lastResetDate":"<UTC now in kTimestampFormat>"}. _selectProfile compares
			// this value against the server copy's, so a reset device overrides a server profile
			// with an older or missing reset date.
			string resetDataStr = "{\"lastResetDate\":\"" + timestampStr + "\"}";  

			// Forces the updateProfile below to flush at once, so the reset and its lastResetDate
			// start a sync without waiting for the 300-second timer. Exceptions from updateProfile
			// are swallowed. The factory copy above runs outside the try, so its failure still
			// propagates.
			mProfileSyncTimerHasElapsed = true;
			try { 
				updateProfile(resetDataStr); 
			} catch (Exception exception) 
			{ 
				if(exception != null){} 
			}
		}

		/// <summary>
		/// Updates the profile
		/// </summary>
		/// <param name="newJSONString">New JSON string which will update the current profile</param>
		public void updateProfile(string newJSONString) 
		{
			MIGSUtils.debugLog("updateProfile");

			mErrorCode = kErrorCodeNoError;
			string str = null;

			// Check for valid JSON string
			Dictionary<string, object> newDataObject = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(newJSONString);
			if (newDataObject == null) 
			{
				MIGSUtils.errorLog("updateProfile error: Couldn't parse JSON");
				mErrorCode = kErrorCodeInvalidJSON;
			}
			
			// Read the profile that should already be cached
			if (mErrorCode == kErrorCodeNoError) 
			{
				str = _readStringFromFile("profile.json");
				if (str == null) 
				{
					MIGSUtils.errorLog("updateProfile error: couldn't find profile.json");
					mErrorCode = kErrorCodeNoCachedData;
				}
			}
			
			if (mErrorCode == kErrorCodeNoError) 
			{
				// Shallow merge: each top-level key of the new JSON replaces the old value whole.
				// Example: {"pl":3,"inv":{"a":1}} updated with {"inv":{"b":2}} becomes
				// {"pl":3,"inv":{"b":2}}.
				str = _updateJSONWithJSON(str, newJSONString);
				if (!_writeStringToFile("profile.json", str)) 
				{
					MIGSUtils.errorLog("updateProfile error: couldn't write to profile.json");
					mErrorCode = kErrorCodeDiskError;
				}
			}
			
			if (mErrorCode == kErrorCodeNoError) 
			{
				// Without an elapsed timer the change stays only in profile.json. It reaches the
				// sync path on a later getProfile or updateProfile after the timer fires, or on an
				// explicit flushProfile.
				if (mProfileSyncTimerHasElapsed)
				{
					flushProfile();
				}
				
			} 
			else 
			{
				throw new Exception("errorCode=" + mErrorCode);
			}
		}
		
		/// <summary>
		/// Updates the profile
		/// </summary>
		/// <returns><c>false</c> if there was an error and <c>getLastError</c> method must be used.</returns>
		/// <param name="newJSONString">New JSON string which will update the current profile</param>
		public bool updateProfileNoExceptions(string newJSONString)
		{
			bool success = false;
			try
			{
				updateProfile(newJSONString);
				success = true;
			}
			catch (Exception exception)
			{
				success = false;
				if(exception != null)
				{
				}
			}
			return success;
		}
		
		/// <summary>
		/// Gets the leaderboard.
		/// </summary>
		/// <remarks>
		/// The getLeaderboard method constructs a leaderboard using the list of Facebook friends and
		/// the local user's profile. For every leaderboard entry, MIGS adds the keys
		/// "migsLeaderboardRank" and "migsLeaderboardIsUser".
		/// </remarks>
		/// <param name="fieldNames"> Optional - Could be nil. An array of strings containing the key names of the friends' profiles to be included in the return value.</param>
		/// <param name="fieldToSortOn">Standard - The key of the friends' profiles to sort the leaderboard data on.</param>
		/// <param name="sortOrder">Standard - <c>MIGSClient.SortOrder.Ascending</c> or <c>MIGSClient.SortOrder.Descending</c>, depending on the direction to sort.</param>
		/// <param name="numEntriesToReturn">Standard - Total number of entries to return. This is useful for paging items into the UI</param>
		/// <param name="numEntriesAfterUser">Standard - Total number of entries to be returned that are after the end of the player's friend list.  This is useful for viewing what's ahead of the player.</param>
		public string getLeaderboard(string[] fieldNames, string fieldToSortOn, SortOrder sortOrder, int numEntriesToReturn, int numEntriesAfterUser) 
		{
			MIGSUtils.debugLog("getLeaderboard");
			
			mErrorCode = kErrorCodeNoError;
			string leaderboardStr = null;
			string profileStr = null;
			List<Dictionary<string, object>> friendsArray = null;
			Dictionary<string, object> userEntry = null;
			string fieldNamesStr = null;
			
			
			// Every check runs, and the last failure sets the thrown code. A missing DMOId (code
			// 4) is checked last, so it wins over bad arguments.
			if (fieldToSortOn == null) 
			{
				MIGSUtils.errorLog("getLeaderboard error: fieldName parameter is missing");
				mErrorCode = kErrorCodeInvalidParameters;
			}
			
			if (sortOrder != SortOrder.Ascending && sortOrder != SortOrder.Descending) 
			{
				MIGSUtils.errorLog("getLeaderboard error: sortOrder parameter is missing");
				mErrorCode = kErrorCodeInvalidParameters;
			}
			
			if (numEntriesToReturn <= 0) 
			{
				MIGSUtils.errorLog("getLeaderboard error: numEntriesToReturn is missing");
				mErrorCode = kErrorCodeInvalidParameters;			
			}
			
			if (mCyteraMobileId == null) 
			{
				MIGSUtils.errorLog("getLeaderboardWithFieldName error: No DMOId has been set");
				mErrorCode = kErrorCodeNoCyteraMobileId;			
			}
			
			// Get the friends array from the cache 
			if (mErrorCode == kErrorCodeNoError) 
			{
				// Joined with commas and no spaces, so {"pl","xp"} becomes "pl,xp" and a null
				// array gives "". This exact string is also sent as friendFields and feeds the
				// cache and ETag key, so changing its format orphans every existing friends cache.
				fieldNamesStr = "";
				if (fieldNames != null)  
				{
					for (int i = 0; i < fieldNames.Length; ++i) 
					{
						fieldNamesStr += fieldNames[i];
						if (i < fieldNames.Length - 1) 
						{
							fieldNamesStr += ",";
						}
					}
				}
				
				// The cache key is built from fieldNamesStr plus fieldToSortOn but not from
				// sortOrder. Ascending and descending requests for the same fields therefore share
				// one friends_*.json file and one ETag. Example: fields {"pl","xp"} sorted on "pl"
				// read friends_ + MD5("pl,xppl") + ".json".
				friendsArray = _getFriendsArrayFromCache(fieldNamesStr, fieldToSortOn);
				if (friendsArray == null)  
				{
					MIGSUtils.debugLog("getLeaderboard: couldn't load friends_*.json (OK)");
				}
			}
			
			// Read the profile 
			if (mErrorCode == kErrorCodeNoError) 
			{
				profileStr = _readStringFromFile("profile.json");
				if (profileStr == null) 
				{
					MIGSUtils.errorLog("getLeaderboard error: couldn't load profile.json");
					mErrorCode = kErrorCodeNoCachedData;
				}
			}
			
			if (mErrorCode == kErrorCodeNoError) 
			{
				// Get just those fields that the developer requested
				if (fieldNames != null) 
				{
					// This trimmed profile is also what gets attached for the later server-driven
					// rebuild, so the immediate board and the callback board show the same user
					// fields. If fieldNames omits fieldToSortOn, the user's entry sorts as 0 in
					// both.
					profileStr = _getFieldsFromJSONString(profileStr, fieldNames);
				}	
			}
			
			if (mErrorCode == kErrorCodeNoError) 
			{
				userEntry = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(profileStr);
				if (userEntry == null) 
				{
					MIGSUtils.errorLog("getLeaderboard error: couldn't parse profile.json");
					mErrorCode = kErrorCodeInvalidJSON;
				}
			}
			
			if (mErrorCode == kErrorCodeNoError) 
			{
				// Build the leaderboard (or return null if friendsArray is null)
				leaderboardStr = _getLeaderboard(friendsArray, userEntry, fieldToSortOn, sortOrder, numEntriesToReturn, numEntriesAfterUser);
				
				// Regardless of whether or not there is an old leaderboard data in the cache,
				// Request the list of friends and their corresponding game states from Facebook via the MIGS Node Server.
				if (mCanUseNetwork) 
				{
					// The request goes out even when a cached board was returned. This call has
					// already produced the cached board, or null when this field/sort key was
					// never fetched. The response rebuilds the board and delivers it later through
					// onGetLeaderboard.
					MIGSServerConnection connection = _createMIGSServerConnection();
					
					// Everything the response handler needs to rebuild the board travels on the
					// connection, because the handler runs later without this call's arguments.
					// sortOrder is boxed as a SortOrder and read back with
					// _getSortOrderFromDictionary.
					Dictionary<string, object> attachedData = new Dictionary<string, object>();
					attachedData.Add("leaderboardFieldsToReturn", fieldNamesStr);
					attachedData.Add("leaderboardFieldToSortOn", fieldToSortOn);
					attachedData.Add("leaderboardSortOrder", sortOrder);
					attachedData.Add("leaderboardNumEntriesToReturn", numEntriesToReturn);
					attachedData.Add("leaderboardNumEntriesAfterUser", numEntriesAfterUser);
					// Kept as a string so the response handler parses a fresh dictionary.
					// _getLeaderboard adds keys to the user entry and would throw on a reused one.
					attachedData.Add("leaderboardUserProfile", profileStr);
					connection.setAttachedData( attachedData );
					
					_sendGetFriendsRequest(connection);
				}
			} 
			else 
			{
				throw new Exception("errorCode=" + mErrorCode);
			}
			return leaderboardStr;
		}
		
		/// <summary>
		/// Gets the leaderboard.
		/// </summary>
		/// <remarks>
		/// The getLeaderboard method constructs a leaderboard using the list of Facebook friends and
		/// the local user's profile. For every leaderboard entry, MIGS adds the keys
		/// "migsLeaderboardRank" and "migsLeaderboardIsUser".
		/// </remarks>
		/// <returns><c>null</c> if there was an error and <c>getLastError</c> method must be used.</returns>
		/// <param name="fieldNames"> Optional - Could be nil. An array of strings containing the key names of the friends' profiles to be included in the return value.</param>
		/// <param name="fieldToSortOn">Standard - The key of the friends' profiles to sort the leaderboard data on.</param>
		/// <param name="sortOrder">Standard - <c>MIGSClient.SortOrder.Ascending</c> or <c>MIGSClient.SortOrder.Descending</c>, depending on the direction to sort.</param>
		/// <param name="numEntriesToReturn">Standard - Total number of entries to return. This is useful for paging items into the UI</param>
		/// <param name="numEntriesAfterUser">Standard - Total number of entries to be returned that are after the end of the player's friend list.  This is useful for viewing what's ahead of the player.</param>
		public string getLeaderboardNoExceptions(string[] fieldNames, string fieldToSortOn, SortOrder sortOrder, int numEntriesToReturn, int numEntriesAfterUser)
		{
			string leaderboardStr = null;
			try
			{
				leaderboardStr = getLeaderboard(fieldNames, fieldToSortOn, sortOrder, numEntriesToReturn, numEntriesAfterUser);
			}
			catch (Exception exception)
			{
				leaderboardStr = null;
				if(exception != null)
				{
				}
			}
			return leaderboardStr;
		}

		/// <summary>
		/// Gets items available for purchase in the game
		/// </summary>
		/// <remarks>
		/// The getStoreItems method builds a list of store items
		/// and their associated costs. There is a caching mechanism in place around this
		/// call. If this is this first time the game has called getStoreItems, then the
		/// method won't return any data.
		/// </remarks>
		/// <param name="category">Requested category. Passing in <c>null</c> is OK - requests entire store.</param>
		/// <param name="applyIncentives">Include any special discounts or promotions (pending). This should always be true</param>
		public string getStoreItems(string category, bool applyIncentives)
		{
			MIGSUtils.debugLog("getStoreItems");

			string storeItemsStr = null;
			
			// Read the store.json file (might not exist)
			string jsonStr = _readStringFromFile("store.json");
			if (jsonStr != null) 
			{
				storeItemsStr = _getStoreItemsFromJSONString(jsonStr, category);
			} 
			else 
			{
				MIGSUtils.debugLog("getStoreItems: no cache file (OK)");
			}
			// The cached store is returned at once and a refresh is requested in the background.
			// The first call after install therefore returns null, and later calls see the
			// previous response.
			if (mCanUseNetwork) 
			{
				MIGSServerConnection connection = _createMIGSServerConnection();
				_sendGetStoreRequest(connection);
			}
			return storeItemsStr;
		}

		/// <summary>
		/// Gets a specific store item using its internal ID
		/// </summary>
		/// <remarks>
		/// Call this method to get a single store item using its internalId
		/// </remarks>
		/// <param name="internalId">Unique item ID</param>
		public string getStoreItem(string internalId) 
		{
			MIGSUtils.debugLog("getStoreItem");
			
			mErrorCode = kErrorCodeNoError;
			string storeItemStr = null;

			if (internalId == null) 
			{
				MIGSUtils.errorLog("getStoreItem error: missing 'internalId' parameter");
				mErrorCode = kErrorCodeInvalidParameters;
			}
			
			if (mErrorCode == kErrorCodeNoError) 
			{
				string jsonStr = _readStringFromFile("store.json");
				if (jsonStr != null) 
				{
					// Matches on the "internalId" field. Returns null when the store is not cached
					// or no item matches; a refresh is requested either way.
					storeItemStr = _getStoreItemFromJSONString(jsonStr, "internalId", internalId);
				} 
				else 
				{
					MIGSUtils.debugLog("getStoreItem: no cache file (OK)");
				}
				if (mCanUseNetwork) 
				{
					MIGSServerConnection connection = _createMIGSServerConnection();
					_sendGetStoreRequest(connection);
				}
			}
			
			if (mErrorCode != kErrorCodeNoError) 
			{
				throw new Exception("errorCode=" + mErrorCode);
			} 

			return storeItemStr;
		}

		/// <summary>
		/// Gets a specific store item using its internal ID
		/// </summary>
		/// <remarks>
		/// Call this method to get a single store item using its internalId
		/// </remarks>
		/// <returns><c>null</c> if there was an error and <c>getLastError</c> method must be used.</returns>
		/// <param name="internalId">Unique item ID</param>
		public string getStoreItemNoExceptions(string internalId)
		{
			string storeItemStr = null;
			try
			{
				storeItemStr = getStoreItem(internalId);
			}
			catch (Exception exception)
			{
				storeItemStr = null;
				if(exception != null)
				{
				}
			}
			return storeItemStr;
		}

		/// <summary>
		/// Email customer support (Please send email)
		/// </summary>
		/// <remarks>
		/// The Email Support dialog box has a default text body. This is useful if you
		/// need to put additional information in the email. For example, GameId may be
		/// a requested field if multiple games are using the same email alias. </remarks>
		/// <param name="subject">Subject of the email</param>
		/// <param name="additionalBodyText">Text that will be inserted before the default email text. You may pass <c>null</c></param>
		public void emailCustomerSupport(string subject, string additionalBodyText)
		{
			mErrorCode = kErrorCodeNoError;
			if (mErrorCode == kErrorCodeNoError)  
			{
				MIGSServerConnection connection = _createMIGSServerConnection();

				Dictionary<string, object> attachedData = new Dictionary<string, object>();
				// Subject and body ride on the connection because the email is composed only after
				// get-misc-configuration returns the support address.
				attachedData.Add("subject", subject);
				attachedData.Add("bodyText", additionalBodyText);
				connection.setAttachedData( attachedData );

				_sendGetMiscConfigurationRequest(connection);
			}
			else 
			{
				throw new Exception("errorCode=" + mErrorCode);
			}	
		}

		/// <summary>
		/// Email customer support (Please send email)
		/// </summary>
		/// <remarks>
		/// The Email Support dialog box has a default text body. This is useful if you
		/// need to put additional information in the email. For example, GameId may be
		/// a requested field if multiple games are using the same email alias. 
		/// </remarks>
		/// <returns><c>false</c> if there was an error and <c>getLastError</c> method must be used.</returns>
		/// <param name="subject">Subject of the email</param>
		/// <param name="additionalBodyText">Text that will be inserted before the default email text. You may pass <c>null</c></param>
		public bool emailCustomerSupportNoExceptions(string subject, string additionalBodyText)
		{
			bool success = false;
			try
			{
				emailCustomerSupport(subject, additionalBodyText);
				success = true;
			}
			catch (Exception exception)
			{
				success = false;
				if(exception != null)
				{
				}
			}
			return success;
		}

		/// <summary>
		/// Gets the news for the game
		/// </summary>
		/// <remarks>
		/// The getNews method build the latest array of news for the game and user. There
		/// is a caching mechanism in place around this call. If this is this first time the game
		/// has called getNews, then the method won't return any data.
		/// </remarks>
		public string getNews()
		{
			MIGSUtils.debugLog("getNews");

			string newsStr = null;
			
			// Read the news.json file (might not exist)
			string jsonStr = _readStringFromFile("news.json");
			if (jsonStr != null) 
			{
				newsStr = jsonStr;
			}
			else 
			{
				MIGSUtils.debugLog("getNews: no cache file (OK)");
			}
					
			// Returns the news cached by an earlier response, or null the first time. The response
			// replaces news.json unless it is a 304.
			if (mCanUseNetwork) 
			{
				MIGSServerConnection connection = _createMIGSServerConnection();
				_sendGetNewsRequest(connection);
			}
			
			return newsStr;
		}
		
		/// <summary>
		/// The getGifts method retrieves a list of available gifts
		/// </summary>
		/// <remarks>
		/// Gifts are resources and or items sent to a users inbox that are usually
		/// sent from friends or the developer. Common examples are 5 cash, 1 shield.
		/// There is a caching mechanism in place around this call. If this is this first time the game
		/// has called getGifts, then the method won't return any data.
		/// </remarks>
		public string getGifts()
		{
			MIGSUtils.debugLog("getGifts");
			
			string giftsStr = null;
			
			// Read the gifts.json file (might not exist)
			string jsonStr = _readStringFromFile("gifts.json");
			if (jsonStr != null) 
			{
				giftsStr = jsonStr;
			} 
			else 
			{
				MIGSUtils.debugLog("getGifts: no cache file (OK)");
			}
			// Returns the gifts cached by an earlier response, or null the first time. The refresh
			// is sent only once a DMOId is known.
			if (mCanUseNetwork) 
			{
				MIGSServerConnection connection = _createMIGSServerConnection();
				_sendGetGiftsRequest(connection);
			}
			return giftsStr;
		}

		/// <summary>
		/// Consumes the gift.
		/// </summary>
		/// <remarks>
		/// The consumeGift method consumes a specific gift
		/// </remarks>
		/// <param name="giftId">The gift id.</param>
		public void consumeGift(int giftId)
		{
			MIGSUtils.debugLog("consumeGift");
			
			// Zero and negative IDs are rejected before any request is made. The result arrives
			// through onConsumeGift.
			if (giftId > 0) 
			{
				MIGSServerConnection connection = _createMIGSServerConnection();
				
				Dictionary<string, object> attachedData = new Dictionary<string, object>();
				attachedData.Add("giftId", giftId);
				connection.setAttachedData( attachedData );
				
				_sendConsumeGiftRequest(connection);
			} 
			else 
			{
				MIGSUtils.errorLog("consumeGift error: missing 'giftId' paramerer");
				throw new Exception("errorCode=" + kErrorCodeInvalidParameters);
			}	
		}
		/// <summary>
		/// Consumes the gift.
		/// </summary>
		/// <remarks>
		/// The consumeGift method consumes a specific gift
		/// </remarks>
		/// <returns><c>false</c> if there was an error and <c>getLastError</c> method must be used.</returns>
		/// <param name="giftId">The gift id.</param>
		public bool consumeGiftNoExceptions(int giftId)
		{
			bool success = false;
			try
			{
				consumeGift(giftId);
				success = true;
			}
			catch (Exception exception)
			{
				success = false;
				if(exception != null)
				{
				}
			}
			return success;
		}

		/// <summary>
		/// Gets the rewards balance.
		/// </summary>
		/// <remarks>
		/// The getRewardsBalance method returns the users balance of hard-currency. Hard-currency can also be thought of as rewards that are earned through 3rd party offer providers. 
		/// </remarks>
		public void getRewardsBalance()
		{
			MIGSUtils.debugLog("getRewardsBalance");
			MIGSServerConnection connection = _createMIGSServerConnection();
			_sendGetRewardRequest(connection);
		}

		/// <summary>
		/// Consumes the rewards.
		/// </summary>
		/// <remarks>
		/// The consumeRewards method adds or subtracts from the users balance of hard-currency. Hard-currency can also be thought of as rewards that are earned through 3rd party offer providers. 
		/// </remarks>
		/// <param name="amount">The amount to add (or subtract) to the users balance</param>
		public void consumeRewards(int amount)
		{
			MIGSUtils.debugLog("consumeRewards");
			MIGSServerConnection connection = _createMIGSServerConnection();

			Dictionary<string, object> attachedData = new Dictionary<string, object>();
			// A negative amount subtracts. The value is sent as "currency", and the new balance
			// arrives through onConsumeRewards.
			attachedData.Add("amount", amount);
			connection.setAttachedData( attachedData );

			_sendConsumeRewardRequest(connection);
		}

		/// <summary>
		/// Determines whether this instance can use network.
		/// </summary>
		/// <returns><c>true</c> if this instance can use network; otherwise, <c>false</c>.</returns>
		/// <remarks>Should be <c>true</c> unless debugging</remarks>
		public bool getCanUseNetwork()
		{
			return mCanUseNetwork;
		}

		/// <summary>
		/// Sets if this instance can use the network.
		/// </summary>
		/// <param name="canUseNetwork">If set to <c>true</c> can use network.</param>
		public void setCanUseNetwork(bool canUseNetwork)
		{
			mCanUseNetwork = canUseNetwork;
			if (mCanUseNetwork) 
			{
				// Re-enabling marks a sync as due, so the next getProfile or updateProfile flushes
				// immediately.
				mProfileSyncTimerHasElapsed = true;
			}
		}

		/// <summary>
		/// Creates a fake YMDID based on what the developer requests
		/// </summary>
		/// <remarks>
		/// The <c>fabricateDMOId</c> method is a method that should only be used during development. It's
		/// purpose is for allowing developers and QA engineers differing profile names so that
		/// barriers that rely upon time have an easier time passing. Effect is to sets a DMO ID based on a nickname
		/// to avoid overwriting existing users.
		/// </remarks>
		/// <param name="profileNickname">Profile Nickname</param>
		public void fabricateDMOId(string profileNickname)
		{
			MIGSUtils.debugLog("fabricateDMOId");
			// Overwrite profile.json with factory_profile.json
			_restoreFactoryProfileCacheFile();
			// The saved DMOId is dropped here. The find-or-create response writes the new one
			// back, so later launches keep using the fabricated account.
			_deleteDataStorageFile();
			
			// Lowercased first, so "Random" and "RANDOM" also select the random path. A null
			// nickname throws NullReferenceException.
			profileNickname = profileNickname.ToLower();
			if(profileNickname.CompareTo("random") == 0)
			{
				profileNickname = MIGSUtils.getUUID();
			}
			else if(profileNickname.CompareTo("deviceid") == 0)
			{
				profileNickname = _getDeviceId();		
			}
			
			//Hash the profile name, and save as hashed to defaults - so subsequent calls don't need getDeviceId()
			string hashProfileName = MIGSUtils.getMD5String(profileNickname);
			// The same nickname always hashes to the same deviceId, on any device. The old DMOId
			// stays in memory until the response replaces it.
			mDeviceId = hashProfileName;

			MIGSServerConnection connection = _createMIGSServerConnection();
			_sendFindOrCreateDMOIdRequest(connection);
		}

		/// <summary>
		/// Sets whether or not the AppStore Sandbox should be used
		/// </summary>
		/// <remarks>
		/// Use the sandbox when QA testing your AppStore In-App purchases
		/// </remarks>
		/// <param name="useAppStoreSandbox">If set to <c>true</c> use app store sandbox.</param>
		public void setUseAppStoreSandbox(bool useAppStoreSandbox)
		{
			mUseAppStoreSandbox = useAppStoreSandbox;
		}

		/// <summary>
		/// Record an in-app transaction from the Apple app store
		/// </summary>
		/// <param name="appStoreType">Currently use the string "ios"</param>
		/// <param name="appStoreProductId">The In-App product id</param>
		/// <param name="price">The price - Example: 0.99 (for 99 cents)</param>
		/// <param name="transactionId">The unique transaction identifier</param>
		public void recordAppStorePurchase(string appStoreType, string appStoreProductId, double price, string transactionId)
		{
			mErrorCode = kErrorCodeNoError;
			string internalId = null;

			if (appStoreType == null) 
			{
				MIGSUtils.errorLog("recordAppStorePurchase: missing 'appStoreType' parameter");
				mErrorCode = kErrorCodeInvalidParameters;
			}
			
			if (mErrorCode == kErrorCodeNoError) 
			{
				if (appStoreProductId == null) 
				{
					MIGSUtils.errorLog("recordAppStorePurchase: missing 'appStoreProductId' parameter");
					mErrorCode = kErrorCodeInvalidParameters;
				}
			}
			
			if (mErrorCode == kErrorCodeNoError) 
			{
				if (transactionId == null) 
				{
					MIGSUtils.errorLog("recordAppStorePurchase: missing 'transactionId' parameter");
					mErrorCode = kErrorCodeInvalidParameters;
				}
			}
			
			// Setup some store data
			Dictionary<string, object> store_data = null;
			
			// Finds the store item whose field named by appStoreType holds the product ID, for
			// example an item with "ios":"<productId>". The purchase is then recorded against that
			// item's internalId.
			if (mErrorCode == kErrorCodeNoError) 
			{
				// Get a "store data" object
				store_data = _getStoreItemFromKeyValue(appStoreType, appStoreProductId);
				if (store_data == null) 
				{
					MIGSUtils.errorLog("recordAppStorePurchase: couldn't find a store item with the specified criteria");
					mErrorCode = kErrorCodeInternalError;
				}
			}
			
			if (mErrorCode == kErrorCodeNoError) 
			{
				internalId = MIGSUtils.getStringFromDictionary(store_data, "internalId");
				if (internalId == null) 
				{
					MIGSUtils.errorLog("recordAppStorePurchase: couldn't find the 'internalId' field for the store item");
					mErrorCode = kErrorCodeInternalError;
				}
			}
			
			if (mErrorCode == kErrorCodeNoError) 
			{
				// Build the rest of the attached data
				DateTime currentTime = DateTime.UtcNow;
				string timestampStr = currentTime.ToString(kTimestampFormat);
			

				MIGSServerConnection connection = _createMIGSServerConnection();
				
				// The attached data contains the info needed to update the profile
				Dictionary<string, object> attachedData = new Dictionary<string, object>();
				attachedData.Add("internalId", internalId);						// The MIGS-generated internal ID
				attachedData.Add("timestamp", timestampStr);					// e.g. "2012-08-27 14:36:56"
				attachedData.Add("total", price);								// price of the item purchased. 
				attachedData.Add("transactionId", transactionId);				// Unique identifier of the transaction
				
				connection.setAttachedData( attachedData );
		
				// Sent only when a DMOId is known. The response is only logged and no delegate
				// callback follows.
				_sendRecordPurchaseRequest(connection);
			}
			else 
			{
				throw new Exception("errorCode=" + kErrorCodeInternalError);
			}
		}
		
		/// <summary>
		/// Record an in-app transaction from the Apple app store
		/// </summary>
		/// <param name="appStoreType">Currently use the string "ios"</param>
		/// <param name="appStoreProductId">The In-App product id</param>
		/// <param name="price">The price - Example: 0.99 (for 99 cents)</param>
		/// <param name="transactionId">The unique transaction identifier</param>
		public bool recordAppStorePurchaseNoExceptions(string appStoreType, string appStoreProductId, double price, string transactionId)
		{
			bool success = false;
			try
			{
				recordAppStorePurchase(appStoreType, appStoreProductId, price, transactionId);
				success = true;
			}
			catch (Exception exception)
			{
				success = false;
				if(exception != null)
				{
				}
			}
			return success;
		}
		/// <summary>
		/// For internal use only.
		/// </summary>
		public static void setShowDebugLog(bool show)
		{
			mShowDebugLogging = show;
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public static bool getShowDebugLog()
		{
			return mShowDebugLogging;
		}
		
		/// <summary>
		/// Gets the last error encountered by MIGS
		/// </summary>
		/// <remarks>
		/// Most MIGSClient methods can generate errors, which are passed into the delegate
		/// method, but some methods are called directly (with no delegate), so this method
		/// is needed.
		/// </remarks>
		/// <returns>An int representing the error code.</returns>
		public int getLastError()
		{
			return mErrorCode;
		}
		
		//////////////////////////////
		// Private methods
		//////////////////////////////

		private void _loadAndMergeFactoryProfileFieldsIntoProfile()
		{
			MIGSUtils.debugLog("_loadAndMergeFactoryProfileFieldsIntoProfile");

			// Failures here are only logged; callers receive no error code.
			int errorCode = kErrorCodeNoError;

			string profileJSON = _readStringFromFile("profile.json");
			
			if (profileJSON == null)
			{
				MIGSUtils.debugLog("_loadAndMergeFactoryProfileFieldsIntoProfile error: couldn't load profile.json");
				errorCode = kErrorCodeInternalError;
			}
			
			if (errorCode == kErrorCodeNoError)
			{
				// The delegate decides how factory defaults are folded into the profile, and its
				// result is written back as returned. mFactoryProfileJSON is null when
				// factory_profile.json was missing at init.
				string modifiedPrfileJSON = mDelegate.ensureProfileContainsFactorySettings(profileJSON, mFactoryProfileJSON);

				if (!_writeStringToFile("profile.json", modifiedPrfileJSON))
				{
					MIGSUtils.debugLog(" _loadAndMergeFactoryProfileFieldsIntoProfile error: couldn't write profile.json");
				}
			}
		}

		private MIGSServerConnection _createMIGSServerConnection() 
		{
			// A new connection is made per request, so its attached data and completion handler
			// belong to that one request.
			return new MIGSServerConnection(mGameObject, mAuthHeader, mPrivateKey, mAppVersion, mAppLayer, mGameId);
		}
		
		/// <summary>
		/// Initializes the MIGS client
		/// </summary>
		/// <param name="gameObject">The MonoBehaviour that implements IMIGSClient</param>
		/// <param name="gameId">The game's ID</param>
		/// <param name="serverEnvironment">The MIGSClient.ServerEnvironment to connect to</param>
		/// <param name="privateKey">The private key</param>
		/// <param name="appVersion">The application version</param>
		/// <param name="appLayer">Currently ignored, can set to null</param>
		/// <param name="deviceId">Should be set to the device's ID (like the UUID or MAC address)</param>
		private void _doInit(MonoBehaviour gameObject, string gameId, ServerEnvironment serverEnvironment, string privateKey, string appVersion, string appLayer, string deviceId) {
			
			// Set first so that a DMOId loaded during init defers its callback; see
			// _setCyteraMobileId.
			mIsInitializing = true;
			MIGSUtils.infoLog("Initializing version " + MIGSClientVersion.kVersionNumber + " " + MIGSClientVersion.kVersionDate);

			// The checks below keep running after a failure, so each bad parameter is logged. The
			// last failing check decides the code that is thrown.
			int errorCode = kErrorCodeNoError;
			
			// Check for core required parameters
			if (gameObject != null) 
			{
				mGameObject = gameObject;
				// The cast throws InvalidCastException when gameObject does not implement
				// IMIGSClient. Every callback goes through mDelegate.
				mDelegate = (IMIGSClient)mGameObject;
			} 
			else 
			{
				MIGSUtils.errorLog("Initialization error: missing gameObject parameter");
				errorCode = kErrorCodeInvalidParameters;
			}
			
			if (gameId != null) 
			{
				mGameId = gameId;
			} 
			else 
			{
				MIGSUtils.errorLog("Initialization error: missing gameId parameter");
				errorCode = kErrorCodeInvalidParameters;
			}

			switch (serverEnvironment)
			{
			case ServerEnvironment.Development:
				// The base URL is followed by "/" + kServerVersion + "/". Request paths such as
				// "user/get-profile" are appended with no leading slash. Only Development turns
				// the store sandbox on.
				mServerUrl = kDevelopmentServerUrl + "/" + kServerVersion + "/";
				mAuthHeader = kDevelopmentServerAuthHeader;
				mUseAppStoreSandbox = true;
				break;
			case ServerEnvironment.QALoad:
				mServerUrl = kQALoadServerUrl + "/" + kServerVersion + "/";
				mAuthHeader = kQALoadServerAuthHeader;
				mUseAppStoreSandbox = false;
				break;
			case ServerEnvironment.QAFunctional:
				mServerUrl = kQAFunctionalServerUrl + "/" + kServerVersion + "/";
				mAuthHeader = kQAFunctionalServerAuthHeader;
				mUseAppStoreSandbox = false;
				break;
			case ServerEnvironment.Staging:
				mServerUrl = kStagingServerUrl + "/" + kServerVersion + "/";
				mAuthHeader = kStagingServerAuthHeader;
				mUseAppStoreSandbox = false;
				break;
			case ServerEnvironment.Production:
				mServerUrl = kProductionServerUrl + "/" + kServerVersion + "/";
				mAuthHeader = kProductionServerAuthHeader;
				mUseAppStoreSandbox = false;
				break;
			// Reached by any integer cast to ServerEnvironment outside 1..5.
			default:
				MIGSUtils.errorLog("Initialization error: serverEnvironment parameter is required");
				errorCode = kErrorCodeInvalidParameters;				
				break;
			}
			// A server named in the settings takes the place of the environment's URL.
			if (Settings.GetString("migs-server-url", "") != "")
				mServerUrl = Settings.GetString("migs-server-url", "") + "/" + kServerVersion + "/";
				
			if (privateKey != null) 
			{
				mPrivateKey = privateKey;
			} 
			else 
			{
				MIGSUtils.errorLog("Initialization error: missing privateKey parameter");
				errorCode = kErrorCodeInvalidParameters;
			}
			
			// A null appVersion is accepted and left unset. Only a non-null string must pass
			// validateVersionString.
			if (appVersion != null) 
			{
				if (MIGSUtils.validateVersionString(appVersion)) 
				{
					mAppVersion = appVersion;
				} 
				else 
				{
					MIGSUtils.errorLog("Initialization error: appVersion needs to be numeric (like '1' or '1.2' or '1.2.34')");
					errorCode = kErrorCodeInvalidParameters;
				}
			}
			
			mAppLayer = appLayer;

			// Populate the language code
			if (errorCode == kErrorCodeNoError) 
			{
				setLanguageCode("en_US");
			
				// The folder is not created here. It must already exist under
				// Application.persistentDataPath, or construction throws with code 2.
				string path = _getMIGSDirectoryPath();
				if (path != null) 
				{
					mMIGSDirectory = path;
					_loadFactoryProfileCacheFile();
				} 
				else 
				{
					MIGSUtils.errorLog("Initialization error: MIGS directory does not exist");
					errorCode = kErrorCodeMIGSDirectoryNotFound;
				}
			}
			
			if (errorCode == kErrorCodeNoError) 
			{
				// Network use is enabled only after the parameters and the folder pass. The ETag
				// table starts empty on every construction, so each endpoint's first request
				// carries no stored code.
				mCanUseNetwork = true;
				_restartProfileSyncTimer();		// Start sync'ing the profile on a regular basis
				
				mTrafficReducerCodes = new Dictionary<string, object>(); 
				
				// See if we already know this user's YMDID. 
				// If we do, use it instead of requesting a new one from the server.
				string dataKey = "DMOId";
				// A DMOId saved in data.json by an earlier run wins over any device ID. No server
				// call is made here, and onSetCyteraMobileId arrives through the 100 ms timer.
				string YMDID = _readStringFromDataStorage(dataKey);
				if (YMDID != null) 
				{
					MIGSUtils.debugLog("Found the DMOId in the local cache: '" + YMDID + "'");
					bool writeToLocalCache = false;  // No need to save it again
					_setCyteraMobileId(YMDID, writeToLocalCache);
					// The delegate's ensureProfileContainsFactorySettings runs on the cached
					// profile at every launch that has a saved DMOId.
					_loadAndMergeFactoryProfileFieldsIntoProfile(); 
				} 
				else 
				{
					// Does the developer want to fake out YMDIds for debugging purposes?
					if (deviceId == null) 
					{
						// An explicit deviceId from the constructor is used as given. Only a null
						// one falls back to the hashed platform identifier.
						deviceId = _getDeviceId();
					} 

					if (deviceId != null) 
					{
						MIGSUtils.debugLog("Didn't find the DMOId in the local cache, so request one from the server (with device ID '" + deviceId + "')");
						mDeviceId = deviceId;
						
						MIGSServerConnection connection = _createMIGSServerConnection();
						_sendFindOrCreateDMOIdRequest(connection);
					} 
					else 
					{
						MIGSUtils.errorLog("Initialization error: couldn't get the device's MAC address");
						errorCode = kErrorCodeNoMACAddress;
					}
				}
			}
			
			if (errorCode != kErrorCodeNoError)
			{
				// Thrown only after every step has run. By then the sync timer may be running and
				// a find-or-create request may already be in flight.
				throw new Exception("errorCode=" + errorCode);
			}
			mIsInitializing = false;
		}
		
		private static SortOrder _getSortOrderFromDictionary(Dictionary<string, object> dictionary, string key) {
			SortOrder sortOrder = 0;
			// A boxed SortOrder may be unboxed as its underlying int, so the enum stored by
			// getLeaderboard reads back intact. A missing key, or a box of any other type, yields
			// 0, which matches no named member.
			try { sortOrder = (SortOrder)((int)dictionary[key]); } catch (Exception exception) { if(exception != null){} }
			return sortOrder;
		}
		
		
		
		
		
		/// <summary>
		/// Selects the profile.
		/// </summary>
		/// <returns>JSON string of selected profile</returns>
		/// <param name="localProfileString">Local profile</param>
		/// <param name="serverProfileString">Server profile</param>
		private string _selectProfile(string localProfileString, string serverProfileString) 
		{
			// Chooses between the cached and the server profile, in this order. If both carry
			// lastResetDate and the strings differ, the later date wins. If only one carries it,
			// that one wins. Otherwise (neither has it, the strings are identical, or a date fails
			// to parse) the delegate's selectProfile decides. A null or unparseable delegate
			// answer falls back to local. A local or server profile that fails to parse also falls
			// back to local.
			int errorCode = kErrorCodeNoError;
			string selectedProfile = null;
			
			// Get the 'lastResetDate' from each profile
			string localResetString = null;
			string serverResetString = null;
			
			Dictionary<string, object> localProfileObject = null;
			Dictionary<string, object> serverProfileObject = null;
			
			//
			// Parse the string argumants into dictionary objects
			//
			try { localProfileObject = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(localProfileString); } catch (Exception exception) { errorCode = kErrorCodeInvalidJSON; MIGSUtils.errorLog("_selectProfile error: couldn't parse the local profile: " + exception); }
			
			if (errorCode == kErrorCodeNoError) 
			{
				try { serverProfileObject = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(serverProfileString); } catch (Exception exception) { errorCode = kErrorCodeInvalidJSON; MIGSUtils.errorLog("_selectProfile error: couldn't parse the server profile: " + exception); }
			}
			
			if (errorCode == kErrorCodeNoError) 
			{
				
				try { localResetString = MIGSUtils.getStringFromDictionary(localProfileObject, "lastResetDate"); } catch (Exception exception) { if(exception != null){} }
			}
			
			if (errorCode == kErrorCodeNoError)
			{
				try { serverResetString = MIGSUtils.getStringFromDictionary(serverProfileObject, "lastResetDate"); } catch (Exception exception) { if(exception != null){} }
				
				if (localResetString != null && serverResetString != null) 
				{
					// Identical strings skip straight to the delegate rather than picking either
					// side.
					if (localResetString.CompareTo(serverResetString) != 0) 
					{
						// They are different, so choose the most recent one
						try
						{
							DateTime localDateTime = DateTime.Parse(localResetString);
							DateTime serverDateTime = DateTime.Parse(serverResetString);
							// Local wins only when it is strictly later; an equal parsed time
							// picks the server copy.
							if (localDateTime.CompareTo(serverDateTime) > 0) 
							{
								selectedProfile = localProfileString;
							}
							else 
							{
								selectedProfile = serverProfileString;
							}
						}
						catch(Exception exception)
						{
							if(exception != null)
							{
							}
						}
					}
				} 
				else if (localResetString != null && serverResetString == null) 
				{
					selectedProfile = localProfileString;
				} 
				else if (serverResetString != null && localResetString == null) 
				{
					selectedProfile = serverProfileString;
				}
				
				// Give the client a chance to select one or the other (or to do
				// some merging).
				if (selectedProfile == null) 
				{
					selectedProfile = mDelegate.selectProfile(localProfileString, serverProfileString);
					if (selectedProfile != null){
							
						// The client can delegate this operation elsewhere (for a UI)
						Dictionary<string, object> profileObject = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(selectedProfile);
						if (profileObject == null) 
						{
							MIGSUtils.errorLog("_selectProfile error: couldn't parse the selectProfile result (using local profile instead)");
							selectedProfile = localProfileString;
						}
						

					} else {
						MIGSUtils.errorLog("_selectProfile error: selectProfile result is null (using local profile instead)");
						selectedProfile = localProfileString;
					}
				}
			} 
			else 
			{
				MIGSUtils.errorLog("_selectProfile error: defaulting to the local profile because of an error");
				selectedProfile = localProfileString;
			}
			
			return selectedProfile;
		}
		
		
		
		
		private void _sendAppStoreGetProductsRequest()
		{
		}
		
		// Get the array of items whose category name is specified in the 'category' parameter
		// If the 'category' parameter is null, then the entire store is returned. 
		private string _getStoreItemsFromJSONString(string jsonString, string category) {
			MIGSUtils.debugLog("_getStoreItemsFromJSONString");

			string returnJSONString = null;
			
			// A null or empty category returns the cached file unchanged. Otherwise the match is
			// exact and case-sensitive, and the result keeps the {"storeItems":[...]} shape, with
			// an empty list when nothing matches.
			if (category != null && category.Length > 0) { // Get the category specified
				Dictionary<string, object> storeData = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
				if (storeData != null) {
					
					List<Dictionary<string, object>> storeItems = MIGSUtils.getListFromDictionary(storeData, "storeItems");
					if (storeItems != null) {
						
						// Create a new array of items whose category match
						// the 'category' parameter
						List<Dictionary<string, object>> filteredItems = new List<Dictionary<string, object>>();	      	
						for (int i = 0; i < storeItems.Count; i += 1) {
							Dictionary<string, object> storeItem = storeItems[i];
							if (storeItem != null) {
								string itemCategory = MIGSUtils.getStringFromDictionary(storeItem, "category");
								if (itemCategory != null && itemCategory.CompareTo(category) == 0) {
									filteredItems.Add(storeItem);
								} 
							}
						}
						
						Dictionary<string, object> newJSONObj = new Dictionary<string, object>();
						newJSONObj.Add("storeItems", filteredItems);
						returnJSONString = MIGSMiniJsonExtensions.toMIGSJson(newJSONObj);
					} 
				}
			} else {
				returnJSONString = jsonString;
			}
			
			return returnJSONString;
		}
		
		
		
		private string _getStoreItemFromJSONString(string jsonString, string keyName, string keyValue) {
			MIGSUtils.debugLog("_getStoreItemFromJSONString");
			
			string returnJSONString = null;
			
			Dictionary<string, object> storeData = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
			if (storeData != null) {
				
				List<Dictionary<string, object>> storeItems = MIGSUtils.getListFromDictionary(storeData, "storeItems");
				if (storeItems != null) {
					
					// Create a new array of item whose keys match
					// the key name/value parameters
					for (int i = 0; i < storeItems.Count; i += 1) {
						Dictionary<string, object> storeItem = storeItems[i];
						
						string dictItemValue = MIGSUtils.getStringFromDictionary(storeItem, keyName);
						// The first item whose keyName value equals keyValue wins; later
						// duplicates are ignored.
						if (dictItemValue != null && dictItemValue.CompareTo(keyValue) == 0) {
							returnJSONString = MIGSMiniJsonExtensions.toMIGSJson(storeItem);
							break;
						}
					}
				}
			}
			
			return returnJSONString;
		}
		
		
		
		
		
		/// <summary>
		/// Returns a dictionary representing the store item whose key name/value match the keyValue parameters
		/// </summary>
		/// <returns>The store item from key value.</returns>
		/// <param name="keyName">Key name.</param>
		/// <param name="keyValue">Key value.</param>
		private Dictionary<string, object> _getStoreItemFromKeyValue(string keyName, string keyValue) {
			Dictionary<string, object> storeItem = null;
			
			// Reads store.json, so a purchase can only be matched after a get-store response has
			// been cached.
			string jsonString = _readStringFromFile("store.json");
			if (jsonString != null) {
				string storeItemString = _getStoreItemFromJSONString(jsonString, keyName, keyValue);
				if (storeItemString != null) {
					storeItem = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(storeItemString);
				}
			}
			
			return storeItem;
		}
		
		/// <summary>
		/// Returns the friends list array from the cache file (which must exist, and
		/// whose location is specified by the 'fieldNamesStr' and 'fieldToSortOn' parameters.
		/// </summary>
		/// <returns>The friends array from cache.</returns>
		/// <param name="fieldNamesStr">Field names string.</param>
		/// <param name="fieldToSortOn">Field to sort on.</param>
		private List<Dictionary<string, object>> _getFriendsArrayFromCache(string fieldNamesStr, string fieldToSortOn) 
		{
			List<Dictionary<string, object>> friends = null;
			
			int errorCode = kErrorCodeNoError;
			
			string cacheFileName = _getFriendsCacheFilename(fieldNamesStr, fieldToSortOn);
			string jsonString = _readStringFromFile(cacheFileName);
			if (jsonString == null) 
			{
				MIGSUtils.debugLog("_getFriendsArrayFromCache: No friends cache file found (OK)");
				errorCode = kErrorCodeNoCachedData;
			}
			
			if (errorCode == kErrorCodeNoError) 
			{
				Dictionary<string, object> jsonObject = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
				if (jsonObject != null) 
				{
					friends = MIGSUtils.getListFromDictionary(jsonObject, "friends");
				} 
				else 
				{
					MIGSUtils.errorLog("_getFriendsArrayFromCache error: Missing 'friends' field");
				}
			}
			
			return friends;
		}
		
		/// <summary>
		/// Returns a friends hash for calling the Node Server
		/// </summary>
		/// <returns>The friends parameters hash.</returns>
		/// <param name="fieldNames">Field names.</param>
		/// <param name="fieldToSortOn">Field to sort on.</param>
		private string _getFriendsParametersHash(string fieldNames, string fieldToSortOn) 
		{
			// Must produce the same key as _getFriendsCacheFilename. The ETag and the cache file
			// for one field/sort combination are both found through the MD5 of fieldNames +
			// fieldToSortOn.
			string userKey = fieldNames;
			userKey += fieldToSortOn;
			
			string hashKey = MIGSUtils.getMD5String(userKey);
			return hashKey;
		}
		
		/// <summary>
		/// Returns the name of the friend cache filename.
		/// </summary>
		/// <returns>The friends json key.</returns>
		/// <param name="fieldNames">Field names.</param>
		/// <param name="fieldToSortOn">Field to sort on.</param>
		private string _getFriendsCacheFilename(string fieldNames, string fieldToSortOn) {
			MIGSUtils.debugLog("_getFriendsCacheFilename");
			
			string userKey = fieldNames;
			userKey += fieldToSortOn;
			
			string hashKey = MIGSUtils.getMD5String(userKey);
			string filename = "friends_" + hashKey + ".json";
			return filename;
		}

		/// <summary>
		/// Store the Facebook Id on the server
		/// </summary>
		private void _setFacebookId(string facebookId, string authToken) 
		{		
			MIGSUtils.debugLog("_setFacebookId ==> SERVER");
			MIGSServerConnection connection = _createMIGSServerConnection();
			
			Dictionary<string, object> attachedData = new Dictionary<string, object>();
			attachedData.Add("externalIdType", kExternalIdTypeFacebook);
			attachedData.Add("externalId", facebookId);
			attachedData.Add("extraData", authToken);
			connection.setAttachedData( attachedData );
			
			_sendAssignExternalIdRequest(connection);
		}

		private void _restoreFactoryProfileCacheFile() 
		{
			string sourcePath = mMIGSDirectory + "/factory_profile.json";
			string destPath = mMIGSDirectory + "/profile.json";
			// Overwrites profile.json. File.Copy throws FileNotFoundException when
			// factory_profile.json is absent, and neither resetProfile nor fabricateDMOId catches
			// it.
			_copyFile(sourcePath, destPath);
		}

		private void _deleteDataStorageFile()
		{
			string filePath = mMIGSDirectory + "/data.json";
			// File.Delete does not throw when the file is already gone.
			System.IO.File.Delete(filePath);
		}
		
		
		
		/// <summary>
		/// Returns true if the jsonObject request was successful
		/// </summary>
		private bool _requestSucceeded(Dictionary<string, object> jsonObject) {
			bool isSuccess = MIGSUtils.getBoolFromDictionary(jsonObject, "querySuccess");
			int responseCode = MIGSUtils.getIntFromDictionary(jsonObject, "responseCode");
			bool dataPresent = MIGSUtils.getBoolFromDictionary(jsonObject, "dataPresent");
			string message = MIGSUtils.getStringFromDictionary(jsonObject, "message");
			MIGSUtils.debugLog("\nquerySuccess=" + isSuccess + "\nresponseCode=" + responseCode + "\ndataPresent=" + dataPresent + "\nmessage=" + message);
			// Only querySuccess decides the result; responseCode, dataPresent and message are only
			// logged.
			return isSuccess;
		}
		
		/// <summary>
		/// Returns the response code in the jsonObject
		/// </summary>
		private int _getResponseCode(Dictionary<string, object> jsonObject) {
			return MIGSUtils.getIntFromDictionary(jsonObject, "responseCode");
		}

		/// <summary>
		/// Tell the server about changes to an external ID
		/// </summary>
		/// <param name="externalIdType">The type of external ID (like "facebook")</param>
		/// <param name="externalId">The external ID</param>
		/// <param name="extraData">The extra data that is to be kept (like the Facebook external ID has the auth token)</param>
		private void _externalIdChangeDetected(string externalIdType, string externalId, string extraData) {		
			MIGSServerConnection connection = _createMIGSServerConnection();
			
			Dictionary<string, object> attachedData = new Dictionary<string, object>();
			attachedData.Add("externalIdType", externalIdType);
			attachedData.Add("externalId", externalId);
			attachedData.Add("extraData", extraData);
			connection.setAttachedData( attachedData );
			
			_sendGetProfileWithExternalIdRequest(connection);
		}

		/// <summary>
		/// Parses the 'account' object looking for the 'game_' + gameId object, which contains a MIGS-style profile.
		/// </summary>
		/// <returns>'game_' + gameId object from JS</returns>
		/// <param name="jsonObject">Entire JSON object returned from the server</param>
		private Dictionary<string, object> _getGameObjectFromJSON(Dictionary<string, object> jsonObject) {
			Dictionary<string, object> gameObject = null;
			Dictionary<string, object> accountObject = MIGSUtils.getDictionaryFromDictionary(jsonObject, "account");
			if (accountObject != null) {
				// The per-game profile lives under account["game_" + gameId]; for example, gameId
				// "42" reads account["game_42"].
				string gameIdStr = "game_" + mGameId;
				gameObject = MIGSUtils.getDictionaryFromDictionary(accountObject, gameIdStr);
			}
			return gameObject;
		}

		private string _readStringFromDataStorage(string key)
		{
			// Returns null alike for a missing file, a parse failure or a missing key.
			string value = null;
			
			string jsonString = _readStringFromFile("data.json");
			if (jsonString != null)
			{
				try {
					Dictionary<string, object> dataObject = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
					value = MIGSUtils.getStringFromDictionary(dataObject, key);
				} 
				catch (Exception exception) 
				{
					if(exception != null)
					{
					}
					MIGSUtils.errorLog("_readStringFromDataStorage error: Couldn't parse data.json");
				}
			} 
			else 
			{
				MIGSUtils.debugLog("_readStringFromDataStorage: Couldn't read data.json (OK)");
			}
			
			return value;
		}

		private void _writeStringToDataStorage(string str, string key) 
		{
			MIGSUtils.debugLog("_writeStringToDataStorage key=" + key + " value=" + str);

			string jsonString = _readStringFromFile("data.json");
			if (jsonString != null) {

				// Read-modify-write of a single key; the other keys are kept. If data.json exists
				// but cannot be parsed, nothing is written and only an error is logged.
				try {
					Dictionary<string, object> dataObject = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);

					// Check to see if key already exists
					if (dataObject.ContainsKey (key)) {
						dataObject [key] = str;
					} else {
						dataObject.Add (key, str);
					}

					_writeStringToFile ("data.json", MIGSMiniJsonExtensions.toMIGSJson (dataObject));

				} catch (Exception exception) {
					if(exception != null){}
					MIGSUtils.errorLog ("_writSstringToDataStorage error: Couldn't parse data.json");
				}
			} else {
				// File doesn't exist - create it and save string
				Dictionary<string, object> dataObject = new Dictionary<string, object>();
				dataObject.Add(key, str);
				_writeStringToFile("data.json", MIGSMiniJsonExtensions.toMIGSJson(dataObject));			}
		}

		/// <summary>
		/// Sets the Cytera Mobile ID.
		/// </summary>
		/// <param name="newCyteraMobileId">New Cytera Mobile ID.</param>
		/// <param name="writeToLocalCache">If set to <c>true</c> write to local cache.</param>
		private void _setCyteraMobileId(string newCyteraMobileId, bool writeToLocalCache) {	
			MIGSUtils.debugLog("_setCyteraMobileId " + newCyteraMobileId);
			mCyteraMobileId = newCyteraMobileId;
			
			// Only IDs issued by the server are written back. The value read from data.json at
			// init passes false and is not rewritten.
			if (writeToLocalCache) {
				string dataKey = "DMOId";
				_writeStringToDataStorage(mCyteraMobileId, dataKey);
			}

			// While _doInit runs the constructor has not returned, so the caller does not hold
			// this object yet. The delegate callback is therefore deferred 100 ms instead of being
			// made from inside the constructor. The deferred call runs on a System.Timers thread.
			if (mIsInitializing) {
				mCallbackDelayTimer = new Timer(100);
				mCallbackDelayTimer.Elapsed += new ElapsedEventHandler(_handleCallbackDelayTimer);
				mCallbackDelayTimer.Start();
			} else {
				mDelegate.onSetCyteraMobileId(mCyteraMobileId);
			}
		}
		
		private void _handleCallbackDelayTimer(object source, ElapsedEventArgs e)
		{
			// Stopped first because System.Timers.Timer repeats by default, and the callback must
			// fire only once per deferral.
			mCallbackDelayTimer.Stop();
			mDelegate.onSetCyteraMobileId(mCyteraMobileId);
		}
		
		
		
		// Returns the full path to the 'MIGS' sub-folder of the application's
		// persistent data folder, or null if it doesn't exist	
		private string _getMIGSDirectoryPath() 
		{

			// Use the persistent data path (which is a read/write folder 
    		// designated by Unity like 'Library/Documents'). Public data (photos, movies), 
    		// user generated content (saved games, notes), configuration (plists), can go in this folder.
			string filePath = Application.persistentDataPath + "/MIGS";
			// Returns null rather than creating the folder; _doInit turns that into error code 2.
			if (!System.IO.Directory.Exists(filePath)){
				filePath = null;
			}
			return filePath;
		}
		
		private void _loadFactoryProfileCacheFile() 
		{ 
			string factoryFilePath = mMIGSDirectory + "/factory_profile.json";
			if (System.IO.File.Exists(factoryFilePath)){
				string profilePath = mMIGSDirectory + "/profile.json";
				// An existing profile.json is kept, so the factory copy only seeds a first run. A
				// missing factory file is logged but does not fail init.
				if (!System.IO.File.Exists(profilePath)){
					_copyFile(factoryFilePath, profilePath);
				}
				mFactoryProfileJSON = _readStringFromFile("factory_profile.json");
			} else {
				MIGSUtils.errorLog("Initialization error: Couldn't create profile.json because 'factory_profile.json' couldn't be found here: " + factoryFilePath);
			}
		}
		
		private void _copyFile(string sourcePath, string destPath) {
			System.IO.File.Copy(sourcePath, destPath, true);
		}
		
		private void _restartProfileSyncTimer()
		{
			mProfileSyncTimerHasElapsed = false;
			// 300 * 1000 = 300000 ms. The product is a double, matching the Timer(double)
			// constructor.
			mProfileSyncTimer = new Timer(kProfileSyncIntervalSeconds * kMillisecondsPerSecond);
			mProfileSyncTimer.Elapsed += new ElapsedEventHandler(_handleProfileSyncTimer);
			mProfileSyncTimer.Start();
		}
		
		/// <summary>
		/// Runs on a System.Timers thread-pool thread. It only sets the flag; the sync itself
		/// happens later on the calling thread, inside getProfile or updateProfile.
		/// </summary>
		private void _handleProfileSyncTimer(object source, ElapsedEventArgs e)
		{
			MIGSUtils.debugLog("Profile sync timer has fired");
			mProfileSyncTimer.Stop();
			mProfileSyncTimerHasElapsed = true;
		}
		
		// Builds the leaderboard data themselves and returns the JSON representation
		// Returns nil if friendsArray isn't specified (doesn't query the Facebook friends list).
		// Each entry gets: 
		//		migsLeaderboardRank - int - rank of the entry
		//		migsLeaderboardIsUser - int - 1 if the entry is for the user owning the device, otherwise 0
		// fieldToSortOn - The key of the friends' profiles to sort the leaderboard data on.
		// sortOrder - Ascending or descending
		// numEntriesToReturn - Total number of entries to return
		// numEntriesAfterUser - Total number of entries to be returned that are after the End
		// of the user's friend list.  This is useful for viewing what's ahead of the
		// player.		
		public string _getLeaderboard(List<Dictionary<string, object>> friendsArray, Dictionary<string, object> userEntry, string fieldToSortOn, SortOrder sortOrder, int numEntriesToReturn, int numEntriesAfterUser) 
		{
			MIGSUtils.debugLog("_getLeaderboard");
			
			string leaderboardStr = null;
			
			// A null friends list means no cached or fetched list exists for this key. In that
			// case null is returned rather than a board holding only the user.
			if (friendsArray != null) 
			{
				// Keep the friends that have the field to sort on
				List<Dictionary<string, object>> itemArray = new List<Dictionary<string, object>>();
				for (int i = 0; i < friendsArray.Count; i += 1) 
				{
					Dictionary<string, object> item = friendsArray[i];
					
					// Friends without the sort field are dropped entirely, but the user's entry is
					// always added. If fieldNames trimmed the profile and left out fieldToSortOn,
					// the user's value reads as 0 in the comparer.
					if (item.ContainsKey(fieldToSortOn)) 
					{
						itemArray.Add(item);
					}
				}
				
				// Add the user's entry to the leaderboard
				itemArray.Add(userEntry);
				// Set before Sort because the comparer reads migsLeaderboardIsUser to break ties
				// in the user's favour. Friend entries get their 0 only after sorting, and until
				// then the comparer's catch reads them as 0. Dictionary.Add throws if the key
				// already exists, so userEntry must be a freshly parsed profile that does not
				// already carry this key or fbId.
				userEntry.Add("migsLeaderboardIsUser", 1);
				if (mFacebookId != null) {
					userEntry.Add("fbId", mFacebookId);
				}

				LeaderboardEntryComparer comparer = new LeaderboardEntryComparer(fieldToSortOn, sortOrder);
				itemArray.Sort(comparer); 
				
				// Calculate the ranks of each of the facebook friends
				int usersRank = 0;
				int rank = 0;
				for (rank = 0; rank < itemArray.Count; rank += 1) 
				{
					int userRank = rank + 1;
					Dictionary<string, object> item = itemArray[rank];
					// Ranks are list positions after sorting, so tied values still get distinct
					// consecutive ranks. For example, scores 90, 90, 70 give ranks 1, 2, 3. Add
					// throws if the same dictionaries pass through here twice, which is why both
					// callers build the friends and profile entries from JSON on every call.
					item.Add("migsLeaderboardRank", userRank);
					
					if (item == userEntry) 
					{
						usersRank = userRank;
					} 
					else 
					{
						item.Add("migsLeaderboardIsUser", 0);
					}
				}
				
				// Calculate the Start and End that the client will see when viewing the leaderboard
				int leaderboardStart = 0;	
				int leaderboardEnd = itemArray.Count;
				// When every entry fits within numEntriesToReturn, the whole sorted list is
				// returned starting from rank 1.
				if (leaderboardEnd > numEntriesToReturn) 
				{
					// Clamp 
					leaderboardEnd = numEntriesToReturn;
					
					int leaderboardEndAfterUser = usersRank + numEntriesAfterUser;
					if (leaderboardEndAfterUser > itemArray.Count) 
					{
						leaderboardEndAfterUser = itemArray.Count;
					}
                	leaderboardStart = leaderboardEndAfterUser - numEntriesToReturn;
                	if (leaderboardStart < 0) 
					{
                    	leaderboardStart = 0;
					}
				}
				
				// Build the leaderboard
				List<Dictionary<string, object>> leaderboardArray = new List<Dictionary<string, object>>();
				
				// Each entry consists of facebook profile, plus leaderboard-specific keys
				int index = leaderboardStart;
				for (rank = 0; rank < leaderboardEnd; rank += 1) 
				{
					leaderboardArray.Add(itemArray[index]);
					index += 1;
				}
				
				
				// Put it all together to make the JSON return value
				Dictionary<string, object> leaderboardObject = new Dictionary<string, object>();
				leaderboardObject.Add("leaderboard", leaderboardArray);
				
				leaderboardStr = MIGSMiniJsonExtensions.toMIGSJson(leaderboardObject);
			} 
			else 
			{
				MIGSUtils.errorLog("_getLeaderboard error: friendsArray is nil");
			}
			
			return leaderboardStr;
		}		
		
		/// <summary>
		/// Updates a JSON object. Copies over the second parameter into the first parameter.
		/// </summary>
		/// <returns>Resulting JSON package</returns>
		/// <param name="jsonString">String to be updated</param>
		/// <param name="newDataStr">JSON string which contains data which must be updated</param>
		private string _updateJSONWithJSON(string jsonString, string newDataStr) {
			string mergedJSONString = null;
			
			// Start with the first string. Every key of the second string
			// overwrites (or is added to) the first one.
			
			if (jsonString != null) 
			{
				
				Dictionary<string, object> jsonDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
				
				if (jsonDictionary != null) 
				{
					// Check for valid JSON string
					Dictionary<string, object> newDataDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(newDataStr);

					foreach( KeyValuePair<string, object> pair in newDataDictionary )
					{
						if (jsonDictionary.ContainsKey(pair.Key)){
							jsonDictionary[pair.Key] = pair.Value;
						} else {
							jsonDictionary.Add(pair.Key, pair.Value);
						}
					}
					mergedJSONString = MIGSMiniJsonExtensions.toMIGSJson(jsonDictionary);
				} 
			} else {
				// With no existing JSON, the new data is returned without being parsed.
				mergedJSONString = newDataStr;
			}
			
			return mergedJSONString;
		}
		
		private string _getFieldsFromJSONString(string jsonString, string[] fieldNames) {
			string returnJSONString = null;

			Dictionary<string, object> dictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
			
			Dictionary<string, object> profileObject = dictionary;
			// A null or empty fieldNames returns the whole object re-serialized. Requested keys
			// that are absent or hold null are left out: fields {"pl","xp"} on {"pl":3,"xp":null}
			// give {"pl":3}.
			if (fieldNames != null && fieldNames.Length > 0 && dictionary != null) {
				profileObject = new Dictionary<string, object>();
				foreach (string fieldName in fieldNames){
					if (dictionary.ContainsKey(fieldName))
					{
						object value = dictionary[fieldName];
						if (value != null)
						{
							profileObject.Add(fieldName, value);
						}
					}
				}
			}

			returnJSONString = MIGSMiniJsonExtensions.toMIGSJson(profileObject);
			return returnJSONString;
		}

		/// <summary>
		/// Reads the string from file.
		/// </summary>
		/// <returns>string contents from file</returns>
		/// <param name="filePath">File path.</param>
		private string _readStringFromFile(string filePath) 
		{
			string str = null;
			try 
			{
				// Every failure (missing file, missing folder, IO error) returns null, which
				// callers treat as "no cache yet".
				using (StreamReader sr = File.OpenText(mMIGSDirectory + "/" + filePath))   
		        {
					str = sr.ReadToEnd();
		        }
			} catch (Exception exception) { if(exception != null){} }
			return str;	
		}
		
		/// <summary>
		/// Converts string to a file.
		/// </summary>
		/// <returns><c>true</c>, if string to file was written, <c>false</c> otherwise.</returns>
		/// <param name="filePath">File path.</param>
		/// <param name="text">Text.</param>
		private bool _writeStringToFile(string filePath, string text) {
			bool success = true;

			// Replaces the whole file. IO failures surface as exceptions from File.CreateText.
			using (StreamWriter sw = File.CreateText(mMIGSDirectory + "/" + filePath)){
				// Add some text to the file.
				sw.Write(text);
			}
			return success;
		}		
		
		/// <summary>
		/// Gets a unique device identifier for this device, a hash of the unique device id + '_migs'.
		/// </summary>
		/// <returns>Unique device identifier for this device.</returns>

		private string _getDeviceId() {
			string deviceId = null;

			string uid = SystemInfo.deviceUniqueIdentifier;;
			if (uid != null){ 
				MIGSUtils.debugLog ("_getDeviceId: uid='" + uid + "'");
				
				// Account for known bad ids
				if (uid.CompareTo(kBadIDFV) == 0 || uid.CompareTo(kBadSerialNumber) == 0 || uid.CompareTo(kBadMACAddress) == 0 ){
					MIGSUtils.debugLog("_getDeviceId: bad uid...use another one instead");
					// Any of the known placeholder identifiers is replaced by a new random UUID,
					// which differs on every call. The resulting account persists across launches
					// only through the DMOId stored in data.json.
					uid = MIGSUtils.getUUID();
				}
				
				if (uid != null) {
					// A uid of "abc" is sent as the MD5 string of "abc_migs" rather than as the
					// raw identifier.
					uid = uid + "_migs";					
					deviceId = MIGSUtils.getMD5String(uid);
				}
			}
			else 
			{
				MIGSUtils.errorLog ("_getDeviceId error: couldn't get uid");
			}			
			return deviceId;
		}
		
		/// <summary>
		/// Sends a request to have the MIGS server find or create a user's DMOId
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendFindOrCreateDMOIdRequest(MIGSServerConnection connection) {
			MIGSUtils.debugLog("_sendFindOrCreateDMOIdRequest");

			Dictionary<string, object> parameterObject = new Dictionary<string, object>();
			parameterObject.Add("deviceId", mDeviceId);
			
			string partialUrl = mServerUrl + "user/find-or-create-dmoid";
			
			connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseFindOrCreateDMOIdResponse);
			connection.setUrl(partialUrl);
			connection.setParameters(parameterObject);
			
			connection.start();
		}
		
		/// <summary>
		/// Sends a request to get the user's profile from the MIGS server
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendGetProfileRequest(MIGSServerConnection connection) {
			MIGSUtils.debugLog("_sendGetProfileRequest");
		
			if (mCyteraMobileId != null) 
			{
				string partialUrl = mServerUrl + "user/get-profile";
				// A null code, meaning no ETag stored yet in this run, sends the request without
				// one.
				string trafficReducerCode = MIGSUtils.getStringFromDictionary(mTrafficReducerCodes, "user/get-profile");
				
				Dictionary<string, object> parameterObject = new Dictionary<string, object>();
				parameterObject.Add("DMOId", mCyteraMobileId);
				
				// Send the request
				connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseGetProfileResponse);
				connection.setUrl(partialUrl);
				connection.setTrafficReducerCode(trafficReducerCode);
				connection.setParameters(parameterObject);
				
				connection.start();
			} 
			else 
			{
				MIGSUtils.errorLog("_sendGetProfileRequest error: No Cytera Mobile ID");
			}
		}
		
		/// <summary>
		/// Sends a request to get the user's profile from the MIGS server using an external ID
		/// </summary>
		/// <remarks>
		/// This request is usually sent when logging into a new Facebook account.
		/// </remarks>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendGetProfileWithExternalIdRequest(MIGSServerConnection connection) {
			string externalIdType = null;
			string externalId = null;
			
			Dictionary<string, object> attachedData = connection.getAttachedData();
			if (attachedData != null) 
			{
				externalIdType = MIGSUtils.getStringFromDictionary(attachedData, "externalIdType");
				externalId = MIGSUtils.getStringFromDictionary(attachedData, "externalId");
				
				string partialUrl = mServerUrl + "user/get-profile-with-external-id";
				
				// Only the type and the ID are sent. extraData stays on the attached data for the
				// response handler.
				Dictionary<string, object> parameterObject = new Dictionary<string, object>();
				parameterObject.Add("external_id_type", externalIdType);
				parameterObject.Add("external_id", externalId);
				
				connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseGetProfileWithExternalIdResponse);
				connection.setUrl(partialUrl);
				connection.setParameters(parameterObject);
				
				connection.start();
			} 
			else 
			{
				MIGSUtils.errorLog("_sendGetProfileWithExternalIdRequest error: no attached data");
			}
		}
		
		/// <summary>
		/// Sends a request to update a user's profile on the MIGS server
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendUpdateProfileRequest(MIGSServerConnection connection) {
			// Read the profile that's on the device
			string profileJSONString = _readStringFromFile("profile.json");
			// Uploads whatever profile.json holds at the moment of the call, under "gameFields". A
			// missing or unparseable file sends nothing and logs nothing.
			if (profileJSONString != null) 
			{
				
				if (mCyteraMobileId != null) 
				{
					string partialUrl = mServerUrl + "user/update-profile";
					
					// Check for valid JSON profile
					Dictionary<string, object> profileDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(profileJSONString);
					if (profileDictionary != null) 
					{
						Dictionary<string, object> parameterObject = new Dictionary<string, object>();
						parameterObject.Add("DMOId", mCyteraMobileId);
						parameterObject.Add("gameFields", profileDictionary);

						connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseUpdateProfileResponse);
						connection.setUrl(partialUrl);
						connection.setParameters(parameterObject);
						
						connection.start();
					}
				} 
				else 
				{
					MIGSUtils.errorLog("_sendUpdateProfileRequest error: No Cytera Mobile ID");
				}
			} 
		}
		
		/// <summary>
		/// Sends a request to get the user's Facebook friends from the MIGS server
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendGetFriendsRequest(MIGSServerConnection connection) {
			if (mCyteraMobileId != null) 
			{
				Dictionary<string, object> attachedData = connection.getAttachedData();
				string fieldNamesStr = MIGSUtils.getStringFromDictionary(attachedData, "leaderboardFieldsToReturn");
				string fieldToSortOn = MIGSUtils.getStringFromDictionary(attachedData, "leaderboardFieldToSortOn");
				SortOrder sortOrder = _getSortOrderFromDictionary(attachedData, "leaderboardSortOrder");

				string partialUrl = mServerUrl + "user/get-friends";
				
				// There needs to be a 'traffic reducer code' for every request that could be made. Some
				// of these requests rarely happen, and so they'd also need a 'traffic reducer code' just
				// in case. This is the way that the developer asks for a differnt list that requires a
				// code of it's own.
				string parametersHash = _getFriendsParametersHash(fieldNamesStr, fieldToSortOn);
				string key = "user/get-friends_" + parametersHash;
				string trafficReducerCode = MIGSUtils.getStringFromDictionary(mTrafficReducerCodes, key);
				
				// Setup parameters to send to the Node server
				string sortOrderStr = "asc";
				// Any value other than Descending is sent as "asc".
				if (sortOrder == SortOrder.Descending) 
				{
					sortOrderStr = "desc";
				} 

				Dictionary<string, object> parameterObject = new Dictionary<string, object>();
				parameterObject.Add("DMOId", mCyteraMobileId);
				parameterObject.Add("friendFields", fieldNamesStr);
				parameterObject.Add("sortBy", fieldToSortOn);
				parameterObject.Add("sortDirection", sortOrderStr);
				
				// Send the request
				connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseGetFriendsResponse);
				connection.setUrl(partialUrl);
				connection.setTrafficReducerCode(trafficReducerCode);
				connection.setParameters(parameterObject);
				
				connection.start();
			} 
			else 
			{
				MIGSUtils.errorLog("_sendGetFriendsRequest error: No Cytera Mobile ID");
			}
		}

		/// <summary>
		/// Sends a request to get the store items from the MIGS server
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendGetStoreRequest(MIGSServerConnection connection) {
			
			string discoId = mCyteraMobileId;
			if (discoId == null)
			{
				MIGSUtils.debugLog("_sendGetStoreRequest: No Cytera Mobile ID (using guest ID instead)");
				// The store is fetched even without an account, using the placeholder DMOId
				// "no_dmoid". Gifts, rewards and purchases need a real DMOId.
				discoId = "no_dmoid";
			}

			string partialUrl = mServerUrl + "store";
			string trafficReducerCode = MIGSUtils.getStringFromDictionary(mTrafficReducerCodes, "store");
			
			Dictionary<string, object> parameterObject = new Dictionary<string, object>();
			parameterObject.Add("DMOId", discoId);
			parameterObject.Add("lang", mLanguageCode);
			parameterObject.Add("applyIncentives", true);
			
			connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseGetStoreResponse);
			connection.setUrl(partialUrl);
			connection.setTrafficReducerCode(trafficReducerCode);
			connection.setParameters(parameterObject);
			
			connection.start();
		}
		
		/// <summary>
		/// Sends a request to get the news from the MIGS server
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendGetNewsRequest(MIGSServerConnection connection) {
			
			string partialUrl = mServerUrl + "game/get-news";
			string trafficReducerCode = MIGSUtils.getStringFromDictionary(mTrafficReducerCodes, "game/get-news");
			
			Dictionary<string, object> parameterObject = new Dictionary<string, object>();
			parameterObject.Add("lang", mLanguageCode);
			
			connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseGetNewsResponse);
			connection.setUrl(partialUrl);
			connection.setTrafficReducerCode(trafficReducerCode);
			connection.setParameters(parameterObject);
			
			connection.start();
		}
		
		/// <summary>
		/// Sends a request to get the user's gifts from the MIGS server
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendGetGiftsRequest(MIGSServerConnection connection) {
			
			if (mCyteraMobileId != null) 
			{
				string partialUrl = mServerUrl + "gift/get-gifts";
				string trafficReducerCode = MIGSUtils.getStringFromDictionary(mTrafficReducerCodes, "gift/get-gifts");
				
				Dictionary<string, object> parameterObject = new Dictionary<string, object>();
				parameterObject.Add("lang", mLanguageCode);
				parameterObject.Add("DMOId", mCyteraMobileId);
				
				connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseGetGiftsResponse);
				connection.setUrl(partialUrl);
				connection.setTrafficReducerCode(trafficReducerCode);
				connection.setParameters(parameterObject);
				
				connection.start();
			} 
			else 
			{
				MIGSUtils.errorLog("_sendGetGiftsRequest error: No Cytera Mobile ID");
			}
		}
		
		/// <summary>
		/// Sends a request to consume a gift on the MIGS server
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendConsumeGiftRequest(MIGSServerConnection connection) {	
			// Without a DMOId nothing is sent and onConsumeGift is never called.
			if (mCyteraMobileId != null) 
			{
				Dictionary<string, object> attachedData = connection.getAttachedData();
				if (attachedData != null) 
				{
					int giftId = MIGSUtils.getIntFromDictionary(attachedData, "giftId");
					
					Dictionary<string, object> parameterObject = new Dictionary<string, object>();
					parameterObject.Add("giftId", giftId);
					parameterObject.Add("DMOId", mCyteraMobileId);
					
					string partialUrl = mServerUrl + "gift/consume-gift";
					
					connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseConsumeGiftResponse);
					connection.setUrl(partialUrl);
					connection.setParameters(parameterObject);
					
					connection.start();
				}
			} 
			else 
			{
				MIGSUtils.errorLog("_sendConsumeGiftRequest error: No Cytera Mobile ID");
			}
		}

		/// <summary>
		/// Sends a request to update the user's Facebook friends from the MIGS server
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendUpdateFriendsRequest(MIGSServerConnection connection) {
			if (mCyteraMobileId != null) 
			{
				Dictionary<string, object> attachedData = connection.getAttachedData();
				if (attachedData != null) 
				{
					string fbAuth = MIGSUtils.getStringFromDictionary(attachedData, "fbAuth");
					
					Dictionary<string, object> parameterObject = new Dictionary<string, object>();
					parameterObject.Add("DMOId", mCyteraMobileId);
					parameterObject.Add("fbAuth", fbAuth);
					
					string partialUrl = mServerUrl + "user/update-friends";
					
					connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseUpdateFriendsResponse);
					connection.setUrl(partialUrl);
					connection.setParameters(parameterObject);
					
					connection.start();
				}
			} 
			else 
			{
				MIGSUtils.errorLog("_sendUpdateFriendsRequest error: No Cytera Mobile ID");
			}
		}

		/// <summary>
		/// Sends a request to store an external ID on the MIGS server
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendAssignExternalIdRequest(MIGSServerConnection connection) {
			if (mCyteraMobileId != null) 
			{
				Dictionary<string, object> attachedData = connection.getAttachedData();
				
				string externalIdType = MIGSUtils.getStringFromDictionary(attachedData, "externalIdType");
				string externalId = MIGSUtils.getStringFromDictionary(attachedData, "externalId");
				
				string partialUrl = mServerUrl + "user/assign-external-id";
				
				Dictionary<string, object> parameterObject = new Dictionary<string, object>();
				parameterObject.Add("DMOId", mCyteraMobileId);
				parameterObject.Add("external_id_type", externalIdType);
				parameterObject.Add("external_id", externalId);
				
				connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseAssignExternalIdResponse);
				connection.setUrl(partialUrl);
				connection.setParameters(parameterObject);
				
				connection.start();
			} 
			else 
			{
				MIGSUtils.errorLog("_sendAssignExternalIdRequest error: No Cytera Mobile ID");
			}
		}

		/// <summary>
		/// Sends a request to the server to get the user's rewards balance
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendGetRewardRequest(MIGSServerConnection connection) {
			// Without a DMOId nothing is sent and onGetRewardsBalance is never called.
			if (mCyteraMobileId != null) 
			{
				string partialUrl = mServerUrl + "offer-reward/get-reward";
				
				Dictionary<string, object> parameterObject = new Dictionary<string, object>();
				parameterObject.Add("DMOId", mCyteraMobileId);
				
				connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseGetRewardResponse);
				connection.setUrl(partialUrl);
				connection.setParameters(parameterObject);
				
				connection.start();
			} 
			else 
			{
				MIGSUtils.errorLog("_sendGetRewardRequest error: No Cytera Mobile ID");
			}
		}

		/// <summary>
		/// Sends a request to consume rewards on the MIGS server
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendConsumeRewardRequest(MIGSServerConnection connection) {
			// Without a DMOId nothing is sent and onConsumeRewards is never called.
			if (mCyteraMobileId != null) 
			{
				Dictionary<string, object> attachedData = connection.getAttachedData();
				int amount = MIGSUtils.getIntFromDictionary(attachedData, "amount");
				
				string partialUrl = mServerUrl + "offer-reward/consume-reward";
				
				Dictionary<string, object> parameterObject = new Dictionary<string, object>();
				parameterObject.Add("DMOId", mCyteraMobileId);
				parameterObject.Add("currency", amount);
				
				connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseConsumeRewardResponse);
				connection.setUrl(partialUrl);
				connection.setParameters(parameterObject);
				
				connection.start();
			} 
			else 
			{
				MIGSUtils.errorLog("_sendConsumeRewardRequest error: No Cytera Mobile ID");
			}
		}

		/// <summary>
		/// Sends a request to get MIGS configuration
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendGetMiscConfigurationRequest(MIGSServerConnection connection) {
			string partialUrl = mServerUrl + "game/get-misc-configuration";
			
			Dictionary<string, object> parameterObject = new Dictionary<string, object>();
			
			connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseGetMiscConfigurationResponse);
			connection.setUrl(partialUrl);
			connection.setParameters(parameterObject);
			
			connection.start();
		}
		
		/// <summary>
		/// Sends a request to record an in-app purchase
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendRecordPurchaseRequest(MIGSServerConnection connection) { 
			if (mCyteraMobileId != null) 
			{
				Dictionary<string, object> attachedData = connection.getAttachedData();
				string internalId = MIGSUtils.getStringFromDictionary(attachedData, "internalId");
				string timestamp = MIGSUtils.getStringFromDictionary(attachedData, "timestamp");
				double price = MIGSUtils.getDoubleFromDictionary(attachedData, "total");
				string transactionId = MIGSUtils.getStringFromDictionary(attachedData, "transactionId");
				
				string partialUrl = mServerUrl + "user/record-purchase";
				
				Dictionary<string, object> parameterObject = new Dictionary<string, object>();
				parameterObject.Add("DMOId", mCyteraMobileId);
				parameterObject.Add("internalId", internalId);
				parameterObject.Add("timestamp", timestamp);
				parameterObject.Add("total", price);
				parameterObject.Add("transactionId", transactionId);
				
				connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseRecordPurchaseResponse);
				connection.setUrl(partialUrl);
				connection.setParameters(parameterObject);
				
				connection.start();
			} 
			else 
			{
				MIGSUtils.errorLog("_sendRecordPurchaseRequest error: No Cytera Mobile ID");
			}
		}

		/// <summary>
		/// Sends a request to revoke an in-app purchase
		/// </summary>
		/// <param name="connection">The connection object to use for this request</param>
		private void _sendRevokePurchaseRequest(MIGSServerConnection connection) {
			if (mCyteraMobileId != null) 
			{
				Dictionary<string, object> attachedData = connection.getAttachedData();
				string transactionId = MIGSUtils.getStringFromDictionary(attachedData, "transactionId");

				string partialUrl = mServerUrl + "user/revoke-purchase";
				
				Dictionary<string, object> parameterObject = new Dictionary<string, object>();
				parameterObject.Add("DMOId", mCyteraMobileId);
				parameterObject.Add("transactionId", transactionId);
				
				connection.onCompleted += new MIGSServerConnection.onCompletedHandler(_parseRevokePurchaseResponse);
				connection.setUrl(partialUrl);
				connection.setParameters(parameterObject);
				
				connection.start();
			} else {
				MIGSUtils.errorLog("_sendRevokePurchaseRequest error: No Cytera Mobile ID");
			}
		}
		
		//////////////////////////////
		// Parse Response Methods
		//////////////////////////////
		
		/// <summary>
		/// Parses the get misc configuration request.
		/// </summary>
		/// <param name="connection">Connection.</param>
		/// <param name="responseJSONObject">Response JSON object.</param>

		private void _parseGetMiscConfigurationResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetMiscConfigurationResponse");
			
			int errorCode = kErrorCodeNoError;
			string supportEmailAddress = null;
			
			Dictionary<string, object> attachedData = connection.getAttachedData();
			
			string subject = MIGSUtils.getStringFromDictionary(attachedData, "subject");
			string bodyText = MIGSUtils.getStringFromDictionary(attachedData, "bodyText");
			
			if (responseJSONObject == null) 
			{
				MIGSUtils.errorLog("_parseGetMiscConfigurationResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			
			if (errorCode == kErrorCodeNoError && !_requestSucceeded(responseJSONObject)) 
			{
				MIGSUtils.errorLog("_parseGetMiscConfigurationResponse error: didn't get a positive response");
				errorCode = kErrorCodeInternalError;
			}
			
			if (errorCode == kErrorCodeNoError) 
			{
				supportEmailAddress = MIGSUtils.getStringFromDictionary(responseJSONObject, "supportEmailAddress");
				if (supportEmailAddress == null) 
				{
					MIGSUtils.errorLog("_parseGetMiscConfigurationResponse error: couldn't get 'supportEmailAddress'");
					errorCode = kErrorCodeInternalError;
				}
			}
			
			if (errorCode == kErrorCodeNoError) 
			{
				string messageBody = string.Empty;	
				
				// Insert the start of the email body before the default
				if (bodyText != null) {
					messageBody = bodyText + "\n";
				}
				// Android hands the email to a Java activity obtained through its static
				// getInstance, passing the DMOId first when known. Other platforms build a mailto
				// URL whose body carries the DMOId, game version, device model and OS.
				if(Application.platform == RuntimePlatform.Android)
				{
					messageBody += "Please describe the issue you were experiencing below:<br/><br/><br/>-----Do Not Delete Below This Line-----";
					using(AndroidJavaClass jc = new AndroidJavaClass("com.cytera.matchstacker.MatchStackerActivity"))
					{
						if(jc != null)
						{
							AndroidJavaObject jo = jc.CallStatic<AndroidJavaObject>("getInstance");
							if(jo != null)
							{
								if(mCyteraMobileId != null)
								{
									Debug.LogError("email DMOID = " + mCyteraMobileId);
									jo.Call("onSetCyteraMobileId", mCyteraMobileId); 
								}
								jo.Call("sendCustomerSupportEmail", subject, messageBody);
							}
							else
							{
								Debug.LogError("getInstance JAVA Object MISSING");
							}	
						}
						else
						{
							Debug.LogError("com.cytera.matchstacker.MatchStackerActivity  CLASS MISSING");	
						}					
					}
				}
				else
				{
					if (mCyteraMobileId != null) {
						messageBody = messageBody + mCyteraMobileId + "\n";
					}			
					
					messageBody = messageBody + "Game Version: " + mAppVersion + "\n";
					
					messageBody = messageBody + "Device: " + SystemInfo.deviceModel + "\n";
					
					messageBody = messageBody + "OS: " + SystemInfo.operatingSystem;

					//Opening the URL will bring up a popup asking which program should open said link, if any.
					try {
						Application.OpenURL ("mailto:" + supportEmailAddress + "?subject=" + subject + "&body=" + messageBody);
					} catch (Exception e) {
						Debug.LogError("Mail error :: " + e.Message);
                    
					}
				}
			}
		}
		
		/// <summary>
		/// Parse the response of the Find or Create YMDID request.
		/// </summary>
		private void _parseFindOrCreateDMOIdResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseFindOrCreateDMOIdResponse");
			
			int errorCode = kErrorCodeNoError;
			
			Dictionary<string, object> accountObject = null;
			string cyteraMobileId = null;
			
			if (responseJSONObject == null) {
				MIGSUtils.errorLog("_parseFindOrCreateDMOIdResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			
			if (errorCode == kErrorCodeNoError && !_requestSucceeded(responseJSONObject)) {
				MIGSUtils.errorLog("_parseFindOrCreateDMOIdResponse error: didn't get a positive response");
				errorCode = kErrorCodeInternalError;
			}
			
			if (errorCode == kErrorCodeNoError) {
				accountObject = MIGSUtils.getDictionaryFromDictionary(responseJSONObject, "account");
				if (accountObject == null) {
					
					MIGSUtils.errorLog("_parseFindOrCreateDMOIdResponse error: no \"account\" object");
					errorCode = kErrorCodeInternalError;
				}	
			}
			
			if (errorCode == kErrorCodeNoError) {	
				try { 
					// The DMOId is the account object's "_id" field.
					cyteraMobileId = MIGSUtils.getStringFromDictionary(accountObject, "_id");
					if (cyteraMobileId == null) {
						MIGSUtils.errorLog("_parseFindOrCreateDMOIdResponse error: no \"_id\" object");
						errorCode = kErrorCodeInternalError;
					}
				} catch (Exception exception) { 
					MIGSUtils.errorLog("_parseFindOrCreateDMOIdResponse error: couldn't parse the \"_id\" object"); 
					if(exception != null){}
					errorCode = kErrorCodeInternalError;
				}
			}			
			
			string profileJSON = null;
			if (errorCode == kErrorCodeNoError) 
			{
				// The DMOId is saved to data.json before the profile work, so a failure below
				// still leaves this device bound to the account.
				bool writeToLocalCache = true;
				
				// Set the new YMDId and have it written to the local cache.
				// Then merge the new account with the local factory profile (if any)
				// and write that out to the profile.json file (if successful).
				_setCyteraMobileId(cyteraMobileId, writeToLocalCache);
				
				profileJSON = _readStringFromFile("profile.json");
				if (profileJSON == null) {
					MIGSUtils.errorLog("_parseFindOrCreateDMOIdResponse error: couldn't load profile.json");
					errorCode = kErrorCodeInternalError;	
				}
			}
			
			if (errorCode == kErrorCodeNoError) 
			{
				// With no game_<gameId> object the server side is "{}", which has no
				// lastResetDate. A local profile that has one then wins outright; otherwise the
				// delegate decides.
				string newProfileJSON = "{}";
				Dictionary<string, object> gameObject = _getGameObjectFromJSON(responseJSONObject);
				if (gameObject != null) 
				{
					newProfileJSON = MIGSMiniJsonExtensions.toMIGSJson(gameObject);
				}
				
				string selectedProfile = _selectProfile(profileJSON, newProfileJSON);
				if (!_writeStringToFile("profile.json", selectedProfile)) 
				{
					MIGSUtils.errorLog("_parseFindOrCreateDMOIdResponse error: couldn't write profile.json");
					errorCode = kErrorCodeInternalError;	
				}
				else 
				{
					// Now merge the selected (e.g. new) profile with the factory profile
					// and write the result profile.json
					_loadAndMergeFactoryProfileFieldsIntoProfile();
				}
			}
		}

		/// <summary>
		/// Parse the response of the assign external ID request
		/// </summary>
		private void _parseAssignExternalIdResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			Dictionary<string, object> attachedData = connection.getAttachedData();
			if (attachedData != null) 
			{
				// The auth token carried from _setFacebookId becomes fbAuth for update-friends.
				// The assign response itself is not inspected.
				string extraData = MIGSUtils.getStringFromDictionary(attachedData, "extraData");
				
				// Send the update friends request
				MIGSServerConnection newConnection = _createMIGSServerConnection();
				
				attachedData = new Dictionary<string, object>();
				attachedData.Add("fbAuth", extraData);
				newConnection.setAttachedData( attachedData );
				
				_sendUpdateFriendsRequest(newConnection);
			}
		}
		
		
		
		// Parse the response of the Get Profile request, which tells us either we
		// don't have a profile on the MIGS server yet, or we do (in which case, we
		// need a good way to compare it with the game's local JSON profile).
		private void _parseGetProfileResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetProfileResponse");
			
			int errorCode = kErrorCodeNoError;
			
			// Local profile data
			string localValueStr = null;
			Dictionary<string, object> localValueObject = null;
			
			// Server profile data
			Dictionary<string, object> accountObject = null;
			Dictionary<string, object> serverValueObject = null;
			
			// After merging, whichever profile is selected will be stored in here
			string workingStr = null;
			
			string gameIdStr = "game_" + mGameId;
			
			DeepEquals.CompareObjects compareObjects = new DeepEquals.CompareObjects();
			
			if (responseJSONObject == null) {
				MIGSUtils.errorLog("_parseGetProfileResponse error: no responseJSONObject");
				errorCode = kErrorCodeConnectionError;
			}
			
			if (errorCode == kErrorCodeNoError && !_requestSucceeded(responseJSONObject)) {
				MIGSUtils.errorLog("_parseGetProfileResponse error: request failed");
				errorCode = kErrorCodeInternalError;
			}
			
			if (errorCode == kErrorCodeNoError) {
				accountObject = MIGSUtils.getDictionaryFromDictionary(responseJSONObject, "account");
				if (accountObject == null) {
					MIGSUtils.errorLog("_parseGetProfileResponse error: couldn't find 'account' object");
					errorCode = kErrorCodeInternalError;
				}
			}
			
			if (errorCode == kErrorCodeNoError) {
				localValueStr = _readStringFromFile("profile.json");
				if (localValueStr != null) {
					localValueObject = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(localValueStr);
					if (localValueObject == null) {
						MIGSUtils.errorLog("_parseGetProfileResponse error: couldn't parse local profile");
						errorCode = kErrorCodeInvalidJSON;
					}
				} else {
					MIGSUtils.errorLog("_parseGetProfileResponse error: couldn't load profile.json");
					errorCode = kErrorCodeNoCachedData;			
				}
			}
			
			// Keep the local copy or update to the server version if different
			if (errorCode == kErrorCodeNoError) {
				try { serverValueObject = (Dictionary<string, object>)accountObject[gameIdStr]; } catch (Exception exception) { if(exception != null){} }
				if (serverValueObject != null) 
				{
					// Deep-equal profiles need neither a merge nor an upload.
					if (compareObjects.Compare(localValueObject, serverValueObject)) 
					{
						MIGSUtils.debugLog("The local profile and the server profile are synchronized");
						workingStr = localValueStr;					
					} 
					else 
					{
						MIGSUtils.debugLog("The local profile and the server profile have diverged");
						
						string serverValueStr = MIGSMiniJsonExtensions.toMIGSJson(serverValueObject);
						workingStr = _selectProfile(localValueStr, serverValueStr);
					}
				} 
				else 
				{
					MIGSUtils.debugLog("No game-specific server data, so use local data");
					workingStr = localValueStr;
				}
				
				// The working string should now have the newly selected or merged profile. Write
				// it out to profile.json.
				if (workingStr != null) 
				{
					Dictionary<string, object> workingObject = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(workingStr);
					if (workingObject != null) 
					{
						
						// update-profile is sent whenever the chosen profile differs from the
						// server's game object.
						if (!compareObjects.Compare(workingObject, serverValueObject)) 
						{
							// Since we picked the local profile (or modified it), we need to
							// tell the MIGS server about it.
							MIGSServerConnection newConnection = _createMIGSServerConnection();
							_sendUpdateProfileRequest(newConnection);
						} 
						else 
						{
							MIGSUtils.debugLog("Using server data, so we don't need to call update-profile");
						}
						
						if (!_writeStringToFile("profile.json", workingStr)) 
						{
							MIGSUtils.errorLog("_parseGetProfileResponse error: couldn't write profile.json");
						} 
						else 
						{
							// The profile returned by the server should now be associated
							// with the profile returned by the factory profile. Merging
							// those two and write the result to profile.json.
							_loadAndMergeFactoryProfileFieldsIntoProfile();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Parse the result of the request to get profile with external ID
		/// </summary>
		private void _parseGetProfileWithExternalIdResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetProfileWithExternalIdResponse");
			int errorCode = kErrorCodeNoError;
			
			string responseJSONString = null;
			bool sendFriendUpdateRequest = false;
			
			Dictionary<string, object> attachedData = connection.getAttachedData();
			string externalId = MIGSUtils.getStringFromDictionary(attachedData, "externalId");
			string extraData = MIGSUtils.getStringFromDictionary(attachedData, "extraData");
			
			if (responseJSONObject == null) {
				MIGSUtils.errorLog("_parseGetProfileWithExternalIdResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			
			int responseCode = 0;
			if (errorCode == kErrorCodeNoError) {
				responseCode = _getResponseCode(responseJSONObject);
			}
			
			// Branches on the body's responseCode, not on querySuccess. A null response leaves
			// responseCode at 0 and falls through to the last branch.
			if (responseCode == kResponseCodeOK) {
				string newProfileJSON = "{}";
				
				Dictionary<string, object> gameObject = _getGameObjectFromJSON(responseJSONObject);
				if (gameObject != null) {
					newProfileJSON = MIGSMiniJsonExtensions.toMIGSJson(gameObject);
				}
				
				string storeJSONString = null;
				Dictionary<string, object> accountObject = MIGSUtils.getDictionaryFromDictionary(responseJSONObject, "account");
				if (accountObject != null) 
				{
					string discoId = MIGSUtils.getStringFromDictionary(accountObject, "_id");
					// Same DMOId: the local and server profiles are reconciled through
					// _selectProfile. A different DMOId means this external ID belongs to another
					// account. That account's profile then replaces the local one outright, and
					// its DMOId is saved to data.json.
					if (discoId != null) 
					{
						// The Cytera Mobile ID from the server and the one stored locally 
						// match, so we have to figure which profile is the most current, 
						// the one stored locally or the one the server returned so we 
						// keep the latest and greatest profile.
						
						// The Cytera Mobile ID is the same...
						if (discoId.CompareTo(mCyteraMobileId) == 0) {
							storeJSONString = _readStringFromFile("profile.json");
							if (storeJSONString != null) 
							{
								responseJSONString = _selectProfile(storeJSONString, newProfileJSON);
							} 
							else 
							{
								MIGSUtils.errorLog("_parseGetProfileWithExternalIdResponse error: couldn't read from local cache");
							}
						} 
						else // Cytera Mobile ID is different
						{
							responseJSONString = newProfileJSON;
							bool writeToLocalCache = true;
							_setCyteraMobileId(discoId, writeToLocalCache);
						}
						
						if (!_writeStringToFile("profile.json", responseJSONString)) 
						{
							MIGSUtils.errorLog("_parseGetProfileWithExternalIdResponse error: couldn't write to local cache");
						} 
						else 
						{
							_loadAndMergeFactoryProfileFieldsIntoProfile();
						}
					}
				}
			} 
			else if (responseCode == kResponseCodeNotFound) 
			{
				MIGSUtils.debugLog("Did not get a profile for the external ID");
				
				string internalErrorString = null;
				
				// There is nothing known about this external ID.
				
				// Load profile.json
				string storeJSONString = _readStringFromFile("profile.json"); 
				Dictionary<string, object> cachedProfileOject = null;
				if (storeJSONString != null) {
					cachedProfileOject = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(storeJSONString);
				}
				
				if (cachedProfileOject != null) {
					
					// This is a 404 with a cached profile. If an external ID was already linked, a
					// new random account is created; fabricateDMOId resets profile.json to the
					// factory copy and deletes data.json. Otherwise the new ID is assigned to the
					// current DMOId, and the assign response chains update-friends.
					internalErrorString = mFacebookId;
					if (internalErrorString != null) {
						// A Facebook ID is already known, so make a new DMOID on the server
						fabricateDMOId("random");
					} else {
						// Register the new external ID
						sendFriendUpdateRequest = false;
						
						string fbAuth = extraData;
						_setFacebookId(externalId, fbAuth);
					}
				}
			} else {
				// Some other, unexpected error. Let's handle
				// it like a soft connection error.
				MIGSUtils.debugLog(MIGSClientVersion.kLogTag + " _parseGetProfileWithExternalIdResponse: Did not get a positive response code (" + responseCode + ")");
				errorCode = kErrorCodeConnectionError;
			}
			
			// mFacebookId is recorded for both the 200 and 404 outcomes. This is what makes a
			// later setFacebookId with the same ID send nothing.
			if (errorCode == kErrorCodeNoError) {
				
				// Save off the external ID
				mFacebookId = externalId;
				
				if (sendFriendUpdateRequest) {
					// Send a friend update request for the new external ID
					MIGSServerConnection newConnection = _createMIGSServerConnection();
					
					attachedData = new Dictionary<string, object>();
					attachedData.Add("fbAuth", extraData);
					newConnection.setAttachedData( attachedData );
					
					_sendUpdateFriendsRequest(newConnection);
				}
			}
			
			// Called for every outcome, with code 0 or 9.
			mDelegate.onSetFacebookId(errorCode);
		}

		/// <summary>
		/// Parse the result of the update profile request
		/// </summary>
		/// <param name="connection">Connection.</param>
		/// <param name="responseJSONObject">Response JSON object.</param>
		private void _parseUpdateProfileResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseUpdateProfileResponse");
			
			if (responseJSONObject != null) 
			{	 
				bool querySuccess = _requestSucceeded(responseJSONObject);
				// Failures are only logged; there is no delegate callback and no retry.
				if (!querySuccess) 
				{
					MIGSUtils.errorLog("_parseUpdateProfileResponse error");
				}
			} 
			else 
			{
				MIGSUtils.errorLog("_parseUpdateProfileResponse error: didn't get MIGS-style JSON response");
			}
		}
		
		/// <summary>
		/// Parse the result of the Get Friends request.
		/// </summary>
		private void _parseGetFriendsResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetFriendsResponse");
			
			// Whatever happens, onGetLeaderboard is called at the end. On failure the board is
			// "{}" with code 9 or 8.
			int errorCode = kErrorCodeNoError;

			// This is what gets returned, and this holds the basic JSON structure string to 
			// package the return value.
			string leaderboardStr = "{}";
						
			if (responseJSONObject == null) 
			{
				MIGSUtils.errorLog("_parseGetFriendsResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			
			if (errorCode == kErrorCodeNoError && !_requestSucceeded(responseJSONObject)) 
			{
				MIGSUtils.errorLog("_parseGetFriendsResponse error: didn't get a postive response");
				errorCode = kErrorCodeInternalError;
			}

			if (errorCode == kErrorCodeNoError) 
			{
				List<Dictionary<string, object>> friendsArray = null;

				// Get the leaderboard info that was squirreled away for the merge	
				Dictionary<string, object> attachedData = connection.getAttachedData();
				string fieldNamesStr = MIGSUtils.getStringFromDictionary(attachedData, "leaderboardFieldsToReturn");
				string fieldToSortOn = MIGSUtils.getStringFromDictionary(attachedData, "leaderboardFieldToSortOn");
				SortOrder sortOrder = _getSortOrderFromDictionary(attachedData, "leaderboardSortOrder");
				int numEntriesToReturn = MIGSUtils.getIntFromDictionary(attachedData, "leaderboardNumEntriesToReturn");
				int numEntriesAfterUser = MIGSUtils.getIntFromDictionary(attachedData, "leaderboardNumEntriesAfterUser");
				string profileStr = MIGSUtils.getStringFromDictionary(attachedData, "leaderboardUserProfile");
				
				// If there is an etag value, save it off
				string eTag = connection.getETagValue();
				if (eTag != null) 
				{
					string hashKey = _getFriendsParametersHash(fieldNamesStr, fieldToSortOn);
					string key = "user/get-friends_" + hashKey;
					
					// Stored under the same "user/get-friends_" + hash key that
					// _sendGetFriendsRequest reads, so the two hash computations must stay
					// identical.
					mTrafficReducerCodes[key] = eTag;
				}
				
				int responseCode = _getResponseCode(responseJSONObject);
				if (responseCode == kResponseCodeNotModified) 
				{
					// No new friends list data was returned (the server might
					// have returned the 'lite' op, which just tells us there's
					// a new friends list). So pull in the cached friends info
					MIGSUtils.debugLog("No new Friends data on the server, so load from 'friends_*.json'");
					
					string cacheFileName = _getFriendsCacheFilename(fieldNamesStr, fieldToSortOn);
					string jsonString = _readStringFromFile(cacheFileName);
					if (jsonString != null) {

						MIGSUtils.debugLog("cached friends JSON=" + jsonString);

						friendsArray = MIGSUtils.getListFromDictionary(MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString), "friends");
					}
					else {
						MIGSUtils.errorLog("_parseGetFriendsResponse error: couldn't find " + cacheFileName);
					}
				} 
				else 
				{
					// There's new friends list data on the server, so update our cache
					// and redraw the leaderboard
					MIGSUtils.debugLog("There is new Friends data on the server, so write to the cache");
					
					friendsArray = MIGSUtils.getListFromDictionary(responseJSONObject, "friends");
					
					Dictionary<string, object> friendsListObject = new Dictionary<string, object>();
					friendsListObject.Add("friends", friendsArray);
					
					string friendsListStr = MIGSMiniJsonExtensions.toMIGSJson(friendsListObject);
					
					string cacheFileName = _getFriendsCacheFilename(fieldNamesStr, fieldToSortOn);
					if (!_writeStringToFile(cacheFileName, friendsListStr)) 
					{
						MIGSUtils.errorLog("_parseGetFriendsResponse error: couldn't write to " + cacheFileName);
					}
				}
				
				// Build the leaderboard
				Dictionary<string, object> userEntry = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(profileStr);
				// leaderboardStr becomes null when no friends list could be loaded, while the
				// error code stays 0.
				leaderboardStr = _getLeaderboard(friendsArray, userEntry, fieldToSortOn, sortOrder, numEntriesToReturn, numEntriesAfterUser);
			}

			// Pass it up to the delegate
			mDelegate.onGetLeaderboard(leaderboardStr, errorCode);
		}
		
		/// <summary>
		/// Parse the result of the Get Store request.
		/// </summary>
		private void _parseGetStoreResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetStoreResponse");
			
			// Check for socket/HTTP error
			if (responseJSONObject != null) 
			{
				bool querySuccess = _requestSucceeded(responseJSONObject);
				if (querySuccess) 
				{
					// If there is an etag value, save it off
					string eTag = connection.getETagValue();
					if (eTag != null) 
					{
						// ETags are kept in memory, one per endpoint key. The next request sends
						// the stored one back, so an unchanged store comes back as a 304.
						mTrafficReducerCodes["store"] = eTag;
					}
					
					int responseCode = _getResponseCode(responseJSONObject);
					// A 304 means the sent ETag matched, so store.json is kept as it is.
					if (responseCode == kResponseCodeNotModified) 
					{
						// No new store data was returned. 
					} 
					else 
					{		
						// There are store items to write to the local cache
						List<Dictionary<string, object>> storeItems = MIGSUtils.getListFromDictionary(responseJSONObject, "storeItems");
						if (storeItems != null) 
						{
							
							Dictionary<string, object> storeItemsObject = new Dictionary<string, object>();
							storeItemsObject.Add("storeItems", storeItems);
							string storeItemsStr = MIGSMiniJsonExtensions.toMIGSJson(storeItemsObject);
							
							_writeStringToFile("store.json", storeItemsStr);
						}
					}
					
					_sendAppStoreGetProductsRequest();
				} 
				else 
				{
					MIGSUtils.errorLog("_parseGetStoreResponse error: didn't get a positive response");
				}
			} 
			else 
			{
				MIGSUtils.errorLog("_parseGetStoreResponse error: didn't get MIGS-style JSON response");
			}
		}
		
		/// <summary>
		/// Parse the result of the Get News request.
		/// </summary>
		private void _parseGetNewsResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetNewsResponse");
			
			// Check for socket/HTTP error
			if (responseJSONObject != null) 
			{
				bool querySuccess = _requestSucceeded(responseJSONObject);
				if (querySuccess) 
				{
					// If there is an etag value, save it off
					string eTag = connection.getETagValue();
					if (eTag != null) 
					{
						mTrafficReducerCodes["game/get-news"] = eTag;
					}
					
					int responseCode = _getResponseCode(responseJSONObject);
					if (responseCode != kResponseCodeNotModified) 
					{		
						// There are news items to write to the local cache
						List<Dictionary<string, object>> newsItems = MIGSUtils.getListFromDictionary(responseJSONObject, "news");
						
						Dictionary<string, object> newsItemsObject = new Dictionary<string, object>();
						newsItemsObject.Add("news", newsItems);
						string newsItemsStr = MIGSMiniJsonExtensions.toMIGSJson(newsItemsObject);
						
						_writeStringToFile("news.json", newsItemsStr);
					}
				} 
				else 
				{
					MIGSUtils.errorLog("_parseGetNewsResponse error: didn't get a positive response");
				}
			} 
			else 
			{
				MIGSUtils.errorLog("_parseGetNewsResponse error: didn't get MIGS-style JSON response");
			}
		}
		
		/// <summary>
		/// Parse the result of the Get Gifts request.
		/// </summary>
		private void _parseGetGiftsResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetGiftsResponse");
			
			// Check for socket/HTTP error
			if (responseJSONObject != null) 
			{
				bool querySuccess = _requestSucceeded(responseJSONObject);
				if (querySuccess) 
				{
					// If there is an etag value, save it off
					string eTag = connection.getETagValue();
					if (eTag != null) 
					{
						mTrafficReducerCodes["gift/get-gifts"] = eTag;
					}
					
					int responseCode = _getResponseCode(responseJSONObject);
					if (responseCode != kResponseCodeNotModified) 
					{		
						// There are gift items to write to the local cache
						List<Dictionary<string, object>> giftsItems = MIGSUtils.getListFromDictionary(responseJSONObject, "gifts");
						
						Dictionary<string, object> giftsItemsObject = new Dictionary<string, object>();
						giftsItemsObject.Add("gifts", giftsItems);
						string giftsItemsStr = MIGSMiniJsonExtensions.toMIGSJson(giftsItemsObject);
						
						_writeStringToFile("gifts.json", giftsItemsStr);
					}
				} 
				else 
				{
					MIGSUtils.errorLog("_parseGetGiftsResponse error: didn't get a positive response");
				}
			} 
			else 
			{
				MIGSUtils.errorLog("_parseGetGiftsResponse error: didn't get MIGS-style JSON response");
			}
		}
		
		/// <summary>
		/// Parse the result of the Consume Gift request.
		/// </summary>
		private void _parseConsumeGiftResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseConsumeGiftResponse");
			
			Dictionary<string, object> attachedData = connection.getAttachedData();
			// The gift ID is read back from the connection so onConsumeGift can report which gift
			// the result belongs to.
			int giftId = MIGSUtils.getIntFromDictionary(attachedData,"giftId"); 
			
			int errorCode = kErrorCodeNoError;
			
			// Check for socket/HTTP error
			if (responseJSONObject != null) 
			{
				bool querySuccess = _requestSucceeded(responseJSONObject);
				if (querySuccess) 
				{
					// There's nothing to do here - might reload the gifts
				} 
				else 
				{
					MIGSUtils.errorLog("_parseConsumeGiftsResponse error: didn't get a positive response");
					errorCode = kErrorCodeInternalError;
				}
			} 
			else 
			{
				MIGSUtils.errorLog("_parseConsumeGiftsResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			
			mDelegate.onConsumeGift(giftId, errorCode);
		}

		/// <summary>
		/// Parse the result of the Update Friends request.
		/// </summary>
		/// <param name="connection">Connection.</param>
		/// <param name="responseJSONObject">Response JSON object.</param>
		private void _parseUpdateFriendsResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseUpdateFriendsResponse");
		}
		
		/// <summary>
		/// Parses the get balance reward request
		/// </summary>
		/// <param name="connection">Connection.</param>
		/// <param name="responseJSONObject">Response JSON object.</param>
		private void _parseGetRewardResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetRewardResponse");
			
			int errorCode = kErrorCodeNoError;
			
			int currency = 0;
			
			// Check for socket/HTTP error
			if (responseJSONObject != null) 
			{
				bool querySuccess = _requestSucceeded(responseJSONObject);
				if (querySuccess) 
				{
					// The balance arrives as a string field and is converted here; a missing field
					// reports 0.
					string currencyStr = MIGSUtils.getStringFromDictionary(responseJSONObject, "currency");
					if (currencyStr != null) 
					{
						currency = System.Convert.ToInt32(currencyStr);
					}
				} 
				else 
				{
					MIGSUtils.errorLog("_parseGetRewardResponse error: didn't get a positive response");
					errorCode = kErrorCodeInternalError;
				}
			} 
			else 
			{
				MIGSUtils.errorLog("_parseGetRewardResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			
			mDelegate.onGetRewardsBalance(currency, errorCode);
		}

		/// <summary>
		/// Parse the result of the consume reward request.
		/// </summary>
		private void _parseConsumeRewardResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseConsumeRewardResponse");
			
			int errorCode = kErrorCodeNoError;
			
			int currency = 0;
			
			// Check for socket/HTTP error
			if (responseJSONObject != null) 
			{
				bool querySuccess = _requestSucceeded(responseJSONObject);
				if (querySuccess) 
				{
					string currencyStr = MIGSUtils.getStringFromDictionary(responseJSONObject, "currency");
					if (currencyStr != null) 
					{
						currency = System.Convert.ToInt32(currencyStr);
					}
				} 
				else 
				{
					MIGSUtils.errorLog("_parseConsumeRewardResponse error: didn't get a positive response");
					errorCode = kErrorCodeInternalError;
				}
			} 
			else 
			{
				MIGSUtils.errorLog("_parseConsumeRewardResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			
			mDelegate.onConsumeRewards(currency, errorCode);
		}
		
		/// <summary>
		/// Parse the result of the record purchase request.
		/// </summary>
		private void _parseRecordPurchaseResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseRecordPurchaseResponse");
		}
		
		/// <summary>
		/// Parse the result of the revoke purchase request.
		/// </summary>
		private void _parseRevokePurchaseResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseRevokePurchaseResponse");
		}
		
		//////////////////////////////
		// Private class for the leaderboard entry comparer
		//////////////////////////////	
		private class LeaderboardEntryComparer : IComparer<Dictionary<string, object>> {
			private string mFieldToSortOn;
			private MIGSClient.SortOrder mSortOrder;
			
			/// <summary>
			/// Create a new LeaderboardEntryComparer
			/// </summary>
			public LeaderboardEntryComparer(string fieldToSortOn, SortOrder sortOrder) {
				mFieldToSortOn = fieldToSortOn;
				mSortOrder = sortOrder;
			}
			
			/// <summary>
			/// Returns 0 when neither entry is the user, 1 when object1 is the user, and 2 when
			/// object2 is.
			/// </summary>
			private int _getUsersEntry(Dictionary<string, object> object1, Dictionary<string, object> object2) {
				
				// Get the values of the 'isUser' fields: 0, 1 or 2. This allows the code
				// to pick the user's entry in a comparison if the fieldToSortOn values
				// are identical.
				int isUserValue1 = 0;
				int isUserValue2 = 0;
				int isUserEntry = 0;
				
				// The (int) unbox succeeds only for a boxed int, such as the 1 and 0 that
				// _getLeaderboard adds. Anything else, including a missing key, counts as not the
				// user.
				try { isUserValue1 = (int)object1["migsLeaderboardIsUser"]; } catch (Exception exception) { if(exception != null){} }
				if (isUserValue1 == 1) 
				{
					isUserEntry = 1; 
				} 
				else 
				{
					try { isUserValue2 = (int)object2["migsLeaderboardIsUser"]; } catch (Exception exception) { if(exception != null){} }
				}
				
				if (isUserValue2 == 1) 
				{
					isUserEntry = 2;
				}
				
				return isUserEntry;
			}
			
			private int _getEntryValue(Dictionary<string, object> object1, string fieldToSortOn) {
				
				int sortValue = 0;
				object objectValue = null;
				try { 
					objectValue = object1[fieldToSortOn];
				} 
				catch (Exception exception) { 
					if(exception != null){}
				}
				
				if (objectValue != null) 
				{
					try 
					{
						// Convert.ToInt32 accepts numbers and numeric strings and rounds fractions
						// to even: "12" gives 12, 3.6 gives 4, 2.5 gives 2. Missing fields,
						// non-numeric text and values outside the int range all sort as 0.
						sortValue = System.Convert.ToInt32(objectValue);
					} 
					catch (Exception exception) 
					{ 
						MIGSUtils.errorLog("Leaderboard error: fieldToSortOn is neither a number of a numeric string"); 
						if(exception != null){}
					}
				}
				return sortValue;
			}
			
			//
			// The following comparisons should return:
			// 
			//		-1 for if object1 < object2
			//		0 for if object1 == object2
			//		1 for if object1 > object2
			//
			// In the event of ties, the user's items are favored (so that ties
			// automatically get to the top of the leaderboard). 
			//
			// We do NOT check for set membership (like here:
			// http://stackoverflow.com/questions/4155169/set-equality-
    		// in-net-how-can-i-tell-if-two-collections-have-the-same-setless-ordering),
			// so this method can result in ties.
			// 
			public int Compare(Dictionary<string, object> object1, Dictionary<string, object> object2) {
				// Orders by the integer value of the sort field. On equal values the user's entry
				// always comes first, in both directions. Example, descending: friend 50 against
				// user 50 returns 1, so the user ranks above. Two friends with equal values return
				// 0, and List.Sort is not stable, so their relative order is not guaranteed.
				int returnVal = 0;
				
				// Find out which entry is the user
				int isUserEntry = _getUsersEntry(object1, object2);
				
				int sortValue1 = _getEntryValue(object1, mFieldToSortOn);
				int sortValue2 = _getEntryValue(object2, mFieldToSortOn);
				
				if (mSortOrder == SortOrder.Ascending) 
				{
					if (sortValue1 > sortValue2) 
					{
						returnVal = 1;
					} 
					else if (sortValue1 < sortValue2) 
					{
						returnVal = -1;
					} 
					else if (isUserEntry == 1) 
					{
						returnVal = -1;
					} 
					else if (isUserEntry == 2) 
					{
						returnVal = 1;
					}
					// Otherwise tie
				} 
				else 
				{
					if (sortValue1 > sortValue2) 
					{
						returnVal = -1;
					} 
					else if (sortValue1 < sortValue2) 
					{
						returnVal = 1;
					} 
					else if (isUserEntry == 1) 
					{
						returnVal = -1;
					} 
					else if (isUserEntry == 2) 
					{
						returnVal = 1;
					}
					// Otherwise tie
				}
				return returnVal;
			}
		}
	}
}
