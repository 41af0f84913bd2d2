/*
 * The reward center popup lists collectable rewards fetched through RewardCenterController. On
 * wake it subscribes to the list-request and list-receive events and then asks for the list. The
 * start event clears the rows and shows a spinner, and the receive event hides the spinner and
 * rebuilds the rows. Rows are clones of a hidden sample view. When no rewards arrive, a "no items"
 * label replaces the content.
 */
using UnityEngine;

public class RewardCenterPopup : DorvenexPopupBase
{
  [SerializeField]
  protected GameObject m_pContentItems;

  [SerializeField]
  protected SpriteText m_labelNoItems;

  [SerializeField]
  protected RewardCenterItemDataView m_pSampleItemDataView;

  [SerializeField]
  protected UIScrollList m_scrollRewards;

  protected void Start()
  {
    if (m_pSampleItemDataView != null)
    {
      m_pSampleItemDataView.gameObject.SetActive(false);
    }
  }

  protected override void OnWake()
  {
    base.OnWake();

    // Handlers are added before RequestRewardList so the start and receive events raised by that
    // request are caught.
    RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnRewardCenterListStartRequest, OnRewardCenterListStartRequest);
    RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnRewardCenterListReceive, OnRewardCenterListReceive);
    SingletonClass<RewardCenterController>.GetInstance().RequestRewardList();
  }

  protected override void AfterWake()
  {
    base.AfterWake();
  }

  protected override void OnClose()
  {
    base.OnClose();
  }

  protected override void OnSleep()
  {
    base.OnSleep();
  }

  protected override void DoShowAnimation()
  {
    DoShowAnimationTranslate();
  }

  protected override void DoHideAnimation()
  {
    DoHideAnimationTranslate();
  }

  public override bool MayShowQueue()
  {
    // Defaults to true when no controller exists. Otherwise the popup may be queued only while the
    // controller reports a reward.
    bool bRtn = true;
    if (SingletonClass<RewardCenterController>.GetInstance() != null)
    {
      if (SingletonClass<RewardCenterController>.GetInstance().HasReward() == true)
      {
        bRtn = true;
      }
      else
      {
        bRtn = false;
      }
    }
    return bRtn;
  }

  public void ClearList()
  {
    if (m_scrollRewards != null)
    {
      m_scrollRewards.ClearList(true);
    }
  }


  public void SetRewardData(RewardCenterItemData[] vRewards)
  {
    if (m_scrollRewards == null)
      return;

    if (m_pSampleItemDataView == null)
      return;

    ClearList();

    bool hasItems = false;

    if (vRewards != null && vRewards.Length > 0)
    {
      hasItems = true;

      for (int i = 0; i < vRewards.Length; i++)
      {
        var pRewardData = vRewards[i];

        // Each row is a clone of the inactive sample, so the whole setup must happen here.
        // SetIndex runs after AddItem, and the index drives the alternating background.
        GameObject pNewObject = (GameObject) GameObject.Instantiate(m_pSampleItemDataView.gameObject);
        RewardCenterItemDataView pNewView = pNewObject.GetComponent<RewardCenterItemDataView>();
        pNewView.SetItemData(pRewardData);
        m_scrollRewards.AddItem(pNewObject);
        pNewView.SetIndex(i);
      }

      m_scrollRewards.RepositionItems();
    }

    // Null and empty arrays both end here with the content hidden and the "no items" label shown.
    if (m_pContentItems != null)
      m_pContentItems.gameObject.SetActive(hasItems);

    if (m_labelNoItems != null)
      m_labelNoItems.gameObject.SetActive(!hasItems);
  }

  protected void OnRewardCenterListStartRequest(RenrenorTriggerEvent pEvent)
  {
    ClearList();

    if (m_pContentItems != null)
    {
      // The spinner is keyed by this string so the receive handler can hide the same one.
      LoadingUtility.InitSprite("RewardCenterPopup.loading", m_pContentItems.transform);
      LoadingUtility.SetVisible("RewardCenterPopup.loading", true);
      m_pContentItems.gameObject.SetActive(false);
    }

    if (m_labelNoItems != null)
      m_labelNoItems.gameObject.SetActive(false);
  }

  protected void OnRewardCenterListReceive(RenrenorTriggerEvent pEvent)
  {
    LoadingUtility.SetVisible("RewardCenterPopup.loading", false);

    RewardCenterItemData[] aRewards = pEvent.GetParam<RewardCenterItemData[]>(0);
    SetRewardData(aRewards);
  }
}
