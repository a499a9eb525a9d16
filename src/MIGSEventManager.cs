using UnityEngine;

/// <summary>
/// Lives on the __MIGS object beside the MIGS service and passes MIGS replies that arrive later
/// (the friends leaderboard) to whoever registered for them.
/// </summary>
public class MIGSEventManager : MonoBehaviour
{
	public delegate void MIGSEventHandler(MIGSEvent evn, object data);

	public static MIGSEventManager Instance { get; set; }

	private event MIGSEventHandler migsEvent;

	public void Init()
	{
		Instance = this;
		migsEvent = null;
	}

	public void RegisterForMIGSEvent(MIGSEventHandler handler)
	{
		migsEvent += handler;
	}

	public void UnRegisterForMIGSEvent(MIGSEventHandler handler)
	{
		migsEvent -= handler;
	}

	/// <summary>
	/// Gets the raw "code::payload" leaderboard reply.
	/// </summary>
	public void _GetLeaderboardHandler(string message)
	{
		if (migsEvent != null)
		{
			migsEvent(MIGSEvent.GET_LEADERBOARD, message);
		}
	}

	/// <summary>
	/// The store items of a category (all for an empty one), one JSON string each: the server's
	/// list as last cached, or the store shipped with the game while none is cached yet.
	/// </summary>
	public static string[] LoadStoreItemsToStringsByCategory(string category)
	{
		string[] items;
		MIGSInterface.Result result = MIGSInterface.Instance.GetStoreItems(category, out items);
		if (result != MIGSInterface.Result.Success)
		{
			MIGSInterface.Instance.GetStoreItemsRes(category, false, out items);
		}
		return items;
	}
}
