using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The units of the scene, kept by GameWorld: the buildings, the attacking units (enemies), the
/// defenders (defensors), the player's heroes (player) and the companions, each unit registering
/// itself on initialize or spawn and leaving on kill or despawn.
/// During a battle or a replay it also gives each fighting unit its battle id (in the order the
/// units join, from 0), which the replay actions use to find the units again.
/// </summary>
public class UnitsManager : MonoBehaviour
{
	#region Members

	protected List<BaseBuilding> m_pBuildings = new List<BaseBuilding>();
	protected List<BaseUnity> m_pEnemies = new List<BaseUnity>();
	protected List<BaseUnity> m_pDefensors = new List<BaseUnity>();
	protected List<BaseUnity> m_pPlayer = new List<BaseUnity>();
	protected List<BaseCompanion> m_pCompanions = new List<BaseCompanion>();

	/// <summary>
	/// The heroes in the scene (they are in the player list too).
	/// </summary>
	public List<BaseHero> m_pHeroesInScene = new List<BaseHero>();

	/// <summary>
	/// The fighting units by battle id (BaseUnity.m_iDuringBattleId).
	/// </summary>
	public Dictionary<int, BaseUnity> m_dFightingUnits = new Dictionary<int, BaseUnity>();

	#endregion

	#region Life cycle

	public void Initialize()
	{
		if (m_pBuildings == null) m_pBuildings = new List<BaseBuilding>();
		if (m_pEnemies == null) m_pEnemies = new List<BaseUnity>();
		if (m_pDefensors == null) m_pDefensors = new List<BaseUnity>();
		if (m_pPlayer == null) m_pPlayer = new List<BaseUnity>();
		if (m_pCompanions == null) m_pCompanions = new List<BaseCompanion>();
		if (m_pHeroesInScene == null) m_pHeroesInScene = new List<BaseHero>();
		if (m_dFightingUnits == null) m_dFightingUnits = new Dictionary<int, BaseUnity>();
	}

	/// <summary>
	/// Forgets every unit (the scene is closing); the base's building lists, which its buildings
	/// joined, start anew with the next scene's.
	/// </summary>
	public void Clear()
	{
		if (BuildingsInfoManager.HasInstance())
		{
			BuildingsInfoManager.GetInstance().Clear();
		}
		m_pBuildings.Clear();
		m_pEnemies.Clear();
		m_pDefensors.Clear();
		m_pPlayer.Clear();
		m_pCompanions.Clear();
		m_pHeroesInScene.Clear();
		m_dFightingUnits.Clear();
	}

	#endregion

	#region Buildings

	/// <summary>
	/// A building joins the scene's units and the base's building lists (BuildingsInfoManager), by
	/// its type.
	/// </summary>
	public void AddBuilding(BaseBuilding pBuilding)
	{
		if (pBuilding != null && !m_pBuildings.Contains(pBuilding))
		{
			m_pBuildings.Add(pBuilding);
			BuildingsInfoManager.GetInstance().AddBuilding(pBuilding);
		}
	}

	/// <summary>
	/// A building that leaves the scene (BaseBuilding.OnDespawn) leaves the base's building lists
	/// and frees its tiles (BuildingsTileManager), so the next save drops it and another building
	/// may stand there.
	/// </summary>
	public void RemoveBuilding(BaseBuilding pBuilding)
	{
		if (m_pBuildings.Remove(pBuilding))
		{
			BuildingsInfoManager.GetInstance().RemoveBuilding(pBuilding);
			if (BuildingsTileManager.HasInstance())
				BuildingsTileManager.GetInstance().RemoveBuilding(pBuilding);
		}
	}

	/// <summary>
	/// The live list: changing it changes the manager's buildings.
	/// </summary>
	public List<BaseBuilding> GetBuildings()
	{
		return m_pBuildings;
	}

	public BaseBuilding[] GetBuildingsArray()
	{
		return m_pBuildings.ToArray();
	}

	#endregion

	#region Units

	/// <summary>
	/// Registers a unit that initialized: a hero goes to the player's units, a defender to the
	/// defensors and any other unit to the enemies.
	/// </summary>
	public void AddEnemy(BaseEnemy pEnemy)
	{
		if (pEnemy == null)
		{
			return;
		}

		if (pEnemy is BaseHero)
		{
			if (!m_pPlayer.Contains(pEnemy))
			{
				m_pPlayer.Add(pEnemy);
			}
			if (!m_pHeroesInScene.Contains((BaseHero)pEnemy))
			{
				m_pHeroesInScene.Add((BaseHero)pEnemy);
			}
		}
		else if (pEnemy.m_IsDefender)
		{
			if (!m_pDefensors.Contains(pEnemy))
			{
				m_pDefensors.Add(pEnemy);
			}
		}
		else if (!m_pEnemies.Contains(pEnemy))
		{
			m_pEnemies.Add(pEnemy);
		}
	}

	/// <summary>
	/// The unit died: it leaves every list but keeps its battle id until the battle ends.
	/// </summary>
	public void RemoveEnemy(BaseEnemy pEnemy)
	{
		if (pEnemy == null)
		{
			return;
		}

		m_pEnemies.Remove(pEnemy);
		m_pDefensors.Remove(pEnemy);
		m_pPlayer.Remove(pEnemy);
		if (pEnemy is BaseHero)
		{
			m_pHeroesInScene.Remove((BaseHero)pEnemy);
		}
	}

	public void RemoveDefensor(BaseUnity pDefensor)
	{
		m_pDefensors.Remove(pDefensor);
	}

	public void AddCompanion(BaseCompanion pCompanion)
	{
		if (pCompanion != null && !m_pCompanions.Contains(pCompanion))
		{
			m_pCompanions.Add(pCompanion);
		}
	}

	public void RemoveCompanion(BaseCompanion pCompanion)
	{
		m_pCompanions.Remove(pCompanion);
	}

	/// <summary>
	/// The attacking units (the live list).
	/// </summary>
	public List<BaseUnity> GetEnemies()
	{
		return m_pEnemies;
	}

	/// <summary>
	/// The defenders (the live list).
	/// </summary>
	public List<BaseUnity> GetDefensors()
	{
		return m_pDefensors;
	}

	/// <summary>
	/// The player's heroes (the live list).
	/// </summary>
	public List<BaseUnity> GetPlayer()
	{
		return m_pPlayer;
	}

	/// <summary>
	/// The hero of that type in the scene, or null.
	/// </summary>
	public BaseHero GetHero(HeroType eHero)
	{
		for (int i = 0; i < m_pHeroesInScene.Count; ++i)
		{
			BaseHero pHero = m_pHeroesInScene[i];
			if (pHero != null && pHero.GetHeroType() == eHero)
			{
				return pHero;
			}
		}
		return null;
	}

	/// <summary>
	/// Stops (or lets go again) every unit's behaviour; bClearTarget also drops the targets of the
	/// stopped units. Released units look for a target again.
	/// </summary>
	public void SetAllUnitsStopped(bool bStopped, bool bClearTarget = false)
	{
		List<BaseUnity> lUnits = new List<BaseUnity>(m_pEnemies.Count + m_pDefensors.Count + m_pPlayer.Count);
		lUnits.AddRange(m_pEnemies);
		lUnits.AddRange(m_pDefensors);
		lUnits.AddRange(m_pPlayer);

		for (int i = 0; i < lUnits.Count; ++i)
		{
			BaseEnemy pEnemy = lUnits[i] as BaseEnemy;
			if (pEnemy == null)
			{
				continue;
			}

			if (bStopped)
			{
				pEnemy.StopBehaviours(bClearTarget);
			}
			else
			{
				pEnemy.BackBehaviour(true);
			}
		}
	}

	#endregion

	#region Fighting units

	/// <summary>
	/// Gives the unit the next battle id (once per battle).
	/// </summary>
	public void AddUnit(BaseUnity pUnit)
	{
		if (pUnit == null)
		{
			return;
		}

		BaseUnity pRegistered;
		if (pUnit.m_iDuringBattleId >= 0 && m_dFightingUnits.TryGetValue(pUnit.m_iDuringBattleId, out pRegistered) && pRegistered == pUnit)
		{
			return;
		}

		int iBattleId = m_dFightingUnits.Count;
		pUnit.m_iDuringBattleId = iBattleId;
		m_dFightingUnits[iBattleId] = pUnit;
	}

	/// <summary>
	/// The unit with that battle id, or null.
	/// </summary>
	public BaseUnity GetFightingUnit(int iBattleId)
	{
		BaseUnity pUnit;
		if (m_dFightingUnits.TryGetValue(iBattleId, out pUnit))
		{
			return pUnit;
		}
		return null;
	}

	/// <summary>
	/// The battle is over: the next one numbers its units from 0 again.
	/// </summary>
	public void ClearFightingUnits()
	{
		foreach (BaseUnity pUnit in m_dFightingUnits.Values)
		{
			if (pUnit != null)
			{
				pUnit.m_iDuringBattleId = -1;
			}
		}
		m_dFightingUnits.Clear();
	}

	#endregion
}
