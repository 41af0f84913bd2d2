// Stand-in for the EZ GUI asset (Above & Beyond Software, SpriteManager 2 part): UVAnimation, a
// named frame animation of a sprite (frame count, frame rate, loops). Frames are indices; no
// texture coordinates are drawn.
using UnityEngine;

public class UVAnimation
{
	public string name;

	/// <summary>
	/// Frames per second.
	/// </summary>
	public float framerate = 15f;

	/// <summary>
	/// Times the animation plays again after the first run; -1 loops without end.
	/// </summary>
	public int loopCycles = 0;

	protected int m_iFrameCount = 1;

	public UVAnimation()
	{
	}

	public UVAnimation( string sName, int iFrameCount, float fFramerate, int iLoopCycles )
	{
		name = sName;
		m_iFrameCount = Mathf.Max( 1, iFrameCount );
		framerate = fFramerate;
		loopCycles = iLoopCycles;
	}

	public int GetFrameCount()
	{
		return m_iFrameCount;
	}
}
