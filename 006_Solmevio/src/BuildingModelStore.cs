using UnityEngine;

public class BuildingModelStore : BuildingModel 
{
	[SerializeField]
	[HideInInspector]
	protected Transform[] m_vWindows;

	public Transform[] GetWindows() {
		return m_vWindows;
	}
	
	public int GetWindowsCount()
	{
		if (m_vWindows != null)
		{
			return m_vWindows.Length;
		}
		return 0;
	}

	public bool HasWindow()
	{
		if (GetWindowsCount() > 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Windows are switched on first so a building that is still loading starts blinking from a
	/// known lit state.
	/// </summary>
	public void DoBlink(float fBlinkCooldown)
	{
		if (m_vWindows == null)
		{
			return;
		}

		//activate the windows (important, if we're loading this building)
		for (int i = 0; i < m_vWindows.Length; i++)
		{
			m_vWindows[i].gameObject.SetActive(true);
		}

		//make sure we haven't got another blink around
		CancelInvoke("BlinkWindows");
		//invoke an elementary win blink
		InvokeRepeating("BlinkWindows", 0f, fBlinkCooldown);
	}

	/// <summary>
	/// Toggles each window every tick; m_vWindows must not be null or contain null entries here.
	/// </summary>
	public void BlinkWindows()
	{
		for (int i = 0; i < m_vWindows.Length; i++)
		{
			m_vWindows[i].gameObject.SetActive(!m_vWindows[i].gameObject.activeSelf);
		}
	}

	public void CancelBlink()
	{
		if (m_vWindows == null)
		{
			return;
		}

		CancelInvoke("BlinkWindows");
		
		//always make sure all the windows of the house are ON
		for (int i = 0; i < m_vWindows.Length; i++)
		{
			m_vWindows[i].gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The base store has no fill stages; subclasses override both methods.
	/// </summary>
	public virtual void SetState(int iState)
	{
	}

	public virtual int GetMaxState()
	{
		return 0;
	}
}
