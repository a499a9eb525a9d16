/*
 * Runs one in-game power-up button. It shows the stored count and spends a power-up through
 * GameManager when pressed; when the count is not positive, it opens the preview screen with
 * itself as purchase callback instead. A glowing button whose type is not yet in usedPowerups
 * opens the info screen first, and the power-up is applied only when that screen closes. While
 * either screen is on top, OnStacked lifts the button into a popup panel and OnPoppedToTop puts it
 * back. init must run before Update's auto-toggle does anything, since that path needs
 * gameManager; enabling is delayed while disabling is immediate.
 */
using UnityEngine;
using System.Collections.Generic;

public class UI_OnDemandPowerup : MonoBehaviour, IPurchaseHandler {

    public UIControlBase controller;
	
    public UIButton button;
	public UITemplatedButton templateButton;
    private UISprite iconSprite;
    private Color enabledButtonColor = Color.white;
	
	public Transform counter;
    public UISprite plusSprite;
    public GameObject glow;

    public string CounterTextureWhenNoPowerUp;
    public string CounterTextureWhenHavePowerUp;

    private int amount = -1;
    private string iconSpriteName = string.Empty;

    private const float AUTO_ENABLE_DELAY = 0.5f;

    /// <summary>
    /// Shared by every instance; the first Awake creates it under the runtime type name.
    /// </summary>
    private static Notify notify = null;
    private void Awake() {
        if (notify == null) {
            notify = new Notify(this.GetType().Name);
        }
    }
    // Use this for initialization
	void Start()
    {
        _setupButtonColorsAndSprite();
	}

    public void init (int onDemandIndex, int onDemandAmount, string iconName, OnDemandPowerupTypes.Type powerUptype, GameManager gameManager) {
        this.SetAmount(onDemandAmount);
        this.iconSpriteName = iconName;
        this.gameManager = gameManager;
        this.templateButton.setIconButtonTo(this.iconSpriteName);
        this.SetAmount(this.amount);
        this.PowerUpType = powerUptype;
        setGlow(false);

        // Glow starts on only if this type is among recent gifts and the player still holds at
        // least one; PowerUpType is set just above, so type already holds the new value here.
        ItemType itemType = StoreItemData.FindTypeByString(type.ToString());

        if (GameData.Instance.PlayerInfo.recentPowerupGifts.Contains(type + string.Empty)
            && GameData.Instance.PlayerInfo.AmountOfPowerUp(itemType.ToString()) > 0) {
            setGlow(true);
        }
    }

    public void OnPoppedToTop(ScreenType prevTopType) {

        
        // Only the button that opened a screen reacts; other buttons ignore the stack change.
        if (this.isSelected) {

            if(popUpPanel == null) {
                this.popUpPanel = this.controller.FindElement("PanelInGamePowerUpsPopUp", true).transform;
            }

            NGUITools.SetActive(this.popUpPanel.gameObject, false);

            // Restores the parent and local position saved by OnStacked.
            this.transform.parent = this.originPanel.transform;
            this.transform.localPosition = this.originLocalPos;
            
                // Toggling the object off and on after reparenting makes its OnDisable and
                // OnEnable handlers run under the restored parent.
                this.gameObject.SetActive(false);
                this.gameObject.SetActive(true);

            this.isSelected = false;

            // Only a return from the info screen applies the power-up, which the tutorial path
            // deferred until now; a return from the preview screen only restores the button.
            if (prevTopType == ScreenType.ST_PowerUpInfomation) {
                if(gameManager.applyOnDemandPowerup(this.type)) {
                    setGlow(false);
                    // UsePowerUp returning false means nothing was left to spend, so the counter
                    // is forced to zero; otherwise the count is reread from the profile and the
                    // type is recorded as used.
                    if (!GameData.Instance.PlayerInfo.UsePowerUp(this.type.ToString())) {
                        notify.Warning("The amount for this power up is zero, cannot use it.");
                        SetAmount(0);
                    } else {
                        SetAmount((int)PlayerProfileData.Instance.AmountOfPowerUp(this.type.ToString()));
                        GameData.Instance.PlayerInfo.powerupUsed(this.type + string.Empty);    
                    }
                }
            }
        }
        
    }

    public void OnStacked(ScreenType newTopType) {
        if (this.isSelected) {
            // Saved so OnPoppedToTop can put the button back under it.
            this.originPanel = this.transform.parent;

            // The popup panel is placed at the local position of the origin panel's grandparent.
            Vector3 posOffset = this.originPanel.transform.parent.parent.transform.localPosition;

            if (popUpPanel == null) {
                this.popUpPanel = this.controller.FindElement("PanelInGamePowerUpsPopUp", true).transform;
            }
            this.popUpPanel.transform.localPosition = posOffset;

            // Saved before reparenting, because setting parent keeps the world position and so
            // changes localPosition.
            this.originLocalPos = this.transform.localPosition;
            this.transform.parent = this.popUpPanel.transform;

                this.gameObject.SetActive(false);

            // After the move the button is pushed -300 on local z inside the popup panel.
            this.transform.localPosition += new Vector3(0, 0, -300);

                this.gameObject.SetActive(true);

            NGUITools.SetActive(this.popUpPanel.gameObject, true);

        }

    }

    public void setGlow(bool val) {
        // tryTutorial reads this flag to decide whether to show the info screen.
        this.glowing = val;
        NGUITools.SetActive(this.glow, this.glowing);
    }

    /// <summary>
    /// These differ only when setEnabled ran while button was null; Update then applies the queued
    /// value.
    /// </summary>
    bool buttonEnabled = true;
    bool queuedButtonEnabled = true;
    void Update() {

        // Looks up the button again and retries; if it is still missing, setEnabled only re-queues
        // and this repeats next frame.
        if (buttonEnabled != queuedButtonEnabled) {
            this.button = this.GetComponentInChildren<UIButton>();
            _setupButtonColorsAndSprite();
            setEnabled(queuedButtonEnabled);
        }
        // A change in canApplyOnDemandPowerup restarts the timer. Enabling waits until the value
        // has held for AUTO_ENABLE_DELAY, while disabling happens on the same frame. E.g. true at
        // 0 s and false at 0.3 s: the timer restarts and the button turns off at once. True again
        // at 1 s: it turns on around 1.5 s.
        if (this.gameManager && doToggle) {
            bool doEnable = this.gameManager.canApplyOnDemandPowerup(this.type);
            if (this.autoEnableTo != doEnable) {
                this.autoEnableTo = doEnable;
                this.autoEnableT = 0f;   
            }
            
            if (this.autoEnableT >= 0f) {
                this.autoEnableT += Time.deltaTime;
            }
            if(this.autoEnableT >= AUTO_ENABLE_DELAY || !doEnable) {
                setEnabled(doEnable);
                // -1 stops the timer until the next change.
                this.autoEnableT = -1f;
            }
        }
    }

    public OnDemandPowerupTypes.Type PowerUpType {
        set { this.type = value; }
    }

    public void OnUsePowerUp () {

        // Presses are ignored during a controller transition or after setEnableable(false).
        if (controller.isInTransition || !this.enableable) return;

        if (!tryTutorial())
        {
            // amount is -1 until init or SetAmount runs, so an uninitialised button takes the
            // preview branch.
            if ( amount > 0 ) {
                // The stored count is spent only when GameManager accepts the power-up.
                if(this.gameManager.applyOnDemandPowerup(this.type)) {
                    setGlow(false);
                    if (!GameData.Instance.PlayerInfo.UsePowerUp(this.type.ToString())) {
                        notify.Warning("The amount for this power up is zero, cannot use it.");
                        SetAmount(0);
                    } else {
                        SetAmount((int)PlayerProfileData.Instance.AmountOfPowerUp(this.type.ToString()));
                        GameData.Instance.PlayerInfo.powerupUsed(this.type + string.Empty);    
                    }
                }
                
            } else {

                // isSelected blocks a second preview screen while one is open; OnPoppedToTop
                // clears it.
                if(isSelected) return;
                this.isSelected = true;
                this.controller.isInTransition = true;

                Dictionary<string, string> dictParam = new Dictionary<string, string>();
                dictParam["itemType"] = this.type.ToString();
                dictParam["onDemandType"] = this.type.ToString();
                dictParam["icon"] = this.iconSpriteName;
                // startPos sums the local positions of the button and its three nearest ancestors,
                // plus 20 on z.
                dictParam["startPos"] = StringUtils.formatVector3(this.transform.localPosition + this.transform.parent.localPosition + this.transform.parent.parent.localPosition 
                                                                        + this.transform.parent.parent.parent.localPosition 
                                                                        + new Vector3(0, 0, 20));

                ((UIControlPUpPreview) UIManagerMS.Instance.GoToScreen(ScreenType.ST_PowerupPreview, true, dictParam, this.type.ToString())).CallBackDelegate = this;
            }    
        }
    }
    /// <summary>
    /// Opens the info screen instead of using the power-up when it glows and this type has never
    /// been used. Returns true when that screen was opened or is still open.
    /// </summary>
    public bool tryTutorial() {

        if (this.glowing && !GameData.Instance.PlayerInfo.usedPowerups.Contains(type + string.Empty)) {
            if(isSelected) return true;
            this.isSelected = true;
            
            Dictionary<string, string> dictParam = new Dictionary<string, string>();
            dictParam["itemType"] = this.type.ToString();
            dictParam["onDemandType"] = this.type.ToString();
            dictParam["icon"] = this.iconSpriteName;
            // Unlike the preview path, startPos here sums only the button and two ancestors and
            // adds no z offset.
            dictParam["startPos"] = StringUtils.formatVector3(this.transform.localPosition + this.transform.parent.localPosition + this.transform.parent.parent.localPosition);

            UIManagerMS.Instance.GoToScreen(ScreenType.ST_PowerUpInfomation, true, dictParam);
            return true;
        }
        return false;
    }

    private UnityEngine.Transform popUpPanel;
    private UnityEngine.Transform originPanel;
    /// <summary>
    /// isSelected marks that this button opened a screen and waits for it to close; doToggle gates
    /// the auto-toggle in Update; autoEnableTo and autoEnableT hold the last seen canApply value
    /// and the delay timer, which is -1 when idle.
    /// </summary>
    private bool isSelected = false, doToggle = false, glowing = false, autoEnableTo = false;
    private float autoEnableT = -1f;
    private GameManager gameManager;
    /// <summary>
    /// Overwritten by OnStacked before OnPoppedToTop reads it.
    /// </summary>
    private Vector3 originLocalPos = Vector3.one;

    private OnDemandPowerupTypes.Type type;

    public UILabel counterText;
    public UISprite counterSprite;

    bool enableable = true;

    /// <summary>
    /// Rereads the count from the profile whatever the result, so a failed purchase only refreshes
    /// the display.
    /// </summary>
    public void OnPurchaseFinished(bool isSuccessful) {
        SetAmount((int)PlayerProfileData.Instance.AmountOfPowerUp(this.type.ToString()));
    }
    /// <summary>
    /// Caches the count and updates the counter visuals. E.g. 3 shows the text "3" and the
    /// have-power-up sprite, with no plus; 0 hides the text and shows the no-power-up sprite and
    /// the plus. Negative values pick the no-power-up sprite and hide the plus.
    /// </summary>
    private void SetAmount(int num) {
        this.amount = num;
        if (this.counter) {
            NGUITools.SetActive(this.counter.gameObject, true);
        }
        if ( this.counterText != null ) {
            if (amount == 0) {
                NGUITools.SetActive(this.counterText.gameObject, false);
            } else {
                NGUITools.SetActive(this.counterText.gameObject, true);
                this.counterText.text = amount + string.Empty;
            }    
        }
        if (this.counterSprite != null) {
            if (this.amount > 0) {
                if (this.counterSprite.spriteName != this.CounterTextureWhenHavePowerUp) {
                    this.counterSprite.spriteName = this.CounterTextureWhenHavePowerUp;
                }
            } else {
                if (this.counterSprite.spriteName != this.CounterTextureWhenNoPowerUp) {
                    this.counterSprite.spriteName = this.CounterTextureWhenNoPowerUp;
                }
            }    
        }
        
        if(this.plusSprite != null) {
            if (this.amount == 0) {
                NGUITools.SetActive(this.plusSprite.gameObject, true);
            } else {
                NGUITools.SetActive(this.plusSprite.gameObject, false);
            }
        }
    }
    /// <summary>
    /// When the button exists, both flags are set, and visuals change only if the button's state
    /// actually differs. Disabling greys the button and icon and hides the counter; enabling
    /// restores the colour and redraws the counter through SetAmount. Without a button the value is
    /// only queued for Update.
    /// </summary>
    public void setEnabled(bool val) {
        if (this.button != null) {
            buttonEnabled = val;
            queuedButtonEnabled = val;
            if (this.button.isEnabled != buttonEnabled) {
                this.button.defaultColor = (buttonEnabled ? this.enabledButtonColor : Color.gray);
                this.button.isEnabled = buttonEnabled;
                
                if(this.iconSprite != null) {
                    this.iconSprite.color = buttonEnabled ? Color.white : Color.gray;
                }
   
                if (!buttonEnabled) {
                    NGUITools.SetActive(this.counter.gameObject, false);
                } else {
                    SetAmount(amount);
                }
            }
            
        } else {
            queuedButtonEnabled = val;
        }
    }
    public void setEnableable(bool val) {
        this.enableable = val;
    }
    public void setDoToggle(bool val) {
        this.doToggle = val;
    }

    public OnDemandPowerupTypes.Type Type {
        get { return this.type; }
    }

    /// <summary>
    /// The enabled colour comes from the template's override colour when that is set, else from the
    /// template's button sprite, else white; the icon sprite is also cached. Does nothing without a
    /// button or a UITemplateGetter child.
    /// </summary>
    private void _setupButtonColorsAndSprite() {
        if (this.button != null) {
            UITemplateGetter tg = this.button.GetComponentInChildren<UITemplateGetter>();
            if (tg != null) {
                if (templateButton != null && this.templateButton.OverrideButtonColor) {
                    this.enabledButtonColor = this.templateButton.ButtonColor;
                } else {
                    this.enabledButtonColor = (tg.ButtonSprite != null) ? tg.ButtonSprite.color : Color.white;
                }
                this.iconSprite = (tg.IconSprite != null) ? tg.IconSprite : null;
            }
        }
    }
}
