/*
 * Shows a hero's tired and coffee-buff state: a coffee block, a tired block with countdown and
 * speedup price, and a buff block with its own countdown. Start subscribes to popup,
 * hero-selection, speedup and coffee-purchase events, and OnDestroy unsubscribes them all. Each
 * event ends in SetHeroInfo, which picks which blocks are visible and creates or clears a timing
 * checker. Update polls that checker and calls UpdateRemainingTime, which rewrites the countdown
 * labels and, once a countdown runs out, calls Refresh to rerun SetHeroInfo with the stored hero.
 */
using System;
using UnityEngine;
using WebServiceHandling;

public class UIHeroTiredDataView : AutoReferenceMonoBehaviour
{
    [SerializeField]
    protected GameObject m_pCoffeeContent;
    [SerializeField]
    protected GameObject m_pTiredContent;
    [SerializeField]
    protected GameObject m_pCoffeeBuffContent;
    [SerializeField]
    protected SpriteText m_labelRemainingTime;
    [SerializeField]
    protected SpriteText m_labelRemainingTimeCoffee;
    [SerializeField]
    protected UIContainer m_pPriceContainer;
    [SerializeField]
    protected UIContainer m_pBuffContainer;
    [SerializeField]
    protected SpriteText m_labelPrice;
    [SerializeField]
    protected UIButton m_buttonRestSpeedUp;
    [SerializeField]
    protected UIButton m_buttonBuyCoffee;

    protected Transform m_tTitle;
    protected HeroInfo m_pHeroInfo;
    /// <summary>
    /// Non-null only while a countdown is on screen; when null, Update does no work.
    /// </summary>
    protected VelsaniaTimingChecker m_pUpdateTimer;
    
    protected void Start()
    {
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPopupOnWake, OnPopupOnWake);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPopupAfterWake, OnPopupAfterWake);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnSelectedHeroChanged, OnSelectedHeroChanged);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnHeroRestSpeedupStart, OnHeroRestSpeedupStart);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnHeroRestSpeedupFinish, OnHeroRestSpeedupFinish);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnHeroCoffeeBought, OnHeroCoffeeBought);

        // With no hero every block ends up hidden until an event supplies one.
        SetHeroInfo(null);
    }

    protected void Update()
    {
        // Labels are refreshed only on frames the checker lets through, not every frame.
        if(m_pUpdateTimer != null && m_pUpdateTimer.MayEndFrame(true))
        {
            UpdateRemainingTime();
        }
    }
   
    protected void OnDestroy()
    {
        RenrenorTriggerManager.RemoveEvent(this);
    }

    public void Refresh()
    {
        SetHeroInfo(m_pHeroInfo);
    }

    public void SetHeroInfo(HeroInfo pHeroInfo)
    {
        m_pHeroInfo = pHeroInfo;

        bool bCoffeeVisible = false;
        bool bCoffeeBuffActive = false;
        bool bTiredStateVisible = false;
        bool bUpdateTimer = false;
        
        // Here all three blocks are hidden and the timer field is not touched.
        if(DorvenexUtility.HasPermanentIgnoreTiredBuff())
        {
            //The coffee buff is turned on, then show nothing
        }
        else
        {
            if(pHeroInfo != null)
            {
                bCoffeeVisible = true;

                int iLevel = pHeroInfo.GetLevel();

                // A level of -1 or a hero that is not tired shows no tired block; the buff block
                // and its countdown appear only if ignore-tired is enabled.
                if(iLevel == -1 || !pHeroInfo.IsTired())
                {
                    bTiredStateVisible = false;
                    if(pHeroInfo.IsIgnoreTiredEnabled())
                    {
                        bCoffeeBuffActive = true;
                        bUpdateTimer = true;
                    }
                    else
                    {
                        bCoffeeBuffActive = false;
                    }
                }
                else
                {
                    bTiredStateVisible = true;
                    bCoffeeBuffActive = false;
                    bUpdateTimer = true;

                    // The price is computed only in the tired case; SetPrice shows the free text
                    // for values of zero or below.
                    int iPrice = HeroDataController.CalcHeroSpeedupPrice(pHeroInfo);

                    SetPrice(iPrice);
                }
            }

            if(bUpdateTimer)
            {
                // A new checker replaces any previous one each time SetHeroInfo runs with a
                // countdown.
                m_pUpdateTimer = new VelsaniaTimingChecker(10);
                m_pUpdateTimer.SetDelayRate(1.0f);
                // Passing true stops UpdateRemainingTime from calling Refresh, which would reenter
                // SetHeroInfo from inside itself.
                UpdateRemainingTime(true);
            }
            else
            {
                m_pUpdateTimer = null;
            }
        }
        // The purchase button is only ever hidden here, never shown again.
        if(!WebServiceHandler.ServerDefs.IsTiredHeroHasPurchase())
        {
            if(m_buttonBuyCoffee != null)
            {
                m_buttonBuyCoffee.gameObject.SetActive(false);
            }
        }
        // Visibility is applied last, after the price and timer are set up.
        SetCoffeeVisible(bCoffeeVisible);
        SetTiredStateVisible(bTiredStateVisible);
        SetCoffeeBuffContentVisible(bCoffeeBuffActive);
    }
    
    public void SetTiredStateVisible(bool bVisible)
    {
        if(m_pTiredContent != null)
        {
            m_pTiredContent.SetActive(bVisible);
        }
    }

    public void SetCoffeeVisible(bool bVisible)
    {
        if(m_pCoffeeContent != null)
        {
            m_pCoffeeContent.SetActive(bVisible);
        }
    }

    public void SetCoffeeBuffContentVisible(bool bVisible)
    {
        if(m_pCoffeeBuffContent != null)
        {
            m_pCoffeeBuffContent.SetActive(bVisible);
        }
    }

    public void UpdateRemainingTime(bool bIgnoreRefresh=false)
    {
        if(m_pHeroInfo == null)
        {
            return;
        }
        bool bNeedToRefresh = false;
        if(m_labelRemainingTime != null)
        {
            long iRemainingSec = m_pHeroInfo.GetTiredRemainingDuration();

            m_labelRemainingTime.Text = DorvenexUtility.ToDateFormat(
                    iRemainingSec, 2, true);

            // A countdown at or below zero means the hero has woken, so the view is rebuilt to
            // show the non-tired state.
            if(iRemainingSec <= 0)
            {
                //refresh because the hero was woken up
                bNeedToRefresh = true;
            }
        }

        if(m_labelRemainingTimeCoffee != null)
        {
            if(m_pHeroInfo.IsIgnoreTiredEnabled())
            {
                // A permanent buff has no end, so its label is left as it is.
                if(!m_pHeroInfo.IsIgnoreTiredPermanent())
                {
                    long iRemainingSec = m_pHeroInfo.GetIgnoreTiredRemainingTicks();

                    m_labelRemainingTimeCoffee.Text = DorvenexUtility.ToDateFormat(
                            iRemainingSec, 2, true);

                    if(m_pBuffContainer != null)
                    {
                        m_pBuffContainer.UpdatePosition();
                    }
                }
            }
            else
            {
                // Once ignore-tired is no longer enabled a rebuild is requested so SetHeroInfo can
                // hide the buff block.
                bNeedToRefresh = true;
            }
        }

        // Refresh leads back here through SetHeroInfo with bIgnoreRefresh true, so one rebuild
        // cannot trigger another.
        if(!bIgnoreRefresh && bNeedToRefresh)
        {
            Refresh();
        }
    }

    public void SetPrice(int iPrice)
    {
        if(m_labelPrice != null)
        {
			if( iPrice <= 0 )
			{
				m_labelPrice.Text = Lokaki.GetText (24); // Free
			}
			else
			{
				m_labelPrice.Text = UtilityScript.ThousandFormat((long)iPrice, false);
			}
        }

        if(m_pPriceContainer != null)
        {
            // The container is repositioned after the label text changes, and the buff container
            // likewise after its countdown label.
            m_pPriceContainer.UpdatePosition();
        }
    }
    
    public void SetButtonEnabled(bool bEnabled)
    {
        if(m_buttonRestSpeedUp != null)
        {
            m_buttonRestSpeedUp.SetControlEnabled(bEnabled);
        }
    }

    public void OnClickSpeedup()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");

        if(m_pHeroInfo != null)
        {
            DorvenexUtility.IsHeroTired(m_pHeroInfo.GetHeroType());
        }
    }

    public void OnClickIcon()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");

        int iLevel = WebServiceHandler.ServerDefs.GetTiredHeroFreeLevelMax();
        // The <Level> placeholder in text 1866 is replaced with the formatted maximum level for
        // free rest.
        string sMessage = Lokaki.GetText(1866).Replace(
                "<Level>", DorvenexUtility.ToLevelFormat(iLevel, -1));

        DorvenexUtility.ShowInfoPopup(Lokaki.GetText(1867),
                Lokaki.GetText(1022), sMessage);
    }

    public void OnClickCoffee()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");

        UIPopupManager.OpenPopup<CoffeePurchasePopup>();
    }

    protected void OnPopupOnWake(RenrenorTriggerEvent pEvent)
    {
        // Both popup events act only when their first parameter is a BaseSelectHeroPopup.
        var pPopup = pEvent.GetParam<BaseSelectHeroPopup>(0);
        if(pPopup != null)
        {
            // Hides the tired block while the popup wakes; OnPopupAfterWake then rebuilds the view
            // from the hero the popup has selected.
            SetTiredStateVisible(false);
        }

    }

    protected void OnPopupAfterWake(RenrenorTriggerEvent pEvent)
    {
        var pPopup = pEvent.GetParam<BaseSelectHeroPopup>(0);
        if(pPopup != null)
        {
            HeroData pHeroData = Player.GetInstance().GetHeroData();

            HeroInfo pHeroInfo = null;
            if(pHeroData != null)
            {
                HeroType eHero = pPopup.GetHeroTypeSelected();

                // If the player has no hero data, pHeroInfo stays null and SetHeroInfo hides every
                // block.
                pHeroInfo = pHeroData.GetHeroInfo(eHero);
            }

            SetHeroInfo(pHeroInfo);
        }
    }

    protected void OnSelectedHeroChanged(RenrenorTriggerEvent pEvent)
    {
        HeroInfo pHeroInfo = pEvent.GetParam<HeroInfo>(0);

        SetHeroInfo(pHeroInfo);
    }

    protected void OnHeroRestSpeedupStart(RenrenorTriggerEvent pEvent)
    {
        // The speedup button stays disabled until the finish event arrives.
        SetButtonEnabled(false);
    }
    
    protected void OnHeroRestSpeedupFinish(RenrenorTriggerEvent pEvent)
    {
        SetButtonEnabled(true);
        // The button is enabled again whether or not the speedup succeeded; only success shows the
        // hero again, as the answer rebuilt the hero list.
        bool bSuccess = pEvent.GetParam<bool>(0);
        if(bSuccess && m_pHeroInfo != null)
        {
            // Looks the hero up again by type from the player's data rather than reusing the
            // stored HeroInfo.
            SetHeroInfo(Player.GetInstance().GetHeroData().GetHeroInfo(m_pHeroInfo.GetHeroType()));
        }
    }

    protected void OnHeroCoffeeBought(RenrenorTriggerEvent pEvent)
    {
        bool bSuccess = pEvent.GetParam<bool>(0);
        if(bSuccess)
        {
            // Nothing changes on a failed purchase.
            Refresh();
        }
    }
}
