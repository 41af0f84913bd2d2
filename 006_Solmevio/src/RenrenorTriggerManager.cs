/*
 * Static registry of callbacks keyed by EVENT value. AddEvent wraps each callback in a
 * RenrenorTriggerEvent with a remaining-call count. TriggerEvent runs every callback registered
 * for one event type in registration order and drops those that report a last call or
 * cancellation. The RemoveEvent overloads take callbacks out by owner, by delegate or by whole
 * event type, all working on one static dictionary shared by every caller.
 */
using System;
using System.Collections.Generic;

public abstract class RenrenorTriggerManager
	{
		public enum EVENT
		{
			OnApplicationPause,
			OnPopupOnWake,
			OnPopupAfterWake,
			OnPopupOnClose,
            OnPopupOnSleep,
			OnBuildingUpgradeStart,
			OnBuildingUpgradeFinish,
			OnBuildingChangedLevel,
			OnEnemyTrained,
			OnBuildingRemoved,
			OnTrashSpawn,
			OnShopChangeSection,
			OnOpenInboxMessage,
			OnDailyLoginCollected,
			OnQuestProgress,
			OnQuestCompleted,
			OnQuestCollected,
			OnDailyQuestReceive,
			OnDailyQuestClear,
			OnOnlineRewardCompleted,
			OnOnlineRewardCollected,
			OnOnlineRewardReceive,
			OnPromotionEventCollected,
			OnPromotionEventReceive,
			OnPromotionEventExpired,
			OnResourceCollected,
			OnResourceSpent,
			OnDonateTrophy,
			OnDonateArmy,
			OnRequestArmy,
			OnJoinClan,
			OnLeaveClan,
			OnBattleStart,
			OnResourceSteal,
			OnBuildingKilled,
			OnEnemyBorn,
			OnEnemyKilled,
			OnPowerupCollect,
			OnBattleFinish,
			OnMissionComplete,
			OnMedalChange,
			OnBattleFinishAnimation,
			OnEnemyEvade,
			OnTowerChangeTarget,
			OnBattleFinishSave,
			OnHeroChangeStance,
			OnSkillAvailable,
			OnSkillUsed,
			OnSkillActived,
			OnSkillPrepared,
			OnTrapDetectEnemy,
			OnTrapWakeup,
			OnTrapActivated,
			OnTrapHoldReleased,
			OnEnemyStartInput,
			OnEnemyListStartInput,
			OnHeroLevelUp,
			OnMapChange,
			OnLogin,
			OnPlayerInfoChanged,
			OnFriendAdd,
			OnFriendRemove,
			OnSelectedHeroChanged,
			OnHeroRestSpeedupStart,
			OnHeroRestSpeedupFinish,
			OnHeroCoffeeBought,
			OnTutorialStepStart,
			OnTutorialStepFinish,
			OnGameRestart,
			OnReplayFinished,
			OnReplayArmyChanged,
			OnReplayStarted,
			OnReplayHeroDestroyed,
			OnReplayHeroSpawned,
			OnPreReplayRecording,
			OnJoinChatRoom,
			OnLoadingStart,
			OnLoadingEnds,
			OnManagementLoadFinished,
			OnFileDownloadStart,
			OnFileDownloadFinish,
			OnConnectionError,
			OnServerDefsReady,
			OnVeteranPlayerListStartRequest,
			OnVeteranPlayerListReceive,
			OnVeteranPlayerDetailReceive,
			OnVeteranPlayerProgressReceive,
			OnVeteranPlayerGraduate,
			OnVeteranPlayerLinkSend,
			OnVeteranPlayerRewardCollected,
			OnVeteranPlayerLinkCancelled,
			OnPlayerShieldChanged,
			OnPlayerShieldPurchase,
			OnRewardCenterListStartRequest,
			OnRewardCenterListReceive,
			OnRewardCenterCollect,
			OnBuyCancel,
			OnBuyFail,
			OnBuySuccess,
			OnBuyStart,
            OnActionMapStart,
            OnActionMapActionListEnd,
            OnActionMapReady,
            OnAdSystemInitialized
		}

		/// <summary>
		/// A list is created the first time AddEvent sees its type and then kept, even after it
		/// becomes empty.
		/// </summary>
		protected static readonly Dictionary<EVENT, List<RenrenorTriggerEvent>> m_dEvents = new Dictionary<EVENT, List<RenrenorTriggerEvent>>();
		protected delegate void TriggerEventHandler(RenrenorTriggerEvent pEvent);
		
		/// <summary>
		/// Appends without checking for duplicates, so the same delegate registered twice runs
		/// twice per trigger.
		/// </summary>
		public static void AddEvent(EVENT eEventType, Action<RenrenorTriggerEvent> del, int iTriggerCount)
		{
			List<RenrenorTriggerEvent> fList;
			if(!m_dEvents.TryGetValue(eEventType, out fList)) 
			{
				fList = new List<RenrenorTriggerEvent>(4);
				m_dEvents[eEventType] = fList;
			}
			
			RenrenorTriggerEvent fEvent = new RenrenorTriggerEvent(eEventType, del);
			fEvent.SetRemainingCalls(iTriggerCount);
			fList.Add(fEvent);
		}

		public static void AddEvent(EVENT eEventType, Action<RenrenorTriggerEvent> del)
		{
			AddEvent(eEventType, del, 0);
		}
		
		/// <summary>
		/// Iterates a snapshot copy so callbacks can add or remove registrations without disturbing
		/// this loop; ones added during it wait for the next trigger. actualIndex follows each
		/// event's position in the live list: kept events advance it and removed ones do not, so
		/// removals land on the right slot while only this loop changes the list.
		/// </summary>
		public static void TriggerEvent(EVENT eEventType, params object[] vParams)
		{
			List<RenrenorTriggerEvent> fList;
			if(m_dEvents.TryGetValue(eEventType, out fList))
			{
			    if(fList != null) 
			    {
					RenrenorTriggerEvent[] aEventList = fList.ToArray();
					int actualIndex = 0;
					
					for(int i=0; i<aEventList.Length; i++) 
					{
						RenrenorTriggerEvent fEvent = aEventList[i];
						if(fEvent != null) 
						{
							// Read before Execute so the decision reflects the state the event had
							// going in; cancellation is checked afterwards so one that happens
							// during Execute is also caught.
							bool destroyEvent = fEvent.IsLastCall();
							
							fEvent.Execute(vParams);
							
							if(!destroyEvent && fEvent.IsCancelled()) 
							{
								destroyEvent = true;
							}
							
							if(destroyEvent) 
							{
								// If callbacks changed the live list, the slot may be out of range
								// or hold another event; removal is then skipped rather than
								// deleting a different entry.
								if(actualIndex < 0 || actualIndex >= fList.Count)
								{
									continue;
								}
								if(fList[actualIndex]==fEvent) 
								{
									fList.RemoveAt(actualIndex);
								}
							}
							else
							{
								actualIndex++;
							}
						}
					}
			    }
			}
		}
		
		/// <summary>
		/// Walks each list backwards so RemoveAt does not shift entries still to be checked.
		/// </summary>
		public static void RemoveEvent(object pOnwerInstance)
		{
            foreach(List<RenrenorTriggerEvent> fList in m_dEvents.Values) 
			{
				for(int i=fList.Count-1; i>=0; i--) 
				{
					if(fList[i].IsSameOwner(pOnwerInstance)) 
					{
						fList.RemoveAt(i);
					}
				}
            }
		}

		/// <summary>
		/// Checks every EVENT value, including types never registered, which TryGetValue skips.
		/// </summary>
		public static void RemoveEvent(Action<RenrenorTriggerEvent> del)
		{
			EVENT[] vEventTypes = (EVENT[])Enum.GetValues(typeof(EVENT));
			foreach(EVENT eEventType in vEventTypes) 
			{
				RemoveEvent(eEventType, del);
			}
		}

		public static void RemoveEvent(EVENT eEventType, Action<RenrenorTriggerEvent> del)
		{
			List<RenrenorTriggerEvent> fList;
			if(m_dEvents.TryGetValue(eEventType, out fList))
			{
				for(int i=fList.Count-1; i>=0; i--) 
				{
					if(fList[i].IsSameDelegate(del)) 
					{
						fList.RemoveAt(i);
					}
				}
            }
		}
		
		/// <summary>
		/// Empties the lists but keeps their dictionary entries.
		/// </summary>
		public static void RemoveEvent(params EVENT[] vEventTypes)
		{
			for(int i=0; i<vEventTypes.Length; i++) 
			{
				EVENT eType = vEventTypes[i];
				List<RenrenorTriggerEvent> fList;
				if(m_dEvents.TryGetValue(eType, out fList))
				{
					fList.Clear();
                }
			}
		}

		/// <summary>
		/// Scans each list from the end, so within one event type matches come out newest first.
		/// </summary>
		public static RenrenorTriggerEvent[] GetEvents(object pOnwerInstance)
		{
			List<RenrenorTriggerEvent> fList = new List<RenrenorTriggerEvent>(4);
			foreach(List<RenrenorTriggerEvent> fEvents in m_dEvents.Values) 
			{
				for(int i=fEvents.Count-1; i>=0; i--) 
				{
					if(fEvents[i].IsSameOwner(pOnwerInstance)) 
					{
						fList.Add(fEvents[i]);
					}
				}
			}
			return fList.ToArray();
		}
	}
