/*
 * Drives a hero popup with two views: a locker view for browsing, buying and equipping hero skins,
 * and a defender view that shows the hero's defender bonus text, priority text and first two
 * skills, with a button to choose that hero as defender. Opening resets to the locker view, and
 * waking picks the player's current hero, whose skins are laid out in fixed icon rows when they
 * fit or in pooled scroll-list containers when they don't. Selecting an icon moves a selection
 * marker, previews the skin on the hero model and switches between the Buy and Equip buttons.
 * Buying keeps the pending item, asks for confirmation, then purchases behind a blocking loading
 * screen and equips the skin on success. Both views share one hero icon, name, level label and
 * experience bar, which are moved onto per-view anchor transforms.
 */
using UnityEngine;
using System;

public class HeroesSkinPopup : BaseSelectHeroPopup 
{
	#region Edit Constants
	#endregion
	
	#region Constants
	#endregion

	#region Members
	#endregion

	#region Serialize Information
	
	/// <summary>
	/// Anchor transforms for one view; SetLockerInfo and SetDefenderInfo copy these world positions
	/// onto the shared hero widgets, so each view places the same widgets differently.
	/// </summary>
	[System.Serializable]
	internal class HeroSkinPopupInfo
	{
		[SerializeField] public Transform m_timgHeroIcon;
		[SerializeField] public Transform m_tlblHeroName;
		[SerializeField] public Transform m_tlblLevel;
		[SerializeField] public Transform m_tprogressHeroExperience;
	}
	
	/// <summary>
	/// LOCKER is the skin view and DEFENDER the defender view; section tab index 0 maps to LOCKER
	/// and 1 to DEFENDER in OnInputSectionTab and SetCurrentView.
	/// </summary>
	internal enum CurrentView
	{
		LOCKER,
		DEFENDER,
	}
	
	[SerializeField] private HeroesSkinPopup.HeroSkinPopupInfo m_DefenderHeroInfo;
	[SerializeField] private HeroesSkinPopup.HeroSkinPopupInfo m_LockerHeroInfo;
	[SerializeField] protected SpriteText m_labelSkinNameEquipped;
	[SerializeField] protected SpriteText m_labelHeroSkinName;
	[SerializeField] protected SimpleSprite m_imgHeroIcon;
	[SerializeField] protected SpriteText m_labelHeroDescription;
	[SerializeField] protected GameObject m_pHeroAttributes;
	
	/// <summary>
	/// Single marker sprites that are re-parented between icon views: m_imgSelection follows the
	/// selected icon and m_imgEquiped the equipped one.
	/// </summary>
	[SerializeField] protected UISimpleSprite m_imgSelection;
	[SerializeField] protected UISimpleSprite m_imgEquiped;
	[SerializeField] protected UISimpleSprite[] m_vTabs;
	
	[SerializeField] protected UIContainer m_pAlignerIconLine;
	[SerializeField] protected UIScrollList m_listSkinIcon;
	[SerializeField] protected ManagedSpawnPool m_poolSkinIcon;
	
	[SerializeField] protected UIContainer m_pAlignerBuyButton;
	[SerializeField] protected UIButton m_buttonSkinBuy;
	[SerializeField] protected ResourceIcon m_imgResourceIcon;
	[SerializeField] protected UIButton m_buttonSkinEquip;
		
	[SerializeField] protected ShoppingPaging m_pPages;
	[SerializeField] protected FindMatchDiscountTag m_pDiscount;		
	
	[SerializeField] protected FindMatchSkillIcon[] m_vSkillIcon;
	/// <summary>
	/// Row containers found under m_pAlignerIconLine in Awake; the row count times the first row's
	/// slot count is the capacity of the fixed layout.
	/// </summary>
	protected UIContainer[] m_vIconLine;
	/// <summary>
	/// Selected and equipped icons are tracked separately so each marker can be detached from its
	/// previous view before moving to the next.
	/// </summary>
	protected FindMatchSkinView m_pSkinViewSelected;	
	protected FindMatchSkinView m_pSkinViewEquipped;	
	protected CollectableItemData m_pSelectedData;
	/// <summary>
	/// Item waiting for purchase confirmation; set by AskPurchaseSkin and cleared by either the
	/// confirm or the cancel callback.
	/// </summary>
	protected CollectableItemData m_pPurchasingData;
	
	[SerializeField] private GameObject m_pLockerParentObj;
	
	[SerializeField] private GameObject m_pDefenderParentObj;
	
	private HeroesSkinPopup.CurrentView m_eCurrentView;
						
	// Draging icons
	[SerializeField] protected ManagedSpawnPool m_poolSingleSkinIcon;
	
	[SerializeField] private UITiledSprite[] m_vTabsSections;
	[SerializeField] private SpriteText m_lblDefenderPriorityListInfo;
	[SerializeField] private SpriteText m_lblBaseDefendBonusInfo;
	[SerializeField] 
	private FindMatchSkillIcon[] m_vIconsDefender;

	[SerializeField] private UIButton m_btnSelectDefender;

	// SKill Info
	[SerializeField] 
	private SpriteText[] m_lblSkillInfo;	
	
	#endregion

	#region Property
	#endregion
	
	public Vector3 INV_SIZE = new Vector3(0.0001f, 0.0001f, 0.0001f);

	#region MonoBehaviour Functions
	protected override void Awake()
	{
		base.Awake();
		
		if(m_pAlignerIconLine != null)
		{		
			// Each direct UIContainer child is treated as one row of skin slots; if the aligner is
			// missing the array stays null and SetIconsView treats the fixed layout as having no
			// capacity.
			m_vIconLine = UtilityScript.GetComponentsInChildren<UIContainer>(m_pAlignerIconLine.gameObject, false);			
		}
		
		if(m_buttonSkinBuy != null)
		{
			// Both action buttons start hidden; SetSelectedSkin shows one of them only once a skin
			// is selected.
			m_buttonSkinBuy.gameObject.SetActive(false);			
		}
		
		if(m_buttonSkinEquip != null)
		{
			m_buttonSkinEquip.gameObject.SetActive(false);
		}		
				
	}
	
	protected override void Start()
	{				
		base.Start();				
		
		// add delegates
		for(int i = 0; i < m_vTabs.Length; i++)
		{
			// Each tab's Data holds its index so the input handlers can read back which tab was
			// pressed.
			if(m_vTabs[i] != null)
			{
				m_vTabs[i].Data = i;
				m_vTabs[i].AddInputDelegate(OnInputTab);
			}
		}
		
		for(int i = 0; i < m_vTabsSections.Length; i++)
		{
			if(m_vTabsSections[i] != null)
			{
				m_vTabsSections[i].Data = i;
				m_vTabsSections[i].AddInputDelegate(OnInputSectionTab);
			}
		}
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		for(int i = 0; i < m_vSkillIcon.Length; i++)
		{
			if(m_vSkillIcon[i] != null)
			{
				m_vSkillIcon[i].Clear();
			}
		}
		
		for(int i = 0; i < m_vIconsDefender.Length; i++)
		{
			if(m_vIconsDefender[i] != null)
			{
				m_vIconsDefender[i].Clear();
			}
		}
		// Clearing the factory after every icon has released its skill icon.
		SkillIconFactory.GetInstance().Clear();
	}
	#endregion	
	
	#region Base Popup functions
	public override void Open()
	{
		base.Open();
		// Every open starts in the locker view and repositions the shared widgets to the locker
		// anchors before the view is switched.
		this.m_eCurrentView = CurrentView.LOCKER;
		SetLockerInfo();
		SetCurrentView(this.m_eCurrentView);
	}

	protected override void OnClickCloseButton()
	{
		base.OnClickCloseButton();
	}
	
	protected override void OnWake()
	{		
		base.OnWake();
		
		// Falls back to HERO_MAXIMUS when there is no player or no player data yet.
		HeroType eHero = HeroType.HERO_MAXIMUS;
		
		if(Player.HasInstance () && Player.GetInstance ().GetData () != null) {		
			eHero = Player.GetInstance().GetData().GetCurrentHeroType();
		}
		
		SetHero(eHero);
		
		m_bIsHeroLocked = IsHeroLocked(eHero);		
		
		if(m_pHeroInstance != null)
		{
			// Turns the hero model 180 degrees around Y.
			this.m_pHeroInstance.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
		}
		
		// Resets the info tabs to the attributes panel each time the popup wakes.
		SetTabViewInfo(0);
		
	}

	protected override void AfterWake()
	{
		base.AfterWake();
		
		TutorialMisc.Finish(new string[]{"HeroDefender_WaitFinishOpenLockerRoom"});
	}	

	protected override void OnClose()
	{
		base.OnClose();
		
	}


	protected override void OnSleep()
	{
		base.OnSleep();
	}
	#endregion
	
	#region BaseSelectHeroPopup base functions
	/// <summary>
	/// Rebuilds the skin icons for the new hero. For a locked hero it shows the default hero's
	/// skills at the locked level and uses the first purchasable skin as the equipped-skin name and
	/// icon, since the player has no equipped skin to show. If the defender view is open, its panel
	/// is refreshed too.
	/// </summary>
	public override void SetHero(HeroType eHero, bool bHeroLocked) 
	{
		base.SetHero (eHero, bHeroLocked);
		
		if(IsSkinListVisible())
		{
			ReloadSkinIconView();
		}		
		
		if(bHeroLocked)
		{
			HeroInfo heroInfo = HeroInfo.CreateDefaultHero(eHero);
			LoadHeroSkills(heroInfo, true);

			CollectableItemData[] vData = SingletonClass<UnitsSkinManager>.GetInstance().GetPurchasableHeroSkins(eHero);
			if(vData != null && vData.Length > 0)
			{
				SetEquippedSkinInfo(vData[0]);
			}				
		}

		if(m_eCurrentView == CurrentView.DEFENDER)
		{
			SetHeroDefenderInfo();
		}
	}
	
	/// <summary>
	/// Fills skill icon slots in order from the hero's skill list; slots past the end of the list
	/// are cleared. A locked hero gets level -1 for every skill, the same convention
	/// SetHeroDefenderInfo uses. A null hero clears every slot.
	/// </summary>
	protected override void LoadHeroSkills(HeroInfo pHeroInfo, bool bHeroLocked) 
	{
		base.LoadHeroSkills(pHeroInfo, bHeroLocked);
		
		if(pHeroInfo != null)
		{
			HeroInfo.SkillInfo[] vInfo = pHeroInfo.GetAllSkillInfo();			
			for(int i = 0; i < m_vSkillIcon.Length; i++)
			{
				if(m_vSkillIcon[i] == null)
				{
					continue;
				}
				
				if(i < 0 || i >= vInfo.Length) {
					m_vSkillIcon[i].Clear();
				}
				else {
					SkillType eSkillType = vInfo[i].GetSkillType();
					int iSkillLevel;
					if (bHeroLocked) {
						iSkillLevel = -1;
					}
					else {
						iSkillLevel = vInfo[i].GetLevel();
					}
					m_vSkillIcon[i].SetSkill(eSkillType, iSkillLevel);
				}
			}
		}
		else
		{
			for(int i = 0; i < m_vSkillIcon.Length; i++)
			{
				m_vSkillIcon[i].Clear();
			}
		}
	}
	#endregion

	#region functions
	/// <summary>
	/// Only reacts to press events whose target carries an integer Data, the tab index set in
	/// Start.
	/// </summary>
	protected void OnInputTab(ref POINTER_INFO ptr)
	{
		if(ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			if (ptr.targetObj is IEZDragDrop)
			{
				if(ptr.targetObj.Data is Int32)
				{			
					int iIndex = (int) ptr.targetObj.Data;
					SetTabViewInfo(iIndex);					
					VelsaniaAudioList.GetInstance().Play("Click_Positive");
				}
			}

		}
	}

	/// <summary>
	/// Clicks are ignored while the current hero is locked, so a locked hero's skins can't be
	/// selected.
	/// </summary>
	protected void OnClickIcon(FindMatchSkinView pIcon)
	{
		Debug.Log ("OnClickIcon");
		if (!IsHeroLocked(m_eCurrentHero)) {
			SetSelectedIcon(pIcon);
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
		}
	}
	
	/// <summary>
	/// Starts the purchase flow for the selected icon's item; the result arrives later through the
	/// confirmation popup callbacks.
	/// </summary>
	protected void OnClickBuy()
	{
		if(m_pSkinViewSelected != null)
		{
			CollectableItemData pData = m_pSkinViewSelected.GetCollectableItemData();
			if(pData != null)
			{
				AskPurchaseSkin(pData);
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
			}
		}
	}
	
	protected void OnClickEquip()
	{
		Debug.Log ("OnClickEquip");
		if(m_pSkinViewSelected != null)
		{
			// Applies and saves the selected skin with the marker animation, then RefreshSelection
			// updates the buttons so Equip now shows as disabled for the current skin.
			SetEquippedSkin(m_pSkinViewSelected, true, true);
			RefreshSelection();
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
		}
	}
	
	/// <summary>
	/// Both model values are constants, used whichever hero is shown.
	/// </summary>
	protected override Vector3 GetHeroModelScale() 
	{
		// HERO_STICKS
		return new Vector3(13f, 13f, 13f);
	}
	
	protected override Vector3 GetHeroModelInitPos() 
	{
		// HERO_STICKS
		return new Vector3(3.320663f, 88.11195f, 0f);
	}
	
	/// <summary>
	/// Hook for subclasses; returning false makes SetHero skip rebuilding the skin icons.
	/// </summary>
	protected virtual bool IsSkinListVisible()
	{
		return true;
	}
		
	/// <summary>
	/// Index 0 shows the attribute panel, 1 the hero bio and 2 the hero tips in the description
	/// label. Any other index shows the description label with whatever text it already had. The
	/// tab highlight is always updated, even when a panel is missing and the method returns early.
	/// </summary>
	protected void SetTabViewInfo(int iIndex)
	{
		DorvenexUtility.SetTabActiveIndex(m_vTabs, iIndex);
		
		if(m_pHeroAttributes == null)
		{
			return;
		}
		
		if(m_labelHeroDescription == null)
		{
			return;	
		}
		
		if(iIndex == 0)
		{
			m_pHeroAttributes.gameObject.SetActive(true);
			m_labelHeroDescription.gameObject.SetActive(false);
		}
		else
		{
			m_pHeroAttributes.gameObject.SetActive(false);
			m_labelHeroDescription.gameObject.SetActive(true);
			
			if(iIndex == 1)
			{
				m_labelHeroDescription.Text = DorvenexUtility.GetHeroBios(m_eCurrentHero);
			}
			else if(iIndex == 2)
			{
				m_labelHeroDescription.Text = DorvenexUtility.GetHeroTips(m_eCurrentHero);
			}
		}
	}

	protected virtual void ReloadSkinIconView()
	{	
		// Rebuilds the icons from the purchasable skins of the current hero; while building, the
		// icon for the hero's current skin becomes both selected and equipped.
		this.SetIconsView(SingletonClass<UnitsSkinManager>.GetInstance().GetPurchasableHeroSkins(m_eCurrentHero));
		
		if(this.m_pSkinViewSelected != null)
		{
			// A zero duration scrolls to the selected icon at once; the animated equip path uses
			// 0.3.
			this.m_pSkinViewSelected.ScrollToMe(0f);
		}
	}
	
	/// <summary>
	/// Chooses the layout by capacity. For example, 3 rows of 4 slots give 12 slots, so 12 skins
	/// fill the fixed rows and 13 switch to the scroll list. Clear runs before the null check, so
	/// null input leaves every icon hidden and nothing selected.
	/// </summary>
	public void SetIconsView(CollectableItemData[] vItemsData)
	{
		int iSlotCount = 0;
		int iTotalSlot = 0;
		if(m_vIconLine != null && m_vIconLine.Length > 0)
		{
			iSlotCount = m_vIconLine[0].m_uiObjects.Length;
			iTotalSlot = iSlotCount * m_vIconLine.Length;
		}

		Clear();
		
		if(vItemsData == null)
		{
			return;
		}

		if(vItemsData != null)
		{			
			if(vItemsData.Length <= iTotalSlot)
			{ // line
				SetIconsViewLine(vItemsData);
			}
			else
			{ // scrolllist
				SetIconsViewScrollList(vItemsData);
			}
		}
	}
	
	protected void SetIconsViewLine(CollectableItemData[] vItemsData)
	{
		if(m_pAlignerIconLine == null)
		{
			return;
		}
		
		// Slot count per row comes from the first row, so every row is assumed to hold the same
		// number of slots.
		int iSlotCount = m_vIconLine[0].m_uiObjects.Length;
		AvailableSkin eCurrentSkinType = SingletonClass<UnitsSkinManager>.GetInstance().GetCurrentHeroSkin(m_eCurrentHero);
		bool bIsHeroLocked = IsHeroLocked(m_eCurrentHero);
		
		this.m_pAlignerIconLine.gameObject.SetActive(true);
		
		for(int i = 0; i < vItemsData.Length; i++)
		{			
			// Fills rows left to right; with 4 slots per row, item 5 goes to row 1, cell 1
			// (integer division, then remainder).
			int iLineIndex = Mathf.FloorToInt(i/iSlotCount);
			int iCellIndex = i % iSlotCount;
			
			if(m_vIconLine[iLineIndex] != null)
			{
				m_vIconLine[iLineIndex].gameObject.SetActive(true);
				if(m_vIconLine[iLineIndex].m_uiObjects[iCellIndex] != null)
				{
					FindMatchSkinView pView = m_vIconLine[iLineIndex].m_uiObjects[iCellIndex].GetComponent<FindMatchSkinView>();
					if(pView != null)
					{
						pView.gameObject.SetActive(true);
						pView.SetData(vItemsData[i]);
											
						// A locked hero's icons get no click delegate and no selection, matching
						// the check in OnClickIcon.
						if(!bIsHeroLocked)
						{
							pView.SetClickDelegate(OnClickIcon);
							
							if(eCurrentSkinType == vItemsData[i].m_eSkinType)
							{
								SetSelectedIcon(pView);
								SetEquippedSkin(pView);
							}
						}						
					}
				}	
			}
		}
		
		// Re-aligns the rows once all visible slots are filled.
		m_pAlignerIconLine.UpdatePosition(true);

	}
	
	/// <summary>
	/// Spawns pooled containers that each hold iLineCount vertically stacked slots, one container
	/// per scroll-list column. Returns without showing anything if the list, the pool, its prefab
	/// or the prefab's container component is missing.
	/// </summary>
	protected void SetIconsViewScrollList(CollectableItemData[] vItemsData)
	{
		if(m_listSkinIcon == null)
		{
			return;
		}
		
		SpawnPool pool = m_poolSingleSkinIcon;
		if(pool == null || pool.GetPrefab() == null)
		{
			return;
		}
		
		FindMatchSkinViewContainer pPrefab = pool.GetPrefab().GetComponent<FindMatchSkinViewContainer>();
		if(pPrefab == null)
		{
			return;
		}
		
		m_listSkinIcon.gameObject.SetActive(true);
		AvailableSkin eCurrentSkinType = SingletonClass<UnitsSkinManager>.GetInstance().GetCurrentHeroSkin(m_eCurrentHero);
		bool bIsHeroLocked = IsHeroLocked(m_eCurrentHero);
		int iLineCount = pPrefab.GetViewSlotCount();
			
		// set as a single line skin				
		int iChunkSize = Mathf.CeilToInt(vItemsData.Length/(float)iLineCount);
		for(int i = 0; i < iChunkSize; i++)
		{
			FindMatchSkinViewContainer pNewView = pool.Spawn<FindMatchSkinViewContainer>();
			if(pNewView == null)
			{
				// Stops adding columns as soon as the pool can't spawn one.
				break;
			}
			
			CollectableItemData[] vNewItems = new CollectableItemData[iLineCount];
			for(int iItemIndex = 0; iItemIndex < vNewItems.Length; iItemIndex++)
			{		
				int iViewIndex = (iItemIndex * iChunkSize) + i;
				if(iViewIndex < vItemsData.Length)
				{					
					vNewItems[iItemIndex] = vItemsData[iViewIndex];
				}
			}
			pNewView.SetData(vNewItems);

			m_listSkinIcon.AddItem(pNewView);
			
			if(!bIsHeroLocked)
			{
				FindMatchSkinView[] arraySkinView = pNewView.GetSkinView();
				for (int iViewIndex = 0; iViewIndex < arraySkinView.Length; iViewIndex++) {
					FindMatchSkinView skinView = arraySkinView[iViewIndex];
					// Empty trailing slots (null items) get no click delegate.
					if(skinView != null && vNewItems[iViewIndex] != null) {

						skinView.SetClickDelegate(OnClickIcon);
						if(vNewItems[iViewIndex].m_eSkinType == eCurrentSkinType &&  skinView != null)
						{
							SetSelectedIcon(skinView);
							SetEquippedSkin(skinView);
						}
					}
				}
			}
		}
	}
	
	protected void Clear()
	{
		// Resetting selection and equipped state first hides both markers and both action buttons
		// and clears the skin name label.
		SetSelectedIcon(null);
		SetEquippedSkin(null);
		
		if(m_pPages != null)
		{
			m_pPages.Clear();
		}
		
		if(m_listSkinIcon != null)
		{
			m_listSkinIcon.ClearList(false);
			m_listSkinIcon.gameObject.SetActive(false);
		}
		
		if(m_vIconLine != null)
		{
			for(int i = 0; i < m_vIconLine.Length; i++)
			{				
				UIContainer pAligner = m_vIconLine[i];
				// Every fixed slot is emptied, hidden and loses its click delegate, so stale views
				// from the previous hero can't be clicked.
				for(int iItemIndex = 0; iItemIndex < pAligner.m_uiObjects.Length; iItemIndex++)
				{
					if(pAligner.m_uiObjects[iItemIndex] != null)
					{
						FindMatchSkinView pView = pAligner.m_uiObjects[iItemIndex].GetComponent<FindMatchSkinView>();
						if(pView != null)
						{
							pView.SetData(null);
							pView.gameObject.SetActive(false);
							pView.SetClickDelegate(null);
						}
					}

					
					pAligner.gameObject.SetActive(false);
				}
			}
		}
		
		if(m_pAlignerIconLine != null)
		{
			m_pAlignerIconLine.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Detaches the marker from the previous icon, or re-activates it if nothing was selected
	/// because a null selection hides it. The field is assigned last so the previous icon is still
	/// known while detaching; passing the already selected icon just re-attaches the marker and
	/// re-runs SetSelectedSkin.
	/// </summary>
	public void SetSelectedIcon(FindMatchSkinView pIcon)
	{
		if(m_pSkinViewSelected != null)
		{
			if(m_imgSelection != null)
			{
				m_pSkinViewSelected.RemoveSprite(m_imgSelection);
			}
		}
		else
		{
			if(m_imgSelection != null)
			{
				m_imgSelection.gameObject.SetActive(true);
			}
		}

		if(pIcon != null)
		{
			pIcon.AddSprite(m_imgSelection);
			SetSelectedSkin(pIcon.GetCollectableItemData ());
		}
		else
		{
			if(m_imgSelection != null)
			{
				m_imgSelection.gameObject.SetActive(false);
			}
			SetSelectedSkin(null);
		}

		m_pSkinViewSelected = pIcon;
	}
	
	/// <summary>
	/// Does nothing unless both action buttons exist. Otherwise it hides both buttons and shows
	/// one: Equip for a purchased skin, disabled when that skin is already the hero's current skin,
	/// or Buy with its price for an unpurchased one. The local bHeroLocked flag here means the Buy
	/// branch was taken. Only that branch keeps the discount tag, whose visibility
	/// SetButtonBuyPrice decides.
	/// </summary>
	protected void SetSelectedSkin(CollectableItemData pData)
	{
		if(m_buttonSkinBuy == null || m_buttonSkinEquip == null)
		{
			return;
		}

		bool bHeroLocked = false;
		m_pSelectedData = pData;
		m_buttonSkinBuy.gameObject.SetActive(false);
		m_buttonSkinEquip.gameObject.SetActive(false);

		if(pData != null)
		{
			if(pData.HasPurchased())
			{
				// Equip
				m_buttonSkinEquip.gameObject.SetActive(true);
				AvailableSkin eCurrentSkinType = SingletonClass<UnitsSkinManager>.GetInstance().GetCurrentHeroSkin(m_eCurrentHero);
				if(eCurrentSkinType == pData.m_eSkinType)
				{
					m_buttonSkinEquip.SetControlEnabled(false);
					if(m_buttonSkinEquip.spriteText != null)
						m_buttonSkinEquip.spriteText.Text = Lokaki.GetText(1279);
				}
				else
				{
					m_buttonSkinEquip.SetControlEnabled(true);
					if(m_buttonSkinEquip.spriteText != null)
						m_buttonSkinEquip.spriteText.Text = Lokaki.GetText(1261);
				}
				SetHeroLockedText(null);
			}	
			else
			{
				// Buy skin
				m_buttonSkinBuy.gameObject.SetActive(true);
				SetButtonBuyPrice(pData);
				bHeroLocked = true;
				SetHeroLockedText(Lokaki.GetText(1281));
			}

			if(m_labelHeroSkinName != null)
			{
				m_labelHeroSkinName.Text = Lokaki.GetText(pData.GetLokakiId());	
			}

			// The skin is applied to the 3D preview even when it isn't purchased, as long as the
			// hero itself is unlocked.
			if(m_pHeroInstance != null && !IsHeroLocked(m_eCurrentHero))
			{
				SingletonClass<UnitsSkinManager>.GetInstance().SetHeroSkinType(m_eCurrentHero, 
				                                            					m_pHeroInstance, 
											pData);					
			}
		}
		else
		{
			if(m_labelHeroSkinName != null)
			{
				m_labelHeroSkinName.Text = string.Empty;
			}
		}		
		
		// hide discount tag if not buying skin
		if(!bHeroLocked)
		{
			if(m_pDiscount != null)
			{
				m_pDiscount.SetVisible(false, false);
			}
		}		
	}
	
	/// <summary>
	/// A negative price means the item can't be bought with in-game resources, so the buy button
	/// and discount tag are hidden. IAP prices are shown with DecimalFormat and no resource icon.
	/// Other prices are rounded to whole units for ThousandFormat, so 1499.6 shows as 1500, and an
	/// Undefined resource type shows the Cash icon.
	/// </summary>
	protected void SetButtonBuyPrice(CollectableItemData pData)
	{
		float fPrice = pData.GetPrice();
		RESOURCE_TYPE eResourceType = pData.m_eResourceType;
		
		bool bCanPurchaseWithResource = fPrice >= 0;
		if(m_pDiscount != null)
		{
			if(pData.HasDiscount() && bCanPurchaseWithResource)
			{
				m_pDiscount.SetVisible(true, true);  
				m_pDiscount.SetPriceFactor(pData.m_fPriceFactor);
			}
			else
			{
				m_pDiscount.SetVisible(false, false);
			}
		}
		
		if(m_buttonSkinBuy != null)
		{		
			if(bCanPurchaseWithResource)
			{
				if(m_buttonSkinBuy.spriteText != null && m_imgResourceIcon != null)
				{
					if(eResourceType == RESOURCE_TYPE.IAP) {
						m_imgResourceIcon.gameObject.SetActive(false);
					}
					else {
						m_imgResourceIcon.gameObject.SetActive(true);
						if(eResourceType == RESOURCE_TYPE.Undefined) {
							m_imgResourceIcon.SetResourceState(RESOURCE_TYPE.Cash);
						}
						else {
							m_imgResourceIcon.SetResourceState(eResourceType);
						}
					}
				}
				
				string sPrice;
				if(eResourceType == RESOURCE_TYPE.IAP) {
					sPrice = UtilityScript.DecimalFormat(fPrice);
				}
				else {
					sPrice = UtilityScript.ThousandFormat((long) Mathf.RoundToInt(fPrice));			
				}
				m_buttonSkinBuy.spriteText.Text = sPrice;
				if(m_pAlignerBuyButton != null)
				{
					// Re-aligns the buy button row after the price text and icon visibility
					// change.
					m_pAlignerBuyButton.UpdatePosition();
				}
			}		
			else
			{
				// can't buy this item with resource
				m_buttonSkinBuy.gameObject.SetActive(false);
			}
		}		
	}	
	
	/// <summary>
	/// Moves the equipped marker the same way SetSelectedIcon moves the selection marker. bApply
	/// saves the skin as the hero's current skin, and bAnimate scrolls to m_pSkinViewSelected and
	/// pops in the marker. Callers that animate pass the selected icon, so the scroll target is the
	/// icon being equipped.
	/// </summary>
	protected void SetEquippedSkin(FindMatchSkinView pIcon, bool bApply = false, bool bAnimate = false) 
	{
		if(m_pSkinViewEquipped != null)
		{
			if(m_imgEquiped != null)
			{
				m_pSkinViewEquipped.RemoveSprite(m_imgEquiped);
			}
		}
		else
		{
			if(m_imgEquiped != null)
			{
				m_imgEquiped.gameObject.SetActive(true);
			}
		}

		if(pIcon != null)
		{
			pIcon.AddSprite(m_imgEquiped);
			CollectableItemData pData = pIcon.GetCollectableItemData();
			
			SetEquippedSkinInfo(pData);
			
			if(bApply && pData != null)
			{
				SingletonClass<UnitsSkinManager>.GetInstance().SaveHeroSkin(m_eCurrentHero, (AvailableSkin)pData.m_eSkinType);			     
			}
			
			if(bAnimate)
			{
				m_pSkinViewSelected.ScrollToMe(0.3f);	//slow
				if(m_imgEquiped != null)
				{
					float fDuration = 0.5f;
					
					// The marker grows from 2.5 times its start size down to its normal size over
					// 0.5 seconds while fading in from alpha 0 to 1.
					Vector2 fStartSizeScale = m_imgEquiped.GetStartSizeScale()*2.5f;
					Vector2 fEndSizeScale = m_imgEquiped.GetStartSizeScale();
					AnimateSpriteSizeScale.Do(m_imgEquiped, 
					                          EZAnimation.ANIM_MODE.To, 
					                          fStartSizeScale, 
					                          fEndSizeScale, 
					                          EZAnimation.backOut, 
					                          fDuration);

					VelsaniaFade.DoAlpha(m_imgEquiped, EZAnimation.ANIM_MODE.To, 0f, 1f, 
	                                EZAnimation.quarticOut, fDuration);
				}
			}
		}
		else
		{
			if(m_imgEquiped != null)
			{
				m_imgEquiped.gameObject.SetActive(false);
			}
		}
		
		m_pSkinViewEquipped = pIcon;
	}
	
	/// <summary>
	/// Null data leaves the equipped name and icon showing whatever they showed before.
	/// </summary>
	protected void SetEquippedSkinInfo(CollectableItemData pData)
	{
		if(pData == null)
		{
			return;
		}
		
		if(m_labelSkinNameEquipped != null)
		{
			m_labelSkinNameEquipped.Text = Lokaki.GetText(pData.GetLokakiId());
		}
		
		if(m_imgHeroIcon != null)
		{
			Texture2D newTex = DorvenexUtility.GetGUISkinTexture(pData);
			m_imgHeroIcon.SetTexture(newTex);
		}		
	}

	/// <summary>
	/// Re-setting the same data makes the icon view redraw, for example after its purchased flag
	/// changes. Re-selecting it then recomputes which button is shown and whether Equip is enabled.
	/// </summary>
	protected void RefreshSelection()
	{
		m_pSkinViewSelected.SetData(m_pSkinViewSelected.GetCollectableItemData());
		SetSelectedIcon(m_pSkinViewSelected);	
	}
	
	/// <summary>
	/// Stores the item as pending before any popup opens, because the confirm and cancel callbacks
	/// read or clear m_pPurchasingData rather than receiving the item.
	/// </summary>
	protected void AskPurchaseSkin(CollectableItemData pData)
	{
		m_pPurchasingData = pData;
		
		RESOURCE_TYPE eResourceType = pData.m_eResourceType;
		
		if(eResourceType == RESOURCE_TYPE.IAP)  
		{
			string sMessage = "#Todo: comprar com dinheiros";
			
			Debug.Log(sMessage);
			
			GenericPopup pPopup = GenericPopup.Spawn();
			pPopup.ShowConfirm(sMessage);
		}
		else
		{
			int iPrice = Mathf.RoundToInt(pData.GetPrice());
			Color ResourceColor = DorvenexUtility.GetResourceColor(eResourceType);
			string ResourceName = DorvenexUtility.ResourceTypeToString(eResourceType);
			string sTitle = Lokaki.GetText(1282);
			string sMessage = Lokaki.GetText(1283);
			// Each placeholder in the localized template is replaced by colored text closed with
			// "[#]". The amount and resource name use the resource color, and the skin name uses
			// the light yellow GUI color.
			sMessage = sMessage.Replace("<Amount>", ResourceColor + UtilityScript.ThousandFormat((long) iPrice) + "[#]" );
			sMessage = sMessage.Replace("<ResourceName>", ResourceColor + ResourceName + "[#]");
			sMessage = sMessage.Replace("<SkinName>", Defs.GUI_LIGHT_YELLOW_COLOR + Lokaki.GetText(pData.GetLokakiId()) + "[#]");
			GenericPopup pPopup = GenericPopup.Spawn();
			pPopup.SetConfirmResource(RESOURCE_TYPE.Cash);
			// The popup's confirm button shows the same rounded price as the message; confirming
			// calls OnClickPurchaseSkinConfirm and closing calls OnClickPurchaseSkinCancel.
			pPopup.ShowConfirm(sTitle, sMessage, OnClickPurchaseSkinConfirm, UtilityScript.ThousandFormat((long) iPrice));
			pPopup.SetClickCloseDelegate(OnClickPurchaseSkinCancel);
		}
	}
	
	protected void OnClickPurchaseSkinCancel()
	{
		m_pPurchasingData = null;
	}
	
	/// <summary>
	/// Rounds the pending price and checks the player's cash. If it is short, the player is offered
	/// the shop and the pending item is dropped. Otherwise a loading screen that blocks all input
	/// is shown and the purchase is sent, with OnPuchaseFinish as the callback. The pending field
	/// is cleared right after the request, so a second confirm does nothing.
	/// </summary>
	protected void OnClickPurchaseSkinConfirm()
	{
		if(m_pPurchasingData == null)
		{
			return;
		}
		
		int iPrice = Mathf.RoundToInt(m_pPurchasingData.GetPrice ());

		if(!Player.HasCash(iPrice))
		{
			DorvenexUtility.ShowConfirmGoToShopping(iPrice);
			m_pPurchasingData = null;
			return;
		}
		
		LoadingScreen.ShowLoading(null, LoadingScreen.INPUT_MODE.BlockAll);
		SingletonClass<UnitsSkinManager>.GetInstance().PurchaseItem(m_pPurchasingData, OnPuchaseFinish);
		m_pPurchasingData = null;
	}
	
	/// <summary>
	/// The loading screen is closed whether or not the purchase failed. On failure nothing else
	/// changes. On success the currently selected icon's item is marked purchased, equipped and
	/// saved with the animation, and the buttons are refreshed.
	/// </summary>
	protected void OnPuchaseFinish(bool bError, string sErrorMsg)
	{
		LoadingScreen.CloseLoading();
		if(bError)
		{
			return;
		}
		
		CollectableItemData pData = m_pSkinViewSelected.GetCollectableItemData();
		pData.SetPurchased(true);
		
		SetEquippedSkin(m_pSkinViewSelected, true, true);			
		RefreshSelection();
	}	
	#endregion

	#region Defender functions
	
	/// <summary>
	/// Re-pressing the tab of the view that is already open is ignored, so the tutorial step and
	/// the panel refresh only run on an actual switch.
	/// </summary>
	private void OnClickDefenderTab()
	{
		if(this.m_eCurrentView == CurrentView.DEFENDER)
		{
			return;
		}

		TutorialMisc.Finish(new string[]{"HeroDefender_WaitOpenDefenderTab"});

		SetCurrentView(CurrentView.DEFENDER);
		SetDefenderInfo();
	}
	
	private void OnClickSkinTab()
	{
		if(this.m_eCurrentView == CurrentView.LOCKER)
		{
			return;
		}

		SetCurrentView(CurrentView.LOCKER);
		SetLockerInfo();
	}
	
	private void OnInputSectionTab(ref POINTER_INFO ptr)
	{
		if(ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			// Casts Data without a type check, relying on Start having stored the index on every
			// section tab; indexes other than 0 and 1 only play the click sound.
			int idx = (int)((IEZDragDrop)ptr.targetObj).Data;
			if(idx == 0)
			{
				OnClickSkinTab();
			}
			else if(idx == 1)
			{
				OnClickDefenderTab();
			}
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
		}
	}
	
	/// <summary>
	/// Sets every section tab to toggle state 1, then sets the active view's tab to 0, so exactly
	/// one tab shows as active. The index checks let the method work with fewer tabs than views.
	/// </summary>
	private void SetCurrentView(CurrentView eView)
	{
		for(int i = 0; i < m_vTabsSections.Length; i++)
		{
			if(m_vTabsSections[i] != null)
			{
				m_vTabsSections[i].SetToggleState(1);
			}
		}
		this.m_eCurrentView = eView;
		if(eView == CurrentView.LOCKER)
		{
			if(m_pDefenderParentObj != null)
			{
				m_pDefenderParentObj.SetActive(false);
			}
			if(m_pLockerParentObj != null)
			{
				m_pLockerParentObj.SetActive(true);
			}
			if(m_vTabsSections.Length > 0)
			{
				if(m_vTabsSections[0] != null)
				{
					m_vTabsSections[0].SetToggleState(0);
				}
			}
		}
		else if(eView == CurrentView.DEFENDER)
		{
			if(m_pDefenderParentObj != null)
			{
				m_pDefenderParentObj.SetActive(true);
			}
			if(m_pLockerParentObj != null)
			{
				m_pLockerParentObj.SetActive(false);
			}
			if(m_vTabsSections.Length > 1)
			{
				if(m_vTabsSections[1] != null)
				{
					m_vTabsSections[1].SetToggleState(0);
				}
			}
		}
	}
	
	/// <summary>
	/// Moves the shared hero widgets onto the defender anchors, then fills the defender panel for
	/// the current hero.
	/// </summary>
	private void SetDefenderInfo()
	{
		if(m_imgHeroIcon != null)
		{
			m_imgHeroIcon.transform.position = this.m_DefenderHeroInfo.m_timgHeroIcon.position;
		}
		if(m_labelSkinNameEquipped != null)
		{
			m_labelSkinNameEquipped.transform.position = this.m_DefenderHeroInfo.m_tlblHeroName.position;
		}
		if(m_labelHeroLevel != null)
		{
			m_labelHeroLevel.transform.position = this.m_DefenderHeroInfo.m_tlblLevel.position;
		}
		if(m_imgHeroIcon != null)
		{
			m_barHeroexperience.transform.position = this.m_DefenderHeroInfo.m_tprogressHeroExperience.position;
		}
		
		SetHeroDefenderInfo();

	}
	
	private void SetHeroDefenderInfo()
	{
		
		if(m_lblBaseDefendBonusInfo != null)
		{
			m_lblBaseDefendBonusInfo.Text = GetDefenderBaseBonusInfo(m_eCurrentHero);
		}
		if(m_lblDefenderPriorityListInfo != null)
		{
			m_lblDefenderPriorityListInfo.Text = GetDefenderPriorityListInfo(m_eCurrentHero);
		}
		
		// Clears every defender icon before refilling, so a hero with fewer than two skills shows
		// empty icons.
		for(int i = 0; i < m_vIconsDefender.Length; i++)
		{
			m_vIconsDefender[i].Clear();
		}

		HeroInfo heroDefender = null;
		// A hero the player doesn't own yet is shown using a default hero's skill list.
		if(!Player.GetInstance().GetHeroData().HasHeroInfo(m_eCurrentHero))
		{
			heroDefender = HeroInfo.CreateDefaultHero(m_eCurrentHero);
		}
		else
		{
			heroDefender = Player.GetInstance().GetHeroData().GetHeroInfo(m_eCurrentHero);
		}
		
		bool bHeroLocked = IsHeroLocked(m_eCurrentHero);
		if(heroDefender != null)
		{
			HeroInfo.SkillInfo[] vInfo = heroDefender.GetAllSkillInfo();
			try
			{
				// Only the first two skills are shown, and only when the hero has at least two;
				// they are drawn at level -1 when the hero is locked.
				if(vInfo.Length >= 2){
					for(int i = 0; i < 2; i++)
					{
						int iSkillLevel;
						if (bHeroLocked) {
							iSkillLevel = -1;
						}
						else {							
							iSkillLevel = vInfo[i].GetLevel();							
						}
						m_vIconsDefender[i].SetSkill(vInfo[i].GetSkillType(), iSkillLevel);
						
						if(m_lblSkillInfo != null && m_lblSkillInfo[i] != null)
						{
							m_lblSkillInfo[i].Text = GetDefenderSkillInfo(vInfo[i].GetSkillType());
						}
					}
				}
			}
			catch{
				Debug.LogError("Error while trying to set skills");
			}
			
			// The button is enabled only for an unlocked hero; if this hero is already the saved
			// defender, it is disabled and shows a different label instead.
			if(m_btnSelectDefender != null)
			{
				m_btnSelectDefender.SetControlEnabled(!bHeroLocked);
				m_btnSelectDefender.Text = Lokaki.GetText(1391);
			}
			
			if(Player.GetInstance().GetData().GetHeroDefenderType() == m_eCurrentHero)
			{
				if(m_btnSelectDefender != null)
				{
					m_btnSelectDefender.SetControlEnabled(false);
					m_btnSelectDefender.Text = Lokaki.GetText(1392);
				}
			}
			
		}
		
		AnimSkillIcons();
	}
		
	private void AnimSkillIcons()
	{
		// skill icons
		
		for(int i = 0; i < m_vIconsDefender.Length; i++)
		{
			if(m_vIconsDefender[i] != null)
			{
				m_vIconsDefender[i].AnimateSkillIcon();
			}
		}
		
	}	

	/// <summary>
	/// Counterpart of SetDefenderInfo for the locker anchors; each move is skipped when its widget
	/// or anchor is missing.
	/// </summary>
	private void SetLockerInfo()
	{
		if(m_imgHeroIcon != null && this.m_LockerHeroInfo.m_timgHeroIcon)
		{
			m_imgHeroIcon.transform.position = this.m_LockerHeroInfo.m_timgHeroIcon.position;
		}
		if(m_labelSkinNameEquipped != null && this.m_LockerHeroInfo.m_tlblHeroName != null)
		{
			m_labelSkinNameEquipped.transform.position = this.m_LockerHeroInfo.m_tlblHeroName.position;
		}
		if(m_labelHeroLevel != null && this.m_LockerHeroInfo.m_tlblLevel != null)
		{
			m_labelHeroLevel.transform.position = this.m_LockerHeroInfo.m_tlblLevel.position;
		}
		if(m_imgHeroIcon != null && this.m_LockerHeroInfo.m_tprogressHeroExperience)
		{
			m_barHeroexperience.transform.position = this.m_LockerHeroInfo.m_tprogressHeroExperience.position;
		}		
	}
	
	/// <summary>
	/// Maps a skill to its localized defender description; a skill without a case returns the
	/// literal "No info found".
	/// </summary>
	public static string GetDefenderSkillInfo(SkillType eSkill)
	{
		string sInfo = string.Empty;
		switch(eSkill)
		{
	    case SkillType.GROUND_SHAKE:
	    {
			sInfo = Lokaki.GetText(1374);	
		}
		break;
		
	    case SkillType.FURY:
	    {
			sInfo = Lokaki.GetText(1375);
		}
		break;
		
	    case SkillType.GRENADE:
	    {
			sInfo = Lokaki.GetText(1376);
		}
		break;

	    case SkillType.IRON_FURY:
	    {
			sInfo = Lokaki.GetText(1377);
		}
		break;
		
	    case SkillType.ELECTRIC_CURRENT:
	    {
			sInfo = Lokaki.GetText(1378);
		}
		break;
		
	    case SkillType.TESLA_SHOT:
	    {
			sInfo = Lokaki.GetText(1379);
		}
		break;
		
	    case SkillType.EXPLODING_SHIELD:
	    {
			sInfo = Lokaki.GetText(1380);
		}
		break;
		
	    case SkillType.DASH:
	    {
			sInfo = Lokaki.GetText(1381);
		}
		break;
		case SkillType.HOLDING:
		{
			sInfo = Lokaki.GetText(1430);
		}
		break;
		
		case SkillType.CALL_TO_WAR:
		{
			sInfo = Lokaki.GetText(1431);
		}
		break;		
		case SkillType.StanceSkill:
		{
			sInfo = Lokaki.GetText(1671);
		}
		break;		
		case SkillType.StanceChange:
		{
			sInfo = Lokaki.GetText(1672);
		}
		break;		
	    default:
	    {
			sInfo = "No info found";
		}
		break;
		
		}

		return sInfo;
	}
	
	/// <summary>
	/// Maps a hero to its localized defender priority text; any other hero returns "No info found".
	/// </summary>
	public static string GetDefenderPriorityListInfo(HeroType eHero)
	{
		string sInfo = string.Empty; 
		switch(eHero)
		{
		case HeroType.HERO_MAXIMUS:
		{
			sInfo = Lokaki.GetText(1366);
		}
		break;
		case HeroType.HERO_IRONLADY:
		{
			sInfo = Lokaki.GetText(1367);
		}
		break;
		case HeroType.HERO_TESLA:
		{
			sInfo = Lokaki.GetText(1368);
		}
		break;
		case HeroType.HERO_CHARGER:
		{
			sInfo = Lokaki.GetText(1369);
		}
		break;		
		case HeroType.HERO_STICKS:
		{
			sInfo = Lokaki.GetText(1432);
		}
		break;		
		case HeroType.HERO_StanceChanger:
		{
			sInfo = Lokaki.GetText(1670);
		}
		break;		
		default:
			sInfo = "No info found";
			break;
		}
		
		return sInfo;
	}
	
	/// <summary>
	/// Maps a hero to its localized base defend bonus text, with the same "No info found" fallback.
	/// </summary>
	public static string GetDefenderBaseBonusInfo(HeroType eHero)
	{
		string sInfo = string.Empty; 
		switch(eHero)
		{
		case HeroType.HERO_MAXIMUS:
		{
			sInfo = Lokaki.GetText(1382);
		}
		break;
		case HeroType.HERO_IRONLADY:
		{
			sInfo = Lokaki.GetText(1383);
		}
		break;
		case HeroType.HERO_TESLA:
		{
			sInfo = Lokaki.GetText(1384);
		}
		break;
		case HeroType.HERO_CHARGER:
		{
			sInfo = Lokaki.GetText(1385);
		}
		break;		
		case HeroType.HERO_STICKS:
		{
			sInfo = Lokaki.GetText(1437);
		}
		break;		
		case HeroType.HERO_StanceChanger:
		{
			sInfo = Lokaki.GetText(1673);
		}
		break;	
		default:
			sInfo = "No info found";
			break;
		}
		
		return sInfo;
	}
	
	/// <summary>
	/// Saves the current hero as defender and serializes the player data only when the hero is
	/// unlocked. The button is then disabled and relabeled in either case.
	/// </summary>
	private void OnClickSaveDefender()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		if(!IsHeroLocked(m_eCurrentHero))
		{
			Player.GetInstance().GetData().SetHeroDefenderType(m_eCurrentHero);
			Player.Serialize();
		}
		if(m_btnSelectDefender != null)
		{
			m_btnSelectDefender.SetControlEnabled(false);
			m_btnSelectDefender.Text = Lokaki.GetText(1392);
		}
	}
	
	/// <summary>
	/// Returns the defender section tab (index 1), or null when that tab doesn't exist.
	/// </summary>
	public Transform GetDefenderTab()
	{
		int idx = 1;
		if(idx < 0 || idx >= m_vTabsSections.Length || m_vTabsSections[idx] == null)
		{
			return null;
		}
		return m_vTabsSections[idx].GetTransform();
	}
	
	/// <summary>
	/// Returns the bonus text label's transform, or null when the label isn't assigned;
	/// GetSelectButton below does the same for the defender select button.
	/// </summary>
	public Transform GetDescription()
	{
		if(m_lblBaseDefendBonusInfo == null)
		{
			return null;
		}
		
		return m_lblBaseDefendBonusInfo.GetTransform();
	}
	
	public Transform GetSelectButton()
	{
		if(m_btnSelectDefender == null)
		{
			return null;
		}
		
		return m_btnSelectDefender.GetTransform();
	}

	#endregion
}
