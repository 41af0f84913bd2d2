/*
 * Shows one child object per storage state. SetState activates the chosen state's transform and
 * deactivates the one shown before, which m_iLatestState remembers. A repeated or out-of-range
 * state changes nothing, and GetMaxState is the number of states.
 */
using UnityEngine;

public class BuildingModelStoreThorium : BuildingModelStore
{
	[SerializeField]
	[HideInInspector]
	protected Transform[] m_vStates;

	protected int? m_iLatestState;

	public override void SetState(int iState)
	{
		base.SetState(iState);

		if (m_vStates == null)
		{
			return;
		}

		if (iState < 0 || iState >= m_vStates.Length)
		{
			return;
		}

		if (m_iLatestState != null)
		{
			if (m_iLatestState == iState)
			{
				return;
			}
		}

		if (m_iLatestState != null)
		{
			m_vStates[m_iLatestState.Value].gameObject.SetActive(false);				
		}
		m_vStates[iState].gameObject.SetActive(true);
		m_iLatestState = iState;
	}

	public override int GetMaxState()
	{
		if (m_vStates != null)
		{
			return m_vStates.Length;
		}
		return base.GetMaxState();
	}

	public Transform[] GetStates()
	{
		return m_vStates;
	}
}
