using UnityEngine;

// Downloads the high-resolution UI bundle for screens large enough to need it. The downloaded
// bundle stays loaded in ResourceManager, and the saved version marks it as present.
public class DownloadManagerUI : DownloadManager
{
	public static DownloadManagerUI Instance = null;

	private static Notify notify = null;

	protected override void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
		versionPrefKey = "HiResUIVersion";
		base.Awake();
		Instance = this;
	}

	public override string GetResBundleURL(string resname)
	{
		return GetFullAssetBundleURL(resname);
	}

	public override bool NeedResource()
	{
		return SystemManager.NeedHiResUI() && !IsLatestVersion(RetrieveCurrentVersion());
	}

	public override void OnDownloadSucccess(object inObject)
	{
		notify.Info("High resolution UI downloaded [" + loadingResName + "]");
		downloadVersionNumber = RetrieveCurrentVersion();
		base.OnDownloadSucccess(inObject);
	}
}
