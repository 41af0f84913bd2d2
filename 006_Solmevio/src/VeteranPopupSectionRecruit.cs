/*
 * Shows the player's own veteran in a single row, along with the graduation rewards and a collect
 * button, and lets the player message that veteran or cancel the training. OnFocus builds the row
 * once and hides it, subscribes to detail and link-cancel events, then asks the controller for the
 * player's veteran. The detail event shows the row and enables collection. Collecting and
 * cancelling each go to the controller and are finished in event handlers that show the result and
 * refresh the popup section.
 */
using UnityEngine;

public class VeteranPopupSectionRecruit : VeteranPopupSectionBase 
{

	[SerializeField] protected Transform m_tVeteranDataViewPosition = null;

	[SerializeField] protected RewardInfoContainerView m_pGraduationRewards = null;

	[SerializeField] protected UIButton m_buttonCollectGraduation = null;

	/// <summary>
	/// The single row created by InitUI under m_tVeteranDataViewPosition and reused across focus
	/// changes.
	/// </summary>
	protected VeteranPlayerDataView m_pVeteranPlayerDataView = null;

	protected bool m_bInitialized = false;

	public override void OnFocus()
	{
		base.OnFocus();

		SetActionLabel( Lokaki.GetText( "player_veteran_train" ) );

		SetActionCancelLabel( Lokaki.GetText( "player_veteran_train_cancel" ) );

		InitUI();

		SetTextFieldVisible( false );

		// Hidden until OnVeteranPlayerDetailReceive supplies fresh data, so an earlier veteran
		// isn't shown while the request runs.
		if( m_pVeteranPlayerDataView != null )
		{
			m_pVeteranPlayerDataView.gameObject.SetActive( false );
		}


		// Subscribed before RequestMyVeteran so that the reply has handlers.
		RenrenorTriggerManager.AddEvent( RenrenorTriggerManager.EVENT.OnVeteranPlayerDetailReceive , OnVeteranPlayerDetailReceive );

		RenrenorTriggerManager.AddEvent( RenrenorTriggerManager.EVENT.OnVeteranPlayerLinkCancelled , OnVeteranPlayerLinkCancelled );

		SingletonClass<VeteranSystemController>.GetInstance().RequestMyVeteran();
	}

	public override void OnClickPlayerActtion(VeteranPlayerDataView pDataView) 
	{
		base.OnClickPlayerActtion(pDataView);

		if (m_pLatestPlayerAction != null) {
			// Here the action button opens a private message to the veteran, using the data the
			// base call stored.
			DorvenexUtility.OpenPopupSendPrivateMessage(m_pLatestPlayerAction.GetId(), m_pLatestPlayerAction.GetName());
		}
	}

	public override void OnClickPlayerActtionCancel(VeteranPlayerDataView pDataView) 
	{
		base.OnClickPlayerActtionCancel(pDataView);

		AskCancelTrain();
	}

	protected void InitUI()
	{
		// Skipped outside play mode, and m_bInitialized makes the rest run once per instance, so
		// repeated focus doesn't create another row or refill the rewards.
		if (!Application.isPlaying) {
			return;
		}

		if( m_bInitialized )
		{
			return;
		}

		m_bInitialized = true;

		if( m_pGraduationRewards != null )
		{
			// Graduation rewards come from the veteran info at index 0.
			VeteranInfo pInfo = GameDataReader.GetVeteranInfo( 0 );
			if( pInfo != null )
			{
				m_pGraduationRewards.SetRewards( pInfo.GetRewardAsLoginReward() );
			}
		}

		SetScrollListVisible( false );

		if( m_pVeteranPlayerDataView == null )
		{
			m_pVeteranPlayerDataView = CreateVeteranPlayerDataView( m_tVeteranDataViewPosition );
		}
	}

	public void OnClickCollect()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		// Removing before adding keeps a single subscription when collect is clicked more than
		// once.
		RenrenorTriggerManager.RemoveEvent( RenrenorTriggerManager.EVENT.OnVeteranPlayerRewardCollected , OnVeteranPlayerRewardCollected );

		RenrenorTriggerManager.AddEvent( RenrenorTriggerManager.EVENT.OnVeteranPlayerRewardCollected , OnVeteranPlayerRewardCollected );

		SingletonClass<VeteranSystemController>.GetInstance().RequestCollectReward();

		if( m_buttonCollectGraduation != null )
		{
			m_buttonCollectGraduation.gameObject.SetActive(false);

			// The loading sprite takes the button's place under the same key that
			// OnVeteranPlayerRewardCollected uses to hide it; the two strings must match.
			LoadingUtility.InitSprite( "VeteranPopupSectionRecruit.OnClickCollect" , m_buttonCollectGraduation.GetTransform() , m_buttonCollectGraduation.GetTransform().localPosition);

			LoadingUtility.SetVisible( "VeteranPopupSectionRecruit.OnClickCollect" , true , false );
		}
	}

	public void AskCancelTrain()
	{
		if( m_pVeteranPlayerDataView != null )
		{
			VeteranPlayerData pData = m_pVeteranPlayerDataView.GetVeteranPlayerData();
			if( pData != null )
			{
				string sTitle = Lokaki.GetText( "Dialog_ConfirmationTitle_Generic" );
				string sMessage = Lokaki.GetText( "SocialScreen_Veteran_Cancel_Confirm" ).
					Replace("<PlayerName>" , Defs.GUI_LIGHT_YELLOW_COLOR + pData.GetName() + "[#]" );	

				GenericPopup pGenericPopup = GenericPopup.Spawn();

				// OnConfirmCancelTrain runs only when the player confirms; it sends the cancel
				// request, whose result is expected through the link-cancelled event subscribed in
				// OnFocus.
				pGenericPopup.ShowYesCancel( sTitle ,  sMessage, OnConfirmCancelTrain,  null, Lokaki.GetText("Dialog_Button_Ok"), Lokaki.GetText("Dialog_Button_Cancel") );
			}
		}
	}

	protected void OnConfirmCancelTrain()
	{
		SingletonClass<VeteranSystemController>.GetInstance().RequestCancelTrain();
	}

	protected void OnVeteranPlayerDetailReceive( RenrenorTriggerEvent pEvent )
	{
		// Event parameters: index 0 is the veteran data, index 1 says whether graduation rewards
		// can be collected.
		VeteranPlayerData pData = pEvent.GetParam<VeteranPlayerData>(0);

		bool bCanCollect = pEvent.GetParam<bool>(1);

		if( m_pVeteranPlayerDataView != null )
		{
			m_pVeteranPlayerDataView.gameObject.SetActive(true);

			m_pVeteranPlayerDataView.SetVeteranPlayerData( pData );
		}

		if( m_buttonCollectGraduation != null )
		{
			m_buttonCollectGraduation.SetControlEnabled( bCanCollect );
		}
	}

	protected void OnVeteranPlayerRewardCollected( RenrenorTriggerEvent pEvent )
	{
		bool bSuccess = pEvent.GetParam<bool>(0);


		LoadingUtility.SetVisible( "VeteranPopupSectionRecruit.OnClickCollect" , false , false );

		// On success the button stays hidden and the popup section is refreshed; on failure the
		// button comes back so the player can try again.
		if( bSuccess )
		{
			if( m_pGraduationRewards != null )
			{
				m_pGraduationRewards.AnimateRewards();
			}

			if( m_buttonCollectGraduation != null )
			{
				m_buttonCollectGraduation.gameObject.SetActive(false);
			}

			VeteranPopup pVeteranPopup = UIPopupManager.GetPopup<VeteranPopup>(true);

			if( pVeteranPopup != null )
			{
				pVeteranPopup.UpdateSection(true);
			}
		}
		else
		{
			if( m_buttonCollectGraduation != null )
			{
				m_buttonCollectGraduation.gameObject.SetActive(true);
			}
		}
	}

	protected void OnVeteranPlayerLinkCancelled( RenrenorTriggerEvent pEvent )
	{
		// Parameter 0 tells whether the link was cancelled; only then is the section refreshed.
		bool bCancelled = pEvent.GetParam<bool>(0);

		string sMessage;

		if( bCancelled )
		{
			sMessage = Lokaki.GetText( "SocialScreen_Veteran_Cancel_Message" );

			VeteranPopup pVeteranPopup = UIPopupManager.GetPopup<VeteranPopup>(true);

			if( pVeteranPopup != null )
			{
				pVeteranPopup.UpdateSection(true);
			}
		}
		else
		{
			sMessage = Lokaki.GetText( "SocialScreen_Veteran_NotCancel_Message" );
		}

		string sPlayerName = "null";
		if( m_pVeteranPlayerDataView != null )
		{
			if( m_pVeteranPlayerDataView.GetVeteranPlayerData() != null )
			{
				sPlayerName = m_pVeteranPlayerDataView.GetVeteranPlayerData().GetName();
			}
		}

		// The name is wrapped in the light-yellow colour code and a closing [#]; with no row data
		// it reads "null".
		sMessage = sMessage.Replace("<PlayerName>" , Defs.GUI_LIGHT_YELLOW_COLOR + sPlayerName + "[#]" );	

		GenericPopup pGenericPopup = GenericPopup.Spawn();

		pGenericPopup.ShowMessage( Lokaki.GetText("Dialog_ConfirmationTitle_Generic") ,  sMessage, null , string.Empty );
	}
}
