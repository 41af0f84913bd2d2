/*
 * An activated area skill: Use plays the skill animation and activation sound and turns off the
 * hero's special use, while the damage comes from OnGroundShakeHitMulti, which is called with a
 * hit count. On the first hit it resets the cooldown, and when at least two waves are set it also
 * runs a coroutine that places further blasts along the owner's facing. Each blast spawns a pooled
 * effect, shakes the camera for player units, and stuns and damages each living enemy within the
 * skill range. Initialize reads the wave settings from skill data, and the effect pool and sound
 * are created only while m_createdFXPool is false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkillGroundShake : ConsumableSkill
{
    #region Fields
    private const string ACTIVATION_SOUND = "hero1-skill1";

    private const string ONHIT_SOUND = "hero1-skill2";

    protected SpawnPool m_pPoolGroundShakeEffect = null;

    //int: max number of time the skill needs to hit to apply full damage
    protected int m_iMaxHit = 0;

    /// <summary>
    /// Total number of blasts including the first; below 2, each hit makes a single blast.
    /// </summary>
    protected int m_iWaveCount = 0;
    protected float m_fWaveDistance = 0f;
    protected float m_fFirstExplosionScale = 0f;
    protected float m_fExplosionDecrease = 0f;
    #endregion

    #region Methods

    #region Overrides
    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);

        SetUseMode(SkillUseMode.Activation);
        LoadAttributes(GetSkillType());

        if (m_pData.HasValue)
        {
            if (m_pData.Value.HasAttributeBonus01())
            {
                m_iWaveCount = Mathf.RoundToInt(m_pData.Value.GetAttributeBonus01());
                // Spacing between waves is bonus 02 times 5, so a bonus of 2 spaces blasts 10
                // units apart.
                m_fWaveDistance = m_pData.Value.GetAttributeBonus02() * 2f * 2.5f;
                m_fFirstExplosionScale = m_pData.Value.GetAttributeBonus03();
                m_fExplosionDecrease = m_pData.Value.GetAttributeBonus04();
            }
        }
			
		if (!m_createdFXPool) {
			CreateFXPools();
			
			LoadSounds(new string[] { ACTIVATION_SOUND });
		}
    }

    public override SkillType GetSkillType()
    {
        return SkillType.GROUND_SHAKE;
    }

    public override void LoadAttributes(SkillType pType)
    {
        base.LoadAttributes(pType);
    }

    public override void CreateFXPools()
    {
        base.CreateFXPools();

        GameObject pPrefabGroundShakeEffect = ResourceDefs.GetParticlesPrefab("Hero01/FX_GroundShake");
        m_pPoolGroundShakeEffect = SpawnPool.Create(pPrefabGroundShakeEffect, "FX_Hero_01_Skill1Pool", true, 2, 0);
        AttachInParent(m_pPoolGroundShakeEffect.gameObject);
    }

    public override bool Use()
    {
        OnUse();

        return base.Use();
    }
    #endregion
    #region Virtual Skill
    protected virtual void OnUse()
    {
        GetHero().USESKILLAction(GetAnimationName());
        GetHero().SetAnimation(GetAnimationName(), false, true, false);

        PlaySound(ACTIVATION_SOUND);
      
        GetHero().SetCanUseSpecial(false);
    }

    public void OnGroundShakeHitMulti(int iHitCount)
    {
        // Only the first hit of a sequence resets the cooldown; later hit counts just explode
        // again.
        if (iHitCount == 1)
        {
            ResetCooldown();
        }
        Vector3 vPosition = GetOwnerTransform().position;
        // Later hits, or a wave count below 2, give one blast at the owner with the default scale
        // of 1.
        if (m_iWaveCount >= 2 && iHitCount == 1)
        {
            Explode(vPosition, m_fFirstExplosionScale);
            StartCoroutine(ExplodeMore(vPosition));
        }
        else
        {
            Explode(vPosition);
        }
    }

    protected virtual void Explode(Vector3 vHitPosition, float fScale = 1f)
    {
        if (GetOwner().IsPlayersUnit())
        {
            ((PlayerCamera)GameWorld.GetInstance().GetMainCamera()).Shake(0.03f);
        }

        if (GetGroundShakeEffectPool() != null)
        {
            ParticlePoolObject pParticle = GetGroundShakeEffectPool().Spawn<ParticlePoolObject>(vHitPosition, Quaternion.identity);

            if (pParticle != null)
            {
                pParticle.SetSize(m_fSkillRange);
            }
        }

        
        // Targets are gathered fresh for each blast, so a unit standing in overlapping waves is
        // hit by each of them.
        List<BaseUnity> vUnits = IAHelper.OverlapUnities(vHitPosition, m_fSkillRange, GetEnemyLayer(), TeamType.NONE);

        DamageType eDamageType = DamageType.PHYSICAL2;

        for (int i = 0; i < vUnits.Count; i++)
        {
            BaseUnity pUnity = vUnits[i];

            if (pUnity != null && pUnity.IsAlive())
            {
                if (pUnity.MayReceiveStun())
                {
                    pUnity.SetIsStunned(true, m_fSkillDuration);
                }

                float fSkillDmg = m_fSkillDamage;

                // With m_iMaxHit set, each hit deals a share of the damage: 300 damage and 3 hits
                // gives 100 per hit before the owner factor; 0 leaves the damage whole.
                if (m_iMaxHit > 0)
                {
                    fSkillDmg /= (float)m_iMaxHit;
                }

                fSkillDmg = fSkillDmg * GetOwnerDamageFactor();

                // Damage is passed negated, the same negative-means-damage sign that the damage
                // handlers in the armor skill test for.
                GetOwner().ApplyDamage(pUnity, -fSkillDmg, pUnity.GetTransform().position, eDamageType, ATTACK_TYPE.SKILL_ATTACK);
            }
        }
    }

    protected IEnumerator ExplodeMore(Vector3 vStartPosition)
    {
        Vector3 vForward = GetOwner().GetTransform().forward;
        Vector3 vDistance = m_fWaveDistance * vForward;
        Vector3 vPosition = vStartPosition;
        float fScale = m_fFirstExplosionScale;
        // Runs m_iWaveCount - 1 times, because the first blast already happened. With 3 waves,
        // spacing d and a 0.25 decrease, blasts land at start+d and start+2d after 0.2 s each,
        // with scales 0.75 and 0.5625 of the first.
        for (int iWaveCount = 1; iWaveCount < m_iWaveCount; iWaveCount++)
        {
            yield return new WaitForSeconds(0.2f);
            fScale -= fScale * m_fExplosionDecrease;
            vPosition += vDistance;
            Explode(vPosition, fScale);
        }
    }

    /// <summary>
    /// Falls back to looking up the pool by name when the field was never filled, for example when
    /// CreateFXPools was skipped.
    /// </summary>
    public SpawnPool GetGroundShakeEffectPool()
    {
        if (m_pPoolGroundShakeEffect == null)
        {
            m_pPoolGroundShakeEffect = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Hero_01_Skill1Pool");
        }

        return m_pPoolGroundShakeEffect;
    }

    protected override void OnCheckDefenderSkill()
    {
        base.OnCheckDefenderSkill();
        // The defender AI fires the skill on its own whenever this check passes.
        bool bShouldUse = HasEnemyAroundOrHpBelow(3);
        if (bShouldUse)
        {
            Use();
        }
    }

    protected virtual string GetAnimationName()
    {
        return "Skill_GroundShake";
    }

    /// <summary>
    /// Sets how many hits the full damage is split across in Explode.
    /// </summary>
    public void SetMaxHit(int iMaxHit)
    {
        m_iMaxHit = iMaxHit;
    }
    #endregion
    #endregion
}
