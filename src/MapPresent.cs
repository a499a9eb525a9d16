/*
 * init reads the present from the "PowerChargers" config row whose presentID matches. The row
 * comes through GCSManager, and a missing or empty field falls back to a default: the id for the
 * name, 1 for the amount. open() shows a present screen and hands it, with a camera, to the
 * MapPresentCharacter, which plays the opening. Dismissing that character calls collect(), which
 * records the present with the player and grants the powerup once.
 */
using System.Collections.Generic;
using UnityEngine;

// A present holding a powerup, described by a row of the config group "PowerChargers".
public class MapPresent : MonoBehaviour
{
	public const string PRESENT_SECTION = "PowerChargers";
	public const string PRESENT_ID_KEY = "presentID";

	public MapPresentCharacter character;

	private MapLocation location;
	private string presentID = string.Empty;
	private string presentName = string.Empty;
	private string powerupTypeName = string.Empty;
	private int amount = 1;
	private string iconName = string.Empty;
	private string textKey = string.Empty;
	/// <summary>
	/// Both powerup types come from the same powerupType string, through their own stringToType.
	/// </summary>
	private GrownPowerupTypes.Type grownType = GrownPowerupTypes.Type.NONE;
	private OnDemandPowerupTypes.Type onDemandType = OnDemandPowerupTypes.Type.NONE;
	private Dictionary<string, string> preLevelPlist;
	private bool collected = false;

	private static Notify notify = null;

	private void Awake()
	{
		// The logger is static, so it is shared by all presents and made by the first Awake.
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
		if (character == null)
		{
			character = GetComponentInChildren<MapPresentCharacter>();
		}
	}

	public void init(MapLocation location, string presentID, Dictionary<string, string> preLevelPlist)
	{
		this.location = location;
		this.presentID = presentID;
		this.preLevelPlist = preLevelPlist;

		// The row is null when GCSManager is absent or no row matches. readValue then gives every
		// default, so init still finishes and only the warning below marks it.
		IDictionary<string, object> row = getPresentData(presentID);
		presentName = readValue(row, "presentName", presentID);
		powerupTypeName = readValue(row, "powerupType", string.Empty);
		iconName = readValue(row, "iconName", string.Empty);
		textKey = readValue(row, "textKey", string.Empty);
		// An amount of "3" gives 3, while a missing or non-numeric value such as "x" gives 1.
		if (!int.TryParse(readValue(row, "amount", "1"), out amount))
		{
			amount = 1;
		}
		grownType = GrownPowerupTypes.stringToType(powerupTypeName);
		onDemandType = OnDemandPowerupTypes.stringToType(powerupTypeName);
		if (row == null)
		{
			notify.Warning("No present data for " + presentID);
		}
	}

	public OnDemandPowerupTypes.Type getOnDemandType()
	{
		return onDemandType;
	}

	public GrownPowerupTypes.Type getGrownType()
	{
		return grownType;
	}

	public string IconName
	{
		get { return iconName; }
	}

	public string TextKey
	{
		get { return textKey; }
	}

	// Opens the in-game present screen inside a level, else the map present screen.
	public void open()
	{
		// A negative mapID, for example -1, means the present is inside a level and gets the
		// in-game screen.
		ScreenType screenType = (location.mapID < 0) ? ScreenType.ST_PresentInGame : ScreenType.ST_MapPresent;
		UIControlPresentBase screen = UIManagerMS.Instance.GoToScreen(screenType, true, null, presentName) as UIControlPresentBase;
		// A screen that is not a UIControlPresentBase also casts to null here, so nothing opens.
		if (screen == null)
		{
			notify.Error("Present screen missing for " + screenType);
			return;
		}
		screen.setPresentReference(character, preLevelPlist);
		Camera presentCamera = (location.mapID >= 0 && MapManager.Instance != null) ? MapManager.Instance.CameraInMap : Camera.main;
		character.open(this, screen, presentCamera);
	}

	// Records the present as collected and grants its powerup; a second call does nothing.
	public void collect()
	{
		if (collected)
		{
			return;
		}
		// The flag is set before granting, so a repeated call never grants twice.
		collected = true;
		PlayerProfileData player = GameData.Instance.PlayerInfo;
		player.presentCollected(presentName);
		// presentCollected is recorded even when the type name matches no store item; only the
		// powerup is skipped then.
		ItemType itemType = StoreItemData.FindTypeByString(powerupTypeName);
		if (itemType != ItemType.INVALID)
		{
			// A negative amount is clamped to 0 before the uint cast, so -2 grants 0 instead of
			// wrapping to a huge count.
			player.AddPowerupAndSave(itemType, (uint)Mathf.Max(amount, 0));
			player.setRecentPowerup(true, powerupTypeName);
		}
	}

	public static string getPresentNameFromID(string presentID)
	{
		return readValue(getPresentData(presentID), "presentName", presentID);
	}

	private static IDictionary<string, object> getPresentData(string presentID)
	{
		if (GCSManager.Instance == null)
		{
			return null;
		}
		return GCSManager.Instance.queryGroupByPropertyValue(PRESENT_SECTION, PRESENT_ID_KEY, presentID);
	}

	private static string readValue(IDictionary<string, object> row, string key, string defaultValue)
	{
		// A null row, a missing key, a null value and an empty string all give the default.
		if (row == null || !row.ContainsKey(key) || row[key] == null || row[key].ToString() == string.Empty)
		{
			return defaultValue;
		}
		return row[key].ToString();
	}
}
