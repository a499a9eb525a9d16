/*
 * Forms the game's data layer. It holds level and gate value types, and a static helper that reads
 * map and level tables from GCS and maps level types to UI assets. A lazily created GameData
 * singleton owns the player profile, the current level, remote game parameters and gate ticket
 * locations. LoadGameParameters fills the parameters with A/B overrides, then derives gate data
 * and loads player game data. getLevelsInMap consults that gate data, and the unlock methods use
 * getLevelsInMap to move profile progress forward.
 */
#define SHOW_ERROR
#define SHOW_WARNING
#define SHOW_INFO

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelInfoForMap
{
	public string levelName;
	public LevelType type;
	public string treasureRoom;
	public string gateTicketStoreID;
	public bool locked ;
	public bool shouldShowStars;
	
	public string presentID ;
	public int order;
	
	/// <summary>
	/// Every entry starts locked with stars shown; order is the sort key used by getLevelsInMap.
	/// </summary>
	public LevelInfoForMap(int levelOrder, string name, LevelType t, string treasureRoomName = "", string gateTicketStoreId = "", string presentID = "")
	{
		levelName = name;
		type = t;
		treasureRoom = treasureRoomName;
		gateTicketStoreID = gateTicketStoreId;
		locked = true;
		shouldShowStars = true;
		order = levelOrder;
		this.presentID = presentID;
	}
}

public struct LevelInfoForGame
{
	public string levelData ;
	public int amountOfTurns ;
	public int parScore ;
	public int parScore2 ;
	public int parScore3 ;
	
	public LevelInfoForGame(string xmlContent, int turnAmount, int parScore, int parScore2, int parScore3)
	{
		levelData = xmlContent;
		amountOfTurns = turnAmount;
		this.parScore = parScore;
		this.parScore2 = parScore2;
		this.parScore3 = parScore3;
	}
}

public struct GateInfo
{
	public MapLocation mapLocation;
	public string ticketIAPID ;
	
	public GateInfo(MapLocation location, string ticketID)
	{
		mapLocation = location;
		ticketIAPID = ticketID;
	}
}

public class GCSDataHelper
{
	static Notify notify = new Notify(typeof(GCSDataHelper).Name);
	static string DEFAULT_LEVEL = "level_dos_colores";

	/// <summary>
	/// mapID is zero-based: map 0 reads section "map_1". Entries lacking order, name or type are
	/// skipped.
	/// </summary>
	public static IList<LevelInfoForMap> getLevelsInMap(int mapID)
	{
		// Parse from GCS
		IDictionary<string, object> mapData = GCSManager.Instance.querySection("map_" + (mapID + 1).ToString());

		List<LevelInfoForMap> list = new List<LevelInfoForMap> ();

		IDictionary<string, object> mapLevelData = null;

		if(mapData != null)
		{
			string gateTicket = string.Empty;
			string treasureRoom = string.Empty;
			string presentID = string.Empty;

			foreach(string key in mapData.Keys)
			{
				object obj = mapData[key];

				mapLevelData = obj as IDictionary<string, object>;

				if(mapLevelData.ContainsKey("mapLevelOrder") && mapLevelData.ContainsKey("mapLevelName")  && mapLevelData.ContainsKey("mapLevelType") )
				{
					int levelOrder = 0;
					if(mapLevelData.ContainsKey("mapLevelOrder"))
					{
						levelOrder = Convert.ToInt32((string)mapLevelData["mapLevelOrder"]);
					}
					else
					{
						continue;
					}

					gateTicket = string.Empty;
					if(mapLevelData.ContainsKey("gateTicketStoreID"))
					{
						gateTicket = (string)mapLevelData["gateTicketStoreID"];
					}

					treasureRoom = string.Empty;
					if(mapLevelData.ContainsKey("treasureRoom"))
					{
						treasureRoom = (string)mapLevelData["treasureRoom"];
					}

					presentID = string.Empty;
					if(mapLevelData.ContainsKey("mapPresentID"))
					{
						presentID = (string)mapLevelData["mapPresentID"];
					}

					LevelInfoForMap levelInfo = new LevelInfoForMap(levelOrder, (string)mapLevelData["mapLevelName"],
					                                                GCSDataHelper.stringToLevelType((string)mapLevelData["mapLevelType"]),
					                                                treasureRoom, gateTicket, presentID);

					list.Add(levelInfo);
				}
			}
		}
		else
		{
			notify.Error("GCSData.cs > getLevelsInMap(): GCS returned \"null\" value for Map Level List!!");
			// A missing section yields a one-level ORDER list, never an empty one.
			list.Add(new LevelInfoForMap(1, DEFAULT_LEVEL, LevelType.ORDER, string.Empty, string.Empty, string.Empty));
		}

		// Sorting makes list index follow order, which the gate lookup below indexes by.
		list.Sort((LevelInfoForMap x, LevelInfoForMap y) => x.order.CompareTo(y.order));

		// Gate data replaces every level's gateTicketStoreID, keyed by the progress value for map
		// and index. Levels without a gate entry get an empty string, even if GCS supplied one.
		if(GameData.Instance.HasTicketData())
		{
			notify.Info("MAPID = " + mapID);
			int cnt = list.Count;
			for(int i = 0; i < cnt; i++)
			{
				int gl = MapLocation.GetProgress(mapID, i);
				list[i].gateTicketStoreID = GameData.Instance.GetGateTciketStoreID(gl, string.Empty);

				if(list[i].gateTicketStoreID != string.Empty)
				{
					notify.Info(" Gate Location set " + gl + " = " + list[i].gateTicketStoreID);
				}
			}
		}

		return list;
	}

	public static LevelInfoForGame getLevelInfo(string levelName)
	{
		// Parse from GCS
		IDictionary<string, object> levelData = GCSManager.Instance.queryGroupByPropertyValue("LevelInfo", "levelName", levelName);
		if(levelData == null)
		{
			// A missing level gives empty XML and -1 turns and par score.
			return new LevelInfoForGame(string.Empty, -1, -1, -1, -1);
		}

		int amountOfTurns = -1;
		// A missing or empty field leaves the value at -1.
		if(levelData.ContainsKey("levelTurns") && (string)levelData["levelTurns"] != string.Empty)
		{
			amountOfTurns = Convert.ToInt32((string)levelData["levelTurns"]);
		}

		int parScore = -1;
		if(levelData.ContainsKey("levelParScore") && (string)levelData["levelParScore"] != string.Empty)
		{
			parScore = Convert.ToInt32((string)levelData["levelParScore"]);
		}


		int parScore2 = -2;
		int parScore3 = -3;

		string levelXmlData = string.Empty;
		if(levelData.ContainsKey("levelData"))
		{
			levelXmlData = (string)levelData["levelData"];
		}

		LevelInfoForGame levelInfo = new LevelInfoForGame(levelXmlData, amountOfTurns, parScore, parScore2, parScore3);

		return levelInfo;
	}

	/// <summary>
	/// Parses LastAvailableNode and decrements both IDs. A missing value, or a map or node ID of 0
	/// or less, falls back to MapLocation(2, 20).
	/// </summary>
	public static MapLocation getLastAvailableNode()
	{
		string value = getGlobalTableValue("LastAvailableNode");
		if(value == null)
		{
			return new MapLocation(2, 20);
		}
		else
		{
			MapLocation lastNode = new MapLocation(2,10);
			lastNode.SetProgress(Int32.Parse(value));

			if(lastNode.mapID > 0 && lastNode.nodeID > 0)
			{
				lastNode.mapID--;
				lastNode.nodeID--;
			}
			else
			{
				lastNode = new MapLocation(2, 20);
			}

			return lastNode;
		}
  	}

	/// <summary>
	/// Missing values give null; non-string values come back through ToString.
	/// </summary>
	public static string getGlobalTableValue(string property)
	{
		object obj = GCSManager.Instance.queryValue("GlobalTable", property, false);
		
		if(obj == null)
		{
			return null;
		}
		else if(obj is string)
		{
			return obj as string;
		}
		else
		{
			return obj.ToString();
		}
	}

	public static string getLevelObjectTextureName(LevelType type)
	{
		string texName = string.Empty;
		// Types without a case return an empty string.
		switch(type)
		{
		case LevelType.CRATE:		texName = "ms_ui_obj_crate"; break;
		case LevelType.ORDER:		texName = "ms_ui_obj_order"; break;
		case LevelType.RECIPE:		texName = "ms_ui_obj_recipe"; break;
		case LevelType.BOSSBATTLE:	texName = string.Empty;	break;
		}
		return texName;
	}

	public static string getLevelObjectTextKey(LevelType type)
	{
		string texName = string.Empty;
		switch(type)
		{
		case LevelType.CRATE:		texName = "COLLECTED_ALL_CRATES"; break;
		case LevelType.ORDER:		texName = "COLLECTED_ALL_ORDERS"; break;
		case LevelType.RECIPE:		texName = "MATCHED_ALL_STACKS"; break;
		case LevelType.BOSSBATTLE:	texName = "BOSS_OBJECT";	break;
		}
		return texName;
	}

	public static Color getNodeColorForLevelType(LevelType type)
	{
		// Types without a case, such as SCORE and LETTERS, stay white.
		Color color = Color.white;
		
		switch(type)
		{
		case LevelType.BOSSBATTLE:	color = new Color(0.82f, 0.094f, 0.094f);	break;
		case LevelType.CRATE:		color = new Color(0.534f, 0.22f, 0.918f);	break;
		case LevelType.BONUS:		color = new Color(0.4f, 0.2f, 0.6f);	break;
		case LevelType.ORDER:		color = new Color(0.18f, 0.52f, 0.635f);	break;
		case LevelType.RECIPE:		color = new Color(0.133f, 0.561f, 0.247f);	break;
		}
		
		return color;
	}

	public static List<string> GetMapPrefabNameList()
	{
		List<string> list = new List<string> ();
		list.Add("f1_map");
		list.Add("f2_map");
		list.Add("f3_map");
		list.Add("f4_map");
		return list;
	}

	public static Vector3 getStoreItemAmountLabelPosition(ItemType type)
	{
		// Other item types return Vector3.zero.
		Vector3 pos = Vector3.zero;

		switch(type)
		{
		case ItemType.ExtraMoves:			pos = new Vector3(8.5f, -8f, 0f);	break;
		case ItemType.BiggerStack:			pos = new Vector3(-3.5f, 18f, 0f);	break;
		case ItemType.ExtraLives:			pos = new Vector3(30.5f, -30.5f, 0f);	break;
		}

		return pos;
	}

	public static Vector3 getStoreItemAmountLabelPositionInPurchaseSuccessScreen(ItemType type)
	{
		Vector3 pos = Vector3.zero;

		switch(type)
		{
		case ItemType.ExtraMoves:			pos = new Vector3(8.5f, -8f, -1f);	break;
		case ItemType.BiggerStack:			pos = new Vector3(-7f, 34f, -1f);	break;
		case ItemType.ExtraLives:			pos = new Vector3(48f, -45.5f, -1f);	break;
		}
		
		return pos;
	}


	private static LevelType stringToLevelType(string s)
	{
		// Matching is case-sensitive; any unrecognized string falls back to SCORE.
		LevelType type = LevelType.SCORE;

		if(s == "score")
		{
			type = LevelType.SCORE;
		}
		else if(s == "order")
		{
			type = LevelType.ORDER;
		}
		else if(s == "crate")
		{
			type = LevelType.CRATE;
		}
		else if(s == "recipe")
		{
			type = LevelType.RECIPE;
		}
		else if(s == "boss")
		{
			type = LevelType.BOSSBATTLE;
		}
		else if(s == "letter")
		{
			type = LevelType.LETTERS;
		}
		else
		{
		}

		return type;
	}
}

/// <summary>
///  GameData is a singleton class
///  Can use to access level-completing information and other game data
/// </summary>
public class GameData
{
	#region internal variables
	static Notify notify = new Notify(typeof(GameData).Name);

	static GameData instance = null;

	static Dictionary<string, object> GameParamData = null;


	PlayerProfileData playerInfo ;
	#endregion internal variables

	#region instance properities and variables

	MapLocation currentPlayingLevelLocation = new MapLocation (0,0);
	string currentLevelType = string.Empty;
	int currentLevelIndex = -1;

	#endregion instance properties and variables
	#region instance methods
	private GameData()
	{
		// Set before the profile loads: its first load can call LoadGameParameters, which reads Instance.
		instance = this;
		PlayerInfo = new PlayerProfileData();

		// The first run stores the current UTC time; later runs read it back, so firstLaunchTS
		// keeps the first launch across sessions.
		string strFirstLaunchUTC = PlayerPrefs.GetString("FirstPlayerdUTC", string.Empty);
		if(strFirstLaunchUTC == string.Empty)
		{
			GameData.firstLaunchTS = DateTime.UtcNow;
			PlayerPrefs.SetString("FirstPlayerdUTC", DMUtils.DateTimeToString(GameData.firstLaunchTS));
		}
		else
		{
			GameData.firstLaunchTS = DMUtils.StringToDateTime(strFirstLaunchUTC, true);
		}
	}
	
	public void SaveCurrentProgress()
	{
		//Update playerprofile if only the current progress is previous.
		MapLocation previousProgress = playerInfo.Progress;

		// Progress only moves forward, comparing map first and then node. From (1,5), playing
		// (1,3) changes nothing, while (1,6) or (2,0) replaces it.
		if(currentPlayingLevelLocation.mapID > previousProgress.mapID)
		{
			playerInfo.Progress = currentPlayingLevelLocation;
		}
		else if(currentPlayingLevelLocation.mapID == previousProgress.mapID && currentPlayingLevelLocation.nodeID > previousProgress.nodeID)
		{
			playerInfo.Progress = currentPlayingLevelLocation;
		}
	}

	/// <summary>
	///  Update score for current level
	/// </summary>
	/// <param name='score'>
	/// New score
	/// </param>
	/// <returns>
	/// Return true if the new score is higher than existing score
	/// Return false otherwise
	/// </returns>
	public bool UpdateScoreForCurrentLevel(int score)
	{
		// Stored unsigned scores are cast to int; only a strictly higher score is written.
		int oldScore = (int)playerInfo.GetLevelScore(currentPlayingLevelLocation);

		//Update playerprofile if only the current progress is previous.
		if(score > oldScore)
		{
			Instance.playerInfo.SetLevelScore(currentPlayingLevelLocation, (uint)score);
			return true;
		}
		return false;
	}
	
	/// <summary>
	///  Update stars for current level
	/// </summary>
	/// <param name='starNum'>
	/// New star number
	/// </param>
	/// <returns>
	/// Return true if new star number is higher than existing star number
	/// Return false otherwise
	/// </returns>
	public bool UpdateStarForCurrentLevel(int starNum)
	{			
		int oldStarNum = (int)playerInfo.GetLevelStarNumber(currentPlayingLevelLocation);
		
		//Update playerprofile if only the current progress is previous.
		if(starNum > oldStarNum)
		{
			playerInfo.SetLevelStars(currentPlayingLevelLocation, (uint)starNum);
			return true;
		}
		return false;
	}
	#endregion instance methods

	#region properties
	public PlayerProfileData PlayerInfo 
	{
		get { return playerInfo; } 
		set
		{
			// Each assignment immediately loads and syncs the new profile.
			playerInfo = value;
			playerInfo.LoadDataAndSync("");
		}
	}	

	public MapLocation CurrentPlayingLevelLocation 
	{ 
		get{return currentPlayingLevelLocation;}
		set
		{
			currentPlayingLevelLocation = value; 
		}
	}	
	#endregion properties

	#region static instance access methods and properties
	// singleton access property,save instance role
	public static GameData Instance
	{
		get
		{
			// Created on first access; nothing here clears it.
			if(instance == null)
			{
				instance = new GameData();
			}
			return instance;
		}
	}
	#endregion static instance access methods and properties

	#region static class methods and properties
	#endregion static class methods and properties

	public bool IsEnergyFull()
	{
		// Full at or above MaxLives; empty only at exactly zero.
		return playerInfo.Lives >= playerInfo.MaxLives ;
	}
	
	public bool IsEnergyEmpty()
	{
		return playerInfo.Lives == 0;
	}

	public StoreItemData[] GetStoreItemListForCategory(string category)
	{
		string[] sItemSection = null;
		MIGSInterface.Result itemGetResult = MIGSInterface.Instance.GetStoreItems(out sItemSection);
		// A failed store query returns null; otherwise there is one StoreItemData per section
		// string, in order.
		if(itemGetResult != MIGSInterface.Result.Success)
		{
			notify.Warning("No store items in category " + category);
			return null;
		}
		
		StoreItemData[] items = new StoreItemData[sItemSection.Length];
		
		for(int idx = 0; idx < sItemSection.Length ; ++idx)
		{
			StoreItemData itemData = new StoreItemData();
			
			itemData.LoadData(sItemSection[idx]);
			
			items[idx] = itemData;
		}
		
		return items;
	}

	public StoreItemData GetPowerUpStoreItemForTypeInCategory(ItemType t, int idx)
	{
		string id = StoreItemData.GetPowerupStoreInternalID(t, idx);

		string sItemSection;
		MIGSInterface.Result itemGetResult = MIGSInterface.Instance.GetStoreItemsWithInternalID(id, out sItemSection);
		StoreItemData itemData = new StoreItemData();
		// On failure this logs and returns an unloaded StoreItemData, never null.
		if(itemGetResult != MIGSInterface.Result.Success || string.IsNullOrEmpty(sItemSection))
		{
			notify.Error("Store item ID not found, id = " + t.ToString());
		}
		else
		{
			itemData.LoadData(sItemSection);
		}
		return itemData;
	}

	public void UnlockCurrentMap(int plusLevelAmount = 0)
	{
		IList<LevelInfoForMap> levels = GCSDataHelper.getLevelsInMap(playerInfo.Progress.mapID);
		// Moves to the last node of the current map. With plusLevelAmount 3 and a non-empty next
		// map, it then moves to node 2 of that map.
		playerInfo.Progress = new MapLocation(playerInfo.Progress.mapID, levels.Count-1);

		if(plusLevelAmount > 0)
		{
			levels = GCSDataHelper.getLevelsInMap(playerInfo.Progress.mapID + 1);
			if(levels.Count > 0)	
				playerInfo.Progress = new MapLocation(playerInfo.Progress.mapID + 1, plusLevelAmount-1);
		}
	}

	public void UnlockAll()
	{
		int mapId = 0;

		bool test = true;
		// Sets progress to the last node of each map in turn and stops at the first map whose
		// section is missing or whose level list is empty.
		while(test)
		{
			IList<LevelInfoForMap> levels = null;
			// The section is checked first because getLevelsInMap returns a one-level default for
			// a missing section, which would keep this loop running.
			if(GCSManager.Instance.querySection("map_" + (mapId + 1).ToString()) != null)
				levels = GCSDataHelper.getLevelsInMap(mapId);
			if(levels != null && levels.Count > 0)
			{
				playerInfo.Progress = new MapLocation(mapId, levels.Count-1);
				mapId++;
			}
			else
			{
				test = false;
			}
		}
	}

	/// <summary>
	/// Parses "node,itemId;node,itemId" into a map; "12,a;30,b" gives {12: "a", 30: "b"}. An empty
	/// string, or no valid pair, returns null.
	/// </summary>
	private static Dictionary<int, string> GetGateLocationData()
	{
		string gateloc = GetGameParameterString(GameParameters.GATE_LOCATIONS_NEW, string.Empty);

		notify.Info("geeting gate dat = " + gateloc);

		if(gateloc == string.Empty)
			return null;

		string [] levels = gateloc.Split(new char[]{';'});

		if(levels.Length == 0)
			return null;
		
		Dictionary<int, string> gateDict = new Dictionary<int, string> ();

		foreach(string level in levels)
		{
			string [] d = level.Split(new char[]{','});
			if(d.Length == 2)
			{
				int gLocation = DMUtils.ParseForNumber<int>(d[0],0);
				// Node 0 is rejected, as is any text ParseForNumber turns into its default 0.
				if(gLocation == 0)
				{
					notify.Error("Bad Gate location level node index = " + d[0]);
					continue;
				}
				// A repeated node index makes Dictionary.Add throw an ArgumentException.
				if(d[1] != string.Empty)
					gateDict.Add(gLocation, d[1]);
				else
					notify.Error("Bad Gate location item id = empty"); 
			}
			else
			{
				notify.Error("Bad Gate location data " + level);
			}
		}

		if(gateDict.Count == 0)
			return null;

		return gateDict;
	}

	public bool HasTicketData()
	{
		// False until LoadGameParameters has run and found at least one valid gate.
		return ((gateLocationData != null   )?true:false);
	}

	public string GetGateTciketStoreID(int levelIndex, string defaultval)
	{
		// defaultval is returned only without gate data; with gate data, an unlisted index gives
		// an empty string.
		if(gateLocationData == null)
			return defaultval;

		if( gateLocationData.ContainsKey(levelIndex))
			return gateLocationData[levelIndex];
		return string.Empty;
	}

	public bool UnlockNextLevel()
	{
		MapLocation mapProgress = Instance.PlayerInfo.Progress;

		// Past the map's last level, it rolls over to the next map; with 10 levels, (0,9) becomes
		// (1,0).
		mapProgress.nodeID += 1;

		IList<LevelInfoForMap> levels = GCSDataHelper.getLevelsInMap(mapProgress.mapID);

		if(mapProgress.nodeID >= levels.Count)
		{
			mapProgress.mapID += 1;
			mapProgress.nodeID = 0;
		}

		// Progress is saved in both branches; false only signals a position past the last
		// available node.
		if(mapProgress.GetProgress() > GCSDataHelper.getLastAvailableNode().GetProgress())
		{
			Instance.PlayerInfo.Progress = mapProgress;
			return false;
		}
		else
		{
			Instance.PlayerInfo.Progress = mapProgress;
		}

		return true;
	}

	/// <summary>
	/// This fucntion is used to load remote game parameters from GCS.
	/// Will destory and re-create the game paramter dictionary.
	/// </summary>
	public static void LoadGameParameters()
	{
		// Replacing the dictionary drops earlier entries that GCS no longer provides.
		GameParamData = new Dictionary<string, object>();
	
		foreach (GameParameters p in Enum.GetValues(typeof(GameParameters)))
		{
			object param = null;
			string keystr = p.ToString();

			param = GCSManager.Instance.GetGameParameter(keystr);

			// Missing keys are skipped, so readers fall back to their defaults.
			if(param == null)
			{
				notify.Warning("Missing Key in GCS " + keystr);
				continue;
			}

			System.Type t = param.GetType();

			if(t == typeof(Int32))
			{
				int i = (int) param;
				i = ABTestManager.Instance.GetInt(keystr, keystr, i);
				GameParamData.Add(keystr, i);
			}
			else if(t == typeof(Int64))
			{
				// Int64 is narrowed to int and Double to float, so stored values are only int,
				// float or string. ABTestManager may override each value under the same key.
				Int64 i = (Int64)param;
				int n = ABTestManager.Instance.GetInt(keystr, keystr, (int)i);
				GameParamData.Add(keystr, n);
			}
			else if(t == typeof(float))
			{
				float f = (float) param;
				f = ABTestManager.Instance.GetFloat(keystr, keystr, f);
				GameParamData.Add(keystr, f);
			}
			else if(t == typeof(Double))
			{
				Double f = (Double) param;
				float d = ABTestManager.Instance.GetFloat(keystr, keystr, (float)f);
				GameParamData.Add(keystr, d);
			}
			else if(t == typeof(string))
			{
				string s = (string) param;
				s = ABTestManager.Instance.GetString(keystr, keystr, s);

				GameParamData.Add(keystr, s);
			}
			else
			{
				notify.Error("Unreconized game param type = " + t.ToString());
			}
		}

		// Gate parsing reads GameParamData, so it must follow the loop.
		gateLocationData = GetGateLocationData();

		//now also load player game data
		Instance.PlayerInfo.LoadGameData();
	}

	public static int GetGameParameterInt(GameParameters key, int defaultval)
	{
		// GameParamData stays null until LoadGameParameters runs.
		return DMUtils.GetIntValueFromDict(GameParamData, key.ToString(), defaultval);
	}

	public static float GetGameParameterFloat(GameParameters key, float defaultval)
	{
		return DMUtils.GetFloatValueFromDict(GameParamData, key.ToString(), defaultval);
	}

	public static string GetGameParameterString(GameParameters key, string defaultval)
	{
		return DMUtils.GetValueFromDict<string>(GameParamData, key.ToString(), defaultval);
	}

	public void setCurrentLevelType(LevelType type)
	{
		// Stores the enum member's name, for example "ORDER".
		currentLevelType = "" + type;
	}

	public void setCurrentLevelIndex(int index)
	{
		currentLevelIndex = index;
	}

	public string getCurrentLevelType()
	{
		return currentLevelType;
	}

	public int getCurrentLevelIndex()
	{
		return currentLevelIndex;
	}

	public string getCurrentMapForAnalytics()
	{
		// Map IDs are zero-based, so mapID 0 reports "1".
		int index = CurrentPlayingLevelLocation.mapID + 1;
		return "" + index;
	}

	public int getCurrentLevelForAnalytics()
	{
		return getCurrentLevelIndex();
	}

	private static Dictionary<int, string> gateLocationData = null;
	/// <summary>
	/// The constructor overwrites this with the stored first-launch time.
	/// </summary>
	public static DateTime firstLaunchTS = DateTime.UtcNow;
}	//	class GameData
