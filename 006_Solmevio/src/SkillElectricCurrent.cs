/*
 * Chain-lightning skill: SkillElectricCurrent plays the cast effects in Use, and
 * CreateElectricCurrent spawns a pooled ElectricCurrent. The current flies to the nearest eligible
 * enemy, damages it, then looks for the next one until its hit budget or the candidates run out.
 * The skill owns two lists, units already hit and units currently targeted, and every live current
 * checks both so that currents in one cast never chase or strike the same unit. A current may
 * split once: through OnDivide the skill spawns children at its position with the remaining hits
 * and no further splitting. Each current reports its end through its delegate, and OnFinishSkill
 * despawns it, clearing the hit list once no current is left.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElectricCurrent : BaseProjectile
{
    private BaseUnity m_pOwner;
    private SkillElectricCurrent m_pSkillReference;
    private BaseUnity m_pCurrentTarget;
    public delegate void OnCompleteDelegate(ElectricCurrent pElectricCurrent);
    public OnCompleteDelegate m_onCompleteCallback;

    private Vector3 m_vDirection;
    public float m_movementSpeed;
    /// <summary>
    /// Compared against a squared distance in Update, so 0.1 means within about 0.32 units of the
    /// aim point.
    /// </summary>
    public float m_minDistance = 0.1f;
    public Vector3 m_targetOffSet;

    /// <summary>
    /// Counts only confirmed hits; a target that dies in flight or was already struck by another
    /// current does not add to it.
    /// </summary>
    private EncodedInt m_iTargetsCount;
    private EncodedInt m_iMaxTargets;
    private EncodedInt m_iHitsToSplit;
    private EncodedInt m_iSplitAmount;

    private EncodedFloat m_fDamage;
    private EncodedFloat m_fSearchRadius;

    private int m_iEnemiesLayer;

    private SpawnPool m_pExplosionPool;
    private SpawnPool m_pLightningPool;

    /// <summary>
    /// Every field is reset here because instances are reused from a pool. GetNextTarget runs at
    /// once, so if no eligible enemy is within fSearchRadius the current completes, and its
    /// callbacks fire, before Initialize returns.
    /// </summary>
    public void Initialize(BaseUnity pOwner, SkillElectricCurrent pSkillReference, int iMaxTargets, float fDamage, SpawnPool pExplosionEffectPool, int iHitsToSplit, float fSearchRadius, int iSplitAmount, int iEnemiesLayer)
    {
        m_pCurrentTarget = null;
        m_fSearchRadius = fSearchRadius;
        m_pOwner = pOwner;
        m_pSkillReference = pSkillReference;
        m_iEnemiesLayer = iEnemiesLayer;
        m_iMaxTargets = iMaxTargets;
        m_fDamage = fDamage;
        m_iHitsToSplit = iHitsToSplit;
        m_iTargetsCount = 0;
        m_iSplitAmount = iSplitAmount;

        GetNextTarget();
        ClearParticle();
        Scheduler.Execute(PlayParticle);
    }

    /// <summary>
    /// Moves only while a target is set; a target that dies in flight is replaced by a new search
    /// instead of being struck.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (m_pCurrentTarget != null)
        {
            if (!m_pCurrentTarget.IsAlive())
            {
                GetNextTarget();
            }
            else
            {
                Vector3 targetPositionPlusOffSet = m_pCurrentTarget.GetTransform().position + m_targetOffSet;

                m_vDirection = (targetPositionPlusOffSet - GetTransform().position).normalized;
                // Steps m_movementSpeed units per second toward the target's position raised by
                // m_targetOffSet.
                GetTransform().position += (m_vDirection * m_movementSpeed * Time.deltaTime);
                float distance = (targetPositionPlusOffSet - GetTransform().position).sqrMagnitude;
                if(distance <= m_minDistance)
                {
                    OnTargetReached();
                }
            }
        }
    }

    void CreateEffect(Vector3 pTargetPosition)
    {
    }

    /// <summary>
    /// Linear search for the closest candidate; the 9999 start value means units farther than that
    /// are never picked.
    /// </summary>
    private void GetNextTarget()
    {
        float greatestDistance = 9999f;

        // TeamType.NONE is passed, so team filtering is done by the owner comparison below.
        List<BaseUnity> pTargetList = IAHelper.OverlapUnities(GetTransform().position, m_fSearchRadius, m_iEnemiesLayer, TeamType.NONE);

        BaseUnity pNearestTarget = null;
        for (int i = 0; i < pTargetList.Count; i++)
        {
            BaseUnity pTarget = pTargetList[i];

            // Skips allies, dead or invincible units, items, barriers, units already hit this cast
            // and units another current is chasing.
            if (pTarget.GetUnityTeam() != m_pOwner.GetUnityTeam() && pTarget.IsAlive() && !pTarget.IsInvencible() &&
                pTarget.GetUnityType() != UnityType.Item && pTarget.GetUnityType() != UnityType.Barrier && 
                !m_pSkillReference.GetHitUnits().Contains(pTarget) && !m_pSkillReference.GetTargetUnits().Contains(pTarget))
            {
                float distance = Vector3.Distance(GetTransform().position, pTarget.GetTransform().position);
                if (distance < greatestDistance)
                {
                    greatestDistance = distance;
                    pNearestTarget = pTarget;                    
                }
            }
        }

        if (pNearestTarget == null)
        {
            // With no candidate left the current ends, and its callbacks report completion to the
            // skill.
            OnComplete();
        }
        else
        {

            m_pCurrentTarget = pNearestTarget;
            // Registering the target before flying lets other currents, which filter on
            // GetTargetUnits, pick different units.
            m_pSkillReference.OnTargetEnemy(m_pCurrentTarget);
            // Only the collider height is kept, so the current aims above the target's pivot:
            // bounds of 1 x 2 x 1 give an offset of (0, 2, 0).
            m_targetOffSet = m_pCurrentTarget.GetCollider().bounds.size;
            m_targetOffSet.x = m_targetOffSet.z = 0;
        }
    }

    /// <summary>
    /// Puts the current on its target and resolves the hit in the same call, skipping the flight.
    /// </summary>
    public void Move()
    {
        if (m_pCurrentTarget != null)
        {
            GetTransform().position = m_pCurrentTarget.GetTransform().position;
            OnTargetReached();
        }
    }

    private void OnTargetReached()
    {
        // If another current struck this unit first, nothing is counted or damaged and the current
        // just retargets.
        if (!m_pSkillReference.GetHitUnits().Contains(m_pCurrentTarget))
        {
            m_pSkillReference.PlaySound(SkillElectricCurrent.ONHIT_SOUND, 0);
            m_iTargetsCount++;

            m_pSkillReference.OnHitEnemy(m_pCurrentTarget);
            // The damage is passed as the negative of m_fDamage.
            m_pOwner.ApplyDamage(m_pCurrentTarget, -m_fDamage, m_pCurrentTarget.GetTransform().position, DamageType.MAGIC, ATTACK_TYPE.SKILL_ATTACK);

            if (GetExplosionPool() != null)
            {
                // The impact effect is raised by the target's GetColliderRadiusY above its
                // position.
                Vector3 effectOffset = new Vector3(0, m_pCurrentTarget.GetColliderRadiusY(), 0);
                GetExplosionPool().Spawn<ParticlePoolObject>(m_pCurrentTarget.GetTransform().position + effectOffset, Quaternion.identity);
            }

            // Cleared before the next search so that, when GetNextTarget finds nothing, Update
            // stops moving the finished current.
            m_pCurrentTarget = null;
            if (m_iTargetsCount < m_iMaxTargets)
            {
                // Splitting happens once, on the hit whose count equals m_iHitsToSplit: with max
                // 6, split at 2 and amount 2, the second hit spawns two children while this
                // current keeps going up to 6 hits.
                if(MaySplit() && m_iTargetsCount == m_iHitsToSplit)
                {
                    for (int i = 0; i < m_iSplitAmount; i++)
                    {
                        m_pSkillReference.OnDivide(this);
                    }
                }
                // Runs after the children have spawned; they have already claimed their targets,
                // so this search picks another unit.
                GetNextTarget();
            }
            else
            {
                OnComplete();
            }
        }
        else
        {
            GetNextTarget();
        }
    }

    public void OnComplete()
    {
        ExecuteOnCompleteDelegate();
    }

    public void AddOnCompleteDelegate(OnCompleteDelegate pCallback)
    {
        m_onCompleteCallback += pCallback;
    }

    public void RemoveOnCompleteDelegate(OnCompleteDelegate pCallback)
    {
        m_onCompleteCallback -= pCallback;
    }

    /// <summary>
    /// The delegate is cleared after it runs, so each subscription fires at most once and a reused
    /// pooled instance starts with none; subscribers must add themselves again for every flight.
    /// </summary>
    public void ExecuteOnCompleteDelegate()
    {
        if (m_onCompleteCallback != null)
            m_onCompleteCallback(this);

        m_onCompleteCallback = null;
    }

    /// <summary>
    /// Looked up lazily by the name SkillElectricCurrent.CreateFXPools gives the impact pool,
    /// because the skill does not keep that pool in a field.
    /// </summary>
    public SpawnPool GetExplosionPool()
    {
        if (m_pExplosionPool == null)
        {
            m_pExplosionPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Templar_ChainImpactPool");
        }
        return m_pExplosionPool;
    }

    public SpawnPool GetLightningEffectPool()
    {
        if (m_pLightningPool == null)
        {
            m_pLightningPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_LightningEffectPool");
        }
        return m_pLightningPool;
    }

    /// <summary>
    /// A hits-to-split value of zero or less turns splitting off; OnDivide gives every child 0.
    /// </summary>
    protected bool MaySplit()
    {
        if(m_iHitsToSplit > 0)
        {
            return true;
        }
        return false;
    }

    public int GetHitTargetCount()
    {
        return m_iTargetsCount;
    }
}

public class SkillElectricCurrent : ConsumableSkill 
{
    private const string ACTIVATION_SOUND = "hero3-skill1";
    public const string ONHIT_SOUND = "hero3-skill2";

    /// <summary>
    /// Filled from the skill data bonuses in LoadAttributes; they set the hit budget, the hit count
    /// that triggers a split and how many children a split spawns.
    /// </summary>
    private EncodedInt m_iMaxHit;
    private EncodedInt m_iHitsToSplit;
    private EncodedInt m_iSplitAmount;

    private SpawnPool m_pElectricCurrentPool;
    private SpawnPool m_pExplosionEffectPool;
    private SpawnPool m_pAactivationEffectPool;

    private ElectricCurrent m_pMainElectricCurrent;
    /// <summary>
    /// Shared by every live current of the cast: a unit moves from m_lTargetUnits to m_lHitUnits
    /// when it is struck.
    /// </summary>
    private List<BaseUnity> m_lHitUnits = new List<BaseUnity>();
    private List<BaseUnity> m_lTargetUnits = new List<BaseUnity>();
    /// <summary>
    /// Live currents; OnFinishSkill removes each one, and an empty list marks the end of the cast.
    /// </summary>
    private List<ElectricCurrent> m_lEletrictCurrents = new List<ElectricCurrent>();

    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);

        // Pools and sounds are created only once, even when Initialize is called again.
        if (!m_createdFXPool)
        {
            CreateFXPools();

            LoadSounds(ACTIVATION_SOUND);
            LoadSounds(ONHIT_SOUND);
        }

        SetUseMode(SkillUseMode.Activation);
    }

    public override SkillType GetSkillType()
    {
        return SkillType.ELECTRIC_CURRENT;
    }

    public override void CreateFXPools()
    {
        base.CreateFXPools();
        GameObject pPrefab = ResourceDefs.GetPrefab("Prefabs/Skills/SkillObject/ElectricCurrent_Object");

        m_pElectricCurrentPool = SpawnPool.Create(pPrefab, "ElectricCurrentPool", true, 2);

        pPrefab = ResourceDefs.GetParticlesPrefab("Hero03/FX_Templar_ChainLightningActivation");
        m_pAactivationEffectPool = SpawnPool.Create(pPrefab, "FX_Templar_ChainLightningActivationPool", true, 1);

        pPrefab = ResourceDefs.GetParticlesPrefab("Hero03/FX_Templar_ChainImpact");
        SpawnPool pExplosionPool = SpawnPool.Create(pPrefab, "FX_Templar_ChainImpactPool", true, 5);


        AttachInParent(m_pAactivationEffectPool.gameObject);
        AttachInParent(m_pElectricCurrentPool.gameObject);
        AttachInParent(pExplosionPool.gameObject);
    }

    public override void LoadAttributes(SkillType pType)
    {
        base.LoadAttributes(pType);

        if (m_pData != null)
        {
            // Bonuses are read as floats and rounded to whole counts, so 2.6 gives 3 hits.
            m_iMaxHit = Mathf.RoundToInt(m_pData.Value.GetAttributeBonus01());
            m_iHitsToSplit = Mathf.RoundToInt(m_pData.Value.GetAttributeBonus02());
            m_iSplitAmount = Mathf.RoundToInt(m_pData.Value.GetAttributeBonus03());
        }
    }

    /// <summary>
    /// Use plays the activation effect, sound and animation but spawns no current;
    /// CreateElectricCurrent has to be called for that.
    /// </summary>
    public override bool Use()
    {
        base.Use();

        PlayOnUseSound();

        GetActivationEffectPool().Spawn<ParticlePoolObject>(GetOwnerTransform().position, Quaternion.identity);
        PlaySound(ACTIVATION_SOUND, 0);

        GetHero().USESKILLAction("Skill_ElectricCurrent");
        GetHero().SetAnimation("Skill_ElectricCurrent", false, true, false);

        // Emptying the hit list lets a new cast strike units that the previous cast hit.
        m_lHitUnits.Clear();        
        return true;
    }

    public override void SetTutorialSettings()
    {
        // This range is also the search radius of each hop, since CreateElectricCurrent passes
        // m_fSkillRange as fSearchRadius.
        m_fSkillRange = 70f;
    }

    public void CreateElectricCurrent()
    {
        ResetCooldown();

        m_pMainElectricCurrent = GetElectricCurrentPool().Spawn<ElectricCurrent>(GetTransform().position, Quaternion.identity);
        // The callback is added before Initialize because Initialize can complete the current at
        // once when no enemy is in range.
        m_pMainElectricCurrent.AddOnCompleteDelegate(OnFinishSkill);

        float effectiveDamage = m_fSkillDamage;
        // Owner scaling is applied once per current: 100 skill damage with a factor of 1.5 gives
        // 150 per hit.
        effectiveDamage *= GetOwnerDamageFactor();

        m_pMainElectricCurrent.Initialize(GetOwner(), this, m_iMaxHit, effectiveDamage, m_pExplosionEffectPool, m_iHitsToSplit, m_fSkillRange, m_iSplitAmount, GetEnemyLayer());

        if (!m_lEletrictCurrents.Contains(m_pMainElectricCurrent))
        {
            m_lEletrictCurrents.Add(m_pMainElectricCurrent);
        }
    }

    public void OnTargetEnemy(BaseUnity pTarget)
    {
        m_lTargetUnits.Add(pTarget);
    }

    public void OnHitEnemy(BaseUnity pEnemy)
    {
        m_lHitUnits.Add(pEnemy);
        m_lTargetUnits.Remove(pEnemy);
    }

    /// <summary>
    /// Each call spawns one child at the parent's position, and m_pMainElectricCurrent then refers
    /// to that newest child.
    /// </summary>
    public void OnDivide(ElectricCurrent pElectricCurrentParent)
    {
        m_pMainElectricCurrent = GetElectricCurrentPool().Spawn<ElectricCurrent>(pElectricCurrentParent.GetTransform().position, Quaternion.identity);
        m_pMainElectricCurrent.AddOnCompleteDelegate(OnFinishSkill);

        // A child gets the hits the parent has not used yet: a budget of 6 with 2 parent hits
        // gives 4.
        int iMaxHitValue = m_iMaxHit - pElectricCurrentParent.GetHitTargetCount();

        float effectiveDamage = m_fSkillDamage;
        effectiveDamage *= GetOwnerDamageFactor();

        // Passing 0 for hits-to-split and split amount means a child never splits again.
        m_pMainElectricCurrent.Initialize(GetOwner(), this, iMaxHitValue, effectiveDamage, m_pExplosionEffectPool, 0, m_fSkillRange, 0, GetEnemyLayer());
        
        if (!m_lEletrictCurrents.Contains(m_pMainElectricCurrent))
        {
            m_lEletrictCurrents.Add(m_pMainElectricCurrent);
        }
    }

    /// <summary>
    /// Called through each current's completion delegate; m_lHitUnits is kept until the last
    /// current of the cast has finished.
    /// </summary>
    public void OnFinishSkill(ElectricCurrent pElectricCurrent)
    {
        m_lEletrictCurrents.Remove(pElectricCurrent);
        pElectricCurrent.Despawn();

        if (m_lEletrictCurrents.Count < 1)
        {
            m_lHitUnits.Clear();
        }
    }

    public SpawnPool GetElectricCurrentPool()
    {
        if (m_pElectricCurrentPool == null)
        {
            m_pElectricCurrentPool = PoolManager.GetInstance().GetPool<SpawnPool>("ElectricCurrentPool");
        }
        return m_pElectricCurrentPool;
    }

    public SpawnPool GetActivationEffectPool()
    {
        if (m_pAactivationEffectPool == null)
        {
            m_pAactivationEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Templar_ChainLightningActivationPool");
        }
        return m_pAactivationEffectPool;
    }

    public List<BaseUnity> GetHitUnits()
    {
        return m_lHitUnits;
    }

    public List<BaseUnity> GetTargetUnits()
    {
        return m_lTargetUnits;
    }

    protected override void OnCheckDefenderSkill()
    {
        base.OnCheckDefenderSkill();
        // Casts automatically whenever HasEnemyAroundOrHpBelow returns true for these arguments.
        if (HasEnemyAroundOrHpBelow(3, 0.5f, true))
        {
            Use();
        }
    }

}
