/*
 * Leaderboard screen: on enable it links the drag panel to the slider, registers for the login
 * element's OnFBConnected callback and shows either the login group or the list with its
 * top-player and find-me shortcuts, depending on FacebookSELLARIA's connection. A successful
 * connection later reveals the list and loads it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIControlLeaderboard : UIControlBase
{
	public static UIControlLeaderboard Instance;
	
	public UIElementLeaderboard list = null;
	public GameObject numOne = null;
	public GameObject findMe = null;
	public GameObject fbGroup = null;

	public UIElementScrollBar scrollBar = null;

	public UIControlLeaderboard()
	{
	}
	
	private static Notify notify = null;
	
	public override void LoadUI(Dictionary<string, string> propertyList)
	{
		base.LoadUI(propertyList);

		list = (UIElementLeaderboard)FindElement("PanelLeaderboardDrag", true);
		numOne = FindElementObject("PanelLeaderboardNum", true);
		findMe = FindElementObject("PanelLeaderboardMe", true);
		fbGroup = FindElementObject("PanelFacebookLogin", true);
		scrollBar = (UIElementScrollBar)FindElement("PanelLeaderboardSlider", true);
	}
	
	public override void EnableUI(Dictionary<string, string> propertyList)
	{
		base.EnableUI(propertyList);
		
		// The panel's horizontal scroll bar is linked only when both the panel and the slider
		// exist.
		if(list!=null)
		{
			UIDraggablePanel panel = list.gameObject.GetComponent<UIDraggablePanel>();
			if(panel != null && scrollBar !=null)
			{
				panel.horizontalScrollBar = scrollBar.scrollBar;
			}
		}
		
		UIElementFB fb = fbGroup.GetComponent<UIElementFB>();
		if(fb != null)
		{
			// The login element calls back by method name, so OnFBConnected must keep that name.
			fb.callBackScript = this;
			fb.callBackMethod = "OnFBConnected";
			fb.UpdateConnectState(ScreenType.ST_LeaderBoard.ToString(), false);
		}
		else
		{
			notify.Error("There is no facebook element in this screen.");
		}
		
		if(FacebookSELLARIA.Instance.IsConnected)
		{
			NGUITools.SetActive(fbGroup, false);
		}
		else
		{
			// Without a connection the list, top-player and find-me objects stay hidden until
			// OnFBConnected reports success.
			NGUITools.SetActive(list.gameObject, false);
			NGUITools.SetActive(numOne, false);
			NGUITools.SetActive(findMe, false);
		}
		
		playScreenTransition(true);
	}
	
	public void OnItemClicked(LeaderboardProfileData lpdata)
	{
		// Clicking a profile sends an energy gift to that profile's FacebookID.
		GameData.Instance.PlayerInfo.SendEnergyGift(lpdata.FacebookID, false);
	}
	
	public void OnMeClicked()
	{
		list.OnMeClicked();
	}
	
	public void OnNO1Clicked()
	{
		list.OnNO1Clicked();
	}
	
	protected override  void Awake() 
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}	
		
		base.Awake();
		
		Instance = this;
	}
	
	public override bool OnBtnClose()
	{
		if(!base.OnBtnClose()) {
			return false;
		}
					
		isInTransition = true;
		playScreenTransition(false);
		return true;
	}
	
	public void OnFBConnected(bool success)
	{
		if(list != null && success == true)
		{
			NGUITools.SetActive(list.gameObject, true);
			NGUITools.SetActive(numOne, true);
			NGUITools.SetActive(findMe, true);
			list.LoadLeaderboard();
		}
	}

	/// <summary>
	/// Overridden empty: nothing changes here when another screen is stacked on top.
	/// </summary>
	public override void OnStacked(ScreenType newTopType)
	{
	}
	
	public override void OnToBePoppedToTop(ScreenType prevTopType)
	{
		// Only a return from ST_OuttaEnergy plays the stacked transition out and passes the same
		// notice on to the lose-results screen when it exists.
		if(prevTopType == ScreenType.ST_OuttaEnergy)
		{
			playStackedScreenTransition(false);
			
			if(UIControlLevelResultsLose.Instance != null)
			{
				UIControlLevelResultsLose.Instance.OnToBePoppedToTop(prevTopType);
			}
		}
	}
}
