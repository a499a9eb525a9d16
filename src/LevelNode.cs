/*
 * Runs one level node on the map: its lock model, its colour by level type, its star panel, an
 * optional present and a treasure-room marker. A release on an unlocked node first checks energy.
 * It then loads the level into the shared game data and LevelReader and builds a property list.
 * Finally it either opens a grown present or moves to the pre-level screen with that list.
 * PlayUnlockAnimation unlocks the node, swaps in the unlocked texture, shows zero stars and ends
 * through UnlockAnimationFinished. GetBatchableGameObjects hands the wood model and the shown
 * stars to the batching lists.
 */
using System.Collections.Generic;
using UnityEngine;

// A playable level on the map.
public class LevelNode : MapNode
{
	/// <summary>
	/// Resources path of the wood texture that PlayUnlockAnimation puts on the node model.
	/// </summary>
	private const string UNLOCKED_TEXTURE = "Textures/ms_level_node_wood_unlocked";

	public GameObject nodeModel;
	public Renderer colorRenderer;
	public GameObject lockModel;
	public GameObject starPanel;
	public GameObject[] stars;
	public GameObject treasureRoomMarker;

	/// <summary>
	/// Stars shown, kept within 0..stars.Length by ShowStars; it is also sent as starGained and
	/// bounds the stars handed out for batching.
	/// </summary>
	private int starNumber = 0;
	/// <summary>
	/// Set with present by addPresent; present stays null on a node without one.
	/// </summary>
	private string presentID = string.Empty;
	private MapPresent present;

	/// <summary>
	/// Shared by every level node; only the first Awake creates it, named after the type.
	/// </summary>
	private static Notify notify = null;

	private void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
	}

	public override void released()
	{
		// Ignored while the map refuses touch or the node is locked.
		if (!MapManager.Instance.CanAcceptTouch || isNodeLocked)
		{
			return;
		}
		// The reward update runs before the energy check; with no energy the out-of-energy screen
		// opens and no level is loaded.
		GameData.Instance.PlayerInfo.UpdateLiveReward();
		if (GameData.Instance.IsEnergyEmpty())
		{
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_OuttaEnergy, true, null, "MapEnergy");
			return;
		}

		// The level is loaded here; the pre-level and level screens use what LevelReader holds.
		GameData.Instance.CurrentPlayingLevelLocation = mapLocation;
		GameData.Instance.setCurrentLevelType(levelType);
		GameData.Instance.setCurrentLevelIndex(mapLocation.nodeID);
		GameData.Instance.PlayerInfo.CurrentLevelName = mLevelName;
		DataHolder.getSingleton().setLevel(mLevelName);
		LevelReader.Instance.loadLevelFromFile(mLevelName, false);
		notify.Info("Level chosen: " + mLevelName + " at " + mapLocation.GetLevelID());

		// Example: a boss-battle node at map 1, node 4 with 2 stars gives isBossBattle "1",
		// starGained "2", mapID "1" and nodeID "4".
		Dictionary<string, string> plist = new Dictionary<string, string>();
		plist.Add("levelType", ((int)levelType).ToString());
		plist.Add("isBossBattle", levelType == LevelType.BOSSBATTLE ? "1" : "0");
		plist.Add("starGained", starNumber.ToString());
		plist.Add("mapID", mapLocation.mapID.ToString());
		plist.Add("nodeID", mapLocation.nodeID.ToString());

		if (present != null)
		{
			present.init(mapLocation, presentID, plist);
			// An on-demand powerup present opens inside the level; a grown one opens here and
			// leads on to the pre-level screen when dismissed.
			if (present.getOnDemandType() != OnDemandPowerupTypes.Type.NONE)
			{
				// Only on-demand presents add PresentID, and the list then goes to the pre-level
				// screen.
				plist.Add("PresentID", presentID);
			}
			else
			{
				present.open();
				return;
			}
		}
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_PreLevel, true, plist, mLevelName);
	}

	public override void pressed(bool isPressed)
	{
		if (Fabric.EventManager.Instance != null)
		{
			Fabric.EventManager.Instance.PostEvent(isPressed ? "UI/Button/Press" : "UI/Button/Release");
		}
	}

	/// <summary>
	/// The getter reads the base value; the setter writes isNodeLocked itself and shows the lock
	/// model to match. Locking hides the star panel, but unlocking leaves it hidden until ShowStars
	/// is called.
	/// </summary>
	public override bool Locked
	{
		get
		{
			return base.Locked;
		}
		set
		{
			isNodeLocked = value;
			if (lockModel != null)
			{
				lockModel.SetActive(isNodeLocked);
			}
			if (isNodeLocked)
			{
				HideStarPanel();
			}
		}
	}

	public override LevelType LevelType
	{
		get
		{
			return base.LevelType;
		}
		set
		{
			levelType = value;
			if (colorRenderer != null)
			{
				// Reading renderer.material gives this renderer its own material instance, so only
				// this node is recoloured.
				colorRenderer.material.color = GCSDataHelper.getNodeColorForLevelType(levelType);
			}
		}
	}

	public void HideStarPanel()
	{
		if (starPanel != null)
		{
			starPanel.SetActive(false);
		}
	}

	public void ShowStars(int number)
	{
		// Example: 5 with three star objects keeps 3, and -1 keeps 0.
		starNumber = Mathf.Clamp(number, 0, stars.Length);
		if (starPanel != null)
		{
			starPanel.SetActive(true);
		}
		for (int i = 0; i < stars.Length; i++)
		{
			// Stars below starNumber are shown: with 2, indexes 0 and 1.
			stars[i].SetActive(i < starNumber);
		}
	}

	// The key ("MapLoc:map-node") names the present object on the node.
	public void addPresent(string key, string presentID)
	{
		// A node holds at most one present; later calls, or calls without a present template, do
		// nothing.
		if (present != null || MapManager.Instance.presentReference == null)
		{
			return;
		}
		this.presentID = presentID;
		GameObject go = Instantiate(MapManager.Instance.presentReference) as GameObject;
		go.name = key;
		// The prefab's own local position is kept as its offset from the node after parenting.
		Vector3 offset = go.transform.localPosition;
		go.transform.parent = transform;
		go.transform.localPosition = offset;
		present = go.GetComponent<MapPresent>();
	}

	public void addTreasureRoom(string treasureRoomName)
	{
		if (treasureRoomMarker != null)
		{
			treasureRoomMarker.SetActive(true);
			// The marker object must carry a TreasureRoomMarker component.
			treasureRoomMarker.GetComponent<TreasureRoomMarker>().LevelName = treasureRoomName;
		}
	}

	public override void PlayUnlockAnimation()
	{
		// Going through the setter also hides the lock model.
		Locked = false;
		if (MapManager.Instance.unlockParticle != null)
		{
			MapManager.Instance.unlockParticle.transform.position = transform.position;
			MapManager.Instance.unlockParticle.Play();
		}
		if (nodeModel != null)
		{
			nodeModel.renderer.material.mainTexture = Resources.Load(UNLOCKED_TEXTURE) as Texture;
		}
		ShowStars(0);
		UITransitionSlideAndScaleSelf transition = GetComponentInChildren<UITransitionSlideAndScaleSelf>();
		if (transition != null)
		{
			// The transition ends at the node's present scale, and calls UnlockAnimationFinished
			// by name when done; without a transition it is called at once, so the unlock always
			// finishes.
			transition.endScale = transition.transform.localScale;
			transition.Play(true, this, "UnlockAnimationFinished");
		}
		else
		{
			UnlockAnimationFinished();
		}
	}

	public override void GetBatchableGameObjects(ref List<GameObject> woodObjects, ref List<GameObject> starObjects)
	{
		base.GetBatchableGameObjects(ref woodObjects, ref starObjects);
		if (nodeModel != null)
		{
			woodObjects.Add(nodeModel);
		}
		// Only the first starNumber stars, the shown ones, are batched; ShowStars keeps that count
		// within the array.
		for (int i = 0; i < starNumber; i++)
		{
			starObjects.Add(stars[i]);
		}
	}
}
