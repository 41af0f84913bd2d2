/*
 * Popup shown after a lost war. Start wires four buttons whose press handlers play a click sound,
 * close this popup and open another one: the clan menu with argument 1 for war and continue, with
 * argument 2 for donate, or the shop on thorium. Showing fades every sprite from transparent to
 * its first-seen colour and uses a zero-distance position tween as a timer to call OnShow; hiding
 * does the reverse and ends in OnHide. While the popup is open, a coroutine bobs the shop and
 * donate buttons. Waking and showing also report the loss to the audio, event and offer systems.
 */
using UnityEngine;
using System.Collections;

public class WarDefeatPopup : DorvenexPopupBase
{
    /// <summary>
    /// The ui buttons
    /// </summary>
    [SerializeField]
    private UIButton m_btnShop;
    [SerializeField]
    private UIButton m_btnDonate;
    [SerializeField]
    private UIButton m_btnClanWar;
    [SerializeField]
    private UIButton m_btnContinue;

    /// <summary>
    /// The event points box
    /// </summary>
    [SerializeField]
    private GameObject m_gEventBox;
    [SerializeField]
    private SpriteText m_lblTotalEventPointsAmount;

    #region Monobehaviour

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        if(m_btnClanWar != null)
        {
            m_btnClanWar.SetInputDelegate(OnClickWar);
        }
        if(m_btnContinue != null)
        {
            m_btnContinue.SetInputDelegate(OnClickContinue);
        }
        if(m_btnShop != null)
        {
            m_btnShop.SetInputDelegate(OnClickShop);
        }
        if(m_btnDonate != null)
        {
            m_btnDonate.SetInputDelegate(OnClickDonate);
        }
        // The event points box starts hidden; only the protected SetEventPointsBoxVisible shows it
        // again.
        SetEventPointsBoxVisible(false);
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {

    }

    #endregion // Monobehaviour

    #region UI Events

    /// <summary>
    /// Called when [click war].
    /// </summary>
    /// <param name="ptr">The PTR.</param>
    private void OnClickWar(ref POINTER_INFO ptr)
    {
        // Only the press event acts; other pointer events on the button are ignored.
        if(ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");

            Close();

            ClanMenuPopup clanPopup = UIPopupManager.GetPopup<ClanMenuPopup>();
            if(clanPopup != null)
            {
                clanPopup.Open(1);
            }
        }
    }

    /// <summary>
    /// Called when [click continue].
    /// </summary>
    /// <param name="ptr">The PTR.</param>
    private void OnClickContinue(ref POINTER_INFO ptr)
    {
        if(ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");

            Close();

            ClanMenuPopup clanPopup = UIPopupManager.GetPopup<ClanMenuPopup>();
            if(clanPopup != null)
            {
                clanPopup.Open(1);
            }
        }
    }

    /// <summary>
    /// Called when [click shop].
    /// </summary>
    /// <param name="ptr">The PTR.</param>
    private void OnClickShop(ref POINTER_INFO ptr)
    {
        if(ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");

            Close();

            ShoppingPopup popup = UIPopupManager.GetPopup<ShoppingPopup>();
            popup.Open(RESOURCE_TYPE.Thorium);
        }
    }

    /// <summary>
    /// Called when [click donate].
    /// </summary>
    /// <param name="ptr">The PTR.</param>
    private void OnClickDonate(ref POINTER_INFO ptr)
    {
        if(ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");

            Close();

            ClanMenuPopup clanPopup = UIPopupManager.GetPopup<ClanMenuPopup>();
            // Argument 2 asks the clan menu for a different state from the 1 used by the war and
            // continue buttons.
            clanPopup.Open(2);
        }
    }
    #endregion // UI Events

    #region Animations

    protected override void OnWake()
    {
        base.OnWake();
        // Stopping by name first keeps a second wake from running two bobbing loops at once. This
        // works because the coroutine is also started by name.
        StopCoroutine("AnimateButtons");
        StartCoroutine("AnimateButtons");
    }

    protected override void AfterWake()
    {
        base.AfterWake();

        VelsaniaAudioList.GetInstance().Play("UI_WarLose");

        // Reports the war as finished with false, matching the defeat.
        EventsHelper.OnWarFinish(false);
    }

    protected override void DoHideAnimation()
    {
        // All sprites fade toward transparent black over 0.3 s after a 0.25 s delay, so the fade
        // ends at 0.55 s.
        VelsaniaFade.Do(m_pSpritesList.ToArray(), 
            EZAnimation.ANIM_MODE.To, new Color(0f, 0f, 0f, 1f), new Color(0f, 0f, 0f, 0f),
            new EZAnimation.Interpolator(EZAnimation.expIn),
            0.3f,
            0.25f,
            null,
            null);
        // The start and end positions are equal, so this tween only waits: a 0.55 s delay plus a
        // 0.01 s duration calls OnHide at about 0.56 s, just after the fade ends.
        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.To,
            transform.localPosition, transform.localPosition,
            new EZAnimation.Interpolator(EZAnimation.backIn),
            0.01f, 0.55f, null, OnHide);
        Vector3 vPos = transform.localPosition;
    }

    protected override void DoShowAnimation()
    {
        GetAllSprites();

        // Colours are captured only on the first show, so later shows restore the authored colours
        // rather than the faded ones left by the hide animation.
        if(m_pOriginalColors == null)
        {
            m_pOriginalColors = new Color[m_pSpritesList.Count];

            for(int i = 0; i < m_pSpritesList.Count; ++i)
            {
                m_pOriginalColors[i] = m_pSpritesList[i].Color;
            }
        }
            

        for(int i = 0; i < m_pSpritesList.Count; ++i)
        {
            // Each sprite fades from transparent black to its own stored colour over 0.5 s with no
            // delay.
            VelsaniaFade.Do(m_pSpritesList[i],
            EZAnimation.ANIM_MODE.To, new Color(0f, 0f, 0f, 0f), m_pOriginalColors[i], 
            new EZAnimation.Interpolator(EZAnimation.expOut),
            0.5f, 0f, null, null);
        }

        Vector3 vPos = transform.localPosition;
       
        // Another still tween used as a timer: OnShow fires after a 0.5 s delay plus 0.01 s, once
        // the fade-in has finished.
        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.To,
            transform.localPosition, transform.localPosition,
            new EZAnimation.Interpolator(EZAnimation.backOut),
            0.01f, 0.5f, null, OnShow);
    }

    protected override void OnShow(EZAnimation anim)
    {
        base.OnShow(anim);
        OfferTriggerEvents.OnWarLost();
    }

    /// <summary>
    /// Animate the buttons
    /// </summary>
    private IEnumerator AnimateButtons()
    {
        // The first IsOpen check happens one frame after the coroutine starts.
        yield return null;

        float fTime = 0.0f;

        while(IsOpen())
        {
            // Each step waits at least 0.01 s, so the loop runs at most once per frame.
            yield return new WaitForSeconds(0.01f);

            if(fTime <= 0)
                fTime = 2.0f;

            // Offsets are added every step rather than set, so the button drifts up while the sine
            // is positive and down while it is negative, by up to 0.1 units per step. The donate
            // button uses cosine, a quarter period ahead.
            if(m_btnShop != null)
                m_btnShop.transform.localPosition += new Vector3(0, Mathf.Sin(Time.timeSinceLevelLoad) / 10, 0);

            if(m_btnDonate != null)
                m_btnDonate.transform.localPosition += new Vector3(0, Mathf.Cos(Time.timeSinceLevelLoad) / 10, 0);
        }
    }
    #endregion // Animations
    
    #region Event points

    /// <summary>
    /// Sets the event points box visible.
    /// </summary>
    /// <param name="bVisible">If set to <c>true</c> set the event points box visible.</param>
    protected void SetEventPointsBoxVisible(bool bVisible)
    {
        m_gEventBox.SetActive(bVisible);
    }

    /// <summary>
    /// Sets the event points.
    /// </summary>
    /// <param name="iAmount">The i amount.</param>
    public void SetEventPoints(int iAmount)
    {
        // Formats the amount with UtilityScript.ThousandFormat; the box must be made visible
        // separately.
        m_lblTotalEventPointsAmount.Text = UtilityScript.ThousandFormat(iAmount);
    }

    #endregion
}
