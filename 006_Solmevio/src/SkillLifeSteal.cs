using UnityEngine;

/// <summary>
/// Creates an HP steal skill. Once active, the hero will recover part
/// of the damage it does to opponents.
/// </summary>
public class SkillLifeSteal : BaseSkill {
    private EncodedFloat m_fSkillStealPercetual;
    private EncodedFloat m_damageFactor;

    private SpawnPool m_stealEffectPool;
    private SpawnPool m_lifeStealPool;

    protected bool m_bInitialized;

    #region implemented abstract members of BaseSkill

    public override void Initialize(BaseUnity pOwner) {
        // Only the first call takes effect, so the damage handler is registered once and the pools
        // are created once.
        if (m_bInitialized)
        {
            return;
        }

        m_bInitialized = true;

        base.Initialize(pOwner);
        CreateFXPools();

        this.SetUseMode(SkillUseMode.Passive);
        // The percentage becomes a fraction, so 25 becomes 0.25. This is computed once, from
        // whatever value the steal percentage holds at this point.
        m_damageFactor = (EncodedFloat)(((float)m_fSkillStealPercetual) / 100f);

        GetHero().AddOnApplyDamageDelegate(OnApplyDamage);
    }

    /// <summary>
    /// Gets the type of the skill.
    /// </summary>
    /// <returns>The skill type.</returns>
    public override SkillType GetSkillType() {
        return SkillType.LIFE_STEAL;
    }

    /// <summary>
    /// Create a auto-despawnable "fx pool" to prevent instantiation of the same effects
    /// </summary>
    public override void CreateFXPools() {
        base.CreateFXPools();

        GameObject oActivationParticlePrefab;
        oActivationParticlePrefab = ResourceDefs.GetParticlesPrefab("Hero04/FX_Heal");
        m_stealEffectPool = SpawnPool.Create(oActivationParticlePrefab, "FX_HealPool", true, 3, 0);

        oActivationParticlePrefab = ResourceDefs.GetParticlesPrefab("Hero04/LifeStealObject");
        m_lifeStealPool = SpawnPool.Create(oActivationParticlePrefab, "LifeStealObjectPool", true, 2, 0);

        AttachInParent(m_stealEffectPool.gameObject);
        AttachInParent(m_lifeStealPool.gameObject);
    }

    /// <summary>
    /// Loads the bonus attributes of the skill.
    /// </summary>
    /// <param name="pType">P type.</param>
    public override void LoadAttributes(SkillType pType) {
        base.LoadAttributes(pType);
        if (m_pData != null) {
            m_fSkillStealPercetual = (EncodedFloat)m_pData.Value.GetAttributeBonus01();
        }
    }
    #endregion

    /// <summary>
    /// Callback when there was an attempt to apply damage to an enemy. Here
    /// the skill will check and proceed to apply a healing factor to the hero.
    /// </summary>
    /// <param name="pDamage">P damage.</param>
    /// <param name="pTarget">P target.</param>
    public void OnApplyDamage(float pDamage, BaseUnity pTarget) {
        if (GetLevel() < 0) {
            return;
        }

        // Damage can arrive as a negative value, so its absolute value is used as the base for
        // healing.
        pDamage = Mathf.Abs(pDamage);

        if (pTarget != null) {
            LifeStealEffectScript oEffectScript = GetLifeStealPool().Spawn<LifeStealEffectScript>(pTarget.GetTransform().position, Quaternion.identity);
            // When there is a target, healing is delayed until the effect reaches the owner, and
            // OnEffectReached then applies the factor.
            oEffectScript.Initialize(pTarget, GetOwner(), pDamage, OnEffectReached);
        }
        else {
            GetStealEffectPool().Spawn<ParticlePoolObject>(GetHero().GetTransform().position, Quaternion.identity);
            // With no target the hero is healed at once. For example, 40 damage at a factor of
            // 0.25 heals 10.
            GetHero().Heal(pDamage * (float)m_damageFactor, GetHero());
        }
    }

    /// <summary>
    /// Raises the effect reached event.
    /// </summary>
    /// <param name="pHealAmount">P heal amount.</param>
    public void OnEffectReached(float pHealAmount) {
        GetHero().Heal(pHealAmount * (float)m_damageFactor, GetHero());
        GetStealEffectPool().Spawn<ParticlePoolObject>(GetHero().GetTransform().position, Quaternion.identity);
    }

    /// <summary>
    /// Gets the life steal effect pool.
    /// </summary>
    /// <returns>The life steal pool.</returns>
    public SpawnPool GetLifeStealPool() {
        if (m_lifeStealPool == null) {
            m_lifeStealPool = PoolManager.GetInstance().GetPool<SpawnPool>("LifeStealObjectPool");
        }

        return m_lifeStealPool;
    }

    /// <summary>
    /// Gets the particle pool.
    /// </summary>
    /// <returns>The stea effect pool.</returns>
    public SpawnPool GetStealEffectPool() {
        if (m_stealEffectPool == null)
        {
            m_stealEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_HealPool");
        }

        return m_stealEffectPool;
    }
}
