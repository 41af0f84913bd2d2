/*
 * Shows one clan's row in the clan war league search list and is reused through an object pool.
 * SetDatas copies a clan record into fields and labels and derives the row's war status. The
 * status comes from the active and ready flags and from the server's minimum member count. Callers
 * then set the list position and click handler separately. Pool callbacks reset the row's position
 * and pending enable callback, and return the spawned clan icon to its factory on despawn.
 */
using UnityEngine;

public class ClanWarLeagueSearchItem : UIListItemContainer, IPoolObject
{
    /// <summary>
    /// Row states; each one picks which of the war-ready sprite or the status label is shown.
    /// </summary>
    public enum Status
    {
        GATHERING_SUGAR = 0,
        WAR_READY = 1,
        REQUEST_SENT = 2,
        NOT_ENOUGH_MEMBERS = 3,
        AT_WAR = 4
    }

    [SerializeField]
    private SpriteText m_lblPosition;

    [SerializeField]
    private UISimpleSprite m_imgClanIcon;

    [SerializeField]
    private SpriteText m_lblClanName;

    [SerializeField]
    private SpriteText m_lblSugar;

    [SerializeField]
    private SpriteText m_lblRank;

    [SerializeField]
    private UISimpleSprite m_imgWarReady;

    [SerializeField]
    private SpriteText m_lblGatheringSugar;

    [SerializeField]
    private UITiledSprite m_imgMyselfSelector;

    [SerializeField]
    private UITiledSprite m_imgBackground;

    [SerializeField]
    private UITiledSprite m_imgSelector;

    /// <summary>
    /// Icon spawned from ClanIconFactory and placed over the m_imgClanIcon placeholder; this row
    /// owns it until it is despawned or replaced.
    /// </summary>
    private ClanIcon m_pClanIcon;

    private int m_iClanID;

    private int m_iPosition;

    private bool m_bWarReady;

    private bool m_bAtWar;

    private int m_iMembersAmount;

    /// <summary>
    /// Run once on the next OnEnable and then cleared; spawn and despawn also clear it so a reused
    /// row never runs a stale callback.
    /// </summary>
    private CommonDefs.SimpleCommand m_dCallbackOnEnable;

    /// <summary>
    /// Pool that spawned this row, kept for the IPoolObject contract.
    /// </summary>
    private IPool m_pool;

    public int ClanID
    {
        get
        {
            return this.m_iClanID;
        }
    }

    public int Position
    {
        get
        {
            return this.m_iPosition;
        }
    }

    public bool IsWarReady
    {
        get
        {
            return this.m_bWarReady;
        }
    }

    public bool IsAtWar
    {
        get
        {
            return this.m_bAtWar;
        }
    }

    public IPool PoolOwner
    {
        get
        {
            return this.m_pool;
        }
        set
        {
            this.m_pool = value;
        }
    }

    /// <summary>
    /// Position is not part of the record, so SetPosition must be called separately after this.
    /// </summary>
    public void SetDatas(LeagueClanDatas pDatas)
    {
        this.m_iClanID = pDatas.ClanID;
        this.m_bWarReady = pDatas.WarReady;
        this.m_bAtWar = pDatas.WarActive;
        this.m_iMembersAmount = pDatas.MembersAmount;
        this.SetClanName(pDatas.ClanName);
        this.SetClanIcon(pDatas.ClanLogoPath);
        this.SetSugar(pDatas.TotalTrophies);
        this.SetRank(pDatas.Rank);
        // An active war outranks readiness. A ready clan only shows WAR_READY when it has at least
        // the server minimum of members. For example, with a minimum of 10, a ready clan with 8
        // members gets NOT_ENOUGH_MEMBERS.
        if (pDatas.WarActive)
        {
            this.SetStatus(ClanWarLeagueSearchItem.Status.AT_WAR);
        }
        else if (pDatas.WarReady)
        {
            if (this.m_iMembersAmount >= WebServiceHandler.GetInstance().m_ServerDefs.GetMinWarMembers())
            {
                this.SetStatus(ClanWarLeagueSearchItem.Status.WAR_READY);
            }
            else
            {
                this.SetStatus(ClanWarLeagueSearchItem.Status.NOT_ENOUGH_MEMBERS);
            }
        }
        else
        {
            this.SetStatus(ClanWarLeagueSearchItem.Status.GATHERING_SUGAR);
        }
        // Pooled rows keep overlay state from their last use, so both overlays are cleared for the
        // new record.
        this.HighlightMe(false);
        this.Select(false);
    }

    /// <summary>
    /// Same threshold SetDatas uses; it reads the member count stored by the last SetDatas call.
    /// </summary>
    public bool HasEnoughMembersForWar()
    {
        return this.m_iMembersAmount >= WebServiceHandler.GetInstance().m_ServerDefs.GetMinWarMembers();
    }

    public void OnSpawn()
    {
        base.transform.localPosition = Vector3.zero;
        this.m_dCallbackOnEnable = null;
    }

    public void OnDespawn()
    {
        base.transform.localPosition = Vector3.zero;
        this.m_dCallbackOnEnable = null;
        if (this.m_pClanIcon != null)
        {
            // Hands the clan icon back to its factory so the next use of this row starts without
            // one.
            this.m_pClanIcon.Despawn();
            this.m_pClanIcon = null;
        }
    }

    public void OnDespawnIn(float fTime)
    {
    }

    private void OnEnable()
    {
        // The callback is cleared after it runs, so each SetOnEnable call fires at most once.
        if (this.m_dCallbackOnEnable != null)
        {
            this.m_dCallbackOnEnable();
            this.m_dCallbackOnEnable = null;
        }
    }

    public void SetPosition(int iPosition)
    {
        // Values below 1 show as 1, so 0 or -3 are labelled 1.
        if (iPosition < 1)
        {
            iPosition = 1;
        }
        this.m_iPosition = iPosition;
        this.m_lblPosition.Text = UtilityScript.ThousandFormat((long) iPosition, false);
    }

    /// <summary>
    /// Despawns any earlier icon before spawning the new one, so a reused row holds at most one
    /// clan icon.
    /// </summary>
    private void SetClanIcon(string sPath)
    {
        if (this.m_imgClanIcon != null)
        {
            if (this.m_pClanIcon != null)
            {
                this.m_pClanIcon.Despawn();
                this.m_pClanIcon = null;
            }
            ClanIcon newComponent = ClanIconFactory.GetInstance().SpawnClanIcon(1, sPath);
            if (newComponent != null)
            {
                newComponent.Start();
                // The new icon takes the placeholder's parent, local position and size, so it sits
                // exactly where the placeholder was laid out.
                newComponent.transform.parent = this.m_imgClanIcon.transform.parent;
                newComponent.transform.localScale = Vector3.one;
                newComponent.transform.localPosition = this.m_imgClanIcon.transform.localPosition;
                newComponent.SetSize(this.m_imgClanIcon.GetSize());
                this.m_pClanIcon = newComponent;
                // Registers the icon with the list item container as a child of this row.
                base.MakeChild(newComponent.gameObject);
            }
        }
        else
        {
            Debug.LogError("[ClanWarLeagueSearchItem] The clan icon spot is null!");
        }
    }

    private void SetClanName(string sName)
    {
        // An empty name leaves the label's current text unchanged.
        if (sName != string.Empty)
        {
            this.m_lblClanName.Text = sName;
        }
    }

    private void SetSugar(int iAmount)
    {
        // Negative totals show as 0.
        if (iAmount < 0)
        {
            iAmount = 0;
        }
        this.m_lblSugar.Text = UtilityScript.ThousandFormat((long) iAmount, false);
    }

    private void SetRank(int iRank)
    {
        if (iRank < 1)
        {
            iRank = 1;
        }
        this.m_lblRank.Text = UtilityScript.ThousandFormat((long) iRank, false);
    }

    /// <summary>
    /// Also rewrites m_bWarReady: only WAR_READY sets it true. So a clan whose record says ready
    /// but lacks members reads IsWarReady false after SetDatas.
    /// </summary>
    public void SetStatus(ClanWarLeagueSearchItem.Status eStatus)
    {
        if (eStatus == ClanWarLeagueSearchItem.Status.WAR_READY)
        {
            this.m_bWarReady = true;
            this.m_imgWarReady.gameObject.SetActive(true);
            this.m_lblGatheringSugar.gameObject.SetActive(false);
        }
        else if (eStatus == ClanWarLeagueSearchItem.Status.GATHERING_SUGAR)
        {
            this.m_bWarReady = false;
            this.m_imgWarReady.gameObject.SetActive(false);
            this.m_lblGatheringSugar.gameObject.SetActive(true);
            this.m_lblGatheringSugar.Text = Lokaki.GetText(981);
        }
        else if (eStatus == ClanWarLeagueSearchItem.Status.REQUEST_SENT)
        {
            this.m_bWarReady = false;
            this.m_imgWarReady.gameObject.SetActive(false);
            this.m_lblGatheringSugar.gameObject.SetActive(true);
            this.m_lblGatheringSugar.Text = Lokaki.GetText(335);
        }
        else if (eStatus == ClanWarLeagueSearchItem.Status.NOT_ENOUGH_MEMBERS)
        {
            this.m_bWarReady = false;
            this.m_imgWarReady.gameObject.SetActive(false);
            this.m_lblGatheringSugar.gameObject.SetActive(true);
            this.m_lblGatheringSugar.Text = Lokaki.GetText(1083);
        }
        else if (eStatus == ClanWarLeagueSearchItem.Status.AT_WAR)
        {
            this.m_bWarReady = false;
            this.m_imgWarReady.gameObject.SetActive(false);
            this.m_lblGatheringSugar.gameObject.SetActive(true);
            this.m_lblGatheringSugar.Text = Lokaki.GetText(1088);
        }
        else
        {
            this.m_imgWarReady.gameObject.SetActive(false);
            this.m_lblGatheringSugar.gameObject.SetActive(false);
        }
    }

    public void SetOnEnable(CommonDefs.SimpleCommand dCallback)
    {
        this.m_dCallbackOnEnable = dCallback;
    }

    /// <summary>
    /// Shows the overlay that marks the player's own clan; it is separate from the selection
    /// overlay toggled by Select.
    /// </summary>
    public void HighlightMe(bool bHighlight = true)
    {
        this.m_imgMyselfSelector.gameObject.SetActive(bHighlight);
    }

    public void SetInputDelegate(EZInputDelegate dOnClickMe)
    {
        // Stores this row as the background's Data, so the shared click handler can tell which row
        // was clicked.
        this.m_imgBackground.Data = this;
        this.m_imgBackground.SetInputDelegate(dOnClickMe);
    }

    public void Select(bool bSelect = true)
    {
        this.m_imgSelector.gameObject.SetActive(bSelect);
    }
}
