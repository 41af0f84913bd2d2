// Stands in for the game's web service: the welcome screen's news, that is the "what's hot" pages
// (WhatsHot.xml, the stand-in's own data) filled from what the player has waiting, the ranking of
// the clan's league, and the friends' ranking.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Xml;

namespace GameServer
{
	public partial class Routes
	{
		/// <summary>The rows of the league the welcome screen shows, around the player's clan.</summary>
		const int WHATS_NEW_LEAGUE_ROWS = 10;

		List<XmlElement> m_lHotPages;

		/// <summary>
		/// The clans of the player's clan's league (LeagueRange, as requestClanLeagueRange gives
		/// them) around his clan; none without a clan.
		/// </summary>
		JsonArray WhatsNewLeague(PlayerRecord pPlayer)
		{
			ClanRecord pClan = Clan(pPlayer.ClanId);
			if (pClan == null)
				return new JsonArray();
			List<JsonNode> lLeague = LeagueRange(LOWEST_LEAGUE, -1, 0, int.MaxValue).ToList();
			int iAt = lLeague.FindIndex(c => Json.ToInt(c["clan_id"], -1) == pClan.m_iId);
			int iFrom = Math.Max(0, Math.Min(iAt - WHATS_NEW_LEAGUE_ROWS / 2, lLeague.Count - WHATS_NEW_LEAGUE_ROWS));
			return new JsonArray(lLeague.Skip(iFrom).Take(WHATS_NEW_LEAGUE_ROWS).Select(Json.Copy).ToArray());
		}

		/// <summary>
		/// The pages of WhatsHot.xml that the player has something waiting for, in the shape
		/// WelcomeScreenHotInfo reads ("lokakit_id", "type", "param": "i" a number, "s" a text).
		/// </summary>
		JsonArray WhatsHot(PlayerRecord pPlayer)
		{
			if (m_lHotPages == null)
			{
				XmlDocument pDoc = new XmlDocument();
				using (System.IO.Stream pStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GameServer.WhatsHot.xml"))
					pDoc.Load(pStream);
				m_lHotPages = pDoc.GetElementsByTagName("Page").Cast<XmlElement>().ToList();
			}
			JsonArray pList = new JsonArray();
			foreach (XmlElement pPage in m_lHotPages)
			{
				string sParam = HotParam(pPlayer, pPage.GetAttribute("type"));
				if (sParam != null)
					pList.Add(new JsonObject { ["lokakit_id"] = int.Parse(pPage.GetAttribute("lokakit_id")), ["type"] = pPage.GetAttribute("type"), ["param"] = new JsonArray(sParam) });
			}
			return pList;
		}

		/// <summary>
		/// What a page of the type tells the player: the friend requests and clan invites he was
		/// sent, his unread messages, the requests to join his clan (for who may accept them), the
		/// clan his clan is at war with; null when nothing.
		/// </summary>
		string HotParam(PlayerRecord pPlayer, string sType)
		{
			ClanRecord pClan = Clan(pPlayer.ClanId);
			switch (sType)
			{
				case "FriendRequest":
				case "ClanInviteRequest":
					int iAsked = m_lPending.Count(r => r.m_iTo == pPlayer.m_iId && r.m_sType == (sType == "FriendRequest" ? FRIEND_REQUEST : CLAN_INVITE));
					return iAsked > 0 ? "i" + iAsked : null;
				case "MessagesUnread":
					int iUnread = MessageList(pPlayer, true).Count;
					return iUnread > 0 ? "i" + iUnread : null;
				case "ClanRequest":
					return pClan != null && pClan.m_lJoinRequests.Count > 0 && Role(pClan, pPlayer.m_iId) <= ROLE_SERGEANT ? "i" + pClan.m_lJoinRequests.Count : null;
				case "WarNews":
					WarRecord pWar = pClan != null ? ActiveWar(pClan) : null;
					return pWar != null ? "s" + Name(Clan(pWar.m_vClans[1 - Side(pWar, pClan.m_iId)])) : null;
			}
			return null;
		}

		/// <summary>
		/// The player and his friends ranked by trophies, from iOffset, at most iLimit
		/// (requestFriendLeaderboard's, and the welcome screen's).
		/// </summary>
		JsonArray FriendsRanking(PlayerRecord pPlayer, int iOffset, int iLimit)
		{
			return PlayerBoard(m_pState.m_lPlayers.Values.Where(o => o == pPlayer || pPlayer.m_lFriends.Contains(o.m_iId)), iOffset, iLimit);
		}
	}
}
