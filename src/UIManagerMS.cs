/*
 * Keeps the game's screens on one static stack and routes screen navigation through it. GoToScreen
 * logs analytics, then either pushes a screen via AddScreen, which reuses a cached instance or
 * builds a new one, or runs a path that first clears or partly pops the stack. PopScreen and
 * PopScreenAbove unwind the stack, parking whitelisted screens in a per-instance cache and
 * destroying the others. Each push and pop notifies the neighbouring screen through OnStacked or
 * OnPoppedToTop and fades a shared dark mask to match the new top screen's flag. Update relays the
 * escape key in two broadcast phases, rescales the main anchor when a tablet changes orientation,
 * and offers editor shortcut keys; several static helpers reach the manager through Instance,
 * which Awake sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIManagerMS : MonoBehaviour
{
	/// <summary>
	/// Compared in DeepLinkToScreen against the text before the first '/' of a location; the
	/// comparison is exact and case-sensitive, so a location starting with "Inbox" falls through to
	/// the unknown-location error.
	/// </summary>
	private const string DEEPLINK_INBOX = "inbox";
	private const string DEEPLINK_STORE = "store";
	private const string DEEPLINK_MAP = "map";

    /// <summary>
    /// Logger shared by every instance, created by the first Awake and named after the runtime
    /// class; static helpers such as IsEmailAccountAvailable log through it, so they rely on an
    /// Awake having run.
    /// </summary>
    private static Notify notify = null;
    /// <summary>
    /// Cleared before each escape press is broadcast; a receiver of the high-priority message sets
    /// it to true so that the low-priority broadcast is not sent.
    /// </summary>
    public static bool escapeHandled = false;
    /// <summary>
    /// In the code shown, only the editor shortcut keys in Update read and write this, unloading
    /// whatever it holds before loading the next debug UI.
    /// </summary>
    public UIControlBase currentUI = null;
    
    //adjust UI layer order of newly created items.
    public static float ScreenStartPos = 500f;
    /// <summary>
    /// Each pushed screen gets local z = ScreenStartPos - ScreenInterval * stack depth, so with
    /// these values the first screen sits at 300, the second at 100 and the third at -100.
    /// </summary>
    public static float ScreenInterval = 200f;

    // screen stack,saving current screens
    private static Stack<ScreenInfo> screenStack = new Stack<ScreenInfo>();

    // Singleton implementation of UIManager
    public static UIManagerMS Instance = null;

    /// <summary>
    /// Used by _scaleAnchor to project the aspect guide into viewport space and by Update to tell
    /// whether a rotation has reached the camera's aspect yet.
    /// </summary>
    public Camera cameraUI;
    public UICamera cameraUIScript;
    /// <summary>
    /// Parent for cached screens while they wait off the stack; if it is unset, cacheScreen only
    /// logs a warning and the screen keeps its current parent.
    /// </summary>
    public GameObject screenCacheRoot = null;
    /// <summary>
    /// Shared dark overlay: its first child is what the alpha tweens fade, while the panel itself
    /// is switched on in ShowDarkMask and off when a fade-out ends.
    /// </summary>
    public UIPanel darkBackground = null;
    /// <summary>
    /// Root whose local scale _scaleAnchor adjusts, using its child named _aspectGuide to measure
    /// the fit.
    /// </summary>
    public UIAnchor mainAnchor;
	public GameObject downloadScreen;

	/// <summary>
	/// Target alpha of the mask's first child when shown; hiding tweens the same child to 0 over
	/// the same duration.
	/// </summary>
	public const float DARK_BG_ALPHA = .65f;
	public const float DARK_BG_FADE_DURATION = .33f;

	/// <summary>
	/// Read once in Awake; only tablets follow orientation changes in Update.
	/// </summary>
	private bool isTablet = false;
	/// <summary>
	/// Last widescreen state seen by Update; because it starts false, a tablet that is already
	/// widescreen is treated as having rotated on its first frame.
	/// </summary>
	private bool isWidescreen = false;
	/// <summary>
	/// Set when the widescreen state changes and held until the camera aspect catches up, which can
	/// take more than one frame.
	/// </summary>
	private bool rotateNextFrame = false;
	
	/// <summary>
	/// Viewport position of the aspect guide's corner from the last _scaleAnchor iteration,
	/// returned by getAspectViewportUpperLeft.
	/// </summary>
	private Vector2 aspectViewportTopLeft = Vector2.zero;
	/// <summary>
	/// Captured in Awake before any rescaling, so every _scaleAnchor run starts from the same
	/// baseline instead of compounding earlier adjustments.
	/// </summary>
	private Vector3 originalAnchorScale = Vector3.one;

    // screens we don't destroy when popped.
    // add screens as necessary :) 
    private static readonly IList<ScreenType> screenCacheWhiteList = new List<ScreenType>{
        ScreenType.ST_PreLevel,
        ScreenType.ST_LeaderBoard,
        ScreenType.ST_PromptLarge,
        ScreenType.ST_PromptMedium,
        ScreenType.ST_PromptSmall,
        ScreenType.ST_PowerupPreview,
        ScreenType.ST_Level,
		ScreenType.ST_Energy,
        ScreenType.ST_Map
	}.AsReadOnly();
    /// <summary>
    /// Holds at most one parked instance per screen type and, unlike screenStack, belongs to this
    /// instance. getScreenFromCache removes an entry when it hands the entry out, so the object is
    /// either here or on the stack, not both.
    /// </summary>
    Dictionary<ScreenType, GameObject> screenCache = new Dictionary<ScreenType, GameObject>();

    void Awake()
    {
        if (notify == null)
        {
            // Only the first Awake creates the logger; later instances reuse it.
            notify = new Notify(this.GetType().Name);
        }
        SystemManager.Instance.ResetQualityLevel();
        // Each Awake overwrites the singleton, so the most recently awoken manager receives all
        // static calls while screenStack stays shared.
        Instance = this;

		isTablet = SystemManager.Instance.IsTablet();
		// The scale must be read before _scaleAnchor changes it, or the baseline would already
		// include a rescale.
		originalAnchorScale = mainAnchor.transform.localScale;
		_scaleAnchor();
    }

    /// <summary>
    /// Pushes the purchase-succeed screen with the energy sprite over the dark mask, then grants
    /// amount lives.
    /// </summary>
    public void PromptBonusRefill(int amount)
    {
        notify.Info("PromptBonusRefill type = " + amount);
        notify.Info("!!!!!!!!!!!!!!!!!!!!!!!!!!!PromptBonusPowerup type = PromptBonusRefill");
        Dictionary<string, string> properties = new Dictionary<string, string>();
        properties.Add("spriteName", "ms_ui_energy");
        Instance.GoToScreen(ScreenType.ST_PurchaseSucceed, true, properties);
        PlayerProfileData.Instance.AddLife(amount);
    }

    public void PromptBonusPowerup(ItemType itype, int amount)
    {
        // When no store data exists for the type, an error is logged and the method returns
        // without showing anything or granting the reward.
        StoreItemData item = StoreItemData.GetItemByType(itype);
        if (item == null)
        {
            notify.Error("PromptBonusPowerup:: Item data not found " + itype.ToString());
            return;
        }
        notify.Info("!!!!!!!!!!!!!!!!!!!!!!!!!!!PromptBonusPowerup type = " + itype);
        Dictionary<string, string> properties = new Dictionary<string, string>();
        // The sprite, after-purchase text and title key are all read by the purchase-succeed
        // screen from this property list.
        properties.Add("spriteName", item.IconSpriteName);
        properties.Add("afterPurchaseText", item.AfterPurchaseText);
        properties.Add("titleText", "REWARD_FROM_CYTERA");
        Instance.GoToScreen(ScreenType.ST_PurchaseSucceed, true, properties);
        // The cast to uint is unchecked by default, so a negative amount such as -1 would arrive
        // as 4294967295.
        PlayerProfileData.Instance.AddPowerupAndSave(itype, (uint)amount);
    }

    public void AddBonusItem(ItemType itype, int amount)
    {
        // The six listed powerups go to PromptBonusPowerup and CarrotRefill goes to
        // PromptBonusRefill; any other item type is ignored without a message.
        switch(itype)
        {
        case ItemType.SeedPacket:
        case ItemType.WeedWhacker:
        case ItemType.WildBlock:
        case ItemType.ClearStack:
        case ItemType.CropDuster:
        case ItemType.Telepathy:
            PromptBonusPowerup(itype, amount);
            break;
        case ItemType.CarrotRefill:
            PromptBonusRefill(amount);
            break;
        }
    }

    /// <summary>
    /// Starts a level by file name outside the normal progress flow: it records the player's
    /// progress as the playing location, marks bonus mode, passes the name to DataHolder and loads
    /// the level file before switching screens.
    /// </summary>
    public void PlayBonusLevel(string levelname)
    {
        if(UIControlTitle.Instance != null)
            UIControlTitle.Instance.ShowBurstlyBanner(false);

        GameData.Instance.CurrentPlayingLevelLocation = GameData.Instance.PlayerInfo.Progress;

        AppController.isBonusLevelMode = true;  // force the game to be offline because server will reject this special level.

        notify.Info("!!!!!!!!  Starting bonus level " + levelname);
        DataHolder dH = DataHolder.getSingleton ();
        dH.setLevel (levelname);
        LevelReader.Instance.loadLevelFromFile(levelname, false);
        // The button name "BonusLevel:..." is not in the navigation whitelist and ST_Level is
        // excluded from page views, so this switch logs no analytics.
        Instance.GoToScreen(ScreenType.ST_Level, false, null,"BonusLevel:"+levelname);
    }

    // Update is called once per frame
    void Update()
    {
	    // Escape handling is skipped on iPhone builds and while the iris transition is on; in the
	    // iris case a warning is logged every frame, not only when a key is pressed.
	    if(Application.platform != RuntimePlatform.IPhonePlayer)
	    {
	        if(!IrisEffect.Instance.IsIrisOn())
	        {
	            if(Input.GetKeyUp(KeyCode.Escape))
	            {
	                escapeHandled = false;
	                // BroadcastMessage reaches this object and all its children; a receiver that
	                // consumes the press sets escapeHandled so the low-priority pass is skipped.
	                gameObject.BroadcastMessage("OnEscapeButtonClickedHigh", SendMessageOptions.DontRequireReceiver);
	                if (!escapeHandled)
	                {
	                    gameObject.BroadcastMessage("OnEscapeButtonClickedLow", SendMessageOptions.DontRequireReceiver);
	                }
	            }
	        }
	        else
	        {
	            notify.Warning ("Iris is on");
	        }
	    }

        // debug load map
        bool isInLevelEditormode = false;
        
        // used for debugging
        if(CurrentScreen && CurrentScreen.ScreenType == ScreenType.ST_LevelEditor)
            isInLevelEditormode = true;

		// reacting on device rotation
		if(isTablet)
		{
			// Rotation happens in two steps. A change in widescreen state only arms
			// rotateNextFrame, and the rescale waits for a later frame in which the camera aspect
			// agrees (above 1 for widescreen, at most 1 otherwise), so _scaleAnchor does not
			// measure against a stale aspect.
			bool isWS = WelleniaUtils.isWidescreen();
			if(isWidescreen != isWS)
			{
				isWidescreen = isWS;
				rotateNextFrame = true;
			}
			else
			{
				if(rotateNextFrame)
				{
					if((cameraUI.aspect <= 1f && isWidescreen == false) || (cameraUI.aspect > 1f && isWidescreen == true))
					{
						_scaleAnchor ();
						// Copying the stack to an array lets every stacked screen, top first,
						// receive OnOrientationChange; screens without that method are skipped
						// silently.
						ScreenInfo[] sInfos = screenStack.ToArray();
						for(int i = 0; i < sInfos.Length; ++i)
						{
							sInfos[i].screenController.SendMessage("OnOrientationChange", SendMessageOptions.DontRequireReceiver);	
						}
						rotateNextFrame = false;
					}
				}	
			}
		}

        if (Application.isEditor && !isInLevelEditormode)
        {
            if (Input.GetKey(KeyCode.M) )
            {
                if (currentUI)
                    currentUI.UnloadUI();
                UIControlMap.Instance.LoadUI(null);
                currentUI = UIControlMap.Instance;
            }
            if (Input.GetKey(KeyCode.T))
            {
                if (currentUI != null)
                    currentUI.UnloadUI();
                
                if (UIControlTitle.Instance != null)
                    UIControlTitle.Instance.LoadUI(null);

                currentUI = UIControlTitle.Instance;
            }
            if (Input.GetKey(KeyCode.I))
            {
                if (currentUI != null)
                    currentUI.UnloadUI();

                UIControlInGame.Instance.LoadUI(null);

                currentUI = UIControlInGame.Instance;
            }
        }
    }

	// re-calc aspect ratio and re-scale anchor
	private void _scaleAnchor()
	{
		// Rescales mainAnchor in 1% steps until the aspect guide fits the camera view. Without a
		// child named _aspectGuide nothing changes, including aspectViewportTopLeft.
		Transform aspectGuideTransform = mainAnchor.transform.FindChild("_aspectGuide");
		if (aspectGuideTransform == null) {
			return;
		}

		//iterative method for UI scaling.
		mainAnchor.transform.localScale = originalAnchorScale;
		Renderer aspectGuide = aspectGuideTransform.GetComponent<Renderer>();
		int signOld = 0;
		bool last = false;
		// Caps the loop at 1000 rescales if the guide never crosses the edge; the anchor then
		// keeps whatever scale the last step left.
		int counter = 1000;

		while (counter > 0)
		{
			// The guide's position minus half its renderer bounds size, projected into viewport
			// space, where 0 marks the left or bottom edge of the view.
			Vector3 aspectGuideTopLeft = aspectGuideTransform.position - aspectGuide.bounds.size * .5f;
			Vector2 viewportTopLeft = cameraUI.WorldToViewportPoint (aspectGuideTopLeft);
			
			aspectViewportTopLeft = viewportTopLeft;
			
			// Phase one works on x only. A corner left of the view (x < 0) gives -1 and shrinks
			// the anchor by 1%; otherwise the anchor grows by 1%. When the sign differs from the
			// previous step, x has crossed the edge and the loop switches to phase two without
			// rescaling.
			int sign = (viewportTopLeft.x < 0) ? -1 : 1;
			
			if (!last)
			{
				if (signOld != 0)
				{
					if (signOld != sign)
					{
						last = true;
						// continue skips the counter decrement, but the next pass is already in
						// phase two, so the loop still advances.
						continue;
					}
				}
			}
			else
			{
				// Phase two only shrinks: each pass with y below 0 scales by 0.99, and the loop
				// ends once y is at least 0. For example, a starting x of -0.05 shrinks the anchor
				// until x is non-negative, and then y is checked.
				sign = (viewportTopLeft.y < 0) ? -1 : 1;
				if (sign == 1)
					break;
			}
			
			// Steps multiply, so n steps in one direction give a factor of 1.01^n or 0.99^n; 10
			// growing steps give about 1.105.
			mainAnchor.transform.localScale *= (1+(sign*(0.01f)));
			signOld = sign;
			counter--;	
		}
	}

	/// <summary>
	/// Returns the corner from the last _scaleAnchor pass, or zero if no guide was ever found.
	/// </summary>
	public Vector2 getAspectViewportUpperLeft()
	{
		return aspectViewportTopLeft;
	}

    public void ClearScreenStack()
    {
        // Every screen leaves through PopScreen, so whitelisted screens are cached, the rest are
        // destroyed, and each new top receives OnPoppedToTop on the way down. The fade-out starts
        // first, but each pop may start a new fade for the new top.
        HideDarkMask();
        while (screenStack.Count != 0)
        {
            ScreenInfo info = screenStack.Peek();
            UIControlBase controller = info.screenController;
            PopScreen();
        }
    }

    // Pop off screens until we find a peek info with the passed in screen type.
    private UIControlBase PopScreenAbove(ScreenType type)
    {
        // Pops until a screen whose ScreenType equals type is on top, then calls its OnPoppedToTop
        // with its own type and sets the mask from its flag. If no screen matches, the whole stack
        // is popped and null is returned; GoToLevel relies on this to start from an empty stack.
        UIControlBase poppedController = null;
        ScreenType poppedType = ScreenType.ST_None;
        while (screenStack.Count != 0)
        {
            ScreenInfo info = screenStack.Peek();
            poppedController = info.screenController;
            // Matching uses the ScreenType assigned in PushScreen, not the object name that
            // stackContains compares.
            poppedType = poppedController.ScreenType;

            if (poppedType == type)
            {
                poppedController.OnPoppedToTop(poppedType);

                // Determine whether we want the dark mask
                if (info.showDarkBG)
                    ShowDarkMask(poppedController);
                else
                    HideDarkMask();
                return poppedController;
            }
            PopScreen();
        }
        return null;
    }
    
    // process logic to show a screen.
    private void PushScreen(UIControlBase screenController, Dictionary<string, string> propertyList, bool toShowDarkMask)
    {
        // call stacked on the previous screen in the stack
        UIControlBase top = null;
        // The old top is told about the new screen before the push, using the type derived from
        // the new object's name, so OnStacked sees the stack as it was.
        if (screenStack.Count != 0)
        {
            top = screenStack.Peek().screenController;

            if (top != null)
            {
                top.OnStacked(screenNameToScreenType(screenController.gameObject.name));
            }
        }

        // save inherited z value
        Vector3 localPos = screenController.gameObject.transform.localPosition;
        //add to screen stack 
        ScreenInfo item = new ScreenInfo(screenController, toShowDarkMask);
        screenStack.Push(item);

        //set z position for new screen
        screenController.ScreenType = screenNameToScreenType(screenController.gameObject.name);
        // Depth is read after the push, so the first screen has depth 1.
        localPos.z = ScreenStartPos - ScreenInterval * screenStack.Count;
        screenController.gameObject.transform.localPosition = localPos;


        // A screen reused from the cache is already loaded and skips LoadUI, but EnableUI runs on
        // every push with the new properties. When toShowDarkMask is false the mask is left as it
        // was, not hidden.
        if (!screenController.isLoaded)
        {
            screenController.LoadUI(propertyList);
        }

        // enable the controller if this is the top screen
        screenController.EnableUI(propertyList);

        // Determine whether we want the dark mask
        if (toShowDarkMask)
            ShowDarkMask(screenController);

    }

    //process logic to pop off a screen.
    public void PopScreen()
    {
        // Popping an empty stack does nothing.
        if (screenStack.Count == 0)
        {
            return;
        }

        ScreenInfo peekInfo = screenStack.Pop();
        UIControlBase toBePopped = peekInfo.screenController;

        // Only destroy the screen if it isn't cached.
        if (!cacheScreen(toBePopped)) {
            // cacheScreen returned false, so the screen is not kept: it is unloaded and its object
            // destroyed.
            toBePopped.UnloadUI();
            GameObject.Destroy(toBePopped.gameObject);
        }

        if (screenStack.Count > 0)
        {
            // Was there a screen beneath this one in the stack?
            UIControlBase previousScreen = toBePopped;

            // The new top decides the mask: it is shown behind that screen if the screen was
            // pushed with the mask, and faded out otherwise. The new top then learns, through
            // OnPoppedToTop, which type was just removed.
            ScreenInfo tempInfo = screenStack.Peek();
            if (tempInfo.showDarkBG)
                ShowDarkMask(tempInfo.screenController);
            else
                HideDarkMask();
            if (tempInfo.screenController != null)
                tempInfo.screenController.OnPoppedToTop(previousScreen.ScreenType);
        }
    }

    public bool revealScreen(ScreenType type, bool useDarkMask = false)
    {
        // Returns true when the type was already stacked and everything above it has been popped.
        // Otherwise the stack is cleared, the type is opened fresh, and the method returns false.
        if (stackContains(type))
        {
            PopScreenAbove(type);
            return true;
        }

        ClearScreenStack();
        GoToScreen(type, useDarkMask);
        return false;
    }

    public void ScreenWillBePopped(UIControlBase screenToBePopped)
    {
        // Acts only when the given screen is on top. A Stack enumerates from top to bottom, so
        // count 1 is the screen just below, which gets OnToBePoppedToTop with the top's type;
        // nothing is popped here.
        if (screenToBePopped == CurrentScreen)
        {
            int count = 0;
            foreach (ScreenInfo sinfo in screenStack)
            {
                if (count == 1)
                {
                    sinfo.screenController.OnToBePoppedToTop(CurrentScreen.ScreenType);
                }
                ++count;
            }
        }
    }

    // Return the current screen at the top of the screen stack
    public UIControlBase CurrentScreen
    {
        get
        {
            // Null when the stack is empty.
            if (screenStack.Count != 0)
                return screenStack.Peek().screenController;

            return null;
        }
    }

    public bool stackContains(ScreenType screenType)
    {
        // Compares each stacked object's name with the mapped name, so only screens whose object
        // is named exactly as ScreenTypeToScreenName returns are found.
        ScreenInfo[] infos = screenStack.ToArray();
        string screenName = this.ScreenTypeToScreenName(screenType);
        for (int i = 0; i < infos.Length; ++i)
        {
            if (infos[i].screenController.gameObject.name == screenName)
                return true;
        }
        return false;
    }

    public void HideDarkMask ()
	{
		// Fades the mask's first child to 0; the panel, its transition and the object are turned
		// off only in DarkMaskTweenFinished when the fade ends. The handler is added again on each
		// call.
		TweenAlpha anim = TweenAlpha.Begin (darkBackground.transform.GetChild(0).gameObject, DARK_BG_FADE_DURATION, 0);
		anim.onFinished += DarkMaskTweenFinished;
    }

    public void ShowDarkMask (UIControlBase UIController)
	{
		// The panel, its transition and the object are re-enabled only when the panel was turned
		// off by a completed fade-out.
		if (darkBackground.enabled == false)
		{
			// Enable the dark BG
			darkBackground.enabled = true;
			darkBackground.gameObject.GetComponent<UITransitionNoMove>().enabled = true;
			darkBackground.gameObject.SetActive(true);
		}

		// Place the dark BG in front of the current controllers gameObject
        darkBackground.transform.position = UIController.transform.position + new Vector3(0, 0, 0.1f);

		// The mask sits 0.1 along z from the controller, toward the screens below it, which were
		// pushed at larger local z; its alpha then fades up to DARK_BG_ALPHA.
		TweenAlpha.Begin (darkBackground.transform.GetChild(0).gameObject, DARK_BG_FADE_DURATION, DARK_BG_ALPHA);
    }

	public void DarkMaskTweenFinished(UITweener tween)
	{
		// Runs when a fade-out tween ends and turns off the whole mask, not only its alpha.
		darkBackground.enabled = false;
		darkBackground.gameObject.GetComponent<UITransitionNoMove>().enabled = false;
		darkBackground.gameObject.SetActive(false);
	}

	public UIControlBase DeepLinkToScreen(string location, bool isStarting)
	{
		// Opens a screen from a location such as "inbox", "store" or "map/node"; null or empty
		// input returns null. If the map is already on top, the map controller is steered directly
		// and returned; otherwise the map is opened with a property for it to read.
		if (string.IsNullOrEmpty(location)) return null;

		// For example, "map/forest/extra" splits into three tokens: "map" picks the branch,
		// "forest" becomes the node, and the rest is ignored.
		string[] tokens = location.Split('/');
		if (tokens[0] == DEEPLINK_INBOX)
		{
			if (CurrentScreen != null && CurrentScreen.ScreenType == ScreenType.ST_Map)
			{
				UIControlMap.Instance.ObBtnInBox();
				return UIControlMap.Instance;
			}

			Dictionary<string, string> properties = new Dictionary<string, string>();
			properties.Add("ShowInbox", "T");
			return Instance.GoToScreen(ScreenType.ST_Map, false, properties, "DeepLinkInBox");
		}
		else if (tokens[0] == DEEPLINK_STORE)
		{
			// On the map, the store is pushed over it with a dark mask unless the map is in a
			// transition; either way the map controller is returned, not the store.
			if (CurrentScreen != null && CurrentScreen.ScreenType == ScreenType.ST_Map)
			{
				// We shouldn't have this double-open situation, but we will check just the same.
				if (!UIControlMap.Instance.isInTransition)
					Instance.GoToScreen(ScreenType.ST_Store, true, null, "DeepLinkStore");
				return UIControlMap.Instance;
			}

			Dictionary<string, string> properties = new Dictionary<string, string>();
			properties.Add("ShowStore", "T");
			return Instance.GoToScreen(ScreenType.ST_Map, false, properties, "DeepLinkStore");
		}
		else if (tokens[0] == DEEPLINK_MAP)
		{
			// "map" with no node name returns null without navigating or logging.
			if (tokens.Length < 2) return null;

			// If map is already CurrentScreen then we can't control it.
			if (CurrentScreen != null && CurrentScreen.ScreenType == ScreenType.ST_Map)
			{
				UIControlMap.Instance.SetLookAtLocation(tokens[1]);
				return UIControlMap.Instance;
			}
			
			Dictionary<string, string> properties = new Dictionary<string, string>();
			properties.Add("NodeLocation", tokens[1]);
			return Instance.GoToScreen(ScreenType.ST_Map, false, properties, "DeepMapNode");
		}
		else
		{
			// Any other first token logs an error and returns null.
			notify.Error("Unknown deeplinking location = " + location);
		}

		return null;
	}

	/* Returns true if we should log the screenview. For now this is maintained in a blacklist*/
	public static bool ShouldLogPageView(ScreenType st)
	{
        // Blacklist: the six listed types never produce a page-view event; every other type does,
        // including ST_None.
        if (st == ScreenType.ST_Level
            || st == ScreenType.ST_Map 
            || st == ScreenType.ST_LevelResultsWin 
            || st == ScreenType.ST_LevelResultsLose
            || st == ScreenType.ST_PreLevel
            || st == ScreenType.ST_LanguageSelection)

			return false;
		else
			return true;
	}
	
	/* Returns true if we should log the navigation action. For now this is maintained in a whitelist*/
	private bool ShouldLogNavigation(string buttonName)
	{
		// Exact-match whitelist; GoToScreen's default empty button name never matches, so calls
		// made without a button name log no navigation action.
		if (   buttonName == "OutOfMoveEnd"
			|| buttonName == "Replay" 
			|| buttonName == "MainPlay"
			|| buttonName == "PreLevelClose"
			|| buttonName == "PreLevelPlay"
			|| buttonName == "GamePause"
			|| buttonName == "level_novicefence"
			|| buttonName == "level_nottoscale"
			|| buttonName == "level_new_handbag"
			|| buttonName == "MapExit"
			|| buttonName == "level_crate_hand"
			|| buttonName == "level_novice_crate"
			|| buttonName == "MainSettings"
			|| buttonName == "level_first_crate"
			|| buttonName == "MapEnergy"
			|| buttonName == "LostFocus"
			|| buttonName == "MapStore"
			|| buttonName == "MapInBox"
			|| buttonName == "SeedPacket"
            || buttonName ==  "WeedWhacker"
            || buttonName ==  "WildBlock"
            || buttonName ==  "ClearStack"
            || buttonName ==  "Telepathy"
			|| buttonName == "ResetProfile"
			|| buttonName == "ResetSuccess" 
			|| buttonName == "Legal" 
			|| buttonName == "level_bank_vault" 
			|| buttonName == "level_inducer"
			|| buttonName == "PreLevelExit" 
			|| buttonName == "SettingsLanguage" )
			return true;
		else
			return false;
	}
	
    /// <summary>
    /// Entry point for navigation. It resolves the current top as the source type, sends analytics,
    /// then dispatches: most types push one screen with the given mask flag and properties, and
    /// some clear or partly pop the stack first. It returns the main new screen, or null for
    /// ST_LeaderBoard and for any type without a case.
    /// </summary>
    public UIControlBase GoToScreen(ScreenType screenType, bool toShowDarkMask = false, Dictionary<string, string> propertyList = null, string buttonName = "")
    {
        UIControlBase retval = null;

        ScreenType from = ScreenType.ST_None;
		if (screenStack != null && screenStack.Count > 0)
		{
			UIControlBase controllingScreen = screenStack.Peek().screenController;
			if (controllingScreen != null)
			{
				// Component.name is the object's name, so an unmapped top-screen name resolves to
				// ST_None and logs an error.
				from = this.screenNameToScreenType(controllingScreen.name);
			}
		}

		if (ShouldLogNavigation(buttonName))
			AnalyticsManager.LogNavigationAction(buttonName, from.ToString(), screenType.ToString(), string.Empty);

        // The page view is logged under the destination type's enum name.
        if (ShouldLogPageView(screenType))
			AnalyticsManager.LogPageView(screenType+"", string.Empty, string.Empty);
		

        switch (screenType)
        {
            case ScreenType.ST_MainMenu:
                return GoToMainMenu(propertyList);
            case ScreenType.ST_Map:
                return GoToMap(propertyList);
            case ScreenType.ST_PreLevel:
                // Unless geo beta is on, the leaderboard is pushed first so it sits under the
                // pre-level screen; the mask is then moved behind the leaderboard so that both
                // screens show above it. The pre-level controller is returned.
                UIControlBase leaderboard = null;
                if (!AppController.IsGeoBeta()) {
                    leaderboard = AddScreen(ScreenType.ST_LeaderBoard, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
                }
                retval = AddScreen(ScreenType.ST_PreLevel, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
                if(leaderboard) ShowDarkMask(leaderboard);
                return retval;
            case ScreenType.ST_Level:
                return GoToLevel(propertyList);
            case ScreenType.ST_LevelResultsWin:
                retval = AddScreen(ScreenType.ST_LevelResultsWin, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
                return retval;
            case ScreenType.ST_LevelResultsLose:
                retval = AddScreen(ScreenType.ST_LevelResultsLose, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
                // Here the leaderboard goes on top of the lose-results screen, yet the results
                // controller is returned.
                if (!AppController.IsGeoBeta()) {
                    AddScreen(ScreenType.ST_LeaderBoard, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
                }
                return retval;
            case ScreenType.ST_LoadHiResUI:
                return AddScreen(ScreenType.ST_LoadHiResUI, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_LoadFont:
                return AddScreen(ScreenType.ST_LoadFont, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_Store:
                return AddScreen(ScreenType.ST_Store, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_LeaderBoard:
                // This case breaks out of the switch, so the call returns null even though the
                // leaderboard was pushed.
                AddScreen(ScreenType.ST_LeaderBoard, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
                break;
            case ScreenType.ST_PowerupPreview:
                return GotoPowerupPreview(toShowDarkMask, propertyList);
            case ScreenType.ST_PowerupPreviewLong:
                notify.Warning("!!!!  Please use ST_PowerupPreviewLong instead  !!!");
                return AddScreen(ScreenType.ST_PowerupPreviewLong, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_CoinStore:
                return AddScreen(ScreenType.ST_CoinStore, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_Energy:
                return AddScreen(ScreenType.ST_Energy, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_Messages:
                return AddScreen(ScreenType.ST_Messages, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_Quality:
                return AddScreen(ScreenType.ST_Quality, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_Settings:
                return AddScreen(ScreenType.ST_Settings, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_AskFriends:
                return AddScreen(ScreenType.ST_AskFriends, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_GetMoreEnergyShort:
                return AddScreen(ScreenType.ST_GetMoreEnergyShort, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_GetMoreEnergyLong:
                return AddScreen(ScreenType.ST_GetMoreEnergyLong, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_GetMoreEnergyWithoutPurchase:
                return AddScreen(ScreenType.ST_GetMoreEnergyWithoutPurchase, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_Gating:
                return AddScreen(ScreenType.ST_Gating, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_Letters:
                return AddScreen(ScreenType.ST_Letters, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_Pause:
                return AddScreen(ScreenType.ST_Pause, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_OuttaCoins:
                return AddScreen(ScreenType.ST_OuttaCoins, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_OuttaEnergy:
                return AddScreen(ScreenType.ST_OuttaEnergy, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_OuttaMoves:
                return AddScreen(ScreenType.ST_OuttaMoves, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_LevelEditor:
                return AddScreen(ScreenType.ST_LevelEditor, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_Splash:
                return AddScreen(ScreenType.ST_Splash, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_PromptSmall:
                return AddScreen(ScreenType.ST_PromptSmall, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_PromptMedium:
                return AddScreen(ScreenType.ST_PromptMedium, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_PromptLarge:
                return AddScreen(ScreenType.ST_PromptLarge, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_Cinematic:
                return GoToCinematic(propertyList);
            case ScreenType.ST_LanguageSelection:
                return AddScreen(ScreenType.ST_LanguageSelection, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_HDDownload:
                // The current top is popped first, so the download screen replaces it instead of
                // stacking over it.
                PopScreen();
                return AddScreen(ScreenType.ST_HDDownload, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_Legal:
                return AddScreen(ScreenType.ST_Legal, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_MapPresent:
                return AddScreen(ScreenType.ST_MapPresent, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_PresentInGame:
                return AddScreen(ScreenType.ST_PresentInGame, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_PurchaseSucceed:
                return AddScreen(ScreenType.ST_PurchaseSucceed, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_PowerUpInfomation:
                return AddScreen(ScreenType.ST_PowerUpInfomation, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_ResetConfirmation:
                return AddScreen(ScreenType.ST_ResetConfirmation, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_RateThisApp:
                return AddScreen(ScreenType.ST_RateThisApp, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
            case ScreenType.ST_PromptLoading:
                return AddScreen(ScreenType.ST_PromptLoading, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
        }
        return retval;
    }

    /// <summary>
    /// PushScreen shows the screen on the stack; StraightToCache loads the screen but parks it in
    /// the cache without enabling it.
    /// </summary>
    private enum AddScreenBehavior
    {
        PushScreen,
        StraightToCache
    }
    private UIControlBase AddScreen(ScreenType screenType, bool toShowDarkMask, Dictionary<string, string> propertyList, AddScreenBehavior behavior = AddScreenBehavior.PushScreen)
    {
        // Takes a screen object from the cache or builds it by mapped name through UIBuilder, then
        // pushes it or parks it. StraightToCache on a type that is already cached returns the
        // cached controller and changes nothing.
        UIControlBase retval = null;

        // screen already exists and we are just supposed to cache it.
        if (behavior == AddScreenBehavior.StraightToCache && screenCache.ContainsKey(screenType))
            return screenCache[screenType].GetComponent<UIControlBase>();

		// getScreenFromCache removes the entry, so a screen taken from the cache is reachable
		// again only once it is pushed or cached.
		GameObject errorPopupPrefab = getScreenFromCache(screenType);
		if (errorPopupPrefab == null)
			errorPopupPrefab = UIBuilder.Instance.buildScreen(ScreenTypeToScreenName(screenType));

		if (errorPopupPrefab != null)
			retval = errorPopupPrefab.GetComponent<UIControlBase>();
		
		// Now do something special with the new screen
		switch (behavior) {
			case AddScreenBehavior.PushScreen:
				PushScreen(retval, propertyList, toShowDarkMask);
				break;
			case AddScreenBehavior.StraightToCache:
				// copy and load, but don't enable
		        retval.ScreenType = this.screenNameToScreenType(retval.gameObject.name);
		        if (!retval.isLoaded)
		        {
		            retval.LoadUI(propertyList);
		        }
                cacheScreen(retval);
				break;
		}
		return retval;
    }

    private UIControlBase GotoPowerupPreview(bool toShowDarkMask = false, Dictionary<string, string> propertyList = null)
    {
        // The long preview is chosen only when the POWERUP_PURCHASE_OPTIONS parameter is exactly
        // "BOTH"; any other value, including the "LOW" fallback passed here, gives the short
        // preview.
        string powerupPurchaseOptions = GameData.GetGameParameterString(GameParameters.POWERUP_PURCHASE_OPTIONS, "LOW");

        if (powerupPurchaseOptions == "BOTH")
            return AddScreen(ScreenType.ST_PowerupPreviewLong, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
        else
            return AddScreen(ScreenType.ST_PowerupPreview, toShowDarkMask, propertyList, AddScreenBehavior.PushScreen);
    }
    
    private UIControlBase GoToMainMenu(Dictionary<string, string> propertyList)
    {
        // The main menu always starts from an empty stack and never uses the mask.
        ClearScreenStack();
        return AddScreen(ScreenType.ST_MainMenu, false, propertyList);
    }

    private UIControlBase GoToMap(Dictionary<string, string> propertyList)
    {
        // top the stack? This would go back to the map i think, depending on the stack.
        ClearScreenStack();
        HideDarkMask();
        // PreLevel and LeaderBoard are built into the cache with empty properties, so the next
        // ST_PreLevel request takes both from the cache instead of building them. The map itself
        // is pushed without the mask.
        AddScreen(ScreenType.ST_PreLevel, false, new Dictionary<string, string>(), AddScreenBehavior.StraightToCache);
        AddScreen(ScreenType.ST_LeaderBoard, false, new Dictionary<string, string>(), AddScreenBehavior.StraightToCache);
        return AddScreen(ScreenType.ST_Map, false, propertyList);
    }
    
    private UIControlBase GoToLevel(Dictionary<string, string> propertyList)
    {
        // If a level screen is already stacked, everything above it is popped and it is re-enabled
        // with the new properties without reloading. If not, PopScreenAbove has emptied the stack
        // and a new level screen is pushed.
        UIControlBase controller = PopScreenAbove(ScreenType.ST_Level);
        // The mask fades out in both cases, because the level screen is never pushed with it.
        HideDarkMask();
        
        if (controller)
            controller.EnableUI(propertyList);
        else
            controller = AddScreen(ScreenType.ST_Level, false, propertyList);
        return controller;
    }
    
    private UIControlBase GoToSplash(Dictionary<string, string> propertyList)
    {
        // Pushes the splash on top of the existing stack, without the mask.
        return AddScreen(ScreenType.ST_Splash, false, propertyList);
    }

	private UIControlBase GoToCinematic(Dictionary<string, string> propertyList)
	{
		// Cinematics start from an empty stack.
		ClearScreenStack();
		return AddScreen(ScreenType.ST_Cinematic, false, propertyList);
	}

    private string ScreenTypeToScreenName(ScreenType screenType)
    {
        // Maps a type to the object name that UIBuilder builds and that stackContains and
        // screenNameToScreenType compare against; types without a case return an empty string.
        string retval = string.Empty;
        switch (screenType)
        {
            case ScreenType.ST_MainMenu:
                retval = "Title";
                break;
            case ScreenType.ST_Map:
                retval = "Map";
                break;
            case ScreenType.ST_PreLevel:
                retval = "PreLevel";
                break;
            case ScreenType.ST_Level:
                // The in-game name depends on UIControlInGame.version: 2 selects "InGameV2", and
                // any other value keeps "InGame".
                retval = "InGame";
                switch(UIControlInGame.version) {
					case 1:
						break;
					case 2:
						retval = "InGameV2";
						break;
                }
                break;
            case ScreenType.ST_LevelResultsWin:
                retval = "LevelResultsWin";
                break;
            case ScreenType.ST_LevelResultsLose:
                retval = "LevelResultsLose";
                break;
            case ScreenType.ST_LoadHiResUI:
                retval = "LoadHiResUI";
                break;
            case ScreenType.ST_LoadFont:
                retval = "LoaderFont";
                break;
            case ScreenType.ST_LeaderBoard:
                retval = "Leaderboard";
                break;
            case ScreenType.ST_Store:
                retval = "Store";
                break;
            case ScreenType.ST_PowerupPreview:
                retval = "PowerupPreview";
                break;
            case ScreenType.ST_PowerupPreviewLong:
                retval = "PowerupPreviewLong";
                break;
            case ScreenType.ST_CoinStore:
                retval = "CoinStore";
                break;
            case ScreenType.ST_Energy:
                retval = "CoinStore";
                break;
            case ScreenType.ST_Messages:
                retval = "Messages";
                break;
            case ScreenType.ST_Quality:
                retval = "Quality";
                break;
            case ScreenType.ST_Settings:
                retval = "Settings";
                break;
            case ScreenType.ST_AskFriends:
                retval = "AskFriends";
                break;
            case ScreenType.ST_GetMoreEnergyShort:
                // In geo beta builds the three energy screens use their GEO names, and
                // ST_OuttaEnergy below resolves to the same GEO long-energy name.
                if(AppController.IsGeoBeta())
                    retval = "GetMoreEnergyShortGEO";
                else
                    retval = "GetMoreEnergyShort";
                break;
            case ScreenType.ST_GetMoreEnergyLong:
                if(AppController.IsGeoBeta())
                    retval = "GetMoreEnergyLongGEO";     
                else
                    retval = "GetMoreEnergyLong";
                break;
            case ScreenType.ST_GetMoreEnergyWithoutPurchase:
                if(AppController.IsGeoBeta())
                    retval = "GetMoreEnergyWithoutPurchaseGEO";
                else
                    retval = "GetMoreEnergyWithoutPurchase";
                break;
            case ScreenType.ST_Gating:
                retval = "Gating";
                break;
            case ScreenType.ST_Letters:
                retval = "Letters";
                break;
            case ScreenType.ST_Pause:
                retval = "Pause";
                break;
            case ScreenType.ST_OuttaCoins:
                retval = "OuttaCoins";
                break;
            case ScreenType.ST_OuttaEnergy:
                if(AppController.IsGeoBeta())
                    retval = "GetMoreEnergyLongGEO";
                else
                    retval = "OuttaEnergy";
                break;
            case ScreenType.ST_LevelEditor:
                retval = "LevelEditor";
                break;
            case ScreenType.ST_OuttaMoves:
                retval = "OuttaMoves";
                break;
            case ScreenType.ST_Splash:
                retval = "Splash";
                break;
            case ScreenType.ST_PromptSmall:
                retval = "PromptSmall";
                break;
            case ScreenType.ST_PromptMedium:
                retval = "PromptMedium";
                break;
            case ScreenType.ST_PromptLarge:
                retval = "PromptLarge";
                break;
            case ScreenType.ST_Cinematic:
                retval = "Cinematics";
                break;
            case ScreenType.ST_LanguageSelection:
                retval = "LanguageSelection";
                break;
            case ScreenType.ST_Legal:
                retval = "Legal";
                break;
            case ScreenType.ST_MapPresent:
                retval = "MapPresent";
                break;
            case ScreenType.ST_PresentInGame:
                retval = "PresentInGame";
                break;
            case ScreenType.ST_HDDownload:
                retval = "HDAssetDownload";
                break;
            case ScreenType.ST_PurchaseSucceed:
                retval = "PurchaseSucceed";
                break;
            case ScreenType.ST_PowerUpInfomation:
                retval = "PowerupInfo";
                break;
            case ScreenType.ST_ResetConfirmation:
                retval = "ResetConfirmation";
                break;
            case ScreenType.ST_RateThisApp:
                retval = "RateThisApp";
                break;
            case ScreenType.ST_PromptLoading:
                retval = "PromptLoading";
                break;
        }
        return retval;
    }

    private ScreenType screenNameToScreenType(string screenName)
    {
        // Reverse lookup that runs ScreenTypeToScreenName on each enum value and returns the first
        // match, so when two types share a name the result follows enum order. Value 0 is never
        // returned by a match, and a name with no match logs an error and gives ST_None.
        foreach (ScreenType storeStatus in Enum.GetValues(typeof(ScreenType)))
        {
            if ((int)storeStatus == 0)
                continue;

            if (screenName == ScreenTypeToScreenName(storeStatus))
                return storeStatus;
        }
        notify.Error("Didn't find screen type associated with this sceen name.");
        return ScreenType.ST_None;
    }

    // Updates the UIButtonMessage Target to be that of the rootObj. Used for UIControllers that add additional children with their own buttons
    // that don't pass their own buttons as the target object.
    public static void SetEventMessageObjectAsRoot(GameObject rootObj)
    {
        // Without arguments, GetComponentsInChildren includes rootObj itself but skips inactive
        // objects, so buttons under inactive children keep their old target.
        UIButtonMessage[] buttons = rootObj.GetComponentsInChildren<UIButtonMessage>();
        foreach (UIButtonMessage btn in buttons)
        {
            btn.target = rootObj;
        }
    }

    public static void ShowPurchaseFailedPrompt(string msgKey, UIPromptButtonCallback okcallback)
    {
        // show the prompt screen
        Dictionary<string, string> properties = new Dictionary<string, string>();
        // Pushes a medium prompt with an OK button and the given message key over the mask. The
        // same callback serves OK and close, so both ways of dismissing it run the callback; the
        // cast requires the medium prompt's controller to be a UIControlPrompt.
        properties.Add("showOK", "1");
        properties.Add("messageKey", msgKey);
        UIControlPrompt screen = (UIControlPrompt)Instance.GoToScreen(ScreenType.ST_PromptMedium, true, properties);
        screen.onOkCallback = okcallback;
        screen.onCloseCallback = okcallback;
    }

    public static UIElementLoading ShowLoadingIcon(UIControlBase addLoadingTo)
    {
        if (addLoadingTo != null)
        {
            // Loads the gear prefab from Resources on each call and parents it under the given
            // screen at local z -400 with unit scale; a null screen returns null without creating
            // anything.
            GameObject loadingPrefab = Instantiate(Resources.Load("UIElementPrefabs/PanelGearHandle")) as GameObject;
            UIElementLoading loadingIcon = loadingPrefab.GetComponent<UIElementLoading>();
            loadingIcon.transform.parent = addLoadingTo.transform;
            loadingIcon.transform.localScale = Vector3.one;
            loadingIcon.transform.localPosition = new Vector3(0, 0, -400f);
            loadingIcon.Enable(null);
            return loadingIcon;
        }
        return null;
    }

    public static void HideLoadingIcon(UIElementLoading loadingIcon)
    {
        // Null is accepted and ignored.
        if (loadingIcon != null)
        {
            loadingIcon.Unload();
        }
    }

    public static void ShowNoInternetPrompt()
    {
        // Show No Internet Prompt
        Dictionary<string, string> properties = new Dictionary<string, string>();
        // Medium prompt with an OK button and the NEED_INTERNET key, shown over the dark mask.
        properties.Add("showOK", "1");
        properties.Add("messageKey", "NEED_INTERNET");
        Instance.GoToScreen(ScreenType.ST_PromptMedium, true, properties);
    }

    public static bool CheckInternetAndPrompt(bool popscreen = false)
    {
        // Returns true whenever Unity reports any reachability. When it reports none, the method
        // optionally pops the top screen, then shows the no-internet prompt and returns false.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (popscreen)
                Instance.PopScreen();
            ShowNoInternetPrompt();
            return false;
        }
        return true;
    }

    public static bool IsEmailAccountAvailable()
    {
        // Asks the Android activity for its account count through the Java bridge. The result is
        // false only when the count is exactly 0, and stays true when the Java instance is
        // missing; the using block disposes the class reference.
        bool ret = true;
        using (AndroidJavaClass msAndroidPlayerClass = new AndroidJavaClass("com.cytera.matchstacker.MatchStackerActivity"))
        {
            if (msAndroidPlayerClass != null)
            {
                AndroidJavaObject instance = msAndroidPlayerClass.CallStatic<AndroidJavaObject>("getInstance");
                if (instance != null)
                {
                    int count = instance.Call<int>("getNumberOfAccounts");
                    if (count == 0)
                    {
                        ret = false;
                    }
                }
                else
                {
                    notify.Error("getInstance JAVA Object MISSING");
                }
            }
            else
            {
                notify.Error("com.cytera.matchstacker.MatchStackerActivity  CLASS MISSING");
            }
        }
        return ret;
    }

    #region ScreenCaching stuff
    GameObject getScreenFromCache(ScreenType t)
    {
        // Hands out a cached screen: it is reattached under the object named "Anchor", placed at
        // local zero with the anchor's local scale, and removed from the cache so the caller owns
        // it.
        if (screenCache.ContainsKey(t))
        {
            notify.Info("getScreenFromCache: " + t + " (is in cache!)");
            GameObject ret = screenCache[t];
            // GameObject.Find looks the anchor up by name on every call and finds only active
            // objects.
            GameObject anchor = GameObject.Find("Anchor");
            ret.transform.parent = anchor.transform;
            ret.transform.localPosition = Vector3.zero;
            ret.transform.localScale = anchor.transform.localScale;

            screenCache.Remove(t);
            return ret;
        }
        else
        {
            notify.Info("getScreenFromCache: " + t + " (NOT in cache)");
            return null;
        }
    }
    bool cacheScreen(UIControlBase ui)
    {
        // Only whitelisted types not already cached are kept. The caller destroys the others when false is returned.
        if (!screenCacheWhiteList.Contains(ui.ScreenType) || screenCache.ContainsKey(ui.ScreenType))
        {
            return false;
        }

        notify.Info("caching screen " + ui.ScreenType);
        // The screen is parked under screenCacheRoot and disabled but stays loaded, so a later
        // PushScreen skips LoadUI and only calls EnableUI.
        if (screenCacheRoot != null)
        {
            ui.gameObject.transform.parent = screenCacheRoot.transform;
        }
        else
        {
            notify.Warning("Please set screenCacheRoot in UIManagerMS");
        }

        ui.DisableUI();
        // The type is not yet cached here, so Add cannot meet an existing key. Only one instance
        // of each whitelisted type is kept off the stack at a time.
        screenCache.Add(ui.ScreenType, ui.gameObject);
        return true;
    }
    #endregion
}
