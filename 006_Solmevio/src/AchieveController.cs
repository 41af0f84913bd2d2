/*
 * Keeps the game's achievement catalogue and the player's progress in a singleton that is created
 * on first use. DownloadAchievements and LoadAchievements read definitions from the downloaded
 * config and register each one by event, by ID and in load order. SyncPlayerAchievements then
 * applies the server's progress on top. Gameplay calls UpdateAchievement or FullCheckAchievements,
 * which work out a value from buildings, heroes or bot research and push it into every locked
 * achievement of that event; new unlocks trigger UI work and a delayed server sync. ToJson and
 * Flush build the progress delta, and reward responses mark achievements collected.
 */
using UnityEngine;

public class AchieveController
{
	/// <summary>
	/// Lists of achievements indexed by the integer value of their event type, so an event value
	/// must be below 50; a slot stays null until an achievement with that event is defined.
	/// </summary>
	private System.Collections.ArrayList[] m_Achievements;
	/// <summary>
	/// Lookup by achievement ID, so IDs must fall in 0..199; a repeated ID overwrites the earlier
	/// entry here but stays in the per-event lists.
	/// </summary>
	private Achievement[] m_AchievementList;
	/// <summary>
	/// Achievements in definition order, filled from index 0 up to m_iAchieveCount; GetRecommended
	/// walks this array, so load order sets recommendation priority.
	/// </summary>
	private Achievement[] m_AchievementListOrdered;
	private int m_iAchieveCount;
	
	private CommonDefs.SimpleCommand m_DownloadCallback;
	private CommonDefs.SimpleCommand m_SyncCallback;
	/// <summary>
	/// Gets one {id, value} table for each locked achievement every time progress is pushed;
	/// entries are appended and not removed in this class.
	/// </summary>
	private System.Collections.ArrayList m_UpdatedAchievements;
	/// <summary>
	/// JSON from the last Flush or server sync; Flush compares against it to skip a payload that
	/// hasn't changed.
	/// </summary>
	private string m_sLastSavedJson;
	/// <summary>
	/// Reward amount set through LastRewardAmountToCollect and reported with the "Collected" quest
	/// event when a collect response arrives.
	/// </summary>
	private EncodedInt m_iLastRewardAmountToCollect;
	
	/// <summary>
	/// Created on the first GetInstance call and set back to null by Clear.
	/// </summary>
	private static AchieveController m_instance = null;
	
	public AchieveController()
	{
		m_Achievements = new System.Collections.ArrayList[50];
		m_AchievementList = new Achievement[200];
		m_AchievementListOrdered = new Achievement[200];
		m_UpdatedAchievements = new System.Collections.ArrayList();
		
		m_iAchieveCount = 0;
		m_DownloadCallback = null;
		m_SyncCallback = null;
		
		Init();
	}
	
	public static AchieveController GetInstance()
	{
		if(m_instance == null)
		{
			m_instance = new AchieveController();
		}
		
		return m_instance;
	}
	
	/// <summary>
	/// Drops the singleton, so the next GetInstance builds empty tables, and definitions and player
	/// progress must be loaded again.
	/// </summary>
	public static void Clear()
	{
		m_instance = null;
	}
	
	public void Init()
	{
	}
	
	/// <summary>
	/// Registers one achievement in all three tables. Example: ID 12 with event value 5 goes into
	/// m_Achievements[5], m_AchievementList[12] and the next free ordered slot. Defining the same
	/// achievement twice adds it twice to its event list and to the ordered list.
	/// </summary>
	public void DefineAchievement(Achievement achievement)
	{
		if (m_Achievements[(int)achievement.Event] == null)
		{
			m_Achievements[(int)achievement.Event] = new System.Collections.ArrayList();
		}
		
		m_Achievements[(int)achievement.Event].Add( achievement );
		
		m_AchievementList[achievement.ID] = achievement;
		m_AchievementListOrdered[m_iAchieveCount] = achievement;
		m_iAchieveCount++;
	}
	
	
	/// <summary>
	/// The callback is stored, not passed on, so a second call before the response replaces the
	/// first; OnSyncPlayerAchievements fires it once and clears it.
	/// </summary>
	public void SyncPlayerAchievements( int player_id, CommonDefs.SimpleCommand callback )
	{
		m_SyncCallback = callback;
		WebServiceHandler .GetInstance().DownloadPlayerAchievements(player_id, new WebServiceScript.ResultHandler( OnSyncPlayerAchievements ));
	}
	
	private void LoadLocalAchievementSave()
	{
		string saved_data = RenrenorPrefs.GetString("Q", true);

		if (m_SyncCallback != null)
		{
			m_SyncCallback.Invoke();
			m_SyncCallback = null;
		}
	}

	
	/// <summary>
	/// On failure the callback fires for every error, without applying any progress.
	/// </summary>
	private void OnSyncPlayerAchievements(int passed , string act , string result ,JsonObjectHelper resultJson)
	{
		// The pending callback is still invoked once and cleared, so the caller isn't left waiting
		// when the request fails.
		if(passed == 0)
		{
			Debug.Log("result:" + result);
			if (m_SyncCallback != null)
			{
				m_SyncCallback.Invoke();
				m_SyncCallback = null;
			}
			
			return;
		}
		
		// Each entry carries id, complete, collected and progress; an id with no definition is
		// logged and skipped, while an id outside 0..199 throws.
		System.Collections.ArrayList data_item_list = resultJson.ToArray("result");
		foreach (System.Collections.Hashtable data_item in data_item_list)
		{
			int achieve_id = int.Parse( data_item["id"].ToString() );
			
			if(m_AchievementList[achieve_id] == null)
			{
				Debug.LogError("Player achievement with id "+achieve_id+" is not valid");
				continue;
			}
			
			// A completed achievement gets Progress = Goal and is marked collected only when
			// "collected" is "1". An open one takes the server's progress and also sets
			// LastProgress, so ToJson treats it as already sent. Example: complete false, progress
			// 4 gives Progress 4 and LastProgress 4.
			m_AchievementList[achieve_id].Unlocked = bool.Parse(data_item["complete"].ToString());
			if( m_AchievementList[achieve_id].Unlocked == true )
			{
				m_AchievementList[achieve_id].Progress = m_AchievementList[achieve_id].Goal;
				if( data_item["collected"].ToString() == "1" )
				{
					m_AchievementList[achieve_id].IsCollected = true;
				}
				else
				{
					m_AchievementList[achieve_id].IsCollected = false;
				}
			}
			else
			{
				m_AchievementList[achieve_id].Progress = int.Parse(data_item["progress"].ToString());
				m_AchievementList[achieve_id].LastProgress = m_AchievementList[achieve_id].Progress;
			}
		}
		
		// Takes a baseline: ToJson marks current progress as sent, so the next Flush reports only
		// changes made after the sync. Completed achievements, whose LastProgress was not set
		// above, are part of this baseline string.
		m_sLastSavedJson = ToJson();
		
		if (m_SyncCallback != null)
		{
			m_SyncCallback.Invoke();
			m_SyncCallback = null;
		}
	}
	
	/// <summary>
	/// The callback fires after parsing whether or not the config file was found, and is then
	/// cleared, so it runs once per call.
	/// </summary>
	public void DownloadAchievements( CommonDefs.SimpleCommand callback )
	{
		m_DownloadCallback = callback;
		
		string file = GameDataDownloader.GetInstance().GetFile( GameDataDownloader.FILES.AchievementConfig );
		if(file != null)
		{
			JsonObjectHelper json = new JsonObjectHelper(file);
			LoadAchievements(json);
		}
		else
		{
			Debug.LogError("DownloadAchievements failled. Achievement file is null");
		}
		
		if (m_DownloadCallback != null)
		{
			m_DownloadCallback.Invoke();
			m_DownloadCallback = null;
		}
	}
	
	public void LoadAchievements(JsonObjectHelper jsonList)
	{
		// The config root is a JSON array of achievement records, and entries whose event name
		// isn't in EVENT_TYPE are logged and skipped. achieve_type and reward_type are numeric
		// strings cast to enums, while event is matched by name. Calling this again appends
		// duplicates through DefineAchievement.
		System.Collections.ArrayList itemList = jsonList.ToArray(null);
		foreach(System.Collections.Hashtable item in itemList)
		{
			string eventType = item["event"].ToString();
			if(!System.Enum.IsDefined(typeof(AchievementDefs.EVENT_TYPE), eventType))
			{
				Debug.LogError("Event: "+eventType+" not implemented");
				continue;
			}
			
			string sAchieveType = item["achieve_type"].ToString();
			string sRewardType = item["reward_type"].ToString();
			
			AchievementDefs.ACHIEVEMENT_TYPE achieveType = (AchievementDefs.ACHIEVEMENT_TYPE)(int.Parse(sAchieveType));
			AchievementDefs.REWARD_TYPE rewardType = (AchievementDefs.REWARD_TYPE)(int.Parse(sRewardType));
			
			Achievement achievement = new Achievement(
				int.Parse(item["id"].ToString()),
				achieveType,
				rewardType,
				int.Parse(item["reward_value"].ToString()),
				(AchievementDefs.EVENT_TYPE)System.Enum.Parse(typeof(AchievementDefs.EVENT_TYPE), eventType), 
				item["name_tid"].ToString(),
				item["description_tid"].ToString(),
				item["group_name"].ToString(),
				int.Parse(item["total"].ToString()),
				item["image"].ToString()
			);
			
			DefineAchievement( achievement );
			
		}
	}
	
	
	/// <summary>
	/// Builds a JSON object that maps ID strings to progress, taking only achievements with
	/// non-zero progress that changed since the last call, and records that progress as sent.
	/// Example: Progress 3 with LastProgress 1 on ID 12 gives {"12":3}; an immediate second call
	/// gives {}.
	/// </summary>
	public string ToJson( bool bForceAll = false )
	{
		System.Collections.Hashtable updateData = new System.Collections.Hashtable();
		System.Collections.ArrayList resultArray = new System.Collections.ArrayList();
		
		foreach( Achievement achievement in m_AchievementList )
		{
			if (achievement != null)
			{
				if( achievement.Progress == 0 )
				{
					continue;
				}
				
				if( achievement.Progress == achievement.LastProgress )
				{
					continue;
				}
				achievement.LastProgress = achievement.Progress;
				string key = achievement.ID.ToString();
				updateData[key] = achievement.Progress;
			}
		}
		
		
		string output = MiniJSON.JsonEncode(updateData);
		
		// Cancels any delayed UpdateServer queued by ScheduleUpdateServer; the key string must
		// match the one used there.
		Scheduler.CancelManagedCommand("AchieveController.GetInstance().UpdateServer");
		
		return output;
	}
	
	/// <summary>
	/// Returns the delta JSON only when it differs from the last one returned or set by the sync,
	/// and otherwise an empty string. Because ToJson marks progress as sent, LastProgress still
	/// advances even when the empty string is returned.
	/// </summary>
	public string Flush()
	{
		string output = ToJson();
		if(output == m_sLastSavedJson)
		{
			return string.Empty;
		}
		
		m_sLastSavedJson = output;
		return output;
	}
	
	//utility
	private int GetHeroLevel(HeroType hero)
    {
        // Returns the hero's level plus one, or 0 when hero data or that hero's info is missing,
        // so a missing hero pushes progress 0 instead of the skip value -1. Example: GetLevel 2
        // gives 3.
        int retVal = -1;
        HeroData heroData = Player.GetInstance().GetHeroData();
        if (heroData != null)
        {
            HeroInfo heroInfo = heroData.GetHeroInfo(hero);
            if (heroInfo != null)
            {
                retVal = heroData.GetHeroInfo(hero).GetLevel();
            }
        }

        return retVal + 1;
    }

	/// <summary>
	/// Reads a bot's research level only once the factory is high enough: factoryLevel is the
	/// highest factory level plus one and must reach 1 for beetle, rising to 5 for mosquito.
	/// Returns the bot level plus one, or 0 when the bot is gated or of another enemy type.
	/// Example: factoryLevel 2 unlocks the spider check, but tick stays 0.
	/// </summary>
	private int GetArmyLevel(EnemyType army)
    {
		int retVal = -1;
        int factoryLevel = BuildingsInfoManager.GetInstance().GetHighestBuildingLevel(BUILDING_TYPE.NanoBotsFactory) + 1;
		BotResearchData botResearchData = null;
        //dependencies checking
        if (army == EnemyType.ENEMY_BEETLE && factoryLevel >= 1)
        {
            botResearchData = SceneBuildingInfo.GetBotResearchData();
        }
        else if (army == EnemyType.ENEMY_SPIDER && factoryLevel >= 2)
        {
            botResearchData = SceneBuildingInfo.GetBotResearchData();
        }
        else if (army == EnemyType.ENEMY_TATU_BALL && factoryLevel >= 3)
        {
            botResearchData = SceneBuildingInfo.GetBotResearchData();
        }
        else if (army == EnemyType.ENEMY_TICK && factoryLevel >= 4)
        {
            botResearchData = SceneBuildingInfo.GetBotResearchData();
        }
        else if (army == EnemyType.ENEMY_MOSQUITO && factoryLevel >= 5)
        {
            botResearchData = SceneBuildingInfo.GetBotResearchData();
        }
		
		if(botResearchData != null)
		{
			retVal = botResearchData.GetBotLevel(army);
		}

        return retVal + 1;
    }
	
	/// <summary>
	/// Counts non-null buildings of the type, leaving out those that are upgrading and in their
	/// first upgrade. Returns -1 when the list is missing or the count is 0, which makes
	/// FullCheckAchievements skip the update. Example: three buildings, one in its first upgrade,
	/// give 2.
	/// </summary>
	public int GetBuildingCount(BUILDING_TYPE buildtype)
    {
        int retVal = -1;

        EncodedList<BaseBuilding> buildingList = BuildingsInfoManager.GetInstance().GetBuildingList(buildtype);
        if (buildingList != null)
        {
            retVal = 0;
            for (int i = 0; i < buildingList.Count; i++)
            {
                if (buildingList[i] != null)
                {
                    if (buildingList[i].IsUpgrading())
                    {
                        if (!buildingList[i].IsFirstUpgrade())
                        {
                            retVal++;
                        }
                    }
                    else
                    {
                        retVal++;
                    }
                }
            }
        }
		
		if(retVal == 0)
		{
			retVal = -1;
		}

        return retVal;
    }

	/// <summary>
	/// Rechecks event values 1 through 47 in turn through FullCheckAchievements; events with no
	/// branch there push nothing.
	/// </summary>
	public void ReviewAchievements()
	{
		for( int i = 1; 
			i <= 47; i++)
		{
			FullCheckAchievements((AchievementDefs.EVENT_TYPE)i);
		}
	}
	
	//throw full checking
	public System.Collections.ArrayList FullCheckAchievements(AchievementDefs.EVENT_TYPE achieveEvent)
    {
        System.Collections.ArrayList retVal = null;
        // -1 means nothing to report. Events without a branch, BOT_TRAINED, and building counts of
        // -1 leave it negative, so no progress is pushed.
        int value = -1;

		if(achieveEvent == AchievementDefs.EVENT_TYPE.ANTHILL_UPGRADED)
        {
			// "Upgraded" events use the highest level of that building plus one.
			value = BuildingsInfoManager.GetInstance().GetHighestBuildingLevel(BUILDING_TYPE.MainHall) + 1;
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.BARRIER_BUILT)
        {
			value = GetBuildingCount(BUILDING_TYPE.Barrier);
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.BEETLE_UPGRADED)
        {
            value = GetArmyLevel(EnemyType.ENEMY_BEETLE);
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.BOTS_CAMP_BUILT)
        {
			value = GetBuildingCount(BUILDING_TYPE.NanoBotsCamp);
			// These built events report one fewer than the count, so one building gives 0, none
			// gives -2 (skipped), and three camps give 2.
			value --;
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.BOTS_CAMP_UPGRADED)
        {
			value = BuildingsInfoManager.GetInstance().GetHighestBuildingLevel(BUILDING_TYPE.NanoBotsCamp) + 1;
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.BOTS_FACTORY_BUILT)
        {
			value = GetBuildingCount(BUILDING_TYPE.NanoBotsFactory);
            // A new factory can unlock beetle research, so the beetle check reruns; factory
            // upgrades below recheck the bots that GetArmyLevel gates on higher factory levels.
            FullCheckAchievements(AchievementDefs.EVENT_TYPE.BEETLE_UPGRADED);
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.BOTS_FACTORY_UPGRADED)
        {
			value = BuildingsInfoManager.GetInstance().GetHighestBuildingLevel(BUILDING_TYPE.NanoBotsFactory) + 1;
			
			FullCheckAchievements(AchievementDefs.EVENT_TYPE.SPIDER_UPGRADED);
            FullCheckAchievements(AchievementDefs.EVENT_TYPE.TATU_UPGRADED);
            FullCheckAchievements(AchievementDefs.EVENT_TYPE.TICK_UPGRADED);
            FullCheckAchievements(AchievementDefs.EVENT_TYPE.MOSQUITOE_UPGRADED);
        }
        else if (
            achieveEvent == AchievementDefs.EVENT_TYPE.BOT_TRAINED
            )
        {
            //on train,dont need to check
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.CHARGER_LEVEL_UP)
        {
            value = GetHeroLevel(HeroType.HERO_CHARGER);
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.HEAVY_TOWER_BUILT)
        {
			value = GetBuildingCount(BUILDING_TYPE.StrongTower);
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.HEROES_HALL_BUILT)
        {
            BaseBuilding building = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.HeroesHall);
            // Counts as 1 only when the hall exists and isn't upgrading; otherwise value stays -1
            // and nothing is pushed.
            if (building != null && !building.IsUpgrading())
            {
                value = 1;
            }
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.HEROES_HALL_UPGRADED)
        {
			value = BuildingsInfoManager.GetInstance().GetHighestBuildingLevel(BUILDING_TYPE.HeroesHall) + 1;
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.IMPROVEMENT_CENTER_BUILT)
        {
            value = GetBuildingCount(BUILDING_TYPE.ResearchCenter);
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.IRONLADY_LEVEL_UP)
        {
            value = GetHeroLevel(HeroType.HERO_IRONLADY);
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.LIGHT_TOWER_BUILT)
        {
            value = GetBuildingCount(BUILDING_TYPE.SpeedTower);
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.MAXIMUS_LEVEL_UP)
        {
            value = GetHeroLevel(HeroType.HERO_MAXIMUS);
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.MOSQUITOE_UPGRADED)
        {
            value = GetArmyLevel(EnemyType.ENEMY_MOSQUITO);
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.OIL_DRILLER_BUILT)
        {
			value = GetBuildingCount(BUILDING_TYPE.ExtractorNano);
			value --;
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.OIL_DRILLER_UPGRADED)
        {
			value = BuildingsInfoManager.GetInstance().GetHighestBuildingLevel(BUILDING_TYPE.ExtractorNano) + 1;
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.OIL_STORAGE_UPGRADED)
        {
			value = BuildingsInfoManager.GetInstance().GetHighestBuildingLevel(BUILDING_TYPE.WarehouseNano) + 1;
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.SPIDER_UPGRADED)
        {
            value = GetArmyLevel(EnemyType.ENEMY_SPIDER);
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.TATU_UPGRADED)
        {
            value = GetArmyLevel(EnemyType.ENEMY_TATU_BALL);
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.TESLA_LEVEL_UP)
        {
            value = GetHeroLevel(HeroType.HERO_TESLA);
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.THORIUM_EXTRACTOR_BUILT)
        {
			value = GetBuildingCount(BUILDING_TYPE.ExtractorThorium);
			value --; //has to have built more than one
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.THORIUM_EXTRACTOR_UPGRADED)
        {
			value = BuildingsInfoManager.GetInstance().GetHighestBuildingLevel(BUILDING_TYPE.ExtractorThorium) + 1;
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.THORIUM_STORAGE_UPGRADED)
        {
			value = BuildingsInfoManager.GetInstance().GetHighestBuildingLevel(BUILDING_TYPE.WarehouseThorium) + 1;
        }
        else if (achieveEvent == AchievementDefs.EVENT_TYPE.TICK_UPGRADED)
        {
            value = GetArmyLevel(EnemyType.ENEMY_TICK);
        }
		
		// Zero is a valid value and is pushed; only negative values are skipped.
		if(value >= 0)
        {
			int tesr = (int)achieveEvent;
            retVal = SetAchievementProgress(achieveEvent, value);
        }

        return retVal;
    }

	public System.Collections.ArrayList SetAchievementProgress(AchievementDefs.EVENT_TYPE Event, int iValue)
	{
		// In visiting and replay modes it returns null without touching progress.
		if (GameModeChanger.IsVisiting() || GameModeChanger.IsReplay()) { return null; }
		
		int index = (int)Event;
		
		System.Collections.ArrayList achievedList=null;
		
		System.Collections.ArrayList checkAchievements = new System.Collections.ArrayList();
		
		// An event with no defined achievements returns null.
		if( m_Achievements[index] == null )
		{
			return null;
		}
		
		
		// Every locked achievement of the event gets the same absolute value. The returned list
		// holds those whose SetAchievementProgress reported completion, or null if none did.
		foreach( Achievement item in m_Achievements[index])
		{
			if(item.Unlocked)	//achievement already unlocked, do nothing
			{
				continue;
			}
			
			System.Collections.Hashtable updateData = new System.Collections.Hashtable();
			updateData["id"] = item.ID;
			updateData["value"] = iValue;
			m_UpdatedAchievements.Add(updateData);
			
			bool checkReward = item.SetAchievementProgress(iValue);
			if(checkReward)
			{
				if( achievedList == null )
				{
					achievedList = new System.Collections.ArrayList();
				}
				
				achievedList.Add( item );
				//receive reward on service callback
			}
		}
		
		OnAchievementUnlocked(achievedList);
		return achievedList;
	}
	
	/// <summary>
	/// With bFullCheck true, the default, iValue is ignored: FullCheckAchievements recomputes the
	/// value and null is returned even if something unlocked, because unlock handling happens
	/// inside that call. With false, iValue goes to each locked achievement's UpdateAchievement,
	/// the same way SetAchievementProgress works.
	/// </summary>
	public System.Collections.ArrayList UpdateAchievement(AchievementDefs.EVENT_TYPE Event, int iValue, bool bFullCheck = true)
	{


		if (GameModeChanger.IsVisiting() || GameModeChanger.IsReplay()) { return null; }
		
		if(bFullCheck)
		{
			FullCheckAchievements(Event);
			return null;
		}
		
		int index = (int)Event;
		
		System.Collections.ArrayList achievedList=null;
		
		System.Collections.ArrayList checkAchievements = new System.Collections.ArrayList();
		
		if( m_Achievements[index] == null )
		{
			return null;
		}
		
		
		foreach( Achievement item in m_Achievements[index])
		{
			if(item.Unlocked)	//achievement already unlocked, do nothing
			{
				continue;
			}
			
			System.Collections.Hashtable updateData = new System.Collections.Hashtable();
			updateData["id"] = item.ID;
			updateData["value"] = iValue;
			m_UpdatedAchievements.Add(updateData);
			
			bool checkReward = item.UpdateAchievement( iValue );
			if(checkReward)
			{
				if( achievedList == null )
				{
					achievedList = new System.Collections.ArrayList();
				}
				
				achievedList.Add( item );
				//receive reward on service callback
			}
		}
		
		OnAchievementUnlocked(achievedList);
		return achievedList;
	}
	
	/// <summary>
	/// Debounces the server sync: cancelling and rescheduling under one key means several unlocks
	/// within one second lead to a single UpdateServer call, one second after the last unlock.
	/// </summary>
	private void ScheduleUpdateServer()
	{
		Scheduler.CancelManagedCommand("AchieveController.GetInstance().UpdateServer");
		Scheduler.ManagedExecute("AchieveController.GetInstance().UpdateServer", 
			new CommonDefs.SimpleCommand(AchieveController.GetInstance().UpdateServer), 1.0f);
	}
	
	public void UpdateServer()
	{
		// Starts an achievement sync with no result handler.
		WebServiceHandler .GetInstance().SyncAchievements(null);
	}
	
	/// <summary>
	/// Sends one collect request for each unlocked, uncollected achievement; each response goes to
	/// OnCollectRewardResponse.
	/// </summary>
	private void CollectRewards()
	{
		foreach( Achievement achievement in m_AchievementList)
		{
			if(achievement != null && achievement.Unlocked && !achievement.IsCollected)
			{
				WebServiceHandler .GetInstance().CollectAchievementReward(achievement.ID ,
				new WebServiceScript.ResultHandler( OnCollectRewardResponse ));
				
			}
		}
	}

	public void CollectReward(int id)
	{
		WebServiceHandler .GetInstance().CollectAchievementReward(id ,
			new WebServiceScript.ResultHandler( OnCollectRewardResponse ));
	}

	public void OnAchievementUnlocked( System.Collections.ArrayList list )
	{
		// A null list means nothing unlocked, so no sync is scheduled and no UI is touched.
		if (list == null) { return; }
		
		ScheduleUpdateServer();
		
		// The sound plays once per batch. Each achievement is queued for display, shows the
		// management menu's achievement marker and reports a "Completed" quest event. If the
		// unlock manager is missing, none of this happens, but the popup handling below still
		// runs.
		if(AchievementUnlockManager.Instance != null)
		{
			VelsaniaAudioList.GetInstance().Play("OnAchievmentUnlocked", 0.1f);
			
			foreach(Achievement achievement in list)
			{
				AchievementUnlockManager.Instance.QueueAchievement(achievement);

				ManagementMenu managementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
				if (managementMenu != null)
				{
					managementMenu.SetAchievementVisible(true, true);
				}

				EventsHelper.QuestEvent("Completed", achievement, 0);
			}
			
		}
		else
		{
			Debug.LogError("AchievementUnlockManager not found");
		}
			
		
		// In managing mode an open achievements popup is refreshed for each achievement;
		// otherwise, if a full popup is showing, the unlock animation is deferred. In other modes
		// the animation is only flagged.
		if( GameModeChanger.IsManaging() )
		{
			AchievementsPopup popup = UIPopupManager.GetPopup<AchievementsPopup>(true);
			if( popup != null && popup.IsOpen() )
			{
				foreach(Achievement achievement in list)
				{
					popup .UpdateAchievement( achievement );
				}
			}
			else
			{
				BeltaroFullPopup curPopup = UIPopupManager.GetInstance().GetCurrentPopup() as BeltaroFullPopup;
				if(curPopup != null)
				{
					//nao mexe no popup, vai esperar para animar no fim
					if(AchievementUnlockManager.Instance != null)
					{
						AchievementUnlockManager.Instance.SetHasToAnimate(true);
					}
					else
					{
						Debug.LogError("Achieve Unlock is NULL");
					}
				}
			}
		}
		else if(AchievementUnlockManager.Instance != null)
		{
			//on defens or attack mode
			AchievementUnlockManager.Instance.SetHasToAnimate(true);
		}
		
	}
	
	/// <summary>
	/// A failed response changes nothing. On success it marks the achievement named by the
	/// response's achieve_id as collected and reports it with the amount in
	/// LastRewardAmountToCollect, which has to be set before the request.
	/// </summary>
	public void OnCollectRewardResponse(int passed , string act , string result ,JsonObjectHelper resultJson)
	{
		System.Collections.Hashtable blobData   = resultJson.GetHastable("result");
		if(passed == 0)
		{
			return;
		}

		AchievementsPopup popup = UIPopupManager.GetPopup<AchievementsPopup>(false);
		if(popup.IsOpen())
		{
			popup.UpdateRecommended();
		}

		// achieve_id must index a defined achievement in m_AchievementList.
		int achieve_id = int.Parse(blobData["achieve_id"].ToString());
		m_AchievementList [achieve_id].IsCollected = true;
		EventsHelper.QuestEvent("Collected",
			m_AchievementList[achieve_id],
			(int)m_iLastRewardAmountToCollect);
	}

	public Achievement [] AchievementList
	{
		get { return m_AchievementList; }
	}
	public System.Collections.ArrayList [] Achievements
	{
		get { return m_Achievements; }
	}
	
	/// <summary>
	/// Stored as EncodedInt and converted on every get and set.
	/// </summary>
	public int LastRewardAmountToCollect
	{
		get { return (int)m_iLastRewardAmountToCollect; }
		set { m_iLastRewardAmountToCollect = (EncodedInt)value; }
	}
	
	/// <summary>
	/// Picks the first QUEST achievement in load order that isn't both unlocked and collected, so
	/// an unlocked achievement with an uncollected reward is still recommended; returns null when
	/// every quest is done.
	/// </summary>
	public Achievement GetRecommended()
	{
		Achievement retVal = null;
		
		//ordenado
		foreach( Achievement achievement in m_AchievementListOrdered)
		{
			if(achievement == null)
			{
				continue;
			}

			if(achievement.Type != AchievementDefs.ACHIEVEMENT_TYPE.QUEST)
			{
				continue;
			}
			
			if(achievement.Unlocked && achievement.IsCollected)
			{
				continue;
			}
			
			retVal = achievement;
			break;
		}
		
		return retVal;
	}
	
	public void FullCheckAchievementsResearch()
    {
        // Rechecks each event listed in AchievementDefs.m_vResearchUpgrade, in array order.
        for (int i = 0; i < AchievementDefs.m_vResearchUpgrade.Length; i++)
        {
            FullCheckAchievements(AchievementDefs.m_vResearchUpgrade[i]);
        }
    }
	
	public void Dump()
	{
		// Logs every defined achievement in ID order, skipping empty slots.
		foreach(Achievement achievement in m_AchievementList)
		{
			if (achievement != null)
			{
				Debug.Log(achievement.toString());
			}
		}
	}
}
