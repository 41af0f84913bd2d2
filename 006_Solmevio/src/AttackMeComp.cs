/*
 * Debug on-screen menu that starts test battles against a base layout: a hard-coded JSON layout, a
 * snapshot of the buildings now in the scene, or the player's own id through the online battle
 * path. Each offline path fills a GameModeChanger.LoadBaseData_e with building JSON and asks
 * GameModeChanger to load PrototypeScene. It then registers a callback that loads the player's
 * base when OnPreReplayRecording fires. The scene's buildings are serialized before LoadLevel is
 * called, because the JSON is built from the BaseBuilding objects present at that moment. Attackme
 * and SetupBacktoBaseWhenBattleFinish are static, so they can be called without an instance of
 * this component.
 */
using UnityEngine;

public class AttackMeComp : MonoBehaviour
{
    private bool bCubeUnits = false;
    private bool bCubeTowers = false;
    private bool bCubeBuildings = false;
    
    void OnGUI()
    {
        // Row counter for button placement, starting at row 4. Each button uses y = row * 50 + 20,
        // so the four buttons sit at y = 220, 270, 320 and 370.
        int nYInd = 4;
        // Only this button is 50 high; the others are 30 high on the same 50-pixel rows, which
        // leaves a 20-pixel gap below each of them.
        if ( GUI.Button(new Rect(0, (nYInd++) * 50 + 20, 100, 50), "AttackONE") )
        {
            // Fixed enemy layout in JSON: an object keyed by building id, where each entry carries
            // fields such as level, type and position, plus a few top-level entries whose keys
            // start with an underscore. None of it is read from the current scene.
            string ennemyBase = "{\"Q1e\":{\"id\":\"Q1e\", \"lv\":\"2\", \"ct\":\"TrashBuilding\", \"pos\":[-112.5, 0, 7.5], \"bt\":\"Trash\"}, \"Q68\":{\"id\":\"Q68\", \"lv\":\"1\", \"cf\":false, \"ct\":\"NBF\", \"pos\":[-15, 0, 40], \"bt\":\"NanoBotsFactory\"}, \"Q30\":{\"id\":\"Q30\", \"lv\":\"1\", \"ct\":\"TrashBuilding\", \"pos\":[-22.5, 0, 112.5], \"bt\":\"Trash\"}, \"Q32\":{\"id\":\"Q32\", \"lv\":\"8\", \"ct\":\"TrashBuilding\", \"pos\":[65, 0, -115], \"bt\":\"Trash\"}, \"Q5c\":{\"id\":\"Q5c\", \"lv\":\"1\", \"ct\":\"HeroesHall\", \"pos\":[-40, 0, 20], \"bt\":\"HeroesHall\"}, \"Q34\":{\"id\":\"Q34\", \"lv\":\"11\", \"ct\":\"TrashBuilding\", \"pos\":[-112.5, 0, -37.5], \"bt\":\"Trash\"}, \"Q5e\":{\"id\":\"Q5e\", \"lv\":\"8\", \"ct\":\"StoreBuilding\", \"pos\":[-20, 0, 20], \"bt\":\"WarehouseThorium\"}, \"Q36\":{\"id\":\"Q36\", \"lv\":\"6\", \"ct\":\"TrashBuilding\", \"pos\":[-40, 0, -115], \"bt\":\"Trash\"}, \"Q38\":{\"id\":\"Q38\", \"lv\":\"5\", \"ct\":\"TrashBuilding\", \"pos\":[-22.5, 0, -52.5], \"bt\":\"Trash\"}, \"Q70\":{\"id\":\"Q70\", \"lv\":\"0\", \"ct\":\"BT\", \"pos\":[-25, 0, 60], \"bt\":\"StrongTower\"}, \"Q72\":{\"ct\":\"ResourceColletor\", \"lc\":\"635812032382838850\", \"rc\":\"84\", \"bt\":\"ExtractorNano\", \"bsd\":\"0\", \"bsf\":0, \"pos\":[-25, 0, -40], \"id\":\"Q72\", \"lv\":\"0\", \"bss\":\"0\"}, \"Q2a\":{\"id\":\"Q2a\", \"lv\":\"4\", \"ct\":\"TrashBuilding\", \"pos\":[-7.5, 0, -112.5], \"bt\":\"Trash\"}, \"Q74\":{\"id\":\"Q74\", \"lv\":\"0\", \"ct\":\"DefensorFactory\", \"pos\":[10, 0, 70], \"bt\":\"DefensorFactory\"}, \"Q4\":{\"ct\":\"ResourceColletor\", \"lc\":\"635812032382848842\", \"rc\":\"84\", \"bt\":\"ExtractorNano\", \"bsd\":\"-1\", \"bsf\":-1, \"pos\":[-20, 0, -15], \"id\":\"Q4\", \"lv\":\"0\", \"bss\":\"-1\"}, \"_iBuildCount\":154, \"Q6\":{\"id\":\"Q6\", \"lv\":\"3\", \"ct\":\"TrashBuilding\", \"pos\":[37.5, 0, 52.5], \"bt\":\"Trash\"}, \"Q2c\":{\"id\":\"Q2c\", \"lv\":\"0\", \"ct\":\"TrashBuilding\", \"pos\":[22.5, 0, 112.5], \"bt\":\"Trash\"}, \"Q16\":{\"id\":\"Q16\", \"lv\":\"11\", \"ct\":\"TrashBuilding\", \"pos\":[-7.5, 0, 22.5], \"bt\":\"Trash\"}, \"Q6a\":{\"id\":\"Q6a\", \"lv\":\"1\", \"ct\":\"NBC\", \"pos\":[25, 0, 35], \"bt\":\"NanoBotsCamp\"}, \"Q42\":{\"id\":\"Q42\", \"lv\":\"0\", \"ct\":\"TrashBuilding\", \"pos\":[112.5, 0, -67.5], \"bt\":\"Trash\"}, \"Q46\":{\"id\":\"Q46\", \"lv\":\"7\", \"ct\":\"TrashBuilding\", \"pos\":[-85, 0, -10], \"bt\":\"Trash\"}, \"Q48\":{\"id\":\"Q48\", \"lv\":\"2\", \"ct\":\"TrashBuilding\", \"pos\":[52.5, 0, -37.5], \"bt\":\"Trash\"}, \"Q6c\":{\"ct\":\"ResourceColletor\", \"lc\":\"635812032432454227\", \"rc\":\"923\", \"bt\":\"ExtractorThorium\", \"bsd\":\"0\", \"bsf\":0, \"pos\":[20, 0, 15], \"id\":\"Q6c\", \"lv\":\"8\", \"bss\":\"0\"}, \"Q18\":{\"id\":\"Q18\", \"lv\":\"8\", \"ct\":\"TrashBuilding\", \"pos\":[95, 0, 20], \"bt\":\"Trash\"}, \"Q14\":{\"id\":\"Q14\", \"lv\":\"0\", \"ct\":\"TrashBuilding\", \"pos\":[67.5, 0, -37.5], \"bt\":\"Trash\"}, \"Q1\":{\"id\":\"Q1\", \"lv\":\"0\", \"ct\":\"NBC\", \"pos\":[10, 0, -35], \"bt\":\"NanoBotsCamp\"}, \"Q2\":{\"ct\":\"ResourceColletor\", \"lc\":\"635812032439744476\", \"rc\":\"797\", \"bt\":\"ExtractorThorium\", \"bsd\":\"-1\", \"bsf\":-1, \"pos\":[-20, 0, 5], \"id\":\"Q2\", \"lv\":\"7\", \"bss\":\"-1\"}, \"Q80\":{\"id\":\"Q80\", \"lv\":\"2\", \"ct\":\"BT\", \"pos\":[-10, 0, -30], \"bt\":\"StrongTower\"}, \"Q10\":{\"id\":\"Q10\", \"lv\":\"1\", \"ct\":\"TrashBuilding\", \"pos\":[7.5, 0, 37.5], \"bt\":\"Trash\"}, \"Q82\":{\"id\":\"Q82\", \"lv\":\"0\", \"ct\":\"BT\", \"pos\":[-40, 0, -35], \"bt\":\"StrongTower\"}, \"Q12\":{\"id\":\"Q12\", \"lv\":\"7\", \"ct\":\"TrashBuilding\", \"pos\":[5, 0, 110], \"bt\":\"Trash\"}, \"Q84\":{\"id\":\"Q84\", \"lv\":\"0\", \"ct\":\"BT\", \"pos\":[-45, 0, 40], \"bt\":\"SplashTower\"}, \"Q8\":{\"id\":\"Q8\", \"lv\":\"5\", \"ct\":\"TrashBuilding\", \"pos\":[-82.5, 0, 7.5], \"bt\":\"Trash\"}, \"Q86\":{\"ct\":\"ResourceColletor\", \"lc\":\"635812032382838850\", \"rc\":\"84\", \"bt\":\"ExtractorThorium\", \"bsd\":\"0\", \"bsf\":0, \"pos\":[45, 0, 20], \"id\":\"Q86\", \"lv\":\"0\", \"bss\":\"0\"}, \"Q3e\":{\"id\":\"Q3e\", \"lv\":\"8\", \"ct\":\"TrashBuilding\", \"pos\":[-10, 0, -85], \"bt\":\"Trash\"}, \"Q3c\":{\"id\":\"Q3c\", \"lv\":\"11\", \"ct\":\"TrashBuilding\", \"pos\":[97.5, 0, 97.5], \"bt\":\"Trash\"}, \"Q6e\":{\"ct\":\"ResourceColletor\", \"lc\":\"635812032417796329\", \"rc\":\"670\", \"bt\":\"ExtractorThorium\", \"bsd\":\"0\", \"bsf\":0, \"pos\":[5, 0, 50], \"id\":\"Q6e\", \"lv\":\"6\", \"bss\":\"0\"}, \"Q_p106223\":{\"id\":\"Q_p106223\", \"lv\":\"4\", \"ct\":\"StoreBuilding\", \"pos\":[10, 0, -5], \"bt\":\"MainHall\"}, \"Q3a\":{\"id\":\"Q3a\", \"lv\":\"3\", \"ct\":\"TrashBuilding\", \"pos\":[82.5, 0, 52.5], \"bt\":\"Trash\"}, \"Q88\":{\"ct\":\"ResourceColletor\", \"lc\":\"635812032382838850\", \"rc\":\"84\", \"bt\":\"ExtractorNano\", \"bsd\":\"0\", \"bsf\":0, \"pos\":[50, 0, 60], \"id\":\"Q88\", \"lv\":\"0\", \"bss\":\"0\"}, \"Q50\":{\"id\":\"Q50\", \"lv\":\"0\", \"ct\":\"TrashBuilding\", \"pos\":[-112.5, 0, -22.5], \"bt\":\"Trash\"}, \"Q52\":{\"id\":\"Q52\", \"lv\":\"8\", \"ct\":\"TrashBuilding\", \"pos\":[-70, 0, -40], \"bt\":\"Trash\"}, \"Q54\":{\"id\":\"Q54\", \"lv\":\"6\", \"ct\":\"TrashBuilding\", \"pos\":[80, 0, 95], \"bt\":\"Trash\"}, \"Q7e\":{\"id\":\"Q7e\", \"lv\":\"0\", \"ct\":\"ResearchCenter\", \"pos\":[-10, 0, 60], \"bt\":\"ResearchCenter\"}, \"_version\":3, \"Q58\":{\"id\":\"Q58\", \"lv\":\"2\", \"cf\":false, \"ct\":\"NBF\", \"pos\":[-40, 0, -15], \"bt\":\"NanoBotsFactory\"}, \"Q7a\":{\"id\":\"Q7a\", \"lv\":\"4\", \"ct\":\"TrashBuilding\", \"pos\":[-52.5, 0, -52.5], \"bt\":\"Trash\"}, \"Q90\":{\"id\":\"Q90\", \"lv\":\"9\", \"ct\":\"TrashBuilding\", \"pos\":[-70, 0, -115], \"bt\":\"Trash\"}, \"Q20\":{\"id\":\"Q20\", \"lv\":\"6\", \"ct\":\"TrashBuilding\", \"pos\":[-40, 0, 110], \"bt\":\"Trash\"}, \"Q22\":{\"id\":\"Q22\", \"lv\":\"9\", \"ct\":\"TrashBuilding\", \"pos\":[-70, 0, 95], \"bt\":\"Trash\"}, \"Q4a\":{\"id\":\"Q4a\", \"lv\":\"9\", \"ct\":\"TrashBuilding\", \"pos\":[-100, 0, -70], \"bt\":\"Trash\"}, \"Q24\":{\"id\":\"Q24\", \"lv\":\"5\", \"ct\":\"TrashBuilding\", \"pos\":[37.5, 0, -52.5], \"bt\":\"Trash\"}, \"Q26\":{\"id\":\"Q26\", \"lv\":\"3\", \"ct\":\"TrashBuilding\", \"pos\":[52.5, 0, -97.5], \"bt\":\"Trash\"}, \"_pid\":\"106223\", \"Q92\":{\"id\":\"Q92\", \"lv\":\"4\", \"ct\":\"TrashBuilding\", \"pos\":[82.5, 0, 112.5], \"bt\":\"Trash\"}, \"Q4e\":{\"id\":\"Q4e\", \"lv\":\"7\", \"ct\":\"TrashBuilding\", \"pos\":[20, 0, -70], \"bt\":\"Trash\"}, \"Q4c\":{\"id\":\"Q4c\", \"lv\":\"4\", \"ct\":\"TrashBuilding\", \"pos\":[37.5, 0, 112.5], \"bt\":\"Trash\"}, \"Qa\":{\"id\":\"Qa\", \"lv\":\"10\", \"ct\":\"TrashBuilding\", \"pos\":[52.5, 0, 37.5], \"bt\":\"Trash\"}, \"Q60\":{\"id\":\"Q60\", \"lv\":\"7\", \"ct\":\"StoreBuilding\", \"pos\":[5, 0, 25], \"bt\":\"WarehouseNano\"}, \"Qc\":{\"id\":\"Qc\", \"lv\":\"9\", \"ct\":\"TrashBuilding\", \"pos\":[-100, 0, -100], \"bt\":\"Trash\"}, \"Qe\":{\"id\":\"Qe\", \"lv\":\"4\", \"ct\":\"TrashBuilding\", \"pos\":[67.5, 0, 37.5], \"bt\":\"Trash\"}, \"Q1a\":{\"id\":\"Q1a\", \"lv\":\"2\", \"ct\":\"TrashBuilding\", \"pos\":[-97.5, 0, 37.5], \"bt\":\"Trash\"}, \"Q1c\":{\"id\":\"Q1c\", \"lv\":\"6\", \"ct\":\"TrashBuilding\", \"pos\":[-40, 0, -70], \"bt\":\"Trash\"}, \"Q8e\":{\"id\":\"Q8e\", \"lv\":\"11\", \"ct\":\"TrashBuilding\", \"pos\":[-112.5, 0, 37.5], \"bt\":\"Trash\"}}";
            // The event is constructed with TEAM_1, but m_eTeamToLoad is then set to TEAM_2, so
            // the layout is loaded for TEAM_2. The Revenge path instead passes TEAM_2 to the
            // constructor and leaves m_eTeamToLoad unset.
            GameModeChanger.LoadBaseData_e enemyLevelEvt = new GameModeChanger.LoadBaseData_e(TeamType.TEAM_1);
            enemyLevelEvt.m_sJsonTowerToLoad = ennemyBase;
            enemyLevelEvt.m_eTeamToLoad = TeamType.TEAM_2;
            // The scene is named by a string, so renaming PrototypeScene means updating all three
            // LoadLevel calls in this class.
            GameModeChanger.GetInstance().LoadLevel("PrototypeScene", enemyLevelEvt);

            // The return-to-base callback is registered after the load request, so it is in place
            // before the battle can reach replay recording.
            SetupBacktoBaseWhenBattleFinish();

            // Removing the component stops OnGUI from running, so these buttons disappear once an
            // offline attack has been started and cannot queue a second load. The online and
            // revenge buttons do not do this.
            Destroy( this );
        }
        
        if ( GUI.Button(new Rect(0, (nYInd++) * 50 + 20, 100, 30), "Attackme") )
        {
            // Same flow as AttackONE, except the enemy layout is a snapshot of the buildings
            // currently in the scene.
            Attackme();

            Destroy( this );
        }

        if ( GUI.Button(new Rect(0, (nYInd++) * 50 + 20, 100, 30), "Attack me (Online)") )
        {
            // The opponent id is set to the player's own id, so the online battle is requested
            // against the player's own base.
            WebServiceHandler.GetInstance().m_iOpponentId = (int) Player.GetInstance().GetData().GetId();
            GameModeChanger.GetInstance().LoadBattle();
        }

        if ( GUI.Button(new Rect(0, (nYInd++) * 50 + 20, 100, 30), "Revenge ME") )
        {
            // Collects every BaseBuilding in the loaded scene. Together with SaveBuildings on the
            // next line, this must run before LoadLevel, while the player's base is still the
            // active scene.
            BaseBuilding[] obuildings = FindObjectsOfType(typeof(BaseBuilding)) as BaseBuilding[];
            string sJsonBuildings = SceneBuildingInfo.SaveBuildings(obuildings);
            // The saved layout is marked as owned by the current player, and the player's hero
            // info is attached, so the player is both owner and attacker.
            SceneBuildingInfo.SetOwnerPlayer( Player.GetInstance().GetData() );
            SceneBuildingInfo.SetHeroInfo( Player.GetInstance().GetHeroInfo() );
            
            // Both player arguments are the current player: the owner just stored in
            // SceneBuildingInfo, and the attacker.
            BattleInspector.GetInstance().SetPlayers( SceneBuildingInfo.GetOwnerPlayer(), Player.GetInstance().GetData(), 0 );
            HeroInfo attackerHeroInfo = new HeroInfo();

            // The battle gets a new HeroInfo filled from the player's, so it holds a separate
            // object rather than the one returned by GetHeroInfo.
            attackerHeroInfo.CopyFrom(Player.GetInstance().GetHeroInfo());
            Player.GetInstance().SetHeroInfoBattle(attackerHeroInfo);
                                
            // The player's own id is cached as the matchmaking opponent, matching the setup done
            // above.
            Solmevio.Dorvenex.Matchmaking.MatchmakingOpponentFilter.CacheOpponent(Player.GetInstance().GetData().GetId());
            GameModeChanger.LoadBaseData_e enemyLevelEvt = new GameModeChanger.LoadBaseData_e(TeamType.TEAM_2);
            enemyLevelEvt.m_sJsonTowerToLoad = sJsonBuildings;
            // Tasks, defender info and clan defenders are set to empty strings, so only the
            // building layout is supplied for the enemy side.
            enemyLevelEvt.m_sJsonTaskToLoad = string.Empty;
            enemyLevelEvt.m_sJsonDefendersInfo = string.Empty;
            enemyLevelEvt.m_sJsonClanDefenders = string.Empty;
            GameModeChanger.GetInstance().LoadLevel("PrototypeScene", enemyLevelEvt);

            SetupBacktoBaseWhenBattleFinish();
        }
    }

    /// <summary>
    /// Called by all three scene-loading paths in this class right after their LoadLevel request.
    /// </summary>
    public static void SetupBacktoBaseWhenBattleFinish()
    {
        // Registers a callback on OnPreReplayRecording that sends the player back to their own
        // base, so a finished test battle returns to the base instead of staying in the battle
        // scene. The trailing 1 is passed through to RenrenorTriggerManager as given.
        RenrenorTriggerManager.AddEvent( RenrenorTriggerManager.EVENT.OnPreReplayRecording, (obj) => {GameModeChanger.GetInstance().LoadMyBase();}, 1 );
    }

    /// <summary>
    /// Finds every object of the given type and calls SetToCube on each one. The result is read as
    /// BaseUnity[], so type is expected to be BaseUnity or a type derived from it.
    /// </summary>
    void SetCube(bool bIsCube, System.Type type)
    {
        BaseUnity[] oUnits = FindObjectsOfType(type) as BaseUnity[];

        foreach( BaseUnity unit in oUnits )
        {
            unit.SetToCube( bIsCube);
        }
    }
    
    /// <summary>
    /// Static form of the Attackme button. It serializes the current scene's buildings, loads them
    /// into PrototypeScene as TEAM_2, and then registers the return-to-base callback.
    /// </summary>
    public static void Attackme()
    {
        BaseBuilding[] obuildings = FindObjectsOfType(typeof(BaseBuilding)) as BaseBuilding[];
        string sJsonBuildings = SceneBuildingInfo.SaveBuildings(obuildings);
        
        GameModeChanger.LoadBaseData_e levelEvt = new GameModeChanger.LoadBaseData_e(TeamType.TEAM_1);
        levelEvt.m_sJsonTowerToLoad = sJsonBuildings;
        levelEvt.m_eTeamToLoad = TeamType.TEAM_2;
        GameModeChanger.GetInstance().LoadLevel("PrototypeScene", levelEvt);
        
        SetupBacktoBaseWhenBattleFinish();
    }
}
