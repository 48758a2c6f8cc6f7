// Stand-in for the Unity engine: Time. The frame loop steps it by a fixed amount per frame
// (1/30 s, or 1/Application.targetFrameRate when that is set).
using System;

namespace UnityEngine
{
	public static class Time
	{
		private static double s_time;
		private static double s_unscaledTime;
		private static double s_realtime;
		private static float s_deltaTime;
		private static float s_unscaledDeltaTime;
		private static int s_frameCount;
		private static double s_fixedTime;

		// The time step of one frame, in seconds.
		internal static float FrameStep
		{
			get
			{
				int rate = Application.targetFrameRate;
				return rate > 0 ? 1f / rate : 1f / 30f;
			}
		}

		internal static void Advance()
		{
			float step = FrameStep;
			s_frameCount++;
			s_unscaledDeltaTime = step;
			s_deltaTime = step * timeScale;
			s_unscaledTime += step;
			s_time += s_deltaTime;
			s_realtime += step;
		}

		// Moves the fixed-step clock one step if that step is due by now.
		internal static bool NextFixedStep()
		{
			float step = fixedDeltaTime > 0f ? fixedDeltaTime : 0.02f;
			if (s_fixedTime + step > s_time + 1e-6)
			{
				return false;
			}
			s_fixedTime += step;
			return true;
		}

		internal static void ResetTime()
		{
			s_fixedTime = 0;
			s_time = 0;
			s_unscaledTime = 0;
			s_realtime = 0;
			s_deltaTime = 0f;
			s_unscaledDeltaTime = 0f;
			s_frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 1f / 3f;
		}

		internal static double timeAsDouble
		{
			get { return s_time; }
		}

		public static float time
		{
			get { return (float)s_time; }
		}

		public static float deltaTime
		{
			get { return s_deltaTime; }
		}

		public static float unscaledTime
		{
			get { return (float)s_unscaledTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_unscaledDeltaTime; }
		}

		public static float smoothDeltaTime
		{
			get { return s_deltaTime; }
		}

		// Time since the start as the frame loop counts it (one step per frame; real time when EngineLoop.Paced).
		public static float realtimeSinceStartup
		{
			get { return (float)s_realtime; }
		}

		public static float timeSinceLevelLoad
		{
			get { return (float)s_time; }
		}

		public static int frameCount
		{
			get { return s_frameCount; }
		}

		public static int renderedFrameCount
		{
			get { return s_frameCount; }
		}

		public static float timeScale { get; set; } = 1f;

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float fixedTime
		{
			get { return (float)s_fixedTime; }
		}

		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		public static int captureFramerate { get; set; }
	}
}
