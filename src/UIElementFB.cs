/*
 * Drives a Facebook connect button. UpdateConnectState sets its label or visibility from the
 * connection state, and OnFBConnect logs in, logs out or shows a no-internet prompt. Login results
 * arrive in SignedInHandler, which updates the button, sends the configured message to
 * callBackScript and refreshes the title screen's Facebook status. isClicked blocks repeat presses
 * while a login or prompt is pending; SignedInHandler, OnOKPressed or a logout clears it. In
 * toggle mode the label switches between connect and logout; otherwise the button hides itself
 * once connected.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIElementFB : UIElementBase
{
    private static Notify notify;
    public UISysFontLabel detailTextLabel;
    public UITemplatedButton textOnButton;

    public bool showDetail = true;

    /// <summary>
    /// Message names sent to callBackScript: callbackClickedMethod when a press starts, and
    /// callBackMethod with true on success or logout and with false on failure or dismissal.
    /// </summary>
    public string callBackMethod = string.Empty;
    public string callbackClickedMethod = string.Empty;
    public MonoBehaviour callBackScript;

    bool isClicked = false;
    bool toggle = false;

    /// <summary>
    /// Static, so SignedInHandler checks whichever location was last passed to UpdateConnectState
    /// by any instance.
    /// </summary>
    public static string location = string.Empty;

    /// <summary>
    /// Used only to allow showing the button again in non-toggle mode while disconnected; it never
    /// hides the button.
    /// </summary>
    private bool shouldShowFBButton = true;

    protected override void Awake()
    {
        if (notify == null) notify = new Notify(GetType().Name);
        base.Awake();
    }

    /// <summary>
    /// Does not call the base Init; it only removes the detail label when showDetail is off.
    /// </summary>
    public override void Init(Dictionary<string, string> propertyList)
    {
        if (!showDetail && detailTextLabel != null)
            Destroy(detailTextLabel.gameObject);
    }

    public void UpdateConnectState(string btnlocation, bool istoggle)
    {
        location = btnlocation;
        toggle = istoggle;

        notify.Info("User " + ((FacebookSELLARIA.Instance.IsConnected) ? "logged in." : "not logged in yet."));
        if (FacebookSELLARIA.Instance != null)
        {
            if (FacebookSELLARIA.Instance.IsConnected)
            {
                if (toggle)
                {
                    if (textOnButton != null)
                    {
                        textOnButton.setText("FACEBOOK_LOGOUT");
                    }
                    else
                    {
                        notify.Warning("FB buttn doesn't have text!!");
                    }
                }
                else
                {
                    // Without toggle, a connected user never sees the button.
                    NGUITools.SetActive(this.gameObject, false);
                }

            }
            else
            {
                if (toggle)
                {
                    if (textOnButton != null)
                    {
                        textOnButton.setText("CONNECT");
                    }
                    else
                    {
                        notify.Warning("FB buttn doesn't have text!!");
                    }
                }

                else
                {
                    if (shouldShowFBButton)
                    {
                        NGUITools.SetActive(this.gameObject, true); 
                    }
                }
            }
        }
    }

    public void SetDetail(string t)
    {
        if (detailTextLabel != null) detailTextLabel.Text = t;
    }

    //Send FB connect to FacebookSELLARIA
    public void OnFBConnect()
    {
        // Presses during a screen transition are ignored and leave isClicked unchanged.
        if (controller.isInTransition) return;

        if (!isClicked)
        {

            if (callBackScript != null && callbackClickedMethod != string.Empty)
                callBackScript.SendMessage(callbackClickedMethod, true);

            isClicked = true;

            // check if the internet is reachable
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                //bypass facebook log in steps
                Dictionary<string, string> propertyList = new Dictionary<string, string>();
                // With no network, login is skipped and a medium OK prompt shows NEED_INTERNET;
                // both OK and close go to OnOKPressed, which clears isClicked.
                propertyList.Add("showOK", "1");
                propertyList.Add("messageKey", "NEED_INTERNET");
                UIControlPrompt prompt = (UIControlPrompt)UIManagerMS.Instance.GoToScreen(
                ScreenType.ST_PromptMedium, true, propertyList);

                prompt.onOkCallback = OnOKPressed;
                prompt.onCloseCallback = OnOKPressed;
            }
            else if (toggle)
            {
                if (FacebookSELLARIA.Instance.IsConnected)
                {
                    // Logout has no callback here, so the label, isClicked, the title and settings
                    // buttons and the callback are all updated right away.
                    FBBHVRManager.Logout();

                    if (textOnButton != null)
                        textOnButton.setText("CONNECT");

                    isClicked = false;

                    if (UIControlTitle.Instance != null)
                    {
                        UIControlTitle.Instance.UpdateFBStatus();
                    }
                    if (UIControlSettings.Instance)
                    {
                        UIControlSettings.Instance.FBUI.UpdateConnectState(string.Empty, true);
                    }
                    if (callBackScript != null && callBackMethod != string.Empty)
                        callBackScript.SendMessage(callBackMethod, true);
                }
                else
                {
                    // The login result arrives in SignedInHandler, which clears isClicked.
                    FBBHVRManager.Login(location, SignedInHandler);
                }
            }
            else
            {
                FBBHVRManager.Login(location, SignedInHandler);
            }
        }
    }

    void SignedInHandler(FacebookSELLARIA.LoginResult result)
    {
        isClicked = false;
        if (result == FacebookSELLARIA.LoginResult.Success)
        {
            // On success on any platform except Android, a login started anywhere other than the
            // main menu or settings sends the user to the main menu and returns early, which skips
            // the callback and the title status refresh.
            if ((Application.platform != RuntimePlatform.Android) &&
                    !System.String.Equals(UIElementFB.location, ScreenType.ST_MainMenu.ToString()) &&
                    !System.String.Equals(UIElementFB.location, ScreenType.ST_Settings.ToString()))
            {
                UIManagerMS.Instance.GoToScreen(ScreenType.ST_MainMenu, false);
                return;
            }
            else
            {
                if (toggle)
                {
                    if (textOnButton != null)
                    {
                        textOnButton.setText("FACEBOOK_LOGOUT");
                    }
                }
                else
                {
                    if (this.gameObject != null)
                    {
                        this.gameObject.SetActive(false);
                    }
                }
            }

            if (callBackScript != null && callBackMethod != string.Empty)
                callBackScript.SendMessage(callBackMethod, true);
        }
        else
        {
            // On failure the callback gets false and a small CONNECTION_FAILED prompt is shown;
            // isClicked was already cleared above.
            if (callBackScript != null)
                callBackScript.SendMessage(callBackMethod, false);

            Dictionary<string, string> propertyList = new Dictionary<string, string>();
            propertyList.Add("showOK", "1");
            propertyList.Add("messageKey", "CONNECTION_FAILED");
            UIManagerMS.Instance.GoToScreen(ScreenType.ST_PromptSmall, true, propertyList);
        }
        if (UIControlTitle.Instance != null)
        {
            UIControlTitle.Instance.UpdateFBStatus();
        }
    }

    /// <summary>
    /// Prompt callback for the offline case: hides the dark mask, allows another press and reports
    /// failure to the callback.
    /// </summary>
    public void OnOKPressed()
    {
        UIManagerMS.Instance.HideDarkMask();
        isClicked = false;
        if (callBackScript != null)
            callBackScript.SendMessage(callBackMethod, false);
    }

    public bool ShowFBButton
    {
        get
        {
            return shouldShowFBButton;
        }
        set
        {
            shouldShowFBButton = value;
        }
    }

    public override Dictionary<string, string> WriteAttributesToDictionary()
    {
        Dictionary<string, string> attributes = base.WriteAttributesToDictionary();

        // Flags are written as 1 or 0; ReadAttributesFromDictionary treats only 1 as true.
        attributes.Add("showDetailText", ((showDetail) ? 1 : 0).ToString());
        attributes.Add("toggle", ((toggle) ? 1 : 0).ToString());

        return attributes;
    }

    public override void ReadAttributesFromDictionary(Dictionary<string, string> attributes)
    {
        // Does not call the base reader; it sets position, scale and name itself. showDetailText
        // must be present, while toggle is optional and keeps its current value when absent.
        transform.localPosition = StringUtils.stringToVector3(attributes["localPosition"]);
        transform.localScale = StringUtils.stringToVector3(attributes["localScale"]);
        this.name = attributes["name"];

        showDetail = (System.Convert.ToInt16(attributes["showDetailText"]) == 1) ? true : false;

        if (attributes.ContainsKey("toggle"))
        {
            toggle = (System.Convert.ToInt16(attributes["toggle"]) == 1) ? true : false;
        }
    }
}
