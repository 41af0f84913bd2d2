/*
 * Activated hero skill that slows enemies in range: Use plays sounds and the animation, and
 * OnEnableEffect slows each living qualifying enemy, optionally raising its damage taken, and
 * attaches a pooled particle. Targets and particles sit in two parallel lists with matching
 * indices; Update despawns every particle once the duration passes and, every two seconds, prunes
 * entries whose unit died or whose particle is gone. OnTargetDie removes a single entry early, and
 * OnCheckDefenderSkill uses the skill automatically.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

public class SkillTeslaShot : ConsumableSkill
{
    private const string ACTIVATE_SOUND = "hero3-skill3";

    /// <summary>
    /// Slow fraction from the first bonus given in percent: 30 becomes 0.3.
    /// </summary>
    private EncodedFloat m_fSkillSlowPercentual;
    /// <summary>
    /// Damage-increase fraction from the second bonus; 0 turns the extra effect off in
    /// ApplySlowEffect.
    /// </summary>
    private EncodedFloat m_fBonusDamageFactor;

    private SpawnPool m_pPoolSlowEffectBig;
    private SpawnPool m_pPoolSlowEffectSmall;
    private SpawnPool m_pPoolSlowEffectActivation;

    /// <summary>
    /// Parallel to m_lAffectedUnities: index i in both lists belongs to the same target, so every
    /// add and removal must be paired.
    /// </summary>
    private List<ParticlePoolObject> m_lParticlesInUnities = new List<ParticlePoolObject>();
    private List<BaseUnity> m_lAffectedUnities = new List<BaseUnity>();
    /// <summary>
    /// Set with its start time in OnEnableEffect; Update clears it once m_fSkillDuration seconds
    /// have passed.
    /// </summary>
    bool m_bApplyingEffect;
    float m_fStartedEffectTime;

    float m_fLastSkillCheck;

    public SkillTeslaShot()
	{
    }

    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);
        // Pools and the activation sound are loaded only while m_createdFXPool is false.
        if (!m_createdFXPool)
        {
            CreateFXPools();
            LoadSounds(ACTIVATE_SOUND);
        }        
        SetUseMode(SkillUseMode.Activation);
    }

    public override SkillType GetSkillType()
    {
        return SkillType.TESLA_SHOT;
    }

	public override void CreateFXPools()
	{
        base.CreateFXPools();

        GameObject fxSlowPrefab = ResourceDefs.GetParticlesPrefab("Hero03/FX_Templar_SlowBuff_Small");
        m_pPoolSlowEffectSmall = SpawnPool.Create<ManagedSpawnPool>(fxSlowPrefab, "FX_Templar_SlowBuff_SmallPool", true, 5);

        fxSlowPrefab = ResourceDefs.GetParticlesPrefab("Hero03/FX_Templar_SlowBuff_Big");
        m_pPoolSlowEffectBig = SpawnPool.Create<ManagedSpawnPool>(fxSlowPrefab, "FX_Templar_SlowBuff_BigPool", true, 5);

        string sFxActivationRage;
        // The activation effect follows the range: up to 35 uses the 7-tile prefab, up to 40 the
        // 8-tile one, anything larger the 10-tile one, so range 38 picks 8 tiles.
        if (m_fSkillRange <= 35f)
        {
            sFxActivationRage = "FX_Templar_SlowBuff_Activation_7tiles";
        }
        else if (m_fSkillRange <= 40f)
        {
            sFxActivationRage = "FX_Templar_SlowBuff_Activation_8tiles";
        }
        else
        {
            sFxActivationRage = "FX_Templar_SlowBuff_Activation_10tiles";
        }

        fxSlowPrefab = ResourceDefs.GetParticlesPrefab("Hero03/" + sFxActivationRage);
        m_pPoolSlowEffectActivation = SpawnPool.Create(fxSlowPrefab, "FX_Templar_SlowBuff_ActivationPool", true, 1);

        AttachInParent(m_pPoolSlowEffectSmall.gameObject);
        AttachInParent(m_pPoolSlowEffectBig.gameObject);
        AttachInParent(m_pPoolSlowEffectActivation.gameObject);
			
	}


    public override void LoadAttributes(SkillType pType)
    {
        base.LoadAttributes(pType);
        if (m_pData != null)
        {
            m_fSkillSlowPercentual = m_pData.Value.GetAttributeBonus01() * 0.01f;

            if (m_pData.Value.HasAttributeBonus02())
            {
                m_fBonusDamageFactor = m_pData.Value.GetAttributeBonus02() * 0.01f;
            }
            else
            {
                m_fBonusDamageFactor = 0f;
            }
        }       
    }

    protected override void Update()
    {
        base.Update();

        if (m_bApplyingEffect)
        {
            // Remove effect from all particles
            if (Time.time - m_fStartedEffectTime >= m_fSkillDuration)
            {
                m_bApplyingEffect = false;                

                for (int i = 0; i < m_lParticlesInUnities.Count; i++)
                {
                    if (m_lParticlesInUnities[i] != null)
                    {
                        m_lParticlesInUnities[i].Despawn();
                    }
                }
                m_lAffectedUnities.Clear();
                m_lParticlesInUnities.Clear();
            }       
        }

        // no cason to run every frame, just every 2 seconds, situations where units die or cannot anymore move outside the effect duration must be cleaned.
        // ex: enemie who enters the effect area and die before the effect duration finishes
        if(Time.time - m_fLastSkillCheck > 2f)
        {
            m_fLastSkillCheck = Time.time;
            // An entry is pruned when its unit is dead, its particle is null or its component is
            // disabled; unit and particle are removed at the same index.
            for (int i = 0; i < m_lParticlesInUnities.Count; i++)
            {
                if (m_lAffectedUnities[i].IsDead() || m_lParticlesInUnities[i] == null || !m_lParticlesInUnities[i].enabled)
                {
                    m_lAffectedUnities.RemoveAt(i);
                    if (m_lParticlesInUnities[i] != null)
                    {
                        m_lParticlesInUnities[i].Despawn();
                    }
                    m_lParticlesInUnities.RemoveAt(i);
                }
            }
        }

    }

    public override bool Use()
    {
        // Always returns true after starting the animation; the slow itself comes from
        // OnEnableEffect, which this method does not call.
        base.Use();
        PlayOnUseSound();        
        PlaySound(ACTIVATE_SOUND);
        
        GetHero().USESKILLAction("Skill_StunAttack");
        GetHero().SetAnimation("Skill_StunAttack", false, true, false);
        return true;
    }

    public void OnEnableEffect()
    {
        // Clearing the lists forgets earlier targets; their particles are left to run out their
        // own lifetime.
        m_bApplyingEffect = true;
        m_fStartedEffectTime = Time.time;

        m_lAffectedUnities.Clear();
        m_lParticlesInUnities.Clear();
        
        ResetCooldown();

        // Enemies are gathered around the owner within the skill range on the enemy layer, while
        // the activation effect spawns at the skill's own position.
        List <BaseUnity> enemiesInRange = IAHelper.OverlapUnities(GetOwnerTransform().position, m_fSkillRange, GetEnemyLayer());
        ParticlePoolObject rageParticle = GetSkillActivationPool().Spawn<ParticlePoolObject>(GetTransform().position, Quaternion.identity);

		for(int i = 0; i < enemiesInRange.Count; i++)
        {
            Debug.DrawLine(enemiesInRange[i].GetTransform().position, this.GetOwner().GetTransform().position, Color.white, 3f);
            if (!enemiesInRange[i].IsDead())
            {
                // Ordinary unit types are always slowed; buildings only when they are a main hall
                // or boss main hall; any other type is skipped.
                switch (enemiesInRange[i].GetUnityType())
                {
                    case UnityType.BaseUnity:
                    case UnityType.Enemy:
                    case UnityType.Player:
                    case UnityType.Tower:
                        ApplySlowEffect(enemiesInRange[i]);
                        break;
                    case UnityType.Building:
                        BUILDING_TYPE buildingType = ((BaseBuilding)enemiesInRange[i]).GetBuildingType();
                        if (buildingType == BUILDING_TYPE.MainHall || buildingType == BUILDING_TYPE.MainHallBoss)
                        {
                            ApplySlowEffect(enemiesInRange[i]);
                        }
                        break;
                }
            }
        }
    }

    public void ApplySlowEffect(BaseUnity pTarget)
    {
        if (pTarget == null)
        {
            return;
        }

        // Both effects use the skill duration and the hero as source; the damage increase is
        // created only when its factor is non-zero.
        if(m_fBonusDamageFactor != 0f)
        {
            IncreaseDamageEffect newEffect = new IncreaseDamageEffect(pTarget, m_fBonusDamageFactor, m_fSkillDuration, GetHero());
        }

        SlowAttack slowEffect = new SlowAttack(pTarget, m_fSkillSlowPercentual, m_fSkillDuration, GetHero());

        // Particle system
        ParticlePoolObject apply_img = null;

        // The big particle goes only to targets that are neither Enemy nor Player and have a
        // collider radius above 10, such as a tower of radius 12; all others get the small one.
        if (pTarget.GetUnityType() != UnityType.Enemy &&
                   pTarget.GetUnityType() != UnityType.Player &&
                   pTarget.GetColliderRadius() > 10)
        {
            apply_img = GetSlowBuffEffectBigPool().Spawn<ParticlePoolObject>();
        }
        else
        {
            apply_img = GetSlowBuffEffectSmallPool().Spawn<ParticlePoolObject>();
        }

        // The particle lives for the skill duration and is parented to the target at its origin,
        // so it moves with it.
        if (apply_img != null)
        {
            apply_img.SetLifeTime(m_fSkillDuration);
            apply_img.GetTransform().parent = pTarget.GetTransform();
            apply_img.GetTransform().localPosition = Vector3.zero;
        }
        
        // Added even when the spawn returned null, keeping both lists the same length; the null
        // slot is pruned on the next periodic check.
        m_lParticlesInUnities.Add(apply_img);
        m_lAffectedUnities.Add(pTarget);

        pTarget.SetDieDelegate(OnTargetDie);
    }


    /// <summary>
    /// Finds the unit's index and removes the pair only when a particle is stored there; an entry
    /// with a null particle is left for the periodic check, and an unknown unit is ignored.
    /// </summary>
    protected void OnTargetDie(BaseUnity unity)
    {
        if(unity != null)
        {
            int itemIndex = m_lAffectedUnities.IndexOf(unity);
            if(itemIndex != -1 && itemIndex >= 0 && itemIndex < m_lParticlesInUnities.Count)
            {
                ParticlePoolObject effectParticle = m_lParticlesInUnities[itemIndex];
                if (effectParticle != null)
                {
                    effectParticle.Despawn();
                    m_lAffectedUnities.RemoveAt(itemIndex);
                    m_lParticlesInUnities.RemoveAt(itemIndex);
                }
            }                     
        }
    }


    /// <summary>
    /// Each pool getter falls back to the pool registered under the same name when its field is
    /// null.
    /// </summary>
    private SpawnPool GetSlowBuffEffectSmallPool()
    {
        if (m_pPoolSlowEffectSmall == null)
        {
            m_pPoolSlowEffectSmall = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Templar_SlowBuff_SmallPool");
        }
        return m_pPoolSlowEffectSmall;
    }

    private SpawnPool GetSlowBuffEffectBigPool()
    {
        if (m_pPoolSlowEffectBig == null)
        {
            m_pPoolSlowEffectBig = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Templar_SlowBuff_BigPool");
        }
        return m_pPoolSlowEffectBig;
    }

    private SpawnPool GetSkillActivationPool()
    {
        if (m_pPoolSlowEffectActivation == null)
        {
            m_pPoolSlowEffectActivation = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Templar_SlowBuff_ActivationPool");
        }
        return m_pPoolSlowEffectActivation;
    }

    protected override void OnCheckDefenderSkill()
    {
        // Runs the base check first, then uses the skill whenever the enemy-or-health test passes.
        base.OnCheckDefenderSkill();

        bool hasEnemyAroundOrHpBelow = HasEnemyAroundOrHpBelow(3, 0.5f, true); 
        if (hasEnemyAroundOrHpBelow)
        {
            Use();
        }

    }

    
	
}
