/*
 * Implements traps that stay hidden outside the owner's own views, wake up when an enemy enters
 * their attack-range trigger, and then damage, slow or hold the enemies within their effect radius
 * before calling Kill on themselves. Detection turns the trigger off and starts a single wake-up
 * coroutine. After the wait, ApplyEffect runs, and any effect that repeats or needs cleanup is
 * handed to the Scheduler. Holds are owned by TrapHoldEffect objects, which stun their targets in
 * short pulses until enemy-list input wears their strength down; BaseTrap tracks the matching
 * particles and audio loop through trigger-manager events. Replay recording stores hold creation
 * and releases, and during playback no live hold is created.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BaseTrap : BaseBuilding
    , IIndestructibleBuilding
{
    protected float m_fWakeupWaitTime;
    protected float m_fWakeupDamage;
    protected float m_fEffectRadius;
    /// <summary>
    /// Starting hold strength given to every target; each enemy-list input event subtracts 1, so a
    /// value of 3 releases a target on the third input.
    /// </summary>
    protected float m_fHoldStrength;
    protected float m_fSlowMovement;
    protected float m_fSlowAttack;
    protected float m_fSlowDuration;

    /// <summary>
    /// Set once the wake-up coroutine starts; OnEnemyDetect checks it for null so a trap never
    /// starts a second wake-up.
    /// </summary>
    protected Coroutine m_pCoroutineWakeupWait;
    protected Coroutine m_pCoroutineApplySlow;
    /// <summary>
    /// Enemies found in the effect radius. Damage, every slow tick and the hold all read it through
    /// GetTargets, so they hit the same cached set.
    /// </summary>
    protected CacheValue<BaseUnity[]> m_vTargets;

    /// <summary>
    /// Particle spawned at the trap itself when a hold starts. It is despawned once no held unit
    /// keeps a loop particle, or after one second when the hold had no targets.
    /// </summary>
    protected ParticlePoolObject m_pHoldParticle;
    /// <summary>
    /// Loop particle spawned on each held unit, keyed by that unit so kill and release events can
    /// despawn the right one.
    /// </summary>
    protected Dictionary<BaseUnity, ParticlePoolObject> m_dHoldParticles;

    protected string m_sAudioHoldLoop;
    protected AudioSource m_pAudioHoldLoop;

    // The trigger of the traps that react to a unit entering it (TrapCage, TrapGlue, TrapMine), and
    // the objects and animations they show when they go off.
    protected SphereCollider m_trigger;
    protected float m_triggerRadius;
    public GameObject[] m_objectRender;
    public Animation[] m_objectAnimation;

    //////////////////////////////////////////////////////////////////////////
    //
    //  Unity methods
    //
    //////////////////////////////////////////////////////////////////////////
    #region Unity Methods
    public override void Start()
    {
        base.Start();

        // The name must be set before InitAudio, which registers the clip under this name.
        m_sAudioHoldLoop = "TrapHold_loop";
        InitAudio();
    }
    #endregion // Unity Methods

    //////////////////////////////////////////////////////////////////////////
    //
    //  BaseBuilding methods
    //
    //////////////////////////////////////////////////////////////////////////
    #region BaseBuilding methods

    public override void LoadAttributes(UnitData pData)
    {
        base.LoadAttributes(pData);

        m_fWakeupWaitTime = pData.GetAttackSpeed(); // AttackSpeed = TimeToWakeUp
        m_fWakeupDamage = pData.GetAttack();
        m_fEffectRadius = pData.GetRadiusAttack();
        m_fHoldStrength = pData.GetCapacity();
        m_fSlowMovement = pData.GetSlow(); // Slow
        m_fSlowAttack = pData.GetSlowAttack(); // SlowAttack
        m_fSlowDuration = pData.GetArmorPenetration(); // SlowDuration

        // Re-enables the detection trigger so a freshly loaded trap can be set off again.
        SetColliderEnabled(true);
    }

    public override float GetAttackRange()
    {
        float vResult;

        // During a fight the base class range is used; in any other mode the trap reports its
        // effect radius, so the range shown matches the area it affects.
        if (GameModeChanger.IsFighting())
        {
            vResult = base.GetAttackRange();
        }
        else
        {
            vResult = m_fEffectRadius;
        }

        return vResult;
    }

    public override void RecalculateAtrributes()
    {
        // Pushes the mode-dependent range into the base class and the trigger aura before the base
        // recalculation runs.
        SetAttackRange(GetAttackRange());

        base.RecalculateAtrributes();
    }

    public override void SetAttackRange(float fValue)
    {
        base.SetAttackRange(fValue);

        // The trigger is looked up lazily and may be absent, in which case only the base range is
        // stored.
        if (GetAttackRangeTrigger() != null)
        {
            GetAttackRangeTrigger().SetAuraRange(fValue);
        }
    }

    protected override bool AnimateDestroy()
    {
        return true;
    }

    protected override void OnCompleteUpgrade()
    {
        // Upgrading returns the trap to READY, which also rearms a trap that had been DESTROYED.
        SetBuildingState(BuildingState.READY); // Upgraded means Ready/Destroyed!
        base.OnCompleteUpgrade();
    }

    protected override void SetModelAsset(int iLevel)
    {
        // A spent trap has no model in a fight. Outside a fight it is shown as if READY while the
        // base class loads the model, then marked DESTROYED again, and the balloon is refreshed to
        // show the spent state.
        if (GetBuildingState() == BuildingState.DESTROYED)
        {
            if (GameModeChanger.IsFighting())
            {
                SetBuildingModel(null);
                // The level is still stored, so the correct model can be loaded later.
                m_iModelLevel = iLevel;
            }
            else
            {
                m_eBuildingState = BuildingState.READY;
                base.SetModelAsset(iLevel);
                m_eBuildingState = BuildingState.DESTROYED;

                UpdateProgressBalloon();
            }
        }
        else
        {
            base.SetModelAsset(iLevel);
        }
    }

    protected override void SetBuildingModel(BuildingModel pModel)
    {
        base.SetBuildingModel(pModel);

        // Passes the wake-up delay and effect radius to the trap model as explosion duration and
        // range. Before LoadAttributes has run, both fields are still 0.
        if (pModel is BuildingModelTrap)
        {
            BuildingModelTrap pTrap = (BuildingModelTrap)pModel;
            pTrap.SetExplosionDuration(GetWakeupWaitTime());
            pTrap.SetExplosionRange(GetEffectRange());
        }
    }

    public override void OnTasksLoaded()
    {
        base.OnTasksLoaded();

        // A trap that is upgrading stays visible even where OnSpawn would hide it.
        if (IsUpgrading())
        {
            SetModelVisible(true);
        }
    }

    protected override void UpdateModelAnimation()
    {
        bool bForceIdle = false;

        // Idle is forced in every non-fight mode and for traps upgrading during a fight. Otherwise
        // the model keeps whatever animation the wake-up sequence plays.
        if (GameModeChanger.IsFighting() == false)
        {
            bForceIdle = true;
        }
        else
        {
            if (IsUpgrading() == true)
            {
                bForceIdle = true;
            }
        }

        if (bForceIdle == true && GetBuildingModel() is BuildingModelTrap)
        {
            BuildingModelTrap pTrap = (BuildingModelTrap)GetBuildingModel();
            pTrap.Play("Idle", false);
        }
    }

    //////////////////////////////////////////////////////////////////////////
    //
    //  Balloon / Progress info methods
    //

    protected override bool MayShowProgressBalloon()
    {
        // In management mode a spent trap always shows its balloon, with localized text 1850, no
        // timer (0 remaining, 0 total) and no progress bar, so the four overrides below agree.
        if (GameModeChanger.IsManaging() && GetBuildingState() == BuildingState.DESTROYED)
        {
            return true;
        }

        return base.MayShowProgressBalloon();
    }

    public override string GetStateText()
    {
        if (GameModeChanger.IsManaging() && GetBuildingState() == BuildingState.DESTROYED)
        {
            return Lokaki.GetText(1850);
        }

        return base.GetStateText();
    }

    public override long GetProgressRemainingTick()
    {
        if (GameModeChanger.IsManaging() && GetBuildingState() == BuildingState.DESTROYED)
        {
            return 0;
        }

        return base.GetProgressRemainingTick();
    }

    public override long GetProgressTotalTime()
    {
        if (GameModeChanger.IsManaging() && GetBuildingState() == BuildingState.DESTROYED)
        {
            return 0;
        }

        return base.GetProgressTotalTime();
    }

    public override bool ShowProgress()
    {
        if (GameModeChanger.IsManaging() && GetBuildingState() == BuildingState.DESTROYED)
        {
            return false;
        }

        return base.ShowProgress();
    }
    //
    //////////////////////////////////////////////////////////////////////////
    #endregion // BaseBuilding methods

    //////////////////////////////////////////////////////////////////////////
    //
    //  BaseClanBuilding methods
    //
    //////////////////////////////////////////////////////////////////////////
    #region BaseClanBuilding methods
    public override void OnSpawn()
    {
        base.OnSpawn();

        // Traps start hidden. They are shown in management mode, and while visiting only when the
        // base owner's clan id matches the local clan id.
        bool bVisible = false;
        if (GameModeChanger.IsManaging() == true)
        {
            bVisible = true;
        }
        else if (GameModeChanger.IsVisiting() == true && SceneBuildingInfo.GetOwnerPlayer() != null
            && SceneBuildingInfo.GetOwnerPlayer().GetClanId() == ClanInfoController.Instance.ClanId)
        {
            bVisible = true; // Visible in visiting if is own clan base
        }

        SetModelVisible(bVisible);
    }
    #endregion // BaseClanBuilding

    //////////////////////////////////////////////////////////////////////////
    //
    //  IIndestructibleBuilding
    //
    //////////////////////////////////////////////////////////////////////////
    #region IIndestructibleBuilding methods

    protected IEnumerator WaitWakeupCoroutine()
    {
        // Wait 1 frame
        yield return null;

        // Wait "time to wake up" and play wake-up animation
        if (m_fWakeupWaitTime > 0)
        {
            PlayAttackAnimation();

            yield return new WaitForSeconds(m_fWakeupWaitTime);
        }

        // Fired before the activation check, so it is raised even when the trap does not activate.
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnTrapWakeup, this); // (To calculate traps in recipe level)

        // Check trap alive
        if (MayActivate() == true)
        {
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnTrapActivated, this);

            ApplyEffect();

            // Destroy Trap
            Kill(null);
        }
        else
        {
            // Un-detect
            SetColliderEnabled(true);
        }
    }

    protected void PlayAttackAnimation()
    {
        if (GetBuildingModel() is BuildingModelAnimated)
        {
            BuildingModelAnimated pAnimated = (BuildingModelAnimated)GetBuildingModel();
            pAnimated.Play("Attack");
        }
    }
    /// <summary>
    /// Returns true for every call, so WaitWakeupCoroutine takes its activation branch.
    /// </summary>
    public bool MayActivate()
    {
        bool bResult = true;

        return bResult;
    }
    /// <summary>
    /// Applies up to three independent effects to the same target set, each only when its attribute
    /// is positive: instant damage, timed slow, and hold.
    /// </summary>
    public void ApplyEffect()
    {
        // Wakeup Damage
        if (m_fWakeupDamage > 0)
        {
            BaseUnity[] vTargets = GetTargets();
            float fDamage = m_fWakeupDamage;
            DamageType eDamageType = DamageType.BY_DISTANCE;
            ATTACK_TYPE eAttackType = ATTACK_TYPE.ITEM_ATTACK;

            for (int i = 0; i < vTargets.Length; i++)
            {
                BaseUnity pTarget = vTargets[i];
                if (pTarget != null)
                {
                    // Damage is passed as a negative amount, with no direction vector.
                    ApplyDamage(pTarget, -fDamage, Vector3.zero, eDamageType, eAttackType);
                }
            }
        }

        if (m_fSlowDuration > 0)
        {
            const float fSlowInterval = 1.0f; // every second
            ApplySlowEffectOverTime(m_fSlowDuration, fSlowInterval);
        }

        if (m_fHoldStrength > 0)
        {
            ApplyHoldEffect(m_fHoldStrength);
        }
    }

    /// <summary>
    /// Spawns one slow particle sized to the effect radius for the whole duration, then hands the
    /// per-interval slow ticks to the Scheduler.
    /// </summary>
    public void ApplySlowEffectOverTime(float fTotalDuration, float fInterval)
    {
        SpawnSlowParticle(fTotalDuration, GetEffectRange());
        Scheduler.Execute(_ApplySlowEffectOverTime(fTotalDuration, fInterval));
    }

    /// <summary>
    /// Applies the slow in slices no longer than fInterval. For a total of 2.5 s and an interval of
    /// 1 s, the slices are 1, 1 and 0.5. Elapsed time is measured with Time.time, so a slice that
    /// took longer than its wait counts its real length, and the loop ends once the total is
    /// reached.
    /// </summary>
    protected IEnumerator _ApplySlowEffectOverTime(float fTotalDuration, float fInterval)
    {
        float fTotalElapsed = 0;

        while (fTotalElapsed < fTotalDuration)
        {
            float fLatestUpdate = Time.time;
            float fDuration = Mathf.Min(fInterval, fTotalDuration - fTotalElapsed);
            ApplySlowEffect(fDuration);

            yield return new WaitForSeconds(fDuration);

            fTotalElapsed += (Time.time - fLatestUpdate);
        }
    }

    /// <summary>
    /// Each call creates fresh SlowAttack and/or SlowEffect objects lasting fDuration on every
    /// non-null target, one kind per positive attribute.
    /// </summary>
    public void ApplySlowEffect(float fDuration)
    {
        bool bDoSlowAttack = false;
        bool bDoSlowMovement = false;
        if (m_fSlowAttack > 0)
        {
            bDoSlowAttack = true;
        }
        if (m_fSlowMovement > 0)
        {
            bDoSlowMovement = true;
        }

        if (bDoSlowAttack == true || bDoSlowMovement == true)
        {
            BaseUnity[] vTargets = GetTargets();

            float fSlowMovement = m_fSlowMovement;
            float fSlowAttack = m_fSlowAttack;

            for (int i = 0; i < vTargets.Length; i++)
            {
                BaseUnity pTarget = vTargets[i];
                if (pTarget != null)
                {
                    if (bDoSlowAttack == true)
                    {
                        new SlowAttack(pTarget, fSlowAttack, fDuration, this);
                    }
                    if (bDoSlowMovement == true)
                    {
                        new SlowEffect(pTarget, fSlowMovement, fDuration, this);
                    }
                }
            }
        }
    }

    protected void SpawnSlowParticle(float fDuration, float fSize)
    {
        if (GetBuildingModel() is BuildingModelTrap)
        {
            // The slow effect uses the model's first extra FX name; the hold head particle uses
            // the same index.
            const int FxIndexSlow = 0;
            BuildingModelTrap pModel = (BuildingModelTrap)GetBuildingModel();
            string[] vFxExtra = pModel.GetFxExtra();
            if (vFxExtra != null && vFxExtra.Length > FxIndexSlow)
            {
                string sSpawnName = vFxExtra[FxIndexSlow];
                ParticlePoolObject pParticle = pModel.SpawnParticle(sSpawnName, GetTransform());

                if (pParticle != null)
                {
                    pParticle.SetLifeTime(fDuration);
                    pParticle.SetSize(fSize);
                }
            }
        }
    }

    /// <summary>
    /// Creates the hold effect on the current targets, then waits in a coroutine for the targets to
    /// receive it before spawning particles.
    /// </summary>
    protected void ApplyHoldEffect(float fHoldStrenght)
    {
        BaseUnity[] vTargets = GetTargets();

        TrapHoldEffect.Create(vTargets, fHoldStrenght);

        Scheduler.Execute(CheckSpawnHoldParticles(vTargets));
    }

    /// <summary>
    /// Coroutine to delay the particle effect.
    /// that need to run after targets receive the TrapHoldEffect.
    /// </summary>
    protected IEnumerator CheckSpawnHoldParticles(BaseUnity[] vTargets)
    {
        // Polls every frame until each entry in vTargets reports a trap hold effect, and gives up
        // with an error after 5 seconds. With an empty array the counts match on the first check,
        // so particles are spawned at once for no targets.
        yield return null; // 1 frame delay

        float fStartTime = Time.time;
        BaseUnity[] vRealTargets;
        do
        {
            yield return null; // 1 frame delay

            float fTotalTime = Time.time - fStartTime;
            if (fTotalTime > 5.0f) // 5 second
            {
                Debug.LogError("timeout BaseTrap CheckSpawnHoldParticles for Feedbacks");
                yield break;
            }

            // Get BaseTargets with Hold Effect
            vRealTargets = System.Array.FindAll(vTargets, delegate (BaseUnity pTarget)
            {
                if (pTarget != null)
                {
                    return pTarget.HasTrapHoldEffect();
                }

                return false;
            });

        } while (vRealTargets.Length != vTargets.Length);

        // Then spawn Particle
        if (vRealTargets != null)
        {
            SpawnHoldParticles(vRealTargets);
        }
    }

    /// <summary>
    /// Spawns the head particle at the trap and a loop particle on each held unit, starts the hold
    /// audio loop, and listens for kills and releases so ReleaseHoldParticle can clean up. With no
    /// targets, only the head particle is spawned, and it is despawned after one second.
    /// </summary>
    protected void SpawnHoldParticles(BaseUnity[] vTargets)
    {
        const int FxIndexHoldLoop = 1;
        const int FxIndexHoldHead = 0;

        string sSpawnNameHoldLoop = null;
        string sSpawnNameHoldHead = null;

        if (GetBuildingModel() is BuildingModelTrap)
        {
            BuildingModelTrap pModel = (BuildingModelTrap)GetBuildingModel();
            string[] vFxExtra = pModel.GetFxExtra();

            if (vFxExtra != null)
            {
                if (vFxExtra.Length > FxIndexHoldLoop)
                {
                    sSpawnNameHoldLoop = vFxExtra[FxIndexHoldLoop];
                }
                if (vFxExtra.Length > FxIndexHoldHead)
                {
                    sSpawnNameHoldHead = vFxExtra[FxIndexHoldHead];
                }
            }
            // Spawned even when no name was found; SpawnParticle receives a null name in that
            // case.
            m_pHoldParticle = pModel.SpawnParticle(sSpawnNameHoldHead, GetTransform());

            if (vTargets.Length > 0)
            {
                // HoldLoop
                m_dHoldParticles = new Dictionary<BaseUnity, ParticlePoolObject>(vTargets.Length);
                for (int i = 0; i < vTargets.Length; i++)
                {
                    BaseUnity pUnit = vTargets[i];

                    if (pUnit != null)
                    {
                        ParticlePoolObject pFx = pModel.SpawnParticle(sSpawnNameHoldLoop, pUnit.GetTransform());

                        if (pFx != null)
                        {
                            m_dHoldParticles[pUnit] = pFx;
                        }
                    }
                }
                m_pAudioHoldLoop = VelsaniaAudioList.GetInstance().Play(m_sAudioHoldLoop);

                // Register event to clean particle on unit finish
                RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnEnemyKilled, OnEnemyKilled);
                RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnTrapHoldReleased, OnTrapHoldReleased);
            }
            else
            {
                const float fTotalDuration = 1; // 1 second

                if (m_pHoldParticle != null)
                {
                    Scheduler.Execute(new CommonDefs.SimpleCommand(delegate ()
                    {
                        m_pHoldParticle.Despawn();
                        m_pHoldParticle = null;
                    }), fTotalDuration);
                }

            }
        }
    }

    protected void OnEnemyKilled(RenrenorTriggerEvent pEvent)
    {
        BaseEnemy pEnemy = pEvent.GetParam<BaseEnemy>(0);
        if (pEnemy != null)
        {
            ReleaseHoldParticle(pEnemy);
        }
    }

    /// <summary>
    /// Another trap's hold may still be on the enemy, so its loop particle is removed only when no
    /// hold effect remains on it.
    /// </summary>
    protected void OnTrapHoldReleased(RenrenorTriggerEvent pEvent)
    {
        BaseEnemy pEnemy = pEvent.GetParam<BaseEnemy>(0);
        if (pEnemy != null)
        {
            if (pEnemy.HasTrapHoldEffect() == false)
            {
                ReleaseHoldParticle(pEnemy);
            }
        }
    }

    /// <summary>
    /// Despawns the target's loop particle. When the last one is gone, it also despawns the head
    /// particle, stops and deactivates the audio loop, and unregisters both listeners. The
    /// dictionary is created in SpawnHoldParticles, before these listeners are registered.
    /// </summary>
    public void ReleaseHoldParticle(BaseUnity pTarget)
    {
        ParticlePoolObject pFx;
        if (m_dHoldParticles.TryGetValue(pTarget, out pFx) && pFx != null)
        {
            pFx.Despawn();
            m_dHoldParticles.Remove(pTarget);
        }

        // we need to despawn the trap hold FX wen there is no more minions trapped
        if (m_dHoldParticles.Count == 0)
        {
            if (m_pHoldParticle != null)
            {
                m_pHoldParticle.Despawn();
                m_pHoldParticle = null;
            }

            // stop and remove audio loop
            if (m_pAudioHoldLoop != null)
            {
                m_pAudioHoldLoop.Stop();
                m_pAudioHoldLoop.gameObject.SetActive(false);
                m_pAudioHoldLoop = null;
            }

            RenrenorTriggerManager.RemoveEvent(OnEnemyKilled);
            RenrenorTriggerManager.RemoveEvent(OnTrapHoldReleased);
        }
    }

    public BaseUnity[] GetTargets()
    {
        // Queries enemies within the effect radius only when the cache holds nothing, so later
        // calls reuse the first result.
        if (m_vTargets.HasCache() == false)
        {
            float fEffectRange = GetEffectRange();
            m_vTargets = GetEnemiesAtArea(fEffectRange);
        }

        return m_vTargets;
    }

    /// <summary>
    /// Enables or disables the detection trigger by activating or deactivating the trigger's
    /// GameObject. It does nothing if there is no trigger.
    /// </summary>
    public void SetColliderEnabled(bool bEnabled)
    {
        if (GetAttackRangeTrigger() != null)
        {
            GetAttackRangeTrigger().gameObject.SetActive(bEnabled);
        }
    }

    //
    //////////////////////////////////////////////////////////////////////////
    #endregion // IIndestructibleBuilding

    //////////////////////////////////////////////////////////////////////////
    //
    //  Getter / Setter
    //
    //////////////////////////////////////////////////////////////////////////
    #region Getter / Setter

    public float GetEffectRange()
    {
        return m_fEffectRadius;
    }
    public float GetWakeupWaitTime()
    {
        return m_fWakeupWaitTime;
    }

    #endregion // Getter / Setter

    //////////////////////////////////////////////////////////////////////////
    //
    //  AttackRange & Collider Methods
    //
    //////////////////////////////////////////////////////////////////////////
    #region AttackRange & Collider Methods
    public AttackRange GetAttackRangeTrigger()
    {
        // Found once among the children and stored in the inherited field.
        if (m_pAttackRangeTrigger == null)
        {
            m_pAttackRangeTrigger = GetComponentInChildren<AttackRange>();
        }

        return m_pAttackRangeTrigger;
    }

    public override void OnEnemyEnterInAttackRange(BaseUnity pEnemy)
    {
        base.OnEnemyEnterInAttackRange(pEnemy);

        // Turning the trigger off stops further entries from reaching OnEnemyDetect while the trap
        // wakes up.
        SetColliderEnabled(false); //Works while move enemy-trap sustained

        OnEnemyDetect();
    }

    public void OnEnemyDetect()
    {
        // Only an active trap with no wake-up coroutine yet starts one, and it becomes visible at
        // that moment.
        if (IsActive() == true && m_pCoroutineWakeupWait == null)
        {
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnTrapDetectEnemy, this);
            
            m_pCoroutineWakeupWait = StartCoroutine(WaitWakeupCoroutine());
            SetModelVisible(true);
        }
    }
    #endregion // AttackRange & Collider Methods

    #region AUDIO
    public void InitAudio()
    {
        string sName = m_sAudioHoldLoop;
        // Loads the clip from the bundle and registers it only once, keyed by name, so later traps
        // reuse the entry.
        if (VelsaniaAudioList.GetInstance().HasAudioName(sName) == false)
        {
            AudioClip pClip = DorvenexBundles.Load<AudioClip>(DorvenexBundles.BUNDLES.UnitiesSounds, sName);
            VelsaniaAudioList.GetInstance().AddAudioItem(pClip, 1, 0, false, true);
        }
    }
    #endregion // AUDIO
}

/// <summary>
/// Holds a set of units with one strength value per target. It stuns them in 0.3 s pulses while
/// their strength is positive, and lowers each strength by 1 on every enemy-list input event that
/// names the unit.
/// </summary>
public class TrapHoldEffect
{
    protected bool m_bInitialized;
    protected BaseUnity[] m_vTargets;
    protected float[] m_vHoldStrength;
    protected float m_fInitialStrength;
    protected bool m_bAlive;
    protected int m_iTextCount;

    /// <summary>
    /// Every target starts at fStrength. Init is called for each element unless bNoInit is set, but
    /// its guard makes it run once. With a null or empty target array, no strengths are stored and
    /// Init never runs.
    /// </summary>
    public TrapHoldEffect(BaseUnity[] vTargets, float fStrength, bool bNoInit)
    {
        m_vTargets = vTargets;
        m_fInitialStrength = fStrength;

        if (vTargets != null && vTargets.Length > 0)
        {
            m_vHoldStrength = new float[vTargets.Length];

            for (int i = 0; i < m_vHoldStrength.Length; i++)
            {
                m_vHoldStrength[i] = fStrength;

                if (bNoInit == true)
                {
                    continue;
                }

                Init();
            }
        }
    }
    public TrapHoldEffect(BaseUnity[] vTargets, float fStrength)
        : this(vTargets, fStrength, false)
    {
    }

    public void Init()
    {
        // Check fail cases
        if (m_bInitialized == true)
        {
            return;
        }

        // Mark as initialized
        m_bInitialized = true;
        m_iTextCount = 0;

        // Register onRelease callback
        if (ReplaySystem.Instance.IsPlaying == false)
        {
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnEnemyListStartInput, OnEnemyListStartInput);
        }

        // Assign start effect to targets
        for (int i = 0; i < m_vTargets.Length; i++)
        {
            // Every target receives the effect, so a null entry in the array is not allowed here.
            m_vTargets[i].AddTrapEffect(this);
        }

        // Start mini-stun
        Scheduler.Execute(_HoldUpdate());
    }
    /// <summary>
    /// Unregisters every listener this instance added to the trigger manager.
    /// </summary>
    protected void Deinit()
    {
        RenrenorTriggerManager.RemoveEvent(this);
    }

    public float GetInitialStrength()
    {
        return m_fInitialStrength;
    }
    /// <summary>
    /// True only after _HoldUpdate has started and while at least one target's strength is still
    /// positive.
    /// </summary>
    public bool IsAlive()
    {
        bool bResult = false;
        
        if (m_bAlive == true)
        {
            bResult = false;
            if (m_vHoldStrength != null)
            {
                for (int i = 0; i < m_vHoldStrength.Length; i++)
                {
                    float fStrength = m_vHoldStrength[i];
                    if (fStrength > 0)
                    {
                        bResult = true;
                        break;
                    }
                }
            }
        }

        return bResult;
    }
    protected IEnumerator _HoldUpdate()
    {
        // Each pulse stuns for exactly the time the loop then waits, so stuns chain without a gap.
        float _fMiniStunDuration = 0.3f;

        m_bAlive = true;

        // Wait to simulate the wakeup time
        yield return null;

        bool bHasStunned = true;
        // The loop ends on the first pass that stuns nobody, when every target is dead, null, or
        // down to zero strength. Deinit then runs.
        while (bHasStunned == true)
        {
            bHasStunned = false;
            for (int i = 0; i < m_vTargets.Length; i++)
            {
                BaseUnity pTarget = m_vTargets[i];
                if (pTarget != null && pTarget.IsAlive() == true)
                {
                    float fCurrentStrength = m_vHoldStrength[i];

                    if (fCurrentStrength > 0)
                    {
                        pTarget.SetIsStunned(true, _fMiniStunDuration);

                        bHasStunned = true;

                        ShowLabelAnimation(pTarget);
                    }
                }
            }

            yield return new WaitForSeconds(_fMiniStunDuration);
        }

        Deinit();
    }

    /// <summary>
    /// One input event lowers by 1 the strength of each listed enemy this effect holds. The first
    /// valid attempt also locks troop spawning under the key "TrapHoldEffect" for 0.3 s.
    /// </summary>
    protected void OnEnemyListStartInput(RenrenorTriggerEvent pEvent)
    {
        List<BaseEnemy> vEnemies = pEvent.GetParam<List<BaseEnemy>>(0);
        if (vEnemies != null)
        {
            float fStrength = 1;

            List<BaseEnemy> vNormalReleased = new List<BaseEnemy>(vEnemies.Count);
            bool bDoConfigureTimeout = false;

            for (int i = 0; i < vEnemies.Count; i++)
            {
                BaseEnemy pEnemy = vEnemies[i];
                // A null result means the enemy is null, dead, or not held by this effect; such
                // enemies neither count as released nor set the lock.
                bool? bReleased = DoReleaseAttempt(pEnemy, fStrength);

                if (bReleased.HasValue)
                {
                    if (bReleased.Value == true)
                    {
                        vNormalReleased.Add(pEnemy);
                    }

                    if (bDoConfigureTimeout == false)
                    {
                        bDoConfigureTimeout = true;
                        TroopsManager.GetInstance().SetSpawnLocked("TrapHoldEffect", true);
                        Scheduler.Execute(new CommonDefs.SimpleCommand(delegate()
                        {
                            TroopsManager.GetInstance().SetSpawnLocked("TrapHoldEffect", false);
                        }), 0.3f);
                    }
                }
            }

            // While recording, each released enemy's battle id is stored alongside the index of
            // this effect in that enemy's trap list.
            if (vNormalReleased.Count > 0 && ReplaySystem.Instance.IsRecording)
            {
                int[] vTrappingSpawnIds = new int[vNormalReleased.Count];
                for (int i = 0; i < vTrappingSpawnIds.Length; i++)
                {
                    int iTrapIndex = vNormalReleased[i].FindTrapIndex(this);
                    vTrappingSpawnIds[i] = iTrapIndex;
                }

                List<object> vParams = new List<object>();
                int[] vReleasedDuringBattleIds = new int[vNormalReleased.Count];
                for (int i = 0; i < vReleasedDuringBattleIds.Length; i++)
                {
                    vReleasedDuringBattleIds[i] = vNormalReleased[i].m_iDuringBattleId;
                }
                vParams.Add(vReleasedDuringBattleIds);
                vParams.Add(vTrappingSpawnIds);
                ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.TRAP_HOLD_RELEASED, ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime, vParams);
            }
        }
    }
    /// <summary>
    /// Returns null when the unit is null, dead or not a target, false while strength remains, and
    /// true when this attempt brings it to zero or below. For example, strength 3 with steps of 1
    /// gives 2 (false), 1 (false), then 0 (true), which also fires OnTrapHoldReleased. An already
    /// spent target returns false without changing.
    /// </summary>
    public bool? DoReleaseAttempt(BaseUnity pBaseUnity, float fStrength)
    {
        bool? bResult = null;

        if (pBaseUnity != null)
        {
            if (pBaseUnity.IsAlive() == true)
            {
                int iIndex = System.Array.FindIndex(m_vTargets, delegate (BaseUnity pTarget)
                {
                    return object.ReferenceEquals(pTarget, pBaseUnity);
                });

                if (iIndex >= 0)
                {
                    bResult = false;
                    float fCurrentStrength = m_vHoldStrength[iIndex];
                    if (fCurrentStrength > 0)
                    {
                        float fPost = fCurrentStrength - fStrength;
                        if (fPost <= 0) // Releases
                        {
                            bResult = true;
                        }

                        m_vHoldStrength[iIndex] = fPost;
                    }

                    if (bResult.Value == true)
                    {
                        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnTrapHoldReleased, pBaseUnity, this);
                    }
                }
            }
        }

        return bResult;
    }

    public void ShowLabelAnimation(BaseUnity pTarget)
    {
        // Labels are not shown in replay mode; the count is left unchanged then.
        if (GameModeChanger.IsReplay() == true)
        {
            return;
        }

        m_iTextCount++;

        string sText = Lokaki.GetText(1853);
        if (string.IsNullOrEmpty(sText.Trim()))
        {
            return;
        }

        GameTextInfo pTextInfo = GameTextInfo.Spawn(pTarget.GetTransform(), sText, null, null, 0.3f);
        Vector2 vSpeed;
        vSpeed.x = 1;
        vSpeed.y = 0.4f;
        // Successive labels alternate direction. Count 1 drifts left (x = -1), count 2 drifts
        // right (x = 1), and so on.
        if (m_iTextCount % 2 == 0)
        {
            vSpeed.x *= 1;
        }
        else
        {
            vSpeed.x *= -1;
        }
        pTextInfo.SetSpeed(vSpeed);
        pTextInfo.SetPreOffset(pTarget.GetHeightAsVector3());
    }

    /// <summary>
    /// While recording, the effect is created and its targets' battle ids and strength are recorded
    /// as a trigger action. Outside replay it is only created, and during playback nothing is
    /// created here.
    /// </summary>
    public static void Create(BaseUnity[] vTarget, float fStrength)
    {
        if (ReplaySystem.Instance.IsRecording)
        {
            new TrapHoldEffect(vTarget, fStrength);
            List<object> vParams = new List<object>();
            int[] vReleasedDuringBattleIds = new int[vTarget.Length];
            for (int i = 0; i < vReleasedDuringBattleIds.Length; i++)
            {
                vReleasedDuringBattleIds[i] = vTarget[i].m_iDuringBattleId;
            }
            vParams.Add(vReleasedDuringBattleIds);
            vParams.Add(fStrength);
            ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.TRAP_HOLD_TRIGGERED, ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime, vParams);
        }
        else if (ReplaySystem.Instance.IsPlaying == false)
        {
            new TrapHoldEffect(vTarget, fStrength);
        }
    }
}
