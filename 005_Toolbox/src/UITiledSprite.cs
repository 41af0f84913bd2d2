using UnityEngine;

/// <summary>
/// A UISimpleSprite whose texture repeats over its size instead of stretching: the texture
/// covers tileSize, so a sprite twice as wide shows it twice.
/// </summary>
public class UITiledSprite : UISimpleSprite
{
	/// <summary>
	/// Size one repeat of the texture covers, in local units.
	/// </summary>
	public Vector2 tileSize = new Vector2( 32f, 32f );

	/// <summary>
	/// The frame repeated over the size: a UV width of 2 shows the texture twice.
	/// </summary>
	public override Rect GetFrameUVs()
	{
		Rect frame = base.GetFrameUVs();
		float fRepeatX = tileSize.x > 0f ? width / tileSize.x : 1f;
		float fRepeatY = tileSize.y > 0f ? height / tileSize.y : 1f;
		return new Rect( frame.x, frame.y, frame.width * fRepeatX, frame.height * fRepeatY );
	}
}
