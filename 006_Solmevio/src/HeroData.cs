/*
 * Holds the player's owned heroes as HeroInfo entries plus the chosen first hero, and derives from
 * them a hero order in which index i is the hero unlocked at heroes hall level i. ToJson and
 * FromJson store the heroes as a JSON array, adding a trailing entry with a "first" key when the
 * server definitions enable first-hero selection. CheckMissingHeroes walks that order up to the
 * hall level and adds heroes the player lacks. When the tired-hero feature is on,
 * GetAvailableHeroInfo and HasAvailableHero skip tired heroes, and GetAvailableHeroInfo falls back
 * to the highest-level rested one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroData : IJsonObject {	
	//Public methods
	public HeroData()
	{
	}

	/*
	 * IMPLEMENT INTERFACE
	*/
	public string ToJson()
	{
		bool firstHero = false;
		
		// Null server defs count as the feature being off, so no "first" entry is written.
		if (WebServiceHandler.GetInstance().m_ServerDefs != null && WebServiceHandler.GetInstance().m_ServerDefs.IsSelectFirstHeroEnabled())
		{
			firstHero = true;
		}

		Hashtable[] heroesJson;

		if (firstHero)
		{
			 // One extra slot at the end holds the first-hero marker.
			 heroesJson = new Hashtable[ m_lHeroInfo.Count + 1 ];
		}
		else
		{
			heroesJson = new Hashtable[ m_lHeroInfo.Count ];

		}
		
		for (int i = 0; i < m_lHeroInfo.Count; ++i)
		{
			heroesJson[i] = m_lHeroInfo[i].ToJsonHashtable();
		}

		if (firstHero)
		{
			Hashtable heroType = new Hashtable();
			heroType["first"] = m_eFirstHero;

			heroesJson[heroesJson.Length - 1] = heroType;
		}

		return MiniJSON.JsonEncode(heroesJson);
	}

	public void FromJson(string sJson)
	{
		bool firstHero = false;
		
		if (WebServiceHandler.GetInstance().m_ServerDefs != null && WebServiceHandler.GetInstance().m_ServerDefs.IsSelectFirstHeroEnabled())
		{
			firstHero = true;
		}
		
		m_lHeroInfo.Clear();
		HeroType heroType;

		if (firstHero)
		{
			// Default when no "first" entry is found: NOT_DEFINED with selection enabled,
			// HERO_MAXIMUS otherwise; this default is applied even when the JSON does not parse.
			heroType = HeroType.NOT_DEFINED;
		}
		else
		{
			heroType = HeroType.HERO_MAXIMUS;
		}

		JsonObjectHelper jsonHelper =  new JsonObjectHelper(sJson);
		
		if ( jsonHelper.IsInitialized() )
		{
			System.Collections.ArrayList arr = jsonHelper.ToArray();
			if (arr != null)
			{
				for (int i = 0; i < arr.Count; ++i)
				{
					JsonObjectHelper jsonHelperIndividual = new JsonObjectHelper(arr[i]);

					// A "first" entry is read whatever the feature flag says, with HERO_MAXIMUS
					// passed to GetEnum as the fallback.
					if (jsonHelperIndividual.ContainsKey("first"))
					{
						heroType = jsonHelperIndividual.GetEnum<HeroType>("first", HeroType.HERO_MAXIMUS);
					}
					else
					{
						HeroInfo heroInfo = new HeroInfo();
						heroInfo.FromJsonObject(jsonHelperIndividual);
						
						m_lHeroInfo.Add(heroInfo);
					}
				}
			}
		}

		// SetFirstHero also drops the cached order so it is rebuilt around the loaded first hero.
		SetFirstHero(heroType);
	}

	public HeroType[] GetAllHeroesAvailable(bool bOrdered = false)
	{
		List<HeroType> vHeroes = new List<HeroType>();

		if (bOrdered == false)
		{
			for (int i = 0; i < m_lHeroInfo.Count; i++)
			{
				vHeroes.Add(m_lHeroInfo[i].GetHeroType());
			}
		}
		else
		{
			// Ordered mode follows GetHeroListOrder and keeps only heroes present in the list,
			// each at most once.
			HeroType[] vHeroOrder = GetHeroListOrder();
			for (int i_iOrder = 0; i_iOrder < vHeroOrder.Length; i_iOrder++)
			{
				HeroType eHero = vHeroOrder[i_iOrder];

				for (int i_iHero = 0; i_iHero < m_lHeroInfo.Count; i_iHero++)
				{
					if (m_lHeroInfo[i_iHero] != null &&
					    m_lHeroInfo[i_iHero].GetHeroType() == eHero)
					{
						vHeroes.Add(eHero);
						break;
					}
				}
			}
		}

		return vHeroes.ToArray();
	}

	public void SetHeroInfo(HeroType eType, HeroInfo pInfo)
	{
		// Replaces every entry of that type; if none exists nothing is added, and AddHero is the
		// way to insert one.
		for (int i = 0; i < m_lHeroInfo.Count; i++)
		{
			if (m_lHeroInfo[i].GetHeroType() == eType)
			{
				m_lHeroInfo[i] = pInfo;
			}
		}
	}

	public HeroInfo GetHeroInfo(HeroType eType)
	{
		HeroInfo pHeroInfo = null;
		
		for (int i = 0; i < m_lHeroInfo.Count; ++i)
		{
			pHeroInfo = m_lHeroInfo[i];
			
			if (pHeroInfo.GetHeroType() == eType)
			{
				return pHeroInfo;
			}
		}

		return null;
	}

	public HeroInfo[] GetHeroInfoAll()
	{
		return m_lHeroInfo.ToArray();
	}

	public HeroInfo GetAvailableHeroInfo(HeroType eHeroType)
	{
		HeroInfo pInfo = GetHeroInfo(eHeroType);

		// With the feature off the requested entry is returned as is, possibly null.
		if(WebServiceHandler.ServerDefs.IsTiredHeroEnabled()) {
			if (pInfo == null || pInfo.IsTired()) {
				pInfo = null;

				// Falls back to the first rested hero of another type in sorted order, e.g. with
				// the requested hero tired, A at level 7 tired, and B and C both at level 5 with
				// C's type value higher, C is returned. Null when every other hero is tired.
				HeroInfo[] vInfo = GetAvailableHeroInfoSorted();
				for(int i = 0; i < vInfo.Length; i++) {
					HeroInfo pSortedHero = vInfo[i];
					
					if(pSortedHero != null && pSortedHero.GetHeroType() != eHeroType) {
						bool bHeroIsFree = true;
						
						if(pSortedHero.IsTired()) {	
							bHeroIsFree = false;
						}

						if(bHeroIsFree) {
							pInfo = pSortedHero;
							break;
						}
					}
				}
			}
		}

		return pInfo;
	}

	protected HeroInfo[] GetAvailableHeroInfoSorted() {
		HeroInfo[] vSortedInfo = m_lHeroInfo.ToArray();
		// Sorts by level descending, then by integer hero type descending for equal levels.
		System.Array.Sort(vSortedInfo,(HeroInfo x,HeroInfo y) => {
			int iH1Level = x.GetLevel();
			int iH2Level = y.GetLevel();
			int iComp = 0;
			if(iH1Level != iH2Level) {
				iComp = iH2Level.CompareTo(iH1Level);
			} else {
				int iH1Type = (int)x.GetHeroType();
				iComp = ((int)y.GetHeroType()).CompareTo(iH1Type); 
			}

			return iComp;
		});

		return vSortedInfo;
	}

	public AvailableSkin GetHeroSkin(HeroType eHeroType)
	{
		AvailableSkin eSkin = AvailableSkin.Default;
		HeroInfo pInfo = GetHeroInfo(eHeroType);

		if (pInfo != null)
		{
			eSkin = pInfo.GetCurrentSkin();
		}

		return eSkin;
	}

	public bool HasHeroInfo(HeroType eType)
	{
		return (GetHeroInfo(eType) != null);
	}

	/// <summary>
	/// Rejects null, UNKNOWN and a type already owned, so heroes added this way appear at most once
	/// per type.
	/// </summary>
	public bool AddHero(HeroInfo pInfo)
	{
		if (pInfo == null)
		{
			return false;
		}

		if (pInfo.GetHeroType() == HeroType.UNKNOWN)
		{
			return false;
		}

		if (HasHeroInfo(pInfo.GetHeroType()))
		{
			return false;
		}

		m_lHeroInfo.Add(pInfo);
		
		return true;
	}

	public bool RemoveHero(HeroType eHeroType)
	{
		for (int i = 0; i < m_lHeroInfo.Count; ++i)
		{
			if (m_lHeroInfo[i] != null && m_lHeroInfo[i].GetHeroType() == eHeroType)
			{
				m_lHeroInfo.RemoveAt( i );

				return true;
			}
		}

		return false;
	}
	
	public void CheckMissingHeroes(int iHeroHallLevel)
	{
		// Hall level n covers order indexes 0 through n, e.g. level 2 unlocks the first three
		// heroes of GetHeroListOrder; AddHero refuses owned heroes, so repeated calls add only the
		// missing ones.
		for (int iLevel = 0; iLevel <= iHeroHallLevel; ++iLevel)
		{
			HeroType[] vnewlyAdded = GetUnlockedHero(iLevel);
			
			if (vnewlyAdded == null)
			{
				continue;
			}

			for (int j = 0; j < vnewlyAdded.Length; ++j)
			{
				HeroType eType = vnewlyAdded[j];

				HeroInfo heroInfo = HeroInfo.CreateDefaultHero(eType);

				// The chosen first hero starts at level 1 instead of the default from
				// CreateDefaultHero.
				if (m_eFirstHero == eType)
				{
					heroInfo.SetLevel(1);
				}

				bool bAdded = AddHero(heroInfo);
				if (bAdded == true)
				{
					Debug.Log ( "Unlockedd HERO: " + DorvenexUtility.HeroTypeToString (eType) + " (" + eType + ")"  );

					// Only while a player exists and GameModeChanger is managing does the new hero
					// become current and get saved, with a server sync scheduled half a second
					// later.
					if(Player.HasInstance() && GameModeChanger.IsManaging()){
						Player.GetInstance().GetData().SetCurrentHeroType(eType);
						Player.SerializeHero();

						Scheduler.Execute(()=>{
							WebServiceHandler.GetInstance().SyncServer();
						}, 0.5f);	// delay a bit for task manager setup
					}
				}
			}
		}
	}

	public HeroType[] GetUnlockedHero(int iLevel)
	{
		HeroType[] vOrder = GetHeroListOrder();

		// Outside the order range, such as a hall level beyond the hero count, nothing unlocks and
		// null is returned.
		if (iLevel < 0 || iLevel >= vOrder.Length)
			return null;

		HeroType[] unlockedHeroes = new HeroType[] 
		{
			vOrder[iLevel],
		};

		return unlockedHeroes;
	}
	
	public void CheckCancelBoost()
	{
		HeroInfo pInfo;
		for (int i = 0; i < m_lHeroInfo.Count; ++i)
		{
			pInfo = m_lHeroInfo[i];
			// Boosts whose remaining time has reached zero or below are cancelled; others are left
			// running.
			if(pInfo != null && pInfo.HasBoost() && pInfo.GetBoostRemainingTime() <= 0)
			{
				pInfo.CancelBoost();
			}
		}
	}


	//A hero can be bought only if the 'heroes hall' is already at a specific level
	public int GetHeroesHallRequirement(HeroType eHero)
	{
		// Returns the hero's index in the order, which is the hall level it needs, or -1 for
		// UNKNOWN or a hero not in the order.
		int iHallRequirement = -1;

		if (eHero != HeroType.UNKNOWN)
		{
			HeroType[] vOrder = GetHeroListOrder();
			for (int i = 0; i < vOrder.Length; ++i)
			{
				if (vOrder[i] == eHero)
				{
					iHallRequirement = i;
					break;
				}
			}
		}

		return iHallRequirement;
	}


	//Accessors
	public HeroType GetFirstHero()
	{
		return m_eFirstHero;
	}

	public void SetFirstHero(HeroType eFirstHero)
	{
		m_eFirstHero = eFirstHero;
		// Clearing the cache makes GetHeroListOrder rebuild around the new first hero.
		m_vHeroOrder = null;
	}
	
	public HeroType[] GetHeroListOrder()
	{
		if (m_vHeroOrder == null)
		{
			HeroType[]  vHeroList = DorvenexUtility.GameHeroesList();
			HeroType[]  vOrdered = new HeroType[vHeroList.Length];
			HeroType eFirstHero = GetFirstHero();

			int i = 0;
			// If the first hero is UNKNOWN, or is not in the game list, the order is the game list
			// as it stands.
			if (eFirstHero != HeroType.UNKNOWN && System.Array.IndexOf(vHeroList, eFirstHero) >= 0)
			{
				// e.g. game list A, B, C with first hero C gives C, A, B.
				vOrdered[i++] = eFirstHero;
			}
			
			for (int j = 0; j < vHeroList.Length; ++j)
			{
				if (vHeroList[j] != eFirstHero)
				{
					vOrdered[i++] = vHeroList[j];
				}
			}
			// Later calls return this same array instance until SetFirstHero clears it.
			m_vHeroOrder = vOrdered;
		}
		return m_vHeroOrder;
	}

	public bool HasAvailableHero() {
		if(WebServiceHandler.ServerDefs.IsTiredHeroEnabled()) {
			if(m_lHeroInfo.Count > 0) {
				bool bFreeHero = false;
				for (int i = 0; i < m_lHeroInfo.Count; i++)
				{
					HeroInfo pInfo = m_lHeroInfo[i];
					if(pInfo != null && !pInfo.IsTired())
					{
						bFreeHero = true;
						break;
					}
				}

				return bFreeHero;
			} else {
				return false;
			}
		} else {
			// With the feature off any owned hero counts, tired or not.
			if(GetAllHeroesAvailable(false).Length > 0) {
				return true;
			}else{
				return false;
			}
		}
	}

	public bool IsAllHeroesTired()
	{
		// With the feature on, an empty list counts as all tired; with it off the result is always
		// false.
		if (WebServiceHandler.ServerDefs.IsTiredHeroEnabled()) {
			bool bAllTired = true;

			for (int i = 0; i < m_lHeroInfo.Count; i++)
			{
				HeroInfo pInfo = m_lHeroInfo[i];
				if (pInfo != null && !pInfo.IsTired())
				{
					bAllTired = false;
					break;
				}
			}

			return bAllTired;
		} else {
			return false;
		}
	}

	//Protected members. Attributes and methods
	protected readonly List<HeroInfo> m_lHeroInfo = new List<HeroInfo>();

	protected HeroType m_eFirstHero;
	protected HeroType[] m_vHeroOrder;
}
