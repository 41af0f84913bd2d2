using System.Linq;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// Sticks' skills in a battle: his actives tapped on the battle bar, his passives at work.
	/// </summary>
	public partial class BattleTests
	{
		[Fact]
		public void SticksCallsHisBeetlesToWarMorphsTheHeroWhoStrikesHimHealsAndHoldsTheMainHall()
		{
			// The shipped data: the enemy base's hero defends it.
			Scenes.ServerList = new string[] { TestServer.Start() };
			BootNewPlayer();
			BootNewPlayer();
			SetCrystals(5000);
			BuyHero(HeroType.HERO_STICKS, 3, true);
			Player.GetInstance().GetArmyData().AddTroop(EnemyType.ENEMY_BEETLE, 0, 2);
			BaseHero pSticks = DropHero();
			// A skill's icon on the battle bar, tapped.
			// His volley, a shot from each hand (one of them real): the building takes his attack.
			RunUntil(() => HitByIt(pSticks), 900);
			BaseUnity pBuilding = pSticks.GetTarget();
			Assert.Equal(pBuilding.GetMaxHealth() - pSticks.GetCurrentAttackDamage(), pBuilding.GetHealth(), 2);

			GameWorld.GetInstance().GetCombatHud().GetBattleTroopSelectionHelper().GetItemData(EnemyType.ENEMY_BEETLE).OnClickTroop();
			for (int i = 0; i < 2; i++)
				TapGround(new Vector3(-55f + 5f * i, 0f, 60f));
			BaseUnity[] vBeetles = GameWorld.GetUnitsManager().GetEnemies().ToArray();
			Assert.Equal(2, vBeetles.Length);
			// The voodoo's chance drawn from a stream whose first roll morphs (as a replay seeds its
			// streams), so the first hit does it.
			PRNGOrganizer.Instance.CreateRngScope("Skill-Vodoo-Chance", Enumerable.Range(1, 100).First(i => new RenrenorRandom(i).NextDouble() < 0.2), true);

			// The Colonel's Call: the beetles 20% faster, in their steps and their strikes.
			TapSkill(SkillType.CALL_TO_WAR);
			RunUntil(() => vBeetles[0].GetCurrentMoveSpeed() != vBeetles[0].GetMoveSpeed(), 60);
			foreach (BaseUnity pBeetle in vBeetles)
			{
				Assert.Equal(1.2f * pBeetle.GetMoveSpeed(), pBeetle.GetCurrentMoveSpeed(), 3);
				Assert.Equal(1.2f * pBeetle.GetAttackSpeed(), pBeetle.GetCurrentAttackSpeed(), 3);
			}

			// The defending hero's hit: the voodoo turns him into a robot 30% slower, out of control.
			BaseEnemy pDefender = null;
			RunUntil(() => (pDefender = GameWorld.GetUnitsManager().m_pHeroesInScene.FirstOrDefault(h => h != pSticks)) != null, 300);
			RunUntil(() => pDefender.LostControl, 900);
			Assert.Equal(0.7f * pDefender.GetMoveSpeed(), pDefender.GetCurrentMoveSpeed(), 3);

			// First aid, while the robot strikes no more: his health rises by 2% of his maximum a
			// second.
			float fHealth = pSticks.GetHealth();
			Assert.True(fHealth < pSticks.GetMaxHealth());
			RunUntil(() => pSticks.GetHealth() != fHealth, 40);
			Assert.Equal(fHealth + 0.02f * pSticks.GetMaxHealth(), pSticks.GetHealth(), 2);

			// Freeze Time at the main hall: it stands stunned and loses 5% of its maximum a second.
			BaseBuilding pHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
			RunUntil(() => pSticks.GetTarget() == pHall && pSticks.IsAnimatingAttack(), 3600);
			TapSkill(SkillType.HOLDING);
			RunUntil(() => pHall.IsStunned(), 60);
			float fHall = pHall.GetHealth();
			ArmyTests.RunSeconds(1.5f);
			// (a shot already on its way may land on it as well)
			Assert.InRange(fHall - pHall.GetHealth(), 2 * 0.05f * pHall.GetMaxHealth() - 0.01f, 2 * 0.05f * pHall.GetMaxHealth() + pSticks.GetCurrentAttackDamage() + 0.01f);
		}
	}
}
