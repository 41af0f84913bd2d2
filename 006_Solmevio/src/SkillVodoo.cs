/*
 * Passive hex skill: when an enemy deals normal damage to the hero, a random roll against the
 * morph chance marks that enemy and triggers the skill. The triggered coroutine hides the enemy's
 * model behind a robot effect, slows it, lowers its armor and takes control from it, sending it to
 * random battlefield points every 0.7 seconds. When the duration ends, or the owner or the enemy
 * dies, everything is undone and the target field is cleared. Effect pools are looked up by name
 * first and created only if missing, so all instances share them.
 */
using System.Collections;
using UnityEngine;

public class SkillVodoo : TriggerableSkill
{
    private const string FX_VOODOO = "FX_Hero_05_Skill3_RobotModel";
    private const string FX_ACTIVATION = "FX_Hero_05_Skill3_BuffActivation";

    private const string ACTIVATION_SOUND = "sticks-hero-vodoo";

    private GameObject m_RobotModelFXPrefab;
    private GameObject m_VodooActivationFXPrefab;

    private SpawnPool   m_RobotModelFXPool;
    private SpawnPool   m_VodooActivationFXPool;

    private static GameObject m_morphedModel;

    private EncodedFloat m_morphChance;
    private EncodedFloat m_amorEffect;
    private EncodedFloat m_moveSpeed;

    private BaseEnemy m_pDamageCauser;

    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);

        CreateFXPools();
        LoadSound();

        SetUseMode(SkillUseMode.Passive);

        // On re-initialization the handler is removed before it is added, so it stays subscribed
        // once.
        if (m_bHasInitialized)
        {
            GetHero().RemoveOnTakeDamageDelegate(OnTakeDamage);
            GetHero().AddOnTakeDamageDelegate(OnTakeDamage);
        }
        else
        {
            m_bHasInitialized = true;
        }
    }

    public override SkillType GetSkillType()
    {
        return SkillType.VODOO;
    }

    public override void LoadAttributes(SkillType pType)
    {
        base.LoadAttributes(pType);

        if (m_pData != null)
        {
            // Data values are percentages; dividing by 100 turns 25 into 0.25.
            m_morphChance = m_pData.Value.GetAttributeBonus01() / 100f;
            m_amorEffect = m_pData.Value.GetAttributeBonus02() / 100f;
            m_moveSpeed = m_pData.Value.GetAttributeBonus03() / 100f;
        }
    }

    public void OnTakeDamage(HitDamageInfo pHitInfo)
    {
        if (pHitInfo.m_eDamageType == DamageType.NORMAL)
        {
            BaseUnity pTarget = pHitInfo.m_pDamageCauser;
            // Only living BaseEnemy attackers can be hexed, and only while the skill level is zero
            // or higher.
            if (GetLevel() >= 0 && pTarget.IsAlive() && pTarget is BaseEnemy)
            {
                // The roll comes from a named RNG scope and is compared with the chance: a 0.25
                // chance succeeds when the roll is below 0.25.
                float randomValue = (float)PRNGOrganizer.Instance.GetRNGScope("Skill-Vodoo-Chance").NextDouble();
                bool morphChance = randomValue < (float)m_morphChance;

                if (morphChance)
                {
                    SetTarget(pTarget as BaseEnemy);

                    TriggerSkill();
                }
            }
        }
    }

    public override void OnTriggerSkill()
    {
        if (m_pDamageCauser == null)
        {
            Debug.Log("Trigger failed because no target was set.");
        }

        // The coroutine runs for m_fSkillDuration seconds.
        Scheduler.Execute(DisableModel(m_fSkillDuration));
    }

    protected override object[] GetSkillSpecificReplayParameters()
    {
        // Reads m_pDamageCauser, so it must be called while a target is set.
        return new object[] { m_pDamageCauser.m_iDuringBattleId };
    }
    
    public void SetTarget(BaseEnemy pDamageCauser)
	{
        m_pDamageCauser = pDamageCauser;
	}

    /// <summary>
    /// Timed armor change scaled to the target's current armor; DoEffect runs inside Initialize, so
    /// the change applies on construction.
    /// </summary>
    class ArmorEffect : AttackEffect
    {
        public float m_armorPercentual;
        SpawnPool m_effectPool;

        public ArmorEffect(BaseUnity pTarget, float pArmorPercentual, bool bOnce, BaseUnity pOwner) : base(pTarget, DamageType.NONE, bOnce, pOwner)
        {
            m_armorPercentual = pArmorPercentual;
            Initialize();
        }

        public ArmorEffect(BaseUnity pTarget, float pArmorPercentual, float fDuration, BaseUnity pOwner) : base(pTarget, DamageType.NONE, false, pOwner)
        {
            m_fDuration = fDuration;
            m_armorPercentual = pArmorPercentual;
            Initialize();
        }

        public override void Initialize()
        {
            // With armor 40 and the -0.2 this skill passes, the change is -8.
            m_AffectArmor = m_pTarget.GetArmor() * m_armorPercentual;
            base.Initialize();
            DoEffect();
        }

        public override void Destroy()
        {
            base.Destroy();
        }
    }

    IEnumerator DisableModel(float time)
    {
        // A duration of zero or less applies no effect at all.
        if (time <= 0f)
        {
            Debug.LogError("Invalid input: " + "time=" + time);
            yield break;
        }

        // Both effects last m_fSkillDuration and are destroyed explicitly after the loop, even if
        // the loop ended early.
        AttackEffect slowEffect = new SlowEffect(m_pDamageCauser, m_moveSpeed, m_fSkillDuration, GetOwner());
        AttackEffect armorEffect = new ArmorEffect(m_pDamageCauser, -m_amorEffect, m_fSkillDuration, GetOwner());

        WaitForSeconds busyWait = new WaitForSeconds(0.7f);

        // The enemy's own model is hidden while the robot effect, parented to its model, stands in
        // for it.
        m_pDamageCauser.SetUnityRender(false);
        m_pDamageCauser.LostControl = true;

        ParticlePoolObject pParticleRobot = m_RobotModelFXPool.Spawn<ParticlePoolObject>();
        ParticlePoolObject pParticleActivation = m_VodooActivationFXPool.Spawn<ParticlePoolObject>();

        pParticleRobot.SetLifeTime(m_fSkillDuration);
        pParticleRobot.GetTransform().parent = m_pDamageCauser.m_unityModel;
        pParticleRobot.GetTransform().localPosition = Vector3.zero;
        pParticleRobot.GetTransform().localRotation = Quaternion.identity;

        pParticleActivation.GetTransform().position = m_pDamageCauser.m_unityModel.position;

        float startTime = Time.time;

        //Continus lost control using random positions around the battleField
        do
        {
            // With a 3 second duration, new destinations are set at about 0, 0.7, 1.4, 2.1 and 2.8
            // seconds; the check after the 3.5 second wait ends the loop.
            m_pDamageCauser.SetDestinationUsingPosition(GetRandomPosition());
            yield return busyWait;

            if (!GetOwner().IsAlive() || !m_pDamageCauser.IsAlive())
                break;
        } while(Time.time -  startTime < time);

        if (m_pDamageCauser.IsAlive())
        {
            // Only a surviving enemy gets its normal behaviour back.
            m_pDamageCauser.BackBehaviour(true);
        }

        pParticleRobot.Despawn();

        slowEffect.Destroy();
        armorEffect.Destroy();

        m_pDamageCauser.SetUnityRender(true);
        m_pDamageCauser.LostControl = false;
        // Clearing the target here leaves the skill with no target until the next successful roll.
        m_pDamageCauser = null;
    }

    private static Vector3  GetRandomPosition()
    {
        Vector3 maxLimits = BuildingsTileManager.GetInstance().GetLimitPositionMax();
        Vector3     minLimits = BuildingsTileManager.GetInstance().GetLimitPositionMin();

        // Subtracting minLimits.y moves the height range down to start at zero: limits from 2 to 5
        // give heights from 0 to 3.
        Vector3  pNewPos = PRNGOrganizer.Instance.NextPosInsideCube("Skill-Vodoo-Pos", minLimits, maxLimits) - Vector3.up * minLimits.y;

        return pNewPos;
    }

    private void CreateFXPools()
    {
        m_RobotModelFXPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Hero_05_Skill3_RobotModelPool");
        m_VodooActivationFXPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Hero_05_Skill3_BuffActivationPool");

        if (m_RobotModelFXPool == null)     //create (just once) the pool
        {
            m_RobotModelFXPrefab = ResourceDefs.GetParticlesPrefab("Hero05/FX_Hero_05_Skill3_RobotModel");
            m_RobotModelFXPool = SpawnPool.Create(m_RobotModelFXPrefab, "FX_Hero_05_Skill3_RobotModelPool", true, 5);
        }

        if (m_VodooActivationFXPool == null)
        {
            m_VodooActivationFXPrefab = ResourceDefs.GetParticlesPrefab("Hero05/FX_Hero_05_Skill3_BuffActivation");
            m_VodooActivationFXPool = SpawnPool.Create(m_VodooActivationFXPrefab, "FX_Hero_05_Skill3_BuffActivationPool", true, 1);
        }
    }

    private void LoadSound()
    {
        // The sound is loaded only if the audio list does not already have it.
        if (VelsaniaAudioList.GetInstance().GetAudioByName(ACTIVATION_SOUND) == null)
            LoadSounds(ACTIVATION_SOUND);
    }
}
