/// <summary>
/// Handler signature receiving a UtAsyncEvent and a WWWProcess, returning nothing.
/// </summary>
public delegate void WWWEventHandler(UtAsyncEvent inEvent, WWWProcess process);
