/*
 * Holds one button's settings for GenericFloatingPopup: a Lokaki text id, a colour or a style
 * name, and a click delegate, which PushCallback replaces while returning the same object for
 * chaining.
 */
using UnityEngine;

public class GenericFloatingPopupButton
{
    public int iLokaki;
    public Color pColor = Color.green;
    public string m_sStyle;
    public EZInputDelegate pOnClick;

    public GenericFloatingPopupButton(int iLokaki, Color pColor, EZInputDelegate pOnClick = null)
    {
        this.iLokaki    = iLokaki;
        this.pColor     = pColor;
        this.pOnClick   = pOnClick;
    }

    public GenericFloatingPopupButton( int iLokaki, string sStyle, EZInputDelegate pOnClick = null)
    {
        this.iLokaki    = iLokaki;
        this.m_sStyle   = sStyle;
        this.pOnClick   = pOnClick;
    }

    public GenericFloatingPopupButton PushCallback(EZInputDelegate pOnClick = null)
    {
        this.pOnClick = pOnClick;

        return this;
    }

    public void ApplyButton( UIButton pBtn )
    {
        // A non-empty style wins; otherwise the colour, green by default, is applied.
        if (string.IsNullOrEmpty(m_sStyle))
            pBtn.SetColor(pColor);
        else
            pBtn.SetStyle(m_sStyle);

        // Uses the button's own spriteText, or else the first SpriteText among its children.
        SpriteText pSpriteTextAux = pBtn.spriteText == null ? pBtn.GetComponentInChildren<SpriteText>() : (SpriteText)pBtn.spriteText;
        if(pSpriteTextAux)
        {
            pSpriteTextAux.lokakiTextId = iLokaki;

            pSpriteTextAux.Text = Lokaki.GetText( iLokaki );
        }
        else
        {
            Debug.LogError("Text not found... =(");
        }
    }
}
