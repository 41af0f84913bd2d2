/*
 * Newcomer tab: lists candidate veterans, filtered by the search text, and sends a link request
 * for the row whose action button is clicked.
 */
using UnityEngine;

public class VeteranPopupSectionNewComer : VeteranPopupSectionBase 
{

	public override void OnFocus() 
	{
		base.OnFocus();

		// An empty filter asks for the unfiltered list; OnCommitTextField repeats the request with
		// the committed text.
		SingletonClass<VeteranSystemController>.GetInstance().RequestVeteranList(string.Empty);

		SetScrollListVisible( true );

		SetTextFieldVisible( true );

		SetRequestVisible( true );

		SetActionLabel( Lokaki.GetText("player_veteran_request") );

	}

	public override void OnClickPlayerActtion(VeteranPlayerDataView pDataView) 
	{
		base.OnClickPlayerActtion(pDataView);

		if( pDataView != null )
		{
			VeteranPlayerData pData = pDataView.GetVeteranPlayerData();

			if( pData != null )
			{
				// The name comes from m_pLatestPlayerAction, which the base call has just set to
				// this same row's data.
				SingletonClass<VeteranSystemController>.GetInstance().RequestLink( pData.GetId() , m_pLatestPlayerAction.GetName() );
			}
		}
	}

	public override void OnCommitTextField (string sText) 
	{
		base.OnCommitTextField (sText);

		SingletonClass<VeteranSystemController>.GetInstance().RequestVeteranList( sText );
	}
}
