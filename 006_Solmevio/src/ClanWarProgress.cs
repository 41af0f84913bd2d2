/*
 * Drives a two-sided clan war board. SetDatas fills each side's name, icon and sugar amount, and
 * every amount change recomputes the shared progress bar, its divider and both percentage labels
 * from the two stored totals. The end-time countdown starts only after RunTime creates the timing
 * checker. From then on, Update asks that checker whether to tick, and each tick subtracts the
 * server time elapsed since the last tick from the remaining seconds and redraws the label.
 */
using UnityEngine;

/// <summary>
/// Description : 聯盟競爭顯示板
/// </summary>

public class ClanWarProgress : MonoBehaviour 
{
    #region Variables
    [SerializeField]
    private SpriteText                 m_lblPlayerWarSugarAmount        = null;

    [SerializeField]
    private SpriteText                 m_lblEnemyWarSugarAmount     = null;

    [SerializeField]
    private SpriteText                 m_lblPlayerClanName         = null;

    [SerializeField]
    private SpriteText                 m_lblEnemyClanName           = null;

    [SerializeField]
    private SimpleSprite                 m_imgPlayerClanIcon         = null;

    [SerializeField]
    private SimpleSprite                 m_imgEnemyClanIcon           = null;

    [SerializeField]
    private UIProgressBar               m_pWarProgressBar           = null;

    [SerializeField]
    private SpriteText                 m_lblWarEndTime              = null;

    [SerializeField]
    private UISimpleSprite               m_imgWarProgressDivider     = null;

    [SerializeField]
    private SpriteText                 m_lblPlayerProgressPercent  = null;

    [SerializeField]
    private SpriteText                 m_lblEnemyProgressPercent    = null;

    [SerializeField]
    private UISimpleSprite               m_PlayerClanGlowBg          = null;

    [SerializeField]
    private UISimpleSprite              m_EnemyClanGlowBg           = null;

    [SerializeField]
    private GameObject                  m_gWarEndClock               = null;


    /// <summary>
    /// Last clamped amounts for each side. SetWarProgress reads both, so each setter stores its
    /// value before recomputing the bar.
    /// </summary>
    protected int                       m_iPlayerWarSugarAmount      = 0;
    protected int                       m_iEnemyWarSugarAmount       = 0;
    protected ClanIcon                  m_pPlayerClanIcon           = null;
    protected ClanIcon                  m_pEnemyClanIcon             = null;

    /// <summary>
    /// Remaining seconds shown on the clock. SetWarEndTime only ever stores positive values here,
    /// so this holds the last positive remainder.
    /// </summary>
    protected long                      m_lWarEndSeconds            = 0;
    protected bool                      m_bIsTimeRunning            = false;
    /// <summary>
    /// Server time of the previous countdown tick, used to measure the time elapsed between ticks.
    /// </summary>
    protected long                      m_lLastUpdate               = 0;       
    protected VelsaniaTimingChecker          m_timingChecker;
    #endregion

    #region Internal Function
    //***************************
    // LifeTime
    //***************************
    void Update( )
    {
        // Null until RunTime runs and again after Destroy, so no countdown work happens in those
        // periods.
        if( m_timingChecker == null )
            return;

        // Skips the tick on frames where the checker's MayEndFrame(true) returns false, so the
        // label is not redrawn every frame.
        if( !m_timingChecker.MayEndFrame( true ) )
            return;

        UpdateEndWarTime( );
    }

    void OnDestroy( )
    {
        // Releases the spawned icon objects when the board goes away.
        if( m_pPlayerClanIcon != null )
            m_pPlayerClanIcon.Despawn( );

        m_pPlayerClanIcon = null;

        if( m_pEnemyClanIcon != null )
            m_pEnemyClanIcon.Delete( );

        m_pEnemyClanIcon = null;

        m_imgPlayerClanIcon = null;
        m_imgEnemyClanIcon = null;
        m_pWarProgressBar = null;
        m_imgWarProgressDivider = null;
        m_PlayerClanGlowBg = null;
        m_EnemyClanGlowBg = null;
    }

    //***************************
    // Set
    //***************************
    void SetPlayerWarSugarAmount( int iAmount )
    {
        // Negative amounts are clamped to zero, so neither side contributes a negative value to
        // the total used by SetWarProgress.
        if( iAmount< 0 )
            iAmount = 0;

        m_iPlayerWarSugarAmount = iAmount;
        m_lblPlayerWarSugarAmount.Text = UtilityScript.ThousandFormat( (long)iAmount, false );

        // Recomputed on every amount change so that the bar and labels reflect the current pair of
        // amounts.
        SetWarProgress( );
    }
    void SetPlayerClanName( string sName )
    {
        m_lblPlayerClanName.Text = sName;
    }

    void SetPlayerClanIcon( string sPath )
    {
        // Any earlier icon is despawned before a new one is spawned into the same sprite, so
        // repeated SetDatas calls do not stack icons.
        if( m_pPlayerClanIcon != null )
            m_pPlayerClanIcon.Despawn( );

        m_pPlayerClanIcon = ClanIconFactory.GetInstance( ).SpawnClanIcon( 1, sPath, m_imgPlayerClanIcon );
    }

    void SetEnemyWarSugarAmount( int iAmount )
    {
        if( iAmount< 0 )
            iAmount = 0;

        m_iEnemyWarSugarAmount = iAmount;
        m_lblEnemyWarSugarAmount.Text = UtilityScript.ThousandFormat( (long)iAmount, false );

        SetWarProgress( );
    }
    void SetEnemyClanName( string sName )
    {
        m_lblEnemyClanName.Text = sName;
    }

    void SetEnemyClanIcon( string sPath )
    {
        if( m_pEnemyClanIcon != null )
            m_pEnemyClanIcon.Despawn( );

        m_pEnemyClanIcon = ClanIconFactory.GetInstance( ).SpawnClanIcon( 1, sPath, m_imgEnemyClanIcon );
    }

    void SetWarEndTime( long lSeconds )
    {
        // If the label or the clock is unassigned, nothing is updated, including the stored
        // remaining seconds.
        if( m_lblWarEndTime != null && m_gWarEndClock != null )        
        {
            // A positive value is stored and formatted for display. Zero or less clears the text
            // and hides the clock without changing the stored remainder.
            if( lSeconds > 0 )
            {
                m_lWarEndSeconds = lSeconds;
                m_lblWarEndTime.Text = DorvenexUtility.PutSpaceBetweenDate( DorvenexUtility.GroupsTimeFormat( DorvenexUtility.ToDateFormat( DorvenexUtility.SecondsToTick(lSeconds), false, 0, false ), 2 ) );
            }
            else
            {
                m_lblWarEndTime.Text = string.Empty;
                m_gWarEndClock.SetActive( false );
            }
        }
    }

    int GetWarTotalSugar( )
    {
        return m_iPlayerWarSugarAmount + m_iEnemyWarSugarAmount;
    }

    /// <summary>
    /// Set the bar. 
    /// SmallNum float value betw 0~1.
    /// </summary>
    void SetWarProgress( )
    {
        int iWarTotalSugar = GetWarTotalSugar(); 

        // This is the player's share of the total. For example, 300 against 100 gives 300 / 400 =
        // 0.75. When both sides are zero, the bar is set to 0.5 instead of dividing by zero.
        m_pWarProgressBar.Value = iWarTotalSugar > 0 ? (float)m_iPlayerWarSugarAmount / (float)iWarTotalSugar : 0.5f;

        Vector3 vPos = m_imgWarProgressDivider.transform.localPosition;
        // The divider position is measured from the bar's centre. With a width of 200 and a value
        // of 0.75, the divider moves to 150 - 100 = 50, and at 0.5 it sits at 0.
        vPos.x = ( m_pWarProgressBar.GetWidth() * m_pWarProgressBar.Value ) - ( m_pWarProgressBar.GetWidth() * 0.5f );
        m_imgWarProgressDivider.transform.localPosition = vPos;

        // The "0%" format multiplies by 100 and rounds, so 0.75 shows as 75%, and the enemy label
        // gets the complement, 25%.
        m_lblPlayerProgressPercent.Text = m_pWarProgressBar.Value.ToString( "0%" );
        m_lblEnemyProgressPercent.Text = ((float)(1.0f - m_pWarProgressBar.Value)).ToString( "0%" );
    }
    #endregion

    #region Get
    /// <summary>
    /// Returns the clock object that RunTime shows and the countdown hides.
    /// </summary>
    public GameObject GetClockParent( )
    {
        return m_gWarEndClock;
    }
    #endregion

    #region External Function
    public void SetDatas( ClanWarProgressDatas datas )
    {
        // Player values are set before enemy values, so the first SetWarProgress runs with the
        // previous enemy amount. The second call, made after the enemy amount is set, leaves the
        // bar matching both new amounts.
        SetPlayerClanName( datas.PlayerClanName );
        SetPlayerClanIcon( datas.PlayerClanIconPath );
        SetPlayerWarSugarAmount( datas.PlayerWarSugarAmount );        

        SetEnemyClanName( datas.EnemyClanName );
        SetEnemyClanIcon( datas.EnemyClanIconPath );
        SetEnemyWarSugarAmount( datas.EnemyWarSugarAmount );    

        // Only sets the starting value; the countdown itself begins when RunTime is called.
        SetWarEndTime( datas.WarEndTime );
    }
        
    /// <summary>
    /// How to show. 0. show all 1. show player 2. show enemy 3. show nothing.
    /// </summary>
    /// <param name="iHowToShow">I how to show.</param>
    public void ShowGlows( int iHowToShow )
    {
        // Going by the branches: 0 shows the player glow and hides the enemy glow, 1 hides the
        // player glow and shows the enemy glow, 2 shows both, and 3 hides both. Any other value
        // leaves both glows unchanged.
        if( iHowToShow == 1 || iHowToShow == 3)
        {
            if( m_PlayerClanGlowBg != null )
                m_PlayerClanGlowBg.gameObject.SetActive( false );
        }
        else if( iHowToShow == 0 || iHowToShow == 2 )
        {
            if( m_PlayerClanGlowBg != null )
                m_PlayerClanGlowBg.gameObject.SetActive( true );
        }

        if( iHowToShow == 0 || iHowToShow == 3 )
        {
            if( m_EnemyClanGlowBg != null )
                m_EnemyClanGlowBg.gameObject.SetActive( false );
        }
        else if( iHowToShow == 1 || iHowToShow == 2 )
        {
            if( m_EnemyClanGlowBg != null )
                m_EnemyClanGlowBg.gameObject.SetActive( true );
        }
    }

    /// <summary>
    /// Runs the time.
    /// </summary>
    public void RunTime( )
    {
        m_bIsTimeRunning = true;

        if( m_gWarEndClock != null )        
            m_gWarEndClock.SetActive( true );

        // A new checker is created on every call, replacing any earlier one. The last-tick time is
        // also reset, so elapsed time is measured from this call.
        m_timingChecker = new VelsaniaTimingChecker( 10 );
        m_timingChecker.SetDelayRate( 1f );

        m_lLastUpdate = DorvenexUtility.GetServerTime( );
    }

    /// <summary>
    /// Stops the time.
    /// </summary>
    public void StopTime( )
    {
        // Only clears the flag. Update still calls UpdateEndWarTime, which then does nothing until
        // RunTime sets the flag again.
        m_bIsTimeRunning = false;
    }

    public void Destroy( )
    {
        // Clearing the checker stops Update from reaching the countdown; it does not destroy the
        // GameObject.
        m_timingChecker = null;
    }

    /// <summary>
    /// Updates the end war time.
    /// </summary>
    void UpdateEndWarTime( )
    {
        if( m_bIsTimeRunning )
        {
            if( m_lWarEndSeconds > 0 )
            {
                // The server time elapsed since the last tick is converted with TicksToSeconds and
                // subtracted. For example, 3600 remaining with one second elapsed redraws 3599.
                // The tick time is then moved forward so the same interval is not subtracted
                // twice.
                SetWarEndTime( m_lWarEndSeconds - DorvenexUtility.TicksToSeconds( DorvenexUtility.GetServerTime() - m_lLastUpdate ) );
                m_lLastUpdate = DorvenexUtility.GetServerTime( );
            }
            else
            {
                // Reached only when no positive end time has been stored, because SetWarEndTime
                // stores nothing but positive values.
                StopTime( );
                
                if( m_gWarEndClock != null )        
                    m_gWarEndClock.SetActive( false );
            }
        }
    }
    #endregion
}
