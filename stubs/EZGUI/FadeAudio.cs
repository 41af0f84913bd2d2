// Stand-in for the EZ GUI asset (Above & Beyond Software): FadeAudio, fades the volume of an
// AudioSource.
using UnityEngine;

public class FadeAudio : EZAnimation
{
	protected AudioSource subject;
	protected float start;
	protected float delta;
	protected float end;

	public FadeAudio()
	{
		type = ANIM_TYPE.FadeAudio;
	}

	public override void Clear()
	{
		base.Clear();
		subject = null;
	}

	public override object GetSubject()
	{
		return subject;
	}

	public override void _end()
	{
		if ( subject != null )
		{
			subject.volume = end;
		}
		base._end();
	}

	protected override void LoopReset()
	{
		if ( Mode == ANIM_MODE.By && restartOnRepeat == false )
		{
			start = end;
			end = start + delta;
		}
	}

	protected override void WaitDone()
	{
		base.WaitDone();
		if ( ( Mode == ANIM_MODE.By || Mode == ANIM_MODE.To ) && subject != null )
		{
			start = subject.volume;
			end = start + delta;
		}
	}

	protected override void DoAnim()
	{
		if ( subject == null )
		{
			_stop();
			return;
		}
		subject.volume = interpolator( timeElapsed, start, delta, interval );
	}

	public override bool Start( GameObject sub, AnimParams parms )
	{
		if ( sub == null || sub.GetComponent<AudioSource>() == null )
		{
			return false;
		}
		pingPong = parms.pingPong;
		restartOnRepeat = parms.restartOnRepeat;
		repeatDelay = parms.repeatDelay;
		AudioSource src = sub.GetComponent<AudioSource>();
		// Transitions give one volume: the fade goes from the current volume to it.
		Start( src, parms.mode == ANIM_MODE.By ? ANIM_MODE.By : ANIM_MODE.To, src.volume, parms.floatVal, GetInterpolator( parms.easing ), parms.duration, parms.delay, null, parms.transition != null ? (CompletionDelegate)parms.transition.OnAnimEnd : null );
		return true;
	}

	public void Start( AudioSource sub, ANIM_MODE mode, float begin, float dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		subject = sub;
		start = begin;
		m_mode = mode;
		delta = mode == ANIM_MODE.By ? dest : dest - start;
		end = start + delta;
		interpolator = interp;
		duration = dur;
		m_wait = delay;
		completedDelegate = del;
		startDelegate = startDel;
		StartCommon();
		if ( mode == ANIM_MODE.FromTo && delay == 0f && subject != null )
		{
			subject.volume = start;
		}
		EZAnimator.instance.AddAnimation( this );
	}

	public static FadeAudio Do( AudioSource audio, ANIM_MODE mode, float dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		FadeAudio a = (FadeAudio)EZAnimator.instance.GetAnimation( ANIM_TYPE.FadeAudio );
		a.Start( audio, mode, audio != null ? audio.volume : 0f, dest, interp, dur, delay, startDel, del );
		return a;
	}
}
