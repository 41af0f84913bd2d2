/*
 * Replays a hero's skill use. The action gives the skill type, the hero's battle id, and the
 * hero's position and rotation; some skill types carry extra payload from parameter 4 on. At
 * construction, methods tagged with SpecificSkillHandlerAttribute are bound into a dictionary
 * keyed by skill type. UseSkill finds the skill, restores the hero's transform, runs the matching
 * payload handler, and only then triggers or force-uses the skill.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;

using ReplaySystemAttributes;

namespace ReplaySystemAttributes
{
		/// <summary>
		/// Marks a method of RBAHSkillUsed as the payload handler for one SkillType. The method
		/// must fit Action&lt;BaseSkill, SkillType&gt;.
		/// </summary>
		[AttributeUsage( AttributeTargets.Method )]
		public class SpecificSkillHandlerAttribute : System.Attribute
		{
			public SkillType m_pHandledType;

			public SpecificSkillHandlerAttribute( SkillType pType )
			{
				m_pHandledType = pType;
			}
		}
}


[ReplayBattlActionHandler( ReplayBattleActionType.SKILL_USED )]
public class RBAHSkillUsed : ReplayBattleActionHandler
{
	private Dictionary<SkillType, System.Action<BaseSkill, SkillType>> m_dSpecificSkillHandlers = new Dictionary<SkillType, System.Action<BaseSkill, SkillType>>( );


	public RBAHSkillUsed() : base()
	{
		Type pType = this.GetType( );
		
		// NonPublic is included so that protected handlers such as OnPaybackTriggered are found.
		MethodInfo[] methods = pType.GetMethods( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy );
		
		foreach( MethodInfo eMethod in methods )
		{
			SpecificSkillHandlerAttribute[] eAttributes = eMethod.GetCustomAttributes( typeof(SpecificSkillHandlerAttribute), true ) as SpecificSkillHandlerAttribute[];

			if( eAttributes.Length > 0 )
			{
				SpecificSkillHandlerAttribute eAttribute = eAttributes[0];
				
				//At this point, we have a method that we can straight up call, so add it to the handler list
				m_dSpecificSkillHandlers.Add( eAttribute.m_pHandledType, (System.Action<BaseSkill, SkillType>) Delegate.CreateDelegate( typeof(System.Action<BaseSkill, SkillType>), this, eMethod ) );
			}
		}
	}
	

	protected override void OnHandleAction()
	{
		base.OnHandleAction();
 		
		ReplayBattleAction eCurrentAction = m_pCurrentAction;
		
		SkillType eType = SkillType.NOT_DEFINED;
		int iPlayerBattleId = -1;
		Vector3 vHeroPosition = Vector3.one * 9999999.0f;
		Vector3 vHeroRotation = Vector3.one * 9999999.0f;
		try{
			eType = GetEnumParam<SkillType>( 0 );
			iPlayerBattleId = GetIntParam( 1 );
			vHeroPosition = GetVector3Param( 2 );
			vHeroRotation = GetVector3Param( 3 );
		}catch( Exception e )
		{
			Debug.LogException(e);
			Debug.Log("Failed to cast: " + e.Source );
		}
		UseSkill( eType, iPlayerBattleId, vHeroPosition, vHeroRotation );
	}


	protected void UseSkill( SkillType eType, int pDuringBattle, Vector3 vHeroPosition, Vector3 vHeroRotation )
	{
		UnitsManager pUM = GameWorld.GetUnitsManager();
		BaseUnity pHeroUnity = pUM.GetFightingUnit( pDuringBattle );
		
		if( !pHeroUnity.GetType().IsSubclassOf( typeof( BaseHero ) ) )
		{
			throw new System.Exception( "User unit is not a Hero! Check that the recording is correct at BaseSkillView:OnClick()." );
		}

		BaseHero pHero = ( BaseHero ) pHeroUnity;
		BaseSkill pSkillToUse = pHero.GetSkill( eType );

		//Try and find it on a wrapper
		if( pSkillToUse == null )
		{
			// When the hero has no direct skill of this type, each SkillWrapperBase among its
			// skills is searched for a ConsumableSkill of that type. The first match wins, and
			// only its wrapper gets OnSkillBecameAvailable.
			List<BaseSkill> skills = pHero.GetSkills( );
			
			foreach( BaseSkill skill in skills )
			{
				if( skill is SkillWrapperBase )
				{
					SkillWrapperBase eWrapper = (SkillWrapperBase) skill;
					bool pNotContinue = false;
					foreach( ConsumableSkill insideSkill in eWrapper.GetSkills( ) )
					{
						if( insideSkill.GetSkillType( ) == eType )
						{
							pSkillToUse = insideSkill;
							pNotContinue = true;
							break;
						}
					}
					
					if( pNotContinue )
					{
						eWrapper.OnSkillBecameAvailable( );
						break;
					}
				}
			}
		}
		
		
		//If there is no matching skill type found, we cannot continue
		if( pSkillToUse == null )
		{
			throw new System.Exception( "Hero does not have a skill of type: " + eType );
		}

		//replicate the pre-useage
		pHero.transform.position = vHeroPosition;
		pHero.transform.eulerAngles = vHeroRotation;
		
		//Switch to searching for skills with payload
		SkillType eUsedSkillType = pSkillToUse.GetSkillType( );
		// The handler runs before the trigger below, so the skill already holds its payload
		// targets when it fires.
		if( m_dSpecificSkillHandlers.ContainsKey( eUsedSkillType ) )
		{
			m_dSpecificSkillHandlers[ eUsedSkillType ].Invoke( pSkillToUse, eUsedSkillType );
		}
		
		// A TriggerableSkill goes through OnTriggerSkill; every other skill runs through ForceUse.
		if( pSkillToUse is TriggerableSkill )
		{
			( ( TriggerableSkill )pSkillToUse ).OnTriggerSkill( );
		}
		else
		{
			pSkillToUse.ForceUse();
		}
	}
	
	[SpecificSkillHandler( SkillType.PAYBACK )]
	protected void OnPaybackTriggered( BaseSkill pSkillToUse, SkillType pSkillType )
	{
		UnitsManager pUM = GameWorld.GetUnitsManager();
		// Each entry is turned into an int through its string form, so a boxed 12 and the string
		// "12" both resolve to unit 12.
		ArrayList pAffectedUnityIds = GetArrayListParam( 4 );
		BaseUnity[] pAffectedEnemies = new BaseUnity[pAffectedUnityIds.Count ];
		
		for( int i = 0; i < pAffectedEnemies.Length; i++ ) 
		{
			int iId = int.Parse( pAffectedUnityIds[i].ToString());
			pAffectedEnemies[i] = pUM.GetFightingUnit( iId );	
		}
		
		SkillPayBack pSkillToRun = pSkillToUse as SkillPayBack;
		pSkillToRun.SetAffectedEnemies( pAffectedEnemies );
	}
	
	[SpecificSkillHandler( SkillType.SidedStrike )]
	protected void OnSidedStrikeUsed( BaseSkill pSkillToUse, SkillType pSkillType )
	{
		// Unlike Payback, these ids are passed on as ints and are not resolved to units here.
		ArrayList pAffectedEnemyIds = GetArrayListParam( 4 );
		List<int> lTargetIds = new List<int>( );
		
		foreach( var vId in pAffectedEnemyIds )
		{
			lTargetIds.Add( int.Parse( vId.ToString( ) ) );
		}
		
		SkillSidedStrike skillToRun = ( SkillSidedStrike )pSkillToUse;
		skillToRun.SetTargets( lTargetIds );
	}
	
	[SpecificSkillHandler( SkillType.VODOO )]
	protected void OnVodooTriggered( BaseSkill pSkillToUse, SkillType pSkillType )
	{
		UnitsManager pUM = GameWorld.GetUnitsManager();
		// The Vodoo payload is a single unit id at parameter 4 rather than a list.
		int pAffectedUnityId = GetIntParam( 4 );
		BaseUnity pAffectedEnemy = pUM.GetFightingUnit( pAffectedUnityId );
		SkillVodoo pSkillToRun = pSkillToUse as SkillVodoo;
		pSkillToRun.SetTarget( pAffectedEnemy as BaseEnemy );
	}
}
