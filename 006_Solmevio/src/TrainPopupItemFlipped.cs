/*
 * Shows the back of a unit card with stats, price and a train or research button, flipping in from
 * pos and back out to it. SetUnitInfos fills everything for one enemy type and has to run before
 * the button is used, because the click handlers read the stored type. isTrainPopup selects
 * training mode, where the button buys a unit into the selected factory, or research mode, where
 * the click is handed to the research popup. When the hide animation ends, OnHide finds the card
 * at unitPos in the owning list and asks it to flip back.
 */
using System;
using UnityEngine;

public class TrainPopupItemFlipped : DorvenexPopupBase
{
	public SpriteText		m_lblTitleFlipped = null;
	public SpriteText		m_lblLevelFlipped = null;
	public SpriteText		m_lblSpeedFlipped = null;
	public SpriteText		m_lblDescriptionFlipped = null;
	public SpriteText		m_lblTargetFlipped = null;
	public SpriteText 		m_lblHabitationSpaceFlipped = null;
	public SpriteText		m_lblUnitPrice = null;
	public UIButton			m_btnTrainUnit = null;
	public BarInfoItem		m_hitPtsBar = null;
	public BarInfoItem		m_dmgSecBar = null;
	public BarInfoItem		m_rangeBar = null;
	[SerializeField]
	protected SimpleSprite	m_imgFlippedUnit = null;
	public ResourceIcon		m_imgPriceImage = null;
	/// <summary>
	/// Start point of the show slide and end point of the hide slide, in x and y only; z stays at
	/// the current local z.
	/// </summary>
	public Vector3 			pos;
	/// <summary>
	/// Index of the source card in the owning list; OnHide shifts it by one when a clan row is
	/// first, and nanobot training uses it to index the enemy-type list.
	/// </summary>
	public int 				unitPos;
	
	/// <summary>
	/// Selects training or research behaviour in SetUnitInfos, OnHide and OnInputTrain.
	/// </summary>
	public bool 			isTrainPopup;
	
	/// <summary>
	/// Set by SetUnitInfos; the train and research handlers and OnHide depend on it.
	/// </summary>
	protected EnemyType		m_eEnemyType;
    
    //--------------------------------------------------------------------------
    protected override void Start()
    {
        base.Start();
    	if(m_btnTrainUnit != null)
		{
			// The button starts coloured as enabled, and SetUnitInfos adjusts it later through
			// SetTrainButtonEnabled.
			m_btnTrainUnit.AddInputDelegate( OnInputTrain ); 
			DorvenexUtility.SetButtonColor(m_btnTrainUnit, true);
		}
    }
    
    //--------------------------------------------------------------------------
    protected override void DoShowAnimation()
    {
		// Over 0.25 s the width grows from almost zero to full while the card slides from pos to
		// the centre; only the slide calls OnShow, so show completion follows it.
		AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, new Vector3(0.001f, 1, 1), new Vector3(1, 1, 1), EZAnimation.linear, 0.25f, 0, null, null);
		
		float z = transform.localPosition.z;	
		AnimatePosition.Do(gameObject, 
							EZAnimation.ANIM_MODE.To, 
							new Vector3(pos.x, pos.y, z), 
							new Vector3(0, 0, z), 
							EZAnimation.linear, 
							0.25f, 
							0, 
							null, 
							OnShow);
    }
    
    //--------------------------------------------------------------------------
    protected override void DoHideAnimation()
    {
		// Mirrors the show: the width collapses to zero while the card slides back to pos, and
		// OnHide runs when the slide finishes.
		AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, new Vector3(1, 1, 1), new Vector3(0, 1, 1), EZAnimation.linear, 0.25f, 0, null, null);
		
		float z = transform.localPosition.z;	
		AnimatePosition.Do(gameObject, 
							EZAnimation.ANIM_MODE.To, 
							new Vector3(0, 0, z), 
							new Vector3(pos.x, pos.y, z), 
							EZAnimation.linear, 
							0.25f, 
							0, 
							null, 
							OnHide);
    } 

    public override Color GetShadowColor()
	{
		// A fully transparent shadow colour.
		return new Color(0,0,0, 0);
	}
	//--------------------------------------------------------------------------
	protected override void OnHide(EZAnimation anim)
	{
		base.OnHide(anim);
		
		if(isTrainPopup)
		{
			if(DorvenexUtility.IsEnemyTypeDefensor(m_eEnemyType))
			{
				// A clan row at index 0 pushes every unit card down by one, so with a clan row
				// unitPos 2 maps to list item 3.
				int pos = unitPos;
				DefendersFactoryPopup popup = UIPopupManager.GetPopup<DefendersFactoryPopup>();
				if(popup.GetAvailableDefendersScrollList().GetItem(0) is TrainPopupItemClan)
				{
					++pos;
				}
				TrainPopupItem itemToShrink = popup.GetAvailableDefendersScrollList().GetItem(pos).gameObject.GetComponent<TrainPopupItem>();
				// Asks the source card to flip back, passing its own OnFinish as the completion
				// callback.
				itemToShrink.FlipShrinkShow(itemToShrink.OnFinish);
			}
			else
			{
				int pos = unitPos;
				TrainArmyPopup popup = UIPopupManager.GetPopup<TrainArmyPopup>();
				if(popup.m_UIList.GetItem(0) is TrainPopupItemClan)
				{
					++pos;
				}
				TrainPopupItem itemToShrink = popup.m_UIList.GetItem(pos).gameObject.GetComponent<TrainPopupItem>();
				itemToShrink.FlipShrinkShow(itemToShrink.OnFinish);
			}
		}
		else
		{
			// Research mode indexes the research list by unitPos with no shift.
			ResearchCenterPopup popup = UIPopupManager.GetPopup<ResearchCenterPopup>();
			ResearchCenterPopupItem itemToShrink = popup.m_unitList.GetItem(unitPos).gameObject.GetComponent<ResearchCenterPopupItem>();
			itemToShrink.FlipShrinkShow(itemToShrink.OnFinish);
		}
	}

	//--------------------------------------------------------------------------
	public void SetPriceResourceIcon(RESOURCE_TYPE eType)
	{
		if(m_imgPriceImage != null)
		{
			m_imgPriceImage.SetResourceState(eType);
		}
	}

	//--------------------------------------------------------------------------
	public void SetUnitInfos(EnemyType enemy)
	{
		m_eEnemyType = enemy;
		
		// Stats are compared against the maximum level, so a unit already at its max level shows
		// full bars.
		int iMaxLevel = GameDataReader.GetEnemyMaxLevel(enemy);
		int iLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(enemy);

		UnitData? dataLevel = GameDataReader.GetEnemyData(enemy, iLevel);
		UnitData? dataMax = GameDataReader.GetEnemyData(enemy, iMaxLevel);
		
		bool bEnabled = false;
		// In training mode the price comes from the current-level data: thorium for defensors,
		// nano for everything else.
		if(isTrainPopup)
		{
			if(DorvenexUtility.IsEnemyTypeDefensor(enemy))
			{
				SetPriceResourceIcon(RESOURCE_TYPE.Thorium);
				m_lblUnitPrice.Text = UtilityScript.ThousandFormat(dataLevel.Value.GetPriceThorium());
			}
			else
			{
				SetPriceResourceIcon(RESOURCE_TYPE.Nano);
				m_lblUnitPrice.Text = UtilityScript.ThousandFormat(dataLevel.Value.GetPriceNano());
			}
			if(DorvenexUtility.PlayerMayPurchase(dataLevel.Value))
			{
				bEnabled = true;
			}
			else
			{
				bEnabled = false;
			}
		}
		else
		{
			// Research Info
			UnitData? dataResearch = GameDataReader.GetResearchData(enemy, iLevel);
			// Research cost comes from the research data for the current level; when there is
			// none, the price is hidden, the button is disabled and an error is logged.
			if(dataResearch.HasValue)
			{
				if(DorvenexUtility.IsEnemyTypeDefensor(m_eEnemyType))
				{
					m_lblUnitPrice.Text = UtilityScript.ThousandFormat(dataResearch.Value.GetPriceThorium());
					SetPriceResourceIcon(RESOURCE_TYPE.Thorium);
				}
				else
				{
					m_lblUnitPrice.Text = UtilityScript.ThousandFormat(dataResearch.Value.GetPriceNano());
					SetPriceResourceIcon(RESOURCE_TYPE.Nano);
				}
				// Research is allowed only when it is affordable, the first research center is not
				// already researching, and the highest research center level meets the
				// requirement.
				if(DorvenexUtility.PlayerMayPurchase(dataResearch.Value))
				{
					ResearchCenter researchCenter = BuildingsInfoManager.GetInstance().GetFirstBuilding<ResearchCenter>(BUILDING_TYPE.ResearchCenter);
					if(researchCenter != null && researchCenter.IsResearching())
					{
						bEnabled = false;
					}
					else
					{
						int iResearchClinicLevel = BuildingsInfoManager.GetInstance().GetHighestBuildingLevel(BUILDING_TYPE.ResearchCenter);
						if(iResearchClinicLevel >= dataResearch.Value.GetRequiredResearchLevel())
						{
							bEnabled = true;
						}
						else
						{
							bEnabled = false;
						}
					}
				}
				else
				{
					bEnabled = false;
				}
				m_imgPriceImage.gameObject.SetActive(true);
			}
			else
			{
				m_imgPriceImage.gameObject.SetActive(false);
				m_lblUnitPrice.Text = string.Empty;
				bEnabled = false;
				Debug.LogError("No unit data found");
			}
		}
		
		// Applied here first; the factory-level check at the end may disable the button again.
		SetTrainButtonEnabled(bEnabled);
		
		m_lblTitleFlipped.Text = DorvenexUtility.EnemyTypeToString(enemy);
		m_lblSpeedFlipped.Text = Lokaki.GetText(290).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(dataLevel.Value.GetSpeed()));
		m_lblLevelFlipped.Text = Lokaki.GetText(292).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToLevelFormat(iLevel));
		m_lblHabitationSpaceFlipped.Text = Lokaki.GetText(291).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormat(dataLevel.Value.GetSize()));

		// Ratio of current-level health to max-level health; for example, 150 of 300 gives a
		// half-filled bar.
		float fPercentHP = dataLevel.Value.GetHealth() / dataMax.Value.GetHealth();
		m_hitPtsBar.SetProgressBarValue(fPercentHP);
		m_hitPtsBar.SetLabelInfo(Lokaki.GetText(204));
		m_hitPtsBar.SetLabelValue(UtilityScript.ThousandFormat(Mathf.RoundToInt(dataLevel.Value.GetHealth())));
		m_hitPtsBar.SetBonusBar(0);

		// Each bar's value label is placed at its own fixed offset before FixLabelPosition runs.
		m_hitPtsBar.GetValue().GetTransform().localPosition = new Vector3(-27, 12, -5);
		m_hitPtsBar.FixLabelPosition();
		
		float fPercentDMG = dataLevel.Value.GetDamagePerSecond() / dataMax.Value.GetDamagePerSecond();
		m_dmgSecBar.SetProgressBarValue(fPercentDMG);
		m_dmgSecBar.SetLabelInfo(Lokaki.GetText(213));
		m_dmgSecBar.GetValue().GetTransform().localPosition = new Vector3(-18,  12, -5);
		// HACK MOSQUITO DAMAGE
		if(enemy == EnemyType.ENEMY_MOSQUITO)
		{
			// For this single type the label shows four times the per-second damage, while the bar
			// ratio above stays unscaled.
			m_dmgSecBar.SetLabelValue((dataLevel.Value.GetDamagePerSecond() * 4f).ToString());
		}
		else
		{
			m_dmgSecBar.SetLabelValue((dataLevel.Value.GetDamagePerSecond()).ToString());
		}
		m_dmgSecBar.SetBonusBar(0);
		m_dmgSecBar.FixLabelPosition();
	
		float fPercentRange = dataLevel.Value.GetRange() / dataMax.Value.GetRange();
		m_rangeBar.SetProgressBarValue(fPercentRange);
		m_rangeBar.SetLabelInfo(Lokaki.GetText(206));
		m_rangeBar.SetLabelValue(DorvenexUtility.ToRangeFormat(dataLevel.Value.GetRange(), true));
		m_rangeBar.SetBonusBar(0);
		m_rangeBar.GetValue().GetTransform().localPosition = new Vector3(-40, 12, -5);
		m_rangeBar.FixLabelPosition();
		
		SetFlippedUnitImage(enemy);
		
		// If the selected nanobot factory's level is below the unit's required level, training is
		// blocked, the price label shows text 67 nudged left, and the price icon is hidden.
		if(ManagementInputReceiver.GetInstance().GetSelectedBuilding() is NanoBotsFactory)
		{
			NanoBotsFactory currentBuilding = (NanoBotsFactory) ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			
			if(currentBuilding != null)
			{
				if(currentBuilding.GetLevel() < dataLevel.Value.GetRequiredResearchLevel())
				{
					SetTrainButtonEnabled(false);
					m_lblUnitPrice.Text = Lokaki.GetText(67).ToUpper();
					m_lblUnitPrice.transform.localPosition -= new Vector3(10, 0,0);
					m_imgPriceImage.gameObject.SetActive(false);
				}
			}
		}
	}

	//--------------------------------------------------------------------------
	private void SetFlippedUnitImage(EnemyType eType)
	{
		int ittt;
		string targetFlip, descrFlip;
		DorvenexUtility.GetGambEnemyCardInfoFlippedWithGamb(eType, out ittt, out targetFlip, out descrFlip);
		
		m_lblTargetFlipped.Text 		= targetFlip;
		m_lblDescriptionFlipped.Text 	= descrFlip;
		
		if(m_imgFlippedUnit != null)
		{
			// Loads the unit's card texture from the TroopItem bundle.
			string path = DorvenexUtility.GetEnemyPath(eType, 1);
			Texture2D tex = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.TroopItem, path);
			m_imgFlippedUnit.SetTexture(tex);

		}
	}

	private void OnInputTrain(ref POINTER_INFO ptr)
	{
		// Only press events act; all other pointer events are ignored.
		if(ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive2");

			if(isTrainPopup)
			{
				OnClickTrainUnit();
			}
			else
			{
				OnClickResearchUnit();
			}
		}
	}

	//--------------------------------------------------------------------------
	protected void OnClickTrainUnit()
	{
		if(DorvenexUtility.IsEnemyTypeDefensor(m_eEnemyType))
		{
			DefensorFactory selectedDefensorFactory = (DefensorFactory) ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			DefendersFactoryPopup pPopup = UIPopupManager.GetPopup<DefendersFactoryPopup>();
			// When the factory is full, the owning popup shows an error instead of training.
			if(!selectedDefensorFactory.IsFull())
			{
				int level = SceneBuildingInfo.GetBotResearchData().GetBotLevel(m_eEnemyType);
				UnitData? data = GameDataReader.GetEnemyData(m_eEnemyType, level);
				RESOURCE_TYPE eType; int price;
				// Price and resource type are read before the affordability check, so the purchase
				// popup can ask for them.
				DorvenexUtility.GetDataPrice(out price, out eType, data.Value);
				if(DorvenexUtility.PlayerMayPurchase(data.Value))
				{
					// Both the charge and the pending resource deduction are computed from got,
					// the count that AddTrain reports as accepted.
					int got = selectedDefensorFactory.AddTrain(m_eEnemyType, level, 1);
					
					DorvenexUtility.PlayerBuyData(data.Value, got);
					WebServiceHandler.GetInstance().AddPendingResource(eType, DorvenexUtility.ApplyPriceDiscount(price, got) * -1);
					
					pPopup.RefreshTrainingDefenders();
				}
				else
				{
					ResourcePurchasePopup popupBuyResource = UIPopupManager.OpenPopup<ResourcePurchasePopup>();
					if(popupBuyResource != null)
					{
						// THIS UNIT CANNOT BUILD!!!
		                popupBuyResource.SetNeededResource(eType, price);
		                popupBuyResource.SetPurpose("Train");
		                // After a successful resource purchase, this same handler runs again to
		                // retry training.
		                popupBuyResource.SetOnSuccessPurchase(OnClickTrainUnit);
					}
				}
			}
			else
			{
				pPopup.StartCoroutine(pPopup.ShowError(Lokaki.GetText(846)));
			}
		}
		else
		{
			NanoBotsFactory selectedNanobotFactory = (NanoBotsFactory) ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			TrainArmyPopup pPopup = UIPopupManager.GetPopup<TrainArmyPopup>();
			
			if(!selectedNanobotFactory.IsFull())
			{
				EnemyType[] unitTypesList = DorvenexUtility.GetEnemyTypesList();
				// Nanobot training takes its type from the enemy-type list at unitPos rather than
				// from m_eEnemyType.
				EnemyType eType = unitTypesList[unitPos];
								
				int level = SceneBuildingInfo.GetBotResearchData().GetBotLevel(eType);
				UnitData? data = GameDataReader.GetEnemyData(eType, level);
				RESOURCE_TYPE typeReturn; int priceReturn;
				DorvenexUtility.GetDataPrice(out priceReturn, out typeReturn, data.Value);
				
				if(DorvenexUtility.PlayerMayPurchase(data.Value))
				{
					int got = selectedNanobotFactory.AddTrain(eType, level, 1);
					
					DorvenexUtility.PlayerBuyData(data.Value, got);
					WebServiceHandler.GetInstance().AddPendingResource(typeReturn, DorvenexUtility.ApplyPriceDiscount(priceReturn, got) * -1);
					pPopup.UpdateList();
				}
				else
				{
					ResourcePurchasePopup popupBuyResource = UIPopupManager.OpenPopup<ResourcePurchasePopup>();
					if(popupBuyResource != null)
					{
						// THIS UNIT CANNOT BUILD!!!
				        popupBuyResource.SetNeededResource(typeReturn, priceReturn);
				        popupBuyResource.SetPurpose("Train");
				        popupBuyResource.SetOnSuccessPurchase(OnClickTrainUnit);
					}
				}
			}
			else
			{
				pPopup.StartCoroutine(pPopup.ShowError(Lokaki.GetText(846)));
			}
		}
		
		// Flips the open state after every train attempt, whatever the outcome.
		SetOpen(!IsOpen());	
	}
	
	protected void OnClickResearchUnit()
	{
		ResearchCenterPopup pPopup = UIPopupManager.GetPopup<ResearchCenterPopup>(true);
		
		if (pPopup != null)
		{
			// Passes the slot and type to the research popup, starts research or finish there, and
			// then closes this card.
			pPopup.HandleUnitClick(unitPos, (int)m_eEnemyType);
			pPopup.OnClickResearchOrFinish();
		}
		this.Close();
	}     
    
    /// <summary>
    /// Keeps the button's interactivity and its colour in step.
    /// </summary>
    protected void SetTrainButtonEnabled(bool bEnabled)
    {
    	if(m_btnTrainUnit != null)
    	{
    		m_btnTrainUnit.SetControlEnabled(bEnabled);
			DorvenexUtility.SetButtonColor(m_btnTrainUnit, bEnabled);
    	}
    }
}
