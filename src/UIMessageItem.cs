using UnityEngine;

using static FacebookSELLARIA;

// One inbox row: the sender's photo and name (a friend row) and the message text. Gifts are taken
// in by AcceptMessage; requests are answered by the list.
public class UIMessageItem : UIAskFriendItem
{
	public Message messageData;
	public new UIControlMessages uiControl;
	public UISysFontLabel messageText;

	private static Notify notify = null;

	public void Init(Message indata)
	{
		messageData = indata;
		Init(new UserInfo(indata.FromId, indata.FromName));
		if (messageText != null)
		{
			messageText.Text = GetMessageString(PlayerProfileData.GetMessageType(indata), indata.FromName);
		}
	}

	// A carrot gift adds a life and counts toward today's cap ("CarrotToday" for "CarrotDate"); an
	// apple gift adds a ticket. The message leaves the inbox. True when the profile must be saved.
	public bool AcceptMessage()
	{
		switch (PlayerProfileData.GetMessageType(messageData))
		{
			case MessageTypes.SEND_ENERGY:
				GameData.Instance.PlayerInfo.AddLife(1);
				string today = DMUtils.DateToString(System.DateTime.Now);
				int taken = (PlayerPrefs.GetString("CarrotDate", string.Empty) == today) ? PlayerPrefs.GetInt("CarrotToday", 0) : 0;
				PlayerPrefs.SetString("CarrotDate", today);
				PlayerPrefs.SetInt("CarrotToday", taken + 1);
				break;
			case MessageTypes.SEND_TICKET:
				GameData.Instance.PlayerInfo.AddTicket();
				break;
			default:
				if (notify == null)
				{
					notify = new Notify(GetType().Name);
				}
				notify.Warning("Message type can't be accepted: " + messageData.Data);
				return false;
		}
		return PlayerProfileData.Instance.RemoveMessage(messageData);
	}

	protected override void OnPhotoDone()
	{
		uiControl.list.OnLoadPhotoDone();
	}
}
