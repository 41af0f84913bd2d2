/*
 * Static holder for the scene's base state. It turns a saved JSON base into BaseBuilding objects
 * and back. It also keeps the loaded team, owner, hero, army, clan army and bot research data that
 * other code reads after a load. LoadBuildings resets the ghost list and build counter, creates
 * buildings with the main hall first, relocates overlapping ones, then applies repair rules for
 * the current game mode. SaveBuildings writes the buildings back, plus ghosts kept from unresolved
 * class names, with the build counter and owner id. The task, defender factory and bot level
 * methods look buildings up through BuildingsInfoManager, so buildings must be loaded and
 * registered before these methods are called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SceneBuildingInfo
{
	protected static PlayerInfo		m_pBaseOwner;		//!< Self Explanatory
	protected static TeamType		m_eLoadedTeam;		//!< Loaded scene team ( is it manage team (OWN) or protect team (FOE) ?  )
	/// <summary>
	/// Written by SaveBuildings as _iBuildCount and pre-incremented by AddLoadedBuildingIdCount.
	/// LoadBuildings sets it from the save, or to 0 after a wipe.
	/// </summary>
	protected static EncodedLong	m_iBuildedCount;	//!< ID Last build building
	/// <summary>
	/// Records whose class name could not be resolved on load. SaveBuildings writes them out again
	/// so they are not lost from the save.
	/// </summary>
	protected static List<GhostBuilding>		m_lGhosts;          //!< List of ghosts to save as well
	protected static HeroInfo		m_pHeroInfo;			//!< Self Explanatory
	protected static HeroData		m_pHeroData;			//!< Self Explanatory
	protected static ArmyData		m_pArmyData;			//!< Self Explanatory
	protected static ArmyData		m_pArmyDataClan;		//!< Self Explanatory :Only for enemy clan used to set the same Clan Defenders to each new base
	protected static BotResearchData	m_pBotResearchData;		//!< Self Explanatory :Only for enemy clan used to set the same Bot research
	/// <summary>
	/// Cleared when a readable save is loaded. Set true once LoadAllTasksFromJson finishes,
	/// including when it receives "none".
	/// </summary>
	protected static bool			m_bTasksLoaded;	
	/// <summary>
	/// True from the moment _RepairAllBuildings finds a destroyed auto-repair building until its
	/// whole pass ends. LoadBuildings clears it for readable saves.
	/// </summary>
	protected static bool			m_bIsRepairing;
	/// LOADING FUNCTIONS /////////////
	public static BaseBuilding[] LoadBuildings( string sJson, TeamType team, bool bForceLoad = false)
    {
        // The ghost list is reset on every load, so ghosts from a previously loaded base are never
        // saved with this one.
        m_lGhosts = new List<GhostBuilding>();
		m_eLoadedTeam = team;
		List<BaseBuilding> lBuildings = new List<BaseBuilding>();

		JsonObjectHelper pJson = new JsonObjectHelper(sJson);
		int iJSONversion = DorvenexUtility.GetJSonVersion(pJson);
		long
			id = pJson.GetLong("_iBuildCount", -1);
		
		// A version of -1 or 1, or a missing _iBuildCount key, sends the load down the wipe path.
		if( iJSONversion == -1 || id == -1 || iJSONversion == 1)
		{
			Debug.LogError("base wiped:incompatible with current build");

			string localSave = DorvenexGameSaver.GetPlayerBuildingsSave();
			if(localSave != string.Empty && localSave != sJson)
			{
				Debug.LogError("Restoring from local save");
				// Recurses on the local save; if that save is unreadable too, the next call sees
				// the same text and wipes the base instead.
				return LoadBuildings(localSave, team, bForceLoad);
			} 

			// With no usable backup, the locally stored building, task, army, bot research and
			// player entries are cleared. The base then restarts with a new main hall and build
			// counter 0.
			PlayerPrefs.DeleteKey("test.mytowers");
			PlayerPrefs.DeleteKey("test.myTasks");
			PlayerPrefs.DeleteKey("test.myArmy");
			PlayerPrefs.DeleteKey("test.myBotResearch");
			PlayerPrefs.DeleteKey("test.playerInfo");
			lBuildings.Add(CreateMainHall());
			id = 0;
			
			// Display global message
			GlobalTextInfo.GetInstance().AddText("base wiped:incompatible with current build");
			GlobalTextInfo.GetInstance().AddText("base wiped:incompatible with current build");
			GlobalTextInfo.GetInstance().AddText("base wiped:incompatible with current build");
			GlobalTextInfo.GetInstance().AddText("this is not your fault.");
		}
		else
		{
			// Placeholder value only: the counter is replaced with the saved id at the end of the
			// method.
			m_iBuildedCount = long.MinValue;
			m_bTasksLoaded = false;
			m_bIsRepairing = false;
			Hashtable buildings = pJson.ToHashtable();
			List<JsonObjectHelper> orderedJons = new List<JsonObjectHelper>(buildings.Count);
			List<JsonObjectHelper> vToMove = new List<JsonObjectHelper>();
			foreach (DictionaryEntry pBuilding in buildings)
            {
				// Top-level keys beginning with "_" are metadata such as _iBuildCount and _pid
				// (see SaveBuildings), so only the other entries are building records.
				if(!pBuilding.Key.ToString().StartsWith("_"))
					orderedJons.Add(new JsonObjectHelper(pBuilding.Value));
			}
			System.Type baseType = typeof(BaseBuilding);
            string sTypeName;
            string sPosName;
            // Versions up to 2 store the class and position under long key names. Version 3, which
            // SaveBuildings writes, uses the short names.
            if(iJSONversion <= 2)
            {
                sTypeName = "classType";
                sPosName = "vPos";
            }else
            {
                sTypeName = "ct";
                sPosName = "pos";
            }

			// Records are sorted by their id compared as text, and records without an id come
			// first. For example, ids "10" and "2" sort as "10" then "2". Sorted order decides
			// which of two overlapping buildings keeps its spot.
			orderedJons.Sort(delegate(JsonObjectHelper x, JsonObjectHelper y)
			{
              string cX = x.GetString("id", null);
              string cY = y.GetString("id", null);
              if (cX == null && cY == null)
              {
                  return 0;
              }
              else if (cX == null)
              {
                  return -1;
              }
              else if (cY == null)
              {
                  return 1;
              }
              else
              {
                  return x.GetString("id", null).CompareTo(y.GetString("id", null));
              }
            });

			// Main hall is loaded first
			JsonObjectHelper pMainHall = null;
			// If several records have bt "MainHall", the last one in sorted order is moved to the
			// front.
			foreach(JsonObjectHelper pSetting in orderedJons)
			{
				if(pSetting.GetString("bt", null) == "MainHall")
					pMainHall = pSetting;
			}
			// Placed first, the main hall is checked against an empty list and so is never
			// deferred. Later buildings that overlap it are deferred instead.
			if(pMainHall != null)
			{
				orderedJons.Remove(pMainHall);
				orderedJons.Insert(0, pMainHall);
			}

			bool bAllowTrashBuilding = false;
			// Trash buildings are dropped unless server definitions exist and enable them.
			if(WebServiceHandler.GetInstance().m_ServerDefs != null)
			{
				bAllowTrashBuilding = WebServiceHandler.GetInstance().m_ServerDefs.IsTrashBuildingEnabled();
			}

			for(int i = 0; i < orderedJons.Count; i++){
				pJson = orderedJons[i];
				Type classType = DorvenexUtility.ParseBuildingClassTypeName(pJson.GetString(sTypeName, null));
				// An unknown class name keeps the raw record as a ghost, so it survives the next
				// save.
				if(classType == null){
					Debug.LogError("WTF nao tem classe: \""+pJson.GetString(sTypeName,null)+"\"\nJSon: "+pJson.ToString());
					GhostBuilding ghost = new GhostBuilding();
					ghost.FromJsonObject(pJson);
					m_lGhosts.Add(ghost);
				}
				else{

					// Remove garbage from loaded building list
					if(!bAllowTrashBuilding && classType == typeof(TrashBuilding) ){
						continue;
					}

					// Save-ignored types are never created, matching SaveBuildings, which never
					// writes them.
					if(IsSaveIgnore(classType)){
						continue;
					}

					if(classType == baseType || classType.IsSubclassOf(baseType))
                    {
						bool bLoadBuilding = true;

						// Without bForceLoad, a record is deferred to vToMove when
						// AreaContainsBuilding reports an already loaded building within 2.5 of
						// its position. Such a record is not created here.
						if(!bForceLoad)// Non Main Base loader (don't load som shit)
						{
                            Vector3 pos = pJson.GetVector3(sPosName, null);
							bLoadBuilding = !BaseBuilding.AreaContainsBuilding(lBuildings, pos, 2.5f);
							if(!bLoadBuilding)
								vToMove.Add(pJson);
						}

						if( bLoadBuilding )
                        {
							BaseBuilding pBuilding = BaseBuilding.Create<BaseBuilding>(pJson, iJSONversion);
							if( pBuilding != null )
                            {
								pBuilding.SetCurrentTeam(m_eLoadedTeam);
								lBuildings.Add(pBuilding);
							}
						}
					}
				}
			}

			// Each deferred record gets the first free tile that GetFirstAvailableTile finds from
			// its old position for its size. That tile's position is written into the record
			// before the building is created. A building with size 0, or with no free tile, is not
			// loaded.
			for(int i = 0; i < vToMove.Count; i++)
			{
				pJson = vToMove[i];
				Vector3 pos = pJson.GetVector3(sPosName, null);
				
				int iSize = 0;
				BUILDING_TYPE eType = BUILDING_TYPE.Undefined;
				// Only versions up to 3 yield a type here. Any other version keeps Undefined, and
				// the size then depends on what GetBuildingData returns for it.
				if(iJSONversion <= 2)
				{
					eType = pJson.GetEnum<BUILDING_TYPE>("eBuildingType");
				}else if(iJSONversion == 3)
				{
					eType = DorvenexUtility.ParseBuildingEnumName(pJson.GetString("bt",null));
				}

				UnitData? XMLData = GameDataReader.GetBuildingData(eType, 0, 0);
				if(XMLData.HasValue)
					iSize = XMLData.Value.GetSize();

				if(iSize > 0)
				{
					RenrenorPoint2? tilePos = BuildingsTileManager.GetInstance().GetFirstAvailableTile(pos,iSize);
					if(tilePos.HasValue)
					{
						Vector3 newPos = BuildingsTileManager.TilePoint.GetPosition(tilePos.Value, iSize);
						Debug.Log(string.Format("A {0} have been moved from {1} to {2} due to irregular placement", eType.ToString(), pos, newPos));
						// The new position is stored as a list of three floats under the version's
						// position key, so Create reads the moved position.
						float[] arrayPos = {newPos[0], newPos[1], newPos[2]};
						pJson.AddValue(sPosName, new ArrayList(arrayPos));
						BaseBuilding pBuilding = BaseBuilding.Create<BaseBuilding>(pJson, iJSONversion);
						if( pBuilding != null )
						{
							pBuilding.SetCurrentTeam(m_eLoadedTeam);
							lBuildings.Add(pBuilding);
						}
					}
				}
			}
		}

		BaseBuilding[] vBuildings = null;
		if(lBuildings != null)
			vBuildings = lBuildings.ToArray();

		// Game mode decides what happens to damage. When managing, a repair prompt is queued if
		// any building is destroyed. When visiting, every auto-repair building starts repairing.
		// When fighting, destroyed auto-repair buildings are set to READY.
		if(GameModeChanger.IsManaging())
		{
			if(vBuildings != null)
			{
				bool bItemDestroyed = false;
				for(int i = 0; i < vBuildings.Length; i++)
				{
					if(vBuildings[i].GetBuildingState() == BuildingState.DESTROYED)
					{
						bItemDestroyed = true;
						break;
					}
				}
				if( bItemDestroyed )
				{
					// With the welcome screen enabled, the double-check coroutine runs. Otherwise
					// the popup is queued hidden, set to start the repair when it closes.
					if(WebServiceHandler.GetInstance().m_ServerDefs != null && WebServiceHandler.GetInstance().m_ServerDefs.IsWelcomeScreenEnabled())
						Scheduler.Execute(SocialReportPopup._DoubleCheckRepairBase());
					else
					{
						SocialReportPopup pWelcomePopup = UIPopupManager.GetPopup<SocialReportPopup>(false);
						if( pWelcomePopup != null )
						{
							pWelcomePopup.StartRepairOnClose();
							pWelcomePopup.gameObject.SetActive(false);
							pWelcomePopup.Queue(null);
						}
					}
				}
			}
		}
		else if(GameModeChanger.IsVisiting())
		{
			if(vBuildings != null)
			{
				for(int i = 0; i < vBuildings.Length; i++)
				{
					BaseBuilding pBuilding = vBuildings[i];
					if( pBuilding != null && pBuilding.IsAutoRepair() )
						pBuilding.StartRepair(true);
				}
			}
		}else if(GameModeChanger.IsFighting()  )
		{
			if(vBuildings != null)
			{
				for(int i = 0; i < vBuildings.Length; i++)
				{
					BaseBuilding pBuilding = vBuildings[i];
					if(pBuilding.IsAutoRepair() && pBuilding.GetBuildingState() == BuildingState.DESTROYED)
						pBuilding.SetBuildingState(BuildingState.READY);
				}
			}
		}
        // This is the saved _iBuildCount, or 0 after a wipe.
        m_iBuildedCount = id;
		
		// Army caches are cleared on each load. The next LoadArmyData, or a clan
		// LoadDefendersFactory, therefore stores its data fresh instead of merging into the
		// previous base's data.
		m_pArmyData = null;
		m_pArmyDataClan = null;
		return vBuildings;
	}
	
	public delegate bool BuildingFilter(BaseBuilding pBuilding);

	public static string SaveBuildings(BaseBuilding[] vBuildings, BuildingFilter delFilters = null)
    {
		// The result is one JSON object keyed by building id. A building is written when it is not
		// null, passes the filter (or there is no filter), is initialized and is not save-ignored.
		// Ghosts, version 3, the build counter and the owner id are added after. Ids must be
		// unique across buildings and ghosts, because Hashtable.Add throws on a repeated key.
		Hashtable pToSave = new Hashtable();

		for(int i = 0; i < vBuildings.Length; i++)
		{
			BaseBuilding pBuilding = vBuildings[i];
			bool bSave = false;

			if( pBuilding == null)
				continue;

			if(delFilters == null)
				bSave = true;
			else
				bSave = delFilters(pBuilding);

			if(bSave && pBuilding.GetBuildingState() == BuildingState.NOT_INITIALIZED)
				bSave = false;

            if (IsSaveIgnore(pBuilding.GetType()))
            {
                bSave = false;
            }

			if(bSave)
				pToSave.Add(pBuilding.GetBuildingId(),pBuilding.ToJsonHashtable());
		}
		if(m_lGhosts != null)
		{

			for(int i=0; i < m_lGhosts.Count; i++)
			{
				GhostBuilding ghost = m_lGhosts[i];
				pToSave.Add(ghost.GetBuildingId(),ghost.ToJsonHashtable());
			}
		}
		
		DorvenexUtility.AddJSonVersion(pToSave, 3);
		pToSave.Add("_iBuildCount", GetLoadedBuildingIdCount());
		// _pid is written only when an owner is set.
		if(m_pBaseOwner != null)
		{
			string id = m_pBaseOwner.GetId().ToString();
			pToSave.Add("_pid",id);
		}


		return MiniJSON.JsonEncode(pToSave);
	}


    protected static bool IsSaveIgnore(Type pType)
    {
        // A null type, DailyQuestBuilding and its subclasses are neither loaded nor saved.
        bool bIgnore = false;
        if (pType == null)
        {
            bIgnore = true;
        }
        else
        if (pType == typeof(DailyQuestBuilding) || pType.IsSubclassOf(typeof(DailyQuestBuilding)))
        {
            bIgnore = true;
        }

        return bIgnore;
    }

	public static void RepairAllBuildings()
    {
		// Runs the repair pass as a coroutine through Scheduler instead of inside the caller.
		Scheduler.Execute(_RepairAllBuildings());
	}

	protected static System.Collections.IEnumerator _RepairAllBuildings()
    {
		// Waits one frame, then walks every BUILDING_TYPE value and calls StartRepair(false) on
		// each auto-repair building of that type. It yields for a fixed update and a frame
		// whenever the timer's MayEndFrame returns true. After a type in which a destroyed
		// building began repair, it also waits 0.33 seconds before the next type.
		yield return null;
		VelsaniaTimingChecker pTimer = new VelsaniaTimingChecker(30);
		BUILDING_TYPE[] vAllTypes = (BUILDING_TYPE[])Enum.GetValues(typeof(BUILDING_TYPE));
		for(int j= 0; j < vAllTypes.Length; j++){
			bool bStartedRepair = false;
			EncodedList<BaseBuilding> lBuilding = BuildingsInfoManager.GetInstance().GetBuildingList(new BUILDING_TYPE[]{ vAllTypes[j] });
			pTimer.UpdateTimer();
			if(lBuilding != null && lBuilding.Count > 0)
            {
				for(int i = 0; i < lBuilding.Count; i++)
                {
					BaseBuilding pBuilding = lBuilding[i];
					if(pBuilding != null && pBuilding.IsAutoRepair())
                    {
						if(pBuilding.GetBuildingState() == BuildingState.DESTROYED)
                        {
							bStartedRepair = true;
							m_bIsRepairing = true;
						}
						pBuilding.StartRepair(false);
					}
					if(pTimer.MayEndFrame(true))
                    {
						yield return new WaitForFixedUpdate();
						yield return null;
					}
				}
			}
			if(bStartedRepair)
            {
				yield return new WaitForFixedUpdate();
				yield return new WaitForSeconds(0.33f);
			}
		}
		// Cleared only after every type has been processed.
		m_bIsRepairing = false;
	}

	public static bool IsRepairing(){
		return m_bIsRepairing;
	}

	public static string[] SaveTasks(BaseBuilding[] vBuildings){
		List<string> vTasks = new List<string>();
		for(int i = 0; i < vBuildings.Length; i++){
			// Each building gives zero or more task tables, and each becomes one JSON string. Each
			// string is also copied to the clipboard, so the last task encoded is what remains
			// there.
			Hashtable[] vHashTask = vBuildings[i].ToJsonHashtableTask();
			for(int j = 0; j < vHashTask.Length; j++){
				vTasks.Add(MiniJSON.JsonEncode(vHashTask[j]));
				ClipboardHelper.SetClipBoardString(vTasks[vTasks.Count-1]);
			}
		}
		return vTasks.ToArray();
	}
	
	public static void LoadAllTasksFromJson(string json){
		// "none" means there are no tasks, yet it still counts as loaded.
		if(json == "none"){
			m_bTasksLoaded = true;
			return;
		}
		JsonObjectHelper pJson = new JsonObjectHelper(json);
		ArrayList vTaslInfo = pJson.ToArray();
		// Tasks whose building no longer exists are removed through WebServiceHandler by their
		// numeric id. The rest are applied to their building.
		if(vTaslInfo != null){
			for(int i = 0; i < vTaslInfo.Count; i++){
				Hashtable pInfo = (Hashtable)vTaslInfo[i];
				string id = pInfo["building_id"].ToString();
				BaseBuilding pBuilding = BuildingsInfoManager.GetInstance().GetBuildingById(id);
				if(pBuilding != null){
					pBuilding.FromJsonObjectTask(new JsonObjectHelper(pInfo));
				}
				else{
					WebServiceHandler.GetInstance().RemoveTask(int.Parse(pInfo["id"].ToString()));
				}
			}
		}

		// The flag is set before OnTasksLoaded, so buildings reacting to that call already see
		// IsTasksLoaded return true.
		m_bTasksLoaded = true;
		BaseBuilding[] vBuildings = GameWorld.GetUnitsManager().GetBuildingsArray();
		for(int i = 0; i < vBuildings.Length; i++){
			if(vBuildings[i] != null ){
				vBuildings[i].OnTasksLoaded();
			}
		}
	}

	public static bool IsTasksLoaded(){
		return m_bTasksLoaded;
	}
	public static void SaveArmyData(){
		if(m_pArmyData != null)
			PlayerPrefs.SetString("test.myArmy",m_pArmyData.ToJson());
	}
		
	public static ArmyData LoadArmyData(string sJson, bool bReplaceCurrent = false){
		// The JSON is parsed into a new ArmyData. It replaces the cache when asked or when no
		// cache exists, as after LoadBuildings; otherwise it is merged into the cache. The method
		// returns the parsed object, not the cache.
		ArmyData pMovedArmyInfo = new ArmyData();
		if(pMovedArmyInfo != null)
			pMovedArmyInfo.FromJson(sJson);

		if(bReplaceCurrent || m_pArmyData == null)
			m_pArmyData = pMovedArmyInfo;
		else
			m_pArmyData.Merge(pMovedArmyInfo);
		return pMovedArmyInfo;
	}

	public static string SaveDefendersFactory(ARMY_TYPE eArmyType)
	{
		// For Defensor, the result maps each DefensorFactory id to its available army, or is
		// "none" when the building list is null. For Clan, it is the cached clan army JSON. Any
		// other case, or a missing clan army, returns an empty string.
		if (eArmyType== ARMY_TYPE.Defensor)
        {
			EncodedList<BaseBuilding> vBuildings = BuildingsInfoManager.GetInstance().GetBuildingList(new BUILDING_TYPE[]{ BUILDING_TYPE.DefensorFactory  });
			if(vBuildings == null)
				return "none";
			Hashtable pDefFacData = new Hashtable(vBuildings.Count);
			for(int i = 0; i < vBuildings.Count; i++){
				if(vBuildings[i] is DefensorFactory ){
					DefensorFactory pFactory = (DefensorFactory)vBuildings[i];
					string facId = pFactory.GetBuildingId();
					Hashtable jsonAvArmy = pFactory.GetAvailableArmyData().ToJsonHashtable(true);
					pDefFacData[facId] = jsonAvArmy;
				}
			}
			return MiniJSON.JsonEncode(pDefFacData);
		}else if(eArmyType == ARMY_TYPE.Clan){
			if(GetArmyDataClan() != null)
				return GetArmyDataClan().ToJson();
		}
		return string.Empty;
	}
	
	public static void LoadDefendersFactory(string sJson, ARMY_TYPE eArmyType){
		// Reverses SaveDefendersFactory. For Defensor, each key is a factory id; ids not found, or
		// not factories, are skipped. For Clan, the parsed army is cached only when none is
		// cached, but it is handed to every factory either way.
		object pLoaded = MiniJSON.JsonDecode(sJson);
		if(eArmyType == ARMY_TYPE.Defensor){
			if(pLoaded is Hashtable ){
				Hashtable pDefFacData = (Hashtable)pLoaded;
				foreach(object key in pDefFacData.Keys){
					BaseBuilding pDefensor = BuildingsInfoManager.GetInstance().GetBuildingById(key.ToString()); 
					if(pDefensor != null && pDefensor is DefensorFactory ){
						DefensorFactory df = (DefensorFactory)pDefensor;
						JsonObjectHelper jsonAvArmy = new JsonObjectHelper(pDefFacData[key]);
						df.GetAvailableArmyData().FromJsonObject(jsonAvArmy, true);
					}
				}
			}
		}else if(eArmyType == ARMY_TYPE.Clan){
			ArmyData pMovedArmyInfo = new ArmyData();
			if(pMovedArmyInfo != null)
				pMovedArmyInfo.FromJson(sJson);
			if(m_pArmyDataClan == null)
				m_pArmyDataClan = pMovedArmyInfo;

			EncodedList<BaseBuilding> vBuildings = BuildingsInfoManager.GetInstance().GetBuildingList(new BUILDING_TYPE[]{ BUILDING_TYPE.DefensorFactory  });
			if(vBuildings != null){
				for(int i = 0; i < vBuildings.Count; i++){
					if(vBuildings[i] is DefensorFactory ){
						DefensorFactory pFactory = (DefensorFactory)vBuildings[i];
						pFactory.SetAvailableArmyDataClan(pMovedArmyInfo);
					}
				}
			}
		}
	}

	public static void SaveBotResearch(){
		if(m_pBotResearchData != null)
			PlayerPrefs.SetString("test.myBotResearch",m_pBotResearchData.ToJson());
	}
	
	public static BotResearchData LoadBotResearch(string sJson){
		// Always replaces the cached bot research data with a fresh parse.
		m_pBotResearchData = new BotResearchData();
		m_pBotResearchData.FromJson(sJson);
		return m_pBotResearchData;
	}

	public static BaseBuilding CreateMainHall()
    {
		// Creates a level-0 main hall. The tile search starts from the midpoint of the tile
		// limits: limits (0,0,0) to (40,0,40) give a start of (20,0,20). The team is set only when
		// the loaded team is not TEAM_1. If no tile is found, the building is returned unplaced.
		BuildingSettings pSettings = new BuildingSettings(BUILDING_TYPE.MainHall,0);
		BaseBuilding pBuilding = BaseBuilding.Create<BaseBuilding>(pSettings);
		if(pBuilding != null)
        {
			pBuilding.Initialize(true);
			Vector3 vSize = Vector3.zero;
			Vector3 vMin = BuildingsTileManager.GetInstance().GetLimitPositionMin();
			Vector3 vMax = BuildingsTileManager.GetInstance().GetLimitPositionMax();

			for(int i = 0; i < 3; i++)
            {
				vSize[i] = (vMax[i] - vMin[i]) * 0.5f + vMin[i];
			}
			RenrenorPoint2? tilePos = BuildingsTileManager.GetInstance().GetFirstAvailableTile(vSize, pSettings.GetTileSize());
			if(tilePos.HasValue)
            {
				// Load building 
				vSize =  BuildingsTileManager.TilePoint.GetPosition(tilePos.Value,pSettings.GetTileSize());
				pBuilding.SetPosition( vSize );
				if(m_eLoadedTeam != TeamType.TEAM_1)
					pBuilding.SetCurrentTeam(m_eLoadedTeam);
				
				pBuilding.StartUpgrade(true);
			}
			else
            {
				// Vanilla wiped base:No tile at the center wtf?
				Debug.LogError("Couldn't Create Main HALL! game will bug.");
			}
		}
			
		return pBuilding;
	}

	public static void SetHeroData(HeroData pHeroData){
		m_pHeroData = pHeroData;
	}

	public static void SetHeroInfo(HeroInfo pHeroInfo){
		m_pHeroInfo = pHeroInfo;
	}

	public static void SetHeroInfo(string sHeroInfo)
    {
		// "none" or null falls back to the local player's hero info and data. Otherwise the JSON
		// is parsed as HeroData and the hero for the owner's current hero type is picked. The
		// owner should therefore be set first, or the local player's hero type is used.
		if(sHeroInfo == "none" || sHeroInfo == null)
        {
			SetHeroInfo(Player.GetInstance().GetHeroInfo());
			SetHeroData(Player.GetInstance().GetHeroData());
		}else
        {
			HeroType type = GetOwnerPlayer().GetCurrentHeroType();
			JsonObjectHelper pSetting = new JsonObjectHelper(sHeroInfo);
			ArrayList vHeroes = pSetting.ToArray();
			HeroData pHeroData = new HeroData();
			pHeroData.FromJson(sHeroInfo);
			m_pHeroData = pHeroData;
			HeroInfo pHero = m_pHeroData.GetAvailableHeroInfo(type);
			m_pHeroInfo = pHero;
		}
	}
	
	public static HeroInfo GetHeroInfo(){
		// Falls back to the local player when nothing has been set.
		if(m_pHeroInfo == null)
        {
			m_pHeroInfo = Player.GetInstance().GetHeroInfo();
		}
		return m_pHeroInfo;
	}
	public static HeroData GetHeroData(){
		if(m_pHeroData == null)
        {
			m_pHeroData = Player.GetInstance().GetHeroData();
		}
		return m_pHeroData;
	}
	
	public static void SetOwnerPlayer(PlayerInfo player){
		m_pBaseOwner = player;
	}

	public static void SetOwnerPlayer(string sPlayerJson){
		// "none" means the local player owns the base.
		if(sPlayerJson == "none")
        {
			SetOwnerPlayer(Player.GetInstance().GetData());
		}else{
			JsonObjectHelper playerSetting = new JsonObjectHelper(sPlayerJson);
			PlayerInfo pPlayer = new PlayerInfo(playerSetting);
			SetOwnerPlayer(pPlayer);
		}
	}

	public static PlayerInfo GetOwnerPlayer(){
		if(m_pBaseOwner == null)
        {
			m_pBaseOwner = Player.GetInstance().GetData();
		}
		return m_pBaseOwner;
	}

	public static TeamType GetLoadedTeam(){
		return m_eLoadedTeam;
	}

	public static long GetLoadedBuildingIdCount(){
		return(long)m_iBuildedCount;
	}
	public static long AddLoadedBuildingIdCount(){
		// Pre-increments, so the first id handed out after a wipe is 1.
		return (long)( ++m_iBuildedCount );
	}

	/// IF YOU NEED THIS YO ARE PROBABLY DOING IT WRONG
	public static ArmyData GetArmyData(){
		return m_pArmyData;
	}

	/// IF YOU NEED THIS YO ARE PROBABLY DOING IT WRONG
	public static ArmyData GetArmyDataClan(){
		return m_pArmyDataClan;
	}
	/// IF YOU NEED THIS YO ARE PROBABLY DOING IT WRONG
	public static BotResearchData GetBotResearchData(){
		return m_pBotResearchData;
	}

	public static void SetBotLevel(EnemyType eEnemy, int iLevel)
	{
		// For Defensor enemy types, the level is set on every DefensorFactory's army entry after
		// ClipUnits. For other types it is set on the cached army data, which must already be
		// loaded. Bot research data is updated in both cases and must also be loaded.
		bool isDef = DorvenexUtility.IsEnemyTypeDefensor(eEnemy);
		if(isDef){
			EncodedList<BaseBuilding> vBuildings = BuildingsInfoManager.GetInstance().GetBuildingList(new BUILDING_TYPE[]{ BUILDING_TYPE.DefensorFactory  });
			for(int i = 0; vBuildings != null && i < vBuildings.Count; i++){
				if(vBuildings[i] is DefensorFactory ){
					DefensorFactory pFactory = (DefensorFactory)vBuildings[i];
					pFactory.GetAvailableArmyData().ClipUnits();
					ArmyData.ArmyInfo pArmyInfo = pFactory.GetAvailableArmyData().GetArmyInfo(eEnemy);
					if(pArmyInfo != null)
						pArmyInfo.m_iLevel = iLevel;
				}
			}
		}else{
			ArmyData.ArmyInfo pArmyInfo = SceneBuildingInfo.GetArmyData().GetArmyInfo(eEnemy);
			if(pArmyInfo != null)
				pArmyInfo.m_iLevel = iLevel;
		}
		SceneBuildingInfo.GetBotResearchData().SetBotLevel(eEnemy, iLevel);

	}
}
