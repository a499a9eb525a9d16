/*
 * Base class and static entry point for A/B testing. Each platform subclass sits on a GameObject,
 * and Awake keeps the first matching one as the persistent Instance, disables non-matching ones
 * and destroys later duplicates. Callers run InitStatic once Instance exists and can pass an
 * object that receives an ABTestingInitDone message. OnInitDone records the outcome in
 * IsDataReady. The static getters fall back to the given default when there is no instance, and
 * the base getters always return it.
 */
using UnityEngine;

public class ABTestManager : MonoBehaviour
{
    private static Notify notify = null;

    public static bool ForceUseEditor = false;

    public static bool useIntegration = false;

    public static ABTestManager Instance = null;
    public static bool IsDataReady = false;
    protected static GameObject messageObj = null;

    protected string AppIDIntegration = "AppIDIntegrationNotSet";
    protected string SecretIntegration = "SecretIntegrationNotSet";
    protected string AppIDProduction = "AppIDProductionNotSet";
    protected string SecretProduction = "SecretProductionNotSet";

    public static string GetUserID()
    {
        // The user ID is the string stored under DMID. A missing key and an empty stored value
        // both give string.Empty, which the Android Init treats as not ready.
        if (PlayerPrefs.HasKey("DMID")) {
            string deviceID = PlayerPrefs.GetString("DMID", string.Empty);
            return deviceID;
        } else {
            return string.Empty;
        }
    }
    
    public virtual bool IsCurrentPlatform()
    {
        return false;
    }
    
    protected virtual void Awake()
    {
		if (notify == null) {
			notify = new Notify(typeof(ABTestManager).Name);
		}
		
        // This is read before the platform check, so every manager's Awake refreshes
        // useIntegration, including managers that then disable themselves.
        useIntegration = Settings.GetBool("abtesting-use-integration", false);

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
    }
    
    public virtual void Init()
    {
        OnInitDone(false); //this is to clear dependencies, its the safest way to get through StartupWizard
    }

    public static void InitStatic(GameObject msgObj = null)
    {
        messageObj = msgObj;
        // Throws if no manager claimed Instance in Awake.
        Instance.Init();
    }
    
    public virtual void OnInitDone(bool success)
    {
        IsDataReady = success;
        
        notify.Info("ABTesting Init returns " + success.ToString());
        if (messageObj != null) {
            // SendMessage requires a receiver by default, so it logs an error if nothing on
            // messageObj has an ABTestingInitDone method.
            messageObj.SendMessage("ABTestingInitDone", success);
        }
    }
    
    public static int GetIntStatic(string content, string key, int defaultval)
    {
        if (Instance == null)
            return defaultval;
        
        return Instance.GetInt(content, key, defaultval);
    }
    
    public virtual int GetInt(string content, string key, int defaultval)
    {
        return defaultval;
    }
    
    public static float GetFloatStatic(string content, string key, float defaultval)
    {
        if (Instance == null)
            return defaultval;
        
        return Instance.GetFloat(content, key, defaultval);
    }
    
    public virtual float GetFloat(string content, string key, float defaultval)
    {
        return defaultval;
    }
    
    public static string GetStringStatic(string content, string key, string defaultval)
    {
        if (Instance == null)
            return defaultval;
        
        return Instance.GetString(content, key, defaultval);
    }
    
    public virtual string GetString(string content, string key, string defaultval)
    {
        return defaultval;
    }
}
