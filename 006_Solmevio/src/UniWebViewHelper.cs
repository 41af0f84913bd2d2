using UnityEngine;

/// <summary>
/// Helps to wrap some platform specified helper methods.
/// </summary>
public class UniWebViewHelper
{
	/// <summary>
	/// Gets the height of the screen.
	/// Can help wrap the deprecated iPhoneSettings.screenHeight in Unity.
	/// </summary>
	/// <value>The height of the screen.</value>
	public static int screenHeight {
		get {
			return Screen.height;
		}
	}

	/// <summary>
	/// Gets the width of the screen.
	/// Can help wrap the deprecated iPhoneSettings.screenHeight in Unity.
	/// </summary>
	/// <value>The width of the screen.</value>
	public static int screenWidth {
		get {
			return Screen.width;
		}
	}

	/// <summary>
	/// Gets the screen scale. In Unity3D the value is always 1.
	/// Can help wrap the deprecated iPhoneSettings.screenScale in Unity.
	/// </summary>
	/// <value>The screen scale.</value>
	public static int screenScale {
		get {
			// Fixed at 1 whatever the device density.
			return 1;
		}
	}

	#pragma warning disable 1591
	public static string streamingAssetURLForPath(string path) {
		return "file:///android_asset/" + path;
	}
	#pragma warning restore 1591
}
