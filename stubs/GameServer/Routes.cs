// Stands in for the game's web service: the route table (route name -> handler) and the answers, in
// the shape WebServiceBase.ParseResponse reads: {"passed":1|0,"result":...,"time":"<unix seconds>"}.
// "result" is an object where the client reads resultJson.GetHastable("result") or
// ToArray("result"), and a text (JSON written into a string, or a plain value) where it reads
// resultJson.GetString("result") and parses that text again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class Reply
	{
		public int m_iPassed;
		public JsonNode m_pResult;
		/// <summary>Keys added next to "passed" and "result", for readers of the top level.</summary>
		public JsonObject m_pExtra;
	}

	public partial class Routes
	{
		const string SUCCESS = "RES_OPERATION_SUCCESS";
		const string NO_DATA = "ERROR_NO_DATA";
		const string NOT_ENOUGH_CRYSTALS = "ERROR_NOT_ENOUGH_CASH";
		/// <summary>A new clan's league: the lowest of the game's data (LeagueDataConfig, level 1 the top).</summary>
		const int LOWEST_LEAGUE = 10;

		ServerState m_pState;
		GameData m_pData;
		string m_sDefs;
		Dictionary<string, Func<Request, Reply>> m_lTable;

		public Routes(ServerState pState, GameData pData)
		{
			m_pState = pState;
			m_pData = pData;
			m_sDefs = GameData.ServerDefs().ToJsonString(Json.Options);
			m_lTable = BuildTable();
		}

		#region Dispatch
		/// <summary>
		/// The route is the URL after the controller URL; a prefix in the server address (for example
		/// "api/1.3.7/") is skipped by trying the last part, and the "act" field is the last resort.
		/// Null when no route answers it (the listener answers 404, as for any path it does not serve).
		/// </summary>
		public string Answer(Request pRequest)
		{
			Func<Request, Reply> delHandler = Lookup(pRequest.m_sRoute);
			if (delHandler == null && pRequest.m_sRoute.Contains('/'))
				delHandler = Lookup(pRequest.m_sRoute.Substring(pRequest.m_sRoute.LastIndexOf('/') + 1));
			if (delHandler == null)
				delHandler = Lookup(pRequest.Get("act"));

			if (delHandler == null)
			{
				Console.WriteLine("[GameServer] " + pRequest.m_sRoute + " (unknown route)");
				return null;
			}

			Reply pReply;
			lock (m_pState)
			{
				TakeOrders(pRequest);
				pReply = delHandler(pRequest);
			}

			JsonObject pOut = new JsonObject
			{
				["passed"] = pReply.m_iPassed,
				["result"] = pReply.m_pResult,
				["time"] = ServerState.Now().ToString(),
			};
			if (pReply.m_pExtra != null)
			{
				foreach (KeyValuePair<string, JsonNode> kvp in pReply.m_pExtra.ToList())
				{
					pReply.m_pExtra.Remove(kvp.Key);
					pOut[kvp.Key] = kvp.Value;
				}
			}

			PlayerRecord pPlayer = Me(pRequest);
			JsonObject pResultObject = pReply.m_pResult as JsonObject;
			if (pPlayer == null && pResultObject != null && pResultObject.ContainsKey("player_id"))
				pPlayer = m_pState.Find(Json.ToInt(pResultObject["player_id"], -1));
			Console.WriteLine("[GameServer] " + pRequest.m_sRoute +
				" player[" + (pPlayer != null ? pPlayer.m_iId.ToString() : "-") + "] passed[" + pReply.m_iPassed + "]");
			return pOut.ToJsonString(Json.Options);
		}

		/// <summary>
		/// The old file download: GET &lt;server&gt;downloadConfig/&lt;ctag&gt;/&lt;file&gt;?ci=..., answered with
		/// the file's text ("ERROR_NO_DATA" when there is none). Null for any other route.
		/// </summary>
		public string Download(Request pRequest)
		{
			int iAt = pRequest.m_sRoute.IndexOf("downloadConfig/", StringComparison.Ordinal);
			if (iAt < 0)
				return null;
			string sFile = pRequest.m_sRoute.Substring(pRequest.m_sRoute.LastIndexOf('/') + 1);
			Console.WriteLine("[GameServer] downloadConfig " + sFile);
			return m_pData.ReadFile(sFile) ?? NO_DATA;
		}

		Func<Request, Reply> Lookup(string sRoute)
		{
			Func<Request, Reply> delHandler;
			if (sRoute != null && m_lTable.TryGetValue(sRoute, out delHandler))
				return delHandler;
			return null;
		}
		#endregion

		#region Reply helpers
		static Reply Ok(JsonNode pResult, JsonObject pExtra = null)
		{
			return new Reply { m_iPassed = 1, m_pResult = pResult, m_pExtra = pExtra };
		}

		static Reply Fail(string sCode)
		{
			return new Reply { m_iPassed = 0, m_pResult = sCode };
		}

		/// <summary>A text result: the client reads it with GetString("result").</summary>
		static Reply OkText(string sText)
		{
			return Ok(JsonValue.Create(sText));
		}

		/// <summary>JSON written into the text result, for readers that parse GetString("result").</summary>
		static Reply OkJsonText(JsonNode pNode)
		{
			return OkText(pNode.ToJsonString(Json.Options));
		}

		static Reply OkMsg()
		{
			return Ok(new JsonObject { ["msg"] = SUCCESS });
		}

		static Reply OkList()
		{
			return Ok(new JsonArray());
		}

		static JsonObject Balance(PlayerRecord pPlayer, JsonObject pResult)
		{
			pResult["gold"] = pPlayer.GetInt("gold");
			pResult["elixir"] = pPlayer.GetInt("elixir");
			pResult["preemium"] = pPlayer.GetInt("preemium_coins");
			return pResult;
		}

		static Reply OkBalance(PlayerRecord pPlayer)
		{
			return Ok(Balance(pPlayer, new JsonObject { ["msg"] = SUCCESS }));
		}

		/// <summary>A refusal (sMsg) that still gives the player's balances.</summary>
		static Reply FailBalance(PlayerRecord pPlayer, string sMsg)
		{
			return new Reply { m_iPassed = 0, m_pResult = Balance(pPlayer, new JsonObject { ["msg"] = sMsg }) };
		}

		/// <summary>
		/// The calling player: "player_id" when it names a known player, otherwise the player the
		/// request's ctag (handed out at login) belongs to.
		/// </summary>
		PlayerRecord Me(Request pRequest)
		{
			PlayerRecord pPlayer = m_pState.Find(pRequest.GetInt("player_id"));
			if (pPlayer != null)
				return pPlayer;
			int iId;
			string sCtag = pRequest.Get("ctag");
			if (sCtag != null && m_pState.m_lCtags.TryGetValue(sCtag, out iId))
				return m_pState.Find(iId);
			return null;
		}

		PlayerRecord ByCtag(Request pRequest)
		{
			int iId;
			string sCtag = pRequest.Get("ctag");
			if (sCtag != null && m_pState.m_lCtags.TryGetValue(sCtag, out iId))
				return m_pState.Find(iId);
			return Me(pRequest);
		}

		static bool HasValue(string sValue)
		{
			return !string.IsNullOrEmpty(sValue) && sValue != "none";
		}
		#endregion

		#region Table
		Dictionary<string, Func<Request, Reply>> BuildTable()
		{
			Dictionary<string, Func<Request, Reply>> t = new Dictionary<string, Func<Request, Reply>>();

			// Boot: server test, definitions, login, configuration files, the player's base.
			t["testServer"] = r => Ok(new JsonObject { ["defs"] = m_sDefs, ["state"] = 1, ["files"] = EventFileDates() });
			t["testConnection"] = r => OkMsg();
			t["requestServerDefs"] = r => OkText(m_sDefs);
			t["session"] = Login;
			t["checkIn"] = r => WithMe(r, p => { p.m_pInfo["last_save"] = ServerState.Now(); p.SetInt("is_online", 1); return OkMsg(); });
			t["RequestConfigFile"] = EventConfigFile;
			t["requestPlayerBaseData"] = r => WithMe(r, p => Ok(BaseData(p)));
			t["requestPlayerSaveData"] = r => WithMe(r, p => OkText(PlayerSave(p)));
			t["validadeLocalSaves"] = r => OkMsg();
			t["prepare"] = r => OkText("OK");

			// Saves pushed by the client.
			t["savePlayerProgress"] = SaveProgress;
			t["registerTask"] = r => WithMe(r, p => RegisterTaskReply(RegisterTask(p, r.Get("data"))));
			t["removeTask"] = RemoveTask;
			t["removeTasks"] = RemoveTasks;
			t["updatePlayerName"] = r => WithMe(r, p => { p.m_pInfo["name"] = r.Get("name", p.Name); return OkText(p.Name); });
			t["updateDailyBonusData"] = r => UpdateBonus(r, "daily_bonus");
			t["updateTimeBonusData"] = r => UpdateBonus(r, "time_bonus");
			t["requestDailyBonusData"] = r => WithMe(r, p => { RollDailyBonus(p); return OkText(Json.ToText(p.m_pInfo["daily_bonus"]) ?? string.Empty); });
			t["ProcessRestHeroSpeedup"] = RestHeroSpeedUp;
			t["updateUserOffer"] = UpdateUserOffer;

			// Spending and resources (the server keeps the balances from the client's orders: DSSO 2).
			t["purchaseItem"] = PurchaseItem;
			t["convertHardToSoftCurrency"] = ConvertHardToSoftCurrency;
			t["speedUp"] = r => WithMe(r, p => { bool bPaid = Pay(p, SpeedUpPrice(r.GetInt("time_left", 0))); return new Reply { m_iPassed = bPaid ? 1 : 0, m_pResult = Balance(p, new JsonObject { ["msg"] = bPaid ? SUCCESS : NOT_ENOUGH_CRYSTALS, ["new_value"] = p.GetInt("preemium_coins") }) }; });
			t["disableShield"] = r => WithMe(r, p => { p.m_pInfo["shield_enabled"] = false; p.SetInt("shield_duration", 0); return OkBalance(p); });
			t["requestLevelUpReward"] = r => WithMe(r, p => { GiveLevelUpReward(p, r.Get("hero"), r.GetInt("current_level", 0), r.GetInt("new_level", 0)); return OkBalance(p); });
			t["redeemGiftCode"] = r => Fail("1");

			// Stores and sign-in services: purchases are never verified, sign-in stays signed out.
			foreach (string sRoute in new string[] { "googleVerifyPurchase", "samsungStoreVerifyPurchase", "windowsPhoneStoreVerifyPurchase", "nstoreVerifyPurchase", "ProcessVerifyFortumoPurchase", "ProcessVerifyAnyiPurchase", "createNewOrder", "virtualstore/createNewOrder", "ProcessPreOrder" })
				t[sRoute] = r => Fail("ERROR_PURCHASE_NOT_VERIFIED");
			foreach (string sRoute in new string[] { "googleCheckOwnedItems", "requestPurchases", "loginToFacebook", "recoverFacebookAccount", "syncWithGameCenter", "RequestRewardableAdsAttackBonusReward", "RequestRewardableAdsFreeCrystalReward" })
				t[sRoute] = r => Fail(NO_DATA);

			// Opponents, visits and battle logs.
			t["requestOpponent"] = r => OpponentOrBoss(r, true);
			t["requestTestOpponent"] = r => OpponentOrBoss(r, false);
			t["requestOpponentForRevenge"] = r => TargetBase(r, r.GetInt("opponent_id"), true);
			t["requestVisitingBaseData"] = r => TargetBase(r, r.GetInt("player_id"), false);
			t["requestEnemyList"] = r => WithMe(r, p => OkJsonText(r.GetInt("only_war_enemies", 0) == 1 ? WarEnemyList(p, r.GetInt("offset", 0), r.GetInt("limit", 20)) : RevengeList(p, r.GetInt("offset", 0), r.GetInt("limit", 20))));
			t["saveAttackLog"] = SaveAttackLog;
			t["updateAttackLog"] = SaveAttackLog;
			t["processPostAttackLogUpdate"] = PostAttackLog;
			t["updateAttackReplay"] = r => WithLog(r, r.GetInt("attack_id"), l => { l.m_sReplay = r.Get("replay"); return OkMsg(); });
			t["RequestAttackReplay"] = r => WithLog(r, r.GetInt("attacklog_id"), l => HasValue(l.m_sReplay) ? OkText(l.m_sReplay) : Fail(NO_DATA));
			t["requestAttackLog"] = AttackLogList;
			t["requestAttackLogById"] = r => WithLog(r, r.GetInt("attack_id"), l => Ok(LogJson(l)));
			t["updateAttackLogOpenStatus"] = r => WithLog(r, r.GetInt("attack_id"), l => { l.m_pLog["oppened"] = r.GetInt("status", 1) > 0; return OkMsg(); });
			t["retrieveResourcesFromRevenge"] = RetrieveResources;
			t["requestNumberOfDefenceSuccessfuly"] = r => WithMe(r, p => OkText(m_pState.m_lLogs.Values.Count(l => l.m_iDefenderId == p.m_iId && !Json.ToBool(l.m_pLog["attacker_won"])).ToString()));
			t["informAboutPowerupDrop"] = r => WithPowerup(r, (p, d) => { d.m_bDropped = true; return OkMsg(); });
			t["informAboutPowerupPickup"] = PickUpPowerup;

			// Single player missions.
			t["requestSPSave"] = r => WithMe(r, p => OkText(HasValue(p.m_sSpSave) ? p.m_sSpSave : "[]"));
			t["saveSPProgress"] = r => WithMe(r, p => { KeepMissionProgress(p, r.Get("options")); return OkMsg(); });
			t["requestSPMission"] = r => WithMe(r, p => MissionOrBossBase(p, r.GetInt("level")));

			// Events (EventRoutes), what's new, rewards, quests, offers.
			t["requestEventData"] = EventData;
			t["collectEventReward"] = CollectEventReward;
			t["updatePlayerEventScore"] = EventScore;
			t["requestEventLeaderboard"] = EventLeaderboard;
			t["requestWhatsNew"] = r => WithMe(r, WhatsNew);
			t["requestFriendLeaderboardForWhatsNew"] = r => WithMe(r, p => Ok(FriendsRanking(p, 0, 50)));
			t["RequestDailyQuests"] = r => WithMe(r, DailyQuests);
			t["ProcessUpdateQuestProgress"] = UpdateQuestProgress;
			t["ProcessCollectQuestReward"] = CollectQuest;
			t["RequestOnlineRewardsData"] = r => WithMe(r, p => Ok(OnlineState(p)));
			t["ProcessUpdateOnlineRewardsProgress"] = UpdateOnlineProgress;
			t["ProcessCollectOnlineReward"] = CollectOnlineReward;
			t["RequestPromotionEventData"] = r => WithMe(r, p => Ok(Promotions(p, r)));
			t["ProcessCollectPromotionEventReward"] = CollectPromotion;
			t["ProcessCheatPromotionEvent"] = r => OkMsg();
			t["RequestPlayerPedingRewards"] = r => WithMe(r, p => Ok(new JsonArray(PendingRewards(p).Select(Json.Copy).ToArray())));
			t["ProcessCollectReward"] = CollectPendingReward;
			t["RequestShieldPurchasesDates"] = r => WithMe(r, ShieldDates);
			t["RequestPlayerRole"] = r => WithMe(r, p => OkText(ChatRole(p)));

			// Achievements.
			t["achievementList"] = r => OkList();
			t["playerAchivements"] = r => WithMe(r, Achievements);
			t["updateAchievement"] = r => WithMe(r, p => { MergeAchievements(p, r.Get("json")); return OkMsg(); });
			t["syncAchievements"] = r => WithMe(r, p => { MergeAchievements(p, r.Get("achieves")); return OkMsg(); });
			t["collectAchievementReward"] = CollectAchievement;

			// Friends, social reports, inbox, leaderboards.
			t["socialPendingRequestsList"] = r => WithMe(r, p => Ok(PendingList(p)));
			t["loadFriendList"] = r => WithMe(r, FriendList);
			t["loadFriendRequest"] = r => WithMe(r, p => Ok(PendingList(p, FRIEND_REQUEST)));
			t["addFriend"] = AddFriend;
			t["removeFriend"] = r => WithMe(r, p => { Befriend(p, r.GetInt("friend_id"), false); return OkMsg(); });
			t["acceptFriend"] = AcceptFriend;
			t["inviteFbFriends"] = r => OkMsg();
			t["collectInviteReward"] = r => Fail(NO_DATA);
			t["listMessages"] = r => WithMe(r, p => OkJsonText(MessageList(p)));
			t["listUnreadMessages"] = r => WithMe(r, p => Ok(MessageList(p, true)));
			t["requestMessageContent"] = r => WithMe(r, p => MessageContent(p, r.GetInt("message_id")));
			t["deleteMessage"] = r => WithMe(r, p => DeleteMessage(p, r.GetInt("message_id")));
			t["sendMessage"] = SendMessage;
			t["requestPlayerLeaderboard"] = r => OkJsonText(PlayerBoard(m_pState.m_lPlayers.Values, r.GetInt("offset", 0), r.GetInt("limit", 50)));
			t["requestFriendLeaderboard"] = r => WithMe(r, p => OkJsonText(FriendsRanking(p, r.GetInt("offset", 0), r.GetInt("limit", 50))));
			t["requestPlayerFromLeaderBoard"] = r => OkJsonText(PlayerBoard(m_pState.m_lPlayers.Values.Where(o => o.Name.IndexOf(r.Get("player_name", string.Empty), StringComparison.OrdinalIgnoreCase) >= 0), 0, 50));
			t["requestClanLeaderboard"] = r => OkJsonText(ClanList(m_pState.m_lClans.Values, r.GetInt("offset", 0), r.GetInt("limit", 50), null));
			t["requestClanFromLeaderBoard"] = r => OkJsonText(ClanList(ClansNamed(r.Get("clan_name")), 0, 50, null));

			// Clans.
			t["createClan"] = CreateClan;
			t["updateClan"] = UpdateClan;
			t["clanInfo"] = ClanInfo;
			t["clanMembers"] = r => WithClan(r, r.GetInt("clan_id"), c => OkJsonText(Members(c)));
			t["joinClan"] = JoinClan;
			t["leaveClan"] = r => WithMe(r, p => { LeaveClan(p); return OkJsonText(new JsonObject { ["clcd"] = ClanCooldown(p) }); });
			t["kickOutClan"] = KickOut;
			t["promoteClanMember"] = r => ChangeRank(r, -1);
			t["demoteClanMember"] = r => ChangeRank(r, 1);
			t["clanJoinList"] = r => OkJsonText(ClanList(m_pState.m_lClans.Values, r.GetInt("offset", 0), r.GetInt("limit", 50), ByCtag(r)));
			t["clanWarList"] = r => OkJsonText(ClanList(m_pState.m_lClans.Values.Where(c => c.m_iId != r.GetInt("clan_id")), r.GetInt("offset", 0), r.GetInt("limit", 50), ByCtag(r)));
			t["searchClan"] = r => OkJsonText(ClanList(ClansNamed(r.Get("clan_name")), 0, 50, ByCtag(r)));
			t["joinRequestList"] = JoinRequestList;
			t["acceptJoinRequest"] = AcceptJoinRequest;
			t["inviteClanMember"] = InviteClanMember;
			t["inviteClanRequests"] = r => WithMe(r, p => Ok(PendingList(p, CLAN_INVITE)));
			t["acceptInviteRequest"] = AcceptInvite;
			t["clanBankInfo"] = r => WithClan(r, r.GetInt("clan_id"), c => BankInfo(c, Me(r)));
			t["donateToClan"] = DonateToClan;
			t["requestPlayerClanCooldown"] = r => WithMe(r, p => OkJsonText(new JsonObject { ["leave_date"] = ClanCooldown(p) }));

			// Clan wars (declared, accepted, fought for the defs' war length, rewarded) and leagues.
			t["requestWarTabInfo"] = r => WithMe(r, p => Ok(WarTab(p)));
			t["declareWar"] = DeclareWar;
			t["warRequestList"] = r => OkJsonText(WarRequestList(r.GetInt("clan_id")));
			t["acceptWarRequest"] = AcceptWarRequest;
			t["requestWarBattleLog"] = WarBattleLog;
			t["requestWarScores"] = WarScores;
			t["requestLastWarData"] = LastWarData;
			t["requestClanLeagueRange"] = r => Ok(new JsonObject { ["league_data"] = LeagueRange(r.GetInt("league_level", LOWEST_LEAGUE), r.GetInt("clan_id"), r.GetInt("offset", 0), r.GetInt("limit", 50)) });
			t["searchClanAtLeague"] = r => Ok(new JsonObject { ["league_data"] = LeagueSearch(r.GetInt("league_level", LOWEST_LEAGUE), r.Get("search_param")) });
			t["requestLoserPrizeList"] = LoserPrizeList;
			t["requestCollectWarReward"] = CollectLoserReward;
			t["collectWarReward"] = CollectWinnerReward;

			// Clan troop donations: requests of members, filled by the others.
			t["createClanTroopDonationRequest"] = CreateTroopRequest;
			t["validateClanTroopDonations"] = ValidateTroopRequests;
			t["makeClanTroopDonation"] = MakeTroopDonation;
			t["getClanTroopDonationInfo"] = TroopRequestInfo;
			t["checkPlayerClanDonationRequests"] = r => WithMe(r, MyTroopRequests);
			t["getPlayerDonationsSave"] = r => WithMe(r, p => Ok(new JsonObject { ["player_id"] = p.m_iId, ["clan_army_save"] = p.m_sClanArmySave, ["clan_defenders_save"] = p.m_sClanDefendersSave }));

			// Veterans and recruits: roles, lists, the requests that link them, graduation and rewards.
			t["RequestRecommededVeteranList"] = r => VeteranList(r, true);
			t["ProcessSearchVeteran"] = r => VeteranList(r, true);
			t["RequestRecommededRecruitList"] = r => VeteranList(r, false);
			t["ProcessSearchRecruit"] = r => VeteranList(r, false);
			t["RequestMyRecruits"] = r => WithMe(r, p => Ok(new JsonArray(m_lMentors.Where(kvp => kvp.Value == p.m_iId).Select(kvp => (JsonNode)VeteranData(m_pState.Find(kvp.Key), p)).ToArray())));
			t["RequestRecruitProfilePageInfo"] = r => WithMe(r, p => VeteranProfile(p, true));
			t["RequestVeteranProfile"] = r => WithMe(r, p => VeteranProfile(p, false));
			t["RequestRecruitProgress"] = RecruitProgress;
			t["ProcessRecruitGraduation"] = Graduate;
			t["ProcessCollectRecruitReward"] = CollectGraduation;
			t["ProcessCollectVeteranReward"] = CollectRank;
			t["ProcessVSRequest"] = VeteranRequest;
			t["ProcessAcceptVSRequest"] = AcceptVeteranRequest;
			t["ProcessCancelVSRequest"] = r => WithMe(r, p => m_lPending.RemoveAll(o => o.m_iId == r.GetInt("request_id") && o.m_iFrom == p.m_iId && o.m_sType == VETERAN_REQUEST) > 0 ? OkMsg() : Fail(NO_DATA));
			t["ProcessRemoveRecruit"] = r => m_lMentors.GetValueOrDefault(r.GetInt("recruit_id")) == r.GetInt("veteran_id") ? EndTraining(r.GetInt("recruit_id")) : Fail(NO_DATA);
			t["ProcessCancelTrainning"] = r => EndTraining(r.GetInt("recruit_id"));

			// Logs and reports the server only records.
			foreach (string sRoute in new string[] { "storeLog", "storeUserLog", "registerRetention", "sendInstalledApplications", "collectReportData", "testLatency", "ProcessSaveActionMapped", "ProcessRegisterElvotorUser", "ProcessSetUserTag" })
				t[sRoute] = r => OkMsg();

			return t;
		}

		Reply WithMe(Request pRequest, Func<PlayerRecord, Reply> delHandler)
		{
			PlayerRecord pPlayer = Me(pRequest);
			return pPlayer != null ? delHandler(pPlayer) : Fail("ERROR_PLAYER_NOT_FOUND");
		}
		#endregion

		#region Login and configuration
		/// <summary>
		/// The login ("session"): the player named by player_id and uid, else by uid, else by the
		/// device in "data"; a new player when none matches. The answer holds the server definitions,
		/// the server time, a fresh ctag and the player's save (with "id" and "uid").
		/// </summary>
		Reply Login(Request pRequest)
		{
			int iId = pRequest.GetInt("player_id");
			string sUid = pRequest.Get("uid");
			string sDevice = DeviceKey(pRequest.Get("data"));

			PlayerRecord pPlayer = m_pState.Find(iId);
			if (pPlayer != null && !string.IsNullOrEmpty(sUid) && pPlayer.m_sUid != sUid)
				pPlayer = null;
			if (pPlayer == null)
				pPlayer = m_pState.FindByUid(sUid);
			if (pPlayer == null && iId <= 0)
				pPlayer = m_pState.FindByDevice(sDevice);
			bool bNew = pPlayer == null;
			if (bNew)
				pPlayer = m_pState.CreatePlayer(iId, sUid, sDevice);
			if (pPlayer.m_sDeviceKey == null)
				pPlayer.m_sDeviceKey = sDevice;

			string sCtag = Guid.NewGuid().ToString("N");
			m_pState.m_lCtags[sCtag] = pPlayer.m_iId;
			pPlayer.m_pInfo["event_login"] = ServerState.Now();
			RollDailyBonus(pPlayer);
			pPlayer.SetInt("is_online", 1);
			Console.WriteLine("[GameServer] login player[" + pPlayer.m_iId + "]" + (bNew ? " (new)" : string.Empty));

			return Ok(new JsonObject
			{
				["player_id"] = pPlayer.m_iId,
				["uid"] = pPlayer.m_sUid,
				["defs"] = m_sDefs,
				["server_time"] = ServerState.Now().ToString(),
				["ctag"] = sCtag,
				["under_attack"] = 0,
				["time_left"] = 0,
				["player_save"] = PlayerSave(pPlayer),
				["files"] = m_pData.FileDates(),
			});
		}

		/// <summary>
		/// A device key out of the login's device data: one of the usual id fields when the data is
		/// a JSON object, else the data itself.
		/// </summary>
		static string DeviceKey(string sData)
		{
			if (!HasValue(sData))
				return null;
			JsonObject pData = Json.Parse(sData) as JsonObject;
			if (pData != null)
			{
				foreach (string sKey in new string[] { "device_id", "deviceUniqueIdentifier", "device_unique_identifier", "udid", "device_uid", "android_id", "uid", "id" })
				{
					string sValue = Json.ToText(pData[sKey]);
					if (HasValue(sValue))
						return sValue;
				}
			}
			return sData;
		}

		/// <summary>
		/// One data file by its full name ("BuildingConfigs.xml", "Lokakit.txt"). A file the server
		/// does not have is answered "ERROR_NO_DATA", the client's empty reply; the request still
		/// passes so the downloader's wait for it ends.
		/// </summary>
		Reply ConfigFile(Request pRequest)
		{
			string sFile = pRequest.Get("file", string.Empty);
			string sContent = m_pData.ReadFile(sFile);
			if (sContent == null)
				Console.WriteLine("[GameServer] no data file " + sFile);
			return Ok(new JsonObject { ["file"] = sFile, ["content"] = sContent ?? NO_DATA });
		}
		#endregion

		#region Player saves
		string PlayerSave(PlayerRecord pPlayer)
		{
			pPlayer.m_pInfo["id"] = pPlayer.m_iId;
			pPlayer.m_pInfo["uid"] = pPlayer.m_sUid;
			pPlayer.m_pInfo["clan_cooldown"] = ClanCooldown(pPlayer);
			pPlayer.m_pInfo["shield_enabled"] = IsShielded(pPlayer);
			ChatRole(pPlayer);
			ResetBullets(pPlayer);
			return pPlayer.m_pInfo.ToJsonString(Json.Options);
		}

		/// <summary>
		/// The base data (requestPlayerBaseData, and the opponent and visit answers): every save of
		/// the player under the name the client pushed it with, as the text it sent.
		/// </summary>
		JsonObject BaseData(PlayerRecord pPlayer)
		{
			JsonArray pTasks = new JsonArray();
			foreach (JsonObject pTask in pPlayer.m_lTasks)
				pTasks.Add(Json.Copy(pTask));

			return new JsonObject
			{
				["player_id"] = pPlayer.m_iId,
				["player_save"] = PlayerSave(pPlayer),
				["hero_save"] = pPlayer.m_sHeroSave,
				["building_save"] = pPlayer.m_sBuildingSave,
				["army_save"] = pPlayer.m_sArmySave,
				["research_save"] = pPlayer.m_sResearchSave,
				["task_list"] = pTasks.ToJsonString(Json.Options),
				["defenders_save"] = pPlayer.m_sDefendersSave,
				["collectable_save"] = pPlayer.m_sCollectableSave,
				["clan_army_save"] = pPlayer.m_sClanArmySave,
				["clan_defenders_save"] = pPlayer.m_sClanDefendersSave,
			};
		}

		static void Keep(ref string sSave, string sValue)
		{
			if (HasValue(sValue))
				sSave = sValue;
		}

		Reply SaveProgress(Request pRequest)
		{
			PlayerRecord pPlayer = Me(pRequest);
			if (pPlayer == null)
				return Fail("ERROR_PLAYER_NOT_FOUND");

			GiveTrashRewards(pPlayer, pRequest.Get("player_save"));
			MergePlayer(pPlayer, pRequest.Get("player_save"));
			Keep(ref pPlayer.m_sHeroSave, pRequest.Get("hero_save"));
			Keep(ref pPlayer.m_sBuildingSave, pRequest.Get("building_save"));
			Keep(ref pPlayer.m_sArmySave, pRequest.Get("army_save"));
			Keep(ref pPlayer.m_sResearchSave, pRequest.Get("research_save"));
			Keep(ref pPlayer.m_sDefendersSave, pRequest.Get("defenders_save"));
			Keep(ref pPlayer.m_sClanArmySave, pRequest.Get("clan_army_save"));
			Keep(ref pPlayer.m_sClanDefendersSave, pRequest.Get("clan_defenders_save"));
			MergeAchievements(pPlayer, pRequest.Get("achievements"));

			JsonObject pResult = new JsonObject { ["msg"] = SUCCESS };
			string[] vTask = RegisterTask(pPlayer, pRequest.Get("task_list"));
			if (vTask != null)
			{
				pResult["iServerId"] = vTask[0];
				pResult["sClientId"] = vTask[1];
			}
			return Ok(pResult);
		}

		/// <summary>
		/// Takes the keys of a pushed player save into the record (the id, the uid, the login rewards
		/// and the shield stay the server's).
		/// </summary>
		static void MergePlayer(PlayerRecord pPlayer, string sSave)
		{
			JsonObject pSave = Json.Parse(sSave) as JsonObject;
			if (pSave == null)
				return;
			foreach (KeyValuePair<string, JsonNode> kvp in pSave)
			{
				// The login rewards collected and the shield (set by its purchase, a defeat and
				// disableShield; the client keeps its copy until its next login) are the server's to keep.
				if (kvp.Key == "id" || kvp.Key == "uid" || kvp.Key == "daily_bonus" || kvp.Key == "time_bonus" || kvp.Key.StartsWith("shield_"))
					continue;
				pPlayer.m_pInfo[kvp.Key] = Json.Copy(kvp.Value);
			}
			pPlayer.m_pInfo["last_save"] = ServerState.Now();
		}

		/// <summary>
		/// What the client did with its balances rides along with its requests (DSSO 2: it applies
		/// each spending at once and pushes it): the resources collected, refunded or spent ("pg"
		/// gold, "pe" elixir), the purchases ("purchase_data"), the crystals turned into a resource
		/// ("scc_order") and the tasks finished now ("speedup"). The server keeps the balances of the
		/// request's player from them, before the route's own work.
		/// </summary>
		void TakeOrders(Request pRequest)
		{
			PlayerRecord pPlayer = ByCtag(pRequest);
			if (pPlayer == null)
				return;
			// A conversion buys what a purchase lacks: it comes first.
			ApplyPending(pRequest, pPlayer);
			JsonObject pConversion = Json.Parse(pRequest.Get("scc_order")) as JsonObject;
			if (pConversion != null)
			{
				foreach (JsonNode pAmount in Json.Parse(Json.ToText(pConversion["amount"])) as JsonArray ?? new JsonArray())
					Convert(pPlayer, Json.ToText(pConversion["resource_type"]) == "Thorium" ? "gold" : "elixir", Json.ToInt(pAmount));
			}
			foreach (JsonObject pItem in (Json.Parse(pRequest.Get("purchase_data")) as JsonArray ?? new JsonArray()).OfType<JsonObject>())
				ChargePrice(pPlayer, Json.ToText(pItem["item_class"]) == "Research" ? "ResearchConfigs.xml" : "BuildingConfigs.xml", Json.ToText(pItem["item_type"]), Json.ToInt(pItem["item_level"]));
			ChargeSpeedUps(pPlayer, pRequest.Get("speedup"));
		}

		/// <summary>
		/// A purchase's price as the client's GetDataPrice reads it from the unit's data (its thorium
		/// price, else nano, else crystals), taken down to 0 at most. Towers and traps are in
		/// TowerConfigs, which the client reads with BuildingConfigs as one table.
		/// </summary>
		void ChargePrice(PlayerRecord pPlayer, string sFile, string sType, int iLevel)
		{
			if (m_pData.UnitMaxLevel(sFile, sType) < 0)
				sFile = "TowerConfigs.xml";
			foreach (string[] vPrice in new[] { new[] { "iPriceThorium", "gold" }, new[] { "iPriceNano", "elixir" }, new[] { "iPriceCash", "preemium_coins" } })
			{
				int iPrice = m_pData.UnitInt(sFile, sType, iLevel, vPrice[0]);
				if (iPrice > 0)
				{
					pPlayer.SetInt(vPrice[1], Math.Max(0, pPlayer.GetInt(vPrice[1]) - iPrice));
					return;
				}
			}
		}

		/// <summary>
		/// Each trash piece removed since the last save (the "count" of the player save's
		/// "trashdata", TrashManager) brings its crystals: the server definitions'
		/// TrashBuildingReward in turn, by the count removed before it (TrashManager.GetReward).
		/// </summary>
		void GiveTrashRewards(PlayerRecord pPlayer, string sSave)
		{
			JsonObject pSave = Json.Parse(sSave) as JsonObject;
			JsonObject pNew = pSave == null ? null : Json.Parse(Json.ToText(pSave["trashdata"])) as JsonObject;
			JsonObject pOld = Json.Parse(Json.ToText(pPlayer.m_pInfo["trashdata"])) as JsonObject;
			if (pNew == null)
				return;
			int[] vRewards = (m_pData.Def("TrashBuildingReward") ?? "6,0").Split(',').Select(int.Parse).ToArray();
			for (int i = pOld == null ? 0 : Json.ToInt(pOld["count"]); i < Json.ToInt(pNew["count"]); i++)
				pPlayer.SetInt("preemium_coins", pPlayer.GetInt("preemium_coins") + vRewards[i % vRewards.Length]);
		}

		/// <summary>
		/// A hero's new levels won in a battle bring the crystals of each (HeroConfigs'
		/// iLevelUpReward), as the level-up popup adds them.
		/// </summary>
		void GiveLevelUpReward(PlayerRecord pPlayer, string sHero, int iFrom, int iTo)
		{
			for (int i = iFrom + 1; i <= iTo; i++)
				pPlayer.SetInt("preemium_coins", pPlayer.GetInt("preemium_coins") + m_pData.UnitInt("HeroConfigs.xml", sHero, i, "iLevelUpReward"));
		}

		/// <summary>
		/// Pending gold and elixir ("pg", "pe") that ride along with a request (TakeOrders takes them,
		/// once, before the route's handler).
		/// </summary>
		static void ApplyPending(Request pRequest, PlayerRecord pPlayer)
		{
			int iGold = pRequest.GetInt("pg", 0);
			int iElixir = pRequest.GetInt("pe", 0);
			if (iGold != 0)
				pPlayer.SetInt("gold", Math.Max(0, pPlayer.GetInt("gold") + iGold));
			if (iElixir != 0)
				pPlayer.SetInt("elixir", Math.Max(0, pPlayer.GetInt("elixir") + iElixir));
		}

		/// <summary>
		/// A task as the client pushes it (BuildingTask.ToJsonHashtable: sBuildingId, iRequestedTime
		/// in ticks, eTaskType...) kept in the layout it reads back (BuildingTask.FromJsonObject:
		/// building_id, requested_time as a date, e_task_type, id...). A task already known by its
		/// server id or its client id is replaced. Returns {server id, client id}, or null.
		/// </summary>
		string[] RegisterTask(PlayerRecord pPlayer, string sTask)
		{
			JsonObject pTask = Json.Parse(sTask) as JsonObject;
			if (pTask == null)
				return null;

			string sClientId = Json.ToText(pTask["sClientId"]) ?? "none";
			string sBuildingId = Json.ToText(pTask["sBuildingId"]);
			int iServerId = Json.ToInt(pTask["sServerId"], -1);

			JsonObject pKnown = pPlayer.m_lTasks.FirstOrDefault(o => iServerId > 0 && Json.ToInt(o["id"]) == iServerId)
				?? pPlayer.m_lTasks.FirstOrDefault(o => sClientId != "none" && Json.ToText(o["client_id"]) == sClientId && Json.ToText(o["building_id"]) == sBuildingId);
			int iId = pKnown != null ? Json.ToInt(pKnown["id"]) : m_pState.NewTaskId();
			if (pKnown != null)
				pPlayer.m_lTasks.Remove(pKnown);

			long lTicks = Json.ToLong(pTask["iRequestedTime"], 0);
			DateTime pRequested = lTicks > 0 && lTicks < DateTime.MaxValue.Ticks ? new DateTime(lTicks) : DateTimeOffset.FromUnixTimeSeconds(ServerState.Now()).UtcDateTime;

			pPlayer.m_lTasks.Add(new JsonObject
			{
				["id"] = iId,
				["client_id"] = sClientId,
				["building_id"] = sBuildingId,
				["requested_time"] = pRequested.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
				["duration"] = Json.ToLong(pTask["iDuration"], 0),
				["e_task_type"] = Json.ToText(pTask["eTaskType"]),
				["spent_gold"] = Json.ToInt(pTask["iSpentGold"], 0),
				["spent_elixir"] = Json.ToInt(pTask["iSpentElixir"], 0),
				["running"] = Json.ToBool(pTask["bRunning"]),
				["paused"] = Json.ToBool(pTask["bPaused"]),
				["task_detail"] = Json.Copy(pTask["taskDetails"]) ?? new JsonArray(),
			});
			return new string[] { iId.ToString(), sClientId };
		}

		static Reply RegisterTaskReply(string[] vTask)
		{
			if (vTask == null)
				return Fail("ERROR_PARAMETER_INVALID");
			return Ok(new JsonObject { ["iServerId"] = vTask[0], ["sClientId"] = vTask[1] });
		}

		/// <summary>
		/// A finished or cancelled task; "json" carries what it changed: the buildings for an
		/// upgrade, the research for research, the army for training.
		/// </summary>
		Reply RemoveTask(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				int iTaskId = pRequest.GetInt("task_id");
				p.m_lTasks.RemoveAll(o => Json.ToInt(o["id"]) == iTaskId);
				KeepTaskResult(p, pRequest.Get("task_type"), pRequest.Get("json"));
				MergeAchievements(p, pRequest.Get("achieves"));
				return OkBalance(p);
			});
		}

		Reply RemoveTasks(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				JsonArray pIds = Json.Parse(pRequest.Get("tasks_json")) as JsonArray;
				if (pIds != null)
				{
					foreach (JsonNode pId in pIds)
					{
						int iTaskId = Json.ToInt(pId, -1);
						p.m_lTasks.RemoveAll(o => Json.ToInt(o["id"]) == iTaskId);
					}
				}
				string sType = pRequest.Get("task_type");
				string sJson = pRequest.Get("json");
				if (sType == "Training")
				{
					// Training sends {"army": ..., "defenders": ...} (only defenders away from home).
					JsonObject pSaves = Json.Parse(sJson) as JsonObject;
					if (pSaves != null)
					{
						Keep(ref p.m_sArmySave, Json.ToText(pSaves["army"]));
						Keep(ref p.m_sDefendersSave, Json.ToText(pSaves["defenders"]));
					}
				}
				else
				{
					KeepTaskResult(p, sType, sJson);
				}
				MergeAchievements(p, pRequest.Get("achieves"));
				return OkBalance(p);
			});
		}

		/// <summary>
		/// The tasks finished now for crystals ride along with a request as the seconds each had left
		/// ("speedup", a JSON array); each costs the crystals of its time (SpeedUpPrice).
		/// </summary>
		static void ChargeSpeedUps(PlayerRecord pPlayer, string sSpeedUps)
		{
			JsonArray pTimes = Json.Parse(sSpeedUps) as JsonArray;
			if (pTimes == null)
				return;
			int iCrystals = pTimes.Sum(n => SpeedUpPrice(Json.ToInt(n, 0)));
			pPlayer.SetInt("preemium_coins", Math.Max(0, pPlayer.GetInt("preemium_coins") - iCrystals));
		}

		/// <summary>
		/// The crystals of a time left in seconds, by the server definitions' time conversion (GTR
		/// seconds to GTG crystals, between two points in proportion, rounded up, at least 1), as
		/// ServerDefs.ConvertTimeToHC prices it; no time costs nothing.
		/// </summary>
		static int SpeedUpPrice(int iSeconds)
		{
			JsonObject pDefs = GameData.ServerDefs();
			return iSeconds <= 0 ? 0 : GemsFor(iSeconds, pDefs["GTR"] as JsonArray, pDefs["GTG"] as JsonArray);
		}

		static void KeepTaskResult(PlayerRecord pPlayer, string sType, string sJson)
		{
			if (sType == "Upgrade")
				Keep(ref pPlayer.m_sBuildingSave, sJson);
			else if (sType == "Research")
				Keep(ref pPlayer.m_sResearchSave, sJson);
			else if (sType == "Training")
				Keep(ref pPlayer.m_sArmySave, sJson);
		}

		Reply UpdateUserOffer(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				string sOffer = pRequest.Get("offer_id", "0");
				int iCount;
				p.m_lOfferCounters.TryGetValue(sOffer, out iCount);
				p.m_lOfferCounters[sOffer] = ++iCount;
				return Ok(new JsonObject { ["hc"] = iCount });
			});
		}

		/// <summary>
		/// An in-game purchase: the item is granted (a worker, a shield's length, bullets); a shield
		/// or a worker bought in the shop is paid here in crystals at the shop's price, a hero, its
		/// levels, its booster, a skin, a pack of bullets and a hero's drop in battle at their data's
		/// prices, refused when the crystals are short. A shield's purchase date is kept by its id.
		/// </summary>
		Reply PurchaseItem(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				string sClass = pRequest.Get("item_class", string.Empty);
				int iLevel = pRequest.GetInt("item_level", 0);
				// A hero dropped in battle for crystals costs his nano drop price in crystals.
				int iPrice = sClass == "HeroDrop" ? ResourceGems("elixir", m_pData.UnitInt("HeroConfigs.xml", pRequest.Get("item_type"), iLevel, "iPriceNano")) : ShopPrice(sClass, sClass == "Worker" ? p.GetInt("worker_amount") : iLevel);
				if (!Pay(p, iPrice))
					return FailBalance(p, NOT_ENOUGH_CRYSTALS);
				JsonObject pResult = new JsonObject { ["msg"] = SUCCESS };
				if (sClass == "Worker")
					p.SetInt("worker_amount", p.GetInt("worker_amount") + 1);
				if (sClass == "Shield")
				{
					p.m_lShieldDates[Shields().FirstOrDefault(kvp => kvp.Value == iLevel).Key] = ServerState.Now();
					// A shield still running is lengthened, as PlayerInfo.SetShieldStatus adds it.
					bool bRunning = IsShielded(p);
					p.m_pInfo["shield_enabled"] = true;
					if (!bRunning)
						p.m_pInfo["shield_since"] = ServerState.Now();
					p.SetInt("shield_duration", (bRunning ? p.GetInt("shield_duration") : 0) + iLevel);
				}
				string sRefused = null;
				if (sClass == "Hero")
					sRefused = UnlockHero(p, pRequest.Get("item_type"));
				else if (sClass == "HeroLevel")
					sRefused = BuyHeroLevels(p, pRequest.Get("item_type"), iLevel);
				else if (sClass == "HeroBoost")
					sRefused = BuyHeroBoost(p, pResult);
				else if (sClass == "HERO_SKIN")
					sRefused = BuySkin(p, sClass, pRequest.Get("item_type"), iLevel);
				else if (sClass == "Bullets")
					sRefused = BuyBullets(p, pRequest.GetInt("item_type", 0));
				else if (sClass == "BuildingBoost")
					sRefused = BuyBuildingBoost(p, pRequest.Get("item_type"), iLevel, pResult);
				if (sRefused != null)
					return FailBalance(p, sRefused);
				Balance(p, pResult);
				pResult["shield_time"] = sClass == "Shield" ? iLevel : 0;
				pResult["worker_amount"] = p.GetInt("worker_amount");
				pResult["bullet"] = p.GetInt("bullets");
				pResult["hero_save"] = p.m_sHeroSave;
				return Ok(pResult);
			});
		}

		/// <summary>
		/// The crystal price of a shop item in the shop the server serves (ServedShop): a shield by
		/// its length in seconds (data "id;seconds", price), a worker by iLevel, the workers owned
		/// (data: the price of each next worker); at the item's price factor when it has one above
		/// 0, as the shop applies it (DorvenexUtility.GetShoppingInfoFinalPriceFactor);
		/// 0 for anything else.
		/// </summary>
		int ShopPrice(string sClass, int iLevel)
		{
			if (sClass != "Shield" && sClass != "Worker")
				return 0;
			System.Xml.Linq.XElement pShop = System.Xml.Linq.XElement.Parse(ServedShop(m_pData.ReadFile("ShoppingInfo.xml")));
			foreach (System.Xml.Linq.XElement pItem in pShop.Elements("Item"))
			{
				if ((string)pItem.Attribute("type") != sClass)
					continue;
				string sData = (string)pItem.Attribute("data") ?? string.Empty;
				int iPrice;
				if (sClass == "Worker")
				{
					string[] vPrices = sData.Split(',');
					iPrice = int.Parse(vPrices[Math.Clamp(iLevel - 1, 0, vPrices.Length - 1)], CultureInfo.InvariantCulture);
				}
				else if (sData.Substring(sData.IndexOf(';') + 1) == iLevel.ToString(CultureInfo.InvariantCulture))
					iPrice = int.Parse((string)pItem.Attribute("price") ?? "0", CultureInfo.InvariantCulture);
				else
					continue;
				float fFactor;
				return float.TryParse((string)pItem.Attribute("priceFactor"), NumberStyles.Float, CultureInfo.InvariantCulture, out fFactor) && fFactor > 0f ? Discount(iPrice, fFactor) : iPrice;
			}
			return 0;
		}

		/// <summary>
		/// Crystals to gold ("GOLD") or elixir ("ELIXIR"): sc_amount of the resource (Convert).
		/// Refused when the crystals are short.
		/// </summary>
		Reply ConvertHardToSoftCurrency(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				string sCurrency = pRequest.Get("soft_currency");
				int iAmount = pRequest.GetInt("sc_amount", 0);
				string sKey = sCurrency == "GOLD" ? "gold" : sCurrency == "ELIXIR" ? "elixir" : null;
				if (sKey == null || iAmount <= 0)
					return FailBalance(p, "ERROR_REQUEST_INVALID");
				if (!Convert(p, sKey, iAmount))
					return FailBalance(p, NOT_ENOUGH_CRYSTALS);
				return OkBalance(p);
			});
		}

		/// <summary>
		/// Crystals into an amount of "gold" (thorium) or "elixir" (nano): the part of it that fits
		/// in the player's storage, capped as loot is, for the crystals the server definitions'
		/// conversion table gives that part (GCR/GCG, GER/GEG: crystals interpolated between the two
		/// points around the amount, rounded up, at least 1), as the shop prices it. False, with
		/// nothing taken, when the crystals are short.
		/// </summary>
		bool Convert(PlayerRecord pPlayer, string sKey, int iAmount)
		{
			iAmount = Math.Min(iAmount, Storage(pPlayer, sKey) - pPlayer.GetInt(sKey));
			if (iAmount <= 0)
				return true;
			if (!Pay(pPlayer, ResourceGems(sKey, iAmount)))
				return false;
			pPlayer.SetInt(sKey, pPlayer.GetInt(sKey) + iAmount);
			return true;
		}

		/// <summary>
		/// How much of "gold" (thorium) or "elixir" (nano) the player's saved base stores, as the
		/// client sums it (PlayerInfo.UpdateMaxCapacity): the capacity (BuildingConfigs) of the main
		/// hall and of that resource's warehouses, at their levels.
		/// </summary>
		int Storage(PlayerRecord pPlayer, string sKey)
		{
			string sWarehouse = sKey == "gold" ? "WarehouseThorium" : "WarehouseNano";
			int iStorage = 0;
			foreach (JsonObject pBuilding in (Json.Parse(pPlayer.m_sBuildingSave) as JsonObject ?? new JsonObject()).Select(o => o.Value).OfType<JsonObject>())
			{
				string sType = Json.ToText(pBuilding["bt"] ?? pBuilding["eBuildingType"]);
				if (sType == "MainHall" || sType == sWarehouse)
					iStorage += m_pData.UnitInt("BuildingConfigs.xml", sType, Json.ToInt(pBuilding["lv"] ?? pBuilding["iLevel"]), "iCapacity");
			}
			return iStorage;
		}

		/// <summary>The shop's shields (ShoppingInfo.xml, data "id;seconds"): id to seconds.</summary>
		Dictionary<int, int> Shields()
		{
			return System.Xml.Linq.XElement.Parse(m_pData.ReadFile("ShoppingInfo.xml")).Elements("Item").Where(o => (string)o.Attribute("type") == "Shield")
				.Select(o => ((string)o.Attribute("data")).Split(';')).ToDictionary(v => int.Parse(v[0]), v => int.Parse(v[1]));
		}

		/// <summary>
		/// When the player last bought each shield, as ShieldCooldownController reads it: an entry a
		/// shield id, at its index, with the purchase date in Unix seconds (0: never bought).
		/// </summary>
		Reply ShieldDates(PlayerRecord pPlayer)
		{
			JsonArray pDates = new JsonArray();
			int iLast = Shields().Keys.DefaultIfEmpty(-1).Max();
			for (int i = 0; i <= iLast; i++)
				pDates.Add(new JsonObject { ["id"] = i, ["purchase_date"] = pPlayer.m_lShieldDates.TryGetValue(i, out long lDate) ? lDate : 0 });
			return Ok(pDates);
		}

		/// <summary>The crystals an amount of "gold" or "elixir" is worth (DorvenexUtility.CalcResourceToGems).</summary>
		static int ResourceGems(string sKey, int iAmount)
		{
			JsonObject pDefs = GameData.ServerDefs();
			return iAmount <= 0 ? 0 : GemsFor(iAmount, pDefs[sKey == "gold" ? "GCR" : "GER"] as JsonArray, pDefs[sKey == "gold" ? "GCG" : "GEG"] as JsonArray);
		}

		static int GemsFor(int iAmount, JsonArray pRange, JsonArray pGems)
		{
			int iPoints = Math.Min(pRange.Count, pGems.Count);
			int i = 0;
			while (i < iPoints - 2 && iAmount > Json.ToInt(pRange[i + 1]))
				++i;
			float fFrom = Json.ToInt(pRange[i]), fTo = Json.ToInt(pRange[i + 1]);
			float fGemsFrom = Json.ToInt(pGems[i]), fGemsTo = Json.ToInt(pGems[i + 1]);
			float fGems = fGemsFrom + (iAmount - fFrom) * (fGemsTo - fGemsFrom) / Math.Max(1f, fTo - fFrom);
			return Math.Max(1, (int)Math.Ceiling(fGems));
		}

		/// <summary>A recruit's quests as done or not in his saved base (QuestsDone).</summary>
		Reply RecruitProgress(Request pRequest)
		{
			PlayerRecord pRecruit = m_pState.Find(pRequest.GetInt("recruit_id"));
			if (pRecruit == null)
				return Fail("ERROR_PLAYER_NOT_FOUND");
			JsonObject pResult = new JsonObject();
			foreach (KeyValuePair<string, bool> kvp in QuestsDone(pRecruit))
				pResult[kvp.Key] = kvp.Value;
			return Ok(pResult);
		}

		/// <summary>
		/// Takes the crystals of a price, and counts them spent; false (nothing taken) when the
		/// player has fewer.
		/// </summary>
		static bool Pay(PlayerRecord pPlayer, int iPrice)
		{
			int iCash = pPlayer.GetInt("preemium_coins");
			if (iCash < iPrice)
				return false;
			pPlayer.SetInt("preemium_coins", iCash - iPrice);
			pPlayer.m_lCrystalsSpent.Add(new KeyValuePair<long, int>(ServerState.Now(), iPrice));
			return true;
		}

		static int Discount(int iPrice, float fFactor)
		{
			return (int)Math.Round(iPrice * fFactor);
		}

		static JsonArray Heroes(PlayerRecord pPlayer)
		{
			return Json.Parse(pPlayer.m_sHeroSave) as JsonArray ?? new JsonArray();
		}

		static JsonObject Hero(JsonArray pHeroes, string sHero)
		{
			return pHeroes.OfType<JsonObject>().FirstOrDefault(o => Json.ToText(o["eHeroType"]) == sHero);
		}

		/// <summary>
		/// A hero bought with crystals (its price the level 0 production of HeroConfigs): added to the
		/// player's heroes at level 0, its first skill learned, as a new hero starts.
		/// </summary>
		string UnlockHero(PlayerRecord pPlayer, string sHero)
		{
			string[] vSkills;
			if (sHero == null || !GameData.HERO_SKILLS.TryGetValue(sHero, out vSkills))
				return "ERROR_ITEM_NOT_FOUND";
			JsonArray pHeroes = Heroes(pPlayer);
			if (Hero(pHeroes, sHero) != null)
				return "ERROR_ITEM_ALREADY_BOUGHT";
			if (!Pay(pPlayer, m_pData.UnitInt("HeroConfigs.xml", sHero, 0, "iProduction")))
				return "ERROR_NOT_ENOUGH_FUNDS";
			JsonArray pSkills = new JsonArray();
			for (int i = 0; i < vSkills.Length; i++)
				pSkills.Add(new JsonObject { ["eSkillType"] = vSkills[i], ["iLevel"] = i == 0 ? 0 : -1 });
			JsonObject pNew = new JsonObject { ["eHeroType"] = sHero, ["iExp"] = 0, ["iLevel"] = 0, ["iSkin"] = 0, ["vSkills"] = pSkills };
			// A "first hero" entry stays last.
			int iFirst = pHeroes.ToList().FindIndex(o => o is JsonObject pObject && pObject.ContainsKey("first"));
			if (iFirst >= 0)
				pHeroes.Insert(iFirst, pNew);
			else
				pHeroes.Add(pNew);
			pPlayer.m_sHeroSave = pHeroes.ToJsonString(Json.Options);
			return null;
		}

		/// <summary>
		/// Levels of a hero bought with crystals: up to the pack's amount, no further than HeroConfigs'
		/// last level, for the production of each level gained, with the factor of the level-up pack
		/// of that amount (ServerDefs' HeroLevelUpAmount/HeroLevelUpFactor).
		/// </summary>
		string BuyHeroLevels(PlayerRecord pPlayer, string sHero, int iAmount)
		{
			JsonArray pHeroes = Heroes(pPlayer);
			JsonObject pHero = Hero(pHeroes, sHero);
			if (pHero == null)
				return "ERROR_ITEM_NOT_FOUND";
			int iStart = Json.ToInt(pHero["iLevel"]);
			int iFinal = Math.Min(iStart + iAmount, m_pData.UnitMaxLevel("HeroConfigs.xml", sHero));
			if (iAmount <= 0 || iFinal <= iStart)
				return "ERROR_MAX_LEVEL";
			int iPrice = 0;
			for (int i = iStart + 1; i <= iFinal; i++)
				iPrice += m_pData.UnitInt("HeroConfigs.xml", sHero, i, "iProduction");
			float fFactor = 1f;
			for (int iPack = 0; m_pData.Def("HeroLevelUpAmount" + iPack) != null; iPack++)
			{
				if (m_pData.Def("HeroLevelUpAmount" + iPack) == iAmount.ToString())
				{
					fFactor = m_pData.DefFloat("HeroLevelUpFactor" + iPack, 1f);
					break;
				}
			}
			if (!Pay(pPlayer, Discount(iPrice, fFactor)))
				return "ERROR_NOT_ENOUGH_FUNDS";
			pHero["iLevel"] = iFinal;
			pHero["iExp"] = 0;
			pPlayer.m_sHeroSave = pHeroes.ToJsonString(Json.Options);
			return null;
		}

		/// <summary>
		/// A hero's experience booster (ServerDefs' HeroExpBooster price, price factor, length and
		/// factor); the client puts it on its hero.
		/// </summary>
		string BuyHeroBoost(PlayerRecord pPlayer, JsonObject pResult)
		{
			int iPrice = m_pData.DefInt("HeroExpBoosterPrice", 20);
			float fPriceFactor = Math.Clamp(m_pData.DefFloat("HeroExpBoosterPriceFactor", 1f), 0f, 1f);
			if (fPriceFactor > 0f && fPriceFactor < 1f)
				iPrice = Discount(iPrice, fPriceFactor);
			if (!Pay(pPlayer, iPrice))
				return "ERROR_NOT_ENOUGH_FUNDS";
			pResult["duration"] = m_pData.Def("HeroExpBoosterDuration") ?? "0";
			pResult["factor"] = m_pData.Def("HeroExpBoosterFactor") ?? "2";
			return null;
		}

		/// <summary>
		/// A skin of Collectables.xml bought with crystals (its price, less its factor when that is a
		/// discount), kept in the player's collectables ("t", "d", "i").
		/// </summary>
		string BuySkin(PlayerRecord pPlayer, string sType, string sData, int iSkin)
		{
			System.Xml.Linq.XElement pItem = m_pData.Collectable(sType, sData, iSkin);
			if (pItem == null)
				return "ERROR_ITEM_NOT_FOUND";
			JsonArray pOwned = Json.Parse(pPlayer.m_sCollectableSave) as JsonArray ?? new JsonArray();
			if (pOwned.OfType<JsonObject>().Any(o => Json.ToText(o["t"]) == sType && Json.ToText(o["d"]) == sData && Json.ToInt(o["i"], -1) == iSkin))
				return "ERROR_ITEM_ALREADY_BOUGHT";
			float fPrice = float.Parse((string)pItem.Attribute("price") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
			float fFactor = float.Parse((string)pItem.Attribute("priceFactor") ?? "1", System.Globalization.CultureInfo.InvariantCulture);
			if (fFactor > 0f && fFactor < 1f)
				fPrice *= fFactor;
			if (!Pay(pPlayer, (int)Math.Round(fPrice)))
				return "ERROR_NOT_ENOUGH_FUNDS";
			pOwned.Add(new JsonObject { ["t"] = sType, ["d"] = sData, ["i"] = iSkin.ToString() });
			pPlayer.m_sCollectableSave = pOwned.ToJsonString(Json.Options);
			return null;
		}
		#endregion

		#region Opponents and battle logs
		/// <summary>
		/// Another player with a base, not the caller, not in "ignore_list" and not under a shield;
		/// "opponent_id" asks for one (or for the base tutorial's opponent). Not found is a JSON text
		/// with "error", as the client reads it.
		/// </summary>
		Reply FindOpponent(Request pRequest, bool bUseIgnoreList)
		{
			PlayerRecord pMe = Me(pRequest);
			// The next base of a search (not the free first one) costs the thorium of the level the
			// client sends (FWST, as ServerDefs.GetCostPerAttack prices it).
			JsonArray pCosts = (JsonArray)GameData.ServerDefs()["FWST"];
			int iRank = bUseIgnoreList ? pRequest.GetInt("anthill_level", -1) : -1;
			if (pMe != null && iRank >= 0 && iRank < pCosts.Count)
				pMe.SetInt("gold", Math.Max(0, pMe.GetInt("gold") - Json.ToInt(pCosts[iRank])));
			int iWanted = pRequest.GetInt("opponent_id");
			if (iWanted > 0)
				return TargetBase(pRequest, iWanted, true);
			if (iWanted == TUTORIAL_OPPONENT_REQUEST)
				return Ok(OpponentData(TutorialOpponent(), pMe));

			HashSet<int> lIgnore = new HashSet<int>();
			JsonArray pIgnore = bUseIgnoreList ? Json.Parse(pRequest.Get("ignore_list")) as JsonArray : null;
			if (pIgnore != null)
			{
				foreach (JsonNode pId in pIgnore)
					lIgnore.Add(Json.ToInt(pId, -1));
			}

			List<PlayerRecord> lCandidates = m_pState.m_lPlayers.Values
				.Where(o => o != pMe && !lIgnore.Contains(o.m_iId) && HasValue(o.m_sBuildingSave) && !IsShielded(o))
				.ToList();
			if (lCandidates.Count == 0)
				return new Reply { m_iPassed = 0, m_pResult = new JsonObject { ["error"] = "ERROR_OPPONENT_NOT_FOUND" }.ToJsonString(Json.Options) };
			return Ok(OpponentData(lCandidates[new Random().Next(lCandidates.Count)], pMe));
		}

		/// <summary>Under a shield that has not run out.</summary>
		static bool IsShielded(PlayerRecord pPlayer)
		{
			return ShieldLeft(pPlayer) > 0;
		}

		/// <summary>
		/// The seconds left of the player's shield (since + duration, Unix seconds); 0 or less when
		/// it is off or over.
		/// </summary>
		static long ShieldLeft(PlayerRecord pPlayer)
		{
			return Json.ToBool(pPlayer.m_pInfo["shield_enabled"]) ? Json.ToLong(pPlayer.m_pInfo["shield_since"]) + pPlayer.GetInt("shield_duration") - ServerState.Now() : 0;
		}

		Reply TargetBase(Request pRequest, int iTarget, bool bOpponent)
		{
			PlayerRecord pTarget = m_pState.Find(iTarget);
			if (pTarget == null)
			{
				if (bOpponent)
					return new Reply { m_iPassed = 0, m_pResult = new JsonObject { ["error"] = "ERROR_OPPONENT_NOT_FOUND" }.ToJsonString(Json.Options) };
				return Fail(NO_DATA);
			}
			return Ok(bOpponent ? OpponentData(pTarget, Me(pRequest)) : BaseData(pTarget));
		}

		/// <summary>The target's base to attack; "war_battle" 1 when the attack is a battle of a war.</summary>
		JsonObject OpponentData(PlayerRecord pTarget, PlayerRecord pAttacker)
		{
			JsonObject pData = BaseData(pTarget);
			pData["war_battle"] = WarBetween(pAttacker, pTarget) != null ? 1 : 0;
			return pData;
		}

		/// <summary>
		/// A battle's save (saveAttackLog, updateAttackLog, sent again during the battle): the log
		/// gets its id on the first save; each save moves the stolen increment from the defender to
		/// the attacker and keeps the attacker's army and heroes and the defender's base; the
		/// trophies change once, when the battle is finished, by the log's trophy result (the
		/// attacker's "sugar" fields are the two players' counts, not a change): the attacker wins
		/// it and the defender loses it, and gets the shield of the attack's stars. A battle of a war
		/// (WarBetween) takes nothing from the defender: its trophy result moves the war's points
		/// instead, and in a warlord event gives the attacker's clan its points (WarlordPoints). The
		/// answer holds the log id and the attacker's player save, which the client takes over, and
		/// on the first save the battle's power-ups (a revenge's bullet is used then).
		/// </summary>
		Reply SaveAttackLog(Request pRequest)
		{
			PlayerRecord pAttacker = ByCtag(pRequest);
			if (pAttacker == null)
				return Fail("ERROR_PLAYER_NOT_FOUND");
			JsonObject pLog = Json.Parse(pRequest.Get("attack_log")) as JsonObject ?? new JsonObject();

			int iLogId = Json.ToInt(pLog["id"], -1);
			AttackLogRecord pRecord;
			JsonArray pPowerups = null;
			if (iLogId <= 0 || !m_pState.m_lLogs.TryGetValue(iLogId, out pRecord))
			{
				pRecord = m_pState.CreateLog(pAttacker.m_iId, Json.ToInt(pLog["iDefenderPlayerId"], -1));
				pPowerups = NewBattle(pAttacker, pLog);
			}
			PlayerRecord pDefender = m_pState.Find(pRecord.m_iDefenderId);
			WarRecord pWar = WarBetween(pAttacker, pDefender);

			int iGold = Math.Max(0, pRequest.GetInt("stolen_gold", 0));
			int iElixir = Math.Max(0, pRequest.GetInt("stolen_elixir", 0));
			int iMaxGold = pRequest.GetInt("max_gold", int.MaxValue);
			int iMaxElixir = pRequest.GetInt("max_elixir", int.MaxValue);
			pAttacker.SetInt("gold", Math.Min(pAttacker.GetInt("gold") + iGold, iMaxGold > 0 ? iMaxGold : int.MaxValue));
			pAttacker.SetInt("elixir", Math.Min(pAttacker.GetInt("elixir") + iElixir, iMaxElixir > 0 ? iMaxElixir : int.MaxValue));
			Keep(ref pAttacker.m_sArmySave, pRequest.Get("army_json"));
			Keep(ref pAttacker.m_sHeroSave, pRequest.Get("hero_json"));
			Keep(ref pAttacker.m_sClanArmySave, pRequest.Get("clan_army_json"));
			if (pDefender != null && pDefender != pAttacker)
			{
				if (pWar == null)
				{
					pDefender.SetInt("gold", Math.Max(0, pDefender.GetInt("gold") - iGold));
					pDefender.SetInt("elixir", Math.Max(0, pDefender.GetInt("elixir") - iElixir));
				}
				Keep(ref pDefender.m_sBuildingSave, pRequest.Get("builds_json"));
				Keep(ref pDefender.m_sDefendersSave, pRequest.Get("defenders_json"));
				Keep(ref pDefender.m_sClanDefendersSave, pRequest.Get("clan_defenders_json"));
			}

			if (Json.ToBool(JsonValue.Create(pRequest.Get("battle_finished", "False"))) && !pRecord.m_bFinished)
			{
				pRecord.m_bFinished = true;
				int iTrophies = Json.ToInt(pLog["iTrophy"], 0);
				pAttacker.SetInt("m_iBattleAmount", pAttacker.GetInt("m_iBattleAmount") + 1);
				// A lost war battle's sugar goes to the defender's side, even the floor rule's gain
				// (as the war's battle log shows it: ClanWarReportInfoItem.SetItem).
				if (pWar != null)
				{
					WarBattle(pWar, pRecord, pAttacker, Json.ToBool(pLog["bAttackerWon"]) ? iTrophies : -Math.Abs(iTrophies));
					WarlordPoints(pAttacker, pDefender, pLog);
				}
				else
					pAttacker.SetInt("throphies", Math.Max(0, pAttacker.GetInt("throphies") + iTrophies));
				if (pDefender != null && pDefender != pAttacker && pWar == null)
				{
					pDefender.SetInt("throphies", Math.Max(0, pDefender.GetInt("throphies") - iTrophies));
					GiveDefeatShield(pDefender, Json.ToInt(pLog["iStars"], 0));
				}
			}

			pRecord.m_pLog = ServerLog(pRecord, pLog, pAttacker, pDefender, pWar != null);
			JsonObject pResult = new JsonObject { ["id"] = pRecord.m_iId, ["player_save"] = PlayerSave(pAttacker) };
			if (pPowerups != null)
				pResult["powerups"] = pPowerups;
			return Ok(pResult);
		}

		/// <summary>
		/// The shield a defender gets after an attack that took stars: the server definitions' length
		/// for that many stars (DST, as ServerDefs.GetShieldTime reads it), from now; a longer shield
		/// that is still on is kept.
		/// </summary>
		static void GiveDefeatShield(PlayerRecord pDefender, int iStars)
		{
			JsonArray pTimes = GameData.ServerDefs()["DST"] as JsonArray;
			if (iStars <= 0 || pTimes == null || pTimes.Count == 0)
				return;
			int iSeconds = Json.ToInt(pTimes[Math.Min(iStars, pTimes.Count - 1)], 0);
			if (iSeconds <= 0 || ShieldLeft(pDefender) >= iSeconds)
				return;
			pDefender.m_pInfo["shield_enabled"] = true;
			pDefender.m_pInfo["shield_since"] = ServerState.Now();
			pDefender.SetInt("shield_duration", iSeconds);
		}

		/// <summary>
		/// The client's log (BattleLog.ToJsonHashtable names) in the names it reads a log with
		/// (BattleLog.FromJsonObject); bWarAttack for a battle of a war.
		/// </summary>
		static JsonObject ServerLog(AttackLogRecord pRecord, JsonObject pLog, PlayerRecord pAttacker, PlayerRecord pDefender, bool bWarAttack)
		{
			JsonObject pOld = pRecord.m_pLog;
			return new JsonObject
			{
				["id"] = pRecord.m_iId,
				["attacker_id"] = pRecord.m_iAttackerId,
				["defender_id"] = pRecord.m_iDefenderId,
				["attack_date"] = pRecord.m_lDate,
				["damage"] = Json.Copy(pLog["fDamagedPercentage"]),
				["stars"] = Json.ToInt(pLog["iStars"], 0),
				["duration"] = Json.Copy(pLog["fBattleDuration"]),
				["attacker_won"] = Json.ToBool(pLog["bAttackerWon"]),
				["stolen_gold"] = Json.ToInt(pLog["iStolenThorium"], 0),
				["stolen_elixir"] = Json.ToInt(pLog["iStolenNano"], 0),
				["stolen_gold_total"] = Json.ToInt(pLog["iStolenThoriumTotal"], 0),
				["stolen_elixir_total"] = Json.ToInt(pLog["iStolenNanoTotal"], 0),
				["spent_troops"] = Json.ToText(pLog["sArmy"]),
				["spent_troops_defender"] = Json.ToText(pLog["sArmyDefender"]),
				["trophies"] = Json.ToInt(pLog["iTrophy"], 0),
				["war_attack"] = bWarAttack,
				["hero"] = Json.ToText(pLog["eHero"]),
				["iSkin"] = Json.ToText(pLog["iSkin"]),
				["attacker_clan"] = pAttacker.ClanId,
				["defender_clan"] = pDefender != null ? pDefender.ClanId : -1,
				["clan_name"] = Json.ToText(pAttacker.m_pInfo["clan_name"]) ?? string.Empty,
				["attacker"] = Json.Copy(pAttacker.m_pInfo),
				["replay_path"] = Json.ToText(pLog["sReplayDir"]) ?? "none",
				["oppened"] = pOld.ContainsKey("oppened") && Json.ToBool(pOld["oppened"]),
				["isRevenge"] = Json.ToBool(pLog["isRevenge"]),
				["has_revenged"] = pOld.ContainsKey("has_revenged") && Json.ToBool(pOld["has_revenged"]),
			};
		}

		JsonObject LogJson(AttackLogRecord pRecord)
		{
			JsonObject pLog = (JsonObject)Json.Copy(pRecord.m_pLog);
			pLog["elapsed_time"] = ServerState.Now() - pRecord.m_lDate;
			return pLog;
		}

		Reply WithLog(Request pRequest, int iLogId, Func<AttackLogRecord, Reply> delHandler)
		{
			AttackLogRecord pRecord;
			return m_pState.m_lLogs.TryGetValue(iLogId, out pRecord) ? delHandler(pRecord) : Fail(NO_DATA);
		}

		Reply PostAttackLog(Request pRequest)
		{
			return WithLog(pRequest, pRequest.GetInt("attack_id"), l =>
			{
				if (HasValue(pRequest.Get("replay")))
					l.m_pLog["replay_path"] = pRequest.Get("replay");
				Avenge(l, pRequest);
				return OkMsg();
			});
		}

		/// <summary>The attacks the player received, newest first.</summary>
		Reply AttackLogList(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				JsonArray pList = new JsonArray();
				foreach (AttackLogRecord pRecord in m_pState.m_lLogs.Values.Where(l => l.m_iDefenderId == p.m_iId).OrderByDescending(l => l.m_iId).Take(Math.Max(1, pRequest.GetInt("limit", 50))))
					pList.Add(LogJson(pRecord));
				return OkJsonText(pList);
			});
		}

		/// <summary>
		/// The mission's base: the server's own (ServerState.MISSION_BASES); with the player's progress, which holds the
		/// mission played (MissionData takes it as the current one), still to do when it is new.
		/// </summary>
		Reply MissionBase(PlayerRecord pPlayer, int iLevel)
		{
			string sBase;
			ServerState.MISSION_BASES.TryGetValue(iLevel, out sBase);
			JsonArray pList = Json.Parse(pPlayer.m_sSpSave) as JsonArray ?? new JsonArray();
			if (!pList.OfType<JsonObject>().Any(m => Json.ToInt(m["lv"], -1) == iLevel))
				pList.Add(new JsonObject { ["lv"] = iLevel, ["st"] = 1, ["me"] = -1, ["at"] = 0 });
			return Ok(new JsonObject { ["mission_info"] = pList.ToJsonString(Json.Options), ["base_save"] = sBase ?? "none" });
		}

		/// <summary>
		/// A won mission (saveSPProgress sends its progress in "options": the level, the medal held
		/// and the medal won; with no medal won nothing is sent): the level is completed, with the
		/// better medal, one attempt more. The progress is kept as the list requestSPSave hands
		/// back (MissionInfo's "lv", "st" 0 completed, "me" the medal, "at" the attempts).
		/// </summary>
		static void KeepMissionProgress(PlayerRecord pPlayer, string sOptions)
		{
			JsonObject pWon = Json.Parse(sOptions) as JsonObject;
			if (pWon == null || Json.ToInt(pWon["level"], -1) < 0)
				return;
			int iLevel = Json.ToInt(pWon["level"]);
			JsonArray pList = Json.Parse(pPlayer.m_sSpSave) as JsonArray ?? new JsonArray();
			JsonObject pMission = pList.OfType<JsonObject>().FirstOrDefault(m => Json.ToInt(m["lv"], -1) == iLevel);
			if (pMission == null)
			{
				pMission = new JsonObject { ["lv"] = iLevel, ["me"] = -1, ["at"] = 0 };
				pList.Add(pMission);
			}
			pMission["st"] = 0;
			pMission["me"] = Math.Max(Json.ToInt(pMission["me"], -1), Math.Max(Json.ToInt(pWon["current_medal"], -1), Json.ToInt(pWon["new_medal"], -1)));
			pMission["at"] = Json.ToInt(pMission["at"]) + 1;
			pPlayer.m_sSpSave = pList.ToJsonString(Json.Options);
		}
		#endregion

		#region What's new, achievements, friends, leaderboards
		Reply WhatsNew(PlayerRecord pPlayer)
		{
			int iAttacks = m_pState.m_lLogs.Values.Count(l => l.m_iDefenderId == pPlayer.m_iId && !Json.ToBool(l.m_pLog["oppened"]));
			JsonObject pResult = new JsonObject
			{
				["attacks_received"] = iAttacks,
				["league_data"] = WhatsNewLeague(pPlayer),
				["whatshot"] = WhatsHot(pPlayer),
			};
			string sDaily = Json.ToText(pPlayer.m_pInfo["daily_bonus"]);
			if (!string.IsNullOrEmpty(sDaily))
				pResult["daily_bonus"] = sDaily;
			return Ok(pResult);
		}

		/// <summary>Achievement progress arrives as {"&lt;id&gt;": progress}.</summary>
		static void MergeAchievements(PlayerRecord pPlayer, string sJson)
		{
			JsonObject pProgress = Json.Parse(sJson) as JsonObject;
			if (pProgress == null)
				return;
			foreach (KeyValuePair<string, JsonNode> kvp in pProgress)
				pPlayer.m_lAchievements[kvp.Key] = Json.ToInt(kvp.Value, 0);
		}


		void Befriend(PlayerRecord pPlayer, int iFriend, bool bAdd)
		{
			PlayerRecord pFriend = m_pState.Find(iFriend);
			if (pFriend == null || pFriend == pPlayer)
				return;
			if (bAdd)
			{
				pPlayer.m_lFriends.Add(iFriend);
				pFriend.m_lFriends.Add(pPlayer.m_iId);
			}
			else
			{
				pPlayer.m_lFriends.Remove(iFriend);
				pFriend.m_lFriends.Remove(pPlayer.m_iId);
			}
		}

		Reply FriendList(PlayerRecord pPlayer)
		{
			JsonArray pList = new JsonArray();
			foreach (int iFriend in pPlayer.m_lFriends)
			{
				PlayerRecord pFriend = m_pState.Find(iFriend);
				if (pFriend != null)
					pList.Add(new JsonObject { ["id"] = iFriend, ["friend"] = Json.Copy(pFriend.m_pInfo) });
			}
			return Ok(pList);
		}

		static JsonArray PlayerBoard(IEnumerable<PlayerRecord> lPlayers, int iOffset, int iLimit)
		{
			JsonArray pList = new JsonArray();
			int iRank = 0;
			foreach (PlayerRecord pPlayer in lPlayers.OrderByDescending(o => o.GetInt("throphies")).ThenBy(o => o.m_iId))
			{
				iRank++;
				if (iRank <= iOffset || pList.Count >= Math.Max(1, iLimit))
					continue;
				pList.Add(new JsonObject
				{
					["rank"] = iRank,
					["id"] = pPlayer.m_iId,
					["player_id"] = pPlayer.m_iId,
					["player_name"] = pPlayer.Name,
					["name"] = pPlayer.Name,
					["level"] = pPlayer.GetInt("level", 1),
					["trophies"] = pPlayer.GetInt("throphies"),
					["throphies"] = pPlayer.GetInt("throphies"),
					["clan_id"] = pPlayer.ClanId,
					["clan_name"] = Json.ToText(pPlayer.m_pInfo["clan_name"]) ?? string.Empty,
					["clan_logo_path"] = Json.ToText(pPlayer.m_pInfo["clan_logo_path"]) ?? string.Empty,
				});
			}
			return pList;
		}
		#endregion

		#region Clans
		Reply WithClan(Request pRequest, int iClanId, Func<ClanRecord, Reply> delHandler)
		{
			ClanRecord pClan;
			if (iClanId <= 0)
			{
				PlayerRecord pMe = Me(pRequest);
				iClanId = pMe != null ? pMe.ClanId : -1;
			}
			return m_pState.m_lClans.TryGetValue(iClanId, out pClan) ? delHandler(pClan) : Fail(NO_DATA);
		}

		IEnumerable<ClanRecord> ClansNamed(string sName)
		{
			sName = sName ?? string.Empty;
			return m_pState.m_lClans.Values.Where(c => (Json.ToText(c.m_pInfo["name"]) ?? string.Empty).IndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0);
		}

		int ClanTrophies(ClanRecord pClan)
		{
			return pClan.m_lMembers.Sum(i => m_pState.Find(i) != null ? m_pState.Find(i).GetInt("throphies") : 0);
		}

		/// <summary>The clan in the names ClanInfoController.OnGetClanInfoFinish reads.</summary>
		JsonObject ClanJson(ClanRecord pClan, PlayerRecord pViewer)
		{
			PlayerRecord pLeader = m_pState.Find(pClan.m_iLeaderId);
			int iRole = pViewer == null || !pClan.m_lMembers.Contains(pViewer.m_iId) ? -1 : Role(pClan, pViewer.m_iId);
			string sName = Json.ToText(pClan.m_pInfo["name"]) ?? string.Empty;
			JsonObject pResult = new JsonObject
			{
				["id"] = pClan.m_iId,
				["clan_id"] = pClan.m_iId,
				["name"] = sName,
				["clan_name"] = sName,
				["description"] = Json.ToText(pClan.m_pInfo["description"]) ?? string.Empty,
				["join_type"] = Json.ToInt(pClan.m_pInfo["join_type"], 0),
				["required_trophy"] = Json.ToInt(pClan.m_pInfo["required_trophy"], 0),
				["logo_path"] = Json.ToText(pClan.m_pInfo["logo_path"]) ?? string.Empty,
				["total_trophies"] = ClanTrophies(pClan),
				["trophies"] = ClanTrophies(pClan),
				["current_balance"] = pClan.m_iFunds,
				["members_count"] = pClan.m_lMembers.Count,
				["league_level"] = LOWEST_LEAGUE,
				["victories"] = pClan.m_iVictories,
				["defeats"] = pClan.m_iDefeats,
				["war_clan_id"] = -1,
				["war_clan_name"] = string.Empty,
				["war_clan_logo"] = string.Empty,
				["active_war"] = -1,
				["war_state"] = "NO_WAR",
				["time_left"] = 0,
				["is_war_participant"] = false,
				["pl_role"] = iRole,
				["cp_cnt"] = pClan.m_lRoles.Values.Count(i => i == ROLE_CAPTAIN),
				["join_request_count"] = pClan.m_lJoinRequests.Count,
				["war_request"] = m_lWarRequests.Count(w => w.m_iClan2 == pClan.m_iId),
				["donation_request"] = 0,
				["leader"] = new JsonObject { ["id"] = pClan.m_iLeaderId, ["name"] = pLeader != null ? pLeader.Name : string.Empty },
			};
			WarFields(pClan, pViewer, pResult);
			return pResult;
		}

		/// <summary>The clans from iOffset, with the viewer's pending join or war request marked ("pending").</summary>
		JsonArray ClanList(IEnumerable<ClanRecord> lClans, int iOffset, int iLimit, PlayerRecord pViewer)
		{
			JsonArray pList = new JsonArray();
			int iRank = 0;
			foreach (ClanRecord pClan in lClans.OrderByDescending(ClanTrophies).ThenBy(c => c.m_iId))
			{
				iRank++;
				if (iRank <= iOffset || pList.Count >= Math.Max(1, iLimit))
					continue;
				JsonObject pItem = ClanJson(pClan, null);
				pItem["rank"] = iRank;
				pItem["pending"] = Pending(pClan, pViewer) ? 1 : 0;
				pList.Add(pItem);
			}
			return pList;
		}

		JsonArray Members(ClanRecord pClan)
		{
			JsonArray pList = new JsonArray();
			foreach (int iMember in pClan.m_lMembers)
			{
				PlayerRecord pMember = m_pState.Find(iMember);
				if (pMember == null)
					continue;
				long lJoined;
				pClan.m_lJoinDates.TryGetValue(iMember, out lJoined);
				pList.Add(new JsonObject
				{
					["player"] = Json.Copy(pMember.m_pInfo),
					["join_date"] = lJoined,
					["day_donation"] = 0,
					["role"] = Role(pClan, iMember),
				});
			}
			return pList;
		}

		static void SetMembership(PlayerRecord pPlayer, ClanRecord pClan)
		{
			pPlayer.m_pInfo["clan_id"] = pClan != null ? pClan.m_iId : -1;
			pPlayer.m_pInfo["clan_name"] = pClan != null ? Json.ToText(pClan.m_pInfo["name"]) ?? string.Empty : string.Empty;
			pPlayer.m_pInfo["clan_logo_path"] = pClan != null ? Json.ToText(pClan.m_pInfo["logo_path"]) ?? string.Empty : string.Empty;
		}

		void AddMember(ClanRecord pClan, PlayerRecord pPlayer)
		{
			if (!pClan.m_lMembers.Contains(pPlayer.m_iId))
				pClan.m_lMembers.Add(pPlayer.m_iId);
			pClan.m_lJoinDates[pPlayer.m_iId] = ServerState.Now();
			pClan.m_lRoles[pPlayer.m_iId] = pPlayer.m_iId == pClan.m_iLeaderId ? ROLE_GENERAL : ROLE_MEMBER;
			foreach (int iRequest in pClan.m_lJoinRequests.Where(kvp => kvp.Value == pPlayer.m_iId).Select(kvp => kvp.Key).ToList())
				pClan.m_lJoinRequests.Remove(iRequest);
			SetMembership(pPlayer, pClan);
		}

		void LeaveClan(PlayerRecord pPlayer)
		{
			ClanRecord pClan;
			if (m_pState.m_lClans.TryGetValue(pPlayer.ClanId, out pClan))
			{
				pClan.m_lMembers.Remove(pPlayer.m_iId);
				pClan.m_lRoles.Remove(pPlayer.m_iId);
				if (pClan.m_lMembers.Count == 0)
					m_pState.m_lClans.Remove(pClan.m_iId);
				else if (pClan.m_iLeaderId == pPlayer.m_iId)
				{
					// The highest ranked member, the longest in the clan first, leads.
					pClan.m_iLeaderId = pClan.m_lMembers.OrderBy(i => Role(pClan, i)).First();
					pClan.m_lRoles[pClan.m_iLeaderId] = ROLE_GENERAL;
				}
			}
			SetMembership(pPlayer, null);
			pPlayer.m_lClanLeaveDate = ServerState.Now();
			pPlayer.m_pInfo["clan_cooldown"] = ClanCooldown(pPlayer);
		}

		/// <summary>A new clan led by the caller; its fee (CCF) comes out of the caller's gold.</summary>
		Reply CreateClan(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				int iFee = Json.ToInt(GameData.ServerDefs()["CCF"], 0);
				if (p.GetInt("gold") < iFee)
					return Fail("ERROR_NOT_ENOUGH_FUNDS");
				if (p.ClanId > 0)
					LeaveClan(p);
				p.SetInt("gold", p.GetInt("gold") - iFee);
				ClanRecord pClan = m_pState.CreateClan(p, Json.Parse(pRequest.Get("clan_json")) as JsonObject);
				AddMember(pClan, p);
				return ClanSaved(p, pClan);
			});
		}

		Reply UpdateClan(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				ClanRecord pClan;
				if (!m_pState.m_lClans.TryGetValue(p.ClanId, out pClan))
					return Fail(NO_DATA);
				JsonObject pInfo = Json.Parse(pRequest.Get("clan_json")) as JsonObject;
				if (pInfo != null)
				{
					foreach (KeyValuePair<string, JsonNode> kvp in pInfo)
						pClan.m_pInfo[kvp.Key] = Json.Copy(kvp.Value);
				}
				foreach (int iMember in pClan.m_lMembers)
				{
					PlayerRecord pMember = m_pState.Find(iMember);
					if (pMember != null)
						SetMembership(pMember, pClan);
				}
				return ClanSaved(p, pClan);
			});
		}

		static Reply ClanSaved(PlayerRecord pPlayer, ClanRecord pClan)
		{
			JsonObject pResult = Balance(pPlayer, new JsonObject { ["msg"] = SUCCESS, ["clan_id"] = pClan.m_iId, ["league_level"] = LOWEST_LEAGUE });
			return Ok(pResult, new JsonObject { ["clan_id"] = pClan.m_iId });
		}

		/// <summary>
		/// The clan as JSON text holding "clan" as JSON text again (the client parses both levels
		/// from strings), with "members" alongside.
		/// </summary>
		Reply ClanInfo(Request pRequest)
		{
			return WithClan(pRequest, pRequest.GetInt("clan_id"), c => OkJsonText(new JsonObject
			{
				["clan"] = ClanJson(c, Me(pRequest)).ToJsonString(Json.Options),
				["members"] = Members(c).ToJsonString(Json.Options),
			}));
		}

		/// <summary>
		/// Joins an open clan straight away (the answer is the clan id as text), asks to join a clan
		/// by request ("0"); a closed clan, a member of a clan or a player in his leave cooldown is
		/// refused.
		/// </summary>
		Reply JoinClan(Request pRequest)
		{
			return WithMe(pRequest, p =>
			{
				ClanRecord pClan;
				if (!m_pState.m_lClans.TryGetValue(pRequest.GetInt("clan_id"), out pClan))
					return Fail(NO_DATA);
				if (pClan.m_lMembers.Count >= Json.ToInt(GameData.ServerDefs()["CMML"], 50))
					return Fail("ERROR_CLAN_IS_FULL");
				if (p.GetInt("throphies") < Json.ToInt(pClan.m_pInfo["required_trophy"], 0))
					return Fail("ERROR_NOT_ENOUGH_SUGAR");
				if (p.ClanId > 0 || ClanCooldown(p) > 0 || Json.ToInt(pClan.m_pInfo["join_type"], JOIN_ANYONE) == JOIN_CLOSED)
					return Fail("ERROR_ACTION_NOT_ALLOWED");
				if (Json.ToInt(pClan.m_pInfo["join_type"], JOIN_ANYONE) == JOIN_BY_REQUEST)
				{
					// The request waits for a member who may accept it; the answer is no clan yet.
					if (!pClan.m_lJoinRequests.ContainsValue(p.m_iId))
						pClan.m_lJoinRequests[m_iNextRequestId++] = p.m_iId;
					return OkText("0");
				}
				AddMember(pClan, p);
				return OkText(pClan.m_iId.ToString());
			});
		}

		#endregion
	}
}
