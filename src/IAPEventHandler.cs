/// <summary>
/// Callback type taking a result string and an IAPReturnCode, returning nothing.
/// </summary>
public delegate void IAPEventHandler(string result, IAPReturnCode code);
