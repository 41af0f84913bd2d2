/*
 * Fills a scroll list, a container or both with one army item per troop type. Amounts come from
 * the given ArmyData, or from the player's whole army when none is set. The first pass, after
 * creation or ClearInfo, spawns items from a pool of clones of the sample and records their types
 * in order. It adds them to the lists and sizes the background. Later passes only update the
 * amounts of items found through that order. With auto update, Update refreshes on a timer. The
 * object hides itself whenever a list it has is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class WelcomeScreenArmyScrollList : AutoReferenceMonoBehaviour
{
	[SerializeField]	protected UIScrollList					m_scrollList;
	[SerializeField]	protected UIContainer					m_pContainer;
	[SerializeField]	protected SpriteRoot					m_spriteBackground;

	[SerializeField]	protected WelcomeScreenArmyItemView		m_pArmyItemSample;

	[SerializeField]	protected bool							m_bAutoUpdate;
	[SerializeField]	protected bool							m_bCreateOnlyNeeded;

	[SerializeField]	protected bool							m_bFadeInOnCreate = true;

	[SerializeField]	protected SpriteText					m_labelSpentUnits;

	/// <summary>
	/// The pool is named after the sample and this instance's ID, so each list gets its own pool.
	/// If a pool with that name is already registered, it is reused.
	/// </summary>
	protected SpawnPool						m_poolArmyItem;

	protected bool							m_bInitialized = false;

	protected  VelsaniaTimingChecker				m_pTimerArmy;

	protected ArmyData							m_pArmyData;

	/// <summary>
	/// Types of the created items in creation order. A type's position here is its item's index in
	/// the container or scroll list.
	/// </summary>
	private List<EnemyType>					m_listItemTypes = new List<EnemyType>();

	protected void Awake()
	{
		// Configure items pools.
		if(m_pArmyItemSample!=null)
		{
			// The sample is deactivated so that only its pooled clones are shown.
			m_pArmyItemSample.gameObject.SetActive(false);
			string sPoolName = m_pArmyItemSample.gameObject.name + "Pool"+GetInstanceID();
			m_poolArmyItem = PoolManager.GetInstance().GetPool<ManagedSpawnPool>(sPoolName);
			if (m_poolArmyItem == null)
			{

				m_poolArmyItem = SpawnPool.Create<ManagedSpawnPool>( m_pArmyItemSample.gameObject, sPoolName, true, 9, 0);
				if(m_poolArmyItem != null)
				{
					m_poolArmyItem.Start();
				}

			}

		}
		// Only with auto update does a timer exist. Update polls it and calls UpdateInfo when it
		// fires.
		if (m_bAutoUpdate)
		{	
			m_pTimerArmy = new VelsaniaTimingChecker(10);
			m_pTimerArmy.SetDelayRate(0.4f);
		}
	}


	protected void Update()
	{
		if (m_pTimerArmy != null && m_pTimerArmy.MayEndFrame(true) )
		{
			UpdateInfo();
	
		}	
	}
	/// <summary>
	/// Clearing also resets the initialized flag, so the next UpdateInfo rebuilds every item from
	/// scratch.
	/// </summary>
	public void ClearInfo()
	{
		if(m_scrollList != null)
		{
			m_scrollList.ClearList(false);
		}

		if (m_pContainer != null)
		{
			m_pContainer.Clear(false);
		}

		if(m_poolArmyItem !=null)
		{
			m_poolArmyItem.DespawnAll();
		}
		m_listItemTypes.Clear();
		m_bInitialized= false;
	}

	/// <summary>
	/// Passing null makes later updates use the player's whole army.
	/// </summary>
	public void SetArmyData(ArmyData pArmyData)
	{
		m_pArmyData = pArmyData;
		UpdateInfo();
	}

	public void UpdateInfo()
	{
		ArmyData pArmyDataTouse = null;
		if (m_pArmyData == null)
		{
			pArmyDataTouse = Player.GetInstance().GetArmyDataAll();
		} 
		else
		{
			pArmyDataTouse = m_pArmyData;
		}
		UpdateInfo(pArmyDataTouse);
	}

	public void UpdateInfo(ArmyData pArmyData)
	{
		// An update needs at least one list to fill and a pool to spawn from.
		if (m_scrollList == null && m_pContainer == null) 
		{
			return;
		}

		if (m_poolArmyItem == null) 
		{
			return;
		}


		// Store the position of the item sample, in order to apply it to each new item.
		Vector3 vPosSample = m_pArmyItemSample.transform.localPosition;

		// Iterate within all enemy types in order to spawn all in it.
		EnemyType[] eTroopTypeList = DorvenexUtility.GetEnemyTypesList();
		AvailableSkin eAvailableSkin =  AvailableSkin.Default;

		// This is read before the loop because m_bInitialized is only set at the very end.
		bool bFirstInitialization = m_bInitialized == false;

		// In replays the defensors are shown too.
		if (GameModeChanger.IsReplay())
		{
			// In replays, defensor types follow the enemy types, so they get the later item
			// positions.
			eTroopTypeList = UtilityScript.Merge<EnemyType>(new EnemyType[][] {DorvenexUtility.GetEnemyTypesList(), DorvenexUtility.GetDefensorTypesList()});
		}

		for (int iTroopIndex=0; iTroopIndex < eTroopTypeList.Length; iTroopIndex++)
		{
			EnemyType _troopType = eTroopTypeList[iTroopIndex];

			int iTroopAmount = pArmyData.GetAmountByType (_troopType);

			WelcomeScreenArmyItemView pItemArmy = null;
			if (bFirstInitialization == true)
			{
				bool bCreate = true;
				// With m_bCreateOnlyNeeded, types with zero units get no item. Later passes look
				// items up by the order in which their types were added.
				if(m_bCreateOnlyNeeded && iTroopAmount <= 0)
				{
					bCreate = false;
				}

				if(bCreate == true)
				{
					pItemArmy = m_poolArmyItem.Spawn<WelcomeScreenArmyItemView>();
					
					if(pItemArmy != null)
					{
						m_listItemTypes.Add(_troopType);
						pItemArmy.SetIcon(_troopType, eAvailableSkin);

						if(m_bFadeInOnCreate == true)
						{
							// The fade delay follows the type's index, including types that got no
							// item. The type at index 4 fades in after 0.4 s.
							pItemArmy.AnimateShow(iTroopIndex*0.1f);

						}
					}
				}
			} 
			else
			{
				// Items already created. Only types that got an item are looked up.
				int iItemIndex = m_listItemTypes.IndexOf(_troopType);
				// A type skipped on the first pass keeps having no item until ClearInfo, even if
				// its amount later becomes positive.
				if (iItemIndex >= 0 )
				{
					// When both exist, items are looked up in the container.
					if (m_pContainer!=null)
						pItemArmy = m_pContainer.GetItem<WelcomeScreenArmyItemView>(iItemIndex);
					else if (m_scrollList!=null)
						pItemArmy = (WelcomeScreenArmyItemView)m_scrollList.GetItem(iItemIndex);
				}
			}

				

			if (pItemArmy != null) 
			{
				pItemArmy.SetAmount(iTroopAmount);
				
				// We should add it to the sample only on one initialization. Not always.
				if (bFirstInitialization == true)
				{
					if (m_scrollList != null)
						m_scrollList.AddItem(pItemArmy);
				
					if (m_pContainer != null)
					{
						// Add the item.
						m_pContainer.AddItem(pItemArmy);
						
						// Fix, apply the position to the stat item.
						Transform tItemTransform = pItemArmy.transform;
						// Each new item takes the sample's local position and unit scale.
						// UpdatePosition after the loop then lays the items out.
						tItemTransform.localPosition = vPosSample;
						tItemTransform.localScale = Vector3.one;
					}
				}
			}
			
		}
		
		if (bFirstInitialization == true)
		{
			// Update the list.
			if (m_scrollList != null)
			{
				m_scrollList.ScrollPosition = 0;
			}
			
			if (m_pContainer != null)
			{
				// Update the list.
				m_pContainer.UpdatePosition();
				
				// The background needs to be updated.
				if(m_spriteBackground != null)
				{
					Vector3 vBackgroundSize = m_spriteBackground.GetSize();
					// The background width is the larger of the container width and the label
					// width, plus 8. A 200 container and a 230 label give 238.
					vBackgroundSize.x = m_pContainer.GetSize().x;

					if(m_labelSpentUnits != null)
					{
						vBackgroundSize.x = Mathf.Max(m_labelSpentUnits.GetSize().x, vBackgroundSize.x);
					}

					vBackgroundSize.x += 8;
					m_spriteBackground.SetSize(vBackgroundSize);
				}
			}
		}


        // The object is hidden if either list that exists is empty, and shown otherwise.
        if ((m_scrollList != null && m_scrollList.Count == 0) ||
		    (m_pContainer != null && m_pContainer.GetCount() == 0))
           gameObject.SetActive(false); 
		else gameObject.SetActive(true); 
		m_bInitialized = true;
	}
	
	public WelcomeScreenArmyItemView GetItem(int iIndex)
	{
		// Only the scroll list is consulted, and the index is checked against its count.
		if(iIndex < 0 || iIndex >= m_scrollList.Count)
		{
			return null;
		}
		
		IUIListObject pListItem = m_scrollList.GetItem(iIndex);
		
		if(pListItem is WelcomeScreenArmyItemView)
		{
			return (WelcomeScreenArmyItemView)pListItem;
		}
		
		return null;
	}
	
	public bool IsEmpty()
	{
		// The container decides when present. With neither list, the result is empty.
		if (m_pContainer != null)
		{
			if (m_pContainer.GetCount() == 0)
				return true;
			return false;
		}

		if (m_scrollList!=null)
		{
			if ( m_scrollList.Count == 0 )
			{
				return true;
			}
			return false;
		}
		
		return true;
	}



}
