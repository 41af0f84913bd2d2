/*
 * Info popup that shows either a league table or a war explanation, chosen by m_eInfoType. Callers
 * set the type through SetOpen or SetInfoType, and OnEnable then builds the content. That means
 * spawning a LeagueInfoItem for each reachable league into the scroll list, or adding the single
 * war content item. The two Setup methods move the slider, upper mask and scroll list between two
 * fixed layouts held in the constants. For war types the explanation label is hidden on wake and
 * revealed with a text fade after wake, and OnClose stops that fade.
 */
using System;
using UnityEngine;

public class WarLeagueInfoPopup : BaseInfoPopup
{
    public WarLeagueInfoPopup()
    {
    }

    public enum InfoType
    {
        WAR = 0,
        LEAGUE = 1,
        EVENT_CRYSTAL_QUEEN = 2
    }

    // Prefabs and Components
    [SerializeField]
    private SpawnPool m_pLeagueInfoItemPool;

    [SerializeField]
    private UIListItemContainer m_pWarInfoContent;
    [SerializeField]
    private SpriteText m_lblWarInfoCapture;
    [SerializeField]
    private SpriteText m_lblWarExaplanationText;

    [SerializeField]
    private UIContainer m_pMinSugarContainer;

    // Private members
    private WarLeagueInfoPopup.InfoType m_eInfoType;

    private const float LEAGUE_INFO_UPPER_MASK_POSITION_Y = 50.17533f;
    private const float LEAGUE_INFO_SCROLL_POSITION_Y = -13.62323f;
    private const float LEAGUE_INFO_SCROLL_HEIGHT = 126.8f;

    private const float WAR_INFO_UPPER_MASK_POSITION_Y = 61.91602f;
    private const float WAR_INFO_SCROLL_POSITION_Y = -8.3f;
    private const float WAR_INFO_SCROLL_HEIGHT = 139.5f;

    private const float WAR_INFO_SLIDER_SIZE = 140.0f;
    private const float LEAGUE_INFO_SLIDER_SIZE = 133.0f;

    protected override void OnWake ()
    {
        base.OnWake();

        // EVENT_CRYSTAL_QUEEN shares the war layout and the explanation animation.
        if (m_eInfoType == WarLeagueInfoPopup.InfoType.EVENT_CRYSTAL_QUEEN || m_eInfoType == InfoType.WAR)
        {
            m_lblWarExaplanationText.gameObject.SetActive (false);
        }
    }

    protected override void AfterWake()
    {
        base.AfterWake();

        if (m_eInfoType == WarLeagueInfoPopup.InfoType.EVENT_CRYSTAL_QUEEN || m_eInfoType == InfoType.WAR)
        {
            m_lblWarExaplanationText.gameObject.SetActive (true);
            // The second argument scales with the text length at 0.25 per displayed character, so
            // a 40-character explanation gives 10.
            VelsaniaAnimateSpriteTextFadeFlow.Do (
                m_lblWarExaplanationText,
                m_lblWarExaplanationText.DisplayString.Length * 0.25f,
                new EZAnimation.Interpolator(EZAnimation.linear), 0.6f);
        }
    }

    protected override void OnClose ()
    {
        // Stops any running colour animation on the explanation label before the base close runs.
        EZAnimator.instance.Stop (m_lblWarExaplanationText, EZAnimation.ANIM_TYPE.SpriteTextColor);
        base.OnClose ();
    }

    public void SetOpen(bool bOpen, WarLeagueInfoPopup.InfoType eType)
    {
        // The type is stored before the base SetOpen, so anything that call triggers, such as
        // OnEnable, sees the new type.
        m_eInfoType = eType;
        base.SetOpen(bOpen);
    }
    
    private void OnEnable()
    {
        // OnEnable reads the stored type, so it must be set before enabling. Any type other than
        // LEAGUE, including EVENT_CRYSTAL_QUEEN, shows the war content.
        if (m_eInfoType == InfoType.LEAGUE)
            ShowLeagueInfos ();
        else
            ShowWarInfos ();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Clears the list with true here, unlike the false used when switching layouts, and then
        // empties the row pool.
        m_scrollList.ClearList (true);
        m_pLeagueInfoItemPool.Clear(false);
    }

    protected override void OnClickCloseButton()
    {
        base.OnClickCloseButton();
        Close();
    }

    public void SetInfoType(WarLeagueInfoPopup.InfoType eType)
    {
        m_eInfoType = eType;

        // Only layout, title and visibility change here; the league rows themselves are built by
        // ShowLeagueInfos from OnEnable.
        switch (eType)
        {
            case InfoType.WAR:
            case InfoType.EVENT_CRYSTAL_QUEEN:
                SetupToWarInfo();
                break;
            case InfoType.LEAGUE:
                SetupToLeagueInfo();
                break;
            default:
                break;
        }

        // Adds the war content only for the war types; for the league type SetupToLeagueInfo has
        // made it inactive.
        if (eType != InfoType.LEAGUE)
            m_scrollList.AddItem (m_pWarInfoContent);

    }

    /// <summary>
    /// Setup UI to show league info.
    /// </summary>
    private void SetupToLeagueInfo ()
    {
        // The slider's width takes the league scroll height, 126.8.
        m_sliderScroll.width = LEAGUE_INFO_SCROLL_HEIGHT;

        // Set scroll bar position
        m_sliderScroll.transform.localPosition = new Vector3 (117.6014f, -13.88421f, -1);
        m_sliderScroll.UpdateCamera ();

        m_lblTitle.Text = Lokaki.GetText(1017);
        m_pLabels.SetActive(true);

        // The list is emptied before the layout changes, so rows from an earlier showing do not
        // remain.
        m_scrollList.ClearList(false);
        m_pWarInfoContent.gameObject.SetActive (false);

        Vector3 vMask = m_imgUpperMask.transform.localPosition;
        vMask.y = LEAGUE_INFO_UPPER_MASK_POSITION_Y;
        m_imgUpperMask.transform.localPosition = vMask;
        Vector3 vScroll = m_scrollList.transform.localPosition;
        vScroll.y = LEAGUE_INFO_SCROLL_POSITION_Y;
        m_scrollList.transform.localPosition = vScroll;
        // The list's visible height follows the layout: 126.8 for leagues against 139.5 for war.
        m_scrollList.viewableArea.y = LEAGUE_INFO_SCROLL_HEIGHT;
        m_scrollList.UpdateCamera();
        // Repositions the items of the minimum sugar container for the league view.
        m_pMinSugarContainer.UpdatePosition ();
    }

    /// <summary>
    /// Setup UI to show war info.
    /// </summary>
    private void SetupToWarInfo ()
    {
        m_sliderScroll.width = 137.1f;

        // Set scroll bar position
        m_sliderScroll.transform.localPosition = new Vector3 (117.6014f, -7.589041f, -1);
        m_sliderScroll.UpdateCamera ();

        // EVENT_CRYSTAL_QUEEN keeps whatever title is already set.
        if (m_eInfoType == InfoType.WAR)
        {
            SetTitleText(Lokaki.GetText(1021));
        }

        // Column labels are shown only for the league table.
        m_pLabels.SetActive(false);

        m_scrollList.ClearList(false);
        m_pWarInfoContent.gameObject.SetActive (true);

        Vector3 vMask = m_imgUpperMask.transform.localPosition;
        vMask.y = WAR_INFO_UPPER_MASK_POSITION_Y;
        m_imgUpperMask.transform.localPosition = vMask;
        Vector3 vScroll = m_scrollList.transform.localPosition;
        vScroll.y = WAR_INFO_SCROLL_POSITION_Y;
        m_scrollList.transform.localPosition = vScroll;
        m_scrollList.viewableArea.y = WAR_INFO_SCROLL_HEIGHT;
        m_scrollList.UpdateCamera();
    }

    /// <summary>
    /// Shows the league infos.
    /// </summary>
    void ShowLeagueInfos ()
    {
        SetupToLeagueInfo ();

        // Leagues are read by level, 1 to 10.
        for (int i = 0; i < 10; ++i)
        {
            LeagueData data = GameDataReader.GetLeagueData (i + 1);

            // Do not show not reached leagues.
            if (data.MinSugar < 0)
                continue;

            LeagueInfoItem item = m_pLeagueInfoItemPool.Spawn<LeagueInfoItem> ();
            item.SetInfos (data);

            // The colour follows the league index, not the row position. League 1 is dark and
            // league 2 light, and a skipped league can leave two neighbouring rows the same
            // colour.
            if (i % 2 == 0)
                item.SetColor (LeagueInfoItem.BackgroundColor.DARK);
            else
                item.SetColor (LeagueInfoItem.BackgroundColor.LIGHT);

            m_scrollList.AddItem (item);
        }
    }

    /// <summary>
    /// Shows the war infos.
    /// </summary>
    void ShowWarInfos ()
    {
        SetupToWarInfo ();
        SetWarExplanationText ();

        m_scrollList.AddItem (m_pWarInfoContent);
    }

    // Sets the war explanation texts.
    void SetWarExplanationText()
    {
        m_lblWarInfoCapture.Text = Lokaki.GetText(1022);
        // The "<value>" placeholder is replaced by GetWarShieldTime(3) divided by 3600; for
        // example, 86400 gives 24.
        m_lblWarExaplanationText.Text = Lokaki.GetText(1023).Replace("<value>", (WebServiceHandler.GetInstance().m_ServerDefs.GetWarShieldTime(3) / 3600).ToString());
    }

    /// <summary>
    /// Sets the war info caption text.
    /// </summary>
    /// <param name="sText">S text.</param>
    public void SetWarInfoCaptureText(string sText)
    {
        if (m_lblWarInfoCapture != null)
        {
            m_lblWarInfoCapture.Text = sText;
        }
    }

    /// <summary>
    /// Sets the war explanation texts.
    /// </summary>
    /// <param name="sText">S text.</param>
    public void SetWarExaplanationText(string sText)
    {
        if (m_lblWarExaplanationText != null)
        {
            m_lblWarExaplanationText.Text = sText;

            // The war content's own scroll list, when present, is laid out again because the
            // label's new text can change its size.
            if (m_pWarInfoContent.GetScrollList() != null)
            {
                m_pWarInfoContent.GetScrollList().RepositionItems();
            }
        }
    }
}
