/*
 * Holds a read-only snapshot of one clan's league standing, parsed once from a Hashtable through
 * JsonObjectHelper. Missing numeric keys become -1, missing strings become null, and a missing war
 * flag becomes false. WarReady checks the clan's balance against its league level's MaxPool, and
 * during a WARLORD event it divides that threshold by a server multiplier.
 */
using System.Collections;

public class LeagueClanDatas 
{
	private int m_iClanID;
	private int m_iRank;
	private int m_iCurrentBalance;
	private bool m_bWarActive;
	private int m_iTotalTrophies;
	private string m_sClanName;
	private string m_sClanLogoPath;
	private int m_iLeagueLevel;
	private int m_iMembersAmount;

	#region CONSTRUCTOR

	public LeagueClanDatas(System.Collections.Hashtable data)
	{
		JsonObjectHelper jsonObject = new JsonObjectHelper(data);

		// -1 marks an absent numeric value, so callers must not read these fields as real ranks,
		// counts or levels without checking.
		m_iClanID = jsonObject.GetInt("clan_id", -1);
		m_iRank = jsonObject.GetInt("rank", -1); 
		m_iCurrentBalance = jsonObject.GetInt("current_balance", -1); 
		m_bWarActive = jsonObject.GetBool("active_war", false);
		m_iTotalTrophies = jsonObject.GetInt("total_trophies", -1);
		m_sClanName = jsonObject.GetString("name", null);
		m_sClanLogoPath = jsonObject.GetString("logo_path", null);
		m_iLeagueLevel = jsonObject.GetInt("league_level", -1);
		m_iMembersAmount = jsonObject.GetInt( "members", -1 );

		jsonObject = null;
	}

	#endregion

	#region PUBLIC METHODS

	public int ClanID
	{
		get{ return m_iClanID; }
	}
	public int Rank
	{
		get{ return m_iRank; }
	}
	public int CurrentBalance
	{
		get{ return m_iCurrentBalance; }
	}
	public bool WarActive
	{
		get{ return m_bWarActive; }
	}
	public int TotalTrophies
	{
		get{ return m_iTotalTrophies; }
	}
	public string ClanName
	{
		get{ return m_sClanName; }
	}
	public string ClanLogoPath
	{
		get{ return m_sClanLogoPath; }
	}
	public int LeagueLevel
	{
		get{ return m_iLeagueLevel; }
	}
	public bool WarReady
	{
		get{ 
			// The league table is looked up on every read, using the stored level, which may be
			// -1.
			LeagueData levelInfo = GameDataReader.GetLeagueData(m_iLeagueLevel);
			if ( SingletonClass<GameEventsManager>.GetInstance().GetCurrentEventType() == GameEventsManager.EVENT_TYPE.WARLORD ){
				// During a WARLORD event the required balance is lowered; for example, a MaxPool
				// of 1000 with a multiplier of 2 needs a balance of 500.
				return m_iCurrentBalance >= levelInfo.MaxPool / WebServiceHandler.GetInstance().m_ServerDefs.GetBlitzEventDonationMult();
			}
			return m_iCurrentBalance >= levelInfo.MaxPool; 
		}
	}

	public int MembersAmount
	{
		get{ return m_iMembersAmount; }
	}

	#endregion








}
