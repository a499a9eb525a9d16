// Replacement of Burstly currency plugin: BurstlyCurrency, a reward-currency stand-in that reports nothing and logs each call in BurstlyAds.Log.
public static class BurstlyCurrency
{
	public static void setCallbackGameObjectName(string gameObjectName)
	{
		BurstlyAds.Record("BurstlyCurrency.setCallbackGameObjectName", gameObjectName);
	}

	public static void initialize(string publisherId, string userId)
	{
		BurstlyAds.Record("BurstlyCurrency.initialize", publisherId, userId);
	}

	public static void decreaseBalance(string currency, int amount)
	{
		BurstlyAds.Record("BurstlyCurrency.decreaseBalance", currency, amount);
	}

	public static void updateBalancesFromServer()
	{
		BurstlyAds.Record("BurstlyCurrency.updateBalancesFromServer");
	}
}
