/// <summary>
/// A sprite or text that takes its look from a named SpriteStyle of the SpriteStyleManager.
/// </summary>
public interface IStyledSprite
{
    string GetStyleName();

    /// <summary>
    /// Takes the style of that name and applies it to the current state.
    /// </summary>
    void SetStyle( string sName );
}
