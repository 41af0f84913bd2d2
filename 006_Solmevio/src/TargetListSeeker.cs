using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Builds attack candidate lists for one owner unit; both returned lists are reused fields, so each
/// call overwrites what the previous call returned.
/// </summary>
public class  TargetListSeeker
{
	public TargetListSeeker(BaseEnemy pOwner)
	{
		m_pOwner = pOwner;
	}

	public List<BaseUnity> MakeList(UnitPriorityItem pPriority)
	{
		// Clearing here means callers holding the last result see it emptied; copy it if it must
		// outlive the next call.
		m_pCurrnetSeekList.Clear();
		UnitsManager unitmanager = GameWorld.GetUnitsManager();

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
            m_pCurrnetSeekList.AddRange(unitmanager.GetPlayer());
		}

		if( pPriority.HasUnit(UnityType.Enemy) )
		{
			// Defenders and non-player units target enemies; player-owned attackers target
			// defensors instead.
			if( m_pOwner.m_IsDefender || !m_pOwner.IsPlayersUnit() )
			{
                m_pCurrnetSeekList.AddRange(unitmanager.GetEnemies());
			}
			else
			{
                m_pCurrnetSeekList.AddRange(unitmanager.GetDefensors());
			}
		}

		return m_pCurrnetSeekList;
	}

	public List<SeekUnityInfo> MakeSortedListUnit(List<BaseUnity> pUnityList,UnitPriorityItem pPriority)
	{
		// An empty input gives null rather than an empty list, so callers must check for null.
		if( pUnityList.Count <= 0 )
		{
			return null;
		}
		m_pSeekUnityInfo.Clear();
		BaseUnity basunit = null;
		SeekUnityInfo seekinfo ;
		Vector3 vOwnerPos = m_pOwner.GetTransform().position;

		for( int i = 0; i < pUnityList.Count; ++i )
		{	
			basunit = pUnityList[i];

			// A null priority skips this filter and keeps every candidate.
			if(pPriority != null && !pPriority.Matches(basunit) )
				continue;

			if(!basunit.IsAlive() || 
			   !m_pOwner.CanAttackUnity(basunit) 
			   || basunit.IsInvencible())
			{
				continue;
			}
			seekinfo = new SeekUnityInfo();
			seekinfo.fDistance = IAHelper.Distance2D(vOwnerPos,basunit.GetTransform().position);
			seekinfo.SetTargetUnit(basunit);
			m_pSeekUnityInfo.Add(seekinfo);
		}

		if(m_pSeekUnityInfo.Count < 0)
		{
            Debug.LogError("Naaaaao");
			return null;
		}
		
		// Ascending distance puts the nearest target first, e.g. 3.5 before 10.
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
