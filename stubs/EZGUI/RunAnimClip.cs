// Stand-in for the EZ GUI asset (Above & Beyond Software): RunAnimClip, plays a clip of the
// subject's Animation component once the delay is over and ends when the clip has played.
using UnityEngine;

public class RunAnimClip : EZAnimation
{
	protected GameObject subject;
	protected string m_sClip;
	protected float m_fBlend;

	public RunAnimClip()
	{
		type = ANIM_TYPE.RunAnimClip;
	}

	public override void Clear()
	{
		base.Clear();
		subject = null;
		m_sClip = null;
	}

	public override object GetSubject()
	{
		return subject;
	}

	protected override void WaitDone()
	{
		base.WaitDone();
		Animation pAnimation = subject != null ? subject.GetComponent<Animation>() : null;
		if ( pAnimation == null )
		{
			return;
		}
		if ( m_fBlend > 0f )
		{
			pAnimation.CrossFade( m_sClip, m_fBlend );
		}
		else
		{
			pAnimation.Play( m_sClip );
		}
	}

	protected override void DoAnim()
	{
		if ( subject == null )
		{
			_stop();
		}
	}

	public override bool Start( GameObject sub, AnimParams parms )
	{
		// Transition parameters carry no clip name.
		Debug.LogWarning( "RunAnimClip.Start(GameObject, AnimParams) has no clip to play; use RunAnimClip.Do." );
		return false;
	}

	/// <summary>
	/// A duration of 0 or less plays for the clip's own length.
	/// </summary>
	public void Start( GameObject sub, string sClip, float fBlend, float delay, float dur, CompletionDelegate startDel, CompletionDelegate del )
	{
		subject = sub;
		m_sClip = sClip;
		m_fBlend = fBlend;
		if ( dur <= 0f )
		{
			Animation pAnimation = sub != null ? sub.GetComponent<Animation>() : null;
			AnimationClip pClip = pAnimation != null ? pAnimation.GetClip( sClip ) : null;
			dur = pClip != null ? pClip.length : 0f;
		}
		m_mode = ANIM_MODE.To;
		interpolator = linear;
		duration = dur;
		m_wait = delay;
		completedDelegate = del;
		startDelegate = startDel;
		StartCommon();
		EZAnimator.instance.AddAnimation( this );
	}

	public static RunAnimClip Do( GameObject sub, string sClip, float fBlend, float delay, float dur, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		RunAnimClip a = (RunAnimClip)EZAnimator.instance.GetAnimation( ANIM_TYPE.RunAnimClip );
		a.Start( sub, sClip, fBlend, delay, dur, startDel, del );
		return a;
	}
}
