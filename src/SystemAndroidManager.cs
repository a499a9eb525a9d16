/*
 * Answers SystemManager's device queries on Android. The device tier comes from a saved player
 * choice or, without one, from model, GPU, core count, API level and memory. Language comes from
 * Unity, except for Chinese, where the Java default locale's country picks the script.
 * ResetQualityLevel drops to the lowest quality and starts a one-shot 35-second timer, whose
 * callback writes LoadStatus 1, the flag SetQualitySettings reads. Tablet detection, API level and
 * exit are passed to methods on the current Unity activity.
 */
using UnityEngine;
using System;
using System.Timers;


public class SystemAndroidManager : SystemManager
{
	static Notify notify = new Notify (typeof(SystemAndroidManager).Name);

	private bool isQualityReset = false ;
	System.Timers.Timer  startTimer;
	System.Threading.SynchronizationContext mainContext;
	/// <summary>
	/// Cached by InitializeJavaObject, so the Java locale lookup happens once per process once it
	/// succeeds.
	/// </summary>
	public static AndroidJavaClass LocaleClass;
	public  static AndroidJavaObject DefaultLocaleObject;
	public override DeviceGeneration GetDeviceGeneration ()
	{
		DeviceGeneration returnVal = DeviceGeneration.Unsupported;

		// A stored or missing value of -1 means the player never chose. The detected quality set
		// below stays in memory only, so detection reruns each launch until
		// SetUserDevicegenerationFromSaveID saves a choice.
		SystemManager.userSelectedQuality = PlayerPrefs.GetInt ("UserSetQuality", -1);

		if (SystemManager.userSelectedQuality == -1) {
			returnVal = DeviceGeneration.Unsupported;
			SystemManager.userSelectedQuality = 0;

			string deviceModel = UnityEngine.SystemInfo.deviceModel.ToLower ();
			string graphicsDeviceName = UnityEngine.SystemInfo.graphicsDeviceName.ToLower ();

			if (deviceModel.Contains("gt-i9300") || graphicsDeviceName.Contains("mali-400")) {
				SystemManager.forceNoGrass = true;
			}

			// The checks run in order and the first match wins. For example, a device that is not
			// a Nexus 7 and has 4 cores is HighEnd (2) whatever its memory, while 2 cores, API
			// level 15 and 1024 MB give MedEnd (1).
			if (deviceModel.Contains ("nexus 7")) {
				returnVal = DeviceGeneration.MedEnd;
				SystemManager.userSelectedQuality = 1;
			}
			else if (UnityEngine.SystemInfo.processorCount == 4) {
				returnVal = DeviceGeneration.HighEnd;
				SystemManager.userSelectedQuality = 2;
			}
			else if (AndroidDeviceSupport.GetAPILevel () <= 10) {
				returnVal = DeviceGeneration.LowEnd;
				SystemManager.userSelectedQuality = 0;
			}
			else if (UnityEngine.SystemInfo.systemMemorySize >= 768) {
				returnVal = DeviceGeneration.MedEnd;
				SystemManager.userSelectedQuality = 1;
			}
			else {
				returnVal = DeviceGeneration.LowEnd;
				SystemManager.userSelectedQuality = 0;
			}
		} else {
			// Saved ids outside 0..2 map to Unsupported here.
			returnVal = SystemManager.GetDeviceGenerationFromSaveID (SystemManager.userSelectedQuality);
		}

		notify.Info ("Device Name ============================================== " + UnityEngine.SystemInfo.deviceName);
		notify.Info ("Device Model " + UnityEngine.SystemInfo.deviceModel);
		notify.Info ("Device Type  " + UnityEngine.SystemInfo.deviceType);
		notify.Info ("GPU Name " + UnityEngine.SystemInfo.graphicsDeviceName);
		notify.Info ("GPU ID " + UnityEngine.SystemInfo.graphicsDeviceID);
		notify.Info ("GPU Vender " + UnityEngine.SystemInfo.graphicsDeviceVendor);
		notify.Info ("GPU Vender ID " + UnityEngine.SystemInfo.graphicsDeviceVendorID);
		notify.Info ("GPU Version " + UnityEngine.SystemInfo.graphicsDeviceVersion);
		notify.Info ("System Mem = " + UnityEngine.SystemInfo.systemMemorySize);
		notify.Info ("processorCount = " + UnityEngine.SystemInfo.processorCount);
		notify.Info ("Selection = "  + returnVal.ToString());
		return returnVal;
	}

	/// <summary>
	/// Returns true once both the Locale class and the default locale are cached; a null from
	/// getDefault leaves the object unset, so the next call tries again.
	/// </summary>
	public static bool InitializeJavaObject() {
		if(LocaleClass == null){
			LocaleClass = new AndroidJavaClass("java.util.Locale");
			if(LocaleClass == null){
				return false;
			}
		}

		if(DefaultLocaleObject == null){
			DefaultLocaleObject = LocaleClass.CallStatic<AndroidJavaObject>("getDefault");
			if(DefaultLocaleObject == null){
				return false;
			}
		}

		return true;
	}

	public static Language GetAndroidLanguage(){

		string language = Application.systemLanguage.ToString ();
		switch (language) 
		{
			case "Chinese": 
				// Initialization is tried only when the locale is not cached yet; if it fails,
				// traditional Chinese is used.
				if(DefaultLocaleObject == null && !InitializeJavaObject()){
					return Language.CHINESE_TRADITIONAL;
				}
				
				string coutry = DefaultLocaleObject.Call<string>("getCountry");
				// Only country CN selects simplified Chinese; TW and every other country fall back
				// to traditional.
				switch(coutry){
				case"TW":
					return Language.CHINESE_TRADITIONAL;
				case"CN":
					return Language.CHINESE_SIMPLE;
				default:
					return Language.CHINESE_TRADITIONAL;
				}
		}
		return GetUnityLanguage ();
	}

	public override Language GetDeviceLanguage ()
	{
		Language returnVal = Language.ENGLISH_NTSC;
		if (Application.isEditor) {
			returnVal = GetUnityLanguage ();
		} else {
			returnVal = GetAndroidLanguage();
		}
		return returnVal;
	}

	public override bool IsTablet ()
	{
		bool returnVal = false;
		AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
		returnVal =unityActivity.Call<bool>("isTablet");
		return returnVal;
	}

	public  override  void ResetQualityLevel()
	{
		// Runs once per instance, because isQualityReset is never cleared.
		if (!isQualityReset) {
			notify.Info ("jdoe AND reset quality at start");
			QualitySettings.SetQualityLevel(0);
			isQualityReset = true;
			// The timer fires on a thread-pool thread, so the calling thread's context is captured
			// here for LoadTimerEvent to post the PlayerPrefs write back to.
			mainContext = System.Threading.SynchronizationContext.Current;
			startTimer = new System.Timers.Timer(35000);  //init the timer here and Enable the timer
			startTimer.Elapsed += new ElapsedEventHandler(LoadTimerEvent);
			startTimer.Start();
		}
	}

	public override void UpdateLoadStatus (int status)
	{
		PlayerPrefs.SetInt ("LoadStatus", status);
		PlayerPrefs.Save ();
	}

	public override int GetLoadStatus ()
	{
		int returnVal = 0;
		returnVal = PlayerPrefs.GetInt ("LoadStatus",0);

		return returnVal;
	}

	/// <summary>
	/// Stopping, disposing and nulling the timer makes this callback one-shot, since a later
	/// Elapsed sees null and does nothing. When no context was captured, the write runs directly on
	/// the timer thread.
	/// </summary>
	void LoadTimerEvent(object sender, ElapsedEventArgs e){
		if(startTimer != null){
			startTimer.Stop ();
			if (mainContext != null) {
				mainContext.Post (state => UpdateLoadStatus (1), null);
			} else {
				UpdateLoadStatus (1);
			}
			startTimer.Dispose ();
			startTimer = null;
		}
	}

	public override void ExitApp(){
		AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
		unityActivity.Call("exitApp");
	}
}
