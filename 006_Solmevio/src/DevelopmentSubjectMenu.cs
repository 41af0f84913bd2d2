/*
 * Lays out a vertical list of subject buttons and handles presses on them. Start stacks each
 * button 14 units below the previous one and tags it with its list index. A press copies that
 * button's text into the subject label, moves the selector sprite to the button's height and asks
 * the compose screen to close this menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class DevelopmentSubjectMenu : MonoBehaviour
{
    private const int SPACE_Y_BETWEEN_SUBJECTS = 14;

    [SerializeField]
    private List<UIButton> m_lSubjectOptions;
    [SerializeField]
    private UITiledSprite m_imgSelector;
    [SerializeField]
    private SpriteText m_labelSubject;
    [SerializeField]
    private InboxCompose m_pInboxCompose;

    private void Start()
    {
        SetSubjectOptions();
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }


    private void SetSubjectOptions()
    {
        for (int iIndex = 0; iIndex < m_lSubjectOptions.Count; ++iIndex)
        {
            Vector3 vPosition = m_lSubjectOptions[iIndex].transform.localPosition;
            // Index 0 sits at y 0, index 1 at -14 and index 2 at -28, while x and z keep their
            // scene values.
            vPosition.y = SPACE_Y_BETWEEN_SUBJECTS * -iIndex;
            m_lSubjectOptions[iIndex].transform.localPosition = vPosition;
            m_lSubjectOptions[iIndex].Data = iIndex;
            m_lSubjectOptions[iIndex].SetInputDelegate(OnClickSubject);
        }
    }

    private void OnClickSubject(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);

            // Data holds the index stored in SetSubjectOptions, so it indexes m_lSubjectOptions
            // directly.
            int iSubject = (int)ptr.targetObj.Data;

            m_labelSubject.Text = m_lSubjectOptions[iSubject].spriteText.Text;
            Vector3 vPosition = m_imgSelector.transform.localPosition;
            vPosition.y = m_lSubjectOptions[iSubject].transform.localPosition.y;
            m_imgSelector.transform.localPosition = vPosition;

            m_pInboxCompose.CloseSubjectsMenu();
        }
    }
}
