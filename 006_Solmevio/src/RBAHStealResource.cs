/*
 * Replays a resource theft by reading the stolen amount and the resource type and passing both to
 * the replay HUD's SetStolenResource.
 */
using UnityEngine;
using System;

using ReplaySystemAttributes;


[ReplayBattlActionHandler( ReplayBattleActionType.STEAL_RESOURCE )]
public class RBAHStealResource : ReplayBattleActionHandler
{
	//Instance vars
	ReplayHudController m_pReplayUI;
	
	public RBAHStealResource() : base()
	{}
	
	
	protected override void OnHandleAction()
	{
		base.OnHandleAction();
 		
		ReplayBattleAction pCurrentAction = m_pCurrentAction;
		ReplayRecording pCurrRecording = m_pCurrentlyPlayingRecording;
		
		int iStealAmount = -1;
		RESOURCE_TYPE eType = RESOURCE_TYPE.Undefined;
		
		try{
			iStealAmount = GetIntParam( 0 );
			eType = GetEnumParam <RESOURCE_TYPE>( 1 );
		}catch( Exception e )
		{
			Debug.LogException(e);
		}
		
		StealResource( iStealAmount, eType );
	}
	
	
	//Steals a resource and mutates the UI accordingly
	private void StealResource( int iStealAmount, RESOURCE_TYPE eType )
	{
		//Find the replay UI
		if( m_pReplayUI == null )
		{
			// The panel is looked up only while the cached reference is null. If it is missing,
			// the error is logged and this action's amount is dropped, and the next action retries
			// the lookup.
			ReplayHudController pReplayUI = PanelControllerBase.GetPanel<ReplayHudController>();
			if( pReplayUI == null )
			{
				Debug.LogError( "Could not find the Replay UI." );
				return;
			}
			
			m_pReplayUI = pReplayUI;
		}
		
		
		m_pReplayUI.SetStolenResource( iStealAmount, eType );
	}
}
