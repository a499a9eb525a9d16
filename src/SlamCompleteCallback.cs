/// <summary>
/// Called when a slam particle lands, with the type index it carries.
/// </summary>
public delegate void SlamCompleteCallback(int type);
