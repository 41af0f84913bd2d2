/*
 * Passive hero skill that strikes back when the hero takes damage: Initialize hooks OnTakeDamage
 * onto the hero and sets up an aura that collects nearby enemies. On qualifying damage, those
 * enemies are stripped of barriers, shuffled and handed to TriggerSkill, whose OnTriggerSkill
 * fires pooled lightning bullets at up to the loaded hit count. Buildings and the queen type take
 * the skill damage, other units the separate unit damage.
 */
using System.Collections.Generic;
using System.Collections;
using Enums.Extensions;
using UnityEngine;

public class SkillPayBack : TriggerableSkill, IBulletShooter
{
    /// <summary>
    /// Hit cap per trigger, rounded from the first attribute bonus, so a bonus of 2.6 allows 3
    /// hits; 0 when no data is loaded.
    /// </summary>
    EncodedInt m_iMaxHit;
    /// <summary>
    /// Damage for ordinary units; falls back to the skill damage when there is no second bonus.
    /// </summary>
    EncodedFloat m_fDamageToUnits;
    private int m_hitCount;


    private BaseAura m_baseAura;

    private SpawnPool m_lightningPool;

    public bool m_hitRandom = false;
    /// <summary>
    /// Targets of the latest trigger, written by OnTakeDamage or SetAffectedEnemies and read by
    /// OnTriggerSkill and the replay parameters.
    /// </summary>
    private BaseUnity[] m_vAffectedEnemies;

    public SkillPayBack() { }

    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);
        if (!m_createdFXPool)
        {
            CreateFXPools();
        }
        SetUseMode(SkillUseMode.Passive);
        m_hitCount = 0;
        if (m_baseAura == null)
        {
            InitializeBaseAura();
        }
        else
        {
            m_baseAura.Clear();
        }
        GetHero().RemoveOnTakeDamageDelegate(OnTakeDamage);
        GetHero().AddOnTakeDamageDelegate(OnTakeDamage);
    }

    public override SkillType GetSkillType()
    {
        return SkillType.PAYBACK;
    }

    public override void CreateFXPools()
    {
        m_createdFXPool = true;
        base.CreateFXPools();
        GameObject fxLightningPrefab = ResourceDefs.GetBulletPrefab("Tesla_PayBackBullet");
        m_lightningPool = SpawnPool.Create(fxLightningPrefab, "Tesla_PayBackBullet", true, 3);
    }

    public override void LoadAttributes(SkillType pType)
    {
        base.LoadAttributes(pType);
        if (m_pData != null)
        {
            m_iMaxHit = Mathf.RoundToInt(m_pData.Value.GetAttributeBonus01());
            if (m_pData.Value.HasAttributeBonus02())
            {
                m_fDamageToUnits = m_pData.Value.GetAttributeBonus02();
            }
            else
            {
                m_fDamageToUnits = m_fSkillDamage;
            }
        }
        else
        {
            m_iMaxHit = 0;
        }
    }

    #region IBulletShooter implementation

    public void OnBulletHit(BaseBullet.BULLET_HIT_INFO pHitInfo)
    {
    }

    #endregion

    public void InitializeBaseAura()
    {
        // Reuses an aura component already on the game object or adds one, then sets its range to
        // the skill range and its owner to the hero.
        m_baseAura = GetGameObject().GetComponent<BaseAura>();
        if (!m_baseAura)
        {
            m_baseAura = GetGameObject().AddComponent<BaseAura>();
        }
        m_baseAura.SetAuraRange(m_fSkillRange);
        m_baseAura.m_pOwner = GetHero();
    }

    public void OnTakeDamage(HitDamageInfo pDamageInfo)
    {
        
        // Magic damage and hits caused by barriers never trigger the payback.
        if (pDamageInfo.m_eDamageType.Has(DamageType.MAGIC))
        {
            return;
        }

        if(pDamageInfo.m_pDamageCauser.GetUnityType() == UnityType.Barrier)
        {
            return;
        }

        // Fires only when the aura reports enemies; the list is filtered and shuffled first, so
        // OnTriggerSkill walks it in that shuffled order.
        if (GetLevel() >= 0 && CanBeUsed())
        {
            m_vAffectedEnemies = m_baseAura.GetEnemiesAround().ToArray();
            if (m_vAffectedEnemies.Length > 0)
            {
                m_vAffectedEnemies = SortEnemiesToHit(m_vAffectedEnemies);
                TriggerSkill();
            }
        }
    }

    public void SetAffectedEnemies(BaseUnity[] vAffectedEnemies)
    {
        m_vAffectedEnemies = vAffectedEnemies;
    }

    public override void OnTriggerSkill()
    {
        if(GetLevel() < 0)
        {
            return;
        }
       
        // The cooldown resets even if no enemy ends up being hit.
        ResetCooldown();

        int hit = 0;
        int maxHit = m_iMaxHit;
        for (int i = 0; i < m_vAffectedEnemies.Length; i++)
        {
            BaseUnity enemy = m_vAffectedEnemies[i];
            // hit counts only bullets actually fired, so null, invincible or zero-damage entries
            // do not use up the cap; with a cap of 2 and five valid enemies, the first two in
            // shuffled order are struck.
            if (hit >= maxHit)
            {
                break;
            }
            if (enemy != null && !enemy.IsInvencible())
            {
                float damage;
                if ((enemy is BaseBuilding)|| (enemy is AntHillQueen))
                {
                    damage = m_fSkillDamage;
                }
                else
                {
                    damage = m_fDamageToUnits;
                }
                if (damage <= 0)
                {
                    continue;
                }
                DirectShootBullet b = GetLigthningPool().Spawn<DirectShootBullet>(GetTransform().position, Quaternion.identity);
                Vector3 collidorOffset = Vector3.zero;
                // Raises the bullet's start point by the owner's vertical collider radius when a
                // collider exists.
                if (GetOwner().GetCollider() != null)
                {
                    collidorOffset.y = GetOwner().GetColliderRadiusY();
                }
                hit++;
                b.Initialize(GetOwner(), enemy, enemy.GetTransform().position, damage);
                b.StartShoot(this, enemy, GetTransform().position + collidorOffset);
            }
        }
    }

    /// <summary>
    /// Encodes the stored targets as their battle ids, in their shuffled order, as a single array
    /// parameter.
    /// </summary>
    protected override object[] GetSkillSpecificReplayParameters()
    {
        ArrayList iDDuringBattleList = new ArrayList();
        foreach (BaseUnity affectedEnemy in m_vAffectedEnemies)
        {
            iDDuringBattleList.Add(affectedEnemy.m_iDuringBattleId);
        }
        return new object[] { iDDuringBattleList.ToArray() };
    }

    /// <summary>
    /// Drops barrier buildings but keeps other entries, nulls included, then shuffles the result
    /// through UtilityScript.Shuffle under the label Skill-Payback.
    /// </summary>
    protected BaseUnity[] SortEnemiesToHit(BaseUnity[] vUnityList)
    {
        List<BaseUnity> lUnities = new List<BaseUnity>(vUnityList.Length);
        for (int i = 0; i < vUnityList.Length; i++)
        {
            BaseUnity enemy = vUnityList[i];
            if (enemy !=null && enemy is BaseBuilding)
            {
                BaseBuilding enemyBuilding = (BaseBuilding)enemy;
                if (enemyBuilding.IsBarrier())
                {
                    continue;
                }
            }
            lUnities.Add(enemy);
        }

        vUnityList = lUnities.ToArray();
        UtilityScript.Shuffle(vUnityList, "Skill-Payback");
        return vUnityList;
    }

    /// <summary>
    /// Falls back to the pool registered under the bullet name when the local reference is missing.
    /// </summary>
    public SpawnPool GetLigthningPool()
    {
        if (m_lightningPool == null)
        {
            m_lightningPool = PoolManager.GetInstance().GetPool<SpawnPool>("Tesla_PayBackBullet");
        }
        return m_lightningPool;
    }
}
