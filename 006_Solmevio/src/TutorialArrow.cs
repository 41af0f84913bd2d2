/*
 * Places a rotated arrow sprite beside a tutorial target and keeps it there every frame.
 * TutorialArrowSetting bundles a target transform, a side and an offset.
 * SetTarget(TutorialArrowSetting) unpacks it, calling the two-argument SetTarget first because
 * that call resets both offsets and decides whether the target is a UI object. That decision then
 * picks which offset receives the setting's value. SetArrowPosition rotates the arrow and, for UI
 * targets, pushes it out by half the summed sizes. StartShowAnimation fades the arrow in and loops
 * a ping-pong move toward the chosen side.
 */
using UnityEngine;

public class TutorialArrowSetting
{
  public Transform m_tTarget;
  public TutorialArrow.ARROW_POSITION m_eArrowPosition;
  public Vector3 m_vOffset;

  /// <summary>
  /// A nullable Vector3 is used because an optional parameter needs a compile-time constant, which
  /// a Vector3 cannot be; null becomes Vector3.zero.
  /// </summary>
  public TutorialArrowSetting(Transform tTarget, TutorialArrow.ARROW_POSITION eArrowPosition = TutorialArrow.ARROW_POSITION.TOP, Vector3? vOffset = null)
  {
	m_tTarget = tTarget;
	m_eArrowPosition = eArrowPosition;
	if (vOffset != null)
	{
		m_vOffset = vOffset.Value;
	}
	else
	{
		m_vOffset = Vector3.zero;
	}
  }
}

public class TutorialArrow : BaseSceneIcon
{
	public enum ARROW_POSITION { TOP, RIGHT, BOTTOM, LEFT }

	[SerializeField] protected SpriteRoot m_imgArrow;
	protected Transform m_tArrow;
	protected Renderer m_pUITargetRenderer;
	/// <summary>
	/// Static, so every arrow shares one value. It is computed on the first call made while
	/// playing, as the panel manager's z plus 10, and is never reset.
	/// </summary>
	protected static float? m_fPosZ = null;
	protected float m_fTimerAnimation = 0f;


	protected Vector3 m_vPositionOffset = Vector3.zero;
	protected ARROW_POSITION m_eArrowPosition;

	protected static float ANIMATION_ARROW_MOVE_AMOUNT = 15f; /*Hard Coding this value ...  too small in some cases*/

	/// <summary>
	/// Runs after all Update calls, so a target that moved this frame is followed without a
	/// one-frame lag.
	/// </summary>
	protected void LateUpdate()
	{
		if (m_tTarget != null)
		{
			UpdatePositionInGUI();
		}
	}

	/// <summary>
	/// In edit mode this returns 0 without touching UIPanelManager.
	/// </summary>
	protected override float GetZ()
	{
		if (Application.isPlaying)
		{
			if (!m_fPosZ.HasValue)
				m_fPosZ = UIPanelManager.instance.transform.position.z + 10;

			return m_fPosZ.Value;
		}

		return 0;
	}

	/// <summary>
	/// Example: a UI target whose bounds center is (100, 40, 0) yields (100, 40, -50), and TOP with
	/// a position offset of (0, 60, 0) puts the arrow at (100, 100, -50) when the other offsets and
	/// local position are zero.
	/// </summary>
	protected override void UpdatePositionInGUI()
	{
		if (m_tTarget == null || m_imgArrow == null)
			return;

		Vector3 vPositionInGUI = GetTargetPosition();
		vPositionInGUI += m_vOffset + m_vPositionOffset;
		// The arrow's world position is set outright, so this object's local position, which
		// StartShowAnimation moves, is added back in by hand.
		vPositionInGUI += gameObject.transform.localPosition;
		GetTransformArrow().position = vPositionInGUI;
	}

	protected override Vector3 GetTargetPosition()
	{
		if(IsTargetUIObject())
		{
			Vector3 vPos = m_pUITargetRenderer.bounds.center;
			// Shifts depth by 50 units from the widget's bounds center, so the arrow does not
			// share the widget's z.
			vPos.z -= 50.0f;
			return vPos;
		}
		return base.GetTargetPosition ();
	}

	public void SetTarget(TutorialArrowSetting pSetting)
	{
		if (pSetting == null)
		{
			// A null setting clears the target; with a null transform the two-argument SetTarget
			// skips rotation and animation.
			SetTarget (null, ARROW_POSITION.BOTTOM);
		}
		else
		{
			// Must run before the offset is applied, since it zeroes both offsets and sets the
			// renderer that IsTargetUIObject checks.
			SetTarget (pSetting.m_tTarget, pSetting.m_eArrowPosition);
			if (IsTargetUIObject ())
			{
				SetOffset (pSetting.m_vOffset);
			}
			else
			{
				SetPreOffset (pSetting.m_vOffset);
			}
		}
	}

	/// <summary>
	/// Both offsets are cleared on every call. The UI renderer is only refreshed when tTarget is
	/// non-null.
	/// </summary>
	public void SetTarget(Transform tTarget, ARROW_POSITION eArrowPosition)
	{
		m_tTarget = tTarget;
		m_vOffset = Vector3.zero;
		m_vPositionOffset = Vector3.zero;

		if (tTarget != null)
		{
			// A target counts as a UI object when it carries an IContainerItem component; that
			// object's renderer bounds then drive size and placement.
			Component pIsUIObject = tTarget.GetComponent(typeof(IContainerItem));
			if (pIsUIObject != null)
			{
				m_pUITargetRenderer = pIsUIObject.gameObject.renderer;
			}
			else
			{
				m_pUITargetRenderer = null;
			}

			SetArrowPosition(eArrowPosition);
			StartShowAnimation();
		}
	}

	public void SetArrowPosition(ARROW_POSITION eArrowPosition)
	{
		m_eArrowPosition = eArrowPosition;
		Vector3 vLocalRotation = Vector3.zero;
		Vector3 vOffsetFromWidgetSize = Vector3.zero;

		if (IsTargetUIObject())
		{
			Bounds pBounds = m_pUITargetRenderer.bounds;
			Vector3 vWidgetSize = pBounds.size;
			Vector3 vArrowSize = m_imgArrow.GetSize();
			// Example: a 200x80 widget and a 40x40 arrow give (120, 60), so TOP lifts the arrow 60
			// units from the widget center, which clears the widget's top edge by the arrow's half
			// height.
			vOffsetFromWidgetSize = (vWidgetSize + vArrowSize) * 0.5f;
		}

		switch (eArrowPosition)
		{
			case ARROW_POSITION.TOP:
				vLocalRotation = new Vector3(0, 0, 90);
				m_vPositionOffset = new Vector3(0, vOffsetFromWidgetSize.y, 0);
				break;
			case ARROW_POSITION.RIGHT:
				vLocalRotation = new Vector3(0, 0, 0);
				m_vPositionOffset = new Vector3(vOffsetFromWidgetSize.x, 0, 0);
				break;
			case ARROW_POSITION.BOTTOM:
				vLocalRotation = new Vector3(0, 0, 270);
				m_vPositionOffset = new Vector3(0, -vOffsetFromWidgetSize.y, 0);
				break;
			case ARROW_POSITION.LEFT:
				vLocalRotation = new Vector3(0, 0, 180);
				m_vPositionOffset = new Vector3(-vOffsetFromWidgetSize.x, 0, 0);
				break;
		}

		GetTransformArrow().localEulerAngles = vLocalRotation;
	}

	protected bool IsTargetUIObject()
	{
		return m_pUITargetRenderer != null;
	}

	protected Transform GetTransformArrow()
	{
		// Caches the sprite's transform on first use.
		if (m_tArrow == null) m_tArrow = m_imgArrow.transform;
		return m_tArrow;
	}

	protected void StartShowAnimation()
	{
		// Fade In
		VelsaniaFade.DoAlpha(m_imgArrow, EZAnimation.ANIM_MODE.To, 0f, 1f, EZAnimation.linear, 0.3f);

		// Animate position
		Vector3 vFrom = Vector3.zero;
		// Both ends are relative to zero. For example, LEFT animates this object from (0,0,0) to
		// (-15,0,0) and back, endlessly.
		Vector3 vTo = vFrom;
		switch(m_eArrowPosition)
		{
			case ARROW_POSITION.TOP: vTo.y += ANIMATION_ARROW_MOVE_AMOUNT; break;
			case ARROW_POSITION.RIGHT: vTo.x += ANIMATION_ARROW_MOVE_AMOUNT; break;
			case ARROW_POSITION.BOTTOM: vTo.y -= ANIMATION_ARROW_MOVE_AMOUNT; break;
			case ARROW_POSITION.LEFT: vTo.x -= ANIMATION_ARROW_MOVE_AMOUNT; break;
		}

		AnimatePosition pWalkAnim = AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.To, vFrom, vTo, EZAnimation.linear, -0.4f);
		pWalkAnim.pingPong = true;
		pWalkAnim.pingPongAmount = -1;
	}
}
