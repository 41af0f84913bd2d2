// Stand-in for the EZ GUI asset (Above & Beyond Software): AutoSpriteBase, a sprite whose
// states are set up on the object (States); each state is an animation it can show or play.
using UnityEngine;

public class AutoSpriteBase : SpriteBase
{
	/// <summary>
	/// The sprite's states as set up on the object.
	/// </summary>
	[SerializeField]
	protected TextureAnim[] states = new TextureAnim[] { new TextureAnim( "Normal" ) };

	/// <summary>
	/// Index of the animation played at start.
	/// </summary>
	public int defaultAnim = 0;

	protected UVAnimation[] m_vAnimations = null;

	protected int m_iCurState = 0;

	public virtual TextureAnim[] States
	{
		get { return states; }
		set
		{
			states = value;
			m_vAnimations = null;
		}
	}

	protected UVAnimation[] GetAnimations()
	{
		if ( m_vAnimations == null )
		{
			TextureAnim[] vStates = States ?? new TextureAnim[0];
			m_vAnimations = new UVAnimation[vStates.Length];
			for ( int i = 0; i < vStates.Length; i++ )
			{
				m_vAnimations[i] = vStates[i] != null ? vStates[i].ToUVAnimation() : new UVAnimation();
			}
		}
		return m_vAnimations;
	}

	/// <summary>
	/// The animation at an index, or null.
	/// </summary>
	public UVAnimation GetAnim( int index )
	{
		UVAnimation[] vAnims = GetAnimations();
		if ( index < 0 || index >= vAnims.Length )
		{
			return null;
		}
		return vAnims[index];
	}

	public UVAnimation GetAnim( string sName )
	{
		foreach ( UVAnimation pAnim in GetAnimations() )
		{
			if ( pAnim.name == sName )
			{
				return pAnim;
			}
		}
		return null;
	}

	public void PlayAnim( int index )
	{
		PlayAnim( GetAnim( index ) );
	}

	public void PlayAnim( string sName )
	{
		PlayAnim( GetAnim( sName ) );
	}

	public void SetFrame( int iAnim, int iFrame )
	{
		SetFrame( GetAnim( iAnim ), iFrame );
	}

	#region States
	/// <summary>
	/// Takes the state at an index and shows its frame when the sprite has one (States).
	/// </summary>
	public virtual void SetState( int iState )
	{
		if ( iState < 0 )
		{
			return;
		}
		m_iCurState = iState;
		if ( iState < GetAnimations().Length )
		{
			SetFrame( iState, 0 );
		}
	}

	public int GetState()
	{
		return m_iCurState;
	}
	#endregion States
}
