using UnityEngine;

/// <summary>
/// Anything whose colour can be set and faded: sprites, sprite texts, text fields and the game's
/// views made of them (see VelsaniaFade).
/// </summary>
public interface IColorable
{
    /// <summary>
    /// The whole colour, alpha included.
    /// </summary>
    Color Color
    {
        get;
        set;
    }

    /// <summary>
    /// Changes only the alpha and keeps the RGB.
    /// </summary>
    void SetColorAlpha( float a );
}
