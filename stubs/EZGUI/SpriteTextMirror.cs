// Stand-in for the EZ GUI asset (Above & Beyond Software): SpriteTextMirror, a copy of the
// fields of a SpriteText that change its layout, so the text can tell when one was changed
// directly and lay itself out again.
using UnityEngine;

public class SpriteTextMirror
{
	public string text;
	public float characterSize;
	public float characterScale;
	public float lineSpacing;
	public float maxWidth;
	public float maxHeight;
	public bool multiline;
	public bool password;
	public bool parseColorTags;
	public SpriteTextBase.Anchor_Pos anchor;
	public SpriteTextBase.Alignment_Type alignment;
	public SpriteTextBase.CASE textCase;
	public Color color;

	public virtual void Mirror( SpriteText s )
	{
		text = s.text;
		characterSize = s.characterSize;
		characterScale = s.characterScale;
		lineSpacing = s.lineSpacing;
		maxWidth = s.maxWidth;
		maxHeight = s.maxHeight;
		multiline = s.multiline;
		password = s.password;
		parseColorTags = s.parseColorTags;
		anchor = s.anchor;
		alignment = s.alignment;
		textCase = s.m_TextCase;
		color = s.color;
	}

	public virtual bool DidChange( SpriteText s )
	{
		return text != s.text
			|| characterSize != s.characterSize
			|| characterScale != s.characterScale
			|| lineSpacing != s.lineSpacing
			|| maxWidth != s.maxWidth
			|| maxHeight != s.maxHeight
			|| multiline != s.multiline
			|| password != s.password
			|| parseColorTags != s.parseColorTags
			|| anchor != s.anchor
			|| alignment != s.alignment
			|| textCase != s.m_TextCase
			|| color != s.color;
	}
}
