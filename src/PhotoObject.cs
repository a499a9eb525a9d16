/*
 * LoadPhoto uses the cached file unless updatePhoto is set or nothing is cached. Otherwise it
 * loads the friend's photo URL through ResourceManager. PhotoEventHandler checks the downloaded
 * texture, names it after the Facebook ID, shows it and saves it to the cache. isPhotoLoaded turns
 * true only when a texture is applied.
 */
using UnityEngine;

// A friend's profile picture on a 3D card. The picture comes from the photo cache, or is
// downloaded when asked to update or when it is not cached yet.
public class PhotoObject : MonoBehaviour
{
	public Renderer photoMesh;
	public LeaderboardProfileData itemData;
	public bool isPhotoLoaded = false;

	private static Notify notify = null;

	void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
		if (photoMesh == null)
		{
			photoMesh = GetComponentInChildren<Renderer>();
		}
	}

	public void LoadPhoto(LeaderboardProfileData indata, bool updatePhoto)
	{
		itemData = indata;
		// This is reset so callers see false until a picture is applied.
		isPhotoLoaded = false;
		if (!updatePhoto)
		{
			Texture2D cached = DMUtils.LoadTextureFromFile(UIAtlasPool.GetCachedFileName(indata.FacebookID), 2, 2);
			if (cached != null)
			{
				cached.name = indata.FacebookID;
				SetPhoto(cached);
				return;
			}
		}

		string photoURL = indata.GetPhotoURL();
		// With no URL nothing loads, and isPhotoLoaded stays false.
		if (photoURL == string.Empty)
		{
			notify.Warning("No photo for this friend");
			return;
		}
		ResourceManager.Load(photoURL, new RsResourceEventHandler(PhotoEventHandler), RsResourceType.IMAGE);
	}

	public void PhotoEventHandler(string inURL, UtAsyncEvent inEvent, object inObject)
	{
		if (inEvent == UtAsyncEvent.COMPLETE && inObject != null)
		{
			Texture photo = (Texture)inObject;
			if (!FBBHVRManager.IsValidFBPhoto(photo))
			{
				notify.Warning(inURL + "[[ bad FB photo]]]");
				return;
			}
			photo.name = itemData.FacebookID;
			SetPhoto(photo);
			UIAtlasPool.SavePhotoToCache(photo);
		}
		else if (inEvent == UtAsyncEvent.ERROR)
		{
			notify.Warning("Photo load failed " + inURL);
		}
	}

	private void SetPhoto(Texture photo)
	{
		isPhotoLoaded = true;
		if (photoMesh != null)
		{
			// Reading renderer.material gives this renderer its own copy of the material, so other
			// cards keep their textures.
			photoMesh.material.mainTexture = photo;
		}
	}
}
