/// <summary>
/// StackRabbit Achievement list
///
/// REMEMBER to also add achievements in AchievementManager on the prefab, which allows those achievements to be visible in the "More Cytera" screen
/// </summary>
public class StackRabbitAchievements
{
	/// <summary>
	/// Each member's integer value indexes AchievementNames, so adding or reordering members needs
	/// the same change in that array, or Report will send the wrong name or index past its end.
	/// </summary>
	public enum AchievementID
	{
		JumpTwentyOneTimes,
		MudSlideIntoFinalVeggie,
		CompleteWithZeroMatchesLeft,
		ClearAllVeggies,
		Collect10000Veggies,
		ClearAStackOf7,
		ToroDogThreeTimesInOneLevel,
		FirstBossWinInUnder30Seconds,
		VisitEverySpotOnTheBoardInOneLevel,
		Make25SandwichMatches,
		CompleteOverstacking1Time,
		CompleteWithoutInvalidMove,
		Hop5000Hops,
		PlayBetween5And6AM,
		ViewTheCredits,
	}

	/// <summary>
	/// Holds one name per AchievementID member, in the same order; for example, PlayBetween5And6AM
	/// has value 13 and reports the name at index 13.
	/// </summary>
	public static string[] AchievementNames = new string[]
	{
		"Cytera.StackRabbit.21Jump",
		"Cytera.StackRabbit.SlipAndSlide",
		"Cytera.StackRabbit.NickOfTime",
		"Cytera.StackRabbit.Eraser",
		"Cytera.StackRabbit.VeggieHoarder",
		"Cytera.StackRabbit.StackMaster",
		"Cytera.StackRabbit.Toro",
		"Cytera.StackRabbit.BornToRun",
		"Cytera.StackRabbit.Thorough",
		"Cytera.StackRabbit.SandwichArtist",
		"Cytera.StackRabbit.AgainstAllOdds",
		"Cytera.StackRabbit.CarefulCollection",
		"Cytera.StackRabbit.500Miles",
		"Cytera.StackRabbit.EarlyBird",
		"Cytera.StackRabbit.WhoMadeThis"
	};
	
	private static Notify notify = null;
	
	public const int COLLECT_10000_NUMBER = 10000;
	
	public const int SANDWICH_NUMBER = 25;

	public const int HOP_NUMBER = 5000;
	
	/// <summary>
	/// Does nothing unless both AchievementManager and PlayerProfileData exist. Progress below 1 is
	/// always forwarded. Progress at or above 1 is forwarded only if the profile has not yet marked
	/// that achievement, and is then marked in the profile.
	/// </summary>
	public static void Report( AchievementID id, float percentNormalized) // 0~1
	{
		if ( AchievementManager.Instance != null && PlayerProfileData.Instance != null )
		{
			bool sendLocalAchievementToFlurry = true;
			if(percentNormalized >= 1.0f)
			{
				sendLocalAchievementToFlurry = !PlayerProfileData.Instance.achievementAlreadyAchieved(AchievementNames[(int)id]);
			}
			
			if(sendLocalAchievementToFlurry == true)
			{
				AchievementManager.Instance.SetAchievement(AchievementNames[(int)id], percentNormalized);
			}
			
			// Marking happens after the check above, so the first completed report still reaches
			// AchievementManager.
			if(percentNormalized >= 1.0f)
			{
				PlayerProfileData.Instance.achievementAchieved(AchievementNames[(int)id]);
			}
		}
	}
	
	static StackRabbitAchievements()
	{
		notify = new Notify(typeof(StackRabbitAchievements).Name);
	}
}
