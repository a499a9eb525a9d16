using UnityEngine;

// On the __MIGS object beside the MIGS service: passes later MIGS replies (the friends leaderboard) to the registered handlers.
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

	// The raw "code::payload" leaderboard reply.
	public void _GetLeaderboardHandler(string message)
	{
		if (migsEvent != null)
		{
			migsEvent(MIGSEvent.GET_LEADERBOARD, message);
		}
	}

	// A category's store items (all for ""), one JSON each: the server's cached list, else the shipped store.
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
