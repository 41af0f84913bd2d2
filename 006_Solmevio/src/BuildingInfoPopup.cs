/*
 * Shows an info popup for the building currently selected in management mode, with a live 3D
 * preview of it. Each time the popup wakes, OnWake reads the selected building and SetInfo fills
 * the stat rows by building type. AfterWake then spawns the model under a private parent transform
 * and sizes a separate camera to the on-screen frame. Update keeps that camera's pixel rectangle
 * matched to the frame every frame. OnSleep despawns the models, clears the scroll list and stops
 * the once-a-second resource refresh that extractors start.
 */
using UnityEngine;
using System.Collections;

public class BuildingInfoPopup : DorvenexPopupBase
{
    #region Variables

    /// <summary>
    /// Type of the selected building, read in OnWake; SetInfo, the model spawn and camera fitting
    /// all branch on it.
    /// </summary>
    protected BUILDING_TYPE m_eType;
    [SerializeField]
    protected Camera m_pViewPortCam;
    [SerializeField]
    protected BarInfoItem[] m_Items;
    [SerializeField]
    protected SpriteText m_lblLevelValue;
    [SerializeField]
    protected SpriteText m_labelTextInfo;
    [SerializeField]
    protected int PopupWidth;
    [SerializeField]
    protected int PopupHeight;
    [SerializeField]
    protected UISimpleSprite m_Popupbackground;
    [SerializeField]
    protected SpriteText m_lblPopupTitle;
    [SerializeField]
    protected SpriteText m_lblTargetValue;
    protected BaseBuilding m_pBuilding;
    protected BaseUnity m_pUnit;

    /// <summary>
    /// Model pieces returned by BuildingModelFactory.SpawnComplete; entry 0 is the one positioned
    /// and handed to OnAdd3DModelRoot.
    /// </summary>
    protected BuildingModel[] m_pInstance;
    [SerializeField]
    protected Transform m_pSpawnPointWaypoint;
    [SerializeField]
    protected GameObject m_TesteObj;
    [SerializeField]
    protected SpriteText m_lblScrollInfo;

    [SerializeField]
    protected UISimpleSprite m_PortFrame;
    /// <summary>
    /// Divisor of the renderer bounds' diagonal for the gizmo sphere drawn around the selected
    /// building.
    /// </summary>
    public float m_fRadius;

    //management for testing purposes
    [SerializeField]
    protected BUILDING_TYPE m_TestType;
    public int m_TestLevel;

    //Scrolling itens
    [SerializeField]
    protected GameObject m_scrollItems;
    [SerializeField]
    protected UIScrollList m_scrollList;
    [SerializeField]
    protected SpawnPool m_pScrollItemsPool;
    [SerializeField]
    private SpriteText m_lblDefenderDeploy;
    /// <summary>
    /// Parent created in Start under m_pSpawnPointWaypoint; every spawned model hangs under it, so
    /// scaling it scales the whole preview.
    /// </summary>
    protected Transform		m_tModelParent;

    [SerializeField]
    protected AutoSpriteControlBase[] m_Tabs;
    [SerializeField]
    protected GameObject m_DefendersInfoObjs;
    protected int m_iCurrentDefIndex;

    private Rect m_pViewPort;

    #endregion

    #region UnityFunctions

    /// <summary>
    /// Runs once, so the model parent and tab handlers persist across every wake and sleep of the
    /// popup.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        GameObject m = new GameObject("Model Parent");
        m_tModelParent = m.GetComponent<Transform>();
        m_tModelParent.parent = m_pSpawnPointWaypoint;
        m_tModelParent.localPosition = Vector3.zero;

        #region Set tabs
        if (m_Tabs != null)
        {
            for (int iTab = 0; iTab < m_Tabs.Length; iTab++)
            {
                if (m_Tabs[iTab] != null)
                {
                    // Stores the tab's own index as its Data, which OnTabPress later casts back to
                    // pick the tab.
                    m_Tabs[iTab].Data = iTab;
                    m_Tabs[iTab].SetInputDelegate(OnTabPress);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Despawns the preview models and clears their owning pools, then clears the scroll list and
    /// its pool before dropping references.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_pInstance != null)
        {
            for (int i = 0; i < m_pInstance.Length; i++)
            {
                m_pInstance[i].Despawn();
                if (m_pInstance[i].PoolOwner != null)
                    m_pInstance[i].PoolOwner.Clear(true);
            }
            m_pBuilding = null;
        }

        m_scrollList.ClearList(true);
        m_pScrollItemsPool.Clear(false);
        m_lblLevelValue = null;
        m_lblPopupTitle = null;
        m_lblTargetValue = null;
        m_lblDefenderDeploy = null;
        m_btnClose = null;
        m_pBuilding = null;
    }

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Resets the rows and labels, reads the selected building, then fills the rows; this needs the
    /// selection to be set before the popup opens.
    /// </summary>
    protected override void OnWake()
    {
        base.OnWake();

        for (int i = 1; i < m_Items.Length; i++)
            m_Items[i].gameObject.SetActive(false);

        m_DefendersInfoObjs.SetActive(false);
        SetLevel(1);
        if (m_lblTargetValue != null)
            m_lblTargetValue.gameObject.SetActive(false);

        m_pBuilding = ManagementInputReceiver.GetInstance().GetSelectedBuilding();

        m_eType = m_pBuilding.GetBuildingType();

        Log(this.m_pBuilding.gameObject.name);
        Log(this.m_eType + "");

        m_lblScrollInfo.Text = string.Empty;
        m_lblTargetValue.Text = string.Empty;
        m_lblLevelValue.Text = string.Empty;
        m_lblPopupTitle.Text = string.Empty;
        m_lblDefenderDeploy.gameObject.SetActive(false);
        // Lets the first fill of an extractor's bars animate; SetResourceInfo turns this off after
        // that fill so the timed refreshes do not replay the animation.
        m_bAnimateResources = true;
        SetInfo();
        // Sets the same title SetInfo already wrote through SetTitle.
        m_lblPopupTitle.Text = DorvenexUtility.BuildingTypeToString(m_eType);
    }

    /// <summary>
    /// The order matters: the parent and camera are enabled first, the model is spawned under the
    /// parent, then the camera is fitted to the building type and given its pixel rectangle.
    /// </summary>
    protected override void AfterWake()
    {
        base.AfterWake();
        m_tModelParent.gameObject.SetActive(true);
        m_pViewPortCam.enabled = true;
        InstantiateBuilding();
        DorvenexUtility.AdjustObjToCamera(m_eType, m_pViewPortCam);
        SetViewPort();
    }

    protected override void OnClickCloseButton()
    {
        base.OnClickCloseButton();
        Close();
    }

    public override bool Close()
    {
        return base.Close();
    }

    protected override void DoShowAnimation()
    {
        DoShowAnimationTranslate();
    }

    protected override void DoHideAnimation()
    {
        DoHideAnimationTranslate();
    }

    /// <summary>
    /// Resets the parent scale the spawn animation changed, detaches and despawns each model, then
    /// stops the extractor refresh before the base sleep runs.
    /// </summary>
    protected override void OnSleep()
    {
        m_tModelParent.transform.localScale = Vector3.one;

        if (m_pInstance != null)
        {
            for (int i = 0; i < m_pInstance.Length; i++)
            {
                if (m_pInstance[i] != null)
                {
                    m_pInstance[i].transform.parent = null;
                    m_pInstance[i].transform.localScale = Vector3.one;
                    m_pInstance[i].Despawn();
                }
            }
        }
        m_pInstance = null;
        m_pViewPortCam.enabled = false;
        // Stopping by name only reaches coroutines started by name, which is how SetResourceInfo
        // starts this one.
        StopCoroutine("_CheckResources");

        m_scrollList.ClearList(false);
        m_pScrollItemsPool.DespawnAll();

        m_bAnimateResources = false;
        base.OnSleep();
    }

    /// <summary>
    /// Hides the popup content once the shadow fade-out ends.
    /// </summary>
    protected override void OnShadowFadeOut(EZAnimation anim)
    {
        SetContentActive(false);
        base.OnShadowFadeOut(anim);
    }
    #endregion Unity Methods

    #region CKH Methods

    /// <summary>
    /// Passed as the animate flag for extractor rows; true only for the first fill after a wake.
    /// </summary>
    protected bool m_bAnimateResources = false;

    public void SetInfo(string sText)
    {
        m_labelTextInfo.Text = sText;
    }

    public void OnClickClose()
    {
        Close();
    }

    /// <summary>
    /// Factor on the preview viewport's x position in SetViewPort; at 1 the frame's left edge is
    /// used unchanged.
    /// </summary>
    public float m_fRate = 1.0f;
    #endregion

    #region Management

    /// <summary>
    /// Only the y part is used: it is the local y of row 0, and SetInfo places every row below it.
    /// </summary>
    protected Vector3 BARS_SPACING = new Vector3(0.0f, 25.02984f, 0.0f);

    /// <summary>
    /// Lays out the rows, fills them through the handler for the building type, then sets the
    /// title, level label and description; _CheckResources calls it again every second for
    /// extractors.
    /// </summary>
    public void SetInfo()
    {
        m_scrollItems.SetActive(false);

        for (int i = 0; i < m_Items.Length; i++)
        {
            if (m_Items[i] == null)
                continue;
            // Row i ends at y = 25.02984 - 21 * i, so row 2 sits at 25.02984 - 42 = -16.97016;
            // SetDefendersInfo later moves all rows down a further 12.
            Vector3 pos = m_Items[i].transform.localPosition;
            pos.y+= i *-18f;
            pos.y = BARS_SPACING.y + (i * -21f);
            m_Items[i].transform.localPosition = pos;
        }

        // Type names with no case of their own fall to SetGeneralInfo, which shows health only.
        switch (m_eType)
        {
            case BUILDING_TYPE.MainHall: SetHallInfo(); break;
            case BUILDING_TYPE.Undefined:
            case BUILDING_TYPE.ResearchCenter:
            case BUILDING_TYPE.NanoBotsFactory:
            case BUILDING_TYPE.HeroesHall:
            case BUILDING_TYPE.Barrier:
                SetGeneralInfo(); break;
            case BUILDING_TYPE.NanoBotsCamp: SetCampInfo(); break;
            case BUILDING_TYPE.DefensorFactory: SetDefendersInfo(); break;
            case BUILDING_TYPE.ExtractorThorium:
            case BUILDING_TYPE.ExtractorNano: SetResourceInfo(); break;
            case BUILDING_TYPE.WarehouseThorium:
            case BUILDING_TYPE.WarehouseNano: SetWareHouseInfo(); break;
            case BUILDING_TYPE.SpeedTower:
            case BUILDING_TYPE.StrongTower:
            case BUILDING_TYPE.SplashTower:
            case BUILDING_TYPE.AntiAirTower: SetTowerInfo(); break;
            case BUILDING_TYPE.ChainTower: SetTowerInfo(); break;
            case BUILDING_TYPE.GroundTrap:
            case BUILDING_TYPE.AirTrap:
            case BUILDING_TYPE.SlowTrap:
            case BUILDING_TYPE.HeroHoldTrap:
                SetTrapInfo();  break;
            default: SetGeneralInfo(); break;
        }

        SetTitle(DorvenexUtility.BuildingTypeToString(m_eType));
        SetLevel(m_pBuilding.GetLevel());
        SetInfo(DorvenexUtility.GetBuildingInfo(m_eType));
    }

    /// <summary>
    /// Extractor rows: health, stored resource against capacity, and production per the text 364
    /// template; it then starts the one-second refresh.
    /// </summary>
    private void SetResourceInfo()
    {
        try
        {
            UnitData Data = GameDataReader.GetBuildingData(m_eType, m_pBuilding.GetLevel()).Value;
            UnitData DataMax = GameDataReader.GetBuildingData(m_eType, GameDataReader.GetBuildingMaxLevel(m_eType)).Value;

            float fHealth = m_pBuilding.GetMaxHealth() / DataMax.GetHealth();
            ResourceColletor col = (ResourceColletor)m_pBuilding;
            SetItemInfo(true, 0, Lokaki.GetText(204), DorvenexUtility.ToHealthFormat(m_pBuilding.GetMaxHealth()), fHealth, true, m_bAnimateResources);
            // Cast to float before dividing so a partly full store gives a fraction, e.g. 1500 /
            // 6000 = 0.25.
            float fResource = ((float)((ResourceColletor)m_pBuilding).GetResourceCount() / ((ResourceColletor)m_pBuilding).GetResourceCapacity());
            SetItemInfo(true, 1, Lokaki.GetText(207), UtilityScript.ThousandFormat(((ResourceColletor)m_pBuilding).GetResourceCount()) + "/" + UtilityScript.ThousandFormat(((ResourceColletor)m_pBuilding).GetResourceCapacity()), fResource, true, m_bAnimateResources);
            // With a boost the shown rate is the base rate times the factor, rounded, e.g. 120 *
            // 1.5 = 180, and the bar is that rate over the max-level rate.
            int iProd = Data.GetProduction();
            if (col.HasBoost())
                iProd = Mathf.RoundToInt(Data.GetProduction() * col.GetBoostFactor());
            SetItemInfo(true, 2, Lokaki.GetText(208), Lokaki.GetText(364).Replace("<Value>", UtilityScript.ThousandFormat(iProd)), (float)iProd / DataMax.GetProduction(), true, m_bAnimateResources);
            // Row 3 is hidden; the value -1 is the empty bar value every hidden row gets.
            SetItemInfo(false, 3, string.Empty, string.Empty, -1);
            m_bAnimateResources = false;
            // Stopped before starting so each refresh leaves exactly one copy running.
            StopCoroutine("_CheckResources");
            StartCoroutine("_CheckResources");
        }
        catch
        {
            Log("Error while trying to set the window info");
        }
    }
  
    /// <summary>
    /// Warehouse rows: health and the store's capacity for its own resource, as a share of the
    /// max-level capacity.
    /// </summary>
    private void SetWareHouseInfo()
    {
        try
        {
            UnitData DataMax = GameDataReader.GetBuildingData(m_eType, GameDataReader.GetBuildingMaxLevel(m_eType)).Value;
            StoreBuilding m_sotreBuilding = (StoreBuilding)m_pBuilding;

            float fHealth = m_pBuilding.GetMaxHealth() / DataMax.GetHealth();
            float fResource = 0.0f;
            int iResource = 0;
            SetItemInfo(true, 0, Lokaki.GetText(204), DorvenexUtility.ToHealthFormat(m_pBuilding.GetMaxHealth()), fHealth);

            // Only the two warehouse types pick a resource; any other type keeps capacity 0 and an
            // empty bar.
            if (m_eType == BUILDING_TYPE.WarehouseNano)
            { 
                fResource = ((float)m_sotreBuilding.GetCapacityNano()) / DataMax.GetCapacity();
              iResource = ((StoreBuilding)m_pBuilding).GetCapacityNano();
            }

            if (m_eType == BUILDING_TYPE.WarehouseThorium)
            {
                fResource = ((float)m_sotreBuilding.GetCapacityThorium()) / DataMax.GetCapacity();
                iResource = ((StoreBuilding)m_pBuilding).GetCapacityThorium();
            }

            SetItemInfo(true, 1, Lokaki.GetText(209), UtilityScript.ThousandFormat(iResource), fResource,true,true);
            SetItemInfo(false, 2, string.Empty, string.Empty, -1);
            SetItemInfo(false, 3, string.Empty, string.Empty, -1);

        }
        catch
        {
            Log("Error while trying to set the window info");
        }
    }


    /// <summary>
    /// Main hall rows: health, both storage capacities, the damage figure and the worker count.
    /// </summary>
    private void SetHallInfo()
    {
        try
        {
            int Max_Index = GameDataReader.GetBuildingMaxLevel(m_eType);
            UnitData DataMax = GameDataReader.GetBuildingData(m_eType, Max_Index).Value;
            // Storage figures come from the first main hall the BuildingsInfoManager knows, not
            // from m_pBuilding itself.
            StoreBuilding m_sotreBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding<StoreBuilding>(BUILDING_TYPE.MainHall);
            float fHealth = m_pBuilding.GetMaxHealth() / DataMax.GetHealth();
            float iCapacity = DataMax.GetCapacity();
            float fDamage = 0;
            float fData = 0;

            int MyLevel = m_pBuilding.GetLevel();

            // Damage comes from the ENEMY_ANTHILL data at the hall's level, compared with that
            // data at the hall's max level.
            UnitData? EdataMain = GameDataReader.GetEnemyData(EnemyType.ENEMY_ANTHILL, MyLevel);
            UnitData? EdataMax = GameDataReader.GetEnemyData(EnemyType.ENEMY_ANTHILL, Max_Index);

            // If either level has no data, both values stay 0.
            if (EdataMain != null && EdataMax != null)
            {
                fDamage = EdataMain.Value.GetDamagePerSecondInverse();
                fData = EdataMax.Value.GetDamagePerSecondInverse();
            }

            SetItemInfo(true, 0, Lokaki.GetText(204), DorvenexUtility.ToHealthFormat(m_pBuilding.GetMaxHealth()), (fHealth), true ,true);
            SetItemInfo(true, 1, Lokaki.GetText(210).Replace("<ResourceType>", DorvenexUtility.ResourceTypeToString(RESOURCE_TYPE.Thorium)), UtilityScript.ThousandFormat(m_sotreBuilding.GetCapacityThorium()), (m_sotreBuilding.GetCapacityThorium() / iCapacity),true,true);
            SetItemInfo(true, 2, Lokaki.GetText(210).Replace("<ResourceType>", DorvenexUtility.ResourceTypeToString(RESOURCE_TYPE.Nano)), UtilityScript.ThousandFormat(m_sotreBuilding.GetCapacityNano()), (m_sotreBuilding.GetCapacityNano() / iCapacity),true,true);
            SetItemInfo(true, 3, Lokaki.GetText(213), DorvenexUtility.ToGenericFloatFormat(fDamage), (fDamage / fData),true,true);
            // Row 4 shows the worker count with its progress bar hidden.
            SetItemInfo(true, 4, Lokaki.GetText(211), Player.GetInstance().GetData().GetWorkerAmount().ToString(), 0f,false,true);
        }
        catch
        {
            Log("Error while trying to set the window info");
        }
    }

    private void SetUnitInfo()
    {
        try
        {

        }
        catch
        {
            Log("Error while trying to set the window info");
        }
    }

    /// <summary>
    /// Tower rows: health, damage, damage per second and range, each against the max-level stats,
    /// plus the target text.
    /// </summary>
    private void SetTowerInfo()
    {

        try
        {
            UnitData DataMax = GameDataReader.GetBuildingData(m_eType, GameDataReader.GetBuildingMaxLevel(m_eType)).Value;

            m_lblTargetValue.gameObject.SetActive(true);           

            #region Health
            float fHealth = m_pBuilding.GetMaxHealth() / DataMax.GetHealth();
            SetItemInfo(true, 0, Lokaki.GetText(204), DorvenexUtility.ToHealthFormat(m_pBuilding.GetMaxHealth())  , fHealth,true,true);
            #endregion

            #region Damage
            SetItemInfo(true, 1, Lokaki.GetText(212), DorvenexUtility.ToGenericFloatFormat(m_pBuilding.GetAttackDamage()), m_pBuilding.GetAttackDamage() / DataMax.GetAttack(), true,true);
            #endregion

            #region DPS
            // DPS is attack speed times damage, e.g. 2 attacks/s at 15 damage gives 30, shown
            // against the max-level product.
            float fDps = m_pBuilding.GetAttackSpeed() * m_pBuilding.GetAttackDamage();
            float fMaxDps = DataMax.GetAttack() * DataMax.GetAttackSpeed();

            SetItemInfo(true, 2, Lokaki.GetText(213), DorvenexUtility.ToGenericFloatFormat(fDps), (fDps / fMaxDps),true,true);
            #endregion

            #region Range
            SetItemInfo(true, 3, Lokaki.GetText(206), DorvenexUtility.ToRangeFormat(m_pBuilding.GetAttackRange(), true), m_pBuilding.GetAttackRange() / DataMax.GetRange());
            #endregion

            // The target line fills the <Target> token of text 367 with the vision type from the
            // max-level data.
            m_lblTargetValue.Color = Color.white;
            m_lblTargetValue.Text = Lokaki.GetText(367).Replace("<Target>", DorvenexUtility.SkillVisionTypeToString(DataMax.GetVisionTypeEnum()));
        }
        catch (System.Exception ex)
        {
            Log("Error while trying to set the window info:" + ex.StackTrace);
        }



    }

    /// <summary>
    /// Camp rows: health and troop space used against the largest bot capacity, plus a scroll list
    /// of the troops the player owns.
    /// </summary>
    private void SetCampInfo()
    {
        m_scrollItems.SetActive(true);

        m_lblScrollInfo.Color = Color.white;
        m_lblScrollInfo.Text = Lokaki.GetText(744);

        UnitData DataMax = GameDataReader.GetBuildingData(m_eType, GameDataReader.GetBuildingMaxLevel(m_eType)).Value;
        UnitData Data = GameDataReader.GetBuildingData(m_eType, m_pBuilding.GetLevel()).Value;

        ArmyData data = SceneBuildingInfo.GetArmyData();

        float fHealth = m_pBuilding.GetMaxHealth() / DataMax.GetHealth();
        SetItemInfo(true, 0, Lokaki.GetText(204), DorvenexUtility.ToHealthFormat(m_pBuilding.GetMaxHealth()), fHealth, true, true);

        float fcapacity = data.GetTotalSpace();
        float fMaxcapacity = BuildingsInfoManager.GetInstance().GetMaxBotsCapacity();

        // E.g. 120 used of 200 total space gives a 0.6 bar and the text "120/200".
        float fQuantity = ((float)fcapacity/ fMaxcapacity);
        SetItemInfo(true, 1, Lokaki.GetText(214), UtilityScript.ThousandFormat((long)fcapacity) + "/" + UtilityScript.ThousandFormat((long)fMaxcapacity), fQuantity,true,true);
        SetItemInfo(false, 2, string.Empty, string.Empty, -1);
        SetItemInfo(false, 3, string.Empty, string.Empty, -1);
       
        // Cleared before filling, so a repeated SetInfo does not stack duplicate entries.
        m_scrollList.ClearList(false);

        EnemyType[] m_listEnemys = DorvenexUtility.GetEnemyTypesList();

        ArmyData pTaskTotal = Player.GetInstance().GetArmyDataAll();
        for (int i = 0; i < m_listEnemys.Length; i++)
        {
            EnemyType iType = m_listEnemys[i];
            int iAmount = pTaskTotal.GetAmountByType(iType);

            // Only types the player owns at least one of get an entry, each with its level 0 icon
            // and the owned count.
            if (iAmount > 0)
            {
                BuildUpgradeUnlockItem pScrollItem = m_pScrollItemsPool.Spawn(Vector3.zero).GetComponent<BuildUpgradeUnlockItem>();

                string sPath = DorvenexUtility.GetEnemyPath(iType, 0);
                Texture2D pLogo = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.TroopItem, sPath);
                pScrollItem.LoadImage(sPath, pLogo);
                pScrollItem.SetQuantity(iAmount);
                pScrollItem.SetBackGroundVisible(false);
                m_scrollList.AddItem(pScrollItem);
            }
        }

    }

    /// <summary>
    /// Trap rows: each stat the max-level data has takes the next free row, then the target line is
    /// shown.
    /// </summary>
    protected void SetTrapInfo()
    {
        UnitData DataMax = GameDataReader.GetBuildingData(m_eType, GameDataReader.GetBuildingMaxLevel(m_eType)).Value;
        UnitData Data = GameDataReader.GetBuildingData(m_eType, m_pBuilding.GetLevel()).Value;

        // iRow counts the rows in use, so each stat the trap type has at max level takes the next
        // free row and rows are never left empty between them.
        int iRow = 0;
        if (DataMax.GetAttack() > 0)
        {
            float fDamage = Data.GetAttack();
            float fMaxDamage = DataMax.GetAttack();
            SetItemInfo(true, iRow++, Lokaki.GetText(1709), DorvenexUtility.ToGenericFloatFormat(fDamage), fDamage / fMaxDamage);
        }

        if (DataMax.GetRadiusAttack() > 0)
        {
            float fRange = Data.GetRadiusAttack();
            float fMaxRange = DataMax.GetRadiusAttack();
            SetItemInfo(true, iRow++, Lokaki.GetText(206), DorvenexUtility.ToRangeFormat(fRange, true), fRange / fMaxRange);

        }

        if (DataMax.GetAttackSpeed() > 0)
        {
            float fTick = Data.GetAttackSpeed();
            float fMaxTick = DataMax.GetAttackSpeed();
            SetItemInfo(true, iRow++, Lokaki.GetText(1843), DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(fTick), false, 0, false), fTick / fMaxTick);
        }

        // The armor penetration check adds two rows, slow and penetration; penetration is shown as
        // a time.
        if (DataMax.HasArmorPenetration())
        {
            float fSlow = Data.GetSlow();
            float fMaxSlow = DataMax.GetSlow();
            SetItemInfo(true, iRow++, Lokaki.GetText(1842), fSlow.ToString("0%"), fSlow / fMaxSlow);


            float fPenatration = Data.GetArmorPenetration();
            float fMaxPenatration = DataMax.GetArmorPenetration();
            SetItemInfo(true, iRow++, Lokaki.GetText(1845), DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(Data.GetArmorPenetration()), false, 0, false), fPenatration / fMaxPenatration);
        }

        if (DataMax.GetCapacity() > 0)
        {
            float fCapacity = Data.GetCapacity();
            float fMaxCapacity = DataMax.GetCapacity();
            SetItemInfo(true, iRow++, Lokaki.GetText(1844), DorvenexUtility.ToGenericFloatFormat(fCapacity), fCapacity / fMaxCapacity);
        }

        // Hides the rows from the last used one up to row 3.
        for (; iRow < 4; iRow++)
        {
            SetItemInfo(false, iRow, string.Empty, string.Empty, -1);
        }

        m_lblTargetValue.gameObject.SetActive(true);
        m_lblTargetValue.Color = Color.white;
        m_lblTargetValue.Text = Lokaki.GetText(367).Replace("<Target>", UtilityScript.GetEnumLokakiText(DataMax.GetVisionTypeEnum()));
    }

    /// <summary>
    /// Hides every row after row 0, then shows the health row only.
    /// </summary>
    private void SetGeneralInfo()
    {
        for (int i = 1; i < m_Items.Length; i++)
        {
            if (m_Items[i] != null)
                m_Items[i].gameObject.SetActive(false);
        }
        try
        {
            UnitData DataMax = GameDataReader.GetBuildingData(m_eType, GameDataReader.GetBuildingMaxLevel(m_eType)).Value;

            float fHealth = m_pBuilding.GetMaxHealth() / DataMax.GetHealth();
            SetItemInfo(true, 0, Lokaki.GetText(204), DorvenexUtility.ToHealthFormat(m_pBuilding.GetMaxHealth()), fHealth);
        }
        catch
        {
            Log("Error while trying to set the window info");
        }
    }
    private void SetDescriptionInfo(string sInfo)
    {
        if (m_labelTextInfo != null)
            m_labelTextInfo.Text = sInfo;
    }

    private void SetTitle(string sTitle)
    {
        m_lblPopupTitle.Text = sTitle;
    }

    /// <summary>
    /// Fills the &lt;Value&gt; token of text 292 with the formatted level, placed between the
    /// light-yellow color code and "[#]".
    /// </summary>
    private void SetLevel(int iLvl)
    {
        if (m_lblLevelValue != null)
        {
            m_lblLevelValue.Text = Lokaki.GetText(292).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToLevelFormat(iLvl) + "[#]");
        }
    }

    /// <summary>
    /// Shows the defenders deployed per wave with the same colored-token pattern as the level
    /// label.
    /// </summary>
    protected void SetDefendersDeployPerWave(int iAmount)
    {
        m_lblDefenderDeploy.Text = Lokaki.GetText(1214).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormat(iAmount) + "[#]");
    }

    /// <summary>
    /// Spawns the preview model for the building's type and level under the model parent and scales
    /// it in from zero.
    /// </summary>
    private void InstantiateBuilding()
    {
        if (m_pBuilding != null)
        {
            BuildingSettings m_pSettings = new BuildingSettings(m_eType, m_pBuilding.GetLevel());
            // The time scale passed to the spawn comes from the live model when one exists.
            float fTimeScale = 1.0f;

            if (m_pBuilding.GetBuildingModel() != null)
            {
                fTimeScale = m_pBuilding.GetBuildingModel().GetTimeScale();
            }

            // For warehouses the fill amount is used as the time scale.
            if (m_pBuilding is StoreBuilding)
            {
                if (m_pSettings.m_eBuildingType == BUILDING_TYPE.WarehouseNano || m_pSettings.m_eBuildingType == BUILDING_TYPE.WarehouseThorium)
                   fTimeScale = ((StoreBuilding)m_pBuilding).GetFilledAmount();
            }

            m_pInstance = BuildingModelFactory.GetInstance().SpawnComplete(m_pSettings, m_tModelParent, true, fTimeScale);

            // Resets the first piece to the parent's origin so the preview is centered where the
            // camera is fitted.
            if (m_pInstance[0] != null)
                m_pInstance[0].transform.localPosition = Vector3.zero;

            AnimateScale.Do(m_tModelParent.gameObject, EZAnimation.ANIM_MODE.By, Vector3.zero, Vector3.one, EZAnimation.backOut, 0.4f);
            
            OnAdd3DModelRoot(m_pInstance[0].gameObject);

            AnimateScale.Do(m_tModelParent.gameObject, EZAnimation.ANIM_MODE.By, Vector3.zero, Vector3.one, EZAnimation.backOut, 0.4f);
        }
        else
            Log("(InstantiateBuilding)Building not set!");
    }

    /// <summary>
    /// Merges all child renderer bounds into one box; it starts as a point at the object's
    /// position, so that point always lies inside the result.
    /// </summary>
    Bounds CalculateBounds(GameObject go)
    {
        Bounds b = new Bounds(go.transform.position, Vector3.zero);

        Object[] rList = go.GetComponentsInChildren(typeof(Renderer));

        foreach (Renderer r in rList)
        {
            b.Encapsulate(r.bounds);
        }
        return b;
    }

    /// <summary>
    /// Waits one frame, then refreshes the whole popup every second until it is stopped by name in
    /// OnSleep or by SetResourceInfo.
    /// </summary>
    IEnumerator _CheckResources()
    {
        yield return null;

        while (true)
        {
            yield return new WaitForSeconds(1f);
            SetInfo();
        }
    }

    /// <summary>
    /// Editor gizmos: a sphere around the selected building's bounds sized by m_fRadius, and one
    /// around m_TesteObj with a fixed 2.5 divisor.
    /// </summary>
    private void OnDrawGizmos()
    {

        if (m_pBuilding != null)
        {
            Bounds b = CalculateBounds(m_pBuilding.gameObject);

            Vector3 size = b.size;

            float fradius = size.magnitude / m_fRadius;

            Gizmos.DrawWireSphere(b.center, fradius);
        }

        if (m_TesteObj != null)
        {
            Bounds b = CalculateBounds(m_TesteObj);

            Vector3 size = b.size;

            float fradius = ((size).magnitude) / 2.5f;

            Gizmos.DrawWireSphere(b.center, fradius);
        }
    }

    /// <summary>
    /// Refits the preview camera every frame so it follows the frame while the show or hide
    /// animation moves it.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        SetViewPort();
    }

    /// <summary>
    /// Turns the port frame's renderer bounds into screen pixels through the UI ray camera and uses
    /// them as the preview camera's pixel rectangle.
    /// </summary>
    private void SetViewPort()
    {
        if (m_pViewPortCam != null)
        {
            Rect viewPort;

            viewPort = new Rect();

            float fancho = Screen.width;
            float faltura = Screen.height;
            float a = fancho / faltura;

            Vector3 pos = UIManager.instance.rayCamera.WorldToScreenPoint(new Vector3((m_PortFrame.gameObject.GetComponent<Renderer>()).bounds.min.x, (m_PortFrame.gameObject.GetComponent<Renderer>()).bounds.max.y, 0));
            Vector3 pos2 = UIManager.instance.rayCamera.WorldToScreenPoint(new Vector3((m_PortFrame.gameObject.GetComponent<Renderer>()).bounds.max.x, (m_PortFrame.gameObject.GetComponent<Renderer>()).bounds.min.y, 0));

            // The corner points give a rectangle in top-down screen y; e.g. with height 1080,
            // top-left (100, 800) and bottom-right (500, 400) it becomes x 100, y 280, width 397,
            // height 400.
            Rect rect = new Rect(pos.x, Screen.height - pos.y, pos2.x - pos.x - 3, pos.y - pos2.y );

            viewPort.x = rect.x * m_fRate + 2;
            // Converts back to bottom-up pixel y with a 2 pixel inset: 1080 - 400 - 280 + 2 = 402,
            // giving a viewport of 102, 402, 395 by 398 at rate 1.
            viewPort.y = faltura - rect.height - rect.y+2;
            viewPort.width = rect.width - 2;
            viewPort.height = rect.height-2;

            m_pViewPortCam.pixelRect = viewPort;
        }
    }
    #endregion

    #region Especial Info Bar
    /// <summary>
    /// Defender factory rows: health and available troop space against the level's GetChainHit
    /// value, the deploy-per-wave label and a scroll list of the defenders held.
    /// </summary>
    private void SetDefendersInfo()
    {
        DefensorFactory df = (DefensorFactory)ManagementInputReceiver.GetInstance().GetSelectedBuilding();

        UnitData DataMax = GameDataReader.GetBuildingData(m_eType, GameDataReader.GetBuildingMaxLevel(m_eType)).Value;
        UnitData Data = GameDataReader.GetBuildingData(m_eType, m_pBuilding.GetLevel()).Value;

        float fHealth = m_pBuilding.GetMaxHealth() / DataMax.GetHealth();
        // Space used over the level's GetChainHit value, e.g. 8 of 20 gives 0.4.
        float fquantity = ((float)df.GetAvailableArmyData().GetTotalSpace() / (float)Data.GetChainHit());
        SetItemInfo(true, 0, Lokaki.GetText(204), DorvenexUtility.ToHealthFormat(m_pBuilding.GetMaxHealth()), fHealth);
        SetItemInfo(true, 1, Lokaki.GetText(1213), UtilityScript.ThousandFormat(df.GetAvailableArmyData().GetTotalSpace()) + "/" + UtilityScript.ThousandFormat(Data.GetChainHit()), fquantity);
        m_lblDefenderDeploy.gameObject.SetActive(true);
        SetDefendersDeployPerWave(Data.GetProduction());

        // Runs after SetInfo has placed the rows, so every row ends 12 units below its usual spot
        // to make room for the deploy label.
        for (int i = 0; i < m_Items.Length; i++)
        {
            UtilityScript.SetLocalPositionY(m_Items[i].gameObject, m_Items[i].transform.localPosition.y - 12);
        }

            m_scrollItems.SetActive(true);

        m_lblScrollInfo.Color = Color.white;
        m_lblScrollInfo.Text = Lokaki.GetText(1218);

        m_scrollList.ClearList(false);

        EnemyType[] EnemyListTypes = DorvenexUtility.GetDefensorTypesList();

        ArmyData pTaskTotal = df.GetAvailableArmyData();

        for (int i = 0; i < EnemyListTypes.Length; i++)
        {
            // Level 0 is always used for the icon path.
            int iLvl = 0;

            if (pTaskTotal.GetAmountByType(EnemyListTypes[i]) > 0)
            {
                BuildUpgradeUnlockItem pScrollItem = m_pScrollItemsPool.Spawn(Vector3.zero).GetComponent<BuildUpgradeUnlockItem>();

                string sPath = DorvenexUtility.GetEnemyPath(EnemyListTypes[i], iLvl);
                Texture2D pLogo = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.TroopItem, sPath);
                pScrollItem.LoadImage(sPath, pLogo);
                pScrollItem.SetQuantity(pTaskTotal.GetAmountByType(EnemyListTypes[i]));
                pScrollItem.SetBackGroundVisible(false);
                m_scrollList.AddItem(pScrollItem);
            }
        }
    }

    /// <summary>
    /// Tab input handler set in Start; it reacts only to a press on a control whose Data is the int
    /// index that Start stored.
    /// </summary>
    private void OnTabPress(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT && ptr.targetObj.Data is int)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            SetCurrentTab((int)ptr.targetObj.Data);
        }
    }

    /// <summary>
    /// Marks the chosen tab with state 0 and a light-yellow label, turns the others back to state 1
    /// with white labels, then fills rows 1 to 3 with that troop's stats.
    /// </summary>
    private void SetCurrentTab(int iTabIndex)
    {
        for (int i = 0; i < m_Tabs.Length; i++)
        {
            m_Tabs[i].SetState(1);

            SpriteText txt = m_Tabs[i].GetComponentInChildren<SpriteText>();

            if (txt != null)
                txt.Color = Color.white;
        }

        m_Tabs[iTabIndex].SetState(0);

        SpriteText pTabLabel = m_Tabs[iTabIndex].GetComponentInChildren<SpriteText>();
        pTabLabel.Color = Defs.GUI_LIGHT_YELLOW_COLOR;

        float fHealth = 0;
        float fDamage = 0;
        float fSpeed = 0;

        EnemyType EtroopType;
        // Tab 0 shows the minion defender; any other index shows the boss.
        if (iTabIndex == 0)
        {
            EtroopType = EnemyType.ENEMY_DEFENDER_MINION;
        }
        else
        {
            EtroopType = EnemyType.ENEMY_DEFENDER_BOSS;
        }

        int Max_Index = GameDataReader.GetEnemyMaxLevel(EtroopType);
        UnitData? EdataMain = GameDataReader.GetEnemyData(EtroopType, m_pBuilding.GetLevel());
        UnitData? EdataNext = GameDataReader.GetEnemyData(EtroopType, m_pBuilding.GetLevel() + 1);
        UnitData? EdataMax = GameDataReader.GetEnemyData(EtroopType, Max_Index);

        // Each bar is the stat at the factory's level over the stat at the troop's max level; a
        // zero max is swapped for -1 to avoid dividing by zero.
        fDamage = EdataMain.Value.GetAttack() / (EdataMax.Value.GetAttack() == 0? -1 : EdataMax.Value.GetAttack());
        fHealth = EdataMain.Value.GetHealth() / (EdataMax.Value.GetHealth() == 0 ? -1 : EdataMax.Value.GetHealth());
        fSpeed = EdataMain.Value.GetSpeed() / (EdataMax.Value.GetSpeed() == 0 ? -1 : EdataMax.Value.GetSpeed());

        SetItemInfo(true, 1, Lokaki.GetText(215), DorvenexUtility.ToHealthFormat(EdataMain.Value.GetHealth()), fHealth);
        SetItemInfo(true, 2, Lokaki.GetText(216), DorvenexUtility.ToGenericFloatFormat(EdataMain.Value.GetAttack()), fDamage);
        SetItemInfo(true, 3, Lokaki.GetText(217), DorvenexUtility.ToGenericFloatFormat(EdataMain.Value.GetSpeed()), fSpeed);
    }
    #endregion

    #region Helper
    /// <summary>
    /// Sets a row's visibility, texts and bar in one call; the texts and bar are written even when
    /// the row is being hidden.
    /// </summary>
    private void SetItemInfo(bool bActive, int iIndex, string sLabel = "", string sValue = "", float fValue = -1, bool bProgressVisible = true, bool bAnimate = true)
    {
        if (m_Items[iIndex] != null)
        {
            m_Items[iIndex].gameObject.SetActive(bActive);

            m_Items[iIndex].SetLabelValue(sValue);
            m_Items[iIndex].SetLabelInfo(sLabel);
            m_Items[iIndex].SetProgressBarValue(fValue, bAnimate);
        }
    }

    /// <summary>
    /// Hides the preview by turning off the model parent; AfterWake turns it on again.
    /// </summary>
    protected void HideModel()
    {
        m_tModelParent.gameObject.SetActive(false);
    }

    private void Log(string msg)
    {
    }
    #endregion
}
