using UnityEngine;

/// <summary>
/// The number on the application icon (the badge) and the order of the badges of the push
/// notifications, kept in PlayerPrefs.
/// </summary>
public static class PNManager
{
	private const string SAVE_APPLICATION_BADGE = "PNManager_ApplicationBadge";
	private const string SAVE_BADGE_ORDER = "PNManager_BadgeOrder";

	/// <summary>
	/// The badge number the next notification carries.
	/// </summary>
	private static int m_iBadgeOrder = 0;

	/// <summary>
	/// The player is in the game: the icon shows no number.
	/// </summary>
	public static void ClearApplicationBadge()
	{
		PlayerPrefs.SetInt(SAVE_APPLICATION_BADGE, 0);
	}

	/// <summary>
	/// Numbers the notifications from the start again.
	/// </summary>
	public static void BadgeOrderReset()
	{
		m_iBadgeOrder = 0;
		PlayerPrefs.SetInt(SAVE_BADGE_ORDER, m_iBadgeOrder);
	}

	/// <summary>
	/// Keeps the badge order when the application quits, so the next session numbers on.
	/// </summary>
	public static void BadgeOrderUpdate()
	{
		PlayerPrefs.SetInt(SAVE_BADGE_ORDER, m_iBadgeOrder);
		PlayerPrefs.Save();
	}
}
