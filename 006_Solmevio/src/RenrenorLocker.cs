using System.Collections.Generic;

/// <summary>
/// Counted locks by name: locked while any name holds a lock. Lock and Unlock without a name use
/// one shared unnamed lock.
/// </summary>
public class RenrenorLocker
{
	protected Dictionary<string, int> m_dLocks = new Dictionary<string, int>();

	/// <summary>
	/// Adds one lock under sKey.
	/// </summary>
	public void Lock(string sKey = "")
	{
		int iCount;
		m_dLocks.TryGetValue(sKey, out iCount);
		m_dLocks[sKey] = iCount + 1;
	}

	/// <summary>
	/// Removes one lock under sKey, or every lock under it when bAll is set.
	/// </summary>
	public void Unlock(string sKey = "", bool bAll = false)
	{
		int iCount;
		if (!m_dLocks.TryGetValue(sKey, out iCount))
			return;

		if (bAll || iCount <= 1)
			m_dLocks.Remove(sKey);
		else
			m_dLocks[sKey] = iCount - 1;
	}

	public bool IsLocked()
	{
		return m_dLocks.Count > 0;
	}

	/// <summary>
	/// Removes every lock.
	/// </summary>
	public void UnlockAll()
	{
		m_dLocks.Clear();
	}

	public void Clear()
	{
		UnlockAll();
	}
}
