/*
 * Implements a tutorial step that points an arrow at a hero's skill icon and ends when that skill
 * reports use. StartStep stores the passed settings before calling Do, because Do and OnUseFinish
 * show and hide arrows through that stored object rather than through this one.
 */
using UnityEngine;

class TutorialSettingsUseSkill : TutorialSettings, ITutorialStep
{
	private SkillType m_eSkill;
	private HeroType m_eHero;

	private TutorialSettings m_pSetting;
	private MonoBehaviour m_pManager;

	public TutorialSettingsUseSkill(string sName)
		: base(sName)
	{
		m_eActionType = ActionType.Wait;
	}

	public TutorialSettingsUseSkill SetWaitSkill(HeroType eHero, SkillType eSkill)
	{
		m_eSkill = eSkill;
		m_eHero = eHero;
		return this;
	}

	public void Do()
	{
		BaseHero pHero = GameWorld.GetUnitsManager().GetHero(m_eHero);
		BaseSkill pSkill = pHero.GetSkill(m_eSkill);
		BattleHudController pHud = PanelControllerBase.GetPanel<BattleHudController>();

		SkillIcon pIcon = pHud.GetSkillIcon(m_eSkill);
		if (pIcon)
		{
			TutorialArrowSetting pArrow = new TutorialArrowSetting(pIcon.transform, TutorialArrow.ARROW_POSITION.TOP);
			m_pSetting.SetArrowTargets(pArrow);
			m_pSetting.SetArrowsVisible(true);
		}
		else
		{
			Debug.LogError("Noooo didn't find skill icon... :(");
		}

		// The callback is registered even when no icon was found, so the step still ends when the
		// skill is used.
		pSkill.SetOnUseSkillCallback(OnUseFinish);
	}

	private void OnUseFinish()
	{
		m_pSetting.SetArrowsVisible(false);

		DoEndDelegate();
	}

	#region ITutorialStep
	public MonoBehaviour Manager
	{
		get { return m_pManager; }
		set { m_pManager = value; }
	}

	public void StartStep(TutorialSettings pSetting)
	{
		// Must be stored before Do runs, since Do reads m_pSetting immediately.
		m_pSetting = pSetting;
		pSetting.DoStartDelegate();
		Do();
	}

	public void SetManager(MonoBehaviour pManager)
	{
		m_pManager = pManager;
	}
	#endregion
}
