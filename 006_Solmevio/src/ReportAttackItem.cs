/*
 * Fills one row of an attack report list from a BattleLog. SetBattleLogInfo reads the log once and
 * parses its army JSON into an ArmyData. It then hands each piece to a small setter that writes a
 * label, a sprite state or the hero portrait, and most setters skip a widget that isn't assigned.
 * Start first turns the skill and troop templates into fixed rows of cloned icons; SetTroopsUsed
 * fills the troop row, and it also builds the row itself if Start hasn't yet. SetBattleLogInfo
 * stores the attacker and log ids, which the retrieve-resources and watch-replay handlers later
 * send to GameModeChanger, so those handlers depend on a log having been set first.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReportAttackItem : UIListItemContainer, IAutoReference
{
    /// <summary>
    /// Number of troop icon slots cloned from the template; SetTroopsUsed loops only over these
    /// slots, so army entries beyond five are never shown.
    /// </summary>
    private const int MAX_DISPLAY_UNITS = 5;

    [SerializeField] protected SpriteText m_labelPlayerName;

    // Player profile
    [SerializeField] protected SimpleSprite m_imgPlayerClan;
    [SerializeField] protected SpriteText m_labelPlayerClan;
    [SerializeField] protected SpriteText m_labelPlayerTrophyAmount;
    [SerializeField] protected UISimpleSprite m_imgPlayerWar;
    [SerializeField] protected MeshRenderer m_imgHeroUsed;
    [SerializeField] protected SpriteText m_lblHeroLevel;

    // Battle stuff
    [SerializeField] protected UISimpleSprite m_imgSkillUsedTemplate;
    /// <summary>
    /// Filled by CreateSkillIcons with four clones of the template; it stays null until that runs
    /// in play mode.
    /// </summary>
    protected UISimpleSprite[] m_vImgSkillUsed;
    [SerializeField] protected SpriteText m_labelTimeOccurred;

    [SerializeField] protected TroopsIcon m_pTroopUsedTemplate;
    /// <summary>
    /// Troop slots cloned from m_pTroopUsedTemplate; null until CreateTroopIcons runs in play mode,
    /// and SetTroopsUsed reads its length to decide how many entries to request and show.
    /// </summary>
    protected TroopsIcon[] m_vTroopsUsed;
    [SerializeField] protected UISimpleSprite m_imgMedal;
    [SerializeField] protected SpriteText m_labelBaseDamage;
    [SerializeField] protected UISimpleSprite m_imgVictoryState;
    [SerializeField] protected SpriteText m_labelVictoryState;
    [SerializeField] protected SpriteText m_labelTrophyAmount;
    [SerializeField] protected SpriteText m_labelStolenThorium;
    [SerializeField] protected SpriteText m_labelStolenNano;

    [SerializeField] protected GameObject m_heroStuff;
    [SerializeField] protected UIButton m_btnRetrieveRes;
    [SerializeField] protected UIButton m_btnWatchReplay;
    [SerializeField] protected Transform m_tTutorialToPoint;

    [SerializeField] protected UIButton m_btnClanDetail;
    /// <summary>
    /// Clan opened by the clan detail button. It changes only through ClanId, since
    /// SetBattleLogInfo doesn't assign it, and while it is 0 a press does nothing.
    /// </summary>
    private int m_iClanId = 0;
    public int ClanId { get { return m_iClanId; } set { m_iClanId = value; } }

    /// <summary>
    /// Kept from the last BattleLog: DoRevenge sends the attacker id and log id, and
    /// OnClickWatchReplay sends the log id.
    /// </summary>
    private int m_iAttackerId = 0;
    private int m_iDefenderId = 0;
    private int m_iLogId = 0;

    /// <summary>
    /// Step along x between cloned icons in local units; clone i sits i times this offset from the
    /// template, so the four skill icons land at x offsets 0, 21, 42 and 63.
    /// </summary>
    private readonly static Vector3 m_vSKILL_DISTANCE = new Vector3( 21.0f, 0.0f, 0.0f );
    private readonly static Vector3 m_vTROOP_DISTANCE = new Vector3( 21.0f, 0.0f, 0.0f );

    private List<SkillIcon> m_lSkillIcons = null;
    private string m_sEveryPlayReplayURL;
    
    protected override void Awake()
    {
        base.Awake();
        
        // Clan button presses are routed to OnClickClanDetail, wired once here.
        m_btnClanDetail.SetInputDelegate(OnClickClanDetail);
    }

    public override void Start() 
    {
        // Icons are cloned before the base Start runs. Each Create method destroys its template
        // afterwards, so any later call returns at its null check.
        CreateSkillIcons();
        CreateTroopIcons();
        base.Start();
    }
    
    protected void CreateSkillIcons()
    {
        if (m_imgSkillUsedTemplate == null)
        {
            return;
        }

        // In edit mode nothing is cloned: the template stays in place and m_vImgSkillUsed stays
        // null.
        if (!Application.isPlaying)
        {
            return;
        }
        // Fixed count of skill slots, unlike the troop row, which uses MAX_DISPLAY_UNITS.
        int iCount = 4;
        
        m_vImgSkillUsed = new UISimpleSprite[ iCount ];
        Transform tFristTransform = m_imgSkillUsedTemplate.transform;
        for ( int i = 0; i < m_vImgSkillUsed.Length; ++i )
        {
            GameObject pGameObject = GameObject.Instantiate( m_imgSkillUsedTemplate.gameObject ) as GameObject;
            UISimpleSprite pSprite = pGameObject.GetComponent<UISimpleSprite>();
            Transform pTransform = pGameObject.transform;
            
            // The clone shares the template's parent, so its localPosition is measured in the same
            // space as the template's.
            pTransform.parent = tFristTransform.parent;
            Vector3 vPosition = tFristTransform.localPosition + (m_vSKILL_DISTANCE * i);
            pTransform.localPosition = vPosition;

            m_vImgSkillUsed[ i ] = pSprite;
        }
        // The template is destroyed and the field cleared, which is what makes a second call
        // return at the null check.
        GameObject.Destroy( m_imgSkillUsedTemplate.gameObject );
        m_imgSkillUsedTemplate = null;
    }

    protected void CreateTroopIcons()
    {
        if ( m_pTroopUsedTemplate == null )
        {
            return;
        }

        if (!Application.isPlaying)
        {
            return;
        }

        // Five slots, placed at x offsets 0, 21, 42, 63 and 84 from the template.
        m_vTroopsUsed = new TroopsIcon[ MAX_DISPLAY_UNITS ];
        Transform tFristTransform = m_pTroopUsedTemplate.transform;
        for ( int i = 0; i < m_vTroopsUsed.Length; ++i )
        {
            GameObject pGameObject = GameObject.Instantiate( m_pTroopUsedTemplate.gameObject ) as GameObject;
            TroopsIcon pSprite = pGameObject.GetComponent<TroopsIcon>();
            Transform pTransform = pGameObject.transform;

            pTransform.parent = tFristTransform.parent;
            Vector3 vPosition = tFristTransform.localPosition + (m_vTROOP_DISTANCE * i);
            pTransform.localPosition = vPosition;

            m_vTroopsUsed[ i ] = pSprite;
        }
        // SetTroopsUsed calls this again for each log, so clearing the template is what keeps
        // those calls from cloning a second row.
        GameObject.Destroy( m_pTroopUsedTemplate.gameObject );
        m_pTroopUsedTemplate = null;
    }

    public void SetAttackerName( string sName )
    {
        if ( m_labelPlayerName != null )
        {
            m_labelPlayerName.Text = sName;
        }
    }

    public void SetAttackerClanImage( string sPath )
    {
        if (m_imgPlayerClan != null)
        {
            // Spawns a separate clan icon that takes the placeholder's place. If the factory
            // returns null, nothing changes and the placeholder keeps its state.
            ClanIcon clanIcon = ClanIconFactory.GetInstance().SpawnClanIcon(1, sPath);
            if(clanIcon != null)
            {
                clanIcon.Start();
                // The placeholder is switched on while its parent, position and size are copied to
                // the spawned icon. It is then hidden, so only the spawned icon shows.
                m_imgPlayerClan.gameObject.SetActive(true);
                clanIcon.transform.parent = m_imgPlayerClan.transform.parent;
                clanIcon.transform.localScale = Vector3.one;
                clanIcon.transform.localPosition = m_imgPlayerClan.transform.localPosition;
                clanIcon.SetSize(m_imgPlayerClan.GetSize());
                m_imgPlayerClan.gameObject.SetActive(false);
                MakeChild(clanIcon.gameObject);
            }
        }
    }

    public void SetAttackerClanName( string sName )
    {
        if ( m_labelPlayerClan != null )
        {
            m_labelPlayerClan.Text = sName;
        }
    }

    public void SetAttackerTrophyAmount( int iAmount )
    {
        if ( m_labelPlayerTrophyAmount != null )
        {
            m_labelPlayerTrophyAmount.Text = UtilityScript.ThousandFormat( iAmount, false );
        }
    }

    public void SetAttackerAtWar( bool bWar )
    {
        if ( m_imgPlayerWar != null )
        {
            if ( bWar )
            {
                m_imgPlayerWar.gameObject.SetActive( true );
            }
            else
            {
                m_imgPlayerWar.gameObject.SetActive( false );
            }
        }
    }

    public void SetAttackerHeroType( HeroType eType, AvailableSkin eSkin )
    {
        if ( m_imgHeroUsed != null )
        {
            // HERO_NONE hides the portrait; any other type loads a portrait texture for that type
            // and skin.
            if ( eType == HeroType.HERO_NONE )
            {
                m_imgHeroUsed.gameObject.SetActive( false );
            }
            else
            {
                Texture2D pTexture = DorvenexUtility.GetTextureForHeroPortrait(eType, eSkin);
                if ( pTexture )
                {
                    m_imgHeroUsed.gameObject.SetActive(true);
                    // The texture goes on the renderer's material and also, when present, on a
                    // SimpleSprite on the same object, which is then unhidden.
                    m_imgHeroUsed.material.SetTexture("_MainTex", pTexture);

                    SimpleSprite pSprite = m_imgHeroUsed.GetComponent<SimpleSprite>();
                    if ( pSprite )
                    {
                        pSprite.SetTexture(pTexture);
                        pSprite.Hide(false);
                    }
                }
                else
                {
                    // A missing texture is only logged, and the portrait keeps whatever state and
                    // texture it had before.
                    Debug.LogError("deu erro na hora de carregar a imagem... eType["+eType+"] eSkin["+eSkin+"]");
                }
            }
        }
    }

    public void SetTime( long iTickDif )
    {
        if ( m_labelTimeOccurred != null )
        {
            // Text 55 is a template whose <TimePast> placeholder is replaced with the formatted
            // tick difference.
            m_labelTimeOccurred.Text = Lokaki.GetText(55).Replace("<TimePast>", DorvenexUtility.ToDateFormat(iTickDif));
        }
    }

    public void SetTroopsUsed( ArmyData pArmy )
    {
        // Builds the troop slots if Start hasn't yet; after the first build the template is null
        // and this returns at once.
        CreateTroopIcons();

        // Only UnityType.Enemy entries are shown. With three entries returned, slots 0 to 2 are
        // activated and filled and slots 3 and 4 are hidden.
        ArmyData pEnemyArmy = pArmy.FilterTypes(UnityType.Enemy);
        ArmyData.ArmyInfo[] vEnemyArmyInfo = pEnemyArmy.GetAllArmy(m_vTroopsUsed.Length, true);
        
        for (int i = 0; i < m_vTroopsUsed.Length; i++)
        {
            if (i < vEnemyArmyInfo.Length)
            {
                m_vTroopsUsed[i].gameObject.SetActive(true);
                m_vTroopsUsed[i].SetArmyInfo(vEnemyArmyInfo[i]);
            }
            else
            {
                m_vTroopsUsed[i].gameObject.SetActive(false);
            }
        }
    }
    
    private void SetHeroLevel(ArmyData pArmy)
    {
        // Takes the first hero entry in the army; with no hero the label shows level 1.
        ArmyData.ArmyInfo pHeroInfo = GetHeroInfo( pArmy.GetAllArmy(0, false) );
        if ( pHeroInfo != null )
        {
            // Text 1118 has a <Level> placeholder, and the hero level is cast to int before
            // ToLevelFormat.
            m_lblHeroLevel.Text = Lokaki.GetText(1118).Replace("<Level>", DorvenexUtility.ToLevelFormat((int)pHeroInfo.m_iLevel));
        }
        else
        {
            m_lblHeroLevel.Text = Lokaki.GetText(1118).Replace("<Level>", "1");
        }
    }

    /// <summary>
    /// Linear scan that returns the first ENEMY_HERO entry, or null when there is none or the array
    /// is empty.
    /// </summary>
    private ArmyData.ArmyInfo GetHeroInfo( ArmyData.ArmyInfo[] vArmy )
    {
        for ( int i = 0; i < vArmy.Length; ++i )
        {
            if ( vArmy[i].m_eUnitType == EnemyType.ENEMY_HERO )
            {
                return vArmy[i];
            }
        }
        return null;
    }
    
    public void SetStarsCount( int iAmount )
    {
        if ( m_imgMedal != null )
        {
            // A negative star count leaves the medal in its previous state; 0 and up is used
            // directly as the medal's sprite state.
            if ( iAmount >= 0 )
            {
                m_imgMedal.SetState( iAmount );
            }
        }
    }

    public void SetBaseDamage( float fPercentage )
    {
        if ( m_labelBaseDamage != null )
        {
            // The 0% format multiplies by 100 and rounds, so 0.456 shows as 46% and 1 as 100%.
            m_labelBaseDamage.Text = fPercentage.ToString("0%");
        }
    }

    public void SetBaseDestroyed( bool bDestroyed )
    {
        if ( m_imgVictoryState != null )
        {
            // State 0 means the base was destroyed, state 1 that it wasn't.
            if ( bDestroyed )
            {
                m_imgVictoryState.SetState( 0 );
            }
            else
            {
                m_imgVictoryState.SetState( 1 );
            }
        }

        // Color and text change only when both labels exist. The trophy label takes the same color
        // as the victory text: light red with text 54 when destroyed, light yellow with text 53
        // otherwise.
        if ( m_labelVictoryState != null && m_labelTrophyAmount != null )
        {
            Color pColor;
            if ( bDestroyed )
            {
                pColor = Defs.GUI_LIGHT_RED_COLOR;
                m_labelVictoryState.Text = Lokaki.GetText(54);
            }
            else
            {
                pColor = Defs.GUI_LIGHT_YELLOW_COLOR;
                m_labelVictoryState.Text = Lokaki.GetText(53);
            }
        
            m_labelVictoryState.SetColor( pColor );
            m_labelTrophyAmount.SetColor( pColor );
        }
    }
    
    public void SetTrophyAmount( int iAmount )
    {
        if ( m_labelTrophyAmount != null )
        {
            // The sign is flipped before formatting, and +#;-#;00 puts an explicit sign on each
            // side: 12 shows as -12, -5 as +5, and 0 as 00.
            iAmount = -iAmount;
            m_labelTrophyAmount.Text = iAmount.ToString("+#;-#;00");
        }
    }

    public void SetThoriumAmount( int iAmount )
    {
        if ( m_labelStolenThorium != null )
        {
            // Stolen amounts are negated before formatting, so 1500 is passed to ThousandFormat as
            // -1500.
            m_labelStolenThorium.Text = UtilityScript.ThousandFormat(-iAmount, false);
        }
    }
    
    public void SetNanoAmount( int iAmount )
    {
        if ( m_labelStolenNano != null )
        {
            m_labelStolenNano.Text = UtilityScript.ThousandFormat(-iAmount, false);
        }
    }

    /// <summary>
    /// A null log returns at once and leaves every widget as it was.
    /// </summary>
    public void SetBattleLogInfo( BattleLog pBattleLog )
    {
        if ( pBattleLog == null )
        {
            return;
        }
        SetAttackerName( pBattleLog.GetPlayerInfo().GetName() );
        SetAttackerTrophyAmount( pBattleLog.GetPlayerInfo().GetTrophies() );
        SetAttackerAtWar(pBattleLog.IsWarAttack());
        SetTime( DorvenexUtility.SecondsToTick( pBattleLog.GetSecondsPast() ) );
        
        // The army JSON is parsed once here and shared by the troop row, the hero level and the
        // hero skin lookup below.
        ArmyData pArmy = new ArmyData();
        pArmy.FromJson( pBattleLog.GetArmy() );
        
        SetTroopsUsed( pArmy );
        SetHeroLevel( pArmy );

        SetStarsCount( pBattleLog.GetStars() );

        SetBaseDamage( pBattleLog.GetDamagedPercentage() );
        SetBaseDestroyed( pBattleLog.IsAttackerWon() );
        
        SetTrophyAmount( pBattleLog.GetTrophy() );
        
        SetThoriumAmount( pBattleLog.GetStolenThoriumTotal() );
        SetNanoAmount( pBattleLog.GetStolenNanoTotal() );
        
        // The skin comes from the army's hero entry when there is one, and a missing entry or a
        // negative skin value falls back to Default. The hero type itself comes from the log, not
        // from the army.
        AvailableSkin eHeroSkin = AvailableSkin.Default;
        if (pArmy.GetArmyInfo(EnemyType.ENEMY_HERO, -1) != null)
            eHeroSkin = pArmy.GetArmyInfo(EnemyType.ENEMY_HERO, -1).m_eSkinType;
        eHeroSkin = (eHeroSkin < 0) ? AvailableSkin.Default : eHeroSkin;
        SetAttackerHeroType( pBattleLog.GetHeroType(), eHeroSkin );
        
        m_iAttackerId = pBattleLog.GetAttackerPlayerId();
        m_iDefenderId = pBattleLog.GetDefenderPlayerId();
        m_iLogId = pBattleLog.GetId();
        // Clan image and name use the player info's clan id, while the clan button below uses the
        // log's attacker clan id. With no clan, the label is cleared and the placeholder image
        // hidden.
        if (pBattleLog.GetPlayerInfo().GetClanId() > 0)
        {
            SetAttackerClanImage(pBattleLog.GetPlayerInfo().GetClanLogoPath());
            SetAttackerClanName(pBattleLog.GetPlayerInfo().GetClanName());
        }
        else
        {
            m_labelPlayerClan.Text = string.Empty;
            m_imgPlayerClan.gameObject.SetActive(false);
        }

        if (pBattleLog.GetAttackerClanId() > 0)
        {
            m_btnClanDetail.gameObject.SetActive(true);
        }
        else
        {
            m_btnClanDetail.gameObject.SetActive(false);
        }

        // War attacks, logs already revenged and lost attacks all hide the retrieve button.
        SetRetrieveResourcesBtn(pBattleLog.IsWarAttack(), pBattleLog.HasRevenged(), pBattleLog.IsAttackerWon());
        if (m_btnWatchReplay != null)
        {
            bool isReplayEnabled = false;
            // Replays need the server definitions; when they are absent, isReplayEnabled stays
            // false and the button is hidden.
            if (WebServiceHandler.GetInstance().m_ServerDefs != null)
                isReplayEnabled = WebServiceHandler.GetInstance().m_ServerDefs.IsReplayEnabledWatch();
            this.m_btnWatchReplay.gameObject.SetActive(isReplayEnabled);
            if (isReplayEnabled)
            {
                // The button is shown whenever replays are enabled, but only a replay dir equal to
                // native.v3 makes it clickable; any other value leaves it visible but disabled.
                if (pBattleLog.GetReplayDir() == "native.v3")
                    m_btnWatchReplay.SetControlEnabled(true);
                else
                    m_btnWatchReplay.SetControlEnabled(false);
            }
        }
    }
    
    public Transform GetTutorialToPoint()
    {
        return m_tTutorialToPoint;
    }

    public Transform GetRevengeTutorialPoint()
    {
        // The revenge tutorial pointer targets the retrieve-resources button.
        return m_btnRetrieveRes.transform;
    }

    private void OnClickClanDetail(ref POINTER_INFO ptr)
    {
        // Only press events act, and only with a positive ClanId; nothing happens if the popup
        // lookup returns null.
        if (ptr.evt == Defs.GUI_PRESS_EVENT && m_iClanId > 0)
        {
            ClanDetailsPopup popup = UIPopupManager.GetPopup<ClanDetailsPopup>(false);
            if (popup != null)
            {
                VelsaniaAudioList.GetInstance().Play("Click_Positive");
                popup.Open(m_iClanId);
            }
        }
    }

    private void SetRetrieveResourcesBtn(bool bIsWar, bool bHasRetrieved, bool bAttackerWon)
    {
        if (m_btnRetrieveRes != null)
        {
            // Visible only for a non-war attack that the attacker won and that hasn't been
            // retrieved. For example, a won, non-war, unretrieved log shows the button, while any
            // retrieved log hides it. Because visibility already requires !bHasRetrieved, the
            // button is enabled whenever it is visible.
            m_btnRetrieveRes.gameObject.SetActive(!bIsWar && !bHasRetrieved && bAttackerWon);
            m_btnRetrieveRes.SetControlEnabled(!bHasRetrieved);
        }
    }
    

    public void OnClickRetrieveResources()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");

        GetColdRevenge();
    }

    protected void OnClickWatchReplay()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
        // The trophy count for the event is read back from the label text with ToInt(0), and
        // ClanId > 0 is passed as the clan flag.
        EventsHelper.OnPlayReplay("Report", m_labelPlayerTrophyAmount.Text.ToInt(0), (ClanId > 0));
        GameModeChanger.GetInstance().LoadReplay(m_iLogId);
    }

    private void GetColdRevenge()
    {
        // When the tired check returns true, DoRevenge isn't called here and is instead handed to
        // the check as a command; otherwise the revenge starts at once.
        if (DorvenexUtility.IsCurrentHeroTired(new CommonDefs.SimpleCommand(DoRevenge)))
            return;
        DoRevenge();
    }
    protected void DoRevenge()
    {
        // Uses the ids stored by SetBattleLogInfo; before any log is set, both are 0.
        GameModeChanger.GetInstance().RetrieveResources(m_iAttackerId, m_iLogId);
    }
    
    private void CancelRevengeCowardly()
    {
    }

    #region IAutoReference

    /// <summary>
    /// Editor scan hooks from IAutoReference; this item does nothing on them.
    /// </summary>
    public void EditorOnScanStart(bool bInverse) { return; }
    public void EditorOnScan(bool bInverse) { return; }

    /// <summary>
    /// Explicit interface members that forward to the component's own gameObject and name.
    /// </summary>
    GameObject IAutoReference.gameObject { get { return this.gameObject; } }
    string IAutoReference.name { get { return this.name; } }

    #endregion
}
