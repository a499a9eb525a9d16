/*
 * Forwards analytics calls on Android to an object fetched through the game activity class's
 * static getInstance. Init runs from the base Awake once this component becomes the singleton. It
 * first resets the timed-event table and then looks up the Java object. If that lookup yields
 * null, an error is logged and each logging method does nothing.
 */
using UnityEngine;

public class AnalyticsAndroidManager : AnalyticsManager
{
    private static AndroidJavaObject cls_MatchStacker = null;

    private static Notify notify = null;

    protected override void Awake()
    {
		if (notify == null) {
			notify = new Notify(GetType().Name);
		}
		
        base.Awake();
    }
    
    public override bool IsCurrentPlatform()
    {
        bool isCurrentPlatform;
        isCurrentPlatform = (Application.platform == RuntimePlatform.Android);
        return isCurrentPlatform;
    }
    
    public override void Init()
    {
        base.Init();
        
        using (AndroidJavaClass jMatchStackerActivity = new AndroidJavaClass("com.cytera.matchstacker.MatchStackerActivity")) {
            if (jMatchStackerActivity != null) {
                cls_MatchStacker = jMatchStackerActivity.CallStatic<AndroidJavaObject>("getInstance");
            }
        }

        if (cls_MatchStacker == null) {
            notify.Error("could not find matchstackeractivity object");
        }
    }

	public override void SetCanUseNetwork(bool canUseNetwork)
	{
		if (cls_MatchStacker != null)
			cls_MatchStacker.Call("setAnalyticsCanUseNetwork", canUseNetwork);
	}
	
	public override void LogEvent(string eventType)
	{
		if (cls_MatchStacker != null)
			cls_MatchStacker.Call("logAnalyticsEvent", eventType);
	}
	
	public override void LogEventWithContext(string eventType, string parameters)
	{
		if (cls_MatchStacker != null)
			cls_MatchStacker.Call("logAnalyticsEventWithDictionary", eventType, parameters);
	}
	
	/// <summary>
	/// The child key and its parameter string are passed as separate arguments. LogPaymentAction
	/// uses this to attach the item under "item".
	/// </summary>
	public override void LogEventWithContextAndChild(string eventType, string parameters, string childKey, string childparameters)
	{
		if (cls_MatchStacker != null)
			cls_MatchStacker.Call("logAnalyticsEventWithChildDictionary", eventType, parameters, childKey, childparameters);
	}
}
