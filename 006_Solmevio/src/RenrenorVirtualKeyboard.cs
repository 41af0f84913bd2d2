/*
 * A keyboard that opens KeyboardPopup with the current Text instead of a native keyboard. When the
 * popup returns, its text replaces Text and the keyboard closes.
 */
using UnityEngine;


public class RenrenorVirtualKeyboard : RenrenorKeyboardBase 
{
    //-------------------------------------------------------------------------
    public RenrenorVirtualKeyboard() : base()
    {

    }
    //-------------------------------------------------------------------------
    public override void OpenIt()
    {
        base.OpenIt();

        KeyboardPopup.Show(Text, OnClose);
    }

    //-------------------------------------------------------------------------
    void OnClose(string sText)
    {
        Text = sText;

        CloseIt();
    }
}
