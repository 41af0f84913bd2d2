/*
 * One row of the clan leaderboard list, showing rank, clan icon, name, trophy total and highlight
 * overlays for the local clan, a selection and war status. SetInfos fills the row from a
 * LeagueClanDatas, and the icon is a spawned object placed over a hidden placeholder sprite. The
 * background sprite carries the row itself as its Data, so a shared click handler can tell which
 * row was pressed. An optional callback runs once the next time the row is enabled.
 */
using UnityEngine;

//========================================================
//	TopClansItem
//========================================================
public class TopClansItem : UIListItemContainer
{
	//=======================================================
	// SERIALIZABLE
	//=======================================================
	[SerializeField] protected SpriteText 			m_lblRank; 				// The rank position. [CONSTANT]
	[SerializeField] protected UISimpleSprite 		m_imgClanIcon; 				// Clan Icon - HIDDEN SPRITE - [CONSTANT]
	[SerializeField] protected SpriteText 			m_lblClanName;
	[SerializeField] protected SpriteText 			m_lblSugar;
	[SerializeField] protected UITiledSprite		m_imgMyselfSelector;
	[SerializeField] protected UITiledSprite		m_imgSelector;
	[SerializeField] protected UITiledSprite		m_imgWarSelector;
	[SerializeField] protected UITiledSprite		m_imgBackground;
	[SerializeField] protected UISimpleSprite		m_imgWarTag;
	
	protected ClanIcon		m_pClanIcon;
	//=======================================================
	// STEERING
	//=======================================================
	protected int			m_iClanID		= 0;

	/// <summary>
	/// One-shot callback that OnEnable runs and then clears.
	/// </summary>
	CommonDefs.SimpleCommand m_delegateOnEnable;
	protected	int	m_iRank;
	protected	bool m_bAtWar;
	//=======================================================
	// INIT AND BASIC
	//=======================================================
	public void	Initialize()
	{
		// Hides all three highlight overlays and the war tag, so the row starts with no highlight.
		m_imgSelector.gameObject.SetActive(false);
		m_imgMyselfSelector.gameObject.SetActive(false);
		m_imgWarSelector.gameObject.SetActive(false);
		m_imgWarTag.gameObject.SetActive(false);
	}
	
	public void SetInfos(LeagueClanDatas pDatas)
	{
		m_iClanID = pDatas.ClanID;
		SetClanIcon(pDatas.ClanLogoPath);
		SetClanName(pDatas.ClanName);
		SetSugar(pDatas.TotalTrophies);
		SetAtWar(pDatas.WarActive);
	}
	//=======================================================
	// GETTERS AND SETTERS
	//=======================================================
	public	int	ClanID
	{
		get
		{
			return m_iClanID;
		}
	}
	public	int Rank
	{
		get
		{
			return m_iRank;
		}
	}

	public	void	SetRank(int iRank)
	{
		m_iRank = iRank;
		m_lblRank.Text = UtilityScript.ThousandFormat(iRank);
	}
	public void	SetClanName(string sName)
	{
		// An empty name leaves the previous text in place.
		if(sName != string.Empty)
		{
			m_lblClanName.Text = sName;
		}
	}
	public void	SetSugar(int iAmount)
	{
		// Negative totals show as 0; for example, -5 becomes 0.
		if(iAmount < 0)
		{
			iAmount = 0;
		}
		m_lblSugar.Text = UtilityScript.ThousandFormat(iAmount);
	}
	public void	SetClanIcon(string sPath)
	{
		if(m_pClanIcon != null)
		{
			// The previous icon is despawned first, so each row holds one spawned icon.
			m_pClanIcon.Despawn();
		}
		ClanIcon pClanIcon = ClanIconFactory.GetInstance().SpawnClanIcon(1, sPath);
		if(pClanIcon != null)
		{
			pClanIcon.Start();
			// The placeholder is activated while its transform and size are copied, then hidden so
			// that only the spawned icon shows in its spot.
			m_imgClanIcon.gameObject.SetActive(true);
			// The icon becomes a sibling of the placeholder at scale 1, so the copied local
			// position lines up with it.
			pClanIcon.transform.parent = m_imgClanIcon.transform.parent;
			pClanIcon.transform.localScale = Vector3.one;
			pClanIcon.transform.localPosition = m_imgClanIcon.transform.localPosition;
			pClanIcon.SetSize(m_imgClanIcon.GetSize());
			m_imgClanIcon.gameObject.SetActive(false);
			m_pClanIcon = pClanIcon;
			MakeChild(pClanIcon.gameObject);
		}
	}

	public	void	SetAtWar(bool bAtWar)
	{
		m_bAtWar			= bAtWar;
		// Being at war turns on both the war highlight and the war tag; ActivateWarTag toggles
		// only the tag.
		ActivateWarSelection(bAtWar);
	}

	public	void	SelectMe(bool bSelectMe)
	{
		m_imgMyselfSelector.gameObject.SetActive(bSelectMe);
	}
	public	void	Select(bool bSelect)
	{
		m_imgSelector.gameObject.SetActive(bSelect);
	}
	public	void	ActivateWarSelection(bool bAtWar)
	{
		m_imgWarSelector.gameObject.SetActive(bAtWar);
		m_imgWarTag.gameObject.SetActive(bAtWar);
	}
	public	void	ActivateWarTag(bool bAtWar)
	{
		m_imgWarTag.gameObject.SetActive(bAtWar);
	}
	public	void	SetInputDelegate(EZInputDelegate delegateOnClickMe)
	{
		// Storing the row as the background's Data lets the handler read it back from the pointer
		// info's target object.
		m_imgBackground.Data = this;
		m_imgBackground.SetInputDelegate(delegateOnClickMe);
	}
	public void SetOnEnable(CommonDefs.SimpleCommand delegateOnEnable)
	{
		m_delegateOnEnable = delegateOnEnable;
	}
	private	void	OnEnable()
	{
		if(m_delegateOnEnable != null)
		{
			// Cleared after running, so it fires on the first enable only; SetOnEnable must be
			// called again for the next one.
			m_delegateOnEnable();
			m_delegateOnEnable = null;
		}
	}
}
