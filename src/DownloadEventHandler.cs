/// <summary>
/// Callback told only whether a download succeeded, as DownloadCurrentFont passes to StartDownload.
/// </summary>
public delegate void DownloadEventHandler(bool success);
