/// <summary>
/// Download states: not started, in progress, succeeded or failed; NotStarted is zero.
/// </summary>
public enum DownLoadState
{
	NotStarted,
	Downloading,
	Success,
	Failed
}
