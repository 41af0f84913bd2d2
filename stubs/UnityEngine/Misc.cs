// Stand-in for the Unity engine (UnityEngine): Random, UnityException, NetworkView, the social platform (stays
// signed out) and the crash reporting entry (nothing is reported).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Random
	{
		private static System.Random s_pRandom = new System.Random();

		public static int seed { set { s_pRandom = new System.Random(value); } }

		/// <summary>
		/// A float from fMin to fMax (both included).
		/// </summary>
		public static float Range(float fMin, float fMax) { return fMin + (float)s_pRandom.NextDouble() * (fMax - fMin); }

		/// <summary>
		/// An int from iMin (included) to iMax (excluded); iMin when they are equal.
		/// </summary>
		public static int Range(int iMin, int iMax) { return iMax <= iMin ? iMin : s_pRandom.Next(iMin, iMax); }

		public static float RandomRange(float fMin, float fMax) { return Range(fMin, fMax); }
		public static int RandomRange(int iMin, int iMax) { return Range(iMin, iMax); }

		public static float value { get { return (float)s_pRandom.NextDouble(); } }

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}

	public sealed class NetworkView : Behaviour
	{
	}

	/// <summary>
	/// The social platform (leaderboards, achievements): by default a local one that stays signed out.
	/// </summary>
	public static class Social
	{
		private static ISocialPlatform s_pActive;

		public static ISocialPlatform Active
		{
			get
			{
				if (s_pActive == null) s_pActive = new SignedOutPlatform();
				return s_pActive;
			}
			set { s_pActive = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportScore(long lScore, string sBoard, Action<bool> pCallback) { Active.ReportScore(lScore, sBoard, pCallback); }
		public static void ReportProgress(string sAchievementId, double dProgress, Action<bool> pCallback) { Active.ReportProgress(sAchievementId, dProgress, pCallback); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }

		private sealed class SignedOutPlatform : ISocialPlatform, ILocalUser
		{
			public ILocalUser localUser { get { return this; } }
			public bool authenticated { get { return false; } }
			public string userName { get { return ""; } }
			public string id { get { return "0"; } }

			public void Authenticate(Action<bool> pCallback) { if (pCallback != null) pCallback(false); }
			public void ReportScore(long lScore, string sBoard, Action<bool> pCallback) { if (pCallback != null) pCallback(false); }
			public void ReportProgress(string sAchievementId, double dProgress, Action<bool> pCallback) { if (pCallback != null) pCallback(false); }
			public void ShowAchievementsUI() { }
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		string userName { get; }
		string id { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
	}
}

namespace UnityEngine.CrashLog
{
	/// <summary>
	/// Crash reporting: there is no report server; Init does nothing.
	/// </summary>
	public static class CrashReporting
	{
		public static void Init(string sProjectKey, string sAppVersion, string sUserMetadata) { }
	}
}
