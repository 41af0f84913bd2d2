// Stand-in for the Unity engine (UnityEngine): Debug, writing each message as one line to the console (stdout)
// and handing it to the callback registered with Application.RegisterLogCallback.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}

	public static class Debug
	{
		public static void Log(object message) { Write(LogType.Log, "", message); }
		public static void Log(object message, Object context) { Write(LogType.Log, "", message); }
		public static void LogWarning(object message) { Write(LogType.Warning, "Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, "Warning: ", message); }
		public static void LogError(object message) { Write(LogType.Error, "Error: ", message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, "Error: ", message); }
		public static void LogException(Exception exception) { WriteException(exception); }
		public static void LogException(Exception exception, Object context) { WriteException(exception); }

		/// <summary>
		/// Lines are drawn in the editor's scene view only: nothing to do here.
		/// </summary>
		public static void DrawLine(Vector3 vStart, Vector3 vEnd) { }
		public static void DrawLine(Vector3 vStart, Vector3 vEnd, Color color) { }
		public static void DrawLine(Vector3 vStart, Vector3 vEnd, Color color, float fDuration) { }


		private static void Write(LogType eType, string sPrefix, object message)
		{
			string sText = message == null ? "Null" : message.ToString();
			Console.WriteLine(sPrefix + OneLine(sText));
			Application.ForwardLog(sText, "", eType);
		}

		/// <summary>
		/// Line breaks inside a message are written as "\n", so each message is one line.
		/// </summary>
		private static string OneLine(string sText)
		{
			return sText.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\\n");
		}

		private static void WriteException(Exception exception)
		{
			if (exception == null) { Write(LogType.Exception, "Exception: ", "null"); return; }
			string sText = exception.GetType().Name + ": " + exception.Message;
			string sStack = exception.StackTrace ?? "";
			// The first frames, as Unity's log gives the stack under the message.
			string[] vFrames = System.Array.ConvertAll(sStack.Split('\n'), f => f.Trim());
			string sFrames = string.Join(" | ", vFrames, 0, Math.Min(vFrames.Length, 6));
			Console.WriteLine("Exception: " + OneLine(sText) + (sFrames.Length > 0 ? " | " + sFrames : ""));
			Application.ForwardLog(sText, sStack, LogType.Exception);
		}
	}
}
