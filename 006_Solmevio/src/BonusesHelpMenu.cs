/*
 * Shows a popup of five bonus percentages that closes when its background is pressed. SetTexts
 * fills the labels from fractional values. Open activates the object, lays out the content, then
 * stretches the background to fit it.
 */
using UnityEngine;
using System;

public class BonusesHelpMenu : MonoBehaviour
{
	[SerializeField]
	SpriteText[] m_Labels;

	[SerializeField]
	AutoSpriteControlBase m_imgBackground;
    [SerializeField]
    UIContainer m_alignContent;

	void Start(){
		if (m_imgBackground!= null)
			m_imgBackground.SetInputDelegate(OnClickBackground);
	}
	#region Events

	private void OnClickBackground(ref POINTER_INFO ptr){
		// Only the press event closes the menu; other pointer events on the background are
		// ignored.
		if( ptr.evt == Defs.GUI_PRESS_EVENT ){
            VelsaniaAudioList.GetInstance().Play("Click_Negative");
			this.Close();
		}

	}
	#endregion
	/// <summary>
	/// Each value is a fraction scaled to a whole percent with Math.Round, which rounds midpoints
	/// to even: 0.125 gives 12.5 and shows as 12%, 0.456 shows as 46%. Once m_Labels is non-null it
	/// needs at least five entries; the fourth label takes fTarget and the fifth fSugar.
	/// </summary>
	public void SetTexts(float fAgrressive = 0, float fFort = 0, float fStrat= 0, float fSugar = 0, float fTarget = 0){
		if (m_Labels != null) {
			if (m_Labels [0] != null) {
				m_Labels [0].Text = Lokaki.GetText (434).Replace ("<value>", (Math.Round(fAgrressive * 100, 0)  + "%"));
			}

			if (m_Labels [1] != null) {
				m_Labels [1].Text = Lokaki.GetText (436).Replace ("<value>", (Math.Round(fFort * 100, 0)  + "%"));
			}

			if (m_Labels [2] != null) {
				m_Labels [2].Text = Lokaki.GetText (435).Replace ("<value>", (Math.Round(fStrat * 100, 0)  + "%"));	
			}

			if (m_Labels [3] != null) {
				m_Labels [3].Text = Lokaki.GetText (437).Replace ("<value>", (Math.Round(fTarget * 100, 0)  + "%"));
			}

			if (m_Labels [4] != null) {
				m_Labels [4].Text = Lokaki.GetText (438).Replace ("<value>", (Math.Round(fSugar * 100, 0)  + "%"));
			}
		}
	}

	public void Open(){
        this.gameObject.SetActive (true);

        if (m_alignContent != null)
        {
            m_alignContent.UpdatePosition(true);

            if (m_imgBackground != null)
            {
                Vector3 _size = m_imgBackground.GetSize();

                // The height is read after UpdatePosition has laid the content out, and 12 is
                // added: 200 units of content give a 212-unit background.
                _size.y = m_alignContent.GetSize().y + 12;

                m_imgBackground.height = _size.y;
                m_imgBackground.SetSize(_size);
            }
        }
	}

	public void Close(){
        gameObject.SetActive (false);
	}

	public bool IsOpen(){
		return gameObject.activeInHierarchy;
	}
}
