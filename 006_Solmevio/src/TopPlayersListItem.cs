/*
 * A pooled leaderboard row that shows rank, name, a sugar value, clan name and clan icon, with
 * separate highlights for the player's own row and for a tapped row. Pool hooks come from
 * IPoolObject. A callback stored with SetOnEnableDel runs once on the next OnEnable and is dropped
 * on despawn. Setters fill the labels, and rows alternate their background color by list index.
 */
using UnityEngine;

public class TopPlayersListItem : UIListItemContainer, IPoolObject
{
	[SerializeField]
	private SpriteText m_lblRanking;

	[SerializeField]
	private SpriteText m_lblName;

	[SerializeField]
	private SpriteText m_lblSugar;

	[SerializeField]
	private SpriteText m_lblClanName;

	[SerializeField]
	private SimpleSprite m_spriteClanIcon;

	[SerializeField]
	private AutoSpriteBase m_spriteSelector;

	[SerializeField]
	private AutoSpriteBase m_spriteWarSelector;

	[SerializeField]
	private UISimpleSprite m_spriteWarBadge;

	[SerializeField]
	private AutoSpriteControlBase m_spriteBackground;

	[SerializeField]
	private UITiledSprite m_imgSelector;

	private CommonDefs.SimpleCommand m_delOnEnable;

	public int m_iId;

	public int m_iClanId;

	public int m_iRank;

	public bool m_bIsFriend;

	private ClanIcon m_pClanIcon;

	private IPool m_pool;

	public IPool PoolOwner
	{
		get
		{
			return m_pool;
		}
		set
		{
			m_pool = value;
		}
	}

	public void OnSpawn()
	{
	}

	public void OnDespawn()
	{
		// Dropping the pending callback keeps a reused row from running one left by its previous
		// use.
		m_delOnEnable = null;
	}

	public void OnDespawnIn(float fTime)
	{
	}

	private void Start()
	{
		// The war selector and war badge are optional and start hidden. m_imgSelector is required.
		if ((bool)m_spriteWarSelector)
		{
			m_spriteWarSelector.gameObject.SetActive(false);
		}
		if ((bool)m_spriteWarBadge)
		{
			m_spriteWarBadge.gameObject.SetActive(false);
		}
		m_imgSelector.gameObject.SetActive(false);
	}

	public override void OnEnable()
	{
		if (m_delOnEnable != null)
		{
			// The callback runs once and is then cleared.
			m_delOnEnable();
			m_delOnEnable = null;
		}
	}

	public void SetClanSugar(int iValue)
	{
		m_lblSugar.Text = UtilityScript.ThousandFormat((long)iValue, false);
	}

	public void SetClanIcon(string sPath)
	{
		// SetClanIcon reads the clan-name label, so it has to run after SetName. An empty clan
		// name hides the placeholder and despawns any icon. Otherwise a new icon replaces the old
		// one.
		if (m_lblClanName.Text == string.Empty || m_lblClanName.Text == string.Empty)
		{
			m_spriteClanIcon.gameObject.SetActive(false);
			if ((bool)m_pClanIcon)
			{
				m_pClanIcon.Despawn();
				m_pClanIcon = null;
			}
		}
		else if ((bool)m_spriteClanIcon)
		{
			if ((bool)m_pClanIcon)
			{
				m_pClanIcon.Despawn();
			}
			// The spawned icon takes the placeholder's parent, position and size, then the
			// placeholder is hidden and the icon is passed to MakeChild.
			m_pClanIcon = ClanIconFactory.GetInstance().SpawnClanIcon(1, sPath);
			if ((bool)m_pClanIcon)
			{
				m_pClanIcon.Start();
				m_spriteClanIcon.gameObject.SetActive(true);
				m_pClanIcon.transform.parent = m_spriteClanIcon.transform.parent;
				m_pClanIcon.transform.localScale = Vector3.one;
				m_pClanIcon.transform.localPosition = m_spriteClanIcon.transform.localPosition;
				m_pClanIcon.SetSize(m_spriteClanIcon.GetSize());
				m_spriteClanIcon.gameObject.SetActive(false);
				MakeChild(m_pClanIcon.gameObject);
			}
		}
	}

	public void SetOnEnableDel(CommonDefs.SimpleCommand delOnEnable)
	{
		m_delOnEnable = delOnEnable;
	}

	public void SetInpuDelegate(EZInputDelegate delOnCliItem)
	{
		// Storing this row as Data lets OnClickItem get the row back from the tapped control.
		m_spriteBackground.Data = this;
		m_spriteBackground.SetInputDelegate(delOnCliItem);
	}

	public void SetRanking(int iValue)
	{
		m_lblRanking.Text = UtilityScript.ThousandFormat((long)iValue, false);
	}

	public void SetName(string sName, string sClanName)
	{
		m_lblName.Text = sName;
		m_lblClanName.Text = sClanName;
		// The placeholder's visibility follows whether a clan name is given.
		if (sClanName == string.Empty)
		{
			m_spriteClanIcon.gameObject.SetActive(false);
		}
		else
		{
			m_spriteClanIcon.gameObject.SetActive(true);
		}
	}

	public void SetBackgroundColor(Color pColor)
	{
		if ((bool)m_spriteBackground)
		{
			// Only the color channels change, and the background keeps its current alpha.
			float a = m_spriteBackground.Color.a;
			pColor.a = a;
			m_spriteBackground.Color = pColor;
		}
	}

	public void SetPlayerId(int iId)
	{
		m_iId = iId;
	}

	public int GetPlayerId()
	{
		return m_iId;
	}

	public void SetSelectedMe(bool bSelected)
	{
		// This highlight is separate from the tap highlight that SetSelected toggles.
		m_spriteSelector.gameObject.SetActive(bSelected);
	}

	public void SetSelected(bool bSelected)
	{
		m_imgSelector.gameObject.SetActive(bSelected);
	}

	public string GetName()
	{
		return m_lblName.Text;
	}

	public string GetClanName()
	{
		return m_lblClanName.Text;
	}

	protected override void OnIndexChanged(int iIndex)
	{
		base.OnIndexChanged(iIndex);
		// Even indexes get white and odd ones the dark list color, so index 0 is white, 1 dark and
		// 2 white again.
		if (iIndex % 2 == 0)
		{
			SetBackgroundColor(Color.white);
		}
		else
		{
			SetBackgroundColor(Defs.GUI_LIST_DARK_COLOR);
		}
	}
}
