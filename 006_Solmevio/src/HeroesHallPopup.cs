/*
 * Runs the hero hall popup, which shows one hero's four skill slots, their upgrade rows and
 * remaining skill points, plus an attributes, bios or tips tab. A queued or current hero is chosen
 * in OnWake and passed to SetHero; the base class then calls LoadHeroSkills, which fills m_vSkills
 * and builds each slot through SetIconSkill and SetSkillUpgrades. Taps on a skill icon or upgrade
 * row open HeroesHallSkillPopup with a Hashtable whose contents come back to OnUpgradeConfirm,
 * which applies the new level, subtracts points and redraws every slot. A confirmed reset clears
 * the skills, rebuilds the rows and saves the hero, as an upgrade does.
 */
using System;
using System.Collections;
using UnityEngine;
using static RenrenorDirect;

public class HeroesHallPopup : BaseSelectHeroPopup
{
    /// <summary>
    /// Each slot's scroll list gets rows for levels 1 to MAX_SKILL_LEVEL - 1, which is nine rows.
    /// </summary>
    private const int MAX_SKILL_LEVEL = 10;

    [SerializeField] private SpawnPool m_pSkillUpgradePool;
    [SerializeField] private SkillUpgradeListItem[] m_SkillUpgradeList;
    [SerializeField] private UIButton m_btnResetSkills;
    [SerializeField] private UISimpleSprite[] m_Tabs;
    [SerializeField] private GameObject m_HeroBarsObj;
    [SerializeField] private SpriteText m_lblSkillPoints;
    [SerializeField] private SpriteText m_lblHeroInfo;
    [SerializeField] private Transform m_pHeroSpawn;
    [SerializeField] private UIProgressBar m_progressHeroXp;
    
    private int m_iCurrentTab;
    /// <summary>
    /// Cached remaining skill points; UpgradeSkill only applies an upgrade while this is above
    /// zero, and OnSleep removes the hero skill badge when it is zero or less.
    /// </summary>
    private EncodedInt m_iCurrentSkillPoints;

    protected readonly Vector3 m_vSkillIconOffset = new Vector3(0.0f, 3.0f, -1.0f);
    protected readonly SkillIcon[] m_vSkillIcon = new SkillIcon[4];

    /// <summary>
    /// Skill info for the four slots, indexed like m_SkillUpgradeList; a level below zero marks a
    /// locked skill.
    /// </summary>
    private HeroInfo.SkillInfo[] m_vSkills = new HeroInfo.SkillInfo[4];

    private float ROTATE_RATE = 18.0f;
    private float UPDATE_TIME = 0.025f;
    private Vector3 CHANGE_INIT_POS = new Vector3(3.320663f, 88.11195f, 0.0f);

    protected override void Start()
    {
        base.Start();
        for (int i = 0; i < m_Tabs.Length; i++)
        {
            // The tab index is stored as the sprite's Data so OnTabPress can read it back as an
            // int.
            m_Tabs[i].Data = i;
            m_Tabs[i].SetInputDelegate(OnTabPress);
        }
        SetCurrentTab(0);
    }
    
    public void Open(HeroType eHero)
    {
        // The queued hero is only read in OnWake, so it must be set before the popup wakes.
        m_eQueueHero = eHero;
        Open();
    }
    
    public void Queue(HeroType eHero, int iPriority = 0)
    {
        m_eQueueHero = eHero;
        base.Queue(iPriority);
    }
    
    protected override void Awake()
    {
        base.Awake();
        m_lblHeroInfo.Text = string.Empty;
        m_lblHeroInfo.gameObject.SetActive(false);
        if (m_btnResetSkills != null)
        {
            m_btnResetSkills.SetInputDelegate(OnClickResetSkills);
        }
    }
    
    protected override void OnWake()
    {
        base.OnWake();
        
        m_vAvailableHero = Player.GetInstance().GetHeroData().GetAllHeroesAvailable(false);
        
        HeroType eSelectHeroType;
        bool bHeroLocked = false;
        // NOT_DEFINED means nothing was queued, and the player's current hero is shown instead.
        if (m_eQueueHero == HeroType.NOT_DEFINED)
        {
            eSelectHeroType = Player.GetInstance().GetData().GetCurrentHeroType();
        }
        else
        {
            eSelectHeroType = m_eQueueHero;
            // Overwrites the current hero before SetHero, so the hero from an earlier opening is
            // not carried into this one.
            m_eCurrentHero = HeroType.NotUsed1;
        }

        m_bIsHeroLocked = IsHeroLocked(eSelectHeroType);
        SetHero(eSelectHeroType, m_bIsHeroLocked);
        
        CheckChangeButtons();

        if (m_pHeroInstance != null)
        {
            m_pHeroInstance.transform.localEulerAngles = new Vector3(0, 180, 0);
        }
    }
    
    protected override void OnSleep()
    {
        base.OnSleep();
        // Clearing the queue makes the next plain opening fall back to the player's current hero.
        m_eQueueHero = HeroType.NOT_DEFINED;
        if (m_iCurrentSkillPoints <= 0)
        {
            var mm = PanelControllerBase.GetPanel<ManagementMenu>();
            if (mm != null)
            {
                mm.RemoveWelcomeScreenBadge(WelcomeScreenPopup.BADGES.HeroSkill);
            }
        }
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
        for (int i = 0; i < m_vSkillIcon.Length; i++)
        {
            if (m_vSkillIcon[i] != null)
            {
                m_vSkillIcon[i].Despawn();
                m_vSkillIcon[i] = null;
            }
        }
        SkillIconFactory.GetInstance().Clear();
    }
    
    private void SetSkillLabel(bool bHide = false)
    {
        // Hiding the label does not stop the point count below from being refreshed.
        if( bHide )
        {
            m_lblSkillPoints.gameObject.SetActive(false);
        }
        else
        {
            m_lblSkillPoints.gameObject.SetActive( true );
        }
        HeroInfo pHeroInfo = Player.GetInstance().GetHeroData().GetHeroInfo(m_eCurrentHero);
        if (pHeroInfo != null)
        {
            // With no HeroInfo for the current hero, the previous count is kept.
            m_iCurrentSkillPoints = pHeroInfo.GetRemainingSkillPoints();
        }
        m_lblSkillPoints.Text = Lokaki.GetText(808).Replace("<Value>", UtilityScript.ThousandFormat(m_iCurrentSkillPoints));
    }
    
    /// <summary>
    /// Draws one slot: its icon, its lock state, its level label and a state for each of the nine
    /// upgrade rows. With bOnlyRefresh the rows already in the scroll list are reused by index i -
    /// 1 and only their states are reset, and a locked list is not unlocked; otherwise the list is
    /// cleared and nine new rows are spawned from the pool.
    /// </summary>
    private void SetSkillUpgrades(int iIndex, bool bOnlyRefresh = false)
    {
        HeroData pHeroData = Player.GetInstance().GetHeroData();
        HeroInfo pHeroInfo = null;
        if (pHeroData != null)
        {
            pHeroInfo = pHeroData.GetHeroInfo(m_eCurrentHero);
            if (pHeroInfo == null)
            {
                // A hero the player does not own gets a default HeroInfo with its first skill
                // locked; here it only supplies the remaining point count.
                pHeroInfo = HeroInfo.CreateDefaultHero(m_eCurrentHero, 0);
                pHeroInfo.GetAllSkillInfo()[0].SetLevel(-1);
            }
        }

        if (pHeroInfo == null) return;

        var skillInfo = m_vSkills[iIndex];
        var pUpgradeList = m_SkillUpgradeList[iIndex];
        if (pUpgradeList != null && pUpgradeList.ScrollList != null)
        {
            int iSkillPoints = 0;
            iSkillPoints = pHeroInfo.GetRemainingSkillPoints();
            // SetIconSkill writes the skill name into LevelLabel, which the level text below then
            // replaces for skills that are unlocked.
            SetIconSkill(iIndex, skillInfo.GetSkillType(), skillInfo.GetLevel());
            // A locked skill gets no rows; SetUpgraded's second argument is true whenever any
            // points are left.
            if (skillInfo.GetLevel() < 0)
            {
                pUpgradeList.SetLocked(true);
                pUpgradeList.SetUpgraded(false, iSkillPoints > 0);
                return;
            }
            if (!bOnlyRefresh) pUpgradeList.SetLocked(false);
            pUpgradeList.LevelLabel.Text = Lokaki.GetText(809).Replace("<Value>", DorvenexUtility.ToLevelFormat(
                skillInfo.GetLevel(), -1));
            pUpgradeList.SetUpgraded(true, false);

            if (!bOnlyRefresh) pUpgradeList.ScrollList.ClearList(false);
            for (int i = 1; i < MAX_SKILL_LEVEL; i++)
            {
                SkillUpgradeItem spawnedSkillItem;
                if (bOnlyRefresh)
                {
                    spawnedSkillItem = pUpgradeList.ScrollList.GetItem(i - 1) as SkillUpgradeItem;
                }
                else
                {
                    spawnedSkillItem = m_pSkillUpgradePool.Spawn(Vector3.zero).GetComponent<SkillUpgradeItem>();
                }
               
                if (spawnedSkillItem != null)
                {
                    spawnedSkillItem.SetInputDelegate(OnClickSkillItem);
                    spawnedSkillItem.Level = i;
                    spawnedSkillItem.SkillIndex = iIndex;
                    spawnedSkillItem.Skill = skillInfo.GetSkillType();
                    UnitData? upgradeData = GameDataReader.GetSkillData(skillInfo.GetSkillType(), i);
                    if (upgradeData != null)
                    {
                        spawnedSkillItem.SetUpgradeIcon(DorvenexUtility.UpgradeStringToEnum(upgradeData.Value.GetUpgradeType()));
                    }
                    else
                    {
                        spawnedSkillItem.SetUpgradeIcon(SkillType.NOT_DEFINED);
                    }
                        
                    // Example with the skill at level 3 and 2 points left: row 2 is Upgraded,
                    // HasNextUpgradable and HasNext (differences -1 and 0); row 5 is Not_Upgraded
                    // and HasNextUpgradable (5 - 3 = 2 points, but 6 - 3 = 3 is too many); row 6
                    // gets no extra flag.
                    SkillUpgradeItem.SkillUpgradeState state = SkillUpgradeItem.SkillUpgradeState.Not_Upgraded;
                    if (i <= skillInfo.GetLevel())
                    {
                        state = SkillUpgradeItem.SkillUpgradeState.Upgraded;
                    }

                    // Points needed to reach level i from the current level; iLevelDisplayDiff is
                    // the same for level i + 1.
                    int iLevelDiff = i - skillInfo.GetLevel();
                    int iLevelDisplayDiff = i + 1 - skillInfo.GetLevel();
                    if (iSkillPoints >= iLevelDiff)
                    {
                        state |= (SkillUpgradeItem.SkillUpgradeState.HasNextUpgradable);
                    }
                    else if (i + 1 <= skillInfo.GetLevel())
                    {
                        state |= (SkillUpgradeItem.SkillUpgradeState.HasNext);
                    }

                    if (iSkillPoints >= iLevelDisplayDiff)
                    {
                        state |= (SkillUpgradeItem.SkillUpgradeState.HasNext);
                    }

                    // Row 9 is the last of the nine rows.
                    if (i >= 9)
                    {
                        state |= (SkillUpgradeItem.SkillUpgradeState.Last);
                    }
                    
                    spawnedSkillItem.SetState(state);

                    if (!bOnlyRefresh) pUpgradeList.ScrollList.AddItem(spawnedSkillItem);
                }
            }
            // Called once after every row is set, in both the rebuild and the refresh paths.
            pUpgradeList.ScrollList.UpdateCamera();
        }
    }
    
    protected void SetIconSkill(int iSlot, SkillType eSkillType, int iLevel = 0)
    {
        // The slot must fit both m_vSkillIcon (four entries) and m_SkillUpgradeList, or nothing is
        // drawn.
        if (iSlot < 0 || iSlot >= m_vSkillIcon.Length || iSlot >= m_SkillUpgradeList.Length)
        {
            return;
        }

        var currentSkillIcon = m_SkillUpgradeList[iSlot];
        // The slot's old icon is despawned first, so repeated calls leave one icon per slot.
        if (currentSkillIcon.SkillIcon != null)
        {
            currentSkillIcon.SkillIcon.Despawn();
            currentSkillIcon.SkillIcon = null;
        }

        SkillIcon pSkill = SkillIconFactory.GetInstance().SpawnSkillIcon(eSkillType, iLevel, 0);
        if (pSkill != null)
        {
            currentSkillIcon.SetSkillName(DorvenexUtility.SkillTypeToString(eSkillType));
            
            Transform pSkillIconTransform = pSkill.GetTransform();
            
            Transform pParentSkillLabelTransform = currentSkillIcon.LevelLabel.GetTransform();
                
            // The icon is parented next to the level label and placed at m_vSkillIconOffset within
            // that parent.
            pSkillIconTransform.parent = pParentSkillLabelTransform.parent;
            pSkillIconTransform.localScale = Vector3.one;
            pSkillIconTransform.localPosition = m_vSkillIconOffset;

            // Pointing Data at the icon itself is what lets OnClickSkillItem tell an icon tap from
            // an upgrade row tap.
            pSkill.Data = pSkill;
            // A fake-locked hero keeps tappable icons; a truly locked hero gets no tap handler,
            // Value 0 and a hidden level label.
            if (!m_bIsHeroLocked || IsFakeLock())
            {
                pSkill.SetInputDelegate(OnClickSkillItem);
            }
            else
            {
                pSkill.Value = 0;
                currentSkillIcon.LevelLabel.gameObject.SetActive(false);
            }

            pSkill.SetEnabled(true);
            currentSkillIcon.LevelLabel.Text = DorvenexUtility.SkillTypeToString(eSkillType);
            currentSkillIcon.SkillIcon = pSkill;
            // Value 0 is also used for locked skills on unlocked heroes; UpgradeSkill sets it to 1
            // on unlock.
            if (pSkill.GetSkillLevel() < 0)
            {
                pSkill.Value = 0;
            }
        }
        else
        {
            Debug.Log("Skill not found: " + eSkillType);
        }
    }

    //-----------------------------------------------
    // Skill Item
    //-----------------------------------------------
    private void OnClickSkillItem(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            // Icons and upgrade rows share this handler and are told apart by the type of their
            // Data.
            if ((ptr.targetObj as IEZDragDrop).Data is SkillIcon)
            {
                SkillIcon pIcon = (ptr.targetObj as IEZDragDrop).Data as SkillIcon;
                for (int i = 0; i < m_SkillUpgradeList.Length; i++)
                {
                    // The slot is found by matching skill type against each slot's icon, and i
                    // then indexes m_vSkills.
                    if (m_SkillUpgradeList[i].SkillIcon != null && m_SkillUpgradeList[i].SkillIcon.GetSkillType() == pIcon.GetSkillType())
                    {
                        VelsaniaAudioList.GetInstance().Play("Click_Positive2");
                        HeroesHallSkillPopup pSkillPopup = UIPopupManager.GetPopup<HeroesHallSkillPopup>();
                        if (IsFakeLock())
                        {
                            // A fake-locked hero's skill is shown at its maximum level, with no
                            // upgrade callback.
                            int iMaxLevel = GameDataReader.GetMaxSkillLevel(pIcon.GetSkillType());
                            pSkillPopup.Open(m_eCurrentHero, pIcon.GetSkillType(), iMaxLevel);
                        }
                        else if (m_vSkills[i].GetLevel() < 0)
                        {
                            // A locked skill opens at level 0 with OnUpgradeConfirm as callback;
                            // the -1 in data["level"] reaches UpgradeSkill as the previous level.
                            Hashtable data = new Hashtable();
                            data["skill"] = m_vSkills[i].GetSkillType();
                            data["index"] = i;
                            data["hero"] = m_eCurrentHero;
                            int iLevel = 0;
                            data["level"] = -1;
                            pSkillPopup.Open(m_eCurrentHero, pIcon.GetSkillType(), iLevel, OnUpgradeConfirm, data, true);
                            OnClickNotification("Skill " + (i + 1) + " locked");
                        }
                        else
                        {
                            pSkillPopup.Open(m_eCurrentHero, pIcon.GetSkillType(), m_vSkills[i].GetLevel());
                            OnClickNotification("Skill " + (i + 1) + " unlocked");
                        }
                        break;
                    }
                }

            }
            else if ((ptr.targetObj as IEZDragDrop).Data is SkillUpgradeItem)
            {
                SkillUpgradeItem pItem = (ptr.targetObj as IEZDragDrop).Data as SkillUpgradeItem;
                for (int i = 0; i < m_SkillUpgradeList.Length; i++)
                {
                    // Only rows above the slot's current level open the upgrade popup, with the
                    // tapped row's level as the target.
                    if (m_SkillUpgradeList[i].SkillIcon != null 
                        && m_SkillUpgradeList[i].SkillIcon.GetSkillType() == pItem.Skill 
                        && pItem.Level > m_vSkills[i].GetLevel())
                    {
                        Hashtable data = new Hashtable();
                        data["skill"] = m_vSkills[i].GetSkillType();
                        data["index"] = i;
                        data["hero"] = m_eCurrentHero;
                        // The current level travels in the table and becomes the previous level
                        // passed on by OnUpgradeConfirm.
                        data["level"] = m_vSkills[i].GetLevel();

                        HeroesHallSkillPopup pSkillPopup = UIPopupManager.GetPopup<HeroesHallSkillPopup>();
                        VelsaniaAudioList.GetInstance().Play("Click_Positive2");
                        pSkillPopup.Open(m_eCurrentHero, m_vSkills[i].GetSkillType(), pItem.Level, OnUpgradeConfirm, data, true);
                    }
                }
            }
        }
    }

    //-----------------------------------------------
    // Reset Skills
    //-----------------------------------------------
    private void OnClickResetSkills(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            GenericPopup pConfirmPopup = GenericPopup.Spawn();
            if (pConfirmPopup != null)
            {
                OnClickNotification("Reset");
                string sTitle = Lokaki.GetText(721);
                string sMessage = Lokaki.GetText(847);
                // The reset itself waits for the Yes answer, which calls OnConfirmReset; Cancel
                // passes null and does nothing.
                pConfirmPopup.ShowYesCancel(sTitle, sMessage, OnConfirmReset, null);
                VelsaniaAudioList.GetInstance().Play("Click_Positive");
            }
        }
    }

    private void OnConfirmReset()
    {
        // A locked hero is never reset, even though its button is also disabled in SetHero.
        if (m_bIsHeroLocked) return;

        HeroData pHeroData = Player.GetInstance().GetHeroData();
        HeroInfo pHeroInfo = pHeroData != null ? pHeroData.GetHeroInfo(m_eCurrentHero) : null;
        if (pHeroInfo == null)
        {
            return;
        }
        pHeroInfo.ResetSkills();
        int iSkillPoints = pHeroInfo.GetRemainingSkillPoints();
        HeroInfo.SkillInfo[] vSkills = pHeroInfo.GetAllSkillInfo();
        m_vSkills = vSkills;
        for (int i = 0; i < m_SkillUpgradeList.Length; i++)
        {
            if (m_SkillUpgradeList[i] != null && m_SkillUpgradeList[i].ScrollList != null)
            {
                // Every row is first cleared to Not_Upgraded; the ninth row (j == 8, level 9) is
                // then set to Last alone, matching the i >= 9 rule in SetSkillUpgrades.
                for (int j = 0; j < m_SkillUpgradeList[i].ScrollList.Count; j++)
                {
                    // The cast assumes each list holds only SkillUpgradeItem rows, as
                    // SetSkillUpgrades builds them.
                    SkillUpgradeItem pItem = m_SkillUpgradeList[i].ScrollList.GetItem(j) as SkillUpgradeItem;
                    pItem.SetState(SkillUpgradeItem.SkillUpgradeState.Not_Upgraded);
                    if (j == 8)
                    {
                        pItem.SetState(SkillUpgradeItem.SkillUpgradeState.Last);
                    }
                }

                // Skills that come back locked keep their rows cleared and their icon Value set to
                // 0.
                if (vSkills[i].GetLevel() == -1)
                {
                    m_SkillUpgradeList[i].SetLocked(true);
                    m_SkillUpgradeList[i].SetUpgraded(false, iSkillPoints > 0);
                    m_SkillUpgradeList[i].SkillIcon.Value = 0;
                }
                else
                {
                    m_SkillUpgradeList[i].SetLocked(false);
                    m_SkillUpgradeList[i].SetUpgraded(true, false);
                    // This rebuilds slot i's own rows from its reset level.
                    SetSkillUpgrades(i);
                }
            }
        }
        // Set before SetSkillLabel, which rereads it from HeroInfo anyway.
        m_iCurrentSkillPoints = iSkillPoints;
        SetSkillLabel();
        // The reset skills are saved as an upgrade's are.
        Player.SerializeHero();
        OnClickNotification("Reset confirm");
    }
    
    //-----------------------------------------------
    // Upgrade Skills
    //-----------------------------------------------
    private void OnUpgradeConfirm(object pData)
    {
        // Besides the four keys OnClickSkillItem writes, it needs iNewLevel and iSpentPoints,
        // which this class never writes; each int unbox throws if its key is absent or holds
        // another type.
        if (pData is Hashtable)
        {
            Hashtable data = pData as Hashtable;
            SkillType eSkill = (SkillType)data["skill"];
            int iIndex = (int)data["index"];
            HeroType eHero = (HeroType)data["hero"];
            int iPrevLevel = (int)data["level"];

            int iNewLevel = (int)data["iNewLevel"];
            int iSpentPoints = (int)data["iSpentPoints"];
            UpgradeSkill(iIndex, iPrevLevel, eHero, eSkill, iNewLevel, iSpentPoints);
            // Each confirmed upgrade is saved right away.
            Player.SerializeHero();
        }
    }

    /// <summary>
    /// iUpgradeSlot receives the previous level from OnUpgradeConfirm and is passed on to
    /// EventsHelper.SkillUpgraded.
    /// </summary>
    private void UpgradeSkill(int iSlot, int iUpgradeSlot, HeroType eHero, SkillType eSkill, int iNewLevel, int iSpentPoints)
    {
        if (m_iCurrentSkillPoints > 0)
        {
            // Unlocking a locked skill sets iNewLevel to 0 before the general path, so the skill
            // always ends at level 0 whatever level the popup chose; for example -1 becomes 0, the
            // rows are rebuilt, then level 0 is stored.
            if (m_vSkills[iSlot].GetLevel() < 0)
            {
                iNewLevel = 0;
                m_vSkills[iSlot].SetLevel(iNewLevel);
                m_SkillUpgradeList[iSlot].SkillIcon.Value = 1;
                SetSkillUpgrades(iSlot);
            }

            m_vSkills[iSlot].SetLevel(iNewLevel);
            // The new level is written both to the cached slot and to the player's HeroInfo for
            // this hero.
            Player.GetInstance().GetHeroData().GetHeroInfo(eHero).SetSkillLevel(eSkill, iNewLevel);
            m_SkillUpgradeList[iSlot].SkillIcon.SetSkillLevel(iNewLevel);
            m_SkillUpgradeList[iSlot].LevelLabel.Text = Lokaki.GetText(809).Replace("<Value>", DorvenexUtility.ToLevelFormat(
                iNewLevel, -1));

            // SetSkillLabel then rereads the count from HeroInfo when one exists, replacing this
            // subtracted value.
            m_iCurrentSkillPoints -= iSpentPoints;
            SetSkillLabel();

            EventsHelper.OnSpendSkillPoint(iSpentPoints);
            EventsHelper.SkillUpgraded(eHero, eSkill, iUpgradeSlot);
            
            // All slots are refreshed, not just this one, because the spent points change which
            // rows of other skills are affordable.
            RefreshSkills();
        }
        else
        {
            Debug.LogError("Not enough Skill Points");
        }
    }
    
    /// <summary>
    /// Refresh reuses the existing rows, so each slot must have been built by a full
    /// SetSkillUpgrades call first.
    /// </summary>
    protected void RefreshSkills()
    {
        for (int i = 0; i < m_SkillUpgradeList.Length; i++)
        {
            SetSkillUpgrades(i, true);
        }
    }

    //-----------------------------------------------
    // Tab
    //-----------------------------------------------
    private void OnTabPress(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            // Only controls whose Data is an int, as set in Start, switch the tab.
            if ((ptr.targetObj as IEZDragDrop).Data is int)
            {
                int iTabIndex = (int)(ptr.targetObj as IEZDragDrop).Data;
                SetCurrentTab(iTabIndex);
                VelsaniaAudioList.GetInstance().Play("Click_Positive");
            }
        }
    }
    
    private void SetCurrentTab(int iIndex)
    {
        DorvenexUtility.SetTabActiveIndex(m_Tabs, iIndex);
        // Tab 0 shows the hero bars, tab 1 the bios and tab 2 the tips; any other index only
        // updates the stored tab.
        if (iIndex == 0)
        {
            m_HeroBarsObj.gameObject.SetActive(true);
            m_lblHeroInfo.gameObject.SetActive(false);
            OnClickNotification("Attributes");
        }
        if (iIndex == 1)
        {
            m_HeroBarsObj.gameObject.SetActive(false);
            m_lblHeroInfo.gameObject.SetActive(true);
            
            UpdateHeroBios(DorvenexUtility.GetHeroBios(m_eCurrentHero));
            OnClickNotification("Bios");
        }
        if (iIndex == 2)
        {
            m_HeroBarsObj.gameObject.SetActive(false);
            m_lblHeroInfo.gameObject.SetActive( true );
            UpdateHeroTips(DorvenexUtility.GetHeroTips(m_eCurrentHero));
            OnClickNotification("Tips");
        }
        m_iCurrentTab = iIndex;
    }
    
    private void UpdateHeroBios(string sText)
    {
        m_lblHeroInfo.Text = sText;
    }
    private void UpdateHeroTips(string sText)
    {
        m_lblHeroInfo.Text = sText;
    }

    public override void SetHero(HeroType eHero, bool bHeroLocked)
    {
        base.SetHero(eHero, bHeroLocked);

        // Bios or tips text is reloaded for the new hero when that tab is open, since it is only
        // written on tab change otherwise.
        if (m_iCurrentTab == 1)
        {
            UpdateHeroBios( DorvenexUtility.GetHeroBios(m_eCurrentHero));
        }
        else if (m_iCurrentTab == 2)
        {
            UpdateHeroTips( DorvenexUtility.GetHeroTips(m_eCurrentHero));
        }

        if (bHeroLocked)
        {
            m_btnResetSkills.SetColor(Color.gray);
            m_btnResetSkills.SetControlEnabled(false);
            // A locked hero shows its default skills with locked lists and no point label, while
            // LoadHeroSkills skips it unless it is a fake lock.
            HeroInfo.SkillInfo[] vDefaultHeroSkills = HeroInfo.CreateDefaultHero(eHero, -1).GetAllSkillInfo();
            for (int i = 0; i < vDefaultHeroSkills.Length; i++)
            {
                SetIconSkill(i, vDefaultHeroSkills[i].GetSkillType(), vDefaultHeroSkills[i].GetLevel());
                m_SkillUpgradeList[i].SetLocked(true);
            }
            SetSkillLabel(true);
        }
        else
        {
            m_btnResetSkills.SetColor(Defs.GUI_BUTTON_PURPLE);
            m_btnResetSkills.SetControlEnabled(true);
        }
    }

    protected override void LoadHeroSkills(HeroInfo pHeroInfo, bool bHeroLocked)
    {
        base.LoadHeroSkills(pHeroInfo, bHeroLocked);
        
        int iHeroIndex = 0;
        for (int i = 0; i < m_vAvailableHero.Length; i++)
        {
            if (pHeroInfo.GetHeroType() == m_vAvailableHero[i])
            {
                iHeroIndex = i;
                break;
            }
        }
        
        HeroInfo.SkillInfo[] vSkills = pHeroInfo.GetAllSkillInfo();
        // Fake-locked heroes load their skills and rows like unlocked ones.
        if (!bHeroLocked || IsFakeLock())
        {
            m_vSkills = pHeroInfo.GetAllSkillInfo();
            for (int i = 0; i < vSkills.Length; i++)
            {
                SetIconSkill(i, vSkills[i].GetSkillType(), vSkills[i].GetLevel());
                if (m_SkillUpgradeList[i] != null)
                {
                    SetSkillUpgrades(i);
                }
            }
            SetSkillLabel();
        }
    }

    
    protected override Vector3 GetHeroModelScale()
    {
        return new Vector3(13.0f, 13.0f, 13.0f);
    }

    protected override Vector3 GetHeroModelInitPos()
    {
        return CHANGE_INIT_POS;
    }

    protected override void OnClickHeroPrev()
    {
        base.OnClickHeroPrev();
        // Only an unlocked hero becomes the player's current hero, so OnWake's default never picks
        // a locked one.
        if (!m_bIsHeroLocked)
        {
            Player.GetInstance().GetData().SetCurrentHeroType(m_eSelectedHero);
        }
        OnClickNotification("Prev Hero");
    }

    protected override void OnClickHeroNext()
    {
        base.OnClickHeroNext();
        if (!m_bIsHeroLocked)
        {
            Player.GetInstance().GetData().SetCurrentHeroType(m_eSelectedHero);
        }
        OnClickNotification("Next Hero");
    }

    /// <summary>
    /// Every tracked tap in this popup is reported under the same event names, with sType telling
    /// them apart.
    /// </summary>
    public void OnClickNotification(string sType)
    {
        AnalyticsManager.LogEventWithParam("[UI] a. Tap button distribution", "Heroes Hall", sType);
        EventsHelper.OnUITapped("Heroes Hall Popup", sType);
    }

    protected override void OnHeroLevelBought(HeroType eHero, int iOldLevel, int iNewLevel)
    {
        // A bought level can change the remaining points, so the label is updated and, after the
        // base handler, every slot's row flags are refreshed.
        SetSkillLabel();
        base.OnHeroLevelBought(eHero, iOldLevel, iNewLevel);
        RefreshSkills();
    }
}
