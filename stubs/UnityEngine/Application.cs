// Stand-in for the Unity engine (UnityEngine): Application (the running game as a whole: levels, quitting,
// data folders, platform) and AsyncOperation. Level loads are carried out by EnginePlayer at the end of the frame.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
	}

	public enum SystemLanguage
	{
		English = 10,
		Korean = 23,
		Portuguese = 28,
		Russian = 30,
		Spanish = 34,
		Turkish = 37,
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2,
	}

	/// <summary>
	/// A background operation (a level load); yield it to wait until it is done.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		private bool m_bIsDone;

		public bool isDone { get { return m_bIsDone; } }
		public float progress { get { return m_bIsDone ? 1f : 0f; } }
		public int priority { get; set; }

		internal void Complete() { m_bIsDone = true; }
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static bool s_bQuitRequested;
		internal static string s_sLoadedLevelName = "";
		internal static int s_iLoadedLevel;
		internal static string s_sPendingLevel;
		internal static AsyncOperation s_pPendingOperation;
		private static LogCallback s_pLogCallback;
		private static bool s_bInLogCallback;

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; } = -1;

		/// <summary>
		/// The writable data folder (EnginePlayer.PersistentDataPath), created when asked for.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				string sPath = EnginePlayer.PersistentDataPath;
				Directory.CreateDirectory(sPath);
				return sPath;
			}
		}

		/// <summary>
		/// The game's data folder; here the folder above the resources folder.
		/// </summary>
		public static string dataPath
		{
			get { return Path.GetDirectoryName(EnginePlayer.ResourcesPath.TrimEnd('/', '\\')).Replace('\\', '/'); }
		}

		#region Levels

		public static string loadedLevelName { get { return s_sLoadedLevelName; } }

		/// <summary>
		/// Ends the current level at the end of this frame; see EnginePlayer.BuildLevel.
		/// </summary>
		public static void LoadLevel(string sName)
		{
			s_sPendingLevel = sName;
		}

		public static void LoadLevel(int iIndex) { LoadLevel(EnginePlayer.LevelName(iIndex)); }

		public static AsyncOperation LoadLevelAsync(string sName)
		{
			LoadLevel(sName);
			s_pPendingOperation = new AsyncOperation();
			return s_pPendingOperation;
		}

		public static AsyncOperation LoadLevelAsync(int iIndex) { return LoadLevelAsync(EnginePlayer.LevelName(iIndex)); }

		#endregion

		/// <summary>
		/// Asks the player to stop; EnginePlayer.Run ends after the current frame.
		/// </summary>
		public static void Quit() { s_bQuitRequested = true; }

		/// <summary>
		/// There is no browser to open: the address is only written to the log.
		/// </summary>
		public static void OpenURL(string sUrl) { Debug.Log("OpenURL: " + sUrl); }

		/// <summary>
		/// Nothing is rendered, so there is no picture to save.
		/// </summary>
		public static void CaptureScreenshot(string sFileName) { }

		public static void RegisterLogCallback(LogCallback pHandler) { s_pLogCallback = pHandler; }

		internal static void ForwardLog(string sCondition, string sStackTrace, LogType eType)
		{
			if (s_pLogCallback == null || s_bInLogCallback) return;
			s_bInLogCallback = true;
			try { s_pLogCallback(sCondition, sStackTrace, eType); }
			finally { s_bInLogCallback = false; }
		}

		internal static void ResetState()
		{
			s_bQuitRequested = false;
			s_sLoadedLevelName = "";
			s_iLoadedLevel = 0;
			s_sPendingLevel = null;
			s_pPendingOperation = null;
			s_pLogCallback = null;
		}
	}
}
