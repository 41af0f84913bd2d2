// Stand-in for the EZ GUI asset (Above & Beyond Software): EZAnimator, the component that runs
// the EZAnimations. One hidden, persistent GameObject carries it; its Update advances every
// running animation by the frame's unscaled time (EZ GUI animations ignore Time.timeScale).
using System.Collections.Generic;
using UnityEngine;

public class EZAnimator : MonoBehaviour
{
	protected static EZAnimator s_pInstance = null;

	protected List<EZAnimation> m_vAnimations = new List<EZAnimation>();

	#region Instance
	public static EZAnimator instance
	{
		get
		{
			if ( s_pInstance == null )
			{
				GameObject go = new GameObject( "EZAnimator" );
				DontDestroyOnLoad( go );
				s_pInstance = go.AddComponent<EZAnimator>();
			}
			return s_pInstance;
		}
	}

	public static bool HasInstance()
	{
		return s_pInstance != null;
	}

	protected virtual void Awake()
	{
		if ( s_pInstance == null )
		{
			s_pInstance = this;
		}
	}

	protected virtual void OnDestroy()
	{
		if ( s_pInstance == this )
		{
			s_pInstance = null;
		}
	}
	#endregion Instance

	#region Animations
	/// <summary>
	/// A new animation of the given kind, ready for its Start.
	/// </summary>
	public EZAnimation GetAnimation( EZAnimation.ANIM_TYPE eType )
	{
		EZAnimation pAnim;
		switch ( eType )
		{
			case EZAnimation.ANIM_TYPE.Position: pAnim = new AnimatePosition(); break;
			case EZAnimation.ANIM_TYPE.Scale: pAnim = new AnimateScale(); break;
			case EZAnimation.ANIM_TYPE.Rotation: pAnim = new AnimateRotation(); break;
			case EZAnimation.ANIM_TYPE.EulerAngles: pAnim = new AnimateRotationEuler(); break;
			case EZAnimation.ANIM_TYPE.Shake: pAnim = new Shake(); break;
			case EZAnimation.ANIM_TYPE.ShakeRotation: pAnim = new ShakeRotation(); break;
			case EZAnimation.ANIM_TYPE.PunchPosition: pAnim = new PunchPosition(); break;
			case EZAnimation.ANIM_TYPE.PunchScale: pAnim = new PunchScale(); break;
			case EZAnimation.ANIM_TYPE.FadeSpriteAlpha: pAnim = new FadeSpriteAlpha(); break;
			case EZAnimation.ANIM_TYPE.FadeText: pAnim = new FadeText(); break;
			case EZAnimation.ANIM_TYPE.FadeAudio: pAnim = new FadeAudio(); break;
			case EZAnimation.ANIM_TYPE.RunAnimClip: pAnim = new RunAnimClip(); break;
			case EZAnimation.ANIM_TYPE.TranslateBezier: pAnim = new VelsaniaAnimatePositionBezier(); break;
			case EZAnimation.ANIM_TYPE.VelsaniaFade: pAnim = new VelsaniaFade(); break;
			case EZAnimation.ANIM_TYPE.VelsaniaAnimateSpriteTextFadeFlow: pAnim = new VelsaniaAnimateSpriteTextFadeFlow(); break;
			case EZAnimation.ANIM_TYPE.MultipleFadeSpriteAlpha: pAnim = new MultipleFadeSpriteAlpha(); break;
			case EZAnimation.ANIM_TYPE.AnimateFloatValue: pAnim = new AnimateFloatValue(); break;
			case EZAnimation.ANIM_TYPE.AnimateSpriteSizeScale: pAnim = new AnimateSpriteSizeScale(); break;
			case EZAnimation.ANIM_TYPE.AnimateSize: pAnim = new AnimateSize(); break;
			default:
				Debug.LogError( "EZAnimator: no animation of type " + eType );
				return null;
		}
		return pAnim;
	}

	/// <summary>
	/// Puts a started animation in the run list; it moves from the next frame on.
	/// </summary>
	public void AddAnimation( EZAnimation pAnim )
	{
		if ( pAnim == null )
		{
			return;
		}
		pAnim.OnAdded();
		if ( !m_vAnimations.Contains( pAnim ) )
		{
			m_vAnimations.Add( pAnim );
		}
	}

	public void RemoveAnimation( EZAnimation pAnim )
	{
		m_vAnimations.Remove( pAnim );
	}

	/// <summary>
	/// Ends every animation of the subject at its end value (completion delegates called).
	/// </summary>
	public void Stop( object pSubject )
	{
		foreach ( EZAnimation pAnim in m_vAnimations.ToArray() )
		{
			if ( pAnim.IsSameSubject( pSubject ) )
			{
				pAnim.End();
			}
		}
	}

	/// <summary>
	/// Stops the subject's animations of the given kinds: with bEnd they end at their end value
	/// (completion delegates called), otherwise they halt where they are.
	/// </summary>
	public void Stop( object pSubject, EZAnimation.ANIM_TYPE eType, bool bEnd = true )
	{
		foreach ( EZAnimation pAnim in m_vAnimations.ToArray() )
		{
			if ( ( pAnim.type & eType ) != 0 && pAnim.IsSameSubject( pSubject ) )
			{
				if ( bEnd )
				{
					pAnim.End();
				}
				else
				{
					pAnim._cancel();
				}
			}
		}
	}

	/// <summary>
	/// Halts every animation of the subject where it is, without completion delegates.
	/// </summary>
	public void Cancel( object pSubject )
	{
		foreach ( EZAnimation pAnim in m_vAnimations.ToArray() )
		{
			if ( pAnim.IsSameSubject( pSubject ) )
			{
				pAnim._cancel();
			}
		}
	}
	#endregion Animations

	protected virtual void Update()
	{
		float fDelta = Time.unscaledDeltaTime;
		foreach ( EZAnimation pAnim in m_vAnimations.ToArray() )
		{
			if ( !pAnim.running || !pAnim.Step( fDelta ) )
			{
				m_vAnimations.Remove( pAnim );
			}
		}
	}
}
