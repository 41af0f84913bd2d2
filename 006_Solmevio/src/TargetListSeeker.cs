/*
 * Builds a list of possible targets for one owner and ranks them by distance. MakeList gathers
 * units from the shared TargetSeekerList collections and the units manager, according to the unit
 * types in the priority item. MakeSortedListUnit then filters those units and orders them nearest
 * first. Both methods return lists held in fields, so each call clears and refills the same list a
 * caller received from the previous call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class  TargetListSeeker
{
	public TargetListSeeker(BaseEnemy pOwner)
	{
		m_pOwner = pOwner;
	}

	public List<BaseUnity> MakeList(UnitPriorityItem pPriority)
	{
		m_pCurrnetSeekList.Clear();
		UnitsManager pUnitsManager = GameWorld.GetUnitsManager();

		if( pPriority.HasUnit(UnityType.Barrier) )
		{
            m_pCurrnetSeekList.AddRange(TargetSeekerList.m_pBarrierList);
		}

		if( pPriority.HasUnit(UnityType.Tower) )
		{
            m_pCurrnetSeekList.AddRange(TargetSeekerList.m_pTowerList);
		}

		if( pPriority.HasUnit(UnityType.Resources_Storage) )
		{
            m_pCurrnetSeekList.AddRange(TargetSeekerList.m_pResourcesStorage);
		}

		if( pPriority.HasUnit(UnityType.Defender_Factory) )
		{
            m_pCurrnetSeekList.AddRange(TargetSeekerList.m_pDefendersFactory);
		}

		if( pPriority.HasUnit(UnityType.Building) )
		{
            m_pCurrnetSeekList.AddRange(TargetSeekerList.m_pBuidingsList);
		}

		if( pPriority.HasUnit(UnityType.Player) )
		{
            m_pCurrnetSeekList.AddRange(pUnitsManager.GetPlayer());
		}

		if( pPriority.HasUnit(UnityType.Enemy) )
		{
			// A defender, or a unit not owned by the player, targets the enemies list; only a
			// player-owned non-defender targets the defensors list.
			if( m_pOwner.m_IsDefender || !m_pOwner.IsPlayersUnit() )
			{
                m_pCurrnetSeekList.AddRange(pUnitsManager.GetEnemies());
			}
			else
			{
                m_pCurrnetSeekList.AddRange(pUnitsManager.GetDefensors());
			}
		}

		return m_pCurrnetSeekList;
	}

	public List<SeekUnityInfo> MakeSortedListUnit(List<BaseUnity> pUnityList,UnitPriorityItem pPriority)
	{
		// Empty input returns null rather than an empty list, so callers must check for null.
		if( pUnityList.Count <= 0 )
		{
			return null;
		}
		m_pSeekUnityInfo.Clear();
		BaseUnity pUnit = null;
		SeekUnityInfo pInfo ;
		Vector3 vOwnerPos = m_pOwner.GetTransform().position;

		for( int i = 0; i < pUnityList.Count; ++i )
		{	
			pUnit = pUnityList[i];

			// A null priority skips type matching and keeps every live, attackable, non-invincible
			// unit.
			if(pPriority != null && !pPriority.Matches(pUnit) )
				continue;

			if(!pUnit.IsAlive() || 
			   !m_pOwner.CanAttackUnity(pUnit) 
			   || pUnit.IsInvencible())
			{
				continue;
			}
			pInfo = new SeekUnityInfo();
			pInfo.fDistance = IAHelper.Distance2D(vOwnerPos,pUnit.GetTransform().position);
			pInfo.SetTargetUnit(pUnit);
			m_pSeekUnityInfo.Add(pInfo);
		}

		if(m_pSeekUnityInfo.Count < 0)
		{
            Debug.LogError("Naaaaao");
			return null;
		}
		
		// Ascending distance puts the nearest target at index 0.
		m_pSeekUnityInfo.Sort(delegate(SeekUnityInfo a,SeekUnityInfo b)
		                      { 
			return a.fDistance.CompareTo(b.fDistance);
		});
		return m_pSeekUnityInfo;
	}

	List<BaseUnity> m_pCurrnetSeekList 	= new List<BaseUnity>() ;
	List<SeekUnityInfo> m_pSeekUnityInfo= new List<SeekUnityInfo>();
	BaseEnemy			m_pOwner;
};
