// Stands in for the game's web service: achievements, daily quests, login and online rewards,
// promotions and the reward center, kept per player from the game's own data files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml;

namespace GameServer
{
	/// <summary>
	/// A player's rewards that live on the server only: the day's quests, the day the current
	/// daily login reward was handed out, the online reward reached and its seconds online, the
	/// rewards waiting in his reward center, the promotions collected.
	/// </summary>
	public class PlayerRewards
	{
		/// <summary>Entries as RewardCenterItemData reads them (id, reward_json, data, expiration).</summary>
		public List<JsonObject> m_lPending = new List<JsonObject>();
		public HashSet<long> m_lPromotionsCollected = new HashSet<long>();
		public long m_lQuestDay = -1;
		public List<JsonObject> m_lQuests = new List<JsonObject>();
		public long m_lDailyBonusDay = -1;
		public long m_lOnlineDay = -1;
		public int m_iOnlineLevel;
		public float m_fOnlineProgress;
	}

	public partial class Routes
	{
		readonly Dictionary<int, PlayerRewards> m_lRewards = new Dictionary<int, PlayerRewards>();
		int m_iNextRewardId = 1;
		/// <summary>The month (year * 12 + month) whose tournament is running; -1 before the first look.</summary>
		long m_lTournamentMonth = -1;

		PlayerRewards RewardsOf(PlayerRecord pPlayer)
		{
			PlayerRewards pRewards;
			if (!m_lRewards.TryGetValue(pPlayer.m_iId, out pRewards))
				m_lRewards[pPlayer.m_iId] = pRewards = new PlayerRewards();
			return pRewards;
		}

		/// <summary>The UTC day number of a Unix time.</summary>
		static long Day(long lUnix)
		{
			return lUnix / 86400L;
		}

		#region Reward data
		/// <summary>
		/// The &lt;Reward name amount/&gt; children of a node: a resource (Thorium, Nano, Cash), a unit
		/// or a hero name with its amount.
		/// </summary>
		static List<KeyValuePair<string, int>> XmlRewards(XmlNode pNode)
		{
			List<KeyValuePair<string, int>> lRewards = new List<KeyValuePair<string, int>>();
			foreach (XmlNode pChild in pNode.ChildNodes)
			{
				if (pChild.NodeType != XmlNodeType.Element || pChild.Attributes["name"] == null)
					continue;
				int iAmount;
				int.TryParse(pChild.Attributes["amount"] != null ? pChild.Attributes["amount"].Value : "0", out iAmount);
				lRewards.Add(new KeyValuePair<string, int>(pChild.Attributes["name"].Value, iAmount));
			}
			return lRewards;
		}

		/// <summary>The element children of a data file's root, null when the file is missing.</summary>
		List<XmlNode> XmlEntries(string sFile)
		{
			string sXml = m_pData.ReadFile(sFile);
			if (string.IsNullOrEmpty(sXml))
				return null;
			XmlDocument pDoc = new XmlDocument();
			pDoc.LoadXml(sXml.TrimStart('\uFEFF'));
			return pDoc.DocumentElement.ChildNodes.Cast<XmlNode>().Where(n => n.NodeType == XmlNodeType.Element).ToList();
		}

		static string Attribute(XmlNode pNode, string sName)
		{
			return pNode.Attributes[sName] != null ? pNode.Attributes[sName].Value : null;
		}

		/// <summary>
		/// Adds the resource rewards to the balances (Thorium to gold, Nano to elixir, Cash to
		/// preemium_coins), up to the storages the client sends (pCaps); units and heroes are the
		/// client's to add.
		/// </summary>
		void GrantRewards(PlayerRecord pPlayer, IEnumerable<KeyValuePair<string, int>> lRewards, JsonObject pCaps = null)
		{
			foreach (KeyValuePair<string, int> kvp in lRewards)
				GrantResource(pPlayer, kvp.Key == "Cash" ? 0 : kvp.Key == "Thorium" ? 1 : kvp.Key == "Nano" ? 2 : -1, kvp.Value, pCaps);
		}

		/// <summary>
		/// Adds rewards as LoginRewardInfo reads them ({"type": "crystal", "gold" or "elixir",
		/// "data": the amount}) to the balances.
		/// </summary>
		void GrantRewards(PlayerRecord pPlayer, JsonArray vRewards)
		{
			foreach (JsonNode pReward in vRewards ?? new JsonArray())
			{
				string sType = Json.ToText(pReward["type"]);
				GrantResource(pPlayer, sType == "crystal" ? 0 : sType == "gold" ? 1 : sType == "elixir" ? 2 : -1, Json.ToInt(pReward["data"], 0), null);
			}
		}
		#endregion

		#region Achievements
		/// <summary>
		/// An achievement's definition from AchievementConfig (a JSON list: id, total, reward_type
		/// 0 gems, 1 thorium, 2 oil, reward_value); null for an unknown id.
		/// </summary>
		JsonObject AchievementDef(string sId)
		{
			JsonArray pList = Json.Parse(m_pData.ReadFile("AchievementConfig.xml")) as JsonArray;
			if (pList == null)
				return null;
			foreach (JsonNode pNode in pList)
			{
				if (pNode is JsonObject pDef && Json.ToText(pDef["id"]) == sId)
					return pDef;
			}
			return null;
		}

		bool IsAchievementComplete(PlayerRecord pPlayer, string sId)
		{
			JsonObject pDef = AchievementDef(sId);
			int iProgress;
			return pDef != null && pPlayer.m_lAchievements.TryGetValue(sId, out iProgress) && iProgress >= Json.ToInt(pDef["total"], int.MaxValue);
		}

		Reply Achievements(PlayerRecord pPlayer)
		{
			if (pPlayer.m_lAchievements.Count == 0)
				return Fail(NO_DATA);
			JsonArray pList = new JsonArray();
			foreach (KeyValuePair<string, int> kvp in pPlayer.m_lAchievements)
			{
				bool bCollected = pPlayer.m_lCollectedAchievements.Contains(kvp.Key);
				pList.Add(new JsonObject
				{
					["id"] = kvp.Key,
					["progress"] = kvp.Value,
					["complete"] = IsAchievementComplete(pPlayer, kvp.Key) ? "True" : "False",
					["collected"] = bCollected ? "1" : "0",
				});
			}
			return Ok(pList);
		}

		/// <summary>
		/// Grants a completed achievement's reward once: gems, or thorium and oil up to the storage
		/// the client sends in "data" (mg, me).
		/// </summary>
		Reply CollectAchievement(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				string sId = pRequest.Get("achieve_id", "-1");
				MergeAchievements(p, pRequest.Get("achieves"));
				if (!IsAchievementComplete(p, sId) || p.m_lCollectedAchievements.Contains(sId))
					return Fail("ERROR_ACTION_NOT_ALLOWED");
				JsonObject pDef = AchievementDef(sId);
				JsonObject pCaps = Json.Parse(pRequest.Get("data")) as JsonObject;
				GrantResource(p, Json.ToInt(pDef["reward_type"], -1), Json.ToInt(pDef["reward_value"], 0), pCaps);
				p.m_lCollectedAchievements.Add(sId);
				return Ok(Balance(p, new JsonObject { ["msg"] = SUCCESS, ["achieve_id"] = sId }));
			});
		}

		/// <summary>
		/// Adds an amount of 0 gems (preemium_coins), 1 thorium (gold, capped by "mg") or 2 oil
		/// (elixir, capped by "me"); without those caps, by the storage of his saved base, as the
		/// game caps what it shows.
		/// </summary>
		void GrantResource(PlayerRecord pPlayer, int iType, int iAmount, JsonObject pCaps)
		{
			string sKey = iType == 0 ? "preemium_coins" : iType == 1 ? "gold" : iType == 2 ? "elixir" : null;
			if (sKey == null)
				return;
			int iValue = pPlayer.GetInt(sKey) + iAmount;
			string sCap = iType == 1 ? "mg" : iType == 2 ? "me" : null;
			if (sCap != null)
				iValue = Math.Min(iValue, Math.Max(pPlayer.GetInt(sKey), pCaps != null && pCaps.ContainsKey(sCap) ? Json.ToInt(pCaps[sCap], iValue) : Storage(pPlayer, sKey)));
			pPlayer.SetInt(sKey, iValue);
		}
		#endregion

		#region Login rewards
		/// <summary>
		/// At login, on a new UTC day, hands out the next daily login reward (DailyReward's days in
		/// turn, back to the first after the last): {"id": day, "co": false}. A day not collected is
		/// handed out again.
		/// </summary>
		void RollDailyBonus(PlayerRecord pPlayer)
		{
			PlayerRewards pRewards = RewardsOf(pPlayer);
			long lToday = Day(ServerState.Now());
			if (pRewards.m_lDailyBonusDay == lToday)
				return;
			List<XmlNode> lDays = XmlEntries("DailyReward.xml");
			if (lDays == null || lDays.Count == 0)
				return;
			JsonObject pBonus = Json.Parse(Json.ToText(pPlayer.m_pInfo["daily_bonus"])) as JsonObject;
			int iDay = 1;
			if (pBonus != null)
			{
				iDay = Math.Max(1, Json.ToInt(pBonus["id"], 0));
				if (Json.ToBool(pBonus["co"]))
					iDay = iDay % lDays.Count + 1;
			}
			pRewards.m_lDailyBonusDay = lToday;
			pPlayer.m_pInfo["daily_bonus"] = new JsonObject { ["id"] = iDay, ["co"] = false }.ToJsonString(Json.Options);
		}

		/// <summary>
		/// A login reward collected ("data": {"id", "co": true, "gr"}): the daily reward handed out
		/// at login, or the time reward whose window is open now, each once; its resources are
		/// added to the balances, up to the storages sent ("storages": mg, me).
		/// </summary>
		Reply UpdateBonus(Request pRequest, string sKey)
		{
			return WithMe(pRequest, p =>
			{
				string sData = pRequest.Get("data", string.Empty);
				JsonObject pData = Json.Parse(sData) as JsonObject;
				JsonObject pOld = Json.Parse(Json.ToText(p.m_pInfo[sKey])) as JsonObject;
				int iId = pData != null ? Json.ToInt(pData["id"], -1) : -1;
				bool bClaimed = pOld != null && Json.ToInt(pOld["id"], -1) == iId && Json.ToBool(pOld["co"]);
				XmlNode pReward = null;
				if (sKey == "daily_bonus")
				{
					if (pOld != null && Json.ToInt(pOld["id"], -1) == iId)
						pReward = (XmlEntries("DailyReward.xml") ?? new List<XmlNode>()).FirstOrDefault(n => Attribute(n, "id") == iId.ToString());
				}
				else
				{
					pReward = (XmlEntries("TimeReward.xml") ?? new List<XmlNode>()).FirstOrDefault(n => Attribute(n, "id") == iId.ToString() && IsTimeRewardOpen(n, DateTimeOffset.FromUnixTimeSeconds(ServerState.Now()).UtcDateTime));
				}
				if (pReward == null || bClaimed || pData == null || !Json.ToBool(pData["co"]))
					return Fail("ERROR_ACTION_NOT_ALLOWED");
				GrantRewards(p, XmlRewards(pReward), Json.Parse(pRequest.Get("storages")) as JsonObject);
				p.m_pInfo[sKey] = sData;
				JsonObject pResult = Balance(p, new JsonObject { ["msg"] = SUCCESS });
				pResult["group"] = Json.ToInt(pData["gr"], -1);
				return Ok(pResult);
			});
		}

		/// <summary>A time reward's window (day of the week, start and end H:M:S) holds the time.</summary>
		static bool IsTimeRewardOpen(XmlNode pEvent, DateTime pNow)
		{
			DayOfWeek eDay;
			TimeSpan pStart, pEnd;
			if (!Enum.TryParse(Attribute(pEvent, "day"), out eDay) || !TimeSpan.TryParse(Attribute(pEvent, "start"), out pStart) || !TimeSpan.TryParse(Attribute(pEvent, "end"), out pEnd))
				return false;
			TimeSpan pTime = new TimeSpan(pNow.Hour, pNow.Minute, pNow.Second);
			return pNow.DayOfWeek == eDay && pTime >= pStart && pTime <= pEnd;
		}
		#endregion

		#region Daily quests
		/// <summary>
		/// The quests the server hands out, one of each kind the game has (its Quest* delegate
		/// classes): the delegate class, its parameter, its goal and its reward ({"type", "data"}
		/// as LoginRewardInfo reads it). The first three are those a new base can do.
		/// </summary>
		static readonly object[][] QUESTS =
		{
			new object[] { "QuestResourceCollect", "Thorium", 500, "crystal", "5" },
			new object[] { "QuestTrainArmy", "ENEMY_BEETLE", 10, "gold", "500" },
			new object[] { "QuestUpgradeBuilding", "ExtractorThorium", 1, "elixir", "500" },
			new object[] { "QuestResourceCollect", "Nano", 500, "crystal", "5" },
			new object[] { "QuestResourceSpend", "Thorium", 1000, "elixir", "500" },
			new object[] { "QuestResourceSteal", "Nano", 1000, "crystal", "10" },
			new object[] { "QuestWinBattle", null, 2, "gold", "1000" },
			new object[] { "QuestStartAttack", "Hero", 3, "elixir", "1000" },
			new object[] { "QuestRemoveTrash", null, 2, "crystal", "5" },
			new object[] { "QuestWorker", null, 2, "gold", "500" },
			new object[] { "QuestRequestArmy", "UNIT", 1, "crystal", "5" },
			new object[] { "QuestDonateArmy", "UNIT", 5, "gold", "1000" },
			new object[] { "QuestDonateTrophy", null, 10, "elixir", "1000" },
			new object[] { "QuestJoinClan", null, 1, "crystal", "10" },
			new object[] { "QuestKillTarget", "MainHall", 3, "gold", "1000" },
			new object[] { "QuestLevelUpHero", "HERO_MAXIMUS", 1, "crystal", "10" },
			new object[] { "QuestCollectPowerup", null, 2, "elixir", "500" },
			new object[] { "QuestCompleteMission", null, 1, "crystal", "10" },
		};

		/// <summary>The last quest of each day asks to finish the others.</summary>
		static readonly object[] FINISH_QUEST = { "QuestFinishQuest", null, 3, "crystal", "10" };

		/// <summary>
		/// The player's quests of today, made anew on a new day: on his first day the first three
		/// of QUESTS, on any other three drawn from them (the same for a player and a day); then
		/// the finish-all quest.
		/// </summary>
		List<JsonObject> TodaysQuests(PlayerRecord pPlayer)
		{
			PlayerRewards pRewards = RewardsOf(pPlayer);
			long lToday = Day(ServerState.Now());
			if (pRewards.m_lQuestDay != lToday)
			{
				pRewards.m_lQuestDay = lToday;
				pRewards.m_lQuests.Clear();
				List<object[]> lQuests = QUESTS.Take(3).ToList();
				if (Day(Json.ToLong(pPlayer.m_pInfo["first_login"], 0)) != lToday)
				{
					Random pRandom = new Random((int)(lToday * 31 + pPlayer.m_iId));
					lQuests = QUESTS.OrderBy(q => pRandom.Next()).Take(3).ToList();
				}
				lQuests.Add(FINISH_QUEST);
				for (int i = 0; i < lQuests.Count; i++)
				{
					JsonObject pQuest = new JsonObject
					{
						["quest_type"] = (string)lQuests[i][0],
						["id"] = lToday * 10 + i,
						["quest_id"] = i + 1,
						["goal"] = (int)lQuests[i][2],
						["progress"] = 0,
						["collected"] = false,
						["expiration"] = (lToday + 1) * 86400L,
						["rewards"] = new JsonArray(new JsonObject { ["type"] = (string)lQuests[i][3], ["data"] = (string)lQuests[i][4] }),
					};
					if (lQuests[i][1] != null)
						pQuest["quest_param"] = (string)lQuests[i][1];
					pRewards.m_lQuests.Add(pQuest);
				}
			}
			return pRewards.m_lQuests;
		}

		JsonObject Quest(PlayerRecord pPlayer, int iId)
		{
			return TodaysQuests(pPlayer).FirstOrDefault(q => Json.ToInt(q["id"], -1) == iId);
		}

		/// <summary>
		/// A quest's goal is reached; the finish-all quest's progress is the server's: the other
		/// quests reached.
		/// </summary>
		bool IsQuestComplete(PlayerRecord pPlayer, JsonObject pQuest)
		{
			if (Json.ToText(pQuest["quest_type"]) == "QuestFinishQuest")
				pQuest["progress"] = TodaysQuests(pPlayer).Count(q => q != pQuest && IsQuestComplete(pPlayer, q));
			return Json.ToInt(pQuest["progress"], 0) >= Json.ToInt(pQuest["goal"], 0);
		}

		Reply DailyQuests(PlayerRecord pPlayer)
		{
			JsonArray pList = new JsonArray();
			foreach (JsonObject pQuest in TodaysQuests(pPlayer))
			{
				IsQuestComplete(pPlayer, pQuest);
				pList.Add(Json.Copy(pQuest));
			}
			return Ok(new JsonObject { ["quests"] = pList });
		}

		Reply UpdateQuestProgress(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				JsonObject pQuest = Quest(p, pRequest.GetInt("quest_id"));
				if (pQuest == null)
					return Fail("ERROR_ACTION_NOT_ALLOWED");
				pQuest["progress"] = Math.Max(Json.ToInt(pQuest["progress"], 0), pRequest.GetInt("progress", 0));
				return OkMsg();
			});
		}

		/// <summary>A reached quest's reward, once.</summary>
		Reply CollectQuest(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				JsonObject pQuest = Quest(p, pRequest.GetInt("quest_id"));
				if (pQuest == null || Json.ToBool(pQuest["collected"]) || !IsQuestComplete(p, pQuest))
					return Fail("ERROR_ACTION_NOT_ALLOWED");
				GrantRewards(p, (JsonArray)pQuest["rewards"]);
				pQuest["collected"] = true;
				return OkBalance(p);
			});
		}
		#endregion

		#region Online rewards
		/// <summary>
		/// The player's online reward of today (OnlineRewardsConfig's levels in turn, from the first
		/// each UTC day): {"level", "progress": seconds online counted for it}.
		/// </summary>
		JsonObject OnlineState(PlayerRecord pPlayer)
		{
			PlayerRewards pRewards = RewardsOf(pPlayer);
			long lToday = Day(ServerState.Now());
			if (pRewards.m_lOnlineDay != lToday)
			{
				pRewards.m_lOnlineDay = lToday;
				pRewards.m_iOnlineLevel = 0;
				pRewards.m_fOnlineProgress = 0f;
			}
			return new JsonObject { ["level"] = pRewards.m_iOnlineLevel, ["progress"] = pRewards.m_fOnlineProgress };
		}

		XmlNode OnlineReward(int iLevel)
		{
			return (XmlEntries("OnlineRewardsConfig.xml") ?? new List<XmlNode>()).FirstOrDefault(n => Attribute(n, "level") == iLevel.ToString());
		}

		Reply UpdateOnlineProgress(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				OnlineState(p);
				float fProgress;
				if (float.TryParse(pRequest.Get("progress", "0"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fProgress))
					RewardsOf(p).m_fOnlineProgress = Math.Max(RewardsOf(p).m_fOnlineProgress, fProgress);
				return Ok(OnlineState(p));
			});
		}

		/// <summary>
		/// The current online reward once its time is reached: its resources, then the next level
		/// from no time.
		/// </summary>
		Reply CollectOnlineReward(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				OnlineState(p);
				PlayerRewards pRewards = RewardsOf(p);
				XmlNode pReward = OnlineReward(pRewards.m_iOnlineLevel);
				float fTime;
				if (pReward == null || !float.TryParse(Attribute(pReward, "time"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fTime) || pRewards.m_fOnlineProgress < fTime)
					return Fail("ACTION_NOT_ALLOWED");
				GrantRewards(p, XmlRewards(pReward));
				pRewards.m_iOnlineLevel++;
				pRewards.m_fOnlineProgress = 0f;
				JsonObject pResult = Balance(p, OnlineState(p));
				pResult["msg"] = SUCCESS;
				return Ok(pResult);
			});
		}
		#endregion

		#region Reward center
		/// <summary>
		/// Puts a reward in the player's reward center, listed by RequestPlayerPedingRewards and
		/// collected once by ProcessCollectReward: vRewards as LoginRewardInfo reads them
		/// ({"type": "crystal", "gold" or "elixir", "data": the amount}), its text the Lokakit
		/// id whose &lt;Param1&gt;, &lt;Param2&gt;... are vParams, collectable for ever (expiration -1).
		/// The tournament's prizes (SettleTournament) go there.
		/// </summary>
		public void AddPendingReward(PlayerRecord pPlayer, JsonArray vRewards, int iLokakit, string[] vParams)
		{
			JsonArray pParams = new JsonArray();
			foreach (string sParam in vParams)
				pParams.Add(sParam);
			RewardsOf(pPlayer).m_lPending.Add(new JsonObject
			{
				["id"] = m_iNextRewardId++,
				["reward_json"] = vRewards.ToJsonString(Json.Options),
				["data"] = new JsonObject { ["lokakit"] = iLokakit, ["params"] = pParams }.ToJsonString(Json.Options),
				["expiration"] = -1,
			});
		}

		/// <summary>The player's rewards waiting in the reward center.</summary>
		List<JsonObject> PendingRewards(PlayerRecord pPlayer)
		{
			SettleTournament();
			return RewardsOf(pPlayer).m_lPending;
		}

		/// <summary>A waiting reward, once: its resources are added and it is gone.</summary>
		Reply CollectPendingReward(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				JsonObject pReward = PendingRewards(p).FirstOrDefault(r => Json.ToInt(r["id"], -1) == pRequest.GetInt("reward_id", -1));
				if (pReward == null)
					return Fail("ERROR_ACTION_NOT_ALLOWED");
				RewardsOf(p).m_lPending.Remove(pReward);
				GrantRewards(p, Json.Parse(Json.ToText(pReward["reward_json"])) as JsonArray);
				return OkBalance(p);
			});
		}

		/// <summary>
		/// The clans' tournament runs for a month of the server's clock (TournamentScreen counts
		/// down to the first of the next month): once it is over, the first clans of each league as
		/// requestClanLeagueRange ranks them win that league's prizes (EVT_TC, crystals), given to
		/// each of their members in his reward center (text 10800: the rank, the clan).
		/// </summary>
		void SettleTournament()
		{
			DateTime pNow = DateTimeOffset.FromUnixTimeSeconds(ServerState.Now()).UtcDateTime;
			long lMonth = pNow.Year * 12L + pNow.Month;
			if (m_lTournamentMonth < 0)
				m_lTournamentMonth = lMonth;
			if (lMonth <= m_lTournamentMonth)
				return;
			m_lTournamentMonth = lMonth;
			JsonArray pPrizes = (JsonArray)GameData.ServerDefs()["EVT_TC"];
			for (int iLeague = 1; iLeague <= pPrizes.Count; iLeague++)
			{
				JsonArray pLeague = (JsonArray)pPrizes[iLeague - 1];
				JsonArray pRanking = LeagueRange(iLeague, -1, 0, pLeague.Count);
				for (int iRank = 0; iRank < pRanking.Count; iRank++)
				{
					JsonArray pReward = new JsonArray(new JsonObject { ["type"] = "crystal", ["data"] = Json.ToText(pLeague[iRank]) });
					foreach (int iMember in m_pState.m_lClans[Json.ToInt(pRanking[iRank]["id"])].m_lMembers)
						AddPendingReward(m_pState.Find(iMember), (JsonArray)Json.Copy(pReward), 10800, new[] { (iRank + 1).ToString(), Json.ToText(pRanking[iRank]["name"]) });
				}
			}
		}
		#endregion

		#region Promotions
		/// <summary>Crystals to spend in the shop during a promotion's week for its reward.</summary>
		const int PROMOTION_GOAL = 5;

		/// <summary>
		/// The server's promotion, in the entry EventPromotionItemData reads: one a week of its clock
		/// (Monday 0:00 UTC to the next Monday), its id the week's number. It is ready once the
		/// player has spent PROMOTION_GOAL crystals (Pay) during the week; its shortcut opens the
		/// shop's bank; texts Lokakit 10801 (name), 10802 (description); its banner on this server
		/// (no art: not served); its reward is 20 crystals, collected once.
		/// </summary>
		JsonArray Promotions(PlayerRecord pPlayer, Request pRequest)
		{
			// The Unix day 0 was a Thursday.
			long lWeek = (Day(ServerState.Now()) + 3) / 7;
			long lStart = (lWeek * 7 - 3) * 86400L, lEnd = lStart + 7 * 86400L;
			int iSpent = pPlayer.m_lCrystalsSpent.Where(s => s.Key >= lStart && s.Key < lEnd).Sum(s => s.Value);
			return new JsonArray(new JsonObject
			{
				["promotionevent_id"] = lWeek,
				["ready"] = iSpent >= PROMOTION_GOAL,
				["collected"] = RewardsOf(pPlayer).m_lPromotionsCollected.Contains(lWeek),
				["promotion"] = new JsonObject
				{
					["start"] = lStart,
					["end"] = lEnd,
					["action"] = "OpenShop",
					["action_param"] = "Bank",
					["banner_url"] = pRequest.m_sServer + "banners/promotion_%language%.png",
					["name_tid"] = 10801,
					["description_tid"] = 10802,
					["reward_list"] = new JsonArray(new JsonObject { ["type"] = "crystal", ["data"] = "20" }),
				},
			});
		}

		/// <summary>The promotion's reward once it is ready, once; the answer holds the promotions again.</summary>
		Reply CollectPromotion(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				JsonObject pPromotion = (JsonObject)Promotions(p, pRequest)[0];
				long lId = Json.ToLong(pPromotion["promotionevent_id"]);
				if (lId != pRequest.GetInt("promotionevent_id", -1) || !Json.ToBool(pPromotion["ready"]) || Json.ToBool(pPromotion["collected"]))
					return Fail("ACTION_NOT_ALLOWED");
				GrantRewards(p, (JsonArray)pPromotion["promotion"]["reward_list"]);
				RewardsOf(p).m_lPromotionsCollected.Add(lId);
				JsonObject pResult = Balance(p, new JsonObject { ["msg"] = SUCCESS });
				pResult["promotionevent_data"] = Promotions(p, pRequest);
				return Ok(pResult);
			});
		}
		#endregion
	}
}
