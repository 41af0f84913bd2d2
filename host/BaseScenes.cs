using UnityEngine;

/// <summary>
/// What the base's buildings look for in the project and its prefabs: the project's layer
/// collision settings, the traps' trigger and the bots factory's spawn effect; the parts the base's
/// popups need (the upgrade popup's unlocks, a skill's level rows, a tired hero's rest and its coffee).
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The factory's spawn effect (ResourceDefs' particle "FX_factoryUnit") is a particle system,
	/// which NanoBotsFactory.InitFX takes and turns towards the camp; the effects of a building
	/// placed and of one finished are particle effects (ParticlePoolObject) that their pools spawn.
	/// </summary>
	private static void BuildBasePrefabs()
	{
		EnginePlayer.PrefabBuilders["FX_factoryUnit"] = pPrefab => pPrefab.AddComponent<ParticleSystem>();
		EnginePlayer.PrefabScripts["FX_PlaceBuilding"] = EnginePlayer.PrefabScripts["FX_FinishBuilding"] = typeof(ParticlePoolObject);
	}

	/// <summary>
	/// The project's layer collision settings, from what the code gives each layer: a team's layer
	/// holds that side's units, buildings and traps (BaseUnity.SetCurrentTeam: the own base in
	/// management and the attackers in battle are Team1, the defended base Team2), which meet the
	/// other sides and not their own; the auras' layer ("BaseTrigger", BaseTrigger.Initialize)
	/// looks for units, so it meets the team layers alone.
	/// </summary>
	private static void SetLayerCollisions()
	{
		int[] vTeams = { LayerMask.NameToLayer("Team1"), LayerMask.NameToLayer("Team2"), LayerMask.NameToLayer("Team3"), LayerMask.NameToLayer("Team4") };
		int iNeutral = LayerMask.NameToLayer("TeamNeutral");
		int iAura = LayerMask.NameToLayer("BaseTrigger");
		foreach (int iTeam in vTeams)
			Physics.IgnoreLayerCollision(iTeam, iTeam);
		for (int iLayer = 0; iLayer < 32; iLayer++)
		{
			if (System.Array.IndexOf(vTeams, iLayer) < 0 && iLayer != iNeutral)
				Physics.IgnoreLayerCollision(iAura, iLayer);
		}
	}

	/// <summary>
	/// A trap has no body (BaseBuilding.InitializeColliders gives it none): it feels what steps in
	/// with the trigger sphere on itself (BaseTrap's m_trigger), of its data's range, on its team's
	/// layer.
	/// </summary>
	private static void TrapTrigger(GameObject pPrefab, BUILDING_TYPE eType)
	{
		SphereCollider pTrigger = pPrefab.AddComponent<SphereCollider>();
		pTrigger.isTrigger = true;
		UnitData? pData = GameDataReader.GetBuildingData(eType, 0);
		pTrigger.radius = pData.HasValue ? pData.Value.GetRange() : 2.5f;
	}

	/// <summary>
	/// The upgrade popup's pool of the rows of what the next level unlocks; the heroes hall's view
	/// of its hero's rest (the wake price, the coffee) and its pool of a skill's level rows; the
	/// coffee popup's views, one for each of its shop entries.
	/// </summary>
	private static void BasePopupParts()
	{
		PrefabPool<SpawnPool, BuildUpgradeUnlockItem>(UIPopupManager.GetPopupPrefab(typeof(BuildUpgradePopup)).GetComponent<BuildUpgradePopup>(), "m_pUnlockItemPool", "UnlockItemPool");
		Part<UIHeroTiredDataView>(UIPopupManager.GetPopupPrefab(typeof(HeroesHallPopup)).GetComponent<HeroesHallPopup>(), "HeroesHallPopup/HeroTired");
		PrefabPool<SpawnPool, SkillUpgradeItem>(UIPopupManager.GetPopupPrefab(typeof(HeroesHallPopup)).GetComponent<HeroesHallPopup>(), "m_pSkillUpgradePool", "SkillUpgradePool");
		CoffeePurchasePopup pCoffee = UIPopupManager.GetPopupPrefab(typeof(CoffeePurchasePopup)).GetComponent<CoffeePurchasePopup>();
		PrefabParts<ShoppingCoffeeView>(pCoffee, "m_vShoppingCoffeeView", pCoffee.GetShopInfo().Length);
	}
}
