/*
 * Winner row that adds nothing to TopClansItem's behavior.
 */
using UnityEngine;

public class TournamentWinnerItem : TopClansItem
{	
}
