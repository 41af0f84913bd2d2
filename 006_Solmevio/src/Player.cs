/// <summary>
/// Lazy singleton for the local player's data. Since the class is sealed, its protected members
/// behave as private.
/// </summary>
public sealed class Player
{
    // Data
    protected PlayerInfo m_Data = null;
    protected ArmyData m_pArmyData = null;
    protected ArmyData m_pArmyDataClan = null;
    protected HeroData m_pHeroData = null;
    protected HeroInfo m_pLatestHeroInfo = null;
    protected MissionData m_pMissionData = null;
    protected bool m_bLogged = false;

    protected static bool Logged = false;

    // Player Instances
    private static Player m_instance = null;
    public static Player GetInstance()
    {
        if (m_instance == null)
        {
            m_instance = new Player();
            // m_Data is only assigned here, so GetData returns non-null once an instance exists.
            m_instance.m_Data = new PlayerInfo();
        }
        return m_instance;
    }

    public static bool HasInstance() { return m_instance != null; }

    public static void Clear()
    {
        // The next GetInstance builds a fresh player with an empty PlayerInfo. Army, hero and
        // mission data are dropped.
        m_instance = null;
    }

    public bool IsLogged()
    {
        return m_bLogged;
    }
    public PlayerInfo GetData()
    {
        return m_Data;
    }

    public void SetArmyData(ArmyData pArmyData)
    {
        m_pArmyData = pArmyData;
        if (m_pArmyData != null)
            m_pArmyData.ClipUnits(); // make sure no extra unit was saved/backups sent
    }

    public ArmyData GetArmyData()
    {
        if (m_pArmyData == null)
        { }
        return m_pArmyData;

    }

    public void SetArmyDataClan(ArmyData pArmyData)
    {
        m_pArmyDataClan = pArmyData;
    }

    public ArmyData GetArmyDataClan()
    {
        return m_pArmyDataClan;
    }

    /// <summary>
    /// Builds a new ArmyData on every call, merging own units first and then clan units. A null
    /// part is left out.
    /// </summary>
    public ArmyData GetArmyDataAll()
    {
        ArmyData pDataAll = new ArmyData();
        if (m_pArmyData != null)
            pDataAll.Merge(m_pArmyData);
        if (m_pArmyDataClan != null)
            pDataAll.Merge(m_pArmyDataClan);
        return pDataAll;
    }


    /// <summary>
    /// Get local player hero info. Can return null if no hero is saved.
    /// </summary>
    /// <returns></returns>
    public HeroInfo GetHeroInfo()
    {
        if (GetHeroData() != null)
        {
            HeroType type = GetData().GetCurrentHeroType();
            HeroInfo info = GetHeroData().GetHeroInfo(type);
            return info;
        }
        return null;
    }

    /// <summary>
    /// Get local player available hero info. Can return null if not hero is savedor not available.
    /// </summary>
    /// <returns></returns>
    public HeroInfo GetAvailableHeroInfo()
    {
        if (GetHeroData() != null)
        {
            HeroType type = GetData().GetCurrentHeroType();
            HeroInfo info = GetHeroData().GetAvailableHeroInfo(type);
            return info;
        }
        return null;
    }

    public HeroInfo GetHeroInfoBattle()
    {
        return m_pLatestHeroInfo;
    }

    public void SetHeroInfoBattle(HeroInfo pInfo)
    {
        if (pInfo != null)
        {
            // Keeps its own HeroInfo filled by CopyFrom rather than holding the caller's object.
            HeroInfo pNewInfo = new HeroInfo();
            pNewInfo.CopyFrom(pInfo);
            m_pLatestHeroInfo = pNewInfo;
        }
        else
        {
            m_pLatestHeroInfo = null;
        }
    }

    /// <summary>
    /// Returns -1 when there is no player data.
    /// </summary>
    public static int ID { get { return GetInstance() != null && GetInstance().GetData() != null ? GetInstance().GetData().GetId() : -1; } }

    public static ChatRoleInfo ChatRole { get { return GetInstance() != null && GetInstance().GetData() != null ? GetInstance().GetData().GetChatRoleInfo() : GameDataReader.GetChatRoleInfo("NONE"); } }

    public static bool HasThorium(int iAmount) {
        if (GetInstance().GetData() != null)
            return GetInstance().GetData().GetThorium() >= iAmount;
        return false;
    }

    public static int GetNeededThorium(int iAmount) {

        if (GetInstance().GetData() != null) {
            // The shortfall is floored at zero. Needing 150 with 100 held gives 50, and needing 80
            // gives 0. Without data the result is int.MaxValue, so the amount never looks
            // affordable.
            int iNeeded = iAmount - GetInstance().GetData().GetThorium();
            if(iNeeded < 0){
                iNeeded = 0;
            }
            return iNeeded;
        }
        return int.MaxValue;
    }

    public static void EarnThorium(int iAmount) {
        if (GetInstance().GetData() != null) {
            // There is no sign or range check. Negative amounts reduce the balance, and the int
            // sum wraps on overflow.
            GetInstance().GetData().SetThorium(GetInstance().GetData().GetThorium() + iAmount);
            Serialize(); // safety first, flood-control is taking care of not requesting too much
        }
    }

    /// <summary>
    /// Transfer resources from the player to game who's receiving it (production, war of corps, etc)
    /// </summary>
    /// <param name="iAmount">Amount being taken out.</param>
    public static void SpendThorium(int iAmount)
    {
        if (GetInstance().GetData() != null) {
            // There is no balance check here. The balance can go below zero unless the caller
            // checked HasThorium first.
            GetInstance().GetData().SetThorium(GetInstance().GetData().GetThorium() - iAmount);
            // Every spend triggers a full Serialize of player, army, hero and defenders.
            Serialize(); // safety first, flood-control is taking care of not requesting too much
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnResourceSpent, RESOURCE_TYPE.Thorium, iAmount);
            EventsHelper.OnSCSpent(RESOURCE_TYPE.Thorium.ToString(), iAmount);
        }
    }

    public static bool HasNano(int iAmount) {
        if (GetInstance().GetData() != null)
            return GetInstance().GetData().GetNano() >= iAmount;
        return false;
    }

    public static int GetNeededNano(int iAmount) {

        if (GetInstance().GetData() != null) {
            int iNeeded = iAmount - GetInstance().GetData().GetNano();
            if(iNeeded < 0){
                iNeeded = 0;
            }
            return iNeeded;
        }
        return int.MaxValue;
    }

    public static void EarnNano(int iAmount) {
        if (GetInstance().GetData() != null) {
            GetInstance().GetData().SetNano(GetInstance().GetData().GetNano() + iAmount);
            Serialize(); // safety first, flood-control is taking care of not requesting too much
        }
    }

    /// <summary>
    /// Transfer resources from the player to game who's receiving it (production, war of corps, etc)
    /// </summary>
    /// <param name="iAmount">Amount being taken out.</param>
    public static void SpendNano(int iAmount)
    {
        if (GetInstance().GetData() != null) {
            // As with thorium, there is no balance check. HasNano should be checked first, or nano
            // can drop below zero.
            GetInstance().GetData().SetNano(GetInstance().GetData().GetNano() - iAmount);
            Serialize(); // safety first, flood-control is taking care of not requesting too much
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnResourceSpent, RESOURCE_TYPE.Nano, iAmount);
            EventsHelper.OnSCSpent(RESOURCE_TYPE.Nano.ToString(), iAmount);
        }
    }

    public static bool HasCash(int iAmount) {
        if (GetInstance().GetData() != null)
            return GetInstance().GetData().GetCash() >= iAmount;
        return false;
    }

    public static void UpdateMaxCapacity() {
        // Does nothing unless both the owner player and the units manager exist.
        if (SceneBuildingInfo.GetOwnerPlayer() != null && GameWorld.GetUnitsManager() != null) {
            BaseBuilding[] buildings = GameWorld.GetUnitsManager().GetBuildingsArray();
            SceneBuildingInfo.GetOwnerPlayer().UpdateMaxCapacity(buildings);
        }
    }

    // HERO DATA REGION
    public HeroData GetHeroData() { return m_pHeroData; }

    public void SetHeroData(HeroData pHeroData) { m_pHeroData = pHeroData; }

    // MISSION REGION
    public void SetMissionData(MissionData pMissionData) { m_pMissionData = pMissionData; }
    public MissionData GetMissionData() { return m_pMissionData; }

    /// <summary>
    /// Get local player current mission info. Can return null if no mission active.
    /// </summary>
    /// <returns></returns>
    public MissionInfo GetMissionInfo()
    {
        if (m_pMissionData != null)
        {
            return m_pMissionData.GetCurrentMissionInfo();
        }
        return null;
    }

    public static void Serialize()
    {
        // Replays never push saves.
        if (GameModeChanger.IsReplay())
            return;

        // Saves in the order player, army, hero, defenders. Each part is skipped when its data is
        // null.
        SerializePlayer();

        SerializeArmyData();

        SerializeHero();

        SerializeDefenders();
    }

    public static void SerializePlayer()
    {
        if (GameModeChanger.IsReplay())
            return;

        if (GetInstance().GetData() != null)
        {
            string sJson = GetInstance().GetData().ToJson();
            WebServiceHandler.GetInstance().PushSave(WebServiceHandler.SaveType_e.Player, sJson);
        }
    }

    public static void SerializeArmyData()
    {
        if (GameModeChanger.IsReplay())
            return;

        if (GetInstance().GetArmyData() != null)
        {
            string sJson = GetInstance().GetArmyData().ToJson();
            WebServiceHandler.GetInstance().PushSave(WebServiceHandler.SaveType_e.Army, sJson);
        }
    }

    public static void SerializeDefenders()
    {
        if (GameModeChanger.IsReplay())
            return;

        // Defenders are saved only in management mode and only when army data exists.
        if (GameModeChanger.IsManaging() && GetInstance().GetArmyData() != null)
        {
            string sJson = SceneBuildingInfo.SaveDefendersFactory(ARMY_TYPE.Default);
            WebServiceHandler.GetInstance().PushSave(WebServiceHandler.SaveType_e.Defenders, sJson);
        }
    }

    public static void SerializeHero()
    {
        if (GameModeChanger.IsReplay())
            return;

        if (GetInstance().GetHeroData() != null)
        {
            string sJson = GetInstance().GetHeroData().ToJson();
            WebServiceHandler.GetInstance().PushSave(WebServiceHandler.SaveType_e.Hero, sJson);
        }
    }

    public static void SerializeBuildings()
    {
        BaseBuilding.SaveSceneBuildings(false);
    }

    /// <summary>
    /// Gets the saved player from local storage, or create a new player.
    /// </summary>
    public static void Load()
    {
        // A registered device requests its data from the server. Only the local path below sets
        // workers and clears bot data.
        if (WebServiceHandler.GetInstance().IsPlayerRegisteredOnDevice())
        {
            // ok, cool, let's try to get the player from database
            WebServiceHandler.GetInstance().RequestPlayerData();
        }
        else
        {
            string json = UnityEngine.PlayerPrefs.GetString("test.playerInfo", null);
            // IsNullOrEmpty covers both a missing key and an empty stored string. Such a new
            // player starts with 200 thorium and 200 nano.
            if (string.IsNullOrEmpty(json))
            {
                // JSON doesn't exist, let's create a new player
                GetInstance().GetData().SetThorium(200);
				GetInstance().GetData().SetNano(200);
            }
            else
            {
                // JSON exists
                GetInstance().GetData().FromJson(json);
            }
            GetInstance().GetData().SetWorkerAmount(2);
            SceneBuildingInfo.GetArmyData().Clear();
            SceneBuildingInfo.GetBotResearchData().Clear();
            SceneBuildingInfo.SaveBotResearch();
            SceneBuildingInfo.SaveArmyData();
        }
    }
}
