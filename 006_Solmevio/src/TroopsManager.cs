/*
 * Turns touch input during a battle into unit selection, move orders and troop or hero drops, and
 * tracks which army is still available and which has been used. Input reaches OnInputStart,
 * OnDrag, OnInputContinue and OnInputEnd once FindComponents has registered this object with the
 * BaseController found in the scene. The spawn type armed by the OnSelect methods or SetEnemySpawn
 * decides what SpawnSelected does on a tap or a held press. A troop is drawn from the clan army
 * when it holds that type, otherwise from the main army, and the spawned count is moved into
 * m_pUsedArmy. Hero drops wait for a cooldown that Update ticks and OnHeroDeath resets, and can be
 * blocked through string-keyed spawn locks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene singleton. Start must run before any input arrives, because it creates the selection list,
/// the selection aura link and the raycast masks that the input handlers use.
/// </summary>
public class TroopsManager : BaseMonoBehaviour, IControllerInputReceiver, ITriggerEventReceiver
{
    /// <summary>
    /// Cached instance. Start sets it and OnDestroy clears it; while it is null, GetInstance falls
    /// back to a scene search.
    /// </summary>
    private static TroopsManager m_pInstance;

    private static string SPAWN_PARTICLE_NAME = "Prefabs/Particle/FX_SpawnUnit";

    /// <summary>
    /// When false, the input handlers and SpawnSelected return at once. OnQuickTap has no check of
    /// its own, but it is reached through OnInputEnd, which does check.
    /// </summary>
    public bool m_bEnabled = true;

    /// <summary>
    /// ENEMY_NAE means nothing is armed; SpawnSelected then returns without spawning.
    /// </summary>
    public EnemyType m_selectedSpawnType;
	
    private BaseHero m_baseHero;
    private BaseCamera m_baseCamera;
    private BaseController m_inputController;
    private BattleHudController HUDController;
    private GridManager m_gridManager;

    private BaseEnemy m_spawnerTroop;

    /// <summary>
    /// Start replaces whatever the inspector held with a single runtime object, which SpawnSelected
    /// moves to each drop point.
    /// </summary>
    public GameObject[] m_spawnPoints;

    // Selected list
    private List<BaseEnemy> m_selectedUnits;
    /// <summary>
    /// True while a spawn type is armed. Taps and held presses only drop units while it is set, and
    /// a successful hero spawn clears it.
    /// </summary>
    private bool m_bIsSelectingSpawnPoint;
    /// <summary>
    /// Set in OnInputStart when the press landed on UI or input was locked. OnQuickTap and
    /// multi-spawn ignore the gesture while it holds.
    /// </summary>
    private bool m_bHitUI;

    private bool m_isQuickTap;
    private bool m_hasHeroInScene;

    /// <summary>
    /// True when the press began on or near a unit. OnDrag then treats the drag as a move order
    /// instead of driving multi-spawn.
    /// </summary>
    private bool m_startInputOnUnity;
    private bool m_canSpawnHero = true;
    private bool m_bCanSpawn = true;
    /// <summary>
    /// OnInputContinue sets this and OnDrag clears it, so at release it tells a press that was held
    /// in place apart from one that was dragged.
    /// </summary>
    private bool m_callSpawn;

    /// <summary>
    /// Raycast layer masks filled by DefineInputLayers; each decides which layers a touch ray may
    /// hit at one stage of a gesture.
    /// </summary>
    private int m_iQuickTapLayer;
    private int m_iInputStartLayer;
    private int m_iDragLayer;
    private int m_inputEndLayer;

    private Transform m_lastHitTransform;
    private BaseUnity m_highLightUnity;
    private SelectionAura m_selectionArea;
    public AnimateHUDs m_touchPositionHUD;
    public AnimateHUDs m_touchTargetPositionHUD;
    /// <summary>
    /// Seconds before a new hero may be dropped. OnHeroDeath overwrites it with the dead hero's own
    /// respawn cooldown.
    /// </summary>
    public float m_heroRespawCooldown = 1f;
    private float m_fTargetHUDScaleFactor = 0.5f;
    /// <summary>
    /// Effect pools, fetched lazily from PoolManager by name; the oil-effect pool is also created
    /// directly in CreatePools.
    /// </summary>
    private SpawnPool m_destinyHUDPool;
    private SpawnPool m_targetSetedPool;
    private SpawnPool m_selectedEffectPool;
    private SpawnPool m_unitsInOilEffectPool;
    private SpawnPool m_spawnTroopPool;
    private SpawnPool m_spawnHeroPool;

    /// <summary>
    /// Counts up from 0 after a hero dies. It starts equal to the cooldown, so the first hero can
    /// be dropped at once.
    /// </summary>
    private float m_currentRespawnTime;

    /// <summary>
    /// Main army and optional clan army to draw troops from; SetAvailableArmy replaces both.
    /// </summary>
    protected ArmyData m_pAvailableArmy;
    protected ArmyData m_pAvailableArmyClan;
    /// <summary>
    /// Holds every troop and hero actually dropped this battle. It is cleared whenever the
    /// available armies are replaced.
    /// </summary>
    protected readonly ArmyData m_pUsedArmy = new ArmyData();

    protected RenrenorLocker m_pSpawnLocker;

    /// <summary>
    /// Taken off the input controller while a held multi-drop is running and put back at input end,
    /// so the camera does not pan during drops.
    /// </summary>
    public CameraInputReceiver m_pCameraInputReceiver;

    /// <summary>
    /// Real time at which the press began; it feeds the 0.3 s multi-drop delay and the 0.1 s tap
    /// window in OnInputEnd.
    /// </summary>
    private float m_fLastFirstTouch;
    /// <summary>
    /// Frame of the last spawn attempt that passed the grid check; SpawnSelected allows at most one
    /// attempt per frame.
    /// </summary>
    protected int m_iLatestFrameSpawn;
    private float m_fLastSpawn;
    /// <summary>
    /// Holding a press starts repeated drops after 0.3 s, then allows another drop once more than
    /// 0.1 s have passed since the last one; the per-frame guard also applies.
    /// </summary>
    private readonly float DELAY_START_MULTI_DROP = 0.3f;
    private readonly float DELAY_INTERVAL_MULTI_DROP = 0.1f;
    private bool m_bMultiSpawnStarted;

    /// <summary>
    /// Optional hero overrides set by SetHeroConfigs. While they are null, SpawnHero reads the hero
    /// from Player and GameDataReader instead.
    /// </summary>
    private HeroType m_eSpawnHeroType;
    private UnitData? m_pSpawnHeroData;
    private HeroInfo m_pSpawnHeroInfo;

    /// <summary>
    /// Returns the cached instance, or searches the scene once when it is null; the result is null
    /// if no TroopsManager exists.
    /// </summary>
    public static TroopsManager GetInstance ()
    {
        if ( m_pInstance == null )
        {
            m_pInstance = (TroopsManager) FindObjectOfType( typeof( TroopsManager ) );
        }

        return m_pInstance;
    }

    /// <summary>
    /// Reports only the cached field, so it is false until Start or GetInstance has stored an
    /// instance.
    /// </summary>
    public static bool HasInstance ()
    {
        return m_pInstance != null;
    }

    public override void Start ()
    {
        m_pInstance = this;

        // The coroutine resumes after 0.1 s. Controller, hero and camera are therefore unset when
        // Start returns, and input callbacks only begin once the coroutine registers this
        // receiver.
        StartCoroutine( FindComponents() );
		
        m_selectedUnits = new List<BaseEnemy>();
        m_currentRespawnTime = m_heroRespawCooldown;
        m_canSpawnHero = true;
        // The cooldown starts already elapsed and spawning starts allowed, so the first drop needs
        // no waiting.
        SetCanSpawn( true );

        m_spawnPoints      = new GameObject[ 1 ];
        m_spawnPoints[ 0 ] = new GameObject( "SpawnPoint" );

        InitializeHUDs();
        DefineInputLayers();
        CreatePools();

        // The SelectionAura must be on a child object; it receives the input-start mask for its
        // own queries.
        m_selectionArea = GetGameObject().GetComponentInChildren<SelectionAura>();
        m_selectionArea.Initialize( this, m_iInputStartLayer );
        m_pCameraInputReceiver = (CameraInputReceiver)FindObjectOfType( typeof( CameraInputReceiver ) );
    }

    private void InitializeHUDs ()
    {
        if ( m_touchPositionHUD ) { m_touchPositionHUD.GetGameObject().SetActive( false ); }
        if ( m_touchTargetPositionHUD ) { m_touchTargetPositionHUD.GetGameObject().SetActive( false ); }
    }

    public void SetEnabled( bool bEnabled )
    {
        m_bEnabled = bEnabled;
    }

    public bool IsEnabled ()
    {
        return m_bEnabled;
    }

    /// <summary>
    /// Locks are keyed by string. SpawnSelected refuses hero drops while GetSpawnLock reports any
    /// lock.
    /// </summary>
    public void SetSpawnLocked( string sKey, bool bLock )
    {
        if ( bLock ) {
            GetSpawnLock().Lock( sKey );
        }
        else {
            GetSpawnLock().Unlock( sKey );
        }
    }

    /// <summary>
    /// Created on first use, so SetSpawnLocked can run before Start.
    /// </summary>
    protected RenrenorLocker GetSpawnLock ()
    {
        if ( m_pSpawnLocker == null )
        {
            m_pSpawnLocker = new RenrenorLocker();
        }
        return m_pSpawnLocker;
    }

    /// <summary>
    /// Each mask is a sum of distinct powers of two, which equals OR-ing them; adding the same
    /// shift twice would carry into the next bit. For example, m_iInputStartLayer is 4194304 +
    /// 33554432 + 131072 = 37879808.
    /// </summary>
    protected void DefineInputLayers()
    {
        m_iQuickTapLayer = 0;
        m_iQuickTapLayer += ( 1 << 22 );
        m_iQuickTapLayer += ( 1 << 25 );
        m_iQuickTapLayer += ( 1 << 26 );
        m_iQuickTapLayer += ( 1 << 27 );
        m_iQuickTapLayer += ( 1 << 28 );
        m_iQuickTapLayer += ( 1 << 29 );

        m_iInputStartLayer = 0;
        m_iInputStartLayer += ( 1 << 22 );
        m_iInputStartLayer += ( 1 << 25 );
        m_iInputStartLayer += ( 1 << 17 );

        m_iDragLayer = 0;
        m_iDragLayer += ( 1 << 16 );
        m_iDragLayer += ( 1 << 17 );
        m_iDragLayer += ( 1 << 24 );
        m_iDragLayer += ( 1 << 26 );
        m_iDragLayer += ( 1 << 27 );
        m_iDragLayer += ( 1 << 28 );

        m_inputEndLayer = 0;
        m_inputEndLayer += ( 1 << 17 );
        m_inputEndLayer += ( 1 << 24 );
        m_inputEndLayer += ( 1 << 26 );
        m_inputEndLayer += ( 1 << 27 );
        m_inputEndLayer += ( 1 << 28 );
    }

    /// <summary>
    /// Creates the oil-conversion effect pool and parents it under the shared particles pool.
    /// GetUnitsInOilEffectPool later looks it up by the same name if the field is lost.
    /// </summary>
    public void CreatePools ()
    {
        // -----------------------
        // SPAWN SOFT BLOCK PREFAB
        GameObject spawnSoftPrefab = ResourceDefs.GetParticlesPrefab( "FX_UnitInOil" );

        m_unitsInOilEffectPool = SpawnPool.Create( spawnSoftPrefab, "FX_UnitInOilPool", true, 20, 0 );
        m_unitsInOilEffectPool.gameObject.transform.parent = UnitsInitializer.GetParticlesPool().gameObject.transform;
    }

    /// <summary>
    /// Only fills fields that are still null, so a controller or hero set earlier through
    /// SetCurrentController or SetHero is kept.
    /// </summary>
    public IEnumerator FindComponents ()
    {
        // Delay to load input controller.
        yield return new WaitForSeconds( 0.1f );

        if ( !m_inputController )
        {
            m_inputController = ( BaseController ) FindObjectOfType( typeof( BaseController ) );
            // Registration only happens here when no controller was set, so a controller given
            // through SetCurrentController must be registered by the caller.
            m_inputController.AddInputReceiver( this );
        }

        if ( !m_baseHero ) {
            m_baseHero = GameWorld.GetInstance().GetMainHero();
        }

        if ( !m_baseCamera ) {
            m_baseCamera = GameWorld.GetInstance().GetMainCamera();
        }
    }
	
    /// <summary>
    /// Ticks the respawn cooldown only while no hero is alive. For example, with a cooldown of 5,
    /// time counts up from 0 after a death, and the first frame it reaches 5 sets m_canSpawnHero.
    /// </summary>
    private void Update ()
    {
        if ( m_hasHeroInScene )
        {
            return;
        }

        if ( m_currentRespawnTime < m_heroRespawCooldown )
        {
            m_currentRespawnTime += Time.deltaTime;
        }
        else
        {
            m_canSpawnHero = true;
        }
    }

    /// <summary>
    /// Decides what a new press means. A press on UI aborts; a press on a friendly unit selects
    /// units; a press near any unit starts a unit gesture; a press on empty ground clears the
    /// selection.
    /// </summary>
    public virtual void OnInputStart ()
    {
        if ( !m_bEnabled ) { return; }
        m_isQuickTap = false;

        // When UIManager is missing this block is skipped, and m_bHitUI keeps its value from the
        // previous press.
        if ( UIManager.instance )
        {
            if ( UIManager.instance.DidAnyPointerHitUI() ||
                 UIManager.instance.IsInputLocked() ) {
                m_bHitUI = true;
            }
            else {
                m_bHitUI = false;
            }

            if ( m_bHitUI ) { return; }
        }

        m_fLastFirstTouch = GetTime();
        m_startInputOnUnity = false;
		
        RaycastHit hitInfo = m_inputController.GetInputHit( m_iInputStartLayer );

        Transform hitTransform = hitInfo.transform;

        // The aura moves even when nothing was hit, in which case the default RaycastHit point is
        // the origin.
        m_selectionArea.Move( hitInfo.point );

        if ( !hitTransform ) { return; }

        BaseEnemy tBaseEnemy = hitTransform.GetComponent<BaseEnemy>();
        
        // A friendly hero is selected on its own. Any other friendly unit selects every TEAM_1
        // unit within 10 units of the aura.
        if ( tBaseEnemy != null && tBaseEnemy.GetUnityTeam() == TeamType.TEAM_1 ) 
        {
            GetBaseCamera().m_bLockCameraPosition = true;

            List<BaseEnemy> vUnitsAround = m_selectionArea.GetUnitsAround( 10.0f );
			
            if ( tBaseEnemy.m_EnemyType == EnemyType.ENEMY_HERO )
            {
                AddSelectedUnity(tBaseEnemy);
            }
            else
            {
                for ( int i = 0; i < vUnitsAround.Count; ++i )
                {
                    if ( vUnitsAround[ i ].GetUnityTeam() == TeamType.TEAM_1 ) {
                        AddSelectedUnity( vUnitsAround[ i ] );
                    }
                }
            }
            m_startInputOnUnity = true;
            // The event carries the whole selection list, after the per-unit events fired by
            // AddSelectedUnity.
            RenrenorTriggerManager.TriggerEvent( RenrenorTriggerManager.EVENT.OnEnemyListStartInput, m_selectedUnits );
        }
        else {
            // Nothing friendly was hit directly, so a smaller radius of 5 is checked. Any unit in
            // range locks the camera and marks a unit gesture, but only TEAM_1 units are selected.
            var lAroundUnits = m_selectionArea.GetUnitsAround( 5.0f );
            if ( lAroundUnits.Count > 0 ) {
                GetBaseCamera().m_bLockCameraPosition = true;
                m_startInputOnUnity = true;
                foreach ( var pUnit in lAroundUnits ) {
                    if ( pUnit.GetUnityTeam() == TeamType.TEAM_1 ) {
                        AddSelectedUnity( pUnit );
                    }
                }
            }
            else {
                ClearSelectedUnits();
            }
        }
    }

    /// <summary>
    /// Called while a press is held. It flags the gesture as a tap candidate and, once more than
    /// 0.3 s have passed since the press, starts repeated drops if a spawn type is armed.
    /// </summary>
    public virtual void OnInputContinue () 
    {
        if ( !m_bEnabled ) { return; }
        if ( UIManager.HasInstance() && UIManager.instance.IsInputLocked() ) { return; }

        m_callSpawn = true;
        if ( !m_bHitUI && m_bIsSelectingSpawnPoint
            && ( GetTime() - m_fLastFirstTouch > DELAY_START_MULTI_DROP ) ) {
            m_bMultiSpawnStarted = true;
        }
        UpdateMultiSpawn();
    }

    /// <summary>
    /// Driven by OnInputContinue and by drags that did not start on units. Each call drops at most
    /// one unit, and only when more than 0.1 s have passed since the last drop.
    /// </summary>
    public void UpdateMultiSpawn () {
        if ( !m_bMultiSpawnStarted ) { return; }
        
		if( !m_bHitUI && m_bIsSelectingSpawnPoint && ( GetTime() - m_fLastSpawn > DELAY_INTERVAL_MULTI_DROP ) ) {
            m_bMultiSpawnStarted = true;
            SpawnSelected();

            if ( m_pCameraInputReceiver ) {
                // Removes camera input so the held drop does not pan the view; OnInputEnd adds it
                // back.
                m_inputController.RemoveInputReceiver( m_pCameraInputReceiver );
            }
        }
    }

    /// <summary>
    /// Ends a gesture. The camera is unlocked and multi-drop stopped, then the gesture becomes
    /// either a tap, which may spawn, or a move order for the selected units.
    /// </summary>
    public virtual void OnInputEnd () 
    {
        if ( !m_bEnabled ) { return; }

        m_selectionArea.Hide();

        GetBaseCamera().m_bLockCameraPosition = false;

        if ( m_pCameraInputReceiver ) {
            m_inputController.AddInputReceiver( m_pCameraInputReceiver );
        }

        m_bMultiSpawnStarted = false;
        var bCallSpawn = m_callSpawn;
        // A gesture with no continue phase still counts as a tap when it lasted under 0.1 s and
        // moved less than twice the minimum drag distance; with a minimum of 10, a 15-unit move is
        // still a tap.
        if ( !bCallSpawn && GetTime() - m_fLastFirstTouch < 0.1f ) {
            var fDistance = Vector3.Distance( m_inputController.GetInputInitialPosition(),
                                              m_inputController.GetInputFinalPosition() );
            if ( fDistance < m_inputController.m_minDragDistance * 2 ) {
                bCallSpawn = true;
            }
        }

        // The tap path returns before the HUD-hiding and move-order steps below.
        if ( bCallSpawn ) {
            OnQuickTap();
            return;
        }

        if ( m_isQuickTap ) {
            m_isQuickTap = false;
            return;
        }

        UpdateHUD( false, Vector3.zero );
        UpdateTargetHUD( null, false );

        // Move order: the target is a hit unit, or the hit point when the hit is an indestructible
        // building or on layer 25, or the nearest grid node when the ray hit nothing.
        if ( m_selectedUnits.Count > 0 )
        {
            RaycastHit hitInfo = m_inputController.GetInputHit( m_iDragLayer );

            Transform hitTransform = hitInfo.transform;

            Vector3 hitPoint = hitInfo.point;

            BaseUnity pBaseUnity = null;

            if ( hitTransform )
            {
                pBaseUnity = hitTransform.GetComponent<BaseUnity>();
                
                if( pBaseUnity != null && pBaseUnity is IIndestructibleBuilding ) {
                    pBaseUnity = null;
                }

                // A unit on layer 25 is not used as a target; the order falls back to the hit
                // point and a destination effect is placed.
                if ( pBaseUnity && pBaseUnity.gameObject.layer != 25 ) {
                }
                else
                {
                    pBaseUnity = null;
                    PlaceHUD();
                }
            }
            else
            {
                // mask para colocar a unidade em cima do terreno (GRID)
                hitInfo = m_inputController.GetInputHit( ( 1 << 18 ) );

                // Snapping to the nearest pathfinding node keeps the destination on walkable grid.
                Node hitNode = AstarPath.active.GetNearest(hitInfo.point).node;

                hitPoint = hitNode.GetPosition();
            }

            // Every selected unit gets the same target and point.
            for ( int _i = 0; _i < m_selectedUnits.Count; _i++ )
            {
                m_selectedUnits[ _i ].SetDestination( pBaseUnity, hitPoint );
            }

            ClearSelectedUnits();
        }
		
        ClearSelectedUnits();
		
        GetBaseCamera().m_bLockCameraPosition = false;
    }

    public virtual void OnQuickTap () 
    {
        if ( m_bHitUI ) { return; }

        m_isQuickTap = true;
        if ( m_bIsSelectingSpawnPoint ) {
            SpawnSelected();
        }
    }

    /// <summary>
    /// A drag cancels the tap candidate. During a unit gesture it moves the destination marker and
    /// highlights a valid target; otherwise it drives multi-drop.
    /// </summary>
    public virtual void OnDrag ()
    {
        if ( !m_bEnabled ) { return; }

        m_callSpawn = false;
        m_selectionArea.Hide();
		
        if ( m_startInputOnUnity || m_selectedUnits.Count > 0 )
        {
            GetBaseCamera().m_bLockCameraPosition = true;

            RaycastHit hitInfo = m_inputController.GetInputHit( m_iDragLayer );

            Transform hitTransform = hitInfo.transform;

            if ( hitTransform )
            {
                Vector3 transformPosition = Vector3.zero;

                // The target is only evaluated again when the ray hits a new transform. Otherwise
                // the marker stays on the highlighted unit, or follows the raw hit point.
                if ( hitTransform != m_lastHitTransform )
                {
                    m_lastHitTransform = hitTransform;

                    BaseUnity pBaseUnity = hitTransform.GetComponent<BaseUnity>();
                    
                    if( pBaseUnity != null && pBaseUnity is IIndestructibleBuilding ) {
                        pBaseUnity = null;
                    }

                    if ( pBaseUnity && pBaseUnity.gameObject.layer != 25 ) {
                        transformPosition = pBaseUnity.GetTransform().position;
                        m_highLightUnity = pBaseUnity;
                        UpdateTargetHUD( pBaseUnity, true );
                    }
                    else {
                        transformPosition = hitInfo.point;
                        m_highLightUnity = null;
                        UpdateTargetHUD( pBaseUnity, false );
                        UpdateTargetHUD( pBaseUnity, false );
                    }
                }
                else if ( m_highLightUnity ) {
                    transformPosition = m_lastHitTransform.position;
                }
                else {
                    transformPosition = hitInfo.point;
                }

                UpdateHUD( true, transformPosition );
            }
        }
        else {
            UpdateMultiSpawn();
        }
    }

    public virtual void OnDoubleTap () {}

    public void OnStartZoom() { }

    public virtual void OnZoom () {}

    public virtual void OnZoom( float fDistance ) {}

    public void OnCancelZoom() {}

    public void OnEnter( BaseEnemy pUnity ) { }

    public void OnExit( BaseEnemy pUnity ) { }
	

    /// <summary>
    /// Duplicates are ignored, but the start-input event fires even for a unit already selected.
    /// </summary>
    public void AddSelectedUnity( BaseEnemy pEnemy )
    {
        if ( !m_selectedUnits.Contains( pEnemy ) )
        {
            pEnemy.SetIsSelected( true );
            m_selectedUnits.Add( pEnemy );
        }
        
        RenrenorTriggerManager.TriggerEvent( RenrenorTriggerManager.EVENT.OnEnemyStartInput, pEnemy );
    }
	
    public void RemoveSelectedUnity( BaseEnemy pEnemy )
    {
        if ( m_selectedUnits.Contains( pEnemy ) ) {
            m_selectedUnits.Remove( pEnemy );
        }
    }


    /// <summary>
    /// Each unit's selected flag is cleared before the list is emptied, so no unit keeps a stale
    /// highlight.
    /// </summary>
    public void ClearSelectedUnits()
    {
        for ( int _i = 0; _i < m_selectedUnits.Count; _i++ ) {
            m_selectedUnits[ _i ].SetIsSelected( false );
        }

        m_selectedUnits.Clear();

    }
	
    /// <summary>
    /// Arms a hero drop only when no hero is alive, the cooldown has elapsed and the HUD reports
    /// resources; otherwise everything is disarmed to ENEMY_NAE.
    /// </summary>
    public void OnSelectPlayer()
    {
        if ( !m_hasHeroInScene && m_canSpawnHero && GetBattleHUD().HasResourcesToDropHero() )
        {
            m_bIsSelectingSpawnPoint = true;
            m_selectedSpawnType = EnemyType.ENEMY_HERO;
            
        } else {
            m_selectedSpawnType = EnemyType.ENEMY_NAE;
            m_bIsSelectingSpawnPoint = false;
        }
    }

    /// <summary>
    /// True when the active army holds at least one unit of the type; on failure it plays a
    /// negative sound.
    /// </summary>
    public bool IsUnityAvaliable ( EnemyType eType ) {
        var pArmy = GetActiveArmyData( eType );
        ArmyData.ArmyInfo pActiveArmy = pArmy.GetArmyInfo( eType, -1, false );
        if ( pActiveArmy != null && pActiveArmy.m_iCount > 0 ) {
            return true;
        }
        VelsaniaAudioList.GetInstance().Play( "NegativeFeedback" );
        return false;
    }
    /// <summary>
    /// The clan army wins when it holds the type; otherwise the main army is returned, which may
    /// itself be null.
    /// </summary>
    protected ArmyData GetActiveArmyData ( EnemyType eEnemy ) {
        ArmyData pArmy = null;
        if ( m_pAvailableArmyClan != null && m_pAvailableArmyClan.HasTroop( eEnemy ) ) {
            pArmy = m_pAvailableArmyClan;
        }
        if ( pArmy == null ) {
            pArmy = m_pAvailableArmy;
        }
        return pArmy;
    }

    /// <summary>
    /// Each troop OnSelect method follows this pattern: arm the type when the army has it,
    /// otherwise disarm to ENEMY_NAE.
    /// </summary>
    public void OnSelectBeetle()
    {
        if ( IsUnityAvaliable( EnemyType.ENEMY_BEETLE ) )
        {
            m_selectedSpawnType = EnemyType.ENEMY_BEETLE;
            m_bIsSelectingSpawnPoint = true;
        } else {
            m_selectedSpawnType = EnemyType.ENEMY_NAE;
            m_bIsSelectingSpawnPoint = false;
        }
    }

    public void OnSelectMosquito()
    {
        if ( IsUnityAvaliable( EnemyType.ENEMY_MOSQUITO ) )
        {
            m_selectedSpawnType = EnemyType.ENEMY_MOSQUITO;
            m_bIsSelectingSpawnPoint = true;
        } else {
            m_selectedSpawnType = EnemyType.ENEMY_NAE;
            m_bIsSelectingSpawnPoint = false;
        }
    }

    public void OnSelectScarab()
    {
        if ( IsUnityAvaliable( EnemyType.ENEMY_SCARAB ) )
        {
            m_selectedSpawnType = EnemyType.ENEMY_SCARAB;
            m_bIsSelectingSpawnPoint = true;
        } else {
            m_selectedSpawnType = EnemyType.ENEMY_NAE;
            m_bIsSelectingSpawnPoint = false;
        }
    }

    public void OnSelectSpyder()
    {
        if ( IsUnityAvaliable( EnemyType.ENEMY_SPIDER ) )
        {
            m_selectedSpawnType = EnemyType.ENEMY_SPIDER;
            m_bIsSelectingSpawnPoint = true;
        } else {
            m_selectedSpawnType = EnemyType.ENEMY_NAE;
            m_bIsSelectingSpawnPoint = false;
        }
    }

    public void OnSelectTick()
    {
        if ( IsUnityAvaliable( EnemyType.ENEMY_TICK ) )
        {
            m_selectedSpawnType = EnemyType.ENEMY_TICK;
            m_bIsSelectingSpawnPoint = true;
        } else {
            m_selectedSpawnType = EnemyType.ENEMY_NAE;
            m_bIsSelectingSpawnPoint = false;
        }
    }

    public void OnSelectTatu()
    {
        if ( IsUnityAvaliable( EnemyType.ENEMY_TATU_BALL ) )
        {
            m_selectedSpawnType = EnemyType.ENEMY_TATU_BALL;
            m_bIsSelectingSpawnPoint = true;
        } else {
            m_selectedSpawnType = EnemyType.ENEMY_NAE;
            m_bIsSelectingSpawnPoint = false;
        }
    }

    public void OnSelectThief()
    {
        if ( IsUnityAvaliable( EnemyType.ENEMY_THIEF ) )
        {
            m_selectedSpawnType = EnemyType.ENEMY_THIEF;
            m_bIsSelectingSpawnPoint = true;
        } else {
            m_selectedSpawnType = EnemyType.ENEMY_NAE;
            m_bIsSelectingSpawnPoint = false;
        }
    }

    public void OnSelectFireBeetle()
    {
        if ( IsUnityAvaliable( EnemyType.ENEMY_FIRE_BEETLE ) )
        {
            m_selectedSpawnType = EnemyType.ENEMY_FIRE_BEETLE;
            m_bIsSelectingSpawnPoint = true;
        } else {
            m_selectedSpawnType = EnemyType.ENEMY_NAE;
            m_bIsSelectingSpawnPoint = false;
        }
    }

    /// <summary>
    /// Shows the touch marker at the point or hides it; does nothing when no marker is assigned.
    /// </summary>
    public void UpdateHUD(bool pShow, Vector3 pPoint ) {
        if (m_touchPositionHUD != null)
        {
            if ( pShow ) {
                m_touchPositionHUD.Show();
                m_touchPositionHUD.Move( pPoint );
            }
            else {
                m_touchPositionHUD.Hide ();
            }
        }
    }
	
    /// <summary>
    /// pTarget must be non-null when pShow is true. For a target at y = -0.5, y is clamped to 0 and
    /// the marker sits at 1.8. Bounds of (2, 4, 3) scale by 0.5 to (1, 2, 1.5), and x copies z,
    /// giving (1.5, 2, 1.5).
    /// </summary>
    public void UpdateTargetHUD( BaseUnity pTarget, bool pShow )
    {
        if (m_touchTargetPositionHUD != null)
        {
            if ( pShow ) {
                m_touchTargetPositionHUD.Show();
                
                Vector3 vFixedTargetPosition = pTarget.GetPosition();
                vFixedTargetPosition.y = vFixedTargetPosition.y < 0.0f ? 0.0f : vFixedTargetPosition.y;
                vFixedTargetPosition += new Vector3( 0, 1.8f, 0 );
                m_touchTargetPositionHUD.SetPosition( vFixedTargetPosition );

                Vector3 vColliderSize = pTarget.GetCollider().bounds.size * m_fTargetHUDScaleFactor;
                vColliderSize.x = vColliderSize.z;
                m_touchTargetPositionHUD.SetScale( vColliderSize );
            }
            else {
                m_touchTargetPositionHUD.Hide();
            }
        }
    }

    /// <summary>
    /// Plays the destination effect where the touch marker stands; m_touchPositionHUD must be
    /// assigned, because this method does not check it.
    /// </summary>
    public void PlaceHUD()
    {
        m_touchPositionHUD.Initialize();

        if ( GetDestinyHUDPool () != null ) {
            GetDestinyHUDPool().Spawn<ParticlePoolObject>( m_touchPositionHUD.transform.position, Quaternion.identity );
        }
    }

    /// <summary>
    /// Falls back to a fixed scene path when the array is null.
    /// </summary>
    public GameObject[] GetPositions ()
    {
        if ( m_spawnPoints == null )
        {
            GameObject[] spawnsLevel1 = new GameObject[] { GameObject.Find( "/GameWorld/EnemySpawn/Spawn1" ) };
            m_spawnPoints = spawnsLevel1;
        }

        return m_spawnPoints;
    }

    /// <summary>
    /// Tries to drop the armed type at the touched point. The guards run in order: one attempt per
    /// frame, hero lock, enabled flag, spawn permission, unit cap and grid drop area.
    /// </summary>
    private void SpawnSelected()
    {
        int iCurrentFrame = Time.frameCount;
        // A second call in the same frame, for example from OnInputContinue and OnDrag together,
        // is rejected because equal frames fail.
        if ( iCurrentFrame <= m_iLatestFrameSpawn ) {
            return;
        }
        if ( m_selectedSpawnType == EnemyType.ENEMY_HERO && GetSpawnLock().IsLocked() ) {
            Debug.Log( "locked, cant spawn" );
            return;
        }
        if ( !m_bEnabled ) { return; }
        // The selection is cleared before the remaining guards, so an armed tap deselects units
        // even when the drop then fails.
        ClearSelectedUnits();

        if ( !m_bCanSpawn ) { return; }

        // The bot cap applies only to troops; a hero can still be dropped at the cap.
        if ( GameWorld.GetUnitsManager().GetEnemies().Count >= Defs.MAX_BOT_SPAWN && m_selectedSpawnType != EnemyType.ENEMY_HERO ) { return; }

	    RaycastHit hitInfo = m_inputController.GetInputHit( m_inputEndLayer );
        if ( hitInfo.transform != null ) {
            // The drop check ignores height. A failure shows the drop area and returns before the
            // frame is recorded, so the next frame may try again.
            if ( !GetGridManager().CanDrop( new Vector3( hitInfo.point.x, 0f, hitInfo.point.z ) ) ) {
                if ( !GetGridManager().m_isShowingDropArea ) GetGridManager().ShowDropArea( true );
                return;
            }
        }
        if ( GridManager.GetInstance().m_isShowingDropArea ) {
            GetGridManager().ShowDropArea( false );
        }

        // The frame is recorded even when the ray hit nothing, which blocks further attempts this
        // frame.
        SetLatestFrameSpawn(Time.frameCount);

        if ( hitInfo.transform == null )
        {
            return;
        }

	    Transform hitTransform = hitInfo.transform;
        m_fLastSpawn = GetTime();

        // The first drop while the HUD awaits confirmation starts the battle itself.
        if ( GetBattleHUD().m_eHudState == BattleHudController.BattleHudState.ConfirmAttack ) {
            GetBattleHUD().SetBattleHud();
            GetBattleHUD().SetAttackTimerDelegate( null );
            EventsHelper.OnStartBattle();
        }

        // Only hits on layers 17 and 26 spawn anything, yet m_fLastSpawn was already updated for
        // any hit, which still spaces out multi-drop attempts.
        switch ( hitTransform.gameObject.layer )
        {
            case 17:
            case 26:
            {
                m_spawnPoints[0].transform.position = hitInfo.point;

                switch ( m_selectedSpawnType )
                {
                    case EnemyType.ENEMY_NAE:
                        return;

                    case EnemyType.ENEMY_HERO:

                        SpawnHero( hitInfo.point );
                        // A hero drop is one-shot, so the armed type is cleared right after it.
                        m_selectedSpawnType = EnemyType.ENEMY_NAE;

                        // One entry is recorded per skill, with an empty string for skills without
                        // data, so positions in the array match the skill list.
                        if ( ReplaySystem.Instance.IsRecording && m_baseHero != null )
                        {
                            List<string> skillsData = new List<string>();
                            List<BaseSkill> lHeroSkills = m_baseHero.GetSkills();
                            for ( int i = 0; i < lHeroSkills.Count; i++ )
                            {
                                UnitData? skillData = lHeroSkills[ i ].GetData();
                                if (skillData != null)
                                    skillsData.Add( skillData.Value.ToJson() );
                                else
                                    skillsData.Add( string.Empty );
                            }
                            ReplaySystem.Instance.ReplayRecorder.RecordAction(
                                ReplayBattleActionType.SPAWN_HERO,
                                ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime,
                                hitInfo.point, skillsData.ToArray() );
                        }
                        break;

                    default:

                        // One troop per call; each spawned troop is recorded with its battle id
                        // and unit data for replays.
                        List<BaseEnemy> lSummonedTroop = SpawnTroop( m_selectedSpawnType, 1, hitInfo.point );

                        foreach ( BaseEnemy pTroop in lSummonedTroop )
                        {
                            if ( ReplaySystem.Instance.IsRecording )
                            {
                                ReplaySystem.Instance.ReplayRecorder.RecordAction(
                                    ReplayBattleActionType.SPAWN_TROOP,
                                    ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime,
                                    m_selectedSpawnType, 1, hitInfo.point, pTroop.m_iDuringBattleId );
                                ReplaySystem.Instance.ReplayRecorder.RecordEnemyUnitData(
                                    m_selectedSpawnType, pTroop.GetUnityData().Value );
                            }
                        }
                            
                        break;
                }

                break;
            }
        }
    }

    public void SetLatestFrameSpawn ( int iFrame ) {
        m_iLatestFrameSpawn = iFrame;
    }

    /// <summary>
    /// These overrides stay in effect for every later SpawnHero call; nothing here clears them.
    /// </summary>
    public void SetHeroConfigs( HeroType eSpawnHeroType, UnitData pSpawnHeroData, HeroInfo pSpawnHeroInfo ) {
        m_eSpawnHeroType = eSpawnHeroType;
        m_pSpawnHeroData = pSpawnHeroData;
        m_pSpawnHeroInfo = pSpawnHeroInfo;
    }

    /// <summary>
    /// Resolves hero info and data from the overrides or from Player, spawns the hero, then marks
    /// it alive, starts the battle and spends a hero drop outside replays.
    /// </summary>
    public void SpawnHero( Vector3 vPosition )
    {
        HeroInfo pHeroInfo;
        if( DorvenexUtility.UsesHeroStamina() ) {
            pHeroInfo = m_pSpawnHeroInfo == null ? Player.GetInstance().GetAvailableHeroInfo() : m_pSpawnHeroInfo;
        }
        else {
            pHeroInfo = m_pSpawnHeroInfo == null ? Player.GetInstance().GetHeroInfo() : m_pSpawnHeroInfo;
        }

        HeroType eHeroType = pHeroInfo.GetHeroType();
        UnitData? pSpawnHeroData = m_pSpawnHeroData == null ? GameDataReader.GetHeroData( eHeroType, pHeroInfo.GetLevel() ) : m_pSpawnHeroData;
        int iLevel = pHeroInfo.GetLevel();

        // With no data the method returns before any state changes, so the drop stays armed.
        if ( !pSpawnHeroData.HasValue )
        {
            Debug.LogError( "No Hero data for " + eHeroType + " lv. " + DorvenexUtility.ToLevelFormat( iLevel, -1 ) );
            return;
        }

        // Hero data is recorded only during a live recording, not during playback.
        if ( !ReplaySystem.Instance.IsPlaying && ReplaySystem.Instance.IsRecording )
        {
            ReplaySystem.Instance.ReplayRecorder.RecordHeroData( pSpawnHeroData.Value );
            ReplaySystem.Instance.ReplayRecorder.RecordHeroType( eHeroType );
            ReplaySystem.Instance.ReplayRecorder.RecordHeroInfo( pHeroInfo );
        }

        UnitsFactory.CreateHeroPool( 1, 2, eHeroType );

        BaseHero pHero = UnitsFactory.SpawnHero( eHeroType, TeamType.TEAM_1, vPosition, pSpawnHeroData.Value, pHeroInfo, true, true );

        if ( pHero != null )
        {
            pHero.InitializeOnBattle();
            pHero.SetHUDInteraction( true );

            // These flags block further hero drops until OnHeroDeath resets them.
            m_bIsSelectingSpawnPoint = false;
            m_canSpawnHero = false;
            m_hasHeroInScene = true;

            m_baseHero = pHero;

            if ( m_baseHero != null && GameModeChanger.IsFighting() )
            {
                BattleInspector.GetInstance().StartBattle();

                if( !GameModeChanger.IsReplay() ) {
                    GetBattleHUD().SpendHeroDrop();
                }

                TutorialMisc.Finish( "Battle_Hint1", "SecondBattle_Hint1-2", "SinglePlayerFirstLevel_WaitDropHero" );
            }

            // The hero is counted as used with its current skin, at the level taken from its info.
            m_pUsedArmy.AddTroop( EnemyType.ENEMY_HERO, iLevel, 1,
                SingletonClass<UnitsSkinManager>.GetInstance().GetCurrentHeroSkin( m_baseHero.GetHeroType() ) );

            GetHeroSpawnPool().Spawn<ParticlePoolObject>( pHero.GetTransform().position, Quaternion.identity );
            pHero.FINDAction();

            if ( GameWorld.GetInstance().GetMainCamera() )
            {
                ( ( PlayerCamera )GameWorld.GetInstance().GetMainCamera() ).Shake( 0.005f );
            }
        }
    }

    /// <summary>
    /// Spawns up to iAmount units of a type from the active army and returns those actually
    /// created; the list is empty when the army has none.
    /// </summary>
    public List<BaseEnemy> SpawnTroop( EnemyType eType, int iAmount, Vector3 pPosition )
    {
        bool bForReplay = false;
        if ( ReplaySystem.Instance.IsPlaying  )
        {
            bForReplay = true;
        }

        ArmyData pActiveArmy = GetActiveArmyData( eType );
        ArmyData.ArmyInfo activeArmy = pActiveArmy.GetArmyInfo( eType, -1, bForReplay );


        List<BaseEnemy> lReturn = new List<BaseEnemy>();

        if ( activeArmy != null )
        {
            // The amount is the army count, capped at the request: a count of 3 and a request of 1
            // give 1. During replay playback it is raised to at least 1, so a count of 0 still
            // spawns one unit.
            int amountToSpawn = Mathf.Min( activeArmy.m_iCount, iAmount );
            int spawned = 0;

            if( bForReplay ) {
                amountToSpawn = Mathf.Max( 1, amountToSpawn );
            }

            UnitData? enemyData = GameDataReader.GetEnemyData( eType, activeArmy.m_iLevel );

            for ( int i = 0; i < amountToSpawn; i++ )
            {
                // enemyData.Value throws when GameDataReader has no data for the type and level.
                BaseEnemy pBaseEnemy = UnitsFactory.SpawnUnit( eType, TeamType.TEAM_1, pPosition, enemyData.Value, activeArmy.m_iLevel );

                if ( pBaseEnemy )
                {
                    BaseUnity pMain = BuildingsInfoManager.GetInstance().GetFirstBuilding( BUILDING_TYPE.MainHall );
                    if ( pMain ) {
                        pBaseEnemy.LookAtPoint( pMain.transform.position, false );
                    }
                    pBaseEnemy.InitializeOnBattle();
                    pBaseEnemy.FINDAction();
                    spawned++;
                    lReturn.Add( pBaseEnemy );
                }
                else {
                    // Stops at the first failed spawn; only the units created so far count.
                    break;
                }

                // An effect plays for each created unit. Without a troop spawn pool the loop stops
                // after the first unit.
                if ( GetTroopSpawnPool () != null ) {
                    GetTroopSpawnPool().Spawn<ParticlePoolObject>( pPosition, Quaternion.identity );
                } else {
                    break;
                }
            }

            if ( spawned > 0 )
            {
                BattleInspector.GetInstance().StartBattle();
                TutorialMisc.Finish( "Battle_Hint1", "SecondBattle_Hint1-2", "SecondBattle_Hint2", "SinglePlayerFirstLevel_WaitDropHero" );

                // The spawned count is removed from the same army it was drawn from and added to
                // the used army with the default skin.
                GetActiveArmyData( eType ).RemoveTroop( eType, activeArmy.m_iLevel, spawned );
                m_pUsedArmy.AddTroop( eType, activeArmy.m_iLevel, spawned, AvailableSkin.Default );

                if ( eType != EnemyType.ENEMY_HERO && RenrenorDirect.AnalyticsManager ) {
                    RenrenorDirect.AnalyticsManager.LogEventWithParams( "[GAMEPLAY] c. Unit Usage",
                                                                    false,
                                                                       new[] { "1. Preferred Unit",
                                                                               EventsHelper.EnemyTypeToAnalyticName( eType ),
                                                                               "2. Preferred Unit on " + EventsHelper.GetPlayerAntHillLevelName (),
                                                                               EventsHelper.EnemyTypeToAnalyticName( eType ) } );
                }
            }
        }
        else
        {
            // No army entry for the type: only a sound plays and the list stays empty.
            VelsaniaAudioList.GetInstance().Play( "UnitsLimitReached" );
        }
        return lReturn;
    }

    public virtual void SetCurrentController ( BaseController pController )
    {
        m_inputController = pController;
    }

    public BaseController GetBaseController()
    {
        return m_inputController;
    }

    public BaseCamera GetBaseCamera()
    {
        if ( !m_baseCamera )
        {
            m_baseCamera = (BaseCamera)FindObjectOfType( typeof( BaseCamera ) );
        }

        return m_baseCamera;
    }

    public float GetCurrentRespawnTime ()
    {
        return m_currentRespawnTime;
    }

    public float GetHeroRespawnCooldown ()
    {
        return m_heroRespawCooldown;
    }

    /// <summary>
    /// Replacing the armies also empties the used-army record.
    /// </summary>
    public void SetAvailableArmy ( ArmyData pArmy, ArmyData pArmyClan = null )
    {
        m_pAvailableArmy = pArmy;
        m_pAvailableArmyClan = pArmyClan;
        m_pUsedArmy.Clear();
    }

    public ArmyData GetAvailableArmy ()
    {
        return m_pAvailableArmy;
    }

    public ArmyData GetAvailableArmyClan ()
    {
        return m_pAvailableArmyClan;
    }

    /// <summary>
    /// Builds a new ArmyData merged from both armies; it returns null when both are null.
    /// </summary>
    public ArmyData GetArmyDataAll ()
    {
        ArmyData pArmy = null;
        if ( m_pAvailableArmy != null ) {
            pArmy = new ArmyData();
            pArmy.Merge( m_pAvailableArmy );
        }
        if ( m_pAvailableArmyClan != null ) {
            if ( pArmy == null ) {
                pArmy = new ArmyData();
            }
            pArmy.Merge( m_pAvailableArmyClan );
        }
        return pArmy;
    }

    public ArmyData GetUsedArmy()
    {
        return m_pUsedArmy;
    }

    public SpawnPool GetDestinyHUDPool()
    {
        if ( m_destinyHUDPool == null )
        {
            m_destinyHUDPool = PoolManager.GetInstance().GetPool<SpawnPool>( "DestinyHUDPool" );
        }

        return m_destinyHUDPool;
    }

    public SpawnPool GetTargetSetedPool()
    {
        if ( m_targetSetedPool == null )
        {
            m_targetSetedPool = PoolManager.GetInstance().GetPool<SpawnPool> ( "TargetHUDPool" );
        }

        return m_targetSetedPool;
    }

    public BattleHudController GetBattleHUD()
    {
        if ( HUDController == null )
        {
            HUDController = PanelControllerBase.GetPanel<BattleHudController>();
        }

        return HUDController;
    }

    public void SetHero( BaseHero pHero )
    {
        m_baseHero = pHero;
    }

    public BaseHero GetHero()
    {
        return m_baseHero;
    }

    public void SetCanSpawn( bool bState )
    {
        m_bCanSpawn = bState;
    }


    // Hero death callback
    public void OnHeroDeath()
    {
        // The cooldown is read before the hero reference is cleared; the order matters, or the
        // hero's own cooldown would be lost.
        if ( m_baseHero != null ) { m_heroRespawCooldown = m_baseHero.GetRespawnCooldown(); }
        
        m_baseHero = null;
        m_canSpawnHero = false;
        m_hasHeroInScene = false;
        // Resetting to 0 restarts the countdown that Update advances.
        m_currentRespawnTime = 0.0f;
        EventsHelper.HeroKilled();
    }

    public SpawnPool GetSelectedEffectPool()
    {
        if ( m_selectedEffectPool == null )
        {
            m_selectedEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>( "SelectedEffectPool" );
        }

        return m_selectedEffectPool;
    }

    public SpawnPool GetTroopSpawnPool()
    {
        if ( m_spawnTroopPool == null )
        {
            m_spawnTroopPool = PoolManager.GetInstance().GetPool<SpawnPool>( "SpawnTroopPool" );
        }

        return m_spawnTroopPool;
    }

    public SpawnPool GetHeroSpawnPool()
    {
        if ( m_spawnHeroPool == null )
        {
            m_spawnHeroPool = PoolManager.GetInstance().GetPool<SpawnPool>( "SpawnHeroPool" );
        }

        return m_spawnHeroPool;
    }

    public GridManager GetGridManager()
    {
        if (m_gridManager == null)
        {
            m_gridManager = GridManager.GetInstance();
        }

        return m_gridManager;
    }

    /// <summary>
    /// With no enemies the callback runs at once; otherwise the coroutine runs it after every unit
    /// has been handled.
    /// </summary>
    public void ConvertUnitsInOil ( Action delOnFinish = null ) {
        var lEnemies = GameWorld.GetInstance().m_pUnitsManager.GetEnemies();
        if ( lEnemies.Count == 0 ) {
            if ( delOnFinish != null ) {
                delOnFinish();
            }
        }
        else {
            StartCoroutine( KillConvertedEnemy( lEnemies, delOnFinish ) );
        }
    }

    /// <summary>
    /// Enemies are walked from last to first, spread over frames by VelsaniaTimingChecker. The index is
    /// checked again after each yield because the list may shrink while waiting.
    /// </summary>
    protected IEnumerator KillConvertedEnemy ( List<BaseUnity> lEnemiesInScene, Action delOnFinish ) {
        var pTimer = new VelsaniaTimingChecker( 30 );
        // The first unit is handled one frame after the call.
        yield return null;
        for ( var i = lEnemiesInScene.Count - 1; i >= 0; i-- ) {
            if ( pTimer.MayEndFrame() ) {
                yield return null;
            }
            if ( i < 0 || i >= lEnemiesInScene.Count ) {
                continue;
            }
            var pUnity = lEnemiesInScene[i];
            VelsaniaAudioList.GetInstance().Play( "Unit_ConvertToResources" );
            // Only BaseEnemy entries get the effect and are killed; other entries in the list just
            // play the sound.
            if ( pUnity is BaseEnemy ) {
                GetUnitsInOilEffectPool().Spawn<ParticlePoolObject>( pUnity.GetTransform().position, Quaternion.identity );
                pUnity.Kill(null);
                pUnity.IgnoreAnalytics( true );
            }
        }
        if ( delOnFinish != null ) {
            delOnFinish();
        }
    }

    void OnDestroy()
    {
        // Clearing the static lets GetInstance search again, so a destroyed manager is not
        // returned.
        m_pInstance = null;
        
        HUDController = null;

        m_lastHitTransform = null;
        m_highLightUnity = null;
        m_selectionArea = null;
        m_touchPositionHUD = null;

        m_destinyHUDPool = null;
        m_targetSetedPool = null;

        m_spawnerTroop = null;

        if ( m_selectedUnits != null )
        {
            m_selectedUnits.Clear();
        }
        m_selectedUnits = null;
        
        m_baseHero = null;
        m_baseCamera = null;
        m_inputController = null;

        m_spawnPoints = null;
        m_highLightUnity = null;
    }

    public SpawnPool GetUnitsInOilEffectPool ()
    {
        if ( m_unitsInOilEffectPool == null )
        {
            m_unitsInOilEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>( "FX_UnitInOilPool" );
        }

        return m_unitsInOilEffectPool;
    }

    /// <summary>
    /// Applies the same hero-alive state as SpawnHero for a hero spawned elsewhere. It skips
    /// starting the battle during replay playback, and neither spends a hero drop nor records the
    /// hero as used.
    /// </summary>
    public void OnSpawnHero( BaseHero pHero )
    {
        m_bIsSelectingSpawnPoint = false;
        m_canSpawnHero = false;
        m_hasHeroInScene = true;
        m_baseHero = pHero;

        if ( m_baseHero != null && GameModeChanger.IsFighting() && !ReplaySystem.Instance.IsPlaying ) {
            BattleInspector.GetInstance().StartBattle();
        }
        EventsHelper.OnDropHero();
    }

    public bool CanSpawnHero()
    {
        return m_canSpawnHero;
    }

    /// <summary>
    /// Real time ignores Time.timeScale, so the tap and multi-drop timings hold even when game time
    /// is slowed or paused.
    /// </summary>
    protected float GetTime () {
        return Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Troop types are armed without an availability check. The hero goes through OnSelectPlayer,
    /// which may disarm it again.
    /// </summary>
    public void SetEnemySpawn ( EnemyType eEnemy )
    {
        m_selectedSpawnType = eEnemy;
        if (eEnemy == EnemyType.ENEMY_NAE)
        {
            m_bIsSelectingSpawnPoint = false;
        } else {
            m_bIsSelectingSpawnPoint = true;
            if( m_selectedSpawnType == EnemyType.ENEMY_HERO ) {
                OnSelectPlayer();
            }
        }
    }

    public EnemyType GetSelectedEnemy ()
    {
        return m_selectedSpawnType;
    }
}
