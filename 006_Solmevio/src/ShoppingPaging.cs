using UnityEngine;

public class ShoppingPaging : MonoBehaviour 
{
	protected UISimpleSprite[] m_vPages = null;
	[SerializeField]
	protected UIScrollList m_listShoppingItems = null;
	[SerializeField]
	protected SpawnPool m_pPool = null;


	protected VelsaniaTimingChecker m_pTimerUpdate = null;
	protected string m_sPoolName = string.Empty;


	protected void Awake()
	{
		if (m_pPool != null &&
			m_pPool.GetPrefab() != null)
		{
			// The prefab is hidden so spawned pages start inactive, and the pool name is kept for
			// lookup by GetPool if the reference is lost.
			m_pPool.GetPrefab().SetActive(false);
			m_sPoolName = m_pPool.GetName();
		}

		//Only update the paging indicator
		//periodically
		m_pTimerUpdate = new VelsaniaTimingChecker(10);
		m_pTimerUpdate.SetDelayRate(0.2f);
	}

	protected void Update()
	{
		if (m_listShoppingItems != null && 
			m_listShoppingItems.gameObject.activeInHierarchy &&
			m_pTimerUpdate != null && m_pTimerUpdate.MayEndFrame(true))
		{
			UpdatePageNumerator();
		}
	}

	//Called from the Shopping View Controller Subcomponents to make pages for pack views
	public void Create(int iItemsPerPage = -1)
	{
		if (m_listShoppingItems == null)
		{
			return;
		}

		if (GetPool() == null)
		{
			return;
		}

		//Get the number of items per page
		if (iItemsPerPage <= 0)
		{   //if the default value is given, we automatically calculate the items per page from the view count
			//at least need to be one
			iItemsPerPage = Mathf.Max(1, m_listShoppingItems.GetVisibleCount());
		}


		//Create spaceing between the pages
		float fPageSpacing = 1.0f;

		//Make the pages the scroll list on toggleable subcomponents
		int iPageCount = m_listShoppingItems.Count / iItemsPerPage;
		if (m_listShoppingItems.Count % iItemsPerPage != 0)
		{   //We still got a last page with less items on that page
			iPageCount++;
		}

		//Create the pages for this list
		m_vPages = new UISimpleSprite[iPageCount];

		for (int i = 0; i < iPageCount; ++i)
		{
			//Spawn a new page
			UISimpleSprite pUISprite = GetPool().Spawn<UISimpleSprite>();
			pUISprite.GetTransform().parent = this.transform;

			Vector3 v3LocalPosition = Vector3.zero;
			// Dots are laid out left to right, each one sprite width plus the spacing apart.
			v3LocalPosition.x = (pUISprite.width + fPageSpacing) * i;

			pUISprite.GetTransform().localPosition = v3LocalPosition;

			m_vPages[i] = pUISprite;

			//Hide all pages but the first
			if (i == 0)
			{   //The toggle state of the sprite that is also indicated
				pUISprite.SetState(1);
			}
			else
			{
				pUISprite.SetState(0);
			}
		}

		//Align the pages to be centered
		if (m_vPages.Length > 1)	//No point in centering the pages if we have only one
		{
			// With 3 dots of width 10 and spacing 1, the total is 32, the offset is 27 and every
			// dot moves left by 13.5.
			float fPagesWidth = m_vPages[0].width * m_vPages.Length + (m_vPages.Length - 1) * fPageSpacing;
			float fCenterOffset = m_vPages[0].width * 0.5f;


			float fOffsetX = fPagesWidth - fCenterOffset;

			for (int i = 0; i < m_vPages.Length; ++i)
			{
				m_vPages[i].GetTransform().localPosition -= new Vector3(fOffsetX * 0.5f, 0.0f, 0.0f);
			}
		}
	}

	public void Clear()
	{
		if (GetPool() != null)
		{
			GetPool().DespawnAll();
		}

		if (m_vPages != null)
		{
			m_vPages = null;
		}
	}

	public SpawnPool GetPool()
	{
		if (m_pPool == null)
		{
			m_pPool = PoolManager.GetInstance().GetPool<SpawnPool>(m_sPoolName);
		}

		return (m_pPool);
	}

	public void UpdatePageNumerator()
	{
		//We need to have more than one page active otherwise we do not need this piece
		//of code at all
		if (m_vPages != null && m_vPages.Length > 1)
		{
			int iPage = 0;

			// The first and last 1/Count of the scroll range snap to the first and last dot.
			if (m_listShoppingItems.ScrollPosition <= 1.0f / m_listShoppingItems.Count)
			{
				iPage = 0;
			}
			else if (m_listShoppingItems.ScrollPosition >= 1.0f - 1.0f / m_listShoppingItems.Count)
			{
				iPage = m_vPages.Length - 1;
			}
			else
			{
				// The middle range is mapped with the dot count minus two, e.g. with 4 dots a
				// position of 0.6 gives ceil(1.2) = 2.
				iPage = Mathf.CeilToInt(m_listShoppingItems.ScrollPosition * (m_vPages.Length - 2/*The ones that are not starting or end of a list*/));
			}


			this.SetPageTo(iPage);
		}
	}

	private void SetPageTo(int iPage)
	{
		// Out-of-range pages are ignored, so no dot changes.
		if (iPage >= 0 && iPage <= (m_vPages.Length - 1))
		{
			for (int i = 0; i < m_vPages.Length; ++i)
			{
				if (m_vPages[i] == null)
				{
					continue;
				}


				if (i == iPage)
				{
					m_vPages[i].SetToggleState(1, false);
				}
				else
				{
					m_vPages[i].SetToggleState(0, false);
				}
			}
		}
	}

	//Callbacks
	protected void OnChangedScrollListValue(IUIObject obj)
	{
		UpdatePageNumerator();
	}
}
