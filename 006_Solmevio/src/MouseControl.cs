/*
 * Drives the controller from the mouse. Each frame, ManageInputs turns the left button's press,
 * hold and release into start, continue and end events, and the scroll wheel into zoom start, zoom
 * and cancel. Positions come from Input.mousePosition, and press time accumulates while the button
 * is held. On release, a quick press that is not a drag is dispatched as a tap before the base end
 * event.
 */
using UnityEngine;

public class MouseControl : BaseController 
{
	public override void Initialize(IControllerInputReceiver pInputReceiver, BaseCamera pCamera)
	{
		base.Initialize(pInputReceiver, pCamera);
	}
	
	public override void ManageInputs()
    {
        base.ManageInputs();

        // GetKey is also true on the press frame, so GetKeyDown inside it separates start from
        // continue. Position and press time are updated before either event is dispatched.
        if (Input.GetKey(KeyCode.Mouse0))
        {
            m_inputLastFramePosition = m_inputCurrentPosition;
            m_fPressTime += Time.deltaTime;
            m_inputCurrentPosition = Input.mousePosition;

            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                OnInputStart();
            }
            else
            {
                OnInputContinue();
            }
        }
        else if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            OnInputEnd();
        }

        // zoom on mouse
        if (Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            if (!m_bIsUsingZoom)
            {
                OnStartZoom();
            }

            m_bIsUsingZoom = true;

            // The wheel axis is multiplied by 10; for example, 0.1 becomes 1.
            OnZoom(Input.GetAxis("Mouse ScrollWheel") * 10);
        }
        else
        {
            // Zoom ends on the first frame without wheel movement.
            if (m_bIsUsingZoom)
            {
                OnCancelZoom();
            }
        }
	}

	#region input events
    public override void OnInputStart()
    {
        m_iPressFrameStart = Time.frameCount;
        m_inputInitialPosition = Input.mousePosition;
        m_inputLastFramePosition = m_inputInitialPosition;

        base.OnInputStart();
    }

    public override void OnInputContinue()
    {
        m_inputCurrentPosition = Input.mousePosition;

        // Equivalent to IsDragging() || m_bIsDragging, so once a drag begins it keeps firing even
        // if the pointer comes back within the threshold. Presses still inside the quick-tap
        // window send nothing.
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

    public override void OnDrag()
    {
        base.OnDrag();
    }

    public override void OnQuickTap()
    {
        // A release beyond the drag distance only clears the drag flag and does not dispatch the
        // tap.
        if (IsDragging())
        {
            m_bIsDragging = false;
        }
        else
        {
            base.OnQuickTap();
        }
    }

    public override void OnInputEnd()
    {
        m_iPressFrameEnd = Time.frameCount;
        m_inputFinalPosition = Input.mousePosition;

        if (IsQuickTap() && !m_bIsDragging)
        {
            m_iQuickTapCount++;
            OnQuickTap();
        }

        m_fPressTime = 0;
        base.OnInputEnd();
    }
	#endregion input events

	#region accessors

	public override Vector3 GetInputUpdatedPosition()
	{
		return Input.mousePosition;
	}

	#endregion accessors

}
