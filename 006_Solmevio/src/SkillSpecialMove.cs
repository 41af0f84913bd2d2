/*
 * A passive skill tied to the hero's attack event: each attack rolls 0 to 100 and, under the
 * chance value, starts the special-move animation one frame later, sped up to fit one attack
 * interval. OnSpecialMoveAnimation then stuns the hero's target, deals boosted attack damage as
 * magic damage, and spawns an impact effect with a sound. The effect pool is shared by its ID and
 * made only if it does not exist yet.
 */
using UnityEngine;
using System.Collections;


public class SkillSpecialMove : BaseSkill
{
    #region Fields
    private const string ONHIT_SOUND = "maximus-hero-specialmoveonhit";

    private EncodedFloat m_fSkillAttackChancePercentual;
    private EncodedFloat m_fSkillDamageBonusPercentual;

    private SpawnPool m_pPoolSpecialMoveImpactFX = null;

    #endregion

    #region Methods

    #region Overrides

    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);

        if (!m_createdFXPool) {
            CreateFXPools ();

            LoadSounds(new string[] { ONHIT_SOUND });
        }

        SetUseMode(SkillUseMode.Passive);

        // Removing before adding keeps repeated Initialize calls from registering the handler
        // twice.
        GetHero().RemoveHeroAttackDelegate(OnHeroAttack);
        GetHero().AddOnHeroAttackDelegate(OnHeroAttack);
    }

    public override SkillType GetSkillType()
    {
        return SkillType.SPECIAL_MOVE;
    }
		
	public override void CreateFXPools()
	{
		base.CreateFXPools();

		string fxPoolID = "Hero01/FX_Maximus_SpecialMoveFXPool";
		// Another instance may already have made this pool; it is reused, and only a fresh pool is
		// created and started here.
		m_pPoolSpecialMoveImpactFX = PoolManager.GetInstance().GetPool<SpawnPool> (fxPoolID);
		
		if (m_pPoolSpecialMoveImpactFX == null)
		{
			GameObject pPrefabOnHit = ResourceDefs.GetParticlesPrefab("Hero01/FX_Maximus_SpecialMoveFX");
			
			m_pPoolSpecialMoveImpactFX = SpawnPool.Create(pPrefabOnHit, fxPoolID, true, 2, 0);
			m_pPoolSpecialMoveImpactFX.Start();
		}
		AttachInParent(m_pPoolSpecialMoveImpactFX.gameObject);
	}

    public override void LoadAttributes(SkillType pType)
    {
        base.LoadAttributes(pType);

        if (null != m_pData)
        {
            // Bonus 01 is a percentage turned into a fraction (50 becomes 0.5), while bonus 02
            // stays on the 0–100 scale of the roll below.
            m_fSkillDamageBonusPercentual = (m_pData.Value.GetAttributeBonus01()/100f);
            m_fSkillAttackChancePercentual = m_pData.Value.GetAttributeBonus02();
        }
    }

    #endregion

    #region Local Skill Methodes

    public void OnHeroAttack()
    {
        if (GetLevel() < 0)
        {
            return;
        }

        int iHit = IAHelper.RandomRange(0, 100, "Skill-SpecialMove");

        // A chance of 30 triggers on rolls below 30.
        if (iHit < (float)m_fSkillAttackChancePercentual)
        {
            StartCoroutine(_WaitAnimEnd());
        }
    }

    protected IEnumerator _WaitAnimEnd()
    {
        // Waits one frame so the target check below sees the state after the triggering attack.
        yield return null;

        if (GetOwner() is BaseEnemy)
        {
            BaseEnemy pBaseEnemy = (BaseEnemy)GetOwner();
            if (pBaseEnemy.GetTarget() == null || pBaseEnemy.GetTarget().IsDead())
            {
                yield break;
            }
        }

        string sAnimName = "Skill_SpecialMove1";
        // At attack speed 2 the move must last 0.5 s, so a 1.5 s clip is played at speed 3.
        float fAnimTime = 1f / (GetOwner().GetCurrentAttackSpeed());
        float fSpeed = GetOwner().GetAnimation()[sAnimName].length / (fAnimTime * 1f);
        GetOwner().GetAnimation()[sAnimName].speed = fSpeed;

        GetHero().USESKILLAction(sAnimName);
        GetHero().SetAnimation(sAnimName, false, true, false);
    }
    public void OnSpecialMoveAnimation()
    {
        BaseUnity pTarget = GetHero().GetTarget();

        if (pTarget != null && pTarget.IsAlive())
        {
            if(m_fSkillDuration > 0f && pTarget.MayReceiveStun())
            {
                pTarget.SetIsStunned(true, m_fSkillDuration);
            }

            float fAttackDamage = GetOwner().GetCurrentAttackDamage();
            // Damage is attack times (1 + bonus): 100 with 0.5 gives 150, then negated when
            // applied.
            fAttackDamage += (GetOwner().GetCurrentAttackDamage() * (float)m_fSkillDamageBonusPercentual);
            GetOwner().ApplyDamage(pTarget, -fAttackDamage, pTarget.GetTransform().position, DamageType.MAGIC, ATTACK_TYPE.SKILL_ATTACK);

            GetSpecialMoveFXPool().Spawn<ParticlePoolObject>(GetHero().GetAttackPosition(), GetHero().GetAttackPositionReference().rotation);
            PlaySound(ONHIT_SOUND);
        }
    }

    public SpawnPool GetSpecialMoveFXPool()
    {
        if (m_pPoolSpecialMoveImpactFX == null)
        {
            // Looks the pool up by name only if CreateFXPools never filled the field.
            m_pPoolSpecialMoveImpactFX = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Maximus_SpecialMoveFXPool");
        }
        return m_pPoolSpecialMoveImpactFX;
    }
    #endregion

    #endregion
}
