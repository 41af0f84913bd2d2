/*
 * Shows one league badge that reuses a pooled list item. The badge has a golden or blue background
 * and a league icon spawned over a placeholder sprite. Its header shows either a top-N label with
 * a number or a custom title. Pool callbacks only reset the local position.
 */
using UnityEngine;

public class ClanWarLeagueTopBadgeItem : UIListItemContainer, IPoolObject
{
    public enum BadgeColor
    {
        GOLDEN,
        BLUE
    }

    [SerializeField]
    private UISimpleSprite m_imgBackground;

    [SerializeField]
    private UISimpleSprite m_imgLeagueIcon;

    [SerializeField]
    private SpriteText m_lblTopNumber;

    [SerializeField]
    private SpriteText m_lblTop;

    [SerializeField]
    private ClanIcon m_pLeagueIcon;

    /// <summary>
    /// Pool that spawned this badge, kept for the IPoolObject contract.
    /// </summary>
    private IPool m_pool;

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

    public void OnSpawn()
    {
        base.transform.localPosition = Vector3.zero;
    }

    public void OnDespawn()
    {
        base.transform.localPosition = Vector3.zero;
    }

    public void OnDespawnIn(float fTime)
    {
    }

    public void SetBadgeColor(ClanWarLeagueTopBadgeItem.BadgeColor eColor)
    {
        // GOLDEN uses background state 0; any other value uses state 1.
        if (eColor == ClanWarLeagueTopBadgeItem.BadgeColor.GOLDEN)
        {
            this.m_imgBackground.SetState(0);
        }
        else
        {
            this.m_imgBackground.SetState(1);
        }
    }

    public void SetLeagueIcon(string sPath)
    {
        // Despawns the earlier league icon first so the badge holds at most one. If the factory
        // then returns null, the field stays null and the placeholder is not touched.
        if (this.m_pLeagueIcon != null)
        {
            this.m_pLeagueIcon.Despawn();
        }
        this.m_pLeagueIcon = ClanIconFactory.GetInstance().SpawnLeagueIcon(1, sPath);
        if (this.m_pLeagueIcon != null)
        {
            this.m_pLeagueIcon.Start();
            // The placeholder is switched on while its position and size are copied and switched
            // off afterwards, so only the spawned icon is visible.
            this.m_imgLeagueIcon.gameObject.SetActive(true);
            this.m_pLeagueIcon.transform.parent = this.m_imgLeagueIcon.transform.parent;
            this.m_pLeagueIcon.transform.localScale = Vector3.one;
            this.m_pLeagueIcon.transform.localPosition = this.m_imgLeagueIcon.transform.localPosition;
            this.m_pLeagueIcon.SetSize(this.m_imgLeagueIcon.GetSize());
            this.m_imgLeagueIcon.gameObject.SetActive(false);
            base.MakeChild(this.m_pLeagueIcon.gameObject);
        }
    }

    /// <summary>
    /// Number mode: shows the number label beside a localized header. Values below 1 show as 1.
    /// </summary>
    public void SetTopNumber(int iNumber)
    {
        if (iNumber < 1)
        {
            iNumber = 1;
        }
        this.m_lblTopNumber.gameObject.SetActive(true);
        this.m_lblTop.Text = Lokaki.GetText(983);
        this.m_lblTopNumber.Text = iNumber.ToString();
    }

    /// <summary>
    /// Title mode hides the number label. An empty title changes nothing, leaving whichever mode
    /// was set before.
    /// </summary>
    public void SetTitle(string sTitle)
    {
        if (sTitle != string.Empty)
        {
            this.m_lblTopNumber.gameObject.SetActive(false);
            this.m_lblTop.Text = sTitle;
        }
    }
}
