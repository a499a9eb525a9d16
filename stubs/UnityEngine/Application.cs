// Stand-in for the Unity engine: Application (the Android player).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string dataFolder;

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static bool isEditor { get { return false; } }

		public static bool isPlaying { get { return true; } }

		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static int targetFrameRate { get; set; } = -1;

		public static string loadedLevelName { get; private set; } = "mainScene";

		// The folder that holds Resources/ beside the build output.
		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
		}

		public static string persistentDataPath
		{
			get
			{
				if (dataFolder == null)
					dataFolder = Path.Combine(Path.GetTempPath(), "game-data");
				Directory.CreateDirectory(dataFolder);
				return dataFolder;
			}
		}

		// Host and tests choose the data folder; PlayerPrefs reload from the new folder.
		public static void SetDataPath(string path)
		{
			dataFolder = Path.GetFullPath(path);
			PlayerPrefs.Reset();
		}

		public static void OpenURL(string url)
		{
			Console.Out.WriteLine("OpenURL: " + url);
		}

		public static void LoadLevel(string name)
		{
			loadedLevelName = name;
		}
	}
}
