/*
 * Posts the configured Fabric event with FabricEventAction when the input message matching the
 * chosen Trigger arrives, e.g. OnPress(false) fires only for Trigger.OnRelease.
 */
using UnityEngine;
using Fabric;

public class UIButtonFabricEventTrigger: MonoBehaviour
{
    public string FabricEventName = "UI/Button";
    public EventAction FabricEventAction;
    public enum Trigger
    {
        OnClick,
        OnMouseOver,
        OnMouseOut,
        OnPress,
        OnRelease,
    }
    public Trigger trigger;

    private EventManager EventMgr;
    void Start() 
    {
        // Cached once. If no EventManager exists at that point, events are silently skipped.
        EventMgr = EventManager.Instance;
    }

    void OnHover(bool isOver)
    {
        // Unity delivers these messages to disabled components too, so each handler checks enabled
        // itself.
        if (!enabled)
        {
            return;
        }
        if ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))
        {
            _fireEvent();
        }
    }

    void OnPress(bool isPressed)
    {
        if (!enabled)
        {
            return;
        }
        if ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))
        {
            _fireEvent();
        }
    }

    void OnClick()
    {
        if (enabled && (trigger == Trigger.OnClick))
        {
            _fireEvent();
        }
    }
    private void _fireEvent() {
        if(EventMgr != null)
        			EventMgr.PostEvent(FabricEventName, FabricEventAction);
    }
}
