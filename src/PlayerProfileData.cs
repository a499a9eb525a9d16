using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Player profile data.
/// </summary>
public class PlayerProfileData : ProfileData
{
    /// <summary>
    /// All list delimiters are commas, so the stored IDs must not contain one.
    /// </summary>
    public const char MAP_PRESENT_DELIMETER = ',';
    public const char ACHIEVEMENT_DELIMETER = ',';
    public const char RECENT_POWERUP_GIFTS_DELIMETER = ',';
    public const char USED_POWERUPS_DELIMETER = ',';
    public const char PIG_GATE_DELIMETER = ',';
    /// <summary>
    /// Separators for cached inbox messages. MSSEPERATOR divides messages and MSSBODYEPERATOR
    /// divides the fields of one message.
    /// </summary>
    private const string MSSEPERATOR = "&,&";
    private const string MSSBODYEPERATOR = "&~&";

    #region Fields
    private static Notify notify = new Notify(typeof(PlayerProfileData).Name);
    public static PlayerProfileData instance;

    /// <summary>
    /// This is overwritten by LoadGameData. It is the base wallet that ExtraLives purchases build
    /// on.
    /// </summary>
    public static uint initMaxLives = 5; //default is 5
    /// <summary>
    /// In minutes, as used with TotalMinutes and AddMinutes. It is overwritten by LoadGameData.
    /// </summary>
    public static int lifeTimer = 20; // default is 20

    // private because we need to converted it to string;
    protected string purchaseData = string.Empty;
    protected uint virtualCurrencyBalance; //32bit,  If 64 - 8 bytes 
    protected uint lives; //32bit,  If 64bit 8 bytes 
    protected uint numTickets;
    protected uint maxLives;
    protected uint powerupTimeStamp;

    /// <summary>
    /// powerUps with defined limits
    /// </summary>
    protected Dictionary<ItemType, uint> powerUps;

    /// <summary>
    /// The regen clock, in local time, persisted under "LastLifeReward".
    /// </summary>
    public System.DateTime lastLiveRewardTime;

    public static int showInboxTimer; //card#381: count of times that we have shown existing information
    public static int showInboxInterval = 3;//card#381: every 3 times we only show an inbox if it has contents.

    public static bool skipIAPCheck = false;
    public static bool getEnergyFromHUB = false;

    public int hopCount;
    public int blocksCollected;
    public int sandwichMatches;

    /// <summary>
    /// these only relevant to non payer funnel 
    /// </summary>
    public static bool forceNoPayer = false; //for testing purpose Ex: PlayerPrefs.SetInt("FORCENOPAYER",1);

    private int nonPayerLevel = 100; //level that non player experience funnel change, configured MAC, NONE_PAYER_LEVEL
    private int secondsLeftToGainLife;


    //list to store all collected map presents
    public List<string> collectedMapPresents = new List<string>();

    //ids of the achievements that this profile has received
    public List<string> achievedAchievements = new List<string>();

    //to store Grown Powerup titles received for the first time
    public List<string> recentPowerupGifts = new List<string>();

    //to store all types of powerups that a user has used:
    public List<string> usedPowerups = new List<string>();

    //to store all types of pig gates that the user has encountered.
    public List<string> collectedPigGateTickets = new List<string>();


    private bool registeded = false;
    public static bool needUpdateLastPlayedime = false;

    protected List<FacebookSELLARIA.Message> fbMessages = new List<FacebookSELLARIA.Message>();

    private StoreItemData purchasingItemData;
    private DelegatePurchasResult purchaseResultCallback;
    #endregion

    #region
    private delegate void DelegateCacheMessages();
    public delegate void DelegatePurchasResult(MIGSInterface.Result status);
    #endregion

    #region Constructors
    public PlayerProfileData()
        : base() //base constructor empty
    {
        // A second construction only logs. The static instance is still replaced by the newest
        // object.
        if (instance != null)
        {
            notify.Error("!!!!!!!!!!!!Creating more than one instance of PlayerProfileData is not allowed!!!!!!");
        }
        instance = this;

        // This must run before the maxLives and lives assignments below, which read initMaxLives.
        LoadGameData();

        skipIAPCheck = Settings.GetBool("skipIAPCheck", false);

        showInboxTimer = PlayerPrefs.GetInt("SHOWINBOXTIMER", 0);
        forceNoPayer = (PlayerPrefs.GetInt("FORCENOPAYER", 0) == 1) ? true : false;
        if (forceNoPayer)
        {
            notify.Info("ForceNoPlayer is true");
        }
        // This starts empty. Keys are added only by LoadData, and only for types where
        // PowerUpToBeSaved is true. Until then UsePowerUp and AddPowerupAndSave throw
        // KeyNotFoundException through the indexer.
        powerUps = new Dictionary<ItemType, uint>() {
        };

        //Read user's last life reward time
        string timeStr = PlayerPrefs.GetString("LastLifeReward", string.Empty);
        // On first run there is no saved reward time, so the regen clock starts now.
        if (timeStr != string.Empty)
        {
            lastLiveRewardTime = DMUtils.StringToDateTime(timeStr, false);
        }
        else
        {
            SaveLastLiveRewardTime(System.DateTime.Now);
        }
        maxLives = initMaxLives;
        // On first launch "NumLives" is absent, so the player starts with a full wallet.
        lives = (uint)PlayerPrefs.GetInt("NumLives", (int)initMaxLives); //first time the game sets the current lives to max lives.
    }
    #endregion

    #region Static method

    /// <summary>
    /// Falls back to the instance held by GameData when no constructor has run yet.
    /// </summary>
    public static PlayerProfileData Instance
    {
        get
        {
            if (instance == null)
            {
                instance = GameData.Instance.PlayerInfo;
            }
            return instance;
        }
    }
    #endregion

    #region Cheat/Dev methods
    /// <summary>
    /// Toggles the force non payer.
    /// </summary>
    public static void ToggleForceNoPayer()
    {
        forceNoPayer = !forceNoPayer;
        if (forceNoPayer)
        {
            PlayerPrefs.SetInt("FORCENOPAYER", 1);
        }
        else
        {
            PlayerPrefs.SetInt("FORCENOPAYER", 0);
        }
    }
    #endregion

    public int Test { get; set; }

    /// <summary>
    /// Reads the life and inbox tuning. CARROT_REGEN_WALLET is "wallet,minutes", e.g. "5,20" gives
    /// initMaxLives 5 and lifeTimer 20 minutes. With fewer than two parts, or a wallet of 0, both
    /// values come from CARROT_WALLET_SIZE and CARROT_REGEN_TIME instead, so a string like "0,15"
    /// throws away its 15.
    /// </summary>
    public void LoadGameData()
    {
        showInboxInterval = GameData.GetGameParameterInt(GameParameters.INBOX_OPEN_INTERVAL, 3);
        // When NONE_PAYER_LEVEL is not configured, 99999 replaces the field initializer.
        nonPayerLevel = GameData.GetGameParameterInt(GameParameters.NONE_PAYER_LEVEL, 99999);

		// Grab our string
		string lifeTimerString = GameData.GetGameParameterString(GameParameters.CARROT_REGEN_WALLET, string.Empty);

		// Default them all, in case anything goes wrong
		initMaxLives = 0;
		lifeTimer = 0;

		// Check our string
		if (lifeTimerString != string.Empty)
		{
			// Breakup
			string[] lifeTimerParse = lifeTimerString.Split(',');
			// Do we have two?
			if (lifeTimerParse.Length >= 2)
			{
				// parse the values we've got
				int wallet = DMUtils.ParseForNumber<int>(lifeTimerParse[0], 0);
				initMaxLives = (uint) wallet;
				lifeTimer = DMUtils.ParseForNumber<int>(lifeTimerParse[1], 0);
			}
		}
		// If they were still default, try grabbing the normal vars
		if (initMaxLives == 0)
		{
			initMaxLives = (uint) GameData.GetGameParameterInt(GameParameters.CARROT_WALLET_SIZE, 5); 
			lifeTimer = GameData.GetGameParameterInt(GameParameters.CARROT_REGEN_TIME, 30);
		}
		// Triple-checking against complete failure, we'll attempt to save our butts and get a reasonable value
		if (initMaxLives == 0)
		{
			notify.Warning("initMaxLives Cannot be 0");
			initMaxLives = 5;
		}
		// lifeTimer is a divisor in UpdateLiveReward, so 0 must never survive this method.
		if (lifeTimer == 0)
		{
			notify.Warning("lifeTimer Cannot be 0");
			lifeTimer = 20;
		}
    }


    public LeaderboardProfileData CreateLeaderboardData(int rank, MapLocation mloc)
    {
        return new LeaderboardProfileData() {
                    Name = this.name,
                    Rank = rank,
                    CurrentLevelScore = this.GetLevelScore(this.mapLocation),
                    FacebookID = this.facebookID
        };
    }


    private void SaveNumLives()
    {
        PlayerPrefs.SetInt("NumLives", (int)lives);
    }


    private void SaveLastLiveRewardTime(System.DateTime dt)
    {
        lastLiveRewardTime = dt;
        PlayerPrefs.SetString("LastLifeReward", DMUtils.DateTimeToString(lastLiveRewardTime));
    }

    /// <summary>
    /// Grants one life per full lifeTimer minutes since lastLiveRewardTime. Nothing runs at max
    /// lives, because the regen clock is only restarted when a life is spent from full (see UseLife
    /// and NoLife).
    /// </summary>
    public void UpdateLiveReward()
    {
        if (lives == maxLives)
            return;

        System.TimeSpan sp = System.DateTime.Now - lastLiveRewardTime;
        // A clock set backwards gives a negative span and num <= 0, so nothing is granted.
        // lifeTimer is never 0 here, because LoadGameData forces it to a non-zero value.
        int num = (int)(sp.TotalMinutes) / lifeTimer; //this num could be very big, but not 64bit?
        if (num > 0)
        {
            MapLocation mLoc = GameData.Instance.CurrentPlayingLevelLocation;
            // uint plus int is evaluated as long, so this comparison cannot wrap. The clamp keeps
            // lives at or below maxLives.
            if (lives + num > maxLives)
            {
                num = (int)(maxLives - lives);
            }

            //Game Action event of carrot regeneration
            for (int i = 0; i < num; i++)
            {
                // One analytics event is sent per regenerated life, after clamping, so the count
                // matches what was actually granted.
                AnalyticsManager.LogGameAction(string.Empty, "carrot", "regenerated", string.Empty, -1);
            }

            AddLife(num);
            if (lives >= maxLives)
            {
                // Skipping the save at max is fine because the next UseLife or NoLife from full
                // resets the clock to now.
                return; //no need to save if player already has the max.
            }
            // This moves the clock back by the minutes left over, so partial progress toward the
            // next life is kept. Example: lifeTimer 20 and 65 minutes elapsed gives 3 lives; the
            // remainder is 5, so the new reward time is now minus 5 minutes and the next life
            // comes 15 minutes later.
            num = (int)(sp.TotalMinutes) % lifeTimer;
            num = -num;
            SaveLastLiveRewardTime(System.DateTime.Now.AddMinutes(num));
        }
    }

    /// <summary>
    /// Full time is counted from lastLiveRewardTime, which UpdateLiveReward rewinds by the leftover
    /// minutes. Example: 2 of 5 lives with lifeTimer 20 gives 3 units, full 60 minutes after the
    /// last reward time.
    /// </summary>
    public System.DateTime GetTimeWhenEnergyWillBeFull(out int unitsToRegen)
    {
        if (lives >= maxLives)
        {
            unitsToRegen = 0;
            return System.DateTime.Now;
        }
        else
        {
            unitsToRegen = (int)(maxLives - lives);
            return lastLiveRewardTime.AddMinutes(unitsToRegen * lifeTimer);
        }
    }


    #region ProfileData Override
    /// <summary>
    /// This method simply updates this objects local fields.
    /// It doesn't sync/save the profile using MIGS, we need to call Save after the profile is overriden
    /// </summary>
    /// <param name="location"></param>
    /// <param name="score"></param>
    public void SetLevelScore(MapLocation location, uint score)
    {
        SetMapProgress(location.mapID, location.nodeID);
        Dictionary<string, object> scoreDict = new Dictionary<string, object> {
            { ProfileData.GetScoreKey(location.GetLevelID()), score }
        };

        string json = MiniJSON.Json.Serialize(scoreDict);
        MIGSInterface.Instance.UpdateProfile(json);
    }


    /// <summary>
    /// Returns 0 when the key is absent or the MIGS read fails.
    /// </summary>
    public uint GetLevelScore(string levelID)
    {
        string scoreKey = ProfileData.GetScoreKey(levelID);
        string[] keys = new string[] { scoreKey };

        Dictionary<string, object> profileDict = LoadProfileToDictionaryByFields(keys);
        if (profileDict.ContainsKey(scoreKey))
        {
            return DMUtils.GetUintValueFromDict(profileDict, scoreKey, 0);
        }
        notify.Warning("Score data for this level not loaded " + levelID);
        return 0;
    }

    /// <summary>
    /// Override GetLevelScore to get level score directly from MIGS (from local data)
    /// </summary>
    /// <param name="location"></param>
    /// <returns></returns>
    public override uint GetLevelScore(MapLocation location)
    {
        return GetLevelScore(location.GetLevelID());
    }

    /// <summary>
    /// Get the number of stars that a player "played" a level (from local)
    /// </summary>
    /// <param name="location">Location of the level</param>
    /// <returns></returns>
    public uint GetLevelStarNumber(MapLocation location)
    {
        string starKey = ProfileData.GetStarsKey(location.GetLevelID());
        string[] keys = new string[] { starKey };
        Dictionary<string, object> profileDict = LoadProfileToDictionaryByFields(keys);

        if (profileDict.ContainsKey(starKey))
        {
            uint numStars = DMUtils.GetUintValueFromDict(profileDict, starKey, 0);
            return numStars;
        }
        notify.Warning("Star data for this level not loaded " + location.GetLevelID());
        return 0;
    }

    /// <summary>
    /// This method simply updates this objects local fields.
    /// It doesn't sync/save the profile using MIGS, we need to call Save after the profile is overriden
    /// </summary>
    /// <param name="location"></param>
    /// <param name="starNumber"></param>
    public void SetLevelStars(MapLocation location, uint starNumber)
    {
        string levelID = location.GetLevelID();
        SetMapProgress(location.mapID, location.nodeID);
        Dictionary<string, object> scoreDict = new Dictionary<string, object> {
            { ProfileData.GetStarsKey(levelID), starNumber }
        };

        string json = MiniJSON.Json.Serialize(scoreDict);
        MIGSInterface.Instance.UpdateProfile(json);
    }
    #endregion

    /// <summary>
    /// Load profile from MIGS
    /// </summary>
    /// <param name="keys">String array of key paths</param>
    /// <returns>The loaded data in a Dictionary format</returns>
    private Dictionary<string, object> LoadProfileToDictionaryByFields(string[] keys)
    {
        string jsonVal;
        MIGSInterface.Result ret = MIGSInterface.Instance.GetProfile(keys, out jsonVal);
        if (ret == MIGSInterface.Result.Success)
        {
            //convert from string to dictionary
            return MiniJSON.Json.Deserialize(jsonVal) as Dictionary<string, object>;
        }
        return new Dictionary<string, object>();
    }

    /// <summary>
    /// Attempting to use a life, result success if the attemption success.
    /// </summary>
    /// <returns>Note did it succeed, if false, then tell the UIManager to show get life screen instead</returns>
    public bool UseLife()
    {
        // When lives were full the regen clock was idle and its stored time is stale. Restarting
        // it before decrementing stops UpdateLiveReward from granting lives for time spent at max.
        if (lives > 0)
        {
            if (lives == maxLives)
            {
                //Update when problem occurs
                SaveLastLiveRewardTime(System.DateTime.Now);
            }
            lives--;

            //Save numLives
            SaveNumLives();

            //Broadcast
            UIManagerMS.Instance.BroadcastMessage("OnLivesUpdated", lives, SendMessageOptions.DontRequireReceiver);
            return true;
        }
        return false;
    }

    //Called when the game first starts
    public bool MaxLivesReached()
    {
        return (lives >= maxLives);
    }

    //trigger when we need to just use up the lives 
    public void NoLife()
    {
        // This restarts the regen clock for the same reason as UseLife. It must be checked before
        // lives is zeroed.
        if (MaxLivesReached())
        {
            SaveLastLiveRewardTime(System.DateTime.Now);
        }

        lives = 0;

        //Save numLives
        SaveNumLives();

        //Broadcast
        UIManagerMS.Instance.BroadcastMessage("OnLivesUpdated", lives, SendMessageOptions.DontRequireReceiver);

    }

    public void AddLife(int num)
    {
        lives += (uint)num;
        if (lives > maxLives)
        {
            lives = maxLives;
        }

        //Save numLives
        SaveNumLives();

        //Broadcast
        UIManagerMS.Instance.BroadcastMessage("OnLivesUpdated", lives, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// if user has purchased anything, or is connected to facebook, or hasn't gone beyond a particular level, then user is paying customer
    /// </summary>
    /// <returns></returns>
    public bool IsPayingCustomer()
    {
        if (forceNoPayer)
        {
            return false;
        }
        return (purchaseData != string.Empty || (facebookID != string.Empty && facebookID != "N/A") || Progress.GetProgress() <= nonPayerLevel);
    }

    /// <summary>
    /// History format is "id,amount" entries joined by ';', e.g. "A,1;B,3". A zero amount or an
    /// empty id is ignored.
    /// </summary>
    public void UpdatePurchaseData(string itemID, int amount)
    {
        if (amount == 0 || string.IsNullOrEmpty(itemID))
        {
            return;
        }

        if (purchaseData != string.Empty)
        {
            purchaseData += ";";
        }

        purchaseData += itemID + "," + amount.ToString();

        // Trigger a property save
        PurchaseData = purchaseData;
    }

    public System.DateTime GetNextRewardTime()
    {
        return lastLiveRewardTime.AddMinutes(lifeTimer);
    }
    #region Tickets

    public void AddTicket()
    {
        NumTickets = NumTickets + 1;

    }

    #endregion 

    /// <summary>
    /// Only a RealMoney purchase refills lives, and it refills to max. Analytics go to the hub when
    /// getEnergyFromHUB is set, to post-level when a level screen is on the UI stack, and to
    /// pre-level otherwise. The method always returns true.
    /// </summary>
    public bool UpdateLives(StoreItemData itemData, PurchaseCurrencyType currencyType)
    {
        if (currencyType == PurchaseCurrencyType.RealMoney)
        {
            AddLife((int)(MaxLives - lives));
        }
        UIManagerMS.Instance.BroadcastMessage("OnLivesUpdated", lives, SendMessageOptions.DontRequireReceiver);    //send out update event to UICarrotWallet when Carrot refills

        //Log of in-game purchase of carrot refill

        bool postLevelReplay = UIManagerMS.Instance.stackContains(ScreenType.ST_Level);
        //determine if purchase is being made from hub
        if (getEnergyFromHUB)
        {
            AnalyticsManager.LogGameAction("hub", "carrot", "refill_purchase", string.Empty, -1);
            LogPaymentHelperHUB(itemData, "carrot_refill", "consumable");
        }
        //determine if purchase is in lost level dialog (i.e. level ended in fail)
        else if (postLevelReplay)
        {
            MapLocation mloc = GameData.Instance.CurrentPlayingLevelLocation;
            AnalyticsManager.LogGameAction(mloc.mapID + string.Empty, "carrot", "refill_purchase", GameData.Instance.getCurrentLevelType(), mloc.nodeID);
            LogPaymentHelperMap(itemData, "carrot_refill_postlevel", "consumable");
        }
        //purchased from within a map
        else
        {
            MapLocation mloc = GameData.Instance.CurrentPlayingLevelLocation;
            AnalyticsManager.LogGameAction(mloc.mapID + string.Empty, "carrot", "refill_purchase", GameData.Instance.getCurrentLevelType(), mloc.nodeID);
            LogPaymentHelperMap(itemData, "carrot_refill_prelevel", "consumable");
        }
        // The hub flag covers one purchase only and is cleared whatever the path.
        getEnergyFromHUB = false;
        return true;
    }

    /// <summary>
    /// Adds to the cached balance, which is refreshed only by the Coins getter and LoadData.
    /// </summary>
    public void AddCoins(uint amn)
    {
        Coins = virtualCurrencyBalance + amn;
    }

    /// <summary>
    /// The grant runs with analytics and history on. The caller's callback is invoked for every
    /// status, not only success.
    /// </summary>
    void PurchaseCallback(MIGSInterface.Result status, string internalId)
    {
        if (status == MIGSInterface.Result.Success && purchasingItemData != null)
        {
            FinishBuyItem(purchasingItemData, true, true);
        }

        if (purchaseResultCallback != null)
        {
            purchaseResultCallback.Invoke(status);
        }
    }

    /// <summary>
    /// Only one purchase can be in flight: a second call before the store answers overwrites the
    /// stored item and callback.
    /// </summary>
    public void BuyItem(StoreItemData itemData, DelegatePurchasResult callback)
    {
        purchaseResultCallback = callback;
        purchasingItemData = itemData;

        // With no store product id, or with skipIAPCheck set, the item is granted right away as a
        // success without any store call.
        if (itemData.IapID == string.Empty || skipIAPCheck == true)
        {
            notify.Warning("Missing IAP ID or skipping check for item "
                + itemData.ID + " IAPID = " + itemData.IapID + " isSkippingIAP = "
                + skipIAPCheck.ToString());
            PurchaseCallback(MIGSInterface.Result.Success, itemData.ID);
            return;
        }

        MIGSInterface.Result ret;
        // In this mode the store is asked for the IapID; otherwise the item ID is used as the
        // product identifier.
        if (MIGSInterface.ForceUseEditor && AppController.IsGeoBeta())
        {
            ret = MIGSInterface.Instance.PurchaseAppStoreProduct(itemData.IapID, PurchaseCallback);
        }
        else
        {
            ret = MIGSInterface.Instance.PurchaseAppStoreProduct(itemData.ID, PurchaseCallback);
        }
        
        // An immediate failure is routed through PurchaseCallback, so the caller's callback still
        // fires and nothing is granted.
        if (ret != MIGSInterface.Result.Success)
        {
            notify.Warning("Purchase failed right away, result=" + ret.ToString());
            PurchaseCallback(MIGSInterface.Result.InvalidFunctionParameters, itemData.ID);
        }
    }

    //helper method to log payment for HUBs
    void LogPaymentHelperHUB(StoreItemData itemData, string type, string subtype)
    {
        string eventParams = "item_id," + itemData.IapID + ",item_count," + itemData.Quantity;
        AnalyticsManager.LogPaymentAction(itemData.Locale, MIGSInterface.IAPLocale, itemData.CostReal, eventParams, type, subtype, "hub", -1, MIGSInterface.Instance.GetPurchaseToken());
    }

    //helper method to log payment for Maps
    void LogPaymentHelperMap(StoreItemData itemData, string type, string subtype)
    {
        MapLocation mloc = GameData.Instance.CurrentPlayingLevelLocation;
        string eventParams = "item_id," + itemData.IapID + ",item_count," + itemData.Quantity;
        AnalyticsManager.LogPaymentAction(itemData.Locale, MIGSInterface.IAPLocale, itemData.CostReal, eventParams, type, subtype, mloc.mapID.ToString(), mloc.nodeID, MIGSInterface.Instance.GetPurchaseToken());
    }

    //helper method to log payment for Pig Gates
    void LogPaymentHelperGate(StoreItemData itemData, int gateNumber)
    {
        MapLocation mloc = GameData.Instance.CurrentPlayingLevelLocation;
        string eventParams = "item_id," + itemData.IapID + ",item_count," + itemData.Quantity;
        AnalyticsManager.LogPaymentAction(itemData.Locale, MIGSInterface.IAPLocale, itemData.CostReal, eventParams, "apples", "durable", mloc.mapID.ToString(), gateNumber, MIGSInterface.Instance.GetPurchaseToken());
    }

    /// <summary>
    /// Always returns true. Types without a case here still get a purchase-history entry when
    /// saveToHistory is set.
    /// </summary>
    public bool FinishBuyItem(StoreItemData itemData, bool logAnalytics, bool saveToHistory)
    {
        switch (itemData.Type)
        {
            case ItemType.ExtraMatches:
                if (logAnalytics)
                {
                LogPaymentHelperMap(itemData, "extra_matches", "consumable");
                }
                break;
            case ItemType.CarrotRefill:
                UpdateLives(itemData, PurchaseCurrencyType.RealMoney); //hmm carrot refill...?
                break;
            case ItemType.ClearStack:
                UpdateAmountAndSavePowerup(itemData, logAnalytics);
                break;
            case ItemType.CropDuster:
                UpdateAmountAndSavePowerup(itemData, logAnalytics);
                break;
            case ItemType.Telepathy:
                UpdateAmountAndSavePowerup(itemData, logAnalytics);
                break;
            case ItemType.BiggerStack:
                UpdateAmountAndSavePowerup(itemData, logAnalytics);
                break;
            case ItemType.ExtraLives:
                UpdateAmountAndSavePowerup(itemData, logAnalytics);
                // The new max is the base wallet plus this item's quantity, not the current max
                // plus quantity. Example: initMaxLives 5 and quantity 3 give 8 however many times
                // it is bought.
                int allLives = (int)(PlayerProfileData.initMaxLives + itemData.Quantity);
                MaxLives = allLives;
                AddLife((int)(MaxLives - lives)); // Bumps lives to new max
                UIManagerMS.Instance.BroadcastMessage("OnLivesUpdated", lives, SendMessageOptions.DontRequireReceiver);
                break;
            case ItemType.ExtraMoves:
                UpdateAmountAndSavePowerup(itemData, logAnalytics);
                break;
            case ItemType.SeedPacket:
                UpdateAmountAndSavePowerup(itemData, logAnalytics);
                break;
            case ItemType.WeedWhacker:
                UpdateAmountAndSavePowerup(itemData, logAnalytics);
                break;
            case ItemType.WildBlock:
                UpdateAmountAndSavePowerup(itemData, logAnalytics);
                break;
            case ItemType.ProgressionGate1:
                if (logAnalytics)
                {
                // Gate indices are zero-based: ProgressionGate1 logs 0 and ProgressionGate5 logs
                // 4.
                LogPaymentHelperGate(itemData, 0);
                }
                // The ticket is stored under the enum name, e.g. "ProgressionGate1", which is what
                // isPigGateTicketCollected must be given.
                collectPigGateTicket(itemData.Type.ToString());
                break;
            case ItemType.ProgressionGate2:
                if (logAnalytics)
                {
                LogPaymentHelperGate(itemData, 1);
                }
                collectPigGateTicket(itemData.Type.ToString());
                break;
            case ItemType.ProgressionGate3:
                if (logAnalytics)
                {
                LogPaymentHelperGate(itemData, 2);
                }
                collectPigGateTicket(itemData.Type.ToString());
                break;
            case ItemType.ProgressionGate4:
                if (logAnalytics)
                {
                LogPaymentHelperGate(itemData, 3);
                }
                collectPigGateTicket(itemData.Type.ToString());
                break;
            case ItemType.ProgressionGate5:
                if (logAnalytics)
                {
                LogPaymentHelperGate(itemData, 4);
                }
                collectPigGateTicket(itemData.Type.ToString());
                break;
            case ItemType.Package:
                if (logAnalytics)
                {
                LogPaymentHelperHUB(itemData, "bundle", "consumable");
                }

                // Children are granted without analytics or history, so only the bundle itself is
                // logged and recorded.
                foreach (StoreItemData item in itemData.GetChildren())
                {
                    FinishBuyItem(item, false, false);
                }
                break;
        }

        if (saveToHistory)
        {
            UpdatePurchaseData(itemData.ID, (int)itemData.Quantity);
        }

        return true;
    }


    #region LastPlayedTime
    /// <summary>
    /// Updates LastPlayedTime on MIGS, used for inactive player psuh notificaion
    /// </summary>
    public void UpdateLastPlayedTime()
    {
        string[] fieldsToBeUpdated = { LAST_PLAYED_TIME_UTC };
        SaveAndSync(fieldsToBeUpdated);
    }
    #endregion
    #region Powerup Code

    private string GetUsedPowerupKey(ItemType type)
    {
        return "Used_" + type.ToString();
    }

    /// <summary>
    /// Seconds since a fixed local-time reference date. One day after the reference gives 86400. A
    /// uint holds about 136 years of seconds.
    /// </summary>
    public static uint GetPowerupTimeStamp()
    {
        System.DateTime now = System.DateTime.Now;
        System.DateTime reference = new System.DateTime(2013, 8, 25);
        return (uint)(now - reference).TotalSeconds;
    }

    /// <summary>
    /// Use the specified powerup type.
    /// </summary>
    /// <param name="type">Type of power ups.</param>
    public bool UsePowerUp(ItemType type)
    {
        // Returns false at zero without saving. Only the changed type and the timestamp are sent,
        // then the profile is flushed.
        if (powerUps[type] > 0)
        {
            powerUps[type]--;
            powerupTimeStamp = GetPowerupTimeStamp();

            string[] keys = new string[] { type.ToString(), POWERUPS_TIME_STAMP };
            SaveAndSync(keys);

            MIGSInterface.Instance.FlushProfile();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Used by LevelResultController to gather powerup used by player during a level
    /// </summary>
    /// <param name="typestring">the type of powerup item used, see PublicEnum.cs for the full list</param>
    public bool UsePowerUp(string typestring)
    {
        ItemType it = StoreItemData.FindTypeByString(typestring);
        return UsePowerUp(it);
    }

    private void UpdateAmountAndSavePowerup(StoreItemData itemData, bool logAnalytics = true)
    {
        AddPowerupAndSave(itemData.Type, itemData.Quantity);

        if (logAnalytics)
        {
        //determine payment category power up usage
        if (itemData.Category == StoreItemData.GROWN_CATEGORY)
        {
                LogPaymentHelperMap(itemData, "powerup_grown", "consumable");
        }
        //determine payment category power up usage
        if (itemData.Category == StoreItemData.ONDEMAND_CATEGORY)
        {
                LogPaymentHelperMap(itemData, "powerup_ondemand", "consumable");
        }
        if (itemData.Category == StoreItemData.PERMANENT_CATEGORY)
        {
                LogPaymentHelperMap(itemData, "powerup_permanent", "durable");
            }
        }
    }

    /// <summary>
    /// The indexer reads before adding, so itype must already be a key (see the constructor).
    /// </summary>
    public void AddPowerupAndSave(ItemType itype, uint amount)
    {
        powerUps[itype] += amount;
        powerupTimeStamp = GetPowerupTimeStamp();

        string[] keys = new string[] { itype.ToString(), POWERUPS_TIME_STAMP };
        SaveAndSync(keys);

        MIGSInterface.Instance.FlushProfile();
    }

    /// <summary>
    /// Missing types log an error and read as 0. canEnableGrown and canEnableOnDemand depend on
    /// this.
    /// </summary>
    public uint AmountOfPowerUp(ItemType type)
    {
        if (powerUps.ContainsKey(type))
        {
            return powerUps[type];
        }
        else
        {
            notify.Error("Missing type key " + type.ToString());
        }
        return 0;
    }
    public uint AmountOfPowerUp(string typestring)
    {
        ItemType it = StoreItemData.FindTypeByString(typestring);
        return AmountOfPowerUp(it);
    }
    #endregion

    #region Save & Load

    private void RegisterCallback()
    {
        // The flag prevents subscribing twice across repeated loads. Registration is retried on
        // later calls while MIGSEventManager.Instance is null.
        if (!registeded && MIGSEventManager.Instance != null)
        {
            registeded = true;
            MIGSEventManager.Instance.RegisterForMIGSEvent(OnMIGSEvent);
        }
    }

    public void LoadDataAndSync(string levelName)
    {
        RegisterCallback();
        string json; // json string from MIGS
        MIGSInterface.Result ret;
        // Legacy data, when present, is pushed to MIGS in full and marked converted, and the
        // regular fetch is skipped. If the conversion read fails, loading falls through to the
        // normal fetch.
        if (!MIGSInterface.IsEditor && MIGSInterfaceForEditor.HasData())
        {
            ret = MIGSInterfaceForEditor.GetProfileEditor(new string[] { }, out json);
            if (ret == MIGSInterface.Result.Success)
            {
                LoadData(json, levelName);

                string[] fields = GetAllFieldKeys();
                SaveAndSync(fields);
                MIGSInterfaceForEditor.DataConvertDone();
                return;
            }
            else
            {
                notify.Error(" Profile data conversion failed when loading from player prefs!!");
            }
        }


        ret = MIGSInterface.Instance.GetProfile(out json);
        if (ret == MIGSInterface.Result.Success)
        {
            LoadData(json, levelName);
        }
    }

    /// <summary>
    /// inDict is the data from the full "profileData" in MIGSInterface.JSONProfileData.
    /// </summary>
    /// <param name="inDict"></param>
    public override void LoadData(Dictionary<string, object> inDict, string levelName)
    {
        base.LoadData(inDict, levelName);

        // retrieve player id for this user
        MIGSInterface.Instance.GetCurrentUsersDMOId(out cyteraMobileID);
        string playerPrefDMId = PlayerPrefs.GetString("DMID", string.Empty);
        // A MIGS id that differs from the one in PlayerPrefs is reported as new, so AppController
        // hears about each new id.
        if (cyteraMobileID != string.Empty && cyteraMobileID != playerPrefDMId)
        {
            // HAVE NEW UNIQUE ID!
            AppController.Instance.OnNewDMOIDReady(cyteraMobileID);
        }
        virtualCurrencyBalance = DMUtils.GetUintValueFromDict(inDict, CURRENCY_KEY, 0);
        maxLives = DMUtils.GetUintValueFromDict(inDict, MAXLIVES_KEY, initMaxLives);
        // A stored 0 is treated as missing and replaced by the base wallet size.
        if (maxLives == 0)
        {
            maxLives = initMaxLives; //workaround since the 'return' value from getting data from migs is often 0
        }
        powerupTimeStamp = DMUtils.GetUintValueFromDict(inDict, POWERUPS_TIME_STAMP, 0);

        // Unsupported types get no key at all, so the indexer in UsePowerUp throws for them.
        foreach (ItemType type in System.Enum.GetValues(typeof(ItemType)))
        {
            if (ProfileData.PowerUpToBeSaved(type))
            {
                powerUps[type] = DMUtils.GetUintValueFromDict(inDict, type.ToString(), 0);
            }
            else
            {
                // do not load the unsupported item types.
            }
        }

        fbMessages.Clear();
        if (inDict.ContainsKey(FB_MESSAGES_KEY))
        {
            string mstr = (string)inDict[FB_MESSAGES_KEY];
            LoadMessages(mstr);
        }

        // pow charger map pickups
        collectedMapPresents.Clear();
        if (inDict.ContainsKey(COLLECTED_MAP_PRESENTS_KEY))
        {
            string mapPresentsString = (string)inDict[COLLECTED_MAP_PRESENTS_KEY];
            // Split keeps the empty entry after the trailing delimiter that SaveToDictionary
            // writes, e.g. "a,b," gives ["a","b",""]. IDs therefore must not contain a comma.
            collectedMapPresents = mapPresentsString.Split(PlayerProfileData.MAP_PRESENT_DELIMETER).ToList<string>();
        }

        // hop count
        hopCount = 0;
        if (inDict.ContainsKey(HOP_COUNT_KEY))
        {
            hopCount = (int)DMUtils.GetUintValueFromDict(inDict, HOP_COUNT_KEY, 0);
        }

        // collect blocks
        blocksCollected = 0;
        if (inDict.ContainsKey(BLOCKS_COLLECTED_KEY))
        {
            blocksCollected = (int)DMUtils.GetUintValueFromDict(inDict, BLOCKS_COLLECTED_KEY, 0);
        }

        // sandwich matches
        sandwichMatches = 0;
        if (inDict.ContainsKey(SANDWICH_MATCHES_KEY))
        {
            sandwichMatches = (int)DMUtils.GetUintValueFromDict(inDict, SANDWICH_MATCHES_KEY, 0);
        }

        // achievements
        achievedAchievements.Clear();
        if (inDict.ContainsKey(ACHIEVED_ACHIEVEMENTS))
        {
            string achievedAchievementsString = (string)inDict[ACHIEVED_ACHIEVEMENTS];
            achievedAchievements = achievedAchievementsString.Split(PlayerProfileData.ACHIEVEMENT_DELIMETER).ToList<string>();
        }

        // purchase data
        if (inDict.ContainsKey(PURCHASE_DATA))
        {
            // Unlike the lists, purchaseData keeps its current value when the key is absent.
            purchaseData = DMUtils.GetValueFromDict<string>(inDict, PURCHASE_DATA, string.Empty);
        }

        // backwards compatibility with old string use
        if (purchaseData == "N/A")
        {
            purchaseData = string.Empty;
        }

        // recent powerup gifts
        recentPowerupGifts.Clear();
        if (inDict.ContainsKey(RECENT_POWERUP_GIFTS_KEY))
        {
            string recentPowerupsString = (string)inDict[RECENT_POWERUP_GIFTS_KEY];
            recentPowerupGifts = recentPowerupsString.Split(PlayerProfileData.RECENT_POWERUP_GIFTS_DELIMETER).ToList<string>();
        }

        // used powerups
        usedPowerups.Clear();
        if (inDict.ContainsKey(POWERUPS_USED_KEY))
        {
            string usedPowerupsString = (string)inDict[POWERUPS_USED_KEY];
            usedPowerups = usedPowerupsString.Split(PlayerProfileData.USED_POWERUPS_DELIMETER).ToList<string>();
        }

        //confluence key tickets for purchasable pig gates
        if (inDict.ContainsKey(COLLECTED_PIG_GATE_TICKETS_KEY))
        {
            collectedPigGateTickets.Clear();
            string confluenceKeyTickets = (string)inDict[COLLECTED_PIG_GATE_TICKETS_KEY];
            string[] ticketKeyArray = confluenceKeyTickets.Split(PlayerProfileData.PIG_GATE_DELIMETER);

            string trimmedTicketString = string.Empty;
            //safeguard to make sure we trim extra spaces and hard returns:
            foreach (string ticket in ticketKeyArray)
            {
                trimmedTicketString = ticket.Trim();
                collectedPigGateTickets.Add(trimmedTicketString);
            }
        }
    }
    #endregion
    #region FB Inbox


    /// <summary>
    /// Despite the name, this parses the "&amp;~&amp;"-joined format written by SaveMessageToJson:
    /// body, sender name, sender id, message id, data. Strings with fewer than five parts are
    /// dropped. CreatedTime is not stored, so reloaded messages have a null time.
    /// </summary>
    private static FacebookSELLARIA.Message CreateFromJson(string msgJson)
    {
        string[] param = msgJson.Split(new string[] { MSSBODYEPERATOR }, System.StringSplitOptions.None);
        if (param.Length < 5)
        {
            notify.Warning("Bad Message String detected  " + msgJson);
            return null;
        }

        FacebookSELLARIA.Message m = new FacebookSELLARIA.Message(param[0], param[1], param[2], param[3], param[4], null);
        return m;
    }

    /// <summary>
    /// The field order must match CreateFromJson. No field may contain "&amp;~&amp;" or
    /// "&amp;,&amp;", or the message splits wrongly on reload.
    /// </summary>
    private static string SaveMessageToJson(FacebookSELLARIA.Message msg)
    {
        return msg.MessageBody + MSSBODYEPERATOR + msg.FromName + MSSBODYEPERATOR + msg.FromId + MSSBODYEPERATOR + msg.MessageId + MSSBODYEPERATOR + msg.Data;
    }

    private static bool FieldsContains(string[] fields, string s)
    {
        foreach (string f in fields)
        {
            if (s == f)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A null fields array writes every field. Otherwise only listed keys are written, compared as
    /// exact strings.
    /// </summary>
    public Dictionary<string, object> SaveToDictionary(string[] fields = null)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();

        if (fields == null || FieldsContains(fields, CURRENCY_KEY))
        {
            data.Add(CURRENCY_KEY, virtualCurrencyBalance);
        }

        if (fields == null || FieldsContains(fields, PROGRESS_KEY))
        {
            data.Add(PROGRESS_KEY, mapLocation.GetProgress());
        }
        if (fields == null || FieldsContains(fields, NUM_TICKETS_KEY))
        {
            data.Add(NUM_TICKETS_KEY, numTickets);
        }
        if (fields == null || FieldsContains(fields, MAXLIVES_KEY))
        {
            data.Add(MAXLIVES_KEY, maxLives);
        }

        if (fields == null || FieldsContains(fields, PURCHASE_DATA))
        {
            data.Add(PURCHASE_DATA, purchaseData);
        }
        // Any partial save also carries LAST_PLAYED_TIME_UTC once when needUpdateLastPlayedime is
        // set. Writing it always stamps the current UTC time, not a stored value.
        if (fields == null || FieldsContains(fields, LAST_PLAYED_TIME_UTC) || needUpdateLastPlayedime)
        {
            needUpdateLastPlayedime = false;
            lastPlayedTime = System.DateTime.UtcNow;

            data.Add(LAST_PLAYED_TIME_UTC, DMUtils.DateTimeToString(lastPlayedTime));
        }

        foreach (ItemType type in System.Enum.GetValues(typeof(ItemType)))
        {
            if (fields == null || FieldsContains(fields, type.ToString()))
            {
                // Only types already loaded into powerUps and marked by PowerUpToBeSaved are
                // written, matching what LoadData reads back.
                if (powerUps.ContainsKey(type) && ProfileData.PowerUpToBeSaved(type))
                {
                    data.Add(type.ToString(), powerUps[type]);
                }
            }
        }
        if (fields == null || FieldsContains(fields, POWERUPS_TIME_STAMP))
        {
            data.Add(POWERUPS_TIME_STAMP, powerupTimeStamp);
        }

        if (fields == null || FieldsContains(fields, FB_MESSAGES_KEY))
        {
            string messages = SaveMessages();
            data.Add(FB_MESSAGES_KEY, messages);
        }

        // pow charger pickups
        if (fields == null || FieldsContains(fields, COLLECTED_MAP_PRESENTS_KEY))
        {
            string mapPresents = string.Empty;
            // Each non-empty entry gets a trailing delimiter, e.g. ["a","b"] gives "a,b,". The
            // empty entry this produces on reload is skipped here, so load and save round-trip
            // stably.
            for (int i = 0; i < collectedMapPresents.Count; i++)
            {
                if (collectedMapPresents[i] != string.Empty)
                {
                    mapPresents += collectedMapPresents[i] + PlayerProfileData.MAP_PRESENT_DELIMETER;
                }
            }
            data.Add(COLLECTED_MAP_PRESENTS_KEY, mapPresents);
        }

        // hop count
        if (fields == null || FieldsContains(fields, HOP_COUNT_KEY))
        {
            data.Add(HOP_COUNT_KEY, hopCount);
        }

        // collect blocks
        if (fields == null || FieldsContains(fields, BLOCKS_COLLECTED_KEY))
        {
            data.Add(BLOCKS_COLLECTED_KEY, blocksCollected);
        }

        // sandwich matches
        if (fields == null || FieldsContains(fields, SANDWICH_MATCHES_KEY))
        {
            data.Add(SANDWICH_MATCHES_KEY, sandwichMatches);
        }

        // achievements
        if (fields == null || FieldsContains(fields, ACHIEVED_ACHIEVEMENTS))
        {
            string achievedAchievementsString = string.Empty;
            for (int i = 0; i < achievedAchievements.Count; i++)
            {
                if (achievedAchievements[i] != string.Empty)
                {
                    achievedAchievementsString += achievedAchievements[i] + PlayerProfileData.ACHIEVEMENT_DELIMETER;
                }
            }
            data.Add(ACHIEVED_ACHIEVEMENTS, achievedAchievementsString);
        }

        // recent powerup gifts
        if (fields == null || FieldsContains(fields, RECENT_POWERUP_GIFTS_KEY))
        {
            string recentPowerupsString = string.Empty;
            for (int i = 0; i < recentPowerupGifts.Count; i++)
            {
                if (recentPowerupGifts[i] != string.Empty)
                {
                    recentPowerupsString += recentPowerupGifts[i] + PlayerProfileData.RECENT_POWERUP_GIFTS_DELIMETER;
                }
            }
            data.Add(RECENT_POWERUP_GIFTS_KEY, recentPowerupsString);
        }

        // used powerups
        if (fields == null || FieldsContains(fields, POWERUPS_USED_KEY))
        {
            string usedPowerupsString = string.Empty;
            for (int i = 0; i < usedPowerups.Count; i++)
            {
                if (usedPowerups[i] != string.Empty)
                {
                    usedPowerupsString += usedPowerups[i] + PlayerProfileData.USED_POWERUPS_DELIMETER;
                }
            }
            data.Add(POWERUPS_USED_KEY, usedPowerupsString);
        }

        // confluence key ticket values for pig gates
        if (fields == null || FieldsContains(fields, COLLECTED_PIG_GATE_TICKETS_KEY))
        {
            // Unlike the other lists, this one has a leading space and no trailing comma. Example:
            // ["ProgressionGate1","ProgressionGate2"] gives " ProgressionGate1,ProgressionGate2",
            // and an empty list gives " ".
            string confluenceTickets = " ";//needs the leading space for JSON parsing
            for (int i = 0; i < collectedPigGateTickets.Count; i++)
            {
                if (collectedPigGateTickets[i] != string.Empty)
                {
                    confluenceTickets += collectedPigGateTickets[i] + PlayerProfileData.PIG_GATE_DELIMETER;
                }
            }
            //trim off those commas!
            confluenceTickets = confluenceTickets.TrimEnd(PlayerProfileData.PIG_GATE_DELIMETER);

            data.Add(COLLECTED_PIG_GATE_TICKETS_KEY, confluenceTickets);
        }

        return data;
    }

    public void SaveAndSync(string[] fields = null)
    {
        MIGSInterface.Instance.UpdateProfile(SaveToJSON(fields));
    }


    public string SaveToJSON(string[] fields = null)
    {
        Dictionary<string, object> dict = SaveToDictionary(fields);

        return MiniJSON.Json.Serialize(dict);
    }

    private string DictionaryToJSON(Dictionary<string, object> dict)
    {
        return MiniJSON.Json.Serialize(dict);
    }
    #endregion
    #region MIGS EVENTS
    /// <summary>
    /// A profile change pushed by MIGS reloads every field from the new data.
    /// </summary>
    public void OnMIGSEvent(MIGSEvent evn, object data)
    {
        if (evn == MIGSEvent.ProfileDataChanged && data != null)
        {
            LoadData((string)data, currentLevelName);
        }
    }
    #endregion

    #region Properties and Getter/Setter
    /// <summary>
    /// Gets the virtual current balance. Don't use setter directly, use AddCoin method instead and subtract using negative in case we need to log.
    /// </summary>
    /// <value>The virtual currency balance.</value>
    public uint Coins
    {
        // Fetched from MIGS on every read, and the cached field is refreshed with it. If the key
        // is nested under a parent object that is present, it is read from there. A missing value
        // reads as 0.
        get
        {
            string[] keys = new string[] { CURRENCY_KEY };
            Dictionary<string, object> profileDict = LoadProfileToDictionaryByFields(keys);
            Dictionary<string, object> usedInDict = profileDict;
            string parent = ProfileData.GetFieldParent(CURRENCY_KEY);
            if (parent != string.Empty)
            {
                if (profileDict.ContainsKey(parent))
                {
                    usedInDict = (Dictionary<string, object>)profileDict[parent];
                }
            }
            //--- !!!! Backend Profile Sync Issue #1 !!!!----
            //--- Console root cause of null key values
            if (!usedInDict.ContainsKey(CURRENCY_KEY))
            {
                notify.Warning("Didn't get coins from MIGS");
            }
            //-------

            virtualCurrencyBalance = DMUtils.GetUintValueFromDict(usedInDict, CURRENCY_KEY, 0);
            return virtualCurrencyBalance;
        }

        set
        {
            virtualCurrencyBalance = value;
            string[] fieldsToBeUpdated = { CURRENCY_KEY };
            SaveAndSync(fieldsToBeUpdated);

            UIManagerMS.Instance.BroadcastMessage("OnCoinUpdated", virtualCurrencyBalance, SendMessageOptions.DontRequireReceiver);
        }
    }


    /// <summary>
    /// a dict of type key to quantity
    /// </summary>
    public string PurchaseData
    {
        get
        {
            return purchaseData;
        }
        set
        {
            purchaseData = value;

            string[] fieldsToBeUpdated = { PURCHASE_DATA };
            SaveAndSync(fieldsToBeUpdated);
        }
    }




    /// <summary>
    /// Gets or sets the number of carrots the player could have
    /// </summary>
    /// <value>The number of carrots the player could have</value>
    public int MaxLives
    {
        get
        {
            return (int)maxLives;
        }
        // This saves immediately and broadcasts the new max. It does not clamp current lives.
        set
        {
            maxLives = (uint)value;
            string[] fieldsToBeUpdated = { MAXLIVES_KEY };
            SaveAndSync(fieldsToBeUpdated);

            UIManagerMS.Instance.BroadcastMessage("OnMaxLifeUpdated", maxLives, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Gets the number of carrots the player has. Can use getter/setter to set currency, but recommend to use the methods, for logging added/subtractions purposes
    /// </summary>
    /// <value></value>
    public int Lives
    {
        get
        {
            return (int)lives;
        }
    }
    /// <summary>
    /// Gets the number of tickets a player has
    /// </summary>
    /// <value>The number of tickets.</value>
    public int NumTickets
    {
        // Read from MIGS on every access, so AddTicket does a fetch followed by a save.
        get
        {
            string[] keys = new string[] { NUM_TICKETS_KEY };
            Dictionary<string, object> profileDict = LoadProfileToDictionaryByFields(keys);
            Dictionary<string, object> usedInDict = profileDict;
            string parent = ProfileData.GetFieldParent(NUM_TICKETS_KEY);
            if (parent != string.Empty)
            {
                if (profileDict.ContainsKey(parent))
                {
                    usedInDict = (Dictionary<string, object>)profileDict[parent];
                }
            }
            //--- !!!! Backend Profile Sync Issue #1 !!!!----
            //--- Console root cause of null key values
            if (!usedInDict.ContainsKey(NUM_TICKETS_KEY))
            {
                notify.Warning("Didn't get tickets from MIGS");
            }
            //-------

            numTickets = DMUtils.GetUintValueFromDict(usedInDict, NUM_TICKETS_KEY, 0);
            return (int)numTickets;
        }

        set
        {
            numTickets = (uint)value;
            string[] fieldsToBeUpdated = { NUM_TICKETS_KEY };
            SaveAndSync(fieldsToBeUpdated);
        }
    }

    /// <summary>
    /// Gets or sets the last level played by player. Can't decrease level value, must be greater than or equal to the original level player has.
    /// </summary>
    /// <value>MapLocation of the lastLevel ever played by player.</value>
    public MapLocation Progress
    {
        // Refetched from MIGS on each read. It updates and returns the shared mapLocation object
        // rather than a copy.
        get
        {
            string[] keys = new string[] { PROGRESS_KEY };
            Dictionary<string, object> profileDict = LoadProfileToDictionaryByFields(keys);
            Dictionary<string, object> usedInDict = profileDict;
            string parent = ProfileData.GetFieldParent(PROGRESS_KEY);
            if (parent != string.Empty)
            {
                if (profileDict.ContainsKey(parent))
                {
                    usedInDict = (Dictionary<string, object>)profileDict[parent];
                }
            }
            //--- !!!! Backend Profile Sync Issue #1 !!!!----
            //--- Console root cause of null key values
            if (!usedInDict.ContainsKey(PROGRESS_KEY))
            {
                notify.Warning("Didn't get the map ID of player progress from MIGS.");
            }
            //-------

            mapLocation.SetProgress(DMUtils.GetIntValueFromDict(usedInDict, PROGRESS_KEY, 0));
            return mapLocation;
        }

        set
        {
            mapLocation = value;
            string[] fieldsToBeUpdated = { PROGRESS_KEY };
            SaveAndSync(fieldsToBeUpdated);

            //flush level achievement, we want to do this everytime for now.
            MIGSInterface.Instance.FlushProfile();
        }
    }

    /// <summary>
    /// Messages are joined by "&amp;,&amp;" without a trailing separator. An empty or null string
    /// leaves the inbox empty.
    /// </summary>
    private void LoadMessages(string mjson)
    {
        fbMessages.Clear();
        if (string.IsNullOrEmpty(mjson))
        {
            return;
        }

        string[] messagePieces = mjson.Split(new string[] { MSSEPERATOR }, System.StringSplitOptions.None);
        for (int i = 0; i < messagePieces.Length; i++)
        {
            FacebookSELLARIA.Message m = CreateFromJson(messagePieces[i]);
            if (m != null)
            {
                fbMessages.Add(m);
            }
        }

    }

    private string SaveMessages()
    {
        string jsonStr = string.Empty;
        int total = fbMessages.Count;
        for (int i = 0; i < total; i++)
        {
            string jmsg = SaveMessageToJson(fbMessages[i]);
            jsonStr += jmsg;
            if (i != total - 1)
            {
                jsonStr += MSSEPERATOR;
            }
        }
        return jsonStr;
    }

    public List<FacebookSELLARIA.Message> FBMessages
    {
        get
        {
            return fbMessages;
        }
    }

    /// <summary>
    /// When we know the current level we're going into, we would cache these info for easy local access.
    /// </summary>
    public string CurrentLevelName
    {
        get
        {
            return currentLevelName;
        }
        // The name is stored even if the score lookup throws. Only OverflowException is caught;
        // anything else propagates.
        set
        {
            currentLevelName = value;
            try
            {
                currentLevelScore = GetLevelScore(currentLevelName);
            }
            catch (System.OverflowException ex)
            {
                notify.Error(ex.ToString());
            }
        }
    }


    public bool RemoveMessage(FacebookSELLARIA.Message m)
    {
        if (fbMessages.Contains(m))
        {
            return fbMessages.Remove(m);
        }
        notify.Error("Message not found, ID = " + m.MessageId);
        return false;
    }

    public bool RemoveMessage(string messageID)
    {
        // Returning straight after Remove keeps the foreach from touching the modified list. Only
        // the first match is removed.
        foreach (FacebookSELLARIA.Message m in fbMessages)
        {
            if (m.MessageId == messageID)
            {
                fbMessages.Remove(m);
                return true;
            }
        }
        notify.Warning("Message not found, ID = " + messageID);
        return false;
    }

    /// <summary>
    /// Removes the first surplus messages of the type in list order, which after the time sort are
    /// the oldest. Example: 18 energy gifts with max 15 removes 3.
    /// </summary>
    private void RemoveExtraMessages(int maxNum, MessageTypes mtype)
    {
        string type = mtype.ToString();
        int num = fbMessages.Count(x => x.Data == type);
        int extra = num - maxNum;
        if (extra <= 0)
        {
            return;
        }
        List<FacebookSELLARIA.Message> messagesToRemove = new List<FacebookSELLARIA.Message>();
        foreach (FacebookSELLARIA.Message m in fbMessages)
        {
            if (m.Data == type)
            {
                messagesToRemove.Add(m);
                extra--;
                if (extra == 0)
                {
                    break;
                }
            }
        }

        foreach (FacebookSELLARIA.Message m in messagesToRemove)
        {
            fbMessages.Remove(m);
        }
    }

    /// <summary>
    /// Fetched messages replace cached ones with the same sender and type. Each one is then deleted
    /// from the server. The completion delegate and the save run even when the fetch fails.
    /// </summary>
    private void CacheAllFacebookMessages(DelegateCacheMessages delegateCacheMessages)
    {
        FacebookSELLARIA.Instance.GetMessages((result, messages) =>
            {
                if (result == FacebookSELLARIA.RequestResult.Success)
                {
                    foreach (FacebookSELLARIA.Message msg in messages)
                    {
                        FacebookSELLARIA.Message tempMsg = msg;
                        //try to remove any duplicated message , if the player accidentally delete cache file
                        int before = fbMessages.Count;
                        fbMessages.RemoveAll(x => (x.FromId == tempMsg.FromId && x.Data == tempMsg.Data));
                        if (before != fbMessages.Count)
                        {
                            notify.Info("Removed duplicated messsages = " + (fbMessages.Count - before).ToString());
                        }
                        // add the new message in
                        fbMessages.Add(tempMsg);
                        // remove requests
                        FacebookSELLARIA.Instance.RemoveMessage(tempMsg.MessageId, (x) => { });
                    }
                    // sort the invitation in Time
                    fbMessages.Sort((x, y) => System.Convert.ToDateTime(x.CreatedTime).CompareTo(System.Convert.ToDateTime(y.CreatedTime)));
                    //remove any extra messages
                    int energyGiftList = GameData.GetGameParameterInt(GameParameters.INBOX_GIFT_CARROT_SIZE, 15);
                    RemoveExtraMessages(energyGiftList, MessageTypes.SEND_ENERGY);
                    int ticketGiftList = GameData.GetGameParameterInt(GameParameters.INBOX_GIFT_APPLE_SIZE, 3);
                    RemoveExtraMessages(ticketGiftList, MessageTypes.SEND_TICKET);
                    int inboxSize = GameData.GetGameParameterInt(GameParameters.INBOX_SIZE, 103);
                    // Removes from the front, i.e. the oldest. Example: 110 messages with size 103
                    // removes 7.
                    if (fbMessages.Count >= inboxSize)
                    {
                        fbMessages.RemoveRange(0, fbMessages.Count - inboxSize);
                    }
                }
                delegateCacheMessages();
                string[] fieldsToBeUpdated = { FB_MESSAGES_KEY };

                notify.Info("Cache Messages to MIGS: " + fbMessages.Count);
                SaveAndSync(fieldsToBeUpdated);
            });
    }



    #region Util
    /// <summary>
    /// The indexer throws KeyNotFoundException if any of the six keys is missing.
    /// </summary>
    private FacebookSELLARIA.Message MakeFacebookMessage(Dictionary<string, object> entry)
    {
        return new FacebookSELLARIA.Message(entry["_messageBody"] as string, entry["_fromName"] as string,
            entry["_fromId"] as string, entry["_messageId"] as string, entry["_data"] as string, entry["_createdTime"] as string);

    }


    /// <summary>
    /// Offline or without a Facebook connection, the callback runs synchronously with cached data.
    /// Otherwise the current cache is returned at once and the callback later gets the refreshed
    /// list.
    /// </summary>
    public List<FacebookSELLARIA.Message> GetMessageByType(MessageTypes t, FacebookSELLARIA.DelegateMessagesResult callback)
    {
        if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable || !FacebookSELLARIA.Instance.IsConnected)
        {
            List<FacebookSELLARIA.Message> messagesRet = FileterMessages(t, fbMessages);
            if (callback != null)
            {
                callback(FacebookSELLARIA.RequestResult.Success, messagesRet);
            }
            return messagesRet;
        }

        CacheAllFacebookMessages(() =>
        {
            if (callback != null)
                callback(FacebookSELLARIA.RequestResult.Success, FileterMessages(t, fbMessages));
        });
        return FileterMessages(t, FBMessages);
    }

    private List<FacebookSELLARIA.Message> FileterMessages(MessageTypes t, List<FacebookSELLARIA.Message> messages)
    {
        List<FacebookSELLARIA.Message> messagesRet = new List<FacebookSELLARIA.Message>();
        string sType = t.ToString();
        foreach (FacebookSELLARIA.Message m in messages)
        {
            if (t == MessageTypes.ALL || m.Data == sType)
            {
                messagesRet.Add(m);
            }
        }
        return messagesRet;
    }
    #endregion
    #region Send Gifts Action
    public void SendTicketGift(string friendID)
    {
        //game action logging for tickets send
        AnalyticsManager.LogGameAction("hub", "apple", "send_social_inbox", friendID, -1);

        FacebookSELLARIA.Instance.SendRequestTo(friendID, FacebookSELLARIA.GetMessageString(MessageTypes.SEND_TICKET, this.Name), MessageTypes.SEND_TICKET.ToString(), (_) =>
        {
        });
    }

    public void SendTicketGift(string[] friendIDs)
    {
        string friendIDString = string.Join(",", friendIDs);

        //game action logging for tickets send
        AnalyticsManager.LogGameAction("hub", "apple", "send_social_inbox", friendIDString, -1);

        FacebookSELLARIA.Instance.SendRequestTo(friendIDs, FacebookSELLARIA.GetMessageString(MessageTypes.SEND_TICKET, this.Name), MessageTypes.SEND_TICKET.ToString(), (_) =>
        {
        });
    }

    public void SendEnergyGift(string friendID, bool fromInbox)
    {
        //game action logging for send energy
        if (fromInbox)
        {
            AnalyticsManager.LogGameAction("hub", "carrot", "send_social_inbox", friendID, -1);
        }
        else
        {
            AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "carrot", "send_leaderboard", friendID, GameData.Instance.getCurrentLevelForAnalytics());
        }

        FacebookSELLARIA.Instance.SendRequestTo(friendID, FacebookSELLARIA.GetMessageString(MessageTypes.SEND_ENERGY, this.Name), MessageTypes.SEND_ENERGY.ToString(), (_) =>
        {
        });
    }

    public void SendEnergyGift(string[] friendIDs, bool fromInbox)
    {
        //game action logging for send energy
        string friendIDString = string.Join(",", friendIDs);
        if (fromInbox)
        {
            AnalyticsManager.LogGameAction("hub", "carrot", "send_social_inbox", friendIDString, -1);
        }
        else
        {
            AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "carrot", "send_leaderboard", friendIDString, GameData.Instance.getCurrentLevelForAnalytics());
        }

        FacebookSELLARIA.Instance.SendRequestTo(friendIDs, FacebookSELLARIA.GetMessageString(MessageTypes.SEND_ENERGY, this.Name), MessageTypes.SEND_ENERGY.ToString(), (_) =>
        {
        });
    }


    #endregion
    #region inbox
    /// <summary>
    /// Data that matches no MessageTypes name is reported as ALL.
    /// </summary>
    public static MessageTypes GetMessageType(FacebookSELLARIA.Message msg)
    {
        foreach (MessageTypes t in System.Enum.GetValues(typeof(MessageTypes)))
        {
            if (t.ToString() == msg.Data)
            {
                return t;
            }
        }
        return MessageTypes.ALL;
    }

    /// <summary>
    /// Returns true on every showInboxInterval-th call and persists the count. Example: with
    /// interval 3, calls 1 and 2 return false and call 3 returns true and resets. An interval of 1
    /// or less always returns true.
    /// </summary>
    public static bool NeedToShowInbox()
    {
        bool ret = false;
        showInboxTimer++;
        if (showInboxTimer >= showInboxInterval)
        {
            showInboxTimer = 0;
            ret = true;
        }
        PlayerPrefs.SetInt("SHOWINBOXTIMER", showInboxTimer);
        return ret;
    }

    public static void HasShownInbox()
    {
        showInboxTimer = 0;
        PlayerPrefs.SetInt("SHOWINBOXTIMER", 0);
    }

    #endregion
    #endregion

    #region map presents
    /// <summary>
    /// This method will add the presentID to the players profile,
    /// assuming they don't already have it.
    /// </summary>
    /// <param name="presentID">The ID of the present in the Data sheet "PowerChargers".</param>
    public void presentCollected(string presentID)
    {
        // Duplicates are ignored, and nothing is saved when the list does not change.
        if (!collectedMapPresents.Contains(presentID))
        {
            collectedMapPresents.Add(presentID);

            string[] fieldsToBeUpdated = { COLLECTED_MAP_PRESENTS_KEY };
            SaveAndSync(fieldsToBeUpdated);
        }
    }
    #endregion

    #region recent powerup gift

    /// <summary>
    /// This method will either add or remove the string powerupName from our list of recent ones.
    /// If we update our list, then we'll save the PlayerProfile.
    /// </summary>
    /// <param name="addToList">If set to <c>true</c> add to list.</param>
    /// <param name="powerupName">Powerup name.</param>
    public void setRecentPowerup(bool addToList, string powerupName)
    {
        bool updatePlayerProfile = false;

        if (addToList)
        {
            if (!recentPowerupGifts.Contains(powerupName))
            {
                recentPowerupGifts.Add(powerupName);
                updatePlayerProfile = true;
            }
        }
        else
        {
            if (recentPowerupGifts.Contains(powerupName))
            {
                recentPowerupGifts.Remove(powerupName);
                updatePlayerProfile = true;
            }
        }

        if (updatePlayerProfile)
        {
            string[] fieldsToBeUpdated = { RECENT_POWERUP_GIFTS_KEY };
            SaveAndSync(fieldsToBeUpdated);
        }
    }

    /// <summary>
    /// Using a powerup also removes it from recent gifts, which is saved separately.
    /// </summary>
    public void powerupUsed(string powerupName)
    {
        if (!usedPowerups.Contains(powerupName))
        {
            usedPowerups.Add(powerupName);

            string[] fieldsToBeUpdated = { POWERUPS_USED_KEY };
            SaveAndSync(fieldsToBeUpdated);
        }

        //below may be redundant given the save we did above;
        //might just want to call setRecentPowerup instead:
        setRecentPowerup(false, powerupName);
    }

    /// <summary>
    /// AmountOfPowerUp re-resolves the type name. Types not tracked in powerUps log an error and
    /// count as 0.
    /// </summary>
    public bool canEnableGrown(GrownPowerupTypes.Type type)
    {
        //check if this powerup has been used before
        if (usedPowerups.Contains(type.ToString()))
        {
            return true;
        }

        //check if this is a recent powerup gift
        if (recentPowerupGifts.Contains(type.ToString()))
        {
            return true;
        }

        //check if player has ever acquired some from a powerup booster
        ItemType it = StoreItemData.FindTypeByString(type.ToString());
        if (AmountOfPowerUp(it.ToString()) > 0)
        {
            return true;
        }

        return false;
    }

    public bool canEnableOnDemand(OnDemandPowerupTypes.Type type)
    {
        //check if this powerup has been used before
        if (usedPowerups.Contains(type.ToString()))
        {
            return true;
        }

        //check if this is a recent powerup gift
        if (recentPowerupGifts.Contains(type.ToString()))
        {
            return true;
        }

        //check if player has ever acquired some from a powerup booster
        ItemType it = StoreItemData.FindTypeByString(type.ToString());
        if (AmountOfPowerUp(it.ToString()) > 0)
        {
            return true;
        }

        return false;
    }

    #endregion

    #region Hops, Blocks, and Sandwich Matches
    /// <summary>
    /// Without syncNow only memory changes. syncHopsBlocksAndSandwiches pushes all three counters
    /// together.
    /// </summary>
    public void addHops(int count, bool syncNow = false)
    {
        hopCount += count;

        if (syncNow)
        {
            string[] fieldsToBeUpdated = { HOP_COUNT_KEY };
            SaveAndSync(fieldsToBeUpdated);
        }
    }
    public void addBlocksCollected(int count, bool syncNow = false)
    {
        blocksCollected += count;

        if (syncNow)
        {
            string[] fieldsToBeUpdated = { BLOCKS_COLLECTED_KEY };
            SaveAndSync(fieldsToBeUpdated);
        }
    }
    public void addSandwichMatches(int count, bool syncNow = false)
    {
        sandwichMatches += count;

        if (syncNow)
        {
            string[] fieldsToBeUpdated = { SANDWICH_MATCHES_KEY };
            SaveAndSync(fieldsToBeUpdated);
        }
    }

    public void syncHopsBlocksAndSandwiches()
    {
        string[] fieldsToBeUpdated = { HOP_COUNT_KEY, BLOCKS_COLLECTED_KEY, SANDWICH_MATCHES_KEY };
        SaveAndSync(fieldsToBeUpdated);
    }
    #endregion
    #region achievements
    public void achievementAchieved(string id)
    {
        if (!achievedAchievements.Contains(id))
        {
            achievedAchievements.Add(id);

            string[] fieldsToBeUpdated = { ACHIEVED_ACHIEVEMENTS };
            SaveAndSync(fieldsToBeUpdated);
        }
    }

    public bool achievementAlreadyAchieved(string id)
    {
        return achievedAchievements.Contains(id);
    }
    #endregion

    #region Confluence Key for PigGates
    /// <summary>
    /// Track the confluence key for unlocking purchasable pig gates
    /// </summary>
    public void collectPigGateTicket(string pigGateTicket)
    {
        if (!collectedPigGateTickets.Contains(pigGateTicket))
        {
            collectedPigGateTickets.Add(pigGateTicket);

            string[] fieldsToBeUpdated = { COLLECTED_PIG_GATE_TICKETS_KEY };
            SaveAndSync(fieldsToBeUpdated);
        }
    }

    /// <summary>
    /// Returns true if the player has received the confluence key for unlocking purchasable pig gates
    /// </summary>
    public bool isPigGateTicketCollected(string pigGateTicket)
    {
        return collectedPigGateTickets.Contains(pigGateTicket);
    }
    #endregion
}
