// Stand-in for the Unity engine (UnityEngine): the immediate-mode GUI, GUI elements and Gizmos. Nothing is drawn
// and nobody clicks: buttons answer false, fields and sliders give back their value.
using System;

namespace UnityEngine
{
	public class GUIContent
	{
		public string text { get; set; }

		public GUIContent(string sText) { text = sText; }
	}

	public class GUIStyle
	{
	}

	public sealed class GUILayoutOption
	{
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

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
		public static Rect Window(int iId, Rect pClientRect, WindowFunction pFunction, string sText) { return pClientRect; }
	}

	public static class GUILayout
	{
		public static bool Button(string sText, params GUILayoutOption[] vOptions) { return false; }
		public static void Label(string sText, params GUILayoutOption[] vOptions) { }
		public static void Box(string sText, params GUILayoutOption[] vOptions) { }
		public static void Space(float fPixels) { }
		public static void BeginVertical(params GUILayoutOption[] vOptions) { }
		public static void EndVertical() { }
		public static void BeginHorizontal(params GUILayoutOption[] vOptions) { }
		public static void EndHorizontal() { }
		public static void BeginArea(Rect pScreenRect) { }
		public static void EndArea() { }
		public static Rect Window(int iId, Rect pScreenRect, GUI.WindowFunction pFunction, string sText, params GUILayoutOption[] vOptions) { return pScreenRect; }
		public static GUILayoutOption Width(float fWidth) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float fHeight) { return new GUILayoutOption(); }
	}

	public static class GUIUtility
	{
		public static int hotControl { get; set; }
		public static int keyboardControl { get; set; }
	}

	public class GUIElement : Behaviour
	{
	}

	public sealed class GUIText : GUIElement
	{
		public string text { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public sealed class GUITexture : GUIElement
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
		public static void DrawCube(Vector3 vCenter, Vector3 vSize) { }
		public static void DrawWireCube(Vector3 vCenter, Vector3 vSize) { }
	}
}
