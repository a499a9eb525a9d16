/// <summary>
/// Resource load callback: the URL, COMPLETE or ERROR, and the loaded object.
/// </summary>
public delegate void RsResourceEventHandler(string inURL, UtAsyncEvent inEvent, object inObject);
