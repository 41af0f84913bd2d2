/// <summary>
/// Singleton for the daily login reward, built on LoginRewardBase: it supplies the daily bonus web
/// call, reads the current day and collected flag from player data, and writes the new bonus data
/// into the player only after the server reports success.
/// </summary>
public class LoginDailyReward : LoginRewardBase {

	private static LoginDailyReward m_pInstance;
	
	#region PROTECTED VARIABLES
	
	protected LoginRewardData[] m_vRewards;
	protected string m_sNewData;
	
	#endregion

	#region CONSTRUCTOR

	public LoginDailyReward(){}
	
	#endregion

	#region PUBLIC METHODS

	public static LoginDailyReward GetInstance(){
		if( !HasInstance() ){
			m_pInstance = new LoginDailyReward();
			
		}
		return m_pInstance;
	}
	
	public static bool HasInstance(){
		return ( m_pInstance != null );
	}
	
	public static void Clear(){
		m_pInstance = null;
	}

	#endregion

	#region PROTECTED METHODS

	protected override void OnUpdateData(string sJson, WebServiceScript.ResultHandler delOnComplete){
		WebServiceHandler.GetInstance().UpdateDailyBonusData(sJson, delOnComplete);
		// Kept so CallOnComplete can store it in player data once the request succeeds.
		m_sNewData = sJson;
	}
	
	public LoginRewardData[] GetRewards(){
		if( m_vRewards == null ){
			// Loaded from game data on first use and cached for the lifetime of the instance.
			m_vRewards = GameDataReader.GetDailyReward();
		}
		return m_vRewards;
	}
	
	public bool HasReward(out int iDay, out int iGroup){
		
		bool bHasReward = false;
		bool bOutDailyCollected;
		iDay = Player.GetInstance().GetData().GetDailyRewardDay(out bOutDailyCollected, out iGroup);
		
		// A day of -1 is treated as day 1, so such a player who has not collected yet does have a
		// reward.
		if(iDay == -1){
			iDay = 1;
		}
		
		if(iDay > 0 && !bOutDailyCollected){
			bHasReward = true;
		}
		
		return bHasReward;
	}
	
	public override bool HasReward(){
		int iDay, iGroup;
		return HasReward(out iDay, out iGroup);
	}

	protected override void CallOnComplete(bool bSuccess){
		// The base invokes the caller's callback first, so that listener runs before the new bonus
		// data is stored and before the collected event fires.
		base.CallOnComplete (bSuccess);
		if(bSuccess){
			Player.GetInstance().GetData().SetDailyBonusData(m_sNewData);
			m_sNewData = null;
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnDailyLoginCollected, m_pRewardData.GetId());
		}
	}

	#endregion
}
