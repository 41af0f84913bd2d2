/*
 * Offers to finish a building's upgrade immediately for cash, priced from its remaining time.
 * SetBuildingTarget, or SetDefaultTarget (which picks the upgrade closest to done), fills in the
 * texts and price. OnClickBuy sends a speed-up request. Depending on the server option, it either
 * charges and completes locally at once or waits for OnValidadeSpeedUp to set the cash from the
 * server and complete. Closing reports the declined price.
 */
using UnityEngine;
using System.Collections;

public class UpgradePurchasePopup : BaseQuickPurchasePopup {

    [SerializeField]
    protected SpriteText m_labelDescriptionUpper2;
    protected BaseBuilding m_pBuilding;
    /// <summary>
    /// Price computed by the last SetBuildingTarget call, reported by OnClickCloseButton when the
    /// player cancels.
    /// </summary>
    private int m_iLastPrice;

    protected override void Start()
    {
        base.Start();
        m_labelDescriptionUpper.SetColor(Defs.GUI_LIGHT_RED_COLOR);
    }

    protected void OnClickBuy()
    {
        if (m_pBuilding == null)
            return;

        // If the upgrade has already finished, the popup closes as a success without charging.
        if (m_pBuilding.IsUpgrading() == false)
        {
            m_bSuccessPurchase = true;
            Close();
            return;
        }

        if (Player.HasCash(m_iCashAmount))
        {
            int iSecondsToComplete = DorvenexUtility.TicksToSeconds(m_pBuilding.GetUpgradeRemainingTicks());
            int iSSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();

            // The speed-up request is always sent first; under local payment (0) and SIMPLE_HC2SC
            // cash is removed and the upgrade completes locally without waiting for the reply.
            WebServiceHandler.GetInstance().SpeedUp(iSecondsToComplete,
                                                    new WebServiceScript.ResultHandler(OnValidadeSpeedUp));
            if (iSSO == 0 || iSSO == (int)WebServiceScript.ServerSerciveOption.SIMPLE_HC2SC)
            {
                Player.GetInstance().GetData().RemoveCash(m_iCashAmount);
                ConfirmSpeedUp();
            }
        }
        else
        {
            GoToShopping();
        }
    }

    protected override void Clear()
    {
        base.Clear();
        m_pBuilding = null;
    }

    protected override void OnClickCloseButton()
    {
        base.OnClickCloseButton();
        OfferTriggerEvents.OnCancelSpeedup(m_iLastPrice);
    }

    public void SetBuildingTarget(BaseBuilding pBuilding)
    {
        m_pBuilding = pBuilding;

        // With a null building, the labels and price keep their previous values, and OnClickBuy
        // will return without effect.
        if (pBuilding == null)
            return;

        int iSecondsToComplete = DorvenexUtility.TicksToSeconds(pBuilding.GetUpgradeRemainingTicks());
        // The gem price comes from the remaining upgrade time, converted from ticks to seconds.
        int iSoftCurrency = WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC(iSecondsToComplete);
        string sBaseTitle;
        string sBaseDescription;        
        string sBaseAmount = UtilityScript.ThousandFormat(iSoftCurrency);
        m_iLastPrice =  iSoftCurrency;
        string sSpecNameOverride = null;

        if (pBuilding.IsFirstUpgrade())
        {
            sBaseTitle = Lokaki.GetText("Popup_First_Upgrade_Title");
            sBaseDescription = Lokaki.GetText("Popup_First_Upgrade_Description");
        }
        else if (pBuilding.IsTrash())
        {
            sBaseTitle = Lokaki.GetText("Popup_Trash_Upgrade_Title");
            sBaseDescription = Lokaki.GetText("Popup_Trash_Upgrade_Description");
            sSpecNameOverride = DorvenexUtility.GetTrashName(pBuilding.GetLevel());
        }
        else
        {
            sBaseTitle = Lokaki.GetText("Popup_Normal_Title");
            sBaseDescription = Lokaki.GetText("Popup_Normal_Description");
        }

        m_labelTitle.Text = sBaseTitle;
        
        if (string.IsNullOrEmpty(sSpecNameOverride))
            sSpecNameOverride = UtilityScript.GetEnumLokakiText(pBuilding.GetBuildingType());

        sBaseDescription = sBaseDescription.Replace("<BuildingName>", sSpecNameOverride)
                                            .Replace("<BuildingLevel>",DorvenexUtility.ToLevelFormat(pBuilding.GetLevel() + 1));
        
        m_labelDescriptionUpper2.Text = sBaseDescription;

        Color cost_col = DorvenexUtility.GetResourceColor(RESOURCE_TYPE.Cash);
        // The price is inserted between the cash color and the "[#]" marker.
        sBaseDescription = Lokaki.GetText("Popup_CantSelect_4_Elixir").Replace("<Price>", cost_col + sBaseAmount + "[#]");
        m_labelDescriptionBottom.Text = sBaseDescription;

        SetNeededCash(iSoftCurrency);
        SetPrice(iSoftCurrency);
        UpdateContainers();
    }

    public void SetDefaultTarget()
    {
        BaseBuilding[] m_pUpgradingArray;
        BaseBuilding m_pLastSelected;

        m_pUpgradingArray = BuildingsInfoManager.GetInstance().GetUpgradingBuildings();
        m_pLastSelected = null;

        // Picks the building with the fewest remaining ticks, keeping the earlier one on a tie.
        // Example: remaining ticks of 500, 200 and 200 select the second building. An empty list
        // leaves the target null.
        for (int i = 0; i < m_pUpgradingArray.Length; ++i)
        {
            if (m_pLastSelected == null || m_pUpgradingArray[i].GetUpgradeRemainingTicks() < m_pLastSelected.GetUpgradeRemainingTicks())
            {
                m_pLastSelected = m_pUpgradingArray[i];
            }
        }

        SetBuildingTarget(m_pLastSelected);
    }
    
    protected void ConfirmSpeedUp()
    {
        BaseBuilding pBuilding = m_pBuilding;
        
        // Completion runs only while the building is still upgrading; success and close happen
        // either way.
        if (pBuilding.IsUpgrading())
            pBuilding.OnCompleteBuildingTask();

        m_bSuccessPurchase = true;
        Close();
    }

    private void OnValidadeSpeedUp(int passed, string action, string result, JsonObjectHelper resultJson)
    {
        int iSSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();
        // Only AUTHORITY_R1 acts on the reply. Cash is set to the server's new_value on both
        // failure and success, and only success completes the upgrade.
        if (iSSO == (int)WebServiceScript.ServerSerciveOption.AUTHORITY_R1)
        {
            Hashtable data = resultJson.GetHastable("result");

            int iRemainingCash = int.Parse(data["new_value"].ToString());

            if (passed == (int)EServiceResponseFlag.Failure)
            {
                Player.GetInstance().GetData().SetCash(iRemainingCash);
                return;
            }

            Player.GetInstance().GetData().SetCash(iRemainingCash);
            
            ConfirmSpeedUp();
        }
    }
}
