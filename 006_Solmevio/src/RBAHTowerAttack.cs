/*
 * Replays a tower's target change. It reads the tower's battle id and the target id, requires the
 * unit to be a BaseTower or subclass, and calls SetTarget with the target unit, or with null when
 * the target id is -1.
 */
using UnityEngine;
using System;

using ReplaySystemAttributes;


[ReplayBattlActionHandler( ReplayBattleActionType.TOWER_ATTACK )]
public class RBAHTowerAttack : ReplayBattleActionHandler
{
	public RBAHTowerAttack() : base()
	{}
	
	
	protected override void OnHandleAction()
	{
		base.OnHandleAction();
 		
		ReplayBattleAction eCurrentAction = m_pCurrentAction;
		ReplayRecording eCurrRecording = m_pCurrentlyPlayingRecording;
		
		int iAttackTowerId = -1;
		int iTargetId = -1;
		// If the target read throws, iTargetId keeps -1, so the tower's target is cleared rather
		// than set.
		try
		{
			iAttackTowerId = GetIntParam( 0 );
			iTargetId = GetIntParam( 1 );
		}catch( Exception eException )
		{
			Debug.LogException(eException);
		}
		TargetUnit( iAttackTowerId, iTargetId );
	}
	
	//Targets a unit
	private void TargetUnit( int iTowerId, int iTargetId )
	{
		BaseUnity pEnemy = GameWorld.GetUnitsManager().GetFightingUnit( iTowerId );
		
		if( ( pEnemy.GetType( ) != typeof( BaseTower ) && !pEnemy.GetType( ).IsSubclassOf( typeof(BaseTower) ) ) )
		{
			throw new System.Exception( "Spawner Unit is not of type BaseTower! Check that the recording is correct at BaseTower:SetTarget(...)." );
		}
		BaseTower pTower = ( BaseTower )pEnemy;
		
		if( iTargetId == -1 )
		{
			pTower.SetTarget( null );
			return;
		}
		
		BaseUnity target = GameWorld.GetUnitsManager().GetFightingUnit( iTargetId );
		pTower.SetTarget( target );
	}
}
