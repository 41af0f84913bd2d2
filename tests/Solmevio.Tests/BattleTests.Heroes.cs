using System.Linq;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// The heroes the hall sells, each bought as a player buys it and dropped alone in a find match.
	/// </summary>
	public partial class BattleTests
	{
		/// <summary>
		/// The player's crystals, on the server and in the game, set as a purchase would leave them.
		/// </summary>
		static void SetCrystals(int iCrystals)
		{
			new OtherPlayer(Player.GetInstance().GetData().GetId()).Call("savePlayerProgress", "player_save", "{\"preemium_coins\":" + iCrystals + "}");
			Player.GetInstance().GetData().SetCash(iCrystals);
		}

		/// <summary>Yes to the confirmation the last tap opened, once it takes taps.</summary>
		static void Confirm()
		{
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() is GenericPopup && !UIManager.instance.IsInputLocked(), 100);
			ArmyTests.Confirm();
		}

		/// <summary>
		/// In the heroes hall: shows the hero, buys it for its crystals when locked, buys iLevels
		/// levels and, with bLearnSkills, learns each of its skills with its points; the hall closed,
		/// the hero is the one the find match takes.
		/// </summary>
		internal static HeroInfo BuyHero(HeroType eHero, int iLevels = 0, bool bLearnSkills = false)
		{
			HeroesHallPopup pPopup = ArmyTests.OpenHeroesHall();
			for (int i = 0; i < 6 && Field<HeroType>(pPopup, "m_eCurrentHero") != eHero; i++)
			{
				Tap(pPopup, "OnClickHeroNext");
				ArmyTests.RunSeconds(1f);
			}
			Assert.Equal(eHero, Field<HeroType>(pPopup, "m_eCurrentHero"));
			HeroData pHeroes = Player.GetInstance().GetHeroData();
			if (pHeroes.GetHeroInfo(eHero) == null)
			{
				Tap(Field<HeroUnlockButton>(pPopup, "m_pHeroUnlockButton"), "OnClickBuy");
				Confirm();
				RunUntilReal(() => pHeroes.GetHeroInfo(eHero) != null, 10f);
			}
			for (int i = 0; i < iLevels; i++)
			{
				int iLevel = pHeroes.GetHeroInfo(eHero).GetLevel();
				Tap(Field<HeroBuyLevelButton[]>(pPopup, "m_vHeroBuyLevelButtons")[0], "OnClickBuy");
				Confirm();
				RunUntilReal(() => pHeroes.GetHeroInfo(eHero).GetLevel() == iLevel + 1, 10f);
				ArmyTests.RunSeconds(1f);
			}
			foreach (SkillUpgradeListItem pItem in bLearnSkills ? Field<SkillUpgradeListItem[]>(pPopup, "m_SkillUpgradeList") : new SkillUpgradeListItem[0])
			{
				SkillType eSkill = pItem.SkillIcon.GetSkillType();
				if (pHeroes.GetHeroInfo(eHero).GetSkillLevel(eSkill) >= 0)
					continue;
				ArmyTests.Touch(pItem.SkillIcon);
				HeroesHallSkillPopup pSkill = UIPopupManager.GetPopup<HeroesHallSkillPopup>();
				RunUntil(() => pSkill.IsOpen() && !UIManager.instance.IsInputLocked(), 100);
				Field<UIButton>(pSkill, "m_btnUpgrade").InvokeAction();
				Assert.Equal(0, pHeroes.GetHeroInfo(eHero).GetSkillLevel(eSkill));
				ArmyTests.RunSeconds(1f);
			}
			WaitInput();
			Tap(pPopup, "OnClickCloseButton");
			RunUntil(() => !pPopup.IsOpen() && !UIManager.instance.IsInputLocked(), 300);
			Assert.Equal(eHero, Player.GetInstance().GetData().GetCurrentHeroType());
			return pHeroes.GetHeroInfo(eHero);
		}

		/// <summary>
		/// A find match from the base, the hero's button and a tap on the ground west of the enemy
		/// base: the hero dropped there.
		/// </summary>
		internal static BaseHero DropHero()
		{
			Tap(OpenFindMatch(), "OnClickFindMatch");
			WaitBattleScene();
			BattleHudController pHud = GameWorld.GetInstance().GetCombatHud();
			pHud.GetBattleTroopSelectionHelper().GetHeroButtonData().GetButton().InvokeAction();
			TapGround(new Vector3(-60f, 0f, 60f));
			BaseHero pHero = GameWorld.GetInstance().GetMainHero();
			Assert.NotNull(pHero);
			return pHero;
		}

		/// <summary>A finger on the skill's icon of the battle bar.</summary>
		static void TapSkill(SkillType eSkill)
		{
			POINTER_INFO pPress = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS };
			Object.FindObjectsOfType<BaseSkillView>().Select(v => v.GetSkillIcon()).First(i => i != null && i.GetSkillType() == eSkill).OnInput(ref pPress);
		}

		/// <summary>A building of the enemy base that the unit's last hit took HP from.</summary>
		static bool HitByIt(BaseUnity pUnit)
		{
			return GameWorld.GetUnitsManager().GetBuildings().Any(b => b.GetHealth() < b.GetMaxHealth() && Field<BaseUnity>(b, "m_pLastDamageCauser") == pUnit);
		}

		[Fact]
		public void EachHeroTheHallSellsDamagesTheEnemyBaseAndItsBattleEndsWithItsSummary()
		{
			BootNewPlayer();
			BootNewPlayer();
			SetCrystals(5000);
			foreach (HeroType eHero in DorvenexUtility.GameHeroesList())
			{
				BuyHero(eHero);
				BaseHero pHero = DropHero();
				Assert.Equal(eHero, pHero.GetHeroType());
				RunUntil(() => HitByIt(pHero), 1800);

				Retreat(GameWorld.GetInstance().GetCombatHud());
				Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "OnClickContinue");
				WaitBase();
				DismissPopups();
			}
		}
	}
}
