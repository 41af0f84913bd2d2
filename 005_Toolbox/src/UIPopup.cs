/*
 * Base behaviour for in-game popups: it runs the open/close lifecycle that UIPopupManager drives.
 * Open asks the manager to position the popup, lock input and call Show, which activates content
 * and plays a scale-in animation whose end unlocks input. Close goes through the manager to Hide,
 * which plays a scale-out, fades any modal shadow, then sleeps the popup so the manager can show
 * the next queued one. The open and animating flags gate each step, and an optional timer removes
 * an inactive popup after hiding.
 */
using UnityEngine;

/// <summary>
/// Base class for all ingame UIPopups like Trading, HP Bar and so on
/// </summary>
public abstract class UIPopup : AutoReferenceMonoBehaviour, IGUIBase, ILokakiText
{
    public delegate void OnEventTrigger(UIPopup pPopup);
    public delegate void OnEventAdd3DModel(GameObject pObject);

    /// <summary>
    /// Static events, so one subscriber hears every popup; they are raised only for popups with
    /// m_bTriggerOpenCloseCallback set.
    /// </summary>
    public static event OnEventTrigger OnOpenPopup;

    public static event OnEventTrigger OnClosePopup;

    public static event OnEventAdd3DModel OnAdd3DModel;

    #region Settings
    // Used to fix the shadow problems on METAL. Check it as true if it shows some (really) 3D model, like a character or some building
    [Tooltip("Used to fix the shadow problems on METAL. Check it as true if it shows some (really) 3D model, like a character or some building")]
    public bool m_bTriggerOpenCloseCallback = false;

    /// <summary>
    /// When true, the manager spawns a shadow backdrop behind the popup, and hiding fades that
    /// shadow out before the popup sleeps.
    /// </summary>
    public bool m_bModal = true;

    /// <summary>
    /// When true, the manager adds OnInputShadow to the shadow on show and removes it on close.
    /// </summary>
    public bool m_bShadowReceiveInput = false;

    internal void AddShadowDelegate()
    {
        if (GetShadow() != null)
        {
            GetShadow().AddInputDelegate(OnInputShadow);
        }
    }

    internal void RemoveShadowDelegate()
    {
        if (GetShadow() != null)
        {
            GetShadow().RemoveInputDelegate(OnInputShadow);
        }
    }

    /// <summary>
    /// Seconds after hiding before the popup is removed through the manager; zero or less keeps it.
    /// </summary>
    public float m_DestroyIfInactiveFor = 0f;

    protected const float SHADOW_FADE_OUT_DURATION = 0.1f;
    /// <summary>
    /// Used by the manager for the shadow fade-in and by OnHide for the fade-out.
    /// </summary>
    public virtual float GetShadowDuration()
    {
        return SHADOW_FADE_OUT_DURATION;
    }

    protected virtual void OnAdd3DModelRoot(GameObject pRoot)
    {
        if (OnAdd3DModel != null)
        {
            OnAdd3DModel(pRoot);
        }
    }

    protected virtual float GetShowAnimDur() { return SHOW_ANIM_DURATION; }
    protected virtual float GetHideAnimDur() { return HIDE_ANIM_DURATION; }
    protected const float SHOW_ANIM_DURATION = 0.2f;
    protected const float HIDE_ANIM_DURATION = 0.2f;
    protected const float DEFAULT_ANIM_DELAY = 0.1f;
    protected virtual float GetDefaultAnimDelay() { return DEFAULT_ANIM_DELAY; }

    protected virtual EZAnimation.Interpolator GetShowAnimInterpolator()
    {
        return new EZAnimation.Interpolator(EZAnimation.quarticOut);
    }

    protected virtual EZAnimation.Interpolator GetHideAnimInterpolator()
    {
        return new EZAnimation.Interpolator(EZAnimation.backIn);
    }
    #endregion

    [SerializeField]
    protected UIButton m_btnClose;

    /// <summary>
    /// Assigned by the manager when a modal popup is shown; cleared in OnShadowFadeOut once this
    /// shadow is despawned.
    /// </summary>
    [HideInInspector]
    internal AutoSpriteControlBase m_pShadow = null;

    /// <summary>
    /// Non-null only while the popup waits in the manager's queue; Show clears it.
    /// </summary>
    internal PopupQueueItem m_pQueueItem = null;

    /// <summary>
    /// m_bIsOpen runs from Show until Hide; m_bIsAnimating is true while a show or hide animation
    /// runs.
    /// </summary>
    private bool m_bIsOpen = false;
    private bool m_bIsAnimating = false;

    protected EZAnimation m_pMainAnimator = null;

    private Scheduler.ScheduleInfo m_pRemoveSchedule = null;

    protected UIButton[] m_vManagementMenuButtons = null;

    //-------------------------METHODS------------------------
    #region Methods

    #region Initialization methods
    protected virtual void Awake()
    {
        // The popup starts inactive; OnWake activates it when it is shown.
        gameObject.SetActive(false);
        m_bIsAnimating = false;
        m_bIsOpen = false;

        if (m_btnClose != null)
        {
            m_btnClose.scriptWithMethodToInvoke = this;
            // The close button calls this method by name, so renaming OnClickCloseButton breaks
            // the button.
            m_btnClose.methodToInvoke = "OnClickCloseButton";
        }
    }

    protected virtual void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && IsBackInputEnabled())
        {
            OnInputBack();
        }
    }

    /// <summary>
    /// Unregisters the popup from the manager, releases an active shadow and unlocks input, and
    /// drops any queue entry and pending removal timer.
    /// </summary>
    protected virtual void OnDestroy()
    {
        RemoveInstance();
        Close();
        UIPopupManager.RemovePopup(this);

        if (m_pShadow != null)
        {
            m_pShadow.gameObject.SetActive(false);
            UIManager.instance.UnlockInput();
        }
        m_pShadow = null;

        if (m_pQueueItem != null)
        {
            m_pQueueItem.Clear();
        }
        m_pQueueItem = null;

        CancelRemoveSchedule();
        ClearAnimator();
    }
    #endregion Initialization methods

    #region Core methods
    /// <summary>
    /// No-op when already in the requested state.
    /// </summary>
    public void SetOpen(bool bOpen)
    {
        if (bOpen == m_bIsOpen)
        {
            return;
        }

        if (bOpen)
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    /// <summary>
    /// Ignored while a show or hide animation is running.
    /// </summary>
    public void ToggleOpen()
    {
        if (IsAnimating())
        {
            return;
        }

        SetOpen(!IsOpen());
    }

    public virtual void Open()
    {
        if (IsOpen())
        {
            return;
        }

        UIPopupManager.GetInstance().ShowPopupMenu(this);
    }

    /// <summary>
    /// Cancels any pending delayed Open, so only the latest delay applies; zero or negative opens
    /// at once.
    /// </summary>
    public void Open(float fTime)
    {
        CancelInvoke("Open");
        if (fTime <= 0f)
        {
            Open();
        }
        else
        {
            Invoke("Open", fTime);
        }
    }

    /// <summary>
    /// HasInstance is checked instead of GetInstance so closing never creates a new manager;
    /// without one this returns false.
    /// </summary>
    public virtual bool Close()
    {
        if (UIPopupManager.HasInstance())
        {
            return UIPopupManager.GetInstance().ClosePopup(this);
        }
        return false;
    }

    /// <summary>
    /// A pending delayed Close is cancelled first, so only the latest delay counts.
    /// </summary>
    public void Close(float fTime)
    {
        CancelInvoke("Close");
        Invoke("Close", fTime);
    }

    public void BringToFront()
    {
        UIPopupManager.GetInstance().BringToFront(this);
    }

    /// <summary>
    /// Returns false while animating; the manager then unlocks the input it locked and skips the
    /// shadow.
    /// </summary>
    internal virtual bool Show()
    {
        if (m_bIsAnimating)
        {
            return false;
        }
        m_bIsAnimating = true;
        m_bIsOpen = true;
        m_pQueueItem = null;

        CancelRemoveSchedule();
        OnWake();
        return true;
    }

    /// <summary>
    /// Returns false when not open, so the manager leaves its list and input unchanged.
    /// </summary>
    internal bool Hide()
    {
        if (!IsOpen())
        {
            return false;
        }
        // Stops a running show animation so the hide scale starts from the current size.
        CancelCurrentAnimation();
        m_bIsOpen = false;
        m_bIsAnimating = true;
        StartRemoveSchedule();
        OnClose();
        return true;
    }

    public bool IsQueued()
    {
        return m_pQueueItem != null;
    }

    public bool IsOpen()
    {
        return m_bIsOpen;
    }

    public bool IsAnimating()
    {
        return m_bIsAnimating;
    }

    public bool IsModal()
    {
        return m_bModal;
    }

    protected virtual void DoShowAnimation()
    {
        ClearAnimator();
        // Scale starts at GetInitialSize and animates to Vector3.one; OnShow runs when it ends.
        gameObject.transform.localScale = GetInitialSize();
        m_pMainAnimator = AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, Vector3.one, GetShowAnimInterpolator(), GetShowAnimDur(), 0f, null, OnShow);
    }

    protected virtual void DoHideAnimation()
    {
        ClearAnimator();
        // Scales back to GetInitialSize; OnHide runs when it ends.
        m_pMainAnimator = AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, GetInitialSize(), GetHideAnimInterpolator(), GetHideAnimDur(), 0f, null, OnHide);
    }

    protected virtual void OnShow(EZAnimation anim)
    {
        // Releases the input lock the manager took in ShowPopupMenu.
        UIManager.instance.UnlockInput();

		// Unity's overloaded null check: the popup may have been destroyed while the animation
		// ran.
		if (this != null && gameObject != null)
        {
            m_bIsAnimating = false;
            AfterWake();
        }
        ClearAnimator();
    }

    protected virtual void OnHide(EZAnimation anim)
    {
        ClearAnimator();

        if (UIManager.instance != null)
        {
            UIManager.instance.UnlockInput();
        }

		if (this != null && gameObject != null)
        {
            m_bIsAnimating = false;

            if (IsModal() && GetShadow() != null)
            {
                // A shadow that is already transparent fades in zero time, so OnShadowFadeOut
                // follows at once.
                float fDuration = (GetShadow().Color.a == 0) ? 0 : GetShadowDuration();
                FadeSpriteAlpha.Do(GetShadow(), EZAnimation.ANIM_MODE.To, new Color(0f, 0f, 0f, 0f),
                    new EZAnimation.Interpolator(EZAnimation.linear), fDuration, 0f, null, OnShadowFadeOut);
            }
            else
            {
                // Without a modal shadow the popup sleeps now and the manager may show the next
                // queued popup.
                OnSleep();
                UIPopupManager.GetInstance().OnPopupSleep();
            }
        }
    }

    /// <summary>
    /// Sleeps the popup, lets the manager check its queue, then returns the shadow to the pool, or
    /// destroys it if there is no pool. m_pShadow is cleared only if the faded sprite is still this
    /// popup's shadow.
    /// </summary>
    protected virtual void OnShadowFadeOut(EZAnimation anim)
    {
        OnSleep();
        if (UIPopupManager.HasInstance())
        {
            UIPopupManager.GetInstance().OnPopupSleep();
        }

        if (anim.GetSubject() is AutoSpriteControlBase)
        {
            AutoSpriteControlBase pShadow = (AutoSpriteControlBase)anim.GetSubject();
            if (pShadow != null)
            {
                if (UIPopupManager.HasInstance())
                {
                    if (UIPopupManager.GetInstance().GetBackgroundsPool() != null)
                    {
                        UIPopupManager.GetInstance().GetBackgroundsPool().Despawn(pShadow.gameObject);
                    }
                    else
                    {
                        Destroy(pShadow.gameObject);
                    }
                }
                if (m_pShadow == pShadow)
                {
                    m_pShadow = null;
                }
            }
        }
        ClearAnimator();
    }
    #endregion Core methods

    #region Remove methods
    /// <summary>
    /// Nothing is scheduled when m_DestroyIfInactiveFor is zero or less. With an existing timer,
    /// the elapsed time is passed to AddWaitTime: for a limit of 10 and 4 seconds remaining,
    /// AddWaitTime(6).
    /// </summary>
    private void StartRemoveSchedule()
    {
        if (m_DestroyIfInactiveFor <= 0f)
        {
            return;
        }
        if (m_pRemoveSchedule != null)
        {
            float fTimeLeft = m_pRemoveSchedule.GetRemainingTime();
            float fTimeTotal = m_DestroyIfInactiveFor;
            float fTimeProgressed = fTimeTotal - fTimeLeft;
            m_pRemoveSchedule.AddWaitTime(fTimeProgressed);
        }
        else
        {
            // The schedule name includes the instance id, so each popup has its own timer.
            m_pRemoveSchedule = Scheduler.ManagedExecute("RemoveSchedule." + GetInstanceID(), OnRemoveSchedule, m_DestroyIfInactiveFor);
        }
    }

    internal void CancelRemoveSchedule()
    {
        if (m_pRemoveSchedule != null)
        {
            m_pRemoveSchedule.Cancel();
            m_pRemoveSchedule = null;
        }
    }

    /// <summary>
    /// Non-forced removal: the manager keeps its registration if the popup is open or queued again.
    /// </summary>
    private void OnRemoveSchedule()
    {
        CancelRemoveSchedule();
        UIPopupManager.RemovePopup(this, false);
    }
    #endregion Remove methods

    #region Content methods
    protected virtual void OnClickCloseButton()
    {
        Close();
    }

    /// <summary>
    /// Raises OnOpenPopup only when m_bTriggerOpenCloseCallback is set.
    /// </summary>
    protected virtual void OnWake()
    {
        SetContentActive(true);
        DoShowAnimation();
        if (OnOpenPopup != null && m_bTriggerOpenCloseCallback)
        {
            OnOpenPopup(this);
        }
    }

    protected virtual void AfterWake()
    {

    }

    /// <summary>
    /// Modal popups stop routing shadow input as soon as hiding starts.
    /// </summary>
    protected virtual void OnClose()
    {
        DoHideAnimation();
        if (IsModal() && GetShadow() != null)
        {
            GetShadow().RemoveInputDelegate(OnInputShadow);
        }
    }

    /// <summary>
    /// Deactivates the content and raises OnClosePopup under the same flag as OnOpenPopup.
    /// </summary>
    protected virtual void OnSleep()
    {
        SetContentActive(false);
        if (OnClosePopup != null && m_bTriggerOpenCloseCallback)
        {
            OnClosePopup(this);
        }
    }

    protected virtual void SetContentActive(bool bActive)
    {
        this.gameObject.SetActive(bActive);
    }

    protected virtual void OnInputShadow(ref POINTER_INFO ptr)
    {
    }

	public abstract Color GetShadowColor();
	
    protected abstract Vector3 GetInitialSize();

    /// <summary>
    /// Stops the animator only if it targets this popup's own gameObject, then always drops it.
    /// </summary>
    protected virtual void CancelCurrentAnimation()
    {
        if (IsAnimating() && m_pMainAnimator!=null && m_pMainAnimator.GetSubject() == gameObject)
        {
            m_pMainAnimator.Stop();
        }
        ClearAnimator();
    }

    /// <summary>
    /// Cancels any stored animation and forgets it; called before each new animation and at each
    /// animation end.
    /// </summary>
    protected void ClearAnimator()
    {
        if (m_pMainAnimator != null) m_pMainAnimator._cancel();
        m_pMainAnimator = null;
    }
	
    public AutoSpriteControlBase GetShadow()
    {
        return m_pShadow;
    }
    #endregion Content methods

    #region Text Methods
    public virtual void UpdateText()
    {

    }

    /// <summary>
    /// Called first in OnDestroy.
    /// </summary>
    public void RemoveInstance()
    {
        Lokaki.RemoveText(this);
    }
    #endregion


    /// <summary>
    /// Toggles only on a change of state; logs a warning when no close button is assigned.
    /// </summary>
    public void SetCloseButtonVisible(bool bVisible)
    {
        if (m_btnClose != null)
        {
            if (m_btnClose.gameObject.activeSelf != bVisible)
            {
                m_btnClose.gameObject.SetActive(bVisible);
            }
        }
        else
        {
            Debug.LogWarning("you tried to SetCloseButtonVisible, but there are no reference set to m_CloseButton !", gameObject);
        }
    }

    public UIButton GetCloseButton()
    {
        return m_btnClose;
    }

    /// <summary>
    /// Escape closes the popup only when UI input is unlocked and the popup is open, not animating
    /// and topmost in the manager's list.
    /// </summary>
    protected virtual bool IsBackInputEnabled()
    {
        bool bEnabled = false;
        if (UIManager.Exists() && !UIManager.instance.IsInputLocked() && IsOpen())
        {
            if (!IsAnimating() && UIPopupManager.GetInstance().GetCurrentPopup() == this)
            {
                bEnabled = true;
            }
        }
        return bEnabled;
    }

    /// <summary>
    /// Routes through OnClickCloseButton so overrides of the close handling also apply to Escape.
    /// </summary>
    protected virtual void OnInputBack()
    {
        OnClickCloseButton();
    }
	
    #region Queue methods
    /// UIPopupManager queue methods.
    /// We are using priority queue, so be aware that each time a popup is removed
    /// from queue remove must be called passing the popup as parameter in order to
    /// avoid popup leaking.
    /// Queued popups can have different sizes, priorities and anything you want
    /// because they will not be shown at the same time.
    public virtual void Queue(UIPopupManager.DelegateCommand delegateOnCall = null, int iPriority = 0)
    {
        // The manager shows the popup at once, subject to MayShowQueue, when nothing is open or
        // queued. Otherwise it stores the item and cancels the removal timer. Open or already
        // queued popups are ignored.
        UIPopupManager.GetInstance().QueuePopup(this, delegateOnCall, iPriority);
    }

    public void Queue(int iPriority)
    {
        Queue(null, iPriority);
    }

    public virtual void Unqueue()
    {
        // A popup that is not queued passes null, which the manager ignores.
        UIPopupManager.GetInstance().UnqueuePopup(m_pQueueItem);
    }

    /// <summary>
    /// Checked before a queued popup is shown; returning false drops the entry, and the manager
    /// moves on to the next.
    /// </summary>
    public virtual bool MayShowQueue()
    {
        return true;
    }
    #endregion

    #region Buttons Management
    /// <summary>
    /// Cached on first call, including inactive children; buttons added later are not picked up.
    /// </summary>
    private UIButton[] GetButtons()
    {
        if (m_vManagementMenuButtons == null)
        {
            m_vManagementMenuButtons = this.GetComponentsInChildren<UIButton>(true);
        }
        return m_vManagementMenuButtons;
    }

    /// <summary>
    /// Only buttons active in the hierarchy are changed.
    /// </summary>
    public virtual void SetButtonsEnabled(bool bEnabled)
    {
        if (GetButtons() != null)
        {
            for (int i = 0; i < GetButtons().Length; ++i)
            {
                if (GetButtons()[i] != null && GetButtons()[i].gameObject.activeInHierarchy)
                {
                    GetButtons()[i].SetControlEnabled(bEnabled);
                }
            }
        }
    }
    #endregion

    #region IGUIBase implementation
    /// <summary>
    /// Explicit interface implementation that exposes the component's transform to IGUIBase.
    /// </summary>
    Transform IGUIBase.transform
    {
        get { return base.transform; }
    }
    #endregion
    #endregion Methods
}
