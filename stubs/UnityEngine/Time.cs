// Stand-in for the Unity engine (UnityEngine): Time, driven by EnginePlayer's frame loop (simulated frames of
// EnginePlayer.FrameTime seconds; no sleeping).
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		internal static float s_fTime;
		internal static float s_fDeltaTime;
		internal static float s_fUnscaledTime;
		internal static float s_fUnscaledDeltaTime;
		internal static float s_fFixedTime;
		internal static float s_fLevelLoadTime;
		internal static int s_iFrameCount;
		internal static bool s_bInFixedStep;
		private static float s_fTimeScale = 1f;
		private static float s_fFixedDeltaTime = 0.02f;
		private static readonly Stopwatch s_pRealTime = Stopwatch.StartNew();

		/// <summary>
		/// Game time at the start of this frame (scaled by timeScale).
		/// </summary>
		public static float time { get { return s_bInFixedStep ? s_fFixedTime : s_fTime; } }

		/// <summary>
		/// Scaled seconds of this frame; inside FixedUpdate, the fixed step.
		/// </summary>
		public static float deltaTime { get { return s_bInFixedStep ? s_fFixedDeltaTime * s_fTimeScale : s_fDeltaTime; } }

		public static float unscaledDeltaTime { get { return s_fUnscaledDeltaTime; } }
		public static int frameCount { get { return s_iFrameCount; } }
		public static float timeSinceLevelLoad { get { return s_fTime - s_fLevelLoadTime; } }

		public static float timeScale
		{
			get { return s_fTimeScale; }
			set { s_fTimeScale = value; }
		}

		public static float fixedDeltaTime
		{
			get { return s_fFixedDeltaTime; }
			set { s_fFixedDeltaTime = value; }
		}

		/// <summary>
		/// Seconds since start: the simulated unscaled time, or the real time when that is further on.
		/// </summary>
		public static float realtimeSinceStartup
		{
			get { return Math.Max(s_fUnscaledTime, (float)s_pRealTime.Elapsed.TotalSeconds); }
		}

		internal static void BeginFrame(float fFrameTime)
		{
			s_iFrameCount++;
			s_fUnscaledDeltaTime = fFrameTime;
			s_fUnscaledTime += fFrameTime;
			s_fDeltaTime = fFrameTime * s_fTimeScale;
			s_fTime += s_fDeltaTime;
		}

		internal static void ResetTime()
		{
			s_fTime = 0f;
			s_fDeltaTime = 0f;
			s_fUnscaledTime = 0f;
			s_fUnscaledDeltaTime = 0f;
			s_fFixedTime = 0f;
			s_fLevelLoadTime = 0f;
			s_iFrameCount = 0;
			s_bInFixedStep = false;
			s_fTimeScale = 1f;
			s_fFixedDeltaTime = 0.02f;
			s_pRealTime.Restart();
		}
	}
}
