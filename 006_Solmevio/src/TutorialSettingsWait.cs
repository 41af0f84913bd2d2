/*
 * Implements a tutorial step that waits a set number of seconds in a coroutine on Manager, then
 * calls DoEndDelegate.
 */
using System.Collections;
using UnityEngine;

class TutorialSettingsWait : TutorialSettings, ITutorialStep
{
	private float m_fWaitTime;
	private MonoBehaviour m_pManager;

	public TutorialSettingsWait(string sName)
		: base(sName) 
	{
		m_eActionType = ActionType.Wait;
	}

	public TutorialSettings SetWait(float fWaitTime)
	{
		m_fWaitTime = fWaitTime;
		return this;
	}

	public void Do()
	{
		Manager.StartCoroutine(Wait());
	}

	private IEnumerator Wait()
	{
		// WaitForSeconds uses scaled time, so a timeScale of 0 stalls the step; a zero or negative
		// wait still lasts at least one frame.
		yield return new WaitForSeconds(m_fWaitTime);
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
