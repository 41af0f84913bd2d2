/*
 * Holds one opponent entry for match finding, read from JSON with -1, null or false as defaults
 * for missing keys. For entries flagged at war, the parsed nano and trophy amounts are replaced by
 * values computed from the enemy level. The getters cap stealable amounts by the local player's
 * level and work out the trophies a win gives. They also decide availability from the status and
 * the clan war state, and turn the status code into display text. ToJson returns an empty string.
 */
using System;
using UnityEngine;

public class FindMatchEnemyData : IJsonObject
{
	private const string KEY_PLAYER_ID = "player_id";

	private const string KEY_PLAYER_NAME = "player_name";

	private const string KEY_CLAN_NAME = "clan_name";

	private const string KEY_PLAYER_THORIUM = "player_thorium";

	private const string KEY_PLAYER_OIL = "player_nano";

	private const string KEY_PLAYER_SUGAR = "player_trophy";

	private const string KEY_WAR_ID = "guild_at_war";

	private const string KEY_PLAYER_STATUS = "status";

	private const string KEY_PLAYER_LAST_LOGIN = "to_be_defined2";

	private const string KEY_AUX_TIME = "aux_time";

	private const string KEY_LEVEL = "player_level";

	private const string KEY_MAX_TROPHY = "max_trophy";

	protected int m_iPlayerId;

	protected string m_sPlayerName;

	protected string m_sClanName;

	protected int m_iThoriumAmount;

	protected int m_iNanoAmount;

	protected int m_iTrophyAmount;

	protected bool m_bAtWar;

	/// <summary>
	/// Status codes -1 to -4 pick fixed messages in StatusToString, and other values are formatted
	/// as seconds. IsAvailable needs 0 or more, or also -1 for war targets during an active war.
	/// </summary>
	protected long m_iStatus;

	protected bool m_bAvailable;

	protected long m_iAuxTime;

	protected int m_iPlayerLevel;

	protected int m_iMaxTrophy;

	public FindMatchEnemyData()
	{
	}

	public virtual void FromJsonObject(JsonObjectHelper data)
	{
		if (data.IsInitialized())
		{
			this.m_iPlayerId = data.GetInt("player_id", -1);
			this.m_sPlayerName = data.GetString("player_name", null);
			this.m_sClanName = data.GetString("clan_name", null);
			this.m_iThoriumAmount = data.GetInt("player_thorium", -1);
			this.m_iNanoAmount = data.GetInt("player_nano", -1);
			this.m_iTrophyAmount = data.GetInt("player_trophy", -1);
			this.m_bAtWar = data.GetBool("guild_at_war", false);
			this.m_iStatus = data.GetLong("status", -1L);
			// aux_time is read as an int and then widened to long.
			this.m_iAuxTime = (long)data.GetInt("aux_time", -1);
			this.m_iPlayerLevel = data.GetInt("player_level", -1);
			this.m_iMaxTrophy = data.GetInt("max_trophy", -1);
			// For war targets the server's nano and trophy values are overwritten by rewards
			// derived from player_level.
			if (this.m_bAtWar)
			{
				this.SetSugarReward();
				this.SetOilReward();
			}
		}
	}

	public void FromJson(string sJson)
	{
		this.FromJsonObject(new JsonObjectHelper(sJson));
	}

	public int GetNanoAmount()
	{
		return this.m_iNanoAmount;
	}

	public int GetPlayerId()
	{
		return this.m_iPlayerId;
	}

	public int GetPlayerLevel()
	{
		return this.m_iPlayerLevel;
	}

	public string GetPlayerName()
	{
		return this.m_sPlayerName;
	}

	public string GetClanName()
	{
		return this.m_sClanName;
	}

	public int GetStealableNano()
	{
		// Example: 10,000 nano at a steal percent of 0.2 gives 2,000. If the cap for the local
		// player's level is 1,500, the result is 1,500; a cap of 0 or less means no cap. The level
		// must be a valid index into the cap array.
		int iStealable = Mathf.RoundToInt((float)this.GetNanoAmount() * Defs.BUILDINGS_STEAL_PERCENT_OIL);
		int iPlayerLevel = Player.GetInstance().GetData().GetLevel();
		int iMaxSteal = Defs.BUILDINGS_MAX_STEAL_OIL[iPlayerLevel];
		if (iMaxSteal <= 0)
		{
			return iStealable;
		}
		return (iStealable <= iMaxSteal ? iStealable : iMaxSteal);
	}

	public int GetStealableThorium()
	{
		int iStealable = Mathf.RoundToInt((float)this.GetThoriumAmount() * Defs.BUILDINGS_STEAL_PERCENT_THORIUM);
		int iPlayerLevel = Player.GetInstance().GetData().GetLevel();
		int iMaxSteal = Defs.BUILDINGS_MAX_STEAL_THORIUM[iPlayerLevel];
		if (iMaxSteal <= 0)
		{
			return iStealable;
		}
		return (iStealable <= iMaxSteal ? iStealable : iMaxSteal);
	}

	public int GetThoriumAmount()
	{
		return this.m_iThoriumAmount;
	}

	public int GetTrophyAmount()
	{
		return this.m_iTrophyAmount;
	}

	public int GetWinTrophy()
	{
		// A positive max_trophy from the server takes priority; otherwise the amount comes from
		// the enemy's trophies minus the local player's, with war flag and enemy level.
		if (this.m_iMaxTrophy > 0)
		{
			return this.m_iMaxTrophy;
		}
		return DorvenexUtility.CalculateTrophyAmount(this.GetTrophyAmount() - Player.GetInstance().GetData().GetTrophies(), this.IsAtWar(), this.m_iPlayerLevel, 0);
	}

	public bool IsAtWar()
	{
		return this.m_bAtWar;
	}

	public bool IsAvailable()
	{
		// War targets are never available outside an active war. During one, status -1 is also
		// accepted, while everyone else needs a status of 0 or more.
		if (ClanInfoController.Instance.WarState != ClanInfoController.WarState_e.WAR_ACTIVE && this.IsAtWar())
		{
			return false;
		}
		if (ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.WAR_ACTIVE && this.IsAtWar())
		{
			return this.m_iStatus >= -1L;
		}
		return this.m_iStatus >= 0L;
	}

	public int GetMaxTrophy()
	{
		return this.m_iMaxTrophy;
	}

	/// <summary>
	/// Fills id, name, amounts and war flag with generated values from a PlayerInfo set up by
	/// SetFake; status, level, aux time and max trophy keep their current values.
	/// </summary>
	public void SetFake()
	{
		PlayerInfo playerInfo = new PlayerInfo();
		playerInfo.SetFake(-1);
		this.m_iPlayerId = playerInfo.GetId();
		this.m_sPlayerName = playerInfo.GetName();
		// A first draw above 0.3, about 70% of cases, picks the first of four fixed clan names;
		// otherwise further draws split among the other three.
		this.m_sClanName = (UnityEngine.Random.value > 0.3f ? "HoN Players" : (UnityEngine.Random.value > 0.5f ? "LoLers" : (UnityEngine.Random.value > 0.5f ? "Farm Vill Players" : "Game Developers")));
		this.m_iThoriumAmount = playerInfo.GetThorium();
		this.m_iNanoAmount = playerInfo.GetNano();
		this.m_iTrophyAmount = playerInfo.GetTrophies();
		this.m_bAtWar = UnityEngine.Random.value > 0.5f;
	}

	private void SetOilReward()
	{
		// The war reward is looked up for the enemy level plus one.
		this.m_iNanoAmount = GameDataReader.GetWarAttackReward(this.m_iPlayerLevel + 1);
		WW.debug.log(WW.debug.cat.HTTP_COMM, string.Concat("Level:", this.m_iPlayerLevel));
		WW.debug.log(WW.debug.cat.HTTP_COMM, string.Concat("Oil:", this.m_iNanoAmount));
	}

	private void SetSugarReward()
	{
		this.m_iTrophyAmount = DorvenexUtility.CalculateTrophyAmount(0, false, this.m_iPlayerLevel, 1);
	}

	public string StatusToString()
	{
		string sStatus = string.Empty;
		// -4 formats m_iAuxTime into its message, and any value outside -1 to -4 formats the
		// status itself as seconds.
		switch (this.m_iStatus)
		{
			case -1L:
			{
				sStatus = Lokaki.GetText(0x361);
				break;
			}
			case -2L:
			{
				sStatus = Lokaki.GetText(0x363);
				break;
			}
			case -3L:
			{
				sStatus = Lokaki.GetText(7);
				break;
			}
			case -4L:
			{
				sStatus = Lokaki.GetText(0x4e9).Replace("<Value>", DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(this.m_iAuxTime), false, 0, false));
				break;
			}
			default:
			{
				sStatus = Lokaki.GetText(0x364).Replace("<Value>", DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(this.m_iStatus), false, 0, false));
				break;
			}
		}
		return sStatus;
	}

	public string ToJson()
	{
		return string.Empty;
	}
}
