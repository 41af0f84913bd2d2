/*
 * Reads game tuning and service settings from two sources: a JSON object parsed once in the
 * constructor and read by short keys, and the inherited typed getters, whose raw text this class
 * supplies through its GetKeyValue override from GameDataReader.GetServerDefsValue. Each getter
 * returns a sentinel or a fallback when its key is missing, so callers can ask for any setting
 * without checking first. Building an instance also pushes the cache switch and the list of
 * actions barred from caching into the WebServiceScript singleton. SetAnthillLevel and
 * SetLocalSyncStatus hold client-side state that GetCostPerAttack and IsLocalSyncEnabled combine
 * with server values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ServerDefs : BaseSettingsData
{
	/// <summary>
	/// Value type for a purchasable pack; the same shape serves enemy-attack packs, which carry a
	/// price, and hero level-up packs, which carry a factor.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("Amount:{m_iAmount}, Price{m_iPrice}")]
	public struct BulletPack
	{
		public int  m_iId;
		public int 		m_iAmount;
		public int 		m_iPrice;
		public float 	m_fFactor;

		/// <summary>
		/// Price-based pack; the factor is fixed at 1, so multiplying by it leaves values
		/// unchanged.
		/// </summary>
		public BulletPack(int iId, int iAmount, int iPrice)
		{
			m_iId = iId;
			m_iAmount = iAmount;
			m_iPrice = iPrice;
			m_fFactor = 1f;
		}

		/// <summary>
		/// Factor-based pack, as built by GetLevelUpPack; the price is set to 0.
		/// </summary>
		public BulletPack(int iId, int iAmount, float fFactor)
		{
			m_iId = iId;
			m_iAmount = iAmount;
			m_iPrice = 0;
			m_fFactor = fFactor;
		}
	}

	/// <summary>
	/// Parsed JSON from the constructor argument. Every short-key getter checks it for null and
	/// falls back to its sentinel or default when it is missing.
	/// </summary>
	private JsonObjectHelper m_ServerDefs;
	/// <summary>
	/// Set by SetAnthillLevel and used as an array index by GetCostPerAttack; it stays 0 until set.
	/// </summary>
	private int m_iAnthillLevel;

	/// <summary>
	/// Client-side veto for local sync: while false, IsLocalSyncEnabled returns false whatever the
	/// server value is.
	/// </summary>
	private bool 		m_bLocalSyncStatus = true;
	/// <summary>
	/// Memo of derived results keyed by method-specific strings; only AvailableEnemiesList writes
	/// to it, and nothing here clears it.
	/// </summary>
	private Hashtable m_cachedData = new Hashtable();

	/// <summary>
	/// m_ServerDefs must be assigned before IsCacheEnabled and CachedActionNotAllowed run, because
	/// both read it. When the CSS flag is 1, caching is switched on and each name in the CANA JSON
	/// array is registered with the web service; otherwise caching is switched off. Every
	/// construction therefore overwrites the singleton's earlier cache setting.
	/// </summary>
	public ServerDefs(string json)
	{
		m_ServerDefs = new JsonObjectHelper(json);

		if (IsCacheEnabled() == true)
		{
			WebServiceScript.GetInstance().CacheEnabled = true;
			// CachedActionNotAllowed yields "[]" when the key is absent, so a missing key
			// registers no actions.
			JsonObjectHelper pActionsJson = new JsonObjectHelper(CachedActionNotAllowed());
			if (pActionsJson.IsInitialized() == true)
			{
				ArrayList vActions = pActionsJson.ToArray();
				// The foreach casts every element to string, so the array is expected to hold only
				// action names.
				foreach (string sAction in vActions)
				{
					WebServiceScript.GetInstance().AddCachedActionNotAllowed(sAction);
				}
			}
		}
		else
		{
			WebServiceScript.GetInstance().CacheEnabled = false;
		}
	}

	/// <summary>
	/// Call this before GetCostPerAttack for the level to take part in the cost lookup.
	/// </summary>
	public void SetAnthillLevel(int iLevel) 
	{
		m_iAnthillLevel = iLevel;
	}

	public int GetAnthillLevel()
	{
		return m_iAnthillLevel;
	}

	public void SetLocalSyncStatus(bool bStatus) 
	{
		m_bLocalSyncStatus = bStatus;
    }

	/// <summary>
	/// Only the exact lowercase text "prod" counts; "Prod", a missing key or a missing JSON store
	/// all give false.
	/// </summary>
	public bool IsProduction()
	{
		string mode = string.Empty;
		bool status = false;
		if (m_ServerDefs != null)
		{
			mode = m_ServerDefs.GetString("MODE");
			if (mode == "prod")
			{
				status = true;
			}
		}
		
		return status;
	}
	
	/// <summary>
	/// Like most short-key integer getters here, this returns -1 when the key or the whole JSON
	/// store is missing.
	/// </summary>
	public int GetSSO()
	{
		int so = -1;
		if (m_ServerDefs != null)
		{
			so = m_ServerDefs.GetInt("DSSO", -1);
		}
		
		return so;
	}

	/// <summary>
	/// Reads no setting. The float is truncated toward zero to an int and passed, with an undefined
	/// resource type, to the gem conversion helper, so 12.9 becomes 12 before the conversion.
	/// </summary>
	public int ConvertTimeToHC(float fTime)
	{
		int time = -1;
		time = DorvenexUtility.CalcResourceToGems(RESOURCE_TYPE.Undefined, (int)fTime);
		return time;
	}


	public int GetMaxWorkerAllowed()
	{
		int count = -1;
		if (m_ServerDefs != null)
		{
			count = m_ServerDefs.GetInt("DMWA", -1);
		}
		
		return count;
	}

	public float GetUnitConversionFactor()
	{
		float rate = -1f;
		if (m_ServerDefs != null)
		{
			rate = m_ServerDefs.GetFloat("UCF", -1f);
		}
		
		return rate;
    }


	/// <summary>
	/// A missing key comes back as -1, and any negative value is replaced by 500; zero is kept. For
	/// example, CT = -3 gives 500 and CT = 0 gives 0.
	/// </summary>
	public int GetCheatTolerance()
	{
        int tol = 500;
		if (m_ServerDefs != null)
		{
			tol = m_ServerDefs.GetInt("CT", -1);
		}
		
		if (tol < 0) 
		{
			tol = 500;
		}
		
		return tol;
	}
	
	/// <summary>
	/// Goes through the inherited string getter, so the value comes from GetKeyValue rather than
	/// from the constructor JSON.
	/// </summary>
	public string GetSupportEmail(string sDefault)
	{
		return GetString("SupportEmail", sDefault);
	}
	
	/// <summary>
	/// Negative or missing values become 1, while an explicit 0 is returned as 0.
	/// </summary>
	public int GetRewardFacebookLogin()
	{
		int reward = 0;
		if (m_ServerDefs != null)
		{
			reward = m_ServerDefs.GetInt("RFL", -1);
		}
		
		if (reward < 0)
		{
			reward = 1;
		}
		
		return reward;
	}
	
	public string GetStoreBannerURL()
	{
		string url = string.Empty;
		if (m_ServerDefs != null)
		{
			url = m_ServerDefs.GetString("SB");
		}
		
		return url;
	}
	
	/// <summary>
	/// An absent or JSON-null value may arrive either as null or as the literal text "null", so
	/// both are replaced by the store link. An empty string is returned unchanged.
	/// </summary>
	public string GetGameUrl()
	{
		string url = string.Empty;
		if (m_ServerDefs != null)
		{
			url = m_ServerDefs.GetString("AGURL");
		}

		if (url == null || url == "null")
		{
			url = "https://itunes.apple.com/app/idYOUR_APP_ID";
		}

		return url;
	}
	
	public string GetBannerCmd()
	{
		string cmd = string.Empty;
		if (m_ServerDefs != null)
		{
			cmd = m_ServerDefs.GetString("BCMD");
		}
		
		return cmd;
	}

	public string GetBannerCmdParam()
	{
		string cmdParam = string.Empty;
		if (m_ServerDefs != null)
		{
			cmdParam = m_ServerDefs.GetString("BCP");
		}
		
		return cmdParam;
	}

	public int GetSkipTutorial()
	{
		int skip = 0;
		if (m_ServerDefs != null)
		{
			skip = m_ServerDefs.GetInt("SKT", -1);
		}
		
		if (skip < 0) 
		{
			skip = 0;
		}
		
		return skip;
	}

	/// <summary>
	/// Uses the same null and "null" handling as GetGameUrl and falls back to the theme name
	/// "default".
	/// </summary>
	public string GetThemeConfigName()
	{
		string sThemeName = string.Empty;
		if (m_ServerDefs != null)
		{
			sThemeName = m_ServerDefs.GetString("GTC");
		}
		
		if (sThemeName == null || sThemeName == "null") 
		{
			sThemeName = "default";
		}
		
		return sThemeName;
	}

	public string GetPrivacyPolicyURL()
	{
		string url = string.Empty;
		if (m_ServerDefs != null)
		{
			// Reads through the base GetString path rather than m_ServerDefs, but only when the
			// JSON store exists. Otherwise url stays empty and the default site is returned.
			url = GetString("PrivacyPolicyURL",string.Empty);
		}

		if (string.IsNullOrEmpty(url) || url == "null") 
		{
			url = "http://www.solmeviogames.example";
		}

		return url;
	}

	public float GetDefaultTimeOut()
	{
		float to = -1;
		if (m_ServerDefs != null)
		{
			to = m_ServerDefs.GetFloat("DT", -1);
		}
		
		return to;
	}

	/// <summary>
	/// Only the exact sentinel -1 is replaced by 2. Other values, including 0 or other negatives,
	/// pass through unchanged.
	/// </summary>
	public float GetDefaultSaveInterval()
	{
		float interval = -1f;
		if (m_ServerDefs != null)
		{
			interval = m_ServerDefs.GetFloat("SI", -1f);
		}
		
		if (interval == -1f) 
		{
			interval = 2f;
		}
		
		return interval;
	}

	public float GetLagTolerance()
	{
		float lag = 1f;
		if (m_ServerDefs != null)
		{
			lag = m_ServerDefs.GetFloat("LT", -1f);
		}
		
		return lag;
	}

	public int GetMaxRetry()
	{
		int retry = -1;
		if (m_ServerDefs != null)
		{
			retry = m_ServerDefs.GetInt("MR", -1);
		}
		
		return retry;
	}

	public int GetDetectCheat()
	{
		int cheat = -1;
		if (m_ServerDefs != null)
		{
			cheat = m_ServerDefs.GetInt("DCH", -1);
		}
		
		return cheat;
	}

	public string GetPNServerUrl()
	{
		string url = string.Empty;
		if (m_ServerDefs != null)
		{
			url = m_ServerDefs.GetString("PNURL");
		}
		
		// The same null and "null" check is used by the chat IP and zone getters below, each with
		// its own fixed fallback.
		if (url == "null" || url == null) 
		{
			url = "push-server.example";
		}
		
		return url;
	}

	public string GetChatServerIp()
	{
		string ip = string.Empty;
		if (m_ServerDefs != null)
		{
			ip = m_ServerDefs.GetString("CIP");
		}
		
		if (ip == "null" || ip == null) 
		{
			ip = "203.0.113.10";
		}

		return ip;
	}

	public string GetChatServerZone()
	{
		string zone = string.Empty;
		if (m_ServerDefs != null)
		{
			zone = m_ServerDefs.GetString("CZ-NAME");
		}

		if (zone == "null" || zone == null) 
		{
			zone = "renrenor_dorvenex_zone";
		}
		
		return zone;
	}
	
	/// <summary>
	/// Looks up sType in the C_RC table. A missing table or key gives white, "#ffffff". The stored
	/// value is converted with ToString, so either a number or a string entry works.
	/// </summary>
	public string GetChatRoleColorTag(string sType)
	{ 
		string sColorTag = "#ffffff";
		if (m_ServerDefs != null)
		{
			Hashtable roleColors = m_ServerDefs.GetHastable("C_RC");			
			string sKey = sType; 
			if (roleColors != null && roleColors.ContainsKey(sKey))
			{
				sColorTag = roleColors[sKey].ToString();
			}
		}

		return sColorTag;
	}

	/// <summary>
	/// Only the integer 1 enables caching; 0, any other number or a missing key gives false.
	/// </summary>
	public bool IsCacheEnabled()
	{
		int status = -1;
		if (m_ServerDefs != null)
		{
			status = m_ServerDefs.GetInt("CSS", -1);
		}

		if (status == 1) 
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns the raw JSON text of the CANA array, defaulting to "[]" so the constructor always
	/// gets parseable input.
	/// </summary>
	public string CachedActionNotAllowed()
	{
		string list = "[]";

		if (m_ServerDefs != null)
		{
			list = m_ServerDefs.GetString("CANA");
		}

		if (list == "null" || list == null) 
		{
			list = "[]";
		}
		
		return list;
	}

	/// <summary>
	/// Returns the raw setting text through the inherited getter; the caller does any parsing.
	/// </summary>
	public string ClearCacheTriggers()
	{
		return GetString("ClearCacheTriggers", string.Empty);
	}

	/// <summary>
	/// Both conditions must hold: the local status set through SetLocalSyncStatus must be true, and
	/// LS must equal 1.
	/// </summary>
	public bool IsLocalSyncEnabled()
	{
		if (m_bLocalSyncStatus == false)
		{
			return false;
		}

		int status = -1;
		if (m_ServerDefs != null)
		{
			status = m_ServerDefs.GetInt("LS", -1);
		}
		
		if (status == 1) 
		{
			return true;
		}
		
		return false;
	}

        public int GetCompactRequestStatus()
        {
            int iStatus = -1;
            if (m_ServerDefs != null)
            {
                iStatus = m_ServerDefs.GetInt("CRS", -1);
            }

            return iStatus;
        }

        public int GetDefaultBattleTime()
        {
            int iTime = -1;
            if (m_ServerDefs != null)
            {
                iTime = m_ServerDefs.GetInt("DBT", -1);
            }

            return iTime;
        }

        /// <summary>
        /// Indexes the FWST array by the anthill level, so the level must be a valid index; level 0
        /// reads the first entry. A negative level skips the lookup and gives 0.
        /// </summary>
        public int GetCostPerAttack()
        {
            int iCost = 0;
            if (m_ServerDefs != null && m_iAnthillLevel >= 0)
            {
                int[] iCosts = m_ServerDefs.ToIntArray("FWST");
                iCost = iCosts[m_iAnthillLevel];
            }

            return iCost;
        }

        /// <summary>
        /// star is used directly as an index into DST, so star 0 reads the first entry.
        /// GetWarShieldTime does the same with DWST.
        /// </summary>
        public int GetShieldTime(int star)
        {
            int iTime = -1;
            if (m_ServerDefs != null)
            {
                int[] iTimes = m_ServerDefs.ToIntArray("DST");
                iTime = iTimes[star];
            }

            return iTime;
        }

        public int GetWarShieldTime(int star)
        {
            int iTime = -1;
            if (m_ServerDefs != null)
            {
                int[] iTimes = m_ServerDefs.ToIntArray("DWST");
                iTime = iTimes[star];
            }

            return iTime;
        }

        /// <summary>
        /// Returns the negated BTD value, or WBTD when war is 1, so together with
        /// GetBattleTrophyDifferenceMax it forms a window around zero: BTD = 300 gives -300 here
        /// and 300 there. Any war value other than 1 uses the non-war key.
        /// </summary>
        public int GetBattleTrophyDifferenceMin(int war = 0)
        {
            int iTrophy = -1;
            if (m_ServerDefs != null)
            {
			if (war == 1)
			{
				iTrophy = m_ServerDefs.GetInt("WBTD", -1);
			}
			else
			{
				iTrophy = m_ServerDefs.GetInt("BTD", -1);
			}
            }

            return -iTrophy;
        }

        public int GetBattleTrophyDifferenceMax(int war = 0)
        {
            int iTrophy = -1;
            if (m_ServerDefs != null)
            {
			if (war == 1)
			{
				iTrophy = m_ServerDefs.GetInt("WBTD", -1);
			}
			else
			{
				iTrophy = m_ServerDefs.GetInt("BTD", -1);
			}
            }

            return iTrophy;
        }

        /// <summary>
        /// As in the trophy difference getters, war selects the W-prefixed key only when it equals
        /// exactly 1.
        /// </summary>
        public int GetBattleTrophyEarningRewardMax(int war = 0)
        {
            int iTrophy = -1;
            if (m_ServerDefs != null)
            {
			if (war == 1)
			{
				iTrophy = m_ServerDefs.GetInt("WBTER_MAX", -1);
			}
			else
			{
				iTrophy = m_ServerDefs.GetInt("BTER_MAX", -1);
			}
            }

            return iTrophy;
        }

        public int GetBattleTrophyEarningRewardMin(int war = 0)
        {
            int iTrophy = -1;
            if (m_ServerDefs != null)
            {
			if (war == 1)
			{
				iTrophy = m_ServerDefs.GetInt("WBTER_MIN", -1);
			}
			else
			{
				iTrophy = m_ServerDefs.GetInt("BTER_MIN", -1);
			}
            }

            return iTrophy;
        }

	/// <summary>
	/// Zero, negative or missing values all fall back to 3; only a positive setting is used.
	/// </summary>
	public float GetSeekWaitTime()
	{
		float fWait = 0f;
		if (m_ServerDefs != null)
		{
			fWait = m_ServerDefs.GetFloat("SWT", -1f);
		}
		
		if (fWait > 0f) 
		{
			return fWait;
		}
		
		return 3f;
	}

        public float[] GetBattleSugarRanges()
        {
            float[] fRanges = null;
            if (m_ServerDefs != null)
            {
                fRanges = m_ServerDefs.ToFloatArray("BT_DIFF");
            }

            // The fallback is used when the JSON store is missing or BT_DIFF does not yield an
            // array: ten ascending thresholds from -1000 to 1000.
            if (fRanges == null)
            {
                float[] fRange = {-1000, -500, -350, -200, 0, 100, 200, 350, 500, 1000 };
                fRanges = fRange;
            }

            return fRanges;
        }

		/// <summary>
		/// iWar equal to 1 selects BT_SUGW and anything else selects BT_SUG. The fallback below has
		/// ten entries, the same count as the GetBattleSugarRanges fallback.
		/// </summary>
		public float[] GetBattleSugarValues(int iWar = 0)
		{
			float[] fTicks = null;
			if (m_ServerDefs != null)
			{
				if (iWar == 1)
				{
					fTicks = m_ServerDefs.ToFloatArray("BT_SUGW");
				}
				else
				{
					fTicks = m_ServerDefs.ToFloatArray("BT_SUG");
				}
			}
			
			if (fTicks == null)
			{
				// sugar rewards modifier
				float[] fTick = { 1f, 2f, 3f, 5f, 20f, 30f, 35f, 38f, 39f, 40f };
				fTicks = fTick;
			}
			
			return fTicks;
		}


	public int GetTutorialNanoReward()
	{
		int fReward = 200;
		if (m_ServerDefs != null)
		{
			fReward = m_ServerDefs.GetInt("TNR", -1);
		}
		
		return fReward;
	}

	public int GetTutorialThoriumReward()
	{
		int fReward = 200;
		if (m_ServerDefs != null)
		{
			fReward = m_ServerDefs.GetInt("TTR", -1);
		}
		
		return fReward;
	}

	public int GetTutorialSugarReward()
	{
		int fReward = 200;
		if (m_ServerDefs != null)
		{
			fReward = m_ServerDefs.GetInt("TSR", -1);
		}
		
		return fReward;
	}


	public float GetMainHallResourcePercentage()
	{
		float percent = -1f;
		if (m_ServerDefs != null)
		{
			percent = m_ServerDefs.GetFloat("MHRP", -1f);
		}
		
		if (percent == -1f) 
		{
			percent = 1f;
		}
		
		return percent;
	}

	/// <summary>
	/// A positive setting is returned as is; zero, negative or missing values give 0.5.
	/// </summary>
	public float GetCancelBuildingReturn()
	{
		float percent = 0f;
		if (m_ServerDefs != null)
		{
			percent = m_ServerDefs.GetFloat("CBR", -1f);
		}
		
		if (percent > 0f) 
		{
			return percent;
		}
		
		return 0.5f;
	}
	
	/// <summary>
	/// The zero-filled six-entry array is returned only when the JSON store is missing. Otherwise
	/// the result is whatever ToIntArray gives for GCR, with no length check. The elixir and time
	/// variants below follow the same pattern, with six and four entries.
	/// </summary>
	public int[] GetGoldConversionRange()
	{
		int[] goldRange = new int[6];
		if (m_ServerDefs != null)
		{
			goldRange = m_ServerDefs.ToIntArray("GCR");
		}
		
		return goldRange;
	}
	
	public int[] GetGoldConversionGems()
	{
		int[] goldGems = new int[6];
		if (m_ServerDefs != null)
		{
			goldGems = m_ServerDefs.ToIntArray("GCG");
		}
		
		return goldGems;
	}
	
	public int[] GetElixirConversionRange()
	{
		int[] elixirRange = new int[6];
		if (m_ServerDefs != null)
		{
			elixirRange = m_ServerDefs.ToIntArray("GER");
		}
		
		return elixirRange;
	}
	
	public int[] GetElixirConversionGems()
	{
		int[] elixirGems = new int[6];
		if (m_ServerDefs != null)
		{
			elixirGems = m_ServerDefs.ToIntArray("GEG");
		}
		
		return elixirGems;
	}
	
	public int[] GetTimeConversionRange()
	{
		int[] timeRange = new int[4];
		if (m_ServerDefs != null)
		{
			timeRange = m_ServerDefs.ToIntArray("GTR");
		}
		
		return timeRange;
	}
	
	public int[] GetTimeConversionGems()
	{
		int[] timeGems = new int[4];
		if (m_ServerDefs != null)
		{
			timeGems = m_ServerDefs.ToIntArray("GTG");
		}
		
		return timeGems;
	}

	public int GetRequiredAnthillLevelForClanCreation()
	{
		int lvl = 0;
		if (m_ServerDefs != null)
		{
			lvl = m_ServerDefs.GetInt("RAFC", -1);
		}
		
		return lvl;
	}

	public string GetDonationSC()
	{
		string productID = "none";
		if (m_ServerDefs != null)
		{
			productID = m_ServerDefs.GetString("DCD");
		}
		
		return productID;
	}
	
	public int GetCreateClanFee()
	{
		int fee = 0;
		if (m_ServerDefs != null)
		{
			fee = m_ServerDefs.GetInt("CCF", -1);
		}
		
		return fee;
	}

	public int GetMinWarMembers()
	{
		int count = 10;
		if (m_ServerDefs != null)
		{
			count = m_ServerDefs.GetInt("MIN_CWM", -1);
		}
		
		return count;
	}

	public int GetClanMaxMembers()
	{
		int count = 50;
		if (m_ServerDefs != null)
		{
			count = m_ServerDefs.GetInt("CMML", -1);
		}
		
		return count;
	}
	
	/// <summary>
	/// Parses the HR table entry named after the hero enum value. The table must contain that hero,
	/// because a missing entry leaves nothing to convert and parse. Without the table the result is
	/// -1.
	/// </summary>
	public int GetHeroesHallRequirement(HeroType hero)
	{
		int hh = -1;
		if (m_ServerDefs != null)
		{
			Hashtable heroHalls = m_ServerDefs.GetHastable("HR");
			if (heroHalls != null)
			{
				hh = int.Parse(heroHalls[hero.ToString()].ToString());
			}
		}
		
		return hh;
	}
	
	/// <summary>
	/// Three outcomes: no PH table gives Undefined; a table without this hero gives Cash; an
	/// existing entry is converted by name, with Undefined as the fallback for text that is not
	/// recognised.
	/// </summary>
	public RESOURCE_TYPE GetHeroUnlockMode(HeroType hero)
	{
		RESOURCE_TYPE type = RESOURCE_TYPE.Undefined;
		if (m_ServerDefs != null)
		{
			Hashtable heroMode = m_ServerDefs.GetHastable("PH");
			if (heroMode != null)
			{
				object pMode = heroMode[hero.ToString()];
				if (pMode != null)
				{
					string s = pMode.ToString();
					type =  UtilityScript.ConvertEnum(s, RESOURCE_TYPE.Undefined);
				}
				else
				{
					type = RESOURCE_TYPE.Cash;
				}
			}
		}
		
		return type;
	}
	
	/// <summary>
	/// Zero, negative or missing multipliers are replaced by 1.
	/// </summary>
	public float GetHeroesXpMultiplier()
	{
		float iMultiplier = 1f;
		if (m_ServerDefs != null)
		{
			iMultiplier = m_ServerDefs.GetFloat("HXM", -1);
		}
		
		if (iMultiplier <= 0f)
		{
			iMultiplier = 1f;
		}
		
		return iMultiplier;
	}

	/// <summary>
	/// Reads through the inherited float getter, with 0 as the default, only when the JSON store
	/// exists; otherwise it returns -1.
	/// </summary>
	public float GetReplayCheckpointInterval()
	{
		float checkpointInterval = -1f;
		if (m_ServerDefs != null)
		{
			checkpointInterval = GetFloat("RecordCheckpointInterval", 0.0f);
		}
		
		return checkpointInterval;
	}
	
	public bool IsReplayEnabledRecord()
	{
		bool bEnabled = GetBool("ReplayEnabledRecord", false);
		return bEnabled;
	}
	
	public bool IsReplayEnabledWatch()
	{
		bool bEnabled = GetBool("ReplayEnabledWatch", false);
		return bEnabled;
	}

	public bool IsReplayEnabledHealthBar()
	{
		bool bEnabled = GetBool("ReplayEnabledHealthBar", false);
		return bEnabled;
	}

	/// <summary>
	/// Non-positive or missing values become 600.
	/// </summary>
	public int GetWarRequestExpirationTime()
	{
		int iSeconds = 600;
		if (m_ServerDefs != null)
		{
			iSeconds = m_ServerDefs.GetInt("DDET", -1);
		}

		if (iSeconds <= 0)
		{
			iSeconds = 600;
		}
		
		return iSeconds;
	}

	public bool CacheOpponentsEnabled()
	{
		bool bCached = false;
		if (m_ServerDefs != null)
		{
			bCached = m_ServerDefs.GetBool("CO", false);
		}
		
		return bCached;
	}

        /// <summary>
        /// iLeague is 1-based: the loop counts the leagues in EVT_TC until the counter matches. For
        /// iLeague = 2, the first list is skipped and the second list's values are converted to
        /// ints. A league number past the end gives an empty array; a missing JSON store gives
        /// null.
        /// </summary>
        public int[] GetTournamentPrizeValues(int iLeague = 1)
        {
            int iLoopWorker = 1;
            
            if (m_ServerDefs != null)
            {
                ArrayList prizesList = m_ServerDefs.ToArray("EVT_TC");
                List<int> prizeValues = new List<int>();

                foreach (ArrayList league in prizesList)
                {
                    if (iLeague == iLoopWorker)
                    {
                        for (int i = 0; i < league.Count; i++)
                        {
                            prizeValues.Add(Convert.ToInt32(league[i]));
                        }
                        break;
                    }
                    else
                    {
                        iLoopWorker++;
                    }
                }

                return prizeValues.ToArray();
            }

            return null;
        }

        public int GetTournamentMaxMembersPrize()
        {
            int iMaxMembers = -1;
            if (m_ServerDefs != null)
            {
                iMaxMembers = m_ServerDefs.GetInt("EVT_TC_MAX_MEMB", -1);
            }

            return iMaxMembers;
        }

        public int GetBlitzEventDonationMult()
        {
            int iResult = -1;
            if (m_ServerDefs != null)
            {
                iResult = m_ServerDefs.GetInt("EVTWMULT", -1);
            }

            return iResult;
        }

        public int GetBlitzDuration()
        {
            int iResult = -1;
            if (m_ServerDefs != null)
            {
                iResult = m_ServerDefs.GetInt("EVTWD", -1);
            }

            return iResult;
        }

        public int GetBlitzPreWarCd()
        {
            int iResult = -1;
            if (m_ServerDefs != null)
            {
                iResult = m_ServerDefs.GetInt("EVTWPW", -1);
            }

            return iResult;
        }

        public int GetBlitzWarCd()
        {
            int iResult = -1;
            if (m_ServerDefs != null)
            {
                iResult = m_ServerDefs.GetInt("EVTWCD", -1);
            }

            return iResult;
        }

        public int GetBlitzWarLength()
        {
            int iResult = -1;
            if (m_ServerDefs != null)
            {
                iResult = m_ServerDefs.GetInt("EVTWL", -1);
            }

            return iResult;
        }

	    /// <summary>
	    /// Returns the absolute value of each entry in BT_SUGW2 under the given level difference,
	    /// with 0 for entries that are not integers. For example, a list of -50 and 120 gives 50
	    /// and 120. A missing key or an entry that is not a list gives null; a missing JSON store
	    /// gives an empty array.
	    /// </summary>
	    public int[] GetWarMaxMinSugar(int iLevelDiff) 
	    {
		    List<int> result = new List<int>();
		    if (m_ServerDefs != null) 
		    {
			    Hashtable sugarTable = (Hashtable)m_ServerDefs.ToHashtable()["BT_SUGW2"];
			    // The key is the decimal text of iLevelDiff, so a difference of -2 is looked up as
			    // "-2". The table itself must exist for this check to run.
			    if (!sugarTable.ContainsKey(iLevelDiff.ToString())) 
			    {
				    return null;
			    }
			    ArrayList sugarArray = sugarTable[iLevelDiff.ToString()] as ArrayList;
                WW.debug.log(WW.debug.cat.eEvent, MiniJSON.JsonEncode(sugarArray));
			    if (sugarArray != null) 
			    {
				    foreach (object val in sugarArray) 
				    {
					    int intResult = 0;
					    if (int.TryParse(val.ToString(), out intResult)) 
					    {
						    result.Add(Mathf.Abs(intResult));
					    }
					    else 
					    {
						    result.Add(0);
					    }
				    }
			    } 
			    else 
			    {
				    return null;
			    }
		    }

		    return result.ToArray();
	    }

	    public int GetClanCooldownInterval() 
	    {
		    int iResult = -1;
		    if (m_ServerDefs != null) 
		    {
			    iResult = m_ServerDefs.GetInt("CLCD", -1);
		    }

		    return iResult;
	    }

	/// <summary>
	/// Supplies the raw text for a key from GameDataReader.GetServerDefsValue, a source separate
	/// from the JSON held in m_ServerDefs.
	/// </summary>
	override protected string GetKeyValue(string sKey)
	{
		string value = null;
		value  = GameDataReader.GetServerDefsValue(sKey);
		return value;
	}

	/// <summary>
	/// The setting is in seconds and is converted to ticks; a missing key gives 0 ticks.
	/// </summary>
	public long GetResourceBoosterDuration()
	{
		return DorvenexUtility.SecondsToTick(GetInt("ResourceBoosterDuration",0));
	}

	public float GetResourceBoosterFactor()
	{
		return GetFloat("ResourceBoosterFactor",2.0f);
	}

	/// <summary>
	/// The default is 2 * 60 * 60 = 7200 seconds before conversion to ticks.
	/// </summary>
	public long GetResourceBoosterWithAdsDuration()
	{
		return DorvenexUtility.SecondsToTick(GetInt("ResourceBoosterWithAdsDuration",2 * 60 * 60));
	}
	
	public float GetResourceBoosterWithAdsFactor()
	{
		return GetFloat("ResourceBoosterWithAdsFactor",2.0f);
	}

	public long GetHeroExpBoosterDuration()
	{
		return DorvenexUtility.SecondsToTick(GetInt("HeroExpBoosterDuration",0));
	}
	
	public float GetHeroExpBoosterFactor()
	{
		return GetFloat("HeroExpBoosterFactor",2.0f);
	}

	/// <summary>
	/// With bOriginalPrice set, the configured price (default 20) is returned without any discount.
	/// Otherwise the discount helper is applied only when HasHeroExpBoosterDiscount reports a
	/// factor strictly between 0 and 1.
	/// </summary>
	public int GetHeroExpBoosterPrice(bool bOriginalPrice = false)
	{
		int iPrice = GetInt("HeroExpBoosterPrice",20);
		if(bOriginalPrice)
		{
			return iPrice;
		}

		if(HasHeroExpBoosterDiscount())
		{
			float fPriceFactor = GetHeroExpBoosterPriceFactor();
			iPrice = DorvenexUtility.ApplyPriceDiscount(iPrice, fPriceFactor);
		}

		return iPrice;
	}

	/// <summary>
	/// The factor is already clamped to [0, 1], so only values strictly inside that range count. A
	/// setting of 0.8 gives true; the default 1.0, a setting of 1.5 (clamped to 1) or 0 gives
	/// false.
	/// </summary>
	public bool HasHeroExpBoosterDiscount()
	{
		float fPriceFactor = GetHeroExpBoosterPriceFactor();

		if(fPriceFactor <= 0.0f || fPriceFactor >= 1.0f)
			return false;

		return true;
	}

	public float GetHeroExpBoosterPriceFactor()
	{
		return Mathf.Clamp01(GetFloat("HeroExpBoosterPriceFactor",1.0f));
	}
	
	/// <summary>
	/// Keys are built by appending the pack id, so id 2 reads EnemyAttackAmount2 and
	/// EnemyAttackPrice2, defaulting to 1 and 10.
	/// </summary>
	public BulletPack GetBulletPack(int iPackId)
	{
		int iAmount = GetInt("EnemyAttackAmount" + iPackId,1);
		int iPrice = GetInt("EnemyAttackPrice" + iPackId,10);

		return new BulletPack(iPackId, iAmount, iPrice);
	}

	public int GetBulletMax()
	{
		return GetInt("EnemyAttackMax",10);
	}

	/// <summary>
	/// Values 0 to 6 map straight onto DayOfWeek, where 0 is Sunday. A value of 7 is also accepted
	/// as Sunday. Anything outside 0 to 7, including the missing-key default -1, gives Monday.
	/// </summary>
	public DayOfWeek GetBulletResetDayOfWeek()
	{
		int iResetDay = GetInt("EnemyAttackReset",-1);
		if(iResetDay < 0 || iResetDay > 7)
			return DayOfWeek.Monday;
		if(iResetDay == 7)
			return DayOfWeek.Sunday;

		return (DayOfWeek)iResetDay;
	}
	
	public int GetInviteFriendReward()
	{
		return GetInt("InviteReward",0);
	}
	
	/// <summary>
	/// Only the codes 0, 1 and 2 are mapped; any other code or a missing key gives Undefined.
	/// </summary>
	public RESOURCE_TYPE GetInviteFriendRewardType()
	{
		int iRewardType = GetInt("RewardType",-1);
		if(iRewardType == 0)
			return RESOURCE_TYPE.Cash;
		if(iRewardType == 1)
			return RESOURCE_TYPE.Thorium;
		if(iRewardType == 2)
			return RESOURCE_TYPE.Nano;

		return RESOURCE_TYPE.Undefined;
	}

	public float GetGameSpeedMin()
	{
		return GetFloat("GameSpeedMin",0.5f);
	}

	public float GetGameSpeedMax()
	{
		return GetFloat("GameSpeedMax",2.0f);
	}

	public string GetMonitoredActions()
	{
		return GetString("MonitoredActions", string.Empty);
	}
	
	public string GetInvisbleActions()
	{
		return GetString("InvisibleActions", string.Empty);
	}
	
	public int GetLocalSyncMode()
	{
		return GetInt("LocalSynchMode",0);
	}
	
	public int GetErrorLogSyncFrequency()
	{
		return GetInt("LogSyncFrequency",20);
	}
	
	public string GetErrorLogSyncTypeAllowed()
	{
		return GetString("LogSyncTypeAllowed","Error, Assert, Exception");
	}
	
	public string GetErrorLogSyncTarget()
	{
		return GetString("LogSyncTarget","-1");
	}

	/// <summary>
	/// Expects four comma-separated numbers, each converted with 0 as its fallback, so "10,x,5,0"
	/// gives (10, 0, 5, 0). Fewer than four parts would index past the end of the split array.
	/// </summary>
	public Vector4 GetPowerupDropPercentages()
	{
		// W,A,T,E
		string sValues = GetString("PowerupDropPercentage","0,0,0,0");
		string[] sParams = sValues.Split(',');
		
		Vector4 vReturn = new Vector4(0f,0f,0f,0f);
		
		for(int i=0;i<4;i++)
		{
			vReturn[i] = sParams[i].ToFloat(0f);
		}
		
		return vReturn;
	}
	
	public int GetMaxUnitiesManagement()
	{
		return GetInt("MaxUnitiesManagement",0);
	}
	
	/// <summary>
	/// Only the presence of the setting matters: any value, even one that cannot be parsed, turns
	/// rotation on.
	/// </summary>
	public bool HasRandomTowerRotation()
	{
		return (GetString("TowerRotation", null) != null);
	}
	
	/// <summary>
	/// TowerRotation holds groups split by ';', each a pair split by ','. The first group is the
	/// minimum and maximum interval, and a random value is drawn between them; with the default
	/// text this is between 7 and 15.
	/// </summary>
	public float GetRandomTowerRotationInterval()
	{
		string sValues = GetString("TowerRotation","7,15; 50,160");
		string[] sMultipleValues = sValues.Split(';');
		string[] sParams = sMultipleValues[0].Split(',');
		
		float fMin = sParams[0].ToFloat(7f);
		float fMax = sParams[1].ToFloat(15f);
		
		return UnityEngine.Random.Range(fMin,fMax);
	}
	
	/// <summary>
	/// Uses the second group as the magnitude range and then flips the sign, so "7,15; 50,160"
	/// gives a value from 50 to 160 or from -160 to -50.
	/// </summary>
	public float GetRandomTowerRotationValue()
	{
		string sValues = GetString("TowerRotation","7,15; 50,160");
		string[] sMultipleValues = sValues.Split(';');
		string[] sParams = sMultipleValues[1].Split(',');
		
		float fMin = sParams[0].ToFloat(50f);
		float fMax = sParams[1].ToFloat(160f);
		
		float fValue = UnityEngine.Random.Range(fMin,fMax);
		
		// Random.value lies in [0, 1], so the sign is flipped on roughly half of the calls.
		if(UnityEngine.Random.value > 0.5f)
		{
			fValue *= -1;
		}
		
		return fValue;
	}
	
	/// <summary>
	/// Speed is the optional third group. With two groups or fewer it is 300, and a third group
	/// that cannot be parsed gives 0.
	/// </summary>
	public float GetRandomTowerRotationSpeed()
	{
		string sValues = GetString("TowerRotation","7,15; 50,160;300");
		string[] sMultipleValues = sValues.Split(';');
		
		if(sMultipleValues.Length <= 2)
			return 300f;
		
		string sParams = sMultipleValues[2];
		float fSpeed = sParams.ToFloat(0f);
		
		return fSpeed;
	}
	
	/// <summary>
	/// Inverted flag: the menu is hidden when NormalLevelUp is absent or empty, and any non-empty
	/// value turns hiding off.
	/// </summary>
	public bool IsHideMenuOnLevelUp()
	{
		string sResult = GetString("NormalLevelUp", null);
		if(string.IsNullOrEmpty(sResult))
			return true;
		return false;
	}
	
	public bool IsLevelUpPackEnabled()
	{
		return GetBool("HeroLevelUpEnabled",false);
	}
	
	/// <summary>
	/// Reuses BulletPack through the factor constructor, so the returned pack has price 0. Keys are
	/// suffixed with the pack id, as in GetBulletPack.
	/// </summary>
	public BulletPack GetLevelUpPack(int iPackId)
	{
		int iAmount = GetInt("HeroLevelUpAmount" + iPackId,1);
		float fFactor = GetFloat("HeroLevelUpFactor" + iPackId,1f);
		
		return new BulletPack(iPackId, iAmount, fFactor);
	}
	
	public bool IsWelcomeScreenEnabled()
	{
		return GetBool("WelcomeScreenEnabled",false);
	}
	
	public bool IsDonationArmyEnabled()
	{
		return GetBool("DonationArmyEnabled",false);
	}
	
	public bool IsDonationDefenderEnabled()
	{
		return GetBool("DonationDefenderEnabled",false);
	}

	public int GetLevelUpTimesToShowRateme()
	{
		return GetInt("LevelUpTimesToShowRateme",10);
	}

	public bool IsNextClanMemberEnabled()
	{
		return GetBool("NextClanMemberEnabled",false);
	}

	public bool IsClanBulkDonationEnabled()
	{
		return GetBool("ClanBulkDonationEnabled",false);
	}

	public float[] GetUIBalloonScale()
	{
		return GetFloatArray("UIBalloonScale", new float[4] {0.65f, 1, -500, -305});
	}

	public float[] GetCameraSnapValues()
	{
		return GetFloatArray("CameraSnap", new float[2] {2f, -0.03f});
	}
    public bool IsBuildingTaskDurationXml()
    {
        return GetBool("BuildingTaskDurationXml", false);
    }

    /// <summary>
    /// With the JSON store present, the TLWR value is returned directly, or -1 when the key is
    /// missing; 0 is returned only when there is no store.
    /// </summary>
    public int GetWarTopLoserMembersRewarded()
    {
		int result = 0;
		if (m_ServerDefs != null)
		{
            return m_ServerDefs.GetInt("TLWR", -1);
		}
        return result;
    }

    /// <summary>
    /// With the JSON store present, DEFENDER reads CMDD and every other type reads CMUD, with -1
    /// for a missing key. The values 5 and 10 apply only when there is no store.
    /// </summary>
    public int GetClanMaxTroopDonation(TroopDonationType eType)
    {
		int result = 10;
        if (eType == TroopDonationType.DEFENDER)
        {
            result = 5;
            if (m_ServerDefs != null)
            {
                result = m_ServerDefs.GetInt("CMDD", -1);
            }
        }
        else
        {
            result = 10;
            if (m_ServerDefs != null)
            {
                result = m_ServerDefs.GetInt("CMUD", -1);
            }
        }
		return result;
    }




	public float GetRetrieveResourcesBonus()
	{
		float fBonus = 0.1f;
		if (m_ServerDefs != null)
		{
			fBonus = m_ServerDefs.GetFloat("RRPC", -1f);
		}
        return fBonus;
	}
	
	public float GetRevengeResourcesBonus()
	{
		float fBonus = 0.1f;
		if (m_ServerDefs != null)
		{
			fBonus = m_ServerDefs.GetFloat("VGPC", -1f);
		}
        return fBonus;
	}

	/// <summary>
	/// Parses AllEnemiesList as a JSON array of names and keeps only those defined in EnemyType. A
	/// successful result is memoised; later calls return that stored array instance, while the
	/// first call returns a separate copy. When the text yields no array, null is returned and
	/// nothing is cached, so the next call parses again.
	/// </summary>
	public EnemyType[] AvailableEnemiesList()
	{
		string sCacheKey = "AvailableEnemiesList";
		if (m_cachedData.ContainsKey(sCacheKey))
		{
			return m_cachedData[sCacheKey] as EnemyType[];
		}

		string sEnemies = GetString("AllEnemiesList",string.Empty);
		
		JsonObjectHelper jsonEnemies = new JsonObjectHelper(sEnemies);
		ArrayList enemies = jsonEnemies.ToArray();
		List<EnemyType> availableEnemies = new List<EnemyType>();

		if (enemies != null)
		{
			foreach (string enemy in enemies)
			{
				// Enum.IsDefined matches names case-sensitively; unknown names are skipped instead
				// of failing the whole list.
				if (Enum.IsDefined(typeof(EnemyType), enemy))
				{
					EnemyType eType = (EnemyType)Enum.Parse(typeof(EnemyType), enemy);
					availableEnemies.Add(eType);
				}
			}
		}
		else
		{
			return null;
		}

		// Storing the array here makes the next call take the early return above.
		m_cachedData[sCacheKey] = availableEnemies.ToArray();
		return availableEnemies.ToArray();
	}
	
	public int GetConfirmSpeedupPrice()
	{
		return GetInt("ConfirmSpeedupPrice",200);
	}
	
	public bool IsBattleReconnectionEnabled()
	{
		return GetBool("BattleReconnectionEnabled",false);
	}
	
	public float GetBattleReconnectionMaxTime()
	{
		return GetFloat("BattleReconnectionMaxTime",60f);
	}

	public bool IsEarlyRetreatBattleEnabled()
	{
		return GetBool("EarlyRetreatBattleEnabled",false);
	}

	public bool IsSelectFirstHeroEnabled()
	{
		return GetBool("SelectFirstHeroEnabled",false);
	}

	public bool IsDailyReward30Enabled()
	{
		return GetBool("DailyReward30Enabled",false);
	}
	
	public bool IsFacebookEnabledEnabled()
	{
		return GetBool("FacebookEnabled",false);
	}
	
	public bool IsVipPlayerEnabled()
	{
		return GetBool("VipPlayerEnabled",false);
	}
	
	public bool IsTournamentLeaderboardsEnabled()
	{
		return GetBool("ShowTournamentLeaderboards",false);
	}
	
	public bool IsRedeemShortcutEnabled()
	{
		return GetBool("RedeemShortcutEnabled",false);
	}
	
	public float GetHpFactorTower()
	{
		return GetFloat("HpFactorTower",1f);
	}
	
	/// <summary>
	/// Falls back to a fixed eleven-entry table when the setting is absent.
	/// </summary>
	public int[] GetWarLevelCap()
	{
		int[] aCapTHArray = GetIntArray("WarLevelCap",null);
		if(aCapTHArray == null)
		{
			aCapTHArray = new int[11] { 1, 2, 3, 4, 5, 6, 7, 7, 8, 8, 8 };
		}
		
		return aCapTHArray;
	}
	
	public bool IsTutorialSkipEnabledBattle()
	{
		return GetBool("TutorialSkipEnabledBattle",false);
	}
	
	public bool IsTutorialSkipEnabledManagement()
	{
		return GetBool("TutorialSkipEnabledManagement",false);
	}
	
	public bool IsDailyQuestEnabled()
	{
		return GetBool("DailyQuestEnabled",false);
	}
	
	public string GetDailyQuestStartTime()
	{
		return GetString("DailyQuestStartTime","0:00:00");
	}

	public float GetDailyQuestUpdateCooldown()
	{
		return GetFloat("DailyQuestUpdateCooldown",5f);
    }

	/// <summary>
	/// Three values fill x, y and z. One or two values are treated as ground coordinates, x and z,
	/// with y at 0. The default {50, -135} therefore gives (50, 0, -135), and an empty array gives
	/// the zero vector.
	/// </summary>
	public Vector3 GetDailyQuestBuildingPos()
	{
		float[] fPos = GetFloatArray("DailyQuestBuildingPos",new float[2]{50,-135});
		Vector3 vPos = Vector3.zero;
		
		if(fPos.Length == 3)
		{
			for(int i=0; i<3; i++)
			{
				vPos[i] = fPos[i];
			}
		}
		else if(fPos.Length > 0)
		{
			vPos.x = fPos[0];
			vPos.y = 0f;
			
			if(fPos.Length > 1)
			{
				vPos.z = fPos[1];
			}
		}
		
		return vPos;
	}
	
	public bool IsDailyQuestShowInBattle()
	{
		return GetBool("DailyQuestShowInBattle",false);
	}

	public bool IsTrashBuildingEnabled()
	{
		return GetBool("TrashBuildingEnabled",false);
	}

	public int GetTrashBuildingRespawn()
	{
		// Expected seconds (default 8h 28800s)
		return GetInt("TrashBuildingRespawn",8 * 3600);
	}

	public int GetTrashBuildingMax()
	{
		return GetInt("TrashBuildingMax",40);
	}

	public int[] GetTrashBuildingReward()
	{
		return GetIntArray("TrashBuildingReward",new int[]{6, 0});
	}

	/// <summary>
	/// Absent or empty text gives Default; other text is converted by name, with Default as the
	/// fallback.
	/// </summary>
	public NAME_VALIDATION GetNameValidationMode()
	{
		string mode = GetString("NameValidationMode", null);
		if (string.IsNullOrEmpty(mode))
		{
			return NAME_VALIDATION.Default;
		}
		else
		{
			return UtilityScript.ConvertEnum(mode, NAME_VALIDATION.Default);
		}
	}

	public int[] GetNameValidationChars()
	{
		return GetIntArray("NameValidationChars", new int[]{3, 15});
	}
	
	/// <summary>
	/// The setting is a comma-separated list compared with the store enum name by exact,
	/// case-sensitive text. Entries are not trimmed, so a space after a comma prevents a match. An
	/// empty setting falls back to a two-store default list.
	/// </summary>
	public bool ContainsInRequiresStoreLogin (QuabeBex.AvailableStore eStore)
	{
		string sStores = GetString("RequiresStoreLogin",string.Empty);
		if (string.IsNullOrEmpty(sStores))
		{
			sStores = "Anyi,Anyi360";
		}

		string[] stores = sStores.Split(',');
		string sStoreName = eStore.ToString();
		foreach (string store in stores)
		{
			if (sStoreName == store)
			{
				return true;
			}
		}

		return false;
	}

	public bool IsVeteranSystemEnabled()
	{
		return GetBool("VeteranSystemEnabled",false);
	}

	public string GetWelcomePopupOrder()
	{
		return GetString("WelcomePopupsOrder", string.Empty);
	}

	public int GetWelcomePopupsAllowed()
	{
		return GetInt("WelcomePopupsAllowed", 0);
	}

	#region RewardableAds

	public bool IsRewardableAdsEnabled()
	{
		return GetBool("enableWatchAds", false);
	}

	public int GetFreeCrystalsQuantity()
	{
		return GetInt("FreeCrystalsQuantity", 10);
    }

	public int GetBonusResourcesAd()
	{
		return GetInt("BonusResourcesAds", 25);
	}

	public int GetBuildWatchAdsMinTime()
	{
		return GetInt("BuildWatchAdsMinTime", 300);
    }

	public int GetBuildWatchAdsMaxTime()
	{
		return GetInt("BuildWatchAdsMaxTime", 900);
	}

	public int GetBuildMaxTime()
	{
		return GetInt("BuildMaxTime", 3600);
    }

	public int GetMinCashRequiredForRewardableAds()
	{
	    return GetInt("iMinCashRequired", 1);
	}

	
	#endregion

	public string GetWebServiceEngine()
	{
		return GetString("WebServiceEngine", "BestHttp");
	}

	public string GetWebServiceConfig()
	{
		return GetString("WSConfigJson", string.Empty);
	}

	/// <summary>
	/// Only the whole string is trimmed before splitting, so spaces after commas stay inside the
	/// entries. An empty setting and any exception both give null.
	/// </summary>
	public string[] GetDataCollectorsEnabled()
	{
		try {
			string s = GetString("EnabledDataCollectors", string.Empty);
			if (!string.IsNullOrEmpty(s))
			{
				return s.Trim().Split(',');
			}
			else
			{
				return null;
			}
		} catch {
			return null;
		}
	}

	/// <summary>
	/// These interval getters let the caller choose the value used when the key is missing.
	/// </summary>
	public int GetFpsDataInterval(int iDefaultVal = 1)
	{
		return GetInt("FpsDataInterval", iDefaultVal);
	}

	public int GetReportTimeInterval(int iDefaultVal = 300)
	{
		return GetInt("ReportTimeInterval", iDefaultVal);
	}

	public int GetLatencyTestTimeInterval(int iDefaultValue = 1)
	{
		return GetInt("LatencyTestInterval", iDefaultValue);
	}

    public bool IsOnlineRewardEnabled()
    {
        return GetBool("OnlineRewardEnabled", false);
    }

    /// <summary>
    /// The value is in minutes and is raised to at least 10, so 0, a missing key or 4 all give 10.
    /// </summary>
    public float GetOnlineRewardUpdateCooldown()
    {
        float fCooldown = GetFloat("OnlineRewardUpdateCooldown", 0f); // minutes
        fCooldown = Mathf.Max(10f, fCooldown);
        return fCooldown;
    }

    /// <summary>
    /// Each comma-separated name is trimmed and kept only if it is a defined EVENT name. An empty
    /// setting gives an empty array, never null.
    /// </summary>
    public RenrenorTriggerManager.EVENT[] GetOnlineRewardUpdateTriggers()
    {
        List<RenrenorTriggerManager.EVENT> eList = new List<RenrenorTriggerManager.EVENT>();
        string value = GetString("OnlineRewardUpdateTriggers", null);
        if (string.IsNullOrEmpty(value))
            return eList.ToArray();

        string[] listValue = value.Trim().Split(',');
        for (int i = 0; i < listValue.Length; i++)
        {
            string sPropEnumVal = listValue[i].Trim();
            if (Enum.IsDefined(typeof(RenrenorTriggerManager.EVENT), sPropEnumVal))
            {
                eList.Add((RenrenorTriggerManager.EVENT)Enum.Parse(typeof(RenrenorTriggerManager.EVENT), sPropEnumVal));
            }
        }
        return eList.ToArray();
    }

    public bool IsPromotionCenterEnabled()
    {
        return GetBool("PromotionCenterEnabled", false);
    }

    public int GetPromotionCenterUIMaxVisible()
    {
        return GetInt("PromotionCenterUIMaxVisible", 0);
    }

    public float GetPromotionCenterUpdateCooldown()
    {
        return GetFloat("PromotionCenterUpdateCooldown", 0f);
    }

    public float GetShieldCooldownMultiplier()
    {
        return GetFloat("ShieldCooldownMultiplier", 0f);
    }

    public bool IsTiredHeroEnabled()
    {
        return GetBool("TiredHeroEnabled", false);
    }

    public bool IsTiredHeroHasPurchase()
    {
        return GetBool("TiredHeroHasPurchase", false);
    }

    public bool IsTiredHeroLockBattleEnabled()
    {
        return GetBool("TiredHeroLockBattleEnabled", false);
    }

    /// <summary>
    /// A missing key gives 0.
    /// </summary>
    public int GetTiredHeroFreeLevelMax()
    {
        return GetInt("TiredHeroFreeLevelMax", 0);
    }
}
