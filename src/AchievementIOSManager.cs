/*
 * Claims the achievement singleton only in an iPhone player with ForceUseEditor off. It keeps the
 * base behaviour, so Init only stores the callback and lookups return 0.
 */
using UnityEngine;

public class AchievementIOSManager : AchievementManager
{
    string mGameCenterId;
    string mGameCenterName;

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
            return false;
        }
        
        return Application.platform == RuntimePlatform.IPhonePlayer;
    }
}
