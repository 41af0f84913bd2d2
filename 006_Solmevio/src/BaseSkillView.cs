using UnityEngine;

/// <summary>
/// A skill button of the battle HUD: the skill's icon, filled as its cooldown runs, that uses the
/// skill when tapped while it can be used.
/// The skills of a wrapper skill share one slot: each view knows the view to its right and the
/// main one, only one of them shows, and using the shown skill passes the slot to the next one.
/// </summary>
public class BaseSkillView : BaseMonoBehaviour
{
	#region Members

	/// <summary>
	/// Where the icon is placed.
	/// </summary>
	[SerializeField]
	protected Transform m_tIconParent;

	protected BaseSkill m_pSkill;
	protected SkillIcon m_pSkillIcon;

	protected BaseSkillView m_pRightReference;
	protected BaseSkillView m_pMainReference;

	protected Vector3 m_vStartScale = Vector3.one;

	#endregion

	#region MonoBehaviour

	protected virtual void Update()
	{
		UpdateCooldown();
	}

	protected virtual void OnDestroy()
	{
		ReleaseIcon();
	}

	#endregion

	#region Skill

	/// <summary>
	/// Shows that skill's icon (null takes the icon away).
	/// </summary>
	public void SetSkillData(BaseSkill pSkill)
	{
		ReleaseIcon();
		m_pSkill = pSkill;
		m_vStartScale = GetTransform().localScale;

		if (pSkill == null)
		{
			return;
		}

		m_pSkillIcon = SkillIconFactory.GetInstance().SpawnSkillIcon(pSkill.GetSkillType(), pSkill.GetLevel());
		if (m_pSkillIcon != null)
		{
			Transform tIcon = m_pSkillIcon.transform;
			tIcon.SetParent(m_tIconParent != null ? m_tIconParent : GetTransform(), false);
			tIcon.localPosition = Vector3.zero;
			m_pSkillIcon.SetInputDelegate(OnInputSkill);
			m_pSkillIcon.gameObject.SetActive(true);
		}

		UpdateCooldown();
	}

	public SkillIcon GetSkillIcon()
	{
		return m_pSkillIcon;
	}

	protected void ReleaseIcon()
	{
		if (m_pSkillIcon != null)
		{
			m_pSkillIcon.Despawn();
			m_pSkillIcon = null;
		}
	}

	/// <summary>
	/// The icon fills with the cooldown: full when the skill is ready.
	/// </summary>
	protected void UpdateCooldown()
	{
		if (m_pSkill == null || m_pSkillIcon == null)
		{
			return;
		}

		float fCooldown = m_pSkill.GetCooldown();
		float fProgress = (fCooldown > 0f) ? Mathf.Clamp01(m_pSkill.GetCooldownProgress() / fCooldown) : 1f;
		m_pSkillIcon.Value = m_pSkill.CanBeUsed() ? 1f : Mathf.Min(fProgress, 0.999f);
	}

	protected void OnInputSkill(ref POINTER_INFO ptr)
	{
		if (ptr.evt != Defs.GUI_PRESS_EVENT || m_pSkill == null)
		{
			return;
		}

		if (!m_pSkill.CanBeUsed() || ReplaySystem.Instance.IsPlaying)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Negative");
			return;
		}

		if (m_pSkill.Use())
		{
			PassToRight();
		}
	}

	#endregion

	#region Wrapper slot

	/// <summary>
	/// The view after this one in the slot.
	/// </summary>
	public void SetBaseSkillViewReference(BaseSkillView pRight)
	{
		m_pRightReference = pRight;
	}

	/// <summary>
	/// The first view of the slot.
	/// </summary>
	public void SetMainReference(BaseSkillView pMain)
	{
		m_pMainReference = pMain;

		// Only the main view shows until the slot passes on.
		if (pMain != null && pMain != this)
		{
			SetActive(false, false);
		}
	}

	/// <summary>
	/// Shows (bActive) or hides this view; bAnimate pops it in.
	/// </summary>
	public void SetActive(bool bActive, bool bAnimate)
	{
		gameObject.SetActive(bActive);

		if (bActive && bAnimate)
		{
			AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, m_vStartScale * 0.5f, m_vStartScale,
				new EZAnimation.Interpolator(EZAnimation.backOut), 0.2f, 0f);
		}
	}

	protected void PassToRight()
	{
		if (m_pRightReference != null && m_pRightReference != this)
		{
			SetActive(false, false);
			m_pRightReference.SetActive(true, true);
		}
	}

	#endregion
}
