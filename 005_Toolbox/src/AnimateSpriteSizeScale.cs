using UnityEngine;

/// <summary>
/// Animates the size scale of a sprite (SpriteRoot.SetSizeScale), e.g. to pulse an icon.
/// By adds to the value, To goes from the current value, FromTo from the first value given.
/// </summary>
public class AnimateSpriteSizeScale : AnimateSize
{
	public AnimateSpriteSizeScale()
	{
		type = ANIM_TYPE.AnimateSpriteSizeScale;
	}

	protected override Vector2 GetValue()
	{
		return m_pSprite.GetSizeScale();
	}

	protected override void SetValue( Vector2 v )
	{
		m_pSprite.SetSizeScale( v );
	}

	//****** STATIC INTERFACE ******//

	public new static AnimateSpriteSizeScale Do( SpriteRoot sprite, ANIM_MODE mode, Vector2 vDest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		AnimateSpriteSizeScale a = (AnimateSpriteSizeScale)EZAnimator.instance.GetAnimation( ANIM_TYPE.AnimateSpriteSizeScale );
		a.m_pSprite = sprite;
		a.Start( sprite, mode, sprite != null ? a.GetValue() : Vector2.zero, vDest, interp, dur, delay, startDel, del );
		return a;
	}

	public new static AnimateSpriteSizeScale Do( SpriteRoot sprite, ANIM_MODE mode, Vector2 vBegin, Vector2 vDest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		AnimateSpriteSizeScale a = (AnimateSpriteSizeScale)EZAnimator.instance.GetAnimation( ANIM_TYPE.AnimateSpriteSizeScale );
		a.Start( sprite, mode, vBegin, vDest, interp, dur, delay, startDel, del );
		return a;
	}
}
