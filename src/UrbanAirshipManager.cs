/*
 * Static bridge that reads push-notification data on Android through AndroidJavaClass. Each getter
 * looks up the Java class, gets its singleton from the static getInstance and calls a
 * string-returning method on it. The calls depend on the Android player, where Unity's Java bridge
 * is available.
 */
using UnityEngine;

public class UrbanAirshipManager : MonoBehaviour
{
	public UrbanAirshipManager ()
	{
	}

	public static string GetPushNotificationDestination()
	{
		string destination = null;

		// The Java class and instance are looked up again on every call; nothing is cached between
		// calls.
		var airShipJavaClass = new AndroidJavaClass("com.cytera.matchstacker.airship.AirshipManager");
		AndroidJavaObject airShip = airShipJavaClass.CallStatic<AndroidJavaObject>("getInstance");
		destination = airShip.Call<string>( "getDestinationScreen" );

		return destination;
	}

	public static string GetPushNotificationPayload()
	{
		string payload = string.Empty;
		
		var airShipJavaClass = new AndroidJavaClass("com.cytera.matchstacker.airship.AirshipManager");
		AndroidJavaObject airShip = airShipJavaClass.CallStatic<AndroidJavaObject>( "getInstance" );
		// The empty-string start is overwritten by whatever the Java method returns, null
		// included.
		payload = airShip.Call<string>( "getPayloadStr" );
		
		return payload;
	}

	public static void ShowRemoteNotificationAlert(string message)
	{
	
	}
}
