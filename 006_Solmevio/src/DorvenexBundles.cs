/*
 * Singleton asset bundle manager built on GameBundles. It supplies the bundle names from BUNDLES,
 * the server URLs, and the Resources folder paths to use in their place. Each download lifecycle
 * hook calls the base behaviour first, then reports to EventsHelper. The static Load helpers turn
 * a BUNDLES value into its name and cast the result.
 */
using UnityEngine;
using System;
using System.Diagnostics;

[DefineInFile("Asset Bundles")]
public class DorvenexBundles : GameBundles
{
	public enum BUNDLES
	{
		Popups,
		Buildings,
		UnitiesSounds,
		UnitiesPrefabs,
		HeroesPrefabs,
		Musics,
		SkillIcons,
		SkinTextures,
		UISkinTextures,
		ShoppingItem,
		TroopItem,
		LoginReward
	}
	
	/// <summary>
	/// The render variants of a troop picture; the name ends the asset name
	/// (DorvenexUtility.GetEnemyPath).
	/// </summary>
	public enum RENDER_MODE
	{
		RENDER_BUSTO
	}

	private static	DorvenexBundles	m_instance;
	protected		string[]		m_vAllBundles;

	private			float			m_fStartDownloadTime;
	private			string			m_sLastError;

	#region Class

	public static	DorvenexBundles	GetInstance()
	{
		if ( m_instance == null )
			m_instance = new DorvenexBundles();

		return m_instance;
	}

	public static	void			ClearInstance()
	{
		// Clear runs on the old instance before it is dropped, so the next GetInstance starts
		// empty.
		if ( m_instance != null )
			m_instance.Clear();
		m_instance = null;
	}

	#endregion

	#region Overrides

	protected override string	MakeDownloadURL(	string versionInfo, string sBundleName)
	{
		if ( sBundleName == BUNDLES.SkinTextures.ToString() || sBundleName == BUNDLES.UISkinTextures.ToString() )
		{
			// Skin texture bundles use a fixed default_7.0 folder and a ci query. For example,
			// SkinTextures on Android becomes server +
			// downloadAssetBundle/default_7.0/Android/SkinTextures.unity3d?ci= + versionInfo.
			string sUrl	= WebServiceScript.GetInstance().GetServerUrl() + "downloadAssetBundle/default_7.0/" + GetPlatform() + "/";
			sUrl		+= sBundleName + ".unity3d?ci=" + versionInfo;
			return sUrl;
		}
		return base.MakeDownloadURL(	versionInfo, sBundleName	);
	}

	private		string			GetPlatform()
	{
		return Application.platform.ToString();
	}

	protected override string	GetBundleDownloadUrl()
	{
		string sPlatform	= GetPlatform();
		string sUrl			= WebServiceScript.GetInstance().GetServerUrl() + "downloadAssetBundle/";
		// Every other bundle is served from this fixed version folder.
		sUrl				+= "v.1.3.7.3/" + sPlatform + "/";
		return sUrl;
	}

	protected override string[]	GetBundleTypesAll()
	{
		// Built once from the enum and cached. Later calls return the same array.
		if ( m_vAllBundles == null )
		{
			BUNDLES[] vEnums	= (BUNDLES[])Enum.GetValues(	typeof(BUNDLES)	);
			m_vAllBundles		= new string[ vEnums.Length ];
			for ( int i=0; i<m_vAllBundles.Length; i++ )
				m_vAllBundles[i]= vEnums[i].ToString();
		}
		return m_vAllBundles;
	}

	/// <summary>
	/// Twelve paths, in the same order as the twelve BUNDLES values. Keep the two lists in step
	/// when adding a bundle.
	/// </summary>
	private readonly string[]	m_vResourcesEquivalent	= new string[]
	{
		"Prefabs/Popup/",
		"Models/Buildings/",
		"Audio/Sfx/AllTest/Units/",
		"Prefabs/Enemies/",
		"Prefabs/Heroes/",
		"Audio/Music/",
		"Prefabs/IngameIcons/Skill/",
		"Prefabs/SkinTextures/",
		"Prefabs/UISkinTextures/",

		"Textures/GUI/ShoppingItem/",
		"Textures/GUI/TroopItem/",
		"Textures/GUI/LoginReward/",
	};

	protected override string[]	GetResourcesEquivalentPath()
	{
		return m_vResourcesEquivalent;
	}

	protected override void		OnStartDownload(				)
	{
		base.OnStartDownload();

		// realtimeSinceStartup ignores timeScale, so the measured duration is wall-clock time.
		m_fStartDownloadTime	= Time.realtimeSinceStartup;
		EventsHelper.OnABDownloadStarted();
	}

	protected override void		OnFinishDownload(				int iBundleId)
	{
		base.OnFinishDownload(	iBundleId	);

		float fTotalTime	= Time.realtimeSinceStartup - m_fStartDownloadTime;

		EventsHelper.OnABDownloadCompleted( fTotalTime, m_bDownloadedSomethingNew       );
		// A download lasting over 5 seconds that fetched nothing new is reported as an unexplained
		// re-download.
		if ( fTotalTime > 5		&& !m_bDownloadedSomethingNew 	)
		{
			UnityEngine.Debug.LogError("------> downloaded again, not sure why!");
			EventsHelper.OnABDownloadAgainWithNoReason();
		}
	}

	protected override void		OnDownloadDoneWithError(		WWW	pBundle,  string	sBundleName)
	{
		base.OnDownloadDoneWithError(	pBundle, sBundleName	);

		EventsHelper.OnDownloadDoneWithError( sBundleName );
	}

	protected override void		OnDownloadError(				string	sError)
	{
		base.OnDownloadError(	sError	);

		// Reports an error only when its text differs from the last one. A repeating error is sent
		// once until a different one occurs.
		if ( m_sLastError != sError )
		{
			m_sLastError = sError;
			EventsHelper.OnDownloadError( sError );
		}
	}

	protected override	void	OnDownloadDoneWithSuccess(		WWW		pBundle,					string	sBundleName)
	{
		base.OnDownloadDoneWithSuccess(	pBundle, sBundleName	);
	}

	protected override void		OnDownloadAgain(				)
	{
		base.OnDownloadAgain(	);

		EventsHelper.OnABDownloadAgain();
	}

	protected override void		OnDownloadIncompleteBundles(	)
	{
		base.OnDownloadIncompleteBundles(	);

		EventsHelper.OnABDownloadIncomplete();
	}

	protected override void		OnDownloadFromCache(			)
	{
		base.OnDownloadFromCache();
	}

	protected override void		OnDownloadNewContent(			)
	{
		base.OnDownloadNewContent();
	}

	#endregion

	#region Public API

	public static	UnityEngine.Object	Load(	BUNDLES	eBundle, string sName, System.Type	eType=null)
	{
		return GetInstance().Load( eBundle.ToString(), sName, eType );
	}

	public static	T					Load<T>(BUNDLES eBundle, string sName	) where T : UnityEngine.Object
	{
		UnityEngine.Object	pObj	= GetInstance().Load( eBundle.ToString(), sName, typeof(T) );

		// Returns null when nothing loads or the object is another type, instead of throwing on a
		// cast.
		if ( pObj is T )
			return (T)pObj;

		return null;
	}

	public static	T					Load<T>(string sName) where T : UnityEngine.Object
	{
		UnityEngine.Object pObj		= GetInstance().Load( sName, typeof(T) );

		if ( pObj is T )
			return (T)pObj;

		return null;
	}

	#endregion


	#region Log

	/// <summary>
	/// Calls to Log are removed from builds that do not define DEBUG.
	/// </summary>
	[Conditional("DEBUG")]
	public	 void				Log(	string	sLog	)
	{
		UnityEngine.Debug.Log(	"[AB]" + sLog	);
	}


	#endregion
}
