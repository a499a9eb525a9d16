/*
 * Builds a grid of coin store items for one store category. Enable loads the item prefab and the
 * category's item strings, keeps at most six, works out the grid shape and padding, removes old
 * item children, then calls AddItem for each item in order. AddItem reads the gridLayout, padding
 * and prefab fields that Enable sets, so it only places items correctly after Enable has run. The
 * category, prefab name and column count also go to and come back from the attribute dictionary.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class UIElementCoinStoreItemListCustomized : UIElementBase
{
    public string Category = "Coins";
    public Vector2 boardSize;
	public int columnNum;
    public string storeItemPrefabName;

    private Vector2 padding;
    private GameObject itemPrefab;
    private UICoinStoreItemCustomized itemPrefabScript;
    private Vector2 gridLayout;
    /// <summary>
    /// Static, so every instance shares one logger, named after the runtime type of the first
    /// instance to run Awake.
    /// </summary>
    private static Notify notify = null;

    protected override void Awake()
    {
        if (notify == null) notify = new Notify(GetType().Name);
        base.Awake();
    }
	
	public override void Enable(Dictionary<string,string> propertyList)
	{
		base.Enable(propertyList);

        // Loads the template from Resources; the Size of its UICoinStoreItemCustomized is the cell
        // size used for padding and positions.
        itemPrefab = Resources.Load("UIElementPrefabs/" + storeItemPrefabName) as GameObject;
        itemPrefabScript = itemPrefab.GetComponent<UICoinStoreItemCustomized>();

        string[] stringItems = MIGSEventManager.LoadStoreItemsToStringsByCategory(Category);

        if (stringItems == null)
        {
            notify.Error("Get Store Items failed");
            return;
        }

        // layout for more than 6 coin pack is not designed yet, show 6 pack as highest
        int numPacksToShow = 6;
        if (numPacksToShow > stringItems.Length)
            numPacksToShow = stringItems.Length;
        var itemToShow = new string[numPacksToShow];

        for (int i = 0; i < itemToShow.Length; i++)
        {
            itemToShow[i] = stringItems[i];
        }

        gridLayout = new Vector2(0, 0);
        // With fewer items than columns there is one row as wide as the item count; otherwise rows
        // round up, e.g. 5 items in 3 columns give (5-1)/3+1 = 2 rows.
        if (itemToShow.Length < columnNum)
        {
          gridLayout.x = itemToShow.Length;
          gridLayout.y = 1;
        }
        else
        {
            gridLayout.x = columnNum;
            gridLayout.y = (itemToShow.Length-1)/(columnNum) + 1;         
        }

        padding = new Vector2(0, 0);
		// Spare board space is shared evenly per cell, half on each side, e.g. a board 600 wide
		// with 3 cells of 150 gives padding (600-450)/3 = 50.
		padding.x = (boardSize.x - gridLayout.x * itemPrefabScript.Size.x) / (gridLayout.x);
		padding.y = (boardSize.y - gridLayout.y * itemPrefabScript.Size.y) / (gridLayout.y);
		
		// Existing items are destroyed so that items from an earlier Enable do not stay on the
		// board.
		foreach (UICoinStoreItemCustomized old in GetComponentsInChildren<UICoinStoreItemCustomized>())
		{
			Destroy(old.gameObject);
		}
		//add items
        for (int i = 0; i < itemToShow.Length; i++)
        {
            var sd = new StoreItemData();
            sd.LoadData(itemToShow[i]);
            AddItem(sd, i);		
		}      
    }

    public virtual void AddItem(StoreItemData sd, int index)
	{
        GameObject itemObj = NGUITools.AddChild(this.gameObject, itemPrefab);
		
		UICoinStoreItemCustomized itemScript = itemObj.GetComponent<UICoinStoreItemCustomized>();
		itemScript.Init(sd);
        itemScript.Controller = (UIControlStore)(controller);

        itemObj.SetActive(true);
		
        Vector3 pos = new Vector3(0, 0, this.transform.position.z);
        int x = index % (int)gridLayout.x;
        int y = index / (int)gridLayout.x;
        // Positions are local, with the origin at the board centre and rows going down from the
        // top edge; with the numbers above, index 4 is column 1, row 1, so x = 50*1.5 + 150*1.5 -
        // 300 = 0.
        pos.x = padding.x * (0.5f + x) + itemPrefabScript.Size.x * (x + 0.5f) - boardSize.x / 2;
        pos.y = (padding.y * (0.5f + y) + itemPrefabScript.Size.y * (y + 0.5f)) * -1 + boardSize.y / 2;

        itemScript.transform.localPosition = pos;
	}
	
    public override Dictionary<string, string> WriteAttributesToDictionary()
	{
        Dictionary<string, string> attributes = base.WriteAttributesToDictionary();
        attributes.Add("StoreItemPrefabName", storeItemPrefabName);
        attributes.Add("StoreCategory", Category);
        attributes.Add("ColumnNumber", columnNum.ToString());

        return attributes;
	}
	
	public override void ReadAttributesFromDictionary(Dictionary<string, string> attributes)
    {
        base.ReadAttributesFromDictionary(attributes);
		
		storeItemPrefabName = attributes["StoreItemPrefabName"];
		Category = attributes["StoreCategory"];
		columnNum = System.Convert.ToInt32(attributes["ColumnNumber"]);
    }
}
