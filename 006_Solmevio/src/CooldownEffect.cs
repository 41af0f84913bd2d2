/*
 * Changes the cooldowns of every skill held by a hero owner: Initialize passes each skill the
 * reciprocal of the factor, and Destroy removes that same value. Skills are copied to an array
 * first, so removal reaches exactly the skills that got the factor even if the owner's list
 * changes later.
 */
using UnityEngine;
using System.Collections.Generic;

public class CooldownEffect : AttackEffect
{
	private float m_fCooldownFactor;
	
	protected BaseSkill[] m_vSkillsApplied;
	
	public CooldownEffect(BaseHero pTarget, float fFactor, bool bOnce, BaseUnity pOwner) : base(pTarget, DamageType.NONE, bOnce, pOwner)
	{
		m_fCooldownFactor = fFactor;
		Initialize();
	}
	
	public CooldownEffect(BaseHero pTarget, float fFactor, float fDuration, BaseUnity pOwner) : base(pTarget, DamageType.NONE, false, pOwner)
	{	
		m_fCooldownFactor = fFactor;
		m_fDuration = fDuration;
		
		Initialize();
	}
	
	public override void Initialize()
	{
		base.Initialize();
		
		// Skills come from the owner, not the target; a non-hero owner leaves m_vSkillsApplied
		// null, so Destroy does nothing.
		if(m_pOwner is BaseHero)
		{
			BaseHero pHeroOwner = (BaseHero) m_pOwner;
			List<BaseSkill> vSkillsOwner = pHeroOwner.GetSkills();
			if(vSkillsOwner != null)
			{
				m_vSkillsApplied = vSkillsOwner.ToArray();
				for(int i=0;i<m_vSkillsApplied.Length;i++)
				{
					if(m_vSkillsApplied[i] != null)
					{
						m_vSkillsApplied[i].AddCooldownFactor(GetFactorInverse());
					}
				}
			}
		}
	}
	
	public override void Destroy()
	{
		base.Destroy();
	
		if(m_vSkillsApplied != null)
		{
			for(int i=0;i<m_vSkillsApplied.Length;i++)
			{
				if(m_vSkillsApplied[i] != null)
				{
					m_vSkillsApplied[i].RemoveCooldownFactor(GetFactorInverse());
				}
			}
		}
	}
	
	protected float GetFactorInverse()
	{
		// A factor of 2 gives 0.5; a factor of 0.5 gives 2.
		return 1f/m_fCooldownFactor;
	}
}
