/*
 * Shows a floating menu of buttons built from a list of GenericFloatingPopupButton settings,
 * reusing UIButton objects instead of creating new ones each time. Awake pools the buttons already
 * under the container and hides everything. Show lays out an optional title and one pooled button
 * per entry, sizes the background, then scales the popup up from near zero. Close detaches the
 * callbacks and scales it back down.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton pop-up that reuses a pool of buttons found under the container at wake; it grows the
/// pool from the reference button when a list is longer than the pool.
/// </summary>
public class GenericFloatingPopup : SingletonComponent<GenericFloatingPopup>
{
    /// <summary>
    /// Filled in Awake from the container's UIButton children and extended by CreatePanel; slot i
    /// backs the i-th button of the current list.
    /// </summary>
    public List<GameObject> m_UIBtnPool = new List<GameObject>();
    /// <summary>
    /// Template that CreateBtn clones when a list needs more buttons than the pool holds.
    /// </summary>
    public UIButton m_UIBtnRefference;
    public UIContainer m_Container;
    public SpriteText m_textTitle;
    public AutoSpriteControlBase m_spriteBackground;

    private float m_fButtonHeight;

    private EZAnimation m_pTransitionAnim = null;
    private SpriteRoot[] m_pFadeList;

    /// <summary>
    /// Objects placed in the container for the current panel, with the title first when there is
    /// one; DoCloseAnim walks it to detach click delegates.
    /// </summary>
    private List<GameObject> m_UIBtnCurrentObjList = new List<GameObject>();

    /// <summary>
    /// Set in Show and cleared only by OnFinishAnim, so IsOpen stays true while the close animation
    /// runs.
    /// </summary>
    protected bool m_bIsOpen;

    protected const float BG_BOX_BOTTOM_PADDING = 6;

    private const float ANIMSHOW_TIME = 0.1f;
    private const float ANIMSHOW_DELAYBTN_TIME = 0.02f;

    // //
    // Main Awake
    protected override void Awake()
    {
        base.Awake();

        m_pFadeList = GetComponentsInChildren<SpriteRoot>();

        Transform pAuxPool = m_Container.transform;
        for (int i = 0; i < pAuxPool.childCount; i++)
        {
            UIButton pButton = pAuxPool.GetChild(i).GetComponent<UIButton>();
            if (pButton != null)
            {
                m_UIBtnPool.Add(pButton.gameObject);
                pButton.gameObject.SetActive(false);
            }
        }

        // The popup starts hidden; DoShowAnim activates it again.
        gameObject.SetActive(false);
    }

    // //
    // UI Inputs
    public void OnBackClick()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Negative");
        Close();
    }

    // //
    // Interactive Methods
    public void Show(List<GenericFloatingPopupButton> pButtonList, string sTitle = "")
    {
        m_bIsOpen = true;
        CreatePanel(pButtonList, sTitle);
        DoShowAnim();
    }

    private void DoShowAnim()
    {
        gameObject.SetActive(true);
        AdjustBackgroundSize();

        gameObject.transform.localScale = new Vector3(.001f, .001f, .001f);
        // Grows from 0.001 to full scale over ANIMSHOW_TIME (0.1 s), linear, with no delay.
        m_pTransitionAnim = AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, new Vector3(.001f, .001f, .001f), new Vector3(1.0f, 1.0f, 1.0f), EZAnimation.linear, ANIMSHOW_TIME, 0f, null, null);
    }

    public void Close()
    {
        DoCloseAnim();
    }

    private void DoCloseAnim()
    {
        // With the delegates cleared, a press during the shrink does nothing; the title has no
        // UIButton, so the null check skips it.
        foreach (GameObject pObj in m_UIBtnCurrentObjList)
        {
            UIButton button = pObj.GetComponent< UIButton >();
            if (button)
                button.SetInputDelegate(null);
        }

        // The object stays active at near-zero scale; OnFinishAnim only clears the open flag.
        m_pTransitionAnim = AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, new Vector3(1.0f, 1.0f, 1.0f), new Vector3(.001f, .001f, .001f), EZAnimation.linear, ANIMSHOW_TIME, 0f, null, OnFinishAnim);
    }

    public void OnFinishAnim(EZAnimation pAnim)
    {
        m_bIsOpen = false;
    }

    private void CreatePanel(List<GenericFloatingPopupButton> pBtnListConfig, string sTitle = "")
    {
        // Hiding every pooled button and emptying the container keeps entries from a longer
        // previous list from lingering.
        foreach (GameObject pButton in m_UIBtnPool)
        {
            pButton.SetActive(false);
        }

        m_UIBtnCurrentObjList.Clear();
        m_Container.Clear(false);

        // Runs before the loop, so the title becomes the container's first item.
        SetTitle(sTitle);

        // Button i uses pool slot i; the pool is grown when the list is longer than it.
        for (int i = 0; i < pBtnListConfig.Count; ++i)
        {
            GenericFloatingPopupButton pItemAux = pBtnListConfig[i];
            if (i >= m_UIBtnPool.Count)
                m_UIBtnPool.Add(CreateBtn().gameObject);
            UIButton pUIButtonAux = m_UIBtnPool[i].GetComponent<UIButton>();
            if (pUIButtonAux != null)
            {
                pUIButtonAux.gameObject.SetActive(true);
                m_UIBtnCurrentObjList.Add(pUIButtonAux.gameObject);
                m_Container.AddItem(pUIButtonAux.gameObject, false);

                pUIButtonAux.SetInputDelegate(pItemAux.pOnClick);
                // The config object gives up its callback once it is assigned, so showing the same
                // list again needs PushCallback first.
                pItemAux.pOnClick = null;

                pItemAux.ApplyButton(pUIButtonAux);
            }
            else
            {
                Debug.LogError("porra erro aki... " + i, this.gameObject);
            }
        }

        m_Container.UpdatePosition();
        AdjustBackgroundSize();
    }

    void AdjustBackgroundSize()
    {
        Vector3 vSize = m_spriteBackground.GetSize();
        // Width is kept and height becomes the container height plus 20; for example, a 120-unit
        // container gives a 140-unit background.
        vSize.y = m_Container.GetSize().y + 20;
        m_spriteBackground.SetSize(vSize);
    }

    void SetTitle(string sTitle = "")
    {
        // An empty title, the default, hides the text and adds nothing to the container.
        if (sTitle != string.Empty)
        {
            m_textTitle.transform.localScale = new Vector3(1, 1, 1);
            m_textTitle.gameObject.SetActive(true);
            m_textTitle.Text = sTitle;

            m_UIBtnCurrentObjList.Add(m_textTitle.gameObject);
            m_Container.AddItem(m_textTitle.gameObject, true);
        }
        else
        {
            m_textTitle.gameObject.SetActive(false);
        }
    }

    UIButton CreateBtn()
    {
        GameObject pNewBtn = Instantiate(m_UIBtnRefference.gameObject) as GameObject;
        if (pNewBtn != null)
        {
            pNewBtn.transform.parent = m_Container.transform;
            pNewBtn.transform.position = m_UIBtnRefference.transform.position;
            return pNewBtn.GetComponent<UIButton>();
        }
        return null;
    }

    // //
    // Useful Methods
    public bool IsOpen()
    {
        return m_bIsOpen;
    }
}
