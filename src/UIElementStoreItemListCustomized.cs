/*
 * Places the store items of one category on a fixed-size board as a grid of columnNum columns,
 * positioning each instance itself. Enable loads the item prefab from Resources, reads its Size to
 * work out rows and even spacing, destroys the items from the last run and adds one instance per
 * item. The prefab name, category and column count round-trip through an attribute dictionary.
 */
#undef SHOW_DEBUG
#define SHOW_INFO
#define SHOW_WARNING
#define SHOW_ERROR

using System;
using System.Collections.Generic;

using UnityEngine;

// this script lists purchaseable items in the store for use in the store screen
public class UIElementStoreItemListCustomized : UIElementBase
{
	public Vector2 boardSize;
	public int columnNum;
	public string storeItemPrefabName;
	
	Vector2 padding;
	GameObject itemPrefab;
	UIStoreItemCustomized itemPrefabScript;
	Vector2 gridLayout;
	
	public string Category = "Permanent";
	
	List<UIStoreItemCustomized> itemList;
	
	#region NOTIFY
    static private Notify notify = null;
    protected override void Awake()
    {
        if (notify == null)
            notify = new Notify(GetType().Name);

        base.Awake();
		// Created here so Enable can clear it on the first run.
		itemList = new List<UIStoreItemCustomized>();
    }
    #endregion
	
	public override void Enable(Dictionary<string, string> propertyList)
	{
		base.Enable (propertyList);
		
		itemPrefab = Resources.Load("UIElementPrefabs/" + storeItemPrefabName) as GameObject;
		itemPrefabScript = itemPrefab.GetComponent<UIStoreItemCustomized>();
		
		string[] storeItemList = MIGSEventManager.LoadStoreItemsToStringsByCategory( Category);
		if( storeItemList == null )
		{
			notify.Error("Get Store Items failed");
			return;
		}
		
		gridLayout = new Vector2(0, 0);
		// Fewer items than columns make one short row; otherwise rows round up, so 7 items in 3
		// columns give (6/3)+1 = 3 rows.
		if(storeItemList.Length < columnNum)
		{
			gridLayout.x = storeItemList.Length;
			gridLayout.y = 1;
		}
		else
		{
			gridLayout.x = columnNum;
			gridLayout.y = ((storeItemList.Length - 1) / columnNum) + 1;
		}

		padding = new Vector2(0, 0);
		// Leftover space is shared evenly per cell: a 600-wide board holding 3 items 150 wide
		// gives 50, half on each side of an item.
		padding.x = (boardSize.x - (gridLayout.x * itemPrefabScript.Size.x)) / gridLayout.x;
		padding.y = (boardSize.y - (gridLayout.y * itemPrefabScript.Size.y)) / gridLayout.y;
		
		//clear the list
		foreach(UIStoreItemCustomized item in itemList)
		{
			Destroy(item.gameObject);
		}

		itemList.Clear();
		
		//add new items
		for( int i = 0; i < storeItemList.Length; ++i )
		{
			StoreItemData sd = new StoreItemData();
			sd.LoadData(storeItemList[i]);
			AddItem( sd, i );
		}

	}
	
	public virtual UIStoreItemCustomized AddItem(StoreItemData sd, int index)
	{
		GameObject obj = NGUITools.AddChild(transform.gameObject, itemPrefab);
		
		UIStoreItemCustomized itemScript = obj.GetComponent<UIStoreItemCustomized>();				
		itemScript.Init(sd, true);
		itemScript.Controller = (UIControlStore)controller;
		obj.SetActive(true);
		
		Vector3 targetPos = new Vector3(0, 0, transform.position.z);
		
		int col = index % (int)gridLayout.x;
		int row = index / (int)gridLayout.x;
		
		// Cell centres are measured from the board centre. With the numbers above, column 1 lands
		// at 75 + 225 - 300 = 0, and rows run downward from the top edge.
		targetPos.x = (padding.x * (0.5f + col)) + (itemPrefabScript.Size.x * (col + 0.5f)) - (boardSize.x/2);
		targetPos.y = ((padding.y * (0.5f + row)) + (itemPrefabScript.Size.y * (row + 0.5f))) * -1 + (boardSize.y/2);
			
		itemScript.transform.localPosition = targetPos;
		
		itemList.Add(itemScript);
		
		return itemScript;
	}
	
	public override Dictionary<string, string> WriteAttributesToDictionary()
	{
		Dictionary<string, string> dict = base.WriteAttributesToDictionary();
		
		// Add throws if the base dictionary already holds one of these keys.
		dict.Add("StoreItemPrefabName", storeItemPrefabName);
		dict.Add("StoreCategory", Category);
		dict.Add("ColumnNumber", columnNum.ToString());
			
		return dict;	
	}
	
	public override void ReadAttributesFromDictionary(Dictionary<string, string> attributes)
	{
		base.ReadAttributesFromDictionary(attributes);
		
		// A missing key throws KeyNotFoundException, and a non-numeric column count throws as
		// well.
		storeItemPrefabName = attributes["StoreItemPrefabName"];
		Category = attributes["StoreCategory"];
		columnNum = System.Convert.ToInt32(attributes["ColumnNumber"]);
	}

}
