/*
 * Handles achievements in the editor, and on Android when it is the first to claim the singleton.
 * It stores each achievement's percentage in PlayerPrefs under "ACH_" plus the ID, and a missing
 * entry reads as 0.
 */
using UnityEngine;

public class AchievementEditorManager : AchievementManager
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
        if (ForceUseEditor) {
            return true;
        }
        
        return Application.isEditor || (Application.platform == RuntimePlatform.Android);
    }
    
    public override void Init(AchievementEventHandler callback)
    {
        base.Init(callback);
        callback(true, string.Empty);
        // isReady is set only after the callback returns, so code run inside the callback still
        // sees false.
        isReady = true;
    }
    
    public override void SetAchievement(string id, float percentage)
    {
        PlayerPrefs.SetFloat("ACH_" + id, percentage);
    }
    
    public override float GetAchievement(string id)
    {
        return PlayerPrefs.GetFloat("ACH_" + id, 0f);
    }
}
