// Stands in for the game's web service: the requests of one player to another that wait for an
// answer (friend requests, clan invites, veteran requests), listed in the social report, where the
// one asked accepts or turns them down and the one who asked may take his back.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>A request of one player to another, of a type the social report names.</summary>
	public class PendingRequestRecord
	{
		public int m_iId;
		public string m_sType;
		public int m_iFrom;
		public int m_iTo;
		/// <summary>The clan a clan invite is to.</summary>
		public int m_iClanId = -1;
	}

	public partial class Routes
	{
		/// <summary>The request types of the social report (ReportSocialItem.SetItem).</summary>
		const string FRIEND_REQUEST = "friend_request";
		const string CLAN_INVITE = "clan_invite";

		int m_iNextPendingId = 1;
		readonly List<PendingRequestRecord> m_lPending = new List<PendingRequestRecord>();

		/// <summary>The request of that type from one player to the other, made when there is none.</summary>
		PendingRequestRecord AddPending(string sType, int iFrom, int iTo, int iClanId = -1)
		{
			PendingRequestRecord pRequest = m_lPending.FirstOrDefault(r => r.m_sType == sType && r.m_iFrom == iFrom && r.m_iTo == iTo);
			if (pRequest == null)
			{
				pRequest = new PendingRequestRecord { m_iId = m_iNextPendingId++, m_sType = sType, m_iFrom = iFrom, m_iTo = iTo };
				m_lPending.Add(pRequest);
			}
			pRequest.m_iClanId = iClanId;
			return pRequest;
		}

		/// <summary>
		/// The player's requests as the social report lists them: those he was sent, to answer, and
		/// those he sent ("waiting", which he may take back; a clan invite is not his to take back),
		/// each with the other player ("friend"); the unread messages of his inbox mark it.
		/// </summary>
		JsonArray PendingList(PlayerRecord pPlayer, string sType = null)
		{
			JsonArray pList = new JsonArray();
			foreach (PendingRequestRecord pRequest in m_lPending.Where(r => (sType == null || r.m_sType == sType) && (r.m_iTo == pPlayer.m_iId || r.m_iFrom == pPlayer.m_iId && r.m_sType != CLAN_INVITE)))
			{
				bool bSent = pRequest.m_iFrom == pPlayer.m_iId;
				PlayerRecord pOther = m_pState.Find(bSent ? pRequest.m_iTo : pRequest.m_iFrom);
				if (pOther == null)
					continue;
				pList.Add(new JsonObject
				{
					["id"] = pRequest.m_iId,
					["type"] = pRequest.m_sType,
					["status"] = bSent ? "waiting" : "pending",
					["clan_id"] = pRequest.m_iClanId,
					["friend"] = new JsonObject
					{
						["id"] = pOther.m_iId,
						["name"] = pOther.Name,
						["clan_name"] = Json.ToText(pOther.m_pInfo["clan_name"]) ?? string.Empty,
						["clan_logo_path"] = Json.ToText(pOther.m_pInfo["clan_logo_path"]) ?? string.Empty,
					},
				});
			}
			if (sType == null)
			{
				foreach (MessageRecord pMessage in m_lMessages.Where(m => m.m_iTo == pPlayer.m_iId && !m.m_bOpened))
					pList.Add(new JsonObject { ["id"] = pMessage.m_iId, ["type"] = "inbox_message" });
			}
			return pList;
		}

		/// <summary>
		/// The caller asks another player to be friends; when that player had asked him already, or
		/// they are friends, they are friends now.
		/// </summary>
		Reply AddFriend(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				PlayerRecord pFriend = m_pState.Find(pRequest.GetInt("friend_id"));
				if (pFriend == null || pFriend == p)
					return Fail(NO_DATA);
				if (m_lPending.RemoveAll(r => r.m_sType == FRIEND_REQUEST && r.m_iFrom == pFriend.m_iId && r.m_iTo == p.m_iId) > 0 || p.m_lFriends.Contains(pFriend.m_iId))
					Befriend(p, pFriend.m_iId, true);
				else
					AddPending(FRIEND_REQUEST, p.m_iId, pFriend.m_iId);
				return OkMsg();
			});
		}

		/// <summary>
		/// The one asked takes a friend request (accept 1: they are friends) or turns it down (0);
		/// the one who asked may take it back (0).
		/// </summary>
		Reply AcceptFriend(Request pRequest)
		{
			PlayerRecord pCaller = ByCtag(pRequest);
			PendingRequestRecord pFriendship = m_lPending.FirstOrDefault(r => r.m_iId == pRequest.GetInt("request_id") && r.m_sType == FRIEND_REQUEST);
			bool bAccept = pRequest.GetInt("accept", 0) == 1;
			if (pCaller == null || pFriendship == null || pFriendship.m_iTo != pCaller.m_iId && (bAccept || pFriendship.m_iFrom != pCaller.m_iId))
				return Fail(NO_DATA);
			m_lPending.Remove(pFriendship);
			if (bAccept)
				Befriend(pCaller, pFriendship.m_iFrom, true);
			return OkMsg();
		}

		/// <summary>
		/// A sergeant or higher invites a player with no clan (member_id) to his clan; refused when
		/// the clan is full.
		/// </summary>
		Reply InviteClanMember(Request pRequest)
		{
			PlayerRecord pCaller;
			ClanRecord pClan;
			PlayerRecord pInvited = m_pState.Find(pRequest.GetInt("member_id"));
			if (!CallerClan(pRequest, out pCaller, out pClan) || pInvited == null)
				return Fail(NO_DATA);
			if (Role(pClan, pCaller.m_iId) > ROLE_SERGEANT || pInvited.ClanId > 0)
				return Fail("ERROR_ACTION_NOT_ALLOWED");
			if (pClan.m_lMembers.Count >= Def("CMML", 50))
				return Fail("ERROR_CLAN_IS_FULL");
			AddPending(CLAN_INVITE, pCaller.m_iId, pInvited.m_iId, pClan.m_iId);
			return OkMsg();
		}

		/// <summary>
		/// The invited player joins the clan (accepted 1) or turns the invite down (0). Joining is
		/// refused when the clan is full or gone, or the player is in a clan or his leave cooldown.
		/// </summary>
		Reply AcceptInvite(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				PendingRequestRecord pInvite = m_lPending.FirstOrDefault(r => r.m_iId == pRequest.GetInt("request_id") && r.m_sType == CLAN_INVITE && r.m_iTo == p.m_iId);
				if (pInvite == null)
					return Fail(NO_DATA);
				if (pRequest.GetInt("accepted", 0) != 1)
				{
					m_lPending.Remove(pInvite);
					return OkMsg();
				}
				ClanRecord pClan = Clan(pInvite.m_iClanId);
				if (pClan == null)
					return Fail(NO_DATA);
				if (pClan.m_lMembers.Count >= Def("CMML", 50))
					return Fail("ERROR_CLAN_IS_FULL");
				if (p.ClanId > 0 || ClanCooldown(p) > 0)
					return Fail("ERROR_ACTION_NOT_ALLOWED");
				m_lPending.RemoveAll(r => r.m_sType == CLAN_INVITE && r.m_iTo == p.m_iId);
				AddMember(pClan, p);
				return OkMsg();
			});
		}
	}
}
