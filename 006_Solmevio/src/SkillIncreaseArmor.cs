/*
 * A passive skill that absorbs incoming damage from a budget and can reflect part of non-magic
 * damage back at the attacker. Hits from buildings and AntHillQueen draw on a tower budget and
 * other hits draw on a unit budget. While the cooldown is positive, a coroutine refills both
 * budgets once per cooldown period; with no cooldown, each hit sees the full budget. Damage values
 * are negative, so adding a positive budget shrinks a hit toward zero.
 */
using UnityEngine;
using System.Collections;


public class SkillIncreaseArmor : BaseSkill
{
    #region Fields
    private EncodedFloat m_fAbsorbDamageTower;
    private EncodedFloat m_fAbsorbDamageUnits;

    private EncodedFloat m_fSkillDamageReturnPercentual;

    private EncodedFloat m_defaultHeroArmor;

    private bool m_bReturningDamage;

    protected float m_fAbsorbRemainingTower;
    protected float m_fAbsorbRemainingUnits;
    #endregion

    #region Methods

    #region Base overriden Methods
    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);

        SetUseMode(SkillUseMode.Passive);

        // Delegates are removed before being added so repeated initialization never registers a
        // handler twice; the absorb handler is registered whether or not damage is reflected.
        if (m_bHasInitialized && (float)m_fSkillDamageReturnPercentual > 0)
        {
            GetHero().RemoveOnTakeDamageDelegate(this.OnTakeDamageReflect);
            GetHero().AddOnTakeDamageDelegate(this.OnTakeDamageReflect);
        }
        else
        {
            // Reached on the first initialization, and also on later ones when no reflection is
            // set; both cases set the flag and record the hero's current armor.
            m_bHasInitialized = true;
            m_defaultHeroArmor = (EncodedFloat)GetHero().GetArmor();
        }

        GetHero().RemoveOnTakeDamageDelegate(this.OnTakeDamageAbsorb);
        GetHero().AddOnTakeDamageDelegate(this.OnTakeDamageAbsorb);

     

        // The refill loop only makes sense with a positive cooldown, since the budget getters
        // ignore the remaining amount otherwise.
        if (GetCooldown() > 0)
        {
            StartCoroutine(UpdateAbsorbAmount());
        }

    }

    public override SkillType GetSkillType()
    {
        return SkillType.INCREASE_ARMOR;
    }

    public override void LoadAttributes(SkillType pType)
    {
        base.LoadAttributes(pType);

        if (m_pData != null)
        {
            m_fAbsorbDamageTower = m_pData.Value.GetAttributeBonus01();

            // The data holds a whole percentage: 20 becomes 0.2.
            m_fSkillDamageReturnPercentual = (m_pData.Value.GetAttributeBonus02() * 0.01f);

            if (m_pData.Value.HasAttributeBonus03())
            {
                m_fAbsorbDamageUnits = m_pData.Value.GetAttributeBonus03();
            }
            else
            {
                // Without its own value, the unit budget reuses the tower budget.
                m_fAbsorbDamageUnits = m_fAbsorbDamageTower;
            }
        }
        else
        {
            // -1 turns off absorption and reflection, because each use checks for values above
            // zero.
            m_fSkillDamageReturnPercentual = -1f;
            m_fAbsorbDamageTower = -1f;
            m_fAbsorbDamageUnits = -1f;
        }
    }

    public void OnTakeDamageReflect(HitDamageInfo pDamageInfo)
    {
        if ((float)m_fSkillDamageReturnPercentual > 0)
        {
            // Magic hits are not reflected, and reflected damage is itself magic, so two
            // reflecting units cannot bounce damage back and forth.
            if (pDamageInfo.m_eDamageType.Has(DamageType.MAGIC))
            {
                return;
            }

            float fDamage = pDamageInfo.m_fDamage;

            if (fDamage < 0)
            {
                // The result stays negative: a -100 hit with 0.2 sends -20 back to the causer.
                float fDamageReturn = fDamage * m_fSkillDamageReturnPercentual;

                GetOwner().ApplyDamage(pDamageInfo.m_pDamageCauser, fDamageReturn, pDamageInfo.m_pDamageCauser.GetTransform().position, DamageType.MAGIC, ATTACK_TYPE.SKILL_ATTACK);

            }
        }
    }

    /// <summary>
    /// Example with 50 budget left: a -80 hit reads 50, leaves -30 stored (read back as 0) and
    /// becomes -30; a -20 hit becomes 0 and leaves 30.
    /// </summary>
    public void OnTakeDamageAbsorb(ref float pDamage, BaseUnity pCauser)
    {
        if (GetLevel() < 0 || m_bReturningDamage)
        {
            return;
        }

        float fRemainingAbsorb = 0f;

        // A building hit falls through to the unit budget when the tower budget is not positive.
        if ((float)m_fAbsorbDamageTower > 0 && (pCauser is BaseBuilding || pCauser is AntHillQueen))
        {
            fRemainingAbsorb = GetAbsorbRemainingTower();
            m_fAbsorbRemainingTower += pDamage;
        }
        else if ((float)m_fAbsorbDamageUnits > 0)
        {
            fRemainingAbsorb = GetAbsorbRemainingUnits();
            m_fAbsorbRemainingUnits += pDamage;
        }

        pDamage = Mathf.Min(0f, pDamage + fRemainingAbsorb);
    }

    #endregion


    public float GetAbsorbRemainingTower()
    {
        if ((float)m_fSkillCooldown <= 0)
        {
            return (float)m_fAbsorbDamageTower;
        }
        else
        {
            return Mathf.Max(0f, m_fAbsorbRemainingTower);
        }
    }

    public float GetAbsorbRemainingUnits()
    {
        if ((float)m_fSkillCooldown <= 0)
        {
            return (float)m_fAbsorbDamageUnits;
        }
        else
        {
            return Mathf.Max(0f, m_fAbsorbRemainingUnits);
        }
    }

    protected IEnumerator UpdateAbsorbAmount()
    {
        float fCooldown = (float)m_fSkillCooldown;
        if (fCooldown <= 0)
        {
            yield break;
        }

        // The cooldown is read once at the start, and refilling stops when the owner is gone or
        // dead.
        while (m_pOwner != null && m_pOwner.IsAlive())
        {
            ResetAbsorb();

            yield return new WaitForSeconds(fCooldown);
        }
    }

    public void ResetAbsorb()
    {
        m_fAbsorbRemainingTower = (float)m_fAbsorbDamageTower;
        m_fAbsorbRemainingUnits = (float)m_fAbsorbDamageUnits;
    }
	#endregion
}
