/*
 * Shows the player's inbox as a scrollable grid of message rows, rebuilt each time the element is
 * enabled. PopulateData destroys the old rows and asks player data for all messages. Its callback
 * trims surplus energy-gift messages to what the player may still accept today, adds a row per
 * message, re-lays the grid and refreshes the inbox counter. Photos load a frame later, when
 * Update sees the delayLoadPhoto flag. ProcessAccept handles the selected rows, sends one energy
 * or ticket gift per requesting sender, and syncs the profile if anything changed.
 */
#undef SHOW_DEBUG
#define SHOW_INFO
#define SHOW_WARNING
#define SHOW_ERROR

using System;
using System.Collections.Generic;

using UnityEngine;

using static FacebookSELLARIA;

public class UIElementMessageList : UIElementBase
{
	public GameObject ItemPrefab;
	public UIPanel panel;
	public UIGrid grid;
	
	/// <summary>
	/// Shared by every instance and created by the first Awake.
	/// </summary>
	private static Notify notify = null;
	
	protected override	 void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}		

		base.Awake();
	}
	
	public override void Enable(Dictionary<string, string> propertyList)
	{
		base.Enable (propertyList);
		// These layout calls run before the message callback, and the callback repeats them once
		// the new rows exist.
		PopulateData();
		grid.Reposition();
		gameObject.GetComponent<UIDraggablePanel>().ResetPosition();
	}
		
	private void PopulateData()
	{
		foreach (UIMessageItem old in grid.GetComponentsInChildren<UIMessageItem>())
		{
			// Destroy only takes effect at the end of the frame, so the row is deactivated to hide
			// it at once.
			old.gameObject.SetActive(false);
			Destroy(old.gameObject);
		}
		Controller.ShowLoadingIcon(true);

		GameData.Instance.PlayerInfo.GetMessageByType(MessageTypes.ALL, delegate(RequestResult result, List<Message> messages) {			
			
			Controller.ShowLoadingIcon(false);
			if (result == RequestResult.Success) {

				// Example: 12 gifts taken today with a maximum of 15 leaves giftsRemainingNb at 3.
				int nbGifts = GetNbCarrotsFromProfile(DateTime.Now);
				int MaxGifts = GameData.GetGameParameterInt(GameParameters.MAX_CARROT_ALLOWED_A_DAY, 15);
				int giftsRemainingNb = MaxGifts - nbGifts;
				
				string messageType = MessageTypes.SEND_ENERGY.ToString();
				int messageNb = 0;
				foreach (var item in messages) {
					if(item.Data == messageType) {
						++messageNb;
					}
				}

				// Remove exccess messages, if any exist. 
				// MAX_CARROT - messages already taken > 0, 
				// then it would mean that there exist at most MAX_CARROT in messages
				if(messageNb > giftsRemainingNb) {
					// Example: 5 energy messages with 3 remaining runs twice, removing the last
					// two energy messages in the list.
					for(int i = 0; i < messageNb - giftsRemainingNb; ++i) {
						// it only needs to remover elements with the correct Data, there is no need to find the one with correct date
						messages.RemoveAt(messages.FindLastIndex( m => m.Data == messageType )); 
					}
				}

				foreach (var item in messages) {
					AddItem(item);
				}
			}
			
			// The callback may arrive after this object or its grid has been destroyed, so each is
			// checked before use.
			if(grid != null && grid.gameObject != null)
			{
				grid.Reposition();
			}

			if(gameObject != null)
			{
				gameObject.GetComponent<UIDraggablePanel>().ResetPosition();
			}
			
			if (UIControlMap.Instance != null) {
				UIControlMap.Instance.inbox.UpdateMessageNumber(); 
			}
			
			// Update picks this up on a later frame and loads the photos.
			delayLoadPhoto = true;
		});
	}

	/// <summary>
	/// Returns the PlayerPrefs count only when the stored date string equals the given day's. On
	/// any other day it reads 0 and leaves the stored values as they are.
	/// </summary>
	private int GetNbCarrotsFromProfile(DateTime day) {
		int currentNbCarrots = 0;
		string profileDate = DMUtils.DateToString(day);
		
		string savedDate = PlayerPrefs.GetString("CarrotDate", string.Empty);
		if (profileDate == savedDate) {
			currentNbCarrots = PlayerPrefs.GetInt("CarrotToday", 0);
		}
		notify.Info("Carror used today " + profileDate + " is " + currentNbCarrots);
		return currentNbCarrots;
	}
	
	public virtual void AddItem(Message m)
	{
		if(grid == null || grid.gameObject == null)
		{
			return;
		}

		GameObject Item = NGUITools.AddChild(grid.gameObject, ItemPrefab);
		panel.AddWidget(Item.GetComponent<UIWidget>());
		UIMessageItem itemScript = Item.GetComponent<UIMessageItem>();				
		itemScript.Init(m);
		// The cast throws unless the owning controller is a UIControlMessages.
		itemScript.uiControl = (UIControlMessages)controller;
		Item.SetActive(true);
		UIManagerMS.SetEventMessageObjectAsRoot(Item);
	}
	
	// press the accept button
	public void ProcessAccept()
	{
		var accepted = true;

		UIMessageItem[] itemScripts = gameObject.GetComponentsInChildren<UIMessageItem>();
		var isSaveNeeded = false;
		
		// Sets collapse repeated requests, so a sender who asked several times gets one gift.
		HashSet<string> userIDForEnergy = new HashSet<string>();
		HashSet<string> userIDForTicket = new HashSet<string>();
		
		foreach(UIMessageItem item in itemScripts)
		{
			if (item.IsSelected)
			{
				// Energy and ticket requests are removed from the profile here and answered in
				// bulk below. Other types accept themselves and report whether a save is needed.
				switch (PlayerProfileData.GetMessageType(item.messageData))
				{
				case MessageTypes.REQUEST_ENERGY:
					userIDForEnergy.Add(item.messageData.FromId);
					isSaveNeeded |= accepted;
					PlayerProfileData.Instance.RemoveMessage(item.messageData);
					break;
				
				case MessageTypes.REQUEST_TICKET:
					userIDForTicket.Add(item.messageData.FromId);
					isSaveNeeded |= accepted;
					PlayerProfileData.Instance.RemoveMessage(item.messageData);

					break;
				
				default:
					isSaveNeeded |= item.AcceptMessage();
					break;
					
				}
			}
		}
		
		// Send Energy gift
		if(userIDForEnergy.Count > 0) {
			string[] idThatReceiveEnergy = new string[userIDForEnergy.Count];
			userIDForEnergy.CopyTo(idThatReceiveEnergy);
			GameData.Instance.PlayerInfo.SendEnergyGift(idThatReceiveEnergy, true);
		}

		// Send Ticket gift
		if(userIDForTicket.Count > 0) {
			string[] idThatReceiveTickets = new string[userIDForTicket.Count];
			userIDForTicket.CopyTo(idThatReceiveTickets);
			GameData.Instance.PlayerInfo.SendTicketGift(idThatReceiveTickets);
		}

		// This saves messages to the server
		if(isSaveNeeded)
		{
			string[] actionField = {"facebookMessages"};
			PlayerProfileData.Instance.SaveAndSync(actionField);
		}
	}
	
	public void OnLoadPhotoDone()
	{
		UIMessageItem[] itemScripts = gameObject.GetComponentsInChildren<UIMessageItem>();
		
		foreach(UIMessageItem item in itemScripts)
		{
			if(!item.isPhotoLoaded)
			{
				item.UpdatePhoto();
			}
		}
	}
	
	/// <summary>
	/// Photos are loaded on the next frame after the list has been populated.
	/// </summary>
	private bool delayLoadPhoto;
	void Update()
	{
		if(delayLoadPhoto)
		{
			delayLoadPhoto = false;
			OnLoadPhotoDone();
		}
	}
}
