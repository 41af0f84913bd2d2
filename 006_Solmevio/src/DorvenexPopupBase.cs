/*
 * Base behaviour for derived popups. It covers modal shadow-click closing, a default
 * scale-in/scale-out animation, translate, fade, custom and left/right transition animation
 * variants, and lifecycle hooks that raise RenrenorTriggerManager events. Closing can be blocked
 * with m_bDisableClose, which gates both shadow clicks and the close button. An action passed to
 * CloseAndDoSomething is held until OnSleep runs it once. With m_RemoveOnFadeOut set, content
 * deactivation is deferred until the shadow fade-out ends, and destruction schedules a resource
 * clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DorvenexPopupBase : UIPopup {
    public bool m_RemoveOnFadeOut;
    [SerializeField]
    protected bool m_bCloseOnClickShadow;
    /// <summary>
    /// When true, shadow clicks and the close button are ignored; set through SetDisableClose.
    /// </summary>
    protected bool m_bDisableClose;
    /// <summary>
    /// Colorables gathered for the fade animations, filled by GetAllSprites and
    /// GetSpritesInChildren.
    /// </summary>
    protected readonly List<IColorable> m_pSpritesList = new List<IColorable>();
    protected Color[] m_pOriginalColors;
    public delegate void OnClickDelegate();
    /// <summary>
    /// Action run once by OnSleep; it is set only by a successful CloseAndDoSomething.
    /// </summary>
    protected Action m_delAfterClose;

    protected override void Awake() {
        // Shadow-click closing needs a modal shadow that receives input. Both flags are assigned
        // before base.Awake is called.
        if (m_bCloseOnClickShadow) {
            m_bModal = true;
            m_bShadowReceiveInput = true;
        }
        base.Awake();
    }

    protected virtual void Start() {

    }

    protected override void OnDestroy() {
        base.OnDestroy();
        
        m_pSpritesList.Clear();
        m_pOriginalColors = null;
                
        // The resource clear is scheduled only when a GameWorld instance still exists.
        if (m_RemoveOnFadeOut && GameWorld.HasInstance()) {
            GameWorld.GetInstance().ScheduleClearResources();
        }
    }
    
    protected override void DoShowAnimation() {
        ClearAnimator();
        // Scales from a nearly zero size to full size; OnShow fires when the animation ends.
        m_pMainAnimator = AnimateScale.Do(gameObject,
                                          EZAnimation.ANIM_MODE.FromTo,
                                          GetInitialSize(),
                                          Vector3.one,
                                          GetShowAnimInterpolator(), GetShowAnimDur(), 0.0f,
                                          null, OnShow);
    }
    
    protected override void DoHideAnimation() {
        ClearAnimator();
        // Scales back down to the nearly zero initial size and calls OnHide at the end.
        m_pMainAnimator = AnimateScale.Do(gameObject,
                                          EZAnimation.ANIM_MODE.To,
                                          GetInitialSize(),
                                          GetHideAnimInterpolator(), GetHideAnimDur(), 0.0f,
                                          null, OnHide);
    }

    protected override void OnWake() {
        // Checks in with the web service before the base wake logic runs.
        WebServiceHandler.GetInstance().CheckIn(false, true, null);
        base.OnWake();

        // RENRENOR Offer trigger
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnPopupOnWake, this);
    }

    protected override void AfterWake() {
        base.AfterWake();

        // RENRENOR Offer trigger
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnPopupAfterWake, this);
    }

    protected override void OnClose() {
        base.OnClose();

        // RENRENOR Offer trigger
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnPopupOnClose, this);
        OfferTriggerEvents.OnPopupClose(name);
    }

    protected override void OnSleep() {
        base.OnSleep();
        // The callback is cleared after running so that a later sleep does not repeat it.
        if (m_delAfterClose != null) {
            m_delAfterClose();
            m_delAfterClose = null;
        }

        // RENRENOR Offer trigger
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnPopupOnSleep, this);
    }

    protected override void SetContentActive(bool bActive) {
        // With m_RemoveOnFadeOut, requests to hide content are ignored here. The content is
        // deactivated only through Remove, which calls the base method directly and so bypasses
        // this check.
        if (m_RemoveOnFadeOut && !bActive) return;

        base.SetContentActive(bActive);
    }

    protected override void OnShadowFadeOut(EZAnimation anim) {
        base.OnShadowFadeOut(anim);
        
        // Deactivates the content once the shadow has faded out.
        if (m_RemoveOnFadeOut) Remove();
    }

    protected override void OnInputShadow(ref POINTER_INFO ptr) {

        if(m_bDisableClose) {
            return;
        }

        // Only a press event closes the popup, and only while the keyboard is not open.
        if(m_bCloseOnClickShadow && ptr.evt == Defs.GUI_PRESS_EVENT && !UIManager.IsKeyboradOpen()) {
            OnClickCloseButton();
        }

    }

    protected override void OnClickCloseButton() {

        if(m_bDisableClose) {
            return;
        }

        // The sound plays only if the audio list instance exists.
        if(VelsaniaAudioList.GetInstance()) {
            VelsaniaAudioList.GetInstance().Play("Click_Negative");
        }
        base.OnClickCloseButton();
    }

    protected override bool IsBackInputEnabled() {
        if (base.IsBackInputEnabled() && !LoadingScreen.IsShowing()) {
            // Back input is enabled when the close button is active in the hierarchy, or when
            // shadow-click closing is allowed and not disabled. A showing loading screen always
            // blocks it.
            if((m_btnClose != null && m_btnClose.gameObject.activeInHierarchy) || (!m_bDisableClose && m_bCloseOnClickShadow)) {
                return true;
            }
        }
        return false;
    }

    protected override void OnInputBack() {
        base.OnInputBack();
    }

    public void Remove() {
        base.SetContentActive(false);
    }

    protected void GetAllSprites() {
        // Rebuilds the list from scratch: first the root's own SpriteRoot and SpriteText, then
        // colorables found below.
        m_pSpritesList.Clear();
                
        SpriteRoot pSpriteRoot = gameObject.GetComponent<SpriteRoot>();
        SpriteText pSpriteText = gameObject.GetComponent<SpriteText>();
                
        if (pSpriteRoot != null) m_pSpritesList.Add(pSpriteRoot);
        if (pSpriteText != null) m_pSpritesList.Add(pSpriteText);
        
        GetSpritesInChildren(gameObject.transform);
    }
    
    protected void GetSpritesInChildren(Transform pParent) {
        // Passing false skips inactive objects. Found components are appended to the list, which
        // is not cleared here.
        Component[] vColorables = pParent.gameObject.GetComponentsInChildren(typeof(IColorable), false);
        for (int i = 0; i < vColorables.Length; ++i) {
            m_pSpritesList.Add(vColorables[i] as IColorable);
        }
    }

    protected virtual void DoShowAnimationFade() {
        GetSpritesInChildren(transform);

        ClearAnimator();
        // Fades every collected colorable from alpha 0 to 1, then calls OnShow.
        m_pMainAnimator = VelsaniaFade.DoAlpha(m_pSpritesList.ToArray(), EZAnimation.ANIM_MODE.FromTo, 0, 1, GetShowAnimInterpolator(), GetShowAnimDur(), 0, null, OnShow);
    }
    
    protected virtual void DoHideAnimationFade() {
        GetSpritesInChildren(transform);

        ClearAnimator();
        m_pMainAnimator = VelsaniaFade.DoAlpha(m_pSpritesList.ToArray(), EZAnimation.ANIM_MODE.FromTo, 1, 0, GetHideAnimInterpolator(), GetHideAnimDur(), 0, null, OnHide);
    }

    protected void DoShowAnimationTranslate() {
        ClearAnimator();

        Vector3 vPosition = transform.localPosition;
        // Rises from 0.9 units below the current local position up to it, along the backIn curve.
        m_pMainAnimator = AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, vPosition + new Vector3(0, -0.9f), vPosition, new EZAnimation.Interpolator(EZAnimation.backIn), GetShowAnimDur(), 0.0f, null, OnShow);
    }

    protected void DoHideAnimationTranslate() {
        ClearAnimator();

        Vector3 vPosition = transform.localPosition;
        m_pMainAnimator = AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, vPosition, vPosition + new Vector3(0, -0.9f), new EZAnimation.Interpolator(EZAnimation.backOut), GetHideAnimDur(), 0.0f, null, OnHide);

        // Deactivates the object 0.01 s after the hide duration, just after the animation has
        // finished.
        Scheduler.ActiveObject(gameObject, false, GetHideAnimDur() + 0.01f);
    }

    protected void DoShowAnimationCustom() {
        StartCoroutine(_AnimateCustom(true));
    }

    protected void DoHideAnimationCustom() {
        StartCoroutine(_AnimateCustom(false));
    }

    private IEnumerator _AnimateCustom(bool bShow) {
        // Passing true includes inactive children, so data on hidden objects also animates.
        AnimatePositionData[] vDatas = gameObject.GetComponentsInChildren<AnimatePositionData>(true);
        if(vDatas != null) {
            for(int i = 0; i < vDatas.Length; ++i) {
                if(vDatas[i] != null) {
                    if(bShow) {
                        // Show runs each entry with false; hide runs each with true.
                        vDatas[i].Do(false);
                    } else {
                        vDatas[i].Do(true);
                    }
                }
            }

            bool bRunning = false;
            // Polls once per frame until no entry reports being unfinished. At least one frame
            // passes even if every entry finished at once.
            do {
                bRunning = false;

                for(int i = 0; i < vDatas.Length; ++i) {
                    if(vDatas[i] != null && !vDatas[i].IsFinished()) {
                        bRunning = true;
                        break;
                    }
                }

                yield return null;

            } while(bRunning);
        }

        // OnShow and OnHide receive null because no EZAnimation drives this path.
        if(bShow) {
            OnShow(null);
        } else {
            OnHide(null);
        }
    }
    
    public void SetDisableClose(bool bDisable) {
        m_bDisableClose = bDisable;

        // The close button's state mirrors the flag, so the button shows as disabled while closing
        // is blocked.
        if(GetCloseButton() != null) {
            if(bDisable) {
                GetCloseButton().SetControlState(UIButton.CONTROL_STATE.DISABLED);
            } else {
                GetCloseButton().SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }
        }
    }

    /// <summary>
    /// Start size for the scale animations: a near-zero vector rather than zero.
    /// </summary>
    protected override Vector3 GetInitialSize() { return CommonDefs.Vector3AlmostZero; }
    /// <summary>
    /// Black shadow at 80% opacity.
    /// </summary>
    public override Color GetShadowColor() { return new Color(0.0f, 0.0f, 0.0f, 0.8f); }
    
    public void SetClosePopupOnClickShadow(bool bEnabled) {
        m_bCloseOnClickShadow = bEnabled;
    }

    #region Transition Popup
    public enum TRANSITION_DIRECTION {
        RIGHT,
        LEFT,
    };
    /// <summary>
    /// Horizontal offset used for both the leaving and the entering position.
    /// </summary>
    protected const float TRANSITION_ANIM_OUT_POSITION_X = 500;
    protected const float TRANSITION_ANIM_OUT_DURATION = 0.2f;
    protected const float TRANSITION_ANIM_ENTRY_DURATION = 0.2f;
    /// <summary>
    /// Callback run between the exit and entry halves, then cleared.
    /// </summary>
    protected CommonDefs.SimpleCommand m_delOnTransitionOut;
    protected Vector3 m_vEntryPos;
    protected Vector3 m_vOutPos;

    public virtual void DoTransitionAnimation(DorvenexPopupBase.TRANSITION_DIRECTION eDirection, CommonDefs.SimpleCommand delOnTransitionOut) {

        m_delOnTransitionOut = delOnTransitionOut;
        m_vEntryPos = transform.localPosition;
        m_vOutPos = transform.localPosition;
        // RIGHT exits to x = 500 and re-enters from x = -500. LEFT negates both, exiting to -500
        // and entering from 500. y and z keep their current values.
        m_vOutPos.x = TRANSITION_ANIM_OUT_POSITION_X;

        m_vEntryPos.x = -TRANSITION_ANIM_OUT_POSITION_X;

        if(eDirection == DorvenexPopupBase.TRANSITION_DIRECTION.LEFT) {
            m_vOutPos.x *= -1;
            m_vEntryPos.x *= -1;
        }


        // Exit half: moves to m_vOutPos over 0.2 s with quadraticIn, then starts the entry half.
        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.To, m_vOutPos, new EZAnimation.Interpolator(EZAnimation.quadraticIn), TRANSITION_ANIM_OUT_DURATION, 0.0f,
                           null, DoTransitionEntryAnimation);
    }

    void DoTransitionEntryAnimation(EZAnimation pAnim) {

        if(m_delOnTransitionOut != null) {
            // Runs between the two halves, so anything it changes is in place before the popup
            // slides back in.
            m_delOnTransitionOut();
            m_delOnTransitionOut = null;
        }

        Vector3 vEntryPos = transform.localPosition;
        // The entry ends at x = 0, not at the x read when the transition started.
        vEntryPos.x = 0;

        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, m_vEntryPos, vEntryPos, new EZAnimation.Interpolator(EZAnimation.quadraticOut), TRANSITION_ANIM_ENTRY_DURATION, 0.0f,
                           null, null);
    }
    #endregion Transition Popup

    #region Close Utility
    protected void CloseAndDoSomething(System.Action action) {
        // The action is stored only when Close reports success; otherwise it is dropped and never
        // runs.
        if(Close()) {
            m_delAfterClose = action;
        }
    }
    #endregion
}
