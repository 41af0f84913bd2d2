using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// After an attack: the defender's revenge screen and what he retrieves there, the enemy list's
	/// revenge attacks and their bullets; the power-ups a battle drops.
	/// </summary>
	public partial class BattleTests
	{
		/// <summary>
		/// Another device's new player attacks iDefender and wins, stealing that much thorium and
		/// nano (the battle's save, as the attacker's game sends it); the attacker's id.
		/// </summary>
		static int AttackedBy(int iDefender, int iThorium, int iNano)
		{
			OtherPlayer pAttacker = new OtherPlayer();
			pAttacker.Call("saveAttackLog", "battle_finished", "True", "stolen_gold", iThorium.ToString(), "stolen_elixir", iNano.ToString(),
				"attack_log", "{\"iDefenderPlayerId\":" + iDefender + ",\"bAttackerWon\":true,\"iStars\":1,\"iStolenThoriumTotal\":" + iThorium + ",\"iStolenNanoTotal\":" + iNano + "}");
			return pAttacker.m_iId;
		}

		[Fact]
		public void FromTheRevengeScreenOfAnAttackTheDefenderRetrievesHisShareOfTheLoot()
		{
			int iMe = BootNewPlayer();
			int iThorium = Player.GetInstance().GetData().GetThorium(), iNano = Player.GetInstance().GetData().GetNano();
			int iAttacker = AttackedBy(iMe, 500, 300);

			// The reports' attacks tab: the attack's row takes the player to its revenge screen.
			WaitInput();
			UIScrollList pList = OpenAttackReports();
			Func<ReportAttackItem> delRow = () => Enumerable.Range(0, pList.Count).Select(i => pList.GetItem(i) as ReportAttackItem).FirstOrDefault(r => r != null && Field<int>(r, "m_iAttackerId") == iAttacker);
			RunUntilReal(() => delRow() != null);
			int iLog = Field<int>(delRow(), "m_iLogId");
			// A tired hero, his save pending (as the game pushes it): the rest is offered and
			// confirmed, then the revenge screen opens.
			Player.GetInstance().GetHeroInfo().SetTired(true);
			Player.SerializeHero();
			Tap(delRow(), "OnClickRetrieveResources");
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() is GenericPopup, 100);
			Field<UIButton>(UIPopupManager.GetInstance().GetCurrentPopup(), "m_btnConfirm").InvokeAction();
			WaitBattleScene();
			Assert.Equal(iLog, GameModeChanger.GetRevengeLogId());

			// Back home with what the attack left and a fifth (RRPC) of what it stole.
			Tap(GameWorld.GetInstance().GetCombatHud(), "OnClickRetrieveResources");
			WaitBase();
			Assert.Equal(iThorium - 500 + 100, Player.GetInstance().GetData().GetThorium());
			Assert.Equal(iNano - 300 + 60, Player.GetInstance().GetData().GetNano());
			// The hero stays rested, at home and in the server's save.
			Assert.False(Player.GetInstance().GetHeroInfo().IsTired());
			Assert.DoesNotContain("iTiredEnd", (string)new OtherPlayer(iMe).Call("requestPlayerBaseData")["hero_save"]);
		}

		[Fact]
		public void ABulletBoughtInTheEnemyListIsSpentOnARevengeAttackOnTheAttacker()
		{
			int iMe = BootNewPlayer();
			new OtherPlayer();
			int iAttacker = AttackedBy(iMe, 100, 100);
			PlayerInfo pMe = Player.GetInstance().GetData();
			int iCash = pMe.GetCash();

			// The enemy list has the attacker alone; without a bullet he can't be attacked.
			FindMatchPopup pPopup = OpenFindMatch();
			Tap(pPopup, "OnClickEnemiesList");
			UIScrollList pList = Field<UIScrollList>(pPopup, "m_pEnemyScrollList");
			RunUntilReal(() => pList.Count > 0);
			Assert.Single(Field<System.Collections.IList>(pPopup, "m_vEnemiesList"));
			FindMatchEnemyViewItem pRow = (FindMatchEnemyViewItem)pList.GetItem(0);
			Assert.Equal(iAttacker, pRow.GetData().GetPlayerId());
			Assert.True(pRow.GetData().IsAvailable());
			Tap(pPopup, "OnInputEnemyViewItem", new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP, targetObj = pRow });
			UIButton pAttack = Field<UIButton>(pPopup, "m_btnAttackEnemie");
			Assert.Equal(0, pMe.GetBullet());
			Assert.False(pAttack.controlIsEnabled);

			// One bullet for its crystals.
			Tap(Field<BulletPurchaseButton>(pPopup, "m_buttonPurchaseBulletSingle"), "OnClickPurchase");
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() is GenericPopup && !UIManager.instance.IsInputLocked(), 300);
			Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "OnClickConfirm");
			RunUntilReal(() => pMe.GetBullet() == 1);
			Assert.Equal(iCash - 10, pMe.GetCash());
			Assert.True(pAttack.controlIsEnabled);

			// The attack uses it once the battle is saved.
			Tap(pPopup, "OnClickAttackSelected");
			WaitBattleScene();
			Assert.True(GameModeChanger.IsRevenge());
			BattleHudController pHud = GameWorld.GetInstance().GetCombatHud();
			pHud.GetBattleTroopSelectionHelper().GetHeroButtonData().GetButton().InvokeAction();
			TapGround(new Vector3(-100f, 0f, 100f));
			RunUntilReal(() => Player.GetInstance().GetData().GetBullet() == 0);
		}

		[Fact]
		public void APowerUpDropsAsTheBaseFallsAndTheHeroPicksUpItsCrystals()
		{
			BootNewPlayer();
			BootNewPlayer();
			int iCash = Player.GetInstance().GetData().GetCash();
			Tap(OpenFindMatch(), "OnClickFindMatch");
			WaitBattleScene();
			GameWorld.GetInstance().GetCombatHud().GetBattleTroopSelectionHelper().GetHeroButtonData().GetButton().InvokeAction();
			TapGround(new Vector3(-60f, 0f, 60f));

			// Past a tenth of the base's damage the server's first power-up, crystals, falls; the hero
			// is sent there (the move order a drag of the hero gives) and picks it up.
			Drop pDrop = null;
			RunUntil(() => (pDrop = UnityEngine.Object.FindObjectOfType<Drop>()) != null && pDrop.gameObject.activeInHierarchy, 3000);
			Assert.True(BattleInspector.GetInstance().GetDamagePercentage() > 0.1f);
			GameWorld.GetInstance().GetMainHero().SetDestination(null, pDrop.transform.position);
			RunUntil(() => !pDrop.gameObject.activeInHierarchy, 1500);
			RunUntilReal(() => Player.GetInstance().GetData().GetCash() == iCash + 5);
		}
	}
}
