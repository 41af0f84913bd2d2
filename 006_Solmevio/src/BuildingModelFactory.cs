/*
 * A single factory instance turns BuildingSettings into pooled model instances. Each settings
 * value maps to a model key made of the type name and a model level, or the type name and "Anim"
 * when IsAnimatedModel says so. The first request for a key loads that BuildingModel from the
 * Buildings bundle and creates a ManagedSpawnPool for it, and later requests reuse the pool.
 * Helper methods switch the settings to a derived type before spawning: tower gun, warehouse
 * liquid or destroyed placeholder. SpawnComplete assembles, parents, starts and time-scales every
 * model of one building.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BuildingModelFactory
{
	// Note : The pools path are prefab paths into Rescources/Models/Buildings
	private const string MODEL_PREFAB_PATH = "Models/Buildings/{0}";
	
	/// <summary>
	/// The instance is created on the first GetInstance and dropped by Clear. After Clear, a new
	/// instance starts with an empty pool dictionary.
	/// </summary>
	private static BuildingModelFactory m_instance;
	/// <summary>
	/// Keeps one pool per model key. An entry whose pool compares as null is replaced on the next
	/// request for that key.
	/// </summary>
	protected readonly Dictionary<string, SpawnPool> m_dPools = new Dictionary<string, SpawnPool>();
	
	// ============================================================================================================================
	// MANAGEMENT =================================================================================================================
	
	public static BuildingModelFactory GetInstance()
	{
		if (m_instance == null)
			m_instance = new BuildingModelFactory();
		return m_instance;
	}

	public static void Clear()
	{
		m_instance = null;
	}
	
	// ============================================================================================================================
	// PUBLIC METHODS =============================================================================================================
	
	protected SpawnPool GetPool(BuildingSettings pSetting)
	{
		// Outside play mode no pool is made, so every spawn method returns null in the editor.
		if (!Application.isPlaying)
			return null;

		// Check the Pool already register
		SpawnPool pPool;
		string sModelKey = GetModelKey(pSetting);
		if (m_dPools.TryGetValue(sModelKey, out pPool) && pPool != null)
		{
			return pPool;
		}
		
		// Spawn a new Pool !
		string sModelPrefab = string.Format(MODEL_PREFAB_PATH, sModelKey);
		// The model is loaded by key from the Buildings bundle. When none exists, null is returned
		// and nothing is cached, so the next request tries the load again.
		BuildingModel pModel = DorvenexBundles.Load<BuildingModel>(DorvenexBundles.BUNDLES.Buildings, sModelKey);
		
		if (pModel == null)
			return null;

		pPool = SpawnPool.Create<ManagedSpawnPool>(pModel.gameObject, sModelKey);
		m_dPools[sModelKey] = pPool;
		
		return pPool;
	}
	
	public BuildingModel SpawnModel(BuildingSettings pSetting)
	{
		SpawnPool pPool = GetPool(pSetting);
		if (pPool != null)
		{
			// Several levels that resolve to the same model key share one pool. Each spawned
			// instance is still given the settings of its own request.
			BuildingModel pInstance = pPool.Spawn<BuildingModel>();

			if (pInstance != null)
			{
				pInstance.SetBuildingSettings(pSetting);
				return pInstance;
			}
		}
		return null;
	}
	
	public Transform GetModel(BuildingSettings pSetting)
	{
		SpawnPool pPool = GetPool(pSetting);
		if (pPool != null)
		{
			// Spawns from the same pool but returns the raw Transform without applying the
			// settings.
			Transform pInstance = pPool.Spawn<Transform>();

			if (pInstance != null)
				return pInstance;
		}
		return null;
	}

	public BuildingModel SpawnDestroyedModel(BUILDING_TYPE eType)
	{
		// MainHall gives size 2, Barrier gives -1 (no destroyed model) and every other type gives
		// 1. That size is used as the level of a DestroyedBuilding setting.
		int iModelSize = GetDestroyedBuildingSize(eType);
		if (iModelSize == -1)
			return null;

		BuildingSettings pSetting = new BuildingSettings(BUILDING_TYPE.DestroyedBuilding, iModelSize);
		
		SpawnPool pPool = GetPool(pSetting);
		if (pPool != null)
		{
			BuildingModel pInstance = pPool.Spawn<BuildingModel>();
			if (pInstance != null)
			{
				pInstance.SetBuildingSettings(pSetting);
				return pInstance;
			}
		}
		return null;
	}
	
	protected SpawnPool GetDestroyedPool(BUILDING_TYPE eType)
	{
		int iModelSize = GetDestroyedBuildingSize(eType);
		if (iModelSize == -1)
			return null;
		// This resolves the same pool that SpawnDestroyedModel spawns from.
		return GetPool(new BuildingSettings(BUILDING_TYPE.DestroyedBuilding, iModelSize));
	}

	// ============================================================================================================================
	// STATIC METHODS =============================================================================================================
	
	public static void SetBattleMode(bool bBattleMode)
	{
		// Unused for now because we want to use same shading for Battle and not
	}

	public static bool IsAnimatedModel(BUILDING_TYPE eType)
	{
		return false;
	}

	// ============================================================================================================================
	// STATIC METHODS =============================================================================================================

	public static int GetModelTextureId(BuildingSettings pSetting)
	{
		int iModelLevel = 0;
		if (IsAnimatedModel(pSetting.m_eBuildingType) == true)
			iModelLevel = 0;
		else if (pSetting.m_iTowerLevel > 3)
		{
			switch(pSetting.m_eBuildingType)
			{
				case BUILDING_TYPE.DefensorFactory :
				case BUILDING_TYPE.Barrier :
				case BUILDING_TYPE.StrongTower :
				case BUILDING_TYPE.SplashTower :
				case BUILDING_TYPE.AntiAirTower :
				case BUILDING_TYPE.BarrierConnector :
				case BUILDING_TYPE.StrongTowerGun :
				case BUILDING_TYPE.SplashTowerGun :
				case BUILDING_TYPE.AntiAirTowerGun :
				case BUILDING_TYPE.ExtractorNano :
				case BUILDING_TYPE.WarehouseThorium :
					iModelLevel = 1;
				break;
				default : iModelLevel = 0; break;
			}
		}
		return iModelLevel;
	}

	public static int GetDestroyedBuildingSize(BUILDING_TYPE eType)
	{
		switch (eType)
		{
		case BUILDING_TYPE.Barrier:
			return -1;
		case BUILDING_TYPE.MainHall:
			return 2;
		default:
			return 1;
		}
	}
	
	// ============================================================================================================================
	// GUN ========================================================================================================================

	public BuildingModelGun SpawnTowerGun(BuildingSettings pSetting)
	{
		// Maps each of the five tower types to its gun type. Any other type stays Undefined, and
		// the method returns null.
		BUILDING_TYPE eGunType = BUILDING_TYPE.Undefined;
		switch(pSetting.m_eBuildingType)
		{
		case BUILDING_TYPE.SpeedTower:
			eGunType = BUILDING_TYPE.SpeedTowerGun;
			break;
		case BUILDING_TYPE.StrongTower:
			eGunType = BUILDING_TYPE.StrongTowerGun;
			break;
		case BUILDING_TYPE.SplashTower:
			eGunType = BUILDING_TYPE.SplashTowerGun;
			break;
		case BUILDING_TYPE.AntiAirTower:
			eGunType = BUILDING_TYPE.AntiAirTowerGun;
			break;
		case BUILDING_TYPE.ChainTower :
			eGunType = BUILDING_TYPE.ChainTowerGun;
			break;
		default:
			eGunType = BUILDING_TYPE.Undefined;
			break;
		}
		
		if (eGunType == BUILDING_TYPE.Undefined)
			return null;

		// The settings keep their level and only their type changes, so the gun model is resolved
		// at the tower's level.
		pSetting.m_eBuildingType = eGunType;

		BuildingModel pModel = SpawnModel(pSetting);
		
		if (pModel is BuildingModelGun)
			return (BuildingModelGun)pModel;
		else if (pModel == null)
			Debug.LogWarning("" + (BUILDING_TYPE)(pSetting.m_eBuildingType + pSetting.m_iTowerLevel) + " does not have a gun model!");
		else
		{
			// A spawned model that is not a BuildingModelGun is despawned before null is returned,
			// so the caller never receives it.
			pModel.Despawn();
			Debug.LogWarning("" + (BUILDING_TYPE)(pSetting.m_eBuildingType + pSetting.m_iTowerLevel) + " is not a gun model!", pModel.gameObject);
		}

		return null;
	}

	// ============================================================================================================================
	// WAREHOUSE LIQUID ===========================================================================================================
	
	public BuildingModel SpawnWarehouseLiquid(BuildingSettings pSetting)
	{
		BUILDING_TYPE eLiquidType = BUILDING_TYPE.Undefined;
		switch(pSetting.m_eBuildingType)
		{
			// Both warehouse types map to a liquid model at the same level. Every other type
			// returns null.
			case BUILDING_TYPE.WarehouseThorium :
				eLiquidType = BUILDING_TYPE.LiquidThorium;
				break;
			case BUILDING_TYPE.WarehouseNano:
				eLiquidType = BUILDING_TYPE.LiquidNano;
				break;
			default:
				eLiquidType = BUILDING_TYPE.Undefined;
				break;
		}
		
		if (eLiquidType == BUILDING_TYPE.Undefined)
			return null;
		
		pSetting.m_eBuildingType = eLiquidType;
		return SpawnModel(pSetting);
	}
	
	// ============================================================================================================================
	//  OTHERS ====================================================================================================================
	public BuildingModel[] SpawnComplete(BuildingSettings pSetting, Transform tParent = null, bool bAutoPlayIdle = false, float fAnimTimeScale = 1f)
	{
		BuildingModel[] pModels = null;
		BuildingModel pTower;
		Vector3[] mOffsets = null;

		switch(pSetting.m_eBuildingType)
		{
			case BUILDING_TYPE.Barrier :
				pModels = new BuildingModel[1];
				pModels[0] = SpawnModel(pSetting);
				break;
			
			case BUILDING_TYPE.SpeedTower :
			case BUILDING_TYPE.StrongTower :
			case BUILDING_TYPE.SplashTower :
			case BUILDING_TYPE.AntiAirTower :
			case BUILDING_TYPE.ChainTower :
				pTower = SpawnModel(pSetting);
				// A tower whose spawned model is a BuildingModelTower is returned alone. Otherwise
				// a separate gun is spawned as the second entry, and that entry is null when no
				// gun model exists.
				if (pTower is BuildingModelTower)
				{
					pModels = new BuildingModel[1];
					pModels[0] = pTower;
				}
				else
				{
					pModels = new BuildingModel[2];
					pModels[0] = pTower;
					pModels[1] = SpawnTowerGun(pSetting);
				}
				break;
			
			case BUILDING_TYPE.WarehouseThorium :
			case BUILDING_TYPE.WarehouseNano :
				pModels = new BuildingModel[1];
				pModels[0] = SpawnModel(pSetting);
				break;

			case BUILDING_TYPE.MainHall :
				pModels = new BuildingModel[1];
				pModels[0] = SpawnModel(pSetting);
				if (pModels[0] is BuildingModelMainHall)
				{
					BuildingModelMainHall MainHall = (BuildingModelMainHall)pModels[0];
					// The main hall's queen, if present, is set to her idle animation as soon as
					// the hall is spawned.
					if (MainHall.GetQueen()!= null)
						MainHall.GetQueen().SetAnimation(MainHall.GetQueen().GetIdleAnim(),true,false);
				}
				break;
			default:
			pModels = new BuildingModel[1];
			pModels[0] = SpawnModel(pSetting);
			break;
		}
		
		// Models are reparented only when a parent is given. mOffsets stays null in this method,
		// so each model is placed through ResetPosition.
		if (pModels != null && tParent != null)
		{
			for (int i = 0; i < pModels.Length; i++)
			if (pModels[i] != null)
			{
				pModels[i].GetTransform().parent = tParent;
				if (mOffsets != null && i < mOffsets.Length)
				{
					Vector3 pos = pModels[i].GetStartPos();
					pos += mOffsets[i];
					pModels[i].GetTransform().localPosition = pos;
				}
				else
					pModels[i].ResetPosition();
			}
		}

		// Idle starts before SetTimeScale below. Subclasses that divide durations by GetTimeScale
		// inside PlayIdle therefore read the time scale the model had before this call.
		if (pModels != null && bAutoPlayIdle)
		for (int i = 0; i < pModels.Length; i++)
		if (pModels[i] is BuildingModelAnimated)
			((BuildingModelAnimated)pModels[i]).Play("Idle", true);

		// Set timescale for each animations
		if (pModels != null)
		{
			// Every non-null model gets fAnimTimeScale, which defaults to 1.
			for(int i = 0 ; i < pModels.Length ; i++)
				if(pModels[i] != null)
					pModels[i].SetTimeScale(fAnimTimeScale);
		}
		return pModels;
	}

	// ============================================================================================================================
	// WRAPPERS FOR CALLER ========================================================================================================

	public BuildingModel SpawnModel(BUILDING_TYPE eBuildingType, int iLevel = 0)
	{
		// Both wrappers build a fresh BuildingSettings from the type and the level, which defaults
		// to 0.
		return SpawnModel(new BuildingSettings(eBuildingType, iLevel));
	}

	public BuildingModelGun SpawnTowerGun(BUILDING_TYPE eType, int iLevel = 0)
	{
		return SpawnTowerGun(new BuildingSettings(eType, iLevel));
	}

	// ============================================================================================================================
	// GETTER =====================================================================================================================

	public static string GetModelKey(BuildingSettings pSetting, bool bDirectModelLevel = false)
	{
		string sModelKey;
		// Example: a StrongTower whose data maps it to model 1 gives the key "StrongTower1".
		if (IsAnimatedModel(pSetting.m_eBuildingType))
		{
			sModelKey = pSetting.m_eBuildingType.ToString() + "Anim";
		}
		else
		{
			int iModelLevel = GetModelLevel(pSetting, bDirectModelLevel);
			sModelKey = pSetting.m_eBuildingType.ToString() + iModelLevel;
		}
		return sModelKey;
	}

	public static int GetModelLevel(BuildingSettings pSetting, bool bDirectModelLevel = false)
	{
		int iModelLevel = pSetting.m_iTowerLevel;
		BUILDING_TYPE eType = pSetting.m_eBuildingType;

		// For HeroesHall, the tower level is replaced only when the server setting is enabled and
		// hero data lists unlocked heroes for that level. The first listed hero then picks model 0
		// to 3, and any other hero gives -1. In all other cases the raw level is kept.
		if (eType == BUILDING_TYPE.HeroesHall)
		{
			if (WebServiceHandler.GetInstance().m_ServerDefs != null && WebServiceHandler.GetInstance().m_ServerDefs.IsSelectFirstHeroEnabled())
			{
				HeroData pData = SceneBuildingInfo.GetHeroData();
				if (pData != null)
				{
					HeroType[] tab = pData.GetUnlockedHero(pSetting.m_iTowerLevel);
					if (tab != null)
					{
						// Only the first entry is read, so the array must hold at least one entry.
						HeroType eHeroType = tab[0];
						// Differenciate hero index with model level
						iModelLevel = - 1;
						switch (eHeroType)
						{
						case HeroType.HERO_MAXIMUS:
							iModelLevel = 0;
							break;
						case HeroType.HERO_IRONLADY:
							iModelLevel = 1;
							break;
						case HeroType.HERO_TESLA:
							iModelLevel = 2;
							break;
						case HeroType.HERO_CHARGER:
							iModelLevel = 3;
							break;
						default:
							iModelLevel = - 1;
							break;
						}
					}
				}
			}
		}
		else if (!bDirectModelLevel)
		{
			// Handle towers and gun model level
			UnitData? pData = GameDataReader.GetBuildingData(eType, iModelLevel); // Here we prevent gun type
			// When a type has no data entry, the "Gun" suffix is cut off and the base tower's data
			// is used instead. Example: StrongTowerGun falls back to StrongTower, so the gun
			// follows the tower's model level. A name that starts with "Gun" is not trimmed,
			// because the index must be above 0.
			if (!pData.HasValue)
			{
				// Remove 'Gun' suffix to instantiate proper DATA
				// This code prevent unwanted Tower Model to be spawned
				string sPrefix = (string)eType.ToString();
				int iPosGun = sPrefix.IndexOf("Gun");
				if (iPosGun > 0)
				{	
					sPrefix = sPrefix.Substring(0, iPosGun);
					if (Enum.IsDefined(typeof(BUILDING_TYPE), sPrefix))
					{
						eType = (BUILDING_TYPE)Enum.Parse(typeof(BUILDING_TYPE), sPrefix);
						pData = GameDataReader.GetBuildingData(eType, iModelLevel);
					}
				}
			}

			// When data exists and declares a model, that model index replaces the raw level;
			// otherwise the raw level is returned. Passing bDirectModelLevel as true skips this
			// lookup entirely.
			if (pData.HasValue)
			{
				if (pData.Value.HasModel())
					iModelLevel = pData.Value.GetModel();
			}
		}

		return iModelLevel;
	}
}
