#define SHOW_WARNING

using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Map Class
/// Responsible for Map Controlling
/// </summary>
public class Map : MonoBehaviour
{
	#region Static Field
    private static Notify notify = null;
	#endregion
	#region Field
	
	public GameObject groundPlane = null;
	public GameObject NodeLocator = null; // parent of nodes in Map Model
	public GameObject leftBoundary = null;
	public GameObject rightBoundary = null;
	public GameObject[] visibilitySentinels = null;
	public GameObject mapModelRoot = null;
	public GameObject landMarksRoot = null;
		
	[SerializeField]private List<GameObject> landMarks = new List<GameObject>(); // store all level icons 
	[SerializeField]private List<MapNode> mapNodeList = new List<MapNode>();
		
	public float landMarksAnimationDuration = 1.5f;
	public int preAnimatedLandMarkIndex = -1; // for debug use
	public int preAnimationFinishedLandMarkIndex = -1; // for debug use
	
	public float unlockMapAnimationDuration = 1.0f;
	
	private float depth;
	private float width;
	
	private Vector3 center;
	
	private int mapID; 
	private CurvePool curvePool;
	
	public static float LANDMARK_SCALE_ANIM_DURATION = 0.3f;
	private int lastAnimatedLandMarkIndex;
	
	public GameObject animalRoot;
	public string animalPrefabName;
	
	private GameObject nodeRoot;
	private Mesh combinedNodeMesh;
	private Mesh combinedStarMesh;
			
	public GameObject NodeMeshHolder;
	public GameObject StarMeshHolder;
		
	#endregion
	
	#region Callback functions
	
	/// <summary>
	/// OnAwake calculate camera zoom level.
	/// </summary>
	void Awake()
	{
        if (notify == null)
        {
            notify = new Notify(this.GetType().Name);
        }
		// Size and center are read while the ground plane is still active, because it is hidden
		// right after. Width is world X and depth is world Z.
		Bounds mf = groundPlane.renderer.bounds;
		Vector3 size = mf.size;
		width = size.x;
		depth = size.z;
		
		// Center is stored relative to this map's position, not in world space.
		center = groundPlane.renderer.bounds.center - transform.position;
		
		groundPlane.SetActive(false);
		
		// find all landmarks
		if(landMarksRoot)
		{
			foreach(Transform t in landMarksRoot.transform)
			{
				landMarks.Add(t.gameObject);	
			}
		}
		// Animals are added to landMarks before the sort below. They then pop up and hide exactly
		// like landmarks.
		int maxAnimalsPerFarm = SystemManager.MaxAnimalsPerFarm();
		if(animalRoot != null && animalPrefabName != string.Empty && maxAnimalsPerFarm > 0)
		{
			animalRoot.SetActive(true);
			GameObject animalPrefab = Resources.Load("MapPrefabs/" + animalPrefabName) as GameObject;
			GameObject instantiatedAnimals = null;
			int count = 0;
			
			foreach(Transform t in animalRoot.transform)
			{
				// Count is raised before the check at the bottom, so at most maxAnimalsPerFarm
				// animals spawn. Anchors past that limit stay empty.
				++count;
				instantiatedAnimals = Instantiate(animalPrefab) as GameObject;
				instantiatedAnimals.transform.parent = t.transform;
				instantiatedAnimals.transform.localPosition = Vector3.zero;
				instantiatedAnimals.transform.localEulerAngles = Vector3.zero;
				instantiatedAnimals.transform.localScale = Vector3.one;
				SubAnimator anim = instantiatedAnimals.GetComponent<SubAnimator>();
				
				anim.play(anim.AnimationList[UnityEngine.Random.Range(0, anim.AnimationList.Count)].Name, false, false);
				// This staggers each animal's start by 0.08 per spawn, so the third animal begins
				// 0.24 ahead.
				anim.manualUpdate(0.08f * count);
				
				anim.setDefaultIdle ("Idle");
				
				landMarks.Add(instantiatedAnimals);
				
				//we don't want to overflow
				
				if (count >= maxAnimalsPerFarm)
					break;
			}
		}
		
		// sort from left to right
		int index = 0;
		GameObject temp = null;
		// Selection sort by world X, ascending. ShowLandMarks relies on landMarks[0] being the
		// leftmost and on this order for its early break.
		for(int i=0; i<landMarks.Count; i++)
		{
			index = i;
			for(int j=i+1; j<landMarks.Count; j++)
			{
				if(landMarks[index].transform.position.x > landMarks[j].transform.position.x)
				{
					index = j;
				}
			}
			temp = landMarks[index];
			landMarks[index] = landMarks[i];
			landMarks[i] = temp;
		}
			
		nodeRoot = new GameObject("NodeRoot");
		nodeRoot.transform.parent = transform;
		nodeRoot.transform.localPosition = Vector3.zero;
		nodeRoot.transform.localScale = Vector3.one;
		
		// The boundary checks call OnBoundaryVisible by name through SendMessage. Renaming that
		// method silently stops the hiding.
		if(SystemManager.DisableFarmWhenInvisible())
		{
			MapBoundaryCheck leftCheck = leftBoundary.AddComponent("MapBoundaryCheck") as MapBoundaryCheck;
			leftCheck.callBackScript = this;
			leftCheck.callBackMethod = "OnBoundaryVisible";
			
			MapBoundaryCheck rightCheck = rightBoundary.AddComponent("MapBoundaryCheck") as MapBoundaryCheck;
			rightCheck.callBackScript = this;
			rightCheck.callBackMethod = "OnBoundaryVisible";
		}
	}
	
	void Start()
	{
		if(World3DManager.Instance != null)
			curvePool = World3DManager.Instance.GetComponent<CurvePool>();
	}
	
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Builds the level icons, bulk instantiation
	/// </summary>
	/// <param name="levelList">
	/// A <see cref="IList<LevelInfoForMap>"/>
	/// </param>
	public bool BuildLevelIcons(IList<LevelInfoForMap> levelList)
	{
		// Any previous icons and combined meshes are released before rebuilding.
		if(mapNodeList != null && mapNodeList.Count != 0)
			UnloadLevelIcons ();
		
		mapNodeList = new List<MapNode>();
		
		if(levelList.Count == 0)
			return false;
		
		ArrayList childList = new ArrayList();
		// Only locators whose name contains "LS_" count, in child order. The level at index i goes
		// to the i-th such locator.
		foreach(Transform t in NodeLocator.transform)
		{
			if(t.gameObject.name.Contains("LS_"))
				childList.Add(t);
		}
		
		// instantiate level icons according to the order of levelList
		int levelIndex = 0;
		GameObject tempGO;
		LevelInfoForMap level;
		foreach(Transform t in childList)
		{
			// If locators outnumber levels, this warns and stops. Extra levels beyond the locators
			// are dropped without a warning, and true is still returned.
			if(levelIndex >= levelList.Count)
			{
                notify.Warning("Amount of node in Maya file dosen't match number of levels in this map");
				break;
			}
			
			level = levelList[levelIndex];
			tempGO = levelIconForLevelType(level, mapID, levelIndex, t);
			
			mapNodeList.Add(tempGO.GetComponent<MapNode>());
			
			if(nodeRoot != null)
				tempGO.transform.parent = nodeRoot.transform;
			
			++levelIndex;
		}
		return true;
	}
	
	/// <summary>
	/// Hides the land maks after position (only x coordinate)
	/// </summary>
	/// <param name="position">
	/// A <see cref="Vector3"/>
	/// </param>
	public void HideLandMaksAfterPosition(Vector3 position)
	{
		for(int i=0; i<landMarks.Count; i++)
		{
			if(landMarks[i].transform.position.x > position.x)
			{
				landMarks[i].gameObject.SetActive(false);
			}
			else
			{
				if (Settings.GetBool("landmarks-on", true))
					landMarks[i].gameObject.SetActive(true);
				//need to cancel this so that if they hide decorations with the setting it stays that way
				else
					landMarks[i].gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Hides all land marks
	/// </summary>
	public void HideAllLandMarks()
	{
		foreach(GameObject go in landMarks)
		{
			go.SetActive(false);
		}
	}
	
	/// <summary>
	/// Sets the gate at a specific node ID.
	/// </summary>
	/// <param name="nodeID">
	/// A <see cref="System.Int32"/>
	/// </param>
	/// <param name="gateInfo">
	/// A <see cref="GateInfo"/>
	/// </param>
	public void SetGateAt(int nodeID, GateInfo gateInfo)
	{
	}
	
	/// <summary>
	/// Building a level icon instance, instantiate level icon according to different level type
	/// </summary>
	/// <param name="mapID">
	/// A <see cref="System.Int32"/>
	/// </param>
	/// <param name="levelInfo">
	/// A <see cref="LevelInfoForMap"/>
	/// </param>
	/// <returns>
	/// A <see cref="GameObject"/>
	/// </returns>
	private GameObject levelIconForLevelType(LevelInfoForMap levelInfo, int mapID, int nodeID, Transform nodeLocater)
	{
		GameObject tempGO = null;
		switch(levelInfo.type)
		{
		case LevelType.LETTERS:
			tempGO = Instantiate(MapManager.Instance.letterReference) as GameObject;
			LetterNode letterNode = tempGO.GetComponent<LetterNode>();
			letterNode.LevelType = levelInfo.type;
			letterNode.MapLocation = new MapLocation(mapID, nodeID);
			letterNode.LevelName = levelInfo.levelName;
			letterNode.Locked = levelInfo.locked;
			
			// The prefab's own local position is read before reparenting. It then becomes an
			// offset from the locator.
			Vector3 positionOffset = tempGO.transform.localPosition;
			tempGO.transform.parent = transform;
			tempGO.transform.position = nodeLocater.position + positionOffset;
			
			if (!Settings.GetBool("letters-on", true))
			{
				tempGO.SetActive(false);
			}

			if(levelInfo.gateTicketStoreID != string.Empty)
			{
				// A gate is shown only while the player has not passed this node and the ticket is
				// uncollected. It always locks the node.
				if(GameData.Instance.PlayerInfo.Progress.GetProgress() <= letterNode.MapLocation.GetProgress() &&
					!GameData.Instance.PlayerInfo.isPigGateTicketCollected(levelInfo.gateTicketStoreID))
				{
					letterNode.addGate(levelInfo.gateTicketStoreID);
					letterNode.Locked = true;
				}
			}
			break;
		case LevelType.POSTCARD:
			tempGO = Instantiate(MapManager.Instance.letterReference) as GameObject; // we are reusing letter node design so we can keep the art consistent
			LetterNode postcardNode = tempGO.GetComponent<LetterNode>();
			postcardNode.LevelType = levelInfo.type;
			postcardNode.MapLocation = new MapLocation(mapID, nodeID);
			postcardNode.LevelName = levelInfo.levelName;
			postcardNode.Locked = levelInfo.locked;
			
			Vector3 postPositionOffset = tempGO.transform.localPosition;
			tempGO.transform.parent = transform;
			tempGO.transform.position = nodeLocater.position + postPositionOffset;
			break;
		case LevelType.SCORE:
		case LevelType.CRATE:
		case LevelType.ORDER:
		case LevelType.RECIPE:
		case LevelType.BOSSBATTLE:
		case LevelType.BONUS:
			tempGO = Instantiate(MapManager.Instance.levelNodeReference) as GameObject;
			Vector3 offsetPosition = tempGO.transform.localPosition;
			tempGO.transform.parent = transform;
			tempGO.transform.position = nodeLocater.position + offsetPosition;
			
			LevelNode node = tempGO.GetComponent<LevelNode>();
			node.LevelType = levelInfo.type;
			node.MapLocation = new MapLocation(mapID, nodeID);
			node.LevelName = levelInfo.levelName;
			
			// The first node of the first map never shows stars.
			if(mapID == 0 && nodeID == 0)
			{
				node.HideStarPanel();
			}
			else
			{
				if(!levelInfo.locked && levelInfo.shouldShowStars)
				{
					node.ShowStars((int)GameData.Instance.PlayerInfo.GetLevelStarNumber(node.MapLocation));
				}
			}
			
			node.Locked = levelInfo.locked;
			// A ticket or present ID containing "null" in any letter case counts as absent here.
			if(levelInfo.gateTicketStoreID != string.Empty && !levelInfo.gateTicketStoreID.ToLower().Contains("null"))
			{
				if(GameData.Instance.PlayerInfo.Progress.GetProgress() <= node.MapLocation.GetProgress() &&
					!GameData.Instance.PlayerInfo.isPigGateTicketCollected(levelInfo.gateTicketStoreID))
				{
					node.addGate(levelInfo.gateTicketStoreID);
					node.Locked = true;
				}
			}
				
			if(levelInfo.presentID != string.Empty && !levelInfo.presentID.ToLower().Contains("null"))
			{
				// Presents appear only on nodes at or behind the player's progress and only if not
				// yet collected. Their key looks like "MapLoc:2-5".
				if(node.MapLocation.GetProgress() <= GameData.Instance.PlayerInfo.Progress.GetProgress())
				{
					string presentName = MapPresent.getPresentNameFromID(levelInfo.presentID);
					if(!(GameData.Instance.PlayerInfo.collectedMapPresents.Contains(
							presentName)))
					{
						
						node.addPresent("MapLoc:" + mapID + "-" + nodeID, levelInfo.presentID);
					}
				}
				
			}
			if(levelInfo.treasureRoom != string.Empty)
			{
				node.addTreasureRoom(levelInfo.treasureRoom);
			}
				
			break;			
		}
		// tempGO is assigned only for the level types listed above. Any other type leaves it null
		// here. The suffix gives names like "X(Clone)_3".
		tempGO.name += "_" + nodeID;
		return tempGO;
	}
	
	
	/// <summary>
	/// Unload and destroy all mapnodes in map
	/// </summary>
	public void UnloadLevelIcons()
	{
		MapNode mapNode = null;
		for(int i=0; i<mapNodeList.Count; i++)
		{
			mapNode = mapNodeList[i];
			mapNode.Unload();
		}
		
		// A later BuildLevelIcons call or the MapNodeList getter replaces this null with a new
		// list.
		mapNodeList = null;
		
		// Runtime-created meshes are not freed along with their holders, so they are destroyed
		// here.
		if(combinedNodeMesh != null)
		{
			Destroy(combinedNodeMesh);
			combinedNodeMesh = null;
		}
		
		if(combinedStarMesh != null)
		{
			Destroy(combinedStarMesh);
			combinedStarMesh = null;
		}
	}
	
	public void BatchNodes(int skipNodeStart, int skipNodeCount)
	{
		List<GameObject> nodeGOs = new List<GameObject>();
		List<GameObject> starGOs = new List<GameObject>();
		
		for(int i=0; i<mapNodeList.Count; ++i)
		{
			// Nodes in [skipNodeStart, skipNodeStart + skipNodeCount) stay out of the combined
			// meshes. For example, start 3 and count 2 skips nodes 3 and 4.
			if(i >= skipNodeStart && i < skipNodeStart + skipNodeCount)
			{
				continue;
			}
			mapNodeList[i].GetBatchableGameObjects(ref nodeGOs, ref starGOs);
		}
		
		combinedNodeMesh = MeshCombineHelper.combineTheseIntoThis(nodeGOs.ToArray(), NodeMeshHolder, true, true);
		combinedStarMesh = MeshCombineHelper.combineTheseIntoThis(starGOs.ToArray(), StarMeshHolder, true, true);
	}

	/// <summary>
	/// Shows the land marks.
	/// </summary>
	public void ShowLandMarks()
	{
		MapLocation lastNodeLocation = GCSDataHelper.getLastAvailableNode();
		//if the last location is actually on a farther map the boss has been defeated
		int lastMap = MapManager.Instance.mapLogicList.Count - 1;
		MapLocation lastFarmVisual = new MapLocation(lastMap, MapManager.Instance.mapLogicList[lastMap].MapNodeList.Length - 1);
		if (lastFarmVisual.GetProgress() < lastNodeLocation.GetProgress())
		{
			lastNodeLocation = lastFarmVisual;
		}

		// By default every landmark animates. If the player's last node is on this map, only
		// landmarks up to the last one left of that node animate.
		lastAnimatedLandMarkIndex = landMarks.Count - 1;
		if(lastNodeLocation.mapID == mapID)
		{
			Vector3 nodePosition = MapManager.Instance.mapLogicList[lastNodeLocation.mapID].MapNodeList[lastNodeLocation.nodeID].transform.position;
			for(int i=0; i<landMarks.Count; i++)
			{
				if(landMarks[i].transform.position.x > nodePosition.x)
				{
					lastAnimatedLandMarkIndex = i-1;
					break;
				}
			}
		}
		
		if(lastAnimatedLandMarkIndex < 0)
		{
			MapManager.Instance.ShowLandMarksFinished();
			return;
		}
		
		// An X distance is used as a time. At 0.25 s per unit, a 40-unit pan takes 10 s.
		float panDuration = landMarks[lastAnimatedLandMarkIndex].transform.position.x - MapManager.Instance.PlayerPosition.x;
		float panSpeedFixDuration = panDuration * 0.25f;
		
		float overlayDelayingDuration = (landMarks[0].transform.position.x - MapManager.Instance.PlayerPosition.x) * 0.25f;
		ScaleSelf animator = null;
		// The last landmark is left out of this loop and animated below with the completion
		// callback.
		for(int i=0; i<lastAnimatedLandMarkIndex; i++)
		{
			landMarks[i].gameObject.SetActive(true);
			animator = (ScaleSelf)landMarks[i].AddComponent("ScaleSelf");
			animator.Duration = LANDMARK_SCALE_ANIM_DURATION;
			
			animator.InterpCurveForward = curvePool.scaleAndJiggleCurve;
			animator.PlayOnStart = false;
			
			//play ScaleSelf animation
			animator.sfxName = "Map/LandmarkPopup";
			// The delay simplifies to (landmark X minus player X) × 0.25. A landmark 20 units
			// right of the player pops after 5 s, about when a steady pan reaches it.
			animator.Play(true,
					(landMarks[i].transform.position.x - landMarks[0].transform.position.x) / panDuration * panSpeedFixDuration + overlayDelayingDuration,
					null, "OnTransitionEnd");
		}
		
		landMarks[lastAnimatedLandMarkIndex].gameObject.SetActive(true);
		// Duration is not set for this one, so ScaleSelf keeps its own default.
		animator = (ScaleSelf)landMarks[lastAnimatedLandMarkIndex].AddComponent("ScaleSelf");
		animator.InterpCurveForward = curvePool.scaleAndJiggleCurve;
		animator.PlayOnStart = false;
		
		//play ScaleSelf animation
		animator.sfxName = "Map/LandmarkPopup";
		// The name "LandMarksAnimationFinished" is called on this component when the pop ends. The
		// chain continues through cameraPanningBackFinished.
		animator.Play(true,
				panSpeedFixDuration + overlayDelayingDuration, this, "LandMarksAnimationFinished");
		
		MapManager.Instance.mapNodeTouch.PanCamera(
				MapManager.Instance.PlayerPosition,
				landMarks[lastAnimatedLandMarkIndex].transform.position,
				panSpeedFixDuration, null, string.Empty);
	}
	
	public void LandMarksAnimationFinished()
	{
        // After the reveal, the camera pans back over 2 s to the icon at the player's progress.
        MapManager.Instance.mapNodeTouch.PanCamera(MapManager.Instance.GetCameraLookPos(), (MapManager.Instance.GetLevelIcon(GameData.Instance.PlayerInfo.Progress)).transform.position, 2f, this, "cameraPanningBackFinished");
	}
	
	public void cameraPanningBackFinished()
	{
		MapManager.Instance.ShowLandMarksFinished();
	}
	
	/// <summary>
	/// Called when a map boundary becomes visible or invisible.
	/// </summary>
	/// <param name="isVisible">
	/// A <see cref="System.Boolean"/>
	/// </param>
	public void OnBoundaryVisible(System.Boolean isVisible)
	{
		// Visibility turns on at once. Turning off waits for the sentinel test, since one boundary
		// leaving view does not mean the farm is off screen.
		if(isVisible)
		{
			mapModelRoot.SetActive(true);
			nodeRoot.SetActive(true);
		}
		else
		{
			notVisibleCheck();
		}
	}
	/// <summary>
	/// Shows the map if any visibility sentinel is seen by the map camera, hides it otherwise.
	/// </summary>
	public void notVisibleCheck()
	{
		// With no sentinel array, nothing changes. An empty array hides the map.
		if (visibilitySentinels == null)
		{
			return;
		}
		for (int i=0; i < visibilitySentinels.Length; i++)
		{
			// One sentinel inside the map camera's view is enough to keep the map shown.
			if (IsVisibleFrom(visibilitySentinels[i].renderer, MapManager.Instance.CameraInMap))
			{
				//this means Sentinel[i] is visible
				mapModelRoot.SetActive(true);
				nodeRoot.SetActive(true);
				return;
			}
		}
		mapModelRoot.SetActive(false);
		nodeRoot.SetActive(false);
	}
			
	public bool IsVisibleFrom(Renderer renderer, Camera camera) 
	{		
		// This is a frustum test against the bounding box only, so occlusion is ignored.
		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);		
		return GeometryUtility.TestPlanesAABB(planes, renderer.bounds);		
	}
	#endregion
	
	#region Getter & Setter
	/// <summary>
	/// Gets the width.
	/// </summary>
	/// <value>
	/// The width.
	/// </value>
	public float Width
	{
		get
		{ return width; }
	}
	
	/// <summary>
	/// Gets the depth.
	/// </summary>
	/// <value>
	/// The depth.
	/// </value>
	public float Depth
	{
		get
		{ return depth; }
	}
	
	/// <summary>
	/// Gets the size.
	/// </summary>
	/// <value>
	/// The size.
	/// </value>
	public Vector2 Size
	{
		get
		{ return new Vector2(width, depth); }
	}
	
	/// <summary>
	/// Gets or sets the map ID.
	/// </summary>
	/// <value>
	/// The ID.
	/// </value>
	public int MapID
	{
		get
		{ return mapID; }
		set
		{ mapID = value; }
	}
	
	/// <summary>
	/// Gets the map node list.
	/// </summary>
	/// <value>
	/// The map node list.
	/// </value>
	public MapNode[] MapNodeList
	{
		get
		{
			if(mapNodeList == null)
			{
				mapNodeList = new List<MapNode>();
			}
			
			return mapNodeList.ToArray();
		}
	}
	
	/// <summary>
	/// Center of map
	/// </summary>
	/// <value>
	/// center
	/// </value>
	public Vector3 Center
	{
		get
		{
			return center;
		}
	}
	#endregion
}
