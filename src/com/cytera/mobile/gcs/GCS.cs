/*
 * Static facade over the JSON retriever and the response handler that fetch, cache and answer GCS
 * configuration queries. Init must be called first: it stores the settings and the host
 * MonoBehaviour, wires the retriever to the handler, and issues the first sync. Every query,
 * property and sync call reads these statics. Queries fill in the settings' default language when
 * none is given, and parsing runs as a coroutine on the host object.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using UnityEngine;
using MiniJSON;

namespace com.cytera.mobile.gcs {
	/// <summary>
	/// Passed to GCS.Init. defaultLanguage fills in omitted query languages, and
	/// defaultSectionDevon names the section that localized strings are read from.
	/// </summary>
	public class GcsSettings {

		public string appName;
		public string gcsAppVersion;
		public ServerStatus server;
		public List<DataStatus> dataStatuses;

		public string defaultLanguage = "ge";
		public string defaultPropertyGroup = "none";
		public string defaultSectionDevon = "devon_Strings";
	}

	public class GCS 
	{
		public static readonly string gcsVersion = "1.0.01 20130913";

		private static JSONRetriever jRet;
		private static GcsSettings s_settings;
		private static MonoBehaviour gcsObject;
		
		private static bool mShowDebugLogging = false;
		
		private static DateTime s_lastServerCheck;
		private static IGcsResponseHandler s_handler;
		
		public static void Init(GcsSettings settings, MonoBehaviour gameObject) {
			s_settings = settings;
			gcsObject = gameObject;
			
			Debug.Log("[DMO_GCS] " + gcsVersion);
			
			jRet = new JSONRetriever(gcsObject, settings);
			// Each server response stores its server time in s_lastServerCheck.
			jRet.ServerRespondedCallback += onServerResponded;
			
			s_handler = new GcsResponseHandlerJson(settings);
			// The handler issues its requests through this same retriever.
			s_handler.requester = jRet;
				
			RequestGCSSync();
		}

		static bool onServerResponded(DateTime serverTime, EventArgs args) {
			s_lastServerCheck = serverTime;
			return true;
		}
		
		
		public static DateTime lastServerCheck {
			get {return s_lastServerCheck;}
		}
		public static DateTime lastModifiedCache {
			get {return s_handler.lastModified;}
		}		
		public static DateTime lastModifiedServer {
			get {return jRet.updateModified;}
		}

		public static void RequestGCSSync() {
			Debug.Log("[DMO_GCS] GCS Sync requested.");

			// No request is sent while the handler is updating, so repeated sync calls during an
			// update only add the log line.
			if (!s_handler.isUpdating) {
				Debug.Log("[DMO_GCS] server request issued.");

				jRet.Request();
			}
		}

		public static void SyncUpdateDatabase(string url) {
		}
		
		//external explorer: query single value
		public static object queryValue(string sectionCode, string propertyCode, bool enforceType = false, string language = null) {
			// Only null takes the default; an empty string is passed through as a language.
			string lang = language != null ? language : s_settings.defaultLanguage;

			return s_handler.queryValue(sectionCode, propertyCode, enforceType, lang);
		}
		
		//external explorer: query for section
		public static IDictionary<string, object> queryGroupByPropertyValue(string sectionCode, string propertyCode, object propertyValue, string language = null) {
			string lang = language != null ? language : s_settings.defaultLanguage;
			return s_handler.queryGroupByPropertyValue(sectionCode, propertyCode, propertyValue, lang);
		}
		
		//external explorer: query for Group
		public static IDictionary<string, object> querySection(string sectionCode, string language = null) {
			string lang = language != null ? language : s_settings.defaultLanguage;
			return s_handler.querySection(sectionCode, lang);
		}

		public static string queryLocalizationForString(string TextID, string langCode) {
			// Reads TextID from the default string section. Values that are not strings come back
			// through ToString, and a null result becomes an empty string.
			object val = queryValue(s_settings.defaultSectionDevon, TextID, false, langCode);
			if (val is string) {
				return val as string;
			} else {
				return val != null ? val.ToString() : string.Empty;
			}
		}
		
		public static void StopInit() 
		{
			JSONRetriever.CancelAllRequests();
		}

		public static bool GetDownloadStatus() {
			return JSONRetriever.downloadStatus;
		}
		
		public static void SetReachability(bool reachability) {
			JSONRetriever.SetReachability(reachability);
		} 

		public static void ParseData() {
			// Needs the MonoBehaviour stored by Init, because the coroutine runs on that object.
			gcsObject.StartCoroutine(jRet.ParseString());
		}
		
		public static bool IsNewDataAvailable() {
			return JSONRetriever.GetNewDataAvailable();
		}
		
		public static bool IsCheckingNewDB() {
			return JSONRetriever.IsCheckingNewDB;
		}
		
		public static void SetLockStatus(bool locked) {
			s_handler.lockStatus = locked; // lock the cache updating
		}
		
		public static void setShowDebugLog(bool show) {
			mShowDebugLogging = show;
		}
		
		public static bool getShowDebugLog() {
			return mShowDebugLogging;
		}
		
		public static void debugLog(string str) {
		    if(mShowDebugLogging == true) {
		        // Example: a 6000-character message is logged as its first 5000 characters plus
		        // the crop marker. Nothing is logged unless setShowDebugLog(true) was called.
		        if (str.Length > 5000) {
		        	str = str.Substring(0, 5000);
		        	str = str + "...[cropped to 5000 char]";
		        }
		        Debug.Log(str);
		    }   
		}
		
		/// <summary>
		/// Logged regardless of the debug flag.
		/// </summary>
		public static void errorLog(string str) {
			Debug.LogError(str);
		}
	}
	
	
	
	
}
