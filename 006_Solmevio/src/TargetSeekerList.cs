/*
 * Keeps shared static lists of buildings, sorted by role, for target seekers to pick from.
 * InitializeBuildingsList rebuilds every list from the scene. RefreshList then drops null, dead or
 * invincible entries, at most once per second, and ClearInfo empties the lists. Refresh never adds
 * buildings, so buildings placed after initialization appear only once InitializeBuildingsList
 * runs again.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetSeekerList
{
	// public
	public static List<BaseUnity> m_pBuidingsList = new List<BaseUnity>();
	public static List<BaseUnity> m_pBarrierList = new List<BaseUnity>();
	public static List<BaseUnity> m_pTowerList = new List<BaseUnity>();
	public static List<BaseUnity> m_pResourcesStorage = new List<BaseUnity>();
	public static List<BaseUnity> m_pDefendersFactory = new List<BaseUnity>();

	public static void InitializeBuildingsList()
	{
		// FindObjectsOfType scans the loaded scene for active BaseBuilding components, so this is
		// a costly call suited to setup rather than to every frame.
		BaseBuilding[] aAllBuilds = Object.FindObjectsOfType( typeof(BaseBuilding) ) as BaseBuilding[];
		
		m_pBuidingsList.Clear();
		m_pBarrierList.Clear();
		m_pTowerList.Clear();
		m_pResourcesStorage.Clear();
		m_pDefendersFactory.Clear();
		
		for ( int iBuild = 0; iBuild < aAllBuilds.Length; iBuild++ )
		{
			BaseBuilding pBuild = aAllBuilds[ iBuild ];
			// Null entries, fake drop areas, indestructible buildings and items join no list.
			// Barriers go only to the barrier list. Every other building lands in m_pBuidingsList
			// and in at most one role list, checked in the order tower, storage, factory; a tower
			// that also stores resources counts only as a tower.
			if ( ( pBuild == null) || pBuild.IsFakeDropArea() || ( pBuild is IIndestructibleBuilding ) ||
				pBuild.GetUnityType() == UnityType.Item )
			{
				continue;
			}
			else if ( pBuild.IsBarrier() )
			{
				m_pBarrierList.Add( pBuild );
			}
			else
			{
				// Both checks must pass: IsTower alone is not enough unless the unity type is also
				// Tower.
				if ( pBuild.IsTower() && pBuild.GetUnityType() == UnityType.Tower )
				{
					m_pTowerList.Add( pBuild );

				}
				else if ( pBuild.CanStoreResources() )
				{
					m_pResourcesStorage.Add( pBuild );
				}
				else if ( pBuild.CanSpawnDefenders() )
				{
					m_pDefendersFactory.Add( pBuild );
				}

				m_pBuidingsList.Add( pBuild );
			}
		}
	}

	private static float m_fLastRefreshList = 0.0f;
	public static void RefreshList() 
	{
		
		// m_fLastRefreshList starts at 0, so calls made before Time.time reaches 1 return at once;
		// after a refresh at 12.3 the next one runs from 13.3.
		if ( ( Time.time - m_fLastRefreshList) < 1 )
			return;
		
		if ( m_pBuidingsList == null )
			return;
		
		m_fLastRefreshList = Time.time;

		// Remove all items null
		for ( int iBuild = m_pBuidingsList.Count - 1; iBuild >= 0 ; iBuild-- )
		{
			// Walking backwards keeps RemoveAt from shifting entries not yet visited; the same
			// pattern repeats for each list below.
			if ( m_pBuidingsList[ iBuild ] == null || m_pBuidingsList[ iBuild ].IsDead() || m_pBuidingsList[ iBuild ].IsInvencible() )
				m_pBuidingsList.RemoveAt(iBuild);
		}

		// Remove all items null
		for ( int iBuild = m_pBarrierList.Count - 1; iBuild >= 0 ; iBuild-- )
		{
			if ( m_pBarrierList[ iBuild ] == null || m_pBarrierList[ iBuild ].IsDead() || m_pBarrierList[ iBuild ].IsInvencible()  )
				m_pBarrierList.RemoveAt(iBuild);
		}

		// Remove all items null
		for ( int iBuild = m_pTowerList.Count - 1; iBuild >= 0 ; iBuild-- )
		{
			if ( m_pTowerList[ iBuild ] == null || m_pTowerList[ iBuild ].IsDead() || m_pTowerList[ iBuild ].IsInvencible() )
			m_pTowerList.RemoveAt(iBuild);
		}

		// Remove all items null
		for ( int iBuild = m_pResourcesStorage.Count - 1; iBuild >= 0 ; iBuild-- )
		{
			if ( m_pResourcesStorage[ iBuild ] == null || m_pResourcesStorage[ iBuild ].IsDead() || m_pResourcesStorage[ iBuild ].IsInvencible() )
				m_pResourcesStorage.RemoveAt(iBuild);
		}

		// Remove all items null
		for ( int iBuild = m_pDefendersFactory.Count - 1; iBuild >= 0 ; iBuild-- )
		{
			if ( m_pDefendersFactory[ iBuild ] == null || m_pDefendersFactory[ iBuild ].IsDead() || m_pDefendersFactory[ iBuild ].IsInvencible() )
				m_pDefendersFactory.RemoveAt(iBuild);
		}
	}
	
	/// <summary>
	/// Empties the building, barrier, tower and storage lists; the defender factory list is left as
	/// it is.
	/// </summary>
	public static void ClearInfo()
	{
		if ( m_pBuidingsList != null )
			m_pBuidingsList.Clear();
		
		if ( m_pBarrierList != null )
			m_pBarrierList.Clear();
		
		if ( m_pTowerList != null )
			m_pTowerList.Clear();

		if ( m_pResourcesStorage != null )
			m_pResourcesStorage.Clear();
	}
};
