/*
 * Passive explosion triggered by kills: after the hero kills a unit with a normal attack while the
 * skill is ready, it resets the cooldown and plays an effect on the victim. It then damages every
 * living unit on the enemy layer within skill range of the hero. Initialization runs once,
 * creating the effect pool and subscribing to the hero's kill notifications.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillLastHit : BaseSkill 
{
    private SpawnPool m_explosionEffectPool;
    private int m_searchLayers;
    private bool m_bInitialized;

    public override void Initialize(BaseUnity pOwner)
    {
        // Guards against subscribing OnKillUnity to the hero twice.
        if (m_bInitialized)
            return;

        m_bInitialized = true;

        base.Initialize(pOwner);

        if (!m_createdFXPool)
        {
            CreateFXPools();
        }

        SetUseMode(SkillUseMode.Passive);
        GetHero().AddOnKillUnityDelegate(OnKillUnity);
        InitializeLayers();
    }

    public override SkillType GetSkillType()
    {
        return SkillType.LAST_HIT;
    }

    public override void CreateFXPools()
    {
        // The flag is set first so that Initialize skips pool creation on any later path.
        m_createdFXPool = true;
        base.CreateFXPools();
        if (m_explosionEffectPool == null)
        {
            GameObject pPrefab = ResourceDefs.GetParticlesPrefab("Hero03/FX_LastHit");
            m_explosionEffectPool = SpawnPool.Create(pPrefab, "FX_LastHitPool",true,1);
            AttachInParent(m_explosionEffectPool.gameObject);
        }
    }

    public override void LoadAttributes(SkillType pType)
    {
        base.LoadAttributes(pType);
    }

    public void InitializeLayers()
    {
        m_searchLayers = 0;
        // Builds a bit mask whose only set bit is the "Team2" layer.
        m_searchLayers += 1 << LayerMask.NameToLayer("Team2");
    }

    public void OnKillUnity(BaseUnity pTarget)
    {
        if (GetLevel() < 0)
            return;

        // Kills by skills or other attack types do not trigger the explosion, and neither does a
        // kill while CanBeUsed is false.
        if (GetHero().m_lastAttackType == ATTACK_TYPE.NORMAL_ATTACK && CanBeUsed())
        {
            CreateExplosion(pTarget);
        }
    }

    public void CreateExplosion(BaseUnity pTarget)
    {
        // No target
        if (pTarget == null)
            return;

        // The cooldown restarts on each explosion, so CanBeUsed gates how often kills can trigger
        // it.
        ResetCooldown();
        Vector3 pTargetPosition = pTarget.GetTransform().position;

        if (GetExplosionEffectPool() != null)
        {
            GetExplosionEffectPool().Spawn<ParticlePoolObject>(pTargetPosition, Quaternion.identity);
        }

        // The damage area is centred on the hero, not on the killed unit where the effect appears.
        List<BaseUnity> teamMemberList = IAHelper.OverlapUnities(GetOwnerTransform().position, m_fSkillRange, GetEnemyLayer(), TeamType.NONE);
        float effectiveDamage = m_fSkillDamage;
        effectiveDamage *= GetOwnerDamageFactor();

        for (int i = 0; i < teamMemberList.Count; i++)
        {
            if (!teamMemberList[i].IsDead())
            {
                GetOwner().ApplyDamage(teamMemberList[i], -effectiveDamage, teamMemberList[i].GetTransform().position, DamageType.MAGIC, ATTACK_TYPE.SKILL_ATTACK);
            }
        }
    }

    public SpawnPool GetExplosionEffectPool()
    {
        if (m_explosionEffectPool == null)
        {
            m_explosionEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_LastHitPool");
        }
        return m_explosionEffectPool;
    }
}
