// Stand-in for the Unity engine (UnityEngine): Input and the on-screen keyboard. The stand-in device has no
// touches, keys or mouse: the game is driven by calling its own handlers.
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
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		public static Touch GetTouch(int iIndex) { throw new ArgumentException("Index out of bounds."); }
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
