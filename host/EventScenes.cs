using UnityEngine;

/// <summary>
/// The prefab parts the game events' screens look for: the event leaderboard's rows.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The event leaderboard's prefab holds the pool of its players' rows.
	/// </summary>
	private static void EventPopupParts()
	{
		EventLeaderboardPopup pBoard = UIPopupManager.GetPopupPrefab(typeof(EventLeaderboardPopup)).GetComponent<EventLeaderboardPopup>();
		PrefabPool<SpawnPool, ScoreEventTopPlayerItem>(pBoard, "m_pScoreEventPlayeItemPool", "ScoreEventTopPlayerItemPool");
	}
}
