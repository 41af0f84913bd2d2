/*
 * Carries stat modifiers that an owner unit applies to a target, together with a small lifecycle.
 * Initialize registers the effect with DamageEffectManager and with the target, and stamps the
 * start time. DoEffect marks it started, after which CanBeExecuted refuses one-shot effects.
 * IsOver reports expiry or a lost target, and Destroy unregisters from the target and drops it.
 * Subclasses fill the modifier fields before calling base.Initialize.
 */
using UnityEngine;

public class AttackEffect
{
    public bool m_bOnce;
    public DamageType m_eDamageType;
    public float m_AffectMoveSpeed;
    public float m_AffectAttackSpeed;
    public float m_AffectAttackDamage;
    public float m_AffectDamage;
    public float m_AffectHealth;
    public float m_AffectArmor;
    public BaseUnity m_pTarget;
    public bool m_bStarted;
    /// <summary>
    /// -1 means no time limit, because IsOver only checks elapsed time when this is positive.
    /// </summary>
    public float m_fDuration = -1;

    protected float m_fStartTime;
    public BaseUnity m_pOwner;
    public AttackEffect(BaseUnity pTarget, DamageType eType, bool bOnce, BaseUnity pOwner)
    {
        m_pTarget = pTarget;
        m_eDamageType = eType;
        m_bOnce = bOnce;
        m_pOwner = pOwner;
    }
    
    public void MergeEffect(AttackEffect pEffect)
    {
        // Speed and attack-damage modifiers stack at half strength once they are non-zero: 0.2
        // merged with 0.2 gives 0.3, while 0 merged with 0.2 gives 0.2. Damage, health and armor
        // add in full.
        m_AffectMoveSpeed += m_AffectMoveSpeed != 0 ? pEffect.m_AffectMoveSpeed*0.5f : pEffect.m_AffectMoveSpeed;
        m_AffectAttackDamage += m_AffectAttackDamage != 0 ? pEffect.m_AffectAttackDamage*0.5f : pEffect.m_AffectAttackDamage;
        m_AffectAttackSpeed += m_AffectAttackSpeed != 0 ? pEffect.m_AffectAttackSpeed*0.5f : pEffect.m_AffectAttackSpeed;
        m_AffectDamage += pEffect.m_AffectDamage;
        m_AffectHealth += pEffect.m_AffectHealth;
        m_AffectArmor += pEffect.m_AffectArmor;
    }

    public virtual void Initialize()
    {
        DamageEffectManager.GetInstance().AddAttackEffect(this);
        m_pTarget.AddAttackEffect(this);
        m_fStartTime = Time.time;
    }

    public virtual void DoEffect()
    {
        if (!m_bStarted)
        {
            m_bStarted = true;
        }
    }

    #region accessors
    public BaseUnity GetTarget()
    {
        return m_pTarget;
    }

    public BaseUnity GetOwner()
    {
        return m_pOwner;
    }

	public virtual bool CanBeExecuted()
    {
        if (m_bStarted && m_bOnce)
        {
            return false;
        }
        return true;
    }

    public virtual bool IsOver()
    {
        // && binds tighter than ||, so a null target ends the effect whatever the duration. For
        // example, a start of 10, a duration of 5 and a time of 15.1 is over.
        return m_fDuration > 0 && (Time.time - m_fStartTime > m_fDuration) || m_pTarget == null;
    }

    public virtual void Destroy()
    {
        if(m_pTarget)
        {
           m_pTarget.RemoveAttackEffect(this);
        }
        // Clearing the target makes IsOver return true from now on.
        m_pTarget = null;
    }
    #endregion accessors

    public string ToString()
    {
        string str = "m_AffectMoveSpeed[" + m_AffectMoveSpeed + "]";
        str += " m_AffectAttackSpeed[" + m_AffectAttackSpeed + "]";
        str += " m_AffectDamage[" + m_AffectDamage + "]";
        str += " m_AffectHealth[" + m_AffectHealth + "]";
        str += " m_AffectArmor[" + m_AffectArmor + "]";
        str += " m_fDuration[" + m_fDuration + "]";

        return str;
    }
}
