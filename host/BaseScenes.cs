using UnityEngine;

/// <summary>
/// The prefab parts the base's own jobs look for (the bots factory's effect, the upgrade popup's
/// unlocks, a tired hero's rest and its coffee) that a blank template leaves empty.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The bots factory's spawn effect (FX_factoryUnit) is a particle system, turned toward the
	/// nearest camp.
	/// </summary>
	private static void BasePrefabs()
	{
		EnginePlayer.PrefabBuilders["FX_factoryUnit"] = pPrefab => pPrefab.AddComponent<ParticleSystem>();
	}

	/// <summary>
	/// The upgrade popup's pool of the rows of what the next level unlocks; the heroes hall's view
	/// of its hero's rest (the wake price, the coffee); the coffee popup's views, one for each of
	/// its shop entries.
	/// </summary>
	private static void BasePopupParts()
	{
		PrefabPool<SpawnPool, BuildUpgradeUnlockItem>(UIPopupManager.GetPopupPrefab(typeof(BuildUpgradePopup)).GetComponent<BuildUpgradePopup>(), "m_pUnlockItemPool", "UnlockItemPool");
		Part<UIHeroTiredDataView>(UIPopupManager.GetPopupPrefab(typeof(HeroesHallPopup)).GetComponent<HeroesHallPopup>(), "HeroesHallPopup/HeroTired");
		CoffeePurchasePopup pCoffee = UIPopupManager.GetPopupPrefab(typeof(CoffeePurchasePopup)).GetComponent<CoffeePurchasePopup>();
		PrefabParts<ShoppingCoffeeView>(pCoffee, "m_vShoppingCoffeeView", pCoffee.GetShopInfo().Length);
	}
}
