// Stand-in for the EZ GUI asset (Above & Beyond Software): TextureAnim, one state or animation
// of a sprite as it is set up on the object (name, frame textures, frame rate, loops). The sprite
// builds its UVAnimations from these.
using UnityEngine;

[System.Serializable]
public class TextureAnim
{
	public string name;
	public float framerate = 15f;
	public int loopCycles = 0;
	public Texture2D[] frames = new Texture2D[0];

	public TextureAnim()
	{
	}

	public TextureAnim( string sName )
	{
		name = sName;
	}

	public UVAnimation ToUVAnimation()
	{
		return new UVAnimation( name, frames != null ? frames.Length : 1, framerate, loopCycles );
	}
}
