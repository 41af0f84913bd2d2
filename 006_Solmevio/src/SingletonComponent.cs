using UnityEngine;

/// <summary>
/// A component of which the scene holds at most one. The first to wake becomes the instance and a
/// later one destroys its game object; an instance whose Awake did not reach this class (a
/// subclass that hides it) is found in the scene the first time it is asked for. GetInstance gives
/// null while there is none, once it is destroyed, and for a component that cleared itself
/// (ClearInstance). With m_bLoadOnce set before Awake, the instance survives level loads.
/// </summary>
public class SingletonComponent<T> : MonoBehaviour where T : SingletonComponent<T>
{
	protected static T	m_pInstance;

	protected bool		m_bLoadOnce = false;
	protected bool		m_bCleared = false;

	public static T GetInstance()
	{
		if (m_pInstance == null)
		{
			T pFound = FindObjectOfType(typeof(T)) as T;
			if (pFound != null && !pFound.m_bCleared)
				m_pInstance = pFound;
		}
		return m_pInstance;
	}

	public static bool HasInstance()
	{
		return GetInstance() != null;
	}

	protected virtual void Awake()
	{
		if (m_pInstance != null && m_pInstance != this)
		{
			Destroy(gameObject);
			return;
		}

		m_pInstance = (T)this;
		if (m_bLoadOnce)
			DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// This component stops being the instance; GetInstance gives null until another one wakes.
	/// </summary>
	protected void ClearInstance()
	{
		m_bCleared = true;
		if (m_pInstance == this)
			m_pInstance = null;
	}
}
