using System.Collections.Generic;

/// <summary>
/// Keeps the objects (ads, stores, offer walls) that can take the player out of the game; while any
/// of them is executing, losing focus is not a real pause.
/// </summary>
public class RenrenorPausable : SingletonClass<RenrenorPausable>, IPausableManager
{
	protected List<IPausable> m_vPausables = new List<IPausable>();

	public void AddPausable(IPausable pObj)
	{
		if (pObj != null && !m_vPausables.Contains(pObj))
			m_vPausables.Add(pObj);
	}

	public void RemovePausable(IPausable pObj)
	{
		m_vPausables.Remove(pObj);
	}

	/// <summary>
	/// True while any registered object is executing.
	/// </summary>
	public bool IsExecuting()
	{
		foreach (IPausable pObj in m_vPausables)
		{
			if (pObj.IsExecuting())
				return true;
		}
		return false;
	}
}
