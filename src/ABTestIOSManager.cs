/*
 * Supplies the iOS credential pair and claims the singleton only in an iPhone player with
 * ForceUseEditor off. It keeps the base Init and getters, so init reports failure and lookups
 * return their defaults.
 */
using UnityEngine;

public class ABTestIOSManager : ABTestManager {

    private static Notify notify = null;

	protected override void Awake()
	{
		if (notify == null) {
			notify = new Notify(GetType().Name);
		}
		
		AppIDIntegration = "IOS_INTEGRATION_APP_ID";
		SecretIntegration = "IOS_INTEGRATION_SECRET";
        AppIDProduction = "IOS_PRODUCTION_APP_ID";
		SecretProduction = "IOS_PRODUCTION_SECRET";
		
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
