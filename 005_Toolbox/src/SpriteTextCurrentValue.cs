using UnityEngine;

[System.Serializable]
public class SpriteTextCurrentValue
{
    /// <summary>
    /// The unshrunk base scale. The shrinker applies shrunk sizes without storing them here; this
    /// field is written only when SetScale is called with bUpdate true.
    /// </summary>
    public float m_Scale = 1.0f;
}//    public class SpriteTextCurrentValue


/// <summary>
/// Sprit text shrinker base.
/// </summary>
public abstract class SpriteTextShrinkerBase
{
    public DynamicSizeSpriteText m_pParent;

    public SpriteTextShrinkerBase( DynamicSizeSpriteText pParent)
    {
        m_pParent = pParent;
    }//    public SpriteTextShrinkerBase()

    public SpriteTextShrinkerBase()
    {
        // m_pParent stays null on this path.
        Debug.LogError("an SpriteTextShrinkerBase have been created wrongly! check this");
    }//    public SpriteTextShrinkerBase()
    
    /// <summary>
    /// Tries the shrink.
    /// </summary>
    /// <returns><c>true</c>, if shrink was possible, false if the string cannot fit into the sprite <c>false</c>.</returns>
    public abstract bool TryShrink(string str);
    public abstract void SetScale( float size, bool bUpdate);
    public abstract void Reset();
}//    public class SpriteTextShrinkerBase

/// <summary>
/// class responsible to shrink the text scaling the transform
/// </summary>
public class ShrinkerScale : SpriteTextShrinkerBase
{
    protected bool m_bScaleTransform;

    /// <summary>
    /// Initializes a new instance of the <see cref="ShrinkerScale"/> class.
    /// </summary>
    public ShrinkerScale(DynamicSizeSpriteText pParent)
        : base( pParent)
    {    
    }//    public ShrinkerScale(DynamicSizeSpriteText pParent)

    /// <summary>
    /// Initializes a new instance of the <see cref="ShrinkerScale"/> class.
    /// </summary>
    /// <param name='pParent'>
    /// P parent.
    /// </param>
    /// <param name='bScaleTransform'>
    /// B scale transform.
    /// </param>
    public ShrinkerScale(DynamicSizeSpriteText pParent, bool bScaleTransform)
        : base( pParent)
    {
        m_bScaleTransform = bScaleTransform;
    }//    public ShrinkerScale()

    /// <summary>
    /// Tries the shrink.
    /// </summary>
    /// <returns>
    /// The shrink.
    /// </returns>
    /// <param name='str'>
    /// The string to fit.
    /// </param>
    public override bool TryShrink(string str)
    {
        float width = m_pParent.GetCharWidth(str);
        float realWidth = m_pParent.GetRealMaxWidth();

        float size  = 0;

        // The current scale is the starting size and is kept as is when the text already fits.
        if (m_bScaleTransform)
        {
            size = m_pParent.GetTransform().localScale.x;
        }//    if
        else
        {
            size = m_pParent.characterScale;
        }//    if ... else

        bool bExact = false;

		if (width > realWidth)
        {
            // The scale needed to fit. With m_Scale 1, a text width of 200 and a max width of 150,
            // size is 1 / 200 * 150 = 0.75.
            size = m_pParent.CurrentValue.m_Scale/ width * m_pParent.GetRealMaxWidth();
            // Lower bound of m_Scale times maxShrink. With 1 × 0.75 = 0.75, a needed size of 0.6
            // is raised to 0.75 and reported as not fitting.
            float fMaxScale = m_pParent.CurrentValue.m_Scale * m_pParent.maxShrink;
            
            if (size < fMaxScale)
            {
                bExact = true;
            }//    if

            size=Mathf.Max( size, fMaxScale);
        }//    if

        // Applied without storing it, so CurrentValue.m_Scale keeps the unshrunk scale.
        SetScale( size, false);

        // False means the text is still too wide even at the clamped scale.
        return !bExact;
    }//    public override bool TryShrink()

    /// <summary>
    /// Sets the scale.
    /// </summary>
    /// <param name='fSize'>
    /// Size.
    /// </param>
    public override void SetScale(float fSize, bool bUpdate)
    {
        if (m_bScaleTransform)
        {
            // localScale returns a copy, so it is changed and then assigned back. Only x changes,
            // so the text narrows without losing height.
            Vector3 scale = m_pParent.GetTransform().localScale;
            scale.x = fSize;
            m_pParent.GetTransform().localScale = scale;
        }//    if
        else
        {
            m_pParent.SetCharacterScale( fSize, true);
        }//    if ... else

        if (bUpdate)
        {
            m_pParent.CurrentValue.m_Scale = fSize;
        }// if
    }//    void SetScale()

    public override void Reset()
    {
        SetScale(this.m_pParent.CurrentValue.m_Scale, false);
    }
}//    public class ShrinkerScale : SpriteTextShrinkerBase
