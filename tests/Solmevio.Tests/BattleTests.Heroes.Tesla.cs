using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// Tesla's skills in battle, as its data sets them.
	/// </summary>
	public partial class BattleTests
	{
		[Fact]
		public void TeslasSkillsTappedOnTheBarAndItsPassivesStrikeAndSlowTheEnemyBaseAsTheirDataSays()
		{
			// The HP each building of the enemy base loses in the next frame.
			Dictionary<BaseBuilding, float> StepLosses()
			{
				Dictionary<BaseBuilding, float> vBefore = GameWorld.GetUnitsManager().GetBuildings().ToDictionary(b => b, b => b.GetHealth());
				EnginePlayer.Step();
				return vBefore.Where(p => p.Key.GetHealth() < p.Value).ToDictionary(p => p.Key, p => p.Value - p.Key.GetHealth());
			}
			// The opponent the find match meets, then the player.
			BootNewPlayer();
			BootNewPlayer();
			SetCrystals(5000);
			// Three levels bought: the points for its three skills still to learn.
			BuyHero(HeroType.HERO_TESLA, 3, true);
			BaseHero pHero = DropHero();
			BaseSkill pCurrent = pHero.GetSkill(SkillType.ELECTRIC_CURRENT), pShot = pHero.GetSkill(SkillType.TESLA_SHOT);
			BaseSkill pPayBack = pHero.GetSkill(SkillType.PAYBACK), pLastHit = pHero.GetSkill(SkillType.LAST_HIT);

			// Electric Current, tapped once the hero shoots: its spark jumps from building to
			// building, striking each once for the skill's damage (the hero's target, which its
			// shots strike too, aside).
			RunUntil(() => GameWorld.GetUnitsManager().GetBuildings().Any(b => b.GetHealth() < b.GetMaxHealth()), 900);
			BaseUnity pTarget = pHero.GetTarget();
			TapSkill(SkillType.ELECTRIC_CURRENT);
			List<float> vSparks = new List<float>();
			for (int i = 0; i < 90; i++)
				vSparks.AddRange(StepLosses().Where(p => p.Key != pTarget).Select(p => p.Value));
			Assert.True(vSparks.Count >= 2, "sparks struck " + vSparks.Count);
			Assert.All(vSparks, f => Assert.Equal(pCurrent.GetData().Value.GetAttack() * pHero.GetDamageFactor(), f, 2));

			// Last Hit: the hero's shot that next finishes a building sets off a blast that strikes
			// the buildings around the hero for the skill's damage.
			Dictionary<BaseBuilding, float> vLosses = new Dictionary<BaseBuilding, float>();
			for (int i = 0; i < 3000 && !vLosses.Keys.Any(b => !b.IsAlive()); i++)
				vLosses = StepLosses();
			Assert.False(pLastHit.CanBeUsed(), "the blast went off");
			List<float> vBlast = vLosses.Where(p => p.Key.IsAlive()).Select(p => p.Value).ToList();
			Assert.NotEmpty(vBlast);
			Assert.All(vBlast, f => Assert.Equal(pLastHit.GetData().Value.GetAttack() * pHero.GetDamageFactor(), f, 2));

			// Payback: the main hall's strike on the hero sends its lightning at the buildings
			// around, each bolt striking a building for the skill's damage.
			RunUntil(() => !pPayBack.CanBeUsed(), 3000);
			List<float> vBolts = new List<float>();
			for (int i = 0; i < 60; i++)
				vBolts.AddRange(StepLosses().Values);
			Assert.Contains(pPayBack.GetData().Value.GetAttack(), vBolts);

			// Tesla Shot, tapped there: the main hall in its range is slowed and weakened by the
			// data's percents.
			BaseBuilding pMainHall = GameWorld.GetUnitsManager().GetBuildings().First(b => b.IsMainHall());
			RunUntil(() => pShot.CanBeUsed(), 300);
			TapSkill(SkillType.TESLA_SHOT);
			RunUntil(() => pMainHall.m_pAttackEffects != null && pMainHall.m_pAttackEffects.OfType<SlowAttack>().Any(), 60);
			UnitData pShotData = pShot.GetData().Value;
			Assert.Equal(pShotData.GetAttributeBonus01() / 100f, pMainHall.m_pAttackEffects.OfType<SlowAttack>().Single().m_fSlowPercent, 3);
			Assert.Equal(pShotData.GetAttributeBonus02() / 100f, pMainHall.m_pAttackEffects.OfType<IncreaseDamageEffect>().Single().m_damagePercent, 3);
		}
	}
}
