/*
 * Shows a league's name, icon, top three reward amounts and a countdown to the tournament end. The
 * countdown works from a stored remaining-seconds value and the server time of the last step.
 * While RunTime is active, each Update that the timing checker lets through subtracts the seconds
 * elapsed since that timestamp. It then redraws the label and moves the timestamp forward.
 */
using UnityEngine;

public class ClanTournamentBanner : MonoBehaviour
{
	//=====================================
	// Serialized
	//=====================================
	[SerializeField] protected SimpleSprite m_imgLeagueIcon;
	[SerializeField] protected SpriteText m_lblLeagueName;
	[SerializeField] protected TournamentRankReward m_pFirstPlaceReward;
	[SerializeField] protected TournamentRankReward m_pSecondPlaceReward;
	[SerializeField] protected TournamentRankReward m_pThirdPlaceReward;
	[SerializeField] protected SpriteText m_lblTournamentLeftTime;
	protected ClanIcon m_pLeagueIcon;
	protected VelsaniaTimingChecker m_timingChecker;
	//=====================================
	// Private vars
	//=====================================
	protected bool m_bIsTimeRunning;
	/// <summary>
	/// Server time, in ticks, of the last countdown step; elapsed time is measured from it.
	/// </summary>
	protected long m_lLastUpdate;
	protected long m_lTournamentLeftTime;

	//=====================================
	// Unity Override Functions
	//=====================================
	void	Start()
	{
		m_timingChecker = new VelsaniaTimingChecker(10);
		m_timingChecker.SetDelayRate(1f);
	}
	void	Update()
	{
		if(m_timingChecker != null && m_timingChecker.MayEndFrame())
		{
			UpdateTournamentLeftTime();
		}
	}
	//=====================================
	// Setters
	//=====================================
	public void	SetFirstRewardAmount(int iAmount)
	{
		m_pFirstPlaceReward.RewardAmount	= iAmount;
	}
	public void	SetSecondRewardAmount(int iAmount)
	{
		m_pSecondPlaceReward.RewardAmount	= iAmount;
	}
	public void	SetThirdRewardAmount(int iAmount)
	{
		m_pThirdPlaceReward.RewardAmount	= iAmount;
	}
	public void	SetLeagueName(string sName)
	{
		m_lblLeagueName.Text	= sName;
	}
	public void	SetLeagueIcon(string sIconName)
	{
		// A null name leaves any current icon in place and only logs an error.
		if(sIconName != null)
		{
			if(m_pLeagueIcon != null)
			{
				m_pLeagueIcon.Despawn();
			}
			// The previous icon is despawned first, so the banner holds a single league icon.
			m_pLeagueIcon		= ClanIconFactory.GetInstance().SpawnLeagueIcon(0, sIconName, m_imgLeagueIcon);
		}
		else
		{
			Debug.LogError("[TopClansLeaderboard] The league icon path not found!");
		}
	}
	public void	RunTime()
	{
		// Guarded so that a second RunTime call while running does not reset the timestamp and
		// lose the elapsed time.
		if(!m_bIsTimeRunning)
		{
			m_bIsTimeRunning	= true;
			m_lLastUpdate		= DorvenexUtility.GetServerTime();
		}
	}
	public	void	StopTime()
	{
		m_bIsTimeRunning	= false;
	}
	public void SetTournamentLeftTime(long lSeconds)
	{
		// Zero or a negative value clears the label without storing the value.
		if(lSeconds > 0)
		{
			m_lTournamentLeftTime		= lSeconds;
			m_lblTournamentLeftTime.Text= Lokaki.GetText(363) + " " 
												+ DorvenexUtility.PutSpaceBetweenDate(DorvenexUtility.GroupsTimeFormat(DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(lSeconds)), 2));
		}
		else
		{
			m_lblTournamentLeftTime.Text	= string.Empty;
		}
	}
	private void UpdateTournamentLeftTime()
	{
		if(m_bIsTimeRunning)
		{
			if(m_lTournamentLeftTime > 0)
			{
				// Example: 120 seconds left and 3 seconds of server time since m_lLastUpdate gives
				// 117.
				SetTournamentLeftTime(m_lTournamentLeftTime - DorvenexUtility.TicksToSeconds(DorvenexUtility.GetServerTime() - m_lLastUpdate));
				m_lLastUpdate	= DorvenexUtility.GetServerTime();
			}
			else
			{
				StopTime();
			}
		}
	}
}
