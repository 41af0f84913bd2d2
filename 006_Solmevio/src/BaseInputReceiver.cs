/*
 * Pans this object over terrain from controller input. A press raycasts the "Terrain" layer once
 * per frame to set a drag anchor. Translate turns drag deltas into a target position, and
 * MoveToTarget eases toward that target each time it is called. On release, CalcSnap uses the last
 * step as a velocity and starts a gliding animation, unless a zoom happened. Zooming in shrinks
 * the allowed area.
 */
using UnityEngine;

public class BaseInputReceiver : MonoBehaviour, IControllerInputReceiver
{
	public BaseCamera m_camera;

	[SerializeField]
	protected float m_smoothOnDrag = 15f;

	protected float m_fSensibility = 1f;

	protected float m_fTestZoomFactor = 3f;

	protected float m_fOverscrollAllowance = 1.5f;

	protected Transform m_tTransform;

	protected BaseController m_pInputController;

	protected RaycastHit? m_pRaycastHit;

	protected Vector3 m_vLatestHit;

	protected Vector3 m_vStartDrag;

	protected Vector3 m_vTargetPosition;

	protected Vector3? m_vPrevPosition;

	protected bool m_bIsLocked;

	protected bool m_bDidTranslate;

	protected bool m_bIsSnapping;

	protected bool m_bDidZoom;

	protected virtual void LateUpdate()
	{
		// Clearing the cache here means GetRaycastHit queries the controller at most once per
		// frame and never reuses an older frame's hit.
		m_pRaycastHit = null;
	}

	public virtual void OnInputStart()
	{
		m_bDidTranslate = false;
		// Presses that land on UI leave m_vStartDrag and m_vLatestHit unchanged.
		if (DidHitUI())
		{
			return;
		}
		if (IsSnapping())
		{
			CancelSnap();
			m_vTargetPosition = GetTransform().position;
		}
		RaycastHit raycastHit = GetRaycastHit();
		m_vStartDrag = raycastHit.point;
		m_vLatestHit = m_vStartDrag;
		DoInputStart();
	}

	public virtual void OnInputContinue()
	{
	}

	public virtual void OnQuickTap()
	{
	}

	public virtual void OnDoubleTap()
	{
	}

	public virtual void OnInputEnd()
	{
		// m_bDidZoom is cleared only by OnCancelZoom, so after any zoom no snap follows a drag
		// until a cancel arrives.
		if (DidTranslate() && !m_bDidZoom)
		{
			CalcSnap();
		}
	}

	public virtual void OnStartZoom()
	{
		m_bDidZoom = true;
	}

	public virtual void OnZoom(float fDist)
	{
		if (!IsLocked() && GetBaseCamera() != null)
		{
			GetBaseCamera().ZoomCamera(fDist);
		}
		m_bDidZoom = true;
	}

	public virtual void OnCancelZoom()
	{
		if (GetBaseCamera() != null)
		{
			GetBaseCamera().OnCancelZoom();
		}
		m_bDidZoom = false;
	}

	public virtual void OnDrag()
	{
	}

	public virtual void SetCurrentController(BaseController pController)
	{
		m_pInputController = pController;
		m_pInputController.SetQuickTapTimeLimit(0f);
	}

	public BaseCamera GetBaseCamera()
	{
		if (m_camera == null)
		{
			m_camera = GameWorld.GetInstance().GetMainCamera();
		}
		return m_camera;
	}

	protected RaycastHit GetRaycastHit()
	{
		if (!m_pRaycastHit.HasValue)
		{
			// If a null hit is stored here, reading Value throws InvalidOperationException.
			m_pRaycastHit = m_pInputController.GetInputHit(1 << LayerMask.NameToLayer("Terrain"));
		}
		return m_pRaycastHit.Value;
	}

	protected virtual bool DidHitUI()
	{
		if (UIManager.Exists() && UIManager.instance.DidAnyPointerHitUI())
		{
			return true;
		}
		return false;
	}

	protected Transform GetTransform()
	{
		if (m_tTransform == null)
		{
			m_tTransform = base.transform;
		}
		return m_tTransform;
	}

	protected virtual void DoInputStart()
	{
	}

	public bool DidTranslate()
	{
		return m_bDidTranslate;
	}

	public void MoveToTarget()
	{
		// Recorded before moving so that CalcSnap can read the last per-frame step as a velocity.
		m_vPrevPosition = GetTransform().position;
		float fSmooth = m_smoothOnDrag;
		if (m_bDidTranslate)
		{
			// For example, 15 becomes 22.5, so at deltaTime 0.016 each call covers 36% of the
			// remaining distance.
			fSmooth *= 1.5f;
		}
		GetTransform().position = Vector3.Lerp(GetTransform().position, m_vTargetPosition, Time.deltaTime * fSmooth);
	}

	public void SetLockMovement(bool bLock)
	{
		m_bIsLocked = bLock;
	}

	public bool IsLocked()
	{
		return m_bIsLocked;
	}

	public bool IsSnapping()
	{
		return m_bIsSnapping;
	}

	protected void CalcSnap()
	{
		float fMinDuration = 1f;
		float fDecay = 0.2f;
		// Server values replace the defaults, and a decay of zero turns snapping off before any
		// division by it.
		if (WebServiceHandler.GetInstance().m_ServerDefs != null)
		{
			float[] cameraSnapValues = WebServiceHandler.GetInstance().m_ServerDefs.GetCameraSnapValues();
			fMinDuration = cameraSnapValues[0];
			fDecay = cameraSnapValues[1];
			if (Mathf.Approximately(fDecay, 0f))
			{
				return;
			}
		}
		Bound currentBound = GetCurrentBound();
		// Value throws if MoveToTarget has never run.
		Vector3 vStep = GetTransform().localPosition - m_vPrevPosition.Value;
		Vector3 localPosition = GetTransform().localPosition;
		float fDuration = -1f;
		float fLimit = currentBound.maxX;
		float fLogStopStep = Mathf.Log10(0.2f);
		for (int i = 0; i < 3; i++)
		{
			// Only X and Z glide; the Y value from localPosition is kept.
			if (i == 1)
			{
				continue;
			}
			float fTarget = m_vTargetPosition[i];
			float fVelocity = vStep[i];
			float fDestination = 0f;
			float fAxisDuration;
			if (Mathf.Approximately(fVelocity, 0f))
			{
				fAxisDuration = fMinDuration;
				fDestination = fTarget;
			}
			else
			{
				// The step shrinks by the factor (1 - decay) each fixed step, so the total travel
				// is velocity/decay. For example, velocity 2 with decay 0.2 lands 10 units past
				// the target.
				fDestination = fTarget + fVelocity / fDecay;
				float fStep = Mathf.Abs(fVelocity);
				// This solves step*(1-decay)^n = 0.2 for n steps. For step 2 and decay 0.2, n =
				// -1/log10(0.8) ≈ 10.3, which is about 0.21 s at fixedDeltaTime 0.02 and is then
				// raised to the 1 s minimum.
				fAxisDuration = Time.fixedDeltaTime * (fLogStopStep - Mathf.Log10(fStep)) / Mathf.Log10((fStep - fStep * fDecay) / fStep);
				fAxisDuration = Mathf.Max(fAxisDuration, fMinDuration);
			}
			// The slowest axis sets the length of the single animation; the -1 start lets any axis
			// win.
			fDuration = Mathf.Max(fDuration, fAxisDuration);
			// Both axes clamp to ±maxX, which equals the Z extent because GetCurrentBound makes
			// the area square.
			localPosition[i] = Mathf.Clamp(fDestination, 0f - fLimit, fLimit);
		}
		m_vTargetPosition = localPosition;
		m_bIsSnapping = true;
		AnimatePosition.Do(base.gameObject, EZAnimation.ANIM_MODE.To, localPosition, new EZAnimation.Interpolator(EZAnimation.expOut), fDuration, 0f, null, new EZAnimation.CompletionDelegate(delegate(EZAnimation anim)
		{
			// Only a completed glide clears the flag here; CancelSnap clears it on interruption.
			m_bIsSnapping = false;
		}));
	}

	protected void CancelSnap()
	{
		if (IsSnapping())
		{
			m_bIsSnapping = false;
			EZAnimator.instance.Cancel(base.gameObject);
			m_vTargetPosition = GetTransform().position;
		}
	}

	protected void CheckBoundaries()
	{
		Bound currentBound = GetCurrentBound();
		if (m_vTargetPosition.x > currentBound.maxX)
		{
			m_vTargetPosition.x = currentBound.maxX;
		}
		else if (m_vTargetPosition.x < currentBound.minX)
		{
			m_vTargetPosition.x = currentBound.minX;
		}
		if (m_vTargetPosition.z > currentBound.maxZ)
		{
			m_vTargetPosition.z = currentBound.maxZ;
		}
		else if (m_vTargetPosition.z < currentBound.minZ)
		{
			m_vTargetPosition.z = currentBound.minZ;
		}
		// This writes the transform directly and skips the easing in MoveToTarget.
		GetTransform().position = m_vTargetPosition;
	}

	protected Bound GetCurrentBound()
	{
		float fZoom = GetBaseCamera().GetZoomPercentual();
		Bound bound = new Bound();
		// For example, at zoom 50 the value is 0.5*(130/3) ≈ 21.7, so the extent is about 108.3.
		fZoom = fZoom / 100f * (bound.bounds / m_fTestZoomFactor);
		float fExtent = bound.bounds - fZoom;
		bound.maxX = fExtent;
		bound.minX = 0f - fExtent;
		bound.maxZ = fExtent;
		bound.minZ = 0f - fExtent;
		return bound;
	}

	protected Vector3 CalculateDelta(Vector3 vClickPos)
	{
		Vector3 result = vClickPos - m_vLatestHit;
		Bound currentBound = GetCurrentBound();
		Vector3 vNewTarget = m_vTargetPosition + result;
		float fFactorX = 1f;
		// Damping applies only when the new target lies past a limit and the delta has the sign
		// that is checked; otherwise the factor stays 1.
		if (vNewTarget.x > currentBound.maxX && result.x < 0f)
		{
			fFactorX = CalculateScrollFactor(vNewTarget.x, currentBound.maxX);
		}
		else if (vNewTarget.x < currentBound.minX && result.x > 0f)
		{
			fFactorX = CalculateScrollFactor(0f - vNewTarget.x, 0f - currentBound.minX);
		}
		result.x *= fFactorX;
		float fFactorZ = 1f;
		if (vNewTarget.z > currentBound.maxZ && result.z < 0f)
		{
			fFactorZ = CalculateScrollFactor(vNewTarget.z, currentBound.maxZ);
		}
		else if (vNewTarget.z < currentBound.minZ && result.z > 0f)
		{
			fFactorZ = CalculateScrollFactor(0f - vNewTarget.z, 0f - currentBound.minZ);
		}
		result.z *= fFactorZ;
		return result;
	}

	protected float CalculateScrollFactor(float fValue, float fMax)
	{
		// With max 100 and allowance 1.5, a value of 120 gives 80/150 ≈ 0.53. Even at the limit
		// the factor is 0.67, and it reaches 0 at twice the limit.
		return Mathf.Clamp01((fMax - (fValue - fMax)) / (fMax * m_fOverscrollAllowance));
	}

	protected void Translate(Vector3 pDelta)
	{
		pDelta *= m_fSensibility;
		// The target moves against the delta, while the Y value is kept from the transform.
		m_vTargetPosition = GetTransform().position - pDelta;
		m_vTargetPosition.y = GetTransform().position.y;
		// Shifting the anchor by the same amount makes the next delta relative to the new
		// position.
		m_vLatestHit += -pDelta;
		m_bDidTranslate = true;
	}
}
