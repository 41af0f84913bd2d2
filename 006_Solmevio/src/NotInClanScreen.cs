/*
 * Drives the clan panel shown to a player who is not in a clan: it colors and enables the create
 * and join buttons, fills the info labels, and counts down a clan-leave cooldown. SetClanMenu has
 * to run before any cooldown starts, because it creates the timer the countdown coroutine polls
 * and stores the menu that is refreshed afterwards. SetScreen chooses between cooldown,
 * create-locked and open states from ClanInfoController. SetClanCooldownActive turns the stored
 * cooldown into seconds left and starts _UpdateCooldownTimer, which ticks the label down and, at
 * zero, asks the server for the new cooldown and updates the menu view.
 */
using System;
using UnityEngine;

public class NotInClanScreen : MonoBehaviour
{
    [SerializeField] SpriteText m_lblCreateLockInfo;
    [SerializeField] SpriteText m_lblCreateClanInfo;
    [SerializeField] SpriteText m_lblUnlockCreateInfo;
    [SerializeField] UIButton m_btnCreateClan;
    [SerializeField] UIButton m_btnJoinClan;
    [SerializeField] UISimpleSprite m_spriteThoriumIcon;
    [SerializeField] SpriteText m_lblThoriumValue;
    [SerializeField] SpriteText m_lblCdTime;

    Color m_DefaultBtnColor;
    ClanMenuPopup m_pMenuReference;
    VelsaniaTimingChecker m_pTimer;
    /// <summary>
    /// Keeps the countdown coroutine's loop running; cleared once the countdown reaches zero.
    /// </summary>
    bool m_bUpdateTime = false;
    /// <summary>
    /// Seconds left on the cooldown, decremented by the coroutine.
    /// </summary>
    long m_iTimeLeft = 0;

    public void SetClanMenu(ClanMenuPopup pMenu)
    {
        m_pMenuReference = pMenu;
        // The countdown coroutine calls MayEndFrame on this timer, so it must exist before
        // SetClanCooldownActive runs.
        m_pTimer = new VelsaniaTimingChecker(10);
    }

    private void Start()
    {
        m_DefaultBtnColor = new Color(0.8039216f, 0f, 1f);
        if (m_lblCdTime != null)
        {
            m_lblCdTime.Color = Defs.GUI_LIGHT_YELLOW_COLOR;
        }
    }

    public void SetInputDelegate(EZInputDelegate delOnCreate,EZInputDelegate delOnJoin)
    {
        m_btnCreateClan.SetInputDelegate(delOnCreate);
        m_btnJoinClan.SetInputDelegate(delOnJoin);
    }

    public void SetCreateClanCost( int iValue)
    {
        m_lblThoriumValue.Text = UtilityScript.ThousandFormat(iValue);
    }

    /// <summary>
    /// Buttons that have a style name keep their color, and only unstyled ones turn purple or gray
    /// with disabled child labels. Input enabling follows the flags either way, and the info labels
    /// always get the unlock text whatever the flags are.
    /// </summary>
    public void SetLocked(bool bLockCreate=true, bool bLockJoin=false)
    {
        // Color the buttons.
        if (!bLockCreate && !m_btnCreateClan.HasStyleName())
            m_btnCreateClan.Color = Defs.GUI_BUTTON_PURPLE;
        if (!bLockJoin && !m_btnJoinClan.HasStyleName())
            m_btnJoinClan.Color = Defs.GUI_BUTTON_PURPLE;

        if (!m_btnCreateClan.HasStyleName() && bLockCreate)
        {
            m_btnCreateClan.Color = Color.gray;

            SpriteText[] lTextLabels = m_btnCreateClan.GetComponentsInChildren<SpriteText>();
            if( lTextLabels != null)
            {
                for( int i = 0; i < lTextLabels.Length; i++)
                    lTextLabels[i].SetColor(Defs.GUI_BTN_LBL_DISABLED);
            }
        }
        if (!m_btnJoinClan.HasStyleName() && bLockJoin)
        {
            m_btnJoinClan.Color = Color.gray;

            SpriteText[] lTextLabels = m_btnJoinClan.GetComponentsInChildren<SpriteText>();
            if (lTextLabels != null)
            {
                for (int i = 0; i < lTextLabels.Length; i++)
                    lTextLabels[i].SetColor(Defs.GUI_BTN_LBL_DISABLED);
            }
        }

        // Lock the buttons' input.
        m_btnJoinClan.SetControlEnabled(!bLockJoin);
        m_btnCreateClan.SetControlEnabled(!bLockCreate);

        // Set the info labels.
        m_lblCreateClanInfo.gameObject.SetActive(false);
        m_lblCreateClanInfo.Text = Lokaki.GetText("ClanMenu_Lbl_UnlockClanCreation");
        m_lblCreateLockInfo.gameObject.SetActive(true);
        // The server's required anthill level is shown plus one, so a value of 4 is displayed as
        // level 5.
        m_lblUnlockCreateInfo.Text = Lokaki.GetText("ClanMenu_Lbl_UnlockClanCreationInfoAnthillLevel").Replace("<Level>", (WebServiceHandler.GetInstance().m_ServerDefs.GetRequiredAnthillLevelForClanCreation() + 1).ToString());
        m_lblUnlockCreateInfo.gameObject.SetActive(true);
    }

    public void SetScreen(bool bLocked, int iThoriumValue)
    {
        m_lblThoriumValue.Text = UtilityScript.ThousandFormat(iThoriumValue);

        // The cooldown state wins over bLocked. If bLocked is true, joining is not allowed and
        // there is no cooldown, no branch runs and the screen keeps its previous state.
        if (!ClanInfoController.Instance.CanJoinClan() && ClanInfoController.Instance.ClanCooldown > 0)
        {
            SetClanCooldownActive();
        }
        else if (bLocked)
        {
            if (ClanInfoController.Instance.CanJoinClan())
            {
                SetLocked(true);
                m_lblCreateLockInfo.Text = Lokaki.GetText("ClanMenu_Lbl_UnlockClanCreationInfo").ToUpper();
                m_lblCdTime.gameObject.SetActive(false);
            }
        }
        else
        {
            if (ClanInfoController.Instance.CanJoinClan())
            {
                SetLocked(false, false);
                m_lblThoriumValue.gameObject.SetActive(true);
                m_lblThoriumValue.Color = Color.white;
                m_spriteThoriumIcon.gameObject.SetActive(true);

                m_lblCreateClanInfo.gameObject.SetActive(true);
                m_lblCreateClanInfo.Text = Lokaki.GetText("ClanMenu_Lbl_UnlockClanCreationAlt");
                m_lblCreateLockInfo.gameObject.SetActive(false);
                m_lblUnlockCreateInfo.gameObject.SetActive(false);
                m_lblCdTime.gameObject.SetActive(false);
            }
            else if(ClanInfoController.Instance.ClanCooldown > 0)
            {
                SetClanCooldownActive();
            }
            else
            {
                // Joining is not allowed and there is no cooldown, so both buttons are locked.
                SetLocked(true, true);
            }
        }
    }

    public void SetClanCooldownActive()
    {
        SetLocked(true, true);
        m_lblCreateClanInfo.gameObject.SetActive(false);
        m_lblCreateLockInfo.gameObject.SetActive(true);
        m_lblCdTime.gameObject.SetActive(true);
        // A color code string is prepended to the localized text to tint it.
        m_lblCreateLockInfo.Text = Defs.GUI_LIGHT_RED_COLOR + Lokaki.GetText("ClanMenu_Lbl_ClanLeaveCooldownTime");

        m_bUpdateTime = true;
        // ClanCooldown is a Unix timestamp, while the server time is in ticks. Their difference is
        // turned into seconds, so a cooldown ending 120 seconds after server time gives 120. If
        // the cooldown has already passed, the value is zero or negative and the coroutine goes
        // straight to the server check.
        DateTime cdDate = UtilityScript.GetUnixDate((int)ClanInfoController.Instance.ClanCooldown);
        DateTime serverDate = new DateTime(DorvenexUtility.GetServerTime());
        m_iTimeLeft = DorvenexUtility.TicksToSeconds((cdDate - serverDate).Ticks);
        // Stops an earlier countdown so that two coroutines never decrement the same counter.
        StopAllCoroutines();
        StartCoroutine(_UpdateCooldownTimer());
    }

    void SetCooldownTimeLeft(long iSeconds)
    {
        if (m_lblCdTime != null)
        {
            // The seconds are converted back to ticks for the date formatter.
            m_lblCdTime.Text = DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(iSeconds),false,0,true);
        }
    }

    System.Collections.IEnumerator _UpdateCooldownTimer()
    {
        while (m_bUpdateTime)
        {
            // A countdown step only happens when the timer's MayEndFrame returns true.
            if (m_pTimer.MayEndFrame(true))
            {
                if (m_iTimeLeft > 0)
                {
                    // The counter is decremented before it is shown, so starting from 120 the
                    // label first reads 119, then the coroutine waits one second.
                    SetCooldownTimeLeft(--m_iTimeLeft);
                    yield return new WaitForSeconds(1f);
                }
                else
                {
                    // At zero, the coroutine requests a fresh status and clears the flag so the
                    // loop ends.
                    CheckPlayerCooldown();
                    m_bUpdateTime = false;
                }
            }
        }

        yield return null;
    }

    private void CheckPlayerCooldown()
    {
        WebServiceHandler.GetInstance().RequestPlayerClanCooldownStatus(
            new WebServiceScript.ResultHandler(OnGetCdStatusResponse)
            );
    }

    private void OnGetCdStatusResponse(int passed, string action, string result, JsonObjectHelper jsonObj)
    {
        // When passed is not positive, the response is ignored and nothing is retried.
        if (passed > 0)
        {
            JsonObjectHelper resultObj = new JsonObjectHelper(result);
            // A missing leave_date is stored as -1. UpdateView then re-renders the menu, which can
            // call SetScreen again.
            ClanInfoController.Instance.ClanCooldown = resultObj.GetLong("leave_date", -1);

            m_pMenuReference.UpdateView();
        }
    }
}
