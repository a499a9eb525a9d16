/*
 * Singleton MonoBehaviour that keeps the cached GCS files in step with the bundled data version.
 * It tracks asynchronous init and parse requests through flags that Update polls, and serves game
 * parameters from a global table with a bundled JSON fallback. Subclasses override the virtual
 * hooks to reach a real backend; the defaults here simulate one, finishing init on the next frame
 * and parsing ten seconds later. Awake must run first: it disables the component on other
 * platforms and registers only the first enabled object as Instance.
 */
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using MiniJSON;

public class GCSManager : MonoBehaviour {

	public const string GCS_INIT_SUCCESS = "Done";
	public const string GCS_INIT_CANCELED= "Canceled";
	
	private static Notify notify;
	public static bool ForceDisableGCS = false;
	public static GCSManager Instance = null;

	/// <summary>
	/// Static, so every manager shares it; the subclass Init sets it.
	/// </summary>
	public static bool IsReady = false;

	/// <summary>
	/// Both callbacks are one-shot: each is cleared right after it is invoked.
	/// </summary>
	protected GCSEventHandler callback;
	protected GCSEventHandler parseDoneCallback;
	
	/// <summary>
	/// True from Init or SyncDatabase until Update sees the IsCheckingNewDB hook return false.
	/// </summary>
	protected bool isCheckingNewDB = false;

	protected bool isParsing = false;

	protected IDictionary<string, object> GameConfigDataDefault;
	protected IDictionary<string, object> GameConfigData;

	protected string curVer = "1.0.0";
	
	protected ServerStatus curServer;
	protected DataStatus curData;
	protected List<DataStatus> curDataList;

	public static string serverURL = "https://int.api.gcs.example/dev/mobile/gcs/v1/getconfig/stack-rabbit?language=ge";

	public virtual float GetLoadingProgress() {
		return 1.0f;
	}
	
	public virtual bool IsCurrentPlatform() {
		return false; 
	}
	
	public virtual bool IsNewDBToParse() {
		return true;
	}
	
	void TestParseDone() 
	{
		// pretend that we have finished parsing
		if (parseDoneCallback != null) 
		{
			parseDoneCallback(true, string.Empty);
			parseDoneCallback = null;
		}
	}
	
	public virtual void ParseDB(GCSEventHandler cbk) {
		isParsing = true;
		parseDoneCallback = cbk;
		
		// Simulated parse: TestParseDone fires cbk ten seconds later. Update does not fire it
		// first, because the base IsNewDBToParse always returns true.
		Invoke ("TestParseDone", 10f);
	}
	
	public virtual void LockDBSwitch(bool t) {
	}
	
	/// <summary>
	/// Sets up GCS/Version.txt under the cache folder every time, and sets up GCS.db only when that
	/// file is missing; the result is always true.
	/// </summary>
	bool CheckDBCache() {
		string appDataPathCache = DMUtils.GetAppDataPathCache();
		string addedPath = "/GCS";
		string dbFilePath = appDataPathCache + addedPath + "/GCS.db";
		
		//always check the version file 
		DMUtils.CheckAndCreateCacheFiles(appDataPathCache + addedPath, "GCS/Version", "Version.txt");
		
		if (!File.Exists(dbFilePath))
		{
			DMUtils.CheckAndCreateCacheFiles(appDataPathCache + addedPath, "GCS/GCS", "GCS.db");

		}
		
		return true;
	}
	
	protected virtual void Awake() {
		if (notify == null) {
			notify = new Notify(this.GetType().Name);
		}
		
		// A disabled component gets no Update calls, so callbacks are never polled on other
		// platforms.
		if (IsCurrentPlatform() == false) 
		{
			enabled = false;
			return;
		}
		
		// A second manager returns here without claiming Instance or touching the cache.
		if (Instance != null) {
			return;
		}
		
		Instance = this;
		
		// survive between scenes
		DontDestroyOnLoad(gameObject);
		// The version check runs first, so that CheckDBCache afterwards recreates any files whose
		// folder it deleted.
		UpdateGCSCachedDB();
		CheckDBCache();		
	}
	
	public void UpdateGCSCachedDB()
	{
		//foolproof check
		string dataPathfilePath = DMUtils.GetAppDataPathCache() + "/DataVersion.txt";
		// With a cached DataVersion.txt, the GCS folder is deleted only when the bundled
		// GCS/DataVersion resource holds a higher number, and the cached file is then rewritten
		// with the bundled text. Equal or lower versions keep the cache.
		if (File.Exists(dataPathfilePath))
		{
			// read local version
			try
			{
				string txt = File.ReadAllText(dataPathfilePath);
				int cachedGCSDBVersion = GetCachedGCSDBVersionFromString(txt);
				
				// read new version
				TextAsset gcsDataVersionAsset = (TextAsset)Resources.Load("GCS/DataVersion", typeof(TextAsset));
				string newGCSDataVersion = gcsDataVersionAsset.text;
				
				int newGCSDBVersion = GetCachedGCSDBVersionFromString(newGCSDataVersion);
				
				if (cachedGCSDBVersion < newGCSDBVersion)
				{
					string cachedGCSPath = DMUtils.GetAppDataPathCache() + "/GCS";
					if (Directory.Exists(cachedGCSPath))
					{
						Directory.Delete(cachedGCSPath, true);
					}
					File.WriteAllText(dataPathfilePath, newGCSDataVersion);
				}
			}
			catch (Exception e)
			{
				notify.Error(e.Message);
			}
		}
		else // new GCS
		{
			// delete GCS folder
			string gcsFolder = DMUtils.GetAppDataPathCache() + "/GCS";
			if (Directory.Exists(gcsFolder))
			{
				Directory.Delete(gcsFolder, true);
			}
			
			// create new folder and file again
			DMUtils.CheckAndCreateCacheFiles(DMUtils.GetAppDataPathCache(), "GCS/DataVersion", "DataVersion.txt");
		}
	}
		
	/// <summary>
	/// Example: "ver = 12;" trims to "ver = 12", splits on '=' and parses " 12" as 12. Text that is
	/// not an integer logs an error and yields 0, so a bad cached file counts as older than any
	/// positive bundled version.
	/// </summary>
	int GetCachedGCSDBVersionFromString(string text)
	{
		// remove unwanted character 					
		text = text.Trim(new char[]{' ', ';'});
		
		// split one string into two parts
		string[] parts = text.Split(new char[]{'='});
		
		string strVer = parts[1].Trim();
		int newVer = 0;
		
		try
		{
			newVer = int.Parse(strVer);
		}
		catch(Exception ex)
		{
			notify.Error(ex.Message);
		}
		
		return newVer;
	}
	
	public void SetInitCallback(GCSEventHandler cbk) {
		callback = cbk;
	}

	public virtual void Init(com.cytera.mobile.gcs.GcsSettings settings, GCSEventHandler cbk) {
		this.isCheckingNewDB = true;
		this.curVer = settings.gcsAppVersion;
		this.curServer = settings.server;
		this.curDataList = settings.dataStatuses;
		string dataStr = string.Empty;
		foreach(DataStatus data in curDataList) 
		{
			dataStr += data + ", ";
		}
		
		callback = cbk;
	}
	
	public virtual void SyncDatabase() {
		isCheckingNewDB = true;
	}
	
	public virtual object queryValue(string sectionCode, string propertyCode, bool enforceType = false, string language = null) 
	{
		return string.Empty;
	}

	public virtual IDictionary<string, object> queryGroupByPropertyValue(string sectionCode, string propertyCode, object propertyValue, string language = null) 
	{
		return null;
	}
	
	public virtual IDictionary<string, object> querySection(string sectionCode, string language = null) {
		return null;
	}
	
	public virtual void CancelInit() {
		// need override
	}

	public virtual string GetDictionaryString() {
		return string.Empty;
	}
		
	public virtual string GetResponseBySection(string section) {
		return string.Empty;
	}
	
	public virtual string GetDbPath() {
		return "Data N/A";
	}
		
	public virtual string GetLocalizedString(string TextID, string language) {
		return "GCS" + TextID;
	}
	
	protected virtual bool GetDownloadStatus() {
		return true;
	}
	
	protected virtual bool IsCheckingNewDB() {
		return testCheckingDB;
	}
	
	protected bool testCheckingDB = false;
	
	protected virtual void Update() {
		// Parsing is complete when the download is done and no new data remains; the callback gets
		// true and an empty message.
		if (isParsing && GetDownloadStatus() && !IsNewDBToParse()) 
		{
			isParsing = false;
			if (parseDoneCallback != null) 
			{
				parseDoneCallback(true, string.Empty);
				parseDoneCallback = null;
			}
		}
		
		// Compares the flag set by Init with the backend's own state, so completion is reported
		// once, on the first frame after the check ends.
		if (isCheckingNewDB && !IsCheckingNewDB()) 
		{
			isCheckingNewDB = false;
			if (callback != null) 
			{
				callback(true, GCS_INIT_SUCCESS);
				callback = null;
			}
		}
	}

	#region wrapper for querying game config
	/// <summary>
	/// The next parameter lookup reloads the table through LoadGameConfig.
	/// </summary>
	public virtual void ResetGameConfigData() {
		this.GameConfigData = null;
	}

	/// <summary>
	/// A null or empty GCS table falls back to the bundled defaults, and the defaults are reloaded
	/// on every call.
	/// </summary>
	public virtual void LoadGameConfig() {
		// load from GCS first
		IDictionary<string, object> gcsConfig = GetGlobalTable();
		GameConfigDataDefault = GetDefaultGameConfig();

		if (gcsConfig == null || gcsConfig.Count == 0) {
			this.GameConfigData = GameConfigDataDefault;
		} else {
			this.GameConfigData = gcsConfig;
		}

		if (this.GameConfigData == null) {
			notify.Error("Error loading game config");
		}
	}
		
	protected virtual IDictionary<string, object> GetGlobalTable() {
		return GetDefaultGameConfig();
	}
	
	protected IDictionary<string, object> GetDefaultGameConfig() {
		// Loads the GCS/GameParams JSON. If it has a GlobalTable key, that inner object is used,
		// and a value there that is not a dictionary gives null.
		TextAsset data = (TextAsset)Resources.Load("GCS/GameParams");

		IDictionary<string, object> dict = Json.Deserialize(data.text) as Dictionary<string, object>;  
		if (dict != null && dict.ContainsKey("GlobalTable")) {
			dict = dict["GlobalTable"] as IDictionary<string, object>;	
		}
		return dict;
	}
	
	/// <summary>
	/// Looks in the loaded table first, then in the bundled defaults; returns null when neither has
	/// the key.
	/// </summary>
	public virtual object GetGameParameter(string key) {
		if (this.GameConfigData == null) {
			LoadGameConfig();
		}

		if (this.GameConfigData == null) {
			return null;
		}
		
		if (this.GameConfigData.ContainsKey (key)) {
			return this.GameConfigData[key];
		} else if (this.GameConfigDataDefault.ContainsKey(key)) {
			return this.GameConfigDataDefault[key];
		} else {
			notify.Warning ("??? Still Missing game param, using default table, key = " + key);
			return null;
		}
	}
	
	/// <summary>
	/// Loads the table lazily on first use. With no table the caller's default is returned;
	/// otherwise DMUtils resolves the key against the table.
	/// </summary>
	public virtual int GetGameParameterInt(string key, int defaultval) {
		if (this.GameConfigData == null) {
			LoadGameConfig();
		}
		
		if (this.GameConfigData == null) 	{
			return defaultval;
		}
		
		return DMUtils.GetIntValueFromDict(this.GameConfigData, key, defaultval);
	}
	
	public virtual float GetGameParameterFloat(string key, float defaultval) {		
		if (this.GameConfigData == null) {
			LoadGameConfig();
		}
		
		if (this.GameConfigData == null) {
			return defaultval;
		}

		return DMUtils.GetFloatValueFromDict(this.GameConfigData, key, defaultval);
	}
	
	public virtual string GetGameParameterString(string key, string defaultval) {		
		if (this.GameConfigData == null) {
			LoadGameConfig();
		}
		if (this.GameConfigData == null) {
			return defaultval;
		}
		return DMUtils.GetValueFromDict(this.GameConfigData, key, defaultval);
	}

	#endregion
}
