using UnityEngine;

/// <summary>
/// One pre-level grown powerup button. It also receives purchase callbacks for its own type.
/// </summary>
public class UI_GrownPowerup : MonoBehaviour, IPurchaseHandler {
	public UIButton button;
	public UISprite checkbox;
	public Transform counter;
	public UISprite darkMask;
	public UISprite plusSprite;
	public UITemplatedButton templateButton;
	
	private UISprite iconSprite;
	
	public Animation glow;
	public UI_PreLevelGrownPowerups controller;
	public UILabel counterText;
	public UISprite circle;

	private bool isEnabled = false;
	private GrownPowerupTypes.Type type;
	private bool disableTouch = false;
	private bool glowing = false;
	private int amount = -1;
	private string iconSpriteName = string.Empty;

	private Color enabledButtonColor = Color.white;
	
	
	private bool buttonEnabled = true;
	private bool queuedButtonEnabled = true;
	
	/// <summary>
	/// Shared by all instances and created by the first Awake.
	/// </summary>
	private static Notify notify = null;
	void Awake()
	{
		if(notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
	}
	
	void Start()
	{
		_setupButtonColorsAndSprite();
	}
	
	//**************Public functions
	/// <summary>
	/// Initializes the powers up with the given type and the amount of this power up the user has
	/// </summary>
	/// <param name="powerUpType">Type of power up</param>
	/// <param name="grownAmount">The amount of this powerup the user has</param>
	public void init(GrownPowerupTypes.Type powerUpType, int grownAmount, string iconName)
	{
		type = powerUpType;
		amount = grownAmount;
     	iconSpriteName = iconName;
		if(this.templateButton != null)
     	{
     		this.templateButton.setIconButtonTo(this.iconSpriteName);
     	}
		SetNum(amount);
		// Re-initialising clears any existing selection.
		if(isEnabled)
			toggle();
		setGlow(false);
		ItemType t = StoreItemData.FindTypeByString(type.ToString());
		// Glows only when this type was recently gifted and the player still owns at least one.
		if(	GameData.Instance.PlayerInfo.recentPowerupGifts.Contains(type + string.Empty) == true
		 	&& GameData.Instance.PlayerInfo.AmountOfPowerUp(t.ToString()) > 0)
		{
			setGlow(true);
		}			
		
		//prompt to buy (from specific power up damage)
		UIManagerMS.SetEventMessageObjectAsRoot(this.gameObject);
	}

	public void PlayGrayoutAnim(bool forward)
	{
		this.transform.GetComponent<UITransitionGrayOut>().Play(forward, null, "OnTransitionEnd");
	}

	/// <summary>
	/// Toggles the checked status of a power up
	/// </summary>
	public void toggle()
	{
		// The checkbox and the count are never shown together.
		isEnabled = !isEnabled;
		checkbox.gameObject.SetActive(isEnabled);
		if(isEnabled)
		{
			counterText.gameObject.SetActive(false);
		}
		else
		{
			counterText.gameObject.SetActive(true);
		}
	}
	/// <summary>
	/// Gets the status of wether the power up is selected or not
	/// </summary>
	/// <returns><c>true</c> if power up is selected, <c>false</c> otherwise.</returns>
	public bool getIsEnabled()
	{
		return isEnabled;
	}
	/// <summary>
	/// Sets whether or not the power up is glowing
	/// </summary>
	/// <param name="val">whether or not to glow</param>
	public void setGlow(bool val)
	{
		glowing = val;
		NGUITools.SetActive(glow.gameObject, glowing);
		if(glowing)
		{
			glow.Play();
			glow.wrapMode = WrapMode.Loop;
			glow["starburst"].speed = .5f;
		}
		else
		{
			glow.Stop();
		}
	}

	//Check if the button has been changed externally (tutorial chapter has powerups disabled)
	void Update()
	{
		// A setEnabled call made while button was null is only queued. Here it is applied once a
		// child UIButton exists, and afterwards both flags match, so this stops.
		if (this.buttonEnabled != this.queuedButtonEnabled)
		{
			button = GetComponentInChildren<UIButton>();
			_setupButtonColorsAndSprite();
			setEnabled(this.queuedButtonEnabled);
		}
	}

	/// <summary>
	/// Sets amount of power user has
	/// </summary>
	/// <param name="n"> amount of powerups</param>
	public void SetNum(int n)
	{
		// A count of zero shows the empty circle and a plus sign instead of a number.
		if( n == 0)
		{
			NGUITools.SetActive(counterText.gameObject, false);
			NGUITools.SetActive(counter.gameObject, false);
			circle.spriteName = "ms_ui_notify_empty";
			this.counterText.text = string.Empty;
			this.counterText.gameObject.SetActive(false);
			this.plusSprite.gameObject.SetActive(true);
		}
		else
		{
        	circle.spriteName = "ms_ui_notify_available";
			NGUITools.SetActive(counterText.gameObject, true);
			NGUITools.SetActive(counter.gameObject, true);
          	this.counterText.gameObject.SetActive(true);
			this.counterText.text = n.ToString();
			this.plusSprite.gameObject.SetActive(false);
		}
	}
	
	public void OnClicked()
	{
		if(controller.Controller.isInTransition)
		{
			return;
		}
		if(!disableTouch)
		{
			// An unused gifted glow toggles freely and opens the preview only when selecting. A
			// count of zero opens the preview to buy. Otherwise it just toggles and stops the
			// glow.
			if(glowing && !GameData.Instance.PlayerInfo.usedPowerups.Contains(type + string.Empty))
			{
				bool t = isEnabled;
				toggle();
				if(!t)
				{
					controller.OnGrownPowerUpSelected(this);
				}
			}
			else if(amount == 0)
			{
				controller.OnGrownPowerUpSelected(this);
			}
			else
			{
				toggle();
				setGlow(false);
			}
		}
	}
	
	/**
	 * Getter and setters
	 */
	public GrownPowerupTypes.Type Type
	{
		get
		{
			return type;
		}
	}

	public string IconSpriteName
	{
		get
		{
			return iconSpriteName;
		}
	}
	
	public bool DisableTouch
	{
		get
		{
			return disableTouch;
		}
		
		// Touch is gated through the collider: the button's own if present, else the templated
		// button's child collider.
		set
		{
			disableTouch = value;
			if(disableTouch)
			{
				if(button)
				{
					button.GetComponent<BoxCollider>().enabled = false;
				}
				else if(templateButton)
				{
					templateButton.GetComponentInChildren<BoxCollider>().enabled = false;
				}
			}
			else
			{
				if(button)
				{
					button.GetComponent<BoxCollider>().enabled = true;
				}
				else if(templateButton)
				{
					templateButton.GetComponentInChildren<BoxCollider>().enabled = true;
				}
			}
		}
	}
	
	public bool Glowing
	{
		get
		{
			return glowing;
		}
	}
	
	// setup button dependences on NGUIButtonTemplate as this component adds the component in child
	private void _setupButtonColorsAndSprite()
	{
		if (this.button != null)
		{
			UITemplateGetter template = this.button.GetComponentInChildren<UITemplateGetter>();
			if (template != null)
			{		
				if(this.templateButton != null && this.templateButton.OverrideButtonColor == true)
				{
					this.enabledButtonColor = this.templateButton.ButtonColor;
				}
				else
				{
					// Falls back to white when the template has no button sprite.
					this.enabledButtonColor = template.ButtonSprite != null ? template.ButtonSprite.color : Color.white;
				}
				this.iconSprite = template.IconSprite != null ? template.IconSprite : null;
			}
		}
	}
	
	public void setEnabled(bool val)
	{
		if (this.button != null)
		{
			this.buttonEnabled = val;
			this.queuedButtonEnabled = val;
			
			// Only need to do work if values has been changed.
			if (this.button.isEnabled != this.buttonEnabled)
			{
				this.button.defaultColor = (this.buttonEnabled == true) ? this.enabledButtonColor : Color.gray;
				this.button.isEnabled = this.buttonEnabled;
				if (this.iconSprite != null)
				{
					this.iconSprite.color = (this.buttonEnabled == true) ? Color.white : Color.gray;
				}
				// A disabled button hides the count and the plus sign; re-enabling restores them
				// through SetNum.
				if(this.buttonEnabled == false)
				{
					this.counter.gameObject.SetActive(false);
					this.counterText.gameObject.SetActive(false);
					this.plusSprite.gameObject.SetActive(false);
				}
				else
				{
					this.SetNum(this.amount);
				}
			}
		}
		else
		{
			this.queuedButtonEnabled = val;
		}
	}
	
	/// <summary>
	/// Returns the queued value, which reflects the latest request even before a button exists.
	/// </summary>
	public bool isButtonEnabled()
	{
		return this.queuedButtonEnabled;
	}

	///Callback when purchase is finished from popup menu
	public void OnPurchaseFinished(bool isSuccessful)
	{
		//increment amount
		amount = (int)(PlayerProfileData.Instance.AmountOfPowerUp(StoreItemData.FindTypeByString(type.ToString())));
		SetNum(amount);
		toggle();
	}
}
