// Stand-in for the EZ GUI asset (Above & Beyond Software): EZTransition, the animations a
// control plays on a change of state. Animations started from transition parameters (AnimParams)
// call OnAnimEnd when they end.
public class EZTransition
{
	public string name;

	/// <summary>
	/// Number of the transition's animations that have ended.
	/// </summary>
	protected int m_iEnded = 0;

	/// <summary>
	/// Completion delegate of the transition's animations.
	/// </summary>
	public void OnAnimEnd( EZAnimation anim )
	{
		m_iEnded++;
	}
}
