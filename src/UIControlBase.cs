/*
 * Base for screens. LoadUI collects every UIElementBase below this object into Elements by name,
 * sets itself as their controller and initializes them, then picks up the optional loading icon
 * and the two slide transitions. Elements are looked up by name, with a versioned name tried
 * first. The transition helpers widen each slide to at least a full screen width before playing
 * it. Closing asks UIManagerMS to pop the screen unless a transition is running. ixnefenUIName,
 * which defaults to the object name, is the scope for localized string lookups.
 */
using UnityEngine;
using System.Collections.Generic;

//Base class for loading UI visual elements and themes
//Call LoadUI when you push an UI item into the screen
//Call UnloadUI when you pop an UI item out of the screen
public class UIControlBase : MonoBehaviour {
	public bool isLoaded = false;
	/// <summary>
	/// When above zero, FindElement first looks for names suffixed with "_" and this number.
	/// </summary>
	public int versionNum = 0;
	/// <summary>
	/// Keyed by element game object name; a later element with a duplicate name overwrites the
	/// earlier one.
	/// </summary>
	public Dictionary<string, UIElementBase> Elements = new Dictionary<string, UIElementBase>();
    public string ixnefenUIName = string.Empty;
    protected IScreenTransition screenTransition;
    protected IScreenTransition stackedTransition;
    protected GameObject loadingIcon;
    protected ScreenType screenType;
    public bool isInTransition = false;
    public bool disableListeners = true;

    private static Notify notify = null;

    public virtual string GetUIIdentifier()
    {
        return ixnefenUIName;
    }

	protected virtual void Awake() {

        if (notify == null)
        {
            notify = new Notify(this.GetType().Name);
        }

        // Only an unset name is replaced, so a name set in the inspector is kept.
        if (ixnefenUIName == string.Empty)
        {
            ixnefenUIName = gameObject.name;
        }

    }

    protected void DisableAllListeners(GameObject gobj)
    {
        if (disableListeners)
        {
            // Turns off each AudioListener found under gobj, unless disableListeners is false.
            AudioListener[] listeners = gobj.GetComponentsInChildren<AudioListener>();
            foreach(AudioListener listener in listeners)
            {
                listener.enabled = false;
            }
        }
    }

	//Bind instance variables to UI components and register them
	public virtual void LoadUI(Dictionary<string, string> propertyList = null) {
		// Two passes: every element gets its controller and is registered before any Init runs, so
		// Init can already look up sibling elements through Elements.
		UIElementBase[] elements = gameObject.GetComponentsInChildren<UIElementBase>();
        foreach (UIElementBase item in elements)
		{
			item.Controller = this;
            if(item.name != string.Empty)
                Elements[item.name] = item;
        }
        foreach (UIElementBase item in elements)
        {
            item.Init(propertyList);
        }

        // Optional pieces are looked up without warnings. A missing icon or transition leaves its
        // field null, and the related calls fall back.
        loadingIcon = FindElementObject("PanelIconLoading", false);
        ShowLoadingIcon(false);
        DisableAllListeners(gameObject);

        screenTransition = FindElement("LoadTransition", false) as IScreenTransition;
        stackedTransition = FindElement("StackedTransition", false) as IScreenTransition;

        isLoaded = true;
	}

	//Destory UI components, remove bindings
	public virtual void UnloadUI() {
        UIElementBase[] elements = gameObject.GetComponentsInChildren<UIElementBase>();
		foreach (UIElementBase item in elements)
			Destroy(item.gameObject);

		// Elements is emptied too, so EnableUI afterwards reaches no elements until LoadUI runs
		// again.
		Elements.Clear();
		isLoaded = false;
	}

    public virtual void DisableUI()
    {
        gameObject.transform.gameObject.SetActive(false);
    }


	//Re-enable and relocalize the UI components, usually used in subclass OnUnstacked
	public virtual void EnableUI(Dictionary<string, string> propertyList = null) {
        isInTransition = false;
        gameObject.transform.gameObject.SetActive(true);
        // Only elements registered by LoadUI are re-enabled.
        foreach (KeyValuePair<string, UIElementBase> item in Elements)
            item.Value.Enable(propertyList);
	}

    public virtual void OnToBePoppedToTop(ScreenType prevTopType)
    {
        playStackedScreenTransition(false);
    }

    public virtual void OnPoppedToTop(ScreenType prevTopType) { }

    //Add any logic for UI that is being stacked, usually used in subclass OnStacked
    public virtual void OnStacked(ScreenType newTopType)
    {
        playStackedScreenTransition(true);
    }

    //Toggle Loading Icon
    public void ShowLoadingIcon(bool shouldShow)
    {
        if (loadingIcon != null)
        {
            loadingIcon.SetActive(shouldShow);

            // The dark background is placed 0.1 further along z than the icon.
            if (shouldShow && UIManagerMS.Instance.darkBackground)
            {
                var pos = loadingIcon.transform.position;
                pos.z += 0.1f;
                UIManagerMS.Instance.darkBackground.transform.position = pos;
            }
        }
    }

	//Find an UI by specific name, it might warning for missing or not found according to 'warnIfMissing' argument
    public UIElementBase FindElement(string elementName, bool warnIfMissing = true)
    {
        var name = elementName;
        if (versionNum > 0)
        {
            // E.g. versionNum 2 turns "LoadTransition" into "LoadTransition_2". The plain name is
            // the fallback, and the warning reports the versioned name.
            name = name + "_" + versionNum;
        }
        if (Elements.ContainsKey(name))
            return Elements[name];
        else
        {
            if (Elements.ContainsKey(elementName))
                return Elements[elementName];
            else
            {
                if (warnIfMissing)
                    notify.Warning("UI Element not found : " + name);
                return null;
            }
        }
    }

    public GameObject FindElementObject(string elementName, bool warnIfMissing = true)
    {
        UIElementBase elementBase = this.FindElement(elementName, warnIfMissing);

        if (elementBase)
            return elementBase.gameObject;

        return null;
    }

    public GameObject CreateElement(GameObject prefab)
    {
        GameObject go = Instantiate(prefab) as GameObject;
        // The prefab's world position is reused as the local position under this control, with
        // unit scale.
        Vector3 pos = prefab.transform.position;
        go.transform.parent = transform;
        go.transform.localPosition = pos;
        go.transform.localScale = Vector3.one;
        return go;
    }

    public virtual bool playScreenTransition(bool isScreenSlideIn, string callbackMethod = "")
    {
        UITransitionSimpleSlide animation = screenTransition as UITransitionSimpleSlide;
        if (animation != null)
        {
			Vector3 delta = animation.EndPos - animation.StartPos;
			// Horizontal travel shorter than the screen is widened to exactly one screen width,
			// keeping its sign; zero counts as negative. E.g. with width 1024, StartPos (0,0,0)
			// and EndPos (300,0,0) give delta.x 1024 and a new StartPos of (-724,0,0).
			if (Mathf.Abs(delta.x) < Screen.width)
			{
				delta.x = delta.x > 0 ? Screen.width : -1*Screen.width;
			}
			// The end stays fixed and the start moves, so the slide begins or ends a full screen
			// away.
			animation.StartPos = animation.EndPos - delta;
            animation.Play(isScreenSlideIn, callbackMethod);
            return true;
        }
        else
        {
            // Without a transition, the callback is sent right away so the caller's follow-up step
            // still runs.
            if (callbackMethod != string.Empty)
                transform.SendMessage(callbackMethod);
            notify.Warning("There is no screen transition object in this screen.");
            return false;
        }
    }

    public virtual bool playStackedScreenTransition(bool isScreenStacked, string callbackMethod = "")
    {
        UITransitionSimpleSlide animation = stackedTransition as UITransitionSimpleSlide;
        if (animation != null)
        {
        	Vector3 delta = animation.EndPos - animation.StartPos;
			if (Mathf.Abs(delta.x) < Screen.width)
			{
				delta.x = delta.x > 0 ? Screen.width : -1*Screen.width;
			}
			// Here the start stays fixed and the end moves, the reverse of playScreenTransition.
			animation.EndPos = animation.StartPos + delta;
            animation.Play(isScreenStacked, callbackMethod);
            return true;
        }
        else
        {
            if (callbackMethod != string.Empty)
                transform.SendMessage(callbackMethod);
            notify.Warning("There is no screen transition object in this screen.");
            return false;
        }
    }

    //Notified when player pressed 'back' button
    public virtual bool OnBtnClose()
    {
        // Close requests are refused while a transition is running.
        if (isInTransition)
        {
            return false;
        }
        UIManagerMS.Instance.ScreenWillBePopped(this);
        return true;
    }

    public virtual ScreenType ScreenType
    {
        get
        {
            return screenType;
        }
        set
        {
            screenType = value;
        }
    }

    public virtual void OnEscapeButtonClickedHigh()
    {
    }

    public virtual void OnEscapeButtonClickedLow()
    {
    }
}
