/// <summary>
/// Signature of match reports: index, amount, crates, and sandwich and turn flags.
/// </summary>
public delegate void MatchCallback(bool preMatch, int matchIndex, int amount, int crates, bool isSandwich, bool pendingSandwich, bool ignoreTurn);
