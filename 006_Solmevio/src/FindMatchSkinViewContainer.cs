/*
 * A pooled scroll list row that holds a fixed set of skin buttons. Awake links each button back to
 * this container so the buttons can reach the scroll list. SetData fills the buttons by position
 * and hides slots that have no item. OnDespawn clears each button before the row returns to the
 * pool.
 */
using System;
using UnityEngine;

public class FindMatchSkinViewContainer : UIListItemContainer, IPoolObject
{
	//---------------------------
	//  Variables 
	//---------------------------

    [SerializeField]
    protected FindMatchSkinView[] m_vIcons;
    
    private IPool m_pool;

	//--------------------------------------
	// INITIALIZE
	//--------------------------------------
    protected override void Awake()
    {
        base.Awake();

        if (m_vIcons != null)
        {
            for (int i = 0; i < m_vIcons.Length; ++i)
            {
                if (m_vIcons[i] != null)
                {
                    m_vIcons[i].SetParentContainer(this);
                }
            }
        }
    }

	//--------------------------------------
	// GET - SET
	//--------------------------------------
    public int GetViewSlotCount()
    {
        // Assumes m_vIcons is set. Awake checks it for null, but this method, SetData and
        // OnDespawn do not.
        return m_vIcons.Length;
    }

	//--------------------------------------
	// ACTIONS
	//--------------------------------------
    public void SetData(params CollectableItemData[] vData)
    {
        for (int i = 0; i < m_vIcons.Length; ++i)
        {
            if (m_vIcons[i] == null)
            {
                continue;
            }

            // Slots past the end of the given items get null and are hidden. For example, 4 slots
            // with 2 items leaves slots 2 and 3 inactive.
            CollectableItemData pCollectableData = i < 0 || i >= vData.Length ? null : vData[i];
            m_vIcons[i].SetData(pCollectableData);

            if (pCollectableData == null)
            {
                m_vIcons[i].gameObject.SetActive(false);
            }
            else
            {
                m_vIcons[i].gameObject.SetActive(true);
            }
        }
    }

    public FindMatchSkinView[] GetSkinView()
    {
        return m_vIcons;
    }

	//---------------------------
	//  Object Pool Implementation 
	//---------------------------
    #region IPool
    public virtual void OnSpawn()
    {
    }

    public virtual void OnDespawn()
    {
		for (int g = 0; g < m_vIcons.Length; ++g)
		{
			if (m_vIcons[g] != null)
			{
				m_vIcons[g].Clear();
			}
		}
		
    }
    public virtual void OnDespawnIn(float fTime)
    {
    }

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
    #endregion
}
