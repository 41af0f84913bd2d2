/*
 * Displays one promotion entry in a list. SetItemData fills the name, description, banner,
 * rewards, dates and button states from an EventPromotionItemData. It also creates the timing
 * checker that Update then uses to refresh the countdown labels. A collect click first checks that
 * there is space for the rewards and then runs DoRequestCollect, which hides the collect button,
 * shows loading, marks the popup as waiting and asks EventPromotionController to collect. Its
 * callback then shows either the collected marker or the button again. SetIndex and SetSelected
 * share the background's toggle states, and item clicks go to the delegate given to
 * SetOnClickDelegate.
 */
using UnityEngine;

public class EventPromotionItemDataView : AutoReferenceMonoBehaviour
{
    #region SERIALIZED
    [Header("Name and Description")]
    [SerializeField]
    protected SpriteText m_labelName;

    [SerializeField]
    protected VelsaniaSpriteText m_labelName2;

    [SerializeField]
    protected SpriteTextBase m_labelDescription;

    [SerializeField]
    [Header("Banner")]
    protected SimpleSprite m_textureBanner;

    [Header("Date")]
    [SerializeField]
    protected SpriteText m_labelStartDate;

    [SerializeField]
    protected SpriteText m_labelEndDate;

    [Header("Duration Timer")]
    [SerializeField]
    protected SpriteText m_labelTimer1;

    [SerializeField]
    protected SpriteText m_labelTimer2;

    [SerializeField]
    [Header("Rewards")]
    protected RewardInfoContainerView m_pRewardInfoContainerView;

    [SerializeField]
    protected SpriteRoot m_spriteCollectAvailable;

    [SerializeField]
    protected UIButton m_buttonCollect;

    [SerializeField]
    protected UIButton m_buttonShortcut;

    [SerializeField]
    protected UISimpleSprite m_spriteBackground;

    [SerializeField]
    protected UISimpleSprite m_spriteCollected;

    [SerializeField]
    [Header("Rewards")]
    protected UIScrollList m_scrollDescription;
    #endregion

    /// <summary>
    /// Set by SetItemData; DoRequestCollect reads the promotion id from it.
    /// </summary>
    protected EventPromotionItemData m_pItemData;

    protected System.Action <EventPromotionItemDataView> m_delOnClick;

    /// <summary>
    /// Kept so that SetSelected(false) can restore the background state that belongs to this index.
    /// </summary>
    protected int m_iIndex;

    /// <summary>
    /// The banner download still in flight, if any; SetBannerUrl cancels it when a new URL comes in
    /// before it has loaded.
    /// </summary>
    protected ImageToDownload m_pLatestDownload = null;

    /// <summary>
    /// Stays null until SetItemData runs, so Update does nothing for a view that has no data yet.
    /// </summary>
    protected VelsaniaTimingChecker m_pUpdateTimer = null;

    protected void Awake()
    {
        if(m_buttonCollect != null)
        {
            // Registers the collect button's transform and local position with LoadingUtility,
            // which SetLoadingVisible later drives through this same component.
            LoadingUtility.InitSprite(this,m_buttonCollect.GetTransform(),m_buttonCollect.GetTransform().localPosition);
        }
    }

    protected void Update()
    {
        // Timer labels are rebuilt only when the checker made in SetItemData reports
        // MayEndFrame(true), not on every frame.
        if(m_pUpdateTimer != null && m_pUpdateTimer.MayEndFrame(true))
        {
            UpdateEventTimer();
        }
    }

    public void SetItemData(EventPromotionItemData pItemData)
    {        
        m_pItemData = pItemData;

        // Each call replaces the checker, even when pItemData is null.
        m_pUpdateTimer = new VelsaniaTimingChecker(10);
        m_pUpdateTimer.SetDelayRate(1f);

        // With null data the labels keep whatever they showed before.
        if(pItemData != null)
        {
            string sName = Lokaki.GetText(pItemData.GetLokakiIdName());

            if(m_labelName != null)
            {
                m_labelName.Text = sName;
            }

            if(m_labelName2 != null)
            {
                m_labelName2.Text = sName;
            }

            SetDescription(Lokaki.GetText(pItemData.GetLokakiIdDescription()));
            SetBannerUrl(pItemData.GetBannerUrl());

            if(m_pRewardInfoContainerView != null)
            {
                m_pRewardInfoContainerView.SetRewards(pItemData.GetRewards());
            }

            // This one flag drives three controls: the collect button's enabled state, the
            // availability marker, and whether the shortcut is allowed.
            bool bCollect = pItemData.MayCollect();

            if(m_buttonCollect != null)
            {
                m_buttonCollect.SetControlEnabled(bCollect);
            }

            if(m_spriteCollectAvailable != null)
            {
                m_spriteCollectAvailable.gameObject.SetActive(bCollect);
            }

            if(m_buttonShortcut != null)
            {
                // The shortcut works only while the event is running and nothing is ready to
                // collect; a running event with a reward ready enables collect and disables the
                // shortcut.
                m_buttonShortcut.SetControlEnabled(pItemData.IsRunning() && !bCollect);
            }

            if(m_labelStartDate != null)
            {
                // The start and end labels reuse the same text keys that UpdateEventTimer fills
                // through its <Time> placeholder.
                string sStartDate = DorvenexUtility.ToDateTimeFormat(Lokaki.GetText("gnet_offers_due_date"),pItemData.GetStartDate());

                m_labelStartDate.Text = sStartDate;
            }

            if(m_labelEndDate != null)
            {
                string sEndDate = DorvenexUtility.ToDateTimeFormat(Lokaki.GetText("gnet_offers_running_date"),pItemData.GetEndDate());

                m_labelEndDate.Text = sEndDate;
            }

            // Undoes what a successful DoRequestCollect showed, so a reused view starts with the
            // collect button visible and the collected marker hidden.
            if(m_spriteCollected != null)
            {
                m_spriteCollected.gameObject.SetActive(false);
            }

            if(m_buttonCollect != null)
            {
                m_buttonCollect.gameObject.SetActive(true);
            }

            // Fills the timer labels at once instead of waiting for the first Update tick.
            UpdateEventTimer();
        }
    }

    public EventPromotionItemData GetItemData()
    {
        return m_pItemData;
    }

    public void SetIndex(int iIndex)
    {
        m_iIndex = iIndex;

        if(m_spriteBackground != null)
        {
            // The last background state is kept for selection, and indices cycle through the
            // others; with 4 states, index 5 gives 5 % 3 = 2.
            int iState = iIndex % (m_spriteBackground.States.Length-1);
            m_spriteBackground.SetToggleState(iState,false);
        }
    }

    public void SetSelected(bool bSelected)
    {
        if(m_spriteBackground != null)
        {
            if(bSelected)
            {
                m_spriteBackground.SetToggleState(m_spriteBackground.States.Length-1,false);
            }
            else
            {
                // Deselecting goes back to the state that belongs to the stored index.
                SetIndex(m_iIndex);
            }
        }
    }

    public void SetOnClickDelegate(System.Action <EventPromotionItemDataView> delOnClick)
    {
        m_delOnClick = delOnClick;
    }

    public void SetDescription(string sText)
    {
        if(m_labelDescription != null)
        {		        
			// Hex colour tags become rich text tags only for VelsaniaSpriteText labels; other
			// label types get the text as it is.
			if(m_labelDescription is VelsaniaSpriteText)
			{
				sText = DorvenexUtility.ConvertHexColorTagsToRichTextTags(sText);
			}

			// Dynamic tags are resolved now, so their values stay fixed until the description is
			// set again.
			m_labelDescription.Text = Lokaki.ReplaceDynamicTags(sText);

            if(m_scrollDescription != null)
            {
                // The list is repositioned after the text changes so that it fits the new length,
                // then scrolled back to the top.
                m_scrollDescription.RepositionItems();
                m_scrollDescription.ScrollPosition = 0f;
            }
        }
    }

    public void SetBannerUrl(string sURL)
    {
        // An earlier download is cancelled only while its loader has not yet finished.
        if(m_pLatestDownload != null && m_pLatestDownload.GetLoader().IsLoaded() == false)
        {
            m_pLatestDownload.CancelDownload();
            m_pLatestDownload = null;
        }

        if(m_textureBanner != null)
        {
            // A new request is made on every call, even for the same URL.
            m_pLatestDownload = new ImageToDownload(m_textureBanner.gameObject,sURL);

            UtilityWWW.ADD_RESULT eResult = UtilityWWW.AddToList(m_pLatestDownload);

            // A cache hit needs no handle for later cancelling, so the banner renderer is turned
            // on right here.
            if(eResult == UtilityWWW.ADD_RESULT.LoadedFromCache)
            {
                m_pLatestDownload = null;
                m_textureBanner.renderer.enabled = true;
            }
        }
    }

    protected void OnClickCollect()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive",0f,null);

        // DoRequestCollect runs only as the callback of the reward-space check.
        if(m_pRewardInfoContainerView != null && m_pRewardInfoContainerView != null)
        {
            DorvenexUtility.VerifySpaceForRewards(m_pRewardInfoContainerView.GetRewardInfo(),DoRequestCollect);                
        }
    }

    protected void OnClickShortcut()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive",0f,null);

        if(m_pItemData != null)
        {
            string sAction = m_pItemData.GetAction();
            string sParam = m_pItemData.GetActionParam();
                        
            // An OpenShop action with no parameter opens the Bank section.
            if(string.IsNullOrEmpty(sParam) && sAction == "OpenShop")
            {
                sParam = SHOPPING_SECTION.Bank.ToString();
            }
                        
            // If a popup is open, it is closed first and the action runs 0.5 seconds later;
            // otherwise the action runs at once.
            UIPopup pCurrentPopup = UIPopupManager.GetInstance().GetCurrentPopup();

            if(pCurrentPopup != null)
            {
                pCurrentPopup.Close();

                // The delayed call uses sAction and sParam as they were read at click time.
                Scheduler.Execute(delegate()
                {
                    DorvenexUtility.ExecuteShortcutAction(sAction,sParam);
                },0.5f);
            }
            else
            {
                DorvenexUtility.ExecuteShortcutAction(sAction,sParam);
            }
        }
    }

    protected void OnClickItem()
    {
        if(m_delOnClick != null)
        {
            m_delOnClick(this);
        }
    }    

    protected void DoRequestCollect()
    {
        if(SingletonComponent<EventPromotionController>.GetInstance() != null)
        {
            int iPromotionId = m_pItemData.GetPromotionId();

            if(m_buttonCollect != null)
            {
                // Hidden while the request is pending so it cannot be pressed again; the callback
                // shows it again only on failure.
                m_buttonCollect.gameObject.SetActive(false);
            }

            SetLoadingVisible(true);

            EventPromotionPopup pPopup = UIPopupManager.GetPopup<EventPromotionPopup>(true);

            if(pPopup != null)
            {
                // The popup's waiting flag is cleared in the callback whatever the outcome.
                pPopup.SetWaitCollect(true);
            }

            SingletonComponent<EventPromotionController>.GetInstance().RequestCollect(iPromotionId,delegate(bool bPassed)
            {
                SetLoadingVisible(false);

                if(pPopup != null)
                {
                    pPopup.SetWaitCollect(false);
                }

                // On success the button stays hidden, the collected marker appears and the rewards
                // animate.
                if(bPassed)
                {
                    if(m_spriteCollected != null)
                    {
                        m_spriteCollected.gameObject.SetActive(true);
                    }

                    if(m_pRewardInfoContainerView != null)
                    {
                        m_pRewardInfoContainerView.AnimateRewards();
                    }
                }
                else
                {
                    if(m_buttonCollect != null)
                    {
                        m_buttonCollect.gameObject.SetActive(true);
                    }
                }
            });
        }            
    }

    public void UpdateEventTimer()
    {
        if(m_pItemData != null)
        {
            string sTimer1 = null;
            string sTimer2 = null;

            // Once the event has started, only the first label is filled, with the time left until
            // the end, and the null second label gets hidden. Before the start, the first label
            // shows the time left until the start and the second the duration in hours.
            if(m_pItemData.IsStarted())
            {
                sTimer1 = Lokaki.GetText("gnet_offers_running_date").Replace("<Time>",DorvenexUtility.ToDateFormat(m_pItemData.GetRemainingTimeEnd()));
            }
            else
            {                
                sTimer1 = Lokaki.GetText("gnet_offers_due_date").Replace("<Time>",DorvenexUtility.ToDateFormat(m_pItemData.GetRemainingTimeStart()));
                sTimer2 = Lokaki.GetText("str_holiday_un_runningtime").Replace("<Time>",DorvenexUtility.ToDateFormat(m_pItemData.GetDuration(),TimeUnit.e_HOUR));
            }

            if(m_labelTimer1 != null)
            {
                // A null or empty text hides the label instead of showing a blank.
                if(string.IsNullOrEmpty(sTimer1))
                {            
                    m_labelTimer1.gameObject.SetActive(false);
                }    
                else
                {
                    m_labelTimer1.gameObject.SetActive(true);
                    m_labelTimer1.Text = sTimer1;
                }
            }

            if(m_labelTimer2 != null)
            {
                if(string.IsNullOrEmpty(sTimer2))
                {            
                    m_labelTimer2.gameObject.SetActive(false);
                }    
                else
                {
                    m_labelTimer2.gameObject.SetActive(true);
                    m_labelTimer2.Text = sTimer2;
                }
            }
        }
    }

    protected void SetLoadingVisible(bool bVisible)
    {
        LoadingUtility.SetVisible(this,bVisible);
    }
}
