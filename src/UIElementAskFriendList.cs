/*
 * Fills a grid with one row per Facebook friend, fetched when the element is enabled while
 * connected or when the screen reports a login. Photos of the new rows load on the next Update
 * after they are added. Sending collects the selected rows' ids and sends one Facebook request to
 * all of them, with an analytics event.
 */
using System.Collections.Generic;
using UnityEngine;

using static FacebookSELLARIA;

// The friends the player can ask for carrots or apples: one UIAskFriendItem row per Facebook friend.
public class UIElementAskFriendList : UIElementBase
{
	public GameObject ItemPrefab;
	public UIPanel panel;
	public UIGrid grid;

	private bool delayLoadPhoto = false;

	private static Notify notify = null;

	protected override void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
		base.Awake();
	}

	public override void Enable(Dictionary<string, string> propertyList)
	{
		base.Enable(propertyList);
		if (FacebookSELLARIA.Instance.IsConnected)
		{
			LoadFriends();
		}
	}

	public void LoadFriends()
	{
		foreach (UIAskFriendItem item in grid.GetComponentsInChildren<UIAskFriendItem>())
		{
			// Deactivated before the deferred Destroy so that later scans in this frame, which
			// skip inactive objects, no longer see the old row.
			item.gameObject.SetActive(false);
			Destroy(item.gameObject);
		}

		// The icon stays until the friends call answers, whether it succeeds or not.
		Controller.ShowLoadingIcon(true);
		FacebookSELLARIA.Instance.GetFriends(delegate(RequestResult result, List<UserInfo> friends)
		{
			Controller.ShowLoadingIcon(false);
			if (result != RequestResult.Success || friends == null)
			{
				// On failure the grid stays empty, since the old rows are already gone.
				notify.Warning("Get friends failed " + result);
				return;
			}
			foreach (UserInfo friend in friends)
			{
				AddItem(friend);
			}
			grid.Reposition();
			gameObject.GetComponent<UIDraggablePanel>().ResetPosition();
			// Photos load on the next Update rather than inside this callback.
			delayLoadPhoto = true;
		});
	}

	public void AddItem(UserInfo friend)
	{
		GameObject Item = NGUITools.AddChild(grid.gameObject, ItemPrefab);
		panel.AddWidget(Item.GetComponent<UIWidget>());
		UIAskFriendItem itemScript = Item.GetComponent<UIAskFriendItem>();
		itemScript.Init(friend);
		// The cast requires this list to sit under an ask-friends screen.
		itemScript.uiControl = (UIControlAskFriend)controller;
		Item.SetActive(true);
		UIManagerMS.SetEventMessageObjectAsRoot(Item);
	}

	// Sends one request to every selected friend; false when none is selected.
	public bool SendRequests(MessageTypes type)
	{
		List<string> ids = new List<string>();
		foreach (UIAskFriendItem item in gameObject.GetComponentsInChildren<UIAskFriendItem>())
		{
			if (item.IsSelected)
			{
				ids.Add(item.itemData.id);
			}
		}
		if (ids.Count == 0)
		{
			return false;
		}
		// Two selected friends with ids 12 and 34 are logged as "12,34".
		string friendIDs = string.Join(",", ids.ToArray());
		AnalyticsManager.LogGameAction("hub", type == MessageTypes.REQUEST_TICKET ? "apple" : "carrot", "ask_friends", friendIDs, -1);
		FacebookSELLARIA.Instance.SendRequestTo(ids.ToArray(), GetMessageString(type, PlayerProfileData.Instance.Name), type.ToString(), delegate(RequestResult result)
		{
			// The result is only logged; the caller has already been given true.
			notify.Info("Ask friends result " + result);
		});
		return true;
	}

	// Rows whose photo is loaded are skipped, so each call loads the rest.
	public void OnLoadPhotoDone()
	{
		foreach (UIAskFriendItem item in gameObject.GetComponentsInChildren<UIAskFriendItem>())
		{
			if (!item.isPhotoLoaded)
			{
				item.UpdatePhoto();
			}
		}
	}

	void Update()
	{
		if (delayLoadPhoto)
		{
			// Cleared first, so the photos load once for each friends fetch.
			delayLoadPhoto = false;
			OnLoadPhotoDone();
		}
	}
}
