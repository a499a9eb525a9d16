/// <summary>
/// Callback type taking a success flag and a result string, returning nothing.
/// </summary>
public delegate void GCSEventHandler(bool success, string result);
