/// <summary>
/// Signature of a callback that takes one flag, intro.
/// </summary>
public delegate void OverstackCallback(bool intro);
