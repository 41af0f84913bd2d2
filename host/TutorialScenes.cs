using UnityEngine;

/// <summary>
/// The scene objects the base's tutorials look for: the pools of the balloons that a tap on
/// collects an extractor's stock with, and of the resource icons they show.
/// </summary>
public static partial class Scenes
{
	private static void BuildTutorialParts()
	{
		ScenePool("CollectResourceBalloonPool", (GameObject)Resources.Load("Prefabs/GUI/CollectResourceBalloon", typeof(GameObject)));
		ScenePool("CollectResourceIconPool", (GameObject)Resources.Load("Prefabs/GUI/ResourceIcon", typeof(GameObject)));
	}
}
