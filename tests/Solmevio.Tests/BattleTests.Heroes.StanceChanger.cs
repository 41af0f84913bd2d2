using System.Linq;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// Stance Changer's skills in a battle, each with what its class computes from its data.
	/// </summary>
	public partial class BattleTests
	{
		[Fact]
		public void StanceChangerEvadesBoostsItsCriticalsAndItsStanceChangeSidedStrikeAndBlastWaveTappedOnTheBarTakeTheirBonusesAndDamage()
		{
			BootNewPlayer();
			BootNewPlayer();
			SetCrystals(5000);
			HeroInfo pInfo = BuyHero(HeroType.HERO_StanceChanger, 3, true);
			StanceChanger pHero = (StanceChanger)DropHero();
			// A skill's data at its level (the two its stance skill wraps at the stance skill's).
			UnitData Data(SkillType eSkill) => GameDataReader.GetSkillData(eSkill, pInfo.GetSkillLevel(eSkill == SkillType.SidedStrike || eSkill == SkillType.BlastWave ? SkillType.StanceSkill : eSkill)).Value;
			float[] Health() => GameWorld.GetUnitsManager().GetBuildings().Select(b => b.GetHealth()).ToArray();

			// Its evasion, up by its percent; its combat stance's bonuses from its drop: its attack,
			// attack speed and move speed (and the timed extra) up by their percents.
			UnitData pStance = Data(SkillType.StanceChange);
			Assert.Equal(Data(SkillType.INCREASE_EVASION).GetAttributeBonus01() / 100f, pHero.GetEvasionChance(), 3);
			Assert.Equal(pHero.GetAttackDamage() * (1f + pStance.GetAttack() / 100f), pHero.GetCurrentAttackDamage(), 2);
			Assert.Equal(pHero.GetAttackSpeed() * (1f + pStance.GetAttackSpeed() / 100f), pHero.GetCurrentAttackSpeed(), 3);
			Assert.Equal(pHero.GetMoveSpeed() * (1f + (pStance.GetSpeed() + pStance.GetAttributeBonus05()) / 100f), pHero.GetCurrentMoveSpeed(), 3);

			// Its boost, once cooled down: its criticals' chance and multiplier.
			UnitData pBoost = Data(SkillType.StanceBoost);
			RunUntil(() => pHero.GetCriticalMultiplier() == pBoost.GetAttributeBonus02(), (int)(pBoost.GetCooldown() * 30f) + 5);
			Assert.Equal(pBoost.GetAttributeBonus01() / 100f, Field<float>(pHero, "m_fCriticalChance"), 3);

			// Its stance change: the mental stance, its attack back and no criticals, the damage it
			// absorbs its armor and its timed bonus.
			TapSkill(SkillType.StanceChange);
			RunUntil(() => pHero.GetStance() == StanceChanger.STANCE.Mental, 30);
			Assert.Equal(pHero.GetAttackDamage(), pHero.GetCurrentAttackDamage(), 2);
			Assert.Equal(0f, pHero.GetCriticalMultiplier());
			Assert.Equal(pStance.GetArmor() + pStance.GetAttributeBonus01(), Field<float>(pHero.GetSkill<SkillStanceChange>(), "m_fCurrentDamageAbsorb"), 2);

			// Its sided strike, once it strikes the base: its hits, each its damage.
			RunUntil(() => pHero.IsAnimatingAttack(), 900);
			RunUntil(() => !pHero.IsAnimatingAttack(), 60);
			UnitData pStrike = Data(SkillType.SidedStrike);
			float[] vBefore = Health();
			TapSkill(SkillType.SidedStrike);
			Assert.IsType<FSM_SkillAction>(pHero.FsmAction);
			RunUntil(() => !(pHero.FsmAction is FSM_SkillAction), (int)(pStrike.GetDuration() * 40f));
			Assert.Equal(pStrike.GetDuration() * pStrike.GetAttack(), vBefore.Sum() - Health().Sum(), 2);

			// Its blast wave, next on the bar: its damage, times its group bonus, on what it hits.
			float fBlast = Data(SkillType.BlastWave).GetAttack() * pHero.GetSkill<SkillBlastWave>().CalculateFactor();
			vBefore = Health();
			TapSkill(SkillType.BlastWave);
			RunUntil(() => Health().Sum() < vBefore.Sum(), 45);
			float[] vHit = vBefore.Zip(Health(), (fOld, fNew) => fOld - fNew).Where(f => f > 0f).ToArray();
			Assert.All(vHit, f => Assert.Equal(fBlast, f, 2));
		}
	}
}
