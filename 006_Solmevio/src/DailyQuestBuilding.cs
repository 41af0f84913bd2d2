/*
 * A daily-quest building that opens DailyQuestPopup when selected and animates its model from
 * DailyQuestController's collected state. It subscribes to three trigger events in OnSpawn and
 * removes them in OnDespawn and OnDestroy. A collected quest only sets m_bWaitingPopup, and Update
 * plays the collect or close animation once no popup is open. The collider size taken from the
 * model on the first CreateColliders call is cached and applied again on later calls, such as
 * after a repair.
 */
using UnityEngine;

public class DailyQuestBuilding : BaseBuilding, IIndestructibleBuilding
{
    protected bool m_bWaitingPopup = false;
    /// <summary>
    /// Null until CreateColliders first finds a BoxCollider on the model. After that only the size
    /// is applied again, not the center.
    /// </summary>
    protected Vector3? m_vColliderSize = null;

    public override void OnSpawn()
    {
        base.OnSpawn();

        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnQuestCollected, OnQuestCollected);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnDailyQuestReceive, OnDailyQuestReceive);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPopupOnSleep, OnPopupOnSleep);
    }

    public override void OnDespawn()
    {
        base.OnDespawn();

        // Removes all handlers registered by this instance.
        RenrenorTriggerManager.RemoveEvent(this);
    }

    protected void OnDestroy()
    {
        RenrenorTriggerManager.RemoveEvent(this);
    }

    protected override void Update()
    {
        base.Update();

        // The collect feedback waits for a free popup slot, then runs once and clears the flag.
        if(m_bWaitingPopup && UIPopupManager.GetInstance().IsFreePopup())
        {
            m_bWaitingPopup = false;
            CheckCollectAnimation();
        }
    }

    public override void CreateColliders()
    {
        if(m_vColliderSize.HasValue)
        {
            if (GetCollider() is BoxCollider)
            {
                BoxCollider cBox = (BoxCollider)GetCollider();
                cBox.size = m_vColliderSize.Value;
            }
        }
        else
        {
            base.CreateColliders();

            if (GetCollider() is BoxCollider)
            {
                BoxCollider cBox = (BoxCollider)GetCollider();
                if(GetBuildingModel() != null)
                {
                    BoxCollider c = GetBuildingModel().GetComponent<BoxCollider>();
                    if(c != null)
                    {
                        // The model's own box is disabled, and its size and center are copied onto
                        // the building's collider.
                        c.enabled = false;

                        cBox.size = c.size;
                        cBox.center = c.center;

                        m_vColliderSize = c.size;
                    }
                }
            }
        }
    }

    public override void SetSelected(bool bIsSelected)
    {
        base.SetSelected(bIsSelected);

        if(bIsSelected)
        {
            UIPopupManager.OpenPopup<DailyQuestPopup>();

			// Deselection is deferred through Scheduler.Execute rather than done inline. It is
			// skipped if no input receiver exists.
			Scheduler.Execute(() =>
			{
				if(ManagementInputReceiver.GetInstance() != null)
				{
					ManagementInputReceiver.GetInstance().SetSelectedBuilding(null);
				}
			});
        }
    }

    protected override void SetBuildingModel(BuildingModel pModel)
    {
        base.SetBuildingModel(pModel);

        CheckInitialState();
    }

    protected override void OnCompleteRepair()
    {
        base.OnCompleteRepair();

        // Applies the cached collider size again after a repair.
        CreateColliders();
    }

    /// <summary>
    /// Sets the resting pose: closed and disabled when every quest is collected, otherwise open and
    /// enabled. Models that are not BuildingModelDailyQuest are ignored.
    /// </summary>
    protected void CheckInitialState()
    {
        if (GetBuildingModel() is BuildingModelDailyQuest)
        {
            BuildingModelDailyQuest pModel = (BuildingModelDailyQuest)GetBuildingModel();
            if(SingletonClass<DailyQuestController>.GetInstance().IsCollectedAll())
            {
                pModel.Play("Close", false);
                pModel.SetEnabled(false);
            }
            else
            {
                pModel.Play("Open", false);
                pModel.SetEnabled(true);
            }
        }
    }

    protected void CheckCollectAnimation()
    {
        if(GetBuildingModel() is BuildingModelDailyQuest)
        {
            BuildingModelDailyQuest pModel = (BuildingModelDailyQuest)GetBuildingModel();
            if (SingletonClass<DailyQuestController>.GetInstance().IsCollectedAll())
            {
                pModel.Play("Close", false);
                pModel.SetEnabled(false);
            }
            else
            {
                // Unlike CheckInitialState, remaining quests play Collect, and the enabled flag is
                // left as it was.
                pModel.Play("Collect", false);
            }
        }
    }

    protected void OnQuestCollected(RenrenorTriggerEvent pEvent)
    {
        m_bWaitingPopup = true;
    }

    protected void OnDailyQuestReceive(RenrenorTriggerEvent pEvent)
    {
        CheckInitialState();
    }

    protected void OnPopupOnSleep(RenrenorTriggerEvent pEvent)
    {
        // A building with no model despawns here. The event is cancelled in either case.
        if (GetBuildingModel() == null)
        {
            Despawn();
        }

        pEvent.Cancel();
    }
}
