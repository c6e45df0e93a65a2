// Stand-in for UnityEngine.Time (the engine is not rebuilt): driven by the start's frame loop;
// deltaTime is scaled by timeScale, and reads fixedDeltaTime inside FixedUpdate, as in the engine.
namespace UnityEngine
{
	public static class Time
	{
		static float s_deltaTime;
		internal static bool s_inFixedUpdate;

		public static float timeScale { get; set; } = 1f;
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float fixedTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }

		public static float deltaTime
		{
			get { return s_inFixedUpdate ? fixedDeltaTime : s_deltaTime; }
		}

		internal static void Advance(float dt)
		{
			s_deltaTime = dt * timeScale;
			unscaledDeltaTime = dt;
			smoothDeltaTime = frameCount == 0 ? s_deltaTime : Mathf.Lerp(smoothDeltaTime, s_deltaTime, 0.2f);
			time += s_deltaTime;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			frameCount++;
		}

		// One fixed step is due while fixed time lags game time; the caller runs FixedUpdate for it.
		internal static bool NextFixedStep()
		{
			if (fixedTime + fixedDeltaTime > time)
			{
				return false;
			}
			fixedTime += fixedDeltaTime;
			return true;
		}
	}
}
