// Stand-in for the Unity engine (UnityEngine): Input and the on-screen keyboard. The stand-in device has a
// touch screen and no keys or mouse: the touches on it are the ones a test puts there (EnginePlayer.Touches);
// otherwise the game is driven by calling its own handlers.
using System;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		Space = 32,
		W = 119,
		Mouse0 = 323,
		Mouse1 = 324,
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		public static int touchCount { get { return EnginePlayer.Touches.Length; } }
		public static Touch[] touches { get { return (Touch[])EnginePlayer.Touches.Clone(); } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		public static Touch GetTouch(int iIndex)
		{
			if (iIndex < 0 || iIndex >= EnginePlayer.Touches.Length) throw new ArgumentException("Index out of bounds.");
			return EnginePlayer.Touches[iIndex];
		}
		public static bool GetKey(KeyCode eKey) { return false; }
		public static bool GetKeyDown(KeyCode eKey) { return false; }
		public static bool GetKeyUp(KeyCode eKey) { return false; }
		public static bool GetMouseButtonDown(int iButton) { return false; }
		public static float GetAxis(string sAxisName) { return 0f; }
	}

	/// <summary>
	/// The on-screen keyboard: it opens with the given text and stays open until closed by the code.
	/// </summary>
	public sealed class TouchScreenKeyboard
	{
		private static TouchScreenKeyboard s_pOpen;

		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; private set; }
		public bool wasCanceled { get; private set; }

		public static bool visible { get { return s_pOpen != null && s_pOpen.active; } }

		public static TouchScreenKeyboard Open(string sText)
		{
			TouchScreenKeyboard pKeyboard = new TouchScreenKeyboard();
			pKeyboard.text = sText;
			pKeyboard.active = true;
			s_pOpen = pKeyboard;
			return pKeyboard;
		}
	}
}
