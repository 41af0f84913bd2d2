using UnityEngine;

/// <summary>
/// Sticks' parts in a battle: his hands and the points his shots leave from, his shot.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// Called once, from the static constructor, after the heroes' units: Sticks' unit (as
	/// UnitPrefab builds it) has his two hands and the two points a volley shoots from (the first
	/// one's bullet the real one); his shot flies straight at its target (100 units a second) as a
	/// hero's bullet, which deals his attack, its impact the effect his pool spawns.
	/// </summary>
	private static void SticksPrefabs()
	{
		string sUnit = ResourceDefs.GetHeroPrefabName(HeroType.HERO_STICKS, 0);
		System.Action<GameObject> delUnit = EnginePlayer.PrefabBuilders[sUnit];
		EnginePlayer.PrefabBuilders[sUnit] = pPrefab =>
		{
			delUnit(pPrefab);
			Sticks pSticks = pPrefab.GetComponent<Sticks>();
			SetField(pSticks, "m_vHands", PrefabChildren<Transform>(pPrefab, "Hand", 2));
			SetField(pSticks, "m_vShootPositions", PrefabChildren<Transform>(pPrefab, "ShootPosition", 2));
		};
		EnginePlayer.PrefabBuilders["SticksNormalBullet"] = pPrefab =>
		{
			HeroBullet pBullet = pPrefab.AddComponent<HeroBullet>();
			EnginePlayer.FillPlaceholderFields(pBullet, EnginePlayer.PLACEHOLDER_LEVELS);
			SetField(pBullet, "m_fSpeed", 100f);
			pBullet.m_impactParticleName = "Hero05/FX_Hero_05_Attack1_Impact";
		};
		EnginePlayer.PrefabScripts["FX_Hero_05_Attack1_Impact"] = typeof(ParticlePoolObject);
	}
}
