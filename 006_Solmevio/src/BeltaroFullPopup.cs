/*
 * Gives derived popups a scale-in show and a scale-out hide animation, each finishing in the base
 * OnShow or OnHide callback, and on sleep passes any pending achievement animation to the
 * management menu.
 */
using UnityEngine;

public class BeltaroFullPopup : DorvenexPopupBase
{
	protected override void DoHideAnimation()
	{
		ClearAnimator();
		m_pMainAnimator = AnimateScale.Do(base.gameObject, EZAnimation.ANIM_MODE.By, Vector3.one, new Vector3(1.2f, 1.2f, 1f), new EZAnimation.Interpolator(EZAnimation.backIn), 0.2f, 0f, null, OnHide);
	}

	protected override void DoShowAnimation()
	{
		ClearAnimator();
		m_pMainAnimator = AnimateScale.Do(base.gameObject, EZAnimation.ANIM_MODE.By, new Vector3(1.1f, 1.1f, 1f), Vector3.one, new EZAnimation.Interpolator(EZAnimation.backOut), 0.3f, 0.01f, null, OnShow);
	}

	protected override void OnSleep()
	{
		base.OnSleep();
		// This runs only when IsFreePopup reports no other popup and an achievement animation is
		// pending. The pending flag is cleared only once the menu is found, so it stays set for a
		// later sleep otherwise.
		if (UIPopupManager.GetInstance() != null && UIPopupManager.GetInstance().IsFreePopup() && AchievementUnlockManager.Instance != null && AchievementUnlockManager.Instance.HasToShowAnim())
		{
			ManagementMenu panel = PanelControllerBase.GetPanel<ManagementMenu>();
			if (panel != null)
			{
				panel.SetAchievementVisible(true, true);
				AchievementUnlockManager.Instance.SetHasToAnimate(false);
			}
		}
	}

	protected override void OnWake()
	{
		base.OnWake();
	}
}
