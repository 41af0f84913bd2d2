using System.Collections.Generic;

/// <summary>
/// Draws the items of a list in a shuffled order, each once, then shuffles again: a bag. Items
/// listed several times come out that many times per round. The shuffles use a PRNGOrganizer scope
/// when one is named and made, else an unseeded generator.
/// </summary>
public class VelsaniaRandom<T>
{
	#region Fields

	protected List<T>			m_vItems;
	protected int				m_iNext;
	protected RenrenorRandom	m_pRandom;

	#endregion

	public VelsaniaRandom(IEnumerable<T> vItems, string sScope = null)
	{
		m_vItems = new List<T>(vItems);
		if (sScope != null)
			m_pRandom = PRNGOrganizer.Instance.GetRNGScope(sScope);
		if (m_pRandom == null)
			m_pRandom = new RenrenorRandom();
		Shuffle();
	}

	/// <summary>
	/// How many items the bag holds.
	/// </summary>
	public int Length
	{
		get { return m_vItems.Count; }
	}

	/// <summary>
	/// Puts every item back and shuffles.
	/// </summary>
	public void Shuffle()
	{
		for (int i = m_vItems.Count - 1; i > 0; --i)
		{
			int j = m_pRandom.Next(0, i + 1);
			T pSwap = m_vItems[i];
			m_vItems[i] = m_vItems[j];
			m_vItems[j] = pSwap;
		}
		m_iNext = 0;
	}

	/// <summary>
	/// The next item of the round (a new round is shuffled when this one is used up), or, with
	/// bAnyItem, any item at random whatever the round. An empty bag gives default(T).
	/// </summary>
	public T Next(bool bAnyItem = false)
	{
		if (m_vItems.Count == 0)
			return default(T);

		if (bAnyItem)
			return m_vItems[m_pRandom.Next(0, m_vItems.Count)];

		if (m_iNext >= m_vItems.Count)
			Shuffle();
		return m_vItems[m_iNext++];
	}

	/// <summary>
	/// Takes every copy of pItem out of the bag; the round goes on with the rest.
	/// </summary>
	public void Remove(T pItem)
	{
		EqualityComparer<T> pComparer = EqualityComparer<T>.Default;
		for (int i = m_vItems.Count - 1; i >= 0; --i)
		{
			if (pComparer.Equals(m_vItems[i], pItem))
			{
				m_vItems.RemoveAt(i);
				if (i < m_iNext)
					--m_iNext;
			}
		}
	}
}
