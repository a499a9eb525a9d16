using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One store listing parsed from a JSON object. The static members cache lookups built from the
/// item lists MIGSInterface returns.
/// </summary>
public class StoreItemData
{
    public static string GROWN_CATEGORY = "Grown";
    public static string PERMANENT_CATEGORY = "Permanent";
    public static string ONDEMAND_CATEGORY = "OnDemand";
    public static string EXTRA_ENERGY_CATEGORY = "ExtraEnergy";
    public static string EXTRA_MATCHES_CATEGORY = "ExtraMatches";
    public static string COINS_CATEGORY = "Coins";
    public static string IAP_CATEGORY = "IAP";
	
    public static string ID_KEY = "internalId";
    public static string APPLE_IAPID_KEY = "appleStoreId";
    public static string GOOGLE_IAPID_KEY = "googleStoreId";
    public static string AMAZON_IAPID_KEY = "amazonStoreId";
    public static string QUANTITY_KEY = "quantity";
    public static string COST_VIRTUAL_KEY = "virtualCost";
    public static string COST_REAL_KEY = "realCost";
    public static string CATEGORY_KEY = "category";
    public static string METADATA_KEY = "metadata";
    
    public static string MODIFIER_KEY = "modifier";
    public static string MODIFIER_QUANTITY_KEY = "quantityModifier";
    public static string MODIFIER_COST_KEY = "costModifier";
    public static string MODIFIER_NAIL_KEY = "nail";
    public static string MODIFIER_TITLE_KEY = "title";
    public static string MODIFIER_EXPIRATION_DATE_KEY = "expiresOn";
    public static string MODIFIER_METADATA_KEY = "metadata";
    
    public static string NAME_KEY = "name";
    public static string DESC_KEY = "description";
    public static string NAIL_KEY = "nail";
    public static string PARENT_ID_KEY = "parentInternalId";
    public static string LOCALE_KEY = "locale";

    private static Notify notify = new Notify(typeof(StoreItemData).Name);

    public string ID { get; private set; }
    public string IapID { get; private set; }
    public string parentID { get; private set; }
    public ItemType Type { get; private set; }
	
	public PurchaseCurrencyType currencyType;

    public string Name
    {
        get {
            return name;
        }
    }
    public string Category
    {
        get {
            return category;
        }
    }
    public string Description
    {
        get {
            return desc;
        }
    }
    public float CostReal
    {
        get {
            return costReal;
        }
        set {
            costReal = value;
        }
    }

    public uint Quantity
    {
        get {
            return quantity;
        }
        set{
            quantity = value;
        }
    }
    public string IconSpriteName
    {
        get {
            return iconSpriteName;
        }
    }

    public bool isOnSale
    {
        get {
            return costModifier >= 0 && costModifier < 1;
        }
    }

    public string AfterPurchaseText {
        get {
            return afterPurchaseText;
        }
    }

    public string Locale
    {
        get {
            return locale;
        }
    }

    public bool IsLocalized
    {
        get {
            return locale != string.Empty;
        }
    }


    /// <summary>
    /// On geo beta or on Android, when IAPManager exists, the price text comes from IAPManager by
    /// IapID. Otherwise it is the string built in LoadData.
    /// </summary>
    public string formattedPrice {
        get  {
            if(AppController.IsGeoBeta() == true && IAPManager.Instance != null)
            {
                return IAPManager.Instance.GetFormattedPrice(IapID);
            }
            else if(Application.platform == RuntimePlatform.Android && IAPManager.Instance != null)
            {
                return IAPManager.Instance.GetFormattedPrice(IapID);
            }
            else
            {
                return formattedPriceString;
            }
        }
    }
    protected float costReal;
    protected float quantityModifier;
    protected uint quantity = 1;
    protected float costModifier = 1;
    protected string category = string.Empty;
    protected System.DateTime expDateModifier;
    protected string name = string.Empty;
    protected string desc = string.Empty;
    protected string titleModifier = string.Empty;
    protected string formattedPriceString = string.Empty;
    protected string locale = string.Empty;
    protected string afterPurchaseText = string.Empty;
    protected string metaData = string.Empty;
    protected string iconSpriteName = string.Empty;
    protected StoreItemData[] children = null;

    // Json Data for all the store items
    private static Dictionary<string,StoreItemData> _storeItemsFromJSON = null;
    public static Dictionary<string,StoreItemData> StoreItemsFromJSON
    {
        get
        {
            if(_storeItemsFromJSON == null)
            {
                // LoadData calls FixNameDesc, and FixNameDesc reads this same property. While the
                // cache is still null that would recurse, so the name fix is switched off during
                // the build. A duplicate ID makes Add throw, which leaves the flag set and the
                // partial dictionary cached.
                skipNameFix = true;
                _storeItemsFromJSON = new Dictionary<string,StoreItemData>();
                string[] allItemsString = null;
                MIGSInterface.Instance.GetStoreItemsFromDefault(out allItemsString);
                for(int i = 0; i < allItemsString.Length; i++)
                {
                    StoreItemData item = new StoreItemData();
                    item.LoadData(allItemsString[i]);
                    _storeItemsFromJSON.Add(item.ID,item);
                }
                skipNameFix = false;
            }
            return _storeItemsFromJSON;
        }
    }

    private static Dictionary<ItemType, StoreItemData> _MigsTypeToStoreItem = null;
    public static Dictionary<ItemType, StoreItemData> MigsTypeToStoreItem
    {
        get
        {
            if (_MigsTypeToStoreItem == null)
            {
                _MigsTypeToStoreItem = new Dictionary<ItemType, StoreItemData>();
                string[] allItemsString = null;
                MIGSInterface.Instance.GetStoreItems(out allItemsString);
                for (int i = 0; i < allItemsString.Length; i++)
                {
                    StoreItemData item = new StoreItemData();
                    item.LoadData(allItemsString[i]);
                    // Only items whose ID equals the type name exactly are kept. "SeedPacketLarge"
                    // is typed SeedPacket by its prefix but is skipped here, so each type maps to
                    // its base item. A second item with the same ID makes Add throw.
                    if (item.ID == item.Type.ToString())
                    {
                        _MigsTypeToStoreItem.Add(item.Type, item);
                    }
                }
            }
            return _MigsTypeToStoreItem;
        }
    }

    public static StoreItemData GetItemByType(ItemType t)
    {
        // Returns null when no base item exists for the type.
        if (MigsTypeToStoreItem.ContainsKey(t))
        {
            return MigsTypeToStoreItem[t];
        }
        else
        {
            return null;
        }
    }

    // for android builds: migs id => store item, appstore id => store item. these two are the same for ios and mac builds
    private static Dictionary<string, StoreItemData> _MigsIdToRealMoneyStoreItem = null;
    private static Dictionary<string, StoreItemData> _AppStoreIdToRealMoneyStoreItem = null;
    /// <summary>
    /// Both real money dictionaries are filled together by GetRealMoneyStoreItems, so reading
    /// either getter fills both.
    /// </summary>
    public static Dictionary<string, StoreItemData> MigsIdToRealMoneyStoreItem
    {
        get
        {
            if (_MigsIdToRealMoneyStoreItem == null)
            {
                GetRealMoneyStoreItems();
            }
            return _MigsIdToRealMoneyStoreItem;
        }
    }

    public static Dictionary<string, StoreItemData> AppStoreIdToRealMoneyStoreItem
    {
        get
        {
            if (_AppStoreIdToRealMoneyStoreItem == null)
            {
                GetRealMoneyStoreItems();
            }
            return _AppStoreIdToRealMoneyStoreItem;
        }
    }

    /// <summary>
    /// Returns the enumerated type of the grown powerup given the string id of the item.
    /// </summary>
    /// <returns>The bonus item data type.</returns>
    /// <param name="itemname">Itemname.</param>
    public static ItemType GetBonusItemDataType(string itemname)
    {
        // Matches a whole enum name regardless of case, and returns INVALID when none matches.
        string nametocompare = itemname.ToLower();

        foreach (ItemType t in System.Enum.GetValues(typeof(ItemType)))
        {
            string val = t.ToString().ToLower();
            if(nametocompare == val)
            {
                return t;
            }
        }
        return ItemType.INVALID;
    }

    /// <summary>
    /// Loads the data from a json string
    /// </summary>
    /// <returns>Whether the load succeed or failed.</returns>
    /// <param name="jsonString">Json string.</param>
    public bool LoadData(string jsonString)
    {
        // A string that does not parse to a JSON object passes null to the dictionary overload.
        return LoadData(MiniJSON.Json.Deserialize(jsonString) as Dictionary<string,object>);
    }

    // a little hack to fix the string values 
    // to be the same as the default items
    // because we still haven't updated the server yet
    public void FixNameDesc()
    {
        // Name and description are replaced from the default item with the same ID. When no
        // default exists, the error is logged and the values just read are kept.
        if(StoreItemsFromJSON.ContainsKey(ID))
        {
            StoreItemData r = StoreItemsFromJSON[ID];
            name = r.Name;
            desc = r.desc;
        }
        else
        {
            notify.Error("ID not found in the default json store item dict " + ID);
        }
    }

    /// <summary>
    /// Loads the data from a dictionary
    /// </summary>
    /// <returns>Whether the load succeed or failed.</returns>
    /// <param name="inDict">In dict.</param>
    public bool LoadData(Dictionary<string,object> inDict)
	{
        ID = DMUtils.GetValueFromDict<string>(inDict,ID_KEY,string.Empty);

        name = DMUtils.GetValueFromDict<string>(inDict,NAME_KEY,string.Empty);
        desc = DMUtils.GetValueFromDict<string>(inDict,DESC_KEY,string.Empty);

        // skipNameFix is true only while StoreItemsFromJSON is being built.
        if(!skipNameFix)
        {
            FixNameDesc();
        }

        costReal = DMUtils.GetFloatValueFromDict(inDict,COST_REAL_KEY,0);

        locale = DMUtils.GetValueFromDict<string>(inDict,LOCALE_KEY,string.Empty);
        // With a locale, MIGSInterface formats the price for that locale. In the editor without a
        // locale, the text is "$" followed by the cost, so 0.99 gives "$0.99". Elsewhere it stays
        // empty.
        if(locale != string.Empty)
        {
            formattedPriceString = MIGSInterface.Instance.GetFormattedCurrencyString(locale,costReal);
        }
        else if(Application.isEditor)
        {
            formattedPriceString = "$" + costReal;
        }
        else
        {
            formattedPriceString = string.Empty;
        }

        // Defaults to 1 when absent. UpdateQuantity at the end may still replace it.
        quantity = DMUtils.GetUintValueFromDict(inDict,QUANTITY_KEY,1);

        category = DMUtils.GetValueFromDict<string>(inDict,CATEGORY_KEY,string.Empty);

        iconSpriteName = DMUtils.GetValueFromDict<string>(inDict,NAIL_KEY,string.Empty);

        string metadatastring = DMUtils.GetValueFromDict<string>(inDict,METADATA_KEY,string.Empty);

        afterPurchaseText = metadatastring;

            string tempPlatformIdKey = APPLE_IAPID_KEY;
#if UNITY_ANDROID
            string androidDistributionString = Settings.GetString("android-store", string.Empty);
            // "google" selects the Google store id. Any other setting, including an empty one,
            // selects the Amazon store id.
            if (androidDistributionString == "google")
            {
                tempPlatformIdKey = GOOGLE_IAPID_KEY;
            }
            else
            {
                tempPlatformIdKey = AMAZON_IAPID_KEY;
            }
#endif
            IapID = DMUtils.GetValueFromDict<string>(inDict, tempPlatformIdKey, string.Empty);

        parentID = DMUtils.GetValueFromDict<string>(inDict,PARENT_ID_KEY,string.Empty);
        
        Dictionary<string,object> modifierdict = null;

        if(inDict.ContainsKey(MODIFIER_KEY))
        {

            // The modifier value is cast directly, so a value that is not a JSON object throws
            // InvalidCastException.
            modifierdict = (Dictionary<string,object>) inDict[MODIFIER_KEY];
            string modifiernail = DMUtils.GetValueFromDict<string>(modifierdict,MODIFIER_NAIL_KEY,iconSpriteName);
            // The modifier icon defaults to the current icon, and an empty modifier icon keeps the
            // base icon.
            if(modifiernail != string.Empty)
            {
                iconSpriteName = modifiernail;
            }

            quantityModifier = DMUtils.GetFloatValueFromDict(modifierdict,MODIFIER_QUANTITY_KEY,1);
            costModifier = DMUtils.GetFloatValueFromDict(modifierdict,MODIFIER_COST_KEY,1);
            titleModifier = DMUtils.GetValueFromDict<string>(modifierdict,MODIFIER_TITLE_KEY,string.Empty);
            metaData = DMUtils.GetValueFromDict<string>(modifierdict,MODIFIER_METADATA_KEY,string.Empty);

            string expirationdate = DMUtils.GetValueFromDict<string>(modifierdict,MODIFIER_EXPIRATION_DATE_KEY,string.Empty);
            // Without an expiration string, expDateModifier keeps the default DateTime.
            if(expirationdate != string.Empty)
            {                
                expDateModifier = DMUtils.StringToDateTime(expirationdate, false);
            }
        }

        // SetupType needs ID, which is read above. UpdateQuantity runs last so values from game
        // parameters override the JSON quantity.
        SetupType();

        UpdateQuantity();
        
        return true;
    }

    public string ToLogString()
    {
        string str = string.Empty;
        str += "ID : " + ID + "\n";
        str += "name : " + name + "\n";
        str += "desc : " + desc + "\n";
        str += "costReal : " + costReal + "\n";
        str += "quantity : " + quantity + "\n";
        str += "iconSpriteName : " + iconSpriteName + "\n";
        return str;
    }

    /// <summary>
    /// Gets the children items. Children items are items that could only be bought along with its parent (currently).
    /// </summary>
    /// <returns>The children.</returns>
    public StoreItemData[] GetChildren()
    {
      
        // Cached children are returned unless childrenRefreshFlag is set. The first caller after
        // the flag is set reloads the shared list and clears the flag. Other instances that
        // already hold children keep their old arrays.
        if((childrenRefreshFlag == false) && children != null)
        {
            return children;
        }

        // allItemsWithParent is shared by all instances and loaded on first need.
        if(allItemsWithParent == null || childrenRefreshFlag == true)
        {
            // lazy loading
            allItemsWithParent = GetItemsWithParent();
        }
        
        childrenRefreshFlag = false;

        if(allItemsWithParent == null)
        {
            notify.Error("Get Store Items with parent failed");
            return null;
        }
        children = GetChildren(allItemsWithParent);
        return children;
    }

    public static StoreItemData[] allItemsWithParent = null;

    public static bool childrenRefreshFlag = false;


    /// <summary>
    /// Sets up the type.
    /// </summary>
	private void SetupType()
	{
        // use the id to determine the type
        foreach (ItemType t in System.Enum.GetValues(typeof(ItemType)))
        {
            string val = t.ToString();
            // The type is the first ItemType, in enum order, whose name is a prefix of ID, so
            // "SeedPacketLarge" gives SeedPacket. When nothing matches, Type keeps its default
            // value.
            if(ID.IndexOf(val) == 0)
            {
                Type = t;
                return;
            }
        }

        notify.Warning("Unknown Item Type !!!  ID = " + ID );
	}

    private static bool skipNameFix = false;
    
    public static StoreItemData GetItemByID(string internalID)
    {
        string itemJsonString = string.Empty;
        MIGSInterface.Result result = MIGSInterface.Instance.GetStoreItemsWithInternalID(internalID,out itemJsonString);
        // Returns null when the lookup fails or returns no JSON.
        if(result != MIGSInterface.Result.Success || string.IsNullOrEmpty(itemJsonString))
        {
            notify.Error(result.ToString());
            return null;
        }

        StoreItemData item = new StoreItemData();
        item.LoadData(itemJsonString);        
        return item;
    }

    /// <summary>
    /// Get the store ids of the permanent real money items
    /// </summary>
    /// <returns>
    /// the store ids of the permanent items grabbed from the real money store items dictionary
    /// </returns>
    public static List<string> GetRealMoneyPermanentStoreItems()
    {
        List<string> theIds = new List<string>();

        foreach(StoreItemData item in MigsIdToRealMoneyStoreItem.Values)
        {
            if(item.category == PERMANENT_CATEGORY)
            {
                theIds.Add(item.IapID);
            }
        }
        return theIds;
    }
    
    public static string GetMigsInternalIdFromAppStoreProductId(string appStoreId)
    {
        string migsId = null;
        StoreItemData realMoneyItem = null;
        // Returns null when the app store id is unknown.
        if (AppStoreIdToRealMoneyStoreItem.TryGetValue(appStoreId, out realMoneyItem))
        {
            migsId = realMoneyItem.ID;
        }
        return migsId;
    }

    /// <summary>
    /// Get each and every cash type items... including coins
    /// </summary>
    /// <returns>
    /// all cash items grabbed from storeitems dictionary
    /// </returns>
    public static List<string> GetRealMoneyStoreItems()
    {
        // Entries are added without clearing, and items with the same ID or store id overwrite
        // earlier ones. On failure the dictionaries stay empty but non-null, so the lazy getters
        // do not retry.
        if (_MigsIdToRealMoneyStoreItem == null)
        {
            _MigsIdToRealMoneyStoreItem = new Dictionary<string, StoreItemData>();
        }

        if (_AppStoreIdToRealMoneyStoreItem == null)
        {
            _AppStoreIdToRealMoneyStoreItem = new Dictionary<string, StoreItemData>();
        }

        List<string> theIds = new List<string>();
        string[] allStoreItems;
        // Before the server's store has ever arrived (a first session), the shipped store gives the ids.
        if (MIGSInterface.Instance.GetStoreItems(out allStoreItems) == MIGSInterface.Result.Success
            || MIGSInterface.Instance.GetStoreItemsRes(string.Empty, false, out allStoreItems) == MIGSInterface.Result.Success)
        {
            foreach (string itemId in allStoreItems)
            {
                StoreItemData data = new StoreItemData();
                data.LoadData(itemId);
                // Only items with a store id for the selected store count as real money items.
                if (data.IapID != string.Empty)
                {
                    theIds.Add(data.IapID);
                    _MigsIdToRealMoneyStoreItem[data.ID] = data;
                    _AppStoreIdToRealMoneyStoreItem[data.IapID] = data;
                }
            }
        }
        else
        {
            notify.Warning("StoreItemData.GetRealMoneyStoreItems got an error getting store items");
        }
        return theIds;
    }

    /// <summary>
    /// Gets all the items that have a parent item (e.g. the contents of a powerup pack).
    /// </summary>
    /// <returns>All the items.</returns>
    public static StoreItemData[] GetItemsWithParent()
    {
       string[] itemDataStrings = MIGSEventManager.LoadStoreItemsToStringsByCategory(string.Empty);
        List<StoreItemData> allStoreItemData = new List<StoreItemData>();
        for(int i = 0; i < itemDataStrings.Length; i++)
        {
            StoreItemData item = new StoreItemData();
            item.LoadData(itemDataStrings[i]);
            if(item.parentID != string.Empty)
            {
                allStoreItemData.Add(item);
            }
        }
        return allStoreItemData.ToArray();
    }
   
   /// <summary>
   /// Gets the children.
   /// </summary>
   /// <returns>The children.</returns>
   /// <param name="allitemswparent">All items with parent.</param>
    StoreItemData[] GetChildren(StoreItemData[] allitemswparent)
    {
        List<StoreItemData> children  = new List<StoreItemData>();

        foreach(StoreItemData item in allitemswparent)
        {
            if(item.parentID != string.Empty && item.parentID == ID)
            {
                children.Add(item);
            }
        }

        return children.ToArray();
    }

	/// <summary>
	/// This is an exact, case-sensitive match, unlike GetBonusItemDataType. An unknown name is
	/// logged and returns INVALID.
	/// </summary>
	public static ItemType FindTypeByString( string tname )
	{
        // use the id to determine the type
        foreach (ItemType t in System.Enum.GetValues(typeof(ItemType)))
        {
            if( t.ToString() == tname )
			{
				return t;
			}
        }
		
		notify.Error("Item type not found, ID = " + tname);
		return ItemType.INVALID;
	}

    /// <summary>
    /// Updates the quantity from the game parameters.
    /// </summary>
    public void UpdateQuantity()
    {
        // FB_URL marks "no amount parameter". IDs not listed below keep their current quantity.
        GameParameters gp = GameParameters.FB_URL;
        
        // The base pack and its "Large" variant read the same parameter.
        if(ID == ItemType.SeedPacket.ToString() || ID == ItemType.SeedPacket.ToString() + "Large" )
        {
            gp = GameParameters.SEED_PACKET_AMOUNT;
        }
        else if( ID == ItemType.WeedWhacker.ToString() || ID == ItemType.WeedWhacker.ToString() + "Large" )
        {
            gp = GameParameters.WEED_WHACKER_AMOUNT;
        }
        else if( ID == ItemType.WildBlock.ToString() || ID == ItemType.WildBlock.ToString() + "Large" )
        {
            gp = GameParameters.WILD_BLOCK_AMOUNT;
        }
        else if( ID == ItemType.ClearStack.ToString() || ID == ItemType.ClearStack.ToString() + "Large" )
        {
            gp = GameParameters.CLEAR_MY_STACK_AMOUNT;
        }
        else if( ID == ItemType.CropDuster.ToString() || ID == ItemType.CropDuster.ToString() + "Large" )
        {
            gp = GameParameters.CROP_DUSTER_AMOUNT;
        }
        else if( ID == ItemType.Telepathy.ToString() || ID == ItemType.Telepathy.ToString() + "Large" )
        {
            gp = GameParameters.TELEPATHY_AMOUNT;
        }
        else if( ID == ItemType.ExtraMoves.ToString())
        {
            // The current quantity is the fallback when the parameter is not set.
            quantity = (uint)GameData.GetGameParameterInt(GameParameters.PERMANENT_MOVE_INCREASE,(int)quantity);
            return;
        }

        if(gp != GameParameters.FB_URL)
        {
            string s = GameData.GetGameParameterString(gp,string.Empty);
            // An empty parameter keeps the current quantity.
            if(s == string.Empty) {
                return;
            }

            int idx = 0; 
            // The parameter is a comma list: the first value is for the base pack and the second
            // for "Large". With "3,10", SeedPacket gets 3 and SeedPacketLarge gets 10. When a
            // value is missing, the current quantity is kept.
            if(ID.Contains("Large"))
            {
                idx = 1;
            }

            string[] values = s.Split(new char[]{','});
            if(values.Length > idx)
            {
                // 0 is passed as the fallback when the text does not parse as a number.
                quantity = (uint)DMUtils.ParseForNumber<int>(values[idx],0);
            }
        }
    }

    /// <summary>
    /// Gets the store item internal ID associated with the specific powerup.
    /// </summary>
    /// <returns>The powerup store item internal I.</returns>
    /// <param name="typeString">Type string.</param>
    public static string GetPowerupStoreInternalID(string typeString)
    {
        return GetPowerupStoreInternalID(FindTypeByString(typeString), 0);
    }

    public static string GetPowerupStoreInternalID(ItemType type, int idx = 0)
    {
        string storeInternalID = type.ToString();
        
        // Index 0 gives the base id. Any other index gives the "Large" id.
        if(idx == 0)
        {
            return storeInternalID;
        }
        {
            return storeInternalID + "Large";
        }
    }

    /// <summary>
    /// Gets the name of the preview texture for the specific grown powerup.
    /// </summary>
    /// <returns>The preview texture name for grown.</returns>
    /// <param name="type">Type.</param>
    public static string GetPreviewTextureNameForGrown(GrownPowerupTypes.Type type)
    {
        string tname = string.Empty;
        // Types not listed return an empty name.
        switch(type)
        {
		case GrownPowerupTypes.Type.SeedPacket:
                tname = "ms_UI_powerupscreens_color collector_130527";
                break;
		case GrownPowerupTypes.Type.WeedWhacker:
                tname = "ms_UI_powerupscreens_colorchanger_130527";
                break;
		case GrownPowerupTypes.Type.WildBlock:
                tname = "ms_UI_powerupscreens_wildblock_130527";
                break;
        }
       return tname;
     }

    /// <summary>
    /// Gets the name of the preview texture for the specific ondemand powerup.
    /// </summary>
    /// <returns>The preview texture name for on demand.</returns>
    /// <param name="type">Type.</param>
    public static string GetPreviewTextureNameForOnDemand(OnDemandPowerupTypes.Type type)
    {
        string tname = string.Empty;
        switch(type)
        {
		case OnDemandPowerupTypes.Type.BlackHole:
                tname = string.Empty;
                break;
		case OnDemandPowerupTypes.Type.BlockPainter:
                tname = "ms_UI_powerupscreens_wildblock_130527";
                break;
		case OnDemandPowerupTypes.Type.ClearStack:
                tname = "ms_UI_powerupscreens_clearmystack_130527";
                break;
		case OnDemandPowerupTypes.Type.CropDuster:
                tname = "ms_UI_powerupscreens_cropduster_130527";
                break;
		case OnDemandPowerupTypes.Type.Fertilizer:
                tname = string.Empty;
                break;
		case OnDemandPowerupTypes.Type.Telepathy:
                tname = "ms_UI_powerupscreens_telepathy_130527";
                break;
        }
        return tname;
    }

    /// <summary>
    /// Determines whether this instance can be restored.
    /// </summary>
    /// <returns><c>true</c> if this instance can be restored; otherwise, <c>false</c>.</returns>
    public bool CanBeRestored()
    {
        // Only these types report true. Every other type, including packs and powerups, reports
        // false.
        return Type == ItemType.BiggerStack ||
        Type == ItemType.ExtraLives ||
        Type == ItemType.ExtraMoves ||
        Type == ItemType.ProgressionGate1 ||
        Type == ItemType.ProgressionGate2 ||
        Type == ItemType.ProgressionGate3 ||
        Type == ItemType.ProgressionGate4 ||
        Type == ItemType.ProgressionGate5;
    }

    public  string iconURL = string.Empty;
    public  Texture icon = null;
}
