// Marks a screen's close button so the screen can show, hide and move it.
public class UIElementClose : UIElementBase
{
}
