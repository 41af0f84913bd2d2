/// <summary>
/// One lazily made instance of T, shared by the whole game.
/// </summary>
public class SingletonClass<T> where T : class, new()
{
	public static T m_pInstance;

	/// <summary>
	/// The instance, made on first use.
	/// </summary>
	public static T GetInstance()
	{
		if (m_pInstance == null)
			m_pInstance = new T();
		return m_pInstance;
	}

	public static bool HasInstance()
	{
		return m_pInstance != null;
	}
}
