/*
 * Tutorial camera that plays named clips from an Animation component. It holds off the base camera
 * update while a clip or a focus tween runs, or while movement is locked. As a tutorial step,
 * StartStep plays the configured clip and fires the step's start delegate. An Invoke timed to the
 * clip's length then calls OnFinishAnimationclip, which restores a fixed rotation, runs the
 * one-shot finish callback and fires the step's end delegate. FocusOnPlayer tweens the camera to a
 * given position and calls its callback when done.
 */
using UnityEngine;
using GameUpdateSystem;

public class PlayerTutorialCamera : PlayerCamera, ITutorialStep
{
    private const float CAMERA_TRANSLATE_DURATION_BACK_TO_HERO = 1.75f;

    /// <summary>
    /// Each name must match a clip in m_Animation, because ToString of the value is the clip name
    /// played. None is the idle state.
    /// </summary>
    public enum CameraAnimation
    {
        None = 0,
        Intro,
        IntroOverview,
        IntroShowDefenders,
        HeroDrakovSkill,
        HeroMaximusSkill,
        OverlordBuildings
    }

    // camera animations
    [SerializeField]
    Animation m_Animation;
    bool m_bAnimating;
    CameraAnimation m_eCurrentAnim;
    string m_sCurrentAnimName;
    bool m_bCheckStarted;
    private CommonDefs.SimpleCommand m_pOnFinishAnim;
    bool m_bStopOnFinish;
    bool m_bLockMove;
    private CommonDefs.SimpleCommand m_pOnCameraCocus;
    public GameObject FocusTest;

    private TutorialSettings                        m_pTutorialSetting;
    

    public PlayerTutorialCamera()
    {
    }

    public override void Start()
    {
        base.Start();
        m_UseSmooth = true;
    }

    public void StartStep(TutorialSettings pSetting)
    {
        m_pTutorialSetting = pSetting;
        // Tutorial steps pass no finish callback and do not stop the clip when it ends.
        StartCameraAnimation(pSetting.m_eCameraAnimation, null, false);

        pSetting.DoStartDelegate();
    }

    public string GetStepName()
    {
        return m_eCurrentAnim.ToString();
    }

    public void StartCameraAnimation(CameraAnimation eAnim, CommonDefs.SimpleCommand OnFinishAnim, bool bStopOnFinish = true)
    {
        m_bStopOnFinish = bStopOnFinish;
        m_pOnFinishAnim = OnFinishAnim;
        m_eCurrentAnim = eAnim;
        m_sCurrentAnimName = eAnim.ToString();
        m_bAnimating = true;
        m_bCheckStarted = false;
        m_Animation.Play(m_sCurrentAnimName);
        // Cancelling first means a restart replaces the pending finish call instead of adding a
        // second one. The call is timed to the clip's length.
        CancelInvoke("OnFinishAnimationclip");
        Invoke("OnFinishAnimationclip", m_Animation[m_sCurrentAnimName].length);
    }

    public void StopCameraAnimation(CameraAnimation eAnim)
    {
        // Only the current animation can be stopped. The finish call already scheduled is not
        // cancelled, so its callbacks still run when the clip time elapses.
        if (m_eCurrentAnim == eAnim)
        {
            m_bAnimating = false;
            m_Animation.Stop();
            m_eCurrentAnim = CameraAnimation.None;
            m_sCurrentAnimName = string.Empty;
        }
    }

    public void StopCurrentAnimation()
    {
        StopCameraAnimation(m_eCurrentAnim);
    }

    public void StopAllAnimation()
    {
        m_bAnimating = false;
        m_Animation.Stop();
        if (m_eCurrentAnim != CameraAnimation.None)
        {
            m_eCurrentAnim = CameraAnimation.None;
            m_sCurrentAnimName = string.Empty;
        }
    }

    protected override void OnUpdate()
    {
        if (m_bAnimating)
        {
            return;
        }

        if (m_bLockMove)
        {
            return;
        }

        base.OnUpdate();
    }

    public void SetLocked(bool bLock)
    {
        m_bLockMove = bLock;
    }

    public bool IsLocked()
    {
        return m_bLockMove;
    }

    /// <summary>
    /// Order matters: the animating flag is cleared and the rotation reset before the callback, so
    /// the callback sees a movable camera; the callback is cleared before it runs so it fires at
    /// most once.
    /// </summary>
    void OnFinishAnimationclip()
    {
        m_bAnimating = false;
        if (m_bStopOnFinish)
        {
            StopCurrentAnimation();
        }

        GetTransform().localEulerAngles = new Vector3(60f, 135f, 0);

        CommonDefs.SimpleCommand pOnFinish = m_pOnFinishAnim;
        m_pOnFinishAnim = null;

        if (pOnFinish != null)
        {
            pOnFinish();
        }

        // The stored setting is not cleared, so its end delegate also runs for later clips started
        // directly through StartCameraAnimation.
        if (m_pTutorialSetting != null)
        {
            m_pTutorialSetting.DoEndDelegate();
        }
    }

    public void FocusOnPlayer(Vector3 vFinalPos, CommonDefs.SimpleCommand pOnCameraCocus)
    {
        m_pOnCameraCocus    = pOnCameraCocus;
        // Blocks OnUpdate during the 1.75-second eased move; OnEndCameraFocus clears it.
        m_bAnimating        = true;
        AnimatePosition anim = AnimatePosition.Do(GetCamera().gameObject, EZAnimation.ANIM_MODE.To, vFinalPos, EZAnimation.quadraticOut, CAMERA_TRANSLATE_DURATION_BACK_TO_HERO, 0.0f, null, OnEndCameraFocus);
    }

    void OnEndCameraFocus(EZAnimation pAnim)
    {
        m_bAnimating = false;
        if (m_pOnCameraCocus != null)
        {
            m_pOnCameraCocus();
        }

        // Cleared after running, so each focus callback fires once.
        m_pOnCameraCocus = null;
    }

    public void SetManager(MonoBehaviour pManager)
    {    
    }

    /// <summary>
    /// Empty override, so this camera never shakes.
    /// </summary>
    public override void Shake(float fShakeIntensity = 0.1f)
    {
    }
}
