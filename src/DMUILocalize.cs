/*
 * Looks up a translated string for the widget on the same object and writes it into whichever text
 * or sprite component is present. It runs again when the object is enabled or the language
 * changes. Awake records the starting position and font size, finds a text resizer on the parent
 * and localizes once. Localize takes its lookup scope from the nearest UIControlBase at or above
 * this object, and scales font size and vertical offset by the two static modifiers. setText and
 * localizeInEditor write a given string with no lookup, and UpdateSize shrinks a UISysFontLabel
 * until its text fits maxWidth and maxHeight.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class DMUILocalize : MonoBehaviour
{
    /// <summary>
    /// Lookup key. When empty, it is filled from the widget's current text on the first
    /// localization, so the authored text doubles as the key.
    /// </summary>
    public string key;

    /// <summary>
    /// Set once the ancestor search for uiControl has run, so the search happens only once, even
    /// when it finds nothing and uiControl stays null.
    /// </summary>
    private bool controlSearched;
    public UIControlBase uiControl;

    public bool shouldWrapText;
    private bool mStarted = false;
    private UISysFontLabel textLabel;

    /// <summary>
    /// Shared by all instances. Localize shifts each label up by its original font size times this
    /// value, e.g. 26 * 0.5 = 13 units above originalPos.
    /// </summary>
    public static float FontYOffsetModifier;

    private UITextResizer textResizer;

    public int defaultFontSize = 26;
    public float maxWidth = 120.0f;
    public float maxHeight = 40.0f;
    public int originalFontSize = 1;
    /// <summary>
    /// Shared multiplier applied to originalFontSize in Localize. The product is truncated, so 26 *
    /// 1.2 = 31.2 becomes 31.
    /// </summary>
    public static float FontScaleModifier = 1.0f;
    public Vector3 originalPos = Vector3.zero;

    /// <summary>
    /// Language of the last Localize or setText call. It is UNRECOGNIZED until then, so the first
    /// OnLocalize always re-localizes.
    /// </summary>
    private Language mLanguage = Language.UNRECOGNIZED;

    private void OnLocalize()
    {
        // Skips the lookup when the language has not changed since the last localization.
        if (mLanguage != TextManager.Instance.CurrentLanguage)
        {
            Localize();
        }
    }

    void OnEnable()
    {
        // Re-localizes on every enable after Awake has run, which picks up any language change
        // made while the object was inactive.
        if (mStarted) Localize();
    }

    void Awake()
    {
        var widget = GetComponent<UIWidget>();

        var uibase = widget as UISysFontLabel;
        var sysFont = GetComponent<SysFontText>();
        // Captured once, as the base for the font-size-dependent offset applied in Localize.
        originalPos = transform.localPosition;

        if (uibase != null)
        {
            originalFontSize = uibase.FontSize;
        }

        // A SysFontText on the same object takes precedence over the label's size when both are
        // present.
        if (sysFont != null)
        {
            originalFontSize = sysFont.FontSize;
        }

        mStarted = true;
        textLabel = GetComponent<UISysFontLabel>();

        if (transform.parent != null)
        {
            textResizer = transform.parent.GetComponent<UITextResizer>();
        }

        Localize();
    }

    public void LocalizeAndForceRedraw()
    {
        var widget = GetComponent<UIWidget>();

        var uibase = widget as UISysFontLabel;
        var sysFont = GetComponent<SysFontText>();

        if (sysFont != null)
        {
            sysFont.ForceRedraw();
        }

        if (uibase != null)
        {
            uibase.ForceRedraw();
        }

        Localize();
    }

    public void Localize()
    {
        // Always computed from the stored original position, so repeated calls or a modifier
        // change move the label instead of stacking offsets.
        transform.localPosition = new Vector3(originalPos.x,
                                              originalPos.y + (originalFontSize * FontYOffsetModifier),
                                              originalPos.z);

        if (!controlSearched)
        {
            controlSearched = true;
            // Walks from this transform up through its parents and stops at the first
            // UIControlBase, whose identifier scopes the string lookup.
            for (Transform t = transform; t != null; t = t.parent)
            {
                uiControl = t.gameObject.GetComponent<UIControlBase>();
                if (uiControl != null) break;
            }
        }

        var widget = GetComponent<UIWidget>();

        var text = widget as UILabel;
        var sprite = widget as UISprite;
        var uibase = widget as UISysFontLabel;
        var sysFont = GetComponent<SysFontText>();

        int adjustedFontSize = (int)(originalFontSize * FontScaleModifier);

        // Fallback order for an empty key is UILabel text, then UISysFontLabel text, then
        // SysFontText text. The first non-empty one is kept in key for later calls.
        if (string.IsNullOrEmpty(key) && text != null) key = text.text;
        if (string.IsNullOrEmpty(key) && uibase != null) key = uibase.Text;
        if (string.IsNullOrEmpty(key) && sysFont != null) key = sysFont.Text;
        string language = string.Empty;

        if (language == string.Empty)
        {
            string altKey = key;
            // When no key could be found, the object name is used for the lookup, but key itself
            // stays empty.
            if (string.IsNullOrEmpty(key))
            {
                altKey = gameObject.name;
            }

            if (uiControl != null)
            {
                
                // The string table is scoped by the owning control's identifier. Without a
                // control, an empty scope is passed.
                language = TextManager.Instance.getString(uiControl.GetUIIdentifier(), altKey);
            }
            else
            {
                language = TextManager.Instance.getString(string.Empty, altKey);
            }
        }

        if (text != null)
        {
            text.text = language;
            AdjustSize();
        }
        else if (uibase != null)
        {
            uibase.Text = language;
            AdjustSize();
            // Font size is set after the resizer runs, and only on a UISysFontLabel, never on a
            // UILabel.
            uibase.FontSize = adjustedFontSize;
        }

        // This is checked separately from the label branch, so a SysFontText is updated alongside
        // a label on the same object. A sprite gets the looked-up string as its sprite name only
        // when no SysFontText exists.
        if (sysFont != null)
        {
            sysFont.Text = language;
            sysFont.FontSize = adjustedFontSize;
        }
        else if (sprite != null)
        {
            sprite.spriteName = language;
            sprite.MakePixelPerfect();
        }

        mLanguage = TextManager.Instance.CurrentLanguage;
    }

    /// <summary>
    /// Writes a raw string into the same targets as Localize, but with no lookup and no font size
    /// or position change. The widget's text still becomes the key if key was empty.
    /// </summary>
    private void setText(string text)
    {
        var widget = GetComponent<UIWidget>();

        var textWidget = widget as UILabel;
        var spriteWidget = widget as UISprite;
        var uibase = widget as UISysFontLabel;
        var sysFont = GetComponent<SysFontText>();

        if (string.IsNullOrEmpty(key) && textWidget != null) key = textWidget.text;
        if (string.IsNullOrEmpty(key) && uibase != null) key = uibase.Text;
        if (string.IsNullOrEmpty(key) && sysFont != null) key = sysFont.Text;

        if (textWidget != null)
        {
            textWidget.text = text;
            AdjustSize();
        }
        else if (uibase != null)
        {
            uibase.Text = text;
            AdjustSize();
        }

        if (sysFont != null)
        {
            sysFont.Text = text;
        }
        else if (spriteWidget != null)
        {
            spriteWidget.spriteName = text;
            spriteWidget.MakePixelPerfect();
        }

        // Recording the current language stops OnLocalize from replacing this text until the
        // language actually changes.
        mLanguage = TextManager.Instance.CurrentLanguage;
    }

    /// <summary>
    /// With shouldLocalize false, the key is shown verbatim. It stays stored as key, so a later
    /// enable or language change looks it up as a key.
    /// </summary>
    public void setKey(string key, bool shouldLocalize = true)
    {
        this.key = key;
        if (shouldLocalize)
        {
            Localize();
        }
        else
        {
            setText(key);
        }
    }

    public void AdjustSize()
    {
        // Resizing is delegated to a UITextResizer on the parent, found in Awake. Without one,
        // this does nothing.
        if (textResizer != null)
            textResizer.AdjustTextSize();
    }

    //Added to adjust the text size when changed in editor
    public void UpdateSize()
    {
        // A maxWidth of zero turns sizing off.
        if (maxWidth == 0)
        {
            return;
        }

        if (textLabel == null)
        {
            // When the label was not cached yet, this call only fetches it; sizing happens on the
            // next call.
            textLabel = GetComponent<UISysFontLabel>();
        }
        else if (shouldWrapText)
        {
            // Wrap mode caps the width at maxWidth and leaves the height large. The font then
            // shrinks one point at a time from defaultFontSize until the wrapped text height is at
            // most maxHeight.
            textLabel.MaxHeightPixels = 1024;
            textLabel.MaxWidthPixels = (int)maxWidth;
            textLabel.FontSize = defaultFontSize;
            textLabel.OnUpdate();
            textLabel.MakePixelPerfect();

            float textHeight = textLabel.TextHeightPixels;
            while (textHeight > maxHeight)
            {
                textLabel.FontSize--;
                textLabel.OnUpdate();
                textHeight = textLabel.TextHeightPixels;
            }

            // Must rebuild the label geometry at least once after changing textLabel.FontSize, otherwise the text might look too big.
            textLabel.MakePixelPerfect();

            // Toggling the object off and on forces the label to rebuild with the new size.
            textLabel.gameObject.SetActive(false);
            textLabel.gameObject.SetActive(true);
        }
        else
        {
            // Single-line mode scales the font once in proportion to the overflow, e.g. font 26
            // with measured width 200 and maxWidth 120 gives floor(26 * 120 / 200) = 15.
            textLabel.MaxHeightPixels = 40;
            textLabel.MaxWidthPixels = 1024;
            textLabel.FontSize = defaultFontSize;
            textLabel.OnUpdate();
            textLabel.MakePixelPerfect();
            float textWidth = textLabel.TextWidthPixels;
            if (textWidth > maxWidth)
            {
                textLabel.FontSize = Mathf.FloorToInt(textLabel.FontSize * maxWidth / textWidth);
                textLabel.OnUpdate();
                textLabel.MakePixelPerfect();

                // Must rebuild the label geometry at least once after changing textLabel.FontSize, otherwise the text might look too big.
                textLabel.gameObject.SetActive(false);
                textLabel.gameObject.SetActive(true);
            }
        }
    }

    // This function only updates the string of the associated widget. Its primary use case occurs in the editor...it may also be useful when displaying
    // user data that has a chosen capitalization.
    public void localizeInEditor(string text, bool updateSize)
    {
        // Unlike Localize, this sizes through UpdateSize rather than the parent resizer. It leaves
        // mLanguage, position and font size untouched, so a later language change re-localizes
        // from key.
        if (!controlSearched)
        {
            controlSearched = true;
            for (Transform t = transform; t != null; t = t.parent)
            {
                uiControl = t.gameObject.GetComponent<UIControlBase>();
                if (uiControl != null) break;
            }
        }

        var widget = GetComponent<UIWidget>();

        var uitext = widget as UILabel;
        var sprite = widget as UISprite;
        var uibase = widget as UISysFontLabel;
        var sysFont = GetComponent<SysFontText>();

        if (string.IsNullOrEmpty(key) && uitext != null) key = uitext.text;
        if (string.IsNullOrEmpty(key) && uibase != null) key = uibase.Text;
        if (string.IsNullOrEmpty(key) && sysFont != null) key = sysFont.Text;

        var language = text;

        if (uitext != null)
        {
            uitext.text = language;
            if (updateSize)
            {
                UpdateSize();
            }
        }
        else if (uibase != null)
        {
            uibase.Text = language;

            if (updateSize)
            {
                UpdateSize();
            }
        }

        if (sysFont != null)
        {
            sysFont.Text = language;
        }
        else if (sprite != null)
        {
            sprite.spriteName = language;
            sprite.MakePixelPerfect();
        }
    }
}
