#pragma warning disable 162
#pragma warning disable 219
#pragma warning disable 414

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Enums.Extensions;
using Velsania.Tween;
using Pathfinding;

/// <summary>
/// Base enemy.
/// </summary>
[DefineInFile("Base Enemy")]
public class BaseEnemy : BaseCharacter, IPoolObject, IControllerInputReceiver
{
    /// <summary>
    /// Listeners receive the damage value and the unit's current TargetUnity when
    /// ExecuteOnApplyDamageDelegate runs.
    /// </summary>
    public delegate void OnApplyDamageDelegate(float pDamage, BaseUnity pTarget);

    /// <summary>
    /// Shared by the finish-GOTO and reach-goal listener lists; the argument is always the enemy
    /// whose callback fired.
    /// </summary>
    public delegate void OnFinishGOTODelegate(BaseEnemy pEnemy);

    /// <summary>
    /// Called with the hit details from the ExecuteOnTakeDamageDelegate override below.
    /// </summary>
    public delegate void OnTakeDamageDelegate(HitDamageInfo pHitInfo);

    [Header("BaseEnemy")] public BaseAttack m_AttackComponent;

    public bool m_bDebug = false;
    public bool m_bDebugSeek = false;
    /// <summary>
    /// When true, GOTOAction, ATTACKAction, FINDAction, OnGotoActionFinish and (outside replays)
    /// OnFinishAttackAction return without changing the action; StopBehaviours sets it and
    /// BackBehaviour or Initialize clear it.
    /// </summary>
    public bool m_bBehaviourStopped = false;

    /// <summary>
    /// Overwritten by Initialize to the opposite of IsPlayersUnit, so an inspector value only
    /// survives until initialization.
    /// </summary>
    public bool m_CanJumpObstables = false;

    public bool m_IsDefender = false;

    /// <summary>
    /// Exploding units attack with FSM_ExplodeAction, and on death they start an explosion before
    /// they enter DYING (see SetState).
    /// </summary>
    public bool m_CanExplodeObstables = false;

    public EnemyType m_EnemyType = EnemyType.ENEMY_BINITH;

    /// <summary>
    /// NONE means "same as m_EnemyType"; Start fills it in, and sound names and the shared sound
    /// lookup use this value, so one type can reuse another type's sounds.
    /// </summary>
    public EnemyType m_SoundsOfEnemyType = EnemyType.NONE;

    //ExplosionAction
    public Transform m_ExplosionPosition = null;

    public Transform m_RootTransform = null;

    public bool m_seekOnInitialize = true;

    /// <summary>
    /// Static, so every enemy shares one registry of loaded sound groups; an entry is added once
    /// per sound type and enemy type, when its first variation was not yet registered.
    /// </summary>
    public static List<UnitSound> m_pSoundTest = new List<UnitSound>();
    /// <summary>
    /// Duration given to FSM_DoNothingAction when GOTOAction finds no target and when
    /// DONOTHINGAction runs.
    /// </summary>
    protected float m_fDonothingDefaultTime = 10.0f;

    private SpawnPool m_takeDamagePool = null;

    /// <summary>
    /// The single running FSM action; replaced only after Cancel is called on the old one, except
    /// in DoHitEffectAction, which stashes it instead.
    /// </summary>
    private FSM_BaseAction m_pAction;
    /// <summary>
    /// Reset to true on Initialize and cleared by MarkTarget.
    /// </summary>
    private bool m_isFirstTarget;
    public bool Just_SYNCH_ANIMATION;
    /// <summary>
    /// When set, FINDAction and SetDestination only go ahead for a target that IsSame as this one;
    /// it is cleared on every accepted order, on target kill and on search finish.
    /// </summary>
    public TargetUnit m_pFixedTargetUnit;
    [HideInInspector] public bool m_bNoSoundOnInitialize;
    /// <summary>
    /// Only created when the model has a "TakeDamage" clip; TakeDamage checks it for null before
    /// replaying that clip.
    /// </summary>
    protected VelsaniaTimingChecker m_pTimerTakeDamageAnimation;
    /// <summary>
    /// When true, TakeDamage redirects the unit toward an Enemy or Player unit that damaged it,
    /// unless it is already attacking or using a skill.
    /// </summary>
    protected bool m_bCounterAttack;
    /// <summary>
    /// Static, so the 0.5 second throttle in OnKillUnity holds across all enemies rather than per
    /// unit.
    /// </summary>
    public static float m_fLastGeneralSeek;
    protected bool m_bTempUsePosition;
    /// <summary>
    /// Action and animation name saved by DoHitEffectAction and restored by OnFinishHitEffect.
    /// </summary>
    private FSM_BaseAction m_AfterThrowAction;
    private string m_sAnimationBeforeThrown;
    /// <summary>
    /// While true, OnFinishSearchAction skips recording movement for the replay.
    /// </summary>
    private bool m_bLostControl;
    private float m_LastSearch;
    private IPool m_pool;
    /// <summary>
    /// Set by OnSpawn; DestroyUnity then hands the object back to PoolOwner instead of destroying
    /// it.
    /// </summary>
    private bool m_bPoolInstance;

    public bool LostControl
    {
        get { return m_bLostControl; }
        set { m_bLostControl = value; }
    }

    public override string GetUnityTypeName()
    {
        return m_EnemyType.ToString();
    }

    public override void Start()
    {
        // Defaults the sound source type before base.Start runs, so anything it triggers already
        // sees the final sound type.
        if (m_SoundsOfEnemyType == EnemyType.NONE) m_SoundsOfEnemyType = m_EnemyType;
        m_bUseVisionRangeTrigger = false;
        base.Start();
        m_bTargetOnlyUnity = true;
        // The seeker is required by Initialize, GOTOAction and the search handlers, so a missing
        // one is logged here.
        if (!m_TargetSeeker) m_TargetSeeker = GetComponent<TargetSeeker>();
        if (!m_TargetSeeker)
            Debug.LogError("BaseEnemy did not found TargetSeeker on Start...");
        SetVisualModel();
        // Animation-sync units initialize at once on team 1 and skip the take-damage timer setup.
        if (Just_SYNCH_ANIMATION)
        {
            m_eUnityTeam = TeamType.TEAM_1;
            Initialize();
        }
        else
        {
            // The timer's delay rate is the clip length; TakeDamage asks MayEndFrame before
            // rewinding and blending the clip again.
            AnimationClip timer = GetAnimation().GetClip("TakeDamage");
            if (timer != null)
            {
                m_pTimerTakeDamageAnimation = new VelsaniaTimingChecker(10);
                m_pTimerTakeDamageAnimation.SetDelayRate(timer.length);
                // Additive blending layers the flinch on top of whatever walk or attack animation
                // is playing instead of replacing it.
                GetAnimation()["TakeDamage"].blendMode = AnimationBlendMode.Additive;
            }
        }
    }

    /// <summary>
    /// Checked first in ApplyCofigBonus; false skips both the per-building bonus and the self
    /// factor.
    /// </summary>
    private bool m_bApplyDefenderBonus = true;

    public bool ApplyDefenderBonus
    {
        get { return m_bApplyDefenderBonus; }
        set { m_bApplyDefenderBonus = value; }
    }

    public FSM_BaseAction FsmAction
    {
        get { return m_pAction; }
        set { m_pAction = value; }
    }

    /// <summary>
    /// Same result as GetCurrentAction: the running action's type, or DONOTHING when there is none.
    /// </summary>
    public FSM_ACTION_TYPE GetCurrentActionType()
    {
        if (FsmAction != null)
            return FsmAction.m_eActionType;
        return FSM_ACTION_TYPE.DONOTHING;
    }

    public bool UsesParalelSearch()
    {
        return false;
    }

    public bool AimObstacles()
    {
        return m_CanExplodeObstables;
    }

    /// <summary>
    /// Re-applies the skin every time the object is enabled, which includes pooled reuse.
    /// </summary>
    protected virtual void OnEnable()
    {
        UpdateSkin();
    }

    public void UpdateSkin()
    {
        SingletonClass<UnitsSkinManager>.GetInstance().UpdateSkin(this);
    }

    protected virtual void UserDefaultEnemyType()
    {
        m_UnityType = UnityType.Enemy;
    }

    /// <summary>
    /// Only logs an error; the level argument is ignored and no initialization happens.
    /// </summary>
    public void Initialize(int? iLevel)
    {
        Debug.LogError("DEPRECATED method was called.. Initialize(" + (iLevel.HasValue ? iLevel.Value.ToString() : "null") + ")");
    }

    /// <summary>
    /// Returns the unit to a fresh state (it is also used for pooled instances): clears the control
    /// flags, fixed target and seeker, and cancels any running action before base initialization so
    /// that no callback from the old action fires into the new state.
    /// </summary>
    public override void Initialize()
    {
        m_bLostControl = false;
        m_bUseVisionRangeTrigger = false;
        m_bBehaviourStopped = false;
        m_isFirstTarget = true;
        m_pFixedTargetUnit = null;
        ClearLog();
        m_TargetSeeker.Clear();
        if (FsmAction != null) FsmAction.Cancel();
        FsmAction = null;
        base.Initialize();

        // Registers with the units manager; Kill is where the unit is removed again.
        GameWorld.GetUnitsManager().AddEnemy(this);
        UserDefaultEnemyType();

        // Only units not owned by the player can jump barriers.
        m_CanJumpObstables = !IsPlayersUnit();
        if (GetLevel() < 0)
            Debug.LogError("You have to set the level to avoid problems!!!", gameObject);

        // Config and level visuals load after base.Initialize; LoadConfig replaces the seeker
        // priority list and may change attributes through bonuses.
        LoadConfig();
        LoadLevelAnimations();
        if (!m_baseController)
            m_baseController = GameWorld.GetInstance().GetMainController();

        // Animation-sync units stop here, so they keep their position and fire no born event.
        if (Just_SYNCH_ANIMATION) return;

        // adjust spawn position height
        Vector3 myPos = GetTransform().position;
        // Sets the height from m_GroundDistance and keeps the spawn's x and z.
        myPos.y = m_GroundDistance;
        GetTransform().position = myPos;

        // try to play idle animation
        SetAnimation(GetIdleAnim(), false, false, false);

        // Player-owned units refresh their skin again after the level setup above.
        if (IsPlayersUnit())
            SingletonClass<UnitsSkinManager>.GetInstance().UpdateSkin(this);

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnEnemyBorn, new object[] { this });
    }

    /// <summary>
    /// Only plays the BORN sound, subject to the sound cooldown.
    /// </summary>
    public virtual void InitializeOnBattle()
    {
        PlaySound(ENEMIES_SOUND_LIST.BORN);
    }

    public virtual void OnCreate()
    {
        if (m_AttackComponent != null) m_AttackComponent.OnCreate();
    }

    #region MULTI SKIN

    /// <summary>
    /// The table is static and built on first use, so every instance shares it.
    /// </summary>
    public int[][] GetUnitySkinTable()
    {
        if (m_vUnitySkinTable == null)
            LoadUnitySkinTable();
        return m_vUnitySkinTable;
    }

    private static int[][] m_vUnitySkinTable = null;

    public void LoadUnitySkinTable()
    {
        // Each row gives, for a clamped unit level, the skin index UpdateBone uses; only seven
        // enemy types get a row, and every other slot of the 18 stays null.
        m_vUnitySkinTable = new int[18][];
        m_vUnitySkinTable[(int) EnemyType.ENEMY_THIEF] = new int[] {0, 0, 1, 1, 2, 3};
        m_vUnitySkinTable[(int) EnemyType.ENEMY_BINITH] = new int[] {0, 0, 1, 1, 2, 3};
        m_vUnitySkinTable[(int) EnemyType.ENEMY_CAOLAN] = new int[] {0, 0, 1, 1, 2, 3};
        m_vUnitySkinTable[(int) EnemyType.ENEMY_TANKER] = new int[] {0, 1, 2, 3, 4};
        m_vUnitySkinTable[(int) EnemyType.ENEMY_BIRD] = new int[] {0, 1, 2, 3, 4, 5};
        m_vUnitySkinTable[(int) EnemyType.ENEMY_FIRE_BEETLE] = new int[] {0, 2, 3, 4, 5};
        m_vUnitySkinTable[(int) EnemyType.ENEMY_HEALER] = new int[] {0, 1, 2, 3, 4, 5};
    }

    /// <summary>
    /// Bones are handled before meshes; both read m_iUnityLevel, and UpdateBone may clamp it first.
    /// </summary>
    public virtual void LoadLevelAnimations()
    {
        UpdateBone();
        UpdateMesh();
    }

    protected void UpdateBone()
    {
        // Without scanned bones there is no overlay animation to mix, so level animations are
        // turned off.
        if (m_vLevelBones == null || m_vLevelBones.Length < 1)
        {
            m_useLevelAnimations = false;
            return;
        }
        m_useLevelAnimations = true;
        // Clamps the level to the last row index and writes it back, e.g. a tanker at level 9 with
        // a 5-entry row becomes level 4 and takes skin 4.
        int skinLength = GetUnitySkinTable()[(int) m_EnemyType].Length;
        int lvl = (int) m_iUnityLevel;
        lvl = lvl >= skinLength ? skinLength - 1 : lvl;
        m_iUnityLevel = (EncodedInt) lvl;
        int iSkin = GetUnitySkinTable()[(int) m_EnemyType][(int) m_iUnityLevel];
        // A skin of 0 means the base look, e.g. a thief at level 1 reads row {0,0,1,1,2,3}[1] = 0
        // and gets no overlay.
        if (iSkin <= 0)
        {
            m_useLevelAnimations = false;
            return;
        }
        // A positive skin selects the clip "Level" + skin, e.g. skin 2 gives "Level2";
        // SetAnimation replays it whenever the main animation changes.
        m_currentAnimationOnLevelName = "Level" + (iSkin);
        AnimationState state = GetAnimation()[m_currentAnimationOnLevelName];
        // m_useLevelAnimations stays true even when the clip is missing.
        if (state == null)
        {
            return;
        }
        // In the legacy Animation system higher layers take precedence, so the overlay keeps
        // control of the bones it mixes.
        state.layer = 15;
        state.blendMode = AnimationBlendMode.Blend;
        // Mixes in every bone tagged "_Bone_i" for each i from the skin down to 1, so skin 3
        // drives bones tagged 3, 2 and 1 together.
        if (m_vLevelBones != null)
            for (int i = iSkin; i > 0; i--)
            {
                string s = "_Bone_" + (i);
                for (int j = 0; j < m_vLevelBones.Length; j++)
                {
                    if (m_vLevelBones[j].name.Contains(s))
                        state.AddMixingTransform(m_vLevelBones[j]);
                }
            }
    }

    protected void UpdateMesh()
    {
        SetMeshLevel((int) m_iUnityLevel);
    }

    public void SetMeshMaxLevel()
    {
        SetMeshLevel(m_vLevelMesh.Length - 1);
    }

    /// <summary>
    /// Shows exactly one mesh group: it hides the group shown last, then shows the requested one;
    /// an out-of-range level leaves every group hidden.
    /// </summary>
    public void SetMeshLevel(int iLevel)
    {
        if (m_vLevelMesh == null || m_vLevelMesh.Length <= 0)
            return;
        // Asking for the level already shown does nothing, so repeated calls do not toggle
        // objects.
        if (m_iLatestLevelMesh.HasValue && m_iLatestLevelMesh.Value == iLevel)
            return;

        if (m_iLatestLevelMesh.HasValue)
            SetMeshVisible(m_iLatestLevelMesh.Value, false);
        if (iLevel < 0 || iLevel >= m_vLevelMesh.Length)
            m_iLatestLevelMesh = null;
        else
        {
            SetMeshVisible(iLevel, true);
            m_iLatestLevelMesh = iLevel;
        }
    }

    /// <summary>
    /// Entries of a group can be null and are skipped; an out-of-range index does nothing.
    /// </summary>
    protected void SetMeshVisible(int iIndex, bool bVisble)
    {
        if (m_vLevelMesh == null)
            return;
        if (iIndex < 0 || iIndex >= m_vLevelMesh.Length)
            return;
        Transform[] vMeshTransforms = (Transform[]) m_vLevelMesh[iIndex];
        if (vMeshTransforms != null)
        {
            for (int i = 0; i < vMeshTransforms.Length; i++)
                if (vMeshTransforms[i] != null)
                    vMeshTransforms[i].gameObject.SetActive(bVisble);
        }
    }

    /// <summary>
    /// The bone and mesh scan only runs in the editor outside play mode, so the serialized arrays
    /// are filled when the prefab is edited, not at runtime.
    /// </summary>
    public override void ScanModel()
    {
        base.ScanModel();
        if (UnityEngine.Application.isPlaying || !UnityEngine.Application.isEditor)
            return;
        FindBones();
        FindMeshes();
    }

    /// <summary>
    /// Collects every descendant whose name contains "_Bone_", inactive ones included, in hierarchy
    /// order.
    /// </summary>
    protected void FindBones()
    {
        List<Transform> vBoneTranforms = new List<Transform>();
        Transform[] vTransform = GetTransform().GetComponentsInChildren<Transform>(true);
        for (int iCount = 0; iCount < vTransform.Length; iCount++)
        {
            if (vTransform[iCount].name.Contains("_Bone_"))
                vBoneTranforms.Add(vTransform[iCount]);
        }
        m_vLevelBones = vBoneTranforms.ToArray();
    }

    public Transform[] GetBones()
    {
        return m_vLevelBones;
    }

    /// <summary>
    /// Finds a multi model inside the unit
    /// </summary>
    protected void FindMeshes()
    {
        // Player units never get level meshes.
        if (GetUnityType() == UnityType.Player)
        {
            m_vLevelMesh = null;
            return;
        }

        Transform[] vTransforms = GetTransform().GetComponentsInChildren<Transform>(true);
        List<List<Transform>> vList = new List<List<Transform>>();
        bool bUsesFxTransform = false;
        for (int iMeshCounter = 0; iMeshCounter < vTransforms.Length; iMeshCounter++)
        {
            Transform pModel = vTransforms[iMeshCounter];
            // Each transform whose name starts with "model" (case-sensitive) opens a new group, so
            // group indexes follow hierarchy order.
            if (pModel.name.StartsWith("model"))
            {
                List<Transform> v = new List<Transform>() {pModel};
                vList.Add(v);
            }
            if (!bUsesFxTransform && pModel.name.StartsWith("fx"))
                bUsesFxTransform = true;
        }

        // Effect anchors are lowercased and matched by two-digit group index, e.g. "FxPosition_01"
        // joins the second model group; both the "fxpostion_" and "fxposition_" spellings are
        // accepted.
        if (bUsesFxTransform)
        {
            for (int iMeshCounter = 0; iMeshCounter < vTransforms.Length; iMeshCounter++)
            {
                Transform pModel = vTransforms[iMeshCounter];
                string sName = pModel.name.ToLower();
                if (sName.StartsWith("fx"))
                {
                    for (int iMeshListCounter = 0; iMeshListCounter < vList.Count; iMeshListCounter++)
                    {
                        if (sName.StartsWith("fxpostion_"+(iMeshListCounter.ToString("00"))) ||
                            sName.StartsWith("fxposition_" + (iMeshListCounter.ToString("00"))))
                        {
                            vList[iMeshListCounter].Add(pModel);
                            break;
                        }
                    }
                }
            }
        }
        
        // A single model is not treated as a level set; with two or more groups all are stored and
        // hidden until SetMeshLevel shows one.
        if (vList.Count > 1)
        {
            m_vLevelMesh = new ArrayOfTransform[vList.Count];
            for (int i = 0; i < m_vLevelMesh.Length; i++)
            {
                m_vLevelMesh[i] = (ArrayOfTransform) vList[i].ToArray();
            }
            for (int i = 0; i < m_vLevelMesh.Length; i++)
                SetMeshVisible(i, false);
        }
        else
        {
            m_vLevelMesh = null;
        }
    }

    public ArrayOfTransform[] GetMeshes()
    {
        return m_vLevelMesh;
    }

    /// <summary>
    /// Filled by FindBones in the editor and serialized; UpdateBone reads it at runtime.
    /// </summary>
    [SerializeField] [HideInInspector] protected UnityEngine.Transform[] m_vLevelBones;

    /// <summary>
    /// One entry per model group from FindMeshes, or null when the unit has fewer than two.
    /// </summary>
    [SerializeField] [HideInInspector] protected ArrayOfTransform[] m_vLevelMesh;

    /// <summary>
    /// Index of the group currently shown, or null when none is shown.
    /// </summary>
    protected int? m_iLatestLevelMesh;

    public string m_currentAnimationOnLevelName;
    public EncodedInt m_currentLevel;
    /// <summary>
    /// True only when UpdateBone found bones and a positive skin index for the current level.
    /// </summary>
    protected bool m_useLevelAnimations = false;

    #endregion

    /// <summary>
    /// Plays a clip and, if asked, schedules OnCompleteAnimation to run once the clip has played
    /// through; calling it again with the current name does not restart the clip, but it still
    /// reschedules the callback.
    /// </summary>
    public override void SetAnimation(string pName, bool bInvokeOnComplete = false, bool bSmooth = true, bool bRandomTime = false)
    {
        // A missing clip is handled by the null-clip branch below, which still fires the
        // completion callback when one is requested.
        if (m_bLockAnimation || GetAnimation() == null) return;
        AnimationClip anim_clip = GetAnimation().GetClip(pName);
        if (anim_clip == null)
        {
            // Without a clip the completion callback is scheduled through the Scheduler, and any
            // pending timed one is cancelled, so callers waiting on completion still continue.
            if (bInvokeOnComplete) Scheduler.Execute(OnCompleteAnimation);
            CancelInvoke("OnCompleteAnimation");
            OnAnimTrail(pName);
            return;
        }

        // Clears any callback left over from a previous animation before the new one starts.
        m_pOnCompleteAnimationCallback = null;
        if (pName != m_sCurrentAnimationName)
        {
            m_sCurrentAnimationName = pName;
            // A random start time desynchronizes identical units playing the same loop.
            if (bRandomTime)
                GetAnimation()[pName].time = UnityEngine.Random.Range(0, GetAnimation()[pName].length);
            // Crossfades over 0.1 seconds; the non-smooth path stops every clip, which would also
            // stop the level overlay.
            if (bSmooth)
            {
                GetAnimation().CrossFade(pName, 0.1f);
            }
            else
            {
                GetAnimation().Stop();
                GetAnimation().Play(pName);
            }
            
            // Restarts the level overlay after each change, because a hard Stop or a crossfade
            // would otherwise remove it.
            if (m_useLevelAnimations)
                GetAnimation().Play(m_currentAnimationOnLevelName);
        }

        // The delay is the clip length divided by its speed, e.g. a 2 second clip at speed 0.5
        // completes after 4 seconds.
        CancelInvoke("OnCompleteAnimation");
        if (bInvokeOnComplete)
            Invoke("OnCompleteAnimation", GetAnimation()[pName].length / GetAnimation()[pName].speed);
        OnAnimTrail(pName);
    }

    protected string[] m_vAttackAnimations;

    /// <summary>
    /// Cached on first call, so clips added later are not seen; with the default prefix it probes
    /// "Attack01" to "Attack03" and keeps only those present.
    /// </summary>
    public string[] GetAttackAnimations()
    {
        if (m_vAttackAnimations == null)
        {
            string attackPrefix = GetAttackAnimationPrefix();
            const int AMOUNT_OF_ATTACKS = 3;
            List<string> vAttacks = new List<string>(AMOUNT_OF_ATTACKS);
            for (int i = 0; i < AMOUNT_OF_ATTACKS; i++)
            {
                string s = attackPrefix + (i + 1);
                if (GetAnimation().GetClip(s) != null)
                    vAttacks.Add(s);
            }
            m_vAttackAnimations = vAttacks.ToArray();
        }
        return m_vAttackAnimations;
    }

    /// <summary>
    /// True while any existing attack clip is playing; false when there is no Animation component
    /// or no attack clips.
    /// </summary>
    public bool IsAnimatingAttack()
    {
        bool ret = false;
        if (GetAnimation() != null)
        {
            string[] attackAnim = GetAttackAnimations();
            if (attackAnim != null && attackAnim.Length > 0)
            {
                for (int i = 0; i < attackAnim.Length; i++)
                {
                    if (GetAnimation().IsPlaying(attackAnim[i]))
                    {
                        ret = true;
                        break;
                    }
                }
            }
        }
        return ret;
    }

    public virtual string GetAttackAnimationPrefix()
    {
        return "Attack0";
    }

    /// <summary>
    /// Reads the enemy data for this type and level and takes .Value, so it requires the data to
    /// exist.
    /// </summary>
    public virtual void LoadDefaultUnitData()
    {
        LoadAttributes(GameDataReader.GetEnemyData(m_EnemyType, GetLevel()).Value);
    }

    public virtual UnitData? GetUnityData()
    {
        return GameDataReader.GetEnemyData(m_EnemyType, GetLevel());
    }

    /// <summary>
    /// The config supplies the seeker's priority list and the bonuses; a type without config keeps
    /// both unchanged.
    /// </summary>
    protected virtual void LoadConfig()
    {
        UnitConfig pConfig = GetUnitConfig();
        if (pConfig != null)
        {
            m_TargetSeeker.m_PriorityList = pConfig.GetPriorityItemList();
            ApplyCofigBonus(pConfig);
        }
    }

    protected virtual void ApplyCofigBonus(UnitConfig pConfig)
    {
        // Both parts below are skipped when ApplyDefenderBonus is false.
        if (!ApplyDefenderBonus) return;

        //DEFENDER
        //bonus do defensor no edifício certo
        if (pConfig.GetDefenderBonus() != null && TargetSeekerList.m_pBuidingsList != null)
        {
            // Each bonus with a building type is added to every building of that type in the
            // shared building list, so the bonus lands on the buildings, not on this unit.
            List<BaseUnity> pBuildings = TargetSeekerList.m_pBuidingsList;
            foreach (UnitConfig.DefenderBonus pBonus in pConfig.GetDefenderBonus())
            {
                if (pBonus.eBuilding != BUILDING_TYPE.None)
                {
                    foreach (BaseUnity pBuilding in pBuildings)
                    {
                        // The cast assumes every entry of the building list is a BaseBuilding.
                        BaseBuilding pBaseBuilding = (BaseBuilding) pBuilding;
                        if (pBaseBuilding.GetBuildingType() == pBonus.eBuilding)
                        {
                            AddBonus(pBonus.pBaseAttributes, pBaseBuilding);
                        }
                    }
                }
            }
        }

        //DEFENDER FACTOR
        //factor do defensor, independente do edificio
        if (pConfig.GetAttributesFactor() != null)
        {
            // The factor part always targets this unit.
            AddBonusFactor(pConfig.GetAttributesFactor(), this);
        }
    }

    /// <summary>
    /// Aplica os bonus configurados no "config" do defensor
    /// </summary>
    /// <param name="pBonus">pBonus - configurados em UnitConfig.pBaseAttribute</param>
    /// <param name="pUnity">pUnity - unidade que vai receber o buff ou debuff</param>
    public void AddBonus(UnitConfig.BaseAttributes pBonus, BaseUnity pUnity, bool bSpawnBonusNotification = true)
    {
        // A null target means the bonus applies to this unit.
        if (pUnity == null)
        {
            pUnity = this;
        }


        // One localized line is collected per applied stat; they are joined into a single floating
        // text.
        List<string> pLabelList = new List<string>();
        //Values of zero or less they are not used
        if (pBonus.m_fHealth > 0f)
        {
            // Health and damage are flat additions, e.g. max health 500 with a bonus of 100
            // becomes 600.
            pUnity.SetMaxHealth(pUnity.GetMaxHealth() + pBonus.m_fHealth);
            pLabelList.Add(
                Lokaki.GetText("Bonus_Max_Health_PvP_Verbose")
                    .Replace("<Value>", UtilityScript.ThousandFormatFloat(pBonus.m_fHealth)));
        }
        if (pBonus.m_fAttackDamage > 0f)
        {
            pUnity.SetAttackDamage(pUnity.GetAttackDamage() + pBonus.m_fAttackDamage);
            pLabelList.Add(
                Lokaki.GetText("Bonus_Damage_PvP_Verbose")
                    .Replace("<Value>", UtilityScript.ThousandFormatFloat(pBonus.m_fAttackDamage)));
        }

        //Values equal or less than one they are not used
        if (pBonus.m_fAttackSpeed > 1f)
        {
            // Attack speed is multiplied, and the label shows the factor minus one, e.g. 1.25
            // gives speed ×1.25 and "25%".
            pUnity.SetAttackSpeed(pUnity.GetAttackSpeed() * pBonus.m_fAttackSpeed);
            float fFactor = pBonus.m_fAttackSpeed - 1f;
            pLabelList.Add(Lokaki.GetText("Bonus_Attack_Speed_PvP_Verbose").Replace("<Value>", fFactor.ToString("0%")));
        }
        // Any positive move-speed value multiplies, so values below 1 slow the unit and show a
        // negative percentage, e.g. 0.8 gives "-20%".
        if (pBonus.m_fSpeed > 0f)
        {
            pUnity.SetMoveSpeed(pUnity.GetMoveSpeed() * pBonus.m_fSpeed);
            float fFactor = pBonus.m_fSpeed - 1f;
            pLabelList.Add(Lokaki.GetText("Bonus_Move_Speed_PvP_Verbose").Replace("<Value>", fFactor.ToString("0%")));
        }

        // Text is only shown when the caller allows it and at least one stat changed.
        if (bSpawnBonusNotification && pLabelList.Count > 0)
        {
            string sResult = UtilityScript.Join("\n", pLabelList.ToArray());
            GameTextInfo.Spawn(pUnity.GetTransform(), sResult, null, 5f, 1f, Color.green, null);
        }
        // Recalculates the derived attributes after the raw values changed.
        pUnity.RecalculateAtrributes();
    }

    /// <summary>
    /// Aplica os factors configurados no "config" do defensor apenas ao proprio defensor
    /// </summary>
    /// <param name="pBonus">pBonus - configurados em UnitConfig.pBaseAttribute</param>
    /// <param name="pUnity">pUnity - unidade que vai receber o buff ou debuff</param>
    public void AddBonusFactor(UnitConfig.BaseAttributes pBonus, BaseEnemy pUnity)
    {
        //DEFENDER
        pUnity.m_fAttackDamage = pUnity.m_fAttackDamage*pBonus.m_fAttackDamage;
        // Unlike AddBonus, every factor is applied unconditionally as a multiplier, so 1 leaves a
        // stat unchanged and 0 zeroes it; calling it twice compounds, e.g. damage 10 with factor
        // 1.5 becomes 22.5.
        pUnity.m_fAttackSpeed = pUnity.m_fAttackSpeed*pBonus.m_fAttackSpeed;
        pUnity.m_fMovementSpeed = pUnity.m_fMovementSpeed*pBonus.m_fSpeed;
        pUnity.SetMaxHealth(pUnity.GetMaxHealth() * pBonus.m_fHealth, true);
        pUnity.RecalculateAtrributes();
    }

    /// <summary>
    /// Per-type config; LoadConfig and SetVisualModel both treat a null result as "no config".
    /// </summary>
    protected virtual UnitConfig GetUnitConfig()
    {
        return GameDataReader.GetUnitsConfig(m_EnemyType);
    }

    public virtual void SetVisualModel()
    {
        // Units on the GUI layer keep their authored scale.
        if (gameObject.layer == LayerMask.NameToLayer("GUI"))
            return;
        UnitConfig pConfig = GetUnitConfig();
        if (pConfig != null)
        {
            float fScale = pConfig.GetVisualModel().Scale;
            SetScale(fScale);
        }
    }

    public override void Update()
    {
        _gambiarraPraNaoDeixarOsDefensoresQueNascemDoBunkerParadosQuando_o_TargetMorreDurante_o_JumpAction();
    }

    /// <summary>
    /// Actions only tick while the unit is alive, except an explosion, which keeps running after
    /// death so it can finish.
    /// </summary>
    public virtual void FixedUpdate()
    {
        if (IsAlive())
        {
            if (FsmAction != null)
                FsmAction.Update();
        }
        else if (FsmAction != null && FsmAction.m_eActionType == FSM_ACTION_TYPE.EXPLODE)
            FsmAction.Update();
    }

    /// <summary>
    /// The parallel search entry point simply starts a normal search.
    /// </summary>
    public virtual void OnStartParallelSearch()
    {
        FINDAction();
    }

    public override float ApplyDamage(BaseUnity pTarget, float fDamage, Vector3 pHitPoint, DamageType eDamageType,
        ATTACK_TYPE eAttackType)
    {
        // Thieves hitting a building that can store resources deal m_fAttributeBonus01 percent
        // extra, e.g. 10 damage with a bonus of 50 becomes 15.
        if (m_EnemyType == EnemyType.ENEMY_THIEF && pTarget != null && pTarget is BaseBuilding)
        {
            BaseBuilding pResourceBuilding = (BaseBuilding) pTarget;
            if (pResourceBuilding.CanStoreResources())
            {
                fDamage += fDamage * (m_fAttributeBonus01 / 100.0f);
            }
        }
        AddDebug("Apply DAMAGE! " + fDamage + " to " + (pTarget != null ? pTarget.name : "null"));
        return base.ApplyDamage(pTarget, fDamage, pHitPoint, eDamageType, eAttackType);
    }

    /// <summary>
    /// Chooses between attacking now, walking to the seeker's target, and idling; the walk finishes
    /// in OnGotoActionFinish.
    /// </summary>
    public virtual void GOTOAction()
    {
        if (m_bBehaviourStopped)
            return;
        if (FsmAction != null) FsmAction.Cancel();
        AddDebug("GOTOAction()");

        // The range test uses half the target collider radius as extra reach.
        if (m_TargetSeeker.m_eReachWay == REACH_WAY.OBSTACLES || TargetUnity)
        {
            // When the target is also the goal, the reach-goal callbacks run before the attack
            // starts.
            if (IsInAttackRange(TargetUnity.GetPosition(), TargetUnity.GetColliderRadius() / 2.0f))
            {
                if (Target != null && Goal != null && Target.IsSame(Goal))
                    OnReachGoal();
                ATTACKAction();
                return;
            }
            FsmAction = new FSM_GotoTargetAction(m_TargetSeeker.Target);
        }
        else if (m_TargetSeeker.HasTarget())
            FsmAction = new FSM_GotoTargetAction(m_TargetSeeker.Target);
        else
        {
            AddDebug("Donothing...");
            // With no target the unit idles for the default time, and OnGotoActionFinish then
            // searches again.
            FsmAction = new FSM_DoNothingAction(m_fDonothingDefaultTime);
        }
        FsmAction.SetOwner(this);
        FsmAction.Execute(OnGotoActionFinish);
    }

    /// <summary>
    /// Moves to a point outside the normal search and fixed-target rules: it clears the fixed
    /// target and walks freely to a 2.5-unit goal around the position.
    /// </summary>
    public virtual void GoToPosition(Vector3 vPosition)
    {
        if (FsmAction != null) FsmAction.Cancel();
        m_pFixedTargetUnit = null;
        m_TargetSeeker.Goal = new SeekUnityInfo(vPosition, 2.5f);
        m_TargetSeeker.m_eReachWay = REACH_WAY.FREE_MOVE;
        FsmAction = new FSM_GotoTargetAction(Goal);
        FsmAction.SetOwner(this);
        FsmAction.Execute(OnGotoPositionFinish);
    }

    /// <summary>
    /// After arriving the unit idles without a time limit (-1) and with no callback, so it stays
    /// there until it gets another order.
    /// </summary>
    void OnGotoPositionFinish()
    {
        if (FsmAction != null) FsmAction.Cancel();
        FsmAction = new FSM_DoNothingAction(-1);
        FsmAction.SetOwner(this);
        FsmAction.Execute(null);
    }

    /// <summary>
    /// Stun finishing goes to OnFinishStunAction, which searches again outside replays.
    /// </summary>
    public virtual void STUNAction(float pTime = 0.0f)
    {
        if (FsmAction != null) FsmAction.Cancel();
        FsmAction = new FSM_StunAction(pTime);
        FsmAction.SetOwner(this);
        FsmAction.Execute(OnFinishStunAction);
    }

    /// <summary>
    /// Picks the attack by capability, in this order: jump a barrier, explode, fire-beetle burn,
    /// then a normal attack on the seeker's target.
    /// </summary>
    public virtual void ATTACKAction()
    {
        if (m_bBehaviourStopped)
            return;
        if (FsmAction != null)
        {
            FsmAction.Cancel();
        }
        // Clears the current path because the unit stops moving to attack.
        m_TargetSeeker.ResetPath();
        // Attacking a barrier registers OnKillUnity so teammates can re-search when it falls.
        if (TargetUnity.GetUnityType() == UnityType.Barrier)
            TargetUnity.SetDieDelegate(OnKillUnity);

        // Jumps over the seeker's whole target list when it has one, otherwise just the current
        // target.
        if (m_CanJumpObstables && TargetUnity.GetUnityType() == UnityType.Barrier)
        {
            if (m_TargetSeeker.Targets != null)
                FsmAction = new FSM_JumpAction(m_TargetSeeker.Targets);
            else
            {
                List<SeekUnityInfo> vTargets = new List<SeekUnityInfo>(1);
                vTargets.Add(Target);
                FsmAction = new FSM_JumpAction(vTargets);
            }
        }
        else if (m_CanExplodeObstables == true)
        {
            FsmAction = new FSM_ExplodeAction(m_fAttributeBonus01, m_fAttributeBonus02, m_fAttributeBonus03, 0.0f);
        }
        else if (m_EnemyType == EnemyType.ENEMY_FIRE_BEETLE)
        {
            FsmAction = new FSM_BurnEnemiesAction(TargetUnity);
        }
        else
        {
            // Every branch finishes in OnFinishAttackAction.
            FsmAction = new FSM_AttackAction(m_TargetSeeker.Target.GetTarget());
        }
        FsmAction.SetOwner(this);
        FsmAction.Execute(OnFinishAttackAction);
    }

    public override void OnKillUnity(BaseUnity pEnemy)
    {
        base.OnKillUnity(pEnemy);
        m_pFixedTargetUnit = null;
        // Only a barrier this unit was targeting triggers the re-search, and the shared static
        // timestamp allows it at most once per 0.5 seconds across all enemies.
        if (pEnemy.GetUnityType() == UnityType.Barrier && TargetUnity == pEnemy)
        {
            if (Time.time - m_fLastGeneralSeek > 0.5f)
            {
                TryToReSeek(pEnemy, GameWorld.GetUnitsManager().GetEnemies());
                TryToReSeek(pEnemy, GameWorld.GetUnitsManager().GetPlayer());
                m_fLastGeneralSeek = Time.time;
            }
        }
    }

    /// <summary>
    /// Casts every entry of the list to BaseEnemy; teammates other than this unit that still target
    /// a barrier start a new search while this unit's target is a barrier.
    /// </summary>
    void TryToReSeek(BaseUnity pEnemy, List<BaseUnity> pList)
    {
        for (int i = 0; i < pList.Count; i++)
        {
            BaseEnemy pEnemyTeam = (BaseEnemy) pList[i];
            if (pEnemyTeam.GetUnityTeam() == GetUnityTeam() &&
                pEnemyTeam != this &&
                Target != null &&
                Target.GetUnity().GetUnityType() == UnityType.Barrier &&
                pEnemyTeam.TargetUnity != null && pEnemyTeam.TargetUnity.GetUnityType() == UnityType.Barrier)
            {
                pEnemyTeam.FINDAction();
                AddDebug("OnKillUnity SEARCH again");
            }
        }
    }

    /// <summary>
    /// A position order becomes a TargetUnit whose radius is this unit's collider radius.
    /// </summary>
    public virtual void FINDAction(Vector3 vTargetPosition)
    {
        TargetUnit pTargetUnit = new TargetUnit();
        pTargetUnit.SetPosition(vTargetPosition, GetColliderRadius());
        FINDAction(pTargetUnit);
    }

    /// <summary>
    /// Null when there is no target unit; otherwise the seeker target's position.
    /// </summary>
    public Vector3? GetTargetPosition()
    {
        Vector3? pVariablyHasPosition = null;
        return (TargetUnity != null ? Target.GetPosition() : pVariablyHasPosition);
    }

    public virtual void FINDAction(BaseUnity pUnity)
    {
        TargetUnit pTargetUnit = new TargetUnit();
        pTargetUnit.SetTarget(pUnity);
        FINDAction(pTargetUnit);
    }

    private CommonDefs.SimpleCommand m_pOnSpecificTargetSet;

    /// <summary>
    /// Runs the fixed-target callback at most once, then clears it.
    /// </summary>
    void OnSpecificTargetSet()
    {
        if (m_pOnSpecificTargetSet != null)
            m_pOnSpecificTargetSet();
        m_pOnSpecificTargetSet = null;
    }

    public virtual void FINDAction(TargetUnit pUnity = null)
    {
        //OBS: metódo muito importante
        //MOTIVO: navega até o mais próximo queira você ou não...
        if (m_bBehaviourStopped)
            return;

        // A fixed target admits only a matching order; the callback fires and the fixed target is
        // cleared before the search starts.
        if (m_pFixedTargetUnit != null)
        {
            if (!m_pFixedTargetUnit.IsSame(pUnity))
            {
                Debug.LogError("User is not following totorial!!");
                return;
            }
            OnSpecificTargetSet();
        }

        // A null TargetUnit lets the search pick whatever it finds; the result is handled in
        // OnFinishSearchAction.
        if (FsmAction != null) FsmAction.Cancel();
        m_pFixedTargetUnit = null;
        FsmAction = new FSM_SearchAction(pUnity);
        FsmAction.SetOwner(this);
        FsmAction.Execute(OnFinishSearchAction);
    }

    public virtual void DoHitEffectAction(BaseUnity pDamageCauser)
    {
        DoHitEffectAction(pDamageCauser, Vector3.zero);
    }

    /// <summary>
    /// The running action is stashed rather than cancelled, unless it is already a hit effect, so
    /// nested hits still restore the action from before the first hit.
    /// </summary>
    public virtual void DoHitEffectAction(BaseUnity pDamageCauser, Vector3 pPoint)
    {
        if (FsmAction != null && FsmAction.m_eActionType != FSM_ACTION_TYPE.HIT)
        {
            m_AfterThrowAction = FsmAction;
            m_sAnimationBeforeThrown = GetCurrentAnimationName();
        }
        // Vector3.zero means "no hit point", so the effect then uses the damage causer or, failing
        // that, the current target.
        if (pPoint != Vector3.zero)
            FsmAction = new FSM_HitEffect(pPoint);
        else
            FsmAction = new FSM_HitEffect(((pDamageCauser != null) ? pDamageCauser : TargetUnity));
        FsmAction.SetOwner(this);
        FsmAction.Execute(OnFinishHitEffect);
    }

    /// <summary>
    /// Idles for m_fDonothingDefaultTime, then OnFinishDoNothingAction searches again.
    /// </summary>
    public virtual void DONOTHINGAction()
    {
        if (FsmAction != null) FsmAction.Cancel();
        FsmAction = new FSM_DoNothingAction(m_fDonothingDefaultTime);
        FsmAction.SetOwner(this);
        FsmAction.Execute(OnFinishDoNothingAction);
    }

    public void StopBehaviours()
    {
        StopBehaviours(false);
    }

    /// <summary>
    /// Parks the unit in a zero-length idle and sets the stop flag; the idle's finish handler still
    /// calls FINDAction, which returns at once while the flag is set.
    /// </summary>
    public void StopBehaviours(bool bClearTarget)
    {
        AddDebug("StopBehaviours");
        if (FsmAction != null) FsmAction.Cancel();
        m_bBehaviourStopped = true;
        FsmAction = new FSM_DoNothingAction(0);
        FsmAction.SetOwner(this);
        FsmAction.Execute(OnFinishDoNothingAction);
        // bClearTarget is passed on to the seeker's StopSeek.
        if (m_TargetSeeker != null) m_TargetSeeker.StopSeek(bClearTarget);
        m_pFixedTargetUnit = null;
    }

    /// <summary>
    /// Clears the stop flag and the fixed target; a new search only starts when bShouldFind is
    /// true.
    /// </summary>
    public void BackBehaviour(bool bShouldFind=false)
    {
        m_bBehaviourStopped = false;
        m_pFixedTargetUnit = null;
        if (bShouldFind)
            FINDAction();
    }

    #region ON_FINISH_ACTIONS

    /// <summary>
    /// Decides the next step after walking: attack if fighting and the live target is in range,
    /// otherwise search again (not during replay playback); the finish-GOTO callbacks run last in
    /// every case except when the behaviour is stopped or the unit is an animation-sync unit.
    /// </summary>
    public virtual void OnGotoActionFinish()
    {
        AddDebug("OnGotoActionFinish m_bBehaviourStopped[" + m_bBehaviourStopped + "]");
        if (m_bBehaviourStopped)
            return;
        if (Just_SYNCH_ANIMATION)
        {
            DONOTHINGAction();
            return;
        }

        if (Target != null && Goal != null && Target.IsSame(Goal))
        {//MERCILESS o personagem destruiu o caminho. para nao repetir o goal, execulta este trecho para chamar o onfinith real. 
            OnReachGoal();
        }
        // TargetUnity is tested as a Unity object, so a destroyed target counts as absent.
        if (GameModeChanger.IsFighting() &&
            TargetUnity && !TargetUnity.IsDead() && IsInAttackRange(TargetUnity)) 
            ATTACKAction();
        else if (!ReplaySystem.Instance.IsPlaying)
        {
            // An unreached goal is searched for again; otherwise the search picks the nearest
            // thing.
            if (Goal != null && !IsInside(Goal.GetTarget(), 0))
                FINDAction(Goal.GetTarget());
            else
                FINDAction();
        }
        ExecuteOnFinishGOTODelegate();
    }

    /// <summary>
    /// The explosion's end removes the unit directly.
    /// </summary>
    public void OnFinishExplodeAction()
    {
        DestroyUnity();
    }

    /// <summary>
    /// Switches path following to free movement before chasing, so a path-bound unit can pursue a
    /// moving target.
    /// </summary>
    public void OnDragAttacking()
    {
        if (m_TargetSeeker.m_eReachWay == REACH_WAY.PATH)
            m_TargetSeeker.m_eReachWay = REACH_WAY.FREE_MOVE;
        GOTOAction();
        AddDebug("OnDragAttacking");
    }

    /// <summary>
    /// Picks the next target after an attack ends; during replay playback it only re-searches and
    /// ignores the stop flag and the death check.
    /// </summary>
    public virtual void OnFinishAttackAction()
    {
        if (ReplaySystem.Instance.IsPlaying)
        {
            if (m_TargetSeeker.HasGoal())
            {
                AddDebug("Has Goal, so find it[" + m_TargetSeeker.Goal.name + "]");
                FINDAction(m_TargetSeeker.Goal.GetUnity());
            }
            else
            {
                AddDebug("Has NO Goal, so find nearest thing");
                FINDAction();
            }
            return;
        }
        if (m_bBehaviourStopped)
        {
            AddDebug("OnFinishAttackAction but m_bBehaviourStopped is true");
            return;
        }
        if (GetCurrentUnityState() == UnityState.DYING)
        {
            AddDebug("OnFinishAttackAction but unit is dead");
            return;
        }

        // A non-defender whose target is still alive and hostile keeps chasing it instead of
        // dropping it.
        if (!m_IsDefender && m_TargetSeeker.HasTarget() &&
            GetTarget() != null &&
            !GetTarget().IsDead() &&
            !GetTarget().IsSameTeam(m_eUnityTeam)
            )
        {
            OnDragAttacking();
            return;
        }

        // A jump consumes the seeker's whole target list; any other attack removes only the
        // current target.
        if (FsmAction != null && FsmAction.m_eActionType == FSM_ACTION_TYPE.JUMP)
        {
            m_TargetSeeker.Clear();
            AddDebug("RemoveAvailableTarget.Clear");
        }
        else
        {
            AddDebug("RemoveAvailableTarget [" + (m_TargetSeeker.Target != null ? m_TargetSeeker.Target.name : "null") +
                     "]");
            m_TargetSeeker.RemoveAvailableTarget(m_TargetSeeker.Target);
        }
        // If the next target is a barrier the unit searches for its goal instead, so barriers are
        // not chased one after another.
        SeekUnityInfo pNextTarget = m_TargetSeeker.GetAvailableTarget();
        if (pNextTarget != null)
        {
            if (pNextTarget.GetUnity().GetUnityType() == UnityType.Barrier)
            {
                FINDAction(m_TargetSeeker.Goal.GetTarget());
                AddDebug("OnFinishAttackAction. FINDAction[" + m_TargetSeeker.name + "]");
            }
            else
            {
                GOTOAction();
                AddDebug("OnFinishAttackAction1. FINDAction[" + Target.name + "]");
            }
        }
        else
        {
            // With nothing left it searches for the goal, or for the nearest thing when there is
            // no goal.
            if (m_TargetSeeker.HasGoal())
            {
                AddDebug("Has Goal, so find it[" + m_TargetSeeker.Goal.name + "]");
                FINDAction(m_TargetSeeker.Goal.GetUnity());
            }
            else
            {
                AddDebug("Has NO Goal, so find nearest thing");
                FINDAction();
            }
        }
    }

    /// <summary>
    /// Restores the stashed action and crossfades back to the animation that played before the hit.
    /// </summary>
    public virtual void OnFinishHitEffect()
    {
        FsmAction = m_AfterThrowAction;
        SetAnimation(m_sAnimationBeforeThrown, false, true);
    }

    /// <summary>
    /// Waits the given seconds, then searches for the goal or for the nearest thing.
    /// </summary>
    IEnumerator WaitToFindAction(float fSeconds)
    {
        yield return new WaitForSeconds(fSeconds);

        if (m_TargetSeeker.HasGoal())
            FINDAction(Goal.GetTarget());
        else
            FINDAction();
    }

    /// <summary>
    /// Handles the search result: ignore it while dying or stunned, retry on a dead target, idle if
    /// already attacking it, otherwise walk to it and record the order for the replay.
    /// </summary>
    public virtual void OnFinishSearchAction()
    {
        AddDebug("OnFinishSearchAction");
        m_pFixedTargetUnit = null;
        if (GetCurrentUnityState() == UnityState.DYING || IsStunned())
        {
            AddDebug("I'm diying =(");
            return;
        }

        // The retry goes through a short coroutine so the new search starts later instead of
        // inside this callback.
        if (TargetUnity != null && TargetUnity.IsDead())
        {
            AddDebug("Found dead target.. useless! try again");
            StartCoroutine(WaitToFindAction(0.01f));
            return;
        }

        // Only player-owned units get the target marker effect.
        if (IsPlayersUnit() && TargetUnity != null)
        {
            MarkTarget(TargetUnity);
        }
        // The running attack continues untouched when it already targets this unit and can attack.
        if (FsmAction != null && FsmAction.m_eActionType == FSM_ACTION_TYPE.ATTACK &&
            TargetUnity == ((FSM_AttackAction) FsmAction).GetTarget().GetTarget() &&
            ((FSM_AttackAction) FsmAction).CanAttack()
            )
        {
            AddDebug("Already attacking this target m_bUseParalelSearch[" + UsesParalelSearch() + "]");
            DONOTHINGAction();
            return;
        }

        if (Target != null)
        {
            GOTOAction();
            // Recording only happens while recording, not during replay playback, and only for
            // units under control; a position-only target is recorded with id -1.
            if (!ReplaySystem.Instance.IsPlaying && ReplaySystem.Instance.IsRecording && !m_bLostControl)
            {
                if (Target.GetTarget().GetTarget() == null)
                {
                    ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.ATTACK_MOVE_UNIT,
                                                                      ReplaySystem.Instance.ReplayRecorder
                                                                          .CurrentRecordingTime, new object[]
                                                                          {
                                                                              m_iDuringBattleId,
                                                                              -1,
                                                                              Target.GetTarget().Position,
                                                                              GetPosition()
                                                                          });
                }
                else
                {
                    ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.ATTACK_MOVE_UNIT,
                                                                      ReplaySystem.Instance.ReplayRecorder
                                                                          .CurrentRecordingTime, new object[]
                                                                          {
                                                                              m_iDuringBattleId,
                                                                              Target.GetTarget().GetTarget()
                                                                                  .m_iDuringBattleId,
                                                                              Target.GetTarget().Position,
                                                                              GetPosition()
                                                                          });
                }
            }
        }
        else
        {
            // No target found: an order with only the unit id is recorded, and the unit idles.
            ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.ATTACK_MOVE_UNIT,
                                                              ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime,
                                                              new object[] {m_iDuringBattleId});
            DONOTHINGAction();
        }
    }

    public void MarkTarget(BaseUnity pUnit)
    {
        TargetFxManager.MarkTarget(pUnit);
        m_isFirstTarget = false;
    }

    /// <summary>
    /// Replays drive the unit externally, so no search follows the stun there.
    /// </summary>
    public virtual void OnFinishStunAction()
    {
        if (ReplaySystem.Instance.IsPlaying)
            return;
        FINDAction();
    }

    /// <summary>
    /// Animation-sync units idle forever; dying units and replay playback stop the loop; everything
    /// else searches again.
    /// </summary>
    public virtual void OnFinishDoNothingAction()
    {
        if (GetCurrentUnityState() == UnityState.DYING)
            return;
        if (Just_SYNCH_ANIMATION)
        {
            DONOTHINGAction();
            return;
        }
        if (ReplaySystem.Instance.IsPlaying)
            return;
        FINDAction();
    }

    #endregion

    public bool CanStartSeek()
    {
        return !IsStunned() || !(GetCurrentActionType() == FSM_ACTION_TYPE.USESKILL);
    }

    public override bool CanAttackUnity(BaseUnity pUnity)
    {
        if (!base.CanAttackUnity(pUnity))
            return false;
        if (pUnity.IsInvisible())
            return false;

        return true;
    }

    /// <summary>
    /// The new unit wins only if it is closer by more than 2 units, e.g. current 10 and new 7
    /// switches, new 9 keeps the current one; this stops targets flipping over small distance
    /// changes.
    /// </summary>
    public override BaseUnity GetTargetPriority(BaseUnity pCurrentTarget, BaseUnity pNewUnity)
    {
        float fCurrentDistance = Vector3.Distance(GetTransform().position, pCurrentTarget.GetTransform().position);
        float fNewDistance = Vector3.Distance(GetTransform().position, pNewUnity.GetTransform().position);
        if (fNewDistance < fCurrentDistance &&
            Mathf.Abs(fCurrentDistance - fNewDistance) > 2)
            return pNewUnity;

        return pCurrentTarget;
    }

    /// <summary>
    /// Plays the death particles, then despawns pooled instances or destroys the rest; analytics
    /// are only sent while fighting and when not ignored.
    /// </summary>
    public override void DestroyUnity()
    {
        AddDebug("OnDestroyUnity! " + gameObject.name);
        SpawnDeathParticlePool();
        if (m_bPoolInstance)
            PoolOwner.Despawn(gameObject);
        else
            base.DestroyUnity();

        if (!m_bIgnoreAnalytics && GameModeChanger.IsFighting())
        {
            if (!m_IsDefender)
                EventsHelper.OnBotDie(this);
            else
                EventsHelper.LogDefenderDied(GetUnityType().ToString());
        }
    }

    public override void OnAttackOutOfRange()
    {
    }

    /// <summary>
    /// Order matters: seeking stops and the DYING state is requested before the unit leaves the
    /// manager, and base.Kill runs last.
    /// </summary>
    public override void Kill(Transform pDamageCauser)
    {
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnEnemyKilled, new object[] { this });
        if (m_TargetSeeker) m_TargetSeeker.StopSeek();
        SetState(UnityState.DYING);
        GameWorld.GetUnitsManager().RemoveEnemy(this);

        PlaySound(ENEMIES_SOUND_LIST.DEATH);

        // Counts the achievement only for a defender whose last damage came from a hero, outside
        // the tutorial.
        if (m_IsDefender && !Tutorial.IsRunning() && m_pLastDamageCauser != null && m_pLastDamageCauser is BaseHero)
        {
            AchieveController.GetInstance().UpdateAchievement(AchievementDefs.EVENT_TYPE.DEFENDER_DESTROYED_WITH_HERO, 1, false);
        }


        base.Kill(pDamageCauser);
    }

    /// <summary>
    /// Looks up the death particle pool once and spawns 3 units above the unit.
    /// </summary>
    public void SpawnDeathParticlePool()
    {
        if (m_pDeathParticlePool == null)
            m_pDeathParticlePool = PoolManager.GetInstance().GetPool<SpawnPool>("DeathParticlePool");
        if (m_pDeathParticlePool != null)
            m_pDeathParticlePool.Spawn(GetTransform().position + new Vector3(0, 3, 0), null, null);
    }

    /// <summary>
    /// The first DYING request on an exploding unit starts the explosion instead of entering DYING;
    /// once EXPLODE runs, later DYING requests go to the base.
    /// </summary>
    public override void SetState(UnityState pState)
    {
        if (pState == UnityState.DYING)
        {
            if (m_CanExplodeObstables || m_EnemyType == EnemyType.ENEMY_FIRE_BEETLE)
            {
                if (FsmAction == null || FsmAction.m_eActionType != FSM_ACTION_TYPE.EXPLODE)
                {
                    StartExploding();
                    return;
                }
            }
        }
        base.SetState(pState);
    }

    /// <summary>
    /// The explosion uses the three attribute bonuses with no delay and finishes into
    /// OnFinishAttackAction.
    /// </summary>
    protected void StartExploding()
    {
        if (FsmAction != null) FsmAction.Cancel();
        float fDelay = 0.0f;
        FsmAction = new FSM_ExplodeAction(GetAttributeBonus01(), GetAttributeBonus02(), GetAttributeBonus03(), fDelay);
        FsmAction.SetOwner(this);
        FsmAction.Execute(OnFinishAttackAction);
    }

    /// <summary>
    /// DestroyUnity is attached to the current animation's completion, so removal waits for the
    /// death animation; the action is notified through OnCancel.
    /// </summary>
    public override void OnDeath()
    {
        base.OnDeath();


        SetAnimationDelegate(DestroyUnity);
        if (FsmAction != null) FsmAction.OnCancel();
    }

    /// <summary>
    /// Sets a uniform local scale and divides the capsule radius by it, e.g. radius 1 at scale 2
    /// becomes 0.5; starting from scale 1 the world-space radius stays 1.
    /// </summary>
    public void SetScale(float fScale)
    {
        m_fModelScale = fScale;
        GetTransform().localScale = new Vector3(fScale, fScale, fScale);
        if (GetCollider() != null && GetCollider() is CapsuleCollider)
        {
            float fRadius = ((CapsuleCollider) GetCollider()).radius * (1 / fScale);
            ((CapsuleCollider) GetCollider()).radius = fRadius;
        }
    }

    void SetScale(Vector3 globalScale)
    {
        // Multiplies the wanted world scale by the inverse of every ancestor's scale, so the
        // resulting world scale matches the request (ignoring rotation).
        Vector3 parentScale = GetParentScale();

        GetTransform().localScale = new Vector3(
            globalScale.x*parentScale.x,
            globalScale.y*parentScale.y,
            globalScale.z*parentScale.z
            );
    }

    Vector3 GetParentScale()
    {
        Vector3 parentScale = Vector3.one;
        Transform t = null;
        if (GetTransform().parent)
            t = GetTransform().parent;
        while (t)
        {
            // Accumulates reciprocals up the chain, e.g. parent 2 and grandparent 0.5 give 1/2 ×
            // 1/0.5 = 1; a zero ancestor scale would divide by zero.
            parentScale.x *= (1f/t.localScale.x);
            parentScale.y *= (1f/t.localScale.y);
            parentScale.z *= (1f/t.localScale.z);
            if (t.parent)
                t = t.parent;
            else
                t = null;
        }
        return parentScale;
    }

    public bool AvoidUnity(BaseUnity pUnity)
    {
        BaseBuilding pBuilding = pUnity.GetComponent<BaseBuilding>();
        if (pBuilding && TargetUnity)
        {
            BaseBuilding pTargetBuilding = TargetUnity.GetComponent<BaseBuilding>();
            if (pTargetBuilding == pBuilding)
                return false;
        }
        return false;
    }

    public override void OnRunning()
    {
    }

    public override void ChangeStateDebugColor()
    {
    }

    public override void OnAttack()
    {
    }

    public override void OnWaiting()
    {
    }

    public override void OnIdle()
    {
    }

    protected virtual void OnCollisionEnter(Collision collision)
    {
        // Collision handling only runs while the unit is in a GOTO action.
        if (!IsMoving())
            return;

        // Same-layer contact between moving units means FsmAction is a FSM_GotoTargetAction, which
        // is why it is cast directly.
        if (collision.gameObject.layer == gameObject.layer)
        {
            FSM_GotoTargetAction pGotoAction = (FSM_GotoTargetAction) FsmAction;
            if (!pGotoAction.IsPaused())
            {
                BaseUnity pUnityCollided = collision.gameObject.GetComponent<BaseUnity>();
                // A unit that can jump re-searches when it bumps into a barrier.
                if (m_CanJumpObstables && pUnityCollided.GetUnityType() == UnityType.Barrier)
                {
                    FINDAction();
                }
                else if (pGotoAction.IsPausable())
                {
                    BaseEnemy pEnemyCollided = collision.gameObject.GetComponent<BaseEnemy>();
                    if (pEnemyCollided != null && pEnemyCollided.IsMoving())
                    {
                        FSM_GotoTargetAction pOtherAction = (FSM_GotoTargetAction) pEnemyCollided.FsmAction;
                        // Both walkers must be unpaused, pausable and heading to the same path
                        // point.
                        if (!pOtherAction.IsPaused() && pOtherAction.IsPausable() &&
                            pGotoAction.IsSameTargetingPoint(pOtherAction.GetPathIndexPosition()))
                        {
                            float fMyDistancePathToIndex = pGotoAction.GetPathDistanceToIndex();
                            float fOtherDistancePathToIndex = pOtherAction.GetPathDistanceToIndex();

                            // The one with more path distance left to that point yields, e.g.
                            // distances 5 and 3 pause this unit and let the other pass.
                            if (fMyDistancePathToIndex > fOtherDistancePathToIndex)
                                pGotoAction.Pause();
                            else
                                pOtherAction.Pause();
                        }
                    }
                }
            }
        }
    }

    public virtual void SeekTarget()
    {
        FINDAction();
    }

    /// <summary>
    /// The caller's mask is ignored; the unit's obstacle layers are always used.
    /// </summary>
    public override bool CanSeeTarget(Vector3 pOrigin, Vector3 pDestination, int iMask = 0)
    {
        return base.CanSeeTarget(pOrigin, pDestination, GetObstaclesLayers());
    }

    /// <summary>
    /// Applies the base damage, then reacts to it: a flinch clip, an optional counterattack, and a
    /// hit effect for throws.
    /// </summary>
    public override float TakeDamage(float fDamage, Vector3 pHitPoint, DamageType eDamageType,
        ATTACK_TYPE pAttackType, BaseUnity pDamageCauser)
    {
        fDamage = base.TakeDamage(fDamage, pHitPoint, eDamageType, pAttackType, pDamageCauser);

        // The flinch plays only when the value returned by the base is below -1 and the timer
        // allows it.
        if (m_pTimerTakeDamageAnimation != null && fDamage < -1 &&
            m_pTimerTakeDamageAnimation.MayEndFrame(true))
        {
            GetAnimation().Rewind("TakeDamage");
            GetAnimation().Blend("TakeDamage");
        }
        if (m_bCounterAttack && pDamageCauser != null && FsmAction != null &&
            FsmAction.m_eActionType != FSM_ACTION_TYPE.ATTACK && FsmAction.m_eActionType != FSM_ACTION_TYPE.USESKILL)
        {
            if (pDamageCauser.GetUnityType() == UnityType.Enemy || pDamageCauser.GetUnityType() == UnityType.Player)
                SetDestination(pDamageCauser, pDamageCauser.GetTransform().position);
        }

        // Any damage type with the THROW flag starts the hit effect, which stashes the running
        // action.
        if (
            eDamageType.Has(DamageType.THROW))
        {
            DoHitEffectAction(pDamageCauser);
        }
        return fDamage;
    }

    /// <summary>
    /// Cancels the running action so its callbacks do not run on a destroyed unit.
    /// </summary>
    protected virtual void OnDestroy()
    {
        m_takeDamagePool = null;
        if (FsmAction != null)
            FsmAction.Cancel();
        FsmAction = null;
    }

    #region IPooled

    public virtual void OnSpawn()
    {
        m_bPoolInstance = true;
        // Registration and deploy analytics only happen in fight or replay mode.
        if (GameModeChanger.IsFighting() || GameModeChanger.IsReplay())
        {
            GameWorld.GetUnitsManager().AddUnit(this);
            if (!m_IsDefender)
                EventsHelper.OnBotDeploy(this);
            else
                EventsHelper.LogDefenderDeployed(GetUnityType().ToString());
        }
    }

    public virtual void OnDespawn()
    {
        // Moves the unit far off-screen and stops its action and coroutines so a parked instance
        // does nothing.
        GetTransform().position = new Vector3(-5000, -5000, -5000);
        if (FsmAction != null)
            FsmAction.Cancel();
        FsmAction = null;
        StopAllCoroutines();
    }

    public void OnDespawnIn(float fTime)
    {
    }

    #endregion

    /// <summary>
    /// The impact pool is looked up by name once and cached until OnDestroy clears it.
    /// </summary>
    public SpawnPool GetTakeDamagePool()
    {
        if (m_takeDamagePool == null)
            m_takeDamagePool = PoolManager.GetInstance().GetPool<SpawnPool>("EnemyImpactPool");
        return m_takeDamagePool;
    }

    #region IPoolObject interface

    public virtual IPool PoolOwner
    {
        get { return m_pool; }
        // Setting the owning pool also loads sounds and creates shared pools, so this setter does
        // part of the unit's setup.
        set
        {
            m_pool = value;
            LoadSounds();
            CreatePools();
        }
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// These callback lists are one-shot: each is cleared when it is executed.
    /// </summary>
    protected CommonDefs.SimpleCommand m_onFinishGOTOCallbackSimple;
    protected OnFinishGOTODelegate m_onFinishGOTOCallback;
    protected OnFinishGOTODelegate m_onReachGoalCallback;

    public void AddOnFinishGOTODelegate(CommonDefs.SimpleCommand pCallback)
    {
        m_onFinishGOTOCallbackSimple += pCallback;
    }

    public void RemoveOnFinishGOTODelegate(CommonDefs.SimpleCommand pCallback)
    {
        m_onFinishGOTOCallbackSimple -= pCallback;
    }

    public void AddOnFinishGOTODelegate(OnFinishGOTODelegate pCallback)
    {
        m_onFinishGOTOCallback += pCallback;
    }

    public void RemoveOnFinishGOTODelegate(OnFinishGOTODelegate pCallback)
    {
        m_onFinishGOTOCallback -= pCallback;
    }

    public void AddOnReachGoal(OnFinishGOTODelegate pCallback)
    {
        m_onReachGoalCallback += pCallback;
    }

    public void RemoveOnReachGoal(OnFinishGOTODelegate pCallback)
    {
        m_onReachGoalCallback -= pCallback;
    }

    /// <summary>
    /// Multicast listener list; ClearOnTakeDamageDelegate removes every listener at once.
    /// </summary>
    public OnTakeDamageDelegate m_OnTakeDamageCallback;

    public void AddOnTakeDamageDelegate(OnTakeDamageDelegate pCallback)
    {
        m_OnTakeDamageCallback += pCallback;
    }

    public void RemoveOnTakeDamageDelegate(OnTakeDamageDelegate pCallback)
    {
        m_OnTakeDamageCallback -= pCallback;
    }

    public void ClearOnTakeDamageDelegate()
    {
        m_OnTakeDamageCallback = null;
    }

    protected override void ExecuteOnTakeDamageDelegate(HitDamageInfo pDamageInfo)
    {
        if (m_OnTakeDamageCallback != null)
            m_OnTakeDamageCallback(pDamageInfo);
    }

    public OnApplyDamageDelegate m_OnApplyDamageCallback;

    public void AddOnApplyDamageDelegate(OnApplyDamageDelegate pCallback)
    {
        m_OnApplyDamageCallback += pCallback;
    }

    public void RemoveOnApplyDamageDelegate(OnApplyDamageDelegate pCallback)
    {
        m_OnApplyDamageCallback -= pCallback;
    }

    public void ClearOnApplyDamageDelegate()
    {
        m_OnApplyDamageCallback = null;
    }

    /// <summary>
    /// With pClearDelegate the listeners fire once and are then removed.
    /// </summary>
    public void ExecuteOnApplyDamageDelegate(float pDamage, bool pClearDelegate = false)
    {
        if (m_OnApplyDamageCallback != null)
            m_OnApplyDamageCallback(pDamage, TargetUnity);
        
        if (pClearDelegate)
            m_OnApplyDamageCallback = null;
    }

    public void ExecuteOnFinishGOTODelegate()
    {
        // Copies and clears both lists before invoking them, so a listener may register again for
        // the next GOTO without being called twice now; the typed list runs before the simple one.
        CommonDefs.SimpleCommand pSimpleCallback = m_onFinishGOTOCallbackSimple;
        OnFinishGOTODelegate pCallback = m_onFinishGOTOCallback;
        m_onFinishGOTOCallbackSimple = null;
        m_onFinishGOTOCallback = null;

        if (pCallback != null)
            pCallback(this);

        if (pSimpleCallback != null)
            pSimpleCallback();
    }

    /// <summary>
    /// Same one-shot pattern as the finish-GOTO callbacks.
    /// </summary>
    protected virtual void OnReachGoal()
    {
        AddDebug("ExecuteOnReachGoalDelegate");
        OnFinishGOTODelegate pCallback = m_onReachGoalCallback;
        m_onReachGoalCallback = null;

        if (pCallback != null)
            pCallback(this);
    }

    #endregion

    #region Input

    public virtual void OnInputStart()
    {
        m_bCallOnInputEnd = true;
    }

    public virtual void OnInputContinue()
    {
    }

    public virtual void OnQuickTap()
    {
    }

    public virtual void OnDoubleTap()
    {
    }

    private bool m_bCallOnInputEnd = true;

    public virtual void OnInputEnd()
    {
        if (!m_bCallOnInputEnd) return;
    }


    /// <summary>
    /// Uses the target's own position.
    /// </summary>
    public virtual void SetDestination(BaseUnity pTarget)
    {
        SetDestination(pTarget, pTarget.GetPosition());
    }
    private int m_iLastFrameUpdate = -1;

    /// <summary>
    /// Turns a player order into a search: it plays the command sound, builds a TargetUnit, filters
    /// out orders that repeat the current target or that the fixed target rejects, then stops
    /// seeking and searches.
    /// </summary>
    public virtual void SetDestination(BaseUnity pTarget, Vector3 pPosition)
    {
        // Workers stay silent, and no sound plays in managing mode.
        if (m_EnemyType != EnemyType.ENEMY_WORKER && !GameModeChanger.IsManaging())
            PlaySound(ENEMIES_SOUND_LIST.COMMAND);
        TargetUnit pTargetUnit = new TargetUnit();
        if (pTarget != null)
        {
            pTargetUnit.SetTarget(pTarget);
        }
        else
        {
            // A position order snaps to the nearest A* graph node when one is found, so the target
            // lies on the navigation graph.
            GraphNode node = AstarPath.active.GetNearest(pPosition, NNConstraint.Default).node;
            if (node != null)
                pTargetUnit.SetPosition(node.PositionV3, GetColliderRadius());
            else
                pTargetUnit.SetPosition(pPosition, GetColliderRadius()); 
        }

 
        // Repeating the current target while fighting is ignored, so the running attack is not
        // restarted.
        if (GameModeChanger.IsFighting() && pTargetUnit.IsSame(TargetUnity)) {
            AddDebug("SetDestination on same target");
            return;
        }
        // With a fixed target only the matching order passes; it fires the one-shot callback,
        // clears the stop flag and finishes the listed tutorial steps.
        if (m_pFixedTargetUnit != null)
        {
            AddDebug("m_pFixedTargetUnit != null");
            if (!m_pFixedTargetUnit.IsSame(pTargetUnit)) return;
            OnSpecificTargetSet();
            BackBehaviour(false);
            TutorialFirstSteps.Finish("InstructionsMoveHero_AttackTower", "InstructionsMoveTroop_AttackTower");
            TutorialMisc.Finish("SinglePlayerFirstLevel_WaitGiveInstructions", "SecondBattle_PowerUpWaitInstruction");
        }

        // Seeking stops with the target cleared before the new search, so the old target cannot
        // win again.
        m_TargetSeeker.StopSeek(true);
        TutorialMisc.Finish("SecondBattle_WaitGiveInstructions");
        FINDAction(pTargetUnit);
        // Attack-order analytics are only sent for non-defenders ordered onto a building.
        if (GameModeChanger.IsFighting() && !m_IsDefender && !pTargetUnit.IsByPosition() &&
            pTargetUnit.GetTarget() is BaseBuilding)
            EventsHelper.OnBotAttackOrder(this, ((BaseBuilding) pTarget).GetBuildingType());
    }

    public virtual void SetDestinationUsingPosition(Vector3 pPosition)
    {
        FINDAction(pPosition);
    }


    public virtual void OnStartZoom()
    {
    }

    public virtual void OnZoom()
    {
    }

    public virtual void OnZoom(float fDistance)
    {
    }

    public virtual void OnCancelZoom()
    {
    }

    public virtual void OnDrag()
    {
    }

    public virtual void SetCurrentController(BaseController pController)
    {
        m_baseController = pController;
    }

    #endregion

    public void AssignTarget(BaseUnity pUnity)
    {
    }

    /// <summary>
    /// Selection toggles the HUD effect through OnSelected and OnDeselect.
    /// </summary>
    public override void SetIsSelected(bool pState)
    {
        m_bIsSelected = pState;
        if (m_bIsSelected)
            OnSelected();
        else
            OnDeselect();
    }

    public virtual void OnSelected()
    {
        EnableHUD(true);
    }

    public virtual void OnDeselect()
    {
        EnableHUD(false);
    }

    /// <summary>
    /// Every call after the base update starts a new stun action with the given time.
    /// </summary>
    public override void SetIsStunned(bool pState, float pStunTime)
    {
        base.SetIsStunned(pState, pStunTime);
        STUNAction(pStunTime);
    }


    #region PARA DEBUG (MODEL SELECTION)

    public void SetExplosionPool(SpawnPool pPool)
    {
    }

    /// <summary>
    /// Spawns the selection effect as a child of the unit and plays the SELECTED sound; disabling
    /// despawns it.
    /// </summary>
    public virtual void EnableHUD(bool bEnable)
    {
        if (!GetSelectedPool())
            return;
        if (bEnable)
        {
            m_selectedEffect = GetSelectedPool().Spawn<Transform>(GetTransform().position, null, GetTransform()).gameObject;
            PlaySound(ENEMIES_SOUND_LIST.SELECTED);
        }
        else
        {
            GetSelectedPool().Despawn(m_selectedEffect, true); //destroy faster
            m_selectedEffect = null;
        }
    }

    #endregion

    /// <summary>
    /// Forwarded only while the current action is a jump.
    /// </summary>
    public void OnStartJump()
    {
        if (FsmAction != null && FsmAction.m_eActionType == FSM_ACTION_TYPE.JUMP)
            ((FSM_JumpAction) FsmAction).OnStartJump();
    }

    /// <summary>
    /// Tween events go to the current action only for JUMP and HIT actions; other action types
    /// ignore them.
    /// </summary>
    public void OnTweenOnFinishCallBack()
    {
        if (FsmAction != null)
            switch (FsmAction.m_eActionType)
            {
                case FSM_ACTION_TYPE.JUMP:
                    ((FSM_JumpAction) FsmAction).OnTweenOnFinishCallBack();
                    break;
                case FSM_ACTION_TYPE.HIT:
                    ((FSM_HitEffect) FsmAction).OnTweenOnFinishCallBack();
                    break;
            }
    }

    public void OnTweenOnUpdateCallBack(float newValue)
    {
        if (FsmAction != null)
            switch (FsmAction.m_eActionType)
            {
                case FSM_ACTION_TYPE.JUMP:
                    ((FSM_JumpAction) FsmAction).OnTweenOnUpdateCallBack(newValue);
                    break;
            }
    }

    private SpawnPool m_pDeathParticlePool;
    protected GameObject m_selectedEffect;
    private SpawnPool m_selectedEffectPool;

    public SpawnPool GetSelectedPool()
    {
        if (m_selectedEffectPool == null)
            m_selectedEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("SelectedEffectPool");
        return m_selectedEffectPool;
    }

    public virtual void LoadSounds()
    {
        string sName = m_SoundsOfEnemyType.ToString().ToLower();
        sName = sName.Replace("enemy_", string.Empty); //Por causa dos nomes Enemy_X sem necessidade
        // The second argument is the maximum number of numbered variations tried for each sound
        // type, the third its replay cooldown in seconds.
        LoadSound(ENEMIES_SOUND_LIST.DEATH, 4, 0.2f);
        LoadSound(ENEMIES_SOUND_LIST.COMMAND, 6, 0.2f);
        LoadSound(ENEMIES_SOUND_LIST.SELECTED, 5, 0.2f);
        LoadSound(ENEMIES_SOUND_LIST.BORN, 2, 0.2f);
        LoadSound(ENEMIES_SOUND_LIST.JUMP, 1, 0.2f);
        LoadSound(ENEMIES_SOUND_LIST.MELEEATTACK, 5, 0.1f);
        LoadSound(ENEMIES_SOUND_LIST.RANGEATTACK, 5, 0.1f);
        LoadSound(ENEMIES_SOUND_LIST.RANGEATTACK_IMPACT, 5, 0.1f);
    }

    /// <summary>
    /// Creates the fire-beetle attack effect pool once per game, keyed by name, under the shared
    /// particles parent.
    /// </summary>
    public virtual void CreatePools()
    {
        //NAO DA PRA USAR .HAS(), porq depois de solto do pool gera um monte de regras de exceção
        if (m_EnemyType == EnemyType.ENEMY_FIRE_BEETLE)
        {
            if (!PoolManager.GetInstance().HasPoolWithName("FX_FireBeetleSK_AttackPool"))
            {
                GameObject pPrefab = ResourceDefs.GetParticlesPrefab("FX_FireBeetleSK_Attack");
                SpawnPool pPool = SpawnPool.Create(pPrefab, "FX_FireBeetleSK_AttackPool", true, 30, 0);
                pPool.Start();
                pPool.transform.parent = UnitsInitializer.GetParticlesPool().transform;
            }
        }
    }

    /// <summary>
    /// Builds names like "&lt;type&gt;-&lt;sound&gt;1", "&lt;type&gt;-&lt;sound&gt;2", … with the
    /// "enemy_" prefix removed, and registers the group in the shared list only when variation 1 is
    /// not yet in the audio list.
    /// </summary>
    public virtual void LoadSound(ENEMIES_SOUND_LIST eSoundType, int iAmount, float fSoundCooldown = 0.2f)
    {
        if (!Application.isPlaying)
            return;
        string sName = m_SoundsOfEnemyType.ToString().ToLower();
        sName = sName.Replace("enemy_", string.Empty); //Por causa dos nomes Enemy_X sem necessidade
        sName = sName + "-" + eSoundType.ToString().ToLower();
        if (VelsaniaAudioList.GetInstance().GetAudioByName(sName + "1") == null)
        {
            int iMax = 0;
            // Stops at the first variation that fails to load, so the count is the number of
            // consecutive successes, e.g. three clips with iAmount 5 give iMax 3.
            for (int i = 0; i < iAmount; i++)
            {
                if (!LoadSound(sName + (i + 1)))
                    break;
                iMax = i + 1;
            }

            // Groups with no loaded clip are not registered, so PlaySound finds nothing for them.
            if (iMax > 0)
            {
                if (m_pSoundTest == null)
                    m_pSoundTest = new List<UnitSound>();

                m_pSoundTest.Add(new UnitSound(eSoundType, m_SoundsOfEnemyType, iMax, GetUnityTypeName(), sName,
                    fSoundCooldown));
            }
        }
    }

    /// <summary>
    /// Returns false when the name is already registered or the clip is not in the sound bundle;
    /// otherwise it creates a child AudioSource that does not play on awake and registers it.
    /// </summary>
    public static bool LoadSound(string sSoundName)
    {
        if (VelsaniaAudioList.GetInstance().HasAudioName(sSoundName))
            return false;
        AudioClip pClip = DorvenexBundles.Load<AudioClip>(DorvenexBundles.BUNDLES.UnitiesSounds, sSoundName);
        if (pClip)
        {
            GameObject pSoundObject = new GameObject(sSoundName);
            AudioSource pSource = pSoundObject.AddComponent<AudioSource>();
            pSource.playOnAwake = false;
            pSource.clip = pClip;
            pSoundObject.transform.parent = VelsaniaAudioList.GetInstance().transform;
            VelsaniaAudioList.GetInstance().AddAudioItem(pSoundObject, 2, 2, false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Static switch that mutes PlaySound for every enemy.
    /// </summary>
    public static bool m_PlaySounds = true;

    /// <summary>
    /// Plays a random variation of the sound group, at most once per cooldown period; the last play
    /// time lives on the shared entry, so every unit of one sound type shares that cooldown.
    /// </summary>
    public virtual void PlaySound(ENEMIES_SOUND_LIST eSound)
    {
        if (!m_PlaySounds)
            return;
        UnitSound pClip = GetSoundTest(eSound);
        if (pClip != null)
        {
            if (pClip.m_iMax <= 0)
                return;
            if (Time.time - pClip.m_fLastPlay > pClip.m_fSoundCooldown)
            {
                // The variation number is drawn with the bounds 1 and m_iMax + 1 and appended to
                // the group's base name.
                int iSelectSoundVariation = IAHelper.RandomRange(1, pClip.m_iMax + 1);
                VelsaniaAudioList.GetInstance().Play(pClip.m_sSoundName + iSelectSoundVariation, 0.0f);
                pClip.m_fLastPlay = Time.time;
            }
        }
    }

    /// <summary>
    /// Linear search of the shared list by sound type and sound source type; returns the first
    /// match, or null.
    /// </summary>
    protected virtual UnitSound GetSoundTest(ENEMIES_SOUND_LIST eSoundType)
    {
        if (m_pSoundTest != null)
            foreach (UnitSound pClip in m_pSoundTest)
                if (pClip != null && pClip.m_eSoundType == eSoundType &&
                    pClip.m_eEnemyType == m_SoundsOfEnemyType)
                {
                    return pClip;
                }
        return null;
    }


    /// <summary>
    /// Falls back to the unit's own transform and caches it when no attack point is set.
    /// </summary>
    public virtual Vector3 GetAttackPosition()
    {
        if (m_attackPosition == null)
            m_attackPosition = GetTransform();
        return m_attackPosition.position;
    }

    public virtual Transform GetAttackPositionReference()
    {
        return m_attackPosition;
    }

    /// <summary>
    /// Moving, seeking and attacking are read from the current action type alone.
    /// </summary>
    public bool IsMoving()
    {
        return GetCurrentAction() == FSM_ACTION_TYPE.GOTO;
    }

    public bool IsSeeking()
    {
        return GetCurrentAction() == FSM_ACTION_TYPE.SEARCH;
    }

    public override bool IsAttacking()
    {
        return GetCurrentAction() == FSM_ACTION_TYPE.ATTACK;
    }

    public FSM_ACTION_TYPE GetCurrentAction()
    {
        if (FsmAction != null)
            return FsmAction.m_eActionType;

        return FSM_ACTION_TYPE.DONOTHING;
    }

    public Transform m_attackPosition = null;

    /// <summary>
    /// A null unit releases the fixed target and clears the stop flag; otherwise the unit is pinned
    /// to it.
    /// </summary>
    public void SetSpecificTarget(BaseUnity pUnity, CommonDefs.SimpleCommand pOnSpecificTargetSet = null)
    {
        if (pUnity == null)
        {
            BackBehaviour(false);
            m_pFixedTargetUnit = null;
            return;
        }
        TargetUnit pNewUnit = new TargetUnit();
        pNewUnit.SetTarget(pUnity);
        SetSpecificTargetUnit(pNewUnit, pOnSpecificTargetSet);
    }

    public void SetSpecificPosition(Vector3 pPosition, float fRadius, CommonDefs.SimpleCommand pOnSpecificTargetSet = null)
    {
        TargetUnit pNewUnit = new TargetUnit();
        pNewUnit.SetPosition(pPosition, fRadius);
        SetSpecificTargetUnit(pNewUnit, pOnSpecificTargetSet);
    }

    /// <summary>
    /// Pins the unit to a target that later orders must match; setting the same target again
    /// changes nothing and keeps the earlier callback.
    /// </summary>
    public void SetSpecificTargetUnit(TargetUnit pTarget, CommonDefs.SimpleCommand pOnSpecificTargetSet = null)
    {
        if (m_pFixedTargetUnit != null && m_pFixedTargetUnit.IsSame(pTarget))
            return;
        m_pOnSpecificTargetSet = pOnSpecificTargetSet;
        m_pFixedTargetUnit = pTarget;
        // A non-empty target parks the unit in an endless idle and stops seeking until a matching
        // order arrives.
        if (!pTarget.IsNull())
        {
            if (FsmAction != null) FsmAction.Cancel();
            FsmAction = new FSM_DoNothingAction(-1);
            FsmAction.SetOwner(this);
            FsmAction.Execute(null);
            m_TargetSeeker.StopSeek(true);
        }
    }

    public override void OnDieCallback()
    {
        base.OnDieCallback();
    }

    #region TARGET REACHABLE

    public bool IsInside(BaseUnity pTarget)
    {
        Debug.DrawLine(GetFeetPosition(), pTarget.GetPosition(), Color.white);

        return IsInside(pTarget.GetPosition());
    }

    /// <summary>
    /// A unit target counts its radius as extra reach; a position target decides itself whether the
    /// feet position is inside.
    /// </summary>
    public bool IsInside(TargetUnit pTarget, float fMinDistance = 0)
    {
        Debug.DrawLine(GetFeetPosition(), pTarget.Position, Color.white);

        if (!pTarget.IsByPosition())
            return IsInside(pTarget.Position, fMinDistance, pTarget.GetRadius());
        else
            return pTarget.IsInside(GetFeetPosition());
    }

    /// <summary>
    /// Reached means the feet are within attack range of the point, with the target radius plus the
    /// minimum distance as extra reach.
    /// </summary>
    public bool IsInside(Vector3 pPosition, float fMinDistance = 0, float fTargetRadius = 0)
    {
        return IsInAttackRange(GetFeetPosition(), pPosition, fTargetRadius + fMinDistance);
    }

    /// <summary>
    /// Checks the seeker's current target with no extra distance.
    /// </summary>
    public bool IsInside()
    {
        return IsInside(m_TargetSeeker.Target.GetTarget(), 0);
    }

    #endregion

    #region Debug

    public void AddDebug(string sString)
    {
    }

    public void ClearLog()
    {
    }

    public void DumpLog()
    {
    }

    public List<string> GetDebugList()
    {
        return null;
    }

    #endregion

    protected void _gambiarraPraNaoDeixarOsDefensoresQueNascemDoBunkerParadosQuando_o_TargetMorreDurante_o_JumpAction()
    {
    }
    
    /// <summary>
    /// Enables or disables damage while always hiding the hit-damage numbers.
    /// </summary>
    public void SetAttackWithDamage(bool bEnable)
    {
        SetShowHitDamage(false);
        SetCauseDamage(bEnable);
    }

    public UnitModel m_Model;
    public UnitModel Model
    {
        get { return m_Model; }
        set { m_Model = value; }
    }
}
