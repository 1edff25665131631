// Stand-in for the Unity engine: Time, game time driven by EngineLoop (each frame lasts EngineLoop.frameTime
// of real time, times timeScale of game time).
namespace UnityEngine
{
	public static class Time
	{
		static float s_levelLoadTime;

		public static float time { get; private set; }

		public static float deltaTime { get; private set; }

		public static float timeScale { get; set; } = 1f;

		public static float realtimeSinceStartup { get; private set; }

		public static float timeSinceLevelLoad
		{
			get { return time - s_levelLoadTime; }
		}

		internal static int frameCount { get; private set; }

		internal static void Advance(float p_delta)
		{
			deltaTime = p_delta * timeScale;
			time += deltaTime;
			realtimeSinceStartup += p_delta;
			frameCount++;
		}

		internal static void LevelLoaded()
		{
			s_levelLoadTime = time;
		}

		internal static void Reset()
		{
			time = 0f;
			deltaTime = 0f;
			timeScale = 1f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
			s_levelLoadTime = 0f;
		}
	}
}
