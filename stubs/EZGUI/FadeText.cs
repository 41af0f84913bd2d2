// Stand-in for the EZ GUI asset (Above & Beyond Software): FadeText, fades the colour of a
// text (SpriteText).
using UnityEngine;

public class FadeText : EZColorAnimation
{
	protected SpriteText text;

	public FadeText()
	{
		type = ANIM_TYPE.FadeText;
	}

	public override void Clear()
	{
		base.Clear();
		text = null;
	}

	public override object GetSubject()
	{
		return text;
	}

	protected override bool HasSubject()
	{
		return text != null;
	}

	protected override Color GetColor()
	{
		return text.Color;
	}

	protected override void SetColor( Color c )
	{
		text.Color = c;
	}

	public override bool Start( GameObject sub, AnimParams parms )
	{
		if ( sub == null )
		{
			return false;
		}
		text = sub.GetComponent<SpriteText>();
		if ( text == null )
		{
			return false;
		}
		pingPong = parms.pingPong;
		restartOnRepeat = parms.restartOnRepeat;
		repeatDelay = parms.repeatDelay;
		Color begin = parms.mode == ANIM_MODE.FromTo ? parms.color : text.Color;
		Color dest = parms.mode == ANIM_MODE.FromTo ? parms.color2 : parms.color;
		StartColor( parms.mode, begin, dest, GetInterpolator( parms.easing ), parms.duration, parms.delay, null, parms.transition != null ? (CompletionDelegate)parms.transition.OnAnimEnd : null );
		return true;
	}

	public static FadeText Do( SpriteText txt, ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		FadeText a = (FadeText)EZAnimator.instance.GetAnimation( ANIM_TYPE.FadeText );
		a.text = txt;
		a.StartColor( mode, begin, dest, interp, dur, delay, startDel, del );
		return a;
	}

	public static FadeText Do( SpriteText txt, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		FadeText a = (FadeText)EZAnimator.instance.GetAnimation( ANIM_TYPE.FadeText );
		a.text = txt;
		a.StartColor( mode, txt != null ? txt.Color : dest, dest, interp, dur, delay, startDel, del );
		return a;
	}
}
