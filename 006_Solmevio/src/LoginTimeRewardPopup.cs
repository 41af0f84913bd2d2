/*
 * Shows one time-window login reward and claims it on confirm. OnWake uses data handed in through
 * SetRewardData, or else the current event from LoginTimeReward; AfterWake closes the popup when
 * there is none, and OnSleep clears the data so the next wake looks it up again. The view lists
 * the rewards and a message describing the next reward window.
 */
using System;

public class LoginTimeRewardPopup : BaseLoginRewardPopup
{
    // Protected variables
    [UnityEngine.SerializeField]
    protected RewardItemView m_pRewardItemView;
    protected LoginRewardData m_pRewardData;
    private LoginRewardInfo[] m_vRewards;


    // Unity's Functions
    protected override void Awake()
    {
        base.Awake();
        // The message stays empty until SetComeBackMessage fills it.
        m_pRewardItemView.SetMessage(string.Empty);
    }

    // Override's Function
    protected override void OnWake()
    {
        base.OnWake();

        // Data set through SetRewardData before waking takes precedence over the current event.
        if (m_pRewardData == null)
            m_pRewardData = LoginTimeReward.GetInstance().GetCurrentEvent();

        if (m_pRewardData != null)
        {
            m_iRewardDay = m_pRewardData.GetId();
            SetRewardView(m_pRewardData);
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

        m_pRewardData = null;
    }

    // Protected Functions
    protected override LoginRewardBase GetLoginReward()
    {
        return LoginTimeReward.GetInstance();
    }

    protected override void OnClickConfirm()
    {
        base.OnClickConfirm();

		// The base handler runs first; if the popup is no longer open after it, nothing is
		// claimed.
		if(!IsOpen())
			return;

		if(m_pRewardData != null)
			{
				RequestRewards(m_pRewardData);
				EventsHelper.OnTimeBonusCollect(m_pRewardData);
				m_vRewards = null;
			}
    }

    // Public Function
    public void SetRewardData(LoginRewardData pRewardData)
    {
        this.m_pRewardData = pRewardData;
    }

    public void SetRewardView(LoginRewardData pRewardData)
    {
        LoginRewardInfo[] vRewards = pRewardData.GetRewards();
        m_vRewards = vRewards;
        m_pRewardItemView.SetImage(LoginRewardData.TYPE.Box, vRewards);
        string sDescription = GetRewardsString(vRewards);
        m_pRewardItemView.SetDescription(sDescription);

        SetComeBackMessage();

        m_buttonConfirm.Text = Lokaki.GetText("%Login_Button_Claim");
    }

    /// <summary>
    /// Builds the message from the next event's local start and end times, its concatenated reward
    /// strings and its start weekday; with no next event the message is emptied.
    /// </summary>
    protected void SetComeBackMessage()
    {
        LoginRewardData pNextData = LoginTimeReward.GetInstance().GetNextEvent();

        if (pNextData != null)
        {
            DateTime dtStartLocal = pNextData.GetTimeStartLocal();
            DateTime dtEndLocal = pNextData.GetTimeEndLocal();
            string sFormatTime = Lokaki.GetText("%Time_Format_Minute");
            string sTimeStart = DorvenexUtility.ToDateFormat(dtStartLocal, sFormatTime);
            bool bEndsNextDay = false;
            // The next-day flag is set only in Korean and only when the end's weekday comes later
            // than the start's, such as a Monday 23:00 start and Tuesday 01:00 end.
            if (dtStartLocal.DayOfWeek < dtEndLocal.DayOfWeek && Lokaki.GetUsingLanguage() == Lokaki.LANGUAGES.KR)
                bEndsNextDay = true;
            string sTimeEnd = DorvenexUtility.ToDateFormat(dtEndLocal, sFormatTime, bEndsNextDay);
            string sRewards = string.Empty;

            for (int i = 0; i < pNextData.GetRewards().Length; i++)
            {
                sRewards += pNextData.GetRewards()[i].GetRewardString(false);
            }

            m_pRewardItemView.SetMessage(
                Lokaki.GetText("%Login_Time_Reward_Message")
                    .Replace("<StartTime>", sTimeStart)
                    .Replace("<EndTime>", sTimeEnd)
                    .Replace("<Rewards>", sRewards)
                    .Replace("<DayOfWeek>", dtStartLocal.DayOfWeek.ToDayOfWeekString())
                );
        }
        else
        {
            // Set Empty Message.
            m_pRewardItemView.SetMessage(string.Empty);
        }
    }
}
