/*
 * Replays the spawn of a defending hero from a HeroesHall. The hero's UnitData and HeroInfo come
 * from fields on the recording. The action supplies the spawner id, the team and one JSON string
 * per skill, and each string is parsed into a UnitData. SpawnDefensorHero enables the hall's spawn
 * flag, spawns the hero, turns off its HUD interaction, loads each skill's recorded attributes and
 * then resets the flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using ReplaySystemAttributes;


[ReplayBattlActionHandler( ReplayBattleActionType.SPAWN_DEFENDER_HERO )]
public class RBAHSpawnDefensorHero : ReplayBattleActionHandler
{
	public RBAHSpawnDefensorHero() : base()
	{
	}


	protected override void OnHandleAction()
	{
		base.OnHandleAction();
 		
		ReplayBattleAction pCurrAction = m_pCurrentAction;
		ReplayRecording pRecording = m_pCurrentlyPlayingRecording;
		
		int iSpawnerBattleId = -1;
		TeamType eTeam = TeamType.NONE;
		List<string> pSkillDataJson = new List<string>();
		UnitData pHeroData = pRecording.m_pSpawnDefensorHeroUnitData;
		HeroInfo pHeroData_2 = pRecording.m_pSpawnDefensorHeroInfo;

		// Only InvalidCastException is caught here; any other exception from these reads leaves
		// the handler.
		try{
			iSpawnerBattleId = GetIntParam( 0 );
			eTeam = GetEnumParam<TeamType>( 1 );
			pSkillDataJson = GetListParam<string>( 2 );
		}catch( InvalidCastException icexc )
		{
			Debug.LogException( icexc );	
			Debug.Log("Failed to cast: " + icexc.Source );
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
		
		
		SpawnDefensorHero( iSpawnerBattleId, eTeam, pHeroData, pHeroData_2, pSkillData );
	}


	protected void SpawnDefensorHero( int iSpawnerBattleId, TeamType eTeam, UnitData pHeroData, HeroInfo pHeroInfo, List<UnitData> lSkillData  )
	{

		UnitsManager pUM = GameWorld.GetUnitsManager();
		BaseUnity pUnity = pUM.GetFightingUnit( iSpawnerBattleId );
		
		if( ( pUnity.GetType( ) != typeof( HeroesHall ) && !pUnity.GetType( ).IsSubclassOf( typeof(HeroesHall) ) ) )
		{
			throw new System.Exception( "Spawner Unit is not of type HeroesHall! Check that the recording is correct at HeroesHall:SpawnDefenderHero()." );
		}
		HeroesHall pSpawner = ( HeroesHall )pUnity;
		
		pSpawner.SetShouldSpawnDefenderHero( true );
		pSpawner.SpawnDefenderHero( pHeroData, pHeroInfo, eTeam );
		pSpawner.GetSpawnedDefensorHero( ).SetHUDInteraction(false);
		
		List<BaseSkill> skills = pSpawner.GetSpawnedDefensorHero( ).GetSkills( );
		// Skill i receives recorded entry i. The recorded list must follow the order GetSkills
		// returns and must be at least as long.
		for( int i = 0; i < skills.Count; i ++)
		{
			skills[i].LoadAttributes(lSkillData[i]);
		}
		
		pSpawner.SetShouldSpawnDefenderHero( false );
	}
}
