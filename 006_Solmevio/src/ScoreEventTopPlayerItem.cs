/*
 * Displays one row of a score-event ranking list (rank, player or clan name, clan icon, event
 * points and rewards) and can be recycled by a pool. Setting Rank, EventPoints or Rewards stores
 * the number and writes its thousand-formatted text to the matching label, while Name and ClanName
 * live only in their labels. SetLayout switches the row between warlord and boss columns.
 * SetClanIcon swaps the spawned clan icon. A callback given to SetOnEnableCallback runs on the
 * next enable and is then dropped.
 */
using UnityEngine;


public class ScoreEventTopPlayerItem : UIListItemContainer, IPoolObject
{
    private IPool m_pool;
    
    [SerializeField] protected	SpriteText	m_lblRank;
    [SerializeField] protected	SpriteText	m_lblName;
    [SerializeField] protected	SpriteText	m_lblClanName;
    [SerializeField] protected	SpriteText	m_lblEventPoints;
    [SerializeField] protected	SpriteText	m_lblRewards;
    [SerializeField] protected 	UITiledSprite	m_imgBackground;
    [SerializeField] protected	SimpleSprite	m_imgClanIcon;	
    [SerializeField] protected 	UITiledSprite	m_imgSelectMe;
    [SerializeField] protected 	UITiledSprite	m_imgSeparator;
    [SerializeField] protected GameObject	m_gClanInfo;
    
    /// <summary>
    /// EventID and PlayerID are only stored for callers; no label shows them.
    /// </summary>
    protected int m_iEventID;
    protected int m_iPlayerID;
    protected int m_iRank;
    protected int m_iEventPoints;
	protected int m_iRewards;

    protected ClanIcon m_pClanIcon;
    /// <summary>
    /// Holds at most one command; each SetOnEnableCallback call replaces it, and it is cleared
    /// after it runs.
    /// </summary>
    protected CommonDefs.SimpleCommand m_callbackOnEnable;

    #region Pool Interface
    /// <summary>
    /// The pool hooks do nothing, so a reused row keeps its previous texts, icon, layout and
    /// highlight until callers set them again.
    /// </summary>
    public void OnSpawn()
    { 
    }

    public void OnDespawn()
    {
    }

    public void OnDespawnIn(float fTime)
    {
    }
    #endregion
    
    #region Properties

    public IPool PoolOwner
    {
        get { return m_pool;  }
        set { m_pool = value; }
    }

    #endregion

    #region MonoBehaviour

    private void Awake()
    {
        // Awake runs once per object, so a pooled row is not unhighlighted again when it is
        // reused.
        SetSelectMe(false);
    }

    private void OnEnable()
    {
        if (m_callbackOnEnable != null)
        {
            m_callbackOnEnable();
            // Clearing it makes the callback fire on the next enable only, not on every later one.
            m_callbackOnEnable = null;
        }
    }

    #endregion
    #region Access Method
    public int EventID
    {
        get { return m_iEventID; }
        set { m_iEventID = value; }
    }

    public int PlayerID
    {
        get { return m_iPlayerID; }
        set { m_iPlayerID = value;}
    }

    public int Rank
    {
        get { return m_iRank; }
        set 
        { 
            m_iRank = value ;
            m_lblRank.Text = UtilityScript.ThousandFormat(value);
            // The background follows rank parity: rank 4 gives state 0 and rank 5 gives state 1,
            // so neighbouring rows alternate.
            SetBackgroundColor(m_iRank);
        }
    }

    public string Name
    {
        get { return m_lblName.Text; }
        set { m_lblName.Text = value; }
    }

    public string ClanName
    {
        get { return m_lblClanName.Text; }
        set { m_lblClanName.Text = value; }
    }

    public int EventPoints
    {
        get { return m_iEventPoints; }
        set
        {
            m_iEventPoints = value;
            m_lblEventPoints.Text = UtilityScript.ThousandFormat(m_iEventPoints);
        }
    }
    public int Rewards
    {
        get { return m_iRewards; }
        set
        {
			m_iRewards = value;
			m_lblRewards.Text = UtilityScript.ThousandFormat(m_iRewards);
        }
    }

    public void SetBackgroundColor(int iRank)
    {
        if (iRank % 2 == 0)
        {
            m_imgBackground.SetState(0);
        }
        else
        {
            m_imgBackground.SetState(1);
        }
    }
    
    public void SetClanIcon(string sPath)
    {
        if (m_pClanIcon != null)
        {
            // Despawn the earlier icon first so repeated calls do not leave it behind under this
            // row.
            m_pClanIcon.Despawn();
        }
        m_pClanIcon = ClanIconFactory.GetInstance().SpawnClanIcon(1, sPath, m_imgClanIcon);
        MakeChild(m_pClanIcon.gameObject);
    }

    public void SetOnEnableCallback(CommonDefs.SimpleCommand callback)
    {
        m_callbackOnEnable = callback;
    }

    public void SetSelectMe(bool bSelect)
    {
        m_imgSelectMe.gameObject.SetActive(bSelect);
    }

    // warlord(boss)
    // Separator (Columns seperator) / Name ( with clan name ) / ClanIcon / ClanName
    // warlord columns
    // |    rank | Clan Icon| Clan name|          |  Total   ( event point )|   Reward     |
    // |    rank |          |          | Player's name       |  Total   ( event point )|   Reward     |

    public void SetLayout(GameEventsManager.EVENT_TYPE eType)
    {
        if (eType == GameEventsManager.EVENT_TYPE.WARLORD)
        {
            // Warlord rows list clans, so the player name and its separator are hidden and the
            // clan block shifts left into the freed column.
            m_imgSeparator.gameObject.SetActive(false);
            m_lblName.gameObject.SetActive(false);

            Vector3 vPos = m_gClanInfo.transform.localPosition;
            vPos.x = -95.24789f;
            m_gClanInfo.transform.localPosition = vPos;

            
        }
        else if (eType == GameEventsManager.EVENT_TYPE.BOSS)
        {
            // This undoes what the warlord branch hid; any other event type leaves whatever layout
            // the row last had.
            m_imgSeparator.gameObject.SetActive(true);
            m_lblName.gameObject.SetActive(true);

            Vector3 vPos = m_gClanInfo.transform.localPosition;
            vPos.x = -23.84922f;
            m_gClanInfo.transform.localPosition = vPos;            
        }
    }
    #endregion

}
