/*
 * Shows the clan-reinforcement row in a training list. SetArmyType(BUILDING_TYPE) picks unit types
 * for the building, clones a hidden sample view into rows of up to four, and then calls
 * UpdateArmyInfo to fill the amounts and the total label. UpdateDonateState uses clan membership,
 * free donation space and the donation cooldown to decide which of the join and request buttons is
 * live, and it starts a polling timer while a cooldown remains. Update polls that timer,
 * refreshing the countdown until it reaches zero and then running UpdateDonateState again.
 * SetEnabled walks m_vItems, so the items have to exist before it runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrainPopupItemClan : UIListItemContainer
{	
	[SerializeField]
	protected SpriteText m_labelTitle;
	[SerializeField]
	protected SpriteText m_labelTotalAmount;

	[SerializeField]
	protected WelcomeScreenArmyItemView m_pItemSample;
	[SerializeField]
	protected UIContainer[] m_vAlignerHorizontal;
	[SerializeField]
	protected UIContainer m_pAlignerVertical;

	[SerializeField]
	protected UIButton m_buttonJoinClan;
	[SerializeField]
	protected UIButton m_buttonRequest;
	[SerializeField]
	protected SpriteText m_labelTimer;
	[SerializeField]
	protected SpriteText m_labelRequest;

	[SerializeField]
	protected SpriteRoot m_imgBackground;
	[SerializeField]
	protected SpriteText m_labelClanLocked;
	
	/// <summary>
	/// Views cloned from m_pItemSample by SetArmyType, in enemy-type order; UpdateArmyInfo and
	/// SetEnabled iterate it, so it must be filled before either of them runs.
	/// </summary>
	protected WelcomeScreenArmyItemView[] m_vItems;

	/// <summary>
	/// Title and total labels, gathered in Awake so that SetEnabled can fade both together.
	/// </summary>
	protected IColorable[] m_vTopLabels;

	/// <summary>
	/// Set in SetArmyType(BUILDING_TYPE); UpdateArmyInfo looks up army data and donation space by
	/// this value.
	/// </summary>
	protected BUILDING_TYPE m_eBuildingType;

	protected VelsaniaTimingChecker m_pTimerUpdateArmy;
	/// <summary>
	/// Created only by UpdateDonateState while a cooldown remains and cleared when it ends, so
	/// Update skips cooldown work whenever it is null.
	/// </summary>
	protected VelsaniaTimingChecker m_pTimerUpdateCooldown;


	//==========================================================
	// FUNCTIONS
	//==========================================================
	protected override void Awake()
	{
		base.Awake();

		// The sample serves only as an Instantiate template, so it is hidden to keep it out of the
		// layout.
		if(m_pItemSample != null)
			m_pItemSample.gameObject.SetActive(false);

		m_vTopLabels = new IColorable[]{ m_labelTitle, m_labelTotalAmount};
	}
	

	//==========================================================
	protected void Update()
	{
		if(m_pTimerUpdateArmy != null && m_pTimerUpdateArmy.MayEndFrame())
		{
			UpdateArmyInfo();
		}
		if(m_pTimerUpdateCooldown != null && m_pTimerUpdateCooldown.MayEndFrame())
		{
			// Same mapping as in UpdateDonateState: NanoBotsCamp means unit donations, and every
			// other building means defender donations.
			TroopDonationType type = m_eBuildingType == BUILDING_TYPE.NanoBotsCamp ? TroopDonationType.UNIT : TroopDonationType.DEFENDER;
			long remain = ClanTroopDonationsController.GetInstance().GetDonationCooldownTime(type);
			// Once the cooldown has run out, UpdateDonateState re-enables the request button and
			// drops this timer; until then only the countdown text is refreshed.
			if(remain <= 0)
			{
				UpdateDonateState();
			}
			else
			{
				SetRemainingTime(remain);
			}
		}
	}

	//==========================================================
	protected void OnClickInfo()
	{
	}
	
	//==========================================================
	protected void OnClickJoinClan()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		// The join-list popup is queued before the current popup closes, and the current popup
		// closes even when no join-list popup is found.
		ClanJoinListPopup popup = UIPopupManager.GetPopup<ClanJoinListPopup>();
		if(popup != null)
		{
			popup.Queue();
		}
		
		UIPopupManager.GetInstance().CloseCurrentPopup();
	}

	//==========================================================
	protected void OnClickRequest()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		// Buildings other than the two named ones fall back to UNIT here.
		TroopDonationType type = TroopDonationType.UNIT;
		if(m_eBuildingType == BUILDING_TYPE.NanoBotsCamp)
		{
			type = TroopDonationType.UNIT;
		} else if(m_eBuildingType == BUILDING_TYPE.DefensorFactory)
		{
			type = TroopDonationType.DEFENDER;
		}
		// UpdateDonateState is passed as the callback; the OnRequestArmy event fires only when the
		// controller reports that the request was created.
		bool ok = ClanTroopDonationsController.GetInstance().CreateNewDonationRequest(type, UpdateDonateState);
		if(ok)
		{
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnRequestArmy, type);
		}
	}

	//==========================================================
	public void SetArmyType(BUILDING_TYPE eBuildingType)
	{
		EnemyType[] vEnemyType = null;
		if(eBuildingType == BUILDING_TYPE.NanoBotsCamp)
		{
			vEnemyType = DorvenexUtility.GetEnemyTypesList();
		}
		else if(eBuildingType == BUILDING_TYPE.DefensorFactory)
		{
			vEnemyType = DorvenexUtility.GetDefensorTypesList();
		}
		else
		{
			// Any other building shows a single beetle icon.
			vEnemyType = new EnemyType[]{ EnemyType.ENEMY_BEETLE };
		}
		
		// Stored before the grid is built, because UpdateArmyInfo on the next line reads army data
		// by this field.
		m_eBuildingType = eBuildingType;
		SetArmyType(vEnemyType);
		UpdateArmyInfo();
	}

	//==========================================================
	public void SetTitleText(string sText)
	{
		if(m_labelTitle != null)
			m_labelTitle.Text = sText;
	}

	//==========================================================
	protected void SetArmyType(EnemyType[] vEnemy)
	{
		if(m_pItemSample == null)
			return;
		// Row 0 and the vertical aligner are required; later rows that are missing are simply
		// skipped in the loop.
		if(m_vAlignerHorizontal == null || m_vAlignerHorizontal.Length == 0 || m_vAlignerHorizontal[0] == null || m_pAlignerVertical == null)
			return;
		
		// Types fill the rows in order, four per row; for example, seven types over three rows put
		// four in row 0 and three in row 1, and row 2 is hidden.
		const int iMaxItemsPerRow = 4;
		int rows = m_vAlignerHorizontal.Length;
		List<WelcomeScreenArmyItemView> listItems = new List<WelcomeScreenArmyItemView>(iMaxItemsPerRow * rows);
		
		int iSelectedIndexItem = 0;
		for(int i=0; i<rows; ++i)
		{
			if(m_vAlignerHorizontal[i] == null)
				continue;
			// After every type has been placed, the remaining rows are deactivated instead of
			// being left empty.
			if(iSelectedIndexItem >= vEnemy.Length)
			{
				m_vAlignerHorizontal[i].gameObject.SetActive(false);
				continue;
			}
			
			m_vAlignerHorizontal[i].gameObject.SetActive(true);
			for(int j=0; j<iMaxItemsPerRow; ++j)
			{
				if(iSelectedIndexItem >= vEnemy.Length)
					break;
				
				EnemyType type = vEnemy[iSelectedIndexItem++];
				
				// Each clone gets its icon, is shown, and is added to its row, and its local
				// position is then reset to zero.
				GameObject objItem = (GameObject)Object.Instantiate(m_pItemSample.gameObject);
				WelcomeScreenArmyItemView pItem = objItem.GetComponent<WelcomeScreenArmyItemView>();
				
				pItem.SetIcon(type, AvailableSkin.Default);
				
				pItem.gameObject.SetActive(true);
				m_vAlignerHorizontal[i].AddItem(pItem);
				pItem.transform.localPosition = Vector3.zero;
				
				listItems.Add(pItem);
			}
		}
		
		m_vItems = listItems.ToArray();
		// With one or two types the icons are scaled by 1.75, as with the single beetle icon shown
		// for other buildings.
		if(vEnemy.Length <= 2)
		{
			for(int k=0; k<m_vItems.Length; ++k)
			{
				m_vItems[k].SetIconSizeScale(1.75f);
			}
		}

		// Reflows the rows after their visibility and contents have changed.
		m_pAlignerVertical.UpdatePosition();
	}

	//==========================================================
	public void UpdateArmyInfo()
	{	
		// Returns before touching any label when no clan army data exists for this building.
		ArmyData data = DorvenexUtility.GetArmyData(m_eBuildingType, ARMY_TYPE.Clan);
		if(data == null)
			return;

		int iCount;
		int iMax;
		int free = DorvenexUtility.GetAvailableSpaceDonation(m_eBuildingType, out iCount, out iMax);

		if(m_labelTotalAmount != null)
		{
			// Fills the placeholders of text 1090 with the thousands-formatted current count and
			// maximum.
			m_labelTotalAmount.Text = Lokaki.GetText(1090).Replace("<CharAmount>", UtilityScript.ThousandFormat(iCount)).Replace("<MaxAmount>", UtilityScript.ThousandFormat(iMax));
		}

		for(int i=0; i<m_vItems.Length; ++i)
		{
			if(m_vItems[i] != null)
			{
				// Each view is looked up by its own enemy type, so the amounts match the icons
				// whatever their order.
				int iAmount = data.GetAmountByType(m_vItems[i].GetEnemyType());
				m_vItems[i].SetAmount(iAmount);
			}
		}
		
		// Every army refresh ends by also refreshing the buttons and the cooldown.
		UpdateDonateState();
	}

	//==========================================================
	public void SetRemainingTime(long iTick)
	{
		if(m_labelTimer != null)
		{
			// A positive tick count shows both the request caption and the countdown, and zero or
			// less hides both.
			if(iTick > 0)
			{
				if(m_labelRequest != null)
					m_labelRequest.gameObject.SetActive(true);
				m_labelTimer.gameObject.SetActive(true);
				m_labelTimer.Text = DorvenexUtility.ToDateFormat(iTick, false, 2, true);
			}
			else
			{
				m_labelTimer.gameObject.SetActive(false);
				if(m_labelRequest != null)
					m_labelRequest.gameObject.SetActive(false);
			}
		}
	}

	//==========================================================
	protected void ClearArmyItems()
	{
		// Clears every row aligner and forgets the views; SetArmyType has to rebuild them before
		// UpdateArmyInfo or SetEnabled runs again.
		if(m_vItems == null)
			return;
		if(m_vAlignerHorizontal == null)
			return;
		for(int i = 0; i < m_vAlignerHorizontal.Length; i++)
		{
			if(m_vAlignerHorizontal[i] != null)
			{
				m_vAlignerHorizontal[i].Clear();
			}
		}
		
		m_vItems = null;
	}

	//==========================================================
	public void UpdateDonateState()
	{
		// Without a clan, the whole row switches to the join-clan state.
		if(ClanInfoController.Instance.HasClan())
		{
			SetEnabled(true);
			
			if(m_buttonRequest != null)
			{
				// With no free donation space, the request button is disabled and its caption is
				// swapped.
				int free = DorvenexUtility.GetAvailableSpaceDonation(this.m_eBuildingType);
				if(free <= 0)
				{
					m_buttonRequest.SetControlEnabled(false);
					(m_buttonRequest as AutoSpriteControlBase).spriteText.Text = Lokaki.GetText(416);
				}
				else
				{
					m_buttonRequest.SetControlEnabled(true);
					(m_buttonRequest as AutoSpriteControlBase).spriteText.Text = Lokaki.GetText(186);
				}
			}
			
			TroopDonationType type = m_eBuildingType == BUILDING_TYPE.NanoBotsCamp ? TroopDonationType.UNIT : TroopDonationType.DEFENDER;
			long remain = ClanTroopDonationsController.GetInstance().GetDonationCooldownTime(type);
			// While a cooldown remains, a new polling timer is created and the request button
			// stays disabled even when space is free; Update then drives the countdown.
			if(remain > 0)
			{
				m_pTimerUpdateCooldown = new VelsaniaTimingChecker(10);
				m_pTimerUpdateCooldown.SetDelayRate(0.2f);
				
				if(m_buttonRequest != null)
				{
					m_buttonRequest.SetControlEnabled(false);
				}
			}
			else
			{
				// Dropping the timer stops Update from polling the cooldown, and the countdown is
				// hidden.
				m_pTimerUpdateCooldown = null;
				
				SetRemainingTime(0);
			}
		}
		else
		{
			SetEnabled(false);
		}
	}

	//==========================================================
	public void SetEnabled(bool bEnabled)
	{
		// The join button is moved to the request button's position, so whichever button is active
		// sits in the same spot.
		if(m_buttonJoinClan != null && m_buttonRequest != null)
		{
			m_buttonJoinClan.transform.position = m_buttonRequest.transform.position;
		}
		if(m_buttonJoinClan != null)
		{
			m_buttonJoinClan.gameObject.SetActive(!bEnabled);
			m_buttonJoinClan.SetControlEnabled(!bEnabled);
		}
		if(m_buttonRequest != null)
		{		
			m_buttonRequest.gameObject.SetActive(bEnabled);
			m_buttonRequest.SetControlEnabled(bEnabled);
		}
		// Hides the countdown; it comes back only through Update while a cooldown is running.
		SetRemainingTime(0);

		Color colorBG;
		if(bEnabled)
			colorBG = new RenrenorColor("#a4efff");
		else
			colorBG = Color.white;

		if(m_imgBackground != null)
			m_imgBackground.SetColor(colorBG);

		bool lockedClan = false;
		// Items are hidden and the join button is disabled only when the player has no clan and
		// the clan controller reports a cooldown.
		if(!bEnabled && ClanInfoController.Instance.HasCooldown())
		{
			lockedClan = true;
		}

		for(int i=0; i<m_vItems.Length; ++i)
		{
			if(m_vItems[i] != null)
			{
				if(lockedClan)
				{
					m_vItems[i].gameObject.SetActive(false);
				}
				else
				{
					m_vItems[i].gameObject.SetActive(true);
					m_vItems[i].SetEnabled(bEnabled);
				}
			}
		}

		if(lockedClan)
		{
			m_buttonJoinClan.SetControlEnabled(false);
			if(m_labelClanLocked != null)
			m_labelClanLocked.gameObject.SetActive(true);
		}
		else
		{
			if(m_labelClanLocked != null)
				m_labelClanLocked.gameObject.SetActive(false);
		}

		// In the disabled state, the title and total labels fade to half alpha.
		float alpha = 1.0f;
		if(!bEnabled)
			alpha = 0.5f;

		for(int i=0; i<m_vTopLabels.Length; ++i)
		{
			if(m_vTopLabels[i] != null)
				m_vTopLabels[i].SetColorAlpha(alpha);
		}
	}
}
