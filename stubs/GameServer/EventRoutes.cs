// Stands in for the game's web service: its game events. The events are the stand-in's own
// (Events.json, one of each kind the client handles); the command line chooses the one that runs
// (GameServer --event=TYPE), from the server's start for its days on the server's clock. While a
// boss event runs a find match meets the event's boss mission, and the boss battles' scores rank
// the event's leaderboard; while a warlord event runs the clan wars have the blitz rules, and the
// war battles' points rank the clans on it; when the event ends each ranked player (in a
// tournament or a warlord event, each member of the ranked clans) gets the reward of his rank in
// his player info (event_json_data), to collect once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml;

namespace GameServer
{
	public partial class Routes
	{
		/// <summary>The running event (its Events.json entry), or null; its start and end (Unix seconds).</summary>
		JsonObject m_pEvent;
		long m_lEventStart;
		long m_lEventEnd;
		bool m_bEventOver;
		/// <summary>The event's score of each player who fought its boss (a warlord event: of each clan).</summary>
		Dictionary<int, int> m_lEventScores = new Dictionary<int, int>();

		/// <summary>
		/// The event the command line chose, while it runs (started at the first ask); once its end
		/// is past it pays its rewards, once, and none runs.
		/// </summary>
		JsonObject RunningEvent()
		{
			if (m_pEvent == null && m_pState.m_sEvent != null && !m_bEventOver)
			{
				m_pEvent = EventsFile()["events"].AsArray().OfType<JsonObject>().FirstOrDefault(e => Json.ToText(e["event_type"]) == m_pState.m_sEvent);
				m_lEventStart = ServerState.Now();
				m_lEventEnd = m_lEventStart + Json.ToLong(m_pEvent?["days"], 1) * 86400L;
			}
			if (m_pEvent != null && ServerState.Now() >= m_lEventEnd)
			{
				PayEventRewards();
				m_bEventOver = true;
				m_pEvent = null;
			}
			return m_pEvent;
		}

		static JsonObject EventsFile()
		{
			using (Stream pStream = typeof(Routes).Assembly.GetManifestResourceStream("GameServer.Events.json"))
			using (StreamReader pReader = new StreamReader(pStream))
				return (JsonObject)JsonNode.Parse(pReader.ReadToEnd());
		}

		string EventType()
		{
			return Json.ToText(m_pEvent["event_type"]);
		}

		/// <summary>Whether a warlord event runs: its clan wars have the blitz rules (BlitzFactor, WarTime).</summary>
		bool Warlord()
		{
			return RunningEvent() != null && EventType() == "WARLORD";
		}

		/// <summary>
		/// The factor of the clan war rules: while a warlord event runs the blitz one (EVTWMULT: a
		/// clan is ready for war with the league's pool divided by it, a member may give the day's
		/// donation cap times it), else 1.
		/// </summary>
		int BlitzFactor()
		{
			return Warlord() ? Def("EVTWMULT", 1) : 1;
		}

		/// <summary>A time of the clan wars (seconds): the blitz one of the definitions (sBlitz) while a warlord event runs, else lTime.</summary>
		long WarTime(long lTime, string sBlitz)
		{
			return Warlord() ? Def(sBlitz, 0) : lTime;
		}

		/// <summary>Whether a worker-off event runs (its worker_price_factor prices the shop's workers).</summary>
		bool WorkerOff()
		{
			return RunningEvent() != null && EventType() == "WORKER_OFF";
		}

		/// <summary>requestEventData: the running event as GameEventsManager.CheckEventResponse reads it.</summary>
		Reply EventData(Request pRequest)
		{
			if (RunningEvent() == null)
				return Fail(NO_DATA);
			return Ok(new JsonObject
			{
				["event_data"] = new JsonObject
				{
					["id"] = Json.Copy(m_pEvent["id"]),
					["event_type"] = EventType(),
					["start_date"] = m_lEventStart,
					["end_date"] = m_lEventEnd,
					["json_data"] = Json.Copy(m_pEvent["json_data"]),
				},
			});
		}

		/// <summary>
		/// RequestConfigFile: the game's data file; the shop as the server serves it (ServedShop).
		/// </summary>
		Reply EventConfigFile(Request pRequest)
		{
			Reply pReply = ConfigFile(pRequest);
			string sShop = Json.ToText(pReply.m_pResult["content"]);
			if (Path.GetFileName(pRequest.Get("file", string.Empty)) == "ShoppingInfo.xml" && sShop != NO_DATA)
				pReply.m_pResult["content"] = ServedShop(sShop);
			return pReply;
		}

		/// <summary>
		/// The shop (ShoppingInfo.xml's text) as the server serves it and prices it (ShopPrice):
		/// while a worker-off event runs, the shop's workers at the event's price factor
		/// (ShoppingInfo's priceFactor, which the shop applies to a worker's price).
		/// </summary>
		string ServedShop(string sShop)
		{
			if (!WorkerOff())
				return sShop;
			XmlDocument pDoc = new XmlDocument();
			pDoc.LoadXml(sShop);
			foreach (XmlElement pItem in pDoc.GetElementsByTagName("Item"))
				if (pItem.GetAttribute("type") == "Worker")
					pItem.SetAttribute("priceFactor", Json.ToText(m_pEvent["worker_price_factor"]));
			return pDoc.OuterXml;
		}

		/// <summary>
		/// The data files' dates (testServer); while a worker-off event runs the shop's is the
		/// event's start, so that a stored copy is taken again.
		/// </summary>
		JsonObject EventFileDates()
		{
			JsonObject pDates = m_pData.FileDates();
			if (WorkerOff() && pDates.ContainsKey("ShoppingInfo.xml"))
				pDates["ShoppingInfo.xml"] = m_lEventStart.ToString();
			return pDates;
		}

		/// <summary>requestSPMission: the boss events' mission has the boss base of Events.json.</summary>
		Reply MissionOrBossBase(PlayerRecord pPlayer, int iLevel)
		{
			Reply pReply = MissionBase(pPlayer, iLevel);
			JsonObject pFile = EventsFile();
			if (pFile["events"].AsArray().Any(e => Json.ToInt(e["boss_level"], -1) == iLevel))
				pReply.m_pResult["base_save"] = Json.ToText(pFile["boss_base"]);
			return pReply;
		}

		/// <summary>
		/// A find match: the event's boss while a boss event runs (unless a given opponent, or the
		/// base tutorial's, is asked for), else an opponent.
		/// </summary>
		Reply OpponentOrBoss(Request pRequest, bool bUseIgnoreList)
		{
			int iWanted = pRequest.GetInt("opponent_id");
			if (iWanted <= 0 && iWanted != TUTORIAL_OPPONENT_REQUEST && RunningEvent() != null && EventType() == "BOSS")
				return Ok(new JsonObject { ["msg"] = "BOSS_FOUND", ["level"] = Json.ToInt(m_pEvent["boss_level"]) });
			return FindOpponent(pRequest, bUseIgnoreList);
		}

		/// <summary>
		/// updatePlayerEventScore: a boss battle of the running event adds its points to the player's
		/// score, the points its summary showed (BattleCalculatorBossEvent, in its float sums): the
		/// damage in percent times the boss base's main hall level + 1, the boss mission's
		/// iBossEventBonus (MissionConfigs, 10 without) and the factor of the medal won
		/// (ScoreEventParamsConfig).
		/// </summary>
		Reply EventScore(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				JsonObject pBattle = Json.Parse(pRequest.Get("json_data")) as JsonObject;
				if (RunningEvent() == null || pBattle == null || Json.ToInt(pBattle["evt"], -1) != Json.ToInt(m_pEvent["id"]))
					return Fail(NO_DATA);
				float fDamage = float.Parse(Json.ToText(pBattle["dmg"]) ?? "0", System.Globalization.CultureInfo.InvariantCulture);
				JsonObject pHall = ((JsonObject)Json.Parse(Json.ToText(EventsFile()["boss_base"]))).Select(b => b.Value).OfType<JsonObject>().First(b => Json.ToText(b["bt"]) == "MainHall");
				System.Xml.Linq.XElement pMission = System.Xml.Linq.XElement.Parse(m_pData.ReadFile("MissionConfigs.xml")).Elements("Mission").First(o => (int)o.Attribute("level") == Json.ToInt(m_pEvent["boss_level"]));
				int iPoints = (int)Math.Ceiling(fDamage * 100 * (Json.ToInt(pHall["lv"]) + 1) * ((int?)pMission.Element("iBossEventBonus") ?? 10) * (float)MedalFactor(Json.ToInt(pBattle["stars"], -1)));
				int iScore;
				m_lEventScores.TryGetValue(p.m_iId, out iScore);
				m_lEventScores[p.m_iId] = iScore + iPoints;
				return OkMsg();
			});
		}

		/// <summary>
		/// A war battle (finished) while a warlord event runs adds to the attacker's clan the points
		/// its summary showed (BattleHudController, ClanWarVictoryPopup and ClanWarDefeatPopup):
		/// WarlordRewardsConfig's bonusMult × (the defender's level + 1) × the damage in percent,
		/// rounded as Mathf.RoundToInt does.
		/// </summary>
		void WarlordPoints(PlayerRecord pAttacker, PlayerRecord pDefender, JsonObject pLog)
		{
			if (!Warlord())
				return;
			float fDamage = float.Parse(Json.ToText(pLog["fDamagedPercentage"]) ?? "0", System.Globalization.CultureInfo.InvariantCulture);
			int iPoints = ((int?)WarlordRewards().Attribute("bonusMult") ?? 1) * (pDefender.GetInt("level") + 1) * (int)Math.Round(fDamage * 100f);
			m_lEventScores[pAttacker.ClanId] = m_lEventScores.GetValueOrDefault(pAttacker.ClanId) + iPoints;
		}

		System.Xml.Linq.XElement WarlordRewards()
		{
			return System.Xml.Linq.XElement.Parse(m_pData.ReadFile("WarlordRewardsConfig.xml"));
		}

		/// <summary>The reward factor of a medal (MEDAL: -1 none, 0 bronze, 1 silver, 2 gold), 1 when the data has none.</summary>
		double MedalFactor(int iMedal)
		{
			string[] vMedals = { "Bronze", "Silver", "Gold" };
			XmlDocument pDoc = new XmlDocument();
			pDoc.LoadXml(m_pData.ReadFile("ScoreEventParamsConfig.xml"));
			foreach (XmlElement pFactor in pDoc.GetElementsByTagName("MedalFactor"))
				if (iMedal >= 0 && iMedal < vMedals.Length && pFactor.GetAttribute("medal") == vMedals[iMedal])
					return double.Parse(pFactor.GetAttribute("value"), System.Globalization.CultureInfo.InvariantCulture);
			return 1.0;
		}

		/// <summary>The event's players (a warlord event: clans) by score, best first.</summary>
		List<KeyValuePair<int, int>> EventRanking()
		{
			return m_lEventScores.OrderByDescending(kvp => kvp.Value).ThenBy(kvp => kvp.Key).ToList();
		}

		/// <summary>
		/// The crystals of a rank: a tournament's clan prize (EVT_TC, the lowest league's, where every
		/// clan is), a warlord event's clan reward (WarlordRewardsConfig), else the event's rewards.
		/// </summary>
		int RankReward(int iRank)
		{
			if (EventType() == "WARLORD")
				return (int?)WarlordRewards().Elements("Reward").FirstOrDefault(r => (int)r.Attribute("rank") == iRank)?.Attribute("value") ?? 0;
			JsonArray pRewards = EventType() == "TOURNAMENT" ? (GameData.ServerDefs()["EVT_TC"] as JsonArray)?[LOWEST_LEAGUE - 1] as JsonArray : m_pEvent["rewards"] as JsonArray;
			return pRewards != null && iRank <= pRewards.Count ? Json.ToInt(pRewards[iRank - 1]) : 0;
		}

		/// <summary>
		/// requestEventLeaderboard: the ranked players of the running event as EventLeaderboardPopup
		/// reads them, from the offset or (player_id given) from that player's row; a warlord event's
		/// rows are clans (their name and badge shown), the caller's clan's with his id.
		/// </summary>
		Reply EventLeaderboard(Request pRequest)
		{
			JsonArray pList = new JsonArray();
			if (RunningEvent() == null || pRequest.GetInt("event_id") != Json.ToInt(m_pEvent["id"]))
				return OkJsonText(pList);
			List<KeyValuePair<int, int>> lRanking = EventRanking();
			bool bClans = EventType() == "WARLORD";
			PlayerRecord pCaller = ByCtag(pRequest);
			int iOffset = Math.Max(0, pRequest.GetInt("offset", 0));
			int iMe = lRanking.FindIndex(kvp => kvp.Key == (bClans ? m_pState.Find(pRequest.GetInt("player_id"))?.ClanId : pRequest.GetInt("player_id")));
			if (iMe >= 0)
				iOffset = iMe;
			for (int i = iOffset; i < lRanking.Count && pList.Count < Math.Max(1, pRequest.GetInt("limit", 50)); i++)
			{
				PlayerRecord pPlayer = bClans ? (pCaller != null && pCaller.ClanId == lRanking[i].Key ? pCaller : null) : m_pState.Find(lRanking[i].Key);
				ClanRecord pClan = Clan(lRanking[i].Key);
				pList.Add(new JsonObject
				{
					["reward"] = RankReward(i + 1),
					["player_data"] = new JsonObject
					{
						["rank"] = i + 1,
						["player_id"] = pPlayer != null ? pPlayer.m_iId : -1,
						["player_name"] = bClans ? string.Empty : pPlayer.Name,
						["clan_name"] = bClans ? Name(pClan) : Json.ToText(pPlayer.m_pInfo["clan_name"]) ?? string.Empty,
						["clan_logo_path"] = bClans ? Logo(pClan) : Json.ToText(pPlayer.m_pInfo["clan_logo_path"]) ?? string.Empty,
						["total_score"] = lRanking[i].Value,
					},
				});
			}
			return OkJsonText(pList);
		}

		/// <summary>
		/// The end of the event: each ranked player's reward ("t" type, "rv" crystals, "evt" event,
		/// "pos" rank, as GameEventsManager.HasRewardToCollect reads them); in a tournament the
		/// members of the best clans by trophies, in a warlord event those of the clans ranked by
		/// points, share their clan's reward (RankReward).
		/// </summary>
		void PayEventRewards()
		{
			// (player, rank, crystals)
			List<Tuple<int, int, int>> lPaid = new List<Tuple<int, int, int>>();
			if (EventType() == "TOURNAMENT" || EventType() == "WARLORD")
			{
				List<ClanRecord> lClans = EventType() == "WARLORD" ? EventRanking().Select(kvp => Clan(kvp.Key) ?? new ClanRecord()).ToList() : m_pState.m_lClans.Values.OrderByDescending(ClanTrophies).ThenBy(c => c.m_iId).ToList();
				for (int iRank = 1, iReward; iRank <= lClans.Count && (iReward = RankReward(iRank)) > 0; iRank++)
					foreach (int iMember in lClans[iRank - 1].m_lMembers)
						lPaid.Add(Tuple.Create(iMember, iRank, iReward / lClans[iRank - 1].m_lMembers.Count));
			}
			else
			{
				List<KeyValuePair<int, int>> lRanking = EventRanking();
				for (int i = 0; i < lRanking.Count; i++)
					lPaid.Add(Tuple.Create(lRanking[i].Key, i + 1, RankReward(i + 1)));
			}
			foreach (Tuple<int, int, int> pPaid in lPaid)
			{
				PlayerRecord pPlayer = m_pState.Find(pPaid.Item1);
				if (pPlayer == null)
					continue;
				JsonArray pRewards = Json.Parse(Json.ToText(pPlayer.m_pInfo["event_json_data"])) as JsonArray ?? new JsonArray();
				pRewards.Add(new JsonObject { ["t"] = EventType(), ["rv"] = pPaid.Item3, ["evt"] = Json.Copy(m_pEvent["id"]), ["pos"] = pPaid.Item2 });
				pPlayer.m_pInfo["event_json_data"] = pRewards.ToJsonString(Json.Options);
			}
		}

		/// <summary>
		/// collectEventReward: the player's reward of that event, once: it leaves his event data and its
		/// crystals go to his balance.
		/// </summary>
		Reply CollectEventReward(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				RunningEvent();
				JsonArray pRewards = Json.Parse(Json.ToText(p.m_pInfo["event_json_data"])) as JsonArray ?? new JsonArray();
				JsonNode pReward = pRewards.FirstOrDefault(r => Json.ToInt(r["evt"], -1) == pRequest.GetInt("event_id"));
				if (pReward == null)
					return Fail(NO_DATA);
				pRewards.Remove(pReward);
				p.m_pInfo["event_json_data"] = pRewards.ToJsonString(Json.Options);
				p.SetInt("preemium_coins", p.GetInt("preemium_coins") + Json.ToInt(pReward["rv"]));
				return OkBalance(p);
			});
		}
	}
}
