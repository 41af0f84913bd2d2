/*
 * Walks the player through training a set number of one unit type at the first NanoBotsFactory
 * building. Process loops as a coroutine. On each pass UpdateState reads the live popup, building
 * and army state to choose a phase, and then that phase's coroutine runs to completion. The first
 * three phases also send an analytics step event. Because the phase is chosen again on every pass,
 * closing the popup or cancelling training sends the player back to an earlier phase. SpeedUp
 * calls FinishLoop once enough units are trained, which ends the step, sets Finish and closes the
 * popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// TutorialSettingsDeployUnits, train units at the factory
/// </summary>
public class TutorialSettingsDeployUnits : TutorialSettings, ITutorialStep 
{
	private enum Fase
	{
		SelectStructure,
		SelctDeploy,
		DeployUnity,
		SpeedUp,
		Finish,
	}
	
	private EnemyType m_eUnits;
	private int m_iAmount;
	
	private Fase m_eFase = Fase.SelectStructure;
	private MonoBehaviour m_pManager;

	public TutorialSettingsDeployUnits( string sName ) : base( sName )
	{
		m_eActionType = ActionType.DeployUnits;
	}
	
	public TutorialSettingsDeployUnits SetUnitsToDeploy( EnemyType eUnits, int iAmount )
	{
		m_eUnits = eUnits;
		m_iAmount = iAmount;
		return this;
	}

	private void Do()
	{
		m_eFase = Fase.SelectStructure;
		// Coroutines run on the Manager MonoBehaviour, so a manager must be set before StartStep.
		Manager.StartCoroutine( Process() );
	}

	private IEnumerator Process() 
	{
		bool bComplete = false;
		while( !bComplete )
		{
			// The phase comes from the current state rather than from the previous phase, so
			// phases can repeat or be skipped.
			UpdateState();
			switch( m_eFase )
			{
			case Fase.SelectStructure: 
				yield return Manager.StartCoroutine( SelectFactory());
				EventsHelper.OnFinishBattleTutorialStep( "Step 15: Tap Summoning Gate" );
				break;
			case Fase.SelctDeploy: 
				yield return Manager.StartCoroutine( SelectDeployUI());
				EventsHelper.OnFinishBattleTutorialStep( "Step 16: Tap Summon" );
				break;
			case Fase.DeployUnity: 
				yield return Manager.StartCoroutine( SelectDeployUnity());
				EventsHelper.OnFinishBattleTutorialStep( "Step 17: Tap 6 Goblins" );
				break;
			case Fase.SpeedUp: 
				yield return Manager.StartCoroutine( SelectSpeedup());
				break;
			case Fase.Finish: 
				bComplete = true;
				break;
			}
		}
		yield return null;
	}

	private IEnumerator SelectFactory()
	{
		BaseBuilding pBuild = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.NanoBotsFactory);
		if( pBuild )
		{
			// Arrow height is the building collider's bounds height, replaced by the model
			// collider's height when the model has one.
			float fY = pBuild.collider.bounds.size.y;
			if( pBuild.GetBuildingModel() != null && pBuild.GetBuildingModel().collider != null ) 
			{
				fY = pBuild.GetBuildingModel().collider.bounds.size.y;
			}
			ArrowTo( pBuild.GetTransform(), TutorialArrow.ARROW_POSITION.TOP, new Vector3(0,fY,0) );
		}
		else
		{
			Debug.LogError( "NOOOOOOOOOOOOOOOO" );
		}
		ManagementInputReceiver.GetInstance().SetMoveBuildingAllowed( true );
		// Polls each frame until the building is selected; with no building the loop is skipped
		// and the arrows are hidden at once.
		while( pBuild )
		{
			if( pBuild.IsSelected())
			{
				pBuild = null;
			}
			yield return null;
		}
		SetArrowsVisible( false );
	}

	private IEnumerator SelectDeployUI()
	{
		ManagementInputReceiver.GetInstance().SetLockSelection( true );
		ManagementMenu pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
		UIButton pButton = pManagementMenu.GetOptionButton( ManagementMenu.BUILDING_OPTION.CreateNanoBot, true );
		if( pButton != null )
		{
			pButton.SetControlState( UIButton.CONTROL_STATE.NORMAL );
			ArrowTo( pButton.transform, TutorialArrow.ARROW_POSITION.TOP );
		}

		// The army data is emptied, so GetDeployedAmount counts only units trained during this
		// step.
		Player.GetInstance().GetArmyData().Clear();

		// Waits for the train popup to open; UpdateState then picks DeployUnity or SpeedUp.
		while( true )
		{
			TrainArmyPopup pPopup = UIPopupManager.GetPopup<TrainArmyPopup>( true );
			if( pPopup != null && pPopup.IsOpen() )
			{
				break;
			}
			
			yield return null;
		}
	}

	private IEnumerator SelectDeployUnity()
	{
		TrainArmyPopup pPopup = UIPopupManager.GetPopup<TrainArmyPopup>( true );
		if( pPopup != null )
		{
			// Locks the popup: it can't be closed, Finish now stays hidden until SpeedUp, and the
			// button items are disabled so only the chosen unit's train button is enabled.
			pPopup.SetDisableClose( true );
			if( pPopup.m_BtnFinishNow != null )
			{
				pPopup.m_BtnFinishNow.gameObject.SetActive( false );
			}
			pPopup.m_iCreateAmount = 0;
			UIButton pUnitItem = null;
			for( int i=0; i<pPopup.m_UIList.Count; ++i )
			{
				IUIListObject pItem = pPopup.m_UIList.GetItem( i );
				if( pItem is UIButton )
				{
					(pItem as UIButton).SetControlState( UIButton.CONTROL_STATE.DISABLED );
				}
				if( pItem is TrainPopupItem )
				{
					TrainPopupItem tt = pItem as TrainPopupItem;
					if( (pItem as TrainPopupItem).GetEnemyType() == m_eUnits )
					{
						pUnitItem = (pItem as TrainPopupItem).m_btnTrainUnit;
					}
				}
			}
			if( pUnitItem != null )
			{
				ArrowTo( pUnitItem.transform, TutorialArrow.ARROW_POSITION.TOP );
				pUnitItem.SetControlState( UIButton.CONTROL_STATE.NORMAL );
			}
			
			// Units still training count toward the goal: with amount 6, four training and two
			// trained end the wait.
			while( true )
			{
				int iTotal = this.GetDeployingAmount() + this.GetDeployedAmount();
				if( iTotal >= m_iAmount )
				{
					break;
				}
				yield return null;
			}
			
			pUnitItem.SetControlState( UIButton.CONTROL_STATE.DISABLED );
			// Selection is unlocked just for CancelSelection and locked again right after.
			ManagementInputReceiver.GetInstance().SetLockSelection( false );
			ManagementInputReceiver.GetInstance().CancelSelection();
			ManagementInputReceiver.GetInstance().SetLockSelection( true );
		}
	}

	private IEnumerator SelectSpeedup()
	{
		TrainArmyPopup pPopup = UIPopupManager.GetPopup<TrainArmyPopup>( true );
		UIButton pSpeedupButton = null;
		if( pPopup != null )
		{
			pSpeedupButton = pPopup.m_BtnFinishNow;
			if( pSpeedupButton != null )
			{
				pSpeedupButton.gameObject.SetActive( true );
				pSpeedupButton.SetControlState( UIButton.CONTROL_STATE.NORMAL );
				ArrowTo( pSpeedupButton.transform, TutorialArrow.ARROW_POSITION.TOP );
				// The tap handler only sends the analytics event.
				pSpeedupButton.AddInputDelegate( OnFinishNowClick );
			}
		}

		// Waits for all units to finish training. If the training count drops so the total falls
		// short, the loop breaks without finishing, and Process returns to DeployUnity.
		while( this.GetDeployedAmount() < m_iAmount )
		{
			if( (this.GetDeployingAmount()+this.GetDeployedAmount()) < m_iAmount )
			{
				break;
			}
			yield return null;
		}

		if( pSpeedupButton != null )
		{
			pSpeedupButton.RemoveInputDelegate( OnFinishNowClick );
		}
		if( this.GetDeployedAmount() >= m_iAmount )
		{
			SetArrowsVisible( false );
			yield return new WaitForSeconds( 0.5f );
			FinishLoop();
		}
	}

	private void OnFinishNowClick( ref POINTER_INFO ptr )
	{
		if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
		{
			EventsHelper.OnFinishBattleTutorialStep( "Step 18: Tap Finish now" );
		}
	}

	private void FinishLoop()
	{
		// Finish makes the next UpdateState return early and lets Process exit.
		DoEndDelegate();
		m_eFase = Fase.Finish;
		TrainArmyPopup pPopup = UIPopupManager.GetPopup<TrainArmyPopup>( true );
		if( pPopup )
		{
			pPopup.Close();
		}
	}

	private int GetDeployingAmount()
	{
		TrainArmyPopup pPopup = UIPopupManager.GetPopup<TrainArmyPopup>( true );
		// Counts only the popup's current training job, and only when it is for this step's unit
		// type.
		if( pPopup && pPopup.GetTrainingInfo() != null && pPopup.GetTrainingInfo().m_eEnemyType == m_eUnits )
		{
			return pPopup.GetTrainingInfo().GetAmount();
		}
		return 0;
	}

	private int GetDeployedAmount()
	{
		if( Player.GetInstance().GetArmyData() != null )
		{
			return Player.GetInstance().GetArmyData().GetAmountByType( m_eUnits );
		}
		return 0;
	}

	private void UpdateState()
	{
		if( m_eFase == Fase.Finish )
		{
			return;
		}

		TrainArmyPopup pPopup = UIPopupManager.GetPopup<TrainArmyPopup>( true );
		// With amount 6 and the popup open, four training and two trained pick SpeedUp, while none
		// training and three trained pick DeployUnity.
		if( pPopup != null && pPopup.IsOpen() )
		{
			// SpeedUp needs units still training, or all already trained so that it finishes at
			// once.
			if( ( this.GetDeployingAmount() > 0 || this.GetDeployedAmount() >= m_iAmount ) && 
			    (this.GetDeployedAmount()+this.GetDeployingAmount()) >= m_iAmount )
			{
				m_eFase = Fase.SpeedUp;
			}
			else
			{
				m_eFase = Fase.DeployUnity;
			}
		}
		else
		{
			// With the popup closed, a selected factory leads to the deploy option; otherwise the
			// factory must be selected first.
			BaseBuilding pBuild = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.NanoBotsFactory);
			if( pBuild != null && pBuild.IsSelected() )
			{
				m_eFase = Fase.SelctDeploy;
			}
			else
			{
				m_eFase = Fase.SelectStructure;
			}
		}
	}

	#region ITutorialStep implementation
	public MonoBehaviour Manager 
	{
		get { return m_pManager; }
		set { m_pManager = value; }
	}

	public void StartStep( TutorialSettings pSetting )
	{
		pSetting.DoStartDelegate();
		Do();
	}

	public void SetManager( MonoBehaviour pManager )
	{
		m_pManager = pManager;
	}
	#endregion
}
