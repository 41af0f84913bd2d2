using UnityEngine;

/// <summary>
/// A move of its object between two local positions, set up on the object: Do(false) plays it
/// from m_vFrom to m_vTo (showing), Do(true) back from m_vTo to m_vFrom (hiding). Popups and
/// folding containers play every AnimatePositionData under them and wait until all are finished.
/// </summary>
public class AnimatePositionData : MonoBehaviour
{
	/// <summary>
	/// Local position the forward move starts from.
	/// </summary>
	public Vector3 m_vFrom = Vector3.zero;

	/// <summary>
	/// Local position the forward move ends at.
	/// </summary>
	public Vector3 m_vTo = Vector3.zero;

	public float m_fDuration = 0.3f;

	public float m_fDelay = 0f;

	public EZAnimation.EASING_TYPE m_eEasing = EZAnimation.EASING_TYPE.QuadraticOut;

	protected AnimatePosition m_pAnimation = null;

	/// <summary>
	/// Plays the move, backwards when bInverse; del is called when it ends.
	/// </summary>
	public void Do( EZAnimation.CompletionDelegate del, bool bInverse )
	{
		Vector3 vBegin = bInverse ? m_vTo : m_vFrom;
		Vector3 vEnd = bInverse ? m_vFrom : m_vTo;
		m_pAnimation = AnimatePosition.Do( gameObject, EZAnimation.ANIM_MODE.FromTo, vBegin, vEnd, EZAnimation.GetInterpolator( m_eEasing ), m_fDuration, m_fDelay, null, del );
	}

	public void Do( bool bInverse )
	{
		Do( null, bInverse );
	}

	/// <summary>
	/// True while the move plays (its delay included).
	/// </summary>
	public bool IsAnimating()
	{
		return m_pAnimation != null && m_pAnimation.running;
	}

	/// <summary>
	/// True when no move plays: never started or ended.
	/// </summary>
	public bool IsFinished()
	{
		return !IsAnimating();
	}
}
