/// <summary>
/// Winners badge reusing ClanWarLeagueTopBadgeItem's behavior without changes.
/// </summary>
public class TournamentWinnersBadge : ClanWarLeagueTopBadgeItem
{
}
