/*
 * Pops up a paged picker of clan badge textures, six per page, and writes the chosen badge into a
 * sprite given by the caller. Start spawns six icon sprites from the pool in a three-by-two grid,
 * fixes the badge count and wires the page buttons. Open stores the target sprite and refreshes
 * the page. Clicking an icon passes the resource path kept in its control's Data to SetIcon, which
 * loads that texture into the target sprite and closes the menu. Open must run before an icon
 * click, because SetIcon uses the stored target without a null check.
 */
using UnityEngine;

public class ClanIconSelectFloatMenu : MonoBehaviour
{
	readonly int ICONS_PER_PAGE = 6;
	readonly string ICON_NAME = "clan_icon";

	[SerializeField]
	GameObject m_IconsHolder;
	SimpleSprite[] m_imgClanIcons;
	[SerializeField]
	UIButton m_btnNext;
	[SerializeField]
	UIButton m_btnPrev;
	
	[SerializeField]
	SpriteText m_lblPageInfo;

	UIButton[] m_ClanIconSelection;
	SimpleSprite m_pSelectedClanIcon;

	int m_iPage = 1;
	protected int m_iTotalIcon;
	string m_sSelectedIconPath = string.Empty;

	[SerializeField]
	SpawnPool m_pClanIconPool;

	void Start()
	{
		// There are 18 badges by default, and VIP data with a clan icon adds one. With 19 badges,
		// GetTotalPage gives 4 pages.
		m_iTotalIcon = 18;
		PlayerInfo pData = Player.GetInstance().GetData();
		if(pData != null)
		{
			VipData kData = pData.GetVipData();
			if(kData != null && kData.HasClanIcon())
			{
				++m_iTotalIcon;
			}
		}
		m_imgClanIcons = new SimpleSprite[ICONS_PER_PAGE];

		m_iPage = 1;
		for(int iIcon = 0;iIcon < 6;iIcon++)
		{
			GameObject newIcon = m_pClanIconPool.Spawn(Vector3.zero);
			newIcon.transform.parent = transform;
			// Slot index picks the grid cell. For example, slot 4 is column 1, row 1, so x = -95 +
			// 70 = -25 and y = -70 + 10 = -60.
			newIcon.transform.localPosition = new Vector3(-95 + 70 * (iIcon % 3), -70 * (iIcon / 3) +  10, -1);
			m_imgClanIcons[iIcon] = newIcon.GetComponent<SimpleSprite>();
			m_imgClanIcons[iIcon].LoadAssetTexture("Textures/GUI/ClanBadge/tex128/"+ ICON_NAME + DorvenexUtility.GetBadgeFormat(iIcon + 1), false);
			AutoSpriteControlBase iconControl = newIcon.GetComponentInChildren(typeof(AutoSpriteControlBase)) as  AutoSpriteControlBase;
			if (iconControl != null)
			{
				// This path is what OnClickClanIcon later hands to SetIcon. UpdatePage rewrites it
				// whenever the page changes.
				iconControl.Data = "Textures/GUI/ClanBadge/tex128/" + ICON_NAME + DorvenexUtility.GetBadgeFormat(iIcon + 1);
				iconControl.SetInputDelegate(OnClickClanIcon);
			}
		}
		
		m_lblPageInfo.Text = m_iPage + "/" + GetTotalPage();
		m_btnNext.SetInputDelegate(OnClickNext);
		m_btnPrev.SetInputDelegate(OnClickPrev);
	}
	
	public void Open(SimpleSprite pSpriteRef)
	{
		gameObject.SetActive(true);
		m_pSelectedClanIcon = pSpriteRef;
		UpdatePage();
	}

	public bool IsOpen()
	{
		return gameObject.activeInHierarchy;
	}
	
	public void Close()
	{
		gameObject.SetActive(false);
	}
	
	public void SetIcon(string sPath)
	{
		m_sSelectedIconPath = sPath;
		Texture2D pAssetTextureRef = (Texture2D)Resources.Load(sPath, typeof(Texture2D));
		if(m_pSelectedClanIcon.GetTexture() != null)
		{
			// The blank texture is set first so the sprite sees a changed texture when the new one
			// is applied; a sprite with no texture yet takes the new one at once.
			m_pSelectedClanIcon.SetTexture(new Texture2D(0, 0));
		}
		m_pSelectedClanIcon.SetTexture(pAssetTextureRef);
		
		Close();
	}

	public void UpdatePage()
	{
		// Open can run before Start has built the icon array, so the refresh is skipped until
		// Start has run.
		if(m_imgClanIcons == null)
			return;
		for(int iIcon = 0;iIcon < ICONS_PER_PAGE;iIcon++)
		{
			m_imgClanIcons[iIcon].gameObject.SetActive(true);
			// Slot i on page p shows badge i + 1 + 6 * (p - 1). For example, slot 0 on page 2
			// loads badge 7.
			Texture2D pAssetTextureRef = (Texture2D)Resources.Load("Textures/GUI/ClanBadge/tex128/" + ICON_NAME + DorvenexUtility.GetBadgeFormat(iIcon + 1 + ICONS_PER_PAGE * (m_iPage - 1)), typeof(Texture2D));
			if(pAssetTextureRef != null)
			{
				m_imgClanIcons[iIcon].gameObject.SetActive(true);
				// The slot's previous texture is unloaded before the new one replaces it.
				Resources.UnloadAsset(m_imgClanIcons[iIcon].GetTexture());
				m_imgClanIcons[iIcon].SetTexture(pAssetTextureRef);
			}
			else
			{
				// Slots past the last badge are hidden. On page 4 of 19 badges, only slot 0 (badge
				// 19) stays visible.
				m_imgClanIcons[iIcon].gameObject.SetActive(false);
			}
			AutoSpriteControlBase iconControl = m_imgClanIcons[iIcon].gameObject.GetComponentInChildren(typeof(AutoSpriteControlBase)) as  AutoSpriteControlBase;
			if(iconControl != null)
			{
				iconControl.Data = "Textures/GUI/ClanBadge/tex128/" + ICON_NAME + DorvenexUtility.GetBadgeFormat(iIcon + 1 + ICONS_PER_PAGE * (m_iPage - 1));
			}
			
		}
		if(m_pSelectedClanIcon != null && m_pSelectedClanIcon.GetTexture() != null)
		{
			m_pSelectedClanIcon.SetTexture(m_pSelectedClanIcon.GetTexture());
		}
		
		m_lblPageInfo.Text = m_iPage + "/" + GetTotalPage();
	}

	void OnClickClanIcon(ref POINTER_INFO ptr)
	{
		if(ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			// Only string Data is treated as a texture path. Any other payload is ignored after
			// the click sound plays.
			if(((IEZDragDrop)ptr.targetObj).Data is string)
			{
				SetIcon(((IEZDragDrop)ptr.targetObj).Data as string);
			}
		}
	}

	void OnClickNext(ref POINTER_INFO ptr)
	{
		if(ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			// Paging is clamped to 1..GetTotalPage. A press at either end only plays the negative
			// sound.
			if (m_iPage < GetTotalPage())
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
				++m_iPage;
				UpdatePage();
			}
			else
			{
				VelsaniaAudioList.GetInstance().Play("Click_Negative");
			}
		}
	}

	void OnClickPrev(ref POINTER_INFO ptr)
	{
		if(ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			if (m_iPage > 1)
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
				--m_iPage;
				UpdatePage();
			}
			else
			{
				VelsaniaAudioList.GetInstance().Play("Click_Negative");
			}
		}
	}

	void OnDestroy()
	{
	}

	public void ClearSprites()
	{
		// Unloads the textures of the pooled icon sprites that Start created.
		if(m_imgClanIcons != null && m_imgClanIcons.Length > 0)
		{
			for(int i =0; i < m_imgClanIcons.Length; i++)
			{
				if(m_imgClanIcons[i] != null)
					m_imgClanIcons[i].UnloadAssetTexture();
			}
		}
	}

	public int GetTotalPage()
	{
		// Float division keeps a partial last page. For example, 19 / 6 = 3.17 rounds up to 4.
		return Mathf.CeilToInt(m_iTotalIcon / (float)ICONS_PER_PAGE);
	}

}
