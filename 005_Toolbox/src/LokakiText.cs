/*
 * Shows a float value through a format string. Setting the format or the value, or calling
 * SetDatas, rebuilds the label. The format comes from Lokaki.GetText or from the stored string,
 * the registered delegates may adjust it, and the string.Format result becomes the text.
 * FormatedSpriteTextMirror keeps a copy of format and value so a change to either counts as a
 * change.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Velsania/Controls/Formated Label")]
[ExecuteInEditMode()]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class FormatedSpriteText : SpriteText, IFloatValue
{
    /// <summary>
    /// Both arguments are passed by reference, so in a multicast chain each handler sees what the
    /// previous one changed.
    /// </summary>
    public delegate void FormatStringDelegate( ref float fValue, ref string sFormat );
    protected FormatStringDelegate m_delFormatString;
    public bool m_addDefaultAbbreviator = false;

    [SerializeField()]
    protected string m_stringFormat = "Value = {0}";

    /// <summary>
    /// the current string format string
    /// </summary>
    public string StringFormat
    {
        get
        {
            return this.m_stringFormat;
        }//    get
        set
        {
            this.m_stringFormat = value;
            this.UpdateText();
        }//    set
    }//    string StringFormat

    [SerializeField()]
    protected float m_fValue = 1.0f;

    /// <summary>
    /// the current value
    /// </summary>
    public float Value
    {
		get
		{
	        return this.m_fValue;	
		}//    get
        set
        {
            this.m_fValue = value;
			this.UpdateText();
        }//    set
    }//    void Value

    public bool m_enableFormat = true;

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // The default abbreviator is added only in play mode, so in edit mode the raw value is
        // formatted.
        if (Application.isPlaying && m_addDefaultAbbreviator)
        {
            AddDefaultAbbreviator();
        }
    }//    void Awake()
	
    /// <summary>
    /// Sets the datas.
    /// </summary>
	public void SetDatas( string sStringFormat, float fValue)
	{
        // Writes both fields before a single UpdateText, where the two property setters would
        // rebuild the text twice.
        this.m_stringFormat = sStringFormat;
		this.m_fValue = fValue;
	    this.UpdateText();
	}//    void SetDatas()

	///<summary>
	///Update the text.
	///</summary>	
	public override void UpdateText()
	{
        // With formatting disabled, the text is left as it is and neither format nor value reaches
        // it.
        if(!m_enableFormat)
            return;

        string sFormat = string.Empty;
        if( useLokakiText )
            sFormat = Lokaki.GetText( lokakiTextId);
        else
            sFormat = this.m_stringFormat;

        if ( Application.isPlaying )
        {
            this.Text = GetFormatedString();
        }//    if 
        else
        {
            this.text = GetFormatedString();
        }//    if ... else
    }//    void UpdateText()

    protected virtual string GetFormatedString()
    {
        float fValue = this.m_fValue;
        string sFormat = useLokakiText ? Lokaki.GetText( lokakiTextId) : m_stringFormat;
        if (m_delFormatString != null)
        {
            // Works on local copies, so a delegate can change the shown number or format without
            // touching m_fValue or m_stringFormat.
            m_delFormatString(ref fValue, ref sFormat);
        }
        // For example, format "Value = {0}" and value 1.0 with no delegates give "Value = 1"; a
        // format with unbalanced braces makes string.Format throw.
        return string.Format( sFormat, fValue);
    }

    public void SetFormatStringDelegate( FormatStringDelegate del )
    {
        // Replaces the whole chain, including a default abbreviator added in Awake; null clears
        // it.
        this.m_delFormatString = del;
    }

    public void AddFormatStringDelegate( FormatStringDelegate del )
    {
        this.m_delFormatString += del;
    }

    public void RemoveFormatStringDelegate( FormatStringDelegate del )
    {
        // Removing the last handler leaves null, which GetFormatedString skips.
        this.m_delFormatString -= del;
    }

    public void AddDefaultAbbreviator()
    {
        AddFormatStringDelegate(UtilityScript.AbbreviateFormat);
    }

    protected override SpriteTextMirror GetSpriteTextMirror()
    {
        return new FormatedSpriteTextMirror();
    }
}//    class FormatedSpriteText


public class FormatedSpriteTextMirror : SpriteTextMirror
{
    public string m_stringFormat;
    public float m_fValue;

    public override void Mirror( SpriteText s )
    {
        base.Mirror(s);
        if (s is FormatedSpriteText)
        {
            FormatedSpriteText sp = (FormatedSpriteText)s;
            m_stringFormat = sp.StringFormat;
            m_fValue = sp.Value;
            // Rebuilds the text each time the copy is taken.
            sp.UpdateText();
        }
    }

    public override bool DidChange(SpriteText s)
    {
        if (base.DidChange(s))
            return true;

        if (s is FormatedSpriteText)
        {
            FormatedSpriteText sp = (FormatedSpriteText)s;            
            if (m_stringFormat != sp.StringFormat)
                return true;
            // Values are compared exactly, so any float difference counts as a change.
            if (m_fValue != sp.Value)
                return true;
        }
        return false;
    }
}
