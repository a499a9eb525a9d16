using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds the three grown powerup buttons from one reference object and routes selection, preview
/// and purchase screens.
/// </summary>
public class UI_PreLevelGrownPowerups : UIElementBase{
	/// <summary>
	/// Button i is bound to GrownPowerupTypes.Type value i, so the first three enum values are the
	/// ones shown.
	/// </summary>
	private const int POWERUPS = 3;
	
	//the reference leftmost prefab that will guide the positions of the others
	public GameObject powerupReference;//old nightmare zone
	public GameObject powerupTitle;


	public StoreItemData[] storeItemList;
	private UI_GrownPowerup[] powerupUIs = new UI_GrownPowerup[POWERUPS];
	private UITransitionSimpleSlideSelf transitionSlide;
	private UI_GrownPowerup selectedPowerUp;
	
	private static Notify notify = null;
	protected override void Awake()
	{
		if(notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
		base.Awake();
	}
	
	public void controllerInit()
	{
		//load all store items from category
		string[] items = MIGSEventManager.LoadStoreItemsToStringsByCategory(StoreItemData.GROWN_CATEGORY);
		// Returning here leaves the buttons unset, and the lookups below that dereference them
		// will throw.
		if(items == null)
		{
			notify.Warning("Not store items in category " + StoreItemData.GROWN_CATEGORY);
			return;
		}
		storeItemList = new StoreItemData[items.Length];
		for(int i = 0; i < items.Length; i++)
		{
			StoreItemData s = new StoreItemData();
			s.LoadData(items[i]);
			storeItemList[i] = s;
		}
		
		//create the prefabs
		for(int i = 0; i < POWERUPS; i++)
		{
			// Buttons are created once; repeated calls reuse them and only rerun init.
			if(powerupUIs[i] == null)
			{
				GameObject go = powerupReference.gameObject;
				if(i != 0)
				{
					go = (GameObject)GameObject.Instantiate(powerupReference);
					go.transform.parent = powerupReference.transform.parent;
					go.name = "Powerup" + (i + 1);
	
					//position in hex, lerp from position, to  invert x position (x * -1), and lerp further based on index
					go.transform.localScale = powerupReference.transform.localScale;
					// Lerps from the reference x toward its mirror. With a reference x of -100,
					// button 1 (f 0.5) lands at 0 and button 2 (f 1.0) at 100.
					float f = i / 2.0f;
					go.transform.localPosition = Vector3.Lerp(powerupReference.transform.localPosition, Vector3.Scale(powerupReference.transform.localPosition, new Vector3(-1.0f, 1.0f, 1.0f)), f);
				}
				
				UI_GrownPowerup powUI = go.GetComponent<UI_GrownPowerup>();
				powerupUIs[i] = powUI;
			}
			
			//init
			GrownPowerupTypes.Type t = (GrownPowerupTypes.Type)(i);
			int powUpAmount = 0;
			if(PlayerProfileData.Instance != null)
				powUpAmount = (int)(PlayerProfileData.Instance.AmountOfPowerUp(t.ToString()));
			powerupUIs[i].init(t, powUpAmount, GrownPowerup.getSpriteName(t));
			powerupUIs[i].controller = this;
		}
		transitionSlide = transform.GetComponent<UITransitionSimpleSlideSelf>();

		int numPowerupsOn = 0;
		for(int i = 0; i < powerupUIs.Length; i++)
		{
			bool powerupOn = false;

			// In any level whose name does not contain "mainScene", every button is enabled;
			// otherwise the player's canEnableGrown decides.
			if(Application.loadedLevelName.Contains("mainScene") == false)
			{
				powerupOn = true;
			}
			else if(GameData.Instance.PlayerInfo.canEnableGrown(powerupUIs[i].Type) ==  true)
			{
				powerupOn = true;
			}
			powerupUIs[i].setEnabled(powerupOn);
			if(powerupOn == true)
			{
				numPowerupsOn++;
			}
		}
		// The title is hidden when no button is enabled.
		NGUITools.SetActive(this.powerupTitle, numPowerupsOn > 0);
	}
	
	/// Callback when user selected a grown powerup to preview
	public void OnGrownPowerUpSelected(UI_GrownPowerup selected)
	{
		selectedPowerUp = selected;
		foreach(UI_GrownPowerup item in powerupUIs)
		{
			item.DisableTouch = true;
		}
		// Moves this panel up one level in the hierarchy.
		this.transform.parent = transform.parent.parent;
		selectedPowerUp.gameObject.SetActive(false);//make sure the item gets placed on top of z stack
		selectedPowerUp.gameObject.SetActive(true);
		(this.controller as UIControlPreLevel).PlayStackTransition(true);
	}
	
	//Transition animations
	/// <summary>
	/// Plays screen transition animations
	/// </summary>
	/// <param name="forward">If set to <c>true</c> the item will bounce into place</param>
	public void PlayTransition(bool forward)
	{
		// Forward pushes unselected buttons 200 back on z and backward pulls them forward again,
		// so calls must pair to restore depth.
		if(forward)
		{
			//call bounce object
			transitionSlide.Play(forward, this, "OnTransitionForwardEnd");
			//Call slide backwards on all items not selected
			foreach(UI_GrownPowerup item in powerupUIs)
			{
				if(item != selectedPowerUp)
				{
					Vector3 p = item.transform.localPosition;
					p += new Vector3(0, 0, 200);
					item.transform.localPosition = p;
				}
			}
		}
		else
		{
			transitionSlide.Play(forward, this, "OnTransitionBackwardEnd");
			foreach(UI_GrownPowerup item in powerupUIs)
			{
				if(item != selectedPowerUp)
				{
					Vector3 p = item.transform.localPosition;
					p += new Vector3(0, 0, -200);
					item.transform.localPosition = p;
				}
			}
		}
	}
	
	/// <summary>
	/// Callback when transition for selecting a power up is done
	/// </summary>
	public void OnTransitionForwardEnd()
	{
		if(selectedPowerUp != null)
		{
			Dictionary<string, string> p = new Dictionary<string, string>();
			p.Add("category", StoreItemData.GROWN_CATEGORY);
			p.Add("itemType", selectedPowerUp.Type.ToString());
			p.Add("icon", selectedPowerUp.IconSpriteName);
			// startPos is in this panel's parent space, pushed 10 back on z.
			p.Add("startPos", StringUtils.formatVector3(selectedPowerUp.transform.localPosition + transform.localPosition + new Vector3(0f, 0f, 10f)));
			
			// An unused gifted powerup goes to the info screen. Anything else goes to the preview,
			// with the button handling the purchase callbacks.
			if(selectedPowerUp.Glowing && !GameData.Instance.PlayerInfo.usedPowerups.Contains(selectedPowerUp.Type + string.Empty))
			{
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_PowerUpInfomation, true, p, selectedPowerUp.Type.ToString());
			}
			else
			{
				UIControlPUpPreview result = (UIControlPUpPreview)UIManagerMS.Instance.GoToScreen(ScreenType.ST_PowerupPreview, true, p, selectedPowerUp.Type.ToString());
				result.CallBackDelegate = this.selectedPowerUp;//Delegate UI_GrownPowerup as responsible for purchase callbacks (so it con do the UI element manipulations)
			}
		}
		// Cleared even when nothing was selected.
		controller.isInTransition = false;
	}
	
	/// <summary>
	/// Callback when transition for selecting a power up is done in reverse (going back)
	/// </summary>
	public void OnTransitionBackwardEnd()
	{
		//goto back screen
		UIManagerMS.Instance.CurrentScreen.gameObject.SetActive(false);
		UIManagerMS.Instance.PopScreen();
	}
	
	/// <summary>
	/// Enables all power up touch
	/// </summary>
	public void EnablePowerUpsTouch()
	{
		foreach(UI_GrownPowerup item in powerupUIs)
		{
			// Only buttons that are enabled get touch back.
			if(item.isButtonEnabled())
			{
				item.DisableTouch = false;
			}
		}
	}
	
	//**************Data functions
	/// <summary>
	/// Appends powerups.
	/// </summary>
	/// <param name="propertyList">Current dictionary in send event</param>
	public void appendPowerups(ref Dictionary<string, string> propertyList)
	{
		for(int i = 0; i < POWERUPS; i++)
		{
			if(powerupUIs[i] != null)
			{
				if(powerupUIs[i].getIsEnabled())
				{
					propertyList.Add("powerup" + i, "1");
					GameData.Instance.PlayerInfo.powerupUsed(((GrownPowerupTypes.Type)(i)).ToString() + string.Empty);//this should be independent from the frontend UI powerups strings now to avoid breaking things
					PlayerProfileData.Instance.UsePowerUp(((GrownPowerupTypes.Type)i).ToString());
				}
			}
		}
	}
	
	//**************Get Functions
	public StoreItemData FindStoreItem(GrownPowerupTypes.Type t)
	{
		// Linear search by store ID; logs an error and returns null when no item matches.
		string name = StoreItemData.GetPowerupStoreInternalID(t.ToString());
		foreach(StoreItemData s in storeItemList)
		{
			if (s.ID == name)
			{
				return s;
			}
		}
		notify.Error("Store item for type not found " + t.ToString());
		return null;
	}
	
	/// <summary>
	/// Gets the power up UI GameObject with the given type
	/// </summary>
	/// <returns>The power up UI GameObject</returns>
	/// <param name="type">Type of power up</param>
	public GameObject getPowerupObject(GrownPowerupTypes.Type type)
	{
		for(int i = 0; i < powerupUIs.Length; i++)
		{
			if(powerupUIs[i].Type == type)
			{
				return powerupUIs[i].gameObject;
			}
		}
		return null;
	}
	public UI_GrownPowerup getPowerupUI(GrownPowerupTypes.Type type)
	{
		for(int i = 0; i < powerupUIs.Length; i++)
		{
			if(powerupUIs[i].Type == type)
			{
				return powerupUIs[i];
			}
		}
		return null;
	}
	public UI_GrownPowerup getPowerupUI(int index)
	{
		// No bounds check; the valid range is 0 to POWERUPS - 1.
		return powerupUIs[index];
	}
	public int getNumPowerups()
	{
		return powerupUIs.Length;
	}
}
