using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// Heroes: the skill reset, a tired hero's rest.
	/// </summary>
	public partial class ArmyTests
	{
		[Fact]
		public void AHerosSkillResetGivesItsPointsBackAndIsKeptAfterANewLogin()
		{
			BootAndDismiss();
			HeroesHallPopup pPopup = OpenHeroesHall();
			HeroesHallSkillPopup pSkill = UIPopupManager.GetPopup<HeroesHallSkillPopup>();
			Touch(Field<SkillUpgradeListItem[]>(pPopup, "m_SkillUpgradeList")[1].SkillIcon);
			RunUntil(() => pSkill.IsOpen(), 100);
			Field<UIButton>(pSkill, "m_btnUpgrade").InvokeAction();
			RunUntil(() => !pSkill.IsOpen(), 100);
			RunSeconds(0.5f);
			Assert.Equal(0, Hero(HeroType.HERO_MAXIMUS).GetRemainingSkillPoints());

			Touch(Field<UIButton>(pPopup, "m_btnResetSkills"));
			Confirm();
			RunSeconds(0.5f);
			Assert.Equal(-1, Hero(HeroType.HERO_MAXIMUS).GetSkillLevel(SkillType.FURY));
			Assert.Equal(1, Hero(HeroType.HERO_MAXIMUS).GetRemainingSkillPoints());

			LeaveAndReturn();
			Assert.Equal(-1, Hero(HeroType.HERO_MAXIMUS).GetSkillLevel(SkillType.FURY));
			Assert.Equal(1, Hero(HeroType.HERO_MAXIMUS).GetRemainingSkillPoints());
		}

		[Fact]
		public void ATiredHeroIsWokenForTheCrystalsOfItsRestAndStaysRested()
		{
			BootAndDismiss();
			// The hero comes back tired from a battle, and the battle's end is saved.
			HeroInfo pHero = Player.GetInstance().GetHeroInfo();
			pHero.SetTired(true);
			Player.SerializeHero();
			WebServiceHandler.GetInstance().SyncServer();
			RunSeconds(1f);
			Assert.Equal((double)HeroInfo.CalculateTiredDateDuration(pHero.GetHeroType(), pHero.GetLevel()), (double)(pHero.GetTiredRemainingDuration() / System.TimeSpan.TicksPerSecond), 2.0);
			int iCash = Data().GetCash();
			int iPrice = HeroDataController.CalcHeroSpeedupPrice(pHero);
			Assert.True(iPrice > 0);

			// The heroes hall shows the rest and its price; the coffee is on offer beside it.
			HeroesHallPopup pPopup = OpenHeroesHall();
			UIHeroTiredDataView pView = pPopup.GetComponentInChildren<UIHeroTiredDataView>();
			Assert.True(Field<GameObject>(pView, "m_pTiredContent").activeSelf);
			Assert.Equal(iPrice.ToString(), Field<SpriteText>(pView, "m_labelPrice").Text);
			Tap(pView, "OnClickCoffee");
			CoffeePurchasePopup pCoffee = UIPopupManager.GetPopup<CoffeePurchasePopup>();
			RunUntil(() => pCoffee.IsOpen(), 100);
			// Its row is the store's cup (the crystal one is not offered); the store takes no payment.
			ShoppingCoffeeView[] vRows = Field<ShoppingCoffeeView[]>(pCoffee, "m_vShoppingCoffeeView");
			Assert.True(vRows[0].gameObject.activeSelf && vRows[0].GetCoffeeInfo().IsIAP());
			Assert.False(vRows[1].gameObject.activeSelf);
			Tap(pCoffee, "OnClickCoffeeBuy", vRows[0]);
			Confirm();
			RunSeconds(1f);
			// After the store's failure, the game's: the cup for all the heroes was not bought.
			Assert.Equal(Defs.GUI_LIGHT_YELLOW_COLOR + "All your heroes[#] did not get a coffee: it was not bought.", Field<SpriteText>(UIPopupManager.GetInstance().GetCurrentPopup(), "m_labelDescription").Text);
			Assert.False(pHero.IsIgnoreTiredEnabled());
			pCoffee.Close();
			RunSeconds(1f);

			Tap(pView, "OnClickSpeedup");
			Confirm();
			RunUntilReal(() => !Hero(pHero.GetHeroType()).IsTired(), 10f);
			RunSeconds(2f);
			Assert.InRange(Data().GetCash(), iCash - iPrice - 1, iCash - iPrice);
			Assert.False(Field<GameObject>(pView, "m_pTiredContent").activeSelf);
			int iLeft = Data().GetCash();

			LeaveAndReturn();
			Assert.False(Hero(pHero.GetHeroType()).IsTired());
			Assert.Equal(iLeft, Data().GetCash());
		}
	}
}
