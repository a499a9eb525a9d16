/*
 * Builds and drives the world map. LoadMaps places the left bookend, the farm prefabs up to the
 * last available farm, and the right bookend side by side along x, and records their bounds.
 * BuildNodes sets each level's lock from the player's progress and builds the icons. ShowMap puts
 * the player on the progress node, or on the one before it when an unlock is pending. It then
 * centres the camera and starts the walk-and-unlock sequence. The camera keeps the offset from the
 * ground measured in Awake. canAcceptTouch is off during the unlock and comes back on when it, or
 * the landmark reveal, ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The 3D world map: the farms side by side, their nodes, the map camera, the player and node unlocks.
public class MapManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only if it still points at this object.
	/// </summary>
	public static MapManager Instance = null;

	private const string MAP_PREFAB_PATH = "MapPrefabs/";

	public GameObject levelNodeReference;
	public GameObject letterReference;
	public GameObject gateReference;
	public GameObject presentReference;
	public Camera cameraInMap;
	public InputManager inputManager;
	public MapNodeTouch mapNodeTouch;
	public Transform mapRoot;
	public Transform player;
	public GameObject darkMaskAfterLetter;
	public float darkMaskAlpha = 0.65f;
	public float darkMaskDuration = 0.33f;
	public ParticleSystem unlockParticle;
	public ParticleSystem pigGateDirtParticle;
	public string leftBookendName = string.Empty;
	public string rightBookendName = string.Empty;
	public float playerMoveDuration = 1.0f;

	public List<Map> mapLogicList = new List<Map>();

	/// <summary>
	/// Set by LoadMaps: x runs from the left bookend's edge to the right one's, y is the nearest z
	/// edge and height the greatest depth; only the x range is used to clamp the camera.
	/// </summary>
	private Rect bounds;
	/// <summary>
	/// Camera position minus the ground point it looked at in Awake; GetCameraLookPos and
	/// SetCameraLookPos both depend on it.
	/// </summary>
	private Vector3 cameraOffset;
	private float groundHeight;
	private bool canAcceptTouch = true;
	private bool letterOpen = false;
	/// <summary>
	/// Bumped by each TweenDarkMask; a running fade that sees a newer number stops, so only the
	/// latest fade finishes and calls back.
	/// </summary>
	private int darkMaskTween = 0;

	private static Notify notify = null;

	private void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
		Instance = this;
		if (mapRoot == null)
		{
			mapRoot = transform;
		}
		if (inputManager == null)
		{
			inputManager = FindObjectOfType(typeof(InputManager)) as InputManager;
		}
		// Node templates not set on the object come from their own prefabs.
		levelNodeReference = levelNodeReference ?? Resources.Load(MAP_PREFAB_PATH + "LevelNode") as GameObject;
		letterReference = letterReference ?? Resources.Load(MAP_PREFAB_PATH + "LetterNode") as GameObject;
		gateReference = gateReference ?? Resources.Load(MAP_PREFAB_PATH + "Gate") as GameObject;
		presentReference = presentReference ?? Resources.Load(MAP_PREFAB_PATH + "MapPresent") as GameObject;
		// The camera keeps its starting offset from the ground point it looks at.
		Ray view = new Ray(cameraInMap.transform.position, cameraInMap.transform.forward);
		float enter = 0f;
		Vector3 look = cameraInMap.transform.position + cameraInMap.transform.forward * 10f;
		// The view ray is cast onto the y = 0 plane. Example: a camera at (0, 10, -10) looking
		// down at 45 degrees hits (0, 0, 0), giving an offset of (0, 10, -10). If the ray misses,
		// the point 10 units ahead is used instead.
		if (new Plane(Vector3.up, Vector3.zero).Raycast(view, out enter))
		{
			look = view.GetPoint(enter);
		}
		// The height every later camera placement and screen-to-ground ray uses.
		groundHeight = look.y;
		cameraOffset = cameraInMap.transform.position - look;
	}

	private void OnEnable()
	{
		if (inputManager != null)
		{
			// Touches are hit-tested through this camera only while the map is enabled; OnDisable
			// removes it again.
			inputManager.addCamera(cameraInMap);
		}
	}

	private void OnDisable()
	{
		if (inputManager != null)
		{
			inputManager.removeCamera(cameraInMap);
		}
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	// Shows the map with fresh nodes.
	public void ShowMap(Dictionary<string, string> propertyList)
	{
		gameObject.SetActive(true);
		// A bonus level played from here is over once the map is back.
		AppController.isBonusLevelMode = false;
		// Farms are built only on the first show; later shows reuse them and rebuild the nodes.
		LoadMaps();
		// Only the key's presence counts; its value is not read.
		bool unlockPending = propertyList != null && propertyList.ContainsKey("unlockLevel");
		MapLocation progress = GameData.Instance.PlayerInfo.Progress;
		BuildNodes(progress, unlockPending);

		canAcceptTouch = true;
		letterOpen = false;
		// With an unlock pending the player starts one node back and walks forward; if that node
		// does not exist the progress node is used.
		MapNode playerNode = GetLevelIcon(unlockPending ? previousLocation(progress) : progress);
		if (playerNode == null)
		{
			playerNode = GetLevelIcon(progress);
		}
		if (player != null && playerNode != null)
		{
			player.position = playerNode.transform.position;
		}
		SetCameraLookPos(PlayerPosition);

		if (unlockPending)
		{
			PlayUnlockLevelAnimation();
		}
	}

	public void HideMap()
	{
		gameObject.SetActive(false);
	}

	private void LoadMaps()
	{
		// Because loading happens once, the farm count is fixed by the last available node at the
		// first show.
		if (mapLogicList.Count > 0)
		{
			return;
		}
		List<string> names = GCSDataHelper.GetMapPrefabNameList();
		// Only the farms up to the last available one are made.
		int count = Mathf.Min(names.Count, GCSDataHelper.getLastAvailableNode().mapID + 1);
		float left = 0f;
		float zMin = float.MaxValue;
		float depth = 0f;
		float x = left;

		BookendMap bookend = loadPart<BookendMap>(leftBookendName);
		if (bookend != null)
		{
			placePart(bookend.transform, bookend.Center, bookend.Size, ref x, ref zMin, ref depth);
		}
		for (int i = 0; i < count; i++)
		{
			Map map = loadPart<Map>(names[i]);
			if (map == null)
			{
				notify.Error("Map prefab missing: " + names[i]);
				// Later farms are skipped, but the right bookend is still placed after the farms
				// loaded so far.
				break;
			}
			map.MapID = i;
			placePart(map.transform, map.Center, map.Size, ref x, ref zMin, ref depth);
			mapLogicList.Add(map);
		}
		bookend = loadPart<BookendMap>(rightBookendName);
		if (bookend != null)
		{
			placePart(bookend.transform, bookend.Center, bookend.Size, ref x, ref zMin, ref depth);
		}
		// If nothing was placed, zMin stays at its start value and the bounds start at z 0.
		bounds = new Rect(left, (zMin == float.MaxValue) ? 0f : zMin, x - left, depth);
	}

	private T loadPart<T>(string prefabName) where T : Component
	{
		// An empty bookend name leaves that side without a bookend.
		if (string.IsNullOrEmpty(prefabName))
		{
			return null;
		}
		GameObject prefab = Resources.Load(MAP_PREFAB_PATH + prefabName) as GameObject;
		if (prefab == null)
		{
			return null;
		}
		GameObject go = Instantiate(prefab) as GameObject;
		go.transform.parent = mapRoot;
		return go.GetComponent<T>();
	}

	// Puts the part's left ground edge at x and moves x past its right edge.
	private void placePart(Transform part, Vector3 center, Vector2 size, ref float x, ref float zMin, ref float depth)
	{
		Vector3 pos = part.position;
		// Example: x = 0, center.x = 2, size.x = 20 gives pos.x = 8, so the ground spans 0..20 and
		// x becomes 20.
		pos.x = x - center.x + size.x * 0.5f;
		part.position = pos;
		x += size.x;
		zMin = Mathf.Min(zMin, pos.z + center.z - size.y * 0.5f);
		depth = Mathf.Max(depth, size.y);
	}

	private void BuildNodes(MapLocation progress, bool unlockPending)
	{
		int lastAvailable = GCSDataHelper.getLastAvailableNode().GetProgress();
		int current = progress.GetProgress();
		for (int i = 0; i < mapLogicList.Count; i++)
		{
			IList<LevelInfoForMap> levels = GCSDataHelper.getLevelsInMap(i);
			for (int n = 0; n < levels.Count; n++)
			{
				int nodeProgress = MapLocation.GetProgress(i, n);
				// A node is locked past the current progress or past the last available node. With
				// an unlock pending the progress node is also locked, so the unlock animation can
				// open it.
				levels[n].locked = nodeProgress > current || nodeProgress > lastAvailable || (unlockPending && nodeProgress == current);
			}
			mapLogicList[i].BuildLevelIcons(levels);
		}
		MapNode progressNode = GetLevelIcon(progress);
		if (progressNode != null)
		{
			for (int i = 0; i < mapLogicList.Count; i++)
			{
				// Every farm is given the progress node's position.
				mapLogicList[i].HideLandMaksAfterPosition(progressNode.transform.position);
			}
		}
	}

	private MapLocation previousLocation(MapLocation location)
	{
		// Steps back within a farm. From node 0 it moves to the previous farm's last node. On map
		// 0 node 0, or when the previous farm is not loaded, it returns the same location.
		if (location.nodeID > 0)
		{
			return new MapLocation(location.mapID, location.nodeID - 1);
		}
		if (location.mapID > 0 && location.mapID - 1 < mapLogicList.Count)
		{
			return new MapLocation(location.mapID - 1, mapLogicList[location.mapID - 1].MapNodeList.Length - 1);
		}
		return location;
	}

	public MapNode GetLevelIcon(MapLocation location)
	{
		// Out-of-range farms or nodes give null, which callers check.
		if (location.mapID < 0 || location.mapID >= mapLogicList.Count)
		{
			return null;
		}
		MapNode[] nodes = mapLogicList[location.mapID].MapNodeList;
		if (location.nodeID < 0 || location.nodeID >= nodes.Length)
		{
			return null;
		}
		return nodes[location.nodeID];
	}

	// Turns the camera toward a node given by its level ID (e.g. "1004") or its level name.
	public bool LookAtNode(string node, float duration)
	{
		MapNode target = null;
		int levelID;
		// A numeric ID is tried first; if no node sits there, or the text is not a number, every
		// farm is searched by level name.
		if (int.TryParse(node, out levelID))
		{
			MapLocation location = new MapLocation();
			location.SetProgress(levelID);
			target = GetLevelIcon(location);
		}
		for (int i = 0; i < mapLogicList.Count && target == null; i++)
		{
			foreach (MapNode n in mapLogicList[i].MapNodeList)
			{
				if (n.LevelName == node)
				{
					target = n;
					break;
				}
			}
		}
		if (target == null)
		{
			notify.Warning("No map node " + node);
			return false;
		}
		// The pan starts from the current look point.
		mapNodeTouch.PanCamera(GetCameraLookPos(), target.transform.position, duration, null, string.Empty);
		return true;
	}

	public Vector3 GetCameraLookPos()
	{
		return cameraInMap.transform.position - cameraOffset;
	}

	// Places the camera over a ground point, kept within the farms from left to right.
	public void SetCameraLookPos(Vector3 position)
	{
		// Only x is clamped; z is free and y is forced to groundHeight, so the camera height never
		// changes.
		position.x = Mathf.Clamp(position.x, bounds.xMin, bounds.xMax);
		position.y = groundHeight;
		cameraInMap.transform.position = position + cameraOffset;
	}

	public Vector3 ScreenToGround(Vector3 screenPos)
	{
		Ray ray = cameraInMap.ScreenPointToRay(screenPos);
		float enter = 0f;
		// A ray that misses the ground plane falls back to the current look point.
		if (new Plane(Vector3.up, new Vector3(0f, groundHeight, 0f)).Raycast(ray, out enter))
		{
			return ray.GetPoint(enter);
		}
		return GetCameraLookPos();
	}

	public Vector3 PlayerPosition
	{
		get
		{
			// Falls back to the progress node, then to the camera's look point.
			if (player != null)
			{
				return player.position;
			}
			MapNode node = GetLevelIcon(GameData.Instance.PlayerInfo.Progress);
			return (node != null) ? node.transform.position : GetCameraLookPos();
		}
	}

	public Camera CameraInMap
	{
		get { return cameraInMap; }
	}

	public Rect Bounds
	{
		get { return bounds; }
	}

	public bool CanAcceptTouch
	{
		get { return canAcceptTouch; }
		set { canAcceptTouch = value; }
	}

	// The map can be dragged while touch is accepted and no letter is open.
	public bool CanDragMap
	{
		get { return canAcceptTouch && !letterOpen; }
	}

	public void LetterOpened()
	{
		letterOpen = true;
	}

	public void LetterClosed()
	{
		letterOpen = false;
	}

	// Fades the letter's dark mask in or out, then sends callbackMethod to callbackObj.
	public void TweenDarkMask(bool show, MonoBehaviour callbackObj, string callbackMethod)
	{
		darkMaskTween++;
		StartCoroutine(darkMaskRoutine(darkMaskTween, show, callbackObj, callbackMethod));
	}

	private IEnumerator darkMaskRoutine(int tween, bool show, MonoBehaviour callbackObj, string callbackMethod)
	{
		// Without a renderer the fade starts from 0 and changes nothing, but it still waits out
		// the duration and calls back.
		Renderer mask = darkMaskAfterLetter.GetComponentInChildren<Renderer>();
		float from = (mask != null) ? mask.material.color.a : 0f;
		float to = show ? darkMaskAlpha : 0f;
		float t = 0f;
		while (t < darkMaskDuration)
		{
			yield return null;
			// A superseded fade ends here without calling back.
			if (tween != darkMaskTween)
			{
				yield break;
			}
			t += Time.deltaTime;
			setMaskAlpha(mask, Mathf.Lerp(from, to, Mathf.Clamp01(t / darkMaskDuration)));
		}
		// Sets the exact target, since the last frame may stop short of it.
		setMaskAlpha(mask, to);
		if (callbackObj != null && !string.IsNullOrEmpty(callbackMethod))
		{
			// A missing method on the receiver is not an error.
			callbackObj.SendMessage(callbackMethod, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void setMaskAlpha(Renderer mask, float alpha)
	{
		if (mask != null)
		{
			Color c = mask.material.color;
			c.a = alpha;
			mask.material.color = c;
		}
	}

	// The player walks to the node at the current progress, which then unlocks unless a gate holds it.
	public void PlayUnlockLevelAnimation()
	{
		MapLocation progress = GameData.Instance.PlayerInfo.Progress;
		MapNode node = GetLevelIcon(progress);
		if (node == null)
		{
			canAcceptTouch = true;
			return;
		}
		// Nodes get their presents up to the progress they were built at; a node unlocked since gets its own now.
		string presentID = GCSDataHelper.getLevelsInMap(progress.mapID)[progress.nodeID].presentID;
		// Skipped when the ID is empty, contains "null" in any case, or that present was already
		// collected.
		if (node is LevelNode && presentID != string.Empty && !presentID.ToLower().Contains("null")
			&& !GameData.Instance.PlayerInfo.collectedMapPresents.Contains(MapPresent.getPresentNameFromID(presentID)))
		{
			((LevelNode)node).addPresent("MapLoc:" + progress.mapID + "-" + progress.nodeID, presentID);
		}
		// Touch stays off until NodeUnlockedAnimationFinished or ShowLandMarksFinished turns it
		// back on.
		canAcceptTouch = false;
		StartCoroutine(unlockRoutine(node));
	}

	private IEnumerator unlockRoutine(MapNode node)
	{
		Vector3 from = PlayerPosition;
		Vector3 to = node.transform.position;
		// The camera pans over the same duration as the walk.
		mapNodeTouch.PanCamera(GetCameraLookPos(), to, playerMoveDuration, null, string.Empty);
		float t = 0f;
		// Without a player the walk is skipped and the unlock follows at once.
		while (player != null && t < playerMoveDuration)
		{
			yield return null;
			t += Time.deltaTime;
			player.position = Vector3.Lerp(from, to, Mathf.Clamp01(t / playerMoveDuration));
		}
		// A node already unlocked or held by a gate skips its animation and goes straight to the
		// landmark check.
		if (node.Locked && !node.HasGate)
		{
			node.PlayUnlockAnimation();
		}
		else
		{
			NodeUnlockedAnimationFinished();
		}
	}

	// Reaching the first node of a new farm reveals that farm's landmarks first.
	public void NodeUnlockedAnimationFinished()
	{
		MapLocation progress = GameData.Instance.PlayerInfo.Progress;
		// Example: progress at map 2, node 0 with three farms loaded reveals map 2's landmarks,
		// and touch waits for ShowLandMarksFinished; any other node turns touch back on here.
		if (progress.nodeID == 0 && progress.mapID > 0 && progress.mapID < mapLogicList.Count && canRevealLandMarks())
		{
			mapLogicList[progress.mapID].ShowLandMarks();
		}
		else
		{
			canAcceptTouch = true;
		}
	}

	private bool canRevealLandMarks()
	{
		// The setting defaults to on; the reveal also needs a World3DManager carrying a CurvePool.
		return Settings.GetBool("landmarks-on", true) && World3DManager.Instance != null
			&& World3DManager.Instance.GetComponent<CurvePool>() != null;
	}

	public void ShowLandMarksFinished()
	{
		canAcceptTouch = true;
	}
}
