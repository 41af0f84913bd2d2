/*
 * Replays a unit's destruction. At construction, methods tagged with SpecificUnitHandlerAttribute
 * are bound into a dictionary keyed by type. DestroyUnit looks up the unit by its battle id, runs
 * every handler whose key is the unit's type or one of its base types, and then kills the unit.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;

using ReplaySystemAttributes;

namespace ReplaySystemAttributes
{
		/// <summary>
		/// Binds a handler method to a BaseUnity type, and the constructor rejects any other type.
		/// Attribute instances are created when GetCustomAttributes runs, so that exception
		/// surfaces in the RBAHUnitDestroyed constructor.
		/// </summary>
		[AttributeUsage( AttributeTargets.Method )]
		public class SpecificUnitHandlerAttribute : System.Attribute
		{
			public Type m_pHandledType;

			public SpecificUnitHandlerAttribute( Type pType )
			{
				if( pType != typeof( BaseUnity ) && !pType.IsSubclassOf( typeof( BaseUnity ) ) )
				{
					throw new System.Exception( "Impossible to handle type: " + pType.Name );
				}

				m_pHandledType = pType;
			}
		}
}


[ReplayBattlActionHandler( ReplayBattleActionType.UNIT_DESTROYED )]
public class RBAHUnitDestroyed : ReplayBattleActionHandler
{
	private Dictionary<Type, System.Action<BaseUnity>> m_dSpecificUnitHandlers = new Dictionary<Type, System.Action<BaseUnity>>( );

	public RBAHUnitDestroyed() : base()
	{
		Type pType = this.GetType( );
		
		MethodInfo[] methods = pType.GetMethods( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy );
		
		foreach( MethodInfo eMethod in methods )
		{
			SpecificUnitHandlerAttribute[] eAttributes = eMethod.GetCustomAttributes( typeof(SpecificUnitHandlerAttribute), true ) as SpecificUnitHandlerAttribute[];

			if( eAttributes.Length > 0 )
			{
				SpecificUnitHandlerAttribute eAttribute = eAttributes[0];
				
				//At this point, we have a method that we can straight up call, so add it to the handler list
				m_dSpecificUnitHandlers.Add( eAttribute.m_pHandledType, (System.Action<BaseUnity>) Delegate.CreateDelegate( typeof(System.Action<BaseUnity>), this, eMethod ) );
			}
		}
	}

	
	protected override void OnHandleAction()
	{
		base.OnHandleAction();
 		
		ReplayBattleAction pCurrAction = m_pCurrentAction;

		int iUnitBattleId = -1;
		try{
			iUnitBattleId = GetIntParam( 0 );
		}catch( Exception e )
		{
			Debug.LogException(e);
			Debug.Log( "Failed to read the battle Id for the unit. Check that the recording is correct at BaseUnity:Kill()." );
		}

		DestroyUnit( iUnitBattleId );
	}

	
	protected void DestroyUnit( int pBattleId )
	{
		UnitsManager pUM = GameWorld.GetUnitsManager();
		BaseUnity pUnityToDestroy = pUM.GetFightingUnit( pBattleId );
		
		if( pUnityToDestroy == null )
		{
			throw new System.Exception( "Unit not found! Check that the recording is correct at BaseUnity:Kill()." );
		}
		
		//Switch to searching for a specific unit handler
		foreach( var kvpUnityType in m_dSpecificUnitHandlers )
		{
			if(  pUnityToDestroy.GetType() == kvpUnityType.Key || pUnityToDestroy.GetType().IsSubclassOf( kvpUnityType.Key ) )
			{
				kvpUnityType.Value.Invoke( pUnityToDestroy );
			}
		}
		
		pUnityToDestroy.Kill( null ); //null, so it will not be animated
	}
	
	[SpecificUnitHandler( typeof( BaseEnemy ) )]
	protected void OnEnemyKill( BaseUnity pUnitToDestroy )
	{
		// A hero raises only OnReplayHeroDestroyed. Any other enemy raises an army change only
		// when its team is TEAM_1.
		if ( pUnitToDestroy is BaseHero)
		{
			RenrenorTriggerManager.TriggerEvent( RenrenorTriggerManager.EVENT.OnReplayHeroDestroyed );
		}
		else if (pUnitToDestroy is BaseEnemy && pUnitToDestroy.GetUnityTeam() == TeamType.TEAM_1)
		{
			BaseEnemy lTarget = (BaseEnemy) pUnitToDestroy;
			RenrenorTriggerManager.TriggerEvent(
				RenrenorTriggerManager.EVENT.OnReplayArmyChanged,
				lTarget.m_EnemyType, 	// player's unit : ant / centurion / scout / ...
				lTarget.GetLevel( ),  	// player's unit level
				1,   					// player's unit amount = 1 since it's the OnKill event
				false					// remove unit from replay army
			);
		}
	}
}
