/*
 * Runs the ask-friends screen: each show resets the selection and the request type from the
 * property list, links the list to its scroll bar and the Facebook element to this screen, and
 * shows either the login group or the friend list depending on the connection. Sending hands the
 * chosen request type to the list and closes the screen; the out transition ends by popping it
 * from the screen stack.
 */
using UnityEngine;
using System.Collections.Generic;

// "AskFriends" screen: ask Facebook friends for carrots, or for apples (messageType=REQUEST_TICKET).
public class UIControlAskFriend : UIControlBase
{
	public static UIControlAskFriend Instance;

	public UIElementAskFriendList list = null;
	public UIElementScrollBar scrollBar = null;
	public GameObject fbGroup = null;
	protected UIElementCheckBox checkBox;

	private MessageTypes requestType = MessageTypes.REQUEST_ENERGY;
	private bool allChecked;

	private static Notify notify = null;

	public override void LoadUI(Dictionary<string, string> propertyList)
	{
		base.LoadUI(propertyList);

		list = (UIElementAskFriendList)FindElement("PanelAskFriendDrag", true);
		checkBox = (UIElementCheckBox)FindElement("PanelAskFriendsAll", true);
		scrollBar = (UIElementScrollBar)FindElement("PanelAskFriendSlider", true);
		fbGroup = FindElementObject("PanelFacebookLogin", true);
	}

	public override void EnableUI(Dictionary<string, string> propertyList)
	{
		base.EnableUI(propertyList);

		allChecked = false;
		requestType = MessageTypes.REQUEST_ENERGY;
		// Only the exact name of REQUEST_TICKET switches to apples; a missing or different value
		// keeps carrots.
		if (propertyList != null && propertyList.ContainsKey("messageType") && propertyList["messageType"] == MessageTypes.REQUEST_TICKET.ToString())
		{
			requestType = MessageTypes.REQUEST_TICKET;
		}

		if (list != null)
		{
			UIDraggablePanel d = list.gameObject.GetComponent<UIDraggablePanel>();
			if (d != null && scrollBar != null)
			{
				d.verticalScrollBar = scrollBar.scrollBar;
			}
		}

		UIElementFB fb = (fbGroup != null) ? fbGroup.GetComponent<UIElementFB>() : null;
		if (fb != null)
		{
			fb.callBackScript = this;
			fb.callBackMethod = "OnFBConnected";
			fb.UpdateConnectState(ScreenType.ST_AskFriends.ToString(), false);
		}
		else
		{
			notify.Error("There is no facebook element in this screen.");
		}

		if (FacebookSELLARIA.Instance.IsConnected)
		{
			NGUITools.SetActive(fbGroup, false);
		}
		else
		{
			// The list stays hidden until OnFBConnected reports a successful login and loads the
			// friends.
			NGUITools.SetActive(list.gameObject, false);
		}

		playScreenTransition(true, string.Empty);
	}

	public void OnFBConnected(bool success)
	{
		if (list != null && success)
		{
			NGUITools.SetActive(list.gameObject, true);
			list.LoadFriends();
		}
	}

	public void OnSelectAllClicked()
	{
		// The first click selects all and the next clears all; the flag starts false again on each
		// show.
		allChecked = !allChecked;
		checkBox.SetChecked(allChecked);
		// Reaches every descendant with a SetSelected receiver, the friend rows included.
		gameObject.BroadcastMessage("SetSelected", (object)allChecked);
	}

	public void OnSendClicked()
	{
		// Closes whether or not any friend was selected, since the list's result is not checked.
		list.SendRequests(requestType);
		OnBtnClose();
	}

	public override bool OnBtnClose()
	{
		if (!base.OnBtnClose())
		{
			return false;
		}
		// Blocks further input until the out transition ends in OnTransitionOutEnd.
		isInTransition = true;
		playScreenTransition(false, "OnTransitionOutEnd");
		return true;
	}

	protected override void Awake()
	{
		// The logger is static, so the first instance creates it and later ones reuse it.
		if (notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
		base.Awake();
		Instance = this;
	}

	public void OnTransitionOutEnd()
	{
		UIManagerMS.Instance.PopScreen();
	}

	public override void OnEscapeButtonClickedHigh()
	{
		// Only the top screen reacts, and setting escapeHandled keeps other handlers from acting
		// on the same press.
		if (UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled)
		{
			OnBtnClose();
			UIManagerMS.escapeHandled = true;
		}
	}
}
