/*
 * Offers and tracks an experience boost for one hero. SetHeroInfo fills the duration label from
 * the server definitions and calls UpdateState. UpdateState picks one of four views: no data,
 * maximum level, boost or double-XP event active (button off, refreshed by a timer), or available
 * for purchase with a price and an optional discount tag. A click opens a confirmation popup
 * through AskBoostHero and remembers the hero in m_eHeroToBoost. Confirming checks cash and sends
 * a purchase request, and the response updates cash and the hero's boost, saves, notifies the
 * change delegate and refreshes. m_eHeroToBoost is cleared after the response or when cash is
 * short.
 */
using System;
using System.Collections;
using UnityEngine;

public class HeroBoosterButton : MonoBehaviour
{
    [SerializeField]
    protected UIButton m_buttonBoost;

    [SerializeField]
    protected SpriteText m_labelDuration;

    [SerializeField]
    protected SpriteText m_labelPrice;

    [SerializeField]
    protected SpriteText m_labelDescription;

    [SerializeField]
    protected UIContainer m_pContainer;

    [SerializeField]
    protected GameObject m_pEnabledStuff;

    [SerializeField]
    protected GameObject m_pDisabledStuff;

    [SerializeField]
    protected FindMatchDiscountTag m_pDiscount;

    [SerializeField]
    protected bool m_bAbbreviateTime = false;

    protected HeroInfo m_pHeroInfo;

    protected VelsaniaTimingChecker m_pTimerUpdate;

    protected CommonDefs.SimpleCommand m_delOnBoostChange;

    protected HeroType m_eHeroToBoost;

    protected bool m_bAwaken;

    //--------------------------------------
    // INITIALIZE
    //--------------------------------------
    protected void Awake()
    {
        // Awake can run both from Unity and from SetHeroInfo; the flag makes the duration color be
        // applied once.
        if (m_bAwaken)
        {
            return;
        }

        m_bAwaken = true;
        if (m_labelDuration != null)
        {
            m_labelDuration.SetColor(Defs.GUI_STRONG_YELLOW_COLOR, false);
        }
    }

    protected void Update()
    {
        // The checker exists only while the active-boost or event view is shown; each time it
        // reports due, the view is rebuilt so the remaining time stays current.
        if (m_pTimerUpdate != null && m_pTimerUpdate.MayEndFrame())
        {
            UpdateState();
        }
    }

    //--------------------------------------
    // MESSAGES
    //--------------------------------------    
    protected void OnClickBoost()
    {
        if (GetHeroInfo() != null)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            AskBoostHero(GetHeroInfo().GetHeroType());
        }
    }
    //--------------------------------------
    // ACTIONS
    //--------------------------------------      

    public void SetBoostChangeDelegate(CommonDefs.SimpleCommand del)
    {
        m_delOnBoostChange = del;
    }

    public void SetHeroInfo(HeroInfo pHeroInfo)
    {
        Awake();

        m_pHeroInfo = pHeroInfo;

        if (m_labelDuration != null)
        {
            // The server duration is read as TimeSpan ticks and shown as whole hours. For example,
            // 36,000,000,000 ticks is 1 hour.
            TimeSpan tHeroBoostTime = new TimeSpan(WebServiceHandler.GetInstance().m_ServerDefs.GetHeroExpBoosterDuration());
            string sDuration = Lokaki.GetText("Guild_Boost_Hour_Template").Replace("<value>", Extensions.toStringD(tHeroBoostTime.TotalHours, 0f));
            m_labelDuration.Text = sDuration;
        }

        UpdateState();
    }

    public HeroInfo GetHeroInfo()
    {
        return m_pHeroInfo;
    }

    protected void UpdateState()
    {
        // Stays false unless the purchasable view finds a discount; the tag is hidden further down
        // in every other case.
        bool bDiscount = false;
        if (m_pHeroInfo == null)
        {
            SetViewEnabled(false);

            if (m_labelDescription != null)
            {
                m_labelDescription.Text = Lokaki.GetText("Details_No_Data");
            }
        }
        else if (m_pHeroInfo.GetLevel() >= GameDataReader.GetHeroMaxLevel(m_pHeroInfo.GetHeroType()))
        {
            SetViewEnabled(false);

            if (m_labelDescription != null)
            {
                m_labelDescription.Text = Lokaki.GetText("Hero_Level_Max_Reached");
            }
        }
        else
        {
            // A double-XP event disables purchasing even when the hero has no boost. In that case
            // the description says extra XP is active, and a hero's own boost shows its remaining
            // time instead.
            bool bDoubleXpEventActive = SingletonClass<GameEventsManager>.GetInstance().GetCurrentEventType() == GameEventsManager.EVENT_TYPE.DOUBLE_XP;
            if (bDoubleXpEventActive || GetHeroInfo().HasBoost())
            {
                SetViewEnabled(false);
                m_pTimerUpdate = new VelsaniaTimingChecker(10);
                m_pTimerUpdate.SetDelayRate(1f);

                if (GetHeroInfo().HasBoost())
                { 
                    if (m_labelDescription != null)
                    {
                        long fRemainingTick = GetHeroInfo().GetBoostRemainingTime();
                        // Expiry is detected here, and only when the description label exists. The
                        // boost is cancelled, listeners are told, and UpdateState runs again to
                        // show the new state. The return skips the discount and layout steps,
                        // which the nested call has already done.
                        if(fRemainingTick <= 0)
                        {
                            GetHeroInfo().CancelBoost();
                            CallChangeDelegate();

                            UpdateState();
                            return;
                        }                       

                        string sTitlePart;
                        if (m_bAbbreviateTime)
                        {
                            sTitlePart = Lokaki.GetText("Shop_Offer_Time_Left_By_Template");                           
                        }
                        else
                        {
                            sTitlePart = Lokaki.GetText("Shop_Offer_Time_Left_Template");
                        }

                        string sTimeValue = DorvenexUtility.ToDateFormat(fRemainingTick, false, 2, true);

                        string sResult;
                        // A blank or whitespace-only template leaves just the time value;
                        // otherwise the title and the time sit on two lines.
                        if (String.IsNullOrEmpty(sTitlePart.Trim()))
                        {
                            sResult = sTimeValue;
                        }
                        else
                        {
                            sResult = sTitlePart + "\n" + sTimeValue;
                        }

                        m_labelDescription.Text = sResult;
                    }
                }
                else
                {
                    if (m_labelDescription != null)
                    {
                        m_labelDescription.Text = Lokaki.GetText("Extra_XP_Active");
                    }
                }

            }
            else
            {
                SetViewEnabled(true);
                m_pTimerUpdate = null;

                // The discount tag is given the server's price factor, while the label shows
                // GetHeroExpBoosterPrice(false).
                bool bHasDiscout = WebServiceHandler.GetInstance().m_ServerDefs.HasHeroExpBoosterDiscount();
                float fPriceFactor = WebServiceHandler.GetInstance().m_ServerDefs.GetHeroExpBoosterPriceFactor();
                if (m_labelPrice != null)
                {
                    int iCurrentPrice = WebServiceHandler.GetInstance().m_ServerDefs.GetHeroExpBoosterPrice(false);
                    m_labelPrice.Text = UtilityScript.ThousandFormat(iCurrentPrice);
                }

                if (m_pDiscount != null && bHasDiscout)
                {
                    bDiscount = true;
                    m_pDiscount.SetPriceFactor(fPriceFactor);
                }
            }
        }

        if (m_pDiscount != null)
        {
            m_pDiscount.SetVisible(bDiscount, true);
        }

        // Relayout runs after every state change, because texts and visible groups may have
        // changed size.
        if (m_pContainer != null)
        {
            m_pContainer.UpdatePosition();
        }
    }

    protected void SetViewEnabled(bool bEnabled)
    {
        // If either group is missing, the method returns before the button is touched, so the
        // button keeps its old state too.
        if (m_pEnabledStuff == null)
        {
            return;
        }

        if (m_pDisabledStuff == null)
        {
            return;
        }

        m_pEnabledStuff.SetActive(bEnabled);
        m_pDisabledStuff.SetActive(!bEnabled);

        // A styled button is enabled or disabled, its style is re-applied and its text alpha is
        // forced back to 1. An unstyled button gets the green gradient when enabled or the
        // disabled color otherwise.
        if (m_buttonBoost.HasStyleName())
        {
            m_buttonBoost.SetControlEnabled(bEnabled);
            m_buttonBoost.SetStyle(m_buttonBoost.GetStyleName());

            if (m_buttonBoost != null && m_buttonBoost.spriteText != null)
            {
                m_buttonBoost.spriteText.SetColorAlpha(1f);
            }
        }
        else
        {
            if (bEnabled)
            {
                if (m_buttonBoost != null)
                {
                    m_buttonBoost.SetVerticalGradientColor(Defs.GUI_BUTTON_GREEN_TOP, Defs.GUI_BUTTON_GREEN_BOT);
                    m_buttonBoost.SetControlEnabled(true);
                }
            }
            else
            {
                if (m_buttonBoost != null)
                {
                    m_buttonBoost.SetColor(CommonDefs.DEFAULT_COLOR_DISABLED);
                    m_buttonBoost.SetControlEnabled(false);
                }
            }
        }
    }

	public void AskBoostHero(HeroType eHeroType)
    {
        int iPrice = WebServiceHandler.GetInstance().m_ServerDefs.GetHeroExpBoosterPrice(false);
        // Cleared first so a refused popup leaves no pending hero; it is set only once a popup has
        // actually been spawned.
        m_eHeroToBoost = HeroType.NOT_DEFINED;

        // Only one generic popup is shown at a time; if one is already current, the click is
        // ignored.
        if (UIPopupManager.GetInstance().GetCurrentPopup() is GenericPopup)
        {
            return;
        }

        GenericPopup pPopup = GenericPopup.Spawn();

        if (pPopup == null)
        {
            return;
        }

        m_eHeroToBoost = eHeroType;

        string sHeroName = DorvenexUtility.HeroTypeToString(eHeroType);
        float fFactor = WebServiceHandler.GetInstance().m_ServerDefs.GetHeroExpBoosterFactor();
        TimeSpan tHeroBoostTime = new TimeSpan(WebServiceHandler.GetInstance().m_ServerDefs.GetHeroExpBoosterDuration());
        // Each inserted value (hero name, factor, whole hours) is wrapped between the light-yellow
        // color prefix and "[#]".
        string sDescription = Lokaki.GetText("Boost_Hero_XP_Factor_Duration_Template").Replace("<HeroName>", Defs.GUI_LIGHT_YELLOW_COLOR + sHeroName + "[#]").Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + Extensions.toStringF(fFactor, 0f) + "[#]").Replace("<Hours>", Defs.GUI_LIGHT_YELLOW_COLOR + Extensions.toStringD(tHeroBoostTime.TotalHours, 0f) + "[#]");
        string sConfirmMessage = Lokaki.GetText("Question_Confirm_Purchase");
        pPopup.SetConfirmResource(RESOURCE_TYPE.Cash);
        pPopup.SetCloseButtonVisible(true);
        pPopup.ShowConfirm(sConfirmMessage, sDescription, OnConfirmPurchaseHeroBoost, UtilityScript.ThousandFormat(iPrice));
        pPopup.SetClickCloseDelegate(OnCancelBoost);
	}

	protected void OnCancelBoost()
	{
	}

	protected void OnConfirmPurchaseHeroBoost()
	{
        int iPrice = WebServiceHandler.GetInstance().m_ServerDefs.GetHeroExpBoosterPrice(false);

        // Short on cash: a prompt to go shopping is shown, the pending hero is cleared and no
        // request is sent.
        if (!Player.HasCash(iPrice))
        {
            DorvenexUtility.ShowConfirmGoToShopping(iPrice);
            m_eHeroToBoost = HeroType.NOT_DEFINED;
            return;
        }

        string productTag = "HeroBoost";
        string productId = "HeroBoost";
        int count = 1;

        // The response goes to OnConfirmPurchaseResponseHeroBoost, which applies the boost to the
        // hero held in m_eHeroToBoost.
        WebServiceHandler.GetInstance().PurchaseItem(productTag, productId, count, OnConfirmPurchaseResponseHeroBoost);
	}

    protected void OnConfirmPurchaseResponseHeroBoost(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// passed == 1 means success; any other value only clears the pending hero.
		if (passed == 1)
		{
			Hashtable rawResult = resultJson.GetHastable("result");
            int eOldCash = Player.GetInstance().GetData().GetCash();
            int eNewCash = eOldCash;

			// Without a "preemium" entry, cash stays at its old value. If the entry is present but
			// not an integer, TryParse writes 0.
			if(rawResult["preemium"] != null)
			{
                int.TryParse(rawResult["preemium"].ToString(), out eNewCash);            
			}
			
			Player.GetInstance().GetData().SetCash(eNewCash);

			// Fallback values used when the response has no "factor" or valid "duration"; a
			// duration in seconds is converted to ticks.
			float fNewFactor = 2;
			long lDuration = 60;
			
			int iDuration;
            if (rawResult.ContainsKey("duration") && int.TryParse(rawResult["duration"].ToString(), out iDuration))
			{ 
				lDuration = DorvenexUtility.SecondsToTick(iDuration);
			}
			
            if (rawResult.ContainsKey("factor"))
			{
                fNewFactor = rawResult["factor"].ToString().ToFloat(fNewFactor);
			}
			
			HeroData pHeroData = Player.GetInstance().GetHeroData();
			if (pHeroData != null)
			{
				HeroInfo pHeroInfo = pHeroData.GetHeroInfo(m_eHeroToBoost);
				if(pHeroInfo != null)
				{
					pHeroInfo.SetBoostFactor(fNewFactor, lDuration);
                    // The amount spent is the old cash minus the new cash, so 500 falling to 450
                    // reports 50.
                    EventsHelper.OnBoostPurchased(pHeroInfo, eOldCash - eNewCash);
					Player.SerializeHero();
					
					CallChangeDelegate();
					
					UpdateState();
				}
			}
        }

        // Runs on both success and failure, so a later response cannot reuse a stale hero.
        m_eHeroToBoost = HeroType.NOT_DEFINED;
	}

    protected void CallChangeDelegate()
    {
        if (m_delOnBoostChange != null)
        {
            m_delOnBoostChange();
        }
    }
}
