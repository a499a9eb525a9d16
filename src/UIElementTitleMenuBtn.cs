/// <summary>
/// Declares no members; it behaves exactly as UIElementBase does.
/// </summary>
public class UIElementTitleMenuBtn : UIElementBase
{
}
