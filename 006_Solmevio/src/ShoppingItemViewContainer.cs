using UnityEngine;

/// <summary>
/// Shopping Item Container is a version of the ShoppingItemView that contains multiple
/// ShoppingItemView objects and adds the functions of the UIListItemContainer
/// </summary>
public class ShoppingItemViewContainer : UIListItemContainer, IPoolObject
{
	/// <summary>
	/// Slot views are assigned in the inspector; entries may be null and every loop below skips
	/// them.
	/// </summary>
	[SerializeField]
	protected ShoppingItemView[] m_vShoppingItemView = null;	//Visual items

	                                                        //Holds the shopping objects we are presenting to the user
														    //The order is defining in which order the objects are presented inside the shopping item view container
	protected ShoppingInfo[] m_vShoppingInfo = null;

	private IPool m_pool = null;


	protected override void Awake()
	{
		base.Awake();

		// Set after base.Awake so the list scans this container's children once, not on every
		// refresh.
		m_scanChildrenOnlyOnce = true;

		for (int i = 0; i < m_vShoppingItemView.Length; i++)
		{
			if (m_vShoppingItemView[i]!=null)
			{
				//Let the view know which container it belongs to
				m_vShoppingItemView[i].SetParentContainer(this);
			}
		}
	}

	//Set the Lists so only the specified shopping items are drawn.
	public void SetShoppingInfo(params ShoppingInfo[] vInfo)
	{
		// Only the view array is checked; a null vInfo argument throws at the Length read below.
		if (m_vShoppingItemView == null)
		{
			return;
		}

		//Save the shopping info
		m_vShoppingInfo = vInfo;

		//Fill all slots that got a shopping info object
		int i = 0;
		// Slot i shows vInfo[i], so the info order is the on-screen order; extra infos beyond the
		// slot count are dropped.
		for (; i < vInfo.Length; ++i)
		{
			// Returning here skips the trailing hide loop, which is harmless because every slot
			// already got an info.
			if (i >= m_vShoppingItemView.Length)
			{
				//Finish the loop when we are out of shopping view items
				//No more slots for the shopping info objects
				return;
			}

			// A null info hides its slot, so callers can leave gaps, e.g. infos {A, null, B} show
			// slots 0 and 2.
			if (m_vShoppingItemView[i] != null)
			{
				if (vInfo[i] != null)
				{
					//Active the view and set the shopping info
					m_vShoppingItemView[i].gameObject.SetActive(true);
					m_vShoppingItemView[i].SetShoppingInfo(vInfo[i]);
				}
				else
				{
					//Deactivate the view and remove set info
					m_vShoppingItemView[i].gameObject.SetActive(false);
				}
			}
		}


		//Deactivate the remaining view items if something else
		//is left
		for (; i < m_vShoppingItemView.Length; i++)
		{
			if (m_vShoppingItemView[i] != null)
			{
				m_vShoppingItemView[i].gameObject.SetActive(false);
			}
		}
	}

	public ShoppingInfo GetShoppingInfo()
	{
		//Return the always the first info for the container
		if (m_vShoppingInfo != null &&
			m_vShoppingInfo.Length > 0)
		{
			return m_vShoppingInfo[0];
		}

		return (null);
	}

	public ShoppingInfo[] GetShoppingInfoAll()
	{
		return (this.m_vShoppingInfo);
	}

	//Refreshes the information always call after the amount count
	//for a shopping info has changed
	public void RefreshInfo()
	{
		// Throws if called before the first SetShoppingInfo, since the stored array is still null.
		SetShoppingInfo(m_vShoppingInfo);
	}

	public bool ContainsInfoType(System.Enum eType)
	{
		if (m_vShoppingInfo == null)
		{
			return (false);
		}

		for (int i = 0; i < m_vShoppingInfo.Length; ++i)
		{
			if (m_vShoppingInfo[i] != null &&
				m_vShoppingInfo[i].GetEnumType().Equals(eType))
			{
				return (true);
			}
		}

		return (false);
	}

	public int GetViewSlotCount()
	{
		return (m_vShoppingItemView.Length);
	}


	//
	//IPoolObject functions
	//
	public virtual void OnSpawn()
	{
		//Forward the spawn to the contained ShoppingViewItems
		for (int i = 0; i < m_vShoppingItemView.Length; ++i)
		{
			if (m_vShoppingItemView[i] != null)
			{
				m_vShoppingItemView[i].OnSpawn();
			}
		}
	}

	public virtual void OnDespawn()
	{
		//Forward the despawn to the contained ShoppingViewItems
		for (int i = 0; i < m_vShoppingItemView.Length; ++i)
		{
			if (m_vShoppingItemView[i] != null)
			{
				m_vShoppingItemView[i].OnDespawn();
			}
		}
	}

	public virtual void OnDespawnIn(float fTime) { }

	public IPool PoolOwner
	{
		get { return (this.m_pool); }
		set { this.m_pool = value; }
	}


	//Methods called by the ScrollListView to configure this container
	public ShoppingBuyButton GetBuyButton()
	{
		//Iterate the contained ShoppingViewItems
		//search and return the ShoppingBuyButton
		for (int i = 0; i < m_vShoppingItemView.Length; ++i)
		{
			if (m_vShoppingItemView[i] != null &&
				m_vShoppingItemView[i].GetBuyButton()!=null)
			{
				// The first slot that has a buy button wins; later slots' buttons are never
				// returned.
				return (m_vShoppingItemView[i].GetBuyButton());
			}
		}

		return (null);
	}

	public void SetLockInput(bool bLock)
	{
		//Forward the input lock to the contained ShoppingViewItems
		for (int i = 0; i < m_vShoppingItemView.Length; ++i)
		{
			if (m_vShoppingItemView[i] != null)
			{
				m_vShoppingItemView[i].SetLockInput(bLock);
			}
		}
	}

	public void ShowNewTag()
	{
		for (int i = 0; i < m_vShoppingItemView.Length; ++i)
		{
			if (m_vShoppingItemView[i] != null)
			{
				m_vShoppingItemView[i].ShowNewTag();
			}
		}
	}

	public void RemoveFromList()
	{
		//Is this item container stored inside a pool?
		//Set as unused in the pool
		//Else destroy it
		if (PoolOwner != null)
		{
			// Pooled containers go back to the pool, so the list is told not to destroy them;
			// unpooled ones are destroyed by the list.
			PoolOwner.Despawn(this.gameObject);

			if (this.GetScrollList() != null)
			{
				this.GetScrollList().RemoveItem(this, false);
			}
		}
		else
		{
			if (this.GetScrollList() != null)
			{
				this.GetScrollList().RemoveItem(this, true);
			}
		}
	}
}
