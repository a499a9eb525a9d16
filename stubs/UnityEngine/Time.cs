// Stand-in for the Unity engine: Time (advanced by EngineLoop.RunFrame).
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float deltaTime { get; private set; }

		public static float time { get; private set; }

		public static float timeSinceLevelLoad { get; internal set; }

		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}

		internal static void Advance(float dt)
		{
			// dt is taken as given, while Unity caps it at maximumDeltaTime.
			deltaTime = dt;
			time += dt;
			timeSinceLevelLoad += dt;
		}

		internal static void ResetClock()
		{
			deltaTime = 0f;
			time = 0f;
			timeSinceLevelLoad = 0f;
		}
	}
}
