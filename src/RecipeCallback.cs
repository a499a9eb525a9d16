/// <summary>
/// Signature of a callback given an amount and the indices of matches.
/// </summary>
public delegate void RecipeCallback(int amount, int[] matchIndices);
