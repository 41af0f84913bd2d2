/*
 * Fills one row of veteran-player UI from a VeteranPlayerData: the name, an optional clan block
 * with logo, the trained amount, the chat-role icon, the request state and quest progress.
 * SetVeteranPlayerData keeps the data so it can be read back later, then calls SetCompletedCount,
 * which can also be called on its own. Each serialized widget is optional and is skipped when
 * unassigned. The remove button is only exposed through GetButtonRemove.
 */
using UnityEngine;

public class VeteranPlayerDataView : AutoReferenceMonoBehaviour 
{

	[SerializeField] protected SpriteText m_labelName = null;

	[SerializeField] protected SpriteText m_labelClanName = null;

	[SerializeField] protected SpriteText m_labelTrainAmount = null;

	[SerializeField] protected SimpleSprite m_textureClanLogo = null;

	[SerializeField] protected SimpleSprite m_textureChatRole = null;

	[SerializeField] protected GameObject m_pContentClan = null;

	[SerializeField] protected UIButton m_buttonAction = null;

	[SerializeField] protected UIButton m_buttonActionCancel = null;

	[SerializeField] protected UIButton m_buttonRemove = null;

	[SerializeField] protected SpriteText m_labelRequested = null;

	[SerializeField] protected SpriteText m_labelProgress = null;

	protected System.Action<VeteranPlayerData> m_delOnClick = null;

	protected VeteranPlayerData m_pData = null;

	public void SetVeteranPlayerData( VeteranPlayerData pData )
	{

		// Stored even when null, so GetVeteranPlayerData reflects the last call; a null argument
		// leaves every widget as it was.
		m_pData = pData;

		if (pData != null) {
			
			PlayerInfo pPlayerInfo = pData.GetPlayerInfo();

			if (m_labelName != null) {
				m_labelName.Text = pPlayerInfo.GetName();
			}

			// The clan block is shown or hidden as a whole, and the clan name and logo are only
			// refreshed when the player has a clan, so a clanless player's hidden labels keep
			// older values.
			if (pPlayerInfo.HasClan()) {

				if (m_pContentClan != null) {
					m_pContentClan.SetActive (true);
				}

				if (m_labelClanName != null) {
					m_labelClanName.Text = pData.GetClanName();
				}

				if( m_textureClanLogo != null )
				{
					Texture2D pTexture = ClanIconFactory.GetClanIcon( 1 , pData.GetClanLogo() );

					m_textureClanLogo.SetTexture( pTexture );
				}
			} 
			else {
				if (m_pContentClan != null) {
					m_pContentClan.SetActive (false);
				}
			}

			int iTrainedAmount = pData.GetTrainedAmount();

			// A negative trained amount hides the label instead of showing a number; zero still
			// shows.
			if ( iTrainedAmount >= 0) 
			{
				if( m_labelTrainAmount != null )
				{
					m_labelTrainAmount.gameObject.SetActive(true);

					m_labelTrainAmount.Text = UtilityScript.ThousandFormat( iTrainedAmount );
				}
			} 
			else
			{
				if( m_labelTrainAmount != null )
				{
					m_labelTrainAmount.gameObject.SetActive(false);
				}
			}


			if( m_textureChatRole != null )
			{
				ChatRoleInfo pChatRoleInfo = pData.GetChatRoleInfo();

				Texture2D pTexture = DorvenexUtility.GetTextureForChatRole( pChatRoleInfo );

				m_textureChatRole.SetTexture( pTexture );
			}

			// IsRequested is a nullable flag: no value leaves the action button untouched and
			// hides the requested label; true hides the button and shows the label; false does the
			// reverse.
			bool bIsRequested = pData.IsRequested().HasValue;

			if( bIsRequested )
			{
				bool bEnableRequest = true;

				if( pData.IsRequested().Value )
				{
					bEnableRequest = false;
				}

				if( m_buttonAction != null )
				{
					m_buttonAction.gameObject.SetActive( bEnableRequest );
				}

				if( m_labelRequested != null )
				{
					m_labelRequested.gameObject.SetActive( !bEnableRequest );
				}
			}
			else
			{
				if( m_labelRequested != null )
				{
					m_labelRequested.gameObject.SetActive( false );
				}
			}

			SetCompletedCount( pData.GetCompletedCount() );
		}
	}

	public VeteranPlayerData GetVeteranPlayerData()
	{

		return m_pData;
	}

	/// <summary>
	/// Empty or null text hides the action button instead of showing a blank one;
	/// SetActionCancelText follows the same rule for the cancel button.
	/// </summary>
	public void SetActionText( string sText )
	{
		if( m_buttonAction != null )
		{
			if( string.IsNullOrEmpty( sText ) )
			{
				m_buttonAction.gameObject.SetActive( false );
			}
			else
			{
				m_buttonAction.gameObject.SetActive( true );

				m_buttonAction.Text = sText;
			}
		}
	}

	public void SetActionCancelText( string sText )
	{
		if( m_buttonActionCancel != null )
		{
			if( string.IsNullOrEmpty( sText ) )
			{
				m_buttonActionCancel.gameObject.SetActive( false );
			}
			else
			{
				m_buttonActionCancel.gameObject.SetActive( true );

				m_buttonActionCancel.Text = sText;
			}
		}
	}

	public void SetCompletedCount( int iCompleted )
	{
		if( m_labelProgress != null )
		{
			// Negative counts hide the label. Otherwise the text fills two placeholders: with 3
			// completed and 10 veteran quests defined, <CharAmount> takes the formatted 3 and
			// <MaxAmount> the formatted 10; missing quest data makes the maximum 0.
			if( iCompleted >= 0 )
			{
				m_labelProgress.gameObject.SetActive(true);

				VeteranQuestInfo[] pQuestInfo = GameDataReader.GetVeteranQuestInfoAll();

				int iQuestLimit = 0;
				if( pQuestInfo != null )
				{
					iQuestLimit = pQuestInfo.Length;
				}

				string sLabel = Lokaki.GetText("SocialScreen_Veteran_Progress").Replace("<CharAmount>" , UtilityScript.ThousandFormat( iCompleted )
				                                                                       ).Replace("<MaxAmount>" , UtilityScript.ThousandFormat( iQuestLimit ));

				m_labelProgress.Text = sLabel;
			}
			else
			{
				m_labelProgress.gameObject.SetActive(false);
			}
		}
	}

	public UIButton GetButtonRemove() {
		return m_buttonRemove;
	}
}
