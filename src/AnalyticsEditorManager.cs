/*
 * Active whenever running in the editor, where it takes the analytics singleton and runs the base
 * Init to create the timed-event table. Every logging override is empty, so events are dropped
 * while timers still work.
 */
using UnityEngine;

public class AnalyticsEditorManager : AnalyticsManager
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
        return Application.isEditor;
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
