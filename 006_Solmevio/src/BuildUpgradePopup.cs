/*
 * Runs the upgrade popup for the buildings selected on the map. On wake it clears the stat rows,
 * takes the building DorvenexUtility.GetLowerLevelBuilding picks from the selection, and SetInfo
 * fills up to four BarInfoItem rows plus the cost by switching on that building's type. AfterWake
 * spawns the next level's 3D model under a parent made in Start, and Update refits the model
 * camera's pixel rect to a UI frame every frame. Most rows compare current and next-level data
 * against max-level data to get bar fractions. An upgrade press first closes the popup; OnSleep
 * sees m_bClickedUpgrade and schedules OnClickUpgrade again, which, once the popup no longer
 * reports open, hides the model and tries the upgrade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildUpgradePopup : DorvenexPopupBase {

	/// <summary>
	/// Y positions for m_UnlockInfo. This one is used by SetNanoFactoryInfo and SetHeroesHallInfo;
	/// the next two are used by SetHallInfo and SetDefendersInfo.
	/// </summary>
	private const float UNITS_UNLOCK_HEIGHT     = 16f;
	private const float BUILD_UNLOCK_HEIGHT     = -29f;
    private const float DEFENDER_UNLOCK_HEIGHT  = -10f;

    /// <summary>
    /// Prefix for unlock item images in _AddUpgradeUnlockItems, joined with the BUILDING_TYPE name,
    /// e.g. "Textures/GUI/UpgradePopup/" + "MainHall".
    /// </summary>
    protected const string IMAGES_PATH = "Textures/GUI/UpgradePopup/";

	private const int BARS_COUNT            = 5;

    /// <summary>
    /// Type of m_pBuilding, cached in OnWake before SetInfo runs, because the SetInfo switch and
    /// every GameDataReader lookup key on it.
    /// </summary>
    private BUILDING_TYPE m_eType;

	/// <summary>
	/// Only the y value is read: SetInfo places row i at y = 25.02984 - 21 * i, so row 3 sits at
	/// about -37.97.
	/// </summary>
	protected Vector3 BARS_SPACING = new Vector3( 0, 25.02984f, 0);

	[SerializeField]
	private Camera m_pViewPortCam;

	[SerializeField]
	private BarInfoItem[] m_Items;
	
	[SerializeField]
	private SpriteText m_lblLevelValue;

    [SerializeField]
    private SpriteText m_lblDefendersDeployValue;
	[SerializeField]
	protected SpriteText m_labelTextInfo;

	[SerializeField]
	private int PopupWidth;

	[SerializeField]
	private int PopupHeight;

	[SerializeField]
	private UISimpleSprite m_Popupbackground;

    [SerializeField]
	private SpriteText m_lblPopupTitle;

	[SerializeField]
	private SpriteText m_lblTargetValue;

    /// <summary>
    /// The single building whose data every row, the title and the level label describe.
    /// </summary>
    private BaseBuilding m_pBuilding;

    /// <summary>
    /// The whole selection, used for the combined cost of a multi-selection and handed to
    /// TryUpgradeBuildings.
    /// </summary>
    private BaseBuilding[] m_vBuilding;

    private BaseUnity m_pUnit;

    /// <summary>
    /// Model pieces returned by SpawnComplete; element 0 is treated as the root. Set in
    /// InstantiateBuilding and despawned and nulled in OnSleep.
    /// </summary>
    private BuildingModel[] m_pInstance;

	[SerializeField]
	private Transform m_pSpawnPointWaypoint;

	[SerializeField]
	private GameObject m_TesteObj;

	[SerializeField]
	private UISimpleSprite m_PortFrame;

	/// <summary>
	/// Divisor for the gizmo sphere radius around m_pBuilding in OnDrawGizmos.
	/// </summary>
	public float m_fRadius;

	/// <summary>
	/// Multiplier applied to the viewport x position in SetViewPort.
	/// </summary>
	public float m_fRate = 1f;
	
	[SerializeField]
	private UIButton m_btnUpgrade;

	[SerializeField]
	private SpriteText m_lblUpgradeValue;

    [SerializeField]
    private SpriteText m_lblUpgrade;

	[SerializeField]
	private UISimpleSprite m_spriteThoriumIcon;

	[SerializeField]
    private UISimpleSprite m_spriteOilIcon;
	
    [SerializeField]
	private UIScrollList m_scrollUnlockList;

	[SerializeField]
	private GameObject m_UnlockInfo;

	[SerializeField]
	private SpawnPool m_pUnlockItemPool;

    /// <summary>
    /// Cost and resource type from the last SetUpgradeCost call; HasEnoughStorageToUpgrade and the
    /// red message in checkCanUpgrade read both.
    /// </summary>
    private int m_iUpgradeCost;

    private RESOURCE_TYPE m_eCostType;

	[SerializeField]
    private SpriteText m_lblUpgradeTimeInfo;

	[SerializeField]
	private AutoSpriteControlBase[] m_Tabs;

    [SerializeField]
    private GameObject m_DefendersInfoObjs;  

    [SerializeField]
    protected UIContainer m_pContainerBuildTime;

    [SerializeField]
    protected GameObject m_pVipRedution;

    [SerializeField]
    protected SimpleSprite m_spriteVipIcon;  

	/// <summary>
	/// Runtime parent under m_pSpawnPointWaypoint that holds the spawned model; its scale is
	/// animated on show and reset on sleep.
	/// </summary>
	protected Transform m_tModelParent;

    private int m_iCurrentDefIndex = 0;

    /// <summary>
    /// Set when the upgrade press closes the popup; OnSleep reads it to run the upgrade after
    /// closing, and OnWake clears it.
    /// </summary>
    protected bool m_bClickedUpgrade = false;

    /// <summary>
    /// Rebuilt on every SetViewPort call before it is assigned to the camera.
    /// </summary>
    private Rect m_pViewPort;
		
	#region Unity

	protected override void Start()
	{
		base.Start();
		// A new parent object is made on each Start; zeroing its local position puts spawned
		// models exactly at the spawn waypoint.
		GameObject pModelParent = new GameObject("Model Parent");
		m_tModelParent = pModelParent.GetComponent<Transform>();
		m_tModelParent.parent = m_pSpawnPointWaypoint;
		m_tModelParent.localPosition = Vector3.zero;
        DorvenexUtility.SetButtonColor(m_btnUpgrade, true);

		if(m_btnUpgrade != null )
		{
			m_btnUpgrade.SetInputDelegate(OnClickUpgrade);
        }

		if (m_Tabs != null)
		{
			for (int i = 0; i < m_Tabs.Length; i++)
			{
				if ( m_Tabs[i] != null )
				{
					// Storing the index in Data lets OnTabPress recover which tab was pressed from
					// ptr.targetObj.Data.
					m_Tabs[i].Data = i;
					m_Tabs[i].SetInputDelegate( OnTabPress );
				}
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Asks the owning pool of each spawned piece to Clear(true) before the popup is destroyed,
		// then drops the references held here.
		if (m_pInstance != null )
		{
			for (int i = 0; i < m_pInstance.Length; i++)
			{
				if (m_pInstance[i] != null && m_pInstance[i].PoolOwner != null )
				{
					m_pInstance[i].PoolOwner.Clear(true);
				}
			}
			
			m_pBuilding = null;
		}

		m_lblLevelValue = null;
		m_lblPopupTitle = null;
		m_lblTargetValue = null;
		m_lblUpgradeValue = null;
		m_pUnlockItemPool = null;
		m_UnlockInfo = null;
		m_spriteOilIcon = null;
		m_spriteThoriumIcon = null;

		m_btnClose = null;
		m_btnUpgrade = null;

		m_pBuilding = null;

		m_lblDefendersDeployValue = null;
	}

	protected override void OnWake()
	{
		base.OnWake();
		// SetUpgradeCost always shows one icon, so both icons are hidden right after, until
		// SetInfo sets the real cost.
		SetUpgradeCost(0, RESOURCE_TYPE.Thorium);
        m_spriteOilIcon.gameObject.SetActive(false);
        m_spriteThoriumIcon.gameObject.SetActive(false);

		// Clears every row's bonus bar, texts and progress, and hides it, so nothing from the last
		// building shows through.
		for (int i = 0; i < m_Items.Length; i++)
		{
			if ( m_Items[i] != null )
			{
				m_Items[i].SetBonusBar(0, false);
				m_Items[i].SetLabelInfo(string.Empty);
				m_Items[1].SetLabelValue("0");
				m_Items[i].SetProgressBarValue(0, 0);
				m_Items[i].SetLabelValue(string.Empty);
				m_Items[i].gameObject.SetActive(false);
			}
		}

		for (int i = 1; i < m_Items.Length; i++)
			m_Items[i].gameObject.SetActive(false);

        m_DefendersInfoObjs.SetActive(false);
		// Placeholder level until SetInfo sets the real one.
		SetLevel(1,0);

        if (m_lblTargetValue != null)
            m_lblTargetValue.gameObject.SetActive(false);

		m_bClickedUpgrade = false;
     
        // m_pBuilding must be non-null after this call, since the lines below dereference it with
        // no check.
        m_vBuilding = ManagementInputReceiver.GetInstance().GetSelectedBuildingAll();
		m_pBuilding = DorvenexUtility.GetLowerLevelBuilding(m_vBuilding);
		m_eType = m_pBuilding.GetBuildingType();
		m_lblLevelValue.Text = string.Empty;
		m_lblPopupTitle.Text = string.Empty;
		m_lblTargetValue.Text = string.Empty;
		m_lblUpgrade.Text = string.Empty;
		m_lblUpgradeTimeInfo.Text = String.Empty;

		Log(m_pBuilding.gameObject.name);
		Log(m_eType + "");

		m_lblPopupTitle.Text = DorvenexUtility.BuildingTypeToString(m_eType);
		// The cost label stays hidden until AfterWake shows it.
		m_lblUpgradeValue.gameObject.SetActive(false);
		m_lblDefendersDeployValue.gameObject.SetActive(false);

		// Runs after m_eType and m_pBuilding are set, because SetInfo and every helper it calls
		// read both.
		SetInfo();
	}

	protected override void Awake()
	{
		base.Awake();
		DorvenexUtility.SetButtonColor(m_btnUpgrade, true);
	}

	protected override void AfterWake()
	{
		base.AfterWake();
		// Enables the model camera, spawns the model, then fits the camera to the building type at
		// level + 1, the level InstantiateBuilding spawns below max.
		m_pViewPortCam.camera.enabled = true;
        InstantiateBuilding();

		if (m_pBuilding != null )
		{
			DorvenexUtility.AdjustObjToCamera(m_eType, m_pViewPortCam, m_pBuilding.GetLevel() + 1);
		}

		// Adds 1 to the alpha of each sprite in the base list, so sprites left at alpha 0 become
		// opaque. Color addition is per channel, so other channels stay the same.
		IColorable[] pColorables = m_pSpritesList.ToArray();

		for (int i = 0; i < pColorables.Length; i++)
		{
			pColorables[i].Color = pColorables[i].Color + new Color(0, 0, 0, 1);
		}

		m_lblUpgradeValue.gameObject.SetActive(true);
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
	
	protected override void OnSleep ()
	{
		// Teardown order: stop the camera and the named coroutine, return unlock items to their
		// pool and clear the list, then let the base sleep.
		m_pViewPortCam.enabled = false;
		StopCoroutine("_CheckResources");
		m_pUnlockItemPool.DespawnAll();
		m_scrollUnlockList.ClearList(false);

		base.OnSleep();

		// Stops the scale-in animation and restores scale so the next InstantiateBuilding starts
		// from a known state.
		EZAnimator.instance.Stop(m_tModelParent.gameObject);
		m_tModelParent.transform.localScale = Vector3.one;

		if (m_pInstance != null)
		{

			for (int i = 0; i < m_pInstance.Length; i++)
			{
				if ( m_pInstance[i] != null )
				{
					// Each piece is detached and its scale reset before Despawn, so a pooled piece
					// does not stay under the model parent or keep an animated scale.
					m_pInstance[i].transform.parent = null;
					m_pInstance[i].transform.localScale = Vector3.one;
					m_pInstance[i].Despawn();
				}
			}
		}

		if (m_pUnlockItemPool != null )
		{
			for (int i = 0; i < m_scrollUnlockList.Count; i++)
			{
				m_pUnlockItemPool.Despawn(m_scrollUnlockList.GetItem(i).gameObject);
			}
			
			m_pUnlockItemPool.Clear();
		}

		m_scrollUnlockList.ClearList(true);
		m_pInstance = null;

		// The upgrade press closed the popup; the scheduled call runs OnClickUpgrade again, this
		// time taking its closed-popup branch.
		if (m_bClickedUpgrade)
		{
			Scheduler.Execute(OnClickUpgrade);
		}
	}
	
	protected override void DoShowAnimation()
	{
		DoShowAnimationTranslate();
	}

	protected override void DoHideAnimation()
	{
		DoHideAnimationTranslate();
	}

    #endregion

    #region Input
	public void OnClickClose()
	{
		Close();
	}

    #endregion

    #region Info Setting

	/// <summary>
	/// Fills the popup for m_pBuilding. The level whose data is looked up is the next one, or the
	/// current one at max, e.g. level 3 gives 4. With no data for that level it returns before
	/// touching any row.
	/// </summary>
	public void SetInfo()
	{
		if (m_DefendersInfoObjs != null )
		{
			m_DefendersInfoObjs.gameObject.SetActive(false);
		}

        UnitData pData;
        int iNextLevel;

        // At max level the current level is used, so the lookup still finds data and the max-level
        // display below is reached.
        if (m_pBuilding.IsMaxLevel())
        {
            iNextLevel = m_pBuilding.GetLevel();
        }
        else
        {
            iNextLevel = m_pBuilding.GetLevel() + 1;
        }

        UnitData? xBuildingData = GameDataReader.GetBuildingData(m_pBuilding.GetBuildingType(), iNextLevel);

        if (xBuildingData.HasValue == true) pData = xBuildingData.Value;
        else return;

        // Returns early only when the current level exceeds the max; a max-level building
        // continues into the equality branch just after.
        if (GameDataReader.GetBuildingMaxLevel(m_eType) < m_pBuilding.GetLevel())
        {
            return;
        }

		// At max level the timer and button are hidden and the level has no bonus; otherwise the
		// upgrade time and VIP marker show and the level gets a bonus of 1.
		if (GameDataReader.GetBuildingMaxLevel(m_eType) == m_pBuilding.GetLevel())
		{
			m_lblUpgradeTimeInfo.gameObject.SetActive(false);
			m_btnUpgrade.gameObject.SetActive(false);
			SetLevel(m_pBuilding.GetLevel(),0);
		}
		else
		{
            m_lblUpgradeTimeInfo.Text = DorvenexUtility.ToDateFormat( m_pBuilding.m_pBuildingSettings.GetRequiredUpgradeTime(), false, 3, true);
            UpdateVipSprite();
			m_btnUpgrade.gameObject.SetActive(true);
			SetLevel(m_pBuilding.GetLevel(),1);
		}

		// Reset item positions
		for (int i = 0; i < m_Items.Length; i++)
		{
			Vector3 vLocal = m_Items[i].transform.localPosition;
			vLocal.y = BARS_SPACING.y + (i*- 21);
			m_Items[i].transform.localPosition = vLocal;
			m_Items[i].SetProgressBarVisible(true);

			m_Items[i].SetBonusBar(0f, false);
			m_Items[i].SetLabelValue(string.Empty);
		}

        if (m_lblTargetValue != null)
		{
            m_lblTargetValue.gameObject.SetActive(false);
		}

		// The unlock panel starts hidden; helpers that find unlocks turn it back on.
		if ( m_UnlockInfo != null)
			m_UnlockInfo.gameObject.SetActive(false);

		// Each helper fills rows and usually the cost for its group of types. Undefined, Barrier
		// and any unlisted type fall back to the health-only SetGeneralInfo.
		switch (m_eType)
		{
		case BUILDING_TYPE.MainHall:
			SetHallInfo();
			break;
        case BUILDING_TYPE.DefensorFactory:
            SetDefendersInfo();
            break;
        case BUILDING_TYPE.HeroesHall:
            SetHeroesHallInfo();
            break;
		case BUILDING_TYPE.Undefined:
		case BUILDING_TYPE.Barrier:
			{
				SetGeneralInfo();
				break;
			}
		case BUILDING_TYPE.NanoBotsCamp:
			SetCampInfo();
			break;
		case BUILDING_TYPE.NanoBotsFactory:
			SetNanoFactoryInfo();
			break;
		case BUILDING_TYPE.ResearchCenter:
			SetResearchInfo();
			break;
            
        case BUILDING_TYPE.ExtractorThorium:
		case BUILDING_TYPE.ExtractorNano:
			SetResourceInfo();
			break;
		case BUILDING_TYPE.WarehouseThorium:
		case BUILDING_TYPE.WarehouseNano:
			SetWareHouseInfo();
			break;

		case BUILDING_TYPE.SpeedTower:
		case BUILDING_TYPE.StrongTower:
		case BUILDING_TYPE.SplashTower:
		case BUILDING_TYPE.AntiAirTower:
		case BUILDING_TYPE.ChainTower:
			SetTowerInfo();
			break;

		case BUILDING_TYPE.GroundTrap:
		case BUILDING_TYPE.AirTrap:
		case BUILDING_TYPE.SlowTrap:
		case BUILDING_TYPE.HeroHoldTrap:
			SetTrapInfo();
			break;
		default:
			SetGeneralInfo();
			break;
		}


		// With several buildings selected, the cost set by the helper is replaced. The total
		// covers the buildings that pass FilterUpgradeableBuildings at the current main hall
		// level, or the whole selection when none pass.
		if ( !ManagementInputReceiver.GetInstance().IsSingleSelection() )
		{
			RESOURCE_TYPE eResType;
			int iCost;
			BaseBuilding[] vBuilding = DorvenexUtility.FilterUpgradeableBuildings(m_vBuilding, BuildingsInfoManager.GetInstance().GetMainHallLevel(false));

			if ( vBuilding.Length == 0 )
			{
				DorvenexUtility.GetUpgradeCost(m_vBuilding, out eResType, out iCost);
			}
			else
			{
				DorvenexUtility.GetUpgradeCost(vBuilding, out eResType, out iCost);
			}
			
			SetUpgradeCost(iCost, eResType);
		}

		SetTitle( DorvenexUtility.BuildingTypeToString(m_eType) );
        // Must come after every SetUpgradeCost call, since it reads m_iUpgradeCost and
        // m_eCostType.
        checkCanUpgrade();
	}

	private void SetResourceInfo()
	{
		try
		{
			// Max, current and next-level data are read; next is clamped with Mathf.Min, so at max
			// level it equals current and every delta is zero. A missing entry makes .Value throw,
			// which the catch below absorbs.
			int iMaxLevel	= GameDataReader.GetBuildingMaxLevel(m_eType);

			UnitData? ap_pData = GameDataReader.GetBuildingData(m_eType, iMaxLevel);
			UnitData pMaxData = ap_pData.Value;

			ap_pData = GameDataReader.GetBuildingData(m_eType, m_pBuilding.GetLevel());
			UnitData pCurrentData = ap_pData.Value;

			ap_pData = GameDataReader.GetBuildingData(m_eType, Mathf.Min( iMaxLevel, m_pBuilding.GetLevel() + 1));

			UnitData pNextData = ap_pData.Value;

			// The cost is only set below max, so at max the zero cost from OnWake remains.
			if ( m_pBuilding.GetLevel() != iMaxLevel )
			{
				SetUpgradeCost(pNextData);
			}

			float fHealthNorm = m_pBuilding.GetMaxHealth() / pMaxData.GetHealth();
			float fNextHealthNorm = ((pNextData.GetHealth() - m_pBuilding.GetHealth()) / pMaxData.GetHealth());
			SetItemInfo(true, 0, Lokaki.GetText(204),DorvenexUtility.ToHealthFormat(m_pBuilding.GetMaxHealth()), UtilityScript.ThousandFormatFloat(pNextData.GetHealth() - m_pBuilding.GetHealth(), true), fHealthNorm, fNextHealthNorm);

			// Bar fractions are value / max and delta / max; e.g. capacity 1000 to 1500 with a max
			// of 5000 gives bars of 0.2 and 0.1. The bar uses the collector's live capacity while
			// the text uses the table value.
			float fCapacityNorm = ((float)((ResourceColletor)m_pBuilding).GetResourceCapacity() / (float)pMaxData.GetCapacity());
			float fNextCapacityNorm = ((float)(pNextData.GetCapacity() - pCurrentData.GetCapacity())/(float)pMaxData.GetCapacity());
			SetItemInfo(true, 1, Lokaki.GetText(207),UtilityScript.ThousandFormat(pCurrentData.GetCapacity()), UtilityScript.ThousandFormat(pNextData.GetCapacity() - pCurrentData.GetCapacity(), true), fCapacityNorm, fNextCapacityNorm);

			float fProductionNorm = ((float)pCurrentData.GetProduction()/(float)pMaxData.GetProduction());
			float fNextProdutionNorm = ((float)(pNextData.GetProduction() - pCurrentData.GetProduction())/(float)pMaxData.GetProduction());
			SetItemInfo(true, 2, Lokaki.GetText(208),UtilityScript.ThousandFormat(pCurrentData.GetProduction()), UtilityScript.ThousandFormat(pNextData.GetProduction() - pCurrentData.GetProduction(), true), fProductionNorm, fNextProdutionNorm);

			// A -1 cannot convert to string, so this resolves to the single-bar overload and hides
			// row 3.
			SetItemInfo(false, 3, String.Empty, String.Empty, -1);

		}
		catch  
		{
			Log("Error while trying to set the window info");
		}
	}

	/// <summary>
	/// Same flow as SetResourceInfo with health and capacity rows only. Capacity comes from the
	/// level table, and rows 2 and 3 are hidden.
	/// </summary>
	private  void SetWareHouseInfo()
	{
		try
		{
			int iMaxLevel	= GameDataReader.GetBuildingMaxLevel(m_eType);

			UnitData? ap_pData = GameDataReader.GetBuildingData(m_eType, iMaxLevel);
			UnitData pMaxData = ap_pData.Value;

			ap_pData = GameDataReader.GetBuildingData(m_eType, m_pBuilding.GetLevel());
			UnitData pCurrentData = ap_pData.Value;

			ap_pData = GameDataReader.GetBuildingData(m_eType, Mathf.Min( iMaxLevel, m_pBuilding.GetLevel() + 1));
			UnitData pNextData = ap_pData.Value;

			if ( m_pBuilding.GetLevel() != iMaxLevel )
			{
				SetUpgradeCost(pNextData);
			}

			float fHealthNorm = m_pBuilding.GetMaxHealth() / pMaxData.GetHealth();
			float fNextHealthNorm = ((pNextData.GetHealth() - m_pBuilding.GetHealth()) / pMaxData.GetHealth());
			SetItemInfo(true, 0, Lokaki.GetText(204),DorvenexUtility.ToHealthFormat(m_pBuilding.GetMaxHealth()), UtilityScript.ThousandFormatFloat(pNextData.GetHealth() - m_pBuilding.GetHealth(), true), fHealthNorm, fNextHealthNorm);

			float fCapacityNorm = ((float)pCurrentData.GetCapacity() / (float)pMaxData.GetCapacity());
			float fNextCapacityNorm = ((float)(pNextData.GetCapacity() - pCurrentData.GetCapacity())/ (float)pMaxData.GetCapacity());
			SetItemInfo(true, 1, Lokaki.GetText(209),UtilityScript.ThousandFormat(pCurrentData.GetCapacity()), UtilityScript.ThousandFormat(pNextData.GetCapacity() - pCurrentData.GetCapacity(), true), fCapacityNorm, fNextCapacityNorm);

			SetItemInfo(false, 2, string.Empty, string.Empty, -1);
			SetItemInfo(false, 3, string.Empty, string.Empty, -1);
		}
		catch  
		{
			Log("Error while trying to set the window info");
		}
	}

    /// <summary>
    /// Moves the unlock panel to the main hall height, fills health, the two resource banks and a
    /// damage row, then starts the unlock list coroutine. Any missing data or a null store building
    /// throws into the catch below.
    /// </summary>
    private void SetHallInfo()
    {
		try
		{
			Vector3 vLocal = m_UnlockInfo.transform.localPosition;
			vLocal.y = BUILD_UNLOCK_HEIGHT;
			m_UnlockInfo.transform.localPosition = vLocal;

			int iMaxLevel = GameDataReader.GetBuildingMaxLevel(m_eType);

			int iLevel = m_pBuilding.GetLevel();
			UnitData pData = GameDataReader.GetBuildingData(m_eType, iMaxLevel).Value;
			UnitData pDataCurrent = GameDataReader.GetBuildingData(m_eType, iLevel).Value;
			UnitData pDataNext = GameDataReader.GetBuildingData(m_eType, Mathf.Min( iMaxLevel, iLevel + 1)).Value;
			
			// The bank rows read live capacities from the first MainHall StoreBuilding, not from
			// m_pBuilding.
			StoreBuilding pBuilding =  BuildingsInfoManager.GetInstance().GetFirstBuilding<StoreBuilding>(BUILDING_TYPE.MainHall);

			if (iLevel != iMaxLevel )
			{
				SetUpgradeCost(pDataNext);
			}

			// Building Health
			float fHealthNorm = m_pBuilding.GetMaxHealth() / pData.GetHealth();
			float fNextHealthNorm = ((pDataNext.GetHealth() - m_pBuilding.GetHealth()) / pData.GetHealth());
			SetItemInfo(true, 0, Lokaki.GetText(204), DorvenexUtility.ToHealthFormat(m_pBuilding.GetMaxHealth()), UtilityScript.ThousandFormatFloat(pDataNext.GetHealth() - m_pBuilding.GetHealth(), true), fHealthNorm, fNextHealthNorm);

			// Bank Thorium
			float fCapacity = pData.GetCapacity();
			float fCapacityThoriumNorm = (pBuilding.GetCapacityThorium() / fCapacity);
			float fNextCapacityThoriumNorm = ((pDataNext.GetCapacity() - pBuilding.GetCapacityNano()) / fCapacity);
			// The text delta is the table difference between next and current capacity.
			SetItemInfo(true, 1, Lokaki.GetText(210).Replace("<ResourceType>", DorvenexUtility.ResourceTypeToString(RESOURCE_TYPE.Thorium)), UtilityScript.ThousandFormat(pBuilding.GetCapacityThorium()), UtilityScript.ThousandFormat(pDataNext.GetCapacity() - pDataCurrent.GetCapacity(), true), fCapacityThoriumNorm, fNextCapacityThoriumNorm);

			// Bank Nano
			float fCapacityNanoNorm = (pBuilding.GetCapacityNano() / fCapacity);
			float fNextCapacityNanoNorm = ((pDataNext.GetCapacity() - pBuilding.GetCapacityNano()) / fCapacity);
			SetItemInfo(true, 2, Lokaki.GetText(210).Replace("<ResourceType>", DorvenexUtility.ResourceTypeToString(RESOURCE_TYPE.Nano)), UtilityScript.ThousandFormat(pBuilding.GetCapacityNano()),  UtilityScript.ThousandFormat(pDataNext.GetCapacity() - pDataCurrent.GetCapacity(), true), fCapacityNanoNorm, fNextCapacityNanoNorm);

			// AntHill
			System.Nullable<UnitData> xAntHill = GameDataReader.GetEnemyData(EnemyType.ENEMY_ANTHILL, iLevel);
			System.Nullable<UnitData> xAntHillNext = GameDataReader.GetEnemyData(EnemyType.ENEMY_ANTHILL, Mathf.Min( iMaxLevel, iLevel + 1));
			System.Nullable<UnitData> xAntHillMax = GameDataReader.GetEnemyData(EnemyType.ENEMY_ANTHILL, iMaxLevel);
			
			float fDamage = 0;
			float fDamageNext = 0;
			float fDamageMax = 0;
			
			if ( xAntHill.HasValue && xAntHillNext.HasValue && xAntHillMax.HasValue )
			{
				fDamage = xAntHill.Value.GetDamagePerSecondInverse();
				fDamageNext = xAntHillNext.Value.GetDamagePerSecondInverse();
				fDamageMax = xAntHillMax.Value.GetDamagePerSecondInverse(); 
			}
			
			// Damage		
			SetItemInfo(true, 3, Lokaki.GetText(213), DorvenexUtility.ToGenericFloatFormat(fDamage), UtilityScript.ThousandFormatFloat(fDamageNext - fDamage, true), fDamage / fDamageMax, (fDamageNext - fDamage) / fDamageMax);

			// Started by name after the rows are filled; the coroutine waits a frame before adding
			// items.
			StartCoroutine("_AddUpgradeUnlockItems");
		}
		catch  
		{
			Log("Error while trying to set the window info");
		}
	}

	/// <summary>
	/// Shows the target label and four rows: health, attack, damage per second and range. Row 2
	/// multiplies attack speed by damage, e.g. 1.0 * 10 now, 1.2 * 12 next and 2 * 20 max give bars
	/// of 0.25 and 0.11.
	/// </summary>
	private void SetTowerInfo()
	{
		try
		{
			int iMaxLevel	= GameDataReader.GetBuildingMaxLevel(m_eType);

			UnitData? xMaxData = GameDataReader.GetBuildingData(m_eType, iMaxLevel);
			UnitData pMaxData = xMaxData.Value;

			UnitData? xCurrentData = GameDataReader.GetBuildingData(m_eType, m_pBuilding.GetLevel());
			UnitData pCurrentData = xCurrentData.Value;

			UnitData? xNextData = GameDataReader.GetBuildingData(m_eType, Mathf.Min( iMaxLevel, m_pBuilding.GetLevel() + 1));
			UnitData pNextData = xNextData.Value;

			if ( m_pBuilding.GetLevel() != iMaxLevel )
			{
				SetUpgradeCost(pNextData);
			}

			m_lblTargetValue.gameObject.SetActive(true);

			float fHealthNorm = m_pBuilding.GetMaxHealth() / pMaxData.GetHealth();
			float fNextHealthNorm = ((pNextData.GetHealth() - m_pBuilding.GetHealth()) / pMaxData.GetHealth());
			SetItemInfo(true, 0, Lokaki.GetText(204),DorvenexUtility.ToHealthFormat(m_pBuilding.GetMaxHealth()), UtilityScript.ThousandFormatFloat(pNextData.GetHealth() - m_pBuilding.GetHealth(), true), fHealthNorm, fNextHealthNorm);

			float fDamageNorm = ((float)m_pBuilding.GetAttackDamage()/ (float)pMaxData.GetAttack());
			float fNextDamageNorm = ((float)(pNextData.GetAttack() - m_pBuilding.GetAttackDamage())/(float)pMaxData.GetAttack());
			SetItemInfo(true, 1, Lokaki.GetText(212), DorvenexUtility.ToGenericFloatFormat(m_pBuilding.GetAttackDamage()), UtilityScript.ThousandFormatFloat(pNextData.GetAttack() - m_pBuilding.GetAttackDamage(), true), fDamageNorm, fNextDamageNorm);

			float fCurrentDps	= m_pBuilding.GetAttackSpeed() * m_pBuilding.GetAttackDamage();
			float fNextDps		= pNextData.GetAttackSpeed() * pNextData.GetAttack();
			float fMaxDps		= pMaxData.GetAttack() * pMaxData.GetAttackSpeed();
			// The text uses the absolute change, so a drop still shows a positive number, while
			// the bar delta keeps its sign.
			SetItemInfo(true, 2, Lokaki.GetText(213), DorvenexUtility.ToGenericFloatFormat(fCurrentDps), UtilityScript.ThousandFormatFloat(Mathf.Abs(fNextDps - fCurrentDps), true), fCurrentDps / fMaxDps, (fNextDps - fCurrentDps) / fMaxDps);

			float fRangeNorm = (pCurrentData.GetRange() / pMaxData.GetRange());
			float fNextRangeNorm = ((pNextData.GetRange() - pCurrentData.GetRange()) / pMaxData.GetRange());
			string sRange;
			string sNextRange;

			// When range changes, the current value and a delta are shown, with "+" added for an
			// increase. When equal, only the current value is formatted, with the second argument
			// set to true.
			if(!Mathf.Approximately(pCurrentData.GetRange(), pNextData.GetRange()))
			{
				sRange = DorvenexUtility.ToRangeFormat(pCurrentData.GetRange(), false);
				sNextRange = DorvenexUtility.ToRangeFormat(pNextData.GetRange() - pCurrentData.GetRange(), true);

				if ( pNextData.GetRange() > pCurrentData.GetRange()) 
					sNextRange = "+" + sNextRange;
			}
			else
			{
				sRange = DorvenexUtility.ToRangeFormat(pCurrentData.GetRange(), true);
				sNextRange = string.Empty;
			}
			
			SetItemInfo(true, 3, Lokaki.GetText(206), sRange, sNextRange, fRangeNorm, fNextRangeNorm);
			m_lblTargetValue.Color = Color.white;
			// The target text comes from the vision type of the max-level data, not the current
			// level.
			m_lblTargetValue.Text = Lokaki.GetText(367).Replace("<Target>", DorvenexUtility.SkillVisionTypeToString(pMaxData.GetVisionTypeEnum()));

		}
		catch (Exception e) 
		{
			Log("Error while trying to set the window info:" + e.StackTrace);
		}
	}

	/// <summary>
	/// Health and capacity rows for the camp; rows 2 and 3 are hidden. The current-level capacity
	/// comes from the table.
	/// </summary>
	private void SetCampInfo()
	{
		try
		{
			int iMaxLevel	= GameDataReader.GetBuildingMaxLevel(m_eType);

			UnitData? xMaxData = GameDataReader.GetBuildingData(m_eType, iMaxLevel);
			UnitData pMaxData = xMaxData.Value;

			UnitData? xCurrentData = GameDataReader.GetBuildingData(m_eType, m_pBuilding.GetLevel());
			UnitData pCurrentData = xCurrentData.Value;

			UnitData? xNextData = GameDataReader.GetBuildingData(m_eType, Mathf.Min( iMaxLevel, m_pBuilding.GetLevel() + 1));
			UnitData pNextData = xNextData.Value;

			if ( m_pBuilding.GetLevel() != iMaxLevel )
			{
				SetUpgradeCost(pNextData);
			}

			float fHealthNorm = m_pBuilding.GetMaxHealth() / pMaxData.GetHealth();
			float fNextHealthNorm = (pNextData.GetHealth() - m_pBuilding.GetHealth()) / pMaxData.GetHealth();
			SetItemInfo(true, 0, Lokaki.GetText(204),DorvenexUtility.ToHealthFormat(m_pBuilding.GetMaxHealth()), UtilityScript.ThousandFormatFloat(pNextData.GetHealth() - m_pBuilding.GetHealth(), true), fHealthNorm, fNextHealthNorm);

			float fCapacityNorm = ((float)pCurrentData.GetCapacity()/(float)pMaxData.GetCapacity());
			float fNextCapacityNorm = ((float)(pNextData.GetCapacity() - pCurrentData.GetCapacity())/(float)pMaxData.GetCapacity());
			SetItemInfo(true, 1, Lokaki.GetText(214), UtilityScript.ThousandFormat(pCurrentData.GetCapacity()), UtilityScript.ThousandFormat(pNextData.GetCapacity() - pCurrentData.GetCapacity(), true), fCapacityNorm, fNextCapacityNorm);

			SetItemInfo(false, 2, string.Empty, string.Empty, -1);
			SetItemInfo(false, 3, string.Empty, string.Empty, -1);
		}
		catch
		{
			Log("Error while trying to set the window info");
		}
	}

    private void SetGeneralInfo()
    {
		// Hides every row past 0. Callers such as SetDefendersInfo re-enable rows afterward
		// through SetItemInfo.
		for (int i = 1; i < m_Items.Length; i++)
		    if ( m_Items[i] != null )
			    m_Items[i].gameObject.SetActive(false);

		try
		{
			int iMaxLevel	= GameDataReader.GetBuildingMaxLevel(m_eType);

			System.Nullable<UnitData> xMaxData = GameDataReader.GetBuildingData(m_eType, iMaxLevel);
			UnitData pMaxData = xMaxData.Value;

			// Only max and next data are read; the current side comes from the live building's
			// health.
			System.Nullable<UnitData> xNextData = GameDataReader.GetBuildingData(m_eType, Mathf.Min( iMaxLevel, m_pBuilding.GetLevel() + 1));
			UnitData pNextData = xNextData.Value;

			if ( m_pBuilding.GetLevel() != iMaxLevel )
			{
				SetUpgradeCost(pNextData);
			}

			float fHealthNorm = m_pBuilding.GetMaxHealth() / pMaxData.GetHealth();
			float fNextHealthNorm = (pNextData.GetHealth() - m_pBuilding.GetHealth()) / pMaxData.GetHealth();
			SetItemInfo(true, 0, Lokaki.GetText(204), DorvenexUtility.ToHealthFormat(m_pBuilding.GetMaxHealth()), UtilityScript.ThousandFormatFloat(pNextData.GetHealth() - m_pBuilding.GetHealth(), true), fHealthNorm, fNextHealthNorm);
		}
		catch
		{
			Log("Error while trying to set the window info");
		}
    }

	/// <summary>
	/// Shows health, then the enemy types that unlock at the next level. GetFactoryUnlockList
	/// returns null when none match, which leaves the unlock panel hidden.
	/// </summary>
	private void SetNanoFactoryInfo()
	{
		for (int i = 1; i < m_Items.Length; i++)
			if ( m_Items[i] != null )
				m_Items[i].gameObject.SetActive(false);

		try
		{
			Vector3 vLocal = m_UnlockInfo.transform.localPosition;
			vLocal.y = UNITS_UNLOCK_HEIGHT;
			m_UnlockInfo.transform.localPosition = vLocal;

			SetGeneralInfo();

			EnemyType[] vUnlock = GetFactoryUnlockList(m_pBuilding.GetLevel() + 1);
			
			if ( vUnlock != null )
			{
				m_UnlockInfo.SetActive(true);
				m_scrollUnlockList.gameObject.SetActive(true);

				BuildUpgradeUnlockItem pItem;

				foreach (EnemyType eType in vUnlock)
				{
					// Each unlock item comes from the pool and is returned in OnSleep; its texture
					// loads from the troop item bundle by the enemy path.
					pItem = m_pUnlockItemPool.Spawn().GetComponent<BuildUpgradeUnlockItem>();
					string sPath = DorvenexUtility.GetEnemyPath(eType);
					Texture2D pTexture = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.TroopItem, sPath);

					pItem.SetSizeScale(1, 1);
					pItem.LoadImage(sPath, pTexture);
					pItem.SetQuantity(0);
					pItem.SetBackGroundVisible(false);
					pItem.SetLabelInfo(DorvenexUtility.EnemyTypeToString(eType));

					m_scrollUnlockList.AddItem(pItem.gameObject);
				}
			}
		}
		catch
		{
			Log("Error while trying to set the window info");
		}
	}

	private void SetResearchInfo()
	{
		// Same as SetGeneralInfo; the extra hide loop repeats the one SetGeneralInfo runs first.
		for (int i = 1; i < m_Items.Length; i++)
			if ( m_Items[i] != null )
				m_Items[i].gameObject.SetActive(false);

		try
		{
			SetGeneralInfo();
		}
		catch
		{
			Log("Error while trying to set the window info");
		}
	}

	private void SetDescriptionInfo(string sInfo)
	{
		if ( m_labelTextInfo != null )
		{
			m_labelTextInfo.Text = sInfo;
		}
	}

	private void SetTitle(string sTitle)
	{
		m_lblPopupTitle.Text = sTitle;
	}

	/// <summary>
	/// With a bonus above 0 the formatted level is paired with the formatted bonus, otherwise it is
	/// shown alone; the result replaces &lt;Value&gt; in text 292. A null label leaves it
	/// untouched.
	/// </summary>
	private void SetLevel(int iLvl, int iBonus)
	{
		if (m_lblLevelValue == null)
			return;

		string sBonus;
		if(iBonus > 0)
		{
			sBonus = DorvenexUtility.ToInfoFormat(DorvenexUtility.ToLevelFormat(iLvl), UtilityScript.ThousandFormat(iBonus, true));
		}
		else
		{
			sBonus = DorvenexUtility.ToInfoFormat(DorvenexUtility.ToLevelFormat(iLvl));

		}
		m_lblLevelValue.Text = Lokaki.GetText(292).Replace("<Value>", sBonus);
	}

	#endregion

	#region Trap

	/// <summary>
	/// Adds a row only for each stat whose max-level value is positive, and idx++ packs them with
	/// no gaps. A trap with no attack but a radius shows radius in row 0. There is no try block, so
	/// missing data throws out to SetInfo.
	/// </summary>
	protected void SetTrapInfo()
	{
        int iMaxLevel = GameDataReader.GetBuildingMaxLevel(m_eType);

		UnitData pMaxData 		= GameDataReader.GetBuildingData(m_eType, iMaxLevel).Value;
		UnitData pCurrentData 	= GameDataReader.GetBuildingData(m_eType, m_pBuilding.GetLevel()).Value;
		UnitData pNextData 		= GameDataReader.GetBuildingData(m_eType, Mathf.Min( iMaxLevel, m_pBuilding.GetLevel() + 1)).Value;

		if ( m_pBuilding.GetLevel() != iMaxLevel )
		{
			SetUpgradeCost(pNextData);
		}

		int idx = 0;

		if ( pMaxData.GetAttack() > 0)
		{
			float fDamageNorm = ((float)pCurrentData.GetAttack()/ (float)pMaxData.GetAttack());
			float fNextDamageNorm = ((float)(pNextData.GetAttack() - pCurrentData.GetAttack()) / (float)pMaxData.GetAttack());
			SetItemInfo(true, idx++, Lokaki.GetText(1709), DorvenexUtility.ToGenericFloatFormat( pCurrentData.GetAttack()), UtilityScript.ThousandFormatFloat(pNextData.GetAttack() - pCurrentData.GetAttack(), true), fDamageNorm, fNextDamageNorm);
		}

		if ( pMaxData.GetRadiusAttack() > 0)
		{
			float fRangeNorm = (pCurrentData.GetRadiusAttack() / pMaxData.GetRadiusAttack());
			float fNextRangeNorm = ((pNextData.GetRadiusAttack() - pCurrentData.GetRadiusAttack()) / pMaxData.GetRadiusAttack());
			
			string sRange;
			string sNextRange;

			if(!Mathf.Approximately(pCurrentData.GetRadiusAttack(), pNextData.GetRadiusAttack()))
			{
				sRange = DorvenexUtility.ToRangeFormat(pCurrentData.GetRadiusAttack(), false);
				sNextRange = DorvenexUtility.ToRangeFormat(pNextData.GetRadiusAttack() - pCurrentData.GetRadiusAttack(), true);

				if ( pNextData.GetRadiusAttack() > pCurrentData.GetRadiusAttack()) 
					sNextRange = "+" + sNextRange;
			}
			else
			{
				sRange = DorvenexUtility.ToRangeFormat(pCurrentData.GetRadiusAttack(), true);
				sNextRange = string.Empty;
			}

			SetItemInfo(true, idx++, Lokaki.GetText(206), sRange, sNextRange, fRangeNorm, fNextRangeNorm);
		}

		// Attack speed is shown as a time: seconds are converted with SecondsToTick, then
		// formatted with ToDateFormat.
		if ( pMaxData.GetAttackSpeed() > 0)
		{
			float fDurationNorm = (float)(pCurrentData.GetAttackSpeed() / pMaxData.GetAttackSpeed());
			float fNextDurationNorm = (float)((pNextData.GetAttackSpeed() - pCurrentData.GetAttackSpeed())/pMaxData.GetAttackSpeed());
			SetItemInfo(true, idx++, Lokaki.GetText(1843), DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(pCurrentData.GetAttackSpeed())), UtilityScript.ThousandFormatFloat(pNextData.GetAttackSpeed() - pCurrentData.GetAttackSpeed(), true), fDurationNorm, fNextDurationNorm);
		}

		// HasArmorPenetration gates two rows: slow and armor penetration time.
		if ( pMaxData.HasArmorPenetration() )
		{
			float fSlowNorm = (pCurrentData.GetSlow() / pMaxData.GetSlow());
			float fNextSlowNorm = (pNextData.GetSlow() - pCurrentData.GetSlow()) / pMaxData.GetSlow();
			// Slow is a fraction shown with the "0%" format, e.g. 0.25 shows "25%"; the delta is
			// multiplied by 100 to match.
			SetItemInfo(true, idx++, Lokaki.GetText(1842), pCurrentData.GetSlow().ToString("0%"), UtilityScript.ThousandFormatFloat((pNextData.GetSlow() - pCurrentData.GetSlow())*100, true), fSlowNorm, fNextSlowNorm);

			
			float fArmorDurationNorm = pCurrentData.GetArmorPenetration() / pMaxData.GetArmorPenetration();
			float fNextArmorDurationNorm = (pNextData.GetArmorPenetration() - pCurrentData.GetArmorPenetration()) / pMaxData.GetArmorPenetration();
			SetItemInfo(true, idx++, Lokaki.GetText(1845), DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(pCurrentData.GetArmorPenetration())), UtilityScript.ThousandFormatFloat(pNextData.GetArmorPenetration() - pCurrentData.GetArmorPenetration(), true), fArmorDurationNorm, fNextArmorDurationNorm);
		}

		if ( pMaxData.GetCapacity() > 0 )
		{
			float fCapacityValue = pCurrentData.GetCapacity();
			float fCapacityNorm = fCapacityValue / pMaxData.GetCapacity();
			float fNextCapacityNorm = (pNextData.GetCapacity() - fCapacityValue)/pMaxData.GetCapacity();
			SetItemInfo(true, idx++, Lokaki.GetText(1844), DorvenexUtility.ToGenericFloatFormat(fCapacityValue), UtilityScript.ThousandFormatFloat(pNextData.GetCapacity() - fCapacityValue, true), fCapacityNorm, fNextCapacityNorm);
		}

		m_lblTargetValue.gameObject.SetActive(true);
		m_lblTargetValue.Color = Color.white;
		// Unlike the tower, the target text here comes from GetLokakiText on the vision type.
		m_lblTargetValue.Text = Lokaki.GetText(367).Replace("<Target>", pMaxData.GetVisionTypeEnum().GetLokakiText());
	}

	#endregion

	#region Model

	/// <summary>
	/// Spawns the model for the next level, or the max level once the building is at or past max.
	/// With a max of 10, level 4 spawns 5 and level 10 spawns 10.
	/// </summary>
	private void InstantiateBuilding()
	{
		if (m_pBuilding != null)
		{
			int iLevel = 0;
			
			if (m_pBuilding.GetLevel() >= GameDataReader.GetBuildingMaxLevel(m_eType))
				iLevel = GameDataReader.GetBuildingMaxLevel(m_eType);
			else
				iLevel = m_pBuilding.GetLevel() + 1;

			BuildingSettings pSettings = new BuildingSettings(m_eType, iLevel);

			// Reactivates the parent that HideModel may have disabled during a previous upgrade.
			ShowModel();

            // The model plays at the live model's time scale, or 1 when the building has none.
            float fScaleSpeed = 1f;
            if (m_pBuilding.GetBuildingModel() != null)
                fScaleSpeed = m_pBuilding.GetBuildingModel().GetTimeScale();

			m_pInstance = BuildingModelFactory.GetInstance().SpawnComplete(pSettings, m_tModelParent, true, fScaleSpeed);
			
			m_tModelParent.transform.localPosition = Vector3.zero;
			m_tModelParent.gameObject.transform.localScale = Vector3.one;

			// Element 0 is read without a length check, so SpawnComplete must return at least one
			// element.
			if(m_pInstance[0] != null )
			{
				m_pInstance[0].transform.localPosition = Vector3.zero;
			}

			for (int i = 0; i < m_pInstance.Length; i++)
			{
				if(m_pInstance[i] != null )
				{
                    // Pieces at x scale 0.05 or less, such as ones pooled at near-zero scale, are
                    // set back to full size.
                    if (m_pInstance[i].transform.localScale.x <= 0.05f)
                        m_pInstance[i].transform.localScale = Vector3.one;
				}
			}

			FS_ShadowSimple shadowSimple = (FS_ShadowSimple)m_tModelParent.GetComponentInChildren<FS_ShadowSimple>();
			if( shadowSimple != null)
				shadowSimple.enabled = false;

			// Scales the parent from zero to one over 0.4 seconds with backOut, then passes the
			// root piece to OnAdd3DModelRoot.
			AnimateScale.Do(m_tModelParent.gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.zero, Vector3.one, (EZAnimation.Interpolator)EZAnimation.backOut, 0.4f, 0);
			OnAdd3DModelRoot(m_pInstance[0].gameObject);
		}
		else
		{
			Log("(InstantiateBuilding)Building not set!");	
		}
	}
	#endregion

	#region Model Bounds
	/// <summary>
	/// Starts with a zero-size box at the object's pivot and grows it over every child Renderer, so
	/// the box always contains the pivot even with no renderers.
	/// </summary>
	private Bounds CalculateBounds(GameObject go)
	{
		Bounds bounds = new Bounds(go.transform.position, Vector3.zero);
		UnityEngine.Object[] renderers = go.GetComponentsInChildren(typeof(Renderer));
		
		foreach (Renderer r in renderers)
		{
			bounds.Encapsulate(r.bounds);
		}
		
		return bounds;
	}
	
    /// <summary>
    /// Editor gizmos: the radius is the bounds diagonal over a divisor; e.g. a diagonal of 5 with
    /// the fixed 2.5 gives a radius of 2.
    /// </summary>
    void OnDrawGizmos()
    {
		if ( m_pBuilding != null )
		{
			var bounds = CalculateBounds(m_pBuilding.gameObject);
			var size = bounds.size;
			var rad = size.magnitude / m_fRadius;
			Gizmos.DrawWireSphere(bounds.center, rad);
		}

		if ( m_TesteObj != null )
		{
			var bounds = CalculateBounds(m_TesteObj);
			var size = bounds.size;
			var rad = size.magnitude / 2.5f;
			Gizmos.DrawWireSphere(bounds.center, rad);
		}
    }

	protected override void Update ()
	{
		base.Update ();
		// Runs every frame so the model viewport follows the frame through layout or resolution
		// changes.
		SetViewPort();
	}

	/// <summary>
	/// Projects the frame renderer's top-left and bottom-right corners to screen space and builds a
	/// top-origin rect. That rect is flipped back to bottom-origin for pixelRect and inset by 2
	/// pixels.
	/// </summary>
	private void SetViewPort()
	{
		if (m_pViewPortCam != null)
		{
			m_pViewPort = new Rect();
			
			var wWidth = Screen.width;
			var wHeight = Screen.height;
			var wScale = wWidth / wHeight;
			
			var wPoint1 = UIManager.instance.rayCamera.WorldToScreenPoint(new Vector3(m_PortFrame.gameObject.GetComponent<Renderer>().bounds.min.x, m_PortFrame.gameObject.GetComponent<Renderer>().bounds.max.y, 0));
			var wPoint2 = UIManager.instance.rayCamera.WorldToScreenPoint(new Vector3(m_PortFrame.gameObject.GetComponent<Renderer>().bounds.max.x, m_PortFrame.gameObject.GetComponent<Renderer>().bounds.min.y, 0));
			// Worked case, height 768, corners (100,600) and (400,300): x 100, y 168, width 297,
			// height 300.
			var wRect = new Rect(wPoint1.x, Screen.height - wPoint1.y, wPoint2.x - wPoint1.x - 3, wPoint1.y - wPoint2.y);
			
			// Continuing the case with rate 1: x 102, y 768 - 300 - 168 + 2 = 302, width 295,
			// height 298.
			m_pViewPort.x = wRect.x * m_fRate + 2 ;
			m_pViewPort.y = wHeight - wRect.height - wRect.y + 2;
			m_pViewPort.width = wRect.width - 2;
			m_pViewPort.height = wRect.height - 2;
			
			m_pViewPortCam.pixelRect = m_pViewPort;
		}

	}
	#endregion

	#region Buttons Callbacks

	private void OnClickUpgrade(ref POINTER_INFO ptr)
	{
		// Only press events start the upgrade; other pointer events are ignored.
		if ( ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			OnClickUpgrade();
		}
	}

	/// <summary>
	/// Two phases: while open, it plays the narration, sets the flag and closes. After OnSleep
	/// schedules it again, it hides the model and asks TryUpgradeBuildings to upgrade the whole
	/// selection, passing itself as the callback.
	/// </summary>
	protected void OnClickUpgrade()
	{
		if (IsOpen())
		{
			VelsaniaAudioList.GetInstance().Play("Narrator_Upgrade_Requested");
			m_bClickedUpgrade = true;
			Close();
		}
		else
		{
			HideModel();

			bool success = DorvenexUtility.TryUpgradeBuildings(m_vBuilding, OnClickUpgrade);

			// A successful request disables the button, so a repeat press does nothing.
			if ( success &&  m_btnUpgrade != null )
			{
                m_btnUpgrade.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			}
		}
	}

	/// <summary>
	/// Collects the enemy types whose level-0 data has a required research level equal to iLevel.
	/// It returns null instead of an empty array when none match, and callers test for null.
	/// </summary>
	protected EnemyType[] GetFactoryUnlockList(int iLevel)
	{
		EnemyType[] vTypes = DorvenexUtility.GetEnemyTypesList();
		List<EnemyType> vReturn = new List<EnemyType>(vTypes.Length);

		for (int i = 0; i < vTypes.Length; i++)
		{
			System.Nullable<UnitData> xData = GameDataReader.GetEnemyData(vTypes[i], 0);

			if (xData.HasValue)
			{
				if (xData.Value.GetRequiredResearchLevel() == iLevel)
				{
					vReturn.Add(vTypes[i]);
				}
			}
		}

		if (vReturn.Count > 0)
		{
			return vReturn.ToArray();
		}

		return null;
	}

    /// <summary>
    /// Same filter over the defender type list, but it returns an empty array when none match, so
    /// the caller checks both null and length.
    /// </summary>
    protected EnemyType[] GetDefendersUnlockList(int iLevel)
    {
        EnemyType[] vTypes = DorvenexUtility.GetDefensorTypesList();
        List<EnemyType>  vReturn = new List<EnemyType>(vTypes.Length);

        for (int i = 0; i < vTypes.Length; i++)
        {
            System.Nullable<UnitData> xData = GameDataReader.GetEnemyData(vTypes[i], 0);
            
            if (xData.HasValue)
            {
                if (xData.Value.GetRequiredResearchLevel() == iLevel)
                {
                    vReturn.Add( vTypes[i] );
                }
            }
        }
        
        return vReturn.ToArray();
    }

	protected void SetUpgradeCost(UnitData pData)
	{
		int iThorium;
		RESOURCE_TYPE eResType;
		// Price and resource type are both read from the level data and passed to the icon and
		// label layout below.
		DorvenexUtility.GetDataPrice(out iThorium, out eResType, pData);

		SetUpgradeCost(iThorium, eResType);
	}

	private void SetUpgradeCost(int iValue, RESOURCE_TYPE eType = RESOURCE_TYPE.Thorium)
	{
		UISimpleSprite pTargetIcon = null;

		// Thorium shows the Thorium icon; any other type shows the oil icon.
		if (eType == RESOURCE_TYPE.Thorium)
		{
			if ( m_spriteOilIcon != null )
				m_spriteOilIcon.gameObject.SetActive(false);

			if ( m_spriteThoriumIcon != null )
				m_spriteThoriumIcon.gameObject.SetActive(true);
			
			pTargetIcon = m_spriteThoriumIcon;

		}
		else
		{
			if ( m_spriteOilIcon != null )
				m_spriteOilIcon.gameObject.SetActive(true);

			if ( m_spriteThoriumIcon != null )
				m_spriteThoriumIcon.gameObject.SetActive(false);
			
			pTargetIcon = m_spriteOilIcon;
		}

		if ( m_lblUpgradeValue != null )
		{
			m_lblUpgradeValue.gameObject.SetActive(true);
			m_lblUpgradeValue.Text = UtilityScript.ThousandFormat(iValue);
			// The label resets to the origin before layout, so repeated calls do not add up
			// offsets.
			m_lblUpgradeValue.transform.localPosition = new Vector3(0, 0, -5);
		}

		if ( pTargetIcon != null )
		{
			// The icon sits left of the label, then both shift right by half an icon, which
			// centers the pair. With a label 60 wide and an icon 20 wide, the icon goes from -40
			// to -30 and the label to 10, spanning -40..40.
			pTargetIcon.transform.localPosition = new Vector3(m_lblUpgradeValue.transform.localPosition.x - m_lblUpgradeValue.TotalWidth * 0.5f - pTargetIcon.width * 0.5f, 
			                                                      m_lblUpgradeValue.transform.localPosition.y,
			                                                      m_lblUpgradeValue.transform.localPosition.z);
			
			m_lblUpgradeValue.transform.localPosition += new Vector3(pTargetIcon.width * 0.5f, 0, 0);
			pTargetIcon.transform.localPosition += new Vector3(pTargetIcon.width * 0.5f, 0, 0);
		}

		m_eCostType = eType;
		m_iUpgradeCost = iValue;
	}

	/// <summary>
	/// Shows health, then the heroes the player's hero data unlocks at the next level. The stored y
	/// position is applied only when that list is non-null, and a null list leaves the unlock panel
	/// hidden.
	/// </summary>
	private void SetHeroesHallInfo()
	{
		Vector3 vLocal = m_UnlockInfo.transform.localPosition;
		vLocal.y = UNITS_UNLOCK_HEIGHT;

        SetGeneralInfo();
        HeroType[] eHeroes = null;

        if (Player.GetInstance().GetHeroData() != null )
            eHeroes = Player.GetInstance().GetHeroData().GetUnlockedHero(m_pBuilding.GetLevel() + 1);

		if (eHeroes != null)
		{
			m_UnlockInfo.transform.localPosition = vLocal;
			m_UnlockInfo.SetActive(true);
			m_scrollUnlockList.gameObject.SetActive(true);

			for (int i = 0; i < eHeroes.Length; i++)
			{
				BuildUpgradeUnlockItem pItem = m_pUnlockItemPool.Spawn().GetComponent<BuildUpgradeUnlockItem>();
				Texture2D pTexture = DorvenexUtility.GetTextureForHeroPortrait(eHeroes[i]);

				pItem.SetSizeScale(1.25f, 1f);
                pItem.SetImageTex(pTexture);
				pItem.SetQuantity(-1);
				pItem.SetLabelInfo(DorvenexUtility.HeroTypeToString(eHeroes[i]));
				m_scrollUnlockList.AddItem(pItem);
			}
		}
	}

    private void CheckMayUpgrade()
    {
        bool bHasLevel = HasEnoughLevelToUpgrade();

        if (bHasLevel)
        {
            SetUpgradeButtonEnabled(false);
            m_lblUpgradeValue.SetColor(Defs.GUI_LIGHT_RED_COLOR);
        }
        else
        {
            SetUpgradeButtonEnabled(true);
            m_lblUpgradeValue.SetColor(Color.white);
        }
        if (bHasLevel)
        {
            int iLevel = m_pBuilding.m_pBuildingSettings.GetRequiredMainHallLevel();
            GlobalTextInfo.GetInstance().AddText(Lokaki.GetText(40).Replace("<BuildingName>", DorvenexUtility.BuildingTypeToString(BUILDING_TYPE.MainHall)).Replace("<Level>", DorvenexUtility.ToLevelFormat(iLevel)));
        }
    }

    /// <summary>
    /// Compares the player's maximum storage, not the current amount, with the cost; e.g. cost 5000
    /// with a max of 4000 fails. An unknown type logs an error and keeps 0, so only a cost of 0
    /// passes.
    /// </summary>
    private bool HasEnoughStorageToUpgrade()
    {
        int iMaximumStorage = 0;

        if (m_eCostType == RESOURCE_TYPE.Thorium)
        {
            iMaximumStorage = Player.GetInstance().GetData().GetMaximumThorium();
        }
        else if( m_eCostType == RESOURCE_TYPE.Nano )
        {
            iMaximumStorage = Player.GetInstance().GetData().GetMaximumNano();
        }
        else
        {
            Debug.LogError("[BuildUpgrade] Invalid Resource Type!");
        }

        if (iMaximumStorage >= m_iUpgradeCost)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Passes when the current main hall level is at least the level the building's settings
    /// require; equal levels pass.
    /// </summary>
    private bool HasEnoughLevelToUpgrade()
    {
        int iRequiredAntHillLevel = m_pBuilding.m_pBuildingSettings.GetRequiredMainHallLevel();

        int iCurrentAntHillLevel = BuildingsInfoManager.GetInstance().GetMainHallLevel(false);
        if (iRequiredAntHillLevel > iCurrentAntHillLevel)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Both checks pass: white text, button enabled and text 11. Otherwise red and disabled, and a
    /// storage shortfall takes precedence over the level message.
    /// </summary>
    private void checkCanUpgrade()
    {
        if (HasEnoughStorageToUpgrade() && HasEnoughLevelToUpgrade())
        {
            m_lblUpgrade.color = Color.white;
            SetUpgradeButtonEnabled(true);
            m_lblUpgradeValue.SetColor(Color.white);
            m_lblUpgrade.Text = Lokaki.GetText(11);
        }
        else
        {
            m_lblUpgrade.color = Defs.GUI_LIGHT_RED_COLOR;
            SetUpgradeButtonEnabled(false);
            m_lblUpgradeValue.SetColorRGB(Defs.GUI_LIGHT_RED_COLOR);

            if (!HasEnoughStorageToUpgrade())
            {
                m_lblUpgrade.Text = Lokaki.GetText(374).Replace("<Resource>", DorvenexUtility.ResourceTypeToString(m_eCostType)).Replace("<Amount>", UtilityScript.ThousandFormat(m_iUpgradeCost));
            }
            else
            {
                // The level message reads the next level's required level from the table; with no
                // data, it falls back to a plain text naming the level.
                System.Nullable<UnitData> xBuildData = GameDataReader.GetBuildingData(m_pBuilding.GetBuildingType(), m_pBuilding.GetLevel() + 1);

                if (xBuildData.HasValue)
                    m_lblUpgrade.Text = Lokaki.GetText(40).Replace("<BuildingName>", DorvenexUtility.BuildingTypeToString(BUILDING_TYPE.MainHall)).Replace("<Level>", DorvenexUtility.ToLevelFormat(xBuildData.Value.GetRequiredAnthillLevel()));
                else
                    m_lblUpgrade.Text = "Couldn't Load XML for level " + (m_pBuilding.GetLevel() + 1);
            }
        }
    }

    protected void ShowModel()
    {
        m_tModelParent.gameObject.SetActive(true);
    }

    protected void HideModel()
    {
        // Unity's bool operator on the Transform skips the call once the parent is destroyed or
        // was never made.
        if (m_tModelParent)
        {
            EZAnimator.instance.Stop(m_tModelParent.gameObject);
            m_tModelParent.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Reads the building limit difference for the current level, waits a frame, shows the panel,
	/// waits again, then adds one pooled item per entry. Each item gets the key's image and the
	/// value as its quantity. A null dictionary or list adds nothing.
	/// </summary>
	IEnumerator _AddUpgradeUnlockItems()
	{  
		Dictionary<BUILDING_TYPE, int> pUnlockDict = DorvenexUtility.GetAntHillUnlockList( m_pBuilding.GetLevel() );
		Dictionary<BUILDING_TYPE, int> pLimitDict = GameDataReader.GetBuildingLimitDifference( m_pBuilding.GetLevel() );

		yield return null;

		if (pLimitDict != null && m_scrollUnlockList != null )
		{
			m_UnlockInfo.SetActive(true);
			m_scrollUnlockList.gameObject.SetActive(true);

			yield return null;

			foreach (KeyValuePair<BUILDING_TYPE, int> kvp in pLimitDict)
			{
				BuildUpgradeUnlockItem pItem = m_pUnlockItemPool.Spawn(Vector3.zero).GetComponent<BuildUpgradeUnlockItem>();
				pItem.SetSizeScale(1, 1.25f);
				pItem.LoadImage(IMAGES_PATH + kvp.Key.ToString());
				pItem.SetQuantity(kvp.Value);
				pItem.SetBackGroundVisible(true);
				pItem.SetLabelInfo(string.Empty);
				
				m_scrollUnlockList.AddItem(pItem.gameObject);
			}

			// Refreshes the list camera once all items are added.
			m_scrollUnlockList.UpdateCamera();
		}
	}

	/// <summary>
	/// SetGeneralInfo sets health in row 0 and the cost, then rows 1 and 2 are filled from chain
	/// hit and production. Row 2 is drawn with the same bar fractions as row 1.
	/// </summary>
	private void SetDefendersInfo()
	{
        SetGeneralInfo();
		try
		{
			int iMaxLevel	= GameDataReader.GetBuildingMaxLevel(m_eType);

			UnitData pMaxData = GameDataReader.GetBuildingData(m_eType, iMaxLevel).Value;
			UnitData pCurrentData = GameDataReader.GetBuildingData(m_eType, m_pBuilding.GetLevel()).Value;
			UnitData pNextData = GameDataReader.GetBuildingData(m_eType, Mathf.Min( iMaxLevel, m_pBuilding.GetLevel() + 1)).Value;

			float fDeffensesAvailableNorm = ((float)pCurrentData.GetChainHit() / (float)pMaxData.GetChainHit());
			float fNextDeffensesAvailableNorm = ((float)(pNextData.GetChainHit() - pCurrentData.GetChainHit()) / (float)pMaxData.GetChainHit());
			SetItemInfo(true, 1, Lokaki.GetText(1213), UtilityScript.ThousandFormat(pCurrentData.GetChainHit()), UtilityScript.ThousandFormat(pNextData.GetChainHit() - pCurrentData.GetChainHit(), true), fDeffensesAvailableNorm, fNextDeffensesAvailableNorm);

			SetItemInfo(true, 2, Lokaki.GetText(1214).Replace("<Value>", string.Empty), UtilityScript.ThousandFormat(pCurrentData.GetProduction()), UtilityScript.ThousandFormat(pNextData.GetProduction() - pCurrentData.GetProduction(), true), fDeffensesAvailableNorm, fNextDeffensesAvailableNorm);

			SetItemInfo(false, 3, string.Empty, string.Empty, -1);

			EnemyType[] eNextLevelUnlockList = GetDefendersUnlockList(m_pBuilding.GetLevel() + 1);

			if (eNextLevelUnlockList != null && eNextLevelUnlockList.Length > 0)
			{
				m_UnlockInfo.SetActive(true);
				m_scrollUnlockList.gameObject.SetActive(true);

				foreach (EnemyType eType in eNextLevelUnlockList)
				{
					BuildUpgradeUnlockItem pItem = m_pUnlockItemPool.Spawn().GetComponent<BuildUpgradeUnlockItem>();
					string sPath = DorvenexUtility.GetEnemyPath(eType);
					Texture2D pTexture = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.TroopItem, sPath);

					pItem.SetSizeScale(1, 1);
					pItem.LoadImage(sPath, pTexture);
					pItem.SetQuantity(0);
					pItem.SetBackGroundVisible(false);
					pItem.SetLabelInfo(DorvenexUtility.EnemyTypeToString(eType));

					m_scrollUnlockList.AddItem(pItem.gameObject);
				}
			}

			// The panel is moved to the defender height whether or not any unlocks were added.
			Vector3 vLocal = m_UnlockInfo.transform.localPosition;
			vLocal.y = DEFENDER_UNLOCK_HEIGHT;

			m_UnlockInfo.transform.localPosition = vLocal;
		}
		catch
		{
			Log("Error while trying to set the window info");
		}
	}

	void OnTabPress(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT )
		{
			// Start stores each tab's index in Data; anything else plays the negative click and
			// changes nothing.
			if ( ptr.targetObj.Data is int )
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
                SetCurrentTab((int)ptr.targetObj.Data);
			}
			else
			{
				VelsaniaAudioList.GetInstance().Play("Click_Negative");
			}
		}
	}
	
	/// <summary>
	/// Marks every tab state 1 with white text, then the chosen tab state 0 in yellow. Tab 0 shows
	/// the minion and any other index shows the boss. There is no try block, so missing data
	/// throws.
	/// </summary>
	void SetCurrentTab(int iTabIndex)
	{
		for (int i = 0; i < m_Tabs.Length; i++)
		{
			m_Tabs[i].SetState(1);
			
			SpriteText pText = m_Tabs[i].GetComponentInChildren<SpriteText>();
			
			if ( pText != null )
			{
				pText.Color = Color.white;
			}
		}
		
		m_Tabs[iTabIndex].SetState(0);
		
		SpriteText pCurrentText = m_Tabs[iTabIndex].GetComponentInChildren<SpriteText>();
		
		pCurrentText.Color = Defs.GUI_LIGHT_YELLOW_COLOR;

        float fAttackNorm = 0f;
        float fNextAttackNorm = 0f;
        float fNextHealthNorm = 0f;
        float fHealthNorm = 0f;
        float fSpeedNorm = 0f;
        float fNextSpeedNorm = 0f;

		EnemyType eEnemyType;

		if ( iTabIndex == 0)
		{
			eEnemyType = EnemyType.ENEMY_DEFENDER_MINION;
		}
		else
		{
			eEnemyType = EnemyType.ENEMY_DEFENDER_BOSS;
		}

		// Data is keyed by the building's level and level + 1, so the defender stats follow the
		// building.
		int iMaxLevel			= GameDataReader.GetEnemyMaxLevel(eEnemyType);
		UnitData? xCurrent		= GameDataReader.GetEnemyData(eEnemyType, m_pBuilding.GetLevel());
		UnitData? xNext			= GameDataReader.GetEnemyData(eEnemyType, m_pBuilding.GetLevel() + 1);
		UnitData? xMax			= GameDataReader.GetEnemyData(eEnemyType, iMaxLevel);
		// A max value of 0 is replaced by -1, which avoids dividing by zero but gives a negative
		// ratio. These hold the attack, health and speed ratios, then the next-level deltas of
		// each.
		fAttackNorm 	= (xCurrent.Value.GetAttack()/ ((xMax.Value.GetAttack() == 0) ?-1:xMax.Value.GetAttack()));
		fHealthNorm 	= (xCurrent.Value.GetHealth() / ((xMax.Value.GetHealth() == 0) ?-1:xMax.Value.GetHealth()));
		fSpeedNorm	 	= (xCurrent.Value.GetSpeed() / ((xMax.Value.GetSpeed() == 0) ?-1:xMax.Value.GetSpeed()));
		fNextAttackNorm 		= (xNext.Value.GetAttack()/((xMax.Value.GetAttack() == 0) ?-1:xMax.Value.GetAttack()) - fAttackNorm);
		fNextHealthNorm 			= (xNext.Value.GetHealth() /((xMax.Value.GetHealth() == 0 )?-1:xMax.Value.GetHealth()) - fHealthNorm);
        fNextSpeedNorm 		= (xNext.Value.GetRange() /((xMax.Value.GetSpeed() == 0) ? -1:xMax.Value.GetSpeed()) - fSpeedNorm);

		// Rows 1-3 show health, attack and speed. With attack 10 now, 12 next and 40 max, the bars
		// are 0.25 and 0.3 - 0.25 = 0.05.
		SetItemInfo(true, 1, Lokaki.GetText(215), DorvenexUtility.ToHealthFormat(xCurrent.Value.GetHealth()), UtilityScript.ThousandFormatFloat((xNext.Value.GetHealth() - xCurrent.Value.GetHealth()), true), fHealthNorm, fNextHealthNorm);
		SetItemInfo(true, 2, Lokaki.GetText(216), DorvenexUtility.ToGenericFloatFormat(xCurrent.Value.GetAttack()), UtilityScript.ThousandFormatFloat(xNext.Value.GetAttack() - xCurrent.Value.GetAttack(), true), fAttackNorm, fNextAttackNorm);
		SetItemInfo(true, 3, Lokaki.GetText(217), DorvenexUtility.ToGenericFloatFormat(xCurrent.Value.GetSpeed()), UtilityScript.ThousandFormatFloat(xNext.Value.GetSpeed() - xCurrent.Value.GetSpeed(), true), fSpeedNorm, fNextSpeedNorm);

	}

	/// <summary>
	/// Single-value row: sets visibility, the value and label texts, and one progress value,
	/// animated by default.
	/// </summary>
	private void SetItemInfo(bool bActive,  int iIndex, string sLabel = "", string sValue = "", float fValue = -1, bool bProgressVisible = true, bool bAnimate = true)
	{
		if (m_Items[iIndex] != null )
		{
			m_Items[iIndex].gameObject.SetActive(bActive);
			m_Items[iIndex].SetLabelValue(sValue);
			m_Items[iIndex].SetLabelInfo(sLabel);
			m_Items[iIndex].SetProgressBarValue(fValue, bAnimate);
		}
	}

	/// <summary>
	/// Value plus bonus row: ToInfoFormat joins the value and bonus texts, and the bar gets both
	/// the current and next-level fractions.
	/// </summary>
	private void SetItemInfo(bool bActive, int iIndex, string sLabel, string sValue = "", string sBonusLabel = "", float fValue = -1, float fBonusValue = -1, bool bProgressVisible = true, bool bAnimate = true)
	{
		if (m_Items[iIndex] != null )
		{
			m_Items[iIndex].gameObject.SetActive(bActive);
			m_Items[iIndex].SetLabelValue(DorvenexUtility.ToInfoFormat(sValue, sBonusLabel));
			m_Items[iIndex].SetLabelInfo(sLabel);
			m_Items[iIndex].SetProgressBarValue(fValue, fBonusValue );
		}
	}

	protected void SetUpgradeButtonEnabled(bool bEnabled)
	{
        if (m_btnUpgrade != null)
        {
            // Input state and button color are changed together so a disabled button also looks
            // disabled.
            m_btnUpgrade.SetControlEnabled(bEnabled);
            DorvenexUtility.SetButtonColor(m_btnUpgrade, bEnabled);
        }
	}

    /// <summary>
    /// Shows the VIP reduction marker only when the build time reduction is above 0.001, with the
    /// rank's texture as its icon, or hides the icon when there is no texture. The build time
    /// container is then repositioned.
    /// </summary>
    protected void UpdateVipSprite()
    {
        bool bRetVal = false;
        if (Player.GetInstance().GetData() != null)
        {
            VipData pVipData = Player.GetInstance().GetData().GetVipData();
            if (pVipData != null && pVipData.GetBuildTimeReduction() > 0.001f)
            {
                bRetVal = true;
                if (m_spriteVipIcon != null)
                {
                    Texture2D t2dVip = null;
                    t2dVip = DorvenexUtility.GetVipTexture(pVipData.GetRank());
                    if (t2dVip != null)
                    {
                        m_spriteVipIcon.gameObject.SetActive(true);
                        m_spriteVipIcon.SetTexture(t2dVip);
                    }
                    else
                    {
                        m_spriteVipIcon.gameObject.SetActive(false);
                    }
                }
            }
        }

        if (m_pVipRedution != null)
            m_pVipRedution.SetActive(bRetVal);


        if (m_pContainerBuildTime != null)
            m_pContainerBuildTime.UpdatePosition();
    }
	#endregion

    public UIButton GetBtnUpgrade()
    {
        return m_btnUpgrade;
    }

    /// <summary>
    /// The body is empty, so every Log call here, including those in the catch blocks, has no
    /// effect.
    /// </summary>
    private void Log(string msg)
    {
    }
}
