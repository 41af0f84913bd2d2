// Stand-in for the Unity engine (UnityEngine): the immediate-mode GUI, GUI elements and Gizmos. Nothing is drawn
// and nobody clicks: buttons answer false, fields and sliders give back their value.
using System;

namespace UnityEngine
{
	public static class GUI
	{
		public delegate void WindowFunction(int id);

		/// <summary>
		/// No control here ever sets this, unlike Unity, where a control sets it when input changes
		/// its value.
		/// </summary>
		public static bool changed { get; set; }
		public static bool enabled { get; set; } = true;
		public static Color color { get; set; } = Color.white;

		public static bool Button(Rect pPosition, string sText) { return false; }
		public static bool Button(Rect pPosition, Texture pImage) { return false; }
		public static void Label(Rect pPosition, string sText) { }
		public static void Box(Rect pPosition, string sText) { }
		public static string TextField(Rect pPosition, string sText) { return sText; }
		public static string TextField(Rect pPosition, string sText, int iMaxLength) { return sText; }
		public static float HorizontalSlider(Rect pPosition, float fValue, float fLeft, float fRight) { return fValue; }
		public static Vector2 BeginScrollView(Rect pPosition, Vector2 vScrollPosition, Rect pViewRect) { return vScrollPosition; }
		public static void EndScrollView() { }
		/// <summary>
		/// The window function is never called in this stub, unlike Unity, which calls it to draw
		/// the window's contents.
		/// </summary>
		public static Rect Window(int iId, Rect pClientRect, WindowFunction pFunction, string sText) { return pClientRect; }
	}

	public static class GUILayout
	{
		public static bool Button(string sText) { return false; }
		public static void Label(string sText) { }
		public static void Box(string sText) { }
		public static void Space(float fPixels) { }
		public static void BeginVertical() { }
		public static void EndVertical() { }
		public static void BeginArea(Rect pScreenRect) { }
		public static void EndArea() { }
		public static Rect Window(int iId, Rect pScreenRect, GUI.WindowFunction pFunction, string sText) { return pScreenRect; }
	}

	public static class GUIUtility
	{
		public static int hotControl { get; set; }
	}

	public sealed class GUIText : Behaviour
	{
		public string text { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public sealed class GUITexture : Behaviour
	{
		public Texture texture { get; set; }
		public Color color { get; set; } = Color.gray;
	}

	/// <summary>
	/// Editor drawing aids; nothing to draw here.
	/// </summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 vFrom, Vector3 vTo) { }
		public static void DrawSphere(Vector3 vCenter, float fRadius) { }
		public static void DrawWireSphere(Vector3 vCenter, float fRadius) { }
	}
}
