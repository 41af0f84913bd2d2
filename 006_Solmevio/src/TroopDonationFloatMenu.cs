using UnityEngine;
using System.Collections.Generic;
using TroopDonationsCommons;


/*
 * Presents a list of troops per defender to the user every he wants to donate troops
 */

public class TroopDonationFloatMenu : DorvenexPopupBase
{
	[SerializeField] private SpawnPool			m_poolDonationBt;							// The pool that will spawn and despawn donation buttons
	[SerializeField] private SpawnPool			m_poolDonationContainer;					// The pool that will spawn and despawn donation list item containers
	[SerializeField] private DonationConfig		m_DonationDefenderConfig;					// Configuration for the defenders
	[SerializeField] private DonationConfig		m_DonationTroopsConfig;						// Configuration for the attack troops
	[SerializeField] private SpriteText			m_lblDonationType;							// Indicates the type of donation
	[SerializeField] private SpriteText			m_lblDonationInfo;							// Indicates the troops donation info
	[SerializeField] private AutoSpriteControlBase m_imgBackground;							// The background of this float menu
	[SerializeField] private AutoSpriteControlBase m_imgBGArrow;							// The BG arrow that we use to indicate the direction of this float menu
	[SerializeField] private GameObject			m_menuParent;								// The parent of the main items
	[SerializeField] private UIScrollList		m_listDonationBts;							// List where we will put all the donation buttons there
	[SerializeField] private UIProgressBar		m_progressDonation;							// Indicates the troops donation progress
	[SerializeField] private SpriteRoot			m_imgBgProgress;							// The background of the progress bar
	[SerializeField] private UIButton			m_btnConfirm;								// Confirm button for this window
	[SerializeField] private UIButton			m_btnCancel;								// Cancel button for this window
	[SerializeField] private SpriteRoot			m_imgArrow;									// The arrow that will indicate the direction of this window

	private TroopDonationType 					m_eType;									// The type of donation we are opening
	private EncodedInt							m_iMaxDonationAllowed = (EncodedInt)(-1);	// The current max allowed donation for this donation type
	private Vector3								m_vFinalPos;								// The final position that we will move with the mouse
	private ClanChatItemView					m_pClanChatItemView;						// The reference to the launcher of this window
	private ArmyData							m_pPlayerArmyData;							// The player army data reference based on the current donation type
	private EncodedInt							m_iDonatedCount = (EncodedInt)0;			// The total number of troops donated to an enemy
	private EncodedInt							m_iAvailableSpace = (EncodedInt)(-1);		// The available space that we have to donate this troops
	private Transform							m_tTarget;									// The target launcher that will define in which direction the float menu will be popped up
	private bool								m_bReenableBtn = true;						// Will we reenable the donate button or we will simply push it from the scroll list?
	private string								m_sDonationTarget = string.Empty;			// The name of the player that requested for troops
	private EncodedInt							m_iTargetPlayerId = (EncodedInt)(-1);		// The player id of the player making this donation
	private EncodedInt							m_iDonationId = (EncodedInt)(-1);			// The id of this donation
	private Vector2								DEF_PIXEL_DIMENSTION = new Vector2(128f, 128f);
	[SerializeField] private Vector2			DEF_SIZE = new Vector2(40f, 40f);
	private Vector2								TROOP_PIXEL_DIMENSTION = new Vector2(128f, 128f);
	[SerializeField] private Vector2			TROOP_SIZE = new Vector2(40f, 40f);

	/*
	 * Initialization
	 */
	void Start()
	{
		base.Start();

		if(m_btnConfirm != null)
		{
			// The confirm and cancel handlers are hooked up once in Start and never removed.
			m_btnConfirm.AddInputDelegate(OnClickConfirm);
		}
		if(m_btnCancel != null)
		{
			m_btnCancel.AddInputDelegate(OnClickCancel);
		}
	}
	protected override void Awake ()
	{
		base.Awake();
	}

	private void OpenThisTest(){
	}

	/// <summary>
	/// Release references
	/// </summary>
	void OnDestroy()
	{
		base.OnDestroy();

		if(m_poolDonationBt != null)
		{
			m_poolDonationBt.DespawnAll();
			// The pool is emptied when the menu is destroyed so its buttons do not outlive it.
			m_poolDonationBt.Clear(false);
		}
	}

	public void SetPlayerId(int iPlayerId)
	{
		m_iTargetPlayerId = (EncodedInt)iPlayerId;
	}

	/// <summary>
	/// Opens this donation float menu and populates it with the correct data
	/// </summary>
	/// <param name='vPos'>
	/// The position where this float menu will be shown
	/// </param>
	/// <param name='eType'>
	/// The type of donation that will be done
	/// </param>
	/// <param name='iPlayerId'>
	/// The player Id of the player requesting troops
	/// </param>
	public void Open(Vector3 vPos, ClanChatItemView pClanChatItemView, TroopDonationType eType = TroopDonationType.DEFENDER, int iPlayerId = -1, int iAvailableSpace = 0, int iDonationID = -1, string sName = "", Transform target = null)
	{
		m_bReenableBtn = true;
		// The commit list is cleared first so troops picked in a previous opening are not sent
		// with this request.
		SingletonClass<ClanTroopDonationsController>.GetInstance().ClearCommitList();
		int [] _iTroopInfo = SingletonClass<ClanTroopDonationsController>.GetInstance().CheckRequestInHistory(iDonationID);
		if(m_poolDonationBt != null)
		{
			m_poolDonationBt.Clear(false);
			m_poolDonationContainer.Clear(false);
			m_listDonationBts.ClearList(true);
		}

		m_iMaxDonationAllowed = (EncodedInt)GetMaxAllowedDonation(eType);
		m_iDonationId = (EncodedInt)iDonationID;

		///- Alter the allowed donation count by the troops that were already requested in this donation hist Id
		if(_iTroopInfo != null)
			m_iDonatedCount = (EncodedInt)((int)m_iDonatedCount + _iTroopInfo[0]);

		// Read after the history adjustment and before the cap below, which needs both values.
		m_iAvailableSpace = (EncodedInt)GetAvailableDonationSpace(iDonationID);

		if((int)m_iMaxDonationAllowed > (int)m_iAvailableSpace)
		{
			// Caps the limit to what the request can still take plus what this player already
			// counted from history. Example: max 30, space 8, already donated 5 gives a limit of
			// 13. Mathf.Max keeps it from going below 0.
			m_iMaxDonationAllowed = (EncodedInt)Mathf.Max(0, (int)m_iAvailableSpace + (int)m_iDonatedCount);
		}

		m_vFinalPos = vPos;
		m_eType = eType;
		m_iTargetPlayerId = (EncodedInt)iPlayerId;
		m_pClanChatItemView = pClanChatItemView;
		m_sDonationTarget = sName;
		m_tTarget = target;

		if(m_pClanChatItemView != null)
		{
			m_pClanChatItemView.SetDonationBtnEnabled(false);
		}

		base.Open();
	}

	protected override void OnWake()
	{
		base.OnWake();
		m_menuParent.gameObject.SetActive(false);
	}

	protected override void OnClose()
	{
		base.OnClose();
		// Closing with anything donated commits it, so cancel and the X also send the troops
		// picked so far. Confirm commits itself and sets the count to 0 before Close runs, so
		// OnClose does not commit again.
		if((int)m_iDonatedCount > 0)
			CommitDonation();

		if(m_pClanChatItemView != null)
		{
			// m_bReenableBtn is false only when CommitDonation saw the request filled; then the
			// chat item is taken out of the list instead of getting its button back.
			if(m_bReenableBtn)
				m_pClanChatItemView.SetDonationBtnEnabled(true);
			else
				m_pClanChatItemView.RemoveFromList();
		}

		// Must come after the commit and the button handling, since both read the donated count
		// and the max.
		ResetValues();
	}

	protected override void DoShowAnimation() 
	{
		base.ClearAnimator();		
		// The scale goes from 1 to 1, so showing is instant and only needs to fire OnShow.
		m_pMainAnimator = AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(1f,1f,1f), new Vector3(1f,1f,1f), 
		                
		                                  GetShowAnimInterpolator(), 0.0f, 0.0f, null, 
		                                  OnShow /*callback for animation complete*/);

	}
	
	protected override void OnShow(EZAnimation anim)
	{
		base.OnShow(anim);
	}
	
	protected override void DoHideAnimation() 
	{
		base.ClearAnimator();

		m_pMainAnimator = AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, new Vector3(1f,1f,1f), 
		                                  GetHideAnimInterpolator(), 0.0f, 0.0f, null, 
		                                  OnHide /*callback for animation complete*/);
	}

	/// <summary>
	/// We populate the full menu till this point so that we wont have any items that aren't aligned horizontally
	/// </summary>
	protected override void AfterWake ()
	{
		base.AfterWake();

		DonationConfig _pConfig = m_eType == TroopDonationType.DEFENDER ? m_DonationDefenderConfig : m_DonationTroopsConfig;
		SetConfig(_pConfig);
		UpdateDonations();

		m_menuParent.gameObject.SetActive(true);
	}

	/// <summary>
	/// Populates the float menu with correct info
	/// </summary>
	/// <param name='pConfig'>
	/// The configuration of this footer menu
	/// </param>
	private void SetConfig(DonationConfig pConfig /*first is defenders, second is troops */)
	{
		/// Get the player army data
		ArmyData _pArmyData = null;

		if(pConfig.m_eType == TroopDonationType.UNIT)
		{
			if(m_lblDonationType != null)
				m_lblDonationType.Text = Lokaki.GetText(1334);
		}else{
			if(m_lblDonationType != null)
				m_lblDonationType.Text = Lokaki.GetText(1333);
		}
		_pArmyData = GetPlayerArmyData(pConfig.m_eType);
		m_pPlayerArmyData = _pArmyData;
		///

		if(m_poolDonationBt != null && _pArmyData != null)
		{
			///- Create the troop button pool items here
			m_poolDonationBt.DespawnAll();
			// The list is cleared without destroying its items because they belong to the pools,
			// which despawned them in the line above.
			m_listDonationBts.ClearList(false);		//we destroy after the pool is despawned

			ResizeBg(pConfig);

			DonationListItemContainer _pSingleContainer = null;
			EnemyType [] _pEnemyTypes = GetEnemiesList(pConfig);
			for(int iIndex = 0; iIndex < _pEnemyTypes.Length; iIndex++)
			{
				if(_pSingleContainer == null)
				{
					_pSingleContainer = m_poolDonationContainer.Spawn<DonationListItemContainer>();
				}

				EnemyType _eCurType = _pEnemyTypes[iIndex];
				DonationFloatMenuItem _pBt = m_poolDonationBt.Spawn<DonationFloatMenuItem>();
				if(_pBt != null)
				{
					int _iCount = _pArmyData.GetAmountByType(_eCurType);
					_pBt.SetVisible(true);
					_pBt.TroopType = _eCurType;
					_pBt.TroopCount = _iCount;
					_pBt.TroopLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(_eCurType);

					// Types the player has none of load the image variant 4 instead of 0.
					string _sPath = DorvenexUtility.GetEnemyPath(_eCurType, _iCount > 0 ? 0 : 4);
					Texture2D _pTex = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.TroopItem, _sPath);
					if(pConfig.m_eType == TroopDonationType.UNIT)
					{
						_pBt.SetImageTex(_sPath, this.TROOP_PIXEL_DIMENSTION, this.TROOP_SIZE, _pTex);
					}else {
						_pBt.SetImageTex(_sPath, this.DEF_PIXEL_DIMENSTION, this.DEF_SIZE, _pTex);
					}
					_pBt.SetDonationOnClickDel(this.OnClickDonate);
					_pBt.SetData(_pBt);

					if(_pSingleContainer != null)
					{
						_pBt.transform.parent = (_pSingleContainer.transform);
						_pSingleContainer.m_listItems.Add(_pBt);
						_pSingleContainer.m_container.AddItem(_pBt.gameObject, true);
						_pSingleContainer.m_container.UpdatePosition();

						// A row is closed when it holds m_iColumns buttons or when the last type
						// has been placed.
						if(_pSingleContainer.m_listItems.Count >= pConfig.m_iColumns || iIndex == _pEnemyTypes.Length - 1)
						{
							///- Add here fake items to make equal the number of columns
							if(_pSingleContainer.m_listItems.Count < pConfig.m_iColumns && (pConfig.m_eType == TroopDonationType.UNIT))
							{
								int _iMissing = pConfig.m_iColumns - _pSingleContainer.m_listItems.Count;
								for(int _iIndex = 0; _iIndex < _iMissing; _iIndex ++)
								{
									DonationFloatMenuItem _pDummyBt = m_poolDonationBt.Spawn<DonationFloatMenuItem>();
									_pDummyBt.SetVisible(false);
									_pSingleContainer.m_listItems.Add(_pDummyBt);
									_pSingleContainer.m_container.AddItem(_pDummyBt.gameObject, true);
								}
								_pSingleContainer.m_container.UpdatePosition();
							}
							/// Add this container to the list
							m_listDonationBts.AddItem(_pSingleContainer);
							_pSingleContainer = null;
						}
					}
				}
			}
			///

			m_listDonationBts.UpdateCamera();
			m_listDonationBts.ClipItems();

			m_listDonationBts.LateUpdate();

			/// Moves the rectangle or sets it to the last position
			if(m_menuParent != null)
			{
				Vector2 _vOffsetAtk = new Vector2(210, -156);
				Vector2 _vOffsetDef = new Vector2(210, -156);

				if(m_imgBackground != null && UIManager.instance.rayCamera != null)
				{
					// A positive infinite pixel size means the background has not run Start yet,
					// so it is started here to get a usable width and height.
					if(float.IsPositiveInfinity(m_imgBackground.PixelSize.x))
						m_imgBackground.Start();

					Vector2 _vOffset = m_eType == TroopDonationType.DEFENDER ? _vOffsetDef : _vOffsetAtk;
					// The world point at the screen's right edge. When the target sits closer to
					// that edge than the background is wide, the menu opens to the target's left
					// and the arrow points right.
					Vector3 _vEndPoint = UIManager.instance.rayCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0f));

					int _iDirection = 0;
					if(m_tTarget != null)
					{
						if(m_tTarget.transform.position.x > (_vEndPoint.x - m_imgBackground.width))
						{
							m_vFinalPos.y = m_tTarget.transform.position.y + m_imgBackground.height/2;
							m_vFinalPos.x = m_tTarget.transform.position.x - m_imgBackground.width;
							_iDirection = 1;
						}
						else
						{
							m_vFinalPos.y = m_tTarget.transform.position.y + m_imgBackground.height/2;
							m_vFinalPos.x = m_tTarget.transform.position.x + 20;
						}
					}
					// The position is then clamped so the right edge is no further than x 210 and
					// the bottom no lower than y -156. Both offsets are equal now, so the type
					// makes no difference.
					if((m_vFinalPos.x + m_imgBackground.width) > _vOffset.x)
					{
						m_vFinalPos.x = _vOffset.x - m_imgBackground.width;
					}
					if((m_vFinalPos.y - m_imgBackground.height) < _vOffset.y)
					{
						m_vFinalPos.y = _vOffset.y + m_imgBackground.height;
					}
					m_menuParent.transform.position = new Vector3(m_vFinalPos.x, m_vFinalPos.y, m_menuParent.transform.position.z);
					SetArrowDirection(_iDirection);
				}
			}
		}
		else
		{
			Debug.LogError("Error while setting the window, no valid array for config");
			Close();
		}
	}

	void OnClickConfirm (ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{

			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			
			CommitDonation();
			m_iDonatedCount = (EncodedInt)0;

			Close();
		}
	}

	void OnClickCancel (ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{

			VelsaniaAudioList.GetInstance().Play("Click_Negative");

			m_bReenableBtn = true;
			Close();
		}
	}

	void OnClickDonate (ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");

			try
			{
				/// Do this donation
				DonationFloatMenuItem _pItem = ptr.targetObj.Data as DonationFloatMenuItem;
				if( _pItem != null)
				{
					// The size depends on the donor's level for that type, so the cost of one tap
					// can differ between units of the same kind.
					int _iSize = DorvenexUtility.GetEnemySize(_pItem.TroopType, m_pPlayerArmyData.GetLevelByType(_pItem.TroopType));

					/// Check if we donated the exact count
					if(((int)m_iDonatedCount + _iSize) <= (int)m_iMaxDonationAllowed && _pItem.TroopCount > 0)
					{
						_pItem.TroopCount--;
						// Each tap adds one unit to the controller's commit list; the list is only
						// sent when CommitDonation runs.
						SingletonClass<ClanTroopDonationsController>.GetInstance().AddTroopsToCommit(_pItem.TroopType, 1);
						m_iDonatedCount = (EncodedInt)((int)m_iDonatedCount + _iSize);
						RenrenorElvotorEvents.OnDonateTroops();

						UpdateDonations();
					}
				}
			}
			catch(System.Exception ex)
			{
				Debug.LogError(ex.StackTrace.ToString());
			}
		}
	}

	/// <summary>
	/// We commit the donation here
	/// </summary>
	private void OnCommitComplete(int iReturn)
	{
		if(iReturn <= 0)
		{
			m_pClanChatItemView.SetDonationBtnEnabled(true);
		}
		else
		{
			m_pClanChatItemView.RemoveFromList();
		}
	}

	private void ResetValues()
	{
		m_pPlayerArmyData = null;
		m_iDonatedCount = (EncodedInt)0;
		// The max is set to 0 here, not -1 as at start; Open always sets it again before use.
		m_iMaxDonationAllowed = (EncodedInt)0;
		m_iTargetPlayerId = (EncodedInt)(-1);
		m_listDonationBts.ClearList(false);
	}

	/// <summary>
	/// Updates both the donation info label and the progress bar for the troop donations
	/// </summary>
	private void UpdateDonations()
	{
		/// Update the valuelabel
		if(m_lblDonationInfo != null)
		{
			m_lblDonationInfo.Text = m_iDonatedCount.ToString() + "/" + m_iMaxDonationAllowed;
		}

		/// Update the progress bar with the given values
		if(m_progressDonation != null)
		{
			// If the max is 0, for example no space left and nothing donated, this divides 0 by 0
			// and the bar gets NaN.
			m_progressDonation.Value = (float)(int) m_iDonatedCount/(float)(int) m_iMaxDonationAllowed;
		}
	}

	private int GetMaxAllowedDonation(TroopDonationType eType)
	{
		return WebServiceHandler.ServerDefs.GetClanMaxTroopDonation(eType);
	}

	private ArmyData GetPlayerArmyData(TroopDonationType eType)
	{
		ArmyData _pArmyData = null;
		if(eType == TroopDonationType.UNIT)
		{
			_pArmyData = Player.GetInstance().GetArmyData();
		}else{
			_pArmyData = DefensorFactory.GetAllActiveArmyData();
		}

		return _pArmyData;
	}

	private int GetAvailableDonationSpace(int iDonationID)
	{
		// The capacity can come back as -1, which is turned into 0 so nothing can be donated.
		return Mathf.Max(0, SingletonClass<ClanTroopDonationsController>.GetInstance().GetCapacity(iDonationID));	// May return -1, so convert it to 0 so that if it was -1, we will always donate 0
	}

	private EnemyType [] GetEnemiesList(DonationConfig pConfig)
	{
		if(pConfig.m_eType == TroopDonationType.UNIT)
		{
			return DorvenexUtility.GetEnemyTypesList();
		}else{
			return DorvenexUtility.GetDefensorTypesList();
		}
	}

	/// <summary>
	/// Resize the background depending on the load of info in this window
	/// </summary>
	private void ResizeBg(DonationConfig pConfig)
	{
		float _fHMargin = 5;
		float _fVMargin = 25;

		//deal with undefined control size
		float _fProgressHeight = m_progressDonation != null ? m_progressDonation.height : 0;
		float _fDonationTypeHeight = m_lblDonationType != null ? m_lblDonationType.GetSize().y : 0;
		float _fBtnWidth = m_btnCancel != null ? m_btnCancel.width : 0;

		float _fContainerHeight = _fVMargin + _fProgressHeight + _fDonationTypeHeight;
		float _fContainerWidth = _fHMargin + _fBtnWidth *1.5f;

		if(m_imgBackground != null)
		{
			EnemyType [] _pEnemyTypes = GetEnemiesList(pConfig);

			///The width is so determined coz the multi-touch features can't handle the content width of scrollable node. So using a hardcoded preset value
			///We need the +1 so we can allow 1 item overflow so we could scroll
			if(pConfig.m_eType == TroopDonationType.UNIT)
			{
				// Units get width for m_iColumns icons plus one unit of slack so one item can
				// overflow and the list can scroll. Rows are rounded up: 13 types in 4 columns
				// need 4 rows.
				m_imgBackground.SetSize(this.TROOP_SIZE.x * pConfig.m_iColumns + _fContainerWidth/1.5f + 1, this.TROOP_SIZE.y * Mathf.CeilToInt(_pEnemyTypes.Length / (float)pConfig.m_iColumns) + _fContainerHeight);
			}else{
				m_imgBackground.SetSize(this.DEF_SIZE.x * pConfig.m_iColumns + _fContainerWidth + _fHMargin*2 , this.DEF_SIZE.y * Mathf.CeilToInt(_pEnemyTypes.Length / (float) pConfig.m_iColumns) + _fContainerHeight);
			}

			if(m_listDonationBts != null)
			{
				// The visible area leaves room for the header and progress bar, and adds two item
				// spacings plus one so the last row is not clipped.
				m_listDonationBts.viewableArea = new Vector2(m_imgBackground.width - _fContainerWidth/2, m_imgBackground.height - _fContainerHeight + m_listDonationBts.itemSpacing*2 + 1);
				m_listDonationBts.transform.position = new Vector3(m_imgBackground.transform.position.x + m_imgBackground.width/2, m_imgBackground.transform.position.y - m_imgBackground.height + m_listDonationBts.viewableArea.y/2 + _fContainerHeight/2, m_listDonationBts.transform.position.z);
			}

			if(m_progressDonation != null)
			{
				m_imgBgProgress.SetSize(m_imgBackground.width - _fContainerWidth/1.5f, m_progressDonation.height + 1);
				m_progressDonation.SetSize(m_imgBackground.width - _fContainerWidth/1.5f - 1.25f, m_progressDonation.height);
				m_progressDonation.transform.position = new Vector3(m_imgBackground.transform.position.x + m_imgBackground.width/2, m_imgBackground.transform.position.y - m_imgBackground.height + m_progressDonation.height, m_progressDonation.transform.position.z);
				m_imgBgProgress.transform.position = m_progressDonation.transform.position + new Vector3(0.25f,0.0f,0.1f);
			}

			if(m_btnCancel != null && m_lblDonationType != null)
			{
				m_btnCancel.transform.position = new Vector3(m_imgBackground.transform.position.x + m_imgBackground.width - m_btnCancel.width*3/4, m_imgBackground.transform.position.y - m_btnCancel.height*3/4, m_btnCancel.transform.position.z);
				m_lblDonationType.transform.position = new Vector3(m_imgBackground.transform.position.x + _fHMargin*1.3f , m_btnCancel.transform.position.y, m_lblDonationType.transform.position.z);
			}
		}
	}

	/// <summary>
	/// We commit the donation in this donatingg menu so that we will persist locally and not on the server
	/// </summary>
	private void CommitDonation()
	{
		// OnCommitComplete runs later; a result of 0 or less gives the chat item its button back,
		// and a positive one removes the item.
		SingletonClass<ClanTroopDonationsController>.GetInstance().CommitDonation((int)m_iDonationId, (int)m_iAvailableSpace, m_sDonationTarget, (int)m_iTargetPlayerId, OnCommitComplete);
		/// if we donated the whole amount then we will remove this item from the troopDonation list completely
		if((int)m_iDonatedCount >= (int)m_iMaxDonationAllowed)
		{
			SingletonClass<ClanTroopDonationsController>.GetInstance().RemoveValidItem((int)m_iDonationId);	// Doesn't reenable the clanchat item and directly pushes it from the list
			m_bReenableBtn = false;
		}
	}

	/// <summary>
	/// Sets the direction of the arrow background pointing towards the direction of the donation button
	/// So we are uncoupling this window from always being at the right.
	/// </summary>
	/// <param name="iDirection">0 for left (Default), 1 for right</param>
	public void SetArrowDirection(int iDirection)
	{
		Vector3 _vAngle = Vector3.zero;
		Vector3 _vPos = Vector3.zero;


		if(m_imgBackground != null && m_imgBGArrow != null)
		{
			switch(iDirection)
			{
				case 0:
				/// Arrow will be pointing to the LEFT
					_vAngle = new Vector3(0f, 0f, 0f);
			
					_vPos = m_imgBackground.transform.position + new Vector3(-4.1f, 0f, -0.1f);
					break;
				case 1:
				/// Arrow will be pointing to the right
					_vAngle = new Vector3(0,0,180);

					_vPos = m_imgBackground.transform.position + new Vector3(m_imgBackground.width + 4.1f, 0f, -0.1f);
					break;
			}

			if(m_tTarget != null )
			{
				_vPos.y = m_tTarget.transform.position.y;
			}

			/// Clamp the position into the bg bounds
			_vPos.y = Mathf.Clamp(_vPos.y,m_imgBackground.transform.position.y - m_imgBackground.height + m_imgBGArrow.height, m_imgBackground.transform.position.y - m_imgBGArrow.height);

			m_imgArrow.transform.eulerAngles = _vAngle;
			m_imgArrow.transform.position = _vPos;
		}
		else
		{
			Debug.LogError("No bg is set");
		}
	}

	[System.Serializable]
	internal class DonationConfig
	{
		public TroopDonationType	m_eType;				// The type of donation
		public int					m_iColumns;				// The number of columns for the donation list
		public int					m_fSpacing;				// The spacing of the donation icon
		public Vector2				m_Size;					// Determines the size of the donation items
	}
}
