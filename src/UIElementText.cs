/*
 * Puts text on whichever of two label kinds is assigned, a UILabel and a UISysFontLabel, either as
 * raw text or looked up by key. After each change it asks a UITextResizer on the label's parent,
 * if there is one, to refit the text. When both labels are set, both are written.
 */
#define SHOW_WARNING
using System;
using UnityEngine;

public class UIElementText : UIElementBase
{
    public UISysFontLabel textLabel;
    public UILabel textUILabel;
    /// <summary>
    /// Static, so every instance shares one Notify, made by the first Awake that finds it null.
    /// </summary>
    private static Notify notify = null;

    protected override void Awake()
    {
        if (notify == null)
        {
            notify = new Notify(base.GetType().Name);
        }
        base.Awake();
    }

    public void SetText(string t)
    {
        // Only a warning; the method goes on, and with both labels null it changes nothing.
        if ((this.textUILabel == null) && (this.textLabel == null))
        {
            notify.Warning("UIElement Text all text objects are Null Object = " + base.name);
        }
        if (this.textUILabel != null)
        {
            this.textUILabel.text = t;
            if (this.textUILabel.transform.parent != null)
            {
                UITextResizer component = this.textUILabel.transform.parent.GetComponent<UITextResizer>();
                if (component != null)
                {
                    component.AdjustTextSize();
                }
            }
        }
        if (this.textLabel != null)
        {
            // A DMUILocalize on this label is disabled before raw text goes in; nothing here turns
            // it back on.
            DMUILocalize component = this.textLabel.gameObject.GetComponent<DMUILocalize>();
            if (component != null)
            {
                component.enabled = false;
            }
            this.textLabel.Text = t;
            if (this.textLabel.transform.parent != null)
            {
                UITextResizer resizer2 = this.textLabel.transform.parent.GetComponent<UITextResizer>();
                if (resizer2 != null)
                {
                    resizer2.AdjustTextSize();
                }
            }
        }
    }

    public void SetTextByKey(string key)
    {
        if (this.textUILabel != null)
        {
            // The key is resolved in the table named by the controller's UI identifier.
            this.textUILabel.text = TextManager.Instance.getString(base.controller.GetUIIdentifier(), key);
            if (this.textUILabel.transform.parent != null)
            {
                UITextResizer component = this.textUILabel.transform.parent.GetComponent<UITextResizer>();
                if (component != null)
                {
                    component.AdjustTextSize();
                }
            }
        }
        if (this.textLabel != null)
        {
            DMUILocalize component = this.textLabel.gameObject.GetComponent<DMUILocalize>();
            if (component != null)
            {
                // With a DMUILocalize present, the key is handed to it, and the direct lookup and
                // resize below are skipped.
                component.setKey(key, true);
            }
            else
            {
                this.textLabel.Text = TextManager.Instance.getString(base.controller.GetUIIdentifier(), key);
                if (this.textLabel.transform.parent != null)
                {
                    UITextResizer resizer2 = this.textLabel.transform.parent.GetComponent<UITextResizer>();
                    if (resizer2 != null)
                    {
                        resizer2.AdjustTextSize();
                    }
                }
            }
        }
    }
}
