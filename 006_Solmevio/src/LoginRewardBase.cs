/*
 * Runs the shared flow for claiming a login reward. RequestRewards allows one request at a time
 * through m_bRequesting and builds the reward JSON. For a non-hero reward it sends that JSON
 * straight through the subclass's OnUpdateData. For a hero reward it first syncs hero data
 * containing the new hero with the server, and only then sends the JSON. OnComplete applies
 * non-hero rewards locally (resources from the server totals, troops to the army or to defensor
 * factories), then calls CallOnComplete and clears the request state.
 */
using System;
using System.Collections;

public abstract class LoginRewardBase{

	/// <summary>
	/// Set while a request is in flight; further calls to RequestRewards return false until
	/// OnComplete clears it.
	/// </summary>
	protected bool m_bRequesting = false;
	protected LoginRewardData m_pRewardData;
	protected Action<bool> m_delOnComplete;
	
	#region PROTECTED VARIABLES

	protected string m_sNewJson;
	/// <summary>
	/// Non-null only during a hero reward; OnComplete uses it to detect that case and then clears
	/// it.
	/// </summary>
	protected string m_sNewHeroJson;
	
	#endregion

	#region CONSTRUCTOR

	protected LoginRewardBase(){}

	#endregion

	#region PUBLIC METHODS

	protected abstract void OnUpdateData(string sJson, WebServiceScript.ResultHandler delOnComplete);

	/// <summary>
	/// Returns false without side effects when busy or when pReward is null; for a hero reward it
	/// also returns false if hero data is missing.
	/// </summary>
	public bool RequestRewards(int iId, int? iGroup, Action<bool> delOnComplete, LoginRewardData pReward){
		if( m_bRequesting ){
			return false;
		}
		if( pReward == null ){
			return false;
		}
		
		m_bRequesting = true;
		m_delOnComplete = delOnComplete;
		m_pRewardData = pReward;

		if( pReward.HasHeroReward() ){
			HeroData pHeroData = Player.GetInstance().GetHeroData();
			if( pHeroData != null ){
				HeroType eHeroReward = pReward.GetHeroReward();
				// The hero path replaces any group passed in with this fixed value.
				iGroup = 9999;
				string sJson = DorvenexUtility.GetLoginRewardJson(iId, true, iGroup);
				m_sNewJson = sJson;

				string sOldHeroJson = pHeroData.ToJson();
				HeroInfo pHero = HeroInfo.CreateDefaultHero( eHeroReward, -1 );

				pHeroData.AddHero( pHero );

				// Snapshot of the hero data with the new hero added, applied again once the server
				// sync succeeds.
				m_sNewHeroJson = pHeroData.ToJson();

				// special case for hero reward, need to save this reward 
				// before updating with login reward data
				RequestSaveHeroBeforeUpdate();

				// restore Old Hero...
                Player.GetInstance().GetHeroData().FromJson(sOldHeroJson);
            }else{
				m_bRequesting = false;
				m_delOnComplete = null;
				m_pRewardData = null;
				return false;
			}
		}else{
			string sJson = DorvenexUtility.GetLoginRewardJson(iId, true, iGroup);
			m_sNewJson = sJson;
			m_sNewHeroJson = null;
			OnUpdateData(sJson, OnComplete);
		}
		
		return true;
    }

	protected void RequestSaveHeroBeforeUpdate(){
		// Input stays blocked by the loading screen until a sync succeeds, because failures retry
		// without limit and close nothing.
		LoadingScreen.ShowLoading(null, LoadingScreen.INPUT_MODE.BlockAll, null, 0);
		Player.SerializeHero();
		WebServiceHandler.GetInstance().SyncServer(-1, (passed, act, result, resultJson) => {
			if(passed == 1){
				LoadingScreen.CloseLoading();

				Player.GetInstance().GetHeroData().FromJson(m_sNewHeroJson);

				// Makes the rewarded hero the current one before the reward request is sent.
				Player.GetInstance().GetData().SetCurrentHeroType( m_pRewardData.GetHeroReward() );
				
				OnUpdateData(m_sNewJson, OnComplete);
            }else{
				// keep trying until player recall
				RequestSaveHeroBeforeUpdate();
            }
        });
    }
	
	/// <summary>
	/// Sends no group.
	/// </summary>
	public bool RequestRewards(int iId, Action<bool> delOnComplete, LoginRewardData pReward){
		return RequestRewards(iId, null, delOnComplete, pReward);
	}
	
	protected void OnComplete(int passed, string act, string result, JsonObjectHelper resultJson){
		// Cleared first so the callback invoked below may start another request.
		m_bRequesting = false;
		
		bool bSuccess = false;
		bool bIsHeroReward = false;
		if(!string.IsNullOrEmpty(m_sNewHeroJson)){
			bIsHeroReward = true;
		}

		if(passed == 1){
			bSuccess = true;
		}

		// Hero rewards are skipped here because the new hero was already stored before the reward
		// request.
		if( passed == 1 && !bIsHeroReward ){
			bool bDeserializeArmy = false;
			bool bDeserializeDefenders = false;
			bool bDeserializeResources = false;
			
			LoginRewardInfo[] vRewardInfos = m_pRewardData.GetRewards();
			for(int i = 0, iLen = vRewardInfos.Length; i < iLen; i++){
				LoginRewardInfo pRewInfo = vRewardInfos[i];
				int iAmount = pRewInfo.GetAmount();
				// Entries with zero or negative amounts grant nothing.
				if(iAmount <= 0){
					continue;
				}
				if(pRewInfo.IsRewardType<RESOURCE_TYPE>()){

					bDeserializeResources = true;

				}else if(pRewInfo.IsRewardType<EnemyType>()){

					EnemyType eType = pRewInfo.GetRewardEnum<EnemyType>();

					if( DorvenexUtility.IsEnemyTypeDefensor( eType ) ){
						// Every DefensorFactory in the list receives the full amount, at the
						// researched bot level.
						EncodedList<BaseBuilding> vBuildings = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.DefensorFactory);
						if( vBuildings != null ){

							for( int j = 0; j < vBuildings.Count; j++ ){

								if( vBuildings[j] is DefensorFactory ){

									DefensorFactory pFactory = (DefensorFactory) vBuildings[j];
									int iLvl = SceneBuildingInfo.GetBotResearchData().GetBotLevel(eType);
									pFactory.GetAvailableArmyData().AddTroop(eType, iLvl, iAmount, AvailableSkin.Default);
									bDeserializeDefenders = true;

								}
							}
						}

					}else{
						ArmyData pArmyData = Player.GetInstance().GetArmyData();
						if( pArmyData != null ){
							bDeserializeArmy = true;
							int iLvl = SceneBuildingInfo.GetBotResearchData().GetBotLevel(eType);
							pArmyData.AddTroop(eType, iLvl, iAmount, AvailableSkin.Default);
						}
					}

				}else if(pRewInfo.IsRewardType<HeroType>()){
					// Hero entries are skipped here; the hero path grants them.
					continue;
				}else{
					UnityEngine.Debug.LogWarning("Reward not supported at index: " + i + ", Amount : " + pRewInfo.GetAmount());
				}
			}

			// Local resource totals are overwritten with the server's values and not added to;
			// int.Parse throws if a key is missing or not numeric.
			if( bDeserializeResources && resultJson != null ){
				Hashtable table = resultJson.GetHastable("result");
				Player.GetInstance().GetData().SetNano(int.Parse(table["elixir"].ToString()));
				Player.GetInstance().GetData().SetThorium(int.Parse(table["gold"].ToString()));
				Player.GetInstance().GetData().SetCash(int.Parse(table["preemium"].ToString()));
			}

			// Saved once after the loop rather than once per reward entry.
			if( bDeserializeArmy ){
				Player.SerializeArmyData();
			}

			if( bDeserializeDefenders ){
				Player.SerializeDefenders();
			}
		}

		m_sNewHeroJson = null;

		CallOnComplete(bSuccess);
		// If the callback started a new request, its delegate and reward data are kept rather than
		// cleared.
		if( !m_bRequesting ){
			m_delOnComplete = null;
			m_pRewardData = null;
		}
    }

	protected virtual void CallOnComplete( bool bSuccess ){
		if( m_delOnComplete != null ){
			m_delOnComplete.Invoke(bSuccess);
		}
	}

	/// <summary>
	/// The base always reports a reward; subclasses override this with a real check.
	/// </summary>
	public virtual bool HasReward(){
		return true;
	}

	#endregion
}
