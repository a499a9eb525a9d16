using UnityEngine;

/// <summary>
/// iOS manager that only claims its platform and keeps orientation handling empty.
/// </summary>
public class BurstlyIOSManager : BurstlyManager
{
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
		// ForceUseEditor takes precedence, so the editor manager is used even on a device.
		if(BurstlyManager.ForceUseEditor)
			return false;
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			platform = "ios";
			return true;
		}
		return false;
	}

	public override void DeviceOrientationChange(ScreenOrientation neworientation)
	{
		// Nothing to do on iOS since we use a class object in Unity to hold the Burstly banner
	}

	private void PositionAd(BurstlyZoneID zonename)
	{
		// Nothing to do on iOS since we use a class object in Unity to hold the Burstly banner
	}
}
