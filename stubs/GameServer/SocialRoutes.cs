// Stands in for the game's web service: the social side kept in memory, that is the clans' ranks,
// join requests, trophy bank and troop donations, the clan wars up to their start, and the players'
// inbox.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml;

namespace GameServer
{
	/// <summary>A request of one clan (1) to fight another (2).</summary>
	public class WarRequestRecord
	{
		public int m_iId;
		public int m_iClan1;
		public int m_iClan2;
		public long m_lDate;
	}

	/// <summary>
	/// A war between two clans: each side's wager (its bank when the war was taken) and points (its
	/// wager, then what its battles move), the members who were in when it was taken, its start
	/// (after its pre-war time), its end, how long its result is shown (the clans' cooldown), its
	/// battles and the rewards collected (player id and reward type).
	/// </summary>
	public class WarRecord
	{
		public int m_iId;
		public int[] m_vClans = new int[2];
		public int[] m_vWagers = new int[2];
		public int[] m_vPoints = new int[2];
		public HashSet<int> m_lParticipants = new HashSet<int>();
		public long m_lStart;
		public long m_lEnd;
		public long m_lCooldown;
		public bool m_bScored;
		public List<WarBattleRecord> m_lBattles = new List<WarBattleRecord>();
		public HashSet<string> m_lCollected = new HashSet<string>();
	}

	/// <summary>A member's request for units (type 2) or defenders (1) of the given space.</summary>
	public class TroopRequestRecord
	{
		public int m_iId;
		public int m_iPlayerId;
		public int m_iClanId;
		public int m_iType;
		public int m_iSpace;
		public int m_iDonated;
		public long m_lDate;
		public long m_lEnd;
	}

	public class MessageRecord
	{
		public int m_iId;
		public int m_iFrom;
		public int m_iTo;
		public int m_iType;
		public string m_sTitle;
		public string m_sMessage;
		public long m_lDate;
		public bool m_bOpened;
	}

	public partial class Routes
	{
		/// <summary>The client's clan ranks (Defs.CLAN_PATENTS): a lower number is a higher rank.</summary>
		const int ROLE_GENERAL = 1;
		const int ROLE_CAPTAIN = 2;
		const int ROLE_SERGEANT = 3;
		const int ROLE_MEMBER = 4;

		/// <summary>The join types of the clan management screen.</summary>
		const int JOIN_ANYONE = 1;
		const int JOIN_BY_REQUEST = 2;
		const int JOIN_CLOSED = 3;

		/// <summary>A trophy donation to the clan bank: its size, and the trophies a donor keeps at least.</summary>
		const int BANK_DONATION = 100;
		const int BANK_MIN_TROPHIES = 100;

		/// <summary>How long a war lasts, and how long its result is shown after (out of a warlord event: WarTime).</summary>
		const long WAR_SECONDS = 86400;
		const long WAR_RESULT_SECONDS = 86400;

		/// <summary>The client's TroopDonationType: a request for units (the other, 1, is for defenders).</summary>
		const int TROOP_REQUEST_UNIT = 2;

		int m_iNextRequestId = 1;
		int m_iNextWarId = 1;
		int m_iNextTroopRequestId = 1;
		int m_iNextMessageId = 1;
		readonly List<WarRequestRecord> m_lWarRequests = new List<WarRequestRecord>();
		readonly Dictionary<int, WarRecord> m_lWars = new Dictionary<int, WarRecord>();
		readonly Dictionary<int, TroopRequestRecord> m_lTroopRequests = new Dictionary<int, TroopRequestRecord>();
		readonly List<MessageRecord> m_lMessages = new List<MessageRecord>();
		Dictionary<int, XmlElement> m_lLeagues;

		static int Def(string sKey, int iDefault)
		{
			return Json.ToInt(GameData.ServerDefs()[sKey], iDefault);
		}

		#region Ranks and membership
		int Role(ClanRecord pClan, int iPlayerId)
		{
			if (iPlayerId == pClan.m_iLeaderId)
				return ROLE_GENERAL;
			int iRole;
			return pClan.m_lRoles.TryGetValue(iPlayerId, out iRole) ? iRole : ROLE_MEMBER;
		}

		/// <summary>
		/// The end of the player's cooldown after leaving a clan (Unix seconds, CLCD after the
		/// leave), or -1 once it has passed.
		/// </summary>
		static long ClanCooldown(PlayerRecord pPlayer)
		{
			if (pPlayer.m_lClanLeaveDate < 0)
				return -1;
			long lEnd = pPlayer.m_lClanLeaveDate + Def("CLCD", 0);
			return lEnd > ServerState.Now() ? lEnd : -1;
		}

		/// <summary>Whether the viewer asked to join the clan, or the viewer's clan asked it to war.</summary>
		bool Pending(ClanRecord pClan, PlayerRecord pViewer)
		{
			if (pViewer == null)
				return false;
			return pClan.m_lJoinRequests.ContainsValue(pViewer.m_iId)
				|| m_lWarRequests.Any(w => w.m_iClan1 == pViewer.ClanId && w.m_iClan2 == pClan.m_iId);
		}

		/// <summary>The caller's clan and rank, when the caller (by the ctag) is in a clan.</summary>
		bool CallerClan(Request pRequest, out PlayerRecord pCaller, out ClanRecord pClan)
		{
			pCaller = ByCtag(pRequest);
			pClan = null;
			return pCaller != null && m_pState.m_lClans.TryGetValue(pCaller.ClanId, out pClan);
		}

		/// <summary>A captain or the general kicks out a member of a lower rank.</summary>
		Reply KickOut(Request pRequest)
		{
			PlayerRecord pCaller;
			ClanRecord pClan;
			PlayerRecord pKicked = m_pState.Find(pRequest.GetInt("kicked_id"));
			if (!CallerClan(pRequest, out pCaller, out pClan) || pKicked == null || !pClan.m_lMembers.Contains(pKicked.m_iId))
				return Fail(NO_DATA);
			int iRole = Role(pClan, pCaller.m_iId);
			if (iRole > ROLE_CAPTAIN || iRole >= Role(pClan, pKicked.m_iId))
				return Fail("ERROR_ACTION_NOT_ALLOWED");
			LeaveClan(pKicked);
			return OkMsg();
		}

		/// <summary>
		/// The member (player_id) one rank up (iStep -1) or down (1), by the caller: the general
		/// promotes up to captain, a captain promotes those below him; a higher rank demotes down to
		/// member.
		/// </summary>
		Reply ChangeRank(Request pRequest, int iStep)
		{
			PlayerRecord pCaller;
			ClanRecord pClan;
			int iMember = pRequest.GetInt("player_id");
			if (!CallerClan(pRequest, out pCaller, out pClan) || !pClan.m_lMembers.Contains(iMember))
				return Fail(NO_DATA);
			int iRole = Role(pClan, pCaller.m_iId);
			int iMemberRole = Role(pClan, iMember);
			bool bAllowed;
			if (iStep < 0)
				bAllowed = iRole == ROLE_GENERAL ? iMemberRole > ROLE_CAPTAIN : iRole < iMemberRole && iRole < ROLE_SERGEANT;
			else
				bAllowed = iRole < iMemberRole && iMemberRole < ROLE_MEMBER;
			if (!bAllowed)
				return Fail("ERROR_ACTION_NOT_ALLOWED");
			pClan.m_lRoles[iMember] = iMemberRole + iStep;
			return OkMsg();
		}

		/// <summary>The requests to join the clan: [{"id", "player"}], for a sergeant or higher.</summary>
		Reply JoinRequestList(Request pRequest)
		{
			PlayerRecord pCaller;
			ClanRecord pClan;
			if (!CallerClan(pRequest, out pCaller, out pClan))
				return Fail(NO_DATA);
			JsonArray pList = new JsonArray();
			if (Role(pClan, pCaller.m_iId) <= ROLE_SERGEANT)
			{
				foreach (KeyValuePair<int, int> kvp in pClan.m_lJoinRequests)
				{
					PlayerRecord pAsking = m_pState.Find(kvp.Value);
					if (pAsking != null)
						pList.Add(new JsonObject { ["id"] = kvp.Key, ["player"] = Json.Copy(pAsking.m_pInfo) });
				}
			}
			return OkJsonText(pList);
		}

		/// <summary>A sergeant or higher lets the asking player in (accepted 1) or turns him down (0).</summary>
		Reply AcceptJoinRequest(Request pRequest)
		{
			PlayerRecord pCaller;
			ClanRecord pClan;
			int iRequest = pRequest.GetInt("request_id");
			int iAsking;
			if (!CallerClan(pRequest, out pCaller, out pClan) || !pClan.m_lJoinRequests.TryGetValue(iRequest, out iAsking))
				return Fail(NO_DATA);
			if (Role(pClan, pCaller.m_iId) > ROLE_SERGEANT)
				return Fail("ERROR_ACTION_NOT_ALLOWED");
			PlayerRecord pAsking = m_pState.Find(iAsking);
			if (pRequest.GetInt("accepted", 0) == 1)
			{
				if (pClan.m_lMembers.Count >= Def("CMML", 50))
					return Fail("ERROR_CLAN_IS_FULL");
				pClan.m_lJoinRequests.Remove(iRequest);
				if (pAsking == null || pAsking.ClanId > 0)
					return Fail("ERROR_ACTION_NOT_ALLOWED");
				AddMember(pClan, pAsking);
			}
			else
			{
				pClan.m_lJoinRequests.Remove(iRequest);
			}
			return OkMsg();
		}
		#endregion

		#region Trophy bank
		/// <summary>A league of the game's data (LeagueDataConfig), by level; the lowest when unknown.</summary>
		XmlElement League(int iLevel)
		{
			if (m_lLeagues == null)
			{
				m_lLeagues = new Dictionary<int, XmlElement>();
				string sText = m_pData.ReadFile("LeagueDataConfig.xml");
				if (sText != null)
				{
					XmlDocument pDoc = new XmlDocument();
					pDoc.LoadXml(sText.TrimStart('\uFEFF'));
					foreach (XmlElement pLeague in pDoc.GetElementsByTagName("League"))
						m_lLeagues[int.Parse(pLeague.GetAttribute("level"))] = pLeague;
				}
			}
			XmlElement pFound;
			return m_lLeagues.TryGetValue(iLevel, out pFound) || m_lLeagues.TryGetValue(LOWEST_LEAGUE, out pFound) ? pFound : null;
		}

		int LeagueValue(string sAttribute)
		{
			XmlElement pLeague = League(LOWEST_LEAGUE);
			int iValue;
			return pLeague != null && int.TryParse(pLeague.GetAttribute(sAttribute), out iValue) ? iValue : 0;
		}

		/// <summary>The member's trophies given today; the count starts again each UTC day.</summary>
		static int DayDonation(ClanRecord pClan, int iPlayerId)
		{
			long lDay = ServerState.Now() / 86400;
			if (pClan.m_lDonationDay != lDay)
			{
				pClan.m_lDonationDay = lDay;
				pClan.m_lDayDonations.Clear();
			}
			int iDonated;
			return pClan.m_lDayDonations.TryGetValue(iPlayerId, out iDonated) ? iDonated : 0;
		}

		static int Reputation(ClanRecord pClan, int iPlayerId)
		{
			int iPoints;
			return pClan.m_lReputation.TryGetValue(iPlayerId, out iPoints) ? iPoints : 0;
		}

		/// <summary>
		/// The bank as ClanBank reads it: its trophies and capacity (the league's pool), the size of
		/// a donation, the member's donations today against the league's day cap (BlitzFactor times
		/// it), his reputation and trophies.
		/// </summary>
		Reply BankInfo(ClanRecord pClan, PlayerRecord pViewer)
		{
			int iViewer = pViewer != null ? pViewer.m_iId : -1;
			return OkJsonText(new JsonObject
			{
				["clan_funds"] = pClan.m_iFunds,
				["bank_capacity"] = LeagueValue("maxPool"),
				["league_level"] = LOWEST_LEAGUE,
				["donation"] = BANK_DONATION,
				["day_donation"] = DayDonation(pClan, iViewer),
				["donation_cap"] = LeagueValue("maxDayDonation") * BlitzFactor(),
				["reputation"] = Reputation(pClan, iViewer),
				["sugar"] = pViewer != null ? pViewer.GetInt("throphies") : 0,
				["next_donation"] = 0,
			});
		}

		/// <summary>
		/// The member gives trophies to the clan bank: the amount asked, at most what is left of his
		/// day's cap and of the bank's capacity, keeping BANK_MIN_TROPHIES; a point of reputation a
		/// trophy. Refused outside a war's peace.
		/// </summary>
		Reply DonateToClan(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				ClanRecord pClan;
				if (!m_pState.m_lClans.TryGetValue(p.ClanId, out pClan))
					return Fail(NO_DATA);
				if (ActiveWar(pClan) != null)
					return Fail("ERROR_ACTION_NOT_ALLOWED");
				int iDonation = Math.Min(pRequest.GetInt("donation", 0), LeagueValue("maxDayDonation") * BlitzFactor() - DayDonation(pClan, p.m_iId));
				iDonation = Math.Min(iDonation, LeagueValue("maxPool") - pClan.m_iFunds);
				iDonation = Math.Min(iDonation, p.GetInt("throphies") - BANK_MIN_TROPHIES);
				if (iDonation <= 0)
					return Fail("ERROR_NOT_ENOUGH_SUGAR");
				p.SetInt("throphies", p.GetInt("throphies") - iDonation);
				pClan.m_iFunds += iDonation;
				pClan.m_lDayDonations[p.m_iId] = DayDonation(pClan, p.m_iId) + iDonation;
				pClan.m_lReputation[p.m_iId] = Reputation(pClan, p.m_iId) + iDonation;
				return OkJsonText(new JsonObject
				{
					["donation"] = iDonation,
					["clan_funds"] = pClan.m_iFunds,
					["sugar"] = p.GetInt("throphies"),
					["points_received"] = iDonation,
					["points_total"] = Reputation(pClan, p.m_iId),
				});
			});
		}
		#endregion

		#region Leagues
		/// <summary>
		/// The clans of a league (every clan is in the lowest, where a new clan starts), ranked by
		/// their trophies: from iOffset, or from the clan iClanId when it is given.
		/// </summary>
		JsonArray LeagueRange(int iLeague, int iClanId, int iOffset, int iLimit)
		{
			List<ClanRecord> lClans = iLeague == LOWEST_LEAGUE ? m_pState.m_lClans.Values.OrderByDescending(ClanTrophies).ThenBy(c => c.m_iId).ToList() : new List<ClanRecord>();
			int iAt = lClans.FindIndex(c => c.m_iId == iClanId);
			if (iClanId > 0)
				iOffset = Math.Max(0, iAt);
			if (iClanId > 0 && iAt < 0)
				return new JsonArray();
			JsonArray pList = ClanList(lClans, iOffset, iLimit, null);
			foreach (JsonNode pClan in pList)
			{
				// A league's clan (LeagueClanDatas) tells whether it is at war and its members' count.
				pClan["league_level"] = iLeague;
				pClan["active_war"] = ActiveWar(Clan((int)pClan["id"])) != null;
				pClan["members"] = pClan["members_count"].DeepClone();
			}
			return pList;
		}

		/// <summary>The clans of the league whose name holds the text, with their league rank.</summary>
		JsonArray LeagueSearch(int iLeague, string sName)
		{
			JsonArray pList = new JsonArray();
			foreach (JsonNode pClan in LeagueRange(iLeague, -1, 0, int.MaxValue))
			{
				if ((Json.ToText(pClan["name"]) ?? string.Empty).IndexOf(sName ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0)
					pList.Add(Json.Copy(pClan));
			}
			return pList;
		}
		#endregion

		#region Wars
		/// <summary>The clan's war while it is fought (its pre-war time over), or null.</summary>
		WarRecord ActiveWar(ClanRecord pClan)
		{
			WarRecord pWar = War(pClan);
			return pWar != null && ServerState.Now() >= pWar.m_lStart && ServerState.Now() < pWar.m_lEnd ? pWar : null;
		}

		/// <summary>The war's state as the client reads it (WAR_PREPARE, WAR_ACTIVE, WAR_RESULT) and the seconds left of it.</summary>
		static string WarState(WarRecord pWar, out long lTimeLeft)
		{
			long lNow = ServerState.Now();
			lTimeLeft = (lNow < pWar.m_lStart ? pWar.m_lStart : lNow < pWar.m_lEnd ? pWar.m_lEnd : pWar.m_lEnd + pWar.m_lCooldown) - lNow;
			return lNow < pWar.m_lStart ? "WAR_PREPARE" : lNow < pWar.m_lEnd ? "WAR_ACTIVE" : "WAR_RESULT";
		}

		/// <summary>
		/// The clan's war, fought or showing its result; when its time is over the result is scored
		/// once (the side with more points wins; a draw counts for neither), and after the result's
		/// time the clan is at peace again.
		/// </summary>
		WarRecord War(ClanRecord pClan)
		{
			WarRecord pWar;
			if (pClan.m_iWarId < 0 || !m_lWars.TryGetValue(pClan.m_iWarId, out pWar))
				return null;
			long lNow = ServerState.Now();
			if (lNow >= pWar.m_lEnd && !pWar.m_bScored)
			{
				pWar.m_bScored = true;
				int iWinner = WinnerSide(pWar);
				if (iWinner >= 0)
				{
					ClanRecord pWinner = Clan(pWar.m_vClans[iWinner]), pLoser = Clan(pWar.m_vClans[1 - iWinner]);
					if (pWinner != null)
						pWinner.m_iVictories++;
					if (pLoser != null)
						pLoser.m_iDefeats++;
				}
			}
			if (lNow >= pWar.m_lEnd + pWar.m_lCooldown)
			{
				pClan.m_iWarId = -1;
				return null;
			}
			return pWar;
		}

		ClanRecord Clan(int iId)
		{
			ClanRecord pClan;
			return m_pState.m_lClans.TryGetValue(iId, out pClan) ? pClan : null;
		}

		static string Name(ClanRecord pClan)
		{
			return pClan != null ? Json.ToText(pClan.m_pInfo["name"]) ?? string.Empty : string.Empty;
		}

		static string Logo(ClanRecord pClan)
		{
			return pClan != null ? Json.ToText(pClan.m_pInfo["logo_path"]) ?? string.Empty : string.Empty;
		}

		/// <summary>
		/// The war's fields of the clan info (ClanInfoController.OnGetClanInfoFinish); the viewer
		/// takes part when he was in the clan as the war started.
		/// </summary>
		void WarFields(ClanRecord pClan, PlayerRecord pViewer, JsonObject pResult)
		{
			WarRecord pWar = War(pClan);
			if (pWar == null)
				return;
			int iSide = Side(pWar, pClan.m_iId);
			ClanRecord pEnemy = Clan(pWar.m_vClans[1 - iSide]);
			long lTimeLeft;
			pResult["war_clan_id"] = pWar.m_vClans[1 - iSide];
			pResult["war_clan_name"] = Name(pEnemy);
			pResult["war_clan_logo"] = Logo(pEnemy);
			pResult["active_war"] = pWar.m_iId;
			pResult["war_state"] = WarState(pWar, out lTimeLeft);
			pResult["time_left"] = lTimeLeft;
			pResult["is_war_participant"] = pViewer != null && pWar.m_lParticipants.Contains(pViewer.m_iId);
		}

		/// <summary>The war tab of the player's clan (ClanWarScreen, ClanInfoController.OnGetWarInfo).</summary>
		JsonObject WarTab(PlayerRecord pPlayer)
		{
			ClanRecord pClan = Clan(pPlayer.ClanId);
			WarRecord pWar = pClan != null ? War(pClan) : null;
			if (pWar == null)
				return new JsonObject { ["state"] = "NO_WAR", ["war_id"] = -1, ["enemy_clan_id"] = -1, ["war_result"] = "NONE", ["prize_list"] = "[]" };
			int iSide = Side(pWar, pClan.m_iId);
			ClanRecord pEnemy = Clan(pWar.m_vClans[1 - iSide]);
			long lTimeLeft;
			string sState = WarState(pWar, out lTimeLeft);
			return new JsonObject
			{
				["state"] = sState,
				["id"] = pWar.m_iId,
				["war_id"] = pWar.m_iId,
				["clan_id"] = pClan.m_iId,
				["clan_name"] = Name(pClan),
				["clan_path"] = Logo(pClan),
				["enemy_clan_id"] = pWar.m_vClans[1 - iSide],
				["enemy_clan_name"] = Name(pEnemy),
				["enemy_clan_path"] = Logo(pEnemy),
				["clan_points"] = pWar.m_vPoints[iSide],
				["enemy_clan_points"] = pWar.m_vPoints[1 - iSide],
				["start_sugar"] = pWar.m_vWagers[0] + pWar.m_vWagers[1],
				["time_left"] = lTimeLeft,
				["war_result"] = sState == "WAR_RESULT" ? WarResult(pWar, iSide) : "NONE",
				["prize_list"] = WarPrizes(pWar, iSide).ToJsonString(Json.Options),
				["event_score"] = 0,
			};
		}

		/// <summary>Why the clan may not go to war: too few members, a bank not full (in a warlord event, not at the pool divided by BlitzFactor), a war on; null when it may.</summary>
		string WarRefusal(ClanRecord pClan)
		{
			if (War(pClan) != null)
				return "ERROR_ACTION_NOT_ALLOWED";
			if (pClan.m_lMembers.Count < Def("MIN_CWM", 10))
				return "NOT_ENOUGH_MEMBERS";
			if (pClan.m_iFunds < LeagueValue("maxPool") / BlitzFactor())
				return "ERROR_NOT_ENOUGH_FUNDS";
			return null;
		}

		/// <summary>A captain or the general of a clan ready for war asks another clan to fight.</summary>
		Reply DeclareWar(Request pRequest)
		{
			PlayerRecord pCaller;
			ClanRecord pClan;
			ClanRecord pEnemy = Clan(pRequest.GetInt("clan_enemy_id"));
			if (!CallerClan(pRequest, out pCaller, out pClan) || pEnemy == null || pEnemy == pClan)
				return Fail(NO_DATA);
			if (Role(pClan, pCaller.m_iId) > ROLE_CAPTAIN || War(pEnemy) != null)
				return Fail("ERROR_ACTION_NOT_ALLOWED");
			string sRefusal = WarRefusal(pClan);
			if (sRefusal != null)
				return Fail(sRefusal);
			if (!m_lWarRequests.Any(w => w.m_iClan1 == pClan.m_iId && w.m_iClan2 == pEnemy.m_iId))
				m_lWarRequests.Add(new WarRequestRecord { m_iId = m_iNextRequestId++, m_iClan1 = pClan.m_iId, m_iClan2 = pEnemy.m_iId, m_lDate = ServerState.Now() });
			return OkMsg();
		}

		/// <summary>The war requests the clan sent or received, with the other clan's details.</summary>
		JsonArray WarRequestList(int iClanId)
		{
			JsonArray pList = new JsonArray();
			foreach (WarRequestRecord pRequest in m_lWarRequests.Where(w => w.m_iClan1 == iClanId || w.m_iClan2 == iClanId))
			{
				ClanRecord pOther = Clan(pRequest.m_iClan1 == iClanId ? pRequest.m_iClan2 : pRequest.m_iClan1);
				if (pOther == null)
					continue;
				pList.Add(new JsonObject
				{
					["id"] = pRequest.m_iId,
					["clan1_id"] = pRequest.m_iClan1,
					["clan2_id"] = pRequest.m_iClan2,
					["clan_rank"] = 0,
					["clan_name"] = Name(pOther),
					["clan_logo_path"] = Logo(pOther),
					["clan_sugar"] = ClanTrophies(pOther),
					["clan_members"] = pOther.m_lMembers.Count,
					["accepted"] = 0,
					["date"] = pRequest.m_lDate,
				});
			}
			return pList;
		}

		/// <summary>
		/// A captain or the general of the asked clan turns the request down (accepted 0) or takes
		/// it: when both clans may go to war, the war starts after its pre-war time (none out of a
		/// warlord event) with each bank as its wager (the banks are emptied) and every request of
		/// the two clans is dropped.
		/// </summary>
		Reply AcceptWarRequest(Request pRequest)
		{
			PlayerRecord pCaller;
			ClanRecord pClan;
			WarRequestRecord pWarRequest = m_lWarRequests.FirstOrDefault(w => w.m_iId == pRequest.GetInt("request_id"));
			if (!CallerClan(pRequest, out pCaller, out pClan) || pWarRequest == null || pWarRequest.m_iClan2 != pClan.m_iId)
				return Fail(NO_DATA);
			if (Role(pClan, pCaller.m_iId) > ROLE_CAPTAIN)
				return Fail("ERROR_ACTION_NOT_ALLOWED");
			if (pRequest.GetInt("accepted", 0) != 1)
			{
				m_lWarRequests.Remove(pWarRequest);
				return OkMsg();
			}
			ClanRecord pEnemy = Clan(pWarRequest.m_iClan1);
			string sRefusal = pEnemy == null ? NO_DATA : WarRefusal(pClan) ?? WarRefusal(pEnemy);
			if (sRefusal != null)
				return Fail(sRefusal);

			WarRecord pWar = new WarRecord { m_iId = m_iNextWarId++, m_lStart = ServerState.Now() + WarTime(0, "EVTWPW"), m_lCooldown = WarTime(WAR_RESULT_SECONDS, "EVTWCD") };
			pWar.m_lEnd = pWar.m_lStart + WarTime(WAR_SECONDS, "EVTWL");
			ClanRecord[] vSides = { pEnemy, pClan };
			for (int i = 0; i < 2; i++)
			{
				pWar.m_vClans[i] = vSides[i].m_iId;
				pWar.m_vWagers[i] = vSides[i].m_iFunds;
				pWar.m_vPoints[i] = pWar.m_vWagers[i];
				vSides[i].m_iFunds = 0;
				vSides[i].m_iWarId = pWar.m_iId;
				pWar.m_lParticipants.UnionWith(vSides[i].m_lMembers);
			}
			m_lWars[pWar.m_iId] = pWar;
			m_lWarRequests.RemoveAll(w => vSides.Any(c => c.m_iId == w.m_iClan1 || c.m_iId == w.m_iClan2));
			return Ok(new JsonObject { ["state"] = WarState(pWar, out _), ["war_id"] = pWar.m_iId });
		}
		#endregion

		#region Troop donations
		static JsonObject TroopRequestJson(TroopRequestRecord pRequest)
		{
			return new JsonObject { ["id"] = pRequest.m_iId, ["type"] = pRequest.m_iType, ["last_donation"] = pRequest.m_lDate, ["end_date"] = pRequest.m_lEnd };
		}

		bool IsOpen(TroopRequestRecord pRequest)
		{
			PlayerRecord pPlayer = m_pState.Find(pRequest.m_iPlayerId);
			return ServerState.Now() < pRequest.m_lEnd && pPlayer != null && pPlayer.ClanId == pRequest.m_iClanId;
		}

		/// <summary>
		/// A member asks his clan for troops or defenders to fill available_space; one open request
		/// a type, for the defs' DDET seconds. The answer (and a refusal's) carries the request's
		/// dates, which the client keeps as its cooldown.
		/// </summary>
		Reply CreateTroopRequest(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				int iType = pRequest.GetInt("type", TROOP_REQUEST_UNIT);
				TroopRequestRecord pOpen = m_lTroopRequests.Values.FirstOrDefault(t => t.m_iPlayerId == p.m_iId && t.m_iType == iType && IsOpen(t));
				int iSpace = pRequest.GetInt("available_space", 0);
				if (p.ClanId <= 0 || pOpen != null || iSpace <= 0)
				{
					JsonObject pRefusal = pOpen != null ? TroopRequestJson(pOpen) : new JsonObject { ["last_donation"] = -1, ["end_date"] = -1, ["type"] = iType };
					pRefusal["msg"] = "ERROR_ACTION_NOT_ALLOWED";
					return new Reply { m_iPassed = 0, m_pResult = pRefusal.ToJsonString(Json.Options) };
				}
				TroopRequestRecord pNew = new TroopRequestRecord { m_iId = m_iNextTroopRequestId++, m_iPlayerId = p.m_iId, m_iClanId = p.ClanId, m_iType = iType, m_iSpace = iSpace, m_lDate = ServerState.Now() };
				pNew.m_lEnd = pNew.m_lDate + Def("DDET", 600);
				m_lTroopRequests[pNew.m_iId] = pNew;
				return OkJsonText(TroopRequestJson(pNew));
			});
		}

		/// <summary>The listed requests still open with space left: {"data": [{"id", "space"}]}.</summary>
		Reply ValidateTroopRequests(Request pRequest)
		{
			JsonArray pList = new JsonArray();
			JsonArray pIds = Json.Parse(pRequest.Get("id_list")) as JsonArray ?? new JsonArray();
			foreach (JsonNode pId in pIds)
			{
				TroopRequestRecord pTroops;
				if (m_lTroopRequests.TryGetValue(Json.ToInt(pId, -1), out pTroops) && IsOpen(pTroops) && pTroops.m_iDonated < pTroops.m_iSpace)
					pList.Add(new JsonObject { ["id"] = pTroops.m_iId, ["space"] = pTroops.m_iSpace - pTroops.m_iDonated });
			}
			return OkJsonText(new JsonObject { ["data"] = pList });
		}

		Reply TroopRequestInfo(Request pRequest)
		{
			TroopRequestRecord pTroops;
			if (!m_lTroopRequests.TryGetValue(pRequest.GetInt("donation_id"), out pTroops))
				return Fail(NO_DATA);
			return OkJsonText(new JsonObject { ["data"] = new JsonObject { ["id"] = pTroops.m_iId, ["max_capacity_space"] = pTroops.m_iSpace, ["donated_space"] = pTroops.m_iDonated } });
		}

		/// <summary>
		/// Another member of the clan fills the request with troops (troop_json, an army as
		/// ArmyData writes it) of "amount" space: they join the asking player's clan army (or clan
		/// defenders) save.
		/// </summary>
		Reply MakeTroopDonation(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				TroopRequestRecord pTroops;
				int iAmount = pRequest.GetInt("amount", 0);
				JsonObject pArmy = Json.Parse(pRequest.Get("troop_json")) as JsonObject;
				PlayerRecord pAsking = m_lTroopRequests.TryGetValue(pRequest.GetInt("donation_id"), out pTroops) ? m_pState.Find(pTroops.m_iPlayerId) : null;
				if (pAsking == null || pAsking == p || p.ClanId != pTroops.m_iClanId || !IsOpen(pTroops) || pArmy == null || iAmount <= 0)
					return new Reply { m_iPassed = 0, m_pResult = new JsonObject { ["msg"] = "ERROR_ACTION_NOT_ALLOWED" }.ToJsonString(Json.Options) };
				if (pTroops.m_iDonated + iAmount > pTroops.m_iSpace)
					return new Reply { m_iPassed = 0, m_pResult = new JsonObject { ["msg"] = "NOT_ENOUGH_SPACE_ERROR" }.ToJsonString(Json.Options) };
				pTroops.m_iDonated += iAmount;
				if (pTroops.m_iType == TROOP_REQUEST_UNIT)
					pAsking.m_sClanArmySave = AddArmy(pAsking.m_sClanArmySave, pArmy);
				else
					pAsking.m_sClanDefendersSave = AddArmy(pAsking.m_sClanDefendersSave, pArmy);
				return OkJsonText(new JsonObject { ["donation_id"] = pTroops.m_iId, ["space_remaining"] = pTroops.m_iSpace - pTroops.m_iDonated, ["type"] = pTroops.m_iType });
			});
		}

		/// <summary>An army save with the troops added: each unit type's list of entries grows.</summary>
		static string AddArmy(string sSave, JsonObject pArmy)
		{
			JsonObject pResult = Json.Parse(sSave) as JsonObject ?? new JsonObject();
			foreach (KeyValuePair<string, JsonNode> kvp in pArmy)
			{
				JsonArray pEntries = pResult[kvp.Key] as JsonArray;
				if (pEntries == null)
					pResult[kvp.Key] = pEntries = new JsonArray();
				foreach (JsonNode pEntry in kvp.Value as JsonArray ?? new JsonArray())
					pEntries.Add(Json.Copy(pEntry));
			}
			return pResult.ToJsonString(Json.Options);
		}

		/// <summary>The player's open requests: {"data": [{"donation_type", "end_date"}]}.</summary>
		Reply MyTroopRequests(PlayerRecord pPlayer)
		{
			JsonArray pList = new JsonArray();
			foreach (TroopRequestRecord pTroops in m_lTroopRequests.Values.Where(t => t.m_iPlayerId == pPlayer.m_iId && IsOpen(t)))
				pList.Add(new JsonObject { ["id"] = pTroops.m_iId, ["donation_type"] = pTroops.m_iType, ["end_date"] = pTroops.m_lEnd });
			return OkJsonText(new JsonObject { ["data"] = pList });
		}
		#endregion

		#region Inbox
		/// <summary>The player's messages, newest first (bUnread: those not opened yet).</summary>
		JsonArray MessageList(PlayerRecord pPlayer, bool bUnread = false)
		{
			JsonArray pList = new JsonArray();
			foreach (MessageRecord pMessage in m_lMessages.Where(m => m.m_iTo == pPlayer.m_iId && (!bUnread || !m.m_bOpened)).OrderByDescending(m => m.m_iId))
			{
				PlayerRecord pFrom = m_pState.Find(pMessage.m_iFrom);
				pList.Add(new JsonObject
				{
					["id"] = pMessage.m_iId,
					["player_id"] = pMessage.m_iFrom,
					["player_name"] = pFrom != null ? pFrom.Name : string.Empty,
					["title"] = pMessage.m_sTitle,
					["date"] = DateTimeOffset.FromUnixTimeSeconds(pMessage.m_lDate).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss"),
					["opened"] = pMessage.m_bOpened,
					["msg_type"] = pMessage.m_iType,
				});
			}
			return pList;
		}

		/// <summary>A message of the player, read: {"message", "player_id", "title"}.</summary>
		Reply MessageContent(PlayerRecord pPlayer, int iMessageId)
		{
			MessageRecord pMessage = m_lMessages.FirstOrDefault(m => m.m_iId == iMessageId && m.m_iTo == pPlayer.m_iId);
			if (pMessage == null)
				return Fail(NO_DATA);
			pMessage.m_bOpened = true;
			return Ok(new JsonObject { ["id"] = pMessage.m_iId, ["player_id"] = pMessage.m_iFrom, ["title"] = pMessage.m_sTitle, ["message"] = pMessage.m_sMessage });
		}

		Reply DeleteMessage(PlayerRecord pPlayer, int iMessageId)
		{
			return m_lMessages.RemoveAll(m => m.m_iId == iMessageId && m.m_iTo == pPlayer.m_iId) > 0 ? OkMsg() : Fail(NO_DATA);
		}

		/// <summary>
		/// A message to each player of recipient_list (a JSON array of ids); one to -1, the
		/// developers, is a feedback, kept with the messages and logged. Refused without a known
		/// recipient or a text.
		/// </summary>
		Reply SendMessage(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				JsonArray pRecipients = Json.Parse(pRequest.Get("recipient_list")) as JsonArray ?? new JsonArray();
				List<int> lTo = pRecipients.Select(n => Json.ToInt(n, 0)).Where(i => i == -1 || m_pState.Find(i) != null).Distinct().ToList();
				if (lTo.Count == 0 || string.IsNullOrEmpty(pRequest.Get("message")))
					return Fail("ERROR_PARAMETER_INVALID");
				foreach (int iTo in lTo)
				{
					if (iTo == -1)
						Console.WriteLine("[GameServer] feedback from player " + p.m_iId + ": " + pRequest.Get("title", string.Empty) + ": " + pRequest.Get("message"));
					m_lMessages.Add(new MessageRecord
					{
						m_iId = m_iNextMessageId++,
						m_iFrom = p.m_iId,
						m_iTo = iTo,
						m_iType = pRequest.GetInt("msg_type", 0),
						m_sTitle = pRequest.Get("title", string.Empty),
						m_sMessage = pRequest.Get("message"),
						m_lDate = ServerState.Now(),
					});
				}
				return OkMsg();
			});
		}
		#endregion
	}
}
