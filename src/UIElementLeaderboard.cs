/*
 * Fills a scrolling leaderboard of friends for the current level while Facebook is connected or
 * connecting. LoadLeaderboard asks LeaderboardData to load and sync, then rebuilds the grid at
 * once through OnLeaderboardUpadted. PopulateData hides old rows, adds one row per profile and
 * records where the player sits, and the next Update refreshes photos for rows that still lack
 * one.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIElementLeaderboard : UIElementBase
{    
    public string levelName = "Level01";
    public int maxEntries = 6;
    public GameObject ItemPrefab;
    public UIPanel panel;   
    public UIGrid grid;
    public UIDraggablePanel dragger;
    public float playerPos;
        
    private bool delayLoadPhoto = false;
    
    LeaderboardData leaderBoard = new LeaderboardData();

    private static Notify notify = null;

    protected override void Awake()
    {
        if (notify == null) notify = new Notify(GetType().Name);
        base.Awake();
    }

    public override void Enable(Dictionary<string, string> propertyList)
    {
        base.Enable(propertyList);
        if (FacebookSELLARIA.Instance.IsConnected || FacebookSELLARIA.Instance.IsConnecting)
        {
            LoadLeaderboard();
        }
    }

    public void LoadLeaderboard()
    {        
		int leaderBoardsize = GameData.GetGameParameterInt(GameParameters.LEADERBOARD_SIZE, 10);
		// The level key is the progress number of the current playing location, as text.
		levelName = GameData.Instance.CurrentPlayingLevelLocation.GetProgress().ToString();
				
        leaderBoard.LoadAndSync(this.gameObject, leaderBoardsize, levelName);
        OnLeaderboardUpadted(leaderBoard);
    }

    public void OnLeaderboardUpadted(LeaderboardData ld)
    {
        PopulateData();

        grid.Reposition();
        // Needs a UIDraggablePanel on this same object.
        this.gameObject.GetComponent<UIDraggablePanel>().ResetPosition();
    }

    private void PopulateData()
    {
        UILeaderboardItem[] UIItems = grid.GetComponentsInChildren<UILeaderboardItem>();
        foreach (UILeaderboardItem item in UIItems)
        {
            // Old rows are deactivated, not destroyed.
            NGUITools.SetActive(item.gameObject, false);
        }

        int playerRank = -1;
        int i = 0;
        foreach (LeaderboardProfileData ld in leaderBoard.friendProfiles)
        {
            if (ld.IsPlayer)
            {
                playerRank = i;
                // Fraction used to scroll to the player: index 2 of 10 profiles gives (2+0.5)/10 =
                // 0.25.
                playerPos = ((float)playerRank + .5f) / (float)leaderBoard.friendProfiles.Count;
            }
            AddItem(ld);
            i++;
        }

        if (playerRank == -1)
        {
            notify.Warning("Player not found in the leaderboard");
            playerRank = 0;
        }

        // Photos are refreshed on the next Update, not during the rebuild.
        delayLoadPhoto = true;
    }
    
    public void AddItem(LeaderboardProfileData sd)
    {

        GameObject itemObj = NGUITools.AddChild(grid.gameObject, ItemPrefab);

        UILeaderboardItem itemScript = itemObj.GetComponent<UILeaderboardItem>();
        itemScript.Init(sd, sd.Rank);
        itemScript.uiControl = (UIControlLeaderboard)(controller);

        itemObj.SetActive(true);

        UIManagerMS.SetEventMessageObjectAsRoot(itemObj); 
    }

    public void OnMeClicked()
    {
        // Scrolls to playerPos, which keeps its previous value if the player was not found; the
        // amount is set once with false and then with true.
        dragger.SetDragAmount(playerPos, dragger.relativePositionOnReset.y, false);
        dragger.SetDragAmount(playerPos, dragger.relativePositionOnReset.y, true);
    }

    public void OnNO1Clicked()
    {
        dragger.ResetPosition();
    }

    public void OnLoadPhotoDone()
    {
        // GetComponentsInChildren skips inactive objects, so hidden old rows are not refreshed.
        UILeaderboardItem[] UIItems = this.gameObject.GetComponentsInChildren<UILeaderboardItem>();
        foreach (UILeaderboardItem item in UIItems)
        {
            if (!item.isPhotoLoaded)
            {
                item.UpdatePhoto();
            }
        }
    }

    void Update()
    {
        if (delayLoadPhoto)
        {
            delayLoadPhoto = false;

            OnLoadPhotoDone();
        }
    }
}
