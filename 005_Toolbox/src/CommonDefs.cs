using UnityEngine;

/// <summary>
/// Delegates and constants shared by the toolkit and the game. The game's own Defs derives from it.
/// </summary>
public abstract class CommonDefs
{
	#region Delegates

	public delegate void SimpleCommand();
	public delegate void ParameterCommand(object pParam);
	public delegate void IntParameterCommand(int iValue);
	public delegate void StringParameterCommand(string sValue);

	#endregion

	#region Constants

	/// <summary>
	/// The aspect ratio (width / height) the screens were laid out for.
	/// </summary>
	public const float SCREEN_MAIN_RATIO = 1.5f;

	/// <summary>
	/// Seconds a destroyed building takes to disappear.
	/// </summary>
	public const float DESTROY_BUILDING_ANIM = 2.0f;

	/// <summary>
	/// Suffix of the materials and shadow meshes used in the management scene.
	/// </summary>
	public const string MANAGEMENT_SUFFIX = "_Management";

	/// <summary>
	/// Prefix of the game objects that hold the baked shadow meshes.
	/// </summary>
	public const string ShadowMeshPrefix = "ShadowMesh";

	/// <summary>
	/// A scale small enough to be invisible that keeps the transform invertible.
	/// </summary>
	public static readonly Vector3 Vector3AlmostZero = new Vector3(0.001f, 0.001f, 0.001f);

	public static readonly Color DEFAULT_COLOR_DISABLED = new Color(0.5f, 0.5f, 0.5f, 1f);

	#endregion

	protected CommonDefs() { }
}
