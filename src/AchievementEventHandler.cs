/// <summary>
/// Callback that takes a success flag and a result string and returns nothing.
/// </summary>
public delegate void AchievementEventHandler(bool success, string result);
