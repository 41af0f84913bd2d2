/*
 * Replays a recorded order for a BaseEnemy unit: it reads the actor id, an optional target id and
 * two positions from the current action, then attacks, moves toward a point, or idles. Each path
 * looks up the actor through the units manager and throws, naming the recording site, when the
 * unit is missing or is neither BaseEnemy nor a subclass. The attack and move paths first snap the
 * actor to the recorded start position, so the replayed order begins where the recorded one did.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using ReplaySystemAttributes;


[ReplayBattlActionHandler( ReplayBattleActionType.ATTACK_MOVE_UNIT )]
public class RBAHAttackMoveUnit : ReplayBattleActionHandler
{
	public RBAHAttackMoveUnit() : base()
	{
	}
	
	
	protected override void OnHandleAction()
	{
		base.OnHandleAction();
		
 		ReplayBattleAction eCurrentAction = m_pCurrentAction;
		
		int iPlayerBattleId = (int)-1;
		int iEnemyBattleId = (int)-1;
		Vector3 vPositionToMoveTo = Vector3.zero * -99999;
		Vector3 vPositionToMoveFrom = Vector3.zero * -99999;
		// If a read throws, the exception is logged and the later reads are skipped, so those
		// values keep their initial defaults and the dispatch below still runs.
		try {
			iPlayerBattleId = GetIntParam( 0 );
			iEnemyBattleId = GetIntParam( 1 );
			vPositionToMoveTo = GetVector3Param( 2 );
			vPositionToMoveFrom = GetVector3Param( 3 );
		} catch( Exception e ) {
			Debug.LogException(e);
		}

		//we need a position
		if( iEnemyBattleId == -1 && vPositionToMoveTo != Vector3.zero * -99999 )
		{
			MoveUnitTo( iPlayerBattleId, vPositionToMoveTo, vPositionToMoveFrom );
		}
		else if( iEnemyBattleId != -1 )
		{
			AttackUnit( iPlayerBattleId, iEnemyBattleId, vPositionToMoveFrom );
		}
		else
		{
			WaitInPosition( iPlayerBattleId );
		}
	}


	protected void AttackUnit( int pActorDuringBattleID, int pTargetBattleID, Vector3 vPositionToMoveFrom )
	{
		UnitsManager pUM = GameWorld.GetUnitsManager();
		BaseUnity pActor = null;
		BaseUnity pTarget = null;
		// Only KeyNotFoundException is caught. If the actor lookup throws, the target lookup is
		// skipped too, and the null checks below report the missing unit.
		try{
			pActor = pUM.GetFightingUnit( pActorDuringBattleID );
			pTarget = pUM.GetFightingUnit( pTargetBattleID );		
		}catch( KeyNotFoundException knfe )
		{
			Debug.LogError( knfe.Message );
		}

		if( pActor == null )
		{
			throw new System.Exception( "Attacking unit not found! Check that the recording is correct at BaseEnemy:SetDestination()." );
		}

		// This passes for BaseEnemy itself or any derived type, so the cast below always succeeds.
		if( ( pActor.GetType( ) != typeof( BaseEnemy ) && !pActor.GetType( ).IsSubclassOf( typeof(BaseEnemy) ) ) )
		{
			throw new System.Exception( "Attacking unit is not of type BaseEnemy! Check that the recording is correct at BaseEnemy:SetDestination()." );
		}

		if( pTarget == null )
		{
			throw new System.Exception( "Target unit not found! Check that the recording is correct at BaseEnemy:SetDestination()." );
		}

		BaseEnemy pEnemy = (BaseEnemy) pActor;
		pEnemy.transform.position = vPositionToMoveFrom;

		// The target unit is wrapped in a TargetUnit and handed to FINDAction, the same entry
		// point the move path feeds with a position.
		TargetUnit pTargetUnit = new TargetUnit();
		pTargetUnit.SetTarget( pTarget );

		pEnemy.FINDAction( pTargetUnit );
	}


	protected void MoveUnitTo( int pActorDuringBattleID, Vector3 pPositionToMove, Vector3 pPositionToMoveFrom )
	{
		UnitsManager pUM = GameWorld.GetUnitsManager();
		BaseUnity pActor = pUM.GetFightingUnit( pActorDuringBattleID );
		if( pActor == null )
		{
			throw new System.Exception( "Moving unit not found! Check that the recording is correct at BaseEnemy:OnFinishSearchAction()." );
		}

		if( ( pActor.GetType( ) != typeof( BaseEnemy ) && !pActor.GetType( ).IsSubclassOf( typeof(BaseEnemy) ) ) )
		{
			throw new System.Exception( "Moving unit is not of type BaseEnemy! Check that the recording is correct at BaseEnemy:OnFinishSearchAction()." );
		}
		
		BaseEnemy pEnemy = (BaseEnemy) pActor;
		pEnemy.transform.position = pPositionToMoveFrom;

		TargetUnit pTargetPosition = new TargetUnit();
		pTargetPosition.SetPosition( pPositionToMove, pActor.GetColliderRadius() );

		// The stun is cleared and DONOTHINGAction runs before FINDAction, so the find order
		// reaches a unit whose stun flag is already off.
		if( pEnemy.CanStartSeek() == false )
		{
			//we need to kill the repel status
			pEnemy.SetIsStunned( false, 0.0f );
			pEnemy.DONOTHINGAction();
		}
		pEnemy.FINDAction( pTargetPosition );

		
	}


	/// <summary>
	/// No position is applied on this path; the unit only receives DONOTHINGAction.
	/// </summary>
	protected void WaitInPosition( int pActorDuringBattleID )
	{
		UnitsManager pUM = GameWorld.GetUnitsManager();
		BaseUnity pActor = pUM.GetFightingUnit( pActorDuringBattleID );
		if( pActor == null )
		{
			throw new System.Exception( "Moving unit not found! Check that the recording is correct at BaseEnemy:SetDestination()." );
		}
		
		if( ( pActor.GetType( ) != typeof( BaseEnemy ) && !pActor.GetType( ).IsSubclassOf( typeof(BaseEnemy) ) ) )
		{
			throw new System.Exception( "Moving unit is not of type BaseEnemy! Check that the recording is correct at BaseEnemy:SetDestination()." );
		}
		
		BaseEnemy pEnemy = (BaseEnemy) pActor;
		pEnemy.DONOTHINGAction( );
	}
}
