using UnityEngine;

/// <summary>
/// Plain per-state settings; nothing checks them, so callers fill only what applies.
/// </summary>
public class ASCSEInfo
{
	public Texture2D tex = null; // populated by the caller
	public TextureAnim stateObj = null; // populated by the caller

	public EZTransitionList transitions = null; // populated by the caller IF there's a custom animation (not recommended)

	public bool bStateLabelEnabled = false; // populated by the caller if it makes sense
	public string stateLabel = null; // populated by the caller if it makes sense

	public bool bStateTextOffsetEnabled = false;
	public Vector3 vOffset = new Vector3( 0f, 0f, 0f );
}
