/*
 * A clan row for tournaments that shows one object group when the player has a clan and another
 * when not. Its join action opens the clan join list popup.
 */
using System;
using UnityEngine;
using Analytics = PlatoonFramework.Analytics;
using Object = System.Object;

public class TournamentMyClanItem : TopClansItem
{
  [SerializeField] private GameObject m_gNotInClanObjectsToShow;
  [SerializeField] private GameObject m_gHasClanObjectsToShow;

  /// <summary>
  /// Exactly one of the two groups is active after each call.
  /// </summary>
  public void SetHasClan(bool bHasClan)
  {
    if (bHasClan)
    {
      m_gNotInClanObjectsToShow.SetActive(false);
      m_gHasClanObjectsToShow.SetActive(true);
    }
    else
    {
      m_gNotInClanObjectsToShow.SetActive(true);
      m_gHasClanObjectsToShow.SetActive(false);
    }
  }

  private void OnClickJoin()
  {
    ClanJoinListPopup pListPopup = UIPopupManager.GetPopup<ClanJoinListPopup>(false);
    pListPopup.Open();
  }
}
