/*
 * Replays a troop spawn. It reads the enemy type, amount, position and the battle id of the
 * spawned unit, moves spawn point 0 to the position and spawns through TroopsManager. It then
 * reports the army change, starts the battle if needed, and finally loads that type's recorded
 * UnitData into the unit with the given id.
 */
using UnityEngine;
using System;

using ReplaySystemAttributes;


[ReplayBattlActionHandler( ReplayBattleActionType.SPAWN_TROOP )]
public class RBAHSpawnTroop : ReplayBattleActionHandler
{
	public RBAHSpawnTroop() : base()
	{
	}


	protected override void OnHandleAction()
	{
		base.OnHandleAction();
 		
		ReplayBattleAction pCurrAction = m_pCurrentAction;
		
		EnemyType eType = EnemyType.NotUsed4;
		Vector3 vPosition = Vector3.zero;
		int iAmount = -1;
		int iBattleId = -1;

		try{
			eType = GetEnumParam<EnemyType>( 0 );
			iAmount = GetIntParam( 1 );
			vPosition = GetVector3Param( 2 );
			iBattleId = GetIntParam( 3 );
		}catch( InvalidCastException icexc )
		{
			Debug.LogException( icexc );	
			Debug.Log("Failed to cast: " + icexc.Source );
		}

		SpawnTroop( eType, vPosition , iAmount , iBattleId );
	}

	
	protected void SpawnTroop( EnemyType eType, Vector3 vPosition, int iAmount, int iBattleId  )
	{
		System.Object pSpawnRecord = m_pCurrentlyPlayingRecording.m_dEnemyTypesUnitData[eType.ToString()];
		UnitData pData = ( UnitData )pSpawnRecord;
		
		TroopsManager.GetInstance( ).m_spawnPoints[ 0 ].transform.position = vPosition;

		TroopsManager.GetInstance( ).SpawnTroop( eType, iAmount, vPosition );

		// Passes true for the spawned troops, while RBAHUnitDestroyed passes false with an amount
		// of 1 to remove a killed unit.
		RenrenorTriggerManager.TriggerEvent(
			RenrenorTriggerManager.EVENT.OnReplayArmyChanged,
			eType,
			pData.GetLevel( ),
			iAmount, 
			true
		);

		//start the battle
		if( BattleInspector.GetInstance( ).IsBattleStarted( ) == false )
		{
			BattleInspector.GetInstance( ).StartBattle( );
		}

		GameWorld.GetUnitsManager().GetFightingUnit( iBattleId ).LoadAttributes( pData );
	}
}
