using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Profile data. It is a base class for both DMProfileData
/// and FBProfileData
/// </summary>
public class ProfileData
{
    public const string NAME_KEY = "name";
	public const string FBID_KEY = "fbId";
	public const string GCID_KEY = "gcID";
	public const string DMID_KEY = "_id";
	public const string PROGRESS_KEY = "progress";
	public const string CURRENCY_KEY = "currency";
	public const string MAXLIVES_KEY = "maxlives";
	public const string NUM_TICKETS_KEY = "numtickets";
	public const string FB_MESSAGES_KEY = "facebookMessages";
    public const string LAST_PLAYED_TIME_UTC = "lastPlayedTimeUTC";
    public const string COLLECTED_MAP_PRESENTS_KEY = "collectedMapPresents";
    public const string HOP_COUNT_KEY = "hopCount";
    public const string BLOCKS_COLLECTED_KEY = "blocksCollected";
    public const string SANDWICH_MATCHES_KEY = "sandwichMatches";
    public const string ACHIEVED_ACHIEVEMENTS = "achievedAchievements";
    public const string PURCHASE_DATA = "purchaseData";
    public const string RECENT_POWERUP_GIFTS_KEY = "recentPowerupGifts";
    public const string POWERUPS_USED_KEY = "powerupsUsed";
    public const string POWERUPS_TIME_STAMP = "powerupsTimeStamp";
    public const string COLLECTED_PIG_GATE_TICKETS_KEY = "collectedPigGateTickets";

    private static Notify notify = new Notify(typeof(ProfileData).Name);
    
    public string Name
    {
        get { return name; }
        set { name = value; }
    }

	public string FacebookID
	{
		get { return facebookID; }
		set { facebookID = value; }
	}

	public string GameCenterID
	{
		get { return gameCenterID; }
	}
	
	public string CyteraMobileID
	{
		get { return cyteraMobileID; }
	}
	
    protected string currentLevelName = string.Empty;
    protected string name = string.Empty;
	protected string facebookID = string.Empty;
	protected string gameCenterID = string.Empty;
	protected string cyteraMobileID = string.Empty;
    protected MapLocation mapLocation = new MapLocation(0, 0);
    protected System.DateTime lastPlayedTime = System.DateTime.UtcNow;
    protected uint currentLevelScore = 0;
    /// <summary>
    /// Cache filled by GetAllFieldKeys. Once it is non-null it is returned as is, so map progress
    /// saved after the first call adds no keys.
    /// </summary>
    public static string[] allFieldKeys = null;
    
    /// <summary>
    /// Gets the level score key.
    /// </summary>
    /// <returns>
    /// The level score key.
    /// </returns>
    /// <param name='levelName'>
    /// Level name.
    /// </param>
    public static string GetScoreKey(string levelName)
    {
        // Level names are the decimal level ids from MapLocation, so map 1 node 3 gives
        // "1003_score". GetAllFieldKeys and LoadData both look up saved scores by this exact
        // format.
        return levelName + "_score";
    }

    /// <summary>
    /// Gets the level stars key.
    /// </summary>
    /// <returns>
    /// The level stars key.
    /// </returns>
    /// <param name='levelName'>
    /// Level name.
    /// </param>
    public static string GetStarsKey(string levelName)
    {
        return levelName + "_stars";
    }
    
    /// <summary>
    /// Gets the type of the field.
    /// </summary>
    /// <returns>
    /// The field type.
    /// </returns>
    /// <param name='fname'>
    /// Fname.
    /// </param>
    public static System.Type GetFieldType(string fname)
    {
        // Any key not listed here falls through to int. That includes POWERUPS_TIME_STAMP, the
        // per-powerup keys named after ItemType values, and the level score and stars keys.
        if(fname == NAME_KEY)
        {
            return typeof(string);
        }
        else if(fname == FBID_KEY)
        {
        	return typeof(string);
        }
        else if(fname == GCID_KEY)
        {
        	return typeof(string);
        }
        else if(fname == DMID_KEY)
        {
        	return typeof(string);
        }
        else if(fname == PROGRESS_KEY)
        {
            return typeof(int);
        }
        else if(fname == CURRENCY_KEY)
        {
            return typeof(uint);
        }
        else if(fname == MAXLIVES_KEY)
        {
            return typeof(uint);
        }
        else if(fname == NUM_TICKETS_KEY)
        {
        	return typeof(uint);
        }
        else if(fname == FB_MESSAGES_KEY)
        {
            return typeof(string);
        }
        else if(fname == LAST_PLAYED_TIME_UTC)
        {
            return typeof(string);
        }
        else if(fname == COLLECTED_MAP_PRESENTS_KEY)
        {
            return typeof(string);
        }
        else if(fname == HOP_COUNT_KEY)
        {
            return typeof(uint);
        }
        else if(fname == BLOCKS_COLLECTED_KEY)
        {
            return typeof(uint);
        }
        else if(fname == SANDWICH_MATCHES_KEY)
        {
            return typeof(uint);
        }
        else if(fname == ACHIEVED_ACHIEVEMENTS)
        {
            return typeof(string);
        }
        else if(fname == PURCHASE_DATA)
        {
            return typeof(string);
        }
        else if(fname == RECENT_POWERUP_GIFTS_KEY)
        {
            return typeof(string);
        }
        else if(fname == POWERUPS_USED_KEY)
        {
            return typeof(string);
        }
        else if(fname == COLLECTED_PIG_GATE_TICKETS_KEY)
        {
            return typeof(string);
        }
        return typeof(int); // default
    }

    /// <summary>
    /// Gets the field parent.
    /// </summary>
    /// <returns>
    /// The field parent.
    /// </returns>
    /// <param name='fname'>
    /// Fname.
    /// </param>
    public static string GetFieldParent(string fname)
    {
        return string.Empty; // no parent
    }

    /// <summary>
    /// Item types left out of the saved field list. Every other ItemType name becomes a profile key
    /// in GetAllFieldKeys.
    /// </summary>
    static protected bool PowerUpToBeSaved(ItemType t)
    {
        if(
            t == ItemType.CarrotRefill ||
            t == ItemType.ExtraMatches ||

            t == ItemType.INVALID ||
            t == ItemType.ProgressionGate1 ||
            t == ItemType.ProgressionGate2 ||
            t == ItemType.ProgressionGate3 ||
            t == ItemType.ProgressionGate4 ||
            t == ItemType.ProgressionGate5 ||
            t == ItemType.NUM_POWERUPS ||
            t == ItemType.Package)
        {
            return false;
        }
        return true;
    }


    private static void CheckAndAddKey(string key,List<string> ss)
    {
        // Only keys that already exist are added, so levels with no stored score or stars add
        // nothing.
        if(MIGSInterfaceForEditor.HasKey(key))
        {
            ss.Add(key);
        }
    }

    private static int GetMapProgress(int mapid)
    {
        // Returns -1 when no progress is stored for the map. GetAllFieldKeys treats that as the
        // end of the map list.
        return PlayerPrefs.GetInt("MPAPROGRESS_" + mapid.ToString(), -1);
    }

    protected void SetMapProgress(int mapid,int progress)
    {
        PlayerPrefs.SetInt("MPAPROGRESS_" + mapid.ToString(), progress);
    }

    /// <summary>
    /// Gets all profile fields.
    /// </summary>
    /// <returns>
    /// The all profile fields.
    /// </returns>
    public static string[] GetAllFieldKeys()
    {
        if(allFieldKeys != null) return allFieldKeys;

        List<string> theKeyList = new List<string>();

        theKeyList.Add(NAME_KEY);
        theKeyList.Add(FBID_KEY);
        theKeyList.Add(GCID_KEY);
        theKeyList.Add(DMID_KEY);
        theKeyList.Add(PROGRESS_KEY);
        theKeyList.Add(CURRENCY_KEY);
        theKeyList.Add(MAXLIVES_KEY);
        theKeyList.Add(NUM_TICKETS_KEY);
        theKeyList.Add(FB_MESSAGES_KEY);
        theKeyList.Add(LAST_PLAYED_TIME_UTC);
        theKeyList.Add(COLLECTED_MAP_PRESENTS_KEY);
        theKeyList.Add(HOP_COUNT_KEY);
        theKeyList.Add(BLOCKS_COLLECTED_KEY);
        theKeyList.Add(SANDWICH_MATCHES_KEY);
        theKeyList.Add(ACHIEVED_ACHIEVEMENTS);
        theKeyList.Add(PURCHASE_DATA);
        theKeyList.Add(RECENT_POWERUP_GIFTS_KEY);
        theKeyList.Add(POWERUPS_USED_KEY);
        theKeyList.Add(POWERUPS_TIME_STAMP);
        theKeyList.Add(COLLECTED_PIG_GATE_TICKETS_KEY);


        // One key per ItemType name accepted by PowerUpToBeSaved, in enum order.
        foreach (ItemType t in Enum.GetValues(typeof(ItemType)))
        {
            if(PowerUpToBeSaved(t))
            {
                theKeyList.Add(t.ToString());
            }
        }

        // let's look through all the map's new keys
        // new play prefs key, MPAPROGRESS_ (X)  X = map id, the value is integer
        // Inside the progress maps, for each node,
        // one key for score 
        // the other for stars

        int mapid = 0;
        // Maps are scanned from id 0 upward and the scan stops at the first map with no stored
        // progress, so any maps after a gap are never reached. A stored progress of 0 counts as
        // present but adds no level keys.
        int progress = GetMapProgress(mapid);
        while(progress >= 0)
        {
            // found progress for a particular map
            for(int i = 0; i < progress; i++)
            {
                // Covers nodes 0 to progress - 1. On map 2 with progress 3 this gives levels
                // "2000", "2001" and "2002".
                string levelID = MapLocation.GetLevelID(mapid,i);
                CheckAndAddKey(ProfileData.GetScoreKey(levelID),theKeyList);
                CheckAndAddKey(ProfileData.GetStarsKey(levelID),theKeyList);
            }
            mapid ++;
            progress = GetMapProgress(mapid);
        }

        allFieldKeys = theKeyList.ToArray();
        return allFieldKeys;
    }

    /// <summary>
    /// Gets the level score.
    /// </summary>
    /// <returns>The level score.</returns>
    /// <param name="location">Location.</param>
    public virtual uint GetLevelScore(MapLocation location)
    {
        return 0;
    }

    /// <summary>
    /// Returns the link to the facebook image of the player.
    /// </summary>
    /// <returns>The photo URL.</returns>
    public string GetPhotoURL()
    {
        return GetFBPhotoURL(facebookID);
    }

    public static string GetFBPhotoURL(string fbID)
    {
        if(!string.IsNullOrEmpty(fbID))
        {
            return "https://graph.facebook.com/" + fbID + "/picture";
        }
        return string.Empty;
    }

    /// <summary>
    /// Loads the data.
    /// </summary>
    /// <param name="jsonString">Json string.</param>
    public void LoadData(string jsonString,string levelName)
    {
        Dictionary<string, object> inDict = MiniJSON.Json.Deserialize (jsonString) as Dictionary<string, object>;
        // A malformed string or a non-object top level yields null here. The error is logged and
        // every profile field keeps its previous value.
        if(inDict == null)
        {
            notify.Error("Bad Data,String =" + jsonString);
            return;
        }
        LoadData(inDict,levelName);
    }

    /// <summary>
    /// Loads the data.
    /// </summary>
    /// <param name="inDict">In dict.</param>
    public virtual void LoadData(Dictionary<string,object> inDict,string levelName)
    {
        currentLevelName = levelName;

        // A missing name, Game Center id or mobile id resets the field to empty. A missing
        // Facebook id keeps the value already held.
        name = DMUtils.GetValueFromDict<string>(inDict,NAME_KEY,string.Empty);

        facebookID = DMUtils.GetValueFromDict<string>(inDict,FBID_KEY,facebookID);

        if(Application.isEditor)
        {
            // HACK!
            // Fake Facebook ID could come in here
            // because we are using a backdoor sometimes to set the ID 

            if(facebookID == "N/A")
                    facebookID = "100000000000001";
        }

        gameCenterID = DMUtils.GetValueFromDict<string>(inDict,GCID_KEY,string.Empty);

        cyteraMobileID = DMUtils.GetValueFromDict<string>(inDict,DMID_KEY,string.Empty);

        string timeUTCString = DMUtils.GetValueFromDict<string>(inDict,LAST_PLAYED_TIME_UTC,string.Empty);
        // A missing or "N/A" timestamp sets the last played time to ten years before now, so it
        // reads as long ago.
        if(timeUTCString == string.Empty || timeUTCString == "N/A")
        {
            lastPlayedTime = System.DateTime.UtcNow.AddYears(-10);
        }
        else
        {
            lastPlayedTime = DMUtils.StringToDateTime(timeUTCString,true);
        }


        // The score is read from the key built for the given level name. An empty level name
        // leaves the score at 0.
        if(currentLevelName != string.Empty)
        {
            // get the score for current level
            currentLevelScore = DMUtils.GetUintValueFromDict(inDict,GetScoreKey(currentLevelName),0);
        }
        else
        {
            currentLevelScore = 0;
        }

        // Decoded by MapLocation. For example, 2005 gives map 2, node 5, and a missing value gives
        // map 0, node 0.
        int progress_ = DMUtils.GetIntValueFromDict(inDict,PROGRESS_KEY,0);

        mapLocation.SetProgress(progress_);

    }
}
