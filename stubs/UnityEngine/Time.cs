// Plain stand-in of the engine's Time (headless; the driver advances it).
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_time;
		internal static float s_deltaTime;
		internal static double s_levelLoadTime;
		internal static int s_frameCount;
		internal static bool s_inFixedStep;

		public static float time { get { return (float)s_time; } }
		public static float deltaTime { get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; } }
		/// <summary>
		/// Fixed at 0.02 and read-only in this stub, unlike Unity's settable fixedDeltaTime.
		/// </summary>
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static float timeSinceLevelLoad { get { return (float)(s_time - s_levelLoadTime); } }
		public static int frameCount { get { return s_frameCount; } }

		internal static void Reset()
		{
			s_time = 0;
			s_deltaTime = 0;
			s_levelLoadTime = 0;
			s_frameCount = 0;
			s_inFixedStep = false;
		}
	}
}
