/*
 * Forwards outside calls to the BaseHero on the same GameObject and to that hero's skill
 * components, and tracks how far a multi-part attack has got. The owner and each skill are looked
 * up on first use and kept in fields; a lookup that returns null is tried again on the next call.
 * Slash state lives in two places, the fraction kept here and the owner's m_bFinalSlash flag, and
 * ResetSlash sets both back together. Basic and special attacks first ask MayHit whether a melee
 * target evades.
 */
using UnityEngine;
using static CommonDefs;

public class AnimationEvents : MonoBehaviour
{
    [SerializeField, HideInInspector]
    private BaseHero m_Owner = null;
    private SkillGroundShake m_groundShake = null;
    private SkillSpecialMove m_pSpecialMove = null;
    private SkillGrenade m_grenadeSkill = null;
    private SkillBlastShot m_blastShot = null;
    private SkillElectricCurrent m_electricCurrent = null;
    private SkillTeslaShot m_teslaShot = null;
    private SkillHolding m_skillHolding = null;
    private SkillCallToWar m_skillCallToWar = null;
    private SkillSidedStrike m_pSkillSidedStrike = null;
    private SkillBlastWave m_pSkillBlastWave = null;
    private SkillStanceChange m_pSkillStanceChange = null;
    private SkillExplodingShield m_explodingShield = null;

    /// <summary>
    /// Running sum of 1/iAttackAmount over the hits of the current attack; once it reaches 1.0 the
    /// hit counts as final and the sum goes back to zero.
    /// </summary>
    protected float m_fFullAttack = 0.0f;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, so the owner reference
    /// is already set before play.
    /// </summary>
    protected void Reset()
    {
        GetOwner();
    }

    /// <summary>
    /// Each call is one hit of an attack split into iAttackAmount parts. With 4 parts the sum goes
    /// 0.25, 0.5, 0.75, 1.0, so only the fourth call leaves m_bFinalSlash true and the first three
    /// clear it. m_iAttackIndex rises on every call and is never reset here.
    /// </summary>
    public void OnAnimAttackMultiple(int iAttackAmount)
    {
        GetOwner().m_iAttackAmount = iAttackAmount;
        m_fFullAttack += 1.0f / iAttackAmount;
        ++GetOwner().m_iAttackIndex;
        if (m_fFullAttack >= 1.0f)
        {
            ResetSlash();
        }
        else
        {
            GetOwner().m_bFinalSlash = false;
        }

        // The slash bookkeeping above has already run, so a hit the target evades still counts
        // toward the full attack.
        bool bR = MayHit();
        if (bR == true)
        {
            GetOwner().OnAnimAttackTriggered();
        }
    }

    public void OnAnimAttack()
    {
        // With one part, 1/1 reaches 1.0 at once, so every plain attack is a final slash.
        OnAnimAttackMultiple(1);
    }

    /// <summary>
    /// Special attacks always count as a final slash and clear any multi-hit progress before the
    /// evade check.
    /// </summary>
    public void OnSpecialAttack()
    {
        ResetSlash();
        bool bR = MayHit();
        if (bR == true)
        {
            GetOwner().OnSpecialAnimAttack();
        }
    }

    public void OnStartJump()
    {
        GetOwner().OnStartJump();
    }

    public void OnGroundShake()
    {
        ResetSlash();
        if (GetGroundShakeComponent() != null)
        {
            GetGroundShakeComponent().OnGroundShakeHitMulti(1);
        }
    }

    public void OnGroundShakeMulti(int iHitCount)
    {
        ResetSlash();
        if (GetGroundShakeComponent() != null)
        {
            GetGroundShakeComponent().OnGroundShakeHitMulti(iHitCount);
        }
    }

    /// <summary>
    /// Like most skill getters here, this also resets slash state, so even the null check in a
    /// handler counts as a reset.
    /// </summary>
    public SkillGroundShake GetGroundShakeComponent()
    {
        ResetSlash();
        if (m_groundShake == null)
        {
            m_groundShake = GetOwner().GetSkill<SkillGroundShake>();
        }
        return m_groundShake;
    }

    /// <summary>
    /// Leaves slash state alone and checks evasion first; because of &amp;&amp;, the skill is not
    /// looked up at all when the target evades.
    /// </summary>
    public void OnSpecialMove()
    {
        bool bR = MayHit();
        if (bR == true && GetSpecialMove() != null)
        {
            GetSpecialMove().OnSpecialMoveAnimation();
        }
    }

    public SkillSpecialMove GetSpecialMove()
    {
        if (m_pSpecialMove == null)
        {
            m_pSpecialMove = GetOwner().GetSkill<SkillSpecialMove>();
        }
        return m_pSpecialMove;
    }

    public SkillGrenade GetGrenadeComponent()
    {
        ResetSlash();
        if (m_grenadeSkill == null)
        {
            m_grenadeSkill = GetOwner().GetSkill<SkillGrenade>();
        }
        return m_grenadeSkill;
    }

    public SkillBlastShot GetBlastShotComponent()
    {
        ResetSlash();
        if (m_blastShot == null)
        {
            m_blastShot = GetOwner().GetSkill<SkillBlastShot>();
        }
        return m_blastShot;
    }

    public void OnThrowGrenade()
    {
        ResetSlash();
        if (GetGrenadeComponent() != null)
        {
            GetGrenadeComponent().OnThrowGrenade();
        }
    }

    public SkillElectricCurrent GetElectricCurrentComponent()
    {
        ResetSlash();
        if (m_electricCurrent == null)
        {
            m_electricCurrent = GetOwner().GetSkill<SkillElectricCurrent>();
        }
        return m_electricCurrent;
    }

    public SkillTeslaShot GetTeslaShot()
    {
        ResetSlash();
        if (m_teslaShot == null)
        {
            m_teslaShot = GetOwner().GetSkill<SkillTeslaShot>();
        }
        return m_teslaShot;
    }

    public void OnElectricCurrent()
    {
        ResetSlash();
        if (GetElectricCurrentComponent() != null)
        {
            GetElectricCurrentComponent().CreateElectricCurrent();
        }
    }

    public void OnTeslaShot()
    {
        ResetSlash();
        if (GetTeslaShot() != null)
        {
            GetTeslaShot().OnEnableEffect();
        }
    }

    public SkillExplodingShield GetExplodingShield()
    {
        ResetSlash();
        if (m_explodingShield == null)
        {
            m_explodingShield = GetOwner().GetSkill<SkillExplodingShield>();
        }
        return m_explodingShield;
    }

    public void OnExplodingShield()
    {
        ResetSlash();
        if (GetExplodingShield() != null)
        {
            GetExplodingShield().ExplodeShield();
        }
    }

    public void OnHolding()
    {
        ResetSlash();
        if (GetHoldingSkill() != null)
        {
            GetHoldingSkill().FireUp();
        }
    }

    public SkillHolding GetHoldingSkill()
    {
        ResetSlash();
        if (m_skillHolding == null)
        {
            m_skillHolding = GetOwner().GetSkill<SkillHolding>();
        }
        return m_skillHolding;
    }

    public void OnCallToWar()
    {
        ResetSlash();
        if (GetCallToWarSkill() != null)
        {
            GetCallToWarSkill().FireUp();
        }
    }

    public SkillCallToWar GetCallToWarSkill()
    {
        ResetSlash();
        if (m_skillCallToWar == null)
        {
            m_skillCallToWar = GetOwner().GetSkill<SkillCallToWar>();
        }
        return m_skillCallToWar;
    }

    /// <summary>
    /// The sided-strike, blast-wave and stance handlers cache their skill inline and do not touch
    /// slash state.
    /// </summary>
    public void OnAnimationSidedStrikeAttack()
    {
        if (m_pSkillSidedStrike == null)
        {
            m_pSkillSidedStrike = GetOwner().GetSkill<SkillSidedStrike>();
        }
        if (m_pSkillSidedStrike != null)
        {
            m_pSkillSidedStrike.OnAnimationSidedStrikeAttack();
        }
    }

    public void OnAnimationBlastWave()
    {
        if (m_pSkillBlastWave == null)
        {
            SkillBlastWave bw = GetOwner().GetSkill<SkillBlastWave>();
            m_pSkillBlastWave = bw;
        }
        if (m_pSkillBlastWave != null)
        {
            m_pSkillBlastWave.OnAnimationBlastWave();
        }
    }

    public void OnAnimationToggleState()
    {
        if (m_pSkillStanceChange == null)
        {
            SkillStanceChange ss = GetOwner().GetSkill<SkillStanceChange>();
            m_pSkillStanceChange = ss;
        }
        if (m_pSkillStanceChange != null)
        {
            m_pSkillStanceChange.OnAnimationToggleState();
        }
    }

    #region Helper Methods

    /// <summary>
    /// Sets the owner's flag only when an owner exists, but always clears the local sum.
    /// </summary>
    protected void ResetSlash()
    {
        if (GetOwner() != null)
        {
            GetOwner().m_bFinalSlash = true;
        }
        m_fFullAttack = 0.0f;
    }

    /// <summary>
    /// Only a melee owner whose target has evasion can miss. The &amp;&amp; chain stops early, so
    /// TryEvade runs only in that case, and a non-melee owner always gets true.
    /// </summary>
    protected bool MayHit()
    {
        bool bR = true;
        if (GetOwner().IsMelee() == true && GetOwner().TargetUnity != null && GetOwner().TargetUnity.HasEvasion() == true && GetOwner().TargetUnity.TryEvade() == true)
        {
            bR = false;
        }
        return bR;
    }

    /// <summary>
    /// Gets the BaseHero on the same GameObject and keeps it; if there is none, this returns null
    /// and looks again on the next call.
    /// </summary>
    protected BaseHero GetOwner()
    {
        if (m_Owner == null)
        {
            m_Owner = GetComponent<BaseHero>();
        }
        return m_Owner;
    }
    #endregion
}
