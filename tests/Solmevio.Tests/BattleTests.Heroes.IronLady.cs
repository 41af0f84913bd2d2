using System.Linq;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// Iron Lady's skills in a battle, each with what its class computes from its data.
	/// </summary>
	public partial class BattleTests
	{
		[Fact]
		public void IronLadyShootsFurtherBlastsEveryThirdShotAndHerGrenadeAndIronFuryTappedOnTheBarTakeTheirDamageAndSpeed()
		{
			BootNewPlayer();
			BootNewPlayer();
			SetCrystals(5000);
			HeroInfo pInfo = BuyHero(HeroType.HERO_IRONLADY, 3, true);
			BaseHero pHero = DropHero();
			UnitData Data(SkillType eSkill) => GameDataReader.GetSkillData(eSkill, pInfo.GetSkillLevel(eSkill)).Value;
			// Her longer range: her range and its bonus's percent.
			float fRange = GameDataReader.GetHeroData(HeroType.HERO_IRONLADY, pInfo.GetLevel()).Value.GetRange();
			Assert.Equal(fRange * (1f + Data(SkillType.INCREASE_ATTACKRANGE).GetAttributeBonus01() / 100f), pHero.GetAttackRange(), 2);

			// Her blast shot, loaded every third shot: her attack and its bonus's percent on her target.
			RunUntil(() => pHero.GetCurrentBulletPool() == pHero.GetSpecialBulletPool(), 900);
			BaseUnity pTarget = pHero.GetTarget();
			float fHealth = pTarget.GetHealth();
			RunUntil(() => pTarget.GetHealth() < fHealth, 30);
			Assert.Equal(pHero.GetAttackDamage() * (1f + Data(SkillType.BLAST_SHOT).GetAttack() / 100f), fHealth - pTarget.GetHealth(), 2);

			// Her grenade: its blast's ring on her target, and its first blast takes its damage.
			SkillGrenade pGrenade = pHero.GetSkill<SkillGrenade>();
			TapSkill(SkillType.GRENADE);
			pTarget = pHero.GetTarget();
			Assert.NotNull(pTarget.GetComponentInChildren<UIRangeView>());
			RunUntil(() => { if (pGrenade.GetBomb() != null && pGrenade.GetBomb().m_explosionCount > 0) return true; fHealth = pTarget.GetHealth(); return false; }, 90);
			Assert.Equal(Data(SkillType.GRENADE).GetAttack(), fHealth - pTarget.GetHealth(), 2);

			// Her iron fury: her attack and move speeds up by its percents, for its duration.
			float fAttackSpeed = pHero.GetCurrentAttackSpeed(), fMoveSpeed = pHero.GetCurrentMoveSpeed();
			TapSkill(SkillType.IRON_FURY);
			Assert.Equal(fAttackSpeed * (1f + Data(SkillType.IRON_FURY).GetAttributeBonus01() / 100f), pHero.GetCurrentAttackSpeed(), 3);
			Assert.Equal(fMoveSpeed * (1f + Data(SkillType.IRON_FURY).GetAttributeBonus02() / 100f), pHero.GetCurrentMoveSpeed(), 3);
			RunUntil(() => pHero.GetCurrentAttackSpeed() == fAttackSpeed, (int)(Data(SkillType.IRON_FURY).GetDuration() * 30f) + 5);
			Assert.Equal(fMoveSpeed, pHero.GetCurrentMoveSpeed(), 3);
		}
	}
}
