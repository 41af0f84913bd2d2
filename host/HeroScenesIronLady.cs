using System;
using UnityEngine;

/// <summary>
/// Iron Lady's parts: her shot (a hero bullet, which deals her attack) and her blast shot's bullet
/// fly straight at their target as the queen's does (100 units a second); her grenade flies at 50
/// units a second (BombScript's speed); her iron fury's skill holds the jet pack's trail it lights.
/// The ring a skill's reach shows with (a grenade's blast) is a range view.
/// </summary>
public static partial class Scenes
{
	private static void IronLadyPrefabs()
	{
		EnginePlayer.PrefabBuilders["IronLadyNormalBullet"] = pPrefab => IronLadyBullet(pPrefab.AddComponent<HeroBullet>());
		EnginePlayer.PrefabBuilders["IronLadySpecialBullet"] = pPrefab => IronLadyBullet(pPrefab.AddComponent<BlastShotBullet>());
		EnginePlayer.PrefabBuilders["GrenadePrefab"] = pPrefab => pPrefab.AddComponent<BombScript>().m_number = 50f;
		Action<GameObject> delIronFury = EnginePlayer.PrefabBuilders["Activate_IronFury"];
		EnginePlayer.PrefabBuilders["Activate_IronFury"] = pPrefab =>
		{
			delIronFury(pPrefab);
			EnginePlayer.AddPrefabChild(pPrefab, "JetPackTrail").AddComponent<TrailRenderer>();
		};
		EnginePlayer.PrefabScripts["TemporaryAreaView"] = typeof(UIRangeView);
	}

	private static void IronLadyBullet(DirectShootBullet pBullet)
	{
		EnginePlayer.FillPlaceholderFields(pBullet, EnginePlayer.PLACEHOLDER_LEVELS);
		SetField(pBullet, "m_fSpeed", 100f);
	}
}
