/*
 * Active in an iPhone player, where it takes the analytics singleton and runs the base Init. Every
 * logging and network override is empty, so events built by the static helpers are discarded
 * there, while timers still work.
 */
using UnityEngine;

public class AnalyticsIOSManager : AnalyticsManager
{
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
        return Application.platform == RuntimePlatform.IPhonePlayer;
    }
    
    public override void Init()
    {
        base.Init();
	}
    
    public override void SetCanUseNetwork(bool canUseNetwork)
	{
	}
	
	public override void LogEvent(string eventType)
	{
	}
	
	public override void LogEventWithContext(string eventType, string parameters)
	{
	}
	
	public override void LogEventWithContextAndChild(string eventType, string parameters, string childKey, string childparameters)
	{
	}
}
