/*
 * Reads touches each frame unless DidHitUI blocks the frame. Two or more touches drive pinch zoom
 * through the spacing of the first two. A single touch becomes the tracked pointer and is followed
 * by fingerId across frames. Touch phases map to start, continue and end events, a finger that
 * disappears ends the press, and release runs the same quick-tap test as the base helpers.
 * m_bHasTouch marks a press in progress from OnInputStart to OnInputEnd, and with no touches an
 * active zoom is cancelled.
 */
using UnityEngine;

public class TouchControl : BaseController
{
    /// \brief Manages the state changes caused by touch commands from the user
    private Touch m_pCurrentTouch;
    private bool m_bHasTouch;
    private float m_fLastPinchDistance;
    /// <summary>
    /// Minimum change in finger spacing, in screen pixels, before a pinch is turned into zoom.
    /// </summary>
    private float m_fTouchesDistanceDeadZone = 1;
    public override void Initialize(IControllerInputReceiver pInputReceiver, BaseCamera pCamera)
    {
        base.Initialize(pInputReceiver, pCamera);
    }

    /// <summary>
    /// Returns true, which skips all input this frame, in three cases. The first is UIPopupManager
    /// reporting no free popup while no tutorial is running. The second is IMGUI reporting a change
    /// or a hot control. The third is UIManager reporting a pointer over UI.
    /// </summary>
    protected bool DidHitUI()
    {
        if (!UIPopupManager.GetInstance().IsFreePopup() && !Tutorial.IsRunning())
        {
            return true;
        }
        if (GUI.changed || GUIUtility.hotControl != 0)
        {
            return true;
        }

        if (UIManager.instance.DidAnyPointerHitUI())
            return true;
        return false;
    }

    public override void ManageInputs()
    {
        if (m_pInputReceiver == null)
        {
            return;
        }

        if (DidHitUI())
        {
            return;
        }

        // Handle native touch events
        base.ManageInputs();
        if (Input.touchCount > 0)
        {
            // Press time keeps growing during a pinch as well.
            m_fPressTime += Time.deltaTime;

            if (Input.touchCount > 1)
            {
                if (!m_bIsUsingZoom)
                {
                    OnStartZoom();
                }

                m_bIsUsingZoom = true;
                // When either finger has just landed, the baseline is reset so that the first
                // pinch frame measures from the current spacing.
                if (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began)
                {
                    m_fLastPinchDistance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
                }
                GetPinchDistance();
            }
            else
            {
                m_fLastPinchDistance = 0;
                // The first frame of a single touch only records it and starts the input; its
                // phase is examined from the next frame on.
                if (!m_bHasTouch)
                {
                    m_pCurrentTouch = Input.GetTouch(0);
                    m_inputCurrentPosition = m_pCurrentTouch.position;
                    OnInputStart();
                    return;
                }

                Touch[] vTouches = Input.touches;
                bool bFound = false;

                // Matched by fingerId because touch indices can change as other fingers come and
                // go.
                for (int i = 0; i < vTouches.Length; ++i)
                {
                    if (vTouches[i].fingerId == m_pCurrentTouch.fingerId)
                    {
                        m_pCurrentTouch = vTouches[i];
                        m_inputCurrentPosition = m_pCurrentTouch.position;
                        bFound = true;
                        break;
                    }
                }

                if (!bFound)
                {
                    // The tracked finger is gone. m_pCurrentTouch still holds its last seen data,
                    // which OnInputEnd uses as the final position.
                    OnInputEnd();
                    return;
                }

                switch (m_pCurrentTouch.phase)
                {
                    case TouchPhase.Began:
                        {
                            OnInputStart();

                            break;
                        }

                    case TouchPhase.Moved:
                    case TouchPhase.Stationary:
                        {
                            OnInputContinue();
                            break;
                        }

                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        {
                            if (!m_bHasTouch)
                            {
                                OnInputStart();
                            }
                            OnInputEnd();
                            break;
                        }
                }
            }
        }
        else
        {
            // stop zoom
            if (m_bIsUsingZoom)
            {
                OnCancelZoom();
            }
        }
    }

    public float GetCurrentTouchTraveledDistance()
    {
        return Vector3.Distance(m_inputCurrentPosition, m_inputInitialPosition);
    }

    public void GetPinchDistance()
    {
        float fDistance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
        // Example: a baseline of 200 and a spacing of 230 give a force of 30 and OnZoom(2). A 0.8
        // change is ignored and the baseline kept, so slow movement adds up until it passes the
        // dead zone.
        float fForce = fDistance - m_fLastPinchDistance;

        if (Mathf.Abs(fForce) > m_fTouchesDistanceDeadZone)
        {
            m_fLastPinchDistance = fDistance;
			OnZoom(fForce / 15f);
        }
    }


    
    #region input events
    public override void OnInputStart()
    {
        m_iPressFrameStart = Time.frameCount;
        m_bHasTouch = true;
        m_inputInitialPosition = m_pCurrentTouch.position;
        m_inputLastFramePosition = m_inputInitialPosition;
        m_fInputInitialTime = Time.realtimeSinceStartup;

        base.OnInputStart();
    }

    public override void OnInputContinue()
    {
        m_inputCurrentPosition = m_pCurrentTouch.position;

        // An ongoing drag keeps firing, and presses inside the quick-tap window send nothing.
        if (IsDragging() || (!IsDragging() && m_bIsDragging))
        {
            OnDrag();
            m_inputLastFramePosition = m_inputCurrentPosition;
        }
        else if (IsQuickTap())
        {
        }
        else
        {
            m_inputLastFramePosition = m_inputCurrentPosition;
            base.OnInputContinue();
        }
    }

    public override void OnQuickTap()
    {
        base.OnQuickTap();
    }

    public override void OnDoubleTap()
    {
        base.OnDoubleTap();
    }

    public override void OnInputEnd()
    {
        m_iPressFrameEnd = Time.frameCount;
        m_inputFinalPosition = m_pCurrentTouch.position;

        if (IsQuickTap() && !m_bIsDragging)
        {
            m_iQuickTapCount++;
            OnQuickTap();
        }

        m_fPressTime = 0;
        base.OnInputEnd();
        // Cleared after dispatch, so the next frame with a single touch starts a new press.
        m_bHasTouch = false;
    }

    #endregion input events

    public override Vector3 GetInputUpdatedPosition()
    {
        // Reports the first touch, not necessarily the tracked finger, and zero when no finger is
        // down.
        if (Input.touchCount > 0)
        {
            return Input.GetTouch(0).position;
        }

        return Vector3.zero;
    }
}  
