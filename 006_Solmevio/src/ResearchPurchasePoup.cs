using UnityEngine;
using System.Collections;


/// <summary>
/// Displays the purchase of a research.. 
/// </summary>
public class ResearchPurchasePoup : BaseQuickPurchasePopup
{
	// Lock properties
	protected ResearchBase 			m_pBuilding;

	/// <summary>
	/// Raises the click buy event.
	/// </summary>
	protected void OnClickBuy()
	{
		// If the research has already ended, closing counts as a success, so the success callback
		// still runs.
		if( m_pBuilding == null ) return;
		if( m_pBuilding.IsResearching() == false )
		{
			m_bSuccessPurchase = true;
			Close();
		}
		else if( Player.HasCash( m_iCashAmount ) )
		{			
			int iResearchTimeSecs = DorvenexUtility.TicksToSeconds( m_pBuilding.GetResearchRemainingTime() );
			
			// The SSO value decides the flow. With 0 or 2, cash is removed and the speed-up applied
			// right away, before the server answers. With 1, the server callback does both.
			int iSSO =  WebServiceHandler.GetInstance() .m_ServerDefs.GetSSO();
			
			WebServiceHandler.GetInstance().SpeedUp( iResearchTimeSecs, OnValidadeSpeedUp );
			
			if( iSSO == 0 || iSSO == 2)
			{
				Player.GetInstance().GetData().RemoveCash( m_iCashAmount );
				ConfirmSpeedUp();
			}
		}
		else
		{
			GoToShopping();
		}
	}
	
	/// <summary>
	/// Clear this instance.
	/// </summary>
	protected override void Clear ()
	{
		base.Clear ();
		m_pBuilding			= null;
	}
	
	/// <summary>
	/// Sets the building target.
	/// </summary>
	/// <param name='pBuilding'>
	/// The research building.
	/// </param>
	public void SetBuildingTarget( ResearchBase pBuilding )
	{
		m_pBuilding = pBuilding;
		if( pBuilding == null ) return;

		int iResearchTimeSecs = DorvenexUtility.TicksToSeconds( pBuilding.GetResearchRemainingTime() );		
		// The server definitions turn the remaining seconds into a premium-cash cost. The same
		// amount is used as the label text and as the needed cash.
		int iNeededCash = WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC( iResearchTimeSecs );

		System.String	sTitle = System.String.Empty;
		
		System.String	sUnitName = System.String.Empty;
		System.String	sUnitLevel = System.String.Empty;
		System.String	sTimeRemaing = System.String.Empty;
		System.String	sPriceNeeded = System.String.Empty;
		
		
		sTimeRemaing = 	UtilityScript.ThousandFormat( iNeededCash,false);
		
		// The colored text
		if( m_pBuilding is ResearchCenter )
		{
			Color		newColor = Defs.GUI_LIGHT_YELLOW_COLOR;
			ResearchCenter	pResearchCenter = (ResearchCenter)m_pBuilding;
			EnemyType	eEnemyReseraching = pResearchCenter.GetResearchingEnemy();
			// The level shown is the one being researched, which is the current bot level plus
			// one.
			int			iLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel( eEnemyReseraching ) + 1;

			sUnitName = newColor + DorvenexUtility.EnemyTypeToString( eEnemyReseraching ) + "[#]";
			sUnitLevel = newColor + DorvenexUtility.ToLevelFormat( iLevel, -1)  + "[#]";
		}
		
		Color	rColor = DorvenexUtility.GetResourceColor( RESOURCE_TYPE.Cash );
		sPriceNeeded = rColor + sTimeRemaing + "[#]";
	
	
		sTitle = Lokaki.GetText( 314 ).Replace( "<UnitName>", sUnitName ).Replace( "<UnitLevel>", sUnitLevel );
		m_labelDescriptionBottom.Text = Lokaki.GetText( 419 ).Replace("<Price>", sPriceNeeded);
		
		m_labelDescriptionUpper.Text = sTitle;
		
		// set price
		SetNeededCash( iNeededCash );
		SetPrice( iNeededCash );
		
		UpdateContainers();
	}
	
	/// <summary>
	/// Sets the AT reseach center
	/// </summary>
	public void	SetDefaultTarget()
	{
		ResearchCenter	pResearchCenter = BuildingsInfoManager.GetInstance().GetFirstBuilding<ResearchCenter>( BUILDING_TYPE.ResearchCenter );
		// Assumes a research center exists. The "researching" state is what decides whether there is
		// anything to show.
		if( pResearchCenter.IsResearching()  )
		{
			SetBuildingTarget( pResearchCenter );
		}
		else
		{
			Debug.LogError("No reserach going on.. nothing to show in ResearchPurchasePoup", gameObject );
		}
	}
	

	/// <summary>
	/// Confirms the speed up.
	/// </summary>
	protected	void	ConfirmSpeedUp()
	{
		ResearchBase pResearch = m_pBuilding;
		if( pResearch.IsResearching() )
		{	
			// The research is finished only if it is still running. The popup closes as a success
			// in either case.
			pResearch.FinishCurrentResearch();
		}
		m_bSuccessPurchase = true;
		Close();
	}
	
	
	/// <summary>
	/// Callback when the server requests to speedup
	/// </summary>
	/// <param name='passed'>
	///	Number of update to that object
	/// </param>
	/// <param name='action'>
	/// Action of the speed up - IN this case COmplete_Upgrade
	/// </param>
	/// <param name='result'>
	/// OK / NOK the result...
	/// </param>
	/// <param name='resultJson'>
	/// New Values of the cash
	/// </param>
	private void OnValidadeSpeedUp( int passed, string action, string result, JsonObjectHelper resultJson )
	{
		int iSSO =  WebServiceHandler.GetInstance() .m_ServerDefs.GetSSO();

		if( iSSO == 1 )
		{
			System.Collections.Hashtable resultValues = resultJson.GetHastable("result");
			// The server's "new_value" is taken as the new cash total and must parse as an int.
			// passed == 0 updates the cash only, without finishing the research.
			int newCash = int.Parse(resultValues[ "new_value" ].ToString() );
			
			if( passed == 0)
			{
				Player.GetInstance().GetData().SetCash( newCash );	
			}
			else
			{
				Player.GetInstance().GetData().SetCash( newCash );
				ConfirmSpeedUp();
			}
		}
	}
}
