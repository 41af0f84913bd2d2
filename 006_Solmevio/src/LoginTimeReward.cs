/*
 * Lazily built singleton that serves time-based login rewards. GetRewards loads and caches the
 * reward table, and the event queries, the day filter and both HasReward methods all read through
 * it. The HasReward pair adds the base class gate and the player's claim record on top of the
 * current event. When server definitions report the welcome screen enabled, every query sees no
 * rewards.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class LoginTimeReward: LoginRewardBase
{
	private static LoginTimeReward m_pInstance;
	
	protected LoginRewardData[] m_vRewards;
	
	public static LoginTimeReward GetInstance()
	{
		if(!HasInstance()) {
			m_pInstance = new LoginTimeReward();
		}
		
		return m_pInstance;
	}
	public static bool HasInstance()
	{
		return m_pInstance != null;
	}
	/// <summary>
	/// Dropping the instance also drops its cached table, so the next GetInstance reloads the
	/// rewards.
	/// </summary>
	public static void Clear()
	{
		m_pInstance = null;
	}
	
	protected override void OnUpdateData(string sJson, WebServiceScript.ResultHandler delOnComplete)
	{
		WebServiceHandler.GetInstance().UpdateTimeBonusData(sJson, delOnComplete);
	}
	
	public LoginRewardData[] GetRewards()
	{
		if(WebServiceHandler.GetInstance().m_ServerDefs != null && WebServiceHandler.GetInstance().m_ServerDefs.IsWelcomeScreenEnabled()) {
			return null;
		}
		
		// Loaded once per instance; later calls return the same array.
		if(m_vRewards == null) {
			m_vRewards = GameDataReader.GetTimeReward();
		}
		
		return m_vRewards;
	}
	
	public LoginRewardData GetCurrentEvent()
	{
		LoginRewardData[] vEvents = GetRewards();
		
		if(vEvents==null) {
			return null;
		}
		
		LoginRewardData pTarget = null;
		// Returns the first reward in table order whose event is running, or null if none is.
		for(int i=0; i<vEvents.Length; ++i) {
			
			if(vEvents[i].IsInEvent()) {
				pTarget = vEvents[i];
				break;
			}
		}
		
		return pTarget;
	}
	public LoginRewardData GetNextEvent()
	{
		LoginRewardData[] vEvents = GetRewards();
		
		if(vEvents==null) {
			return null;
		}
		
		LoginRewardData pFitting = null;
		
		long iTicks = -1;
		for(int i=0; i<vEvents.Length; ++i) {
			
			if(!vEvents[i].IsInEvent()) {
				long iEvenTicks = vEvents[i].GetTimeStartLocal().Ticks;
				
				// -1 marks that nothing has been chosen yet. Because of <=, equal start times
				// resolve to the later entry: with two starts at the same tick, the second reward
				// wins.
				if(iTicks == -1 || iEvenTicks <= iTicks) {
					iTicks = iEvenTicks;
					pFitting = vEvents[i];
				}
				
			}
		}
		
		return pFitting;
	}
	
	public LoginRewardData[] GetRewards(DayOfWeek eDay)
	{
		LoginRewardData[] vEvents = GetRewards();
		
		if(vEvents==null) {
			// Unlike the other queries, this returns an empty array rather than null, so callers
			// can loop without a check.
			return new LoginRewardData[0];
		}
		
		List<LoginRewardData> vFitting = new List<LoginRewardData>(4);
		for(int i=0; i<vEvents.Length; ++i) {
			
			if(vEvents[i].GetDayOfWeek() == eDay) {
				vFitting.Add(vEvents[i]);
			}
		}
		
		return vFitting.ToArray();
	}
	
	
	public bool HasReward(out LoginRewardData pData)
	{
		pData = GetInstance().GetCurrentEvent();
		if(pData == null) {
			return false;
		}
		
		bool bIsClaimed;
		int iDayCalimed = Player.GetInstance().GetData().GetTimeRewardDay(out bIsClaimed);
		// The reward is withheld only when the stored day matches this event's id and that day is
		// flagged as claimed.
		if(iDayCalimed == pData.GetId() && bIsClaimed) {
			return false;
		}
		
		return true;
	}
	public override bool HasReward()
	{
		if(base.HasReward())
		{
			LoginRewardData pData;
			return HasReward(out pData);
		}
		
		return false;
	}

}
