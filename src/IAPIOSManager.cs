/// <summary>
/// Store manager that takes the platform only on iOS players and otherwise keeps the base class's
/// simulated purchase flow.
/// </summary>
public class IAPIOSManager : IAPManager
{
	public string[] productIDs;
	
	private new static Notify notify = null;
	
	public override bool IsCurrentPlatform()
	{
		if ( UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer )
		{
			return true;
		}
		
		return false;
	}
}
