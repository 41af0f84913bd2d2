/*
 * A row in the reward center list that shows one reward's description, contents and optional
 * expiry countdown, and sends a collect request for it. SetItemData fills the row. For expiring
 * rewards it also creates a timer, which lets Update refresh the countdown and disable the button
 * once time runs out. Pressing collect shows a spinner and hides the button, then asks
 * RewardCenterController to collect. Every row hears each OnRewardCenterCollect event and acts
 * only on the one whose reward ID matches: success marks it collected, failure restores the
 * button.
 */
using UnityEngine;

public class RewardCenterItemDataView : AutoReferenceMonoBehaviour
{
  [SerializeField]
  protected SpriteText m_labelDescription;

  [SerializeField]
  protected RewardInfoContainerView m_pRewardInfoContainerView;

  [SerializeField]
  protected UIButton m_buttonCollect;

  [SerializeField]
  protected GameObject m_pContentUnlimited;

  [SerializeField]
  protected GameObject m_pContentLimited;

  [SerializeField]
  protected SpriteText m_labelExpireTime;

  [SerializeField]
  protected UISimpleSprite m_spriteBackground;

  [SerializeField]
  protected UISimpleSprite m_spriteCollected;

  protected RewardCenterItemData m_pItemData;

  protected VelsaniaTimingChecker m_pUpdateTimer;

  protected void Awake()
  {
    if (m_buttonCollect != null)
    {
      // Places the loading spinner 7.3 units above the collect button's local position, so it
      // appears where the button was.
      Vector3 loadingOffset = new Vector3(0f, 7.3f, 0f);
      LoadingUtility.InitSprite(this, m_buttonCollect.GetTransform(), m_buttonCollect.GetTransform().localPosition + loadingOffset);
    }
  }

  protected void Start()
  {
    // The subscription made here is removed in OnDestroy, so destroyed rows stop receiving collect
    // results.
    RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnRewardCenterCollect, OnRewardCenterCollect);
  }

  protected void Update()
  {
    // m_pUpdateTimer exists only for expiring rewards, so rows without expiry never recompute the
    // countdown here.
    if (m_pUpdateTimer != null && m_pUpdateTimer.MayEndFrame())
    {
      UpdateRemainingTime();
    }
  }

  protected void OnDestroy()
  {
    RenrenorTriggerManager.RemoveEvent(this);
  }

  public void OnClickCollect()
  {
    VelsaniaAudioList.GetInstance().Play("Click_Positive");

    if (m_pItemData != null)
    {
      LoadingUtility.SetVisible(this, true);

      if (m_buttonCollect != null)
      {
        // Hiding the button prevents repeated requests while one is in flight. The result handler
        // shows it again on failure.
        m_buttonCollect.gameObject.SetActive(false);
      }

      SingletonClass<RewardCenterController>.GetInstance().RequestCollectReward(m_pItemData.GetId());
    }
  }

  public void SetItemData(RewardCenterItemData pItemData)
  {
    // Stored even when null. A null item then makes every later update and collect call a no-op,
    // while the old labels stay as they were.
    m_pItemData = pItemData;

    if (pItemData != null)
    {
      if (m_labelDescription != null)
      {
        m_labelDescription.Text = pItemData.ToStringDisplay(true);
      }

      if (m_pRewardInfoContainerView != null)
      {
        m_pRewardInfoContainerView.SetRewards(pItemData.GetRewards());
      }

      if (m_spriteCollected != null)
      {
        m_spriteCollected.gameObject.SetActive(false);
      }
        
      bool hasExpiration = pItemData.HasExpiration();

      if (m_pContentUnlimited != null)
      {
        m_pContentUnlimited.SetActive(!hasExpiration);
      }

      if (m_pContentLimited != null)
      {
        m_pContentLimited.SetActive(hasExpiration);
      }

      if (hasExpiration)
      {
        // Creates a fresh timer on every call for an expiring reward. The 1 s delay rate throttles
        // the countdown refresh done in Update.
        m_pUpdateTimer = new VelsaniaTimingChecker(10);
        m_pUpdateTimer.SetDelayRate(1f);
      }

      UpdateRemainingTime();
    }
  }

  public void SetIndex(int iIndex)
  {
    if(m_spriteBackground != null)
    {
      // Cycles through all background states but the last. With 3 states, row indexes 0,1,2,3 get
      // states 0,1,0,1.
      int stateIndex = iIndex % (m_spriteBackground.States.Length - 1);
      m_spriteBackground.SetToggleState(stateIndex);
    }
  }

  public void UpdateRemainingTime()
  {
    if (m_pItemData != null)
    {
      // Rewards without expiry always stay collectable. Only an expiring reward whose remaining
      // time is zero or less turns this false.
      bool canCollect = true;

      if (m_pItemData.HasExpiration())
      {
        long remainRewardTimeToCollect = m_pItemData.GetRemainingTime();
        if (remainRewardTimeToCollect > 0)
        {
          canCollect = true;

          if (m_labelExpireTime != null)
          {
            string remainTimeString = DorvenexUtility.ToDateFormat(remainRewardTimeToCollect, false, 2, true);
            m_labelExpireTime.Text = remainTimeString;
          }
        }
        else
        {
          // At zero time left the label keeps its last text, but the limited block holding it is
          // hidden just below.
          canCollect = false;
        }

        if (!canCollect && m_pContentLimited != null)
        {
          m_pContentLimited.SetActive(false);
        }
      }

      if(m_buttonCollect != null)
      {
        m_buttonCollect.SetControlEnabled(canCollect);
      }
    }
  }

  protected void OnRewardCenterCollect(RenrenorTriggerEvent pEvent)
  {
    // Parameter 0 is the success flag and parameter 1 the reward ID. Both are read before
    // filtering, because the event reaches every row.
    bool bSuccess = pEvent.GetParam<bool>(0);
    int iRewardDefId = pEvent.GetParam<int>(1);

    if (m_pItemData != null && m_pItemData.GetId() == iRewardDefId)
    {
      LoadingUtility.SetVisible(this, false);

      if (bSuccess)
      {
        if (m_spriteCollected != null)
        {
          m_spriteCollected.gameObject.SetActive(true);
        }

        if (m_buttonCollect != null)
        {
          m_buttonCollect.gameObject.SetActive(false);
        }

        if (m_pContentLimited != null)
        {
          m_pContentLimited.SetActive(false);
        }

        if (m_pContentUnlimited != null)
        {
          m_pContentUnlimited.SetActive(false);
        }

        if (m_pRewardInfoContainerView != null)
        {
          m_pRewardInfoContainerView.AnimateRewards();
        }
      }
    }

    // Runs only for a failure on this row, so a failure brings back the button only where the
    // request was sent.
    if (!bSuccess && m_buttonCollect != null && m_pItemData != null && m_pItemData.GetId() == iRewardDefId)
    {
      m_buttonCollect.gameObject.SetActive(true);
    }
  }
}
