// Stands in for the game's web service: what follows and goes with an attack, kept in memory: the
// resources a defender retrieves from an attack's log and the bonus of a revenge, the list of the
// players who attacked the caller (the revenge targets) with the bullets a revenge attack uses, and
// the power-ups the server hands out for a battle, dropped and picked up there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>A power-up handed out for a battle: its EFFECT type, its p1, and what became of it.</summary>
	public class PowerupRecord
	{
		public int m_iId;
		public int m_iPlayerId;
		public string m_sType;
		public float m_fP1;
		public bool m_bDropped;
		public bool m_bPicked;
	}

	public partial class Routes
	{
		/// <summary>
		/// The drops the server hands out, in turn, four a battle (one for each damage fraction of
		/// PowerupDropPercentage): the EFFECT type, and p1 and p2 as PowerUpDrop.Ruller reads them: a
		/// resource bonus's amount (p1); the share of their maximum health the allies around are
		/// healed (p1) within a radius (p2); the speed or damage factor (p1) for seconds (p2); the
		/// hero's skills' cooldown factor (p1) for seconds (p2); a number of units (p1).
		/// </summary>
		static readonly (string, float, float)[] POWERUPS =
		{
			("CrystalBonus", 5f, 0f),
			("Health", 0.3f, 5f),
			("ThoriumBonus", 500f, 0f),
			("Haste", 1.5f, 10f),
			("OilBonus", 500f, 0f),
			("DoubleDamage", 2f, 15f),
			("Beetle", 3f, 0f),
			("Cooldown", 0.5f, 15f),
		};
		const int POWERUPS_A_BATTLE = 4;

		readonly Dictionary<int, PowerupRecord> m_lPowerups = new Dictionary<int, PowerupRecord>();
		int m_iNextPowerup;
		/// <summary>Each player's last weekly reset of the bullets (Unix seconds).</summary>
		readonly Dictionary<int, long> m_lBulletResets = new Dictionary<int, long>();

		/// <summary>A share of the server definitions ("RRPC", "VGPC").</summary>
		static float Share(string sKey)
		{
			float fShare;
			return float.TryParse(Json.ToText(GameData.ServerDefs()[sKey]), NumberStyles.Float, CultureInfo.InvariantCulture, out fShare) ? fShare : 0f;
		}

		/// <summary>
		/// Adds to a resource up to the storage the client sends (none when 0 or less); a balance
		/// already above it is kept.
		/// </summary>
		static void Credit(PlayerRecord pPlayer, string sKey, int iAmount, int iStorage)
		{
			int iHas = pPlayer.GetInt(sKey);
			int iNew = iHas + Math.Max(0, iAmount);
			if (iStorage > 0)
				iNew = Math.Max(iHas, Math.Min(iNew, iStorage));
			pPlayer.SetInt(sKey, iNew);
		}

		#region Revenge
		/// <summary>
		/// retrieveResourcesFromRevenge: the defender of an attack not avenged yet takes back the
		/// server definitions' share (RRPC) of what it stole, up to his storage; the attack is then
		/// avenged.
		/// </summary>
		Reply RetrieveResources(Request pRequest)
		{
			return WithMe(pRequest, p => WithLog(pRequest, pRequest.GetInt("attacklog_id"), l =>
			{
				if (l.m_iDefenderId == p.m_iId && !Json.ToBool(l.m_pLog["has_revenged"]))
				{
					float fShare = Share("RRPC");
					Credit(p, "gold", (int)(fShare * Json.ToInt(l.m_pLog["stolen_gold_total"])), pRequest.GetInt("player_max_gold", 0));
					Credit(p, "elixir", (int)(fShare * Json.ToInt(l.m_pLog["stolen_elixir_total"])), pRequest.GetInt("player_max_elixir", 0));
					l.m_pLog["has_revenged"] = true;
				}
				return OkBalance(p);
			}));
		}

		/// <summary>
		/// A battle that avenged an attack on its attacker (processPostAttackLogUpdate's revenge_id):
		/// once, the attacker gets the server definitions' revenge bonus (VGPC) of what this battle
		/// stole, as the battle's summary shows it, up to his storage; the attack is avenged.
		/// </summary>
		void Avenge(AttackLogRecord pBattle, Request pRequest)
		{
			AttackLogRecord pAttack;
			PlayerRecord pAttacker = m_pState.Find(pBattle.m_iAttackerId);
			if (pAttacker == null || !m_pState.m_lLogs.TryGetValue(pRequest.GetInt("revenge_id"), out pAttack)
				|| pAttack.m_iDefenderId != pAttacker.m_iId || Json.ToBool(pAttack.m_pLog["has_revenged"]))
				return;
			float fShare = Share("VGPC");
			Credit(pAttacker, "gold", (int)(fShare * Json.ToInt(pBattle.m_pLog["stolen_gold_total"])), pRequest.GetInt("max_gold", 0));
			Credit(pAttacker, "elixir", (int)(fShare * Json.ToInt(pBattle.m_pLog["stolen_elixir_total"])), pRequest.GetInt("max_elixir", 0));
			pAttack.m_pLog["has_revenged"] = true;
		}

		/// <summary>
		/// The enemy list's revenge targets: the players who attacked the caller, by their latest
		/// attack, newest first, from iOffset, at most iLimit, in the names FindMatchEnemyData reads;
		/// "status" is the seconds since that attack, or -4 while the attacker's shield is on (its
		/// time left in "aux_time"); "guild_at_war" when his clan fights the caller's in a war (the
		/// war's list has him); "max_trophy" 0 leaves the trophies to win to the client.
		/// </summary>
		JsonArray RevengeList(PlayerRecord pMe, int iOffset, int iLimit)
		{
			ClanRecord pMyClan = Clan(pMe.ClanId);
			WarRecord pWar = pMyClan != null ? ActiveWar(pMyClan) : null;
			JsonArray pList = new JsonArray();
			IEnumerable<AttackLogRecord> lAttacks = m_pState.m_lLogs.Values
				.Where(l => l.m_iDefenderId == pMe.m_iId && l.m_iAttackerId != pMe.m_iId && m_pState.Find(l.m_iAttackerId) != null)
				.OrderByDescending(l => l.m_lDate).ThenByDescending(l => l.m_iId)
				.GroupBy(l => l.m_iAttackerId).Select(g => g.First());
			foreach (AttackLogRecord pAttack in lAttacks.Skip(Math.Max(0, iOffset)).Take(Math.Max(1, iLimit)))
			{
				PlayerRecord pOther = m_pState.Find(pAttack.m_iAttackerId);
				long lShield = Math.Max(0, ShieldLeft(pOther));
				pList.Add(new JsonObject
				{
					["player_id"] = pOther.m_iId,
					["player_name"] = pOther.Name,
					["player_level"] = pOther.GetInt("level", 1),
					["player_trophy"] = pOther.GetInt("throphies"),
					["player_thorium"] = pOther.GetInt("gold"),
					["player_nano"] = pOther.GetInt("elixir"),
					["clan_name"] = Json.ToText(pOther.m_pInfo["clan_name"]) ?? string.Empty,
					["guild_at_war"] = pWar != null && pOther.ClanId != pMe.ClanId && pWar.m_vClans.Contains(pOther.ClanId),
					["max_trophy"] = 0,
					["aux_time"] = lShield,
					["status"] = lShield > 0 ? -4 : ServerState.Now() - pAttack.m_lDate,
				});
			}
			return pList;
		}
		#endregion

		#region Bullets
		/// <summary>
		/// The weekly reset of the revenge attacks: once the reset day's midnight (EnemyAttackReset,
		/// 0 to 7, 0 and 7 Sunday, else Monday, as ServerDefs.GetBulletResetDayOfWeek reads it) has
		/// passed since the player's last one, he holds EnemyAttackMax bullets again (more bought
		/// ones are kept). A player's first reset is the next one.
		/// </summary>
		void ResetBullets(PlayerRecord pPlayer)
		{
			int iDay = m_pData.DefInt("EnemyAttackReset", -1);
			DayOfWeek eDay = iDay < 0 || iDay > 7 ? DayOfWeek.Monday : (DayOfWeek)(iDay % 7);
			DateTime pNow = DateTimeOffset.FromUnixTimeSeconds(ServerState.Now()).UtcDateTime;
			long lReset = new DateTimeOffset(pNow.Date.AddDays(-(((int)pNow.DayOfWeek - (int)eDay + 7) % 7)), TimeSpan.Zero).ToUnixTimeSeconds();
			long lLast;
			if (m_lBulletResets.TryGetValue(pPlayer.m_iId, out lLast) && lLast < lReset)
				pPlayer.SetInt("bullets", Math.Max(pPlayer.GetInt("bullets"), m_pData.DefInt("EnemyAttackMax", 10)));
			m_lBulletResets[pPlayer.m_iId] = lReset;
		}

		/// <summary>
		/// A pack of bullets (ServerDefs' EnemyAttackAmount and EnemyAttackPrice of the pack, as
		/// ServerDefs.GetBulletPack reads them) bought with crystals; refused past EnemyAttackMax.
		/// </summary>
		string BuyBullets(PlayerRecord pPlayer, int iPack)
		{
			ResetBullets(pPlayer);
			int iAmount = m_pData.DefInt("EnemyAttackAmount" + iPack, 1);
			if (pPlayer.GetInt("bullets") + iAmount > m_pData.DefInt("EnemyAttackMax", 10))
				return "ERROR_ACTION_NOT_ALLOWED";
			if (!Pay(pPlayer, m_pData.DefInt("EnemyAttackPrice" + iPack, 10)))
				return NOT_ENOUGH_CRYSTALS;
			pPlayer.SetInt("bullets", pPlayer.GetInt("bullets") + iAmount);
			return null;
		}
		#endregion

		#region Power-ups
		/// <summary>
		/// A new battle (its log's first save): a revenge (from the enemy list or a defence log) uses
		/// one of the attacker's bullets; the answer's power-ups, the next of the server's drops.
		/// </summary>
		JsonArray NewBattle(PlayerRecord pAttacker, JsonObject pLog)
		{
			if (Json.ToBool(pLog["isRevenge"]))
				pAttacker.SetInt("bullets", Math.Max(0, pAttacker.GetInt("bullets") - 1));
			JsonArray pDrops = new JsonArray();
			for (int i = 0; i < POWERUPS_A_BATTLE; i++)
			{
				(string sType, float fP1, float fP2) = POWERUPS[m_iNextPowerup++ % POWERUPS.Length];
				PowerupRecord pDrop = new PowerupRecord { m_iId = m_lPowerups.Count + 1, m_iPlayerId = pAttacker.m_iId, m_sType = sType, m_fP1 = fP1 };
				m_lPowerups[pDrop.m_iId] = pDrop;
				pDrops.Add(new JsonObject { ["type"] = sType, ["id"] = pDrop.m_iId, ["p1"] = fP1, ["p2"] = fP2 });
			}
			return pDrops;
		}

		Reply WithPowerup(Request pRequest, Func<PlayerRecord, PowerupRecord, Reply> delHandler)
		{
			return WithMe(pRequest, p =>
			{
				PowerupRecord pDrop;
				if (!m_lPowerups.TryGetValue(pRequest.GetInt("powerup_id"), out pDrop) || pDrop.m_iPlayerId != p.m_iId)
					return Fail(NO_DATA);
				return delHandler(p, pDrop);
			});
		}

		/// <summary>
		/// informAboutPowerupPickup: a dropped power-up picked up once; a resource bonus is credited,
		/// thorium and nano up to the storage sent ("mg", "me").
		/// </summary>
		Reply PickUpPowerup(Request pRequest)
		{
			return WithPowerup(pRequest, (p, d) =>
			{
				if (!d.m_bDropped)
					return Fail("ERROR_ACTION_NOT_ALLOWED");
				if (!d.m_bPicked)
				{
					d.m_bPicked = true;
					if (d.m_sType == "ThoriumBonus")
						Credit(p, "gold", (int)d.m_fP1, pRequest.GetInt("mg", 0));
					else if (d.m_sType == "OilBonus")
						Credit(p, "elixir", (int)d.m_fP1, pRequest.GetInt("me", 0));
					else if (d.m_sType == "CrystalBonus")
						Credit(p, "preemium_coins", (int)d.m_fP1, 0);
				}
				return OkBalance(p);
			});
		}
		#endregion
	}
}
