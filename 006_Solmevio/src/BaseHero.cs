/*
 * Drives a hero unit: it extends the enemy base class with hero data, skills, experience and
 * level-ups, HUD updates, dash movement, skill interruption, effect pools, sounds and a floating
 * text balloon. Initialize is the main entry: it copies level and experience from the HeroInfo set
 * through SetHeroInfo, runs the base setup, picks side-specific wait times, material colours and
 * selection layers, builds the skill objects and finally binds the player's hero to the battle
 * HUD. Combat flows through TakeDamage, ApplyDamage, CalculateXP and OnLevelUp, each of which
 * refreshes the HUD life bar when the hero is the player's, HUD interaction is on and no replay is
 * running. Other components hook in through the multicast delegates, which are added, removed,
 * cleared and fired in matching groups.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public abstract class BaseHero : BaseEnemy, IBulletShooter, IProgressObject
{
    /// <summary>
    /// Delegate signatures for the hooks that other components register; OnTakeDamageDelegate takes
    /// the damage by ref so a handler can change the amount before it is applied.
    /// </summary>
    public delegate void OnHeroAttackDelegate();
    public delegate void OnBulletHitDelegate( BaseUnity pTarget );
    public delegate void OnTakeDamageDelegate( ref float pDamage, BaseUnity pCauser );
    public delegate void OnKillUnityDelegate( BaseUnity pTarget );
    public delegate void OnFinishDashDelegate();
    public delegate void OnInitializeDelegate();

    protected BaseCamera m_HeroCamera = null;
    protected BaseController m_pInputController = null;

    /// <summary>
    /// Cached battle HUD, filled lazily by GetBattleHUD and only for the player's hero.
    /// </summary>
    private BattleHudController HUDController = null;
    /// <summary>
    /// Hero data that drives level, experience, skills and skin; cleared in OnDeath, so GetHeroInfo
    /// returns null until SetHeroInfo runs again.
    /// </summary>
    private HeroInfo m_playerData = null;
    private SpawnPool m_onLevelUpEffectPool = null;
    /// <summary>
    /// Seek wait time, set per side and context by DefineWaitTime before each goto action ends.
    /// </summary>
    private float SEEK_WAIT_TIME = 3f;
    
    [Header( "BaseHero" )]
    public HeroType m_heroType = HeroType.HERO_NONE;
    /// <summary>
    /// Skill components created by InitializeSkills and parented under a "Skills" child object of
    /// the hero.
    /// </summary>
    private List< BaseSkill > m_lPlayerSkills = null;
    /// <summary>
    /// Flattened cache built once by GetSkillsAll, holding the top-level skills plus any skills
    /// held inside wrapper skills.
    /// </summary>
    protected BaseSkill[] m_vAllSkills = null;
    /// <summary>
    /// False until InitializeSkills has created the skill objects; Initialize sets it back to false
    /// so the next pass looks the skills up again and reuses them instead of creating new ones.
    /// </summary>
    private bool m_bIsSkillInitialized = false;
    
    /// <summary>
    /// Running experience total: seeded from HeroInfo in Initialize and raised by CalculateXP.
    /// </summary>
    public int m_XPOnAttack = 0;
    /// <summary>
    /// Action that was running before a skill interrupted it; OnFinishUsingSkill restores and
    /// restarts it.
    /// </summary>
    public FSM_BaseAction m_prevAction = null;

    public OnHeroAttackDelegate m_onHeroAttackCallback = null;
    public OnBulletHitDelegate m_onBulletHitCallback = null;
    public OnTakeDamageDelegate m_onTakeDamageCallback = null;
    public OnKillUnityDelegate m_onKillUnityCallback = null;
    public OnInitializeDelegate m_onInitializeCallback = null;
    protected bool m_isDashing = false;
    /// <summary>
    /// Dash target and speed set by SetDashTargetPosition and read by GOTOAction while m_isDashing
    /// is true.
    /// </summary>
    protected Vector3 m_dashTargetPosition;
    protected float m_fDashSpeed = 0f;
    public OnFinishDashDelegate m_onFinishDashCallback = null;
    [HideInInspector]
    public ATTACK_TYPE m_lastAttackType = ATTACK_TYPE.BASIC_ATTACK;
    //Search
    private float m_fLastFind = 0;
    //FX Pools
    protected SpawnPool m_hudNormalPool = null;
    protected SpawnPool m_hudSelectedPool = null;
    protected SpawnPool m_currentBulletPool = null;
    protected SpawnPool m_normalBulletPool = null;
    protected SpawnPool m_specialBulletPool = null;
    protected SpawnPool m_pCurrentShootEffectPool = null;
    protected SpawnPool m_pNormalShootEffectPool = null;
    protected SpawnPool m_pSpecialShootEffectPool = null;
    /// <summary>
    /// Splash radius of attacks, kept at zero or above by SetAttackSplashRadius.
    /// </summary>
    protected float m_attackSplashRadius = 0;
    [HideInInspector]
    public int m_iAttackAmount;
    [HideInInspector]
    public int m_iAttackIndex;

    [HideInInspector]
    public bool m_bFinalSlash; //Tesla Ultimate (need only one callback)

    /// <summary>
    /// Floating icon spawned while a talk text is set; m_sTalkBalloon holds the text and is what
    /// the IProgressObject getters report.
    /// </summary>
    protected ObjectProgressIcon    m_pProgressBalloon   = null;
    protected string                m_sTalkBalloon       = null;

    private Transform m_pSkillsParent = null;
    private HeroInfo m_pHeroInfo = null;
    private bool m_bInteractsWithHUD;
    protected float m_fRespawnCooldown = 0f;
    private bool m_bShowLevelInfo = true;
    private bool m_bUpdateHeroShader = true;
    /// <summary>
    /// Seek wait time forced through SetSeekWaitTime; the default -1 sends player heroes down the
    /// first player branch of DefineWaitTime.
    /// </summary>
    private float m_fForceWaitTime = -1f;

    /// <summary>
    /// Marks the unit as a hero and sets the attack divisor to 1 before the base Awake runs.
    /// </summary>
    protected override void Awake()
    {
        m_EnemyType = EnemyType.ENEMY_HERO;
        m_iAttackAmount = 1;
        m_iAttackIndex = -1;

        base.Awake();
    }

    /// <summary>
    /// Builds the HUD ring pools each time the component is enabled; CreateFXPools skips any pool
    /// already made.
    /// </summary>
    void OnEnable()
    {
        CreateFXPools();
    }

    /// <summary>
    /// Binds this hero to the main camera, controller and battle HUD, and fills the HUD's hero
    /// panel, portrait, skills, max HP and life bar. It does nothing for defenders, for heroes with
    /// HUD interaction off, during replays or when no GameWorld exists.
    /// </summary>
    public void InitGUI()
    {
        GameWorld pWorld = GameWorld.GetInstance();

        if( IsPlayersUnit() && m_bInteractsWithHUD && !GameModeChanger.IsReplay() && pWorld != null)
        {
            pWorld.InitializeHero( this );
            SetCurrentCamera( pWorld.GetMainCamera() );
            SetCurrentController( pWorld.GetMainController() );

            GetBattleHUD().SetHero( this );

            GetBattleHUD().SetHeroInfo( GetHeroInfo() );
            GetBattleHUD().SetHeroInfoVisible( true );

            GetBattleHUD().InitializeSkills( this );
            GetBattleHUD().SetHeroPortrait( GetHeroType(), UnitsSkinManager.GetInstance().GetCurrentHeroSkin( GetHeroType() ) );
            GetBattleHUD().SetHeroMaxHP( (int)GetCurrentMaxHealth() );
            GetBattleHUD().SetlifeBarValue( GetHealthPercentage() );
        }
    }

    public override string GetUnityTypeName()
    {
        return GetHeroType().ToString();
    }

    /// <summary>
    /// After the base spawn, the player's hero has its skin refreshed; if a talk balloon text is
    /// already set, StopBehaviours is handed to the Scheduler.
    /// </summary>
    public override void OnSpawn()
    {
        base.OnSpawn();

        if( IsPlayersUnit( ) )
        {
            UnitsSkinManager.GetInstance().UpdateSkin( this );
        }

        if( m_sTalkBalloon != null )
        {
            Scheduler.Execute( StopBehaviours );
        }
    }

    /// <summary>
    /// Drops the hero data and, for the player's HUD hero outside replays, hides the hero panel,
    /// updates the next hero drop and unbinds the hero from the HUD.
    /// </summary>
    public override void OnDeath()
    {
        base.OnDeath();

        m_playerData = null;

        if( IsPlayersUnit() && m_bInteractsWithHUD && !GameModeChanger.IsReplay() )
        {
            GetBattleHUD().SetHeroInfoVisible( false );
            GetBattleHUD().UpdateNextHeroDrop( this );
            GetBattleHUD().SetHero( null );
        }
    }

    /// <summary>
    /// Order matters here: level and experience must come from HeroInfo before base.Initialize
    /// runs, the unit type is set again after it, and InitGUI runs last so the HUD reads finished
    /// health and skills.
    /// </summary>
    public override void Initialize()
    {
        // Forces InitializeSkills, called further down, to search for and reuse the existing skill
        // objects.
        m_bIsSkillInitialized = false;

        if( GetHeroInfo() == null )
        {
            Debug.LogError( "NULL Hero Info!!!" );
        }
        m_EnemyType = EnemyType.ENEMY_HERO;

        if( GetHeroInfo() != null )
        {
            m_XPOnAttack = GetHeroInfo().GetExperience();
            // Both the current level and the unit level take the stored hero level.
            m_currentLevel = m_iUnityLevel = GetHeroInfo().GetLevel();
        }
        m_prevAction = null;

        base.Initialize();
        m_UnityType = UnityType.Player;

        // The player's hero idles for 2 seconds when it has nothing to do, a defender for 0.4
        // seconds; GOTOAction passes this value to FSM_DoNothingAction.
        if( IsPlayersUnit() )
        {
            m_fDonothingDefaultTime = 2f;
        }
        else
        {
            m_fDonothingDefaultTime = 0.4f;
        }

        ExecuteOnInitializeDelegate( );
        UpdateHealthBarView( false );

        ConfigureDefenderMaterial();

        DefineWaitTime();

        // Defender heroes show a level balloon for 6 seconds and use the defender selection layer;
        // the player's hero hides the balloon at once and uses the plain selection layer.
        if( !IsPlayersUnit() && GetHeroInfo() != null)
        {
            if( ShowLevelInfo )
            {
                // The <Level> placeholder gets the stored level plus one, so a stored level of 4
                // shows as 5.
                SetTalkBalloon( Lokaki.GetText( 16 ).Replace( "<Level>", ( GetHeroInfo().GetLevel() + 1 ).ToString() ) );
                DisableBalloon( 6f );
            }

            if( GetSelectionCollider() != null )
            {
                GetSelectionCollider().gameObject.layer = LayerMask.NameToLayer( "SelectionColliderDefender" );
            }
        }
        else
        {
            DisableBalloon( 0f );

            if( GetSelectionCollider() != null )
            {
                GetSelectionCollider().gameObject.layer = LayerMask.NameToLayer( "SelectionCollider" );
            }
        }

        InitializeSkills();
        InitGUI();
    }

    /// <summary>
    /// For defenders, applies the skin from HeroInfo, then sets the rim colour of the renderers;
    /// the HERO_BAD_TESLA type skips both steps because the raw field is checked here, not the
    /// mapped GetHeroType.
    /// </summary>
    private void ConfigureDefenderMaterial()
    {
        if( m_heroType == HeroType.HERO_BAD_TESLA )
        {
            return;
        }

        if( !IsPlayersUnit() && GetHeroInfo() != null )
        {
            UnitsSkinManager.GetInstance().SetHeroSkinType( GetHeroType(), gameObject, GetHeroInfo().GetCurrentSkin(), false );
        }

        SetShaderColorTo( IsPlayersUnit() );
    }

    /// <summary>
    /// Sets a rim colour on every child renderer, inactive ones included, whose shared material has
    /// a _RimColor property, skipping renderers whose name contains "shadow". Nothing happens when
    /// UpdateHeroShader is false.
    /// </summary>
    public void SetShaderColorTo( bool bIsPlayer )
    {
        if( !UpdateHeroShader )
        {
            return;
        }

        Renderer[] vRenderers = gameObject.GetComponentsInChildren<Renderer>( true );
        
        if( vRenderers.Length > 0 )
        {
            for( int i = 0; i < vRenderers.Length; ++i )
            {
                Renderer pRenderer = vRenderers[ i ];

                if( pRenderer.sharedMaterial != null && pRenderer.sharedMaterial.HasProperty( "_RimColor" ) )
                {
                    string sName = pRenderer.name.ToLower();
                    if( sName.Contains( "shadow" ) )
                    {
                        continue;
                    }

                    // Reading Renderer.material gives each renderer its own material instance, so
                    // the shared material stays unchanged. The colour follows IsPlayersUnit():
                    // blue with rim power 2 for the player's hero, red with power 0.5 otherwise.
                    pRenderer.material.SetColor( "_RimColor", IsPlayersUnit() ? new Color( 0f, 0.62f, 1f ) : Color.red );
                    pRenderer.material.SetFloat( "_RimPower", IsPlayersUnit() ? 2f : 0.5f );
                }
            }
        }
        else
        {
            Debug.Log( "No Renderers found in FindMatch hero!" , gameObject);
        }
    }

    /// <summary>
    /// Turns 0-255 channel values into Unity's 0-1 range; 255 becomes 1.0 and 128 becomes about
    /// 0.502.
    /// </summary>
    private Color ToColor( int iR, int iG, int iB, int iA )
    {
        return new Color( ColorToFloat( iR ), ColorToFloat( iG ), ColorToFloat( iB ), ColorToFloat( iA ) );
    }

    private float ColorToFloat( int iColor )
    {
        return iColor / 255f;
    }

    /// <summary>
    /// Controls whether InitGUI, OnDeath, Heal, TakeDamage and OnLevelUp touch the battle HUD.
    /// </summary>
    public void SetHUDInteraction( bool bInteracts )
    {
        m_bInteractsWithHUD = bInteracts;
    }

    /// <summary>
    /// Reads the scale from the hero config of the matching side, player or defender, and logs an
    /// error when no config exists.
    /// </summary>
    public override void SetVisualModel()
    {
        UnitConfig pConfig = GameDataReader.GetHeroConfig( GetHeroType(), IsPlayersUnit() ? UnitConfig.Side.Player : UnitConfig.Side.Defender );

        if( pConfig != null )
        {
            SetScale( pConfig.GetVisualModel().Scale );
        }
        else
        {
            Debug.LogError( GetUnityType() + ".config is null!!", gameObject );
        }
    }

    protected override void UserDefaultEnemyType()
    {
        m_UnityType = UnityType.Player;
    }

    /// <summary>
    /// Creates the normal and selected HUD ring pools with one preloaded object each and parents
    /// them under the shared particles pool.
    /// </summary>
    public virtual void CreateFXPools()
    {
        if( m_hudNormalPool == null )
        {
            GameObject pPrefab = ResourceDefs.GetParticlesPrefab( "FX_HeroHUDNormal" );
            m_hudNormalPool = SpawnPool.Create( pPrefab, "FX_HeroHUDNormalPool", true, 1, 0 );

            m_hudNormalPool.gameObject.transform.parent = UnitsInitializer.GetParticlesPool().transform;
        }

        if( m_hudSelectedPool == null )
        {
            GameObject pPrefab = ResourceDefs.GetParticlesPrefab( "FX_HeroHUDSelected" );
            m_hudSelectedPool = SpawnPool.Create( pPrefab, "FX_HeroHUDSelectedPool", true, 1, 0 );

            m_hudSelectedPool.gameObject.transform.parent = UnitsInitializer.GetParticlesPool().transform;
        }
    }

    protected override UnitConfig GetUnitConfig()
    {
        return GameDataReader.GetHeroConfig( GetHeroType(), IsPlayersUnit() ? UnitConfig.Side.Player : UnitConfig.Side.Defender );
    }

    /// <summary>
    /// Builds the skills once the hero's stats exist; Initialize calls InitializeSkills again and
    /// reuses what was built here.
    /// </summary>
    public override void OnCreate()
    {
        //Only input skills after being instanced all Heroes stats values
        InitializeSkills();
    }

    /// <summary>
    /// Only builds skills when the HeroInfo belongs to the same hero type as this unit, so data
    /// meant for another hero is ignored.
    /// </summary>
    public void InitializeSkills()
    {
        if( GetHeroInfo() != null && GetHeroInfo().GetHeroType() == GetHeroType() )
        {
            HeroInfo.SkillInfo[] vSkillInfos = GetHeroInfo().GetAllSkillInfo();
            InitializeSkills( vSkillInfos );
        }
    }

    /// <summary>
    /// On the first pass each listed skill type reuses a matching object or is instantiated from
    /// its prefab. On later passes existing objects are only looked up. In both cases the skill
    /// gets its level, is initialized with this hero and is parented under the Skills object.
    /// Entries with SKILL_NONE are skipped.
    /// </summary>
    public void InitializeSkills( HeroInfo.SkillInfo[] vSkills )
    {
        if( m_lPlayerSkills == null )
        {
            m_lPlayerSkills = new List< BaseSkill >();
        }

        if( m_pSkillsParent == null )
        {
            m_pSkillsParent = new GameObject( "Skills" ).transform;
            m_pSkillsParent.parent = gameObject.transform;
        }

        for( int i = 0; i < vSkills.Length; i++ )
        {
            SkillType eSkillType = vSkills[ i ].GetSkillType();

            if( eSkillType == SkillType.SKILL_NONE )
            {
                continue;
            }

            int iLvl = vSkills[ i ].GetLevel();
            BaseSkill pBaseSkill = null;

            if( !m_bIsSkillInitialized )
            {
                bool bSkillAlreadyInitilized = false;

                // Looks for an object of the same type so that a pass after Initialize reset the
                // flag does not create a second copy.
                foreach( BaseSkill skill in m_lPlayerSkills )
                {
                    if( skill.GetSkillType() == eSkillType )
                    {
                        pBaseSkill = skill;
                        bSkillAlreadyInitilized = true;
                        break;
                    }
                }

                if( !bSkillAlreadyInitilized )
                {
                    // The prefab path comes from ResourceDefs; the object is only kept when it
                    // carries a BaseSkill component.
                    GameObject pObject = Instantiate( Resources.Load( ResourceDefs.GetSkillPrefab( eSkillType ) ) ) as GameObject;
                    pBaseSkill = pObject.GetComponent< BaseSkill >();
                    if( pBaseSkill )
                    {
                        m_lPlayerSkills.Add( pBaseSkill );
                    }
                }
            }
            else
            {
                foreach( BaseSkill skill in m_lPlayerSkills )
                {
                    if( skill.GetSkillType() == vSkills[ i ].GetSkillType() )
                    {
                        pBaseSkill = skill;
                    }
                }
            }

            // Runs on every pass, so calling this again with new levels updates the levels of
            // skills that already exist.
            pBaseSkill.SetLevel( iLvl );
            pBaseSkill.Initialize( this );
            pBaseSkill.transform.parent = m_pSkillsParent;
        }

        m_bIsSkillInitialized = true;
    }

    public override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Always passes true for bSmooth, so hero animations always blend whatever the caller asks
    /// for.
    /// </summary>
    public override void SetAnimation( string pName, bool bInvokeOnComplete = false, bool bSmooth = true, bool bRandomTime = false )
    {
       base.SetAnimation( pName, bInvokeOnComplete, true, bRandomTime );
    }
    
    public override void ATTACKAction()
    {
        base.ATTACKAction();
    }

    /// <summary>
    /// Picks the next movement action in priority order: a pending dash, an attack when the target
    /// is in range, moving to the seeker's target, and otherwise waiting for
    /// m_fDonothingDefaultTime. Dead heroes do nothing, and any running action is cancelled first.
    /// </summary>
    public override void GOTOAction()
    {
        if( IsDead() )
        {
            return;
        }

        if( FsmAction != null )
        {
            FsmAction.Cancel();
        }

        if( m_isDashing )
        {
            // The dash ends in OnDashActionFinish instead of OnGotoActionFinish, which starts a
            // new search.
            FsmAction = new FSM_DashAction( m_dashTargetPosition, m_fDashSpeed );
            FsmAction.SetOwner( this );
            FsmAction.Execute( OnDashActionFinish );
            return;
        }

        if( m_TargetSeeker.m_eReachWay == REACH_WAY.OBSTACLES || TargetUnity )
        {
            // Half the target's collider radius is added to the range check, so large targets are
            // reached a little sooner.
            if( TargetUnity != null && IsInAttackRange( TargetUnity.GetPosition(), TargetUnity.GetColliderRadius() / 2.0f ) )
            {
                ATTACKAction();
                return;
            }
            FsmAction = new FSM_GotoTargetAction(m_TargetSeeker.Target);
        }
        else if( m_TargetSeeker.HasTarget() )
        {
            FsmAction = new FSM_GotoTargetAction( m_TargetSeeker.Target );
        }
        else
        {
            AddDebug( "Donothing..." );
            FsmAction = new FSM_DoNothingAction( m_fDonothingDefaultTime );
        }
        
        FsmAction.SetOwner( this );
        FsmAction.Execute( OnGotoActionFinish );
    }

    /// <summary>
    /// Starts a skill animation action and keeps the interrupted action in m_prevAction. A second
    /// call with the same animation name while that skill runs re-executes it instead of creating a
    /// new action.
    /// </summary>
    public void USESKILLAction( string pName )
    {
        if( IsDead() )
        {
            return;
        }

        if( FsmAction != null )
        {
            // The action is saved when nothing is stored yet, or when the running action is not a
            // skill, so chained skills do not overwrite the action to return to.
            if( m_prevAction == null || ( m_prevAction != null && FsmAction.m_eActionType != FSM_ACTION_TYPE.USESKILL ) )
            {
                m_prevAction = FsmAction;
            }
        }

        if( FsmAction != null && FsmAction.m_eActionType == FSM_ACTION_TYPE.USESKILL
          && ( ( FSM_SkillAction )FsmAction ).m_sAnimName == pName )
        {
            FsmAction.Execute( OnFinishUsingSkill );
            return;
        }

        FsmAction = new FSM_SkillAction( pName, this );
        FsmAction.Execute( OnFinishUsingSkill );
    }

    public override void DONOTHINGAction()
    {
        base.DONOTHINGAction();
    }

    public void SetSeekWaitTime( float fTime )
    {
        m_fForceWaitTime = fTime;
    }

    /// <summary>
    /// Chooses the seek wait time: defenders use 0.1, a player hero takes the forced value while it
    /// is at or below zero, a hero with a Goal uses 0, and otherwise the server definitions give
    /// the value when they are loaded. In any other case the previous value stays.
    /// </summary>
    private void DefineWaitTime()
    {
        if( !IsPlayersUnit() )
        {
            SEEK_WAIT_TIME = 0.1f;
        }
        else if( m_fForceWaitTime <= 0f )
        {
            SEEK_WAIT_TIME = m_fForceWaitTime;
        }
        else if( Goal != null )
        {
            SEEK_WAIT_TIME = 0f;
        }
        else if( WebServiceHandler.GetInstance() != null && WebServiceHandler.GetInstance().m_ServerDefs != null )
        {
            SEEK_WAIT_TIME = WebServiceHandler.GetInstance().m_ServerDefs.GetSeekWaitTime();
        }
    }

    /// <summary>
    /// Recomputes the wait time before the base class handles the end of the goto action, so the
    /// base reads the current value.
    /// </summary>
    public override void OnGotoActionFinish()
    {
        DefineWaitTime();
        base.OnGotoActionFinish();
    }

    public override void OnFinishAttackAction()
    {
        base.OnFinishAttackAction();
    }

    public override void OnFinishDoNothingAction()
    {
        base.OnFinishDoNothingAction();
    }

    /// <summary>
    /// Assumes an action is running; it finishes it, and the finish callback of that action runs.
    /// </summary>
    public void FinishCurrentAction()
    {
        FsmAction.Finish();
    }

    /// <summary>
    /// Cancels the skill action and resumes the action saved by USESKILLAction by restarting it;
    /// with nothing saved the hero is left without an action and only a debug note is written.
    /// </summary>
    public void OnFinishUsingSkill()
    {
        if( FsmAction != null )
        {
            FsmAction.Cancel();
        }

        FsmAction = m_prevAction;
        m_prevAction = null;

        if( FsmAction != null )
        {
            FsmAction.Restart();
        }
        else
        {
            AddDebug( "Has NO ACTION to continue" );
        }
    }

    /// <summary>
    /// Target of a name-based Invoke; OnFinishSearchAction cancels any call still pending.
    /// </summary>
    private void DofindAction()
    {
        FINDAction();
    }

    public override void OnFinishSearchAction()
    {
        base.CancelInvoke( "DofindAction" );
        base.OnFinishSearchAction();
    }

    /// <summary>
    /// After a dash, a hero with a Goal drops any saved action and searches toward the goal's
    /// target; otherwise it starts an open search.
    /// </summary>
    public void OnDashActionFinish()
    {
        if( Goal != null )
        {
            if( m_prevAction != null )
            {
                m_prevAction.Cancel();
                m_prevAction = null;
            }

            if( Goal != null )
            {
                FINDAction( Goal.GetTarget() );
            }
        }
        else
        {
            FINDAction();
        }
    }

    /// <summary>
    /// Left empty on purpose so heroes do not react to enemies entering range through the base
    /// behaviour.
    /// </summary>
    public override void OnEnemyEnterInAttackRange( BaseUnity pEnemy )
    {
    }

    /// <summary>
    /// Splits the damage by m_iAttackAmount before the base applies it; with an amount of 3, a 90
    /// damage hit deals 30. The damage-applied delegate fires only for basic attacks, and the last
    /// attack type is kept for later reads.
    /// </summary>
    public override float ApplyDamage( BaseUnity pTarget, float fDamage, Vector3 pHitPoint, DamageType eDamageType, ATTACK_TYPE eAttackType )
    {
        m_lastAttackType = eAttackType;

        float fResult = base.ApplyDamage( pTarget, fDamage / (float)m_iAttackAmount, pHitPoint, eDamageType, eAttackType );
        m_iAttackAmount = 1; //Reset

        switch( eAttackType )
        {
            case ATTACK_TYPE.BASIC_ATTACK:
                ExecuteOnApplyDamageDelegate( fResult );
                break;

            case ATTACK_TYPE.SKILL_ATTACK:
                break;
        }
        return fResult;
    }

    public override void Heal( float pHeal, BaseUnity pHealer )
    {
        base.Heal( pHeal, pHealer );

        if( IsPlayersUnit() && m_bInteractsWithHUD && !GameModeChanger.IsReplay() )
            GetBattleHUD().SetlifeBarValue( GetHealthPercentage() );
    }

    /// <summary>
    /// Adds experience from a hit: the damage is negated, scaled by a factor that depends on the
    /// target's type and whether it died, and multiplied by the target's level plus one. Example:
    /// pDam of -100 on a living tower of level 2 gives 100 × 0.3 × 3 = 90 points. Barriers give
    /// nothing.
    /// </summary>
    public void CalculateXP( BaseUnity pTarget, float pDam )
    {
        float fFactor = 0f;
        int iLevel = pTarget.GetLevel();
        bool bTargetDead = false;

        if( pTarget.IsDead() )
        {
            bTargetDead = true;
        }

        if( pTarget.GetUnityType() == UnityType.Barrier )
        {
            fFactor = 0f;
        }
        else
        {
            switch( pTarget.GetUnityType() )
            {
                case UnityType.Tower:
                    if( bTargetDead )
                    {
                        fFactor = 0.55f;
                    }
                    else
                    {
                        fFactor = 0.3f;
                    }
                break;

                case UnityType.BaseUnity:
                    if( bTargetDead )
                    {
                        fFactor =  0.55f;
                    }
                    else
                    {
                        fFactor = 0.3f;
                    }
                break;

                default:
                    if( bTargetDead )
                    {
                        fFactor = 0.45f;
                    }
                    else
                    {
                        fFactor = 0.2f;
                    }
                break;
            }
        }

        // The cast to int truncates toward zero, so fractions of a point are dropped.
        int iBonus = (int)( -pDam * fFactor * ( iLevel + 1 ) );
        m_XPOnAttack += iBonus;

        // The level-up threshold comes from the hero type and the level stored in HeroInfo;
        // reaching or passing it triggers one level-up per call.
        float fNextLevelExp = ExperienceSystem.GetLevelExp( GetHeroInfo().GetHeroType(), GetHeroInfo().GetLevel() );

        if( m_XPOnAttack >= fNextLevelExp )
        {
            OnLevelUp();
        }
    }

    /// <summary>
    /// Raises the level by one, writes it back to HeroInfo, plays the level-up effect attached to
    /// the hero, restores full health, refreshes the HUD values and plays the level-up sound.
    /// </summary>
    public void OnLevelUp()
    {
        m_currentLevel = m_currentLevel + 1;
        GetHeroInfo().SetLevel( m_currentLevel );

        ParticlePoolObject pLevelUpTemp = GetLevelUpEffectPool().Spawn< ParticlePoolObject >( GetTransform().position, Quaternion.identity, GetTransform() );
        pLevelUpTemp.GetTransform().parent = GetTransform();
        pLevelUpTemp.GetTransform().rotation = GetTransform().rotation;

        SetHealth( GetMaxHealth(), true );

        if( IsPlayersUnit() && m_bInteractsWithHUD && !GameModeChanger.IsReplay() )
        {
            GetBattleHUD().SetlifeBarValue( GetHealthPercentage() );
            GetBattleHUD().SetHeroMaxHP( (int)GetCurrentMaxHealth() );
        }

        VelsaniaAudioList.GetInstance().Play( "Hero_LevelUp" );
    }

    /// <summary>
    /// Invincible heroes take nothing from negative amounts. Otherwise registered handlers may
    /// change the amount by ref before the base class applies it, and the player's HUD life bar is
    /// refreshed afterwards.
    /// </summary>
    public override float TakeDamage( float fDamage, Vector3 pHitPoint, DamageType eDamageType, ATTACK_TYPE pAttackType, BaseUnity pDamageCauser )
    {
        if( IsInvencible() && fDamage < 0 )
        {
            return 0;
        }

        float fReducedAmount = fDamage;

        if( m_IsInvencible && fReducedAmount < 0 )
        {
            fReducedAmount = 0;
        }

        ExecuteOnTakeDamageDelegate( ref fReducedAmount, pDamageCauser );

        fDamage = base.TakeDamage( fReducedAmount, pHitPoint, eDamageType, pAttackType, pDamageCauser );

        if( IsPlayersUnit() && m_bInteractsWithHUD && !GameModeChanger.IsReplay() )
            GetBattleHUD().SetlifeBarValue( GetHealthPercentage() );

        return fDamage;
    }

    /// <summary>
    /// Besides the base attributes, keeps the unit's cooldown as the respawn cooldown that
    /// GetRespawnCooldown returns.
    /// </summary>
    public override void LoadAttributes( UnitData pData )
    {
        base.LoadAttributes( pData );
        m_fRespawnCooldown = pData.GetCooldown();
    }

    /// <summary>
    /// After the base kill, the player's hero reports its death to the troops manager, and the
    /// normal HUD rings are despawned.
    /// </summary>
    public override void Kill( Transform pDamageCauser )
    {
        base.Kill( pDamageCauser );

        if( IsPlayersUnit() )
        {
            TroopsManager.GetInstance().OnHeroDeath();
        }

        if( GetHUDNormalPool() != null )
        {
            GetHUDNormalPool().DespawnAll();
        }
    }

    public override void OnKillUnity( BaseUnity pUnity )
    {
        base.OnKillUnity( pUnity );
        ExecuteOnKillUnityDelegate( pUnity );
    }
    
    public virtual void OnBulletHit( BaseBullet.BULLET_HIT_INFO hitInfo )
    {

    }

    /// <summary>
    /// Called from the attack animation; the hero attack delegate only fires when m_bFinalSlash is
    /// set.
    /// </summary>
    public virtual void OnAnimAttackTriggered()
    {
        ExecuteOnHeroAttackDelegate();
    }

    public virtual void OnSpecialAnimAttack()
    {

    }

    /// <summary>
    /// Assumes an input controller has been assigned; it toggles the component's enabled flag.
    /// </summary>
    public void SetPlayerControl( bool bActive )
    {
        m_pInputController.enabled = bActive;
    }
    
    public void SetCurrentCamera( BaseCamera pCamera )
    {
        m_HeroCamera = pCamera;
    }

    /// <summary>
    /// HERO_BAD_TESLA is reported as HERO_TESLA, so configs, skins, sounds and HeroInfo checks
    /// treat both as one hero type.
    /// </summary>
    public HeroType GetHeroType()
    {
        if( m_heroType == HeroType.HERO_BAD_TESLA )
        {
            return HeroType.HERO_TESLA;
        }

        return m_heroType;
    }

    /// <summary>
    /// Returns null for defenders; for the player's hero it finds the panel once and caches it.
    /// </summary>
    public BattleHudController GetBattleHUD()
    {   
        if( !IsPlayersUnit() )
        {
            return null;
        }

        if( HUDController == null )
        {
            HUDController = PanelControllerBase.GetPanel< BattleHudController >();
        }

        return HUDController;
    }

    public HeroInfo GetHeroInfo()
    {
        return m_playerData;
    }

    /// <summary>
    /// Assumes pInfo is not null; it overwrites the hero type and current level, so call it before
    /// Initialize.
    /// </summary>
    public void SetHeroInfo( HeroInfo pInfo )
    {
        m_playerData = pInfo;
        m_heroType = pInfo.GetHeroType();
        m_currentLevel = ( int )pInfo.GetLevel();
    }

    /// <summary>
    /// Fetched lazily on the first level-up and kept for later ones.
    /// </summary>
    public SpawnPool GetLevelUpEffectPool()
    {
        if( m_onLevelUpEffectPool == null )
        {
            m_onLevelUpEffectPool = DorvenexPools.GetPoolParticle( "FX_HeroLevelUp" );
        }

        return m_onLevelUpEffectPool;
    }
    
    public int GetXPAmount()
    {
        return m_XPOnAttack;
    }

    public void SetBuilding( bool bBuilding )
    {
    }

    #region HeroAttackDelegate
    public void AddOnHeroAttackDelegate( OnHeroAttackDelegate pCallback )
    {
        m_onHeroAttackCallback += pCallback;
    }

    public void RemoveHeroAttackDelegate( OnHeroAttackDelegate pCallback )
    {
        m_onHeroAttackCallback -= pCallback;
    }

    public void ClearOnHeroAttackDelegate()
    {
        m_onHeroAttackCallback = null;
    }

    /// <summary>
    /// Runs the registered callbacks only while m_bFinalSlash is true; the optional clear happens
    /// either way.
    /// </summary>
    public void ExecuteOnHeroAttackDelegate( bool pClearDelegate = false )
    {
        if( m_onHeroAttackCallback != null && m_bFinalSlash )
        {
            m_onHeroAttackCallback.Invoke();
        }

        if( pClearDelegate )
        {
            ClearOnHeroAttackDelegate();
        }
    }
    #endregion

    #region BulletHitDelegate
    public void AddOnBulletHitDelegate( OnBulletHitDelegate pCallback )
    {
        m_onBulletHitCallback += pCallback;
    }

    public void RemoveOnBulletHitDelegate( OnBulletHitDelegate pCallback )
    {
        m_onBulletHitCallback -= pCallback;
    }

    public void ClearOnBulletHitCallback()
    {
        m_onBulletHitCallback = null;
    }

    /// <summary>
    /// Invokes all registered hit callbacks with the target, then clears them if asked.
    /// </summary>
    public void ExecuteOnBulletHitDelegate( BaseUnity pTarget, bool pClearDelegate = false )
    {
        if( m_onBulletHitCallback != null )
        {
            m_onBulletHitCallback( pTarget );
        }

        if( pClearDelegate )
        {
            m_onBulletHitCallback = null;
        }
    }
    #endregion

    #region TakeDamageDelegate
    public void AddOnTakeDamageDelegate( OnTakeDamageDelegate pCallback )
    {
        m_onTakeDamageCallback += pCallback;
    }

    public void RemoveOnTakeDamageDelegate( OnTakeDamageDelegate pCallback )
    {
        m_onTakeDamageCallback -= pCallback;
    }

    public void ClearOnHeroTakeDamageDelegate()
    {
        m_onTakeDamageCallback = null;
    }

    /// <summary>
    /// Handlers run in the order they were added, and each sees the amount as left by the handler
    /// before it.
    /// </summary>
    public void ExecuteOnTakeDamageDelegate( ref float pDamage, BaseUnity pCauser, bool pClearDelegate = false )
    {
        if( m_onTakeDamageCallback != null )
        {
            m_onTakeDamageCallback( ref pDamage, pCauser );
        }

        if( pClearDelegate )
        {
            m_onTakeDamageCallback = null;
        }
    }
    
    #endregion

    #region KillDelegate
    public void AddOnKillUnityDelegate( OnKillUnityDelegate pCallback )
    {
        m_onKillUnityCallback += pCallback;
    }

    public void RemoveOnKillUnityDelegate( OnKillUnityDelegate pCallback )
    {
        m_onKillUnityCallback -= pCallback;
    }

    public void ClearOnKillUnityDelegate()
    {
        m_onKillUnityCallback = null;
    }

    public void ExecuteOnKillUnityDelegate( BaseUnity pTarget, bool pClearDelegate = false )
    {
        if( m_onKillUnityCallback != null )
        {
            m_onKillUnityCallback( pTarget );
        }

        if( pClearDelegate )
        {
            m_onKillUnityCallback = null;
        }
    }

    #endregion

    #region Dash
    public void AddOnFinishDashDelegate( OnFinishDashDelegate pCallback )
    {
        m_onFinishDashCallback += pCallback;
    }

    public void ClearOnFinishDashCallback()
    {
        m_onFinishDashCallback = null;
    }

    /// <summary>
    /// One-shot: the dash callbacks are always cleared after they run, so they must be added again
    /// before each dash.
    /// </summary>
    public void ExecuteOnFinishDashDelegate()
    {
        if( m_onFinishDashCallback != null )
        {
            m_onFinishDashCallback();
        }

        ClearOnFinishDashCallback();
    }
    #endregion

    #region Initaialize Delegate

    public void AddOnInitializeDelegate( OnInitializeDelegate pCallback )
    {
        m_onInitializeCallback += pCallback;
    }

    public void RemoveOnInitializeDelegate( OnInitializeDelegate pCallback )
    {
        m_onInitializeCallback -= pCallback;
    }

    public void ClearOnInitializeDelegate()
    {
        m_onInitializeCallback = null;
    }

    /// <summary>
    /// Fired from Initialize without clearing, so handlers run again on each later initialization.
    /// </summary>
    public void ExecuteOnInitializeDelegate( bool pClearDelegate = false )
    {
        if( m_onInitializeCallback != null )
        {
            m_onInitializeCallback();
        }

        if( pClearDelegate )
        {
            ClearOnInitializeDelegate();
        }
    }
    #endregion

    /// <summary>
    /// Drops references so the destroyed hero no longer holds the camera, controller, HUD, data,
    /// pool or skills.
    /// </summary>
    void OnDestroy()
    {
        m_HeroCamera = null;
        m_pInputController = null;
        HUDController = null;
        m_playerData = null;
        m_onLevelUpEffectPool = null;
        m_lPlayerSkills = null;
    }

    /// <summary>
    /// Movement orders are ignored while a skill is in use; the tutorial step is marked finished in
    /// both cases.
    /// </summary>
    public override void SetDestination( BaseUnity pTarget, Vector3 pPosition )
    {
        if( GetCurrentActionType() != FSM_ACTION_TYPE.USESKILL )
        {
            base.SetDestination( pTarget, pPosition );
        }
        TutorialFirstSteps.Finish( "InstructionsMoveTroop_HeroAttackMainHall" );
    }

    /// <summary>
    /// GOTOAction checks this flag to start a dash; SetDashTargetPosition should supply the target
    /// and speed first.
    /// </summary>
    public void SetIsDashing( bool pState )
    {
        m_isDashing = pState;
    }

    public void SetDashTargetPosition( Vector3 pPosition, float fSpeed )
    {
        m_dashTargetPosition = pPosition;
        m_fDashSpeed = fSpeed;
    }

    public bool GetIsDashing()
    {
        return m_isDashing;
    }

    public virtual void SetCurrentBulletPool( SpawnPool pPool )
    {
        m_currentBulletPool = pPool;
    }

    public virtual void SetCurrentMuzzleEffectPool( SpawnPool pPool )
    {
        m_pCurrentShootEffectPool = pPool;
    }

    /// <summary>
    /// Falls back to the normal bullet pool until a subclass or caller sets another pool.
    /// </summary>
    public virtual SpawnPool GetCurrentBulletPool()
    {
        if( m_currentBulletPool == null )
        {
            m_currentBulletPool = GetNormalBulletPool();
        }

        return m_currentBulletPool;
    }

    public virtual SpawnPool GetNormalBulletPool()
    {
        if( m_normalBulletPool == null )
        {
            m_normalBulletPool = DorvenexPools.GetPoolParticle( "PhantomBullet" );
        }
        return m_normalBulletPool;
    }

    /// <summary>
    /// Reports true only until the normal bullet pool has been fetched or assigned; calling
    /// GetNormalBulletPool, or GetCurrentBulletPool with no current pool set, turns the result to
    /// false.
    /// </summary>
    public bool IsMelee()
    {
        if ( m_normalBulletPool == null )
        {
            return true;
        }

        return false;
    }
    public virtual SpawnPool GetSpecialBulletPool()
    {
        if( m_specialBulletPool == null )
        {
            m_specialBulletPool = DorvenexPools.GetPoolParticle( "PhantomSpecialBullet" );
        }

        return m_specialBulletPool;
    }

    /// <summary>
    /// Falls back to the normal muzzle pool when no current muzzle pool is set.
    /// </summary>
    public virtual SpawnPool GetCurrentMuzzlePool()
    {
        if( m_pCurrentShootEffectPool == null )
        {
            m_pCurrentShootEffectPool = GetNormalMuzzlePool();
        }

        return m_pCurrentShootEffectPool;
    }

    public virtual SpawnPool GetNormalMuzzlePool()
    {
        if( m_pNormalShootEffectPool == null )
        {
            m_pNormalShootEffectPool = DorvenexPools.GetPoolParticle( "FX_IronLady_ShotFlashEffect" );
        }

        return m_pNormalShootEffectPool;
    }

    public virtual SpawnPool GetSpecialMuzzlePool()
    {
        if( m_pSpecialShootEffectPool == null )
        {
            m_pSpecialShootEffectPool = DorvenexPools.GetPoolParticle( "Hero02/FX_IronLady_SpecialShotFlashEffect" );
        }

        return m_pSpecialShootEffectPool;
    }

    /// <summary>
    /// Negative radii are stored as 0.
    /// </summary>
    public virtual void SetAttackSplashRadius( float pRadius )
    {
        if( pRadius < 0 )
        {
            pRadius = 0;
        }

        m_attackSplashRadius = pRadius;
    }

    public float GetAttackSplashRadius()
    {
        return m_attackSplashRadius;
    }

    /// <summary>
    /// Swaps the HUD ring: selection despawns the normal rings and spawns a selected ring with a
    /// selection sound, and deselection does the opposite. The ring sits at the hero's position,
    /// raised by a tenth of the collider's Y radius when a collider exists, and follows the hero as
    /// its child.
    /// </summary>
    public override void EnableHUD( bool bEnable )
    {
        Vector3 pPos = GetTransform().position;

        if( GetCollider() != null )
        {
            pPos.y += GetColliderRadiusY() * .1f;
        }

        if( bEnable == true )
        {
            GetHUDNormalPool().DespawnAll();
            Transform pTempHUD = GetHUDSelectedPool().Spawn< Transform >( pPos, Quaternion.identity, GetTransform() );
            pTempHUD.parent = GetTransform();

            PlaySound( ENEMIES_SOUND_LIST.SELECTED );
        }
        else
        {
            GetHUDSelectedPool().DespawnAll();
            Transform pTempHUD = GetHUDNormalPool().Spawn< Transform >( pPos, Quaternion.identity, GetTransform() );
            pTempHUD.parent = GetTransform();
        }
    }

    /// <summary>
    /// Lazy fallback in case CreateFXPools has not run.
    /// </summary>
    protected virtual SpawnPool GetHUDNormalPool()
    {
        if( m_hudNormalPool == null )
        {
            m_hudNormalPool = DorvenexPools.GetPoolParticle( "FX_HeroHUDNormal" );
        }

        return m_hudNormalPool;
    }

    protected virtual SpawnPool GetHUDSelectedPool()
    {
        if( m_hudSelectedPool == null )
        {
            m_hudSelectedPool = DorvenexPools.GetPoolParticle( "FX_HeroHUDSelected" );
        }

        return m_hudSelectedPool;
    }

    /// <summary>
    /// Builds the sound name from the hero type without "hero_", the sound enemy type without
    /// "enemy_" and the sound type, all in lower case, joined by dashes. Numbered clips from 1
    /// upward are loaded until one fails or iAmount is reached. With iAmount 3 and clip 3 missing,
    /// the entry records 2 clips. Nothing loads outside play mode or when clip 1 already exists.
    /// </summary>
    public override void LoadSound( ENEMIES_SOUND_LIST eSoundType, int iAmount, float fSoundCooldown = 0.2f )
    {
        if( !Application.isPlaying )
        {
            return;
        }

        UnitSound pSound = null;

        if( pSound == null )
        {
            string sUnit = m_SoundsOfEnemyType.ToString().ToLower();
            sUnit = sUnit.Replace( "enemy_", string.Empty );
            sUnit = sUnit + "-" + eSoundType.ToString().ToLower();

            string sHero = GetHeroType().ToString().ToLower();
            sHero = sHero.Replace( "hero_", string.Empty );

            sUnit = sHero + "-" + sUnit;

            // An existing first clip means this set was loaded before, so no second entry is
            // added.
            if( VelsaniaAudioList.GetInstance().GetAudioByName( sUnit + "1" ) != null )
            {
                return;
            }

            int iLast = 0;
            for( int i = 0; i < iAmount; i++ )
            {
                if( !LoadSound( sUnit + ( i + 1 ) ) )
                {
                    break;
                }
                iLast = i + 1;
            }

            if( iLast > 0 )
            {
                if( m_pSoundTest == null )
                {
                    m_pSoundTest = new List< UnitSound >();
                }
                m_pSoundTest.Add( new UnitSound( eSoundType, m_SoundsOfEnemyType, iLast, GetUnityTypeName(), sUnit, fSoundCooldown ) );
            }
        }
    }

    /// <summary>
    /// Finds the recorded sound set by sound type, sound enemy type and unit type name; returns
    /// null when none matches.
    /// </summary>
    protected override UnitSound GetSoundTest( ENEMIES_SOUND_LIST eSoundType )
    {
        if( m_pSoundTest != null )
        {
            {
                for( int i = 0; i < m_pSoundTest.Count; i++ )
                {
                    UnitSound pSound = m_pSoundTest[ i ];

                    if( pSound != null &&
                      pSound.m_eSoundType == eSoundType &&
                      pSound.m_eEnemyType == m_SoundsOfEnemyType &&
                      pSound.m_sUnitTypeName == GetUnityTypeName() )
                    {
                        return pSound;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Showing spawns the icon once and points it at this hero, offset by the hero's height plus 10
    /// units up. Hiding despawns the icon and also clears the talk text. Nothing happens if the
    /// icon pool is missing.
    /// </summary>
    protected void SetProgressBalloonVisible( bool bVisible )
    {
        SpawnPool pPool = DorvenexPools.GetObjectProgressIconPool();

        if( pPool == null )
        {
            return;
        }
                 
        if( bVisible )
        {
            if( m_pProgressBalloon == null )
            {
                m_pProgressBalloon = pPool.Spawn<ObjectProgressIcon >();
                if( m_pProgressBalloon != null )
                {
                    m_pProgressBalloon.SetTarget( this );
                    m_pProgressBalloon.SetPreOffset( GetHeightAsVector3() );
                    m_pProgressBalloon.SetOffset( new Vector3( 0, 10f, 0 ) );
                }
            }
        }
        else if( m_pProgressBalloon != null )
        {
            pPool.Despawn( m_pProgressBalloon.gameObject );
            m_pProgressBalloon.SetTarget( null );
            m_pProgressBalloon = null;
            m_sTalkBalloon = null;
        }
    }

    public void DisableBalloon()
    {
        DisableBalloon( 0f );    
    }

    /// <summary>
    /// A positive delay schedules the hiding by name through Invoke; zero or less hides the balloon
    /// at once.
    /// </summary>
    public void DisableBalloon( float fTime )
    {
        if( fTime > 0f )
        {
            Invoke( "DisableBalloon", fTime );
        }
        else
        {
            SetTalkBalloon( null );
        }
    }
    /// <summary>
    /// A null text hides the balloon; any other text shows it and is returned by GetStateText.
    /// </summary>
    public void SetTalkBalloon( string sText )
    {
        m_sTalkBalloon = sText;

        if( sText == null )
        {
            SetProgressBalloonVisible( false );
        }
        else
        {
            SetProgressBalloonVisible( true );
        }
    }

    /// <summary>
    /// Returns 0 while a talk text is set and -1 otherwise; GetProgressTotalTime follows the same
    /// rule.
    /// </summary>
    public long GetProgressRemainingTick()
    {
        if( m_sTalkBalloon != null )
        {
            return 0;
        }
        else
        {
            return -1;
        }

    }

    public long GetProgressTotalTime()
    {
        if( m_sTalkBalloon != null )
        {
            return 0;
        }
        else
        {
            return -1;
        }
    }

    public string GetStateText()
    {
        return m_sTalkBalloon;
    }

    public bool ShowProgress()
    {
        return false;
    }

    /// <summary>
    /// Editor only: after the base scan, takes the first child transform, in hierarchy order, whose
    /// name contains both "shoot" and "pos" as the attack position. For HERO_IRONLADY a name
    /// containing "bookpage" also counts, so whichever matching transform comes first wins.
    /// </summary>
    public override void ScanModel()
    {
        if( !Application.isEditor )
        {
            return;
        }

        base.ScanModel();
        Transform[] vTransforms = gameObject.GetComponentsInChildren< Transform >( true );

        for( int iCount = 0; iCount < vTransforms.Length; ++iCount )
        {
            string sName = vTransforms[ iCount ].name.ToLower();

            if( sName.Contains( "shoot" ) && sName.Contains( "pos" ) )
            {
                m_attackPosition = vTransforms[ iCount ];
                break;
            }
            else if( GetHeroType() == HeroType.HERO_IRONLADY )
            {
                if( sName.Contains("bookpage") )
                {
                    m_attackPosition = vTransforms[ iCount ];
                    break;
                }
            }
        }
    }

    public bool ShowLevelInfo
    {
        get { return m_bShowLevelInfo; }
        set { m_bShowLevelInfo = value; }
    }

    public bool UpdateHeroShader
    {
        get { return m_bUpdateHeroShader; }
        set { m_bUpdateHeroShader = value; }
    }

    public List< BaseSkill > GetSkills()
    {
        return m_lPlayerSkills;
    }

    /// <summary>
    /// Built on the first call and then cached, so skills added after that call are not included.
    /// Wrapper skills appear before the skills they hold.
    /// </summary>
    public BaseSkill[] GetSkillsAll()
    {
        List< BaseSkill > pSkillTotal = new List< BaseSkill >( 6 );

        if( m_vAllSkills == null )
        {
            if( m_lPlayerSkills != null && m_lPlayerSkills.Count > 0 )
            {
                for( int i = 0; i < m_lPlayerSkills.Count; ++i )
                {
                    BaseSkill pSkill = m_lPlayerSkills[i];

                    if( pSkill != null )
                    {
                        pSkillTotal.Add( pSkill );

                        if( pSkill is SkillWrapperBase )
                        {
                            SkillWrapperBase skillWrapper = ( SkillWrapperBase )pSkill;
                            pSkillTotal.AddRange( skillWrapper.GetSkills() );
                        }
                    }
                }

                m_vAllSkills = pSkillTotal.ToArray();
            }

            m_vAllSkills = pSkillTotal.ToArray();
        }

        return m_vAllSkills;
    }

    /// <summary>
    /// Assumes the skill list exists; it returns the first top-level skill of the given type,
    /// without looking inside wrappers.
    /// </summary>
    public BaseSkill GetSkill( SkillType eSkill )
    {
        foreach( BaseSkill pSkill in GetSkills() )
        {
            if( pSkill.GetSkillType() == eSkill )
            {
                return pSkill;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first top-level skill of type T, or the first skill of type T inside a wrapper,
    /// checking in list order; null when none is found.
    /// </summary>
    public T GetSkill< T >() where T : BaseSkill
    {
        T pResult = null;

        if( m_lPlayerSkills != null )
        {
            for( int i = 0; i < m_lPlayerSkills.Count; ++i )
            {
                if( pResult != null)
                {
                    break;
                }

                var pSkill = m_lPlayerSkills[ i ];

                if( m_lPlayerSkills[ i ] is T )
                {
                    pResult = ( T )m_lPlayerSkills[ i ];
                }
                else if( pSkill is SkillWrapperBase )
                {
                    SkillWrapperBase skillWrapper = ( SkillWrapperBase )pSkill;
                    BaseSkill[] vSkills = skillWrapper.GetSkills();

                    for( int j = 0; j < vSkills.Length; ++j )
                    {
                        if( vSkills[ j ] is T )
                        {
                            pResult = ( T )vSkills[ j ];
                            break;
                        }
                    }
                }            
            }
        }

        return pResult;
    }

    public void SetSkillsToTutorial()
    {
        foreach( var skill in GetSkills() )
        {
            skill.SetTutorialSettings();
        }
    }

    public override void OnDespawn()
    {
        base.OnDespawn();
    }
    /// <summary>
    /// Plays a one-off animation only while the hero is doing nothing: it cross-fades over 0.1
    /// seconds and queues the current animation so it resumes afterwards. A missing clip is logged
    /// and skipped.
    /// </summary>
    public void AnimateOnce( string sAnim )
    {
        if( GetCurrentActionType() != FSM_ACTION_TYPE.DONOTHING )
        {
            return;
        }

        AnimationClip pClip = GetAnimation().GetClip( sAnim );

        if( pClip == null )
        {
            Debug.LogError( "Didn't find animation to play [" + sAnim + "]" );
            return;
        }

        GetAnimation().CrossFade( sAnim, .1f );
        GetAnimation().PlayQueued( m_sCurrentAnimationName );
    }

    public float GetRespawnCooldown()
    {
        return m_fRespawnCooldown;
    }

    /// <summary>
    /// Explicit IProgressObject member that exposes the component's own transform.
    /// </summary>
    Transform IProgressObject.transform
    {
        get
        {
            return transform;
        }
    }
}
