/*
 * Renders one entry of a clan war battle report as a list item. SetItem is the entry point: it
 * reads a report hashtable and sets the hero icon, victory or defeat styling, damage medal, names,
 * sugar, elapsed time and both troop rows. It also decides whether the replay button is shown and
 * enabled. Order matters: the victory and defeat calls seed the sugar labels with a sign, and
 * SetSugarResults then appends the amount. The stored battle id and trophy amount are used later
 * by the replay click handler.
 */
using System;
using System.Collections;
using UnityEngine;

public class ClanWarReportInfoItem : UIListItemContainer, IAutoReference
{
    public enum TROOPS_TYPE
    {
        ALLY,
        ENEMY
    }

    /// <summary>
    /// Filled by SetTroopInfo with icons cloned from m_pTroopIcon, one slot per entry of the
    /// filtered army.
    /// </summary>
    [SerializeField]
    private TroopsIcon[] m_AllyUnits;

    [SerializeField]
    private TroopsIcon[] m_EnemyUnits;

    [SerializeField]
    private SpriteText m_lblAllySugarWonAmount;

    [SerializeField]
    private SpriteText m_lblEnemySugarWonAmount;

    [SerializeField]
    private SpriteText m_lblAllyName;

    [SerializeField]
    private SpriteText m_lblEnemyName;

    [SerializeField]
    private SpriteText m_lblDamageInfo;

    [SerializeField]
    private SpriteText m_lblVictoryInfo;

    [SerializeField]
    private SpriteText m_lblTimeInfo;

    [SerializeField]
    private UISimpleSprite m_spriteMedal;

    [SerializeField]
    private GameObject m_unitInfoObj;

    /// <summary>
    /// Template icon that SetTroopInfo clones; it is left hidden once the clones exist.
    /// </summary>
    [SerializeField]
    private TroopsIcon m_pTroopIcon;

    [SerializeField]
    private TroopsIcon m_pFriendHero;

    [SerializeField]
    private TroopsIcon m_pEnemyHero;

    [SerializeField]
    protected UIButton m_btnWatchReplay;

    /// <summary>
    /// Run once on the next OnEnable and then cleared.
    /// </summary>
    private CommonDefs.SimpleCommand m_delOnEnable;

    /// <summary>
    /// Replay id set only when SetItem finds a native.v3 replay path; OnClickWatchReplay loads it.
    /// </summary>
    private int m_iBattleId;

    /// <summary>
    /// Absolute sugar amount stored by SetSugarResults and reported when a replay is played.
    /// </summary>
    private int m_iTrophiesAmount;

    /// <summary>
    /// Explicit IAutoReference members forward to the component's own gameObject and name.
    /// </summary>
    GameObject IAutoReference.gameObject
    {
        get
        {
            return base.gameObject;
        }
    }

    string IAutoReference.name
    {
        get
        {
            return base.name;
        }
    }

    /// <summary>
    /// The replay button stays hidden until SetItem checks server settings and the report's replay
    /// data.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (this.m_btnWatchReplay != null)
        {
            this.m_btnWatchReplay.gameObject.SetActive(false);
        }
    }

    public void SetNames(string sAllyName, string sEnemyName)
    {
        this.m_lblAllyName.Text = sAllyName;
        this.m_lblEnemyName.Text = sEnemyName;
    }

    /// <summary>
    /// The sugar labels get only a sign and colour here; SetSugarResults appends the number, so
    /// this must run before it.
    /// </summary>
    public void SetVictory()
    {
        this.m_lblVictoryInfo.SetColor(Defs.GUI_LIGHT_YELLOW_COLOR);
        this.m_lblVictoryInfo.Text = Lokaki.GetText(155).ToUpper();
        this.m_lblAllySugarWonAmount.Text = "+";
        this.m_lblAllySugarWonAmount.Color = Defs.GUI_LIGHT_YELLOW_COLOR;
        this.m_lblEnemySugarWonAmount.Text = "-";
        this.m_lblEnemySugarWonAmount.Color = Defs.GUI_LIGHT_RED_COLOR;
    }

    public void SetDefeat()
    {
        this.m_lblVictoryInfo.SetColor(Defs.GUI_LIGHT_RED_COLOR);
        this.m_lblVictoryInfo.Text = Lokaki.GetText(156).ToUpper();
        this.m_lblAllySugarWonAmount.Text = "-";
        this.m_lblAllySugarWonAmount.Color = Defs.GUI_LIGHT_RED_COLOR;
        this.m_lblEnemySugarWonAmount.Text = "+";
        this.m_lblEnemySugarWonAmount.Color = Defs.GUI_LIGHT_YELLOW_COLOR;
    }

    /// <summary>
    /// Converts seconds to ticks, formats them as a date string grouped to 2 units with spaces
    /// added, then appends a localized suffix.
    /// </summary>
    public void SetTime(long iSeconds)
    {
        this.m_lblTimeInfo.Text = DorvenexUtility.PutSpaceBetweenDate(DorvenexUtility.GroupsTimeFormat(DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(iSeconds), false, 0, false), 2)) + " " + Lokaki.GetText(220);
    }

    /// <summary>
    /// The sign is dropped because the victory or defeat call already wrote "+" or "-". For
    /// example, -1234 becomes 1234, so the ally label reads "+" followed by the formatted 1234
    /// after a victory.
    /// </summary>
    public void SetSugarResults(int iTrophies)
    {
        iTrophies = Mathf.Abs(iTrophies);
        this.m_lblAllySugarWonAmount.Text += UtilityScript.ThousandFormat((long) iTrophies, false);
        this.m_lblEnemySugarWonAmount.Text += UtilityScript.ThousandFormat((long) iTrophies, false);
        this.m_iTrophiesAmount = iTrophies;
    }

    /// <summary>
    /// The percentage is truncated, not rounded: 0.756 shows as 75%. One to three stars pick medal
    /// states 0 to 2; zero or the -1 default picks state 3.
    /// </summary>
    public void SetDamage(int iStars, float fPerc)
    {
        this.m_lblDamageInfo.Text = (int) (fPerc * 100f) + "%";
        if (iStars > 0)
        {
            this.m_spriteMedal.SetState(iStars - 1);
        }
        else
        {
            this.m_spriteMedal.SetState(3);
        }
    }

    /// <summary>
    /// The ally row grows leftward from its anchor and the enemy row rightward, 20 units per icon.
    /// </summary>
    public void SetTroopInfo(string json, ClanWarReportInfoItem.TROOPS_TYPE type)
    {
        Vector3 vAnchor;
        if (type == ClanWarReportInfoItem.TROOPS_TYPE.ALLY)
        {
            vAnchor = new Vector3(-19.29777f, -6.610886f, -2f);
        }
        else
        {
            vAnchor = new Vector3(18.15433f, -6.610886f, -2f);
        }
        EnemyType[] enemyTypesList = DorvenexUtility.GetEnemyTypesList();
        ArmyData armyData = new ArmyData();
        armyData.FromJson(json);
        // Only Enemy and Defender_Factory units are kept; the same filtered data is passed on to
        // SetDefenderHero.
        armyData = armyData.FilterTypes(new UnityType[]
        {
            UnityType.Enemy,
            UnityType.Defender_Factory
        });
        ArmyData.ArmyInfo[] allArmy = armyData.GetAllArmy(6, true);
        // Slots are sized to the number of enemy types, so the filtered army must not hold more
        // entries than that.
        this.m_AllyUnits = new TroopsIcon[enemyTypesList.Length];
        if (allArmy.Length > 0)
        {
            int iIconIndex = 0;
            for (int i = 0; i < allArmy.Length; i++)
            {
                // The template is switched on before cloning so each clone starts active.
                this.m_pTroopIcon.gameObject.SetActive(true);
                GameObject pIconObject = UnityEngine.Object.Instantiate(this.m_pTroopIcon.gameObject) as GameObject;
                pIconObject.transform.parent = base.transform;
                pIconObject.transform.localScale = Vector3.one;
                if (pIconObject != null)
                {
                    int iCount = (int)allArmy[i].m_iCount;
                    TroopsIcon pTroopIcon = pIconObject.GetComponent<TroopsIcon>();
                    // Registers the clone with the list item container as a child of this item.
                    base.MakeChild(pTroopIcon.gameObject);
                    pTroopIcon.SetArmyInfo(allArmy[i]);
                    this.m_AllyUnits[iIconIndex++] = pTroopIcon;
                }
            }
            iIconIndex = 0;
            // Only filled slots are placed, and iIconIndex counts placed icons. For example, the
            // third ally icon sits at anchor x minus 40, and the third enemy icon at anchor x plus
            // 40.
            for (int j = 0; j < this.m_AllyUnits.Length; j++)
            {
                if (this.m_AllyUnits[j] != null)
                {
                    this.m_AllyUnits[j].gameObject.SetActive(true);
                    if (type == ClanWarReportInfoItem.TROOPS_TYPE.ALLY)
                    {
                        this.m_AllyUnits[j].transform.localPosition = vAnchor + new Vector3((float)(-20 * iIconIndex), 0f, 0f);
                    }
                    else
                    {
                        this.m_AllyUnits[j].transform.localPosition = vAnchor - new Vector3((float)(-20 * iIconIndex), 0f, 0f);
                    }
                    iIconIndex++;
                }
            }
            this.m_pTroopIcon.gameObject.SetActive(false);
        }
        else
        {
            this.m_pTroopIcon.gameObject.SetActive(false);
        }
        this.SetDefenderHero(armyData, type);
    }

    /// <summary>
    /// Only the enemy side shows a defender hero here. Each hero entry with a hero type above NONE
    /// in enum order sets the enemy hero icon, so a later entry overwrites an earlier one.
    /// </summary>
    private void SetDefenderHero(ArmyData pArmy, ClanWarReportInfoItem.TROOPS_TYPE type)
    {
        if (type == ClanWarReportInfoItem.TROOPS_TYPE.ALLY)
        {
            return;
        }
        ArmyData.ArmyInfo[] allArmy = pArmy.GetAllArmy(0, false);
        foreach (ArmyData.ArmyInfo armyInfo in allArmy)
        {
            if (armyInfo.m_eUnitType == EnemyType.ENEMY_HERO && armyInfo.m_eHeroType != HeroType.NONE && armyInfo.m_eHeroType > HeroType.NONE)
            {
                Debug.Log(string.Concat(new object[]
                {
                    "Hero  UnType[",
                    armyInfo.m_eUnitType,
                    "] HeroType[",
                    armyInfo.m_eHeroType,
                    "] Skin[",
                    armyInfo.m_eSkinType,
                    "] level[",
                    armyInfo.m_iLevel,
                    "]"
                }));
                this.SetHero(armyInfo.m_eHeroType, type, armyInfo.m_eSkinType, (int)armyInfo.m_iLevel);
            }
        }
    }

    /// <summary>
    /// Parses the troop JSON and uses its first ENEMY_HERO entry for the icon of the given side,
    /// hiding the other side's hero icon. If no hero entry exists, both hero icons are hidden.
    /// </summary>
    private void SetHero(HeroType eHeroType, string json, ClanWarReportInfoItem.TROOPS_TYPE type)
    {
        ArmyData armyData = new ArmyData();
        armyData.FromJson(json);
        ArmyData.ArmyInfo heroInfo = this.GetHeroInfo(armyData.GetAllArmy(0, false));
        if (heroInfo != null)
        {
            this.SetHero(eHeroType, type, heroInfo.m_eSkinType, (int)heroInfo.m_iLevel);
            if (type == ClanWarReportInfoItem.TROOPS_TYPE.ALLY)
            {
                this.m_pEnemyHero.gameObject.SetActive(false);
            }
            else if (type == ClanWarReportInfoItem.TROOPS_TYPE.ENEMY)
            {
                this.SetHero(eHeroType, type, heroInfo.m_eSkinType, (int)heroInfo.m_iLevel);
                this.m_pFriendHero.gameObject.SetActive(false);
            }
        }
        else
        {
            this.m_pFriendHero.gameObject.SetActive(false);
            this.m_pEnemyHero.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Any side other than ALLY uses the enemy hero slot.
    /// </summary>
    private void SetHero(HeroType eHeroType, ClanWarReportInfoItem.TROOPS_TYPE type, AvailableSkin eSkin, int iLevel)
    {
        TroopsIcon troopsIcon = (type != ClanWarReportInfoItem.TROOPS_TYPE.ALLY) ? this.m_pEnemyHero : this.m_pFriendHero;
        troopsIcon.SetHeroIcon(eHeroType, eSkin);
        troopsIcon.SetLevel(iLevel);
        troopsIcon.gameObject.SetActive(true);
    }

    /// <summary>
    /// Maps the five hero types to 0 through 4; any other type also gives 0.
    /// </summary>
    private int GetHeroIndex(HeroType eType)
    {
        if (eType == HeroType.HERO_MAXIMUS)
        {
            return 0;
        }
        if (eType == HeroType.HERO_IRONLADY)
        {
            return 1;
        }
        if (eType == HeroType.HERO_TESLA)
        {
            return 2;
        }
        if (eType == HeroType.HERO_CHARGER)
        {
            return 3;
        }
        if (eType == HeroType.HERO_STICKS)
        {
            return 4;
        }
        return 0;
    }

    private ArmyData.ArmyInfo GetHeroInfo(ArmyData.ArmyInfo[] vArmy)
    {
        for (int i = 0; i < vArmy.Length; i++)
        {
            if (vArmy[i].m_eUnitType == EnemyType.ENEMY_HERO)
            {
                return vArmy[i];
            }
        }
        return null;
    }

    private void OnEnable()
    {
        if (this.m_delOnEnable != null)
        {
            this.m_delOnEnable();
            this.m_delOnEnable = null;
        }
    }

    /// <summary>
    /// Maps nine enemy types to 0 through 8; any other type also gives 0.
    /// </summary>
    private int GetIndex(EnemyType enemy)
    {
        switch (enemy)
        {
        case EnemyType.ENEMY_BEETLE:
            return 0;
        case EnemyType.ENEMY_SPIDER:
            return 1;
        case EnemyType.ENEMY_TATU_BALL:
            return 2;
        case EnemyType.ENEMY_TICK:
            return 3;
        case EnemyType.ENEMY_MOSQUITO:
            return 4;
        case EnemyType.ENEMY_DEFENDER_MINION:
            return 5;
        case EnemyType.ENEMY_DEFENDER_BOSS:
            return 6;
        case EnemyType.ENEMY_THIEF:
            return 7;
        case EnemyType.ENEMY_FIRE_BEETLE:
            return 8;
        default:
            return 0;
        }
    }

    public void SetOnEnable(CommonDefs.SimpleCommand delOnEnable)
    {
        this.m_delOnEnable = delOnEnable;
    }

    /// <summary>
    /// A null hashtable leaves the item untouched.
    /// </summary>
    public void SetItem(Hashtable hash)
    {
        if (hash != null)
        {
            JsonObjectHelper jsonObjectHelper = new JsonObjectHelper(hash);
            // In an ATTACK report, stars above zero mean the player's side won. In a DEFENCE
            // report, stars above zero mean the enemy won, so the outcome is flipped.
            if (jsonObjectHelper.GetString("type", null) == "ATTACK")
            {
                this.SetHero(jsonObjectHelper.GetEnum<HeroType>("hero"), jsonObjectHelper.GetString("friend_troops", null), ClanWarReportInfoItem.TROOPS_TYPE.ALLY);
                if (jsonObjectHelper.GetInt("stars", -1) > 0)
                {
                    this.SetVictory();
                }
                else
                {
                    this.SetDefeat();
                }
            }
            else if (jsonObjectHelper.GetString("type", null) == "DEFENCE")
            {
                this.SetHero(jsonObjectHelper.GetEnum<HeroType>("hero"), jsonObjectHelper.GetString("enemy_troops", null), ClanWarReportInfoItem.TROOPS_TYPE.ENEMY);
                if (jsonObjectHelper.GetInt("stars", -1) > 0)
                {
                    this.SetDefeat();
                }
                else
                {
                    this.SetVictory();
                }
            }
            // These run after the victory or defeat call so the sugar text is appended to the sign
            // it wrote.
            this.SetDamage(jsonObjectHelper.GetInt("stars", -1), jsonObjectHelper.GetFloat("damage", -1f));
            this.SetNames(jsonObjectHelper.GetString("friend_name", null), jsonObjectHelper.GetString("enemy_name", null));
            this.SetSugarResults(jsonObjectHelper.GetInt("friend_sugar", -1));
            this.SetTime(jsonObjectHelper.GetLong("time", -1L));
            this.SetTroopInfo(jsonObjectHelper.GetString("friend_troops", null), ClanWarReportInfoItem.TROOPS_TYPE.ALLY);
            this.SetTroopInfo(jsonObjectHelper.GetString("enemy_troops", null), ClanWarReportInfoItem.TROOPS_TYPE.ENEMY);
            if (this.m_btnWatchReplay != null)
            {
                // The button is shown only when server settings exist and allow watching replays.
                // It is enabled, and its id stored, only for a native.v3 replay path; other paths
                // show it disabled.
                bool bReplayEnabled = false;
                if (WebServiceHandler.GetInstance().m_ServerDefs != null)
                {
                    bReplayEnabled = WebServiceHandler.GetInstance().m_ServerDefs.IsReplayEnabledWatch();
                }
                if (bReplayEnabled)
                {
                    string sReplayPath = jsonObjectHelper.GetString("replay_path", string.Empty);
                    if (sReplayPath == "native.v3")
                    {
                        int iReplayId = jsonObjectHelper.GetInt("id", -1);
                        this.SetReplay(iReplayId);
                        this.m_btnWatchReplay.SetControlEnabled(true);
                    }
                    else
                    {
                        this.m_btnWatchReplay.SetControlEnabled(false);
                    }
                }
                this.m_btnWatchReplay.gameObject.SetActive(bReplayEnabled);
            }
        }
    }

    /// <summary>
    /// Reports the replay with the stored trophy amount, then loads the battle id stored by
    /// SetReplay.
    /// </summary>
    protected void OnClickWatchReplay()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
        EventsHelper.OnPlayReplay("War", this.m_iTrophiesAmount, true);
        GameModeChanger.GetInstance().LoadReplay(this.m_iBattleId);
    }

    protected void SetReplay(int iBattleId)
    {
        this.m_iBattleId = iBattleId;
    }

    public void EditorOnScanStart(bool bInverse)
    {
    }

    public void EditorOnScan(bool bInverse)
    {
    }
}
