// Stand-in for the EZ GUI asset (Above & Beyond Software): FadeSpriteAlpha, fades the alpha of
// a sprite (SpriteRoot); its RGB stays as it is.
using UnityEngine;

public class FadeSpriteAlpha : EZColorAnimation
{
	protected SpriteRoot sprite;

	public FadeSpriteAlpha()
	{
		type = ANIM_TYPE.FadeSpriteAlpha;
	}

	public override void Clear()
	{
		base.Clear();
		sprite = null;
	}

	public override object GetSubject()
	{
		return sprite;
	}

	protected override bool HasSubject()
	{
		return sprite != null;
	}

	protected override Color GetColor()
	{
		return sprite.Color;
	}

	protected override void SetColor( Color c )
	{
		sprite.SetColorAlpha( c.a );
	}

	public override bool Start( GameObject sub, AnimParams parms )
	{
		if ( sub == null )
		{
			return false;
		}
		sprite = sub.GetComponent<SpriteRoot>();
		if ( sprite == null )
		{
			return false;
		}
		pingPong = parms.pingPong;
		restartOnRepeat = parms.restartOnRepeat;
		repeatDelay = parms.repeatDelay;
		Color begin = parms.mode == ANIM_MODE.FromTo ? parms.color : sprite.Color;
		Color dest = parms.mode == ANIM_MODE.FromTo ? parms.color2 : parms.color;
		StartColor( parms.mode, begin, dest, GetInterpolator( parms.easing ), parms.duration, parms.delay, null, parms.transition != null ? (CompletionDelegate)parms.transition.OnAnimEnd : null );
		return true;
	}

	public static FadeSpriteAlpha Do( SpriteRoot sprt, ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		FadeSpriteAlpha a = (FadeSpriteAlpha)EZAnimator.instance.GetAnimation( ANIM_TYPE.FadeSpriteAlpha );
		a.sprite = sprt;
		a.StartColor( mode, begin, dest, interp, dur, delay, startDel, del );
		return a;
	}

	public static FadeSpriteAlpha Do( SpriteRoot sprt, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		FadeSpriteAlpha a = (FadeSpriteAlpha)EZAnimator.instance.GetAnimation( ANIM_TYPE.FadeSpriteAlpha );
		a.sprite = sprt;
		a.StartColor( mode, sprt != null ? sprt.Color : dest, dest, interp, dur, delay, startDel, del );
		return a;
	}
}
