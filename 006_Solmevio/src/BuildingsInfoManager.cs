/*
 * Keeps one shared registry of the city's buildings, grouped by building type, with extra lists
 * for towers, defensor factories and buildings being upgraded, plus a lookup by name. Buildings
 * enter through AddBuilding and leave through RemoveBuilding, and the query methods derive levels,
 * counts, capacities and per-type limits from those lists. The per-type limits come from
 * GameDataReader for the current main hall level. UpdateCapacity refreshes them when management
 * loading finishes and, through Scheduler, after the main hall changes level. The busy-worker
 * count follows the upgrading list and is reported to an optional GUI. Clear resets everything and
 * drops the shared instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingsInfoManager {

    /// <summary>
    /// Shared instance created on first GetInstance; ClearInstance and Clear set it back to null,
    /// so the next GetInstance builds a fresh manager whose constructor subscribes to the events
    /// again.
    /// </summary>
    static BuildingsInfoManager m_instance;

    /// <summary>
    /// Optional listener for busy-worker changes; while it is null, changes are not reported to
    /// anyone.
    /// </summary>
    protected IBuildingsInfoGUI m_pGui;

    /// <summary>
    /// Per-type lists filled by AddBuilding. A type that never had a building added has no entry,
    /// so GetBuildingList returns null for it rather than an empty list; RemoveBuilding leaves
    /// emptied lists in place.
    /// </summary>
    protected readonly System.Collections.Generic.Dictionary<BUILDING_TYPE, EncodedList<BaseBuilding>> m_dBuildingInfo
        = new System.Collections.Generic.Dictionary<BUILDING_TYPE, EncodedList<BaseBuilding>>();

    /// <summary>
    /// Maximum building count per type for the main hall level in m_iMainHallLevel; UpdateCapacity
    /// replaces the whole dictionary, and a missing type makes GetBuildingLimit return -1.
    /// </summary>
    protected System.Collections.Generic.Dictionary<BUILDING_TYPE, int> m_dBuildingLimit
        = new System.Collections.Generic.Dictionary<BUILDING_TYPE, int>();

    /// <summary>
    /// Main hall level the current limits were loaded for; it stays null until the first successful
    /// load, and Clear resets it so the next UpdateCapacity reloads.
    /// </summary>
    protected System.Nullable<int> m_iMainHallLevel;
    /// <summary>
    /// Result of GetMainHallLevel, returned directly while HasCache reports a value, unless the
    /// caller asks to ignore the cache.
    /// </summary>
    protected CacheValue<int> m_iMainHallLevelFrame;
	
    /// <summary>
    /// Sums returned by GetMaxBotsCapacity and GetMaxDefensorCapacity while their HasCache reports
    /// a value, so the building lists are not walked again.
    /// </summary>
    protected CacheValue<int> m_iMaxBotsCapacity;
    protected CacheValue<int> m_iMaxDefensorCapacity;

    /// <summary>
    /// Buildings keyed by name; only OnBuildingNameChange adds or removes entries.
    /// </summary>
    protected readonly System.Collections.Generic.Dictionary<string, BaseBuilding> m_dBuildingById
        = new System.Collections.Generic.Dictionary<string, BaseBuilding>();

    /// <summary>
    /// Towers and defensor factories are also kept in their per-type lists in m_dBuildingInfo;
    /// these lists exist for direct access.
    /// </summary>
    protected readonly EncodedList<BaseTower> m_lTowerList = new EncodedList<BaseTower>();
    protected readonly EncodedList<DefensorFactory> m_lDefensorFactory = new EncodedList<DefensorFactory>();

    /// <summary>
    /// Buildings with an upgrade in progress, with no duplicates; each entry accounts for one busy
    /// worker.
    /// </summary>
    protected readonly EncodedList<BaseBuilding> m_lUpgradingBuilding = new EncodedList<BaseBuilding>();
    /// <summary>
    /// Kept in step with m_lUpgradingBuilding by AddUpgradingBuilding and RemoveUpgradingBuilding,
    /// and clamped at zero by SetBusyWorkersAmount.
    /// </summary>
    protected int m_iBusyWorkers = 0;


    public BuildingsInfoManager()
    {
        Init();
    }

    public static BuildingsInfoManager GetInstance()
    {
        if (m_instance == null)
        {
            m_instance = new BuildingsInfoManager();
        }
        return m_instance;
    }

    public static bool HasInstance()
    {
        return m_instance != null;
    }

    public static void ClearInstance()
    {
        m_instance = null;
    }

    /// <summary>
    /// Despawns every BaseBuilding the scene reports and then drops the shared instance. Unlike
    /// Clear, ClearInstance only nulls the reference and calls no RemoveEvent.
    /// </summary>
    public static void ClearAllBuildings()
    {
        if (m_instance.m_dBuildingById != null)
        {
            // FindObjectsOfType searches the scene rather than the manager's lists, so it also
            // finds buildings that were never registered here.
            BaseBuilding[] buildingArray = GameObject.FindObjectsOfType<BaseBuilding>();
            m_instance.DeleteBuilding(buildingArray);
        }
        BuildingsInfoManager.ClearInstance();
    }

    /// <summary>
    /// Despawns each non-null entry and logs a summary; null entries count as not deleted. For
    /// example, five entries with one null log "4 of 5 Buildings deleted".
    /// </summary>
    protected void DeleteBuilding(BaseBuilding[] vBuildings)
    {
        if (vBuildings == null)
        {
            return;
        }
        else if (vBuildings.Length == 0)
        {
            return;
        }

        int count = 0;
        for (int i = 0; i < vBuildings.Length; i++)
        {
            BaseBuilding target = vBuildings[i];
            if (target != null)
            {
                target.Despawn();
                count++;
            }
        }

        if (count == vBuildings.Length)
        {
            Debug.Log("Deleted All Buildings successfully!");
        }
        else
            Debug.Log(string.Format("{0} of {1} Buildings deleted. Please, check the log to find what happened.", count, vBuildings.Length));
    }


    protected void Init()
    {
        // Both the upgrade-finished and level-changed events go to OnBuildingUpdated, which reacts
        // only to the main hall.
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnManagementLoadFinished, OnManagementLoadFinished);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuildingUpgradeFinish, OnBuildingUpdated);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuildingChangedLevel, OnBuildingUpdated);
    }

    public void Clear()
    {
        m_dBuildingInfo.Clear();
        m_iMainHallLevel = null;
        m_dBuildingById.Clear();

        m_lTowerList.Clear();
        m_lDefensorFactory.Clear();

        m_lUpgradingBuilding.Clear();
        // The GUI is told the count drops to zero while m_iBusyWorkers still holds the old value,
        // so this notice must come before the reset below.
        if (m_pGui != null)
        {
            m_pGui.OnChangeBusyWorker(m_iBusyWorkers, 0);
        }
        m_iBusyWorkers = 0;
        m_pGui = null;

        // Removes this instance's event subscriptions before the shared reference is dropped.
        RenrenorTriggerManager.RemoveEvent(this);
        m_instance = null;
    }

    /// <summary>
    /// Adiciona o prédio inserido na lista do gerenciador.
    /// </summary>
    /// <param name="pBuilding">Prédio para ser adicionado na lista.</param>
    public void AddBuilding(BaseBuilding pBuilding)
    {
        if (pBuilding == null)
        {
            return;
        }

        // A single-type lookup returns the stored list itself, so a list created here is
        // registered once and reused by later buildings of the same type.
        EncodedList<BaseBuilding> pTypeList = GetBuildingList(pBuilding.GetBuildingType());
        if (pTypeList == null)
        {
            pTypeList = new EncodedList<BaseBuilding>();
            m_dBuildingInfo.Add(pBuilding.GetBuildingType(), pTypeList);
        }

        // A tower is also kept in its own list, and so is a defensor factory, besides its per-type
        // list. RemoveBuilding removes a building from all of these lists.
        switch (pBuilding.GetUnityType())
        {
            case UnityType.Tower:
                AddTower(pBuilding);
                break;
        }

        switch (pBuilding.GetBuildingType())
        {
            case BUILDING_TYPE.DefensorFactory:
                // The explicit cast throws InvalidCastException if a building reporting the
                // DefensorFactory type is not a DefensorFactory.
                AddDefensonFactory((DefensorFactory)pBuilding);
                break;
        }

        // Nothing checks for duplicates here, so a building added twice appears twice in its type
        // list.
        pTypeList.Add(pBuilding);
    }

    /// <summary>
    /// Remove o prédio inserido da lista do gerenciador.
    /// </summary>
    /// <param name="pBuilding">Prédio para ser removido da lista.</param>
    public bool RemoveBuilding(BaseBuilding pBuilding)
    {
        if (pBuilding == null)
        {
            return false;
        }

        // Removal from the tower and factory lists goes by runtime type, while AddBuilding went by
        // GetUnityType and GetBuildingType. The return value reflects only the per-type list.
        if (pBuilding is BaseTower)
        {
            m_lTowerList.Remove((BaseTower)pBuilding);
        }
        if (pBuilding is DefensorFactory)
        {
            m_lDefensorFactory.Remove((DefensorFactory)pBuilding);
        }

        EncodedList<BaseBuilding> pList = GetBuildingList(pBuilding.GetBuildingType());
        if (pList != null)
        {
            return pList.Remove(pBuilding);
        }

        return false;
    }


    /// <summary>
    /// Silently ignores a building that is not a BaseTower, even when its unity type says Tower.
    /// </summary>
    public void AddTower(BaseBuilding pTower)
    {
        if (pTower is BaseTower)
        {
            m_lTowerList.Add((BaseTower)pTower);
        }
    }

    public EncodedList<BaseTower> GetTowers()
    {
        // Returns the manager's own list object, so changes the caller makes to it change the
        // manager's tower list.
        return m_lTowerList;
    }



    public void AddDefensonFactory(DefensorFactory pfactory)
    {
        if (pfactory == null)
        {
            return;
        }
        m_lDefensorFactory.Add(pfactory);
    }

    public EncodedList<DefensorFactory> GetDefensorFactory()
    {
        return m_lDefensorFactory;
    }

    /// <summary>
    /// Seta o GUI do gerenciador (Callback & Listener).
    /// </summary>
    public void SetInfoGUI(IBuildingsInfoGUI pGui)
    {
        m_pGui = pGui;
        if (pGui != null)
        {
            // Sends -1 as the previous count to a newly set GUI, where SetBusyWorkersAmount sends
            // the real previous count.
            pGui.OnChangeBusyWorker(-1, GetBusyWorkersAmount());
        }
    }


    /// <summary>
    /// Retorna o level atual do MainHall
    /// </summary>
    /// <returns>Nivel do MainHall</returns>
	public int GetMainHallLevel(bool bIgnoreCache = false)
    {
        // Isto é chamado muitas vezes, tentar não passar pelo método inteiro quando o resultado é sempre o mesmo
        if (!bIgnoreCache && m_iMainHallLevelFrame.HasCache())
        {
            // Returns the cached level, including a cached -1 for a missing main hall;
            // UpdateCapacity passes true to read the level fresh.
            return m_iMainHallLevelFrame;
        }

        // Only the first entry of the MainHall list is consulted; a city without one yields -1.
        BaseBuilding building = GetFirstBuilding(BUILDING_TYPE.MainHall);
        if (building != null)
        {
            m_iMainHallLevelFrame = building.GetLevel();
        }
        else
        {
            m_iMainHallLevelFrame = -1;
        }

        return m_iMainHallLevelFrame;
    }

    public int GetMainHallBossLevel()
    {
        // Unlike the MainHall and ResearchCenter lookups, a missing MainHallBoss gives 0 rather
        // than -1.
        BaseBuilding building = GetFirstBuilding(BUILDING_TYPE.MainHallBoss);
        if (building == null)
        {
            return 0;
        }
      
        return building.GetLevel();
    }


	public int GetResearcherLevel()
	{
		BaseBuilding building = GetFirstBuilding(BUILDING_TYPE.ResearchCenter);
		if (building != null)
		{
			return building.GetLevel();
		}

		return -1;
	}

    public BaseBuilding GetHighestLevelBuilding(BUILDING_TYPE eBuilding) {
		BaseBuilding building = null;
        EncodedList<BaseBuilding> pBuildingList = GetBuildingList(eBuilding);
		if (pBuildingList != null) {
			for(int i = 0; i<pBuildingList.Count; i++) {
				if (pBuildingList[i] != null) {
					// The strict comparison keeps the earliest of equal levels; for levels 3, 5, 5
					// the building at index 1 is returned. Null entries are skipped, and an absent
					// type gives null.
					if (building == null || (building.GetLevel() < pBuildingList[i].GetLevel())) {
                        building = pBuildingList[i];
					}
				}
			}
		}

		return building;
	}

	public int GetHighestBuildingLevel(BUILDING_TYPE eBuilding) {
		BaseBuilding building = GetHighestLevelBuilding(eBuilding);
		if (building != null) {
			return building.GetLevel();
		}

		return -1;
	}

	public int GetHighestNanoBotsFactoryLevel()
	{
		return GetHighestBuildingLevel(BUILDING_TYPE.NanoBotsFactory);
	}

    public int GetBuildingLimit(BUILDING_TYPE eBuilding)
    {
        int iBuildingMaxCount;
        if (m_dBuildingLimit.TryGetValue(eBuilding, out iBuildingMaxCount))
        {
            return iBuildingMaxCount;
        }
        // -1 means no limit is loaded for this type; MayAddBuilding treats that as not allowed.
        return -1;
    }

    public int GetBuildingCount(BUILDING_TYPE eBuilding)
    {
        EncodedList<BaseBuilding> pBuildingList = GetBuildingList(eBuilding);
        if (pBuildingList != null)
        {
            return pBuildingList.Count;
        }

        return 0;
    }

    public bool MayAddBuilding(BUILDING_TYPE eBuilding)
    {
        int iBuildingMaxCount = GetBuildingLimit(eBuilding);

        // A missing or non-positive limit forbids adding. With a limit of 2, a count of 1 allows
        // another building and a count of 2 does not.
        if (iBuildingMaxCount > 0)
        {
            int iBuildingCount = GetBuildingCount(eBuilding);

            return iBuildingCount < iBuildingMaxCount;
        }

        return false;
    }

    /// <summary> 
    /// Procura todos os prédios dos tipos fornecidos.
    /// </summary>
    /// <param name="vBuildings">Os tipos de prédio a serem buscados.</param>
    /// <returns>Lista com todos os prédios com os tipos inseridos.</returns>
	public EncodedList<BaseBuilding> GetBuildingList(params BUILDING_TYPE[] vBuildings)
    {
        // Callers must check for null, both here and for an unknown single type; only the
        // multi-type path below always returns a list.
        if (vBuildings == null || vBuildings.Length == 0)
        {
            return null;
        }

        if (vBuildings.Length == 1)
        {
            // The stored list itself is returned, which AddBuilding and RemoveBuilding rely on to
            // change the registry in place.
            EncodedList<BaseBuilding> pBuildingList;
            m_dBuildingInfo.TryGetValue(vBuildings[0], out pBuildingList);

            return pBuildingList;
        }

        // Several types are merged into a new list in the order the types were given, skipping
        // types with no list; the result may be empty.
        EncodedList<BaseBuilding> pMergedList = new EncodedList<BaseBuilding>();
        for (int i = 0; i < vBuildings.Length; i++)
        {
            EncodedList<BaseBuilding> sublist = GetBuildingList(vBuildings[i]);
            if (sublist != null)
            {
                pMergedList.AddRange(sublist);
            }
        }

        return pMergedList;
    }

	public BaseBuilding[] GetActiveBuildingAll(BUILDING_TYPE eBuildings)
	{
		EncodedList<BaseBuilding> pTypeList = GetInstance().GetBuildingList(eBuildings);
		// Keeps non-null buildings whose IsActive is true; an unknown type yields an empty array
		// rather than null.
		if (pTypeList != null) {
			
			List<BaseBuilding> listReturn = new List<BaseBuilding>(pTypeList.Count);
			
			for (int i= 0; i<pTypeList.Count; i++) {
				BaseBuilding pBuilding = pTypeList[i];
				if (pBuilding != null && pBuilding.IsActive()) {
					listReturn.Add(pBuilding);
				}
			}
			return listReturn.ToArray();
		}
		return new BaseBuilding[]{};
	}

	public BaseBuilding GetActiveBuildingFirst(BUILDING_TYPE eBuildings)
	{
		BaseBuilding[] pAllBuildings = GetActiveBuildingAll(eBuildings);
		if (pAllBuildings != null && pAllBuildings.Length>0) {
			
			return pAllBuildings[0];
		}
		return null;
	}

    public BaseBuilding GetFirstBuilding(BUILDING_TYPE eBuilding)
    {
        EncodedList<BaseBuilding> pBuildingList = GetBuildingList(eBuilding);
        // Unlike GetActiveBuildingFirst, this ignores whether the building is active, and it
        // returns whatever sits at index 0.
        if (pBuildingList != null && pBuildingList.Count > 0)
        {
            return pBuildingList[0];
        }

        return null;
    }

    public T GetFirstBuilding<T>(BUILDING_TYPE eBuilding) where T : BaseBuilding
    {
        EncodedList<BaseBuilding> pBuildingList = GetBuildingList(eBuilding);
        if (pBuildingList != null)
        {
            for (int i = 0; i < pBuildingList.Count; i++)
            {
                // Returns the first entry whose runtime type is T, skipping entries of other
                // classes listed under the same building type.
                if (pBuildingList[i] is T)
                {
                    return (T)pBuildingList[i];
                }
            }
        }


        return null;
    }

	public void UpdateCapacity()
	{
        // Skips reloading when the limits already match this level; with no main hall the level is
        // -1 and that value is passed to GameDataReader.
        int iMainHallLevel = GetMainHallLevel(true);
        if (m_iMainHallLevel.HasValue && (m_iMainHallLevel.Value == iMainHallLevel))
        {
            return;
        }

		Dictionary<BUILDING_TYPE, int> dLimit = GameDataReader.GetBuildingLimit(iMainHallLevel);
        // A null or empty result keeps the old limits and leaves m_iMainHallLevel unchanged, so
        // the next call tries again.
        if (dLimit != null && dLimit.Count > 0)
        {
            m_iMainHallLevel = iMainHallLevel;
            m_dBuildingLimit = dLimit;
        }
	}

    protected bool IsCampAvailable(BaseBuilding pBuilding)
    {
        // A building counts only when it is neither in the DURING_UPGRADE state nor on its first
        // upgrade.
        if (pBuilding.GetBuildingState() == BuildingState.DURING_UPGRADE ||
            (pBuilding.IsUpgrading() && pBuilding.IsFirstUpgrade()))
        {
            return false;
        }

        return true;
    }

	/// <summary>
	/// Retorna quantidade máxima de Bot instaláveis na cidade.
	/// </summary>
	/// <returns>A quantidade máxima de bots.</returns>
	public int GetMaxBotsCapacity()
	{
        if (m_iMaxBotsCapacity.HasCache())
        {
            return m_iMaxBotsCapacity;
        }

        // Sums GetCapacity of available NanoBotsCamp entries. With camps of 20 and 30 where the
        // second is on its first upgrade, the result is 20, and it is cached until the cache is
        // reset.
        EncodedList<BaseBuilding> pBuildingList = GetBuildingList(BUILDING_TYPE.NanoBotsCamp);

        int iCapacity = 0;
        if (pBuildingList != null)
        {
            for (int i = 0; i < pBuildingList.Count; i++)
            {
                if (pBuildingList[i] is NanoBotsCamp)
                {
                    NanoBotsCamp pBuilding = (NanoBotsCamp)pBuildingList[i];
                    if (IsCampAvailable(pBuilding))
                    {
                        iCapacity += pBuilding.GetCapacity();
                    }
                }
            }
        }

        m_iMaxBotsCapacity = iCapacity;
		return iCapacity;
	}

	/// <summary>
	/// Retorna quantidade máxima de defensores instaláveis na cidade.
	/// </summary>
	/// <returns>A quantidade máxima de defensores.</returns>
	public int GetMaxDefensorCapacity()
	{
        if (m_iMaxDefensorCapacity.HasCache())
        {
            return m_iMaxDefensorCapacity;
        }

        // Same pattern as the bot capacity, but it sums GetContentCapacity of available defensor
        // factories into its own cache.
        EncodedList<BaseBuilding> pBuildingList = GetBuildingList(BUILDING_TYPE.DefensorFactory);

        int iCapacity = 0;
        if (pBuildingList != null)
        {
            for (int i = 0; i < pBuildingList.Count; i++)
            {
                if (pBuildingList[i] is DefensorFactory)
                {
                    DefensorFactory pBuilding = (DefensorFactory)pBuildingList[i];
                    if (IsCampAvailable(pBuilding))
                    {
                        iCapacity += pBuilding.GetContentCapacity();
                    }
                }
            }
        }

        m_iMaxDefensorCapacity = iCapacity;
        return iCapacity;
	}

	/// <summary>
	/// Retorna quantidade máxima de Estrutura doação de tropa na cidade.
	/// </summary>
	/// <returns>A quantidade máxima de doação.</returns>
	public int GetMaxCapacityDonation(BUILDING_TYPE eBuildingType)
	{
		// Unlike the two methods above, this applies no availability check and no cache, and it
		// accepts any building of the given type that implements IDonationCamp.
		EncodedList<BaseBuilding> pBuildingList = GetBuildingList(eBuildingType);

        int iCapacity = 0;
        if (pBuildingList != null)
        {
            for (int i = 0; i < pBuildingList.Count; i++)
            {
				if (pBuildingList[i] is IDonationCamp)
                {
					IDonationCamp pBuilding = (IDonationCamp) pBuildingList[i];
					iCapacity += pBuilding.GetCapacityDonation();
                }
            }
        }
		return iCapacity;
	}

	/// <summary>
	/// Retorna a quantidade máxima de espacos para guardar tropas.
	/// </summary>
	/// <returns>A quantidade máxima de espacos para guardar tropas.</returns>
	public int GetTotalSpaceDefensor(ARMY_TYPE eArmy = ARMY_TYPE.None)
	{
		int iCapacity=0;

		// None sums the total space of every defensor factory's available army data; Clan reads
		// the clan army data from SceneBuildingInfo; any other army type gives 0.
		if (eArmy == ARMY_TYPE.None)
		{
			EncodedList<BaseBuilding> pBuildingList = GetBuildingList(BUILDING_TYPE.DefensorFactory);
			if (pBuildingList != null) {
				for (int i=0; i < pBuildingList.Count; i++) {
					if (pBuildingList[i] is DefensorFactory) {
						DefensorFactory pBuilding = (DefensorFactory) pBuildingList[i];
						iCapacity += pBuilding.GetAvailableArmyData ().GetTotalSpace();
					}
				}
			}

		} 
		else if (eArmy == ARMY_TYPE.Clan)
		{
			ArmyData cData = SceneBuildingInfo.GetArmyDataClan ();
			if (cData != null) {
				iCapacity = cData.GetTotalSpace ();
			}
		}

		return iCapacity;
	}

    /// <summary>
    /// Atualiza o nome do prédio atrelado ao gerenciador.
    /// </summary>
    /// <param name="pBuilding">Prédio a ser atualizado.</param>
    /// <param name="sOldName">Antigo nome do prédio.</param>
    /// <param name="sNewName">Novo nome do prédio.</param>
    public void OnBuildingNameChange(BaseBuilding pBuilding, string sOldName, string sNewName)
    {
        // A null old name marks the first registration; any existing key is removed before the new
        // name is added.
        if (sOldName != null && m_dBuildingById.ContainsKey(sOldName)) {
            m_dBuildingById.Remove(sOldName);
        }
        // Dictionary.Add throws if sNewName is null or already used by another building.
        m_dBuildingById.Add(sNewName, pBuilding);
    }

    public BaseBuilding GetBuildingById(string sId)
    {
        BaseBuilding pBuilding;
        // Returns null for an unknown name; TryGetValue throws on a null key.
        m_dBuildingById.TryGetValue(sId, out pBuilding);
        return pBuilding;
    }

    /// <summary>
    /// Distribui os recursos entre MainHall, WarehouseThorium e WarehouseNano.
    /// </summary>
    /// <param name="eResourceType">Tipo do recurso.</param>
    /// <param name="iResourceAmount">Quantidade do recurso.</param>
    public void DistributeResources(RESOURCE_TYPE eResourceType, int iResourceAmount)
    {
        int iLeftResourceAmount = iResourceAmount;

        // The cast throws if the main hall is not a StoreBuilding. MainHallBoss is used only when
        // there is no MainHall.
        StoreBuilding pMainHall = (StoreBuilding)GetFirstBuilding(BUILDING_TYPE.MainHall);
        if (pMainHall == null)
        {
            pMainHall = (StoreBuilding)GetFirstBuilding(BUILDING_TYPE.MainHallBoss);
        }

        if (pMainHall != null)
        {
            float fResourcePercentage;
            // Without server definitions the percentage is 1, so the main hall is filled first, up
            // to its capacity.
            if (WebServiceHandler.GetInstance().m_ServerDefs != null)
            {
                fResourcePercentage = WebServiceHandler.GetInstance().m_ServerDefs.GetMainHallResourcePercentage();
            }
            else
            {
                fResourcePercentage = 1.0f;
            }
            // Example: 1000 at 0.2 with a main hall capacity of 500 gives a share of 200 and
            // leaves 800; if the whole amount fits within the share, the main hall takes it all
            // and nothing is left.
            int iResourceMain = Mathf.RoundToInt(((float)iResourceAmount) * fResourcePercentage);
            iResourceMain = Mathf.Min(iResourceMain, pMainHall.GetResourceCapacity(eResourceType));

            if (iLeftResourceAmount > iResourceMain)
            {
                iLeftResourceAmount -= iResourceMain;
                pMainHall.SetResource(iResourceMain, eResourceType);
            }
            else
            {
                pMainHall.SetResource(iLeftResourceAmount, eResourceType);
                iLeftResourceAmount = 0;
            }
        }

        EncodedList<BaseBuilding> pBuildingList = null;
        // Only Thorium and Nano have warehouses; for any other resource the remainder goes
        // straight back to the main hall below.
        if (eResourceType == RESOURCE_TYPE.Thorium)
        {
            pBuildingList = GetBuildingList(BUILDING_TYPE.WarehouseThorium);
        }
        else if (eResourceType == RESOURCE_TYPE.Nano)
        {
            pBuildingList = GetBuildingList(BUILDING_TYPE.WarehouseNano);
        }

        if (pBuildingList != null && pBuildingList.Count > 0)
        {
            if (iLeftResourceAmount > 0)
            {
                StoreBuilding[] pAllStoreBuildings = new StoreBuilding[pBuildingList.Count];
                int iAllStoreBuildingsCapacity = 0;
                for (int i = 0; i < pBuildingList.Count; i++)
                {
                    pAllStoreBuildings[i] = (StoreBuilding)pBuildingList[i];
                    iAllStoreBuildingsCapacity += pAllStoreBuildings[i].GetResourceCapacity(eResourceType);
                }

                int iTo = pAllStoreBuildings.Length - 1;
                int iRealResuourceAmount;
                // Each warehouse gets the same fraction of its own capacity. Continuing the
                // example, capacities 300, 300 and 400 give 800/1000 = 0.8, so indexes 1 and 0 get
                // 240 each.
                float fResourcePercentage = ((float) iLeftResourceAmount / (float) iAllStoreBuildingsCapacity);
                for (int i = iTo - 1; i >= 0; i--)
                {
                    iRealResuourceAmount = Mathf.RoundToInt(fResourcePercentage * pAllStoreBuildings[i].GetResourceCapacity(eResourceType));
                    iRealResuourceAmount = Mathf.Min(pAllStoreBuildings[i].GetResourceCapacity(eResourceType), iRealResuourceAmount);

                    pAllStoreBuildings[i].SetResource(iRealResuourceAmount, eResourceType);

                    iLeftResourceAmount -= iRealResuourceAmount;
                }

                // The last warehouse takes what is left, capped at its capacity, which absorbs
                // rounding; here it gets min(400, 320) = 320 and nothing remains.
                iRealResuourceAmount = Mathf.Min(pAllStoreBuildings[iTo].GetResourceCapacity(eResourceType), iLeftResourceAmount);
                pAllStoreBuildings[iTo].SetResource(iRealResuourceAmount, eResourceType);
                iLeftResourceAmount -= iRealResuourceAmount;
            }
            else
            {
                // With nothing left after the main hall, every warehouse is explicitly set to
                // zero.
                for (int i = 0; i < pBuildingList.Count; i++)
                {
                    ((StoreBuilding)pBuildingList[i]).SetResource(0, eResourceType);
                }
            }
        }

        if (iLeftResourceAmount > 0 && pMainHall != null)
        {
            // Overflow is added on top of what SetResource gave the main hall. With 2000 in the
            // example above, the main hall gets 400, the warehouses 300, 300 and 400, and the
            // remaining 600 is added here.
            pMainHall.AddResource(iLeftResourceAmount, eResourceType);
        }
    }

    public void DistributeThorium(int iThorium)
    {
        DistributeResources(RESOURCE_TYPE.Thorium, iThorium);
    }

    public void DistributeNano(int iNano)
    {
        DistributeResources(RESOURCE_TYPE.Nano, iNano);
    }

    public int GetBusyWorkersAmount()
    {
        return m_iBusyWorkers;
    }

    protected void SetBusyWorkersAmount(int iAmount)
    {
        int iPreviousBusyWorkers = m_iBusyWorkers;
        // Negative amounts are clamped to zero, so an extra removal cannot push the count below
        // zero.
        m_iBusyWorkers = Mathf.Max(0, iAmount);

        if (m_pGui != null)
        {
            m_pGui.OnChangeBusyWorker(iPreviousBusyWorkers, m_iBusyWorkers);
        }
    }

    /// <summary>
    /// Adiciona um prédio atrelado ao gerenciador.
    /// </summary>
    /// <param name="pBuilding">Prédio ser usado.</param>
    public void AddUpgradingBuilding(BaseBuilding pBuilding)
    {
        if (pBuilding == null)
        {
            return;
        }

        // Ignoring duplicates keeps each building counted as one busy worker.
        if (m_lUpgradingBuilding.Contains(pBuilding))
        {
            return;
        }

        m_lUpgradingBuilding.Add(pBuilding);
        SetBusyWorkersAmount(GetBusyWorkersAmount() + 1);
    }

    /// <summary>
    /// Remove um prédio atrelado ao gerenciador.
    /// </summary>
    /// <param name="pBuilding">Prédio ser removido.</param>
    public void RemoveUpgradingBuilding(BaseBuilding pBuilding)
    {
        if (pBuilding == null)
        {
            return;
        }

        // The count drops only when the building was actually in the list, so removing an unknown
        // building changes nothing.
        if (m_lUpgradingBuilding.Remove(pBuilding))
        {
            SetBusyWorkersAmount(GetBusyWorkersAmount() - 1);
        }
    }

    public BaseBuilding[] GetUpgradingBuildings()
    {
        return m_lUpgradingBuilding.ToArray();
    }

    protected List<BaseBuilding> GetTaskBuildingCandidates()
    {
        // Upgrading buildings come first, then every research center, nano bots factory and
        // defensor factory; a building can appear twice when it is both upgrading and of one of
        // those types.
        List<BaseBuilding> pCandidateList = new List<BaseBuilding>();

        EncodedList<BaseBuilding> pSourceList = m_lUpgradingBuilding;
        if (pSourceList != null)
        {
            pCandidateList.AddRange(pSourceList);
        }

        pSourceList = GetBuildingList(BUILDING_TYPE.ResearchCenter, BUILDING_TYPE.NanoBotsFactory, BUILDING_TYPE.DefensorFactory);

        if(pSourceList!=null && pSourceList.Count>0){
            pCandidateList.AddRange(pSourceList);
        }

        return pCandidateList;
    }

    public BuildingTask[] GetAllTasks()
    {
        List<BuildingTask> pTaskList = new List<BuildingTask>();
        List<BaseBuilding> pBuildingCandidates = GetTaskBuildingCandidates();

        for (int i = 0; i < pBuildingCandidates.Count; i++) {
            
            BaseBuilding pBuilding = pBuildingCandidates[i];
            if(pBuilding!=null){
                List<BuildingTask> taskList = pBuilding.GetAllBuildingTasks();
                for (int j = 0; j < taskList.Count; j++) 
                {
                    // Null tasks and tasks already collected are skipped, which also covers
                    // buildings listed twice among the candidates.
                    if (taskList[j] != null && !pTaskList.Contains(taskList[j]))
                    {
                        pTaskList.Add(taskList[j]);
                    }
                }
            }
        }
        return pTaskList.ToArray();
    }

    public bool CancelTask(string taskJson)
    {       
        // Text that JsonObjectHelper does not initialize from returns false before any building is
        // searched.
        JsonObjectHelper newContent = new JsonObjectHelper(taskJson);

        if (!newContent.IsInitialized())
        {
            return false;
        }

        bool bDeleted = false;
        List<BaseBuilding> pBuildingCandidates = GetTaskBuildingCandidates();

        for (int i = 0; i < pBuildingCandidates.Count; i++)
        {
            BaseBuilding pBuilding = pBuildingCandidates[i];
            if (pBuilding != null)
            {
                List<BuildingTask> taskList = pBuilding.GetAllBuildingTasks();
                for (int j = 0; j < taskList.Count; j++)
                {
                    // Removes at most the first task per candidate whose client id equals the
                    // JSON's "sClientId" value, then moves on to the next building; the result is
                    // true if any task was removed.
                    if (taskList[j] != null && taskList[j].GetClientId() == newContent.GetString("sClientId"))
                    {
                        taskList.RemoveAt(j);
                        bDeleted = true;
                        break;
                    }
                }
            }
        }
        return bDeleted;
    }

    public string GetBuildingQuantityStatus(BUILDING_TYPE eBuilding)
    {
        int iTotalBuildingAmount = 0;
        int iUsedBuildingAmount = 0;
        // Gives "used/limit": a count of 1 with a limit of 3 gives "1/3", a type with no loaded
        // limit gives "count/-1", and None gives "0/0".
        if (eBuilding != BUILDING_TYPE.None)
        {
            iTotalBuildingAmount = GetBuildingLimit(eBuilding);
            iUsedBuildingAmount = GetBuildingCount(eBuilding);
        }
        return string.Format("{0}/{1}", iUsedBuildingAmount, iTotalBuildingAmount);
    }

    protected void OnManagementLoadFinished(RenrenorTriggerEvent pEvent)
    {
        // Loads the limits once the management data has finished loading.
        UpdateCapacity();
    }

    protected void OnBuildingUpdated(RenrenorTriggerEvent pEvent)
    {
        BaseBuilding pBuilding = pEvent.GetParam<BaseBuilding>(0);
        // Only a MainHall change reloads limits; other building types, MainHallBoss included, are
        // ignored.
        if (pBuilding != null && pBuilding.GetBuildingType() == BUILDING_TYPE.MainHall)
        {
            // UpdateCapacity is passed to Scheduler.Execute instead of being called directly from
            // the event handler.
            Scheduler.Execute(delegate
            {
                UpdateCapacity();
            });
        }
    }


}
