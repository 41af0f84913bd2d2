using UnityEngine;

/// <summary>
/// Tesla's (Phantom's) battle prefabs: its shot, its Payback's lightning, its Electric Current's
/// spark.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// Called once, from the static constructor.
	/// </summary>
	private static void TeslaPrefabs()
	{
		// Its shot (the battle's "PhantomBulletPool") and its Payback's lightning fly straight at
		// their target: the shot's hit is the hero's (Phantom.OnBulletHit), the
		// lightning strikes with its own damage (TeslaBullet).
		EnginePlayer.PrefabBuilders["PhantomNormalBullet"] = pPrefab => TeslaBulletPrefab(pPrefab, typeof(DirectShootBullet));
		EnginePlayer.PrefabBuilders["Tesla_PayBackBullet"] = pPrefab => TeslaBulletPrefab(pPrefab, typeof(TeslaBullet));
		// Electric Current's spark flies from enemy to enemy, 60 units a second, and strikes one
		// within 2 units (its least distance is squared), a frame's flight at 30 frames a second.
		EnginePlayer.PrefabBuilders["ElectricCurrent_Object"] = pPrefab =>
		{
			ElectricCurrent pCurrent = pPrefab.AddComponent<ElectricCurrent>();
			EnginePlayer.FillPlaceholderFields(pCurrent, EnginePlayer.PLACEHOLDER_LEVELS);
			pCurrent.m_movementSpeed = 60f;
			pCurrent.m_minDistance = 4f;
		};
	}

	/// <summary>
	/// A bullet of the given class, 100 units a second.
	/// </summary>
	private static void TeslaBulletPrefab(GameObject pPrefab, System.Type bulletType)
	{
		Component pBullet = pPrefab.AddComponent(bulletType);
		EnginePlayer.FillPlaceholderFields(pBullet, EnginePlayer.PLACEHOLDER_LEVELS);
		SetField(pBullet, "m_fSpeed", 100f);
	}
}
