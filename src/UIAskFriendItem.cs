/*
 * One selectable friend entry in an ask-friend list. Init shows the friend's name and clears the
 * selection, and each click toggles the selection icon. UpdatePhoto builds the photo URL, and
 * LoadPhoto either uses an atlas already cached for this friend or requests the image with
 * PhotoEventHandler as the callback. A cache hit, a completed load and a failed load each report
 * to the owning list through OnPhotoDone.
 */
using static FacebookSELLARIA;
using UnityEngine;

public class UIAskFriendItem : MonoBehaviour
{
	public UserInfo itemData;
	public Renderer photoMesh;
	public UIControlAskFriend uiControl;
	public UISprite selectedIcon;
	public UISysFontLabel friendName;
	public UISprite photoSprite;
	public bool isPhotoLoaded = false;
	public bool IsSelected = false;

	/// <summary>
	/// Shared by all entries and created by the first Awake.
	/// </summary>
	private static Notify notify=null;
	void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
		
	}
	public void Init(UserInfo indata)
	{
		itemData = indata;
		friendName.Text = itemData.name;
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

	public void UpdatePhoto()
	{
		LoadPhoto(ProfileData.GetFBPhotoURL(itemData.id));
	}

	public void PhotoEventHandler(string inURL, UtAsyncEvent inEvent, object inObject)
	{
		if (inEvent == UtAsyncEvent.COMPLETE)
		{
			isPhotoLoaded = true;
			if (inObject != null)
			{
				Texture tempTex = (Texture) inObject;
				if (!FBBHVRManager.IsValidFBPhoto(tempTex))
				{
                    notify.Warning ( inURL + "[[ bad FB photo]]]");
					// A rejected photo still counts as done, but the method returns before the
					// atlas is assigned or the photo is cached.
					OnPhotoDone();
					return;
				}
				
				// Named after the friend id, which is the same key LoadPhoto passes to
				// GetAtlasCheckCache.
				tempTex.name = itemData.id;
				photoSprite.atlas = UIAtlasPool.Instance.GetAtlas(tempTex);
				UIAtlasPool.SavePhotoToCache(tempTex);
			}
			else
			{
                notify.Warning ("Photo load failed obj is null " + inURL);
			}
		}
		else if (inEvent == UtAsyncEvent.ERROR)
		{
			isPhotoLoaded = true;
            notify.Warning("Photo load failed " + inURL);
		}

		// Any other event leaves the flag unchanged, so if an earlier load already set it,
		// OnPhotoDone still runs.
		if (isPhotoLoaded)
		{
			OnPhotoDone();
		}
	}

	protected virtual void OnPhotoDone()
	{
		uiControl.list.OnLoadPhotoDone();
	}

	public void LoadPhoto(string photoURL)
	{
		// An empty URL is treated as an error at once, without checking the cache or making a
		// request.
		if (photoURL == string.Empty)
		{
			PhotoEventHandler(photoURL, UtAsyncEvent.ERROR, null);
			return;
		}
		UIAtlas parentAtlas = UIAtlasPool.Instance.GetAtlasCheckCache(itemData.id)	;
		if (parentAtlas != null)
		{
			photoSprite.atlas = parentAtlas;
			isPhotoLoaded = true;
			OnPhotoDone();
			return;
		}

		ResourceManager.Load(photoURL, new RsResourceEventHandler(PhotoEventHandler), RsResourceType.IMAGE);
	}
}
