/*
 * Implements a tutorial step that guides the player through the achievements popup. Do enables the
 * achievement button, points an arrow at it and starts Process. Process polls each frame until the
 * popup is open. It then hides the close button for three seconds while ShowRecommendedQuest
 * cycles a selection over the recommended entries, and finally points an arrow at the close
 * button. When the popup closes, Process stops the cycling by clearing m_bShowRecommended, hides
 * the selection and arrows, and calls DoEndDelegate.
 */
using System.Collections;
using UnityEngine;

public class TutorialSettingsSeeAchievements : TutorialSettings, ITutorialStep
{
	/// <summary>
	/// Shared between the two coroutines; clearing it stops ShowRecommendedQuest.
	/// </summary>
	private bool m_bShowRecommended;
	private TutorialSelection m_pTutorialSelection;
	private MonoBehaviour m_pManager;

	public TutorialSettingsSeeAchievements(string sName) : base(sName) 
	{
		m_eActionType = ActionType.SeAchievements;
	}

	private void Do()
	{
		ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
		if (pMenu)
		{
			pMenu.GetAchievementButton().SetControlState(UIButton.CONTROL_STATE.NORMAL);
			pMenu.SetAchievementVisible(true, true);

			ArrowTo(pMenu.GetAchievementButton().transform, TutorialArrow.ARROW_POSITION.RIGHT);
		}

		Manager.StartCoroutine(Process());
	}

	private IEnumerator Process()
	{
		AchievementsPopup popup = null;

		bool bWaitOpen = true;
		while (true)
		{
			yield return null;

			if (bWaitOpen)
			{
				popup = UIPopupManager.GetPopup<AchievementsPopup>(true);
				if (!popup || !popup.IsOpen())
					continue;

				bWaitOpen = false;
				popup.SetCloseButtonVisible(false);

				Manager.StartCoroutine(ShowRecommendedQuest(popup.GetTutorialRecommended()));

				yield return new WaitForSeconds(3f);

				popup.SetCloseButtonVisible(true);

				ArrowTo(popup.GetCloseButton().transform, TutorialArrow.ARROW_POSITION.LEFT);
			}

			// Checked every frame once the popup has opened; closing the popup is what ends the
			// step.
			if (!popup || !popup.IsOpen())
			{
				break;
			}
		}

		m_pTutorialSelection.SetVisible(false, false);
		m_bShowRecommended = false;
		SetArrowsVisible(false);

		DoEndDelegate();
	}

	protected IEnumerator ShowRecommendedQuest(Transform[] vTargets)
	{
		m_bShowRecommended = true;
		float fInterval = 2f;

		// Waits 0.1 seconds (2 / 20) before creating the selection.
		yield return new WaitForSeconds(fInterval / 20f);

		// create selection
		m_pTutorialSelection = new TutorialSelection();
		m_pTutorialSelection.Init();

		while (m_bShowRecommended)
		{
			// Each target stays highlighted for 2 seconds; for example, three targets repeat every
			// 6 seconds until the flag clears.
			for (int i = 0; i < vTargets.Length; i++)
			{
				m_pTutorialSelection.SetTarget(vTargets[i]);
				m_pTutorialSelection.SetVisible(true, true);
				yield return new WaitForSeconds(fInterval);
				if (!m_bShowRecommended)
					break;
			}
			// With no targets the for loop never yields, so this yield keeps the while loop from
			// running forever within one frame.
			if (vTargets.Length == 0)
				yield return null;
		}
		m_pTutorialSelection.SetVisible(false, false);
	}

	#region ITutorialStep

	public MonoBehaviour Manager
	{
		get { return m_pManager; }
		set { m_pManager = value; }
	}

	public void StartStep(TutorialSettings pSetting)
	{
		pSetting.DoStartDelegate();
		Do();
	}

	public void SetManager(MonoBehaviour pManager)
	{
		m_pManager = pManager;
	}
	#endregion
}
