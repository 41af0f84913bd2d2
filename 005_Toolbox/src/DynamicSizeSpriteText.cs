using UnityEngine;

/// <summary>
/// Dynamic size sprite text inherits from a SpriteText.  It will automatically
/// scale when the string length exceeds the length of the control.
/// </summary>
[System.Serializable]
[AddComponentMenu("Velsania/Controls/Dynamic Size Label")]
[ExecuteInEditMode()]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class DynamicSizeSpriteText : SpriteText
{
    public enum SHRINK_MODE
    {
        ScaleTransform = 0,
    };

    /// <summary>
    /// the mode to use when shrinking the text, either change the scale of the transform or the text individual characters
    /// </summary>
    public SHRINK_MODE shrinkMode = SHRINK_MODE.ScaleTransform;

    /// <summary>
    /// true to enable the shrinking of the text when the string becomes too
    /// long to fit, false to disable
    /// </summary>
    public bool shrinkEnabled = true;

    /// <summary>
    /// the maximum factor to shrink the text by.  This will be clamped
    /// between 0 and 1.
    /// </summary>
    public float maxShrink = 0.75f;

    /// <summary>
    /// Created by SetShrinkMode in Awake and again whenever gizmos are drawn.
    /// </summary>
    protected SpriteTextShrinkerBase m_ShrinkHandler;
    [SerializeField()]
    protected SpriteTextCurrentValue m_CurrentValue;
    /// <summary>
    /// the current value. 
    /// </summary>
    public SpriteTextCurrentValue CurrentValue
    {
        get
        {
            return m_CurrentValue;
        }
    }//property currentValue

    /// <summary>
    /// Awake is called when the script is being loaded
    /// </summary>
    protected override void Awake()
    {
        // The handler is created before base.Awake runs, so it already exists during the base
        // setup.
        SetShrinkMode(shrinkMode);
        base.Awake();
    }//    void Awake()

    /// <summary>
    /// Start is called on the frame when a script is enabled just before
    /// any of the Update methods is called the first time.
    /// </summary>
	public override void Start ()
    {
        base.Start();
		
        if( shrinkEnabled )
        {
            // This is the same value SetShrinkEnabled sets when enabling shrinking. Disabling sets
            // it back to 0.
            maxHeight = 0.01f;
        }//    if

        // Keeps maxShrink in 0..1. For example, 1.3 becomes 1, which means the text never goes
        // below CurrentValue.m_Scale.
        maxShrink = Mathf.Clamp01(maxShrink);
    }//    void Start()

    public override void OnDrawGizmosSelected()
    {
        {
            // Rebuilds the handler on each gizmo draw, so a mode changed in the inspector takes
            // effect in edit mode.
            SetShrinkMode(shrinkMode);
        }

        base.OnDrawGizmosSelected();
    }//    void OnDrawGizmosSelected()

    protected override void CalcGizmos( ref Vector3 ul, ref Vector3 ll, ref Vector3 lr, ref Vector3 ur,
            float fWidthFactorRight, float fWidthFactorLeft, float fHeightFactorUpper, float fHeightFactorLower, float height )
    {
        if (DynamicSizeSpriteText.SHRINK_MODE.ScaleTransform == this.shrinkMode)
        {
            // Corners extend sideways by the max width times the width factors and
            // CurrentValue.m_Scale, and vertically by height. Both are multiplied by lossy over
            // local x scale, which drops this object's own x scale and keeps the parents'.
            ul = GetTransform().position -Vector3.right * (GetRealMaxWidth()*fWidthFactorLeft * GetTransform().lossyScale.x/GetTransform().localScale.x * CurrentValue.m_Scale)  +Vector3.up * (height * GetTransform().lossyScale.x/GetTransform().localScale.x);
            ll = GetTransform().position -Vector3.right * (GetRealMaxWidth()*fWidthFactorLeft * GetTransform().lossyScale.x/GetTransform().localScale.x * CurrentValue.m_Scale)  -Vector3.up * (height*GetTransform().lossyScale.x/GetTransform().localScale.x);
            lr = GetTransform().position +Vector3.right * (GetRealMaxWidth()*fWidthFactorRight* GetTransform().lossyScale.x/GetTransform().localScale.x * CurrentValue.m_Scale)  -Vector3.up * (height * GetTransform().lossyScale.x/GetTransform().localScale.x);
            ur = GetTransform().position +Vector3.right * (GetRealMaxWidth()*fWidthFactorRight* GetTransform().lossyScale.x/GetTransform().localScale.x * CurrentValue.m_Scale)  +Vector3.up * (height * GetTransform().lossyScale.x / GetTransform().localScale.x);
        }//    if
        else
        {
            base.CalcGizmos( ref ul, ref ll, ref lr, ref ur, fWidthFactorRight,
                            fWidthFactorLeft, fHeightFactorUpper, fHeightFactorLower, height );
        }//    if ... else
    }//    void CalcGizmos()

    protected override float GetTruncationMaxWidth()
    {
        if (DynamicSizeSpriteText.SHRINK_MODE.ScaleTransform == this.shrinkMode)
        {
            // Compensates for the shrink. With a base width of 10, m_Scale 1 and localScale.x
            // shrunk to 0.5, the limit becomes 10 / (0.5 / 1) = 20.
            return base.GetTruncationMaxWidth() / (GetTransform().localScale.x/CurrentValue.m_Scale);
        }//    if
        
        return base.GetTruncationMaxWidth() / (characterScale / CurrentValue.m_Scale);
    }//    float GetTruncationMaxWidth()

    protected override void OnTextLimit(string fullString, int iLastLineStart)
    {
        // With shrinking off, the base class handles the overflow on its own.
        if (!shrinkEnabled)
        {
            base.OnTextLimit(fullString, iLastLineStart);
            return;
        }//    if

        // Only the text from the last line start is measured and shrunk.
        string curLine = fullString.Substring(iLastLineStart);
        float fStringWidth = GetCharWidth(curLine);

        if (fStringWidth > GetRealMaxWidth())
        {
            // TryShrink returns false when the needed scale is below the maxShrink limit. The line
            // is then truncated and, if a truncation string is set, scaled again for the shortened
            // text.
            if (!m_ShrinkHandler.TryShrink(curLine))
            {
                curLine = CalculateTruncation(curLine);

                if (!truncateString.Equals(string.Empty))
                {
                    m_ShrinkHandler.TryShrink(curLine);
                }//    if
            }//    if
        }//    if
        else if (this.m_ShrinkHandler != null)
        {
            // The line fits at the base scale. Restoring CurrentValue.m_Scale undoes any earlier
            // shrink without storing a new value.
            this.m_ShrinkHandler.SetScale(this.CurrentValue.m_Scale, false);
        }

        AppendToDisplay(curLine);
    }//    void OnTextLimit()

	// Creates the shrink handler for the given mode.
    public void SetShrinkMode(SHRINK_MODE mode)
    {
        // Both branches build a ShrinkerScale. Only the transform mode passes true; otherwise
        // characterScale is changed instead of the transform.
        switch (mode)
        {
            case DynamicSizeSpriteText.SHRINK_MODE.ScaleTransform:
                {
                    this.m_ShrinkHandler = new ShrinkerScale(this, true);
                    break;
                }
            default:
                {
                    this.m_ShrinkHandler = new ShrinkerScale(this);
                    break;
                }
        }//    switch
    }//    void SetShrinkMode()

	// Enables or disables the shrinking and optionally lays out the text again.
    public void SetShrinkEnabled(bool bEnable, bool bUpdateText)
    {
        // Calling with the current state does nothing, and the text is not laid out again.
        if (bEnable != this.shrinkEnabled)
        {
            this.shrinkEnabled = bEnable;

            if (bEnable)
            {
                this.maxHeight = 0.01f;
            }//    if
            else
            {
                // Restores the stored base scale before shrinking is turned off, so the text is
                // not left at a shrunk size.
                this.m_ShrinkHandler.SetScale(this.m_CurrentValue.m_Scale, false);
                this.maxHeight = 0.0f;
            }//    else

            if (bUpdateText)
            {
                this.LayoutText();
            }//    if
        }//    if
    }//    void SetShrinkEnabled()

	// Enables or disables the shrinking and lays out the text again.
    public void SetShrinkEnabled(bool bEnable)
    {
        SetShrinkEnabled(bEnable, true);
    }//    void SetShrinkEnabled()

}//    class DynamicSizeSpriteText : SpriteText
