using UnityEngine;

using static FacebookSELLARIA;

/// <summary>
/// One inbox row: the sender's photo and name and the message text, selected with a tap. Gifts
/// are taken in by AcceptMessage; requests are answered by the list.
/// </summary>
public class UIMessageItem : MonoBehaviour
{
	public Message messageData;
	public UIControlMessages uiControl;
	public UISprite selectedIcon;
	public UISysFontLabel friendName;
	public UISysFontLabel messageText;
	public UISprite photoSprite;
	public bool isPhotoLoaded = false;
	public bool IsSelected = false;

	private static Notify notify = null;
	void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
	}

	public void Init(Message indata)
	{
		messageData = indata;
		if (friendName != null)
		{
			friendName.Text = indata.FromName;
		}
		if (messageText != null)
		{
			messageText.Text = GetMessageString(PlayerProfileData.GetMessageType(indata), indata.FromName);
		}
		SetSelected(false);
	}

	public void SetSelected(bool t)
	{
		IsSelected = t;
		NGUITools.SetActive(selectedIcon.gameObject, t);
	}

	public void OnClicked()
	{
		SetSelected(!IsSelected);
	}

	/// <summary>
	/// A carrot gift adds a life and counts toward today's cap ("CarrotToday" for "CarrotDate"); an
	/// apple gift adds a ticket. The message leaves the inbox. True when the profile must be saved.
	/// </summary>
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
				notify.Warning("Message type can't be accepted: " + messageData.Data);
				return false;
		}
		return PlayerProfileData.Instance.RemoveMessage(messageData);
	}

	public void UpdatePhoto()
	{
		LoadPhoto(ProfileData.GetFBPhotoURL(messageData.FromId));
	}

	/// <summary>
	/// Only COMPLETE and ERROR set isPhotoLoaded, so the list hears OnLoadPhotoDone only after a
	/// load attempt has finished.
	/// </summary>
	public void PhotoEventHandler(string inURL, UtAsyncEvent inEvent, object inObject)
	{
		if (inEvent == UtAsyncEvent.COMPLETE)
		{
			isPhotoLoaded = true;
			if (inObject != null)
			{
				Texture tempTex = (Texture)inObject;
				if (!FBBHVRManager.IsValidFBPhoto(tempTex))
				{
					notify.Warning(inURL + "[[ bad FB photo]]]");
					return;
				}
				tempTex.name = messageData.FromId;
				photoSprite.atlas = UIAtlasPool.Instance.GetAtlas(tempTex);
				UIAtlasPool.SavePhotoToCache(tempTex);
			}
			else
			{
				notify.Warning("Photo load failed obj is null " + inURL);
			}
		}
		else if (inEvent == UtAsyncEvent.ERROR)
		{
			isPhotoLoaded = true;
			notify.Warning("Photo load failed " + inURL);
		}

		if (isPhotoLoaded)
		{
			uiControl.list.OnLoadPhotoDone();
		}
	}

	public void LoadPhoto(string photoURL)
	{
		if (photoURL == string.Empty)
		{
			PhotoEventHandler(photoURL, UtAsyncEvent.ERROR, null);
			return;
		}
		UIAtlas parentAtlas = UIAtlasPool.Instance.GetAtlasCheckCache(messageData.FromId);
		if (parentAtlas != null)
		{
			photoSprite.atlas = parentAtlas;
			isPhotoLoaded = true;
			uiControl.list.OnLoadPhotoDone();
			return;
		}

		ResourceManager.Load(photoURL, new RsResourceEventHandler(PhotoEventHandler), RsResourceType.IMAGE);
	}
}
