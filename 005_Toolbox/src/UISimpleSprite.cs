using UnityEngine;

/// <summary>
/// The game's sprite control: a sprite with states (one per look, e.g. per resource or per
/// colour) that can also carry a label, data and input delegates. The toggle state is the state
/// shown; defaultState is shown at start unless another was set before.
/// </summary>
public class UISimpleSprite : AutoSpriteControlBase
{
	/// <summary>
	/// State shown at start.
	/// </summary>
	public int defaultState = 0;

	protected bool m_bToggleStateSet = false;

	public override void Start()
	{
		bool bFirstStart = !m_started;
		base.Start();
		if ( bFirstStart && !m_bToggleStateSet )
		{
			SetState( defaultState );
		}
	}

	/// <summary>
	/// Shows a state. With bSuppressTransition the change shows at once (no transition plays on
	/// this sprite either way).
	/// </summary>
	public void SetToggleState( int iState, bool bSuppressTransition = false )
	{
		m_bToggleStateSet = true;
		SetState( iState );
	}
}
