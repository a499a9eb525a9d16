/*
 * Shows up to three friend photos as a stack that a tap toggles between stacked and a horizontal
 * row. AddFriend fills the two photos placed in the scene first, then instantiates a prefab for
 * the third. released moves every photo after the first and resizes the box collider to cover the
 * new layout. Input arrives through IInputHandler once Start registers with the InputManager. A
 * tap counts only on finger up of the single captured finger, and Unload unregisters before
 * destroying.
 */
using System.Collections.Generic;


public class FBPhotoRoot : UnityEngine.MonoBehaviour, IInputHandler
{
	public UnityEngine.GameObject topPhoto;
	public UnityEngine.GameObject secondPhoto;
	public UnityEngine.GameObject photoUIPrefab;
	private System.Collections.Generic.List<PhotoObject> fbFriendsList = new System.Collections.Generic.List<PhotoObject>();
	private InputManager inputManager;
	/// <summary>
	/// -2 means no finger is captured, and only one finger is tracked at a time.
	/// </summary>
	private int fingerID = -2;
	private bool isExpanded;
	private UnityEngine.Vector3 fbPhotoRootPos = UnityEngine.Vector3.zero;
	private UnityEngine.Vector3 fbPhotoRelativePos = UnityEngine.Vector3.zero;
	private UnityEngine.BoxCollider photoCollider;
	
	bool IInputHandler.acceptFingerDown (int id, UnityEngine.Vector3 localPos)
	{
		if (fingerID == -2)
		{
			fingerID = id;
			return true;
		}
		return false;
	}
	
	bool IInputHandler.acceptFingerEntered (int id, UnityEngine.Vector3 localPos)
	{
		if (fingerID == -2)
		{
			fingerID = id;
			return true;
		}
		return false;
	}
	
	void IInputHandler.fingerStayed (int id, UnityEngine.Vector3 localPos)
	{
	}
	
	bool IInputHandler.releaseFingerLeft (int id)
	{
		// A finger sliding off frees the capture without counting as a tap.
		if (fingerID == id)
		{
			fingerID = -2;
			return true;
		}
		return false;
	}
	
	void IInputHandler.fingerUp (int id, bool wasCancel)
	{
		if (fingerID == id)
		{
			released();
			fingerID = -2;
		}
	}
	
	void IInputHandler.fingerStolen (int id)
	{
		if (fingerID == id)
		{
			fingerID = -2;
		}
	}
	
	UnityEngine.GameObject IInputHandler.getGameObject ()
	{
		return base.gameObject;
	}
	
	int IInputHandler.getPriority ()
	{
		return 1;
	}
	
	bool IInputHandler.getEnabled ()
	{
		return base.enabled;
	}
	
	void Awake ()
	{
		// Stack spacing is read from the scene layout of the two preset photos before they are
		// hidden, so every later photo repeats that offset.
		fbPhotoRootPos = topPhoto.transform.localPosition;
		fbPhotoRelativePos = secondPhoto.transform.localPosition - topPhoto.transform.localPosition;
		topPhoto.SetActive(false);
		secondPhoto.SetActive(false);
		photoCollider = base.transform.GetComponent(typeof(UnityEngine.BoxCollider)) as UnityEngine.BoxCollider;
	}
	
	void Start ()
	{
		inputManager = (UnityEngine.Object.FindObjectOfType(typeof(InputManager)) as InputManager);
		if (inputManager != null)
		{
			inputManager.registerHandler(this);
		}
	}
	
	public virtual void Unload ()
	{
		if (inputManager != null)
		{
			inputManager.unregisterHandler(this);
		}
		UnityEngine.Object.Destroy(base.transform.gameObject);
	}
	
	public void released ()
	{
		UnityEngine.Vector3 size = photoCollider.size;
		UnityEngine.Vector3 center = photoCollider.center;
		if (isExpanded)
		{
			// Collapsing puts photo i back at root plus i offsets. The first photo is never moved
			// by either branch.
			if (fbFriendsList.Count > 1)
			{
				for (int i = 1; i < fbFriendsList.Count; i++)
				{
					fbFriendsList[i].transform.localPosition = fbPhotoRootPos + (float)i * fbPhotoRelativePos;
				}
			}
			// The collider width reaches from the origin past the last offset. For example, root x
			// 0, offset x 0.2 and three photos give 0.6.
			size.x = UnityEngine.Mathf.Abs(fbPhotoRootPos.x + (float)fbFriendsList.Count * fbPhotoRelativePos.x);
			photoCollider.size = size;
			center.x = 0f;
			photoCollider.center = center;
			isExpanded = false;
		}
		else
		{
			size.x = 0f;
			float photoWidth = topPhoto.GetComponentInChildren<UnityEngine.Renderer>().bounds.size.x;
			if (fbFriendsList.Count > 1)
			{
				for (int j = 1; j < fbFriendsList.Count; j++)
				{
					// Expanding lines the photos up leftward, one photo width apart.
					fbFriendsList[j].transform.localPosition = fbPhotoRootPos + new UnityEngine.Vector3(-1f, 0f, 0f) * (float)j * photoWidth;
				}
			}
			// With width 2 and three photos, the photos sit at root x, −2 and −4. The collider is
			// 6 wide with center x 1 − 3 = −2, so around root x 0 it spans −5 to 1.
			size.x = (float)fbFriendsList.Count * photoWidth;
			photoCollider.size = size;
			center.x = photoWidth / 2f - size.x / 2f;
			photoCollider.center = center;
			isExpanded = true;
		}
	}
	
	public bool AddFriend (LeaderboardProfileData indata, bool updatePhoto)
	{
		// At most three friends are accepted. A fourth call returns false and shows nothing.
		if (fbFriendsList.Count > 2)
		{
			return false;
		}
		UnityEngine.GameObject photoGameObject = null;
		PhotoObject photoObject = null;
		if (fbFriendsList.Count == 0)
		{
			photoGameObject = topPhoto;
			photoObject = (photoGameObject.GetComponent(typeof(PhotoObject)) as PhotoObject);
			photoObject.LoadPhoto(indata, updatePhoto);
			photoObject.gameObject.SetActive(true);
		}
		else if (fbFriendsList.Count == 1)
		{
			photoGameObject = secondPhoto;
			photoObject = (photoGameObject.GetComponent(typeof(PhotoObject)) as PhotoObject);
			photoObject.LoadPhoto(indata, updatePhoto);
			photoObject.gameObject.SetActive(true);
		}
		else
		{
			// The prefab is loaded on first need and then kept.
			if (photoUIPrefab == null)
			{
				photoUIPrefab = (UnityEngine.GameObject)UnityEngine.Resources.Load("UIElementPrefabs/Photo3D");
			}
			photoGameObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(photoUIPrefab);
			photoObject = (photoGameObject.GetComponent(typeof(PhotoObject)) as PhotoObject);
			photoObject.LoadPhoto(indata, updatePhoto);
			photoGameObject.transform.parent = base.transform;
			// The new photo is placed at the stacked position for its index.
			photoGameObject.transform.localPosition = fbPhotoRootPos + (float)fbFriendsList.Count * fbPhotoRelativePos;
		}
		fbFriendsList.Add(photoObject);
		return true;
	}
}
