/*
 * Drives one entry in the unit training lists: it shows a unit's name, level, price, capacity and
 * training time, and turns taps on its buttons into training orders or cancellations on the
 * building that is currently selected. The card tells defender units from bot units by the enemy
 * type stored in SetUnitImage, and that type picks which factory type and popup each click handler
 * uses. Holding a button repeats the action on a timer that speeds up the longer the press lasts.
 * The info flip shrinks the card with input locked, then opens a separate flipped popup that
 * unlocks input again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class TrainPopupItem : UIListItemContainer
{
	/// <summary>
	/// Mini cards load image variant 0 whatever their enabled state; full cards choose variant 2 or
	/// 3 by state.
	/// </summary>
	[SerializeField] protected bool m_bIsMini;
	
	public UIButton m_buttonTrainUnit;

    public SpriteText m_labelCurrentCapacity;    
    public SpriteText m_labelSlotUse;    
    public SpriteText m_labelPrice;    
    public SpriteText m_labelUnitBuldingAmount;
	public SpriteText m_labelUnitLevel;
	public SpriteText m_labelUnitName;
	public SpriteText m_labelProductionMessage;
    public SpriteText m_labelRequirement;
    public SpriteText m_labelTrainingTime;
    public UIContainer m_pTrainingTimeAligner;
    public UISimpleSprite m_spriteButtonIcon;
    public GameObject m_spriteInfoButton;
    public GameObject m_spriteTopInfo;
    public GameObject m_spriteLevelInfo;
    public GameObject m_spriteTimeIcon;
	public GameObject m_gFlippedGroup;	
	public GameObject m_gNotFlippedGroup;
	public GameObject m_gButton;
	public GameObject m_gBars;

    public UIButton m_btnRemoveButton;
    public UIButton m_btnTrainUnit;

    /// <summary>
    /// Cleared in OnFinishNormal; IsCardFlipped reports it.
    /// </summary>
    [SerializeField] private bool bIsCardFlipped = false;
    [SerializeField] private int iItemID;
    [SerializeField]protected SimpleSprite m_spriteUnitImage;
    /// <summary>
    /// Its meaning depends on the click path. OnClickTrainUnit (bot branch) uses it as an index
    /// into DorvenexUtility.GetEnemyTypesList(). OnClickStopTraining uses it as an index into the
    /// factory's training queue. ShowCard passes it on as the unit position.
    /// </summary>
    [SerializeField] private int iArrayPos;
    /// <summary>
    /// Set only by SetUnitImage; until then the click handlers treat the card as whatever type the
    /// default value is.
    /// </summary>
    EnemyType m_eEnemyType;
    /// <summary>
    /// When false, the next OnFinishNormal skips the list rebuild once and sets this back to true.
    /// </summary>
    bool bCanUpdateList = true;
	/// <summary>
	/// Hold-to-repeat state: m_fDeltaTime is how long the press has lasted and m_fUpdate counts
	/// down to the next repeat.
	/// </summary>
	float m_fDeltaTime;
	float m_fUpdate;

    public TrainArmyPopup m_TrainPopupRef;

    public UISimpleSprite m_spriteBackground;

	/// <summary>
	/// Repeat interval used after the first 0.75 s of a hold; every repeat divides it by 1.05.
	/// </summary>
	float m_fNewUpdateTime = 0.1f;

    protected AutoSpriteControlBase m_pShadow;

    protected Vector3 tItemPos;

    int m_iAmount;

	/// <summary>
	/// Makes Start idempotent, so calling it again does not run base.Start or register the input
	/// delegates twice.
	/// </summary>
	bool m_bStarted = false;

    protected override void Awake()
    {
        base.Awake();
		// Resets the hold timers so a reused card does not start mid-repeat.
		m_fNewUpdateTime = 0.1f;
		m_fDeltaTime = 0.0f;
		m_fUpdate = 0.0f;	
        if (m_labelCurrentCapacity != null) m_labelCurrentCapacity.color = Defs.GUI_LIGHT_YELLOW_COLOR;

		if(m_btnTrainUnit)
		{
			DorvenexUtility.SetButtonColor(m_btnTrainUnit, true);
		}

        // The requirement text stays hidden until SetDisableText shows it.
        if (m_labelRequirement != null) m_labelRequirement.gameObject.SetActive(false);
    }

	public override void Start()
	{
		if(m_bStarted) return;
		base.Start();
		m_bStarted = true;


        m_pShadow = null;
        if (m_btnTrainUnit != null)
        {
            // Clearing methodToInvoke leaves the input delegate set on the next line as the only
            // handler wired here, which lets TAP, PRESS and hold events be told apart.
            m_btnTrainUnit.methodToInvoke = string.Empty;
            m_btnTrainUnit.SetInputDelegate(OnClickTrainUnit);
        }

        if (m_btnRemoveButton != null)
        {
            m_btnRemoveButton.methodToInvoke = string.Empty;
            m_btnRemoveButton.SetInputDelegate(OnClickStopTraining);
        }
	}

    public int GetDepotSpaceNeeded()
    {
        // The depot size comes from the unit data at the player's current research level for this
        // item ID, so the same card can report a different size once research advances.
        int iBotLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel((EnemyType)iItemID);
        return GameDataReader.GetEnemyData((EnemyType)iItemID, iBotLevel).Value.GetSize();
    }

    public void SetLevel(string sLevel)
	{
        // The localized template holds a "<Level>" placeholder that is swapped for the given text.
        m_labelUnitLevel.Text = Lokaki.GetText("Bot_Lvl_Current_Tag").Replace("<Level>", sLevel);
	}

    public void SetCurrentCapacity(int iCapacity)
    {
        if(m_labelCurrentCapacity != null)
            m_labelCurrentCapacity.Text = Lokaki.GetText("Passive_Info_Critical").Replace("<Amount>",UtilityScript.ThousandFormat(iCapacity,false));
    }

    public void SetSlotUse(int iSlot)
    {
        if (m_labelSlotUse != null) 
            m_labelSlotUse.Text = Lokaki.GetText("Troop_Space").Replace("<Value>", UtilityScript.ThousandFormat(iSlot, false));
    }

    public void SetPriceResourceIcon(RESOURCE_TYPE eType)
    {
        // Icon state 1 is used for Thorium prices and state 0 for every other resource.
        if (eType == RESOURCE_TYPE.Thorium) m_spriteButtonIcon.SetState(1);
        else m_spriteButtonIcon.SetState(0);
    }

    public void SetPrice(string iPrice)
    {
        if (m_labelPrice) m_labelPrice.Text =  iPrice;
        
    }

    public void SetAmount(int iAmount)
    {
        m_iAmount = iAmount;
    }

    public void CenterPricePosition()
    {
        if(m_labelPrice == null || m_spriteButtonIcon == null)
            return;
        // Worked example with a price label 40 wide and an icon 20 wide: the label starts at x = 0
        // and the icon goes to 0 − 20 − 10 = −30. The label then moves right by half the icon
        // width, to x = 10. The z of −0.1 is kept for both.
        m_labelPrice.transform.localPosition = new Vector3(0.0f, 0.0f, -0.1f);
        m_spriteButtonIcon.transform.localPosition = new Vector3 (m_labelPrice.transform.localPosition.x - m_labelPrice.GetSize().x*0.5f - m_spriteButtonIcon.GetSize().x*0.5f, m_labelPrice.transform.localPosition.y , m_labelPrice.transform.localPosition.z);
        m_labelPrice.transform.localPosition += new Vector3(m_spriteButtonIcon.GetSize().x*0.5f, 0.0f, 0.0f);
    }

    public void SetItemID(int iID)
    {
        iItemID = iID;
    }

    public void SetArrayPos(int iPos)
    {
        iArrayPos = iPos;
    }

    public void SetUnitBuldingAmount(string sAmount)
    {
        if (m_labelUnitBuldingAmount)
        {
            m_labelUnitBuldingAmount.gameObject.SetActive(true);
            m_labelUnitBuldingAmount.Text = sAmount;
        }
    }

    public void SetTrainingTime(string sTime)
    {
        if (m_labelTrainingTime)
        {
            m_labelTrainingTime.Text = sTime;
        }

        if (m_pTrainingTimeAligner)
        {
            m_pTrainingTimeAligner.UpdatePosition();
        }
    }

    public bool IsCardFlipped()
    {
        return bIsCardFlipped;
    }

    public void SetDisableText(string sMessage)
    {
        // Turns the card into a locked state: the production message gives way to a red
        // requirement text, the price is recentred, the time and amount elements are hidden, and
        // training is disabled.
        m_labelProductionMessage.gameObject.SetActive(false);
        
        if (m_labelRequirement)
        {
            m_labelRequirement.gameObject.SetActive(true);
            m_labelRequirement.Text = sMessage;
            // The requirement label takes the production message's z, so it draws in the same
            // layer it replaces.
            m_labelRequirement.transform.localPosition = new Vector3(0.0f, -23.0f, m_labelProductionMessage.transform.localPosition.z);
            m_labelRequirement.Color = new Color32(255, 141, 141, 255);
        }

         if (m_labelPrice)
         {
             // Allocate the element to the center
             m_labelPrice.Anchor = SpriteText.Anchor_Pos.Middle_Center;
             m_labelPrice.alignment = SpriteText.Alignment_Type.Center;

             // Once the price is centre-anchored it sits at x = 1.5; the y and z it had before are
             // kept.
             m_labelPrice.transform.localPosition = new Vector3(1.5f, m_labelPrice.transform.localPosition.y, m_labelPrice.transform.localPosition.z);
         }

        m_spriteTimeIcon.gameObject.SetActive(false);
        m_labelTrainingTime.gameObject.SetActive(false);
        // Disabling here also greys the button through SetTrainEnabled.
        SetTrainEnabled(false);

        m_labelUnitBuldingAmount.gameObject.SetActive(false);
        m_spriteButtonIcon.gameObject.SetActive(false);
    }
	
	public void SetUnitImage(EnemyType eType, bool bEnabled)
	{
        // Stored before the sprite check, so the click handlers get the enemy type even on cards
        // that have no unit image.
        m_eEnemyType = eType;
		if(m_spriteUnitImage != null)
		{
			string imagePath = null;
			if(m_bIsMini) {
				imagePath = DorvenexUtility.GetEnemyPath(eType, 0);
			} else {
				if (bEnabled) imagePath = DorvenexUtility.GetEnemyPath(eType, 2);
				else imagePath = DorvenexUtility.GetEnemyPath(eType, 3);
			}

            // The texture is read from the TroopItem bundle under the same path that is handed to
            // the sprite.
            Texture2D tpHack = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.TroopItem, imagePath);
            m_spriteUnitImage.LoadAssetTexture(imagePath, tpHack, true); 
        }
	}

    public void SetUnitColor(Color32 color)
    {
        if (m_spriteBackground)
        {
            m_spriteBackground.Color = color;
        }
    }

	public void SetUnitName(string name)
	{
		if (m_labelUnitName) {
			m_labelUnitName.Text = name;
		}
	}

    protected void OnClickInfo()
    {
        // Taps are ignored while the tutorial runs. No sound plays and the card does not flip.
        if (!Tutorial.IsRunning())
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
        	// FlipShrink locks input; ShowCard unlocks it once the shrink animation ends.
        	FlipShrink(ShowCard);
        }
    }

    void ShowCard(EZAnimation anim)
    {
        TrainPopupItemFlipped pop = UIPopupManager.GetPopup<TrainPopupItemFlipped>();
        pop.isTrainPopup = true;
        pop.pos = transform.position;
        pop.unitPos = iArrayPos;
        // Toggles the flipped popup. A second info tap on any card closes a popup that is already
        // open instead of reopening it.
        pop.SetOpen(!pop.IsOpen());
        pop.SetUnitInfos((EnemyType)iItemID);

        UIManager.instance.UnlockInput();
    }

    protected void OnClickTrainUnit()
    {
        if (m_buttonTrainUnit != null) m_buttonTrainUnit.OnInvoke();

        // Defenders are trained in a DefensorFactory and reported to DefendersFactoryPopup. All
        // other units go through NanoBotsFactory and TrainArmyPopup. In each case the cast assumes
        // the selected building matches the unit type.
        if (DorvenexUtility.IsEnemyTypeDefensor(m_eEnemyType))
        {
            DefensorFactory pFactory = (DefensorFactory)ManagementInputReceiver.GetInstance().GetSelectedBuilding();
            DefendersFactoryPopup pPopup = UIPopupManager.GetPopup<DefendersFactoryPopup>();
            if (!pFactory.IsFull())
            {
                int iBotLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(m_eEnemyType);
                UnitData? Data = GameDataReader.GetEnemyData(m_eEnemyType, iBotLevel);
                RESOURCE_TYPE eResType;
                int iPrice;
                // The price and resource type are worked out for one unit (factor 1.0). They feed
                // the pending-resource entry, the purchase popup and the event log.
                DorvenexUtility.GetDataPrice(out iPrice, out eResType, Data.Value, 1.0f);

                if (DorvenexUtility.PlayerMayPurchase(Data.Value, 1.0f))
                {
                    VelsaniaAudioList.GetInstance().Play("Click_Positive2");
                    // Requests one unit. The player is charged for iCreated units, and the pending
                    // Thorium entry is recorded as a negative change of the discounted Thorium
                    // price.
                    int iCreated = (int)pFactory.AddTrain(m_eEnemyType, iBotLevel, 1);
                    DorvenexUtility.PlayerBuyData(Data.Value, iCreated);
                    WebServiceHandler.GetInstance().AddPendingResource(eResType, DorvenexUtility.ApplyPriceDiscount(Data.Value.GetPriceThorium(), iCreated) * (-1));
                    pPopup.RefreshTrainingDefenders();

					if(m_TrainPopupRef)
                    {
                        EventsHelper.LogDefenderQueued(m_TrainPopupRef.GetBuildingNameID().ToString(), m_eEnemyType.ToString(), iBotLevel, iPrice, pFactory.GetLevel());
                    }
                }
                else
                {
                    ResourcePurchasePopup PurchasePopup = UIPopupManager.OpenPopup<ResourcePurchasePopup>();
                    if (PurchasePopup != null)
                    {
                        PurchasePopup.SetNeededResource(eResType, iPrice);
                        PurchasePopup.SetPurpose(OPEN_MARKET_PURPOSES.Train);
                        // After a successful resource purchase the popup calls this method again,
                        // so the train is retried without another tap.
                        PurchasePopup.SetOnSuccessPurchase(OnClickTrainUnit);
                    }
                }
            }
            else
            {
                pPopup.StartCoroutine(pPopup.ShowError(Lokaki.GetText("Troop_Space_Max_Error")));
            }
        }
        else
        {
            NanoBotsFactory pFactory = (NanoBotsFactory)ManagementInputReceiver.GetInstance().GetSelectedBuilding();
            TrainArmyPopup pPopup = UIPopupManager.GetPopup<TrainArmyPopup>();
            if (!pFactory.IsFull())
            {
                EnemyType[] TrainableEnemies = DorvenexUtility.GetEnemyTypesList();
                // The unit type comes from the trainable list at iArrayPos, not from m_eEnemyType.
                // The card's array position must therefore match that list's order.
                EnemyType eType = TrainableEnemies[iArrayPos];
                int iLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(eType);
                UnitData? Data = GameDataReader.GetEnemyData(eType,iLevel);          
                RESOURCE_TYPE eResType;
                int iPrice;
                DorvenexUtility.GetDataPrice(out iPrice, out eResType, Data.Value, 1.0f);
                if (DorvenexUtility.PlayerMayPurchase(Data.Value, 1.0f))
                {
                    int iCreated = (int)pFactory.AddTrain(eType, iLevel, 1);
                    // A full queue can still produce zero units even when the factory is not full.
                    // In that case nothing is charged and the max-space error is shown.
                    if (iCreated > 0)
                    {
                        VelsaniaAudioList.GetInstance().Play("Click_Positive2");
                        DorvenexUtility.PlayerBuyData(Data.Value, iCreated);
                        WebServiceHandler.GetInstance().AddPendingResource(eResType, DorvenexUtility.ApplyPriceDiscount(iPrice, iCreated) * (-1));
                        pPopup.UpdateList();
                     
                        // Counts each successful train click on the popup.
                        pPopup.m_iCreateAmount++;

                        if(m_TrainPopupRef)
                        {
                            EventsHelper.OnBotQueued(eType, iLevel, iPrice, m_TrainPopupRef.GetBuildingLevel(), m_TrainPopupRef.GetBuildingNameID());
                        }
                    }
                    else
                    {
                        // error message                      
                        pPopup.StartCoroutine(pPopup.ShowError(Lokaki.GetText("Troop_Space_Max_Error")));
                    }
                }
                else
                {
                    ResourcePurchasePopup PurchasePopup = UIPopupManager.OpenPopup<ResourcePurchasePopup>();
                    if (PurchasePopup != null)
                    {
                        // The purchase popup asks for the unit's Nano price, whichever resource
                        // type GetDataPrice returned.
                        PurchasePopup.SetNeededResource(eResType, Data.Value.GetPriceNano());
                        PurchasePopup.SetPurpose(OPEN_MARKET_PURPOSES.Train);
                        PurchasePopup.SetOnSuccessPurchase(OnClickTrainUnit);
                    }
                }
             }
             else
             {
                 // error message                      
                 pPopup.StartCoroutine(pPopup.ShowError(Lokaki.GetText("Troop_Space_Max_Error")));
             }
            
        }
    }

    protected void OnClickStopTraining()
    {
        bool bPlaySound = false;
        if (DorvenexUtility.IsEnemyTypeDefensor(m_eEnemyType))
        {
            DefensorFactory pfactory = (DefensorFactory)ManagementInputReceiver.GetInstance().GetSelectedBuilding();
            // Here iArrayPos indexes the factory's training queue. An index outside the queue does
            // nothing: no refund, refresh, log or sound.
            List<NanoBotsFactory.TrainingArmyInfo> trainingList = pfactory.GetTrainingArmyInfo();
            int iBotLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(m_eEnemyType);
            UnitData? Data = GameDataReader.GetEnemyData((EnemyType)iItemID, iBotLevel);
            if ((trainingList != null) && iArrayPos >= 0 && iArrayPos < trainingList.Count)
            {
                // Refund, removal and the cancel sound only happen while the entry still has units left.
                if (trainingList[iArrayPos] != null && trainingList[iArrayPos].GetRemainingAmount() > 0)
                {
                    // Refunds one unit's Thorium price, both locally and as a positive pending
                    // entry, and then removes one unit from that queue slot.
                    Player.EarnThorium(Data.Value.GetPriceThorium());
                    WebServiceHandler.GetInstance().AddPendingResource(RESOURCE_TYPE.Thorium, Data.Value.GetPriceThorium());
                    pfactory.RemoveTrainUnit(trainingList[iArrayPos].m_eEnemyType, (int)trainingList[iArrayPos].m_iLevel, 1, iArrayPos, true);
                    bPlaySound = true;
                }

                DefendersFactoryPopup pPopup = UIPopupManager.GetPopup<DefendersFactoryPopup>();
                if (pPopup != null) pPopup.RefreshTrainingDefenders();

				// The cancel is logged whenever the index is valid, even if that entry had no
				// units left to refund.
				if(m_TrainPopupRef != null)
                {
                    EventsHelper.LogDefenderCanceled(m_TrainPopupRef.GetBuildingNameID().ToString(), m_eEnemyType.ToString(), iBotLevel, Data.Value.GetPriceThorium(), pfactory.GetLevel());
                }
            }
        }
        else
        {
            NanoBotsFactory pfactory = (NanoBotsFactory)ManagementInputReceiver.GetInstance().GetSelectedBuilding();
            List<NanoBotsFactory.TrainingArmyInfo> trainingList = pfactory.GetTrainingArmyInfo();
            int iBotLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel((EnemyType)iItemID);
            UnitData? Data = GameDataReader.GetEnemyData((EnemyType)iItemID, iBotLevel);
            if ((trainingList != null) && iArrayPos >= 0 && iArrayPos < trainingList.Count)
            {
                // Stays 0 when the queue entry is null, which skips the refund, the sound and the
                // in-place update below.
                int iAmount = 0;
                if (trainingList[iArrayPos] != null)
                {
                    iAmount = trainingList[iArrayPos].GetRemainingAmount();
                    if (iAmount > 0)
                    {
                        // Nano is refunded only while units remain. RemoveTrainUnit is still
                        // called for an entry that is empty but not null.
                        Player.EarnNano(Data.Value.GetPriceNano());
                        WebServiceHandler.GetInstance().AddPendingResource(RESOURCE_TYPE.Nano, Data.Value.GetPriceNano());
                    }
                    pfactory.RemoveTrainUnit(trainingList[iArrayPos].m_eEnemyType, (int)trainingList[iArrayPos].m_iLevel, 1, iArrayPos, true);
                }

                TrainArmyPopup pTrainingArmyPopup = UIPopupManager.GetPopup<TrainArmyPopup>();
                // With more than one unit remaining before the cancel, the entry survives and is
                // updated in place. With one or none, the whole list is rebuilt through
                // UpdateList.
                if (trainingList != null && iArrayPos >= 0 && iArrayPos < trainingList.Count && iAmount > 1)
                {
                    // updates the remaining item
                    pTrainingArmyPopup.RemoveTrainingUnit(iArrayPos);
                }
                else
                {
                    pTrainingArmyPopup.UpdateList();
                }
                if (iAmount > 0)
                {
                    bPlaySound = true;
                }


                // Logged price order: the Nano price if the unit has one, else the Thorium price,
                // else −1.
                int pricebackup = -1;
                if (Data.Value.HasPriceNano())
                {
                    pricebackup = Data.Value.GetPriceNano();
                }
                else if (Data.Value.HasPriceThorium())
                {
                    pricebackup = Data.Value.GetPriceThorium();
                }

                EventsHelper.OnBotQueueCancel((EnemyType)iItemID, iBotLevel, pricebackup, pfactory, m_TrainPopupRef.GetBuildingNameID());
            }
        }

        if (bPlaySound)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Negative");
        }
    }

    public void HideNotBuldingElements()
    {
    }

    /// <summary>
    /// Scrolls the list so this card is in view over 0.3 s, then squashes the card's X scale from 1
    /// to 0 over 0.25 s. delOnEnd must unlock the input locked here.
    /// </summary>
    public void FlipShrink(EZAnimation.CompletionDelegate delOnEnd)
    {
        if (GetScrollList() != null)
        {
            GetScrollList().ScrollToItem(Index, 0.3f);
        }
        UIManager.instance.LockInput();
        AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, Vector3.one, new Vector3(0.0f, 1.0f, 1.0f), EZAnimation.linear, 0.25f, 0.0f, null, delOnEnd);
    }

    public void FlipShrinkShow(EZAnimation.CompletionDelegate delOnEnd)
    {
        UIManager.instance.LockInput();
        // The reverse of FlipShrink: X scale grows from 0 to 1, and OnStartShrink runs when the
        // animation starts.
        AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, new Vector3(0.0f, 1.0f, 1.0f), Vector3.one, EZAnimation.linear, 0.25f, 0.0f, OnStartShrink, delOnEnd);
    }

    protected void OnStartShrink(EZAnimation anim)
    {
        if (Clipped)
        {
            // The clipping rect is assigned back to itself on a scheduled call, which re-applies
            // clipping to the card as it grows back while clipped.
            Scheduler.Execute(() => ClippingRect = ClippingRect);
        }
    }

    public void OnFinish(EZAnimation anim)
    {
        UIManager.instance.UnlockInput();
    }

    /// <summary>
    /// Completion for the un-flip animation: input is unlocked, the flipped flag is cleared and the
    /// TrainArmyPopup items are rebuilt, unless a rebuild was suppressed once.
    /// </summary>
    private void OnFinishNormal(EZAnimation anim)
    {
        UIManager.instance.UnlockInput();
        bIsCardFlipped = false;
        if (bCanUpdateList)
        {
            TrainArmyPopup popup = UIPopupManager.GetPopup<TrainArmyPopup>(true);
            popup.SetItens();
        }
        else
        {
            bCanUpdateList = true;
        }
    }

    private void OnClickTrainUnit(ref POINTER_INFO ptr)
    {
        // A TAP trains once. A PRESS only arms the repeat, with the first repeat due 0.2 s later.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {          
            OnClickTrainUnit();
        }
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
        	m_fNewUpdateTime = 0.1f;
			m_fDeltaTime = 0.0f;
			m_fUpdate = 0.2f;
        }
		// Held presses repeat only while the pointer stays still: no more than 2 units of movement
		// per event and less than 15 from where the press began. Other movement is treated as a
		// slide and changes nothing.
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE || ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
		{			
			//Test if it's a real click or is just a mouse trigger problem
			if( (Mathf.Abs(ptr.inputDelta.x) <= 2f) && (Mathf.Abs(ptr.inputDelta.y) <= 2f) )
            {
                float fDis = Vector3.Distance(ptr.origPos, ptr.devicePos);
                if (fDis < 15)
                {
                    m_fDeltaTime = m_fDeltaTime + Time.deltaTime;
                    m_fUpdate = m_fUpdate - Time.deltaTime;

                    // Worked timing for a held press: trains at about 0.2, 0.4, 0.6 and 0.8 s.
                    // From 0.75 s on, the interval drops to 0.1, then 0.0952, 0.0907 and so on. It
                    // has no lower limit apart from the frame rate, since each frame fires at most
                    // once.
                    if (m_fDeltaTime < 0.75f)
                    {
                        if (m_fUpdate <= 0.0f)
                        {                         
                            OnClickTrainUnit();
                            m_fUpdate = 0.2f;
                        }
                    }
                    else
                    {
                        if (m_fUpdate <= 0.0f)
                        {
                            OnClickTrainUnit();
                            m_fUpdate = m_fNewUpdateTime;
                            m_fNewUpdateTime = m_fNewUpdateTime / 1.05f;
                        }
                    }
                }
			}
			else
			{
				//Miss slide, don't need doing anything.
			}
		}
    }

    private void OnClickStopTraining(ref POINTER_INFO ptr)
    {
        // Same repeat scheme as the train button, but the first repeat comes 0.4 s after the press
        // and there is no check on pointer movement.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            OnClickStopTraining();
        }
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
        	m_fNewUpdateTime = 0.1f;
			m_fDeltaTime = 0.0f;
			m_fUpdate = 0.4f;	
        }
        // Only NO_CHANGE drives repeats here. Drag events do not repeat a cancellation.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE)
        {
            m_fDeltaTime = m_fDeltaTime + Time.deltaTime;
            m_fUpdate = m_fUpdate - Time.deltaTime;

            if (m_fDeltaTime < 0.75f)
            {
                if (m_fUpdate <= 0.0f)
                {                         
                    OnClickStopTraining();
                    m_fUpdate = 0.2f;
                }
            }
            else
            {
                if (m_fUpdate <= 0.0f)
                {
                    OnClickStopTraining();
                    m_fUpdate = m_fNewUpdateTime;
                    m_fNewUpdateTime = m_fNewUpdateTime / 1.05f;
                }
            }
        }
    }

    public EnemyType GetEnemyType()
    {
        return m_eEnemyType;
    }

    /// <summary>
    /// Enabling the control and setting its colour go together, so a disabled train button also
    /// looks disabled.
    /// </summary>
    public void SetTrainEnabled(bool bEnabled)
    {
        if (m_btnTrainUnit != null)
        {
            m_btnTrainUnit.SetControlEnabled(bEnabled);
            DorvenexUtility.SetButtonColor(m_btnTrainUnit, bEnabled);
        }
    }
}
