using UnityEngine;
using System.Globalization;

/// <summary>
/// Color tag written as [#RRGGBB] or [#RRGGBBAA].
/// </summary>
internal class VelsaniaHexColorTag : VelsaniaColorTag
{
    protected override string GetBeginTag()
    {
        return "[#";
    }//    string GetBeginTag()

    protected override string GetEndTag()
    {
        return "]";
    }//    string GetEndTag()

    /// <summary>
    /// Accepts RRGGBB or RRGGBBAA. Fewer than six characters leaves the value unchanged. Any length
    /// other than 8 ignores everything past the sixth character, so alpha stays 255.
    /// </summary>
    public override void ProcessValue(string str)
    {
        if (str.Length < 6)
        {
            return;
        }//    if

        try
        {
            int iRed = int.Parse(str.Substring(0, 2), NumberStyles.AllowHexSpecifier);
            int iGreen = int.Parse(str.Substring(2, 2), NumberStyles.AllowHexSpecifier);
            int iBlue = int.Parse(str.Substring(4, 2), NumberStyles.AllowHexSpecifier);
            int iAlpha = 255;

            if (str.Length == 8)
            {
                iAlpha = int.Parse(str.Substring(6, 2), NumberStyles.AllowHexSpecifier);
            }//    if

            // Each channel maps from 0..255 to 0..1. For example, hex 80 is 128, and 128/255 is
            // about 0.502.
            m_Value = new Color(iRed / 255f, iGreen / 255f, iBlue / 255f, iAlpha / 255f);
        }//    try
        catch
        {
            // invalid hex digits leave the value unchanged
        }//    catch
    }//    void ProcessValue()
}//    class VelsaniaHexColorTag : VelsaniaColorTag

/// <summary>
/// Font style tag written as &lt;n&gt;, &lt;b&gt;, &lt;i&gt; or &lt;bi&gt;.
/// </summary>
internal class VelsaniaStyleTag : VelsaniaSpriteTextTagInfo
{
    protected override string GetBeginTag()
    {
        return "<";
    }//    string GetBeginTag()

    protected override string GetEndTag()
    {
        return ">";
    }//    string GetEndTag()

    protected override void OnMatch()
    {
        // Clears any value from an earlier match. ProcessValue only sets a value for n, b, i or
        // bi.
        m_Value = null;
    }//    void OnMatch()

    public override void ProcessValue(string str)
    {
        // Only one- or two-character contents can name a style.
        if (str.Length <= 0 || str.Length > 2)
        {
            return;
        }//    if

        if (str.Equals("n"))
        {
            m_Value = FontStyle.Normal;
        }//    if
        else if (str.Equals("b"))
        {
            m_Value = FontStyle.Bold;
        }//    else if
        else if (str.Equals("i"))
        {
            m_Value = FontStyle.Italic;
        }//    else if
        else if (str.Equals("bi"))
        {
            m_Value = FontStyle.BoldAndItalic;
        }//    else if
    }//    void ProcessValue()
}//    class VelsaniaStyleTag : VelsaniaSpriteTextTagInfo

/// <summary>
/// Keeps the content of the tag as it is.
/// </summary>
internal class VelsaniaUnityRichTextTag : VelsaniaStyleTag
{
    /// <summary>
    /// Uses the same &lt; and &gt; delimiters as the style tag, but keeps any content as a string,
    /// with no length check.
    /// </summary>
    public override void ProcessValue(string str)
    {
        m_Value = str;
    }//    void ProcessValue()
}//    class VelsaniaUnityRichTextTag : VelsaniaStyleTag
