// Stands in for the game's web service: its players, clans and battle logs, kept in memory for the
// life of the process (nothing is written to disk).
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// One player: the record the client reads as player_save, and every save the client pushed, as
	/// the text it sent ("none" where nothing was saved yet).
	/// </summary>
	public class PlayerRecord
	{
		public int m_iId;
		public string m_sUid;
		public string m_sDeviceKey;
		public JsonObject m_pInfo;

		public string m_sHeroSave = "none";
		public string m_sBuildingSave = "none";
		public string m_sArmySave = "none";
		public string m_sResearchSave = "none";
		public string m_sDefendersSave = "none";
		public string m_sClanArmySave = "none";
		public string m_sClanDefendersSave = "none";
		public string m_sCollectableSave = "none";
		public string m_sSpSave = "none";

		/// <summary>Tasks in the layout SceneBuildingInfo.LoadAllTasksFromJson reads.</summary>
		public List<JsonObject> m_lTasks = new List<JsonObject>();
		public Dictionary<string, int> m_lAchievements = new Dictionary<string, int>();
		public HashSet<string> m_lCollectedAchievements = new HashSet<string>();
		public Dictionary<string, int> m_lOfferCounters = new Dictionary<string, int>();
		/// <summary>The crystals spent (Routes.Pay): when, how many.</summary>
		public List<KeyValuePair<long, int>> m_lCrystalsSpent = new List<KeyValuePair<long, int>>();
		public HashSet<int> m_lFriends = new HashSet<int>();
		/// <summary>Shield id (ShoppingInfo "id;seconds") to its last purchase date, Unix seconds.</summary>
		public Dictionary<int, long> m_lShieldDates = new Dictionary<int, long>();
		public long m_lClanLeaveDate = -1;

		public int GetInt(string sKey, int iDefault = 0)
		{
			return Json.ToInt(m_pInfo[sKey], iDefault);
		}

		public void SetInt(string sKey, int iValue)
		{
			m_pInfo[sKey] = iValue;
		}

		public string Name
		{
			get { return Json.ToText(m_pInfo["name"]) ?? string.Empty; }
		}

		public int ClanId
		{
			get { return GetInt("clan_id", -1); }
		}
	}

	public class ClanRecord
	{
		public int m_iId;
		public int m_iLeaderId;
		public JsonObject m_pInfo = new JsonObject();
		public List<int> m_lMembers = new List<int>();
		public Dictionary<int, long> m_lJoinDates = new Dictionary<int, long>();
		public int m_iFunds;
		/// <summary>Member to rank (1 general, 2 captain, 3 sergeant, 4 member, the client's CLAN_PATENTS).</summary>
		public Dictionary<int, int> m_lRoles = new Dictionary<int, int>();
		/// <summary>Requests to join: request id to the asking player.</summary>
		public Dictionary<int, int> m_lJoinRequests = new Dictionary<int, int>();
		/// <summary>Each member's reputation from trophy donations, and the day's donations.</summary>
		public Dictionary<int, int> m_lReputation = new Dictionary<int, int>();
		public Dictionary<int, int> m_lDayDonations = new Dictionary<int, int>();
		public long m_lDonationDay = -1;
		public int m_iVictories;
		public int m_iDefeats;
		/// <summary>The war the clan is in (or whose result it shows), -1 when none.</summary>
		public int m_iWarId = -1;
	}

	public class AttackLogRecord
	{
		public int m_iId;
		public int m_iAttackerId;
		public int m_iDefenderId;
		public long m_lDate;
		public JsonObject m_pLog = new JsonObject();
		public string m_sReplay;
		public bool m_bFinished;
	}

	public class ServerState
	{
		public Dictionary<int, PlayerRecord> m_lPlayers = new Dictionary<int, PlayerRecord>();
		public Dictionary<string, int> m_lCtags = new Dictionary<string, int>();
		public Dictionary<int, ClanRecord> m_lClans = new Dictionary<int, ClanRecord>();
		public Dictionary<int, AttackLogRecord> m_lLogs = new Dictionary<int, AttackLogRecord>();

		int m_iNextPlayerId = 1000;
		int m_iNextTaskId = 1;
		int m_iNextClanId = 1;
		int m_iNextLogId = 1;

		/// <summary>
		/// The server's clock (Unix seconds): the real clock, unless a test's own call sets another
		/// (one that lets time pass as fast as the game's simulated frames).
		/// </summary>
		public static Func<long> Clock = () => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		public static long Now()
		{
			return Clock();
		}

		public PlayerRecord Find(int iId)
		{
			PlayerRecord pPlayer;
			return m_lPlayers.TryGetValue(iId, out pPlayer) ? pPlayer : null;
		}

		public PlayerRecord FindByUid(string sUid)
		{
			if (string.IsNullOrEmpty(sUid))
				return null;
			foreach (PlayerRecord pPlayer in m_lPlayers.Values)
			{
				if (pPlayer.m_sUid == sUid)
					return pPlayer;
			}
			return null;
		}

		public PlayerRecord FindByDevice(string sDeviceKey)
		{
			if (string.IsNullOrEmpty(sDeviceKey))
				return null;
			foreach (PlayerRecord pPlayer in m_lPlayers.Values)
			{
				if (pPlayer.m_sDeviceKey == sDeviceKey)
					return pPlayer;
			}
			return null;
		}

		/// <summary>
		/// The base of a new player who starts the tutorial: the main hall alone, at its first level (0,
		/// as SceneBuildingInfo.CreateMainHall makes it) in the middle of the grid, in the layout the
		/// game's own save leaves a base in ("_version" 3, short keys, each building under the fixed id
		/// it keeps, the id counter past them). The tutorial's last part
		/// (TutorialManagementReconstruction) places the other first buildings itself.
		/// </summary>
		public const string STARTING_BASE = "{\"_version\":3,\"_iBuildCount\":2,\"Q2\":{\"id\":\"Q2\",\"ct\":\"StoreBuilding\",\"lv\":0,\"pos\":[0,0,0],\"bt\":\"MainHall\"}}";

		/// <summary>
		/// The base of a new player whose tutorial is cleared: the base the tutorial leaves
		/// (TutorialManagementReconstruction's rebuild: main hall, the two extractors, the bots
		/// factory and camp, the heroes hall, at their first level and places), same layout as above.
		/// </summary>
		public const string TUTORIAL_BASE = "{\"_version\":3,\"_iBuildCount\":12"
			+ ",\"Q2\":{\"id\":\"Q2\",\"ct\":\"StoreBuilding\",\"lv\":0,\"pos\":[10,0,-5],\"bt\":\"MainHall\"}"
			+ ",\"Q4\":{\"id\":\"Q4\",\"ct\":\"ResourceColletor\",\"lv\":0,\"pos\":[-20,0,-15],\"bt\":\"ExtractorNano\"}"
			+ ",\"Q6\":{\"id\":\"Q6\",\"ct\":\"ResourceColletor\",\"lv\":0,\"pos\":[-20,0,5],\"bt\":\"ExtractorThorium\"}"
			+ ",\"Q8\":{\"id\":\"Q8\",\"ct\":\"NBF\",\"lv\":0,\"pos\":[10,0,20],\"bt\":\"NanoBotsFactory\"}"
			+ ",\"Qa\":{\"id\":\"Qa\",\"ct\":\"NBC\",\"lv\":0,\"pos\":[40,0,20],\"bt\":\"NanoBotsCamp\"}"
			+ ",\"Qc\":{\"id\":\"Qc\",\"ct\":\"HeroesHall\",\"lv\":0,\"pos\":[10,0,-35],\"bt\":\"HeroesHall\"}}";

		/// <summary>
		/// The hero of a new player who starts the tutorial, in the hero save's layout
		/// (HeroInfo.ToJsonHashtable): Maximus, the hero the tutorial's battle plays, as
		/// HeroInfo.CreateDefaultHero makes him (level 1, the first skill at 0, the others locked).
		/// A player whose tutorial is cleared gets him from the heroes hall instead.
		/// </summary>
		public const string STARTING_HEROES = "[{\"eHeroType\":\"HERO_MAXIMUS\",\"iExp\":0,\"iLevel\":1,\"iSkin\":0,\"bss\":\"0\",\"bsd\":\"0\",\"bsf\":1,\"vSkills\":[{\"eSkillType\":\"GROUND_SHAKE\",\"iLevel\":0},{\"eSkillType\":\"FURY\",\"iLevel\":-1},{\"eSkillType\":\"INCREASE_ARMOR\",\"iLevel\":-1},{\"eSkillType\":\"SPECIAL_MOVE\",\"iLevel\":-1}]}]";
		/// The single player missions' bases (MissionConfigs levels 0 to 2): a main hall holding the
		/// treasure ("sd", in the short layout a base save has from its version 3) with a strong
		/// tower and a ground trap on the way in from the west (the treasure hunt the first
		/// mission's tutorial plays); then, in the long layout of version 2, a main hall with its
		/// warehouses of thorium and nano; a main hall behind two towers and two traps.
		/// </summary>
		public static readonly Dictionary<int, string> MISSION_BASES = new Dictionary<int, string>
		{
			{ 0, "{\"_version\":3,\"_iBuildCount\":3"
				+ ",\"BuildingMainHall0\":{\"ct\":\"StoreBuilding\",\"id\":\"BuildingMainHall0\",\"lv\":0,\"pos\":[0,0,0],\"bt\":\"MainHall\",\"bs\":\"READY\",\"sd\":\"1\"}"
				+ ",\"BuildingStrongTower1\":{\"ct\":\"BaseTower\",\"id\":\"BuildingStrongTower1\",\"lv\":0,\"pos\":[15,0,15],\"bt\":\"StrongTower\",\"bs\":\"READY\"}"
				+ ",\"BuildingGroundTrap2\":{\"ct\":\"TrapMine\",\"id\":\"BuildingGroundTrap2\",\"lv\":0,\"pos\":[-20,0,0],\"bt\":\"GroundTrap\",\"bs\":\"READY\"}}" },
			{ 1, "{\"BuildingMainHall0\":{\"classType\":\"StoreBuilding\",\"sBuildingId\":\"BuildingMainHall0\",\"vPos\":[0,0,0],\"iRepairStartTime\":\"-1\",\"eBuildingState\":\"READY\",\"iLevel\":0,\"eBuildingType\":\"MainHall\"}"
				+ ",\"BuildingWarehouseThorium1\":{\"classType\":\"StoreBuilding\",\"sBuildingId\":\"BuildingWarehouseThorium1\",\"vPos\":[-20,0,15],\"iRepairStartTime\":\"-1\",\"eBuildingState\":\"READY\",\"iLevel\":0,\"eBuildingType\":\"WarehouseThorium\"}"
				+ ",\"BuildingWarehouseNano2\":{\"classType\":\"StoreBuilding\",\"sBuildingId\":\"BuildingWarehouseNano2\",\"vPos\":[-20,0,-15],\"iRepairStartTime\":\"-1\",\"eBuildingState\":\"READY\",\"iLevel\":0,\"eBuildingType\":\"WarehouseNano\"}"
				+ ",\"_version\":2,\"_iBuildCount\":3}" },
			{ 2, "{\"BuildingMainHall0\":{\"classType\":\"StoreBuilding\",\"sBuildingId\":\"BuildingMainHall0\",\"vPos\":[0,0,0],\"iRepairStartTime\":\"-1\",\"eBuildingState\":\"READY\",\"iLevel\":0,\"eBuildingType\":\"MainHall\"}"
				+ ",\"BuildingStrongTower1\":{\"classType\":\"BaseTower\",\"sBuildingId\":\"BuildingStrongTower1\",\"vPos\":[-20,0,15],\"iRepairStartTime\":\"-1\",\"eBuildingState\":\"READY\",\"iLevel\":0,\"eBuildingType\":\"StrongTower\"}"
				+ ",\"BuildingStrongTower2\":{\"classType\":\"BaseTower\",\"sBuildingId\":\"BuildingStrongTower2\",\"vPos\":[-20,0,-15],\"iRepairStartTime\":\"-1\",\"eBuildingState\":\"READY\",\"iLevel\":0,\"eBuildingType\":\"StrongTower\"}"
				+ ",\"BuildingGroundTrap3\":{\"classType\":\"TrapMine\",\"sBuildingId\":\"BuildingGroundTrap3\",\"vPos\":[-35,0,5],\"iRepairStartTime\":\"-1\",\"eBuildingState\":\"READY\",\"iLevel\":0,\"eBuildingType\":\"GroundTrap\"}"
				+ ",\"BuildingGroundTrap4\":{\"classType\":\"TrapMine\",\"sBuildingId\":\"BuildingGroundTrap4\",\"vPos\":[-35,0,-5],\"iRepairStartTime\":\"-1\",\"eBuildingState\":\"READY\",\"iLevel\":0,\"eBuildingType\":\"GroundTrap\"}"
				+ ",\"_version\":2,\"_iBuildCount\":5}" },
		};

		/// <summary>
		/// The tutorial state the game gives a player who finished it (Defs.TUTORIAL_CLEAR).
		/// </summary>
		public const string TUTORIAL_CLEAR = "ManagementTutorialFinished";

		/// <summary>
		/// Whether a new player starts the tutorial ("tutodata" empty, the main hall alone) or has it
		/// cleared (TUTORIAL_CLEAR, the base the tutorial leaves). The tutorial is played by a person;
		/// the server's command line chooses (see Program).
		/// </summary>
		public bool m_bNewPlayersStartTutorial = false;

		/// <summary>
		/// The game event that runs (an event_type of Events.json), null for none; the server's
		/// command line chooses (see Program).
		/// </summary>
		public string m_sEvent;

		/// <summary>
		/// A new player: the record a first login expects (resources, one level, the tutorial state
		/// above), its base, and no other save yet ("none"). iId above 0 keeps an id the client
		/// already holds (a restarted server).
		/// </summary>
		public PlayerRecord CreatePlayer(int iId, string sUid, string sDeviceKey)
		{
			if (iId <= 0 || m_lPlayers.ContainsKey(iId))
				iId = m_iNextPlayerId;
			m_iNextPlayerId = Math.Max(m_iNextPlayerId, iId + 1);

			long lNow = Now();
			PlayerRecord pPlayer = new PlayerRecord();
			pPlayer.m_iId = iId;
			pPlayer.m_sUid = string.IsNullOrEmpty(sUid) ? Guid.NewGuid().ToString("N") : sUid;
			pPlayer.m_sDeviceKey = sDeviceKey;
			pPlayer.m_sBuildingSave = m_bNewPlayersStartTutorial ? STARTING_BASE : TUTORIAL_BASE;
			if (m_bNewPlayersStartTutorial)
				pPlayer.m_sHeroSave = STARTING_HEROES;
			pPlayer.m_pInfo = new JsonObject
			{
				["id"] = iId,
				["uid"] = pPlayer.m_sUid,
				["name"] = "Player" + iId,
				["image"] = "none",
				["tutodata"] = m_bNewPlayersStartTutorial ? string.Empty : TUTORIAL_CLEAR,
				["level"] = 1,
				["xp"] = 0,
				["gold"] = 1000,
				["elixir"] = 1000,
				["preemium_coins"] = 250,
				["worker_amount"] = 2,
				["throphies"] = 0,
				["dharma_points"] = 0,
				["m_iBattleAmount"] = 0,
				["bullets"] = 0,
				["fb_account"] = "none",
				["tw_account"] = "none",
				["clan_id"] = -1,
				["clan_name"] = string.Empty,
				["clan_logo_path"] = string.Empty,
				["shield_enabled"] = false,
				["shield_since"] = lNow,
				["shield_duration"] = 0,
				["daily_bonus"] = string.Empty,
				["time_bonus"] = string.Empty,
				["first_login"] = lNow,
				["event_login"] = lNow,
				["last_save"] = lNow,
				["is_online"] = 1,
				["vip_level"] = 0,
				["spendings"] = 0,
				["clan_cooldown"] = -1,
			};
			m_lPlayers[iId] = pPlayer;
			return pPlayer;
		}

		public int NewTaskId()
		{
			return m_iNextTaskId++;
		}

		public ClanRecord CreateClan(PlayerRecord pLeader, JsonObject pInfo)
		{
			ClanRecord pClan = new ClanRecord();
			pClan.m_iId = m_iNextClanId++;
			pClan.m_iLeaderId = pLeader.m_iId;
			pClan.m_pInfo = pInfo ?? new JsonObject();
			m_lClans[pClan.m_iId] = pClan;
			return pClan;
		}

		public AttackLogRecord CreateLog(int iAttackerId, int iDefenderId)
		{
			AttackLogRecord pLog = new AttackLogRecord();
			pLog.m_iId = m_iNextLogId++;
			pLog.m_iAttackerId = iAttackerId;
			pLog.m_iDefenderId = iDefenderId;
			pLog.m_lDate = Now();
			m_lLogs[pLog.m_iId] = pLog;
			return pLog;
		}
	}

	/// <summary>
	/// Lenient readers for values the client sends: numbers may come as JSON numbers or as text,
	/// booleans as true/false or "True"/"False".
	/// </summary>
	public static class Json
	{
		/// <summary>Quotes as \" and non-ASCII text as it is, not as \u escapes.</summary>
		public static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static JsonNode Parse(string sText)
		{
			if (string.IsNullOrEmpty(sText) || sText == "none")
				return null;
			try
			{
				return JsonNode.Parse(sText);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static string ToText(JsonNode pNode)
		{
			if (pNode == null)
				return null;
			if (pNode is JsonValue)
			{
				string sText;
				if (pNode.AsValue().TryGetValue(out sText))
					return sText;
			}
			return pNode.ToJsonString(Json.Options);
		}

		public static long ToLong(JsonNode pNode, long lDefault = 0)
		{
			string sText = ToText(pNode);
			if (sText == null)
				return lDefault;
			long lValue;
			if (long.TryParse(sText, out lValue))
				return lValue;
			double dValue;
			if (double.TryParse(sText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dValue))
				return (long)dValue;
			return lDefault;
		}

		public static int ToInt(JsonNode pNode, int iDefault = 0)
		{
			return (int)ToLong(pNode, iDefault);
		}

		public static bool ToBool(JsonNode pNode, bool bDefault = false)
		{
			string sText = ToText(pNode);
			if (sText == null)
				return bDefault;
			bool bValue;
			if (bool.TryParse(sText, out bValue))
				return bValue;
			return sText == "1";
		}

		public static JsonNode Copy(JsonNode pNode)
		{
			return pNode == null ? null : JsonNode.Parse(pNode.ToJsonString(Json.Options));
		}
	}
}
