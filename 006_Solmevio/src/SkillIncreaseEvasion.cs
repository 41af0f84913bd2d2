/*
 * Passively raises the owner's evasion by a percentage bonus for as long as the skill is active.
 * When the owner evades and the skill has a cooldown, the bonus is removed and then reapplied
 * after the cooldown by a coroutine. m_bBonusApplied records whether the bonus is currently in the
 * owner's evasion, so LoadAttributes can subtract it to recover the base value.
 */
using System.Collections;
using UnityEngine;

public class SkillIncreaseEvasion : BaseSkill
{
    public const string FX_ACTIVATION = "Hero06/FX_Hero_06_Skill_05_Dodge";

    private EncodedFloat m_fEvasionBonus;
    private EncodedFloat m_fStartingEvasion;
    private bool m_bBonusApplied;


    public SkillIncreaseEvasion()
    {
    }

    public override void Initialize(BaseUnity pOwner)
	{
	    // Read before base.Initialize, so the evade listener is registered only on the first call
	    // and repeat calls don't add it twice.
	    bool bIsInit = m_bHasInitialized;

        base.Initialize(pOwner);

        if (m_pData.HasValue)
		{
		    if (!bIsInit)
		    {
			    RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnEnemyEvade, OnEnemyEvade);
			}

			SetUseMode(SkillUseMode.Passive);
			ApplyEvasion();
		}
    }

    public override SkillType GetSkillType()
    {
        return SkillType.INCREASE_EVASION;
    }

    public override void LoadAttributes(SkillType pType)
	{
        base.LoadAttributes(pType);

		// For example, if the owner shows 0.15 while a 0.10 bonus is applied, the base becomes
		// 0.05. Without the subtraction, the bonus would stack on every reload.
		float fAppliedBonus = m_bBonusApplied ? (float)m_fEvasionBonus : 0f;

		if (m_pData.HasValue)
		{
			var pData = m_pData.Value;
			m_fEvasionBonus = pData.GetAttributeBonus01() * 0.01f;
		}

		// The base evasion is read here, without the bonus that is currently applied.
		m_fStartingEvasion = GetOwner().GetEvasionChance() - fAppliedBonus;
    }

    protected void ApplyEvasion()
    {
    	if (GetOwner() != null)
    	{
    		// Sets the evasion to base plus bonus, so calling this twice does not stack.
    		GetOwner().SetEvasion(m_fStartingEvasion + m_fEvasionBonus);
    		m_bBonusApplied = true;
    	}
    }

    protected void OnEnemyEvade(RenrenorTriggerEvent pEvent)
    {
		var pTarget = pEvent.GetParam<BaseUnity> (0);
		if (pTarget == GetOwner())
		{
			SpawnActivationFx();

			if (HasCooldown())
			{
				// temporarily remove the Evasion buff for this unit.
				// this Evasion buff should be temporary until the cooldown is expired
				pTarget.SetEvasion(m_fStartingEvasion);
				m_bBonusApplied = false;
				StartCoroutine(ReapplyEvasion());
			}
		}
    }

    protected void SpawnActivationFx()
    {
		var pPoolParticle = DorvenexPools.GetPoolParticle(FX_ACTIVATION);
		if (pPoolParticle != null)
		{
			var vPos = GetHero().GetPosition();
			// Places the effect at half the hero's height.
			vPos.y = GetHero().GetHeightAsVector3().y * 0.5f;

			pPoolParticle.Spawn(vPos);
		}
	}

    protected IEnumerator ReapplyEvasion()
    {
    	yield return new WaitForSeconds(GetCooldown());

		ApplyEvasion();
    }
}
