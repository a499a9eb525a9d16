/*
 * Adapts the GCSManager base to the static GCS library. Init, sync, queries, parsing and lock
 * calls are forwarded to GCS. The base Update polls the overridden IsCheckingNewDB,
 * GetDownloadStatus and IsNewDBToParse hooks and fires the init and parse callbacks when they
 * report completion. Init has to run before any query, because GCS keeps its settings and handler
 * in statics that GCS.Init sets. The game parameter getters here return the caller's default and
 * never read the loaded config table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using com.cytera.mobile.gcs;

public class GCSCSSManager : GCSManager
{
	/// <summary>
	/// Shared by all instances; the first Awake creates it and names it after the runtime type.
	/// </summary>
	private static Notify notify = null;
	
	public GCSCSSManager() {}
	
	protected override void Awake() {
		if (notify == null) {
			notify = new Notify(this.GetType().Name);
		}
		base.Awake ();
	}
	
	/// <summary>
	/// On an OSX player this is true even when ForceDisableGCS is set. Elsewhere it is true unless
	/// ForceDisableGCS is set, and a false result makes the base Awake disable the component.
	/// </summary>
	public override bool IsCurrentPlatform() {
		if (Application.platform == RuntimePlatform.OSXPlayer) {
			return true;
		}
		if (ForceDisableGCS) {
			return false;
		}
		return true;
	}
		
	public override void Init(GcsSettings settings, GCSEventHandler cbk) {
		// A second call while a check is still running is ignored, so the first caller's callback
		// stays the one fired when GCS.IsCheckingNewDB turns false.
		if (isCheckingNewDB) {
			notify.Warning("!!!GCS Init called when Init is in progress!!!!");
			return;
		}
		// Sets isCheckingNewDB and stores cbk, which the base Update invokes once with
		// GCS_INIT_SUCCESS after the check ends.
		base.Init(settings, cbk);
		
		GCS.setShowDebugLog(Settings.GetBool("gcs-debug-log", false));
		
		GCS.SetReachability(Application.internetReachability != NetworkReachability.NotReachable); 
		// need to detect network reachablity beforing calling init
		// network state might change though, so we need to find out a way to detect net reachability after init
		notify.Info("!!!GCS Init in C##, appname = " + settings.appName + " server = " + settings.server + " ver = " + settings.gcsAppVersion);
		
		string dataStr = string.Empty;
		foreach(DataStatus data in settings.dataStatuses) 
		{
			dataStr += data + ", ";
		}
		notify.Info ("!!!GCS Status = " + dataStr);

		// GCS.Init issues the first sync request immediately, so the debug flag and reachability
		// must be set above it.
		GCS.Init(settings, this);
		
		// Set as soon as the request is issued, not when the sync finishes; GCSState starts
		// polling the cache age once this is true.
		IsReady = true;
	}
	
	void TestCheckDBDone() 
	{
		testCheckingDB = false;
	}
	
	public override void SyncDatabase () {
		GCS.RequestGCSSync();
	}
	
	public override object queryValue(string sectionCode, string propertyCode, bool enforceType = false, string language = null) 
	{
		return GCS.queryValue(sectionCode, propertyCode, enforceType, language);
	}
	
	public override IDictionary<string, object> queryGroupByPropertyValue(string sectionCode, string propertyCode, object propertyValue, string language = null) {
		return GCS.queryGroupByPropertyValue(sectionCode, propertyCode, propertyValue, language);
	}
	
	public override IDictionary<string, object> querySection(string sectionCode, string language = null) {
		return GCS.querySection(sectionCode, language);
	}

	public override string GetResponseBySection(string section) {
		DebugConsoleMS.AddHist("GetResponseBySection called in editor with section = " + section);
		return String.Empty;
	}
	
	public override string GetDictionaryString() {
		DebugConsoleMS.AddHist("GetDictionaryString called in CSS ");
		return String.Empty;
	}
			
	public override string GetLocalizedString(string TextID, string language) {
		Language requested = Language.UNRECOGNIZED;
		// If the language string is not recognized, TextManager's current language code is used
		// instead; the lookup reads from the settings' default string section.
		return GCS.queryLocalizationForString(TextID, TextManager.Instance.stringToLanguage(language, ref requested) ? TextManager.GetLanguageCode(requested) : TextManager.GetLanguageCode());
	}
	
	public override int GetGameParameterInt(string key, int defaultval) {
		return defaultval;
	}
	public override float GetGameParameterFloat(string key, float defaultval) {
		return defaultval;
	}
	public override string GetGameParameterString(string key, string defaultval) {
		return defaultval;
	}
		
	/// <summary>
	/// Example: a section {r1:{a:1}, r2:{b:2}} flattens to {a:1, b:2}. When two rows share a key,
	/// the row visited last wins, and entries that are not dictionaries are dropped. An empty
	/// result makes LoadGameConfig fall back to the bundled defaults.
	/// </summary>
	protected override IDictionary<string, object> GetGlobalTable() {
		var section = querySection("GlobalTable");
		if (section == null) {
			return null;
		}
		
		IDictionary<string, object> dict = new Dictionary<string, object>();
		// flatten the data to one level, so individual data entry are directly accessed by key
		foreach (var key in section.Keys) {
			if (section[key] is IDictionary<string, object>) {
				var row = section[key] as IDictionary<string, object>;
				foreach (var dataKey in row.Keys) {
					dict[dataKey] = row[dataKey];
				}
			}
		}
		
		return dict;
	}
	
	protected override bool GetDownloadStatus() {
		return GCS.GetDownloadStatus();
	}
	
	public override bool IsNewDBToParse() {
		return GCS.IsNewDataAvailable();
	}
	
	public override void ParseDB(GCSEventHandler cbk) {
		// isParsing arms the base Update, which fires cbk once the download status is true and GCS
		// reports no new data left to parse.
		isParsing = true;
		parseDoneCallback = cbk;
		GCS.ParseData();
	}
	
	public override void LockDBSwitch(bool t) {
		GCS.SetLockStatus(t);
	}

	protected override bool IsCheckingNewDB() {
		return GCS.IsCheckingNewDB();
	}
}
