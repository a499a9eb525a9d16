using System.IO;
using UnityEngine;

// Downloads the font bundle of a language whose glyphs the built-in font lacks (see
// SystemManager.GetLocalizedBundleName) and keeps it as a file, which SysFontText then loads.
public class DownloadManagerFont : DownloadManager
{
	public class FontData
	{
		// Bundle of the current language, empty when it needs none.
		public string _BundleName;
		// The downloaded font file, empty while it is not on disk.
		public string _FontName;
	}

	public static DownloadManagerFont Instance = null;

	private static Notify notify = null;

	protected override void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
		base.Awake();
		Instance = this;
	}

	public static string GetFontFilePath(string bundleName)
	{
		return Path.Combine(Path.Combine(DMUtils.GetAppDataPath(), "Fonts"), bundleName + ".assetbundle");
	}

	public static FontData GetFontData()
	{
		FontData data = new FontData();
		data._BundleName = SystemManager.GetLocalizedBundleName();
		data._FontName = string.Empty;
		if (data._BundleName != string.Empty && File.Exists(GetFontFilePath(data._BundleName)))
		{
			data._FontName = GetFontFilePath(data._BundleName);
		}
		return data;
	}

	// Makes an already downloaded font the loaded one; false when it must be downloaded first.
	public static bool CheckAndLoadFont()
	{
		FontData data = GetFontData();
		if (data._FontName == string.Empty)
		{
			return false;
		}
		SysFontText._LoadedFontName = data._FontName;
		return true;
	}

	public override bool NeedResource()
	{
		return GetFontData()._BundleName != string.Empty;
	}

	public override string GetResBundleURL(string resname)
	{
		return GetFullAssetBundleURL(resname);
	}

	public void DownloadCurrentFont(UIResLoader ui, DownloadEventHandler handler)
	{
		StartDownload(ui, handler, GetFontData()._BundleName);
	}

	// The downloaded bytes are saved as the font file; a failed save counts as a failed download.
	public override void OnDownloadSucccess(object inObject)
	{
		byte[] bytes = inObject as byte[];
		string path = GetFontFilePath(loadingResName);
		try
		{
			DMUtils.CheckAndCreateFolder(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, bytes);
		}
		catch (System.Exception e)
		{
			notify.Error("Saving font failed " + path + " : " + e.Message);
			OnDownloadFailed(e.Message);
			return;
		}
		SysFontText._LoadedFontName = path;
		base.OnDownloadSucccess(inObject);
	}
}
