/*
 * Defines the quest behaviours that QuestData creates by type name. Each subclass subscribes in
 * OnEnable to RenrenorTriggerManager events and turns event parameters into AddProgress calls on
 * its QuestData. Each also supplies a localized title and a shortcut that takes the player to
 * where the quest can be advanced. The base OnEnable and OnDisable call RemoveEvent for the
 * delegate, and subclass overrides call the base before adding their own events. Parameters come
 * from the QuestData string and are parsed in Init, which QuestData calls before enabling. Shared
 * helpers select buildings and open popups, find-match or training screens, using timed steps
 * through Scheduler.
 */
using System;
using System.Collections.Generic;

using Solmevio2D;
using UnityEngine;

/// <summary>
/// Subclasses declare public parameterless constructors, which Activator.CreateInstance in
/// QuestData requires.
/// </summary>
public abstract class QuestDelegate
{
    /// <summary>
    /// Owning quest, set by QuestData.FromJsonObject; the helpers below return empty or 0 while it
    /// is null.
    /// </summary>
    protected QuestData m_pQuestData;

    protected QuestDelegate()
    {
    }

    public void SetQuestData(QuestData pQuestData)
    {
        m_pQuestData = pQuestData;
    }

    /// <summary>
    /// Hook for parsing parameters; QuestData.Init calls it before OnEnable.
    /// </summary>
    public virtual void Init()
    {
    }

    /// <summary>
    /// RemoveEvent is given this delegate before any subclass subscription is added.
    /// </summary>
    public virtual void OnEnable()
    {
        RenrenorTriggerManager.RemoveEvent(this);
    }

    /// <summary>
    /// QuestData calls this on completion and on a successful collect, so the delegate's events are
    /// removed at those points.
    /// </summary>
    public virtual void OnDisable()
    {
        RenrenorTriggerManager.RemoveEvent(this);
    }

    public virtual string GetTitle(bool bWithColorTags)
    {
        return GetType().Name + " & " + GetParameters() + " & " + GetGoal();
    }

    /// <summary>
    /// Goes through QuestData.AddProgress, so the lock, the completion events and the upload logic
    /// apply to every increment.
    /// </summary>
    protected void AddProgress(int iProgress)
    {
        if (m_pQuestData != null)
        {
            m_pQuestData.AddProgress(iProgress);
        }
    }

    protected string GetParameters()
    {
        if (m_pQuestData != null)
        {
            return m_pQuestData.GetParameters();
        }
        return string.Empty;
    }

    protected int GetProgress()
    {
        if (m_pQuestData != null)
        {
            return m_pQuestData.GetProgress();
        }
        return 0;
    }

    protected int GetGoal()
    {
        if (m_pQuestData != null)
        {
            return m_pQuestData.GetGoal();
        }
        return 0;
    }

    /// <summary>
    /// Returning false stops QuestData from scheduling progress uploads for this quest.
    /// </summary>
    public virtual bool MayRequestUpdate()
    {
        return true;
    }

    /// <summary>
    /// Prefixes the value with the color and appends the "[#]" close tag, but only when bParse is
    /// true.
    /// </summary>
    protected string ParseColorTags(string sValue, Color cColor, bool bParse)
    {
        if (bParse == true)
        {
            return cColor + sValue + "[#]";
        }
        return sValue;
    }

    /// <summary>
    /// Uses the default highlight color for names in titles.
    /// </summary>
    protected string ParseColorTags(string sValue, bool bParse)
    {
        return ParseColorTags(sValue, Defs.GUI_LIGHT_YELLOW_COLOR, bParse);
    }

    public virtual void ExecuteShortcut()
    {
    }

    /// <summary>
    /// Defaults to true; QuestFinishQuest overrides it.
    /// </summary>
    public virtual bool HasShortcut()
    {
        return true;
    }

    /// <summary>
    /// If the building is already selected, delOnFinish runs at once. Otherwise the camera moves
    /// over 1 second, the building is selected at 0.75 s, and delOnFinish runs at 1 s. A null
    /// building, or no ManagementInputReceiver instance, does nothing, and delOnFinish never runs.
    /// </summary>
    protected void SelectBuilding(BaseBuilding pBuilding, CommonDefs.SimpleCommand delOnFinish = null)
    {
        if (pBuilding != null)
        {
            float fSelectDelay = 1.0f;
            if (ManagementInputReceiver.HasInstance() == true)
            {
                if (ManagementInputReceiver.GetInstance().GetSelectedBuilding() == pBuilding)
                {
                    if (delOnFinish != null)
                    {
                        delOnFinish();
                    }
                }
                else
                {
                    DorvenexUtility.CameraMoveTo(pBuilding, fSelectDelay);
                    Scheduler.Execute(delegate ()
                    {
                        ManagementInputReceiver.GetInstance().SetSelectedBuilding(new BaseBuilding[]
                        {
                            pBuilding
                        });
                    },
                    fSelectDelay * 0.75f);

                    if (delOnFinish != null)
                    {
                        Scheduler.Execute(delOnFinish, fSelectDelay);
                    }
                }
            }
        }
    }

    /// <summary>
    /// When a callback is given and the popup opened, input is locked for 0.4 s and unlocked just
    /// before the callback receives the popup; otherwise the popup is simply opened.
    /// </summary>
    protected void OpenPopup<T>(Action<T> delOnFinish = null)where T : UIPopup
    {
        T pPopup = UIPopupManager.OpenPopup<T>();
        if (pPopup != null && delOnFinish != null)
        {
            UIManager.instance.LockInput();
            Scheduler.Execute(
                delegate ()
                {
                    UIManager.instance.UnlockInput();
                    delOnFinish(pPopup);
                }, 
                0.4f);
        }
    }

    /// <summary>
    /// Opens the clan menu while a clan cooldown is active, and otherwise the list of clans to
    /// join.
    /// </summary>
    protected void TryJoinClan()
    {
        if (ClanInfoController.Instance.HasCooldown() == true)
        {
            UIPopupManager.OpenPopup<ClanMenuPopup>();
        }
        else
        {
            UIPopupManager.OpenPopup<ClanJoinListPopup>();
        }
    }

    /// <summary>
    /// None is mapped to the Hero section.
    /// </summary>
    protected void OpenFindMatch(FindMatchPopup.MENU_SECTION eSection = FindMatchPopup.MENU_SECTION.None)
    {
        FindMatchPopup pFindMatchPopup = UIPopupManager.OpenPopup<FindMatchPopup>();
        if (pFindMatchPopup != null)
        {
            if (eSection == FindMatchPopup.MENU_SECTION.None)
            {
                eSection = FindMatchPopup.MENU_SECTION.Hero;
            }
            pFindMatchPopup.SetSection(eSection);
        }
    }

    /// <summary>
    /// Picks the defender factory and its popup for defensor types, and otherwise the unit factory
    /// and TrainArmyPopup. If an active factory exists, popups close, and after a 0.3 s fade the
    /// highest-level one is selected and its popup opened. If none is active but GetFirstBuilding
    /// finds one, that building is just selected. If neither exists, the shop opens on that
    /// building type after the fade.
    /// </summary>
    protected void OpenTrainPopup(EnemyType eEnemyType)
    {
        BaseBuilding pFactory;
        Type pPopupType;
        BUILDING_TYPE eBuildingType;
        float fCloseFadeDuration = 0.3f;

        if (DorvenexUtility.IsEnemyTypeDefensor(eEnemyType) == true)
        {
            pPopupType = typeof(DefendersFactoryPopup);
            eBuildingType = BUILDING_TYPE.DefensorFactory;
        }
        else
        {
            pPopupType = typeof(TrainArmyPopup);
            eBuildingType = BUILDING_TYPE.NanoBotsFactory;
        }

        BaseBuilding[] vBuildings = BuildingsInfoManager.GetInstance().GetActiveBuildingAll(eBuildingType);
        if (vBuildings.Length > 0)
        {
            // Sorts by level, highest first: with levels 2, 5 and 3, the level-5 factory ends up
            // at index 0.
            Array.Sort(
                vBuildings,
                delegate (BaseBuilding x, BaseBuilding y)
                {
                    int iLevel = x.GetLevel();
                    return y.GetLevel().CompareTo(iLevel);
                }
            );
            pFactory = vBuildings[0];
        }
        else
        {
            pFactory = null;
        }

        if (pFactory != null)
        {
            UIPopupManager.GetInstance().CloseAllPopups();
            Scheduler.Execute(delegate ()
            {
                SelectBuilding(pFactory, delegate ()
                {
                    UIPopup pPopup = UIPopupManager.GetPopup(pPopupType, false);
                    if (pPopup != null)
                    {
                        // Only TrainArmyPopup receives the enemy type; the defender popup is
                        // opened without it.
                        if (pPopup is TrainArmyPopup)
                        {
                            TrainArmyPopup pTrainArmyPopup = (TrainArmyPopup)pPopup;
                            pTrainArmyPopup.Open(eEnemyType);
                        }
                        else
                        {
                            pPopup.Open();
                        }
                    }
                });
            }, fCloseFadeDuration);
        }
        else
        {
            pFactory = BuildingsInfoManager.GetInstance().GetFirstBuilding(eBuildingType);
            if (pFactory != null)
            {
                SelectBuilding(pFactory);
            }
            else
            {
                UIPopupManager.GetInstance().CloseAllPopups();
                Scheduler.Execute(delegate ()
                {
                    ShoppingPopup pShoppingPopup = UIPopupManager.GetPopup<ShoppingPopup>(false);
                    if (pShoppingPopup != null)
                    {
                        pShoppingPopup.Open(eBuildingType);
                    }
                }, fCloseFadeDuration);
            }
        }
    }
}

/// <summary>
/// Counts one for each OnPowerupCollect event whose first parameter is a PowerUpDrop.IEffect; the
/// shortcut starts matchmaking directly.
/// </summary>
public class QuestCollectPowerup : QuestDelegate
{
    public QuestCollectPowerup()
        : base()
    {
    }

    public override void Init()
    {
        base.Init();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPowerupCollect, OnPowerupCollect);
    }

    public override string GetTitle(bool bWithColorTags)
    {
        return Lokaki.GetText("popup_quest_delegate_title_02");
    }

    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();
        DorvenexUtility.DoFindMatch();
    }

    protected void OnPowerupCollect(RenrenorTriggerEvent pEvent)
    {
        PowerUpDrop.IEffect pPowerUp = pEvent.GetParam<PowerUpDrop.IEffect>(0);
        if (pPowerUp != null)
        {
            AddProgress(1);
        }
    }
}

/// <summary>
/// Counts one for each OnMissionComplete event, whatever its parameters; the shortcut opens find
/// match on the single-player section.
/// </summary>
public class QuestCompleteMission : QuestDelegate
{
    public QuestCompleteMission()
        : base()
    {
    }

    public override void Init()
    {
        base.Init();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnMissionComplete, OnMissionComplete);
    }

    public override string GetTitle(bool bWithColorTags)
    {
        return Lokaki.GetText("popup_quest_delegate_title_15");
    }

    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();
        OpenFindMatch(FindMatchPopup.MENU_SECTION.SinglePlayer);
    }

    protected void OnMissionComplete(RenrenorTriggerEvent pEvent)
    {
        AddProgress(1);
    }
}

/// <summary>
/// Parameters name a TroopDonationType. DEFENDER counts donated defensor troops and UNIT counts
/// units, while any other value gets a generic title and never gains progress.
/// </summary>
public class QuestDonateArmy : QuestDelegate
{
    protected TroopDonationType m_eDonationType;

    public QuestDonateArmy()
        : base()
    {
    }

    public override void Init()
    {
        // Parsed here so that GetTitle and OnDonateArmy see the type once the quest is enabled.
        m_eDonationType = UtilityScript.ConvertEnum<TroopDonationType>(GetParameters());
        base.Init();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnDonateArmy, OnDonateArmy);
    }

    public override string GetTitle(bool bWithColorTags)
    {
        string sText;
        if (m_eDonationType == TroopDonationType.DEFENDER)
        {
            sText = Lokaki.GetText("popup_quest_delegate_title_10");
        }
        else if (m_eDonationType == TroopDonationType.UNIT)
        {
            sText = Lokaki.GetText("popup_quest_delegate_title_09");
        }
        else
        {
            sText = "Donate!";
        }
        return sText;
    }

    /// <summary>
    /// In a clan, opens chat filtered to clan messages after the popup delay; otherwise goes to the
    /// join flow.
    /// </summary>
    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();
        if (ClanInfoController.Instance.HasClan() == true)
        {
            OpenPopup<ChatPopup>(delegate (ChatPopup popup)
            {
                popup.SetChatFilter(CHAT_ITEM_TYPE.Clan);
            });
        }
        else
        {
            TryJoinClan();
        }
    }

    /// <summary>
    /// Sums the donated amount over every troop type in the chosen list; for example, 3 of one
    /// listed type plus 2 of another adds 5. A sum of zero adds nothing.
    /// </summary>
    protected void OnDonateArmy(RenrenorTriggerEvent pEvent)
    {
        ArmyData pDonation = pEvent.GetParam<ArmyData>(0);
        if (pDonation != null)
        {
            int iGoalProgress = 0;
            EnemyType[] vTroopList = null;
            if (m_eDonationType == TroopDonationType.DEFENDER)
            {
                vTroopList = DorvenexUtility.GetDefensorTypesList();
            }
            else if (m_eDonationType == TroopDonationType.UNIT)
            {
                vTroopList = DorvenexUtility.GetEnemyTypesList();
            }

            if (vTroopList != null)
            {
                for (int i = 0; i < vTroopList.Length; ++i)
                {
                    EnemyType eTroopType = vTroopList[i];
                    iGoalProgress += pDonation.GetAmountByType(eTroopType);
                }
            }

            if (iGoalProgress > 0)
            {
                AddProgress(iGoalProgress);
            }
        }
    }
}

/// <summary>
/// Adds the event's first integer parameter when it is positive; the shortcut opens the clan menu
/// on tab index 1.
/// </summary>
public class QuestDonateTrophy : QuestDelegate
{
    public QuestDonateTrophy()
        : base()
    {
    }

    public override void Init()
    {
        base.Init();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnDonateTrophy, OnDonateTrophy);
    }

    public override string GetTitle(bool bWithColorTags)
    {
        return Lokaki.GetText("popup_quest_delegate_title_14");
    }

    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();
        OpenPopup<ClanMenuPopup>(delegate (ClanMenuPopup popup)
        {
            popup.SetCurrentTab(1);
        });
    }

    protected void OnDonateTrophy(RenrenorTriggerEvent pEvent)
    {
        int iProgress = pEvent.GetParam<int>(0);
        if (iProgress > 0)
        {
            AddProgress(iProgress);
        }
    }
}

/// <summary>
/// Progress is the number of tracked quests that are completed. It is recomputed each time rather
/// than accumulated, and it is never uploaded because MayRequestUpdate returns false.
/// </summary>
public class QuestFinishQuest : QuestDelegate
{
    /// <summary>
    /// Tracked quests, built in Init; GetNextQuest and UpdateProgress read this array, so Init must
    /// run before OnEnable.
    /// </summary>
    protected QuestData[] m_vQuestToFinish;

    public QuestFinishQuest()
        : base()
    {
    }

    /// <summary>
    /// Takes the controller's current quests except this one. When parameters hold a JSON int
    /// array, only quests whose id appears in it are kept; for example, parameters [3,7] with
    /// quests 3, 5 and 7 keep 3 and 7.
    /// </summary>
    public override void Init()
    {
        base.Init();

        QuestData[] vSource = GetQuestSource();
        List<QuestData> vList = new List<QuestData>(vSource.Length);

        int[] vExcludeIds = null;
        if (string.IsNullOrEmpty(GetParameters()) == false)
        {
            JsonObjectHelper pJsonParams = new JsonObjectHelper(GetParameters());
            vExcludeIds = pJsonParams.ToIntArray();
        }

        for (int i = 0; i < vSource.Length; ++i)
        {
            QuestData pQuest = vSource[i];
            if (pQuest != null && m_pQuestData != null && pQuest.GetId() != m_pQuestData.GetId())
            {
                if (vExcludeIds != null)
                {
                    bool bAllow = Array.Exists(vExcludeIds, iId => iId == pQuest.GetId());
                    if (bAllow == true)
                    {
                        vList.Add(pQuest);
                    }
                }
                else
                {
                    vList.Add(pQuest);
                }
            }
        }
        m_vQuestToFinish = vList.ToArray();

        // Sets progress right away, so if enough tracked quests are already complete, this quest
        // can complete during Init and QuestData.Init then leaves it disabled.
        UpdateProgress();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Listens for other quests completing; SetProgress in QuestData fires OnQuestCompleted
        // with the completed quest as its parameter.
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnQuestCompleted, OnQuestCompleted);

        UpdateProgress();
    }

    public override string GetTitle(bool bWithColorTags)
    {
        return Lokaki.GetText("popup_quest_delegate_title_12");
    }

    public override bool MayRequestUpdate()
    {
        return false;
    }

    /// <summary>
    /// Forwards to the first tracked quest that is incomplete and has a shortcut.
    /// </summary>
    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();
        QuestData pQuest = GetNextQuest();
        if (pQuest != null)
        {
            pQuest.ExecuteShortcut();
        }
    }

    /// <summary>
    /// True only when GetNextQuest finds such a quest.
    /// </summary>
    public override bool HasShortcut()
    {
        bool bHasShortcut = false;
        QuestData pQuest = GetNextQuest();
        if (pQuest == null)
        {
            bHasShortcut = false;
        }
        else
        {
            bHasShortcut = true;
        }
        return bHasShortcut;
    }

    /// <summary>
    /// Search order follows the tracked array, which keeps the controller's quest order.
    /// </summary>
    protected QuestData GetNextQuest()
    {
        QuestData pChosenQuest = null;
        for (int i = 0; i < m_vQuestToFinish.Length; ++i)
        {
            QuestData pQuest = m_vQuestToFinish[i];
            if (pQuest != null)
            {
                if (pQuest.HasShortcut() == true && pQuest.IsCompleted() == false)
                {
                    pChosenQuest = pQuest;
                    break;
                }
            }
        }
        return pChosenQuest;
    }

    /// <summary>
    /// This quest's own completion event is skipped by comparing ids, so UpdateProgress does not
    /// run again on the completion it triggered.
    /// </summary>
    protected void OnQuestCompleted(RenrenorTriggerEvent pEvent)
    {
        QuestData pQuest = pEvent.GetParam<QuestData>(0);
        if (pQuest != null && pQuest.GetId() != m_pQuestData.GetId())
        {
            UpdateProgress();
        }
    }

    protected QuestData[] GetQuestSource()
    {
        QuestData[] vQuests = null;
        if (SingletonClass<DailyQuestController>.GetInstance() != null)
        {
            vQuests = SingletonClass<DailyQuestController>.GetInstance().GetQuests();
        }
        return vQuests;
    }

    /// <summary>
    /// Example: tracked quests 3 and 7 with only 3 completed sets progress to 1; SetProgress
    /// handles completion once this count reaches the goal.
    /// </summary>
    protected void UpdateProgress()
    {
        if (m_pQuestData != null)
        {
            int iCompletedQuest = 0;
            for (int i = 0; i < m_vQuestToFinish.Length; ++i)
            {
                if (m_vQuestToFinish[i] != null && m_vQuestToFinish[i].IsCompleted() == true)
                {
                    ++iCompletedQuest;
                }
            }
            m_pQuestData.SetProgress(iCompletedQuest);
        }
    }
}

/// <summary>
/// Counts one for each OnJoinClan event. It also counts one on an OnMapChange to map value 0 or 1
/// while the player already has a clan, which lets progress arrive for a player who joined earlier.
/// </summary>
public class QuestJoinClan : QuestDelegate
{
    public QuestJoinClan()
        : base()
    {
    }

    public override void Init()
    {
        base.Init();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnJoinClan, OnJoinClan);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnMapChange, OnMapChange);
    }

    public override string GetTitle(bool bWithColorTags)
    {
        return Lokaki.GetText("popup_quest_delegate_title_17");
    }

    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();
        TryJoinClan();
    }

    protected void OnJoinClan(RenrenorTriggerEvent pEvent)
    {
        AddProgress(1);
    }

    protected void OnMapChange(RenrenorTriggerEvent pEvent)
    {
        int iMap = pEvent.GetParam<int>(0);
        if (iMap == 0 || iMap == 1)
        {
            if (ClanInfoController.Instance.HasClan() == true)
            {
                Debug.Log("join clan from request");
                AddProgress(1);
            }
        }
    }
}

/// <summary>
/// The parameter string is parsed both as an EnemyType and as a BUILDING_TYPE, with ENEMY_NAE and
/// Undefined meaning no match; OnEnable subscribes only to the kill events whose type parsed.
/// </summary>
public class QuestKillTarget : QuestDelegate
{
    protected EnemyType m_eEnemyType;
    protected BUILDING_TYPE m_eBuildingType;

    public QuestKillTarget()
        : base()
    {
    }

    public override void Init()
    {
        base.Init();
        m_eEnemyType = UtilityScript.ConvertEnum<EnemyType>(GetParameters(), EnemyType.ENEMY_NAE);
        m_eBuildingType = UtilityScript.ConvertEnum<BUILDING_TYPE>(GetParameters(), BUILDING_TYPE.Undefined);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        if (m_eEnemyType != EnemyType.ENEMY_NAE)
        {
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnEnemyKilled, OnEnemyKilled);
        }

        if (m_eBuildingType != BUILDING_TYPE.Undefined)
        {
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuildingKilled, OnBuildingKilled);
        }
    }

    /// <summary>
    /// The enemy type takes precedence over the building type when both parse; the matched name
    /// replaces "&lt;Name&gt;" and is highlighted when color tags are requested.
    /// </summary>
    public override string GetTitle(bool bWithColorTags)
    {
        string sText = null;
        Enum pParam = null;

        if (m_eEnemyType != EnemyType.ENEMY_NAE)
        {
            sText = Lokaki.GetText("popup_quest_delegate_title_03");
            pParam = m_eEnemyType;
        }
        else if (m_eBuildingType != BUILDING_TYPE.Undefined)
        {
            sText = Lokaki.GetText("popup_quest_delegate_title_04");
            pParam = m_eBuildingType;
        }
        else
        {
            sText = "Kill!";
        }
        sText = sText.Replace("<Name>", ParseColorTags(UtilityScript.GetEnumLokakiText(pParam), bWithColorTags));

        return sText;
    }

    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();
        OpenFindMatch();
    }

    /// <summary>
    /// Counts one for each killed enemy whose type equals the parsed enemy type.
    /// </summary>
    protected void OnEnemyKilled(RenrenorTriggerEvent pEvent)
    {
        BaseEnemy pEnemy = pEvent.GetParam<BaseEnemy>(0);
        if (pEnemy != null)
        {
            EnemyType ePlayerType = pEnemy.m_EnemyType;
            if (ePlayerType == m_eEnemyType)
            {
                AddProgress(1);
            }
        }
    }

    /// <summary>
    /// Counts one for each destroyed building whose type equals the parsed building type.
    /// </summary>
    protected void OnBuildingKilled(RenrenorTriggerEvent pEvent)
    {
        BaseBuilding pBuilding = pEvent.GetParam<BaseBuilding>(0);
        if (pBuilding != null)
        {
            BUILDING_TYPE eBuildingType = pBuilding.GetBuildingType();
            if (eBuildingType == m_eBuildingType)
            {
                AddProgress(1);
            }
        }
    }
}

/// <summary>
/// Parameters name a HeroType; progress is the number of levels that hero gains.
/// </summary>
public class QuestLevelUpHero : QuestDelegate
{
    protected HeroType m_eHeroType;

    public QuestLevelUpHero()
        : base()
    {
    }

    public override void Init()
    {
        base.Init();
        m_eHeroType = UtilityScript.ConvertEnum<HeroType>(GetParameters());
    }

    public override void OnEnable()
    {
        base.OnEnable();
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnHeroLevelUp, OnHeroLevelUp);
    }

    public override string GetTitle(bool bWithColorTags)
    {
        string sText = Lokaki.GetText("popup_quest_delegate_title_13");
        sText = sText.Replace("<Name>", ParseColorTags(UtilityScript.GetEnumLokakiText(m_eHeroType), bWithColorTags));
        return sText;
    }

    /// <summary>
    /// Makes the quest's hero the current one, then opens find match on its default Hero section.
    /// </summary>
    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();
        Player.GetInstance().GetData().SetCurrentHeroType(m_eHeroType);
        OpenFindMatch();
    }

    /// <summary>
    /// Event parameters are hero type, old level and new level; for example, 4 to 6 adds 2, while a
    /// drop or no change adds nothing.
    /// </summary>
    protected void OnHeroLevelUp(RenrenorTriggerEvent pEvent)
    {
        HeroType eHeroType = pEvent.GetParam<HeroType>(0);
        if (eHeroType == m_eHeroType)
        {
            int iOldValue = pEvent.GetParam<int>(1);
            int iNewValue = pEvent.GetParam<int>(2);
            int iDiff = iNewValue - iOldValue;

            if (iDiff > 0)
            {
                AddProgress(iDiff);
            }
        }
    }
}
