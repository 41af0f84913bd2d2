/*
 * Fans device input out to a list of receivers. Subclasses override ManageInputs, which Update
 * calls each frame unless the controller is locked or has no receivers. That override reads the
 * device, fills the stored positions and press timing, and calls the On* methods. Each On* method
 * forwards the event to every receiver, and most pointer events are withheld during zoom. The base
 * also classifies a press as a quick tap or a drag from those fields, and raycasts from the
 * pointer through the camera.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseController : BaseMonoBehaviour
{
    /// <summary>
    /// Created lazily by AddInputReceiver. The event methods index it directly, so they assume
    /// Initialize has already run.
    /// </summary>
    protected List<IControllerInputReceiver> m_pInputReceiver;
    public BaseCamera m_pCamera;
    protected Vector3 m_inputInitialPosition;
    protected float m_fInputInitialTime;
    protected Vector3 m_inputFinalPosition;
    protected float m_fInputFinalTime;
    protected Vector3 m_inputCurrentPosition;
    protected Vector3 m_inputLastFramePosition;
    protected float m_fPressTime;
    protected float m_fQuickTapTimeLimit;
    protected int m_iPressFrameStart;
    protected int m_iPressFrameEnd;
    protected int m_iQuickTapCount;
    protected bool m_bIsQuickTap;
    protected bool m_bIsDoubleTap;
    protected bool m_bIsUsingZoom;
    protected bool m_bIsDragging;
    private bool m_bLockDrag;
    private bool m_bLock;

    /// <summary>
    /// Distance the pointer must move from its start position, in the units of the stored input
    /// positions, before IsDragging returns true.
    /// </summary>
    [HideInInspector]
    public float m_minDragDistance = 10f;

    public virtual void Initialize(IControllerInputReceiver pInputReceiver, BaseCamera pCamera)
    {
        AddInputReceiver(pInputReceiver);
        m_pCamera = pCamera;

        // Sets a default quick-tap window of 0.2 seconds. A later Initialize call resets any value
        // set through SetQuickTapTimeLimit.
        m_fQuickTapTimeLimit = 0.2f;
        m_fPressTime = 0;
        m_iQuickTapCount = 0;
        if (pInputReceiver != null)
        {
            pInputReceiver.SetCurrentController(this);
        }
    }

    void Update()
    {
        if (m_pInputReceiver == null || m_pInputReceiver.Count < 1 || m_bLock)
        {
            return;
        }

        ManageInputs();

        // Cleared after the subclass has dispatched this frame's events, so the double-tap flag is
        // only seen within the frame it was raised.
        m_bIsDoubleTap = false;
    }

    public void Lock()
    {
        m_bLock = true;
    }

    public void Unlock()
    {
        m_bLock = false;
    }

    virtual public void ManageInputs() { }

    #region input events

    public void OnStartZoom()
    {
        for (int i = 0; i < m_pInputReceiver.Count; ++i)
        {
            m_pInputReceiver[i].OnStartZoom();
        }
    }

    /// <summary>
    /// The parameterless overload does nothing; receivers are reached only through OnZoom(float).
    /// </summary>
    public void OnZoom()
    {
    }

    public void OnZoom(float fDistance)
    {
        for (int i = 0; i < m_pInputReceiver.Count; ++i)
        {
            m_pInputReceiver[i].OnZoom(fDistance);
        }
    }

    public void OnCancelZoom()
    {
        m_bIsUsingZoom = false;
        for (int i = 0; i < m_pInputReceiver.Count; ++i)
        {
            m_pInputReceiver[i].OnCancelZoom();
        }
    }

    /// <summary>
    /// While zooming, start, continue, drag, tap and double-tap events are withheld from receivers.
    /// </summary>
    public virtual void OnInputStart()
    {
        if (!IsUsingZoom())
        {
            for (int i = 0; i < m_pInputReceiver.Count; ++i)
            {
                m_pInputReceiver[i].OnInputStart();
            }
        }
    }

    public virtual void OnInputContinue()
    {
        if (!IsUsingZoom())
        {
            for (int i = 0; i < m_pInputReceiver.Count; ++i)
            {
                m_pInputReceiver[i].OnInputContinue();
            }
        }
    }

    public virtual void OnDrag()
    {
        // The drag flag is set even during zoom, so OnInputEnd still resets it.
        m_bIsDragging = true;

        if (!IsUsingZoom())
        {
            for (int i = 0; i < m_pInputReceiver.Count; ++i)
            {
                m_pInputReceiver[i].OnDrag();
            }
        }
    }

    public virtual void OnQuickTap()
    {
        if (!IsUsingZoom())
        {
            // The tap counter returns to zero whenever a tap is dispatched, so a subclass that
            // increments it just before calling here sees it go 0, then 1, then 0.
            m_iQuickTapCount = 0;
            for (int i = 0; i < m_pInputReceiver.Count; ++i)
            {
                m_pInputReceiver[i].OnQuickTap();
            }
        }
    }

    public virtual void OnDoubleTap()
    {
        if (!IsUsingZoom())
        {
            m_iQuickTapCount = 0;
            m_bIsDoubleTap = true;
            for (int i = 0; i < m_pInputReceiver.Count; ++i)
            {
                m_pInputReceiver[i].OnDoubleTap();
            }
        }

    }

    public virtual void OnInputEnd()
    {
        // Receivers are skipped only when a double tap and zoom coincide. Null entries, including
        // destroyed Unity objects seen through the interface, are passed over.
        if (!m_bIsDoubleTap || !IsUsingZoom())
        {
            for (int i = 0; i < m_pInputReceiver.Count; ++i)
            {
                if (m_pInputReceiver[i] == null || m_pInputReceiver[i].Equals(null))
                {
                    continue;
                }
                m_pInputReceiver[i].OnInputEnd();
            }
        }

        m_bIsDragging = false;
    }

    #endregion input events

    // acessors
    public Vector3 GetInputInitialPosition()
    {
        return m_inputInitialPosition;
    }

    public Vector3 GetInputFinalPosition()
    {
        return m_inputFinalPosition;
    }

    public Vector3 GetInputCurrentPosition()
    {
        return m_inputCurrentPosition;
    }

    public bool IsQuickTap()
    {
        // A press is quick if it lasted less than the time limit or one to three frames; for
        // example, 0.5 s over 2 frames still counts. While a press is still held, m_iPressFrameEnd
        // belongs to the previous press, so the frame count is not positive and only the time test
        // can pass. The result is cached for WasQuickTap.
        if (m_fPressTime < m_fQuickTapTimeLimit || (GetPressFrameCount() > 0 && GetPressFrameCount() <= 3))
        {
            return m_bIsQuickTap = true;
        }
        return m_bIsQuickTap = false;
    }

    public bool WasQuickTap()
    {
        return m_bIsQuickTap;
    }

    public bool IsDragging()
    {
        // Example: moving from (0,0) to (6,8) gives a distance of exactly 10, which does not
        // exceed the default threshold, so it is not a drag.
        float distance = Vector3.Distance(m_inputInitialPosition, m_inputCurrentPosition);

        if (distance > m_minDragDistance)
        {
            return true;
        }
        return false;
    }

    public RaycastHit GetInputHit()
    {
        RaycastHit hit;
        Ray ray = m_pCamera.GetCamera().ScreenPointToRay(m_inputCurrentPosition);
        // Casts up to 1000 units from the stored current position. When nothing is hit, the
        // default RaycastHit is returned, with a null collider.
        Physics.Raycast(ray, out hit, 1000);

        return hit;
    }

    public RaycastHit GetInputHit(int pLayer)
    {
        RaycastHit hit;
        Ray ray = m_pCamera.GetCamera().ScreenPointToRay(m_inputCurrentPosition);
        // pLayer is passed as a layer mask, so it is a bit field rather than a layer index.
        Physics.Raycast(ray, out hit, 1000, pLayer);

        return hit;
    }

    public RaycastHit GetInputHitUpdated()
    {
        RaycastHit hit;
        // Uses the subclass's live position instead of the stored one, with a 600-unit range.
        Ray ray = m_pCamera.GetCamera().ScreenPointToRay(GetInputUpdatedPosition());
        Physics.Raycast(ray, out hit, 600);

        return hit;
    }

    public RaycastHit GetInputHitUpdated(int pLayer)
    {
        RaycastHit hit;
        Ray ray = m_pCamera.GetCamera().ScreenPointToRay(GetInputUpdatedPosition());
        Physics.Raycast(ray, out hit, 600, pLayer);

        return hit;
    }

    public virtual Vector3 GetInputUpdatedPosition() { return Vector3.zero; }

    public bool IsUsingZoom()
    {
        return m_bIsUsingZoom;
    }

    // mutators
    public void SetQuickTapTimeLimit(float limit)
    {
        m_fQuickTapTimeLimit = limit;
    }

    // helpers
    public void AddInputReceiver(IControllerInputReceiver newReceiver)
    {
        if (m_pInputReceiver == null)
        {
            m_pInputReceiver = new List<IControllerInputReceiver>();
        }

        if (newReceiver != null && !m_pInputReceiver.Contains(newReceiver))
        {
            m_pInputReceiver.Add(newReceiver);
        }
    }

    public void RemoveInputReceiver(IControllerInputReceiver theReceive)
    {
        if (m_pInputReceiver != null)
        {
            if (m_pInputReceiver.Contains(theReceive))
            {
                m_pInputReceiver.Remove(theReceive);
            }
        }
    }

    protected int GetPressFrameCount()
    {
        return m_iPressFrameEnd - m_iPressFrameStart;
    }

    protected void _Debug(string sMessage)
    {
    }
}
