using UnityEngine;
using Solmevio.AdSystem;

/// <summary>
/// Direct access to the active SDK behaviours: each property finds its behaviour once and keeps it
/// until Clear (the game restart). A property is null when the scene has no such behaviour
/// (Everyplay has none in this build), except AnalyticsManager.
/// </summary>
public static class RenrenorDirect
{
	#region Members

	private static RenrenorAdSystem m_pAds = null;
	private static RenrenorFacebook m_pFacebook = null;
	private static RenrenorGameCenter m_pGameCenter = null;
	private static RenrenorBoaCompraStore m_pLocalPayments = null;

	#endregion

	#region SDKs

	/// <summary>
	/// The ad system of the scene.
	/// </summary>
	public static RenrenorAdSystem Ads
	{
		get
		{
			if (m_pAds == null) { m_pAds = Object.FindObjectOfType<RenrenorAdSystem>(); }
			return m_pAds;
		}
	}

	/// <summary>
	/// The Facebook behaviour of the scene.
	/// </summary>
	public static RenrenorFacebook Facebook
	{
		get
		{
			if (m_pFacebook == null) { m_pFacebook = Object.FindObjectOfType<RenrenorFacebook>(); }
			return m_pFacebook;
		}
	}

	/// <summary>
	/// The analytics manager, which hands each event to the analytics behaviours. When the scene
	/// has none, one without analytics behaviours is made, so the events go nowhere.
	/// </summary>
	public static RenrenorAnalyticsManager AnalyticsManager
	{
		get
		{
			if (RenrenorAnalyticsManager.GetInstance() == null)
			{
				new GameObject("RenrenorAnalyticsManager").AddComponent<RenrenorAnalyticsManager>();
			}
			return RenrenorAnalyticsManager.GetInstance();
		}
	}

	public static RenrenorEveryplay Everyplay
	{
		get { return RenrenorEveryplay.GetInstance(); }
	}

	/// <summary>
	/// The social login (Google Play Games, or the regional one); made and initialized on first use.
	/// </summary>
	public static RenrenorGameCenter GameCenter
	{
		get
		{
			if (m_pGameCenter == null)
			{
				m_pGameCenter = new RenrenorGameCenter();
				m_pGameCenter.Initialize();
			}
			return m_pGameCenter;
		}
	}

	/// <summary>
	/// The in-app store: QuabeBexManager and its stores.
	/// </summary>
	public static QuabeBex.QuabeBexManager Store
	{
		get { return QuabeBex.QuabeBexManager.GetInstance(); }
	}

	/// <summary>
	/// The local payments store of the scene.
	/// </summary>
	public static RenrenorBoaCompraStore LocalPayments
	{
		get
		{
			if (m_pLocalPayments == null) { m_pLocalPayments = Object.FindObjectOfType<RenrenorBoaCompraStore>(); }
			return m_pLocalPayments;
		}
	}

	#endregion

	/// <summary>
	/// Forgets the behaviours found so far, after dropping what the stores held in memory, so the
	/// restarted game finds its own.
	/// </summary>
	public static void Clear()
	{
		QuabeBex.QuabeBexManager pStore = Object.FindObjectOfType<QuabeBex.QuabeBexManager>();
		if (pStore != null)
		{
			pStore.Clear();
		}

		m_pAds = null;
		m_pFacebook = null;
		m_pGameCenter = null;
		m_pLocalPayments = null;
	}
}
