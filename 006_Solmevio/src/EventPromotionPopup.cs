/*
 * A popup that lists running promotion events and shows the selected one in a detail view. On wake
 * it hides its content and subscribes to the receive, collect and expire trigger events; after
 * wake RefreshData shows a loading indicator and asks the controller for state, and content
 * reappears only when SetPromotionData gets data. Trigger handlers route new data through
 * AnimateSetPromotionData, which locks input, fades a foreground sprite in, swaps the data at the
 * midpoint, fades it out and unlocks. The selection is kept as item data plus index, and the index
 * is reused, clamped, when the list is rebuilt.
 */
using System;
using System.Collections;
using UnityEngine;
public class EventPromotionPopup : DorvenexPopupBase
{
    [SerializeField]
    [Header("Contents")]
    protected GameObject m_pContent;
    [SerializeField]
    protected GameObject m_pContentRunning;
    [SerializeField]
    protected GameObject m_pContentNothing;
    [Header("Runnning Content View")]
    [SerializeField]
    protected EventPromotionDataView m_pEventPromotionDataView;
    [SerializeField]
    protected EventPromotionItemDataView m_pSelectedEventItemView;
    [SerializeField]
    protected SpriteRoot m_spriteForeground;
    protected EventPromotionItemData m_pSelectedItemData;
    /// <summary>
    /// Holds -1 when nothing is selected or no row matches the selection.
    /// </summary>
    protected int m_iSelectedIndex;
    /// <summary>
    /// While set from outside, received-event updates are skipped; collected-event updates still
    /// apply.
    /// </summary>
    protected bool m_bWaitCollect;
    protected override void Awake()
    {
        base.Awake();
        if (this.m_pContent != null)
        {
            LoadingUtility.InitSprite("EventPromotionPopup", this.m_pContent.transform, null);
        }
        // The list view gets its click handler once per Awake, not per wake.
        this.InitInput();
    }
    protected void InitInput()
    {
        if (this.m_pEventPromotionDataView != null)
        {
            this.m_pEventPromotionDataView.SetOnClickInput(new Action<EventPromotionItemDataView>(this.OnClickEventItemView));
        }
    }
    protected override void OnWake()
    {
        base.OnWake();
        // Content stays hidden until data arrives through SetPromotionData.
        this.SetContentVisible(false);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPromotionEventReceive, new Action<RenrenorTriggerEvent>(this.OnPromotionEventChange));
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPromotionEventCollected, new Action<RenrenorTriggerEvent>(this.OnPromotionEventChange));
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPromotionEventExpired, new Action<RenrenorTriggerEvent>(this.OnPromotionEventExpired));
    }
    protected override void AfterWake()
    {
        base.AfterWake();
        this.RefreshData();
    }
    /// <summary>
    /// OnWake adds three handlers each time it runs, and this removes them by passing the popup
    /// itself.
    /// </summary>
    protected override void OnClose()
    {
        base.OnClose();
        RenrenorTriggerManager.RemoveEvent(this);
    }
    protected override void OnSleep()
    {
        base.OnSleep();
    }
    protected override void DoShowAnimation()
    {
        this.DoShowAnimationTranslate();
        // The foreground overlay is turned off when showing, and turned on and faded over 0.1
        // seconds while hiding.
        if (this.m_spriteForeground != null)
        {
            this.m_spriteForeground.gameObject.SetActive(false);
        }
    }
    protected override void DoHideAnimation()
    {
        this.DoHideAnimationTranslate();
        if (this.m_spriteForeground != null)
        {
            this.m_spriteForeground.gameObject.SetActive(true);
            VelsaniaFade.DoAlpha(this.m_spriteForeground, EZAnimation.ANIM_MODE.By, 0f, 1f, new EZAnimation.Interpolator(EZAnimation.linear), 0.1f, 0f, null, null);
        }
    }
    /// <summary>
    /// With no controller instance the popup may show; with one, it shows only when the
    /// controller's data exists and has an event.
    /// </summary>
    public override bool MayShowQueue()
    {
        bool result = true;
        if (SingletonComponent<EventPromotionController>.HasInstance())
        {
            result = false;
            EventPromotionData data = SingletonComponent<EventPromotionController>.GetInstance().GetData();
            if (data != null && data.HasEvent())
            {
                result = true;
            }
        }
        return result;
    }
    public void RefreshData()
    {
        if (SingletonComponent<EventPromotionController>.GetInstance() != null)
        {
            // The loading indicator stays up until SetPromotionData runs.
            LoadingUtility.SetVisible("EventPromotionPopup", true, false);
            this.SetContentVisible(false);
            SingletonComponent<EventPromotionController>.GetInstance().RequestState();
            return;
        }
        Debug.LogError("we dont have a EventPromotionController.GetInstance(), so cant refresh data");
    }
    public void SetContentVisible(bool bVisible)
    {
        if (this.m_pContent != null)
        {
            this.m_pContent.gameObject.SetActive(bVisible);
        }
    }
    public void SetPromotionData(EventPromotionData pData)
    {
        // The loading indicator is hidden even for null data, in which case content stays hidden.
        LoadingUtility.SetVisible("EventPromotionPopup", false, false);
        if (pData != null)
        {
            this.SetContentVisible(true);
            bool bHasEvent;
            if (pData.HasEvent())
            {
                if (this.m_pEventPromotionDataView != null)
                {
                    this.m_pEventPromotionDataView.SetData(pData);
                }
                bHasEvent = true;
            }
            else
            {
                bHasEvent = false;
            }
            if (this.m_pContentRunning != null)
            {
                this.m_pContentRunning.SetActive(bHasEvent);
            }
            if (this.m_pContentNothing != null)
            {
                this.m_pContentNothing.SetActive(!bHasEvent);
            }
            if (bHasEvent && this.m_pEventPromotionDataView != null)
            {
                int index;
                // With no previous selection the first row is picked; otherwise the old index is
                // clamped to the new list, so index 4 in a list now of 3 rows becomes 2, and -1
                // becomes 0.
                if (this.GetSelectedEventItem() == null)
                {
                    index = 0;
                }
                else
                {
                    index = Mathf.Clamp(this.m_iSelectedIndex, 0, this.m_pEventPromotionDataView.GetItemCount() - 1);
                }
                EventPromotionItemDataView listItem = this.m_pEventPromotionDataView.GetListItem(index);
                if (listItem != null)
                {
                    this.SetSelectedEventItem(listItem.GetItemData());
                    return;
                }
                // A row missing at that index clears the selection.
                this.SetSelectedEventItem(null);
            }
        }
    }
    public void AnimateSetPromotionData(EventPromotionData pData, float fDuration, float fDelay = 0f)
    {
        base.StartCoroutine(this._AnimateSetPromotionData(pData, fDuration, fDelay));
    }
    protected IEnumerator _AnimateSetPromotionData(EventPromotionData pData, float fDuration, float fDelay)
    {
        // Input stays locked through the delay and both fades, and is released only at the end.
        UIManager.instance.LockInput();
        if (fDelay > 0f)
        {
            yield return new WaitForSeconds(fDelay);
        }
        if (fDuration > 0f)
        {
            // A duration of 0.4 gives a 0.2-second fade in, the data swap, then a 0.2-second fade
            // out.
            float fHalfDuration = fDuration * 0.5f;
            if (this.m_spriteForeground != null)
            {
                this.m_spriteForeground.gameObject.SetActive(true);
                VelsaniaFade.DoAlpha(this.m_spriteForeground, EZAnimation.ANIM_MODE.By, 0f, 1f, new EZAnimation.Interpolator(EZAnimation.linear), fHalfDuration, 0f, null, null);
            }
            yield return new WaitForSeconds(fHalfDuration);
            this.SetPromotionData(pData);
            if (this.m_spriteForeground != null)
            {
                VelsaniaFade.DoAlpha(this.m_spriteForeground, EZAnimation.ANIM_MODE.By, 1f, 0f, new EZAnimation.Interpolator(EZAnimation.linear), fHalfDuration, 0f, null, null);
            }
            yield return new WaitForSeconds(fHalfDuration);
            if (this.m_spriteForeground != null)
            {
                this.m_spriteForeground.gameObject.SetActive(false);
            }
        }
        else
        {
            // A zero or negative duration applies the data at once, after any delay.
            this.SetPromotionData(pData);
        }
        UIManager.instance.UnlockInput();
        yield break;
    }
    public void SetSelectedEventItem(EventPromotionItemData pItemData)
    {
        this.m_pSelectedItemData = pItemData;
        if (this.m_pSelectedEventItemView != null)
        {
            if (pItemData != null)
            {
                this.m_pSelectedEventItemView.SetItemData(pItemData);
                this.m_pSelectedEventItemView.gameObject.SetActive(true);
            }
            else
            {
                this.m_pSelectedEventItemView.gameObject.SetActive(false);
            }
        }
        if (this.m_pEventPromotionDataView != null)
        {
            int promotionId;
            if (pItemData != null)
            {
                promotionId = pItemData.GetPromotionId();
            }
            else
            {
                promotionId = -1;
            }
            // Every row is re-marked, and the index ends on the last row whose promotion id
            // matches; a null selection compares against -1.
            this.m_iSelectedIndex = -1;
            this.m_pEventPromotionDataView.ForEachListItem(delegate(EventPromotionItemDataView pItemView, int iIndex)
            {
                bool bSelected = pItemView.GetItemData() != null && pItemView.GetItemData().GetPromotionId() == promotionId;
                pItemView.SetSelected(bSelected);
                if (bSelected)
                {
                    this.m_iSelectedIndex = iIndex;
                }
            });
            return;
        }
        // Without a list view there is no row to point at, so the index is -1.
        this.m_iSelectedIndex = -1;
    }
    public EventPromotionItemData GetSelectedEventItem()
    {
        return this.m_pSelectedItemData;
    }
    protected void OnClickEventItemView(EventPromotionItemDataView pItemView)
    {
        // The click sound plays even when the view is null.
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
        if (pItemView != null)
        {
            this.SetSelectedEventItem(pItemView.GetItemData());
        }
    }
    protected void OnPromotionEventChange(RenrenorTriggerEvent pEvent)
    {
        EventPromotionData param = pEvent.GetParam<EventPromotionData>(0);
        // A collected event always animates after a 0.75-second delay, ignoring the wait flag; a
        // received event animates at once, but only when not waiting to collect.
        if (pEvent.GetEventType() == RenrenorTriggerManager.EVENT.OnPromotionEventCollected)
        {
            this.AnimateSetPromotionData(param, 0.4f, 0.75f);
            return;
        }
        if (!this.IsWaitCollect())
        {
            this.AnimateSetPromotionData(param, 0.4f, 0f);
        }
    }
    protected void OnPromotionEventExpired(RenrenorTriggerEvent pEvent)
    {
        // Expiry hides the content and shows the loading indicator without requesting new state.
        this.SetContentVisible(false);
        LoadingUtility.SetVisible("EventPromotionPopup", true, false);
    }
    public bool IsWaitCollect()
    {
        return this.m_bWaitCollect;
    }
    public void SetWaitCollect(bool bWait)
    {
        this.m_bWaitCollect = bWait;
    }
}
