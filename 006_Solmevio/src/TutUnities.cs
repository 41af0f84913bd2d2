/*
 * A debug panel that survives scene loads and stacks buttons down the left edge. One button loads
 * PrototypeScene with a fixed base layout for TEAM_2. Others send every enemy and player unit
 * toward the first MainHall or the first defensor, stop all unit behaviours, or toggle
 * TroopsManager input. The retarget and stop helpers gather units from the units manager into one
 * list and call each one as a BaseEnemy.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutUnities : MonoBehaviour
{
	bool m_bEnabled = true;

	// Use this for initialization
	void Start ()
	{
        // DontDestroyOnLoad keeps this panel's GameObject alive when LoadScene switches scenes, so
        // the buttons stay usable in the loaded level.
        DontDestroyOnLoad(this);
	}

    void OnGUI()
    {
        int iNumOfButtons = 0;
        int iMinY = 100;
        int iButtonOffsetY = 50;
        int iWidth = 150;

        // Each button takes the next row: iNumOfButtons++ yields 0, 1, 2 and so on, so rows sit at
        // y = 100, 150, 200, and the eighth at 450, each 150 wide and 50 high.
        Rect pRect = new Rect(0, iNumOfButtons++ * iButtonOffsetY + iMinY, iWidth, iButtonOffsetY);
        if (GUI.Button(pRect, "LoadScene"))
        {
            // The base layout as plain JSON with full keys: four buildings keyed by id, plus
            // _version and _iBuildCount entries.
            string sBaseToLoad = "{\"BuildingWarehouseThorium8\":{\"classType\":\"StoreBuilding\", \"sBuildingId\":\"BuildingWarehouseThorium8\", \"vPos\":[-15, 0, -5], \"iRepairStartTime\":\"-1\", \"eBuildingState\":\"READY\", \"iLevel\":9, \"eBuildingType\":\"WarehouseThorium\"}, \"BuildingWarehouseNano3\":{\"classType\":\"StoreBuilding\", \"sBuildingId\":\"BuildingWarehouseNano3\", \"vPos\":[-20, 0, -55], \"iRepairStartTime\":\"-1\", \"eBuildingState\":\"READY\", \"iLevel\":9, \"eBuildingType\":\"WarehouseNano\"}, \"BuildingMainHall0\":{\"classType\":\"StoreBuilding\", \"sBuildingId\":\"BuildingMainHall0\", \"vPos\":[0, 0, -30], \"iRepairStartTime\":\"-1\", \"eBuildingState\":\"READY\", \"iLevel\":9, \"eBuildingType\":\"MainHall\"}, \"_version\":2, \"BuildingChainTower262\":{\"classType\":\"BaseTower\", \"sBuildingId\":\"BuildingChainTower262\", \"vPos\":[30, 0, -30], \"iRepairStartTime\":\"-1\", \"eBuildingState\":\"READY\", \"iLevel\":4, \"eBuildingType\":\"ChainTower\"}, \"_iBuildCount\":507}";   
            GameModeChanger.LoadBaseData_e loadBase = new GameModeChanger.LoadBaseData_e(TeamType.TEAM_2);
            loadBase.m_sJsonTowerToLoad = sBaseToLoad;
            loadBase.m_eTeamToLoad = TeamType.TEAM_2;
            GameModeChanger.GetInstance().LoadLevel("PrototypeScene", loadBase);
        }

        pRect = new Rect(0, iNumOfButtons++ * iButtonOffsetY + iMinY, iWidth, iButtonOffsetY);
        if (GUI.Button(pRect, "SpawnMaximus"))
        {
            CreateHero();
            SetMainHallTarget();
        }

		pRect = new Rect(0, iNumOfButtons++ * iButtonOffsetY + iMinY, iWidth, iButtonOffsetY);
		if (GUI.Button(pRect, "SpawnFakeMinion"))
		{
			SpawnFakeMinion();
		}

		pRect = new Rect(0, iNumOfButtons++ * iButtonOffsetY + iMinY, iWidth, iButtonOffsetY);
		if (GUI.Button(pRect, "SpawnBeetle"))
		{
			SpawnBeetle();
            SetMainHallTarget();
		}

        pRect = new Rect(0, iNumOfButtons++ * iButtonOffsetY + iMinY, iWidth, iButtonOffsetY);
        if (GUI.Button(pRect, "SetMainHall"))
        {
            SetMainHallTarget();
        }

        pRect = new Rect(0, iNumOfButtons++ * iButtonOffsetY + iMinY, iWidth, iButtonOffsetY);
        if (GUI.Button(pRect, "SetMinion"))
        {
            SetMinion();
        }

        pRect = new Rect(0, iNumOfButtons++ * iButtonOffsetY + iMinY, iWidth, iButtonOffsetY);
        if (GUI.Button(pRect, "StopUnities"))
        {
            StopUnities();
        }

        pRect = new Rect(0, iNumOfButtons++ * iButtonOffsetY + iMinY, iWidth, iButtonOffsetY);
        // The label shows the current state, for example "Toggle Input[True]" before the first
        // press. Each press flips the flag and passes it to TroopsManager.
        if (GUI.Button(pRect, "Toggle Input[" + m_bEnabled + "]"))
        {
            m_bEnabled = !m_bEnabled;
            TroopsManager.GetInstance().SetEnabled(m_bEnabled);
        }
    }

    public void CreateHero()
    {
    }

    public void SetMainHallTarget()
    {
        BaseUnity pMainHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
        // MAX_BOT_SPAWN is only the initial capacity; the list still grows if more units are
        // added.
        List<BaseUnity> vUnity = new List<BaseUnity>(Defs.MAX_BOT_SPAWN);
        // Enemies are copied to an array first and the player units are appended after them, so
        // the loop walks enemies before players.
        vUnity.AddRange(GameWorld.GetUnitsManager().GetEnemies().ToArray());
        vUnity.AddRange(GameWorld.GetUnitsManager().GetPlayer());

        // Every unit is cast to BaseEnemy, so each entry must derive from it or the cast throws
        // InvalidCastException.
        for (int i = 0; i < vUnity.Count; i++)
        {
            ((BaseEnemy)vUnity[i]).SetSpecificTarget(pMainHall);
            Debug.Log(vUnity[i].name + " is setted as specific target");
        }
    }

    public void SetMinion()
    {
        // Only the first defensor becomes the shared target for all enemies and player units.
        BaseUnity pMinion = GameWorld.GetUnitsManager().GetDefensors()[0];
        if (pMinion == null)
        {
            Debug.LogError("Has no defensor to fix target...");
            return;
        }

        List<BaseUnity> vUnity = new List<BaseUnity>(Defs.MAX_BOT_SPAWN);
        vUnity.AddRange(GameWorld.GetUnitsManager().GetEnemies().ToArray());
        vUnity.AddRange(GameWorld.GetUnitsManager().GetPlayer());


        for (int i = 0; i < vUnity.Count; i++)
        {
            ((BaseEnemy)vUnity[i]).SetSpecificTarget(pMinion);
        }
    }

    public void SpawnFakeMinion()
    {
    }

    public void SpawnBeetle()
    {
    }

    public void StopUnities()
    {
        List<BaseUnity> vUnity = new List<BaseUnity>(Defs.MAX_BOT_SPAWN);
        vUnity.AddRange(GameWorld.GetUnitsManager().GetEnemies().ToArray());
        vUnity.AddRange(GameWorld.GetUnitsManager().GetPlayer());
        // Unlike the retarget helpers, this list also includes defensors, so they are stopped too.
        vUnity.AddRange(GameWorld.GetUnitsManager().GetDefensors());

        for(int i = 0; i < vUnity.Count; i++)
        {
            ((BaseEnemy)vUnity[i]).StopBehaviours();
        }
    }
}
