/*
 * Drives a defensive building that picks enemies, turns its gun toward them and applies bullet
 * damage through pluggable behaviours. LoadAttributes rebuilds these behaviours from unit data.
 * Offensive ones rewrite damage on each bullet hit in OnBulletHit, defensive ones rewrite incoming
 * damage in TakeDamage, and a single attack behaviour is ticked from Update. Targeting is driven
 * by a flag: enemy births, hits and range exits raise m_bUpdateTarget, and UpdateTarget consumes
 * it. It keeps a live in-range target or takes the head of a candidate list that OnEnemyBorn fills
 * and that is re-sorted at most once per second. Final damage is cached for one frame, and the
 * rest of the code swaps gun models, plays build, sell, shot and random-look animations and loads
 * shot sounds.
 */
using UnityEngine;
using Optimization;
using System.Collections.Generic;
using System;

/// <summary>
/// Main base class for all DorvenexUnity Tower
/// </summary>
public class BaseTower : BaseBuilding, IBulletShooter
{ 
    #region Variables

    /// <summary>
    /// Components
    /// </summary>
    protected float? m_fFinalDamage;
    /// <summary>
    /// Ticked by Update and asked for damage and damage type; it stays null for towers without
    /// attack and outside fights.
    /// </summary>
    protected TowerAttackBehaviour m_pAttackBehaviour = null;
    /// <summary>
    /// Run in list order on every bullet hit of a tower that causes damage.
    /// </summary>
    protected readonly List<OffensiveTowerBehaviour> m_lOffensiveBehaviour = new List<OffensiveTowerBehaviour>();
    /// <summary>
    /// Run in list order on every hit taken while the tower is alive.
    /// </summary>
    protected readonly List<DefensiveTowerBehaviour> m_lDefensiveBehaviour = new List<DefensiveTowerBehaviour>();
    /// <summary>
    /// While true, IsActive reports false.
    /// </summary>
    protected bool m_bIsPacific = false;

    /// <summary>
    /// 3D model
    /// </summary>
    protected BuildingModelGun m_pGunModel;
    /// <summary>
    /// Set only when the current model is a BuildingModelTower, whose built-in gun is used instead
    /// of m_pGunModel.
    /// </summary>
    protected BuildingModelTower m_pModelTower;

    /// <summary>
    /// Target
    /// </summary>
    private bool m_bUpdateTarget = false;
    /// <summary>
    /// Comparer for target priority and candidate sorting; while null, UpdateTarget does nothing
    /// and GetTargetPriority defers to the base class.
    /// </summary>
    protected BaseTowerSort m_pPrioritySort = null;
    /// <summary>
    /// May still reference a dead unit until GetTarget or SetTarget drops it.
    /// </summary>
    protected BaseUnity m_pTarget;

    // Random look around
    protected VelsaniaTimingChecker m_pTimerRandomLook;

    /// <summary>
    /// Shot sound name
    /// </summary>
    private string m_sShotSoundName;

    // New target system
    protected List<BaseUnity> m_lTargetCandidates;
    /// <summary>
    /// Reference time for the 0.5 s retarget timer in Update.
    /// </summary>
    protected float m_fLatestUpdateTarget = 0.0f;
    /// <summary>
    /// Time of the last candidate sort, checked by MaySortTargets.
    /// </summary>
    protected float m_fLatestSortTarget = 0.0f;
    #endregion

    #region DorvenexUnity override functions
    /// <summary>
    /// Any AttackRange trigger found under the object is destroyed at start; in a fight the tower
    /// listens for newly born enemies through InitTargetTriggers.
    /// </summary>
    public override void Start()
    {
        if (GetAttackRangeTrigger() != null)
        {
            UnityEngine.Object.Destroy(GetAttackRangeTrigger().gameObject);
        }
        if (GameModeChanger.IsFighting())
        {
            InitTargetTriggers();
        }
    }

	protected override void Update()
	{
		base.Update();

        // Clearing the cache here makes GetFinalDamage recompute once per frame, so values that
        // changed since the previous frame are picked up.
        this.m_fFinalDamage = null;

        if(m_pAttackBehaviour != null && IsActive())
        {
            // The timer raises the retarget flag once more than 0.5 s have passed since
            // m_fLatestUpdateTarget. While the flag stays raised the timestamp keeps moving, so
            // the count starts from the last frame before UpdateTarget cleared it. Example: if the
            // flag was last seen raised at t=4.0, it is raised again on the first frame after
            // t=4.5.
            if(m_bUpdateTarget == false)
            {
                float fTimer = Time.time - m_fLatestUpdateTarget;
                if (fTimer > 0.5f)
                {
                    m_bUpdateTarget = true;
                }
            }
            else
            {
                m_fLatestUpdateTarget = Time.time;
            }
            // Ticked only while an attack behaviour exists and IsActive holds, so pacific towers
            // stop attacking here.
            m_pAttackBehaviour.OnTowerUpdate(m_eBuildingState);
        }
    }

    protected void LateUpdate()
    {
        // Barriers never random-look or turn toward a target.
        if(IsBarrier())
        {
            return;
        }

        // The random-look timer exists only after ResetRandomLookTime has run. Its firing shifts
        // the default rotation that LookAtTarget returns an idle gun to.
        if((m_pTimerRandomLook != null) && m_pTimerRandomLook.MayEndFrame())
        {
            DoRandomLook();
        }
        LookAtTarget();
    }

    protected void OnDestroy()
    {
        // Drops this tower's registrations with the trigger manager.
        RenrenorTriggerManager.RemoveEvent(this);
    }

    public override void Initialize(bool bSkipAnimation)
    {
        base.Initialize(bSkipAnimation);

        // The shot sound name follows the building type, e.g. Shot_ChainTower for a chain tower;
        // LoadSounds looks it up and OnShootTarget plays it.
        m_sShotSoundName = "Shot_" + GetBuildingType().ToString();
        LoadSounds(m_sShotSoundName);

        UpdateLifeParticle();

        // Initailize the random look around components
        if(GameModeChanger.IsManaging() || GameModeChanger.IsVisiting())
        {
            // Random look-around is set up only in manage and visit modes, and only when the
            // server definitions are loaded and allow random rotation.
            if(WebServiceHandler.GetInstance().m_ServerDefs != null && WebServiceHandler.GetInstance().m_ServerDefs.HasRandomTowerRotation())
            {
                ResetRandomLookTime();
            }
        }

    }
    public override void SetState(UnityState pState)
    {
        base.SetState(pState);
    }

    public override void BasicAttack()
    {
        base.BasicAttack();
    }

    public override float TakeDamage(float fDamage, Vector3 pHitPoint, DamageType eDamageType, ATTACK_TYPE pAttackType, BaseUnity pDamageCauser)
    {
        // A dead tower takes nothing further and returns the incoming damage unchanged.
        if (!IsAlive())
        {
            return fDamage;
        }
        // Each defensive behaviour may rewrite the damage and its type by reference, in list
        // order, so later behaviours see what earlier ones left. The base class and the caller
        // then get the rewritten amount.
        for(int i = 0; i < m_lDefensiveBehaviour.Count; ++i)
        {
            if(m_lDefensiveBehaviour[i] != null)
            {
                m_lDefensiveBehaviour[i].OnTowerTakeDamage(ref fDamage,pHitPoint, ref eDamageType, pDamageCauser);
            }
        }

        if (m_pTarget == null)
        {
            // We are struck by somebody, search for a target after this
            SetUpdateTarget(true);
        }

        base.TakeDamage(fDamage, pHitPoint, eDamageType, pAttackType, pDamageCauser);

        return fDamage;
    }

    public override void CreateDeadBody(Transform pDamageCauser)
    {
        base.CreateDeadBody(pDamageCauser);
    }

    public override void OnEnemyEnterInAttackRange(BaseUnity pEnemy)
    {
        base.OnEnemyEnterInAttackRange(pEnemy);

        // Enemy entered the attack range, check if we need a new target
        if (m_pTarget == null || (m_pTarget != null && !m_pTarget.IsAlive()))
        {
            // No target currently, pick a new one as soon as possible
            SetUpdateTarget(true);
        }
    }

    public override void OnEnemyStayInAttackRange(BaseUnity pEnemy)
    {
        base.OnEnemyStayInAttackRange(pEnemy);

        if(m_pAttackBehaviour != null)
        {
            // Lets the attack behaviour react to each enemy remaining inside the range trigger.
            m_pAttackBehaviour.OnEnemyStayInTowerAttackRange(pEnemy);
        }
    }

    public override void OnEnemyExitFromAttackRange(BaseUnity pEnemy)
    {
        base.OnEnemyExitFromAttackRange(pEnemy);

        // Compares plain references, bypassing any overloaded equality on the unit type, so only
        // the current target leaving raises the retarget flag.
        if ((object)pEnemy == (object)m_pTarget)
        {
            // Enemy is going out of range, check if we need a new target!
            SetUpdateTarget(true);
        }
    }

    public override BaseUnity GetTargetPriority(BaseUnity pCurrentTarget, BaseUnity pNewUnity)
    {
        if(m_pPrioritySort == null)
        {
            return base.GetTargetPriority(pCurrentTarget, pNewUnity);
        }
        // Uses the same comparer that sorts candidates. Only a result of exactly -1 (new unit
        // ranks first) switches targets; 0, 1 or any other value keeps the current one.
        int iUnity = m_pPrioritySort.Compare(pNewUnity, pCurrentTarget);
        if(iUnity == -1)
        {
            return pNewUnity;
        }
        return pCurrentTarget;
    }

    public override void SetLevel(int iLevel)
    {
        base.SetLevel(iLevel);

        AnimateTransitionLevel(iLevel);
    }

    public override void RecalculateAtrributes()
    {
        // Re-applying the current range pushes it into the range trigger through the
        // SetAttackRange override, before the base recalculation runs.
        SetAttackRange(GetAttackRange());

        base.RecalculateAtrributes();
    }

    public override void SetAttackRange(float fValue)
    {
        base.SetAttackRange(fValue);

        if (GetAttackRangeTrigger() != null)
        {
            GetAttackRangeTrigger().SetAuraRange(fValue);
        }
    }

    public override void OnDieCallback()
    {
        // A dying barrier notifies its EventHandler component, if it has one, before the base
        // death handling.
        if(IsBarrier())
        {
            Optimization.EventHandler pEventHandler = gameObject.GetComponent<Optimization.EventHandler>();
            if(pEventHandler != null)
            {
                pEventHandler.Notify();
            }
        }
        base.OnDieCallback();
    }


    public override Vector3 GetHeightAsVector3()
    {
        Vector3 pHeightVector = Vector3.zero;
        // With a separate gun model, the reported height adds the gun mesh on top of the base
        // height.
        if(GetGunModel() == null)
        {
            return base.GetHeightAsVector3();
        }

        pHeightVector = base.GetHeightAsVector3() + GetGunModel().GetMeshSizeAsHeight();
        return pHeightVector;
    }

    public override bool IsActive()
    {
        // Pacific towers report inactive, which stops the attack tick in Update and gun turning in
        // LookAtTarget.
        if (m_bIsPacific) return false;
        return base.IsActive();
    }

    protected override void SetBuildingModel(BuildingModel pModel)
    {
        base.SetBuildingModel(pModel);

        // m_pModelTower is set only when the model carries its own gun; otherwise SetModelAsset
        // may spawn a separate BuildingModelGun.
        if (pModel is BuildingModelTower)
        {
            m_pModelTower = (BuildingModelTower)pModel;
        }
        else
        {
            m_pModelTower = null;
        }
    }

    public override void SetSelected(bool bIsSelected)
    {
        if(IsBarrier())
        {
            // A barrier lets the Optimizer handle selection before the base selection runs.
            Optimizer.GetInstance().HandleBarrierSetSelected(bIsSelected, this);
        }

        base.SetSelected(bIsSelected);
    }

    public override void Upgrade()
    {
        base.Upgrade();
    }

    public override void Sell()
    {
        if (IsAlive())
        {
            // The tower is marked dead first, so TakeDamage ignores hits during the unbuild
            // animation and a second Sell does nothing.
            m_bIsAlive = false;
            // The refund is half the spent amount, scaled by remaining health and rounded up.
            // Example: 50 of 100 health with 300 spent gives 0.5*300*0.5 = 75; 33 of 100 with 100
            // spent gives 16.5, paid as 17.
            float fPercentage = GetHealth() / GetMaxHealth();
            int iEarned = Mathf.CeilToInt(fPercentage * GetSpentAmount() * 0.5f);
            Player.EarnThorium(iEarned);
            
            DorvenexUtility.ShowResourceFloatingText(GetTransform(), iEarned, RESOURCE_TYPE.Thorium, 1.0f, new Vector3(0, 15, 0));
            // AnimateUnbuild returns false when there is no Building clip, and the tower is then
            // despawned at once; otherwise AnimateUnbuild takes over removal.
            if(!AnimateUnbuild())
            {
                Despawn();
            }
        }
    }
    #endregion

    #region Public functions

    public AttackRange GetAttackRangeTrigger()
    {
        // Looked up lazily among the children and cached; the search runs again whenever the
        // cached reference compares equal to null.
        if (m_pAttackRangeTrigger == null)
        {
            m_pAttackRangeTrigger = GetComponentInChildren<AttackRange>();
        }
        return m_pAttackRangeTrigger;
    }

    /// <summary>
    /// Current damage of this tower, includes the upgrade-level for example
    /// This value influences the damage of thaose tower types that use the attack value as damage-value
    /// </summary>
    /// <returns></returns>
	public virtual float GetFinalDamage()
	{
        // Computed at most once per frame, since Update resets the cache. The attack behaviour
        // decides the damage when present; otherwise the unit's current attack damage is used.
        if (m_fFinalDamage == null)
        {
            if(m_pAttackBehaviour != null)
            {
                m_fFinalDamage = m_pAttackBehaviour.CalculateDamage();
            }
            else
            {
                m_fFinalDamage = GetCurrentAttackDamage();
            }
        }
        return m_fFinalDamage.Value;
	}
    #endregion

    #region IBulletShooter Members

    public virtual void OnBulletHit(BaseBullet.BULLET_HIT_INFO hitInfo)
    {
		// Damage and damage type start from the attack behaviour; with no attack behaviour the
		// type stays NONE until the final step.
		float fFinalDamage = GetFinalDamage();
		OffensiveTowerBehaviour pBehaviour;
		bool bSkipBulletDespawn = false;
		bool bUpdateTarget = false;
		DamageType eDamageType = DamageType.NONE;
		if(m_pAttackBehaviour != null)
		{
			eDamageType = m_pAttackBehaviour.GetDamageType();
        }

        if(CausesDamage())
        {
            // Each offensive behaviour may rewrite damage and type by reference, in list order.
            // Any one behaviour asking to reuse the bullet keeps it alive, and any one asking for
            // a retarget raises the flag.
            for(int i = 0; i < m_lOffensiveBehaviour.Count; ++i)
            {
                pBehaviour = m_lOffensiveBehaviour[i];
                if(pBehaviour != null)
                {
                    pBehaviour.OnTowerDealDamage(ref fFinalDamage, hitInfo, ref eDamageType);

                    if(pBehaviour.ReusesBullet())
                    {
                        bSkipBulletDespawn = true;
                    }

                    if(pBehaviour.RequiresUpdateTarget())
                    {
                        bUpdateTarget = true;
                    }
                }
            }
        }

        // The bullet is despawned unless a behaviour kept it; the hit info still holds the
        // reference for the fake-bullet check below.
        if (!bSkipBulletDespawn && hitInfo.m_pBullet != null)
        {
            hitInfo.m_pBullet.Despawn();
        }

        if(bUpdateTarget)
        {
            SetUpdateTarget(true);
        }

        // Fake bullets never deal damage, though the offensive behaviours above still ran for
        // them.
        if (hitInfo.m_pBullet != null && hitInfo.m_pBullet.IsFakeBullet())
        {
            // Nothing!
        }
        else if (hitInfo.m_pHitTarget != null && CausesDamage())
        {
            // A hit that still has no damage type is treated as NORMAL.
            if(eDamageType == DamageType.NONE)
            {
                eDamageType = DamageType.NORMAL;
            }
            // The final damage is passed negated, with this tower as the damage causer.
            hitInfo.m_pHitTarget.TakeDamage(-fFinalDamage, hitInfo.m_vFinalPos, eDamageType, ATTACK_TYPE.BASIC_ATTACK, this);
        }
    }

    #endregion

    #region Pooling
	public override void OnSpawn()
	{
		base.OnSpawn();
	}

	public override void OnDespawn()
	{
		base.OnDespawn();
	}
    #endregion

    #region Target

    protected void OnTargetDie(BaseUnity unity)
    {
        // Called through the die delegate registered in SetTarget: it drops the target and forces
        // a new choice regardless of the flag.
        SetTarget(null);
        UpdateTarget(true);
    }

    public void UpdateTarget(bool bForceUpdate = false)
    {
        // m_pPrioritySort is created in UpdatePriorityType only for unit data with attack above
        // zero; without it no target is ever chosen here.
        if(m_pPrioritySort == null)
        {
            return;
        }

        if (m_bUpdateTarget == false && bForceUpdate == false)
        {
            return;
        }
        // The flag is cleared before choosing, so a failed search waits for the next trigger or
        // for the 0.5 s timer in Update.
        SetUpdateTarget(false);

        bool bChange = false;
        // The current target is kept only if it is alive and still in attack range. Otherwise
        // GetNextTarget runs, and a null result from it clears the target.
        if (m_pTarget == null || !m_pTarget.IsAlive())
        {
            bChange = true;
        }
        else if (IsInAttackRange(m_pTarget))
        {
            bChange = false;
        }
        else
        {
            bChange = true;
        }

        if (bChange)
        {
            BaseUnity pNewTarget = GetNextTarget();
            SetTarget(pNewTarget);
        }
    }

    public void SetTarget(BaseUnity unity)
    {
        // Setting the same unit again sends no event and no replay record; it only drops a dead
        // target.
        if(object.ReferenceEquals(unity, m_pTarget))
        {
            if(unity != null && !unity.IsAlive())
            {
                m_pTarget = null;
            }
            return;
        }

        if (m_pTarget != null)
        {
            // Unhooks OnTargetDie from the old target, so that target's death no longer clears
            // this tower's new choice.
            m_pTarget.RemoveDieDelegate(OnTargetDie);
        }

        // The change event fires before m_pTarget is replaced, so the tower still holds the old
        // target while listeners run.
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnTowerChangeTarget, this, unity);

        m_pTarget = unity;

        if (m_pTarget != null)
        {
            // Each change is recorded for replay, with the target's battle id when there is a
            // target and without it when the target is cleared.
            ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.TOWER_ATTACK, ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime, m_iDuringBattleId, m_pTarget.m_iDuringBattleId);

            // OnTargetDie makes the target's death trigger an immediate retarget, and the gun
            // turns at once instead of waiting for LateUpdate.
            m_pTarget.SetDieDelegate(OnTargetDie);
            LookAtTarget();
        }
        else
        {
            ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.TOWER_ATTACK, ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime, m_iDuringBattleId);
        }
    }

    public override BaseUnity GetTarget()
    {
        // A dead target is dropped lazily whenever it is read.
        if(m_pTarget != null && !m_pTarget.IsAlive())
        {
            m_pTarget = null;
        }
        return m_pTarget;
    }

    private void SetUpdateTarget(bool bUpdate)
    {
        m_bUpdateTarget = bUpdate;
    }

    #endregion
    #region Behaviours

    public void SetPacific(bool bPacific)
    {
        m_bIsPacific = bPacific;
        // Becoming pacific also clears the target; IsActive reports false until SetPacific(false)
        // is called.
        if(bPacific)
        {
            SetTarget(null);
        }
    }

    public void SetAttackBehaviour(TowerAttackBehaviour behaviour)
    {
        // Don't do the re-aply
        if (behaviour != null && m_pAttackBehaviour != null)
        {
            // Passing a behaviour of the same concrete type keeps the existing instance and
            // ignores the new one.
            if(behaviour.GetType() == m_pAttackBehaviour.GetType())
            {
                return;
            }
        }

        if (m_pAttackBehaviour != null)
        {
            // The old behaviour is shut down and detached before the new one is stored.
            m_pAttackBehaviour.Deinit();
            m_pAttackBehaviour.SetOwner(null);
        }
        m_pAttackBehaviour = behaviour;
        if (m_pAttackBehaviour != null)
        {
            // The owner is set before Init runs.
            m_pAttackBehaviour.SetOwner(this);
            m_pAttackBehaviour.Init();
        }
    }

    public void AddOffensiveBehaviour(OffensiveTowerBehaviour behaviour, bool bUnique = false)
    {
        if(behaviour == null)
        {
            return;
        }
        // With bUnique, one existing behaviour of exactly the same type is removed first; without
        // it, duplicates accumulate and each one runs.
        if(bUnique)
        {
            RemoveBehaviour(behaviour.GetType());
        }
        behaviour.SetOwner(this);
        m_lOffensiveBehaviour.Add(behaviour);
    }

    public void AddDefensiveBehaviour(DefensiveTowerBehaviour behaviour, bool bUnique = false)
    {
        if (behaviour == null)
        {
            return;
        }
        if (bUnique)
        {
            RemoveBehaviour(behaviour.GetType());
        }
        behaviour.SetOwner(this);
        m_lDefensiveBehaviour.Add(behaviour);
    }

    public void RemoveBehaviour(Type type)
    {
        // The attack behaviour is matched first. Otherwise the list is chosen by whether the type
        // derives from OffensiveTowerBehaviour or DefensiveTowerBehaviour, and only the first
        // exact-type match is removed. IsSubclassOf is false for a type compared with itself, so
        // passing either base type removes nothing.
        if (m_pAttackBehaviour != null && m_pAttackBehaviour.GetType() == type)
        {
            SetAttackBehaviour(null);
        }
        else
        {
            BaseTowerBehaviour pBehaviour = null;
            if (type.IsSubclassOf(typeof(OffensiveTowerBehaviour)))
            {
                for(int i = 0; i < m_lOffensiveBehaviour.Count; ++i)
                {
                    if(m_lOffensiveBehaviour[i].GetType() == type)
                    {
                        pBehaviour = m_lOffensiveBehaviour[i];
                        m_lOffensiveBehaviour.RemoveAt(i);
                        break;
                    }
                }
            }
            else if (type.IsSubclassOf(typeof(DefensiveTowerBehaviour)))
            {
                for (int i = 0; i < m_lDefensiveBehaviour.Count; ++i)
                {
                    if (m_lDefensiveBehaviour[i].GetType() == type)
                    {
                        pBehaviour = m_lDefensiveBehaviour[i];
                        m_lDefensiveBehaviour.RemoveAt(i);
                        break;
                    }
                }
            }
            // pBehaviour holds the removed behaviour, if any, so only it loses its owner.
            if(pBehaviour != null)
            {
                pBehaviour.SetOwner(null);
            }
        }
    }

    public bool ContainsBehaviour<T>() where T : BaseTowerBehaviour
    {
        return GetBehaviour<T>() != null;
    }

    public void ClearBehaviours()
    {
        // The attack behaviour is detached through SetAttackBehaviour, which calls Deinit; the
        // list entries are dropped without SetOwner(null).
        SetAttackBehaviour(null);
        m_lOffensiveBehaviour.Clear();
        m_lDefensiveBehaviour.Clear();
    }

    public TowerAttackBehaviour GetAttackBehaviour()
    {
        return m_pAttackBehaviour;
    }

    /// <summary>
    /// Try not to make a copy of the behaviours while using this function
    /// </summary>
    /// <returns></returns>
    public OffensiveTowerBehaviour[] GetOffensiveBehaviours()
    {
        // ToArray allocates a new array on each call.
        return m_lOffensiveBehaviour.ToArray();
    }

    /// <summary>
    /// Try not to make a copy of the behaviours while using this function
    /// </summary>
    /// <returns></returns>
    public DefensiveTowerBehaviour[] GetDefensiveBehaviours()
    {
        return m_lDefensiveBehaviour.ToArray();
    }
    
    public T GetBehaviour<T>() where T : BaseTowerBehaviour
    {
        BaseTowerBehaviour pBehaviour = null;
        Type type = typeof(T);
        // Matching is by exact type, so asking for a base behaviour type does not find its
        // subclasses. The attack behaviour is checked first, and the list is chosen the same way
        // as in RemoveBehaviour.
        if (m_pAttackBehaviour != null && m_pAttackBehaviour.GetType() == type)
        {
            pBehaviour = m_pAttackBehaviour;
        }
        else if (type.IsSubclassOf(typeof(OffensiveTowerBehaviour)))
        {
            for (int i = 0; i < m_lOffensiveBehaviour.Count; ++i)
            {
                if (m_lOffensiveBehaviour[i].GetType() == type)
                {
                    pBehaviour = m_lOffensiveBehaviour[i];
                    break;
                }
            }
        }
        else if (type.IsSubclassOf(typeof(DefensiveTowerBehaviour)))
        {
            for (int i = 0; i < m_lDefensiveBehaviour.Count; ++i)
            {
                if (m_lDefensiveBehaviour[i].GetType() == type)
                {
                    pBehaviour = m_lDefensiveBehaviour[i];
                    break;
                }
            }
        }
        if(pBehaviour != null)
        {
            return (T)pBehaviour;
        }
        return null;
    }
    #endregion

    #region Unit Data

    public override void LoadAttributes(UnitData pData)
    {
        base.LoadAttributes(pData);

        // Behaviours are rebuilt from scratch on every load, so a stat missing from the data also
        // loses its behaviour.
        ClearBehaviours();

        // Each stat present in the data adds one offensive behaviour in this fixed order, which is
        // also the order in which OnBulletHit runs them.
        if (pData.HasCriticalChance())
        {
            OffensiveCriticalBehaviour behaviour = new OffensiveCriticalBehaviour();
            behaviour.SetCriticalChancePercentage(pData.GetCriticalChance());
            AddOffensiveBehaviour(behaviour);
        }

        if (pData.HasPoisonDamage())
        {
            OffensivePoisonBehaviour behaviour = new OffensivePoisonBehaviour();
            behaviour.SetDamagePerTick(pData.GetPoisonDamage());
            AddOffensiveBehaviour(behaviour);
        }

        if (pData.HasArmorPenetration())
        {
        }

        if (pData.HasSplash())
        {
            OffensiveSplashBehaviour behaviour = new OffensiveSplashBehaviour();
            behaviour.SetSplashDamagePercentage(pData.GetSplash());
            // Splash and chain both take their radius from the unit's attack radius.
            behaviour.SetRadius(pData.GetRadiusAttack());
            AddOffensiveBehaviour(behaviour);
        }

        if (pData.HasSlow())
        {
            OffensiveSlowMovementBehaviour behaviour = new OffensiveSlowMovementBehaviour();
            behaviour.SetSlowPercentage(pData.GetSlow());
            AddOffensiveBehaviour(behaviour);
        }

        if (pData.HasSlowAttack())
        {
            OffensiveSlowAttackBehaviour behaviour = new OffensiveSlowAttackBehaviour();
            behaviour.SetSlowPercentage(pData.GetSlowAttack());
            AddOffensiveBehaviour(behaviour);
        }

        if (pData.HasStunDuration())
        {
            OffensiveStunBehaviour behaviour = new OffensiveStunBehaviour();
            behaviour.SetStunDuration(pData.GetStunDuration());
            AddOffensiveBehaviour(behaviour);
        }

        if (pData.HasChainHit())
        {
            OffensiveChainBehaviour behaviour = new OffensiveChainBehaviour();
            behaviour.SetMaxChain(pData.GetChainHit());
            behaviour.SetChainRange(pData.GetRadiusAttack());
            AddOffensiveBehaviour(behaviour);
        }

        // Shield and damage return are defensive behaviours, run by TakeDamage in this order.
        if (pData.HasShieldHealth())
        {
            DefensiveShieldBarrierBehaviour behaviour = new DefensiveShieldBarrierBehaviour();
            behaviour.SetMaxDamageAbsorb(pData.GetShieldHealth(), true);
            AddDefensiveBehaviour(behaviour);
        }

        if (pData.HasDamageReturn())
        {
            DefensiveDamageReturnBehaviour behaviour = new DefensiveDamageReturnBehaviour();
            behaviour.SetDamageReturnPercentage(pData.GetDamageReturn());
            AddDefensiveBehaviour(behaviour);
        }

        // Only towers with attack above zero get a direct-shoot attack behaviour, and only during
        // a fight; otherwise m_pAttackBehaviour stays null after ClearBehaviours.
        if (pData.GetAttack() > 0)
        {
            // BASIC ATTACK
            if(GameModeChanger.IsFighting())
            {
                TowerAttackDirectShootBehaviour attackBehaviour = new TowerAttackDirectShootBehaviour();
                SetAttackBehaviour(attackBehaviour);
            }
        }
        UpdatePriorityType(pData);
    }

    protected void UpdatePriorityType(UnitData pData)
    {

        // Towers without attack keep whatever sort they already had.
        if (pData.GetAttack() <= 0)
        {
            return;
        }

        BaseTowerSort targetMethod = null;
        bool bCreateSort = false;
        // A plain BaseTowerSort is created only when none exists or the current one is of another
        // type; an existing BaseTowerSort is reused untouched.
        if (targetMethod == null)
        {
            if (m_pPrioritySort == null || m_pPrioritySort.GetType() != typeof(BaseTowerSort))
            {
                m_pPrioritySort = new BaseTowerSort();
                bCreateSort = true;
            }
        }
        else
        {
            if (m_pPrioritySort == null || m_pPrioritySort.GetType() != targetMethod.GetType())
            {
                m_pPrioritySort = targetMethod;
                bCreateSort = true;
            }
        }

        if (bCreateSort)
        {
            // Only a newly created sort is configured: zero tolerance, this tower as its unit,
            // then one Update.
            m_pPrioritySort.SetTolerance(0.0f);
            m_pPrioritySort.SetUnity(this);
            m_pPrioritySort.Update();
        }
    }
    #endregion
    #region Models

    protected void SetGunModel(BuildingModelGun pGunModel)
    {
        // The previous gun is despawned before the reference is replaced, so passing null removes
        // the gun.
        if (m_pGunModel != null)
        {
            m_pGunModel.Despawn();
        }
        m_pGunModel = pGunModel;
    }

    public bool IsBarrier()
    {
        return m_pBuildingSettings.m_eBuildingType == BUILDING_TYPE.Barrier;
    }

    protected override void ClearModelAsset()
    {
        base.ClearModelAsset();

        // Clearing the model also despawns any separate gun.
        SetGunModel(null);
    }

    protected override void SetModelAsset(int iLevel)
    {
        base.SetModelAsset(iLevel);

        // A barrier with its model joins the walls beside it (in a fight, its collider takes the
        // model's), as a warehouse gets its capacity view.
        if (Application.isPlaying && IsBarrier() && iLevel != -1 && m_pBuildingModel != null)
        {
            if (m_pViewBehaviour == null || m_pViewBehaviour.GetType() != typeof(WallConnectBehaviour))
            {
                m_pViewBehaviour = new WallConnectBehaviour();
                m_pViewBehaviour.SetOwner(this);
            }
        }

        // A tower model with its own gun never gets a separate one. Otherwise, when the loaded
        // model belongs to this building type, a gun is spawned for the current type and level;
        // when it does not, the gun is removed. At level -1 without a tower model, the gun is left
        // as it is.
        if (m_pModelTower != null)
        {
            SetGunModel(null);
        }
        else if (iLevel != -1)
        {
            if ((m_pBuildingModel != null) && (m_pBuildingModel.GetBuildingType() == GetBuildingType()))
            {
                SetGunModel(BuildingModelFactory.GetInstance().SpawnTowerGun(GetBuildingType(), GetLevel()));
                if (GetGunModel() != null)
                {
                    // The gun becomes a sibling of the building model under the same parent, and
                    // its position is then reset.
                    GetGunModel().GetTransform().parent = m_pBuildingModel.GetTransform().parent;
                    GetGunModel().ResetPosition();
                }
            }
            else
            {
                SetGunModel(null);
            }
        }
    }

    public Transform GetHead()
    {
        // The gun built into the tower model takes priority over a separate gun model; the result
        // is null when neither exists.
        if (m_pModelTower != null)
        {
            return m_pModelTower.GetGun();
        }
        else if (GetGunModel() != null)
        {
            return GetGunModel().GetTransform();
        }
        return null;
    }

    public Transform[] GetCannons()
    {
        // Same order as GetHead, but each source counts only if it reports cannons.
        if (m_pModelTower != null && m_pModelTower.HasCannon())
        {
            return m_pModelTower.GetCannons();
        }
        else if (GetGunModel() != null && GetGunModel().HasCannon())
        {
            return GetGunModel().GetCannons();
        }
        return null;
    }

    public BuildingModelGun GetGunModel()
    {
        return m_pGunModel;
    }
    #endregion
    #region Animations
    public void LookAtTarget()
    {
        // Inactive or pacific towers leave the gun where it is.
        if (!IsActive())
        {
            return;
        }
        if (m_pModelTower != null)
        {
            if (GetTarget() != null)
            {
                m_pModelTower.GunLookAt(GetTarget().GetTransform());
            }
            else
            {
                m_pModelTower.GunLookAt(null);
            }
        }
        else
        {
            Transform pHead = null;
            pHead = GetHead();
            if (pHead != null)
            {
                // With a separate gun, the aim is the look rotation toward the target combined
                // with the gun's default rotation. It is blended by Slerp with factor
                // 10*deltaTime: about a sixth of the remaining angle per frame at 60 fps, clamped
                // to a full snap below 10 fps.
                Quaternion endRot = GetGunModel().GetDefaultRotation();
                if (GetTarget() != null)
                {
                    Vector3 vTargetPostition = GetTarget().GetTransform().position;
                    Quaternion targetRot = Quaternion.LookRotation(vTargetPostition - pHead.position);
                    endRot = Quaternion.Slerp(pHead.rotation, targetRot * endRot, 10.0f * Time.deltaTime);
                }
                else
                {
                    // Without a target, the gun returns to its default rotation at a constant
                    // angular speed: the gun's rotation speed times the model time scale, in
                    // degrees per second.
                    endRot = Quaternion.RotateTowards(pHead.rotation, endRot, GetGunModel().GetRotationSpeed() * GetBuildingModel().GetTimeScale() * Time.deltaTime);
                }
                pHead.rotation = endRot;
            }
        }
    }

    public override void Kill(Transform pDamageCauser)
    {
        base.Kill(pDamageCauser);
    }

    public void OnShootTarget()
    {
        // The shot sound plays for every tower, but chain and splash towers skip the recoil
        // animation.
        PlayAudio(m_sShotSoundName);

        if (GetBuildingType() == BUILDING_TYPE.ChainTower || GetBuildingType() == BUILDING_TYPE.SplashTower) return;

        float fSpeed = MergeEffects().m_AffectAttackSpeed;
        // Attack speed from the merged effects scales the animation; zero or a negative value is
        // treated as normal speed 1.
        if (fSpeed <= 0) fSpeed = 1;

        if (m_pModelTower != null)
        {
            m_pModelTower.SetTimeScale(fSpeed);
            m_pModelTower.AnimateGunShooting();
        }
        else if (GetGunModel() != null)
        {
            Vector3 vStartPos = GetGunModel().GetStartPos();
            Vector3 vShootDirection = vStartPos;
            Vector3 vUp = GetGunModel().GetTransform().up;

            GetBuildingModel().SetTimeScale(fSpeed);
            // The recoil moves between the start position and a point two units along the gun's up
            // axis. It lasts 0.2 s divided by speed, e.g. 0.1 s at speed 2, and ping-pongs once.
            vUp *= 2.0f;
            vShootDirection = vStartPos + vUp;
            float fDuration = 0.2f;
            fDuration /= fSpeed;
            AnimatePosition animation = AnimatePosition.Do(GetGunModel().gameObject, EZAnimation.ANIM_MODE.To, vShootDirection, vStartPos, EZAnimation.linear, fDuration);
            animation.pingPong = true;
            animation.pingPongAmount = 1;
        }
    }

    protected void AnimateTransitionLevel(int iNewLevel)
    {
        // Without animations, a level change leaves the model as it is.
        if (HasAnimation())
        {
            SetModelFinalState(iNewLevel);
        }
    }

    protected void OnEndTransitionLevel(EZAnimation anim)
    {

    }

    protected void AnimateBuilding()
    {
        if (HasAnimation())
        {
            PlayAudio("TowerBuild");
            // Plays the Building clip on the unity model, with OnEndTransitionLevel as its end
            // callback, which does nothing.
            RunAnimClip.Do(m_unityModel.gameObject, "Building", 0f, 0f, 0f, null, OnEndTransitionLevel);
        }
    }

    protected bool AnimateUnbuild()
    {
        // Returns true whenever a Building clip exists, even if it was already playing and nothing
        // new starts, so Sell then does not despawn directly.
        if (HasAnimation())
        {
            AnimationState pBuildingAnim = GetAnimation()["Building"];
            if (pBuildingAnim != null)
            {
                if (!GetAnimation().IsPlaying("Building"))
                {
                    PlayAudio("TowerSell");
                    // The build clip runs backward at 1.5x from its end, and the tower leaves the
                    // units manager at once. OnAnimateUnbuild is scheduled for when the clip
                    // reaches its start: a 3 s clip gives 3/1.5 = 2 s.
                    pBuildingAnim.speed = -1.5f;
                    pBuildingAnim.time = pBuildingAnim.length;
                    GetAnimation().Play("Building");
                    GameWorld.GetUnitsManager().RemoveBuilding(this);
                    Scheduler.Execute(OnAnimateUnbuild, pBuildingAnim.time / Mathf.Abs(pBuildingAnim.speed));
                }
                return true;
            }
        }
        return false;
    }

    protected void OnAnimateUnbuild()
    {
        if (HasAnimation())
        {
            AnimationState pBuildingAnim = GetAnimation()["Building"];
            if (pBuildingAnim != null)
            {
                // Clip speed and time are restored to their forward defaults. Editor-placed towers
                // are then killed and destroyed, while others are despawned.
                pBuildingAnim.speed = 1;
                pBuildingAnim.time = 0;
                
                if (m_bCreatedInEditor)
                {
                    base.Kill(null);
                    Destroy(this.gameObject);
                }
                else
                {
                    Despawn();
                }
            }
        }
    }

    public override void SetModelFinalState(int iLevel)
    {
        base.SetModelFinalState(iLevel);

        if (HasAnimation())
        {
            // Samples the first frame of the clip named Fire plus the level, e.g. Fire3 for level
            // 3, to pose the model for that level.
            string sAnimeName = "Fire" + iLevel;
            AnimationClip pAnim = m_unityModel.gameObject.animation.GetClip(sAnimeName);
            if (pAnim != null)
            {
                m_unityModel.gameObject.SampleAnimation(pAnim, 0);
            }
        }
    }

    /// <summary>
    /// This empty override means the base model animation update does not run for towers.
    /// </summary>
    protected override void UpdateModelAnimation()
    {

    }
    #endregion

    #region Random spin

    protected void DoRandomLook()
    {
        if(WebServiceHandler.GetInstance().m_ServerDefs == null)
        {
            return;
        }

        // The server supplies the yaw added to the default rotation of the tower model or the
        // separate gun. An idle gun then turns toward it in LookAtTarget, and the timer is
        // re-armed with a fresh interval.
        float fResult = WebServiceHandler.GetInstance().m_ServerDefs.GetRandomTowerRotationValue();

        if (m_pModelTower != null)
        {
            m_pModelTower.AddDefaultRotation(new Vector3(0.0f, fResult, 0.0f));
        }
        else if (GetGunModel() != null)
        {
            GetGunModel().AddDefaultRotation(new Vector3(0.0f, fResult, 0.0f));
        }
        ResetRandomLookTime();
    }

    protected void ResetRandomLookTime()
    {
        if (WebServiceHandler.GetInstance().m_ServerDefs == null)
        {
            return;
        }

        if (m_pTimerRandomLook == null)
        {
            // The timer is created on first use and reused afterwards; each call sets its delay
            // from the server interval.
            m_pTimerRandomLook = new VelsaniaTimingChecker(10);
        }

        float fResult = WebServiceHandler.GetInstance().m_ServerDefs.GetRandomTowerRotationInterval();

        m_pTimerRandomLook.SetDelayRate(fResult);
    }
    #endregion

    #region Sound
    public virtual bool LoadSounds(string sSoundName)
    {
        // Loads the clip from Resources and registers a new AudioSource object under the shared
        // audio list on the tower SFX channel. When the resource is missing it returns false and
        // registers nothing.
        AudioClip pClip = (AudioClip)Resources.Load( "Audio/Sfx/Towers/" + sSoundName, typeof(AudioClip));
        if (pClip != null)
        {
            GameObject pObject = new GameObject(sSoundName);

            AudioSource pSource = pObject.AddComponent<AudioSource>();
            pSource.playOnAwake = false;
            pSource.clip = pClip;

            pObject.transform.parent = VelsaniaAudioList.GetInstance().transform;
            VelsaniaAudioList.GetInstance().AddAudioItem(pObject, 2, AudioChannelController.CHANNEL.SFX_TOWER, false);
            return true;
        }
        return false;
    }

    public virtual void PlaySound(string sSoundName)
    {
        // Plays the sound by name through the audio list, and logs an error when nothing is
        // registered under that name.
        if (VelsaniaAudioList.GetInstance().GetAudioByName(sSoundName) != null)
        {
            VelsaniaAudioList.GetInstance().Play(sSoundName);
        }
        else
        {
            Debug.LogError("Sound not found: " + sSoundName);
        }
    }
    #endregion

    #region Dynamic physics grid

    public override void ClearDynamicGridObstacle()
    {
        // Only barriers that have a grid obstacle component clean it up.
        if (this.GetUnityType() == UnityType.Barrier && m_DynamicGridObstacle)
        {
            m_DynamicGridObstacle.OnDestroy();
        }
    }
    #endregion



    #region New target assignment stuff

    protected void InitTargetTriggers()
    {
        // Barriers never collect target candidates. Other towers get an empty list with room for
        // 30, subscribe to enemy births and start the retarget timer.
        if (!IsBarrier())
        {
            m_lTargetCandidates = new List<BaseUnity>(30);
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnEnemyBorn, OnEnemyBorn);
            m_fLatestUpdateTarget = Time.time;
        }
    }

    protected void OnEnemyBorn( RenrenorTriggerEvent pEvent )
    {
        // An enemy becomes a candidate only when visible and on another team. Its die delegate
        // removes it again, and the flag makes the next UpdateTarget consider it. No check is made
        // for an enemy already in the list.
        var newEnemy = pEvent.GetParam<BaseEnemy>(0);
        if ( newEnemy != null )
        {
            if ( CanSee(newEnemy) == true )
            {
                if ( !newEnemy.IsSameTeam(GetUnityTeam()) )
                {
                    m_lTargetCandidates.Add(newEnemy);
                    newEnemy.SetDieDelegate(OnEnemyDie);
                    m_bUpdateTarget = true;
                }
            }
        }
    }

    protected void OnEnemyDie( BaseUnity unity )
    {
        // Removes one occurrence of the unit from the candidates.
        m_lTargetCandidates.Remove(unity);
    }


    protected BaseUnity GetNextTarget()
    {
        BaseUnity pNewTarget = null;

        // Candidates are re-sorted with the priority comparer at most once per second, so enemies
        // added since then keep their appended place until the next sort. Example: with a sort at
        // t=10, a call at t=10.5 uses the t=10 order.
        if ( MaySortTargets() == true )
        {
            m_lTargetCandidates.Sort(m_pPrioritySort);
            m_fLatestSortTarget = Time.time;
        }

        if ( m_lTargetCandidates.Count > 0 )
        {
            var candidate = m_lTargetCandidates[0];
            // Only the head candidate is tried; if it is out of range, no target is chosen even
            // when later candidates are in range.
            if ( IsInAttackRange(candidate) )
            {
                pNewTarget = candidate;
            }
        }

        return pNewTarget;
    }

    protected bool MaySortTargets()
    {
        bool bMaySort = false;
        float fDeltaTime = Time.time - m_fLatestSortTarget;
        // Requires strictly more than one second since the last sort; since m_fLatestSortTarget
        // starts at 0, the first sort can happen once game time passes 1 s.
        if ( fDeltaTime > 1.0f )
        {
            bMaySort = true;
        }
        return bMaySort;
    }
    #endregion
}
