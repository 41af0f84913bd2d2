/*
 * Implements a tutorial step that waits for the player to select the first building of a given
 * type. CheckSelection points an arrow at the building, moves the camera to it and waits 0.6
 * seconds. It then polls each frame until the building reports selected, hides the arrows and
 * calls DoEndDelegate. If no such building exists, the step ends right after the 0.6 second wait.
 */
using System.Collections;
using UnityEngine;

public class TutorialSettingsSelectStructure : TutorialSettings, ITutorialStep
{
	private BUILDING_TYPE m_eType;
	private MonoBehaviour m_pManager;

	public TutorialSettingsSelectStructure(string sName) : base(sName)
	{
		m_eActionType = ActionType.SelectStructure;
	}

	public TutorialSettingsSelectStructure SetStructure(BUILDING_TYPE eType)
	{
		m_eType = eType;
		return this;
	}

	private void Do()
	{
		Manager.StartCoroutine(CheckSelection());
	}

	private IEnumerator CheckSelection()
	{
		BaseBuilding pBuild = BuildingsInfoManager.GetInstance().GetFirstBuilding(m_eType);
		if (pBuild)
		{
			TutorialArrowSetting pArrow = new TutorialArrowSetting(pBuild.GetTransform(), TutorialArrow.ARROW_POSITION.TOP);
			SetArrowTargets(pArrow);
			SetArrowsVisible(true);
		}

		if (pBuild)
		{
			DorvenexUtility.CameraMoveTo(pBuild.GetPosition(), 0.6f);
		}
		yield return new WaitForSeconds(0.6f);

		while (pBuild != null)
		{
			if(pBuild.IsSelected())
			{
				// Clearing pBuild is what ends the loop, after one more yielded frame.
				pBuild = null;
			}

			yield return null;
		}
		SetArrowsVisible(false);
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
		pSetting.DoStartDelegate();
		Do();
	}

	public void SetManager(MonoBehaviour pManager)
	{
		m_pManager = pManager;
	}
	#endregion
}
