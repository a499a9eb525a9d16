/*
 * Relays the menu's finished transition-out to its controller by SendMessage.
 */
using UnityEngine;

public class UIElementTitleMenu : UIElementBase
{
    public void OnTransOutDone()
    {
        base.controller.SendMessage("OnMenuTransOutDone");
    }
}
