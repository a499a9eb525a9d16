// Stand-in for the Unity engine: Screen (a portrait phone; the host or tests may resize it).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 640;

		public static int height { get; private set; } = 960;

		public static float dpi { get; set; } = 320f;

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}
}
