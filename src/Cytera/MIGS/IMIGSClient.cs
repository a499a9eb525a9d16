namespace Cytera.MIGS
{
	// The game side of MIGSClient: profile choices and the replies to its requests.
	public interface IMIGSClient
	{
		string selectProfile(string localProfileJSON, string serverProfileJSON);
		string ensureProfileContainsFactorySettings(string localProfileJSON, string factoryProfileJSON);
		void onSetCyteraMobileId(string cyteraMobileId);
		void onSetFacebookId(int errorCode);
		void onGetLeaderboard(string leaderboardJSON, int errorCode);
		void onConsumeGift(int giftId, int errorCode);
		void onGetRewardsBalance(int amount, int errorCode);
		void onConsumeRewards(int amount, int errorCode);
	}
}
