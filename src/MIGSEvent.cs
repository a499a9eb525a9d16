/// <summary>
/// Kinds of MIGS event; MIGSEventManager raises GET_LEADERBOARD carrying the raw reply string.
/// </summary>
public enum MIGSEvent
{
	ProfileDataChanged,
	GET_LEADERBOARD
}
