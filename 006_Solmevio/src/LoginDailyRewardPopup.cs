/*
 * Shows the daily login reward as a strip of 7 or 30 day icons, a detail panel for the day being
 * viewed, and a confirm button that claims the pending reward. Start builds the icon strip once,
 * sized by a server flag, and OnWake asks LoginDailyReward for the claimable day and group, fills
 * the icons and shows that day. Two days are tracked: m_iRewardDay is the claimable day and
 * m_iVisibleDay is the one on screen; tapping an icon changes only the visible day and hides the
 * confirm button on other days. Confirm branches on reward type: fixed and hero rewards are
 * requested directly, choice rewards are checked for resource space first, and a box first asks
 * the server for a rolled group, with a later confirm claiming it.
 */
using System;
using UnityEngine;
using System.Collections;

public class LoginDailyRewardPopup : BaseLoginRewardPopup
{
    // Protected
    [SerializeField]
    protected SpriteText m_labelSubTitle;
    [SerializeField]
    protected RewardItemView m_pRewardItemSingle;
    [SerializeField]
    protected RewardItemView[] m_vRewardItemChoice;
    [SerializeField]
    protected UIScrollList m_scrollDays;
    [SerializeField]
    protected DayRewardIcon m_pSampleDayIcon;
    [SerializeField]
    protected Transform m_tSelectedChoiceItem;
    [SerializeField]
    protected UISimpleSprite m_spriteSelectedDayItem;
    [SerializeField]
    protected GameObject m_pItemDialogSingle;
    [SerializeField]
    protected GameObject m_pItemDialogChoice;
    [SerializeField]
    protected GameObject m_pScrollDividers;

    protected DayRewardIcon[] m_vDayIcon;
    /// <summary>
    /// Group chosen for the claimable day; choice groups are 1-based and map to m_vRewardItemChoice
    /// by group minus one, while -1 means no group is known yet (a box not yet rolled, or another
    /// day being viewed).
    /// </summary>
    protected int m_iSelectedGroup;
    protected LoginRewardData m_pRewardData;
    /// <summary>
    /// Set while a box roll is waiting for the server so repeated confirms neither send a second
    /// roll nor claim an unrolled box.
    /// </summary>
    protected bool m_bRequestingBox;
    protected int m_iVisibleDay;
    /// <summary>
    /// Start can run from Unity and also from OnWake, so this flag keeps the setup from running
    /// twice.
    /// </summary>
    protected bool m_bStarted;
    protected bool m_bMonthly;

    // Unity's Functions
    protected override void Start()
    {
        if (m_bStarted)
            return;
        m_bStarted = true;

        base.Start();

        bool bMonthly = false;
        // The 30-day layout is used only when server definitions are loaded and enable it;
        // otherwise the strip has 7 days.
        if (WebServiceHandler.GetInstance().m_ServerDefs != null
            && WebServiceHandler.GetInstance().m_ServerDefs.IsDailyReward30Enabled()
        )
            bMonthly = true;

        SetupUIForMonthly(bMonthly);
    }

    // Override's Function
    protected override void OnWake()
    {
        base.OnWake();

        // HasReward fills both the claimable day and its preselected group; with nothing to claim
        // the data is cleared and the popup hides and destroys itself, and AfterWake closes it
        // because m_pRewardData is null.
        if (LoginDailyReward.GetInstance().HasReward(out m_iRewardDay, out m_iSelectedGroup))
        {
            m_pRewardData = GameDataReader.GetDailyReward(m_iRewardDay);

            if (m_vDayIcon == null) // This will not execute If this panel has just been instantiated.
                Start();

            // Order matters: icons need their data before SetDailyReward marks one, and
            // SetSelectedGroup reads m_iVisibleDay, which SetDailyReward sets.
            UpdateDayItems();
            SetDailyReward(m_iRewardDay, false);
            SetSelectedGroup(m_iSelectedGroup, false);
        }
        else
        {
            m_pRewardData = null;
            OnHide(null);

            Destroy(gameObject);
        }
    }

    protected override void AfterWake()
    {
        base.AfterWake();

        if (m_pRewardData == null)
            Close();
    }

    protected override void OnClose()
    {
        base.OnClose();
    }

    protected override void OnSleep()
    {
        base.OnSleep();

        // Sleeping clears the daily bonus badge on the management menu, when that panel exists.
        ManagementMenu pManagement = PanelControllerBase.GetPanel<ManagementMenu>();

        if (pManagement != null)
            pManagement.RemoveWelcomeScreenBadge(WelcomeScreenPopup.BADGES.DailyBonus);
    }

    protected override void OnInputBack()
    {
        // Back claims when the claimable day is on screen; otherwise it returns the view to that
        // day, restores its group and shows confirm again unless the reward is a choice, which is
        // claimed by picking an option.
        if (m_iRewardDay == m_iVisibleDay)
        {
            OnClickConfirm();
        }
        else
        {
            SetDailyReward(m_iRewardDay, false);
            SetSelectedGroup(m_iSelectedGroup, false);
            if (m_buttonConfirm != null && m_pRewardData != null
                    && m_pRewardData.GetRewardType() != LoginRewardData.TYPE.Choice)
                m_buttonConfirm.gameObject.SetActive(true);
        }
    }

    // Public Function
    public override bool MayShowQueue()
    {
        bool bResult = false;

        if (LoginDailyReward.GetInstance().HasReward())
            bResult = true;

        return bResult;
    }

    // Protected Functions
    protected override LoginRewardBase GetLoginReward()
    {
        return LoginDailyReward.GetInstance();
    }

    protected override void OnClickConfirm()
    {
        base.OnClickConfirm();

        // The base handler runs first; if the popup is no longer open after it, nothing is
        // claimed.
        if (!IsOpen())
            return;

        switch (m_pRewardData.GetRewardType())
        {
            case LoginRewardData.TYPE.Fixed:
            case LoginRewardData.TYPE.Hero:
                RequestRewards(m_pRewardData);
                break;
            case LoginRewardData.TYPE.Choice:
                // A choice is claimed through the space check; if the selected group yields no
                // rewards, the player is asked to pick one instead.
                LoginRewardInfo[] vRewards = m_pRewardData.GetRewards(m_iSelectedGroup);
                if (vRewards == null || vRewards.Length == 0) {
                    GenericPopup pPopup = GenericPopup.Spawn();
                    if (pPopup != null) {
                        pPopup.ShowConfirm("Please Select");
                        pPopup.AutoResize();
                    }
                } else {
                    VerifySpaceForRewards(vRewards);
                }
                break;
            case LoginRewardData.TYPE.Box:
                // A box with group -1 has not been rolled, so the first confirm rolls it; once a
                // group is known and no roll is pending, confirm claims it.
                if (m_iSelectedGroup == -1)
                {
                    RequestOpenBox();
                }
                else if (!m_bRequestingBox)
                {
                    RequestRewards(m_pRewardData);
                }
                break;
        }

        OnAnalyticsEventClick("Confirm");
    }


    protected void OnClickSelectChoice1()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
        // On the claimable day the pick is stored and SetSelectedGroup claims it at once; on any
        // other day it only moves the highlight.
        SetSelectedGroup(1, m_iRewardDay == m_iVisibleDay);
        OnAnalyticsEventClick("Click Choice 1");
    }

    protected void OnClickSelectChoice2()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
        SetSelectedGroup(2, m_iRewardDay == m_iVisibleDay);
        OnAnalyticsEventClick("Click Choice 2");
    }

    /// <summary>
    /// Only press events are handled. The pressed icon's day becomes the visible one; the claimable
    /// day gets its stored group back and confirm for non-choice rewards, while any other day shows
    /// group -1 and hides confirm.
    /// </summary>
    protected void OnInputDayIcon(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            if (ptr.targetObj is DayRewardIcon)
            {
                LoginRewardData pRewardData = ((DayRewardIcon)ptr.targetObj).GetRewardData();
                if (pRewardData != null)
                {
                    int iDay = pRewardData.GetId();
                    if (m_iVisibleDay != iDay)
                    {
                        VelsaniaAudioList.GetInstance().Play("Click_Positive");
                    }
                    SetDailyReward(iDay, false);
                    bool bConfirmable;
                    if (m_iRewardDay == iDay)
                    {
                        bConfirmable = pRewardData.GetRewardType() != LoginRewardData.TYPE.Choice; // 항상 confirm 가능한 choice가 아닐 때 confirm 버튼 활성화
                        SetSelectedGroup(m_iSelectedGroup, false);
                    }
                    else
                    {
                        bConfirmable = false;
                        SetSelectedGroup(-1, false);
                    }
                    m_buttonConfirm.gameObject.SetActive(bConfirmable);
                }
            }
        }
    }

    protected override void RequestRewards(LoginRewardData pRewardData)
    {
        // The claimable day, group and OnReceiveReward callback go to LoginDailyReward; sound and
        // the collect event fire only when the request is accepted.
        bool bSucceed = GetLoginReward().RequestRewards(m_iRewardDay, m_iSelectedGroup, OnReceiveReward, pRewardData);
        if (bSucceed)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            EventsHelper.OnDailyBonusCollect(m_pRewardData, m_iRewardDay, pRewardData, m_iSelectedGroup, false);
        }
    }

    protected void RequestOpenBox()
    {
        // The flag is cleared in OnReceiveBox whatever the outcome, so a failed roll can be
        // retried.
        if (!m_bRequestingBox)
        {
            m_bRequestingBox = true;
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            int[] vGroups;
            float[] vProbability;
            m_pRewardData.GetRewardGroupsProbability(out vGroups, out vProbability);

            // The group is picked at random, weighted by the normalized per-group probabilities
            // from the reward data.
            UtilityScript.NormalizeProbabilityArray(vProbability);
            m_iSelectedGroup = UtilityScript.GetRandomValue(vGroups, vProbability);

            string sJson = DorvenexUtility.GetLoginRewardJson(m_iRewardDay, false, m_iSelectedGroup);

            // The locally rolled group is sent to the server, and its reply may replace it.
            WebServiceHandler.GetInstance().UpdateDailyBonusData(sJson, OnReceiveBox);
        }
    }


    protected void OnReceiveBox(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        m_bRequestingBox = false;
        // On success a parseable "group" from the server overrides the local roll, then the group
        // is stored and the box panel redrawn with its contents and claim label; on failure
        // nothing is redrawn.
        if (passed == 1)
        {
            if (resultJson != null)
            {
                Hashtable pResult = resultJson.GetHastable("result");
                object objGroup = pResult["group"];
                int iGroup;
                if (objGroup != null && int.TryParse(objGroup.ToString(), out iGroup))
                    m_iSelectedGroup = iGroup;
            }
            SetSelectedGroup(m_iSelectedGroup, true);
        }
    }


    /// <summary>
    /// Shows a day in the panel and moves the selection sprite onto its icon; bApply also makes it
    /// the claimable day. Day ids are 1-based: viewing day 3 and then day 5 takes the sprite off
    /// index 2 and puts it on index 4.
    /// </summary>
    protected void SetDailyReward(int iDay, bool bApply = false)
    {
        LoginRewardData pRewardData = GameDataReader.GetDailyReward(iDay);

        if (bApply)
        {
            m_iRewardDay = iDay;
            m_pRewardData = pRewardData;
        }

        // Before any day has been shown m_iVisibleDay is 0, giving -1, which the bounds check
        // skips. The visible day is updated even when the day has no data.
        int iOldVisibleDay = m_iVisibleDay - 1;
        m_iVisibleDay = iDay;
        if (pRewardData == null)
            return;
        bool bConfirmable = false;

        DayRewardIcon pCurrentDayIcon = m_vDayIcon[iDay - 1];
        if (iOldVisibleDay >= 0 && iOldVisibleDay < m_vDayIcon.Length && m_vDayIcon[iOldVisibleDay] != null)
            m_vDayIcon[iOldVisibleDay].RemoveChild(m_spriteSelectedDayItem.gameObject);
        if (pCurrentDayIcon != null)
        {
            m_spriteSelectedDayItem.GetTransform().parent = pCurrentDayIcon.transform;
            m_spriteSelectedDayItem.GetTransform().localPosition = Vector3.zero;
            pCurrentDayIcon.AddChild(m_spriteSelectedDayItem.gameObject);
            // Only the 30-day strip scrolls to the icon, since scroll input is enabled only in
            // monthly mode.
            if (m_bMonthly)
                m_scrollDays.ScrollToItem(pCurrentDayIcon, 0.5f, EZAnimation.EASING_TYPE.QuadraticOutAndBack);
        }
        if (m_spriteSelectedDayItem.IsHidden())
        {
            m_spriteSelectedDayItem.Hide(false);
        }
        // Fixed, box and hero rewards use the single-item panel; a choice uses the two-option
        // panel and leaves confirm hidden.
        switch (pRewardData.GetRewardType())
        {
            case LoginRewardData.TYPE.Fixed:
            case LoginRewardData.TYPE.Box:
            case LoginRewardData.TYPE.Hero:
                bConfirmable = true;
                break;
            case LoginRewardData.TYPE.Choice:
                {
                    bConfirmable = false;

                    // One reward list per option view; when the day has only one group, both
                    // options show it, so groups {4} fill both views with group 4.
                    LoginRewardInfo[][] vRewards = new LoginRewardInfo[2][];
                    int[] vGroups = pRewardData.GetGroups();
                    vRewards[0] = pRewardData.GetRewards(vGroups[0]);
                    if (vGroups.Length <= 1)
                    {
                        vRewards[1] = pRewardData.GetRewards(vGroups[0]);
                    }
                    else
                    {
                        vRewards[1] = pRewardData.GetRewards(vGroups[1]);
                    }
                    // Option buttons are pressable only on the claimable day.
                    bool bInteractable = m_iRewardDay == iDay;
                    for (int i = 0; i < m_vRewardItemChoice.Length; i++)
                    {
                        RewardItemView pRewardView = m_vRewardItemChoice[i];

                        m_labelSubTitle.Text = Lokaki.GetText("%Plus Upon 7Days").Replace("<Day>", pRewardData.GetId().ThousandFormat());
                        pRewardView.SetImage(vRewards[i]);
                        string sDescription = GetRewardsString(vRewards[i]);
                        pRewardView.SetDescription(sDescription);
                        pRewardView.m_labelTitle.Text = Lokaki.GetText("%Bonus_Label").Replace("<Bonus>", (i + 1).ThousandFormat());
                        pRewardView.SetButtonEnabled(bInteractable);
                    }
                    if (m_buttonConfirm != null)
                        m_buttonConfirm.gameObject.SetActive(false);
                }
                break;
        }
        m_pItemDialogSingle.SetActive(bConfirmable);
        m_pItemDialogChoice.SetActive(!bConfirmable);
    }


    /// <summary>
    /// Draws the reward of the visible day, not of any day passed in, for the given group; bApply
    /// also stores the group, so SetDailyReward must run first.
    /// </summary>
    protected void SetSelectedGroup(int iGroup, bool bApply = false)
    {
        if (bApply)
            m_iSelectedGroup = iGroup;

        LoginRewardData pRewardData = GameDataReader.GetDailyReward(m_iVisibleDay);

        if (pRewardData == null)
            return;
        switch (pRewardData.GetRewardType())
        {
            case LoginRewardData.TYPE.Fixed:
            {
                m_pRewardItemSingle.SetTitleDay(pRewardData.GetId());
                LoginRewardInfo[] pRewards = pRewardData.GetRewards();
                string sDescription = GetRewardsString(pRewardData.GetRewards());
                m_pRewardItemSingle.SetDescription(sDescription);
                m_pRewardItemSingle.SetImage(pRewards);
                m_pRewardItemSingle.SetDescriptionSub(null);
                m_pRewardItemSingle.Realign();
                m_buttonConfirm.Text = Lokaki.GetText("%Login_Button_Claim");
            }
                break;
            case LoginRewardData.TYPE.Choice:
            {
                // Group 1 maps to index 0; -1 or 0 leaves the highlight where it was.
                int iIndex = iGroup - 1;
                if (m_tSelectedChoiceItem != null && 0 <= iIndex && iIndex < m_vRewardItemChoice.Length)
                {
                    m_tSelectedChoiceItem.position = m_vRewardItemChoice[iIndex].m_tParent.position;
                }
                // An applied pick claims straight away through OnClickConfirm.
                if (bApply)
                    OnClickConfirm();
            }
                break;
            case LoginRewardData.TYPE.Box:
            {
                string sDescription, sConfirm;
                // An unrolled box shows unknown contents and the roll label; a rolled one shows
                // that group's rewards and the claim label.
                if (iGroup == -1)
                {
                    sDescription = Lokaki.GetText("%Login_Reward_Text_Unknown");
                    sConfirm = Lokaki.GetText("%Lucky_Again_Button");
                    m_pRewardItemSingle.SetImage(LoginRewardData.TYPE.Box, null);
                }
                else
                {
                    sConfirm = Lokaki.GetText("%Login_Button_Claim");
                    LoginRewardInfo[] rewardAry = pRewardData.GetRewards(iGroup);
                    sDescription = GetRewardsString(rewardAry);
                    m_pRewardItemSingle.SetImage(LoginRewardData.TYPE.Box, rewardAry);
                }
                m_pRewardItemSingle.SetDescription(sDescription);
                m_pRewardItemSingle.SetTitleDay(pRewardData.GetId());
                m_pRewardItemSingle.Realign();
                m_buttonConfirm.Text = sConfirm;
            }
                break;
            case LoginRewardData.TYPE.Hero:
            {
                HeroType piece = pRewardData.GetHeroReward();
                m_pRewardItemSingle.SetTitleDay(pRewardData.GetId());
                m_pRewardItemSingle.SetDescription(piece.GetEnumLokakiText());
                m_buttonConfirm.Text = Lokaki.GetText("%Login_Text_Hero_Appear");
                LoginRewardInfo[] aData = pRewardData.GetRewards(iGroup);
                m_pRewardItemSingle.SetImage(LoginRewardData.TYPE.Hero, aData);
                m_pRewardItemSingle.Realign();
                break;
            }
        }

        // Particle effects restart on every view each time, including the views hidden by the
        // dialog toggle.
        m_pRewardItemSingle.StartParticleEffect();
        for (int i = 0; i < m_vRewardItemChoice.Length; i++)
        {
            m_vRewardItemChoice[i].StartParticleEffect();
        }
    }

    protected void UpdateDayItems()
    {
        // Each icon gets reward data, wrapping with a modulo when there are fewer rows than icons:
        // with 7 rows and 30 icons, index 7 gets row 0. A size mismatch only logs a warning.
        LoginRewardData[] vDatas = GameDataReader.GetDailyReward();

        if (vDatas.Length != m_vDayIcon.Length)
            Debug.LogWarning("vDatas.Length != m_vDayIcon.Length (" + vDatas.Length + " != " + m_vDayIcon.Length + ")");

        for (int i = 0; i < m_vDayIcon.Length; i++)
        {
            DayRewardIcon pIcon = m_vDayIcon[i];
            LoginRewardData pData = vDatas[i % vDatas.Length];
            if (pIcon != null)
            {
                pIcon.SetRewardData(pData);
                pIcon.SetInputDelegate(OnInputDayIcon);
                // Days before the claimable day are marked completed.
                if (pData.GetId() < m_iRewardDay)
                {
                    pIcon.SetCompleted();
                }
            }
        }
    }

    /// <summary>
    /// Checks capacity only for Nano and Thorium. At the first reward that does not fit, the player
    /// is warned of the loss, reward amount minus free space (500 with 200 free loses 300), and the
    /// claim stops; if all fit it is requested directly.
    /// </summary>
    protected void VerifySpaceForRewards(LoginRewardInfo[] vRewards) {
        for (int i = 0; i < vRewards.Length; i++) {
            if (vRewards[i].GetRewardEnum<RESOURCE_TYPE>() == RESOURCE_TYPE.Nano) {
                // Verify Nano
                if (Player.GetInstance().GetData().HasEnoughSpace(RESOURCE_TYPE.Nano, vRewards[i].GetAmount()) == false) {
                    int iLoseAmount = vRewards[i].GetAmount() - Player.GetInstance().GetData().GetNanoFreeSpace();
                    WarningLoseResource(RESOURCE_TYPE.Nano, iLoseAmount);
                    return;
                }
            } else if (vRewards[i].GetRewardEnum<RESOURCE_TYPE>() == RESOURCE_TYPE.Thorium) {
                // Verify Thorium
                if (Player.GetInstance().GetData().HasEnoughSpace(RESOURCE_TYPE.Thorium, vRewards[i].GetAmount()) == false) {
                    int iLoseAmount = vRewards[i].GetAmount() - Player.GetInstance().GetData().GetThoriumFreeSpace();
                    WarningLoseResource(RESOURCE_TYPE.Thorium, iLoseAmount);
                    return;
                }
            }
        }
        RequestRewards(m_pRewardData);
    }

    /// <summary>
    /// Choosing yes calls CollectEvenLosing, which claims despite the loss; cancel claims nothing.
    /// </summary>
    protected void WarningLoseResource(RESOURCE_TYPE eResourceType, int iLoseAmount) {
        GenericPopup pPopup = GenericPopup.Spawn();
        if (pPopup != null) {
            Color colorResource = DorvenexUtility.GetResourceColor(eResourceType);
            pPopup.ShowYesCancel(
                Lokaki.GetText("%Login_Popup_Lack_Of_Space_Title"),
                Lokaki.GetText("%Login_Popup_Lack_Of_Space_Message").Replace("<Value>", colorResource + iLoseAmount.ThousandFormat() + "[#]").Replace("<Resource>", colorResource + eResourceType.ResourceTypeToString() + "[#]"),
                CollectEvenLosing);
        }
    }

    protected void CollectEvenLosing() {
        RequestRewards(m_pRewardData);
    }


    /// <summary>
    /// Clones the sample icon once per day into the scroll list, then destroys the sample, so any
    /// later call returns early at the null check and leaves the strip as it was.
    /// </summary>
    protected void CreateDayViews(int iDayAmount)
    {
        if (m_pSampleDayIcon == null)
            return;
        if (m_scrollDays == null)
            return;

        m_scrollDays.ClearList(true);
        this.m_vDayIcon = new DayRewardIcon[iDayAmount];

        m_scrollDays.positionItemsImmediately = false;
        for (int i = 0; i < iDayAmount; i++)
        {
            GameObject goClone = (GameObject)Instantiate(m_pSampleDayIcon.gameObject);
            DayRewardIcon pRewardIcon = goClone.GetComponent<DayRewardIcon>();
            m_vDayIcon[i] = pRewardIcon;
            pRewardIcon.SetColorAlpha(1.0f);
            m_scrollDays.AddItem(goClone);
        }
        Destroy(m_pSampleDayIcon.gameObject);
        m_pSampleDayIcon = null;
    }


    public void OnAnalyticsEventClick(string sButtonType)
    {
        EventsHelper.OnUITapped("Daily Reward Popup", sButtonType);
    }

    /// <summary>
    /// Dividers and scroll input are on only in monthly mode, which also picks 30 icons instead of
    /// 7.
    /// </summary>
    public void SetupUIForMonthly(bool bMonthly)
    {
        m_bMonthly = bMonthly;
        if (m_pScrollDividers != null)
            m_pScrollDividers.gameObject.SetActive(bMonthly);
        if (m_scrollDays != null)
            m_scrollDays.controlIsEnabled = bMonthly;
        int iNBoxes = 7;
        if (bMonthly)
            iNBoxes = 30;

        CreateDayViews(iNBoxes);
    }

    public override void EditorOnScanStart(bool bInverse)
    {
        base.EditorOnScanStart(bInverse);
        // Runs the reference scan on each choice view and on the single view, skipping null
        // entries.
        foreach (IAutoReference pAutoRefer in UtilityScript.Merge(this.m_vRewardItemChoice, new[] { m_pRewardItemSingle }))
        {
            if (pAutoRefer != null)
            {
                if (bInverse)
                    pAutoRefer.ScanFieldReferencesInverse();
                else
                    pAutoRefer.ScanFieldReferences(false);
            }
        }
    }
}
