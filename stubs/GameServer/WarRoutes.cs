// Stands in for the game's web service: a clan war after its start, that is its enemy list, its
// battles (the points they move, the war's battle log), the members' scores and titles, and at its
// end the winners' prizes and the losers' rewards, each collected once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace GameServer
{
	/// <summary>A battle of a war: its attack log, the attacker's side and the points it moved.</summary>
	public class WarBattleRecord
	{
		public int m_iLogId;
		public int m_iSide;
		public int m_iSugar;
	}

	public partial class Routes
	{
		/// <summary>
		/// The war titles (the client's ClanWarScores.WarTitles_e flags) in the order of the
		/// winners' bonuses (EndWarRewards), with the member's figure each is won by: aggressive
		/// (attacks), the rock (defences held), scorer (sugar won), the target (attacks taken),
		/// recordist (the most sugar of one attack).
		/// </summary>
		static readonly int[] WAR_TITLES = { 1 << 1, 1 << 4, 1 << 2, 1 << 3, 1 << 5 };
		static readonly string[] WAR_TITLE_FIGURES = { "attack_count", "success_defence_count", "sugar_acquired", "defence_count", "best_attack" };

		/// <summary>The losers' reward rows (LoserReward) of the titles, as above, and of the most attacks won.</summary>
		static readonly Dictionary<string, string> LOSER_TITLE_ROWS = new Dictionary<string, string>
		{
			{ "attack_count", "Attacks" }, { "success_defence_count", "Defense" }, { "sugar_acquired", "Sugar" }, { "won_count", "Victories" },
		};

		static int Side(WarRecord pWar, int iClanId)
		{
			return pWar.m_vClans[0] == iClanId ? 0 : 1;
		}

		/// <summary>
		/// The war a battle of the attacker against the defender is part of: the attacker's clan's
		/// war, while it is fought, when he took part from its start and the defender is in the
		/// enemy clan; null otherwise.
		/// </summary>
		WarRecord WarBetween(PlayerRecord pAttacker, PlayerRecord pDefender)
		{
			ClanRecord pClan = pAttacker != null ? Clan(pAttacker.ClanId) : null;
			WarRecord pWar = pClan != null ? ActiveWar(pClan) : null;
			if (pWar == null || pDefender == null || !pWar.m_lParticipants.Contains(pAttacker.m_iId))
				return null;
			return pDefender.ClanId == pWar.m_vClans[1 - Side(pWar, pClan.m_iId)] ? pWar : null;
		}

		/// <summary>
		/// A finished war battle: the sugar it won (its trophy result; lost when negative) moves from
		/// the defender's side's points to the attacker's, no further than the giving side has.
		/// </summary>
		void WarBattle(WarRecord pWar, AttackLogRecord pLog, PlayerRecord pAttacker, int iSugar)
		{
			int iSide = Side(pWar, pAttacker.ClanId);
			iSugar = Math.Clamp(iSugar, -pWar.m_vPoints[iSide], pWar.m_vPoints[1 - iSide]);
			pWar.m_vPoints[iSide] += iSugar;
			pWar.m_vPoints[1 - iSide] -= iSugar;
			pWar.m_lBattles.Add(new WarBattleRecord { m_iLogId = pLog.m_iId, m_iSide = iSide, m_iSugar = iSugar });
		}

		/// <summary>The players of the enemy clan of the caller's war, its members, to attack in it.</summary>
		JsonArray WarEnemyList(PlayerRecord pMe, int iOffset, int iLimit)
		{
			JsonArray pList = new JsonArray();
			ClanRecord pClan = pMe != null ? Clan(pMe.ClanId) : null;
			WarRecord pWar = pClan != null ? ActiveWar(pClan) : null;
			ClanRecord pEnemy = pWar != null ? Clan(pWar.m_vClans[1 - Side(pWar, pClan.m_iId)]) : null;
			if (pEnemy == null)
				return pList;
			foreach (PlayerRecord pOther in pEnemy.m_lMembers.Select(m_pState.Find).Where(o => o != null).Skip(Math.Max(0, iOffset)).Take(Math.Max(1, iLimit)))
			{
				pList.Add(new JsonObject
				{
					["player_id"] = pOther.m_iId,
					["player_name"] = pOther.Name,
					["player_level"] = pOther.GetInt("level", 1),
					["player_trophy"] = pOther.GetInt("throphies"),
					["clan_name"] = Name(pEnemy),
					["guild_at_war"] = true,
					["status"] = 0,
				});
			}
			return pList;
		}

		AttackLogRecord Log(WarBattleRecord pBattle)
		{
			AttackLogRecord pLog;
			return m_pState.m_lLogs.TryGetValue(pBattle.m_iLogId, out pLog) ? pLog : null;
		}

		/// <summary>
		/// The war's battle log as the clan sees it (ClanWarReportInfoItem), newest first: its
		/// members' attacks and the defences of its members, with the sugar each moved.
		/// </summary>
		Reply WarBattleLog(Request pRequest)
		{
			int iClanId = pRequest.GetInt("clan_id");
			WarRecord pWar;
			if (!m_lWars.TryGetValue(pRequest.GetInt("war_id"), out pWar) || !pWar.m_vClans.Contains(iClanId))
				return OkJsonText(new JsonArray());
			JsonArray pList = new JsonArray();
			foreach (WarBattleRecord pBattle in Enumerable.Reverse(pWar.m_lBattles).Skip(Math.Max(0, pRequest.GetInt("offset", 0))).Take(Math.Max(1, pRequest.GetInt("limit", 15))))
			{
				AttackLogRecord pLog = Log(pBattle);
				bool bAttack = pBattle.m_iSide == Side(pWar, iClanId);
				PlayerRecord pAttacker = m_pState.Find(pLog.m_iAttackerId), pDefender = m_pState.Find(pLog.m_iDefenderId);
				pList.Add(new JsonObject
				{
					["id"] = pLog.m_iId,
					["type"] = bAttack ? "ATTACK" : "DEFENCE",
					["stars"] = Json.Copy(pLog.m_pLog["stars"]),
					["damage"] = Json.Copy(pLog.m_pLog["damage"]),
					["friend_name"] = (bAttack ? pAttacker : pDefender).Name,
					["enemy_name"] = (bAttack ? pDefender : pAttacker).Name,
					["friend_sugar"] = pBattle.m_iSugar,
					["time"] = ServerState.Now() - pLog.m_lDate,
					["friend_troops"] = Json.Copy(pLog.m_pLog[bAttack ? "spent_troops" : "spent_troops_defender"]),
					["enemy_troops"] = Json.Copy(pLog.m_pLog[bAttack ? "spent_troops_defender" : "spent_troops"]),
					["hero"] = Json.Copy(pLog.m_pLog["hero"]),
					["replay_path"] = Json.Copy(pLog.m_pLog["replay_path"]),
				});
			}
			return OkJsonText(pList);
		}

		/// <summary>
		/// The members of a side of the war (those in at its start who are still in its clan) with
		/// what its battles made of them: attacks, attacks won, attacks taken, defences held, the
		/// sugar won and the most of one attack; the side's best at each title's figure (above 0)
		/// holds the title (bonus_flag).
		/// </summary>
		List<JsonObject> WarMembers(WarRecord pWar, int iSide)
		{
			List<JsonObject> lMembers = new List<JsonObject>();
			foreach (PlayerRecord pMember in pWar.m_lParticipants.Select(m_pState.Find).Where(p => p != null && p.ClanId == pWar.m_vClans[iSide]))
			{
				List<WarBattleRecord> lAttacks = pWar.m_lBattles.Where(b => Log(b).m_iAttackerId == pMember.m_iId).ToList();
				List<AttackLogRecord> lDefences = pWar.m_lBattles.Select(Log).Where(l => l.m_iDefenderId == pMember.m_iId).ToList();
				int iSugar = Math.Max(0, lAttacks.Sum(b => b.m_iSugar));
				lMembers.Add(new JsonObject
				{
					["id"] = pMember.m_iId,
					["name"] = pMember.Name,
					["attack_count"] = lAttacks.Count,
					["won_count"] = lAttacks.Count(b => Json.ToBool(Log(b).m_pLog["attacker_won"])),
					["defence_count"] = lDefences.Count,
					["success_defence_count"] = lDefences.Count(l => !Json.ToBool(l.m_pLog["attacker_won"])),
					["sugar_acquired"] = iSugar,
					["war_score"] = iSugar,
					["best_attack"] = lAttacks.Select(b => b.m_iSugar).DefaultIfEmpty(0).Max(),
				});
			}
			foreach (JsonObject pMember in lMembers)
			{
				int iFlag = 0;
				for (int i = 0; i < WAR_TITLES.Length; i++)
				{
					if (BestAt(lMembers, WAR_TITLE_FIGURES[i]) == pMember)
						iFlag |= WAR_TITLES[i];
				}
				pMember["bonus_flag"] = iFlag;
				pMember["bonus_medal"] = iFlag;
			}
			return lMembers;
		}

		/// <summary>The member with the highest figure of that key, the first of a tie; null when none is above 0.</summary>
		static JsonObject BestAt(List<JsonObject> lMembers, string sFigure)
		{
			JsonObject pBest = lMembers.OrderByDescending(m => Json.ToInt(m[sFigure])).FirstOrDefault();
			return pBest != null && Json.ToInt(pBest[sFigure]) > 0 ? pBest : null;
		}

		/// <summary>The side that won the war (more points), -1 for a draw.</summary>
		static int WinnerSide(WarRecord pWar)
		{
			return pWar.m_vPoints[0] == pWar.m_vPoints[1] ? -1 : pWar.m_vPoints[0] > pWar.m_vPoints[1] ? 0 : 1;
		}

		/// <summary>A side's result of a war that is over: WINNER, DEFEAT or DRAW.</summary>
		static string WarResult(WarRecord pWar, int iSide)
		{
			int iWinner = WinnerSide(pWar);
			return iWinner == iSide ? "WINNER" : iWinner < 0 ? "DRAW" : "DEFEAT";
		}

		/// <summary>
		/// The members of a side with their prizes, in thorium, once the war is over: on the winning
		/// side each has an equal share of the war's sugar (both banks' wagers, normal_prize) and for
		/// each title he holds its fraction of that share (EndWarRewards, bonus_prize); 0 elsewhere.
		/// </summary>
		JsonArray WarPrizes(WarRecord pWar, int iSide)
		{
			List<JsonObject> lMembers = WarMembers(pWar, iSide);
			bool bWon = ServerState.Now() >= pWar.m_lEnd && WinnerSide(pWar) == iSide;
			int iShare = bWon && lMembers.Count > 0 ? (pWar.m_vWagers[0] + pWar.m_vWagers[1]) / lMembers.Count : 0;
			XElement pBonuses = EndWarRewards().Element("EndWarRewards");
			float[] vBonuses = ((string)pBonuses.Attribute("values")).Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
			JsonArray pList = new JsonArray();
			foreach (JsonObject pMember in lMembers)
			{
				int iBonus = 0;
				for (int i = 0; i < WAR_TITLES.Length; i++)
				{
					if ((Json.ToInt(pMember["bonus_flag"]) & WAR_TITLES[i]) != 0)
						iBonus += (int)(iShare * vBonuses[i]);
				}
				pMember["normal_prize"] = iShare;
				pMember["bonus_prize"] = iBonus;
				pList.Add(pMember);
			}
			return pList;
		}

		XElement EndWarRewards()
		{
			return XElement.Parse(m_pData.ReadFile("EndWarRewardsConfig.xml").TrimStart('\uFEFF'));
		}

		/// <summary>The values of a LoserReward row of EndWarRewardsConfig; none when it has no such row.</summary>
		static int[] LoserReward(XElement pConfig, string sKey)
		{
			XElement pRow = pConfig.Elements("LoserReward").FirstOrDefault(o => (string)o.Attribute("key") == sKey);
			return pRow == null ? new int[0] : ((string)pRow.Attribute("values")).Split(',').Select(int.Parse).ToArray();
		}

		/// <summary>The troops of each type an attack's army (spent_troops, ArmyData's layout) used.</summary>
		static Dictionary<string, int> UsedTroops(AttackLogRecord pLog)
		{
			Dictionary<string, int> lUsed = new Dictionary<string, int>();
			JsonObject pArmy = Json.Parse(Json.ToText(pLog.m_pLog["spent_troops"])) as JsonObject ?? new JsonObject();
			foreach (KeyValuePair<string, JsonNode> kvp in pArmy)
				lUsed[kvp.Key] = (kvp.Value as JsonArray ?? new JsonArray()).Sum(o => Json.ToInt(o["iCount"]));
			return lUsed;
		}

		/// <summary>
		/// The rewards of each member of the losing side, not collected yet, as
		/// ClanWarResultLoserScreen reads them: thorium ("gold") and oil ("elixir") of the Top row for
		/// its best TLWR members by war sugar and of the rows of the figures he is the side's best at;
		/// for each troop with a row, its amount to the member who used the most of it in the war
		/// (with "_useCount"). lMembers: the side's members (WarMembers).
		/// </summary>
		Dictionary<int, JsonObject> LoserRewards(WarRecord pWar, int iSide, List<JsonObject> lMembers)
		{
			XElement pConfig = EndWarRewards();
			Dictionary<int, JsonObject> lRewards = new Dictionary<int, JsonObject>();
			List<JsonObject> lTop = lMembers.Where(m => Json.ToInt(m["war_score"]) > 0).OrderByDescending(m => Json.ToInt(m["war_score"])).Take(Def("TLWR", 0)).ToList();
			foreach (JsonObject pMember in lMembers)
			{
				int iId = Json.ToInt(pMember["id"]);
				List<int[]> lRows = LOSER_TITLE_ROWS.Where(kvp => BestAt(lMembers, kvp.Key) == pMember).Select(kvp => LoserReward(pConfig, kvp.Value)).ToList();
				if (lTop.Contains(pMember))
					lRows.Add(LoserReward(pConfig, "Top"));
				JsonObject pReward = new JsonObject();
				if (!pWar.m_lCollected.Contains(iId + "resources"))
				{
					pReward["gold"] = lRows.Sum(v => v.Length > 0 ? v[0] : 0);
					pReward["elixir"] = lRows.Sum(v => v.Length > 1 ? v[1] : 0);
				}
				lRewards[iId] = pReward;
			}
			// The troops each member's attacks used.
			Dictionary<int, Dictionary<string, int>> lUsed = lRewards.Keys.ToDictionary(i => i, i => new Dictionary<string, int>());
			foreach (AttackLogRecord pLog in pWar.m_lBattles.Where(b => b.m_iSide == iSide).Select(Log).Where(l => lUsed.ContainsKey(l.m_iAttackerId)))
			{
				foreach (KeyValuePair<string, int> kvp in UsedTroops(pLog))
					lUsed[pLog.m_iAttackerId][kvp.Key] = lUsed[pLog.m_iAttackerId].GetValueOrDefault(kvp.Key) + kvp.Value;
			}
			foreach (string sTroop in pConfig.Elements("LoserReward").Select(o => (string)o.Attribute("key")).Where(k => k.StartsWith("ENEMY_")))
			{
				KeyValuePair<int, Dictionary<string, int>> pMaster = lUsed.OrderByDescending(kvp => kvp.Value.GetValueOrDefault(sTroop)).FirstOrDefault();
				if (pMaster.Value != null && pMaster.Value.GetValueOrDefault(sTroop) > 0 && !pWar.m_lCollected.Contains(pMaster.Key + sTroop))
				{
					lRewards[pMaster.Key][sTroop] = LoserReward(pConfig, sTroop)[0];
					lRewards[pMaster.Key][sTroop + "_useCount"] = pMaster.Value[sTroop];
				}
			}
			return lRewards;
		}

		/// <summary>The clan's war of that id once it is over, and its side in it; null otherwise.</summary>
		WarRecord OverWar(int iWarId, int iClanId, out int iSide)
		{
			WarRecord pWar;
			iSide = 0;
			if (!m_lWars.TryGetValue(iWarId, out pWar) || !pWar.m_vClans.Contains(iClanId) || ServerState.Now() < pWar.m_lEnd)
				return null;
			iSide = Side(pWar, iClanId);
			return pWar;
		}

		/// <summary>The losing side's members and their rewards (requestLoserPrizeList).</summary>
		Reply LoserPrizeList(Request pRequest)
		{
			int iSide;
			WarRecord pWar = OverWar(pRequest.GetInt("war_id"), pRequest.GetInt("clan_id"), out iSide);
			JsonArray pList = new JsonArray();
			if (pWar != null && WinnerSide(pWar) != iSide)
			{
				List<JsonObject> lMembers = WarMembers(pWar, iSide);
				Dictionary<int, JsonObject> lRewards = LoserRewards(pWar, iSide, lMembers);
				foreach (JsonObject pMember in lMembers)
				{
					pMember["rewards_json"] = lRewards[Json.ToInt(pMember["id"])].ToJsonString(Json.Options);
					pList.Add(pMember);
				}
			}
			return OkJsonText(new JsonObject { ["prize_list"] = pList });
		}

		/// <summary>
		/// A member of the losing side collects, once, his resources ("resources", up to his storage:
		/// the answer holds his new thorium and oil) or a troop's mastery reward (its type: the answer holds the
		/// troops, which the client adds to its army).
		/// </summary>
		Reply CollectLoserReward(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				int iSide;
				string sType = pRequest.Get("type", string.Empty);
				WarRecord pWar = OverWar(pRequest.GetInt("war_id"), pRequest.GetInt("clan_id"), out iSide);
				JsonObject pReward;
				if (pWar == null || WinnerSide(pWar) == iSide || !LoserRewards(pWar, iSide, WarMembers(pWar, iSide)).TryGetValue(p.m_iId, out pReward))
					return Fail(NO_DATA);
				JsonObject pAnswer = new JsonObject { ["type"] = sType };
				if (sType == "resources" && pReward.ContainsKey("gold"))
				{
					Credit(p, "gold", Json.ToInt(pReward["gold"]), Storage(p, "gold"));
					Credit(p, "elixir", Json.ToInt(pReward["elixir"]), Storage(p, "elixir"));
					pAnswer["thorium"] = p.GetInt("gold");
					pAnswer["oil"] = p.GetInt("elixir");
				}
				else if (pReward.ContainsKey(sType) && sType != "gold" && sType != "elixir")
					pAnswer["troop_amount"] = Json.Copy(pReward[sType]);
				else
					return Fail("ERROR_ALREADY_COLLECTED");
				pWar.m_lCollected.Add(p.m_iId + sType);
				return OkJsonText(pAnswer);
			});
		}

		/// <summary>
		/// A member of the winning side collects his prize, once, in thorium, up to his storage
		/// ("mg" of data); the answer holds his new thorium ("gold").
		/// </summary>
		Reply CollectWinnerReward(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				ClanRecord pClan = Clan(p.ClanId);
				WarRecord pWar = pClan != null ? War(pClan) : null;
				JsonObject pPrize = pWar != null ? WarPrizes(pWar, Side(pWar, pClan.m_iId)).OfType<JsonObject>().FirstOrDefault(m => Json.ToInt(m["id"]) == p.m_iId) : null;
				int iPrize = pPrize != null ? Json.ToInt(pPrize["normal_prize"]) + Json.ToInt(pPrize["bonus_prize"]) : 0;
				if (iPrize <= 0 || !pWar.m_lCollected.Add(p.m_iId + "prize"))
					return Fail("ERROR_ALREADY_COLLECTED");
				GrantResource(p, 1, iPrize, Json.Parse(pRequest.Get("data")) as JsonObject);
				return Ok(new JsonObject { ["msg"] = SUCCESS, ["gold"] = p.GetInt("gold") });
			});
		}

		/// <summary>The members' scores of the clan's war while it is fought, with the enemy clan.</summary>
		Reply WarScores(Request pRequest)
		{
			ClanRecord pClan = Clan(pRequest.GetInt("clan_id"));
			WarRecord pWar = pClan != null ? ActiveWar(pClan) : null;
			if (pWar == null)
				return Fail(NO_DATA);
			int iSide = Side(pWar, pClan.m_iId);
			return OkJsonText(new JsonObject
			{
				["war_scores"] = new JsonArray(WarMembers(pWar, iSide).ToArray<JsonNode>()),
				["enemy_clan"] = ClanJson(Clan(pWar.m_vClans[1 - iSide]), null),
			});
		}

		/// <summary>The clan's last war that is over: both sides' points, the result and the members' prizes.</summary>
		Reply LastWarData(Request pRequest)
		{
			int iClanId = pRequest.GetInt("clan_id");
			WarRecord pWar = m_lWars.Values.Where(w => w.m_vClans.Contains(iClanId) && ServerState.Now() >= w.m_lEnd).OrderBy(w => w.m_lEnd).LastOrDefault();
			if (pWar == null)
				return Fail(NO_DATA);
			int iSide = Side(pWar, iClanId);
			ClanRecord pEnemy = Clan(pWar.m_vClans[1 - iSide]);
			return OkJsonText(new JsonObject
			{
				["clan_points"] = pWar.m_vPoints[iSide],
				["enemy_clan_points"] = pWar.m_vPoints[1 - iSide],
				["enemy_clan_name"] = Name(pEnemy),
				["enemy_clan_path"] = Logo(pEnemy),
				["war_result"] = WarResult(pWar, iSide),
				["prize_list"] = WarPrizes(pWar, iSide).ToJsonString(Json.Options),
			});
		}
	}
}
