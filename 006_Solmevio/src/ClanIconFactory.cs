using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class ClanIconFactory {
	#region Constructors
	public ClanIconFactory() {

	}
	#endregion

	#region Singleton
	private static ClanIconFactory m_instance;

	public static ClanIconFactory GetInstance() {
		if (m_instance == null) {
			m_instance = new ClanIconFactory();
		}
		return m_instance;
	}

	/// <summary>
	/// This only drops the reference. Pools already created stay in the scene unless Clear is
	/// called first.
	/// </summary>
	public static void ClearInstance() {
		m_instance = null;
	}
	#endregion

	/// <summary>
	/// The gameObject containing the pools of objects.
	/// </summary>
	protected Transform m_tPoolParent;

	private const String ICON_HD_PREFAB_PATH = "Prefabs/IngameIcons/Clan/ClanIconHD";
	private const String ICON_SD_PREFAB_PATH = "Prefabs/IngameIcons/Clan/ClanIconSD";

	// populated with messages for errors during runtime
	protected readonly List<string> m_lErrors = new List<string>();

	// contains a reference to all the pools created through this factory singleton
	// allows clean purging of the resources loaded. Noob!
	protected readonly Dictionary<string, SpawnPool> m_dPools = new Dictionary<string, SpawnPool>();

	#region Preempted Configs and Properties

	/// <summary>
	/// Gets the pool parent. It will create the pool if it doesn't yet exist
	/// <returns>The pool parent.</returns>
	/// </summary>
	protected Transform GetPoolParent() {
		if (m_tPoolParent == null) {
			// The parent is created lazily. If it is destroyed, it is recreated on the next call
			// because the Unity null check fails.
			m_tPoolParent = new GameObject("ClanIcons Pool (Editor Only)").transform;
		}

		return m_tPoolParent;
	}

	/// <summary>
	/// Only available in GamePlay!
	/// </summary>
	/// <returns>a SpawnPool</returns>
	protected SpawnPool GetPool(int iType) {
		// Take care of the bugs that might occur if called during an edit sequence
		if (!Application.isPlaying) return null;

		SpawnPool spool;
		string sPrefab = GetPoolKey(iType);

		// if we already know the pool we're looking for we return it (WOW!)
		if (m_dPools.TryGetValue(sPrefab, out spool) && spool != null) {
			return spool;
		}

		// OTHERWISE
		// this is the first time we're asking for this pool!
		// first we try to retrieve the prefab
		string sPath = iType == 0 ? ICON_HD_PREFAB_PATH : ICON_SD_PREFAB_PATH;
		GameObject goIcon = (GameObject)Resources.Load(sPath, typeof(GameObject));

		if (goIcon == null) {
			return null;
		}

		// failsafe against freakish prefabs made out of pixie dust
		if (goIcon.GetComponent<ClanIcon>() == null) {
			return null;
		}

		// prefab is edible, create a pool out of it!
		spool = SpawnPool.Create(goIcon, sPrefab, false, 0, 0);

		// cache the pool reference for reuse
		m_dPools[sPrefab] = spool;

		return spool;
	}

	/// <summary>
	/// Any type other than 0 maps to the SD pool, and GetPool picks the matching SD prefab path, so
	/// the key and the prefab always agree.
	/// </summary>
	private string GetPoolKey(int iType) {
		switch (iType) {
		case 0:
			return "ClanIconHDPool";
		default:
			return "ClanIconSDPool";
		}
	}

	/// <summary>
	/// Spawns the specified item.
	/// </summary>
	/// <returns>The item.</returns>
	/// <param name="iType">Item type.</param>
	public ClanIcon SpawnClanIcon(int iType, string sIconName) {
		var clanIcon = default(ClanIcon);

		// No texture is loaded when the pool is unavailable, for example outside play mode or when
		// the prefab is missing or lacks ClanIcon; the method then returns null.
		SpawnPool spool = GetPool(iType);
		if (spool != null) {
			Texture2D txr = GetClanIcon(iType, sIconName);
			if(txr != null){
				clanIcon = spool.Spawn<ClanIcon>();

				if (clanIcon != null)
				{
					clanIcon.SetTexture(txr);
				}
			}
		}

		// might return null if the prefab didn't have the ClanIcon component attached
		return clanIcon;
	}

	public static Texture2D GetClanIcon(int iType, string sIconName) {
		string sRootPath = string.Empty;
		switch (iType) {
		case 0:
			sRootPath = @"Textures/GUI/ClanBadge/tex128/";
			break;
		default:
			sRootPath = @"Textures/GUI/ClanBadge/tex128/";
			break;
		}
		
		// When the named texture is missing, "clan_icon01" from the same folder is used instead.
		// Null comes back only if that also fails.
		Texture2D txr = Resources.Load(sRootPath + sIconName) as Texture2D;
		if (txr == null) { // use default icon instead
			txr = Resources.Load(sRootPath + "clan_icon01") as Texture2D;
		}
		return txr;
	}

	/// <summary>
	/// The placeholder is switched on before its size is read and hidden afterwards, so the icon
	/// takes over its parent, position and size. The scale is reset to one so the parent's scale
	/// applies.
	/// </summary>
	public ClanIcon SpawnClanIcon(int iType, string sPath, SimpleSprite imgBaseImage) {
		ClanIcon clanIcon = GetInstance().SpawnClanIcon(iType, sPath);
		
		if (clanIcon != null && imgBaseImage != null) {
			// Start is called by hand so the icon is set up before SetSize runs, rather than
			// waiting for Unity's next frame.
			clanIcon.Start();
			imgBaseImage.gameObject.SetActive(true);
			clanIcon.transform.parent = imgBaseImage.transform.parent;
			clanIcon.transform.localScale = Vector3.one;
			clanIcon.transform.localPosition = imgBaseImage.transform.localPosition;
			clanIcon.SetSize(imgBaseImage.GetSize());
			imgBaseImage.gameObject.SetActive(false);
			return clanIcon;
		}

		return null;
	}

	///////////////////////
	// CLAN LEAGUE ICONS //
	///////////////////////
	private const String LEAGUE_ICON_HD_PREFAB_PATH = "Prefabs/IngameIcons/League/LeagueIconHD";
	private const String LEAGUE_ICON_SD_PREFAB_PATH = "Prefabs/IngameIcons/League/LeagueIconSD";

	public ClanIcon SpawnLeagueIcon(int iType, string sIconName) {
		var clanIcon = default(ClanIcon);
		
		SpawnPool spool = GetPool(iType);
		if (spool != null) {
			
			string sRootPath = string.Empty;
			switch (iType) {
				case 0:
					sRootPath = @"Textures/GUI/LeagueBadge/HD/";
					break;
				default:
					sRootPath = @"Textures/GUI/LeagueBadge/HD/";
					break;
			}
			
			Texture2D txr = Resources.Load(sRootPath + sIconName) as Texture2D;
			if(txr != null){
				clanIcon = spool.Spawn<ClanIcon>();
				
				if (clanIcon != null)
				{
					clanIcon.SetTexture(txr);
				}
			}
			else{ // load default league icon instead
				// "league_wood" is the fallback. If it is missing too, nothing is spawned and null
				// is returned.
				txr = Resources.Load(sRootPath + "league_wood") as Texture2D;
				if(txr != null){
					clanIcon = spool.Spawn<ClanIcon>();
					
					if (clanIcon != null)
					{
						clanIcon.SetTexture(txr);
					}
				}
			}
		}
		
		// might return null if the prefab didn't have the ClanIcon component attached
		return clanIcon;
	}

	/// <summary>
	/// Unlike the clan variant, imgBaseImage is not null-checked here, so it must be non-null
	/// whenever an icon is spawned.
	/// </summary>
	public ClanIcon SpawnLeagueIcon(int iType, string sPath, SimpleSprite imgBaseImage) {
		ClanIcon clanIcon = GetInstance().SpawnLeagueIcon(iType, sPath);
		
		if (clanIcon != null) {
			clanIcon.Start();
			imgBaseImage.gameObject.SetActive(true);
			clanIcon.transform.parent = imgBaseImage.transform.parent;
			clanIcon.transform.localScale = Vector3.one;
			clanIcon.transform.localPosition = imgBaseImage.transform.localPosition;
			clanIcon.SetSize(imgBaseImage.GetSize());
			imgBaseImage.gameObject.SetActive(false);
			return clanIcon;
		}
		
		return null;
	}

	//////////////
	// PATENTES //
	//////////////

	public ClanIcon SpawnClanPatentIcon(string sIconName) {
		var clanIcon = default(ClanIcon);
		
		// Patent icons always use the type-0 pool.
		SpawnPool spool = GetPool(0);
		if (spool != null) {
			
			string sRootPath = @"Textures/GUI/ClanPatentIcon/";
			
			Texture2D txr = Resources.Load(sRootPath + sIconName) as Texture2D;
			if(txr != null){
				clanIcon = spool.Spawn<ClanIcon>();
				
				if (clanIcon != null)
				{
					clanIcon.SetTexture(txr);
				}
			}
			else{ // load default patent icon instead
				// "none" in the same folder serves as the fallback patent texture.
				txr = Resources.Load(sRootPath + "none") as Texture2D;
				if(txr != null){
					clanIcon = spool.Spawn<ClanIcon>();
					
					if (clanIcon != null)
					{
						clanIcon.SetTexture(txr);
					}
				}
			}
		}
		
		// might return null if the prefab didn't have the ClanIcon component attached
		return clanIcon;
	}

	/// <summary>
	/// imgBaseImage must be non-null here as well, because only the spawned icon is checked.
	/// </summary>
	public ClanIcon SpawnClanPatentIcon(string sPath, SimpleSprite imgBaseImage) {
		ClanIcon clanIcon = GetInstance().SpawnClanPatentIcon(sPath);
		
		if (clanIcon != null) {
			clanIcon.Start();
			imgBaseImage.gameObject.SetActive(true);
			clanIcon.transform.parent = imgBaseImage.transform.parent;
			clanIcon.transform.localScale = Vector3.one;
			clanIcon.transform.localPosition = imgBaseImage.transform.localPosition;
			clanIcon.SetSize(imgBaseImage.GetSize());
			imgBaseImage.gameObject.SetActive(false);
			return clanIcon;
		}
		
		return null;
	}

	/// <summary>
	/// Clears all pooled objects
	/// </summary>
	public void Clear() {
		List<string> lToClear = new List<string>();
	
		// Pool names are collected and removed after the loop because removing entries from
		// m_dPools while enumerating its Values would throw. A pool is only destroyed and
		// forgotten once Clear(true) leaves ActiveCount at 0; otherwise it stays cached for reuse.
		foreach (var spool in m_dPools.Values) {
			// failsafe against freakish nulls made out of pixie dust
			if (spool != null) {
				spool.Clear(true);

				// if every item in the pool is removed
				if (spool.ActiveCount == 0) {
					// The pool's name is used as the dictionary key, so it has to match the name
					// given to SpawnPool.Create in GetPool for the Remove to find it.
					lToClear.Add(spool.GetName());
					// destroy the pool from the ground up
					GameObject.Destroy(spool.gameObject);
				}
			}
		}

		for (int i = 0; i < lToClear.Count; ++i) {
			m_dPools.Remove(lToClear[i]);
		}
	}
	#endregion
}
