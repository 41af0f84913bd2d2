/*
 * Runs a clan-war tutorial popup filled with fixed sample content instead of live clan data. Start
 * selects tab 2 and fills a sample war score, league rows read from game data and half-filled
 * donation bars. It then shows the donation group, locks the close button, and either starts the
 * ClanWar tutorial or closes at once. The Set...Steps methods switch which of four object groups
 * is visible, and the Get...Target methods hand individual widgets and the donation tab to outside
 * callers. In both SetLeagueInfos and OnDestroy, row i shows league 6 - i.
 */
using UnityEngine;

public class ClanTutorialScreen : BeltaroFullPopup {
    [SerializeField]
    UITiledSprite[]	    m_Tabs;

    [SerializeField]
    GameObject          m_pDonationObjects;

    [SerializeField]
    GameObject          m_LeagueObjs;

    [SerializeField]
    GameObject          m_AttackObjs;

    [SerializeField]
    GameObject          m_WarWageStuff;

    [SerializeField]
    UIButton            m_btnDonation;

    [SerializeField]
    GameObject          m_wpDonationReqs;

    [SerializeField]
    GameObject          m_pLeagueVics;

    [SerializeField]
    GameObject          m_pLeagueSugar;

    [SerializeField]
    GameObject          m_pWarBanner;

    [SerializeField]
    GameObject          m_pWarWagerSugarValue;

    [SerializeField]
    UIButton            m_btnCloseBtn;

    #region Tab 1: Clan Wars Scroll
    [SerializeField]
    ClanWarProgress     m_pProgressInfo;
    #endregion

    #region Tab 2: League Infos
    [SerializeField]
    ClanLeagueInfo[]    m_pTutorialLeagues;
    #endregion

    #region Tab 3: Donation Step
    [SerializeField]
    UIProgressBar       m_progressSugarDonation;

    [SerializeField]
    UIProgressBar       m_progressMembers;
    #endregion

	// Use this for initialization
    protected override void Awake()
    {
        base.Awake();
    }

    void OnDestroy()
    {
        // Drops the scene references. Then, for each row whose league data exists, it clears the
        // icon and placeholder references and the text of three labels, using the same
        // row-to-league mapping as SetLeagueInfos.
        m_LeagueObjs            = null;
        m_WarWageStuff          = null;
        m_pDonationObjects      = null;
        m_progressMembers       = null;
        m_progressSugarDonation = null;
        m_pProgressInfo         = null;

        for(int i = 0; i < m_pTutorialLeagues.Length; ++i)
        {
            LeagueData pData = GameDataReader.GetLeagueData(6 - i);

	        if(pData != null)
	        {
                m_pTutorialLeagues[i].m_imgLeagueIcon        = null;
                m_pTutorialLeagues[i].m_imgLeaguePlaceHolder = null;
                m_pTutorialLeagues[i].m_lblMaxClans.Text     = null;
                m_pTutorialLeagues[i].m_lblMinVictories.Text = null;
                m_pTutorialLeagues[i].m_lblSugarInfo.Text    = null;
            }
        }
    }

    void Start()
    {
        // Index 2 is the tab that GetDonationTabTarget returns, so the popup opens on the donation
        // tab, matching the SetDonationSteps call below.
        SetCurrentTab(2);

        SetClanInfos();
        SetLeagueInfos();
        SetDonationInfos();
        SetDonationSteps();

        // The close button is only available after all the steps of the tutorial are completed
        SetDisableClose(true);

        // When the ClanWar tutorial may not be shown, the popup closes right after being filled
        // instead of waiting for the tutorial.
        if(TutorialMisc.MayShowTutorial(TUTORIAL_TYPE.ClanWar))
        {
            TutorialMisc.GetInstance().StartTutorial(TUTORIAL_TYPE.ClanWar);
        }
        else
        {
            Close();
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Each Set...Steps method leaves exactly one of the four groups active, except SetWarSteps,
    /// which deactivates all four.
    /// </summary>
    public void SetDonationSteps()
    {
        m_pDonationObjects.SetActive(true); 
        m_WarWageStuff.SetActive(false);
        m_LeagueObjs.SetActive(false);   
        m_AttackObjs.SetActive(false);
    }

    public void SetLeagueSteps()
    {
        m_pDonationObjects.SetActive(false);
        m_WarWageStuff.SetActive(false);
        m_LeagueObjs.SetActive(true);
        m_AttackObjs.SetActive(false);
    }

    public void SetWarSteps()
    {
        m_pDonationObjects.SetActive(false);
        m_WarWageStuff.SetActive(false);
        m_LeagueObjs.SetActive(false);
        m_AttackObjs.SetActive(false);
    }    

    public void SetWarAttackSteps()
    {
        m_pDonationObjects.SetActive(false);
        m_WarWageStuff.SetActive(false);
        m_LeagueObjs.SetActive(false);
        m_AttackObjs.SetActive(true);
    }

    public void SetWarWagerSteps()
    {
        m_WarWageStuff.SetActive(true);
        m_LeagueObjs.SetActive(false);
        m_pDonationObjects.SetActive(false);
        m_AttackObjs.SetActive(false);
    }

    void SetDonationInfos()
    {
        // Each bar is null-checked on its own, so a popup missing one bar still sets the other to
        // half.
        if(m_progressMembers != null)
            m_progressMembers.Value = 0.5f;

        if(m_progressSugarDonation != null)
            m_progressSugarDonation.Value = 0.5f;
    }

    void SetClanInfos()
    {
        if(m_pProgressInfo != null)
        {
            // The two sample scores always add up to 1000. The int overload of Random excludes its
            // upper bound, so the player gets 100 to 599 and the enemy 401 to 900; for example,
            // 250 gives the enemy 750.
            ClanWarProgressDatas pWarProgress = new ClanWarProgressDatas();

            pWarProgress.PlayerClanName     = "Clan X";
            pWarProgress.PlayerWarSugarAmount = Random.RandomRange(100,600);

            pWarProgress.EnemyClanName      = "Clan Y";
            pWarProgress.EnemyWarSugarAmount  = 1000 - pWarProgress.PlayerWarSugarAmount;

            pWarProgress.PlayerClanIconPath = "clan_icon01";
            pWarProgress.EnemyClanIconPath  = "clan_icon02";

            m_pProgressInfo.SetDatas(pWarProgress);
        }
    }

    void SetLeagueInfos()
    {
        // Rows whose league lookup returns null keep whatever the prefab shows.
        for(int i = 0; i < m_pTutorialLeagues.Length; ++i)
        {
            LeagueData pData = GameDataReader.GetLeagueData(6 - i);

            if(pData != null)
            {
                // A league icon is spawned from the factory and given the placeholder's parent,
                // local position and size, so it takes the placeholder's place in the layout.
                m_pTutorialLeagues[i].m_imgLeagueIcon = ClanIconFactory.GetInstance().SpawnLeagueIcon(0, pData.Icon);
                m_pTutorialLeagues[i].m_imgLeagueIcon.transform.parent = m_pTutorialLeagues[i].m_imgLeaguePlaceHolder.transform.parent ;
                m_pTutorialLeagues[i].m_imgLeagueIcon.transform.localPosition = m_pTutorialLeagues[i].m_imgLeaguePlaceHolder.transform.localPosition;
                m_pTutorialLeagues[i].m_imgLeagueIcon.SetSize(m_pTutorialLeagues[i].m_imgLeaguePlaceHolder.GetSize());

                m_pTutorialLeagues[i].m_lblLeagueName.Text = pData.Name;

                // A MaxClans above 100000 is shown as a dash; for example, 250000 shows -, while
                // 5000 goes through ThousandFormat.
                if (pData.MaxClans > 100000)
                    m_pTutorialLeagues[i].m_lblMaxClans.Text = "-";
                else
                    m_pTutorialLeagues[i].m_lblMaxClans.Text = UtilityScript.ThousandFormat(pData.MaxClans, false);
                m_pTutorialLeagues[i].m_lblMinVictories.Text = UtilityScript.ThousandFormat(pData.MinVictories, false);
                m_pTutorialLeagues[i].m_lblSugarInfo.Text = UtilityScript.ThousandFormat(pData.MinSugar, false);
            }
        }
    }

    /// <summary>
    /// Resets every tab to state 1 at z 0, shows it and hides child sprites whose name contains
    /// exclamation. Its first label is dimmed to 25% alpha, or tinted light yellow for the chosen
    /// tab. Afterwards only the chosen tab gets state 0 and z -1. An out-of-range index leaves
    /// every tab in state 1 with a dimmed label.
    /// </summary>
    public void SetCurrentTab( int iIndex )
    {
        for( int i = 0; i < m_Tabs.Length; ++i )
        {
            m_Tabs[i].SetState( 1 );
            Vector3 pos = m_Tabs[i].GetTransform().localPosition;
            // Z is reset here so that only the selected tab keeps the -1 offset applied at the
            // end.
            m_Tabs[i].GetTransform().localPosition = new Vector3( pos.x, pos.y , 0);

            m_Tabs[i].gameObject.SetActive( true );

            // disable all the "exclamation" buttons (the clan wars one should be the only one enabled anyway...)
            if(m_Tabs[i].GetComponentsInChildren<SpriteRoot>() != null)
            {
                SpriteRoot[] pRoot =  m_Tabs[i].GetComponentsInChildren<SpriteRoot>();
                for(int j = 0; j < pRoot.Length; j++)
                {
                    if(pRoot[j].gameObject.name.Contains("exclamation"))
                    {
                        pRoot[j].gameObject.SetActive( false );
                    }
                }
            }

            if(m_Tabs[i].GetComponentsInChildren<SpriteText>() != null)
            {
                // Only the first SpriteText found under the tab is coloured.
                SpriteText pText = m_Tabs[i].GetComponentInChildren<SpriteText>();
                if( iIndex != i )
                {
                    if(pText != null)
                        pText.SetColor(new Color(1, 1, 1, 0.25f));
                }
                else
                {
                    if(pText != null)
                        pText.SetColor(Defs.GUI_LIGHT_YELLOW_COLOR);
                }
            }
        }

        if( iIndex >= 0 && iIndex < m_Tabs.Length)
        {
            Vector3 pos = m_Tabs[iIndex].GetTransform().localPosition;
            m_Tabs[iIndex].SetState( 0 );
            m_Tabs[iIndex].GetTransform().localPosition = new Vector3(pos.x, pos.y , -1);
        }
    }   

    /// <summary>
    /// These getters return the serialized widgets as they are, so a field left unassigned in the
    /// inspector comes back null.
    /// </summary>
    public UIButton GetDonationButtonTarget()
    {
        return m_btnDonation;
    }

    public GameObject GetDonationTabTarget()
    {
        // Index 2 is the same tab that Start selects.
        if(m_Tabs[2] != null)
            return m_Tabs[2].gameObject;
        return null;
    }    

    public GameObject GetDonationRequirementsTarget()
    {
        return m_wpDonationReqs;
    }
    
    public GameObject GetLeagueMinVicTarget()
    {
        return m_pLeagueVics;
    }
    
    public GameObject GetLeagueMinSugarTarget()
    {
        return m_pLeagueSugar;
    }    

    public GameObject GetWarWageSugarTarget()
    {
        return m_pWarWagerSugarValue;
    }

    /// <summary>
    /// Widgets of one league row. SetLeagueInfos assigns m_imgLeagueIcon at runtime with a spawned
    /// icon, while the placeholder only supplies parent, position and size.
    /// </summary>
    [System.Serializable]
    internal class ClanLeagueInfo
    {
        [SerializeField]
        public SpriteText       m_lblMinVictories;

        [SerializeField]
        public SpriteText       m_lblLeagueName;

        [SerializeField]
        public SpriteText       m_lblSugarInfo;

        [SerializeField]
        public SpriteText       m_lblMaxClans;

        public ClanIcon         m_imgLeagueIcon;

        [SerializeField]
        public UISimpleSprite   m_imgLeaguePlaceHolder;

        /// <summary>
        /// Toggles the name label, the sugar label and the spawned icon; the min-victory and
        /// max-clan labels and the placeholder are left as they are.
        /// </summary>
        public void SetActive(bool bActive)
        {
            m_lblLeagueName.gameObject.SetActive(bActive);
            m_lblSugarInfo.gameObject.SetActive(bActive);
            m_imgLeagueIcon.gameObject.SetActive(bActive);
        }
    }
}
