using UnityEngine;

/// <summary>
/// The prefab part the welcome screen looks for: the sample row of its ranking, whose background
/// the rows take in turn (the player's own row, or his clan's, the last one).
/// </summary>
public static partial class Scenes
{
	private static void WelcomeScreenParts()
	{
		WelcomeScreenPopup pWelcome = UIPopupManager.GetPopupPrefab(typeof(WelcomeScreenPopup)).GetComponent<WelcomeScreenPopup>();
		RowBackgrounds((UISimpleSprite)GetField(GetField(pWelcome, "m_pRankingItemSample"), "m_imgBackground"));
	}
}
