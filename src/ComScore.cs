using UnityEngine;

// Audience measurement: hands the app context and the account keys to the native comScore
// library once at start. Only the Android player has the library.
public static class ComScore
{
	private const string kCustomerC2 = "YOUR_COMSCORE_C2";
	private const string kPublisherSecret = "YOUR_COMSCORE_PUBLISHER_SECRET";

	public static void Init()
	{
		if (Application.platform != RuntimePlatform.Android)
		{
			return;
		}

		AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass comScore = new AndroidJavaClass("com.comscore.analytics.comScore");
		comScore.CallStatic("setAppContext", activity);
		comScore.CallStatic("setCustomerC2", kCustomerC2);
		comScore.CallStatic("setPublisherSecret", kPublisherSecret);
	}
}
