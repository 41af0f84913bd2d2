using System.Collections;
using UnityEngine;

/// <summary>
/// Shown after a won clan war: the beaten clan's name and the event points won, with the way on to
/// the clan menu and to the player's prize of the war.
/// </summary>
public class WarWinPopup : DorvenexPopupBase
{
    /// <summary>
    /// The ui buttons
    /// </summary>
    [SerializeField]
    private UIButton m_btnClanWar;
    [SerializeField]
    private UIButton m_btnContinue;

    /// <summary>
    /// The name of the beaten clan
    /// </summary>
    [SerializeField]
    private SpriteText m_lblClanName;

    /// <summary>
    /// The event points box
    /// </summary>
    [SerializeField]
    private GameObject m_gEventBox;
    [SerializeField]
    private SpriteText m_lblTotalEventPointsAmount;

    #region Monobehaviour

    protected override void Start()
    {
        base.Start();

        if(m_btnClanWar != null)
        {
            m_btnClanWar.SetInputDelegate(OnClickWar);
        }
        if(m_btnContinue != null)
        {
            m_btnContinue.SetInputDelegate(OnClickContinue);
        }
    }

    #endregion // Monobehaviour

    #region UI Events

    private void OnClickWar(ref POINTER_INFO ptr)
    {
        if(ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            OpenClanMenu();
        }
    }

    /// <summary>
    /// Closes this popup and asks for the war's prize list (the war tab's), to collect the
    /// player's prize.
    /// </summary>
    private void OnClickContinue(ref POINTER_INFO ptr)
    {
        if(ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            Close();
            WebServiceHandler.GetInstance().RequestWarTabInfo(OnWarTabInfo);
        }
    }

    /// <summary>
    /// The war reward popup with the player's prize (his row of the prize list: its normal and
    /// bonus prizes); the clan menu when he has none.
    /// </summary>
    private void OnWarTabInfo(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        int iPrize = 0;
        if(passed == 1)
        {
            JsonObjectHelper pWar = new JsonObjectHelper(resultJson.GetHastable("result"));
            foreach(Hashtable pRow in new JsonObjectHelper(pWar.GetString("prize_list")).ToArray())
            {
                JsonObjectHelper pMember = new JsonObjectHelper(pRow);
                if(pMember.GetInt("id") == Player.ID)
                {
                    iPrize = pMember.GetInt("normal_prize") + pMember.GetInt("bonus_prize");
                }
            }
        }
        if(iPrize > 0)
        {
            UIPopupManager.GetPopup<ClanWarResultRewardPopup>().Open(iPrize);
        }
        else
        {
            OpenClanMenu();
        }
    }

    /// <summary>
    /// Closes this popup, then opens the clan menu on its war tab.
    /// </summary>
    private void OpenClanMenu()
    {
        Close();

        ClanMenuPopup clanPopup = UIPopupManager.GetPopup<ClanMenuPopup>();
        if(clanPopup != null)
        {
            clanPopup.Open(2);
        }
    }

    #endregion // UI Events

    #region Popup

    protected override void AfterWake()
    {
        base.AfterWake();

        VelsaniaAudioList.GetInstance().Play("UI_WarWin");

        EventsHelper.OnWarFinish(true);
    }

    protected override void OnShow(EZAnimation anim)
    {
        base.OnShow(anim);
        OfferTriggerEvents.OnWarWon();
    }

    #endregion

    #region Info

    /// <summary>
    /// The name of the clan that lost the war.
    /// </summary>
    public void SetClanName(string sName)
    {
        if(m_lblClanName != null)
        {
            m_lblClanName.Text = sName ?? string.Empty;
        }
    }

    /// <summary>
    /// The event points the war gave; the box shows only when there are some.
    /// </summary>
    public void SetEventPointsAmount(int iAmount)
    {
        if(m_lblTotalEventPointsAmount != null)
        {
            m_lblTotalEventPointsAmount.Text = UtilityScript.ThousandFormat(iAmount);
        }
        if(m_gEventBox != null)
        {
            m_gEventBox.SetActive(iAmount > 0);
        }
    }

    #endregion
}
