using UnityEngine;

/// <summary>
/// The parts of Maximus' and Charger's skills that their prefabs carry: the dash's trigger sphere
/// (SkillDash sizes it and hits what it meets), the life steal's drop that flies from the struck
/// unit back to the hero (LifeStealEffectScript).
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// Called once, from the static constructor, after each skill's prefab was given its class.
	/// </summary>
	private static void MaximusChargerSkillPrefabs()
	{
		EnginePlayer.PrefabBuilders["Activate_Dash"] = pPrefab =>
		{
			pPrefab.AddComponent<SphereCollider>();
			EnginePlayer.FillPlaceholderFields(pPrefab.AddComponent<SkillDash>(), 0);
		};
		EnginePlayer.PrefabScripts["LifeStealObject"] = typeof(LifeStealEffectScript);
	}
}
