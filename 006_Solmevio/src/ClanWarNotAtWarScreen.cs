/*
 * Holds three inspector-assigned result objects: loser, winner and not-at-war. Its lifecycle and
 * show methods have empty bodies.
 */
using UnityEngine;

public class ClanWarNotAtWarScreen : MonoBehaviour
{
    [SerializeField]
    private GameObject m_WarResultLoserObj;

    [SerializeField]
    private GameObject m_WarResultWinnerObj;

    [SerializeField]
    private GameObject m_WwarResultNotAtWarObj;

    private void Start()
    {
    }

    private void Update()
    {
    }

    private void ShowNotAtWar()
    {
    }

    private void ShowWarResultWinner()
    {
    }

    private void ShowWarResultLoser()
    {
    }
}
