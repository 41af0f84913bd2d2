/*
 * Keeps a list of IRenrenorUpdater objects and passes Unity's Update, FixedUpdate and LateUpdate
 * to each one in the order they were added. Registering an object twice has no effect, and
 * inactive entries are dropped only when RemoveInactives is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class testc : MonoBehaviour {
    public List<IRenrenorUpdater> m_pUpdateList = new List<IRenrenorUpdater>();

    public void AddUpdateCallback(IRenrenorUpdater shad)
    {
        if (!m_pUpdateList.Contains(shad))
        {
            m_pUpdateList.Add(shad);
        }
    }

    public void RemoveUpdateCallback(IRenrenorUpdater shad)
    {
        if (m_pUpdateList.Contains(shad))
        {
            m_pUpdateList.Remove(shad);
        }
    }

	public void Update()
	{
		if (m_pUpdateList.Count > 0)
		{
			// Count is read on every pass, so an entry added during the loop is still called in
			// the same frame.
			for (int i = 0; i < m_pUpdateList.Count; i++)
			{
				m_pUpdateList[i].RenrenorUpdate();
			}
		}
	}

	public void FixedUpdate()
	{
		if (m_pUpdateList.Count > 0)
		{
			for (int i = 0; i < m_pUpdateList.Count; i++)
			{
				m_pUpdateList[i].RenrenorFixedUpdate();
			}
		}
	}

	public void LateUpdate()
	{
		if (m_pUpdateList.Count > 0)
		{
			for (int i = 0; i < m_pUpdateList.Count; i++)
			{
				m_pUpdateList[i].RenrenorLateUpdate();
			}
		}
	}
	
    public void RemoveInactives()
    {
        // Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
        for (int i = m_pUpdateList.Count - 1; i >= 0; i--)
        {
            if (!m_pUpdateList[i].IsActive())
            {
                m_pUpdateList.RemoveAt(i);
            }
        }
    }


}
