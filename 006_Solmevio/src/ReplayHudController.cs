/*
 * Runs the replay HUD. It subscribes to replay trigger events, rebuilds the spawned-army display
 * as troops are added and removed, and tracks stolen resources. When the replay starts, Initialize
 * resets the counters and sets up the troop list, hero button and flow controller from the
 * recording. When it finishes, AnimateHide fills the summary popup over several frames, plays the
 * slide-out animations, waits for them to end and then opens the popup. OnDestroy removes every
 * event subscription.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReplayHudController : PanelControllerBase
{
    public ReplayFlowController m_pReplayFlowController;
    public BattleTroopSelectionHelper m_pSpawnedUnitList;
    public SpriteText m_pUnitCounterLabel;

    [SerializeField]
    protected GameObject m_pWarStuff;

    protected ArmyData m_pSpawnedArmyData;
    protected int m_iCurrentStolenThorium;
    protected int m_iCurrentStolenNano;

    public new void Awake()
    {
        // The singleton flag is set before base.Awake runs.
        m_IsSingleton = true;
        base.Awake();
        if (m_pReplayFlowController == null)
            m_pReplayFlowController = GetComponentInChildren<ReplayFlowController>();

        // The five replay event handlers are registered here and removed together in OnDestroy.
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnReplayStarted, OnReplayStarted);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnReplayFinished, OnReplayFinished);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnReplayArmyChanged, OnReplayArmyChanged);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnReplayHeroDestroyed, OnReplayHeroDestroyed);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnReplayHeroSpawned, OnReplayHeroSpawned);
    }

    private void OnReplayHeroSpawned(RenrenorTriggerEvent pEvent)
    {
        // A spawned hero's button shows as not ready.
        m_pSpawnedUnitList.GetHeroButtonData().SetReady(false);
    }

    private void OnReplayHeroDestroyed(RenrenorTriggerEvent pEvent)
    {
        m_pSpawnedUnitList.GetHeroButtonData().SetNotReady();
    }

    private void OnReplayStarted(RenrenorTriggerEvent pEvent)
    {
        Initialize();
    }

    public void Initialize()
    {
        m_iCurrentStolenNano = 0;
        m_iCurrentStolenThorium = 0;
        // A new empty army replaces the previous one, so troops from an earlier replay are not
        // counted.
        m_pSpawnedArmyData = new ArmyData();


        if (m_pSpawnedUnitList == null)
            m_pSpawnedUnitList = GetComponentInChildren<BattleTroopSelectionHelper>();

        m_pSpawnedUnitList.InitUnits();
        m_pSpawnedUnitList.UpdateTroopsInfo(m_pSpawnedArmyData, false);

        HeroInfo _heroInfo = ReplaySystem.Instance.ReplayPlayer.GetRecordingData().m_pSpawnHeroInfo;
        m_pSpawnedUnitList.GetHeroButtonData().SetHero(_heroInfo.GetHeroType(), _heroInfo.GetCurrentSkin());
        // Controls are disabled because the troop list only displays troops in a replay.
        m_pSpawnedUnitList.SetControlsEnabled(false);

        if (m_pReplayFlowController == null)
            m_pReplayFlowController = GetComponentInChildren<ReplayFlowController>();

        m_pReplayFlowController.SetReplayPlayer(ReplaySystem.Instance.ReplayPlayer);

        if (m_pUnitCounterLabel == null)
            m_pUnitCounterLabel = transform.Find("m_pUnitCounterLabel").GetComponent<SpriteText>();

        bool _isWar = ReplaySystem.Instance.ReplayPlayer.GetRecordingData().m_bIsWarBattle;
        // The war objects are shown only for war battles.
        if (m_pWarStuff != null)
            m_pWarStuff.gameObject.SetActive(_isWar);
    }

    public void SetStolenResource(int iAmount, RESOURCE_TYPE eType)
    {
        // Only Nano and Thorium are stored; other resource types are ignored.
        if (eType == RESOURCE_TYPE.Nano)
            m_iCurrentStolenNano = iAmount;

        if (eType == RESOURCE_TYPE.Thorium)
            m_iCurrentStolenThorium = iAmount;
    }

    public int GetStolenResource(RESOURCE_TYPE eType)
    {
        // Live counters are used while the replay is running or when there is no battle data; the
        // recorded totals are used once it is finished. Any other resource type returns 0.
        if (!ReplaySystem.Instance.IsFinished || ReplaySystem.Instance.ReplayPlayer.GetBattleData() == null)
        {
            if (eType == RESOURCE_TYPE.Thorium)
                return m_iCurrentStolenThorium;

            if (eType == RESOURCE_TYPE.Nano)
                return m_iCurrentStolenNano;
        }
        else
        {
            if (eType == RESOURCE_TYPE.Thorium)
                return ReplaySystem.Instance.ReplayPlayer.GetBattleData().GetStolenThoriumTotal();

            if (eType == RESOURCE_TYPE.Nano)
                return ReplaySystem.Instance.ReplayPlayer.GetBattleData().GetStolenNanoTotal();
        }

        return 0;
    }

    private void OnReplayArmyChanged(RenrenorTriggerEvent pEvent)
    {
        // Parameter 0 is the troop type and parameters 1 and 2 are integers passed on to AddTroop
        // or RemoveTroop. Parameter 3 says whether the troop was added or removed.
        bool bIsSpawned = pEvent.GetParam<bool>(3);

        if (bIsSpawned)
        {
            m_pSpawnedArmyData.AddTroop(
                pEvent.GetParam<EnemyType>(0),
                pEvent.GetParam<int>(1),
                pEvent.GetParam<int>(2), 
                AvailableSkin.Default,
                HeroType.NOT_DEFINED);
        }
        else
        {
            m_pSpawnedArmyData.RemoveTroop(
                pEvent.GetParam<EnemyType>(0),
                pEvent.GetParam<int>(1),
                pEvent.GetParam<int>(2));
        }

        m_pSpawnedUnitList.SetArmyData(m_pSpawnedArmyData);
        m_pSpawnedUnitList.UpdateTroopsInfo(m_pSpawnedArmyData, false);
        // The counter shows the army total after this change.
        m_pUnitCounterLabel.Text = m_pSpawnedArmyData.GetTotalArmyCount().ToString();
    }

    protected virtual void OnReplayFinished(RenrenorTriggerEvent obj)
    {
        // The hide sequence runs as a coroutine so it can spread its work over several frames.
        Scheduler.Execute(AnimateHide());
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        RenrenorTriggerManager.RemoveEvent(this);
    }

    protected IEnumerator AnimateHide()
    {
        UIPopupManager.Preload<ReplaySummaryPopup>();
        // Yielding after preloading and after each list update spreads this work across frames.
        yield return null;
        ReplaySummaryPopup _popup = UIPopupManager.GetPopup<ReplaySummaryPopup>();
        _popup.UpdateUsedArmyList(TroopsManager.GetInstance().GetUsedArmy());
        yield return null;
        _popup.UpdateUsedDefendersList(DefensorFactory.GetSpawnedArmyDataAll());
        yield return null;

        // Inactive children are included, so their slide animations also start and are waited on.
        AnimatePositionData[] _data = this.gameObject.GetComponentsInChildren<AnimatePositionData>(true);
        int _i;

        for (_i = 0; _i < _data.Length; _i++)
        {
            if (_data[_i] != null)
            {
                _data[_i].Do(null, false);
            }
        }

        bool areAnimationsAllFinished = false;
        // Checks again every frame until each animation that is not null reports finished; null
        // entries are skipped.
        while (!areAnimationsAllFinished)
        {
            areAnimationsAllFinished = true;
            for (_i = 0; _i < _data.Length; _i++)
            {
                if (_data[_i] != null && !_data[_i].IsFinished())
                {
                    areAnimationsAllFinished = false;
                    break;
                }
            }
            if(areAnimationsAllFinished == false)
                yield return null;
        }

        // The summary opens only after all the hide animations have finished.
        _popup.Open();
    }
}
