/*
 * Holds the process-wide device tier and turns it into frame-rate, quality and feature decisions.
 * Instance always creates a SystemAndroidManager, whose overrides supply detection, language and
 * the load-status flag. The static deviceGeneration is what the feature queries (shadows, grass,
 * batching, suffixes, scene memory) read. Init sets the frame rate, fills deviceGeneration if it
 * is still Unsupported, then calls SetQualitySettings. SetUserDevicegenerationFromSaveID and
 * ForceDeviceGeneration change the tier later, and only the former reapplies quality.
 */
using System;
using UnityEngine;

// System manager - Manages all the processes and services that are offered to be managed by the OS, and provide information about the device
public class SystemManager
{
	private const string kOperatingSystemNameIOS = "iPhone OS ";
	
	static Notify notify = new Notify(typeof(SystemManager).Name);

	/// <summary>
	/// -1 means no quality has been chosen yet; 0, 1 and 2 map to LowEnd, MedEnd and HighEnd
	/// through GetDeviceGenerationFromSaveID.
	/// </summary>
	public static int userSelectedQuality = -1;
    // Current Device
    public DeviceGeneration FakeDevice = DeviceGeneration.HighEnd;
	
	public static DeviceGeneration deviceGeneration;
	/// <summary>
	/// Screen dimension in pixels at or above which NeedHiResUI returns true; DisableHD raises it
	/// to 999999.
	/// </summary>
	public static int minHDResolution = 12000;
	
	private static SystemManager instance;
	
	/// <summary>
	/// Set by SystemAndroidManager for certain devices and checked before the generation in
	/// AllowGrass.
	/// </summary>
	protected static bool forceNoGrass = false;
	
	public static SystemManager Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new SystemAndroidManager();
			}
			
			return instance;
		}
	}

	public void Init()
	{
		// The frame rate follows the value this call returns, while quality follows the static
		// deviceGeneration below, which is replaced only while it is still Unsupported.
		switch(GetDeviceGeneration())
		{
			case DeviceGeneration.Unsupported:
			case DeviceGeneration.iPodTouch3:
			case DeviceGeneration.iPhone3GS:
            case DeviceGeneration.LowEnd:
				Application.targetFrameRate = 30;
				QualitySettings.vSyncCount = 1;
				break;
			case DeviceGeneration.iPodTouch4:
			case DeviceGeneration.iPhone4:
            case DeviceGeneration.MedEnd:
				Application.targetFrameRate = 40;
				break;
			default:
				Application.targetFrameRate = 60;
				break;
		}

		notify.Info("Set target frame rate to " + Application.targetFrameRate);
		
		if(deviceGeneration == DeviceGeneration.Unsupported)
		{
			// On Android the GetDeviceGeneration call above has already replaced -1 with 0..2 or
			// the saved id. This branch is therefore reached only with managers that leave
			// userSelectedQuality alone.
			if(SystemManager.userSelectedQuality == -1){
				deviceGeneration = GetDeviceGeneration ();
				SystemManager.userSelectedQuality = 2;  // high
			}else{
				deviceGeneration = GetDeviceGenerationFromSaveID (SystemManager.userSelectedQuality);
			}
		}

		notify.Info("Selection = "  + deviceGeneration.ToString());
		SetQualitySettings();
	}

	public virtual DeviceGeneration GetDeviceGeneration ()
	{
		return DeviceGeneration.HighEnd;
	}
	
	public virtual bool IsTablet()
	{
		return false;
	}

	/// <summary>
	/// Saves the id under the same UserSetQuality key that SystemAndroidManager reads at startup,
	/// then applies the matching tier at once.
	/// </summary>
	public static void SetUserDevicegenerationFromSaveID(int id){
		SystemManager.userSelectedQuality = id;
		notify.Info("Player set quality to " + id);
		PlayerPrefs.SetInt ("UserSetQuality", SystemManager.userSelectedQuality);
		PlayerPrefs.Save ();
		deviceGeneration = GetDeviceGenerationFromSaveID (id);
		SetQualitySettings ();
	}

	/// <summary>
	/// Any id other than 0, 1 or 2 yields Unsupported, which SetQualitySettings treats as quality
	/// 0.
	/// </summary>
	public static DeviceGeneration GetDeviceGenerationFromSaveID(int id){
		DeviceGeneration returnVal = DeviceGeneration.Unsupported;
		switch (id) {
		case 0:
			returnVal = DeviceGeneration.LowEnd;
				break;
		case 1:
			returnVal = DeviceGeneration.MedEnd;
				break;
		case 2:
			returnVal = DeviceGeneration.HighEnd;
			break;
		}
		return returnVal;
	}
	
	public static void SetQualitySettings()
	{
		int value = 2; // HIGH
		// Tiers not listed, including Unsupported and LowEnd, fall to quality level 0.
		switch(deviceGeneration)
		{
			case DeviceGeneration.iPodTouch5:
			case DeviceGeneration.iPhone5:
			case DeviceGeneration.iPad4:
			case DeviceGeneration.HighEnd:
				value = 2;
				break;
			case DeviceGeneration.iPhone4S:
			case DeviceGeneration.iPad2:
			case DeviceGeneration.iPadMini:
			case DeviceGeneration.MedEnd:
			case DeviceGeneration.iPad3:
				value = 1;
				break;
			default:
				value = 0;
				break;
		}
		//Make sure we don't crash right away.
		if(Instance.GetLoadStatus() == 0){
			value = 0;
		}

		if(QualitySettings.GetQualityLevel() != value)
		{
			QualitySettings.SetQualityLevel(value);
		}

		// SystemAndroidManager's timer writes 1 here after 35 seconds. If it has not done so
		// before this method next runs, the level is dropped to 0. The base GetLoadStatus returns
		// 1, so other managers never reach that fallback.
		Instance.UpdateLoadStatus (0);

		// Anti-aliasing is cleared only when the GL query finds no sample buffers; otherwise the
		// quality level's own setting stays.
		if(!AndroidDeviceSupport.AntiAliasing ()){
			QualitySettings.antiAliasing = 0;
		}

		notify.Info("Setting QualitySettings=" + QualitySettings.GetQualityLevel() + " antialiasing=" + QualitySettings.antiAliasing);
	}
	
	public static void DisableHD()
	{
		minHDResolution = 999999;
	}
	
	/// <summary>
	/// With the default of 12000, a 2560x1600 screen returns false; only a width or height of at
	/// least 12000 pixels returns true.
	/// </summary>
	public static bool NeedHiResUI()
	{
		notify.Info("Device height = " + Screen.height + "   Device width = " + Screen.width + "MinRes = "+ minHDResolution);
		if ((Screen.height >= minHDResolution) || (Screen.width >= minHDResolution))
		    return true;
		
		return false;
	}

	/// <summary>
	/// Maps Unity's SystemLanguage name to a game language: Portuguese becomes Brazilian
	/// Portuguese, and any unlisted language becomes English.
	/// </summary>
	public static Language GetUnityLanguage ()
	{
		string language = Application.systemLanguage.ToString ();
		switch (language) 
		{
			case "Chinese": return Language.CHINESE_TRADITIONAL;
			case "English": return Language.ENGLISH_NTSC;
			case "French": return Language.FRENCH_NTSC;
			case "Dutch": return Language.DUTCH;
			
			case "German": return Language.GERMAN;
			case "Italian": return Language.ITALIAN;
			
			case "Spanish": return Language.SPANISH_NTSC;
			
			case "Russian": return Language.RUSSIAN;
			
			case "Japanese": return Language.JAPANESE;
			
			case "Korean": return Language.KOREAN;
			
			case "Portuguese": return Language.PORTUGUESE_BRAZILIAN;
		}
		
		// default to english
		return Language.ENGLISH_NTSC;
	}

    // This is used by some static classes, which don't know which SystemManager to use.
    public static Language GetDeviceLanguageStatic()
    {
        return SystemManager.Instance.GetDeviceLanguage();
    }

	public virtual Language GetDeviceLanguage ()
	{
		return GetUnityLanguage ();
	}	
	
	/// <summary>
	/// Drops as many leading characters as kOperatingSystemNameIOS has from the OS string; a
	/// shorter string throws, is logged as a warning and yields null.
	/// </summary>
	public static string GetOSVersion ()
	{
		string returnVal = null;
		
		try
		{
			string operatingSystemName = SystemInfo.operatingSystem;
			returnVal = SystemInfo.operatingSystem.Substring(kOperatingSystemNameIOS.Length, operatingSystemName.Length - kOperatingSystemNameIOS.Length);
		}
		catch(System.Exception e)
		{
			notify.Warning("GetOSVersion exception " + e.Message);
		}
		
		return returnVal;
	}
	
	public static string GetLocalizedBundleName ()
	{
		// assumes if language is not en (english) then we are localized
		return GetLocalizedBundleName(TextManager.Instance.CurrentLanguage);
	}

	/// <summary>
	/// Only the five listed languages have a bundle name; any other language returns an empty
	/// string.
	/// </summary>
	public static string GetLocalizedBundleName (Language ln)
	{
		// assumes if language is not en (english) then we are localized
		string localizedBundleString = string.Empty;

		switch (ln)
		{
			case Language.CHINESE_SIMPLE:
				localizedBundleString = "localchinesesimple";
				break;
			case Language.CHINESE_TRADITIONAL:
				localizedBundleString = "localchinesetraditional";
				break;
			case Language.KOREAN:
				localizedBundleString = "localkorean";
				break;
			case Language.JAPANESE:
				localizedBundleString = "localjapanese";
				break;
			case Language.RUSSIAN:
				localizedBundleString = "localrussian";
				break;
		}

		return localizedBundleString;
	}
	
	/// <summary>
	/// Changes the tier for later feature queries without reapplying quality settings.
	/// </summary>
	public static void ForceDeviceGeneration(DeviceGeneration forcedDevice)
	{
		deviceGeneration = forcedDevice;
	}
	
	public static string GetFarmPrefabSuffix ()
	{
		return string.Empty;
	}
	
	/// <summary>
	/// For example, LowEnd yields "_lo" and MedEnd yields an empty suffix.
	/// </summary>
	public static string GetBackgroundSetPrefabSuffix ()
	{
		string suffix = string.Empty;
		
		// the only lower quality version of these background parts is for iPhone4
		if (deviceGeneration == DeviceGeneration.iPodTouch4 || deviceGeneration == DeviceGeneration.iPhone4 || deviceGeneration == DeviceGeneration.LowEnd)
		{
			suffix = "_lo";
		}
		
		return suffix;
	}
	
	/// <summary>
	/// False for iPodTouch4, iPhone4 and LowEnd; UseDepthCamera returns the same value, so the two
	/// always change together.
	/// </summary>
	public static bool UseRealTimeShadows()
	{
		bool realTimeShadows = true;
		
		// on iPod4 and iPhone4 they only get blob shadows
		if (deviceGeneration == DeviceGeneration.iPodTouch4 || deviceGeneration == DeviceGeneration.iPhone4 || deviceGeneration == DeviceGeneration.LowEnd)
		{
			realTimeShadows = false;
		}
		
		return realTimeShadows;
	}
	
	public static bool UseDepthCamera()
	{
		return UseRealTimeShadows();
	}
	
	// DEPRECATED, no non-iPads can have farms, but if we go back then they are clearly not high enough performing
	public static int MaxAnimalsPerFarm()
	{
		// The result is either 100 or 0, with no value in between for any tier.
		int maxAnimals = 100;
		
		// iPod 4 and iPhone 4 computers can't handle 100 animals yelling simultaneously
		if (deviceGeneration == DeviceGeneration.iPodTouch4 || deviceGeneration == DeviceGeneration.iPhone4 || deviceGeneration == DeviceGeneration.LowEnd)
		{
			maxAnimals = 0;
		}
		
		return maxAnimals;
	}
	
	// should the map present idle animals walking around
	public static bool PlayMapPresentIdle()
	{
        bool playMapPresentIdle = true;
		
		// iPod 4 and iPhone 4 computers can't handle 100 animals yelling simultaneously
		if (deviceGeneration == DeviceGeneration.iPodTouch4 || deviceGeneration == DeviceGeneration.iPhone4 || deviceGeneration == DeviceGeneration.LowEnd)
		{
            playMapPresentIdle = false;
		}
		
		return playMapPresentIdle;
	}
	
	// should game remove the farm when we don't see it?
	public static bool DisableFarmWhenInvisible ()
	{
		// Always returns true, whatever the tier.
		bool disableFarm = false;

        disableFarm = true;
		
		return disableFarm;
	}
	
	// false means scene will be added and remove from the world when targeted
	// true means the scene will allow both scenes to be in memory at the same time
	public static bool AllowScenesAlwaysInMemory()
	{
		bool allowScenesAlwaysInMemory = true;

		// iPhone4 is not in this list, so it keeps both scenes in memory.
		if (deviceGeneration == DeviceGeneration.iPodTouch4 || deviceGeneration == DeviceGeneration.LowEnd)
		{
			allowScenesAlwaysInMemory = false;
		}
		
		return allowScenesAlwaysInMemory;
	}
	
	/// <summary>
	/// Once ForceBatching sets these, the override beats the tier rules for grids and characters
	/// for the rest of the run, as nothing in this class clears it.
	/// </summary>
	private static bool DoBatchingOverride = false;
	private static bool DoBatchingOverrideValue = false;
	
	public static void ForceBatching(bool enabled)
	{
		DoBatchingOverride = true;
		DoBatchingOverrideValue = enabled;
	}
	
	private static bool _allowBatchingForGrid()
	{		
		bool batching = true;
		if (DoBatchingOverride)
		{
			batching = DoBatchingOverrideValue;
		}
        else if (deviceGeneration == DeviceGeneration.iPodTouch4 || deviceGeneration == DeviceGeneration.iPhone4)
		{
			// Read from Settings under ipod4-batching, with false passed as the default.
			batching = Settings.GetBool("ipod4-batching", false);
		}
        else if (deviceGeneration == DeviceGeneration.LowEnd)
        {
            batching = false;
        }
		
		return batching;
	}
	
	private static bool _allowBatchingForCharacter()
	{
		bool batching = true;
		if (DoBatchingOverride)
		{
			batching = DoBatchingOverrideValue;
		}
		else
		{
			// The three tiers SystemAndroidManager produces all disable character batching; any
			// other generation, including Unsupported, keeps it.
			switch (deviceGeneration)
			{
				case DeviceGeneration.LowEnd:
				case DeviceGeneration.MedEnd:
				case DeviceGeneration.HighEnd:
                    batching = false;
					break;
				default:
					batching = true;
					break;
			}
		}
		
		
		return batching;
	}
	
	public static bool AllowBatching(ShaderBatch.BatchedObjectTypes objType)
	{
		bool batching = true;
		switch(objType)
		{
			case (ShaderBatch.BatchedObjectTypes.Grid):
				batching = _allowBatchingForGrid();
				break;
			case (ShaderBatch.BatchedObjectTypes.Character):
				batching = _allowBatchingForCharacter();
				break;
			
			// Unknown and any unlisted type allow batching; unlisted types also log a warning.
			case (ShaderBatch.BatchedObjectTypes.Unknown):
				batching = true;
				break;
			default:
				notify.Warning("add missing case for: " + objType);
				batching = true;
				break;
		}
		return batching;
	}
	
	public static bool AllowGrass()
	{
		if (forceNoGrass) return false;
		bool grass = true;
		// MedEnd is excluded too, so only HighEnd and the remaining generations get grass, and
		// forceNoGrass overrides even those.
		if (deviceGeneration == DeviceGeneration.iPodTouch4 || deviceGeneration == DeviceGeneration.iPhone4 || deviceGeneration == DeviceGeneration.LowEnd  || deviceGeneration == DeviceGeneration.MedEnd)
		{
			grass = false;
		}
		
		return grass;
	}

	/// <summary>
	/// The base ResetQualityLevel, UpdateLoadStatus and ExitApp do nothing; subclasses override
	/// them to supply the behaviour.
	/// </summary>
	public virtual void ResetQualityLevel ()
	{

	}
	
	public virtual void UpdateLoadStatus (int status)
	{

	}
	
	public virtual int GetLoadStatus ()
	{
		return 1;
	}

	public  virtual void ExitApp(){

	}
	
}
