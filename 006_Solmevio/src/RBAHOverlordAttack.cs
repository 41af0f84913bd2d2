/*
 * Replays the overlord's target choice. It reads a target id and points the queen of a
 * StoreBuilding at that unit, or clears the queen's target when the id is -1. The queen is found
 * once and kept in m_pOverlord for later actions.
 */
using UnityEngine;
using System;

using ReplaySystemAttributes;


[ReplayBattlActionHandler( ReplayBattleActionType.OVERLORD_ATTACK )]
public class RBAHOverlordAttack : ReplayBattleActionHandler
{
	//Instance vars
	AntHillQueen m_pOverlord;
	
	public RBAHOverlordAttack() : base()
	{}
	
	
	protected override void OnHandleAction ()
	{
		base.OnHandleAction ();
		
 		ReplayBattleAction eCurrentAction = m_pCurrentAction;
		ReplayRecording eCurrRecording = m_pCurrentlyPlayingRecording;
		
		int iTargetId = -1;
		try
		{
			iTargetId = GetIntParam( 0 );
		}
		catch( Exception e )
		{
			Debug.LogException(e);
		}
		
		//Target the currently living overlord
		TargetUnit( iTargetId );
	}
	
	
	//Targets the overlord to something
	private void TargetUnit( int iTargetId )
	{
		//Find the overlord
		if( m_pOverlord == null )
		{
			// The search walks ids 0, 1, 2 and up, bounded by the count of m_dFightingUnits, and
			// stops at the first StoreBuilding or subclass. A non-matching unit is reset to null
			// so that the loop goes on.
			BaseUnity pStore = null;
			int k = 0;
			while( pStore == null && k < GameWorld.GetUnitsManager().m_dFightingUnits.Count )
			{
				pStore = GameWorld.GetUnitsManager().GetFightingUnit( k++ );
				//We need to identify if it's the StoreBuilding type
				if( ( pStore.GetType( ) != typeof( StoreBuilding ) && !pStore.GetType( ).IsSubclassOf( typeof( StoreBuilding ) ) ) )
				{
					pStore = null;
				}
			}
			
			StoreBuilding pStoreCasted = (StoreBuilding) pStore;
			m_pOverlord = pStoreCasted.GetQueen( );
		}
		
		if( m_pOverlord == null )
		{
			Debug.Log("Still null here");
			return;
		}
		
		if( iTargetId == -1 )
		{
			m_pOverlord.SetTarget( null );
		}
		else
		{
			BaseUnity pTower = GameWorld.GetUnitsManager().GetFightingUnit( iTargetId );
			m_pOverlord.SetTarget( pTower );
		}
	}
}
