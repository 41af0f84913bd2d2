/*
 * An edge-of-screen marker that projects a reference transform into GUI space and clamps it inside
 * a configured rectangle. When the target lies outside, the icon rotates to point toward it,
 * turning by at most 8 degrees per frame. Start caches the transform and the converted limits, and
 * LateUpdate repositions the icon each frame.
 */
using UnityEngine;

[ExecuteInEditMode]

public class ObjectIcon : UISimpleSprite
{
	private const float MAX_ANGLE_VARIATION = 8.0f;

	public Vector2		m_TopLeftLimit;
	public Vector2		m_BottomRightLimit;

	protected Transform m_tReference;
	protected Transform m_tTransform;

	protected Vector3 	m_vRealTopLeftLimit;
	protected Vector3 	m_vRealBottomRightLimit;

	/// <summary>
	/// Static, so every icon shares one depth, computed by the first icon that starts in play mode.
	/// </summary>
	protected static float?	m_fPosZ = null;

	protected override void Awake()
	{
		// The anchor is set before base.Awake so the base setup uses the bottom-centre anchor.
		anchor = SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER;

		base.Awake();
	}

	public override void Start()
	{
		if (Application.isPlaying && !m_fPosZ.HasValue)
		{
			m_fPosZ = UIPanelManager.instance.transform.position.z + DorvenexUtility.ESHOP_BUTTON_Z;
		}

		base.Start();

		m_tTransform = transform;

		UpdatePositionLimit();
	}

	protected void	LateUpdate()
	{
		UpdatePositionInGUI();
	}

	public void		SetReference(Transform tRef)
	{
		m_tReference = tRef;
	}

	public void		UpdatePositionLimit()
	{
		Vector3[]	vPos;

		// If the helper returns null, the previous limits stay in place.
		vPos = DorvenexUtility.CalculateLimitPosition(m_TopLeftLimit, m_BottomRightLimit);

		if (vPos != null)
		{
			m_vRealTopLeftLimit = vPos[0];
			m_vRealBottomRightLimit = vPos[1];
		}
	}

	protected void	UpdatePositionInGUI()
	{
		if (m_tReference == null)
		{
			return;
		}

		Vector3 vCenter;
		Vector3 vPosition;
		Vector3 vRotation;

		vPosition = Vector3.zero;
		vRotation = m_tTransform.localEulerAngles;

		vCenter = DorvenexUtility.GetSceneToGUIPos(m_tReference.position, null);

		vPosition.x = Mathf.Clamp(vCenter.x, m_vRealTopLeftLimit.x, m_vRealBottomRightLimit.x);
		// The y clamp uses the bottom-right as the minimum and the top-left as the maximum, so GUI
		// y grows upward.
		vPosition.y = Mathf.Clamp(vCenter.y, m_vRealBottomRightLimit.y, m_vRealTopLeftLimit.y);

		// This angle points from the clamped position to the true position. Inside the rectangle
		// both are equal, so it is atan2(0, 0) = 0.
		vRotation.z = Mathf.Atan2(vCenter.y - vPosition.y, vCenter.x - vPosition.x) * Mathf.Rad2Deg;

		if (vPosition.x != vCenter.x || vPosition.y != vCenter.y)
		{
			// The offset is added only when the icon was clamped. A target off the right edge
			// gives 0 + 90 = 90.
			vRotation.z += 90.0f;
		}

		float fActualRotation = m_tTransform.localEulerAngles.z;
		if (fActualRotation != vRotation.z)
		{
			float fWayForward	= UtilityScript.PositiveAngle(fActualRotation - vRotation.z);	// angle if turning right
			float fWayBack		= UtilityScript.PositiveAngle(vRotation.z - fActualRotation);	// angle if turning left

			fWayForward %= 360;
			fWayBack %= 360;

			// The turn is capped at 8 degrees per frame. Going from 0 to a target of 90, the
			// shorter way is back, so this frame the icon turns to 8.
			if ( Mathf.Min(fWayForward, fWayBack) >= MAX_ANGLE_VARIATION )
			{
				if (fWayForward < fWayBack)
					vRotation.z = fActualRotation - MAX_ANGLE_VARIATION;
				else
					vRotation.z = fActualRotation + MAX_ANGLE_VARIATION;
			}
		}


		vPosition.z = m_fPosZ.Value;

		m_tTransform.position		= vPosition;
		m_tTransform.localEulerAngles	=  vRotation;
	}
}
