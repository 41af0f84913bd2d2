/*
 * Runs a removable trash obstacle. Starting its upgrade task shakes it and marks it INEXISTENT.
 * When the task is removed, the model shrinks away and, after the same duration, the cash reward
 * is computed from the removed count, the player is saved, the building despawns, the reward is
 * shown and credited, and a removal event fires. In fight mode, one second after start, every
 * trash model is reparented under a single object and statically batched.
 */
using UnityEngine;
using System;

public class TrashBuilding : BaseBuilding, IIndestructibleBuilding
{
    public const float ANIMATION_REMOVE_DURATION = 0.3f;

    public override void Start()
    {
        base.Start();
        if (GameModeChanger.IsFighting())
        {
            Scheduler.ManagedExecute("TrashBuilding.SetTrashesStatic", new CommonDefs.SimpleCommand(SetTrashesStatic), 1f);
        }
    }

    public override void OnSpawn()
    {
        base.OnSpawn();
        // Movement is disabled through the scheduler instead of directly inside OnSpawn.
        Scheduler.Execute(new CommonDefs.SimpleCommand(()=> {
            SetMoveEnabled(false);
        }));
    }

    #region Building

    protected override void ShowFeedbackUpgrade()
    {
        // Override parent method

        SetBuildingState(BuildingState.INEXISTENT);

        if (ManagementInputReceiver.GetInstance() != null &&
            ManagementInputReceiver.GetInstance().GetSelectedBuilding() == this)
        {
            // The building is deselected so that input no longer targets something that is being
            // removed.
            ManagementInputReceiver.GetInstance().SetSelectedBuilding(null);
        }

        // Larger tiles shake less: tile size 2 gives an amount of 5, and tile size 4 gives 2.5.
        float fShake = 10f / GetTileSize();
        var shake = ShakeRotation.Do(GetBuildingModel().gameObject, new Vector3(0, fShake, 0), 1f, -0.15f);
        shake.pingPong = false;
    }

    protected override void ShowFeedbackCompleted()
    {
        // do nothing
    }

    public override void CreateColliders()
    {
        base.CreateColliders();

        BoxCollider pCollider = GetCollider() as BoxCollider;

        if (pCollider != null)
        {
            if (GetBuildingModel() != null)
            {
                BoxCollider pModelCollider = GetBuildingModel().GetComponent<BoxCollider>();
                if (pModelCollider != null)
                {
                    // The model's own box collider is switched off and its size and centre are
                    // copied onto the building collider, so a single collider matches the model.
                    // The grid obstacle component is added only in that case.
                    pModelCollider.enabled = false;
                    pCollider.size = pModelCollider.size;
                    pCollider.center = pModelCollider.center;
                    gameObject.AddComponent<DynamicGridObstacle>();
                }
            }
        }
    }

    protected override void OnRemovedUpgradeTask()
    {
        base.OnRemovedUpgradeTask();

        EZAnimator.instance.Stop(GetBuildingModel().gameObject, EZAnimation.ANIM_TYPE.ShakeRotation);
        SetModelVisible(false, true);
        // The delay equals the shrink duration, so the despawn and the reward come after the model
        // has scaled down to zero.
        Scheduler.Execute(new CommonDefs.SimpleCommand(()=> {
            int iCash = SingletonClass<TrashManager>.GetInstance().GetReward(SingletonClass<TrashManager>.GetInstance().GetRemovedCount());
            Player.SerializePlayer();
            Despawn();
            ShowReward(iCash);
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnBuildingRemoved, new object[] {this});
        }), ANIMATION_REMOVE_DURATION);
    }

    protected void ShowReward(int iCash)
    {
        // A reward of zero or less plays no sound, shows no text and adds no cash.
        if (iCash > 0)
        {
            VelsaniaAudioList.GetInstance().Play("UI_Collect_Reward");
            RESOURCE_TYPE eType = RESOURCE_TYPE.Cash;
            DorvenexUtility.ShowResourceFloatingText(GetTransform().position, iCash, eType, 4f);
            Player.GetInstance().GetData().AddCash(iCash);
        }
    }
    #endregion Building

    public void SetModelVisible(bool bVisible, bool bAnimate)
    {
        if (GetBuildingModel() == null)
        {
            Debug.LogWarning("null model. ", gameObject);
            return;
        }

        if (bAnimate)
        {
            Vector3 from, to;
            float fTime = ANIMATION_REMOVE_DURATION;
            // When showing, the model is made visible before it scales up from zero. When hiding,
            // it is hidden only in the completion callback, after it has shrunk to zero.
            if (bVisible)
            {
                from = Vector3.zero;
                to = GetBuildingModel().m_OriginalScale;
                SetModelVisible(true);
            }
            else
            {
                from = GetBuildingModel().m_OriginalScale;
                to = Vector3.zero;
            }

            AnimateScale.Do(GetBuildingModel().gameObject, EZAnimation.ANIM_MODE.By,
                            from, to, EZAnimation.quadraticOutIn, ANIMATION_REMOVE_DURATION, -0.0f, null,
                            (anim) =>
                            {
                                if (!bVisible)
                                {
                                    SetModelVisible(false);
                                }
                            });
        }
        else
        {
            // Without animation, the one-argument overload sets visibility at once.
            if (bVisible)
            {
                SetModelVisible(true);
            }
            else
            {
                SetModelVisible (false);
            }
        }
    }

    protected void SetTrashesStatic()
    {
        EncodedList<BaseBuilding> vObjects = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.Trash);
        if (vObjects != null && vObjects.Count > 0)
        {
            GameObject pParent = new GameObject("TrashesBuildingModel");
            Transform pTran = pParent.transform;
            for (int i = 0; i < vObjects.Count; ++i)
            {
                BaseBuilding pOwner = vObjects[i];
                if (pOwner != null && pOwner.GetBuildingModel() != null)
                {
                    // Passing true keeps each model's world position while it is moved under the
                    // shared parent.
                    pOwner.GetBuildingModel().GetTransform().SetParent(pTran, true);
                }
            }
            
            // Combines the meshes under the parent for static batching; the batched models should
            // stay in place afterwards.
            StaticBatchingUtility.Combine(pParent);
            Debug.Log("Static trashes: " + vObjects.Count, pParent);
        }
    }
}
