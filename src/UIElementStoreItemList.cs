/*
 * Rebuilds a scrollable grid of store items from Category each time the element is enabled. Old
 * rows are destroyed, each item string is parsed into StoreItemData and added as a prefab row, and
 * the grid is re-laid with its scroll position reset.
 */
#undef SHOW_DEBUG
#define SHOW_INFO
#define SHOW_WARNING
#define SHOW_ERROR

using System.Collections.Generic;

using UnityEngine;

// this script lists purchaseable items in the store for use in the store screen
public class UIElementStoreItemList : UIElementBase
{
	public GameObject ItemPrefab;
	public UIPanel panel;
	public UIGrid grid;
	public string Category = "IAP";
	
	#region NOTIFY
    static private Notify notify = null;
    protected override void Awake()
    {
        if (notify == null)
            notify = new Notify(GetType().Name);

        base.Awake();

    }
    #endregion
	
	public override void Enable(Dictionary<string, string> propertyList)
	{
		base.Enable (propertyList);
		
		string[] storeItemList = MIGSEventManager.LoadStoreItemsToStringsByCategory( Category);
		// A null list returns before the clearing step, so the previous rows stay on screen.
		if( storeItemList == null )
		{
			notify.Warning("No store items in category " + Category);
			return;
		}
		
		foreach (UIStoreItem old in grid.GetComponentsInChildren<UIStoreItem>())
		{
			// Deactivated first because Destroy waits until the end of the frame.
			old.gameObject.SetActive(false);
			Destroy(old.gameObject);
		}
		for( int i = 0; i < storeItemList.Length; ++i )
		{
			StoreItemData sd = new StoreItemData();
			sd.LoadData(storeItemList[i]);
			AddItem( sd );
		}
		
		grid.Reposition();
		gameObject.GetComponent<UIDraggablePanel>().ResetPosition();
	}
	
	public virtual void AddItem(StoreItemData sd)
	{
		GameObject Item = NGUITools.AddChild(grid.gameObject, ItemPrefab);
		panel.AddWidget(Item.GetComponent<UIWidget>());
		UIStoreItem itemScript = Item.GetComponent<UIStoreItem>();				
		itemScript.Init(sd);
		// The cast throws unless the owning controller is a UIControlStore.
		itemScript.uiControl = (UIControlStore)controller;
		Item.SetActive(true);
		UIManagerMS.SetEventMessageObjectAsRoot(Item);
	}
}
