///Script that functions as a polymorphic manager for the most comman analytics operations.
///All Analytics platform specific implementations contain 
///details to handle analytics related activities.
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Base and fallback for platform analytics. Awake makes the matching subclass the single
/// persistent Instance and initializes it immediately.
/// </summary>
public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Start times keyed by event name. The dictionary is null until Init, so timer calls before
    /// then do nothing.
    /// </summary>
    private static Dictionary<string, System.DateTime> mTimedEventStartTimes;
    private static Notify notify = null;
    public static AnalyticsManager Instance = null;

    public virtual bool IsCurrentPlatform()
    {
        return false;
    }
    
    protected virtual void Awake()
    {
		if (notify == null) {
			notify = new Notify(typeof(AnalyticsManager).Name);
		}
		
        if (!IsCurrentPlatform()) {
            enabled = false;
            return;
        }
        
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
        
        // Init already runs here, so a later InitStatic recreates the dictionary and drops any
        // running timers.
        Instance.Init();
    }
    
    public virtual void Init()
    {
        mTimedEventStartTimes = new Dictionary<string, System.DateTime>();
    }
    
    public static void InitStatic()
    {
        Instance.Init();
    }

	public virtual void SetCanUseNetwork(bool canUseNetwork)
	{
	}
	
	/// <summary>
	/// These two require Instance. Unlike the Log* helpers below, they do not check for it.
	/// </summary>
	public static void LogEventStatic(string eventType)
	{
		Instance.LogEvent(eventType);
	}
	
	public virtual void LogEvent(string eventType)
	{
	}
	
	public static void LogEventWithContextStatic(string eventType, string parameters)
	{
		Instance.LogEventWithContext(eventType, parameters);
	}
	
	public virtual void LogEventWithContext(string eventType, string parameters)
	{
	}
	
	public virtual void LogEventWithContextAndChild(string eventType, string parameters, string childKey, string childparameters)
	{
	}

	/// <summary>
	/// Starting a name again overwrites its start time.
	/// </summary>
	public static void StartTimer(string eventName) {
		if (mTimedEventStartTimes != null) {
			mTimedEventStartTimes[eventName] = System.DateTime.Now;
		}
	}
	
	/// <summary>
	/// Unknown names, and calls before Init, return zero. With removeTimer false the timer restarts
	/// from now, so successive calls measure laps.
	/// </summary>
	public static System.TimeSpan GetElapsedTime(string eventName, bool removeTimer = true) {
		System.TimeSpan ret = new System.TimeSpan(0);
		
		if ((mTimedEventStartTimes != null) && mTimedEventStartTimes.ContainsKey(eventName)) {
			ret = System.DateTime.Now- mTimedEventStartTimes[eventName];
			if (removeTimer) {
				mTimedEventStartTimes.Remove(eventName);
			} else {
				mTimedEventStartTimes[eventName] = System.DateTime.Now;
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// A timer started 1.5 s ago returns 1.5.
	/// </summary>
	public static float GetElapsedTimeInSeconds(string eventName, bool removeTime = true) {
		return (float)GetElapsedTime(eventName, removeTime).TotalSeconds;
	}
		
	/// <summary>
	/// Parameters form one flat comma-separated list of alternating keys and values, joined as
	/// given with no escaping.
	/// </summary>
	private static string GetBaseParameters() {
		string parameters = "device_id,NULL";
		parameters += ",player_id,NULL";
		return parameters;
	}
	
	/// <summary>
	/// With check, only the first call per type is logged, remembered in PlayerPrefs as "FT_" plus
	/// type. Without check, every call logs.
	/// </summary>
	public static void LogFirstTime(string type, bool check = false)
	{
		// Check is to prevent repeating a firstTime log from multiple places
		if (check) {
			if (PlayerPrefs.HasKey("FT_" + type)) {
				// Fail seeking first time, return silently
				return;
			}
			
			// Log first time
			PlayerPrefs.SetInt("FT_" + type, 1);
		}
		
		// Logged as a game_action with action "ftue" and level -1.
		LogGameAction(string.Empty, "ftue", type, string.Empty, -1);
	}
	
    // Desc....... : Create Analytics event with type `game_action` 
    // Parameters.: [string] context, [string] actions, [string] type, [stringmessage], [int] level
    // Returns.....: void
	public static void LogGameAction(string context, string action, string type, string message, int level)
	{
		string parameters = GetBaseParameters();
		parameters += ",context," + context;
		parameters += ",action," + action;
		parameters += ",type," + type;
		parameters += ",message," + message;
		// Context "menu", action "tap", type "play", message "" and level 3 give
		// "device_id,NULL,player_id,NULL,context,menu,action,tap,type,play,message,,level,3".
		parameters += ",level," + level;
		
		// Only this helper warns when Instance is missing. The other helpers drop the event
		// silently.
		if (Instance) {
			Instance.LogEventWithContext("game_action", parameters);
		} else if (notify != null) {
			notify.Warning("AnalyticsManager.LogGameAction Instance is null");
		}
	}
	
	// Desc....... : Create Analytics event with type `payment_action` 
    // Parameters.: [string] currency, [string] locale, [float] amountPaid, [string] item, [string] type, [string] subtype, [string] context, [int] level, [string] receipt
    // Returns.....: void
	public static void LogPaymentAction(string currency, string locale, float amountPaid, string item,
	                                    string type, string subtype, string context, int level, string receipt)
	{
		string parameters = GetBaseParameters();
		parameters += ",currency," + currency;
		parameters += ",locale," + locale;
		parameters += ",amount_paid," + (amountPaid).ToString();
		parameters += ",type," + type;
		parameters += ",subtype," + subtype;
		parameters += ",context," + context;
		parameters += ",level," + level;
		parameters += ",receipt," + receipt;
		
		if (Instance) {
			// The item is sent as a child entry under the key "item", separate from the flat list.
			Instance.LogEventWithContextAndChild("payment_action", parameters, "item", item);
		}
	}
	
	// Desc....... : Create Analytics event with type `user_Info` 
    // Parameters.: [string] userID, [string] domainID
    // Returns.....: void
	public static void LogUserInfo(string userID, string domainID)
	{
		string parameters = GetBaseParameters();
		parameters += ",user_id," + userID;
		parameters += ",user_id_domain," + domainID;
		
		if (Instance) {
			Instance.LogEventWithContext("user_info", parameters);
		}
	}
	
    // Desc....... : Create Analytics event with type `page_view` 
    // Parameters.: [string] location, [string] pageUrl, [string] message
    // Returns.....: void
	public static void LogPageView(string location, string pageUrl, string message)
	{
		string parameters = GetBaseParameters();
		parameters += ",location," + location;
		parameters += ",page_url," + pageUrl;
		parameters += ",message," + message;
		
		if (Instance) {
			Instance.LogEventWithContext("page_view", parameters);
		}
	}
	
	// Desc....... : Create Analytics event with type `navigation_action` 
    // Parameters.: [string] buttonPressed, [string] fromLocation, [string] toLocation, [string] targetUrl
    // Returns.....: void
	public static void LogNavigationAction(string buttonPressed, string fromLocation, string toLocation, string targetUrl)
	{
		string parameters = GetBaseParameters();
		parameters += ",button_pressed," + buttonPressed;
		parameters += ",from_location," + fromLocation;
		parameters += ",to_location," + toLocation;
		parameters += ",target_url,"+ targetUrl;
		
		if (Instance) {
			Instance.LogEventWithContext("navigation_action", parameters);
		}
	}

    // Desc....... : Create Analytics event with type `timing` 
    // Parameters.: [string] location, [string] elapsedTime
    // Returns.....: void
	public static void LogTiming(string location, string elapsedTime)
	{
		string parameters = GetBaseParameters();
		parameters += ",location," + location;
		parameters += ",elapsed_time," + elapsedTime;
		
		if (Instance) {
			Instance.LogEventWithContext("timing", parameters);
		}
	}

    // Desc....... : Create Analytics event with type `test_impression` 
    // Parameters.: [string] test, [string] variant, [int] control
    // Returns.....: void
	public static void LogTestImpression(string test, string variant, int control)
	{
		string parameters = GetBaseParameters();
		parameters += ",test," + test;
		parameters += ",variant," + variant;
		parameters += ",control," + control;
		
		if (Instance) {
			Instance.LogEventWithContext("test_impression", parameters);
		}
	}
}
