using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// Maximus' and Charger's skills, learned in the heroes hall, in a find match: the active ones
	/// tapped on the battle bar, the passive ones at work, each doing what its class computes from its
	/// level 0 data (SkillConfigs).
	/// </summary>
	public partial class BattleTests
	{
		/// <summary>A skill's data at level 0, the level a skill learned with one point has.</summary>
		static UnitData SkillData(SkillType eSkill)
		{
			return GameDataReader.GetSkillData(eSkill, 0).Value;
		}

		/// <summary>
		/// A finger on the skill's icon of the battle bar, once the skill may be used: it goes off.
		/// </summary>
		static void TapSkillIcon(BaseHero pHero, SkillType eSkill)
		{
			BaseSkill pSkill = pHero.GetSkills().First(s => s.GetSkillType() == eSkill);
			RunUntil(() => pSkill.CanBeUsed(), 300);
			TapSkill(eSkill);
			Assert.False(pSkill.CanBeUsed());
		}

		/// <summary>
		/// The HP a building loses to fDamage of the hero: its bonus against buildings (not the main
		/// hall's), then the building's armor (a percent).
		/// </summary>
		static float Loss(BaseHero pHero, BaseBuilding pBuilding, float fDamage)
		{
			return fDamage * (pBuilding.IsMainHall() ? 1f : pHero.GetBonusAgainstBuildings()) * (100f - pBuilding.GetArmor()) / 100f;
		}

		/// <summary>
		/// Runs frame by frame until bDone holds for what the hero and each building of the enemy
		/// base lost in the frame; returns it.
		/// </summary>
		static Dictionary<BaseUnity, float> LossesOfTheFrame(BaseHero pHero, System.Func<Dictionary<BaseUnity, float>, bool> bDone, int iMaxFrames)
		{
			List<BaseUnity> vUnits = GameWorld.GetUnitsManager().GetBuildings().Cast<BaseUnity>().Append(pHero).ToList();
			for (int i = 0; i < iMaxFrames; i++)
			{
				Dictionary<BaseUnity, float> vHealth = vUnits.ToDictionary(u => u, u => u.GetHealth());
				EnginePlayer.Step();
				Dictionary<BaseUnity, float> vLosses = vUnits.Where(u => u.GetHealth() < vHealth[u]).ToDictionary(u => u, u => vHealth[u] - u.GetHealth());
				if (bDone(vLosses))
					return vLosses;
			}
			Assert.Fail("not reached in " + iMaxFrames + " frames");
			return null;
		}

		[Fact]
		public void MaximusSkillsShakeTheGroundAndRageAsTheirDataSaysAndHisPassivesAbsorbTheQueensBlowsAndStrikeHarder()
		{
			BootNewPlayer();
			BootNewPlayer();
			SetCrystals(5000);
			BuyHero(HeroType.HERO_MAXIMUS, 3, true);
			BaseHero pHero = DropHero();
			RunUntil(() => HitByIt(pHero), 900);
			BaseBuilding pMainHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
			AntHillQueen pQueen = ((StoreBuilding)pMainHall).GetQueen();

			// Increase Armor: when the main hall's queen strikes him, what is left of the towers'
			// absorb (its data's, refilled each cooldown) takes the blow.
			SkillIncreaseArmor pArmor = pHero.GetSkill<SkillIncreaseArmor>();
			float fAbsorb = 0f, fHealth = 0f;
			RunUntil(() =>
			{
				if (pArmor.GetAbsorbRemainingTower() < fAbsorb && pArmor.GetAbsorbRemainingTower() > 0f)
					return true;
				fAbsorb = pArmor.GetAbsorbRemainingTower();
				fHealth = pHero.GetHealth();
				return false;
			}, 3600);
			Assert.Equal(fHealth, pHero.GetHealth());
			Assert.InRange(fAbsorb, pArmor.GetAbsorbRemainingTower(), SkillData(SkillType.INCREASE_ARMOR).GetAttributeBonus01());

			// What a building lost in a frame to a skill: the main hall also loses the part (a
			// percent) of its queen's blows that Increase Armor sends back once the absorb is spent.
			float SkillLoss(Dictionary<BaseUnity, float> vLosses, BaseBuilding pBuilding)
			{
				float fTaken = pBuilding == pMainHall && vLosses.ContainsKey(pHero) ? vLosses[pHero] : 0f;
				return vLosses[pBuilding] - Loss(pHero, pMainHall, fTaken * SkillData(SkillType.INCREASE_ARMOR).GetAttributeBonus02() / 100f);
			}

			// Ground Shake, tapped as he strikes the main hall: at its blow, each building in its reach
			// loses its damage, and the hall's queen is stunned for its duration.
			BaseSkill pShake = pHero.GetSkill<SkillGroundShake>();
			RunUntil(() => pShake.CanBeUsed() && pHero.GetTarget() == pMainHall && pHero.IsAnimatingAttack(), 3600);
			// Special Move, by its chance at a strike, would stun the queen anew: it is held off
			// until the shake's stun has ended.
			FieldInfo pMoveChance = typeof(SkillSpecialMove).GetField("m_fSkillAttackChancePercentual", BindingFlags.Instance | BindingFlags.NonPublic);
			SkillSpecialMove pMove = pHero.GetSkill<SkillSpecialMove>();
			object pChance = pMoveChance.GetValue(pMove);
			pMoveChance.SetValue(pMove, (EncodedFloat)0f);
			TapSkillIcon(pHero, SkillType.GROUND_SHAKE);
			Dictionary<BaseUnity, float> vLosses = LossesOfTheFrame(pHero, l => pShake.GetCooldownProgress() < pShake.GetCooldown(), 60);
			Assert.Contains(pMainHall, vLosses.Keys);
			foreach (BaseBuilding pBuilding in vLosses.Keys.OfType<BaseBuilding>())
				Assert.Equal(Loss(pHero, pBuilding, SkillData(SkillType.GROUND_SHAKE).GetAttack()), SkillLoss(vLosses, pBuilding), 2);
			Assert.True(pQueen.IsStunned());
			float fStunEnd = Time.time + SkillData(SkillType.GROUND_SHAKE).GetDuration();
			RunUntil(() => !pQueen.IsStunned(), 300);
			Assert.True(Time.time >= fStunEnd);
			pMoveChance.SetValue(pMove, pChance);

			// Special Move, after a strike now and then (its chance, a percent): the attack and its
			// bonus (a percent) again, on the target.
			RunUntil(() => pHero.GetAnimation().IsPlaying("Skill_SpecialMove1"), 2400);
			BaseBuilding pTarget = (BaseBuilding)pHero.GetTarget();
			float fMove = Loss(pHero, pTarget, pHero.GetCurrentAttackDamage() * (1f + SkillData(SkillType.SPECIAL_MOVE).GetAttributeBonus01() / 100f));
			Assert.Equal(fMove, SkillLoss(LossesOfTheFrame(pHero, l => l.ContainsKey(pTarget) && SkillLoss(l, pTarget) > 0.01f, 60), pTarget), 2);

			// Fury: the attack and its speed rise by their bonuses (percents).
			float fAttack = pHero.GetCurrentAttackDamage(), fSpeed = pHero.GetCurrentAttackSpeed();
			TapSkillIcon(pHero, SkillType.FURY);
			Assert.True(pHero.GetCurrentAttackDamage() > fAttack && pHero.GetCurrentAttackSpeed() > fSpeed);
			Assert.Equal(fAttack * (1f + SkillData(SkillType.FURY).GetAttributeBonus03() / 100f), pHero.GetCurrentAttackDamage(), 2);
			Assert.Equal(fSpeed * (1f + SkillData(SkillType.FURY).GetAttributeBonus01() / 100f), pHero.GetCurrentAttackSpeed(), 2);
		}

		[Fact]
		public void ChargersSkillsDashAndShieldAsTheirDataSaysAndHisPassivesWeakenBuildingsAndStealLife()
		{
			BootNewPlayer();
			BootNewPlayer();
			SetCrystals(5000);
			BuyHero(HeroType.HERO_CHARGER, 3, true);
			BaseHero pHero = DropHero();
			Dictionary<BaseBuilding, float> vArmor = GameWorld.GetUnitsManager().GetBuildings().ToDictionary(b => b, b => b.GetArmor());
			RunUntil(() => HitByIt(pHero), 900);

			// Damage Boost: the building he strikes, in his aura, lost the armor of its data.
			BaseBuilding pTarget = (BaseBuilding)pHero.GetTarget();
			Assert.Equal(vArmor[pTarget] - SkillData(SkillType.DAMAGE_BOOST).GetAttributeBonus01(), pTarget.GetArmor());

			// Dash, tapped as he strikes: he runs through, each building he meets losing its damage.
			RunUntil(() => pHero.GetSkill<SkillDash>().CanBeUsed() && pHero.IsAnimatingAttack(), 300);
			Dictionary<BaseBuilding, float> vHealth = GameWorld.GetUnitsManager().GetBuildings().ToDictionary(b => b, b => b.GetHealth());
			TapSkillIcon(pHero, SkillType.DASH);
			Assert.True(pHero.GetIsDashing());
			RunUntil(() => !pHero.GetIsDashing(), 120);
			List<BaseBuilding> vDashed = vHealth.Keys.Where(b => b.GetHealth() < vHealth[b]).ToList();
			Assert.NotEmpty(vDashed);
			foreach (BaseBuilding pBuilding in vDashed)
				Assert.Equal(Loss(pHero, pBuilding, SkillData(SkillType.DASH).GetAttack()), vHealth[pBuilding] - pBuilding.GetHealth(), 2);
			Assert.False(pHero.IsInvencible());

			// Exploding Shield, tapped as he strikes the main hall, hurt by its queen: it takes her
			// blows while Life Steal heals him a part of each of his strikes; at its end it explodes,
			// each building in its reach losing its damage.
			BaseBuilding pMainHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
			RunUntil(() => pHero.GetTarget() == pMainHall && pHero.IsAnimatingAttack() && pHero.GetHealth() < pHero.GetMaxHealth(), 3600);
			SkillExplodingShield pShield = pHero.GetSkill<SkillExplodingShield>();
			TapSkillIcon(pHero, SkillType.EXPLODING_SHIELD);
			float fHealth = pHero.GetHealth(), fHealed = 0f, fBlows = 0f;
			Dictionary<BaseUnity, float> vLosses = LossesOfTheFrame(pHero, l =>
			{
				Assert.True(pHero.GetHealth() >= fHealth, "a blow through the shield");
				if (fHealed == 0f && pHero.GetHealth() > fHealth)
				{
					fHealed = pHero.GetHealth() - fHealth;
					BaseBuilding pStruck = (BaseBuilding)pHero.GetTarget();
					float fSteal = pHero.GetCurrentAttackDamage() * (pStruck.IsMainHall() ? 1f : pHero.GetBonusAgainstBuildings()) * SkillData(SkillType.LIFE_STEAL).GetAttributeBonus01() / 100f;
					Assert.Equal(Mathf.Min(fSteal, pHero.GetMaxHealth() - fHealth), fHealed, 2);
				}
				fHealth = pHero.GetHealth();
				fBlows = Mathf.Max(fBlows, pShield.GetHealthBarMaximum() - pShield.GetHealthBarValue());
				return pShield.IsShieldExploded();
			}, 300);
			Assert.True(fHealed > 0f, "life stolen");
			Assert.True(fBlows > 0f, "blows taken");
			Assert.Contains(pMainHall, vLosses.Keys);
			foreach (BaseBuilding pBuilding in vLosses.Keys.OfType<BaseBuilding>())
			{
				float fExplosion = Loss(pHero, pBuilding, SkillData(SkillType.EXPLODING_SHIELD).GetAttack());
				Assert.True(Mathf.Abs(vLosses[pBuilding] - fExplosion) < 0.01f || Mathf.Abs(vLosses[pBuilding] - fExplosion - Loss(pHero, pBuilding, pHero.GetCurrentAttackDamage())) < 0.01f, pBuilding + " lost " + vLosses[pBuilding]);
			}
		}
	}
}
