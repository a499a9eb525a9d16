using UnityEngine;

// Builds a screen by name from its view under Resources "UIScreens/".
public class UIBuilder
{
	private const string SCREEN_PATH = "UIScreens/";

	private static UIBuilder instance = null;
	private static Notify notify = null;

	public static UIBuilder Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new UIBuilder();
			}
			return instance;
		}
	}

	private UIBuilder()
	{
		notify = new Notify(GetType().Name);
	}

	// Returns null (and logs) when no view has this name.
	public GameObject buildScreen(string screenName)
	{
		GameObject template = Resources.Load(SCREEN_PATH + screenName) as GameObject;
		if (template == null)
		{
			notify.Error("Screen not found : " + SCREEN_PATH + screenName);
			return null;
		}

		GameObject screen = Object.Instantiate(template) as GameObject;
		string cloneName = screen.name;
		// The stack and the cache find screens by this name.
		screen.name = screenName;

		// Awake ran under the copy's name; a controller that took its UI name from it gets the
		// screen name instead.
		UIControlBase controller = screen.GetComponent<UIControlBase>();
		if (controller != null && controller.ixnefenUIName == cloneName)
		{
			controller.ixnefenUIName = screenName;
		}

		GameObject anchor = GameObject.Find("Anchor");
		screen.transform.parent = anchor.transform;
		screen.transform.localPosition = Vector3.zero;
		screen.transform.localScale = anchor.transform.localScale;
		return screen;
	}
}
