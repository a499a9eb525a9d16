/*
 * Handles A/B testing outside Android and iPhone players, or anywhere when ForceUseEditor is set.
 * Init only logs the settings and user ID, and then the base Init reports failure, so every lookup
 * returns its default.
 */
using UnityEngine;

public class ABTestEditorManager : ABTestManager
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

        if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            return false;
        else
            return true;
    }
    
    public override void Init()
    {
        notify.Info("Initializing ABTesting from editor, useIntegration = " + useIntegration.ToString() + " UID = " + GetUserID());
        base.Init();
    }
}
