using UnityEngine;

/// <summary>
/// The prefab parts the base's buildings look for: the bots factory's spawn effect.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The factory's spawn effect (ResourceDefs' particle "FX_factoryUnit") is a particle system,
	/// which NanoBotsFactory.InitFX takes and turns towards the camp.
	/// </summary>
	private static void BuildBasePrefabs()
	{
		EnginePlayer.PrefabBuilders["FX_factoryUnit"] = pPrefab => pPrefab.AddComponent<ParticleSystem>();
	}
}
