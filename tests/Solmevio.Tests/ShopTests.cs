using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Solmevio.Tests
{
	public class ShopTests : GameTest
	{
		readonly ITestOutputHelper m_pOut;
		public ShopTests(ITestOutputHelper pOut) { m_pOut = pOut; }

		/// <summary>A tap on a button wired in a prefab: the handler method it sends.</summary>
		static object Tap(object pTarget, string sMethod, params object[] vArgs)
		{
			MethodInfo pMethod = null;
			for (System.Type t = pTarget.GetType(); pMethod == null && t != null; t = t.BaseType)
				pMethod = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == sMethod && m.GetParameters().Length == vArgs.Length);
			Assert.NotNull(pMethod);
			return pMethod.Invoke(pTarget, vArgs);
		}

		static T Field<T>(object pTarget, string sField)
		{
			FieldInfo pField = null;
			for (System.Type t = pTarget.GetType(); pField == null && t != null; t = t.BaseType)
				pField = t.GetField(sField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			return (T)pField.GetValue(pTarget);
		}

		/// <summary>The generic popup on screen, or null.</summary>
		static GenericPopup OpenPopup()
		{
			return Object.FindObjectsOfType<GenericPopup>().FirstOrDefault(p => p.IsOpen());
		}

		/// <summary>The shop opened on a section from the base's menu, once its list is built.</summary>
		ShoppingPopup OpenShop(string sMenuButton, string sSection = null)
		{
			Tap(PanelControllerBase.GetPanel<ManagementMenu>(), sMenuButton);
			ShoppingPopup pShop = UIPopupManager.GetPopup<ShoppingPopup>();
			if (sSection != null)
			{
				RunUntil(() => pShop.IsOpen() && !pShop.IsAnimating());
				Tap(pShop, sSection);
			}
			RunUntil(() => pShop.IsOpen() && !pShop.IsAnimating() && !LoadingScreen.IsShowing() && Items().Length > 0);
			return pShop;
		}

		/// <summary>
		/// The popups a start shows (the news notice, the login reward) are closed, as a player
		/// does before using the base.
		/// </summary>
		static void CloseStartPopups()
		{
			for (int i = 0; i < 300; i++)
			{
				EnginePlayer.Step();
				UIPopup pPopup = UIPopupManager.GetInstance().GetCurrentPopup();
				if (pPopup != null && pPopup.IsOpen() && !pPopup.IsAnimating())
					Tap(pPopup, "OnClickCloseButton");
			}
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() == null && !UIManager.instance.IsInputLocked());
		}

		static ShoppingItemView[] Items()
		{
			return Object.FindObjectsOfType<ShoppingItemView>().Where(v => v.GetShoppingInfo() != null).ToArray();
		}

		static ShoppingBuyButton BuyButton(System.Enum eType, string sData)
		{
			ShoppingItemView pView = Items().First(v => v.GetShoppingInfo().GetEnumType().Equals(eType) && v.GetShoppingInfo().GetData() == sData);
			return Field<ShoppingBuyButton>(pView, "m_btnBuyButton");
		}

		[Fact]
		public void CrystalsBuyAStorageFillAndAShieldThroughTheShopAndTheServerKeepsThem()
		{
			BootToBase();
			var pData = Player.GetInstance().GetData();
			int iCash = pData.GetCash(), iThorium = pData.GetThorium();
			CloseStartPopups();

			// The crystal counter opens the bank; its 10% Thorium pack costs the crystals the
			// conversion table gives 10% of the storage.
			OpenShop("OnClickCash");
			int iAmount = DorvenexUtility.GetResourcePercentage(RESOURCE_TYPE.Thorium, 0.1f);
			int iPrice = DorvenexUtility.CalcResourceToGems(RESOURCE_TYPE.Thorium, iAmount);
			BuyButton(RESOURCE_TYPE.Thorium, "0.1").InvokeAction();
			RunUntilReal(() => pData.GetThorium() != iThorium, 10);
			Assert.Equal(iThorium + iAmount, pData.GetThorium());
			Assert.Equal(iCash - iPrice, pData.GetCash());
			iCash = pData.GetCash();
			RunUntil(() => OpenPopup() != null);
			Tap(OpenPopup(), "OnClickConfirm");

			// The shield section: the one-day shield, confirmed, is paid and switched on.
			ShoppingPopup pShop = UIPopupManager.GetPopup<ShoppingPopup>();
			Tap(pShop, "OnClickBack");
			RunUntil(() => OpenPopup() == null && !LoadingScreen.IsShowing());
			Tap(pShop, "OnClickShield");
			RunUntil(() => !LoadingScreen.IsShowing() && Items().Any(v => v.GetShoppingInfo().GetEnumType().Equals(SHOPPING_MISC.Shield)));
			BuyButton(SHOPPING_MISC.Shield, "0;86400").InvokeAction();
			RunUntil(() => OpenPopup() != null);
			Tap(OpenPopup(), "OnClickConfirm");
			RunUntilReal(() => pData.GetCash() != iCash, 10);
			Assert.Equal(iCash - 100, pData.GetCash());
			Assert.True(pData.IsShieldEnabled());

			// The server kept both: the next start gets the same balances and the shield.
			int iThoriumNow = pData.GetThorium(), iCashNow = pData.GetCash();
			GameRestarter.Restart();
			RunUntilReal(() => Application.loadedLevelName == "Loadmap");
			BootToBase();
			pData = Player.GetInstance().GetData();
			Assert.Equal(iThoriumNow, pData.GetThorium());
			Assert.Equal(iCashNow, pData.GetCash());
			Assert.True(pData.IsShieldEnabled());
		}
	}
}
