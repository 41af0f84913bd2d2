/*
 * Replays a spawn of defending troops. It reads the factory id, enemy type, level, amount and
 * position, and takes the type's UnitData from the recording's m_dDefensorTypesUnitData, keyed by
 * the enum's name. It then calls SpawnGenericUnity on the factory, which must be a DefensorFactory
 * or subclass; otherwise an exception names the recording site.
 */
using UnityEngine;
using System;

using ReplaySystemAttributes;


[ReplayBattlActionHandler( ReplayBattleActionType.SPAWN_DEFENDER )]
public class RBAHSpawnDefensorTroop : ReplayBattleActionHandler
{
	public RBAHSpawnDefensorTroop() : base()
	{
	}


	protected override void OnHandleAction()
	{
		base.OnHandleAction();
 		
		ReplayBattleAction pCurrAction = m_pCurrentAction;
		
		int iSpawnerBattleId = -1;
		EnemyType eType = EnemyType.NotUsed4;
		int iDefensorLevel = -1;
		int iAmount = -1;
		Vector3 vPosition = Vector3.zero;
		UnitData pData = new UnitData();

		// Only InvalidCastException is caught. When one occurs, the later reads and the UnitData
		// lookup are skipped, so pData stays the fresh UnitData created above.
		try{
			iSpawnerBattleId = GetIntParam( 0 );
			eType = GetEnumParam<EnemyType>( 1 );
			iDefensorLevel = GetIntParam( 2 );
			iAmount = GetIntParam( 3 );
			vPosition = GetVector3Param( 4 );
			pData = (UnitData)m_pCurrentlyPlayingRecording.m_dDefensorTypesUnitData[eType.ToString()];
		}catch( InvalidCastException icexc )
		{
			Debug.LogException( icexc );	
			Debug.Log("Failed to cast: " + icexc.Source );
		}
		
		SpawnDefensor( iSpawnerBattleId, eType, iDefensorLevel, iAmount, vPosition, pData );
	}


	protected void SpawnDefensor( int iSpawnerBattleId, EnemyType eType, int iDefensorLevel, int iAmount, Vector3 vPosition, UnitData pData  )
	{
		BaseUnity pUnity = GameWorld.GetUnitsManager().GetFightingUnit( iSpawnerBattleId );
		
		if( ( pUnity.GetType( ) != typeof( DefensorFactory ) && !pUnity.GetType( ).IsSubclassOf( typeof(DefensorFactory) ) ) )
		{
			throw new System.Exception( "Spawner Unit is not of type DefensorFactory! Check that the recording is correct at DefensorFactory:SpawnGenericUnity(...)." );
		}
		DefensorFactory pSpawner = ( DefensorFactory )pUnity;
		pSpawner.SpawnGenericUnity(eType, iDefensorLevel, iAmount, vPosition, pData);

	}
}
