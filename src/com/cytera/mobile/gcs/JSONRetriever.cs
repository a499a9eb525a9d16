/*
 * Downloads GCS configuration with Unity WWW coroutines run on a supplied MonoBehaviour and
 * reports each stage through events that a response handler subscribes to. The constructor builds
 * a lastupdated URL and a getconfig URL with propertyStatus filters; Request queues both, and
 * DownloadString posts them one at a time. After the first response, ParseTime reads its timestamp
 * and last-modified time and asks UpdateServerModifiedCallback whether the server data is newer,
 * going on to the second URL only if so. The second response is left in www with newDataAvailable
 * set, and ParseString parses it and raises UpdateCallback and UpdateCompleteCallback. Most state
 * is static, so all instances share one queue and one set of flags.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System.Net;
using System.Threading;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
namespace com.cytera.mobile.gcs
{
	internal class JSONRetriever: IGcsRequester
	{
		static ServerStatus serverEnum;
		static string appVersion = string.Empty;
		static string applicationName = string.Empty;
		/// <summary>
		/// Pending URLs; the queue is non-empty while a check is in progress, which makes Request
		/// return early.
		/// </summary>
		static Queue<string> urlQueue = new Queue<string> ();
		static Queue<DateTime> timeQueue = new Queue<DateTime> ();
		public static Thread t;
		public static string requestString;
		public static WebClient client;
		private static string tableName;
		public static string language;
		public DateTime updateModified;
		public static string genericURL;
		public static string lastUpdatedURL;
		/// <summary>
		/// Set true when the queue drains, is cancelled, or the device is offline; only the
		/// constructor sets it back to false.
		/// </summary>
		public static bool downloadStatus;
		private Dictionary< string , Dictionary< string, string > > valueDict;
		MonoBehaviour gcsObject;
		WWW www;
		/// <summary>
		/// True while a download or its parsing is under way; exposed through IsCheckingNewDB.
		/// </summary>
		static bool isCheckingNewDB;

		static bool callbackHit = false;
		static bool internetReachable = true;
		static bool exceptionThrown = false;
		/// <summary>
		/// Set once ParseString has passed data to UpdateCallback; it gates UpdateCompleteCallback
		/// and is reset when the queue drains.
		/// </summary>
		static bool geUpdated = false;

		static string baseURL = string.Empty;
		static string headerKey = string.Empty;
		/// <summary>
		/// True from the start of a download until a failure, a no-new-data answer or ParseString
		/// ends the chain; Request queues nothing while it is set.
		/// </summary>
		static bool processRequest = false;
		/// <summary>
		/// Set when the second URL answered without error, meaning www holds a config response
		/// waiting for ParseString.
		/// </summary>
		static bool newDataAvailable = false;
		public event RequestUpdateHandler UpdateCallback;
		public event RequestVoidHandler UpdateCompleteCallback;
		public event RequestVoidHandler StatusDoneCallback;
		public event RequestVoidHandler UpdateCacheModifiedCallback;
		public event RequestTimeChangedHandler UpdateServerModifiedCallback;
		public event RequestTimeChangedHandler ServerRespondedCallback;
		// Driver methods for the events in the Requester class.

		private void onUpdateCache( IDictionary< string, object > data )	{
			if ( UpdateCallback != null ) UpdateCallback ( data, EventArgs.Empty ) ;
		}

		private void onDone( ) {
			if ( StatusDoneCallback != null ) StatusDoneCallback ( EventArgs.Empty ) ;
		}

		private void onCacheModifiedUpdate( )	{
			if ( UpdateCacheModifiedCallback != null ) UpdateCacheModifiedCallback ( EventArgs.Empty ) ;
		}
		
		private bool onServerModifiedUpdate( DateTime serverTime ) {
			if ( UpdateServerModifiedCallback != null ) return UpdateServerModifiedCallback ( serverTime, EventArgs.Empty ) ;
			return false;
		}

		private void onServerResponded( DateTime responseTimestamp )	{
			if ( ServerRespondedCallback != null ) ServerRespondedCallback ( responseTimestamp, EventArgs.Empty ) ;
		}

		private void onUpdateCompleted( ) {
			if ( UpdateCompleteCallback != null ) UpdateCompleteCallback ( EventArgs.Empty ) ;
		}

		public static bool IsCheckingNewDB
		{
			get{ return isCheckingNewDB; }
		}

		public JSONRetriever(MonoBehaviour gameObject, GcsSettings settings)
		{
			gcsObject = gameObject;
			applicationName = settings.appName;
			serverEnum = settings.server;
			appVersion = settings.gcsAppVersion;

			urlQueue = new Queue<string>();
			timeQueue = new Queue<DateTime>();
			genericURL = string.Empty;
			lastUpdatedURL = string.Empty;
			downloadStatus = false;

			// The server setting selects the base URL and the Authorization header value; any
			// other value uses the default branch.
			switch (serverEnum) {
				case ServerStatus.ServerStatus_Dev:
					baseURL = "https://int.api.vendor.example/dev/mobile/gcs/v1/";
					headerKey = " FD <DEV_API_KEY>";
					break;
				case ServerStatus.ServerStatus_QAFunc:
					baseURL = "https://int.api.vendor.example/qafunc/mobile/gcs/v1/";
					headerKey = " FD <QAFUNC_API_KEY>";
					break;					
				case ServerStatus.ServerStatus_Staging:
					baseURL = "https://stage.api.vendor.example/stage/mobile/gcs/v1/";
					headerKey = " FD <STAGING_API_KEY>";
					break;							
				case ServerStatus.ServerStatus_QALoad:
					baseURL = "https://int.api.vendor.example/qa/mobile/gcs/v1/";
					headerKey = " FD <QALOAD_API_KEY>";
					break;
				default:
					baseURL = "https://api.vendor.example/mobile/gcs/v1/";
					headerKey = " FD <PRODUCTION_API_KEY>";
					break;
			}
			// A server named in the settings takes the place of the environment's URL.
			if (Settings.GetString("gcs-server-url", "") != "")
				baseURL = Settings.GetString("gcs-server-url", "");
			lastUpdatedURL =  baseURL + "lastupdated/" + applicationName;
			// Example: app name a and version 1 give the base URL plus
			// getconfig/a?appVersionCode=1&propertyStatus=live. Each extra data status appends
			// another propertyStatus parameter, repeated if it is listed twice.
			genericURL = baseURL + "getconfig/" + applicationName + "?appVersionCode="+appVersion+"&propertyStatus=live";
			foreach (DataStatus status in settings.dataStatuses) {
				switch (status) {
					case DataStatus.DataStaus_DevFeat:
						genericURL += "&propertyStatus=dev-feat";
						break;
					case DataStatus.DataStaus_DevTune:
						genericURL += "&propertyStatus=dev-tune";
						break;
					case DataStatus.DataStatus_QAFeat:
						genericURL += "&propertyStatus=qa-feat";
						break;
					case DataStatus.DataStatus_QATune:
						genericURL += "&propertyStatus=qa-tune";
						break;
					case DataStatus.DataStatus_Staged:
						genericURL += "&propertyStatus=staged";
						break;
					case DataStatus.DataStatus_Hotfix:
						genericURL += "&propertyStatus=hotfix";
						break;
					default:
						break;
				}
			}
		}
		
		public void Request()
		{
			// Reachability is re-read on each call, replacing any value given to SetReachability.
			internetReachable = Application.internetReachability != NetworkReachability.NotReachable;
			if(urlQueue != null && urlQueue.Count > 0){
				return;
			}

			if (urlQueue == null)
				urlQueue = new Queue<string> ();
			if (timeQueue == null)
				timeQueue = new Queue<DateTime> ();

			if (internetReachable && !processRequest) {
				

				// Order matters: the lastupdated check runs first and decides whether getconfig is
				// fetched at all.
				urlQueue.Enqueue(lastUpdatedURL);
				urlQueue.Enqueue(genericURL);
				DownloadString();
			}
		}

		/// <summary>
		/// Starts one queued request per call, and the coroutine chain calls back here for the next
		/// URL. An empty queue marks the run finished and records updateModified.
		/// </summary>
		void DownloadString(){
			if (internetReachable) {
				if (urlQueue.Count != 0) {

					string serviceToCall = urlQueue.Dequeue();

					gcsObject.StartCoroutine (DownloadData(serviceToCall));
				}
				else {
					downloadStatus = true;
					timeQueue.Enqueue(updateModified);
					geUpdated = false;
					exceptionThrown = false;
				}
			}
			else {
				// When offline, pending URLs are dropped and the run is reported finished.
				if (urlQueue.Count > 0) {
					urlQueue.Clear();
				}
				downloadStatus = true;
			}
		}

		/// <summary>
		/// Decodes the bytes, skipping the encoding's preamble only when the data starts with
		/// exactly that preamble.
		/// </summary>
		String EncodeData(byte[] result, System.Text.Encoding encoding)
		{
			byte[] preamble = encoding.GetPreamble ();
			if (preamble.Length == 0 ||
				result.Length < preamble.Length)
				return encoding.GetString (result);

			for (int i = 0; i < preamble.Length; ++i) {
				if (result [i] != preamble [i])
					return encoding.GetString (result);
			}
			return encoding.GetString (result, preamble.Length, result.Length - preamble.Length);
		}

		IEnumerator DownloadData(string url){
			isCheckingNewDB = true;
			processRequest = true;

			Hashtable headers = new Hashtable();
			headers.Add ("Authorization", headerKey ) ;
			// Supplying form data makes WWW send a POST; the field exists so the body is not
			// empty.
			WWWForm form = new WWWForm (); form.AddField("dummy", 1);
			www = new WWW( url, form.data, headers);
			GCS.debugLog ("url = " + www.url ) ;
			yield return www;
			// Since we're minibundling, we don't need the fancy callback mapping. Just directly call the handler method here.
			bool noErrors = www.isDone && www.error == null && www.text != null ; 

			if ( www.error != null ) {
				GCS.errorLog ( "www error =" + www.error.ToString() );
			}
			
			if (noErrors) {
				// A URL still queued means this was the lastupdated response. Otherwise it was the
				// config response, which stays in www for ParseString while processRequest remains
				// true.
				if (urlQueue.Count > 0) {
					// didn't error and we should get a valid response
					gcsObject.StartCoroutine(ParseTime(www.text));
				}
				else {
					
					isCheckingNewDB = false;
					newDataAvailable = true;
					
				}
			}
			else {
				
				// Any failed request ends the chain: listeners get StatusDoneCallback and the
				// remaining URL is discarded.
				isCheckingNewDB = false;
				Debug.LogError ("[ELVOFEN_GCS] Server Response was null");
				onDone() ;
				processRequest = false;
				if (urlQueue.Count > 0) {
					urlQueue.Clear();					
				}
			}
		}

		/// <summary>
		/// Accepts a certificate only when there were no SSL policy errors.
		/// </summary>
		public static bool Validator(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors PolicyErrors)
		{
			return PolicyErrors == SslPolicyErrors.None;
		}
		
		/// <summary>
		/// Writes every section key and its entries to the error log.
		/// </summary>
		public void CheckDictionary(Dictionary<string, Dictionary<string, string>> values)
		{
			Dictionary<string, string> sectionDict = new Dictionary<string, string>();

			foreach (KeyValuePair < string, Dictionary< string, string> > kvp in values) {
				sectionDict = kvp.Value;
				Debug.LogError ("Key = " + kvp.Key + "");
				foreach (KeyValuePair<string, string> itemsKvp in sectionDict)
				{
					Debug.LogError ("Key = " + itemsKvp.Key + "" + " Value = " + itemsKvp.Value + "");
				}
			}
		}

		/// <summary>
		/// Expects response.timestamp, response.status and result.meta.dateLastModified; a missing
		/// key or wrong type throws and is caught as exceptionThrown. Yielding one frame delays the
		/// decision that follows.
		/// </summary>
		IEnumerator ParseTime(string response){
			Dictionary<string, object> jObject = null;
			Dictionary<string, object> responseObject = null;
			string serverStatus = string.Empty;
			Dictionary<string, object> resultObject = null;
			Dictionary<string, object> metaObject = null;
			exceptionThrown = false;
			try {
				GCS.debugLog ("[ELVOFEN_GCS] response = " + response);
				jObject = (Dictionary<string, object>)Json.Deserialize(response) ;

				GCS.debugLog ("[ELVOFEN_GCS] done deserializing");
				responseObject = (Dictionary<string, object>)jObject["response"];
				DateTime timeStamp = DateTime.Parse( responseObject["timestamp"].ToString() ) ;
				serverStatus = responseObject["status"].ToString();
				resultObject = (Dictionary<string, object>)jObject["result"];
				metaObject = (Dictionary<string, object>)resultObject["meta"];
				this.updateModified = DateTime.Parse( metaObject["dateLastModified"].ToString() ) ;
				onServerResponded ( timeStamp );
			}
			catch(Exception e) {
				isCheckingNewDB = false;
				Debug.LogError ("[ELVOFEN_GCS] Error in json parsing 1 " + e);
				exceptionThrown = true;
			}
			yield return null;
			if (serverStatus == "OK" && !exceptionThrown) {
				//Compare with the DB in local
				if (onServerModifiedUpdate ( this.updateModified ) ) {
					onCacheModifiedUpdate();
					GCS.debugLog ("new DB");
					DownloadString ();
				}
				else {
					GCS.debugLog ("No new DB");
					isCheckingNewDB = false;
					processRequest = false;
					if (urlQueue.Count > 0) {
						CancelAllRequests();
					}
				}
			}
			else {
				isCheckingNewDB = false;
				processRequest = false;
				urlQueue.Clear();
				// Parse errors end the run without an event; only a non-OK status reads the
				// message and raises StatusDoneCallback.
				if (serverStatus != "OK" && !exceptionThrown ) {
					string message = responseObject["message"].ToString();
					Debug.LogError ("Bad request to Server " + message);
					onDone();
				}
			}
		}

		public IEnumerator ParseString(){

			yield return null;
			// On a failed response the run is marked finished and no events are raised.
			bool noErrors = www.isDone && www.error == null && www.text != null;
			if ( ! noErrors ) {
				// no need to clean up www since it's valid (not null)
				downloadStatus = true;
				newDataAvailable = false;
				yield break;
			}

			string response = www.text;
			// Cleared so the same response is not parsed twice.
			www = null;

			Dictionary<string, string> pushDict = new Dictionary<string, string> ();
			Dictionary<string, string> cloneDict = null;
			valueDict = new Dictionary<string, Dictionary<string, string>> ();
			Dictionary<string, object> jObject = null;
			Dictionary<string, object> responseObject = null;
			string serverStatus = string.Empty;
			Dictionary<string, object> resultObject = null;
			Dictionary<string, object> metaObject = null;
			exceptionThrown = false;

			try {
				GCS.debugLog ("[ELVOFEN_GCS] response = " + response);
				jObject = (Dictionary<string, object>)Json.Deserialize(response);

				responseObject = (Dictionary<string, object>)jObject["response"];
				DateTime timeStamp = DateTime.Parse( responseObject["timestamp"].ToString () ) ;
				serverStatus = responseObject["status"].ToString();
				
				resultObject = (Dictionary<string, object>)jObject["result"];
				metaObject = (Dictionary<string, object>)resultObject["meta"];
				this.updateModified = DateTime.Parse( metaObject["dateLastModified"].ToString () ) ;
				onServerResponded ( timeStamp );
			}
			catch(Exception e) {
				Debug.LogError ("[ELVOFEN_GCS] Error in json parsing 1 " + e);
				exceptionThrown = true;
			}
			if (serverStatus == "OK" && !exceptionThrown) {
				
				if ( onServerModifiedUpdate ( this.updateModified ) ) {
					// after this method, this object could be destroyed, so restructure
					// the dataflow here.
					onCacheModifiedUpdate();
					
					// Data is passed on only when no other URL is pending. The whole result object
					// goes to UpdateCallback, whose handler looks for a sections key in it.
					if (urlQueue.Count == 0) {
						// If we have no pending requests
						GCS.debugLog ("[ELVOFEN_GCS] walking through sections");
						onUpdateCache ( resultObject ) ;
						geUpdated = true;
					}
				}
				else if ( urlQueue.Count > 0 ){
					// if the last modified date is not greater, but there are other requests
					// in its queue, cancel
					CancelAllRequests();
				}
			}
			else if ( serverStatus != "OK" && !exceptionThrown ) {
				string message = responseObject["message"].ToString();
				Debug.LogError ("Bad request to Server " + message);
				onDone();
			}

			if ( !exceptionThrown && geUpdated ) {
				onUpdateCompleted();						
			}
			// DownloadString runs last with the queue normally empty, which marks the run finished
			// and resets geUpdated.
			processRequest = false;
			GCS.debugLog (" ParseString done = ");
			newDataAvailable = false;
			DownloadString ();
		}
		/// <summary>
		/// Overrides reachability only until the next Request re-reads it.
		/// </summary>
		public static void SetReachability(bool reachability)
		{
			internetReachable = reachability;
		}
		
		public static bool GetNewDataAvailable()
		{
			return newDataAvailable;
		}

		public static void CancelAllRequests()
		{
			urlQueue.Clear();
			downloadStatus = true;
		}
		
		/// <summary>
		/// Blocks the calling thread for 15 seconds, then clears the pending URLs unless
		/// callbackHit is set.
		/// </summary>
		public void SleepyThread()
		{
			Thread.Sleep(15000);
			if (!callbackHit) {
				CancelAllRequests();
			}
		}
		
	}
}
