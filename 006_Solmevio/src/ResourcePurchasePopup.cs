/*
 * Offers to buy a missing amount of Nano or Thorium with cash (gems), building the price and
 * colored texts in SetNeededResource. OnClickBuy checks the storage cap and the cash balance.
 * Under the AUTHORITY_R1 or SIMPLE_HC2SC server options it applies the exchange locally and then
 * either sends it at once or pushes an order, depending on ForceServerSync. Without enough cash it
 * sends the player to the shop, and closing reports a cancelled purchase.
 */
using UnityEngine;
using System.Collections;

public class ResourcePurchasePopup : BaseQuickPurchasePopup {

    [SerializeField]
    protected SpriteText m_labelDescriptionBottom2;
    [SerializeField]
    protected ResourceIcon m_imgResourceIcon;

    protected int m_iResourceAmount;
    protected RESOURCE_TYPE m_eResource;
    protected string m_sPurpose;
    /// <summary>
    /// When true, OnClickBuy sends the conversion through ConvertHardToSoftCurrency right away
    /// instead of PushSCConvertionOrder. SetNeededResource and Clear both reset it to false, so set
    /// it after calling SetNeededResource.
    /// </summary>
    protected bool m_bForceServerSync;

    public bool ForceServerSync
    {
        get
        {
            return m_bForceServerSync;
        }

        set
        {
            m_bForceServerSync = value;
        }
    }

    protected override void OnClickCloseButton()
    {
        base.OnClickCloseButton();
        // Reports the price the player declined.
        OfferTriggerEvents.OnCancelPurchase(m_iCashAmount);
    }
    
    protected void OnClickBuy()
    {
        int iMax = 0;
        int iCurrent = 0;
        int iSSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();
        // Only Nano and Thorium have caps read here. For any other resource iMax and iCurrent stay
        // 0, so any positive amount takes the capacity-error branch.
        if (m_eResource == RESOURCE_TYPE.Nano)
        {
            iMax = Player.GetInstance().GetData().GetMaximumNano();
            iCurrent = Player.GetInstance().GetData().GetNano();
        }
        else if (m_eResource == RESOURCE_TYPE.Thorium)
        {
            iMax = Player.GetInstance().GetData().GetMaximumThorium();
            iCurrent = Player.GetInstance().GetData().GetThorium();
        }

        // Example: with 800 Nano held, a cap of 1000 and 300 being bought, the total of 1100
        // exceeds 1000, so nothing is charged and the message shows the would-be total of 1100.
        if (iCurrent + m_iResourceAmount > iMax)
        {
            string sFormated_text = Lokaki.GetText("Error_Purchase_1_Elixir").Replace("<Resource>", DorvenexUtility.ResourceTypeToString(m_eResource));
            sFormated_text = sFormated_text.Replace("<Amount>", UtilityScript.ThousandFormat(iCurrent + m_iResourceAmount, false));
            GlobalTextInfo.GetInstance().AddText(sFormated_text, UnityEngine.Color.red);
        }
        else if (Player.HasCash(m_iCashAmount))
        {
            // Under these two server options the resource is added and cash removed locally before
            // the server is contacted; any other option does nothing here beyond the click sound.
            if (iSSO == (int)WebServiceScript.ServerSerciveOption.AUTHORITY_R1 ||
                iSSO == (int)WebServiceScript.ServerSerciveOption.SIMPLE_HC2SC)
            {
                if (m_eResource == RESOURCE_TYPE.Nano)
                    Player.GetInstance().GetData().AddNano(m_iResourceAmount);
                else if (m_eResource == RESOURCE_TYPE.Thorium)
                    Player.GetInstance().GetData().AddThorium(m_iResourceAmount);

                Player.GetInstance().GetData().RemoveCash(m_iCashAmount);

                if(m_bForceServerSync)
                    WebServiceHandler.GetInstance().ConvertHardToSoftCurrency(m_iResourceAmount, m_eResource, null);
                else
                    WebServiceHandler.GetInstance().PushSCConvertionOrder(m_iResourceAmount, m_eResource);

                EventsHelper.SCConvertionOverviewEvent(m_eResource, m_sPurpose);

                // Only SIMPLE_HC2SC closes the popup as a success here; under AUTHORITY_R1 it
                // stays open.
                if (iSSO == (int)WebServiceScript.ServerSerciveOption.SIMPLE_HC2SC)
                    PurchaseConfirmed();
            }
        }
        else
        {
            GoToShopping();
        }

        VelsaniaAudioList.GetInstance().Play("Click_Positive");
    }

    protected override void Clear()
    {
        base.Clear();
        m_iResourceAmount = 0;
        m_eResource = RESOURCE_TYPE.Nano;
        m_sPurpose = string.Empty;
        m_bForceServerSync = false;
    }

    public void SetNeededResource(RESOURCE_TYPE eResource, int iAmount, CommonDefs.SimpleCommand delOnPurchase = null,  CommonDefs.SimpleCommand delOnSleep = null)
    {
        ForceServerSync = false;
        int iOriginalAmount = 0;
        m_labelTitle.Text = Lokaki.GetText("Popup_CantSelect_1_Elixir").Replace("<Resource>", DorvenexUtility.ResourceTypeToString(eResource));
        // The requested amount is replaced by the value from CalcMinimunResourceToGemsValue, and
        // the gem price is computed from that adjusted amount. The amount shown and granted can
        // therefore differ from the one passed in.
        iAmount = DorvenexUtility.CalcMinimunResourceToGemsValue(eResource, iAmount);
        iOriginalAmount = DorvenexUtility.CalcResourceToGems(eResource, iAmount);

        SetOnSuccessPurchase(delOnPurchase);
        SetOnSleepDelegate(delOnSleep);

        m_eResource = eResource;
        m_iResourceAmount = iAmount;

        string sOutText;
        string sBaseAmount = UtilityScript.ThousandFormat(m_iResourceAmount);
        string sResourceName = DorvenexUtility.ResourceTypeToString(m_eResource);
        string sOriginalAmount = UtilityScript.ThousandFormat(iOriginalAmount);
        
        m_imgResourceIcon.SetResourceState(eResource);

        Color Resource_col = DorvenexUtility.GetResourceColor(eResource);

        sOutText = Lokaki.GetText("Popup_CantSelect_2_Elixir").Replace("<Resource>", sResourceName);
        // Colors the resource name inside the localized sentence.
        sOutText = UtilityScript.ParseColorOnce(sOutText, Resource_col, sResourceName);
        m_labelDescriptionUpper.Text = sOutText;

        sOutText = Lokaki.GetText("Popup_CantSelect_3_Elixir").Replace("<Amount>", sBaseAmount);
        sOutText = UtilityScript.ParseColorOnce(sOutText, Resource_col, sBaseAmount);
        m_labelDescriptionBottom.Text = sOutText;

        Color Price_col = DorvenexUtility.GetResourceColor(RESOURCE_TYPE.Cash);
        sOutText = Lokaki.GetText("Popup_CantSelect_4_Elixir").Replace("<Price>", sOriginalAmount);
        sOutText = UtilityScript.ParseColorOnce(sOutText, Price_col, sOriginalAmount);
        m_labelDescriptionBottom2.Text = sOutText;

        // The same gem value is used both as the needed cash and as the displayed price.
        SetNeededCash(iOriginalAmount);
        SetPrice(iOriginalAmount);
        UpdateContainers();
    }

    public void SetPurpose(string purpose)
    {
        m_sPurpose = purpose;
    }

    private void PurchaseConfirmed()
    {
        m_bSuccessPurchase = true;
        Close();
    }

    /// <summary>
    /// Reads the result table before any checks. Under SIMPLE_HC2SC or on failure nothing changes.
    /// Otherwise all three balances are overwritten with the server's totals, and the popup
    /// confirms only when msg is RES_OPERATION_SUCCESS.
    /// </summary>
    private void OnConfirmHardToSoftPurchaseResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        int iSSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();
        Hashtable data = resultJson.GetHastable("result");
        
        if (iSSO == (int)WebServiceScript.ServerSerciveOption.SIMPLE_HC2SC)
            return;

        if (passed == (int)EServiceResponseFlag.Failure)
            return;

        Player.GetInstance().GetData().SetNano(int.Parse(data["elixir"].ToString()));
        Player.GetInstance().GetData().SetThorium(int.Parse(data["gold"].ToString()));
        Player.GetInstance().GetData().SetCash(int.Parse(data["preemium"].ToString()));

        if (data["msg"].ToString() == "RES_OPERATION_SUCCESS")
        {
            PurchaseConfirmed();
        }
    }
}
