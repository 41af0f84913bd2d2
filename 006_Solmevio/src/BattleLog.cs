/*
 * Holds one battle record between an attacker and a defender, with stars, damage, stolen
 * resources, armies, hero, replay path and revenge flags, and moves it to and from JSON. ToJson
 * builds a Hashtable through ToJsonHashtable and encodes it with MiniJSON. FromJson wraps the text
 * in a JsonObjectHelper and hands it to FromJsonObject. The two directions use mostly different
 * key names, so the server payload read by FromJsonObject does not have the same shape as the text
 * ToJson produces. Player ids, stars, stolen amounts, trophies and elapsed seconds are kept as
 * EncodedInt and cast to and from int at each getter and setter.
 */
using UnityEngine;
using System.Collections;

public class BattleLog : IJsonObject
{
	//Public methods
	public BattleLog()
	{
		// -1 marks a log with no id yet; FromJsonObject uses the same -1 when "id" is missing.
		m_iId = -1;
	}

	/*
	 * IMPLEMENT INTERFACE
	*/
	public string ToJson()
	{
		System.Collections.Hashtable hashObj = ToJsonHashtable();

		return MiniJSON.JsonEncode(hashObj);
	}

	public void FromJson(string sJson)
	{
		FromJsonObject(new JsonObjectHelper(sJson));
	}

	public virtual System.Collections.Hashtable ToJsonHashtable()
	{
		Hashtable pHashtable = new Hashtable();

		pHashtable.Add("id", this.m_iId);
		pHashtable.Add("iDefenderPlayerId", this.m_iDefenderPlayerId);
		pHashtable.Add("iAttackerPlayerId", this.m_iAttackerPlayerId);
		// The date is written as its DateTime tick count in text, e.g. one second after
		// DateTime.MinValue gives "10000000"; FromJsonObject reads "attack_date" instead of this
		// key.
		pHashtable.Add("iDate", this.m_pDate.Ticks.ToString());
		pHashtable.Add("fDamagedPercentage", this.m_fDamagedPercentage);
		pHashtable.Add("iStars", this.m_iStars);
		pHashtable.Add("fBattleDuration", this.m_fBattleDuration);
		// Flags go out as bool.ToString text, "True" or "False", not as JSON booleans.
		pHashtable.Add("bAttackerWon", this.m_bAttackerWon.ToString());
		pHashtable.Add("iStolenThorium", this.m_iStolenThorium);
		pHashtable.Add("iStolenNano", this.m_iStolenNano);
		pHashtable.Add("iStolenThoriumTotal", this.m_iStolenThoriumTotal);
		pHashtable.Add("iStolenNanoTotal", this.m_iStolenNanoTotal);
		pHashtable.Add("sArmy", this.m_sArmyAttacker);
		pHashtable.Add("sArmyDefender", this.m_sArmyDefender);
		pHashtable.Add("iTrophy", this.m_iTrophy);
		// GetReplayDir and GetHeroSkills supply "none" and an empty array for unset fields, so
		// these two keys never carry null.
		pHashtable.Add("sReplayDir", GetReplayDir());
		pHashtable.Add("eHero", this.m_eHero.ToString());
		// The skin is written as its integer enum value in text, e.g. a skin with value 2 becomes
		// "2".
		pHashtable.Add("iSkin", ((int)this.m_eSkin).ToString());
		pHashtable.Add("vHeroSkills", GetHeroSkills());
		// The spelling "oppened" is the key FromJsonObject checks, so it must match on both sides
		// for the read flag to come back on load.
		pHashtable.Add("oppened", this.m_bAlreadyRead.ToString());
		pHashtable.Add("isRevenge", this.m_bIsRevenge.ToString());
		pHashtable.Add("has_revenged", this.m_bHasRetrievedRevenge.ToString());

		// Tags the table with JSON version 3; FromJsonObject reads that tag back into m_iVersion.
		DorvenexUtility.AddJSonVersion(pHashtable, 3);

		return pHashtable;
	}

	public virtual void FromJsonObject(JsonObjectHelper data)
	{
		// An uninitialized helper leaves every field as it was.
		if (data.IsInitialized())
		{
			m_iVersion = DorvenexUtility.GetJSonVersion(data);

			// Missing numeric keys fall back to -1 and missing flags to false, so a partial
			// payload overwrites older values with these defaults rather than keeping them.
			m_iId = data.GetInt("id", -1);
			m_iDefenderPlayerId = (EncodedInt)data.GetInt("defender_id", -1);
			m_iAttackerPlayerId = (EncodedInt)data.GetInt("attacker_id", -1);
			// attack_date is read as an int and passed to UtilityScript.GetUnixDate; a missing key
			// passes -1.
			m_pDate = UtilityScript.GetUnixDate(data.GetInt("attack_date", -1));
			m_fDamagedPercentage = data.GetFloat("damage", -1f);
			m_iStars = (EncodedInt)data.GetInt("stars", -1);
			m_fBattleDuration = data.GetFloat("duration", -1f);
			m_bAttackerWon = data.GetBool("attacker_won", false);
			m_iStolenThorium = (EncodedInt)data.GetInt("stolen_gold", -1);
			m_iStolenNano = (EncodedInt)data.GetInt("stolen_elixir", -1);
			m_iStolenThoriumTotal = (EncodedInt)data.GetInt("stolen_gold_total", -1);
			m_iStolenNanoTotal = (EncodedInt)data.GetInt("stolen_elixir_total", -1);
			m_sArmyAttacker = data.GetString("spent_troops");
			m_sArmyDefender = data.GetString("spent_troops_defender");
			m_iTrophy = (EncodedInt)data.GetInt("trophies", -1);
			m_bAttackAtWar = data.GetBool("war_attack", false);
			m_sClanName = data.GetString("clan_name");
			m_sReplayDir = data.GetString("replay_path");
			// Hero and skin are parsed only when their key yields a string; otherwise the previous
			// m_eHero and m_eSkin stay in place.
			string heroType = data.GetString("hero");

			if (heroType != null)
			{
				m_eHero = data.GetEnum<HeroType>("hero");
			}

			string skinType = data.GetString("iSkin");

			if (skinType != null)
			{
				m_eSkin = data.GetEnum<AvailableSkin>("iSkin");
			}

			m_iAttackerClanId = data.GetInt("attacker_clan", -1);
			m_iDefenderClanId = data.GetInt("defender_clan", -1);
			// A fresh PlayerInfo replaces any earlier one on every load, filled from the nested
			// "attacker" table.
			m_pPlayerInfo = new PlayerInfo();
			m_pPlayerInfo.FromJsonObject(new JsonObjectHelper(data.GetHastable("attacker")), false);
			m_iSecondsPast = (EncodedInt)data.GetInt("elapsed_time", -1);

			// Unlike the fields above, these three flags keep their current values when their key
			// is absent from the payload.
			if (data.ContainsKey("oppened"))
			{
				m_bAlreadyRead = data.GetBool("oppened", false);
			}

			if (data.ContainsKey("isRevenge"))
			{
				m_bIsRevenge = data.GetBool("isRevenge", false);
			}
			
			if (data.ContainsKey("has_revenged"))
			{
				m_bHasRetrievedRevenge = data.GetBool("has_revenged", false);
			}
		}
	}

	//Getters and setters
	public int GetId()
	{
		return this.m_iId;
	}

	public int GetDefenderPlayerId()
	{
		return (int)this.m_iDefenderPlayerId;
	}

	public int GetAttackerPlayerId()
	{
		return (int)this.m_iAttackerPlayerId;
	}

	public System.DateTime GetDate()
	{
		return m_pDate;
	}

	public float GetDamagedPercentage()
	{
		return this.m_fDamagedPercentage;
	}

	public int GetStars()
	{
		return (int)this.m_iStars;
	}

	public float GetBattleDuration()
	{
		return this.m_fBattleDuration;
	}

	public bool IsAttackerWon()
	{
		return this.m_bAttackerWon;
	}

	public bool IsWarAttack()
	{
		return this.m_bAttackAtWar;
	}

	public string GetClanName()
	{
		return m_sClanName;
	}

	public int GetStolenThorium()
	{
		return (int)this.m_iStolenThorium;
	}

	public int GetStolenNano()
	{
		return (int)this.m_iStolenNano;
	}

	public int GetStolenThoriumTotal()
	{
		return (int)this.m_iStolenThoriumTotal;
	}

	public int GetStolenNanoTotal()
	{
		return (int)this.m_iStolenNanoTotal;
	}

	public string GetArmy()
	{
		return m_sArmyAttacker;
	}
	
	public string GetArmyDefender()
	{
		return m_sArmyDefender;
	}

	public int GetTrophy()
	{
		return (int)m_iTrophy;
	}

	/// <summary>
	/// Returns the literal text "none" for a missing path; GetEveryPlayReplay checks for this
	/// marker.
	/// </summary>
	public string GetReplayDir()
	{
		if (this.m_sReplayDir == null)
		{
			return "none";
		}

		return m_sReplayDir;
	}
	
	/// <summary>
	/// Treats the replay path as JSON text and returns its "everyplay" entry; with no path it
	/// returns the string "null", not a null reference.
	/// </summary>
	public string GetEveryPlayReplay()
	{
		string sReplayDir = this.GetReplayDir();
		
		if (sReplayDir != "none")
		{
			JsonObjectHelper pData = new JsonObjectHelper( sReplayDir );
			
			return  pData.GetString("everyplay");
		}
		return "null";
	}

	public bool IsRead()
	{
		return m_bAlreadyRead;
	}

	public bool IsRevenge()
	{
		return m_bIsRevenge;
	}

	public HeroType GetHeroType()
	{
		return m_eHero;
	}

	/// <summary>
	/// An empty array instead of null keeps ToJsonHashtable from writing null for "vHeroSkills".
	/// </summary>
	public SkillType[] GetHeroSkills()
	{
		if (m_vHeroSkills == null)
		{
			return new SkillType[0];
		}

		return m_vHeroSkills;
	}

	public AvailableSkin GetHeroSkin()
	{
		return m_eSkin;
	}

	public PlayerInfo GetPlayerInfo()
	{
		return m_pPlayerInfo;
	}

	public int GetSecondsPast()
	{
		return (int)m_iSecondsPast;
	}

	public int GetAttackerClanId()
	{
		return m_iAttackerClanId;
	}


	public void SetId(int iId)
	{
		this.m_iId = iId;
	}

	public void SetDefenderPlayerId(int iPlayerId)
	{
		this.m_iDefenderPlayerId = (EncodedInt)iPlayerId;
	}

	public void SetAttackerPlayerId(int iAttackerPlayerId)
	{
		this.m_iAttackerPlayerId = (EncodedInt)iAttackerPlayerId;
	}

	public void SetDate(System.DateTime date)
	{
		m_pDate = date;
	}
	
	public void SetDamagedPercentage(float fDamagedPercentage)
	{
		this.m_fDamagedPercentage = fDamagedPercentage;
	}

	public void SetStars(int iStars)
	{
		this.m_iStars = (EncodedInt)iStars;
	}

	public void SetBattleDuration(float fBattleDuration)
	{
		this.m_fBattleDuration = fBattleDuration;
	}

	public void SetAttackerWon(bool bAttackerWon)
	{
		this.m_bAttackerWon = bAttackerWon;
	}

	public void SetStolenThorium(int iStolenThorium)
	{
		this.m_iStolenThorium = (EncodedInt)iStolenThorium;
	}

	public void SetStolenNano(int iStolenNano)
	{
		this.m_iStolenNano = (EncodedInt)iStolenNano;
	}

	public void SetStolenThoriumTotal(int iStolenThoriumTotal)
	{
		this.m_iStolenThoriumTotal = (EncodedInt)iStolenThoriumTotal;
	}

	public void SetStolenNanoTotal(int iStolenNanoTotal)
	{
		this.m_iStolenNanoTotal = (EncodedInt)iStolenNanoTotal;
	}

	public void SetArmy(string sArmy)
	{
		m_sArmyAttacker = sArmy;
	}
	
	public void SetArmyDefender(string sArmy)
	{
		m_sArmyDefender = sArmy;
	}

	public void SetTrophy(int iTrophy)
	{
		this.m_iTrophy = (EncodedInt)iTrophy;
	}

	public void SetReplayDir(string sReplayDir)
	{
		this.m_sReplayDir = sReplayDir;
	}

	public void SetAlreadyRead(bool bAlreadyRead)
	{
		m_bAlreadyRead = bAlreadyRead;
	}

	public void SetIsRevenge(bool bIsRevenge)
	{
		m_bIsRevenge = bIsRevenge;
	}

	public void SetHeroType(HeroType eHeroType)
	{
		m_eHero = eHeroType;
	}
	
	public void SetHeroSkills(SkillType[] vSkill)
	{
		m_vHeroSkills = vSkill;
	}

	public void SetHeroSkin(AvailableSkin eSkin)
	{
		m_eSkin = eSkin;
	}

	public void SetRevengeAttackLog(int iAttackLogId)
	{
		this.m_iRevengeAttackLog = iAttackLogId;
	}

	public bool HasRevenged()
	{
		return m_bHasRetrievedRevenge;
	}

	//Protected members. Attributes and methods
	protected int m_iId;
	protected EncodedInt m_iDefenderPlayerId;
	protected EncodedInt m_iAttackerPlayerId;
	protected System.DateTime m_pDate;
	protected float m_fDamagedPercentage;
	protected EncodedInt m_iStars;
	protected float m_fBattleDuration;
	protected bool m_bAttackerWon;
	protected EncodedInt m_iStolenThorium;
	protected EncodedInt m_iStolenNano;
	protected EncodedInt m_iStolenThoriumTotal;
	protected EncodedInt m_iStolenNanoTotal;
	protected string m_sArmyAttacker;
	protected string m_sArmyDefender;
	protected EncodedInt m_iTrophy;
	protected bool m_bAttackAtWar;
	protected string m_sClanName;
	protected string m_sReplayDir;
	protected bool m_bAlreadyRead;
	protected bool m_bIsRevenge;
	protected HeroType m_eHero;
	protected SkillType[] m_vHeroSkills;
	protected AvailableSkin m_eSkin;
	/// <summary>
	/// Set only by FromJsonObject, which creates a new instance on each load; there is no setter,
	/// so it is null until a load.
	/// </summary>
	protected PlayerInfo m_pPlayerInfo;
	protected EncodedInt m_iSecondsPast;
	/// <summary>
	/// Taken from the JSON version tag on load; ToJsonHashtable does not write this field back and
	/// always tags version 3.
	/// </summary>
	protected int m_iVersion;	
	protected int m_iAttackerClanId;
	protected int m_iDefenderClanId;
	protected bool m_bHasRetrievedRevenge;

	//Private 
	private int m_iRevengeAttackLog;
}
