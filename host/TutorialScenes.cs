using UnityEngine;

/// <summary>
/// The scene objects and prefab parts the tutorials look for: the pools of the balloons that a tap
/// on collects an extractor's stock with, and of the resource icons they show; the bots factory's
/// training effect, a particle system; the power-up crate a battle drops (the base tutorial's
/// battle drops one for the hero to pick up), which carries its drop's script and the trigger the
/// hero picks it up through.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The prefabs' builders, set up with the class (as the builders of Scenes' static constructor).
	/// </summary>
	private static readonly bool s_bTutorialPrefabs = TutorialPrefabs();

	private static bool TutorialPrefabs()
	{
		EnginePlayer.PrefabBuilders["FX_factoryUnit"] = pPrefab => pPrefab.AddComponent<ParticleSystem>();
		EnginePlayer.PrefabBuilders["model_PowerUp"] = pPrefab =>
		{
			EnginePlayer.FillPlaceholderFields(pPrefab.AddComponent<Drop>(), EnginePlayer.PLACEHOLDER_LEVELS);
			BoxCollider pBox = pPrefab.AddComponent<BoxCollider>();
			pBox.isTrigger = true;
			pBox.size = new Vector3(5f, 5f, 5f);
		};
		return true;
	}

	private static void BuildTutorialParts()
	{
		ScenePool("CollectResourceBalloonPool", (GameObject)Resources.Load("Prefabs/GUI/CollectResourceBalloon", typeof(GameObject)));
		ScenePool("CollectResourceIconPool", (GameObject)Resources.Load("Prefabs/GUI/ResourceIcon", typeof(GameObject)));
	}
}
