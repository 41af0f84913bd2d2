/*
 * Shows one online reward tier: the list of rewards, an embedded data view with a countdown, a
 * collect button and a collected stamp. SetRewardInfo fills the reward list, and SetRewardData
 * sets the button state. SetRewardData also subscribes to the OnOnlineRewardCollected event only
 * while data is present; that event triggers the reward animation. Collecting plays a click sound,
 * passes the rewards to a storage-space check with DoRequestCollect as its callback, and then asks
 * OnlineRewardController to collect. During the request a loading indicator shows and the button
 * is hidden; the button comes back only if the request fails.
 */
using UnityEngine;

public class OnlineRewardInfoView : AutoReferenceMonoBehaviour 
{

    [SerializeField] protected SpriteText m_labelTitle;
    [SerializeField] protected RewardInfoContainerView m_pRewardInfoContainerView;
    [SerializeField] protected OnlineRewardDataView m_pOnlineRewardDataView;
    [SerializeField] protected GameObject m_pCurrentRewardContent;

    [SerializeField] protected UISimpleSprite m_spriteBackground;
    [SerializeField] protected UIButton m_buttonCollect;
    [SerializeField] protected UISimpleSprite m_spriteCollected;

    protected Transform m_tTitle;

    protected OnlineRewardInfo m_pRewardInfo;
    protected OnlineRewardData m_pRewardData;

    //-------------------------------------------------------------------------
    public OnlineRewardInfoView()
    {
    }

    //-------------------------------------------------------------------------
    protected void Awake()
    {
        if (m_buttonCollect != null)
        {
            // Registers this view with LoadingUtility using the collect button's transform and
            // local position. SetLoadingVisible later toggles it under the same key.
            LoadingUtility.InitSprite(this, m_buttonCollect.GetTransform(), m_buttonCollect.GetTransform().localPosition);
        }
    }

    //-------------------------------------------------------------------------
    protected void OnDestroy()
    {
        // Unsubscribes so the event no longer reaches a destroyed view.
        RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnOnlineRewardCollected, OnOnlineRewardCollected);
    }

    //-------------------------------------------------------------------------
    public void SetRewardInfo(OnlineRewardInfo pRewardInfo)
    {
        m_pRewardInfo = pRewardInfo;

        if (pRewardInfo != null && m_pRewardInfoContainerView != null)
        {
            LoginRewardInfo[] arrInfo = pRewardInfo.GetRewardAsLoginReward();

            m_pRewardInfoContainerView.SetRewards(arrInfo);
        }
    }

    //-------------------------------------------------------------------------
    public void SetRewardData(OnlineRewardData pRewardData)
    {
        // Removing before adding keeps repeated calls from subscribing twice. Null data leaves the
        // view unsubscribed.
        RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnOnlineRewardCollected, OnOnlineRewardCollected);
        
        if (pRewardData != null)
        {
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnOnlineRewardCollected, OnOnlineRewardCollected);
        }

        m_pRewardData = pRewardData;

        if (m_pOnlineRewardDataView != null)
        {
            m_pOnlineRewardDataView.SetRewardData(pRewardData);
        }

        if (pRewardData != null)
        {
            // Reward data exists: allow collecting once it is completed
            SetCurrentSpriteVisible(true);
            // Shows the button and the countdown and hides the stamp. The button is enabled only
            // once the data reports it is completed.
            SetLocked();

            if (m_buttonCollect != null)
            {
                m_buttonCollect.SetControlEnabled(pRewardData.IsCompleted());
            }
        }
        else
        {
            // If no reward data exists yet, tell player when data will become available
            SetCurrentSpriteVisible(true);

            if (m_buttonCollect != null)
            {
                m_buttonCollect.SetControlEnabled(false);
            }

            if (m_pOnlineRewardDataView != null)
            {
                // With no data, the countdown shows the tier's full time from the reward info.
                // This requires SetRewardInfo to have been called with non-null info first.
                m_pOnlineRewardDataView.SetRemainingTime(m_pRewardInfo.GetTime());
            }
        }
    }

    //-------------------------------------------------------------------------
    public void SetCollected()
    {
        if (m_buttonCollect != null)
        {
            m_buttonCollect.gameObject.SetActive(false);
        }

        if (m_spriteCollected != null)
        {
            m_spriteCollected.gameObject.SetActive(true);
        }

        if (m_pOnlineRewardDataView != null && m_pOnlineRewardDataView.GetTimeRemainingLabel() != null)
        {
            m_pOnlineRewardDataView.GetTimeRemainingLabel().gameObject.SetActive(false);
        }
    }

    //-------------------------------------------------------------------------
    public void SetLocked()
    {
        if (m_spriteCollected != null)
        {
            m_spriteCollected.gameObject.SetActive(false);
        }

        if (m_buttonCollect != null)
        {
            m_buttonCollect.gameObject.SetActive(true);
        }

        if (m_pOnlineRewardDataView != null && m_pOnlineRewardDataView.GetTimeRemainingLabel() != null)
        {
            m_pOnlineRewardDataView.GetTimeRemainingLabel().gameObject.SetActive(true);
        }
    }

    //-------------------------------------------------------------------------
    public void SetCurrentSpriteVisible(bool bVisible)
    {
        if (m_pCurrentRewardContent != null)
        {
            m_pCurrentRewardContent.gameObject.SetActive(bVisible);
        }

        if (m_labelTitle != null)
        {
            // The title sits at its start position while the current content shows, and at the
            // local origin otherwise.
            Vector3 vLabelPosition = bVisible ? m_labelTitle.GetStartPosition() : Vector3.zero;
            m_labelTitle.GetTransform().localPosition = vLabelPosition;
        }
    }

    //-------------------------------------------------------------------------
    public OnlineRewardInfo GetRewardInfo()
    {
        return m_pRewardInfo;
    }
    
    ///////////////////////////////////////////////////////////////////////////
    #region Methods
    ///////////////////////////////////////////////////////////////////////////
    
    //-------------------------------------------------------------------------
    protected void OnClickCollect()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");

        // Verify user has storage capacity for active items
        if (m_pRewardInfoContainerView != null)
        {
            // DoRequestCollect is handed over as the callback for the storage-space check.
            DorvenexUtility.VerifySpaceForRewards(m_pRewardInfoContainerView.GetRewardInfo(), DoRequestCollect);
        }
    }

    //-------------------------------------------------------------------------
    protected void DoRequestCollect()
    {
        if (OnlineRewardController.GetInstance() != null)
        {
            // Hiding the button while the request is pending blocks a second request. On success
            // it stays hidden.
            SetLoadingVisible(true);

            if (m_buttonCollect != null)
            {
                m_buttonCollect.gameObject.SetActive(false);
            }

            OnlineRewardController.GetInstance().RequestCollect(
                delegate(bool bPassed)
                {
                    SetLoadingVisible(false);

                    if (!bPassed)
                    {
                        if (m_buttonCollect != null)
                        {
                            // Only a failed request brings the button back, so the player can try
                            // again.
                            m_buttonCollect.gameObject.SetActive(true);
                        }
                    }
                });
        }
    }

    //-------------------------------------------------------------------------
    protected void SetLoadingVisible(bool bVisible)
    {
        LoadingUtility.SetVisible(this, bVisible);
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// Sets state of background and reward title, based on index value.
    /// </summary>
    public void SetIndex(int iIndex)
    {
        if (m_spriteBackground != null)
        {
            // Cycles through every state except the last, and needs at least two states. With 4
            // states, index 5 gives 5 % 3 = 2.
            int iStateIndex = iIndex % (m_spriteBackground.States.Length - 1);
            m_spriteBackground.SetToggleState(iStateIndex, /*bForceUpdate*/false);
        }


        if (m_labelTitle != null)
        {
            // Same level template as the data view, but filled with the index in level format.
            m_labelTitle.Text = Lokaki.GetText("Lbl_lvl_caeopiye_cc_num")
                .Replace("<Level>", DorvenexUtility.ToLevelFormat(iIndex));
        }
    }

    //-------------------------------------------------------------------------
    public void AnimateRewards()
    {
        if (m_pRewardInfoContainerView != null)
        {
            if (m_spriteCollected != null)
            {
                // The stamp is shown only when there is a reward container to animate.
                m_spriteCollected.gameObject.SetActive(true);
            }

            m_pRewardInfoContainerView.AnimateRewards();
        }
    }

    //-------------------------------------------------------------------------
    protected void OnOnlineRewardCollected(RenrenorTriggerEvent pEvent)
    {
        // Ignores the event's contents and just plays the reward animation.
        AnimateRewards();
    }

    #endregion
}
