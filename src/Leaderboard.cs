using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Leaderboard Profile Data
/// </summary>
public class LeaderboardProfileData : ProfileData
{
    /// <summary>
    /// names in the returned json for leaderboard query
    /// </summary>
    public const string LEADERBOARD_ISUSER_KEY = "migsLeaderboardIsUser";
    public const string LEADERBOARD_RANK_KEY = "migsLeaderboardRank";
    public const string LEADERBOARD_NAME_KEY = "username";
    
    private static Notify notify = new Notify(typeof(LeaderboardProfileData).Name);
    /// <summary>
    /// if this profile data is the local player's profile data
    /// </summary>
    bool mIsPlayer;

    int mRank = 1;  //ranking

    /// <summary>
    /// Get level score does not apply to leaderboard
    /// Because leaderboard is loaded with current level progress and its score
    /// So we simply report an error when another level's score is queried
    /// </summary>
	public override uint GetLevelScore(MapLocation location)
	{
        // Only the level this entry was loaded with has a score here.
        if (currentLevelName == location.GetLevelID())
        {
            return currentLevelScore;
        }

        notify.Error("LeaderboardProfileData get level score failed because it was loaded with " + currentLevelName + " but query with " + location.GetLevelID());
        return 0;
    }

    public override void LoadData(Dictionary<string, object> inDict, string levelName)
    {
        base.LoadData(inDict, levelName);
        // Only the value 1 marks the local player; a missing key reads as 0.
        mIsPlayer = DMUtils.GetIntValueFromDict(inDict, LEADERBOARD_ISUSER_KEY, 0) == 1;

        // An existing FacebookID is never overwritten; only an empty one is filled from the
        // player's own entry.
        if (mIsPlayer && PlayerProfileData.Instance.FacebookID == string.Empty)
        {
            PlayerProfileData.Instance.FacebookID = facebookID;
        }

        // A missing rank defaults to 1.
        mRank = DMUtils.GetIntValueFromDict(inDict, LEADERBOARD_RANK_KEY, 1);

        // This replaces any name set by base.LoadData.
        name = DMUtils.GetValueFromDict<string>(inDict, LEADERBOARD_NAME_KEY, string.Empty);
    }

    /// <summary>
    /// Ranking of the player
    /// </summary>
    public int Rank { get { return mRank; } set { mRank = value; } }

    /// <summary>
    /// if this profile data is the local player's profile data
    /// </summary>
    public bool IsPlayer { get { return mIsPlayer ; } }

    /// <summary>
    /// Get the current progress of the player
    /// </summary>
    public MapLocation Progress { get { return mapLocation; } }

    /// <summary>
    /// current level name 
    /// </summary>
    public string CurrentLevelName { get { return currentLevelName; } set { currentLevelName = value; } }

    /// <summary>
    /// current level score
    /// </summary>
    public uint CurrentLevelScore { get { return currentLevelScore; } set { currentLevelScore = value; } }
}

/// <summary>
/// This class manages leaderboard downloading and syncing
///</summary>
public class LeaderboardData
{
    private static Notify notify = null;

    /// <summary>
    /// fields used to fetch the json data
    /// </summary>
    public static string[] friendProfileFields = { "lastPlayedTimeUTC", "progress", "fbId" };

    /// <summary>
    /// profiles loaded from the last leaderboard query
    ///</summary>
    public List<LeaderboardProfileData> friendProfiles = new List<LeaderboardProfileData>();

    /// <summary>
    /// whether the MIGS event callback is registered
    /// </summary>
    bool registeded = false;

    /// <summary>
    /// forwards MIGS events without keeping this instance alive
    /// </summary>
    EventForwarder forwarder = null;

    private class EventForwarder
    {
        readonly WeakReference target;

        public EventForwarder(LeaderboardData owner)
        {
            target = new WeakReference(owner);
        }

        public void OnMIGSEvent(MIGSEvent evn, System.Object data)
        {
            LeaderboardData owner = target.Target as LeaderboardData;
            if (owner != null)
            {
                owner.OnMIGSEvent(evn, data);
            }
        }
    }

    /// <summary>
    /// the query level name
    /// </summary>
    string lastQueryLevelName = String.Empty;

    GameObject dataUpdateMessageObject = null;

    static LeaderboardData ()
    {
        notify = new Notify(typeof(LeaderboardData).Name);
    }

    /// <summary>
    /// Register for getting callback from MIGS event
    /// </summary>
    private void RegisterCallback()
    {
        // Registration happens once per instance; if the manager is null, the next LoadAndSync
        // tries again.
        if (!registeded && MIGSEventManager.Instance != null)
        {
            forwarder = new EventForwarder(this);
            MIGSEventManager.Instance.RegisterForMIGSEvent(forwarder.OnMIGSEvent);
            registeded = true;
        }
    }

    /// <summary>
    /// Needs to unregister in case future queries
    /// </summary>
    ~LeaderboardData()
    {
        if (MIGSEventManager.Instance != null && registeded && forwarder != null)
        {
            MIGSEventManager.Instance.UnRegisterForMIGSEvent(forwarder.OnMIGSEvent);
        }
    }

    /// <summary>
    /// Load and sync leaderboard
    ///</summary>
    public void LoadAndSync(GameObject msgObj, int numEntries, string curlevelname = "")
    {
        lastQueryLevelName = curlevelname;

        //object that receives the update message
        dataUpdateMessageObject = msgObj;
        RegisterCallback();
        
        string[] jsons;
        MIGSInterface.Result result;
        if (curlevelname != String.Empty)
        {
            // The base fields plus the level's score key: three fields become a four-element array
            // with the score key last.
            string[] fieldsRequired = new string[friendProfileFields.Length+1];
            friendProfileFields.CopyTo(fieldsRequired, 0);
            fieldsRequired[friendProfileFields.Length] = ProfileData.GetScoreKey(curlevelname);
            result = MIGSInterface.Instance.GetLeaderboard(fieldsRequired, ProfileData.GetScoreKey(curlevelname),
                                                            MIGSInterface.SortOrder.Descending, numEntries, out jsons);
        }
        else
        {
            // With no level name, entries are ranked by overall progress.
            result = MIGSInterface.Instance.GetLeaderboard(friendProfileFields,
                                                                "progress", MIGSInterface.SortOrder.Descending, numEntries, out jsons);
        }

        // NONE counts as success, and the returned jsons are loaded at once. The event callback
        // may later reload them.
        if (result == MIGSInterface.Result.Success)
        {
            LoadData(jsons, curlevelname);
        }
        else
        {
            notify.Warning("Load Leaderboard failed result="+result);
        }
    }

    /// <summary>
    /// Load Data from json stirngs directly
    ///</summary>
    public void LoadData(string[] jsonStrings, string curlevelname)
    {
        lastQueryLevelName = curlevelname;

        // The list is cleared before the null check, so null input leaves it empty.
        friendProfiles.Clear();

        if (jsonStrings == null)
        {
            return;
        }

        foreach(string json in jsonStrings)
        {    
            LeaderboardProfileData profileData = new LeaderboardProfileData();
            profileData.LoadData(json, curlevelname);
            friendProfiles.Add(profileData);
        }
    }

    public void OnMIGSEvent(MIGSEvent evn, System.Object data) 
    {
        if (evn == MIGSEvent.GET_LEADERBOARD)
        {
            if (data != null)
            {
                string inputJson = (string)data;
                // The response is "code::payload"; for "0::{...}" the code is "0" and the payload
                // is "{...}". Only the text between the first and second separator is used.
                string[] jsonSplit = inputJson.Split(new string[]{"::"}, StringSplitOptions.None);
                if (jsonSplit.Length < 2)
                {
                    return;
                }
                inputJson = jsonSplit[1];
                // A nonzero code or an empty payload is logged, and the previous profiles are
                // kept.
                if (inputJson.Length == 0 || jsonSplit[0] != "0")
                {
                    notify.Info("Response with error = " + jsonSplit[0]);
                    return;
                }
                List<string> jsons = MIGSInterface.Instance.ExtractJsonUnderTagFromResponse(inputJson, "leaderboard");

                // The response does not carry a level name, so it is read with the level of the
                // most recent LoadAndSync call.
                LoadData(jsons.ToArray(), lastQueryLevelName);
            }
        }

        //send UI thread message
        if (dataUpdateMessageObject != null)
        {
            // This runs for every event the manager sends, not only leaderboard ones, and also
            // after an error or short response, so the screen may be told of an update while the
            // profiles are unchanged.
            dataUpdateMessageObject.SendMessage("OnLeaderboardUpadted", this);
        }
    }
}
