/*
 * Stands in for the ad SDK when running in the Unity editor, or anywhere when ForceUseEditor is
 * set. Interstitials are only logged, while rewards and banners switch mock UI objects on or off.
 * Notify is created once in Awake and shared by every instance, so Awake must run before any
 * logging method.
 */
using UnityEngine;

public class BurstlyEditorManager : BurstlyManager {
	/* Interstitial mock UI management */
	public GameObject _BurstlyIntEditorUI;
	public GameObject _BurstlyRewardEditorUI;
	
	/* Banner mock UI management */
	public GameObject _BurstlyBannerEditorUI;
	
	private static Notify notify = null;
	
	public override void Awake()
	{
		if(notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
	
		base.Awake();
	}
	
	public override bool IsCurrentPlatform()
	{
		// The forced path returns without assigning platform; only the editor path sets it to
		// "google".
		if(BurstlyManager.ForceUseEditor)
			return true;
		else if(Application.isEditor)
		{
			platform = "google";
			return true;
		}
		else
			return false;
	}

	public override void Init ()
	{
		base.Init ();
	}

	// Interstitial mock
	public override void ShowInterstitial(BurstlyZoneID zoneName, string customTargeting = "")
	{
		notify.Info("ShowInterstitial called, zone = " + zoneName + " id = " + zoneIDs[(int)zoneName] + " cust target = " + customTargeting);
	}
	
	// Reward mock
	public override void ShowRewards(string customTargeting = "")
	{
		if(_BurstlyRewardEditorUI  != null)
		{
			NGUITools.SetActive(_BurstlyRewardEditorUI, true);
		}
	}
	
	// Banner mock
	public override void ShowBannerAd(BurstlyZoneID zoneName, bool show = true, string customTargeting = "")
	{
		notify.Info("ShowBannerAd called, zone = " + zoneName + " show = " + show + " id = " + zoneIDs[(int)zoneName]);
	
		// Hiding obeys the same setting, so with banners turned off a mock banner that is already
		// showing stays visible.
		if(Settings.GetBool("show-banner-ads", true))
    	{
			if(_BurstlyBannerEditorUI != null)
			{
				NGUITools.SetActive(_BurstlyBannerEditorUI, show);
			}
		}
	}
	
	/// <summary>
	/// Hides the interstitial mock panel; a null panel is ignored.
	/// </summary>
	public void OnBtnClose()
	{
		if(_BurstlyIntEditorUI != null)
		{
			_BurstlyIntEditorUI.SetActive(false);
		}
	}
	
}
