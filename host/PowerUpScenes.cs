using UnityEngine;

/// <summary>
/// The battle's power-up crate (the prefab PowerUpDrop.Pool loads, "Prefabs/Item/model_PowerUp"):
/// the drop's script, with the trigger collider a hero picks it up with (the reach its gizmo draws).
/// </summary>
public static partial class Scenes
{
	private static void PowerUpPrefab()
	{
		EnginePlayer.PrefabBuilders["model_PowerUp"] = pPrefab =>
		{
			SphereCollider pReach = pPrefab.AddComponent<SphereCollider>();
			pReach.isTrigger = true;
			pReach.radius = 12.5f;
			EnginePlayer.FillPlaceholderFields(pPrefab.AddComponent<Drop>(), EnginePlayer.PLACEHOLDER_LEVELS);
		};
	}
}
