/// <summary>
/// Signature of a callback told how a round ended, as a win/lose type.
/// </summary>
public delegate void RoundComplete(BaseGameState.WinLoseTypes type);
