/// <summary>
/// Marks a screen's close button so the screen can show, hide and move it; the tap itself reaches
/// the screen through the button's UIButtonMessage (OnBtnClose).
/// </summary>
public class UIElementClose : UIElementBase
{
}
