/*
 * Keeps a camera rig trailing a target transform. Zoom is held as a mostly negative number in
 * m_fZoomXTimes, and that number sets both the camera's height and how far it pulls back.
 * Initialize captures the starting offset and the flat direction from the target to the camera.
 * Each frame, OnUpdate runs from Update or from LateUpdate, depending on m_bUseUpdate; it first
 * eases an out-of-range zoom toward its limit, then FollowTarget places the rig and LookAtTarget
 * aims it. ZoomCamera and OnCancelZoom bracket a zoom gesture, and easing is held off while
 * m_bIsUsingZoom is true.
 */
using UnityEngine;

public class BaseCamera : BaseMonoBehaviour, IFloatValue
{
    public bool m_bFollowTarget;
    public bool m_bLockCameraPosition;
    public bool m_bLookAtTarget;
    public bool m_movingToPoint;
    private bool m_WasFollowing;
    private Vector3 m_moveToDestiny;
    public OnReachDelegate onReachCallback;

    /// <summary>
    /// Initialize and MoveCamera both read this position, so it must be set even when following is
    /// off.
    /// </summary>
    public Transform m_TargetToFollow;
    protected Vector3 m_v3CameraOffset;
    protected Vector3 m_v3CameraOffsetTarget;
    protected Vector3 m_pCameraZoom;

    public bool m_bIsUsingZoom;
    public float m_fZoomXTimes;
    public float m_fZoomSensibility;
    protected float m_fZoomDeadZone;
    public float m_fMaxZoomIn;
    public float m_fMaxZoomOut;
    public float m_fCameraAngleFactor = 1.5f;
    public float m_fDebugZoomSpeed = 0.8f;
    private Camera m_camera;
    public bool m_UseSmooth;
    public float m_smoothFactor;
    
    public bool m_initializeOnStart;

    public float m_fMinCameraHeight;
    public float m_fMaxCameraHeight;
    Vector3 m_pZoomStartPositionOnMap;


    /// <summary>
    /// Limit the zoom eases toward after a gesture overshoots: -220 on the near side,
    /// -m_fMaxZoomOut on the far side.
    /// </summary>
    public float m_zoomTarget;

    private bool m_bAdjustZoomLimit;

    private bool m_bUseUpdate;

    Vector3 m_pTargetDirection;

    public override void Start()
    {
        // Caches the child camera's transform in m_transform before Initialize reads any
        // positions.
        m_transform = GetCamera().transform;
        
        if (m_initializeOnStart)
        {
            // When m_initializeOnStart is set, m_TargetToFollow must already be assigned, since
            // its gameObject is read here.
            Initialize(m_bFollowTarget, m_TargetToFollow.gameObject);
        }
        ZoomCamera(0);
    }

    public virtual void Initialize(bool bFollow, GameObject pFollowerTarget)
    {
        m_bFollowTarget = bFollow;
        if (bFollow)
        {
            m_TargetToFollow = pFollowerTarget.transform;
        }
        // This runs even when bFollow is false, so m_TargetToFollow must already be set in that
        // case; the offset is the camera position minus the target position.
        m_v3CameraOffset = GetTransform().position - m_TargetToFollow.position;
        m_v3CameraOffsetTarget = m_v3CameraOffset;
        // set a fixed angle to look at target all the time
        Vector3 positionTemp = GetTransform().position;
        // Flattening to the target's height makes the direction horizontal. A camera straight
        // above the target gives a zero vector, and then the zoom pull-back in FollowTarget adds
        // nothing.
        positionTemp.y = m_TargetToFollow.position.y;
        m_pTargetDirection = (positionTemp - m_TargetToFollow.position).normalized;

        // These overwrite any Inspector values each time Initialize runs.
        m_fZoomDeadZone = 5.0f;
        m_fZoomSensibility = 15.0f;
    }

    protected virtual void LateUpdate()
    {
        // m_bUseUpdate picks the single loop that drives OnUpdate, so the camera is stepped once
        // per frame, never twice.
        if (m_bUseUpdate)
        {
            OnUpdate();
        }
    }

    protected virtual void Update()
    {
        if (!m_bUseUpdate)
        {
            OnUpdate();
        }
        
    }

    protected virtual void OnUpdate()
    {
        if (!m_TargetToFollow)
        {
            return;
        }

        if (m_bAdjustZoomLimit)
        {
            // Easing example: at 60 fps the lerp factor is about 0.067, so a zoom at -200 heading
            // for -220 moves about 1.3 units that frame.
            float smoothvalue = 4.0f;
            float zoomDiff = Mathf.Abs(m_zoomTarget - m_fZoomXTimes);

            //Make sure it's not overpassing the limits
            if (m_fZoomXTimes < -(m_fMaxZoomOut + 100))
            {
                m_fZoomXTimes = -(m_fMaxZoomOut + 100);
            }

            // The hard bounds are wider than the easing range: 100 past the far limit and 30 short
            // of m_fMaxZoomIn. A gesture may overshoot before easing pulls it back.
            if (m_fZoomXTimes > (m_fMaxZoomIn - 30))
            {
                m_fZoomXTimes = (m_fMaxZoomIn - 30);
            }

            // Easing waits until OnCancelZoom clears m_bIsUsingZoom, so it never fights a zoom in
            // progress.
            if (!m_bIsUsingZoom)
            {
                m_fZoomXTimes = Mathf.Lerp(m_fZoomXTimes, m_zoomTarget, Time.deltaTime * smoothvalue);
            }

            // Lerp only approaches its target and never quite reaches it, so this band check is
            // what ends the easing.
            if (m_fZoomXTimes <= -220 && m_fZoomXTimes >= -m_fMaxZoomOut)
            {
                m_bAdjustZoomLimit = false;
            }
        }

        // Follow runs before look-at, so the camera aims from its new position in the same frame.
        if (m_bFollowTarget)
        {
            FollowTarget();
        }
        if (m_bLookAtTarget)
        {
            LookAtTarget();
        }
    }

    public void OnStartZoom(Vector3 pStartPosition)
    {
    }

    public void ZoomCamera(float fZoom)
    {
        // Inputs smaller than 0.1 in size are ignored, so a call with zero does nothing.
        if (Mathf.Abs(fZoom) < .1f)
        {
            return;
        }

        m_bIsUsingZoom = true;
        m_bAdjustZoomLimit = true;
        // Example: with sensibility 15, an input of 0.5 from -210 gives -202.5. That is above
        // -220, so the target becomes -220 and easing stays on.
        m_fZoomXTimes += fZoom * m_fZoomSensibility;

        m_zoomTarget = m_fZoomXTimes;

        if (m_fZoomXTimes > -220)
        {
            m_zoomTarget = -220;
        }
        else if ( m_fZoomXTimes < -m_fMaxZoomOut)
        {
            m_zoomTarget = -m_fMaxZoomOut;
        }
        else
        {
            // Inside the allowed band no easing is needed.
            m_bAdjustZoomLimit = false;
        }

        RecalculateZoom();
    }
    
    public void OnCancelZoom()
    {
        m_bIsUsingZoom = false;
    }

    public float GetZoomDistance()
    {
        // Absolute distance from the near limit: with m_fMaxZoomIn at 100 and zoom at -220, this
        // is 120.
        return Mathf.Abs((-m_fMaxZoomIn) - (m_fZoomXTimes));
    }

    public float GetZoomPercentual()
    {
        // Percent of the way from -m_fMaxZoomIn to -m_fMaxZoomOut. For example, limits of 100 and
        // 500 with zoom at -220 give 320/600, about 53.3. A zoom outside the limits gives a result
        // below 0 or above 100.
        float rangeSize = m_fMaxZoomIn + m_fMaxZoomOut;

        float currentOffset = (-m_fZoomXTimes) - (-m_fMaxZoomIn);

        float percentual = (100 * currentOffset) / rangeSize;
        return percentual;
    }
    
    public float GetNormalizedZoomPercentual()
    {
        return GetZoomPercentual() / 100f;
    }
 
    public void RecalculateZoom()
    {
    }

    #region idollthings

    public void SetObjectToFollow(bool bfollow, Transform tTarget)
    {
        m_bFollowTarget = bfollow;
        m_TargetToFollow = tTarget;
    }

    public void FollowTarget()
    {
        if (!m_TargetToFollow)
        {
            return;
        }

        // The offset from SetOffSet is copied in on every step, so offset changes apply at once,
        // with no blending.
        m_v3CameraOffset = m_v3CameraOffsetTarget;
        Vector3 positionDiff = m_TargetToFollow.position + m_v3CameraOffset + m_pCameraZoom;
        // Height is absolute, not relative to the target: the max height is scaled by the zoom
        // percent, e.g. 40 × 0.533 ≈ 21.3.
        float newHeight = m_fMaxCameraHeight * GetNormalizedZoomPercentual();

        // Below the minimum height, the camera stays at the minimum height.
        if (newHeight < m_fMinCameraHeight)
        {
            newHeight = m_fMinCameraHeight;
        }
        positionDiff.y = newHeight;
        // The pull-back along the flat target-to-camera direction grows with zoom: 53.3 × 1.5 ≈ 80
        // units.
        positionDiff +=  (m_pTargetDirection * GetZoomPercentual() * m_fCameraAngleFactor);
        
        if (m_UseSmooth)
        {
            // Each frame this closes a fraction of the remaining gap equal to m_smoothFactor ×
            // deltaTime; Vector3.Lerp clamps that fraction, so a value of 1 or more snaps straight
            // to the target.
            GetTransform().position = Vector3.Lerp(GetTransform().position, positionDiff, GetMovementSpeed());
        }
        else
        {
            GetTransform().position = positionDiff;
        }
    }
 
    public void LookAtTarget()
    {
        // Reached from OnUpdate only after its target check, so on that path m_TargetToFollow is
        // set.
        GetTransform().LookAt(m_TargetToFollow.position);
        RecalculateZoom();
    }

    #endregion
    #region ReachDelegate

    public delegate void OnReachDelegate();

    public void SetOnReachDelegate(BaseCamera.OnReachDelegate callback)
    {
        // Adding rather than assigning lets several listeners wait for the same arrival.
        onReachCallback += callback;
    }

    public void RemoveOnReachDelegate(BaseCamera.OnReachDelegate callback)
    {
        onReachCallback -= callback;
    }

    public void OnReachCallback()
    {
        if (onReachCallback != null)
        {
            onReachCallback();
        }
        // Clearing after invoking makes each subscription fire at most once.
        onReachCallback = null;
    }

    public void OnReachedAtPoint()
    {
        m_movingToPoint = false;
        // Restores whatever follow state m_WasFollowing holds.
        m_bFollowTarget = m_WasFollowing;
        OnReachCallback();
    }

    #endregion

    public virtual void Shake(float fShakeIntensity = 0.1f) { }

    public void SetOffSet(Vector3 pNewOffset)
    {
        m_v3CameraOffsetTarget = pNewOffset;
    }

    public void MoveCamera(Vector3 pPosition)
    {
        // FollowTarget overwrites m_v3CameraOffset from m_v3CameraOffsetTarget on every step, so
        // this value only lasts while following is off.
        m_v3CameraOffset = pPosition - m_TargetToFollow.position;
    }
    public float GetMovementSpeed()
    {
        // Per-frame lerp fraction used by FollowTarget; scaling by deltaTime makes the catch-up
        // rate follow frame time.
        return m_smoothFactor * Time.deltaTime;
    }

    public Camera GetCamera()
    {
        // Looked up once and then cached; GetComponentInChildren also checks this object itself.
        if (!m_camera)
        {
            m_camera = GetComponentInChildren<Camera>();
        }
        return m_camera;
    }

  

    public void SetSeePosition(Vector3 vPosition)
    {
        // Moves the followed object itself, not the camera; the camera catches up on its next
        // follow step.
        m_TargetToFollow.position = vPosition;
    }

    /// <summary>
    /// IFloatValue access to the raw zoom value, which skips ZoomCamera's sensitivity and limit
    /// handling.
    /// </summary>
    public float Value
    {
        get
        {
            return m_fZoomXTimes;
        }
        set
        {
            m_fZoomXTimes = value;
            RecalculateZoom();
        }
    }
}
