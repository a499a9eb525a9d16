/// <summary>
/// Tells the controller the splash animation has finished by sending it an OnSplashAnimDone
/// message.
/// </summary>
public class UIElementSplashMain : UIElementBase 
{
	public void OnAnimDone()
	{
		controller.SendMessage("OnSplashAnimDone");
	}
}
