// Stands in for the game's web service: the veteran system, that is the players' roles (a newcomer,
// a recruit a veteran trains, a veteran of a rank), the lists and searches of veterans and of
// newcomers, the requests that link a newcomer to a veteran, a recruit's graduation and the
// rewards of VeteranSystemConfigs.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml;

namespace GameServer
{
	public partial class Routes
	{
		/// <summary>
		/// The chat roles of the veteran system (ChatRoleInfoConfigs): a newcomer ("new"), a recruit
		/// in training ("recruit") and the veterans by rank ("veteran", the rank its level).
		/// </summary>
		const string ROLE_NEWCOMER = "RECRUIT";
		const string ROLE_TRAINEE = "TRAINEE";
		static readonly string[] VETERAN_RANKS = { "VETERAN", "VETERAN_1", "VETERAN_2" };
		const string VETERAN_REQUEST = "VeteranSystemRequest";

		/// <summary>A recruit's veteran, by the recruit.</summary>
		readonly Dictionary<int, int> m_lMentors = new Dictionary<int, int>();
		/// <summary>The recruits their veteran graduated, whose reward waits.</summary>
		readonly HashSet<int> m_lGraduated = new HashSet<int>();
		/// <summary>The recruits each veteran trained to their graduation.</summary>
		readonly Dictionary<int, int> m_lTrained = new Dictionary<int, int>();

		/// <summary>
		/// The player's role. A player without one, or a newcomer, whose saved base does every
		/// recruit quest (VeteranSystemConfigs) is a veteran; another player without one is a
		/// newcomer.
		/// </summary>
		string ChatRole(PlayerRecord pPlayer)
		{
			string sRole = Json.ToText(pPlayer.m_pInfo["chat_role"]);
			if ((sRole == null || sRole == ROLE_NEWCOMER) && HasStation(pPlayer))
				sRole = VETERAN_RANKS[0];
			pPlayer.m_pInfo["chat_role"] = sRole ?? ROLE_NEWCOMER;
			return Json.ToText(pPlayer.m_pInfo["chat_role"]);
		}

		/// <summary>Whether the player's saved base does every recruit quest.</summary>
		bool HasStation(PlayerRecord pPlayer)
		{
			return QuestsDone(pPlayer).All(kvp => kvp.Value);
		}

		static int Rank(string sRole)
		{
			return System.Array.IndexOf(VETERAN_RANKS, sRole);
		}

		/// <summary>
		/// A recruit's quests (VeteranSystemConfigs: a count of buildings of a type at a level or
		/// above) as done or not in the recruit's saved base: quest id -> true/false.
		/// </summary>
		Dictionary<string, bool> QuestsDone(PlayerRecord pRecruit)
		{
			JsonObject pBase = Json.Parse(pRecruit.m_sBuildingSave) as JsonObject ?? new JsonObject();
			List<JsonObject> lBuildings = pBase.Select(o => o.Value as JsonObject).Where(o => o != null).ToList();
			Dictionary<string, bool> lDone = new Dictionary<string, bool>();
			foreach (System.Xml.Linq.XElement pQuest in m_pData.VeteranQuests())
			{
				string sType = (string)pQuest.Attribute("type");
				int iLevel = (int)pQuest.Attribute("level");
				// A saved building names its type and level in the long keys (version 2) or the
				// short ones (version 3).
				int iHas = lBuildings.Count(o => (Json.ToText(o["bt"]) ?? Json.ToText(o["eBuildingType"])) == sType
					&& Json.ToInt(o["lv"] ?? o["iLevel"], -1) >= iLevel);
				lDone[(string)pQuest.Attribute("id")] = iHas >= (int)pQuest.Attribute("count");
			}
			return lDone;
		}

		/// <summary>
		/// A player as VeteranPlayerData reads him: his clan, role, the recruits he trained (a
		/// recruit: his veteran's) and the quests he did; "requested" when the viewer asked him.
		/// </summary>
		JsonObject VeteranData(PlayerRecord pPlayer, PlayerRecord pViewer)
		{
			int iTrained;
			m_lTrained.TryGetValue(pPlayer.m_iId, out iTrained);
			return new JsonObject
			{
				["id"] = pPlayer.m_iId,
				["name"] = pPlayer.Name,
				["clan_id"] = pPlayer.ClanId,
				["clan_name"] = Json.ToText(pPlayer.m_pInfo["clan_name"]) ?? string.Empty,
				["clan_logo_path"] = Json.ToText(pPlayer.m_pInfo["clan_logo_path"]) ?? string.Empty,
				["chat_role"] = ChatRole(pPlayer),
				["recruits_trained"] = iTrained,
				["completed_count"] = QuestsDone(pPlayer).Count(kvp => kvp.Value),
				["requested"] = pViewer != null && m_lPending.Any(r => r.m_sType == VETERAN_REQUEST && r.m_iFrom == pViewer.m_iId && r.m_iTo == pPlayer.m_iId),
			};
		}

		/// <summary>
		/// The other players of a kind, named like the text when one is given: the veterans, or the
		/// newcomers (no veteran yet).
		/// </summary>
		Reply VeteranList(Request pRequest, bool bVeterans)
		{
			PlayerRecord pMe = ByCtag(pRequest);
			string sName = pRequest.Get("player_name", string.Empty);
			JsonArray pList = new JsonArray();
			foreach (PlayerRecord pOther in m_pState.m_lPlayers.Values.Where(o => o != pMe && o.Name.IndexOf(sName, System.StringComparison.OrdinalIgnoreCase) >= 0))
			{
				if (bVeterans ? Rank(ChatRole(pOther)) >= 0 : ChatRole(pOther) == ROLE_NEWCOMER)
					pList.Add(VeteranData(pOther, pMe));
			}
			return Ok(pList);
		}

		/// <summary>
		/// A newcomer asks a veteran to train him, or a veteran offers a newcomer to train him;
		/// refused between other roles.
		/// </summary>
		Reply VeteranRequest(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				PlayerRecord pOther = m_pState.Find(pRequest.GetInt("recipient_id"));
				if (pOther == null || Recruit(p, pOther) == null)
					return Fail("ERROR_ACTION_NOT_ALLOWED");
				AddPending(VETERAN_REQUEST, p.m_iId, pOther.m_iId);
				return OkMsg();
			});
		}

		/// <summary>The newcomer of a newcomer and a veteran, null for other roles.</summary>
		PlayerRecord Recruit(PlayerRecord pOne, PlayerRecord pOther)
		{
			if (ChatRole(pOne) == ROLE_NEWCOMER && Rank(ChatRole(pOther)) >= 0)
				return pOne;
			return ChatRole(pOther) == ROLE_NEWCOMER && Rank(ChatRole(pOne)) >= 0 ? pOther : null;
		}

		/// <summary>
		/// The one asked takes a veteran request (accept 1): the newcomer becomes the veteran's
		/// recruit and his other requests are dropped; or turns it down (0). The answer holds the
		/// caller's player save.
		/// </summary>
		Reply AcceptVeteranRequest(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				PendingRequestRecord pLink = m_lPending.FirstOrDefault(r => r.m_iId == pRequest.GetInt("request_id") && r.m_sType == VETERAN_REQUEST && r.m_iTo == p.m_iId);
				if (pLink == null)
					return Fail(NO_DATA);
				m_lPending.Remove(pLink);
				PlayerRecord pOther = m_pState.Find(pLink.m_iFrom);
				PlayerRecord pRecruit = pOther != null ? Recruit(p, pOther) : null;
				if (pRequest.GetInt("accept", 0) == 1)
				{
					if (pRecruit == null)
						return Fail("ERROR_ACTION_NOT_ALLOWED");
					m_lMentors[pRecruit.m_iId] = (pRecruit == p ? pOther : p).m_iId;
					pRecruit.m_pInfo["chat_role"] = ROLE_TRAINEE;
					m_lPending.RemoveAll(r => r.m_sType == VETERAN_REQUEST && (r.m_iFrom == pRecruit.m_iId || r.m_iTo == pRecruit.m_iId));
				}
				return Ok(new JsonObject { ["player_save"] = VeteranData(p, null) });
			});
		}

		/// <summary>The recruit leaves his veteran (or is let go): a newcomer again.</summary>
		Reply EndTraining(int iRecruit)
		{
			PlayerRecord pRecruit = m_pState.Find(iRecruit);
			if (pRecruit == null || !m_lMentors.Remove(iRecruit))
				return Fail(NO_DATA);
			m_lGraduated.Remove(iRecruit);
			pRecruit.m_pInfo["chat_role"] = ROLE_NEWCOMER;
			return OkMsg();
		}

		/// <summary>
		/// A recruit's veteran and whether he may collect his graduation (for the recruit), or the
		/// veteran himself and whether his next rank is his to collect.
		/// </summary>
		Reply VeteranProfile(PlayerRecord pPlayer, bool bRecruit)
		{
			int iMentor;
			PlayerRecord pShown = !bRecruit ? pPlayer : m_lMentors.TryGetValue(pPlayer.m_iId, out iMentor) ? m_pState.Find(iMentor) : null;
			if (pShown == null)
				return Fail(NO_DATA);
			return Ok(new JsonObject { ["player_data"] = VeteranData(pShown, null), ["graduated"] = bRecruit ? m_lGraduated.Contains(pPlayer.m_iId) : NextRank(pPlayer) != null });
		}

		/// <summary>The veteran's next rank (VeteranSystemConfigs' Veteran) when he trained its recruits, or null.</summary>
		XmlNode NextRank(PlayerRecord pVeteran)
		{
			int iRank = Rank(ChatRole(pVeteran));
			int iTrained;
			m_lTrained.TryGetValue(pVeteran.m_iId, out iTrained);
			XmlNode pNext = VeteranRank(iRank + 1);
			return iRank >= 0 && iRank + 1 < VETERAN_RANKS.Length && pNext != null
				&& iTrained >= int.Parse(pNext["RecruitsTrainned"].Attributes["count"].Value) ? pNext : null;
		}

		XmlNode VeteranRank(int iLevel)
		{
			return XmlEntries("VeteranSystemConfigs.xml").FirstOrDefault(n => n.Name == "Veteran" && Attribute(n, "level") == iLevel.ToString());
		}

		/// <summary>The veteran graduates his recruit once the recruit's base does every quest.</summary>
		Reply Graduate(Request pRequest)
		{
			PlayerRecord pRecruit = m_pState.Find(pRequest.GetInt("recruit_id"));
			int iMentor;
			bool bDone = pRecruit != null && m_lMentors.TryGetValue(pRecruit.m_iId, out iMentor) && iMentor == pRequest.GetInt("player_id") && HasStation(pRecruit);
			if (bDone)
				m_lGraduated.Add(pRecruit.m_iId);
			return Ok(JsonValue.Create(bDone));
		}

		/// <summary>
		/// A graduated recruit collects his graduation (the rewards of the first Veteran level): he
		/// is a veteran now, one more his veteran trained.
		/// </summary>
		Reply CollectGraduation(Request pRequest)
		{
			PlayerRecord pRecruit = m_pState.Find(pRequest.GetInt("recruit_id"));
			if (pRecruit == null || !m_lGraduated.Remove(pRecruit.m_iId))
				return Ok(new JsonObject { ["all_collected"] = true });
			int iMentor = m_lMentors[pRecruit.m_iId];
			m_lMentors.Remove(pRecruit.m_iId);
			m_lTrained[iMentor] = m_lTrained.GetValueOrDefault(iMentor) + 1;
			GrantRewards(pRecruit, XmlRewards(VeteranRank(0)));
			pRecruit.m_pInfo["chat_role"] = VETERAN_RANKS[0];
			return Ok(new JsonObject { ["all_collected"] = false });
		}

		/// <summary>A veteran who trained his next rank's recruits collects its rewards and rises to it.</summary>
		Reply CollectRank(Request pRequest)
		{
			PlayerRecord pVeteran = m_pState.Find(pRequest.GetInt("veteran_id"));
			XmlNode pNext = pVeteran != null ? NextRank(pVeteran) : null;
			if (pNext == null)
				return Ok(new JsonObject { ["all_collected"] = true });
			GrantRewards(pVeteran, XmlRewards(pNext));
			pVeteran.m_pInfo["chat_role"] = VETERAN_RANKS[Rank(ChatRole(pVeteran)) + 1];
			return Ok(new JsonObject { ["all_collected"] = false });
		}
	}
}
