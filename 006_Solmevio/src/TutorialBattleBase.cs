/*
 * Drives one chapter as a sequence of TutorialSettings steps indexed by m_iCurrentStep.
 * InitializeSteps resets the index to -1 and NextStep advances it. StartStep hooks FinishStep as
 * the setting's end delegate, so each step's end starts the next one. Passing the last step calls
 * Finish, which invokes the callback given to Init. A step is run by a popup, by the scene camera,
 * or by the setting itself when it implements ITutorialStep; otherwise it runs through its start
 * delegate.
 */
using UnityEngine;
using System;

public class TutorialBattleBase
{
	private CommonDefs.SimpleCommand	m_pOnFinishCallback;

	private	SpriteRoot					m_pShadow;

	// References
	private TutorialBattle m_pTutorialBattle;
	private	int						m_iCurrentStep;
	private	TutorialSettings[]		m_pSettings;
	private	TutorialHintPopup		m_pHintMessage;
	private PlayerTutorialCamera	m_pSceneCamera;

	public TutorialSettings[] Settings
	{
		get { return m_pSettings; }
		set { m_pSettings = value; }
	}

	public	TutorialSettings		CurrentSetting
	{
		// Valid only while a step is running; at index -1 or past the end the index is out of
		// range.
		get { return Settings[m_iCurrentStep]; }
	}

	public TutorialBattle Manager
	{
		get { return m_pTutorialBattle; }
		set { m_pTutorialBattle = value; }
	}

	public PlayerTutorialCamera SceneCamera
	{
		get { 
			// Cached lazily. If the main camera is not a PlayerTutorialCamera the cast yields
			// null, and the lookup repeats on the next get.
			if (m_pSceneCamera == null && GameWorld.HasInstance())
				m_pSceneCamera = (GameWorld.GetInstance().GetMainCamera() as PlayerTutorialCamera);

			return m_pSceneCamera; 
		}
		set { m_pSceneCamera = value; }
	}

	public void InitializeSteps()
	{
		Log("InitializeSteps");

		// Starts at -1 so that the first NextStep lands on step 0.
		m_iCurrentStep = -1;

		NextStep();
	}

	public void NextStep()
	{
		m_iCurrentStep++;

		if (m_iCurrentStep >= Settings.Length)
		{
			OnFinishSteps();

			return;
		}

		StartStep(Settings[m_iCurrentStep]);
	}

	public void StartStep(TutorialSettings pSetting)
	{
		Log("StartStep " + m_iCurrentStep + ".[" + pSetting.m_sName + "]");

		ITutorialStep	pMania = GetStepInstance(pSetting);

		// Registering FinishStep here is what chains the steps: when this setting ends, the next
		// step starts.
		pSetting.AddEndDelegate(FinishStep);

		if (pMania != null)
		{
			// The previous hint is closed only when a step with an instance starts; steps run by
			// their start delegate leave it open.
			FinishHint();

			pMania.StartStep(pSetting);

			StartHint(pSetting);
		}
		else
		{
			pSetting.DoStartDelegate();
		}


		// The label is the step index, a dot, the action type, an underscore and the step name,
		// for example "3. " followed by the type and name.
		SingletonComponent<TutorialBattle>.GetInstance().RegisterAction(m_iCurrentStep + ". " + pSetting.GetActionType() + "_" + pSetting.m_sName);

		OnStartStep(m_iCurrentStep);
	}

	public void FinishStep()
	{
		OnEndStep(m_iCurrentStep);

		NextStep();
	}

	public void OnFinishSteps()
	{
		Finish();
	}

	public ITutorialStep GetStepInstance(TutorialSettings pSetting)
	{
		ITutorialStep		pStepInstance		= null;

		switch(pSetting.GetActionType())
		{
			case TutorialSettings.ActionType.Dialog:
				{ pStepInstance = UIPopupManager.GetPopup<TutorialPopup>(false); }
				break;

			case TutorialSettings.ActionType.CameraAnimation:
				{ pStepInstance = SceneCamera; }
				break;

			default:{
				try
				{
					// Settings that do not implement ITutorialStep throw here and get null, so
					// StartStep falls back to their start delegate.
					pStepInstance = (ITutorialStep)pSetting;

					pStepInstance.SetManager(Manager);
				}
				catch(InvalidCastException)
				{
					return null;
				}
			}break;
		}

		return pStepInstance;
	}

	public virtual void Skip()
	{
		Finish();
	}

	private void FinishHint()
	{
		if (m_pHintMessage)
		{
			m_pHintMessage.Close();
		}

		m_pHintMessage = null;
	}

	private void StartHint(TutorialSettings pSetting)
	{
		if (pSetting.HasMessage())
		{
			m_pHintMessage = UIPopupManager.GetPopup<TutorialHintPopup>(false);
			
			m_pHintMessage.SetMessageText(pSetting.m_sMessage);
			m_pHintMessage.Open();
		}
	} 

	protected virtual void OnStartStep(int iStep)
	{
	}

	protected virtual void OnEndStep(int iStep)
	{
	}
	
	public virtual void Init(CommonDefs.SimpleCommand pOnFinishCallback)
	{
		Log("Init");

		m_pOnFinishCallback = pOnFinishCallback;

		Player.GetInstance().GetData().SetTutorialData(GetTutorialType(), false);

		if (GameWorld.HasInstance() && GameWorld.GetInstance().GetMainCamera() is PlayerTutorialCamera)
			m_pSceneCamera = (GameWorld.GetInstance().GetMainCamera() as PlayerTutorialCamera);
	}

	public virtual void Finish()
	{
		Log("Finish");

		// The callback is cleared after the call, so a later Finish or Skip does not advance the
		// manager a second time.
		if (m_pOnFinishCallback != null)
			m_pOnFinishCallback();

		m_pOnFinishCallback = null;
	}

	public virtual TUTORIAL_TYPE GetTutorialType()
	{
		new NotImplementedException("Must implement to save it right..");
		return TUTORIAL_TYPE.None;
	}

	protected void ChangeTip()
	{
		LoadingGamePopup	pLoadingScreen = UIPopupManager.GetPopup<LoadingGamePopup>(true);

		if (pLoadingScreen != null && pLoadingScreen.m_tipSystem != null)
		{
			pLoadingScreen.m_tipSystem.ShowNextTip();
			pLoadingScreen.m_ProgressBar.SetLabelInfo(Lokaki.GetText(133));
		}
	}

	protected void Log(string sLog)
	{
	}
}
