/*
 * Pairs a screen's UIControlBase controller with a flag for whether the dark background is shown.
 */
using UnityEngine;

/// <summary>
/// Screen information
/// </summary>
public struct ScreenInfo
{
    public UIControlBase screenController;

    public bool showDarkBG;

    public ScreenInfo(UIControlBase controller, bool showDarkBG)
    {
        this.screenController = controller;
        this.showDarkBG = showDarkBG;
    }
}
