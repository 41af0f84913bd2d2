/*
 * Manages a hero building across game modes. In management and visiting it shows the owner's
 * heroes by the building, in fights it can spawn one defender hero, and it keeps two pooled notify
 * icons: one for unspent skill points and one for tired heroes. Initialize works out from the mode
 * whether a defender may spawn and builds its pool. It then either schedules a spawn check every
 * second in fights, starts the timer that drives the tired icon in management, or waits for the
 * replay start event. SetSpawnedHero is the one place that decides which heroes are on screen. The
 * skill-point icon takes priority: the tired icon stays hidden while it exists.
 */
using System.Collections.Generic;
using UnityEngine;


public class HeroesHall : BaseBuilding
{
	/// <summary>
	/// The one hero standing in front of the building when the model has no hero positions; the
	/// multi-hero branch only despawns and clears it.
	/// </summary>
	protected HeroManagement	m_pCurrentHero;
	/// <summary>
	/// One slot per entry of DorvenexUtility.GameHeroesList(), in the same order; a slot holds a
	/// hero only while the hero data has info for that type.
	/// </summary>
	protected HeroManagement[]	m_vAllHero;
	/// <summary>
	/// Last type given to SetSpawnedHero; in the single-hero branch a repeated type only refreshes
	/// the skin.
	/// </summary>
	protected HeroType	m_eCurrentHero;
	private BuildNotifyIcon		m_pNotification;
	private BuildNotifyIcon		m_pNotificationTiredHero;
	/// <summary>
	/// Created only in management mode, so Update refreshes the tired icon in no other mode.
	/// </summary>
	protected VelsaniaTimingChecker	m_pUpdateTiredHero;

	/// <summary>
	/// Records the defender spawned in battle with its level, a count of 1 and its skin; exposed by
	/// GetSpawnedArmyData.
	/// </summary>
	private readonly ArmyData	m_pArmyDataUsed	= new ArmyData();
	private BaseEnemy			m_HeroDefender;
	private bool				m_bShouldSpawnHeroDef;
	/// <summary>
	/// Defender spawns left. It starts at 1 and is decremented on each spawn, so ScheduledSpawnHero
	/// spawns at most once per instance.
	/// </summary>
	private int					m_iHeroDefenderLife = 1;
	/// <summary>
	/// Set by the overload of SpawnDefenderHero that takes data, when its spawn succeeds.
	/// </summary>
	private BaseHero			m_pSpawnedDefensorHero = null;
	/// <summary>
	/// Makes CreateHeroesPool run its body only once per instance.
	/// </summary>
	protected bool				m_bCreatedPools;


	public override void Start () {
		base.Start ();
		Initialize();
	}

	protected override void Update() {
		base.Update ();
		
		if (m_pNotification != null)
		{
			// The skill-point icon is returned to its pool while the building is not READY, for
			// example during construction.
			if (m_eBuildingState != BuildingState.READY)
				SetNotificationVisible(false);
		}
		
		// MayEndFrame on the management-mode checker gates how often the tired-icon check runs.
		if (m_pUpdateTiredHero != null && m_pUpdateTiredHero.MayEndFrame())
			UpdateShowTiredIcon();
	}

	public override void Initialize() {
		base.Initialize ();
		// A defender needs the game-data flag and a mode that is neither tutorial nor single
		// player. IsTestDefender can force it on, and when forced the pool is not created here.
		bool bHeroDefenderForced = false;
		if (GameDataReader.IsHeroDefenderEnabled()) {
			
			// On single player or tutorial, no hero defender.
			m_bShouldSpawnHeroDef = !GameModeChanger.IsTutorial() &&
				!GameModeChanger.IsSinglePlayer();
			
			// Just in case.
			if (IsTestDefender())
			{
				bHeroDefenderForced = true;
				m_bShouldSpawnHeroDef = true;
			}
		}
		
		// Create Hero pool if hero defender is not forced.
		if (!bHeroDefenderForced)
			CreateHeroesPool();
		
		// The check runs after one second and then every second; ScheduledSpawnHero returns early
		// until a spawn is due.
		if (GameModeChanger.IsFighting ())
			InvokeRepeating ("ScheduledSpawnHero", 1.0f, 1.0f);
		
		if (GameModeChanger.IsManaging())
		{
			m_pUpdateTiredHero = new VelsaniaTimingChecker(10);
			m_pUpdateTiredHero.SetDelayRate(1f);
		}
		else if (GameModeChanger.IsReplay())
		{
			// In replays the tired icon is decided once, when the replay starts, from the recorded
			// actions.
			RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnReplayStarted, OnReplayStarted);
		}
	}

	/// <summary>
	/// Spawns a defender once the battle has started and no defender is tracked, then spends one
	/// life. Example: life 1 leads to a spawn and then 0, so later polls fail the outer test.
	/// During replay playback the life is spent but no hero is spawned here.
	/// </summary>
	protected void ScheduledSpawnHero() {

		if (!m_bShouldSpawnHeroDef)
			return;

		bool bShouldSpawnOnNextFrame = false;
		if ((m_iHeroDefenderLife > 0)  && (m_HeroDefender == null) && GameModeChanger.IsFighting() && BattleInspector.GetInstance().IsBattleStarted())
		{
			if (m_iHeroDefenderLife == 0)
			{
				CancelInvoke("ScheduledSpawnHero");
				m_bShouldSpawnHeroDef = false;
				bShouldSpawnOnNextFrame = false;
			}
			else
			{
				bShouldSpawnOnNextFrame = true;
			}
		}
		if (bShouldSpawnOnNextFrame)
		{
			if (!ReplaySystem.Instance.IsPlaying)
				SpawnDefenderHero ();
			m_iHeroDefenderLife--;
		}
	}

	protected override void OnCompleteUpgrade()
	{
		base.OnCompleteUpgrade();
		// Only management mode shows the icon after an upgrade; reaching level 1 may also start
		// the hero defender tutorial.
		if (GameModeChanger.IsManaging())
		{
			// should show the notification if user has point to use.
			if (m_pNotification == null)
			{
				SetNotificationVisible(true);	
			}
			
			// Show tutorial
			if(GetLevel() == 1 && TutorialMisc.MayShowTutorial(TUTORIAL_TYPE.HeroDefender))
				TutorialMisc.GetInstance().StartTutorial(TUTORIAL_TYPE.HeroDefender);
		}
	}
	
	public override void LoadAttributes(UnitData pData)
	{
		// CheckHeroes runs after the base load so missing hero entries are created for the loaded
		// level.
		base.LoadAttributes(pData);

		// Check Heroes
		CheckHeroes();
	}

	protected override void OnCompleteBuilding() {
		base.OnCompleteBuilding ();
		
		// A finished building places the owner's current hero and then re-evaluates the
		// skill-point icon.
		HeroType eHero = SceneBuildingInfo.GetOwnerPlayer().GetCurrentHeroType ();
		SetSpawnedHero (eHero);
		
		CheckIfPlayerHasPoints();
	}

	public override void OnTasksLoaded ()
	{
		base.OnTasksLoaded ();
		CheckHeroes();
	}

	public override void StartUpgrade(bool bIsFirstLevel, int? iReplaceDuration)
	{
		base.StartUpgrade(bIsFirstLevel, iReplaceDuration);

		// To hide the notification.
		SetNotificationVisible(false);
	}

	protected override void SetBuildingModel (BuildingModel pModel)
	{
		base.SetBuildingModel (pModel);
		
		// also if it is under construction, don't show any units. simplifies the visitors.
		if ((GameModeChanger.IsManaging () || GameModeChanger.IsVisiting())) {
			
			HeroType eHero = SceneBuildingInfo.GetOwnerPlayer().GetCurrentHeroType ();
			if (m_eBuildingState == BuildingState.READY)
				SetSpawnedHero (eHero);
		}
	}
	
	/// <summary>
	/// Management mode only: the hero data fills missing entries for this building level, and the
	/// icon is refreshed when the building is ready and not upgrading.
	/// </summary>
	protected void CheckHeroes ()
	{
		// Check if heroes that the player don't own actually have info.
		if (GameModeChanger.IsManaging())
		{
			HeroData pHeroData = Player.GetInstance().GetHeroData ();
			if (pHeroData != null)
			{
				// Will create missing info.
				pHeroData.CheckMissingHeroes (GetLevel());
				
				if (m_eBuildingState == BuildingState.READY && !IsUpgrading())
					CheckIfPlayerHasPoints();
			}
		}
	}
	
	/// <summary>
	/// Only a fight with a defender enabled builds a pool, using arguments 1 and 2, for the
	/// defender's type. In other modes the flag is still set, so later calls return at once.
	/// </summary>
	private void CreateHeroesPool ()
	{
		if (m_bCreatedPools)
			return;

		m_bCreatedPools = true;

		// dont need to create a pool for all units. only for the current hero. others are instantiated normally.
		if (GameModeChanger.IsFighting ()) {
			// on fight, we have the hero def, with only 1 hero per time. So, we can create a pool for the defender
			// Create (optional) hero pool
			if (!m_bShouldSpawnHeroDef)
				return;

			HeroInfo pInfo = GetDefenderHeroInfo ();
			if (pInfo != null) 
				UnitsFactory.CreateHeroPool (1, 2, pInfo.GetHeroType ());
		}
		
	}
	
	/// <summary>
	/// Returns the info of the owner's chosen defender type, or null when the hero data reports no
	/// available hero.
	/// </summary>
	protected HeroInfo GetDefenderHeroInfo()
	{
		HeroInfo pInfo = null;
		HeroData pData = SceneBuildingInfo.GetHeroData();
		
		if (pData.HasAvailableHero())
		{
			// Pick the defender hero
			HeroType eHeroType = SceneBuildingInfo.GetOwnerPlayer().GetHeroDefenderType();
			pInfo = pData.GetAvailableHeroInfo(eHeroType);
		}
		else
		{
			pInfo = null;
		}
		
		return pInfo;
	}
	
	/// <summary>
	/// Refreshes the single current hero if one exists; otherwise it refreshes every spawned hero
	/// in m_vAllHero.
	/// </summary>
	public void UpdateHero ()
	{
		if (m_pCurrentHero != null)
			m_pCurrentHero.UpdateSkin ();
		else if (m_vAllHero != null) {
			for (int i=0; i<m_vAllHero.Length; i++)
				if (m_vAllHero[i] != null)
					m_vAllHero[i].UpdateSkin ();
		}
	}
	
	/// <summary>
	/// Example with positions and three game heroes, where the data has info for the first two and
	/// eType is the second: slots 0 and 1 hold heroes, spawning empty ones; slot 2 is despawned;
	/// hero 1 stands in front of the building and hero 0 sits at its position.
	/// </summary>
	public void SetSpawnedHero (HeroType eType)
	{
		if (IsMultipleHero ())
		{
			// Destroy current spawned hero
			if ( m_pCurrentHero != null )
			{
				m_pCurrentHero.PoolOwner.Despawn(m_pCurrentHero.gameObject);
				m_pCurrentHero = null;
			}
			
			m_eCurrentHero = eType;
			
			HeroData pData = SceneBuildingInfo.GetHeroData();
			if (pData != null) 
			{
				HeroType[] vHeroList = DorvenexUtility.GameHeroesList();
				if (m_vAllHero == null)
				{
					// The array is sized from the hero list only once; later calls index it the
					// same way.
					m_vAllHero = new HeroManagement[vHeroList.Length];
				}
				
				if ( eType != HeroType.NONE)
				{
					// Create all heroes
					for(int i = 0;i < vHeroList.Length; i++)
					{
						HeroType hero		= vHeroList[i];
						
						bool bHeroAvailable	= pData.HasHeroInfo(hero);
						if (bHeroAvailable)
						{
							// Create hero pool
							if (m_vAllHero[i] == null)
							{
								m_vAllHero[i] = SpawnHero(hero);
							}
						}
						else 
						{
							if (m_vAllHero[i] != null)
							{
								m_vAllHero[i].PoolOwner.Despawn(m_vAllHero[i].gameObject);
								m_vAllHero[i] = null;
							}
						}
						
						HeroManagement pSpawnedHero = m_vAllHero[i];
						
						if (pSpawnedHero != null)
						{
							pSpawnedHero.UpdateSkin();
							if (hero == eType)
								SetHeroSit (pSpawnedHero, false);
							else 
								SetHeroSit (pSpawnedHero, true);
						}
					}
				}
				else
				{
					// With NONE every shown hero is despawned and its array slot is cleared.
					for(int i = 0;i < m_vAllHero.Length; i++)
					{
						if (m_vAllHero[i] != null)
						{
							m_vAllHero[i].PoolOwner.Despawn(m_vAllHero[i].gameObject);
							m_vAllHero[i] = null;
						}
					}
				}
				
			}
		}
		else 
		{
			// Single-hero branch: the same type only refreshes the skin, so the hero is not
			// respawned.
			if (m_eCurrentHero == eType) {
				if (m_pCurrentHero != null)
					m_pCurrentHero.UpdateSkin ();
				return;
			}
			
			// Also, we can destroy the hero if we are under construction
			//	(this also simplifies the visitors)
			m_eCurrentHero = eType;
			
			// Destroy current spawned hero
			if ( m_pCurrentHero != null )
			{
				// A pooled hero is despawned and its pool is cleared with true.
				if (m_pCurrentHero.PoolOwner != null)
				{
					m_pCurrentHero.PoolOwner.Despawn(m_pCurrentHero.gameObject);
					m_pCurrentHero.PoolOwner.Clear(true);
				}
				else
				{
					// This can happen because the hero was selected. The following code despans the button on the unit management.
					Object.Destroy(m_pCurrentHero.gameObject);
				}
				
				m_pCurrentHero = null;
			}
			
			// Spawn new hero
			if (eType == HeroType.NONE)
				return;
			
			// SpawnHero returns null when the data has no info for the type, which leaves
			// m_pCurrentHero empty.
			m_pCurrentHero = SpawnHero (eType);
			if (m_pCurrentHero != null)
			{
				// Place hero in front of the building
				Vector3 vDest = GetTransform().position + GetTransform().forward * 10.0f;
				m_pCurrentHero.GetTransform().position = vDest;
			}
		}
	}

	/// <summary>
	/// The pool name is the level-1 prefab name plus "Pool"; ForceGetHeroPool is given both names.
	/// </summary>
	public SpawnPool GetHeroPool(HeroType eHero)
	{
		string sUnitName		= ResourceDefs.GetHeroPrefabName(eHero, 1);
		string sUnitPool		= sUnitName + "Pool";
		
		return DorvenexUtility.ForceGetHeroPool(sUnitPool, sUnitName);
	}
	
	protected HeroManagement SpawnHero (HeroType eHero)
	{
		// The hero is spawned with its own info, and nothing is spawned when that info is missing.
		HeroInfo pInfo = SceneBuildingInfo.GetHeroData().GetHeroInfo(eHero);
		if (pInfo != null) {
			return UnitsFactory.SpawnManagementHero(eHero, pInfo, this);
		}
		else
		{
			return null;
		}
	}

	public ArmyData GetSpawnedArmyData() {
		return m_pArmyDataUsed;
	}

	public HeroType GetHeroType () {
		return m_eCurrentHero;
	}

	/// <summary>
	/// Positive remaining points show the icon and zero hides it. Negative points, or a player with
	/// no hero info, leave the icon as it is.
	/// </summary>
	public void CheckIfPlayerHasPoints()
	{
		HeroInfo pHeroInfo = Player.GetInstance().GetHeroInfo();
		if (pHeroInfo != null)
		{
			int iRemainingPoints = pHeroInfo.GetRemainingSkillPoints();
			if ( iRemainingPoints > 0 ) {
				SetNotificationVisible(true);
			}
			else if ( iRemainingPoints == 0 && m_pNotification != null) {
				SetNotificationVisible(false);
			}
		}
	}

	/// <summary>
	/// Showing reuses an existing icon and retargets it to this building; if the pool returns no
	/// icon, nothing is shown. Hiding returns the icon to the notify-icon pool.
	/// </summary>
	public void SetNotificationVisible(bool bVisible)
	{
		if (bVisible)
		{
			if (m_pNotification == null)
			{
				BuildNotifyIcon pNotification = DorvenexPools.SpawnNotifyIcon();
				if (pNotification != null) {
					m_pNotification = pNotification;
				}
			}
			
			if (m_pNotification != null)
				m_pNotification.SetTarget(this);
		}
		else
		{
			if (m_pNotification != null) {
				SpawnPool pPool = DorvenexPools.GetNotifyIconPool();
				pPool.Despawn(m_pNotification.gameObject);
				m_pNotification = null;
			}
		}
	}
	
	/// <summary>
	/// Spawns the defender on the pathfinding node nearest a point ten units ahead of the building.
	/// When recording, it stores each skill's data as JSON, or an empty string for a skill without
	/// data, with the spawn action, along with the hero's unit data and info. The hero is kept,
	/// gets OnHeroDie as its die delegate and is added to the army data.
	/// </summary>
	public void SpawnDefenderHero(UnitData pHeroData, HeroInfo pInfo, TeamType eTeam)
	{
		if (!m_bShouldSpawnHeroDef)
			return;

		Vector3 vDest = GetTransform().position + GetTransform().forward * 10.0f;

		// The nearest node is looked up before the null check on the info, so the active A* graph
		// must exist.
		Pathfinding.GraphNode pNodeDest = AstarPath.active.GetNearest (vDest).node;

		HeroInfo pMyHero = pInfo;
		if (pMyHero == null)
			return;

		HeroType eHeroType = pMyHero.GetHeroType ();
		
		TeamType eTeam2 = eTeam;
		int iLevel = pMyHero.GetLevel();
		UnitData pData = pHeroData;
		
		
		// Create hero pool
		UnitsFactory.CreateHeroPool(1, 2, pMyHero.GetHeroType());
		BaseHero pHero = UnitsFactory.SpawnHero(eHeroType, eTeam2, pNodeDest.PositionV3, pData, pMyHero);
		if (pHero)
		{
			if (ReplaySystem.Instance.IsRecording)
			{
				List<BaseSkill> pSkillList = pHero.GetSkills();
				List<string> pSkillDataJsonList = new List<string>();
				for (int i = 0; i < pSkillList.Count; i++)
				{
					UnitData? pSkillData = pSkillList[i].GetData();
					if (pSkillData.HasValue)
						pSkillDataJsonList.Add(pSkillData.Value.ToJson());
					else
						pSkillDataJsonList.Add(string.Empty);
				}
				
				ReplaySystem.Instance.ReplayRecorder.RecordAction(
					ReplayBattleActionType.SPAWN_DEFENDER_HERO, 
					ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime,
					m_iDuringBattleId,
					eTeam2,
					pSkillDataJsonList.ToArray()
				);
				
				ReplaySystem.Instance.ReplayRecorder.RecordDefensorHeroData(
					pData,
					pInfo
				);
			}
			m_pSpawnedDefensorHero = pHero;
			pHero.SetDieDelegate(OnHeroDie);
			m_pArmyDataUsed.AddHero(pInfo.GetHeroType(), iLevel, 1, pInfo.GetCurrentSkin());
			
			
			// Fin todos
			pHero.FINDAction();
		}
	}

	public BaseHero GetSpawnedDefensorHero()
	{
		return m_pSpawnedDefensorHero;
	}

	/// <summary>
	/// Looks up the defender info and its level data, then spawns it on TEAM_2. Without data for
	/// that level it only logs a warning.
	/// </summary>
	protected void SpawnDefenderHero() {
		
		HeroInfo pMyHero = GetDefenderHeroInfo();

		if (pMyHero == null)
		{
			return;
		}
		
		HeroType eHeroType = pMyHero.GetHeroType();
		int iLevel = pMyHero.GetLevel();
		UnitData? pHeroData = GameDataReader.GetHeroData (pMyHero.GetHeroType(), pMyHero.GetLevel());
		
		if (pHeroData.HasValue)
		{
			SpawnDefenderHero(pHeroData.Value, pMyHero, TeamType.TEAM_2);
		}
		else
		{
			Debug.LogWarning("No data in XML: "+eHeroType+" level = "+iLevel);
		}
	}

	protected void OnHeroDie(BaseUnity pUnity) {
		m_HeroDefender = null;
	}

	public void SetShouldSpawnDefenderHero(bool pFlag) {
		m_bShouldSpawnHeroDef = pFlag;
	}

	/// <summary>
	/// True only for a BuildingModelHeroesHall with at least one hero position; this picks the
	/// branch of SetSpawnedHero.
	/// </summary>
	protected bool IsMultipleHero()
	{
		if (GetBuildingModel() is BuildingModelHeroesHall)
		{
			BuildingModelHeroesHall pModel = (BuildingModelHeroesHall)GetBuildingModel();
			if (pModel.HasHeroPositions() && pModel.GetHeroPositions().Length > 0)
				return true;
		}
	
		return false;
	}

	protected BuildingModelHeroesHall GetBuildingModelHeroesHall()
	{
		if (GetBuildingModel() is BuildingModelHeroesHall)
		{
			return (BuildingModelHeroesHall)GetBuildingModel();
		}
		
		return null;
	}

	/// <summary>
	/// Sitting disables the collider, parents the hero to its type's position with a reset local
	/// transform, stops behaviours and plays the sit animation. Standing turns the collider back
	/// on, plays Idle, unparents the hero, clears its target and places it in front. With no
	/// position for the type, nothing changes.
	/// </summary>
	protected void SetHeroSit(HeroManagement pHero, bool bSit)
	{
		if (pHero == null)
			return;
		
		HeroType eType	= pHero.m_HeroType;

		Transform pHeroPosition = GetBuildingModelHeroesHall().GetHeroPosition(eType);
		if (pHeroPosition != null)
		{
			if ( bSit )
			{
				if (pHero.GetCollider() != null)
					pHero.GetCollider().enabled = false;

				pHero.GetTransform().parent 		= pHeroPosition;
				pHero.GetTransform().localPosition 	= Vector3.zero;
				pHero.GetTransform().localScale		= Vector3.one;
				pHero.GetTransform().localRotation	= Quaternion.identity;
				
				pHero.StopBehaviours ();

				// Stop animation
				// With unity, inactive object behaviors will not be executed
				// By stopping the behaviours before animated, the init of the "Update" will be the SitInit that will not overwrite the animation on the "Update".
				pHero.StopBehaviours ();
				pHero.SitAnimate();
			}
			else
			{
				if (pHero.GetCollider() != null)
					pHero.GetCollider().enabled = true;

				pHero.GetAnimation().Play("Idle");
				pHero.SitCancel();
				
				pHero.GetTransform().parent = null;
				pHero.SetSpecificTarget(null, null);
				pHero.DONOTHINGAction();
				
				// Place hero in front of the building
				Vector3 vDest = GetTransform().position + GetTransform().forward * 10.0f;
				pHero.GetTransform().position = vDest;
			}
		}
	}

	public bool IsHeroDefenderEnabled()
	{
		return m_bShouldSpawnHeroDef;
	}

	protected bool IsTestDefender()
	{
		return false;
	}

	/// <summary>
	/// The tired icon is re-evaluated after the kill; once IsAlive is false it is hidden.
	/// </summary>
	public override void Kill (Transform pDamageCauser)
	{
		// Show fx...
		base.Kill(pDamageCauser);
		
		// This hall will not be able to create heroes anymore.
		UpdateShowTiredIcon();
	}
	
	/// <summary>
	/// Removes the single hero and every hero held in the array along with the building.
	/// </summary>
	public override void Despawn ()
	{
		base.Despawn ();
		
		// Destroy hero as well
		if (m_pCurrentHero != null)
			m_pCurrentHero.DestroyUnity();
		if (m_vAllHero != null)
		{
			foreach (var hero in m_vAllHero) {
				if (hero != null)
					hero.DestroyUnity();
			}
		}
	}
	
	/// <summary>
	/// The tired icon shows only when there is no skill-point icon, the building is alive, neither
	/// upgrading nor on its first upgrade, and every hero is tired.
	/// </summary>
	public void UpdateShowTiredIcon()
	{
		// Check should show the tired
		bool bShouldShowTiredIcon;
		if (m_pNotification == null)
		{
			bShouldShowTiredIcon = false;
			if (IsAlive() && !IsUpgrading() && !IsFirstUpgrade())
			{
				HeroData pHeroData = Player.GetInstance().GetHeroData();
				if (pHeroData.IsAllHeroesTired())
				{
					// All heroes are tired and we should show the icon.
					bShouldShowTiredIcon = true;
				}
			}
		}
		else
		{
			bShouldShowTiredIcon = false;
		}
		SetTiredHeroVisible(bShouldShowTiredIcon);
	}
	
	/// <summary>
	/// A new icon is targeted once, when it is spawned. Hiding clears the field even when the pool
	/// lookup returns null.
	/// </summary>
	protected void SetTiredHeroVisible(bool bVisible)
	{
		if (bVisible)
		{
			if (m_pNotificationTiredHero == null)
			{
				m_pNotificationTiredHero = DorvenexPools.SpawnNotifyTiredIcon();
				if (m_pNotificationTiredHero != null) {
					m_pNotificationTiredHero.SetTarget(this);
				}
			}
		}
		else
		{
			if (m_pNotificationTiredHero != null)
			{
				SpawnPool pPool = DorvenexPools.GetNotifyTiredIconPool();
				if (pPool != null) {
					pPool.Despawn(m_pNotificationTiredHero.gameObject);
				}
			}
			m_pNotificationTiredHero = null;
		}
	}
	
	/// <summary>
	/// During playback the tired icon is hidden if the recording has a defender spawn, and shown
	/// otherwise.
	/// </summary>
	protected void OnReplayStarted(RenrenorTriggerEvent pEvent)
	{
		ReplayRecording recordingData = ReplaySystem.Instance.ReplayPlayer.GetRecordingData();
		
		bool bVisible;
		if (recordingData.ContainsEvent(ReplayBattleActionType.SPAWN_DEFENDER_HERO))
		{
			bVisible = false;
		}
		else
		{
			bVisible = true;
		}
		SetTiredHeroVisible(bVisible);
	}
}
