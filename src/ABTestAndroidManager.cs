/*
 * Runs A/B-test setup and value lookups on Android by calling a Java bridge object that it gets
 * from the game activity class's static getInstance. Awake picks the app ID and secret pair for
 * the store named in the "android-store" setting, then lets the base Awake decide whether this
 * component becomes the singleton. Init passes the activity, application context, user ID,
 * credentials and this GameObject's name to the bridge, and the result comes back through
 * _ABTestingInitDone. Until that result marks data ready, each getter returns its default.
 */
using UnityEngine;

public class ABTestAndroidManager : ABTestManager
{
    private AndroidJavaObject currentActivity;
    private AndroidJavaObject _bridge;
	private static Notify notify = null;
    protected override void Awake()
    {
		if (notify == null) {
			notify = new Notify(GetType().Name);
		}
		
        // Credentials are set before base.Awake runs. A store other than google or amazon keeps
        // the base class's NotSet defaults and only logs an error.
        if (Settings.GetString("android-store", string.Empty) == "google") {
			AppIDIntegration = "GOOGLE_INTEGRATION_APP_ID";
			SecretIntegration = "GOOGLE_INTEGRATION_SECRET";
	        AppIDProduction = "GOOGLE_PRODUCTION_APP_ID";
			SecretProduction = "GOOGLE_PRODUCTION_SECRET";
		} else if (Settings.GetString("android-store", string.Empty) == "amazon") {
			AppIDIntegration = "AMAZON_INTEGRATION_APP_ID";
			SecretIntegration = "AMAZON_INTEGRATION_SECRET";
	        AppIDProduction = "AMAZON_PRODUCTION_APP_ID";
			SecretProduction = "AMAZON_PRODUCTION_SECRET";
		} else {
			notify.Error("unknown android store " + Settings.GetString("android-store", string.Empty));
		}

        base.Awake();
    }
    
    public override bool IsCurrentPlatform()
    {
        if (ForceUseEditor) {
            return false;
        }
        
        return Application.platform == RuntimePlatform.Android;
    }
    
    public override void Init()
    {
        string userID = GetUserID();

        // GetUserID yields empty when no DMID is stored, and init then reports failure at once, so
        // messageObj still gets ABTestingInitDone with false.
        if (userID == string.Empty) {
            Debug.LogWarning("DMOID notready for ABTEsting");
            OnInitDone(false);
            return;
        }
        
        AndroidJavaClass jcUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        currentActivity = jcUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject appContent = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
        
        AndroidJavaClass jMatchStackerActivity = new AndroidJavaClass("com.cytera.matchstacker.MatchStackerActivity"); 
        _bridge = jMatchStackerActivity.CallStatic<AndroidJavaObject>("getInstance");

        // The trailing int tells the bridge which credential set is in use: 1 with the integration
        // pair, 0 with production.
        if (useIntegration) {
            _bridge.Call(
                        "InitABTesting",
                        currentActivity, appContent, ABTestManager.GetUserID(), AppIDIntegration, SecretIntegration, gameObject.name, "_ABTestingInitDone", 1);
        } else {
            _bridge.Call(
                        "InitABTesting",
                        currentActivity, appContent, ABTestManager.GetUserID(), AppIDProduction, SecretProduction, gameObject.name, "_ABTestingInitDone", 0);
        }
    }

    /// <summary>
    /// Named by the GameObject name and method name passed in Init. Only the string "0" counts as
    /// success; any other result leaves IsDataReady false.
    /// </summary>
    public void _ABTestingInitDone(string result)
    {
        OnInitDone(result == "0");
    }

    public override int GetInt(string content, string key, int defaultval)
    {
        int ret = defaultval;
        // Returning early before a successful init keeps lookups from calling through a bridge
        // that may not be assigned yet.
        if (!IsDataReady)
            return ret;
        
        ret = _bridge.Call<int>("ABTestingGetIntResult",content, key, defaultval);
        
        return ret;
    }
    
    public override float GetFloat(string content, string key, float defaultval)
    {
        float ret = defaultval;
        if (!IsDataReady)
            return ret;
            
        ret = _bridge.Call<float>("ABTestingGetFloatResult", content, key, defaultval);
        return ret;
    }
    
    public override string GetString(string content, string key, string defaultval)
    {
        string ret = defaultval;
        if (!IsDataReady)
            return ret;

        ret = _bridge.Call<string>("ABTestingGetStringResult", content, key, defaultval);
        
        return ret;
    }
}
