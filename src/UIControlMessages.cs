/*
 * Inbox screen. LoadUI finds the message list, the select-all checkbox and the scroll bar.
 * EnableUI resets select-all, connects the scroll bar to the list's draggable panel and slides the
 * screen in. Accept processes the list, closes the screen and refreshes the map's inbox count.
 * Closing slides the screen out, and OnTransitionOutEnd then pops it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIControlMessages : UIControlBase
{
	public static UIControlMessages Instance;
		
	public UIElementMessageList list;
	public UIElementScrollBar scrollBar;	
	protected UIElementCheckBox checkBox;
	
	private bool allChecked;
	
	private static Notify notify = null;
	 
    public override void LoadUI(Dictionary<string, string> propertyList)
    {
        base.LoadUI(propertyList);
				
		list = (UIElementMessageList) FindElement("PanelMessageDrag", true);
		checkBox = (UIElementCheckBox) FindElement("PanelAskFriendsAll", true);
		scrollBar = (UIElementScrollBar) FindElement("PanelStoreSlider", true);
    }
	
	public override void EnableUI(Dictionary<string, string> propertyList)
	{
		base.EnableUI(propertyList);
		
		// Every opening starts with select-all unchecked; OnSelectAllClicked toggles from this
		// value.
		allChecked = false;
		
        if(list != null)
        {
            UIDraggablePanel d = list.gameObject.GetComponent<UIDraggablePanel>();
            // The scroll bar is not connected when the list has no UIDraggablePanel or no scroll
            // bar was found.
            if(d != null && scrollBar != null)
            {
                d.verticalScrollBar = scrollBar.scrollBar;
            }
        }
        playScreenTransition(true, string.Empty);
	}
	
	public void OnSelectAllClicked()
	{
		allChecked = !allChecked;
		checkBox.SetChecked(allChecked);
		
		// Calls SetSelected, with the new state, on every component under this object that defines
		// it, so each message row follows the checkbox.
		gameObject.BroadcastMessage("SetSelected", (object)allChecked);
	}	
	
	public void OnAcceptClicked()
	{
		list.ProcessAccept();		
		OnBtnClose();
		
		// The inbox count is refreshed only when the map screen exists.
		if(UIControlMap.Instance != null)
		{
			UIControlMap.Instance.inbox.UpdateMessageNumber();
		}
	} 	
	
    public override bool OnBtnClose ()
    {
        // If the base class refuses to close, no transition is played and false is returned.
        if (!base.OnBtnClose ())
        {
            return false;
        }
        isInTransition = true;
        playScreenTransition (false, "OnTransitionOutEnd");
        return true;
    }
	
    protected override void Awake ()
    {
    	if(notify==null){
        	notify = new Notify(this.GetType().Name);
        }
        base.Awake ();
		Instance = this;
    }
	
    public void OnTransitionOutEnd ()
    {
        UIManagerMS.Instance.PopScreen ();
    }
	
	
	public override void OnEscapeButtonClickedHigh ()
	{
		// Acts only when this screen is on top and no earlier handler has claimed the escape
		// press; setting the flag stops other screens from handling it too.
		if (UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled) {
			OnBtnClose ();
			UIManagerMS.escapeHandled = true;
		}
	}

	public override void OnEscapeButtonClickedLow ()
	{
	}
			
}
