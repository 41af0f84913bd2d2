/*
 * Passive skill that lengthens the owner's attack range by a percentage of its starting range.
 * LoadAttributes reads the starting range once and turns the percentage bonus into units.
 * Initialize then sets the range to starting range plus bonus.
 */
using UnityEngine;

public class SkillIncreaseAttackRange : BaseSkill
{
	//Skill attributes
	EncodedFloat m_fSkillAttackRangeBonus;
	EncodedFloat m_initialRange;
	bool m_bInitialRangeRead;

	#region implementation of parent
	public override void Initialize (BaseUnity pOwner)
	{
		base.Initialize (pOwner);
		SetUseMode (SkillUseMode.Passive);
		GetOwner().SetAttackRange(m_initialRange + m_fSkillAttackRangeBonus);
	}

	public override SkillType GetSkillType ()
	{
		return SkillType.INCREASE_ATTACKRANGE;
	}
	#endregion
	#region virtual overrides

	public override void LoadAttributes (SkillType pType)
	{
		
		base.LoadAttributes (pType);
		
		// Base range is read once; Initialize then sets base plus bonus.
		if (!m_bInitialRangeRead) {
			m_initialRange = GetOwner ().GetAttackRange ();
			m_bInitialRangeRead = true;
		}
		if (m_pData.HasValue) {
			// For example, a starting range of 10 and a bonus of 20 give 0.2, then 2 units, for a
			// range of 12.
			m_fSkillAttackRangeBonus = m_pData.Value.GetAttributeBonus01 () / 100;
			m_fSkillAttackRangeBonus = m_initialRange * m_fSkillAttackRangeBonus;
		}
	}
	
	#endregion

}
