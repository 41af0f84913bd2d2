// Stand-in for the EZ GUI asset (Above & Beyond Software, SpriteManager 2 part): SpriteBase, a
// sprite that plays frame animations. The current frame advances in Update on the loop's time.
using UnityEngine;

public class SpriteBase : SpriteRoot
{
	protected UVAnimation m_pCurAnim = null;
	protected int m_iCurFrame = 0;
	protected int m_iLoopsDone = 0;
	protected bool m_bAnimating = false;
	protected float m_fTimeSinceFrame = 0f;

	protected virtual void Update()
	{
		if ( m_bAnimating )
		{
			StepAnim( Time.deltaTime );
		}
	}

	/// <summary>
	/// Plays an animation from its first frame.
	/// </summary>
	protected void PlayAnim( UVAnimation pAnim )
	{
		if ( pAnim == null )
		{
			return;
		}
		m_pCurAnim = pAnim;
		m_iCurFrame = 0;
		m_iLoopsDone = 0;
		m_fTimeSinceFrame = 0f;
		m_bAnimating = pAnim.GetFrameCount() > 1 && pAnim.framerate > 0f;
	}

	public void StopAnim()
	{
		m_bAnimating = false;
		m_iCurFrame = 0;
		m_fTimeSinceFrame = 0f;
	}

	/// <summary>
	/// Holds the current frame; StepAnim still moves it.
	/// </summary>
	public void PauseAnim()
	{
		m_bAnimating = false;
	}

	/// <summary>
	/// Moves the current animation on by fTime seconds.
	/// </summary>
	public void StepAnim( float fTime )
	{
		if ( m_pCurAnim == null || m_pCurAnim.framerate <= 0f )
		{
			return;
		}
		float fFrameTime = 1f / m_pCurAnim.framerate;
		m_fTimeSinceFrame += fTime;
		while ( m_fTimeSinceFrame >= fFrameTime )
		{
			m_fTimeSinceFrame -= fFrameTime;
			m_iCurFrame++;
			if ( m_iCurFrame >= m_pCurAnim.GetFrameCount() )
			{
				if ( m_pCurAnim.loopCycles < 0 || m_iLoopsDone < m_pCurAnim.loopCycles )
				{
					m_iLoopsDone++;
					m_iCurFrame = 0;
				}
				else
				{
					m_iCurFrame = m_pCurAnim.GetFrameCount() - 1;
					m_bAnimating = false;
					m_fTimeSinceFrame = 0f;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Shows a frame of an animation and stops there.
	/// </summary>
	protected void SetFrame( UVAnimation pAnim, int iFrame )
	{
		if ( pAnim == null )
		{
			return;
		}
		m_pCurAnim = pAnim;
		m_iCurFrame = Mathf.Clamp( iFrame, 0, pAnim.GetFrameCount() - 1 );
		m_bAnimating = false;
		m_fTimeSinceFrame = 0f;
	}
}
