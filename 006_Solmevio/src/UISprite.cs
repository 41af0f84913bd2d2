/// <summary>
/// Sprite constants.
/// </summary>
public static class UISprite
{
	/// <summary>
	/// The state index of a tab sprite: IDLE, the selected tab, is state 0; INSIDE, a tab behind
	/// it, is state 1.
	/// </summary>
	public enum SpriteState
	{
		IDLE	= 0,
		INSIDE	= 1,
	}
}
