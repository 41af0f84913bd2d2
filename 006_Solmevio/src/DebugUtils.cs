using UnityEngine;

/// <summary>
/// Error logging helpers.
/// </summary>
public class DebugUtils
{
	protected DebugUtils() { }

	public static void LogError(string sMessage)
	{
		Debug.LogError(sMessage);
	}

	/// <summary>
	/// Logs the arguments written one after the other.
	/// </summary>
	public static void LogErrorArgs(params object[] vArgs)
	{
		Debug.LogError(string.Concat(vArgs));
	}
}
