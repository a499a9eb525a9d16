// Stand-in for the Unity engine: QualitySettings (three levels; the chosen level is kept).
namespace UnityEngine
{
	public static class QualitySettings
	{
		static int level;

		public static string[] names { get { return new string[] { "Low", "Medium", "High" }; } }

		public static int antiAliasing { get; set; }

		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel()
		{
			return level;
		}

		public static void SetQualityLevel(int index)
		{
			level = Mathf.Clamp(index, 0, names.Length - 1);
		}
	}
}
