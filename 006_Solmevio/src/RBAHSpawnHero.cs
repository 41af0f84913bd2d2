/*
 * Replays the attacking hero's spawn. It reads the position and the per-skill JSON, moves the
 * first TroopsManager spawn point there, spawns the hero and starts the battle if it has not
 * started. It then loads the recorded attributes into the hero's skills by index and raises
 * OnReplayHeroSpawned.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using ReplaySystemAttributes;


[ReplayBattlActionHandler( ReplayBattleActionType.SPAWN_HERO )]
public class RBAHSpawnHero : ReplayBattleActionHandler
{
	public RBAHSpawnHero() : base()
	{
	}


	protected override void OnHandleAction()
	{
		base.OnHandleAction();
 		
		ReplayBattleAction pCurrAction = m_pCurrentAction;
		
		Vector3 vPosition = Vector3.zero;
		List<string> pSkillDataJson = new List<string>();

		try{
			vPosition = GetVector3Param( 0 );
			pSkillDataJson = GetListParam<string>( 1 );
		}catch( Exception e )
		{
			Debug.LogException(e);
			Debug.Log("Failed to read the position to spawn the hero. Spawning at: " + vPosition + " instead.");	
		}

		List<UnitData> pSkillData = new List<UnitData>( );
		if(pSkillDataJson.Count > 0)
		{
			for( var i = 0; i < pSkillDataJson.Count ; i++)
			{
				var skillData = new UnitData();
				skillData.FromJson(pSkillDataJson[i]);
				pSkillData.Add(skillData);
			}		
		}

		SpawnHero( vPosition, pSkillData );
	}

	
	protected void SpawnHero( Vector3 vPosition, List<UnitData> lSkillData )
	{
		TroopsManager.GetInstance( ).m_spawnPoints[ 0 ].transform.position = vPosition;
		TroopsManager.GetInstance( ).SpawnHero( vPosition );

		//start the battle
		if( BattleInspector.GetInstance( ).IsBattleStarted( ) == false )
		{
			BattleInspector.GetInstance( ).StartBattle( );
		}

		BaseHero pCurrentHero = TroopsManager.GetInstance().GetHero();
		List<BaseSkill> skills = pCurrentHero.GetSkills( );
		for( int i = 0; i < skills.Count; i ++)
		{
			skills[i].LoadAttributes(lSkillData[i]);
		}
		
		RenrenorTriggerManager.TriggerEvent( RenrenorTriggerManager.EVENT.OnReplayHeroSpawned );

	}
}
