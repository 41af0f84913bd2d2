/*
 * Builds the screen a losing clan sees after a clan war. Init hides the bonus medals, fills the
 * current league, next league and clan panels from ClanInfoController, clears both lists and
 * requests the prize list. The response is turned into pooled ClanWarResultLoserItem rows by a
 * coroutine that spreads the work over frames. For each member, every troop type with a positive
 * reward also adds a ClanWarUnitMasterItem row. Both kinds of row send the local player's collect
 * clicks to RequestCollectReward. Its response hides the matching rows and adds to the player's
 * resources or army. The pools are created in Start, and rows are spawned only if a pool exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class ClanWarResultLoserScreen : MonoBehaviour 
{
	/// <summary>
	/// Serializable so that its label and icon references can be set in the inspector. SetActive
	/// shows or hides all three together.
	/// </summary>
	[Serializable]
	internal class ClanLeagueInfo
	{
		[SerializeField] public SpriteText m_lblLeagueName;
		[SerializeField] public SpriteText m_lblSugarInfo;
		[SerializeField] public ClanIcon	 m_imgLeagueIcon;

		public void SetActive( bool bActive )
		{
			m_lblLeagueName.gameObject.SetActive( bActive );
			m_lblSugarInfo.gameObject.SetActive( bActive );
			m_imgLeagueIcon.gameObject.SetActive( bActive );
		}
	}

	[Serializable]
	internal class ClanInfo
	{
		[SerializeField] public SpriteText m_lblClanName;
		[SerializeField] public SpriteText m_lblSugarValue;
		[SerializeField] public ClanIcon	 m_imgClanIcon;
		
		
		public void SetActive( bool bActive )
		{
			m_lblClanName.gameObject.SetActive( bActive );
			m_lblSugarValue.gameObject.SetActive( bActive );
			m_imgClanIcon.gameObject.SetActive( bActive );
		}
	}

	[SerializeField] private UIScrollList 	m_listMembers;
	[SerializeField] private UIScrollList 	m_listUnitMaster;
	[SerializeField] private GameObject 	m_pPrizeListItem;
	[SerializeField] private GameObject 	m_pUnitMasterItem;

	private ManagedSpawnPool m_pPrizeItemPool;
	private ManagedSpawnPool m_pMasteItemPool;
	

	[SerializeField] private ClanLeagueInfo 		m_pCurrentLeague;
	[SerializeField] private ClanLeagueInfo			m_pNextLeague;
	[SerializeField] private ClanInfo				m_pClanInfo;
	
	[SerializeField] private GameObject[]	m_BonusMedals;

	private ClanWarResultLoserItem 						m_pCurrentItem;
	private ClanWarUnitMasterItem						m_pCurrent;

	/// <summary>
	/// Each template is deactivated before its pool is built from it. The null checks keep an
	/// existing pool, and a missing template leaves that pool null.
	/// </summary>
	void Start()
	{
		if ( m_pPrizeItemPool == null && m_pPrizeListItem != null)
		{
			m_pPrizeListItem.SetActive(false);
			m_pPrizeItemPool = SpawnPool.Create<ManagedSpawnPool>( m_pPrizeListItem, "LoserPrizeListItemPool" );
		}

		if( m_pMasteItemPool == null && m_pUnitMasterItem != null )
		{
			m_pUnitMasterItem.SetActive( false );
            m_pMasteItemPool = SpawnPool.Create<ManagedSpawnPool>(m_pUnitMasterItem, "LoserUnitMasterPrizeItemPool");
		}
	}

	/// <summary>
	/// Despawns every pooled row and destroys both pool objects, then clears the three spawned
	/// icons and drops all panel references.
	/// </summary>
	void OnDestroy()
	{
		if( m_pMasteItemPool != null )
		{
			m_pMasteItemPool.DespawnAll();
			Destroy( m_pMasteItemPool.gameObject );
		}

		if( m_pPrizeItemPool != null )
		{
			m_pPrizeItemPool.DespawnAll();
			Destroy(m_pPrizeItemPool.gameObject );
		}

		if (m_pClanInfo.m_imgClanIcon != null)
		{
			m_pClanInfo.m_imgClanIcon.Clear();
		}

		m_pClanInfo.m_imgClanIcon = null;
		m_pClanInfo.m_lblClanName = null;
		m_pClanInfo.m_lblSugarValue = null;
		

		if (m_pCurrentLeague.m_imgLeagueIcon != null)
		{
			m_pCurrentLeague.m_imgLeagueIcon.Clear();
		}
		m_pCurrentLeague.m_imgLeagueIcon = null;
		m_pCurrentLeague.m_lblLeagueName = null;
		m_pCurrentLeague.m_lblSugarInfo = null;

		if (m_pNextLeague.m_imgLeagueIcon != null)
		{
			m_pNextLeague.m_imgLeagueIcon.Clear();
		}
		m_pNextLeague.m_imgLeagueIcon = null;
		m_pNextLeague.m_lblLeagueName = null;
		m_pNextLeague.m_lblSugarInfo = null;
	}

	/// <summary>
	/// The medal objects start hidden. CheckScoreMedal later passes them to rows through SetMedal.
	/// </summary>
	public void Init()
	{
		for (int i = 0; i < m_BonusMedals.Length; ++i)
		{
			m_BonusMedals[i].SetActive(false);
		}

		SetLeagueInfo();
		SetClanInfo();
		RequestPrizeList();
	}

	private void RequestPrizeList()
    {

        // Both lists are cleared before the request, so rows from an earlier Init do not remain.
        // New rows are added only when the response arrives.
        if (m_listMembers != null)
        {
            m_listMembers.ClearList();
        }
		if (m_listUnitMaster != null)
		{
			m_listUnitMaster.ClearList();
		}

        WebServiceHandler webServiceHandler = WebServiceHandler.GetInstance();
        webServiceHandler.RequestLoserPrizeList(ClanInfoController.Instance.ClanWarId, ClanInfoController.Instance.ClanId, OnRequestPrizeListResponse);
    }

    private void OnRequestPrizeListResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // Only passed == 1 counts as success. Any other value leaves both lists empty.
        if (passed == 1)
        {
            JsonObjectHelper resultObj = new JsonObjectHelper(result);
            ArrayList memberList = resultObj.ToArray("prize_list");


            StartCoroutine(_PopulateMembers(memberList));
        }
    }

	


	/// <summary>
	/// A shared collect callback. The response is handled by type: "resources" updates oil and
	/// thorium, and any other string is parsed as an EnemyType troop reward.
	/// </summary>
	public void RequestCollectReward( string type )
	{
		
		WW.debug.log( WW.debug.cat.NONE, type );
		WebServiceHandler pHandler = WebServiceHandler.GetInstance();

		pHandler.RequestCollectWarReward( type, ClanInfoController.Instance.ClanWarId , ClanInfoController.Instance.ClanId, OnCollectWarRewardResponse );

	}

	public void OnCollectWarRewardResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 1)
		{
			JsonObjectHelper resultObj = new JsonObjectHelper(result);

			if( resultObj.GetString("type") == "resources" )
			{
				// Matches rows by PlayerID, so the collect button is hidden on every one of the
				// local player's rows, not only on the row that was clicked.
				for( int i = 0; i < m_listMembers.Count; ++i )
				{
					ClanWarResultLoserItem pItem = m_listMembers.GetItem( i ) as ClanWarResultLoserItem;
					if( (bool)pItem && pItem.PlayerID == Player.ID )
					{
						pItem.SetCollectVisible( false );
					}
				}

				// The returned values are treated as totals, and only the amount above the current
				// stock is added. For example, oil 5000 with 3200 held adds 1800, and any value at
				// or below the stock adds nothing.
				if( resultObj.GetInt("oil") > 0 && ( resultObj.GetInt("oil") - ( Player.GetInstance().GetData().GetNano() ) > 0 ) )
				{
					Player.GetInstance().GetData().AddResource(RESOURCE_TYPE.Nano, resultObj.GetInt("oil") - ( Player.GetInstance().GetData().GetNano() ) );
				}
				if( resultObj.GetInt("thorium") > 0 && ( resultObj.GetInt("thorium") - ( Player.GetInstance().GetData().GetThorium() ) > 0 ) )
				{
					Player.GetInstance().GetData().AddResource(RESOURCE_TYPE.Thorium, resultObj.GetInt("thorium") - ( Player.GetInstance().GetData().GetThorium() ) );
				}

			}
			else
			{
				try
				{
					
					// Enum.Parse throws for a name that is not an EnemyType. The empty catch then
					// skips the rest of this branch, including the popup.
					EnemyType pType = (EnemyType)Enum.Parse(typeof(EnemyType), resultObj.GetString("type"));

					for(int i = 0; i < m_listUnitMaster.Count; ++i )
					{
						ClanWarUnitMasterItem pItem = m_listUnitMaster.GetItem( i ) as ClanWarUnitMasterItem;
						if( (bool)pItem && pItem.PlayerID == Player.ID && pItem.TroopType == pType )
						{
							m_listUnitMaster.RemoveItem(pItem);
							m_pMasteItemPool.Despawn(pItem.gameObject);
						}
					}
					if( resultObj.GetInt("troop_amount") > 0 )
					{

						// Troops are added at the player's current research level for that type,
						// and the army data is saved before the popup is shown.
						int iLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel( pType );

						Player.GetInstance().GetArmyData().AddTroop( pType, iLevel, resultObj.GetInt("troop_amount") , AvailableSkin.Default, HeroType.NOT_DEFINED );
						Player.SerializeArmyData();

						GenericPopup pPopup = GenericPopup.Spawn();
						// In the popup text, <Value> is replaced with the formatted troop amount
						// and <Type> with the troop type's display string.
						pPopup.ShowConfirm(Lokaki.GetText("Popup_ResourcesRecieved_Message").Replace("<Value>",UtilityScript.ThousandFormat(resultObj.GetInt("troop_amount"), false)).Replace("<Type>", DorvenexUtility.EnemyTypeToString( pType )));
					}
				}
				catch( System.Exception ) 
				{
				}

			}
		}
	}
	
	/// <summary>
	/// For each EnemyType, a positive value under the type's name in the member's reward JSON
	/// spawns one row. The row holds that reward count, the "&lt;type&gt;_useCount" value, the
	/// member name and the id. Only the local player's rows get a visible collect button and the
	/// RequestCollectReward callback.
	/// </summary>
	private void CheckUnitMastery( string sJson, string sName, int id )
    {
        JsonObjectHelper memberData = new JsonObjectHelper(sJson);
		foreach( EnemyType pType in System.Enum.GetValues( typeof( EnemyType ) ) )
		{
			if( memberData.GetInt(pType.ToString() + "") > 0 )
			{
				WW.debug.log( WW.debug.cat.NONE, pType.ToString() );

				if( m_pMasteItemPool != null )
				{
					ClanWarUnitMasterItem pItem = m_pMasteItemPool.Spawn<ClanWarUnitMasterItem>();
					if( pItem )
					{
						pItem.SetTroopPortrait( pType ) ;
						pItem.SetUsedTroopCount( memberData.GetInt(pType.ToString()+"_useCount") );
						pItem.SetRewardCount( memberData.GetInt(pType.ToString()) );
						pItem.SetPlayerName( sName );
						pItem.SetCollectBtnVisible( false );
					    pItem.PlayerID = id;
						if( pItem.PlayerID == Player.ID )
						{
							pItem.SetCollectBtnVisible( true );
							pItem.SetOnClickCollectDel( RequestCollectReward );
						}

						

						if( m_listUnitMaster != null )
						{
							// The count is checked before the row is added, so rows at even
							// positions (0, 2, 4, …) get the dark color and the list alternates.
							if (m_listUnitMaster.Count % 2 == 0)
					        {
                                pItem.SetBackgroundColor(Defs.GUI_LIST_DARK_COLOR);
					        }

							m_listUnitMaster.AddItem( pItem );
						}
					}
				}
			  }
        }
    }

	/// <summary>
	/// The next league is LeagueLevel - 1, and the upper bound of its range comes from LeagueLevel
	/// - 2. For example, at level 5 the current range is MinSugar(5) - MinSugar(4) and the next
	/// panel shows league 4 as MinSugar(4) - MinSugar(3). If level - 1 has no data, the next panel
	/// is hidden and the current panel shows only its minimum.
	/// </summary>
	private void SetLeagueInfo()
	{
		 LeagueData pData = GameDataReader.GetLeagueData( ClanInfoController.Instance.LeagueLevel );
		 LeagueData pLesser = GameDataReader.GetLeagueData( ClanInfoController.Instance.LeagueLevel-1 );

		m_pNextLeague.SetActive( true );
		if( pData != null )
		{
			m_pCurrentLeague.m_lblLeagueName.Text = pData.Name;
			if( pLesser != null )
			{
				m_pCurrentLeague.m_lblSugarInfo.Text = UtilityScript.ThousandFormat( pData.MinSugar, false ) + " - " + UtilityScript.ThousandFormat( pLesser.MinSugar, false );
			}
			else
			{
				m_pCurrentLeague.m_lblSugarInfo.Text = UtilityScript.ThousandFormat( pData.MinSugar, false );
			}

			// The stored icon is passed to the factory, and the factory's result replaces the
			// stored reference.
			m_pCurrentLeague.m_imgLeagueIcon = ClanIconFactory.GetInstance().SpawnLeagueIcon(1, pData.Icon, m_pCurrentLeague.m_imgLeagueIcon);
		}
		
		if ( pLesser != null )
		{
			LeagueData pGreater = GameDataReader.GetLeagueData( ClanInfoController.Instance.LeagueLevel-2 );
			m_pNextLeague.m_lblLeagueName.Text = pLesser.Name;
			if( pGreater != null )
			{
				m_pNextLeague.m_lblSugarInfo.Text = UtilityScript.ThousandFormat( pLesser.MinSugar, false ) + " - " + UtilityScript.ThousandFormat( pGreater.MinSugar, false );
			}
			else
			{
				m_pNextLeague.m_lblSugarInfo.Text = UtilityScript.ThousandFormat( pLesser.MinSugar, false );
			}

			m_pNextLeague.m_imgLeagueIcon = ClanIconFactory.GetInstance().SpawnLeagueIcon(1, pLesser.Icon, m_pNextLeague.m_imgLeagueIcon);
		}
		else
		{
			m_pNextLeague.SetActive(false);
		}
	}

	private void SetClanInfo()
	{
		m_pClanInfo.m_lblClanName.Text = ClanInfoController.Instance.ClanName;
	    m_pClanInfo.m_lblSugarValue.Text = UtilityScript.ThousandFormat( ClanInfoController.Instance.ClanSugar , false );
		m_pClanInfo.m_imgClanIcon = ClanIconFactory.GetInstance().SpawnClanIcon(1, ClanInfoController.Instance.ClanBadgePath, m_pClanInfo.m_imgClanIcon);
	}

    /// <summary>
    /// Waits one frame first, then yields another frame whenever the timing checker's MayEndFrame
    /// returns true, so a long list is built over several frames.
    /// </summary>
    IEnumerator _PopulateMembers(ArrayList vMembers)
    {
        yield return null;
        int iCount = 1;

        VelsaniaTimingChecker pTimer = new VelsaniaTimingChecker(10);


        foreach (Hashtable member in vMembers)
        {

            if (pTimer.MayEndFrame(true))
            {
                yield return null;
            }

            if (m_pPrizeItemPool != null)
            {
                ClanWarResultLoserItem pItem = m_pPrizeItemPool.Spawn<ClanWarResultLoserItem>();
                JsonObjectHelper memberObj = new JsonObjectHelper(member);
                if (pItem)
                {
                    // Ranks start at 1, and iCount is incremented after it is passed. Row 1 then
                    // leaves iCount at 2, which is even, so the first, third and fifth rows get
                    // the dark color.
                    pItem.SetItem(member, iCount++);

                    CheckScoreMedal(pItem, memberObj.GetInt("bonus_medal"));
                    CheckUnitMastery(memberObj.GetString("rewards_json"), memberObj.GetString("name"), memberObj.GetInt("id"));

                    if (iCount % 2 == 0)
                    {
                        pItem.SetBgColor(Defs.GUI_LIST_DARK_COLOR);
                    }
                    if (pItem.PlayerID == Player.ID)
                    {
                        pItem.SetCollectDelegate(RequestCollectReward);
                    }
                }
                // If m_listMembers is missing, the spawned row is passed to Destroy instead of
                // being added to the list.
                if (m_listMembers)
                {
                    m_listMembers.AddItem(pItem);
                }
                else
                {
                    Destroy(pItem);
                }
            }

        }

    }

	/// <summary>
	/// Each title found in bonus_medal hands one medal to the row: Aggressive uses index 0, Scorer
	/// 1, Therock 2 and Recordist 4, so the array needs at least five entries. Several titles can
	/// apply to the same row.
	/// </summary>
	private void CheckScoreMedal( ClanWarScoresItem pItem, int iValue )
	{
		if( ClanWarScores.HasTitle( ClanWarScores.WarTitles_e.Aggressive, iValue ) )
		{
			pItem.SetMedal( m_BonusMedals[0] );
		}
		if( ClanWarScores.HasTitle( ClanWarScores.WarTitles_e.Scorer, iValue ) )
		{
			pItem.SetMedal( m_BonusMedals[1] );
		}
		if( ClanWarScores.HasTitle( ClanWarScores.WarTitles_e.Therock, iValue ) )
		{
			pItem.SetMedal( m_BonusMedals[2] );
		}
		if( ClanWarScores.HasTitle( ClanWarScores.WarTitles_e.Recordist, iValue ) )
		{
			pItem.SetMedal( m_BonusMedals[4] );
		}
	}

	/// <summary>
	/// Opens the reward info popup only when the popup manager returns one.
	/// </summary>
	public void OpenLoserInfoPopup()
	{
		ClanLoserRewardInfoPopup pPopup = UIPopupManager.GetPopup<ClanLoserRewardInfoPopup>(false);
		if( pPopup != null )
		{
			pPopup.Open();
		}
	}
}
