/*
 * Keeps the current sales or promotion campaign read from server JSON and exposes its banner,
 * action and timing to callers. LoadJson parses the dates and the nested json_data, and it
 * replaces m_pAbSales only for the SALES and PROMOTION categories. The Sales* properties read from
 * m_pAbSales. While it is null, the action, action parameter and banner URL fall back to the
 * server definitions held by WebServiceHandler, and the other values return empty, -1 or null.
 */
using UnityEngine;
using System;
using Renrenor.ABTesting;

public partial class PromotionsManager : SingletonClass<PromotionsManager>
{
    /// <summary>
    /// StringToAction maps text to these members by exact name, so server strings must spell them
    /// the same way.
    /// </summary>
    public enum ActionType_e //actions
    {
        OPEN_URL = 0,// open an url
        OPEN_BANK, // open bank with category
        OPEN_RECOMMENDED,// open bank with recommended category
        OPEN_DEFENCE, // open bank with defence category
        OPEN_PRODUCTION, // open bank with production category
        OPEN_SHIELD, // open bank with shield category
        OPEN_ATTACK, // open bank with attack category
        OPEN_ELVOTOR, // open bank with elvotor category
		OPEN_WEBVIEW, // open a webview
		INVITE_FRIEND, // open social invite
        SHOW_RATEME, // call the rateme
        NONE//an invalid action
    }

    /// <summary>
    /// The kind of a sales promotion (ABSales.Type).
    /// </summary>
    public enum PromoType_e
    {
    }

    /// <summary>
    /// Compared with the outer JSON's ab_category field; only SALES and PROMOTION lead LoadJson to
    /// build an ABSales.
    /// </summary>
    const string AB_SALES = "SALES";
    const string AB_PROMOTION = "PROMOTION";
    const string AB_BALANCE = "BALANCE";

    /// <summary>
    /// Null until LoadJson accepts a campaign; HasPromotion and every Sales* getter branch on it.
    /// </summary>
    ABSales m_pAbSales = null;
    ABBalance m_pAbBalance = null;

    public bool HasPromotion
    {
        get { return m_pAbSales != null; }
    }

    public bool IsPromotionTimed
    {
        get { return m_pAbSales != null && m_pAbSales.IsTimed; }
    }

    public bool IsPromotionOver()
    {
        // The value from GetServerTime goes to the DateTime(long) constructor, so it is read as
        // ticks.
        DateTime bNow = new DateTime(DorvenexUtility.GetServerTime());
        // A campaign counts as not over only when an end date exists and now is at or before it.
        // With no campaign or no end date it reports over, and the start date is not checked.
        if(SalesEndDate.HasValue && bNow <= SalesEndDate.Value) return false;
        return true;
    }

    public ActionType_e SalesAction
    {
        get {
            if(m_pAbSales != null)
            {
                return m_pAbSales.Action;
            }
            else
            {
                // Without a campaign, the server's banner command is mapped the same way, and NONE
                // is returned when the server definitions are also missing.
                if(WebServiceHandler.GetInstance().m_ServerDefs != null)
                {
                    return StringToAction(WebServiceHandler.GetInstance().m_ServerDefs.GetBannerCmd());
                }
            }

            return PromotionsManager.ActionType_e.NONE;
        }
    }

    public string SalesActionParam
    {
        get {
            if(m_pAbSales != null)
            {
                return m_pAbSales.ActionParam;
            }
            else
            {
                if(WebServiceHandler.GetInstance().m_ServerDefs != null)
                {
                    return WebServiceHandler.GetInstance().m_ServerDefs.GetBannerCmdParam();
                }
            }

            return string.Empty;
        }
    }

    public string SalesBannerURL
    {
        get {
            if(m_pAbSales != null)
            {
                return m_pAbSales.BannerURL;
            }
            else
            {
                if(WebServiceHandler.GetInstance().m_ServerDefs != null)
                {
                    return WebServiceHandler.GetInstance().m_ServerDefs.GetStoreBannerURL();
                }
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Unlike the banner URL, the popup URL, button URL, id and extra have no server fallback.
    /// </summary>
    public string SalesBannerPopURL
    {
        get {
            if(m_pAbSales != null)
            {
                return m_pAbSales.BannerPopupURL;
            }

            return string.Empty;
        }
    }

    public string SalesButtonURL
    {
        get {
            if(m_pAbSales != null)
            {
                return m_pAbSales.ButtonURL;
            }

            return string.Empty;
        }
    }

    public int SalesLokakiID
    {
        get {
            if(m_pAbSales != null)
            {
                return m_pAbSales.ILokakiID;
            }

            return -1;
        }
    }

    public string SalesExtra
    {
        get {
            if(m_pAbSales != null)
            {
                return m_pAbSales.GetExtra();
            }

            return string.Empty;
        }
    }

    public DateTime? SalesEndDate
    {
        get {
            if(m_pAbSales != null)
            {
                // The ABSales constructor always sets EndDate, so this is null only when there is
                // no campaign or EndDate was later set to null.
                if(m_pAbSales.EndDate != null)
                {
                    return m_pAbSales.EndDate.Value;
                }
            }

            return null;
        }
    }

    public void LoadJson(System.Object pJson)
    {
        // A null payload leaves the current campaign in place.
        if(pJson == null) return;

        JsonObjectHelper pJsonObjectHelper = new JsonObjectHelper(pJson.ToString());

        if(pJsonObjectHelper == null || !pJsonObjectHelper.IsInitialized())
        {
            Debug.LogError ("Error while trying to load promotion data");
            return;
        }

        WW.debug.log(WW.debug.cat.DINGFEI, pJsonObjectHelper.GetString("start_date"));
        WW.debug.log(WW.debug.cat.DINGFEI, pJsonObjectHelper.GetString("end_date"));

        DateTime startDate, endDate;
        int buffInt;

        string strValue = pJsonObjectHelper.GetString("start_date");
        // Integer text is taken as a Unix timestamp; other text goes to Convert.ToDateTime. That
        // call throws FormatException on text it can't read, which ends LoadJson before m_pAbSales
        // changes.
        if(Int32.TryParse(strValue, out buffInt)) {
            startDate = UtilityScript.GetUnixDate(buffInt); // UNIX timestamp received from server, we convert it to DateTime
        } else {
            Debug.LogWarning("We are not receiving a UNIX date from server (\"server_time\")! using a generic converter to DateTime.");
            startDate = Convert.ToDateTime(strValue); // we use a generic converter to DateTime
        }

        strValue = pJsonObjectHelper.GetString("end_date");
        if(Int32.TryParse(strValue, out buffInt)) {
            endDate = UtilityScript.GetUnixDate(buffInt); // UNIX timestamp received from server, we convert it to DateTime
        } else {
            Debug.LogWarning("We are not receiving a UNIX date from server (\"server_time\")! using a generic converter to DateTime.");
            endDate = Convert.ToDateTime(strValue); // we use a generic converter to DateTime
        }

        string sJsonData = pJsonObjectHelper.GetString("json_data");

        JsonObjectHelper json_data = new JsonObjectHelper(sJsonData);
        MiniJSON.JsonEncode(json_data);
        // When json_data is missing or invalid, the previous campaign, if any, is kept.
        if(json_data != null && json_data.IsInitialized())
        {
            string sCategory = pJsonObjectHelper.GetString("ab_category");
            if(sCategory == AB_SALES || sCategory == AB_PROMOTION)
            {
                bool bIsTimed = (pJsonObjectHelper.GetInt("timed_event", -1) > 0);

                string sBannerURL = json_data.GetString("promo_banner");
                string sBannerPopupURL = json_data.GetString("promo_banner_popup");
                string sButtonURL = json_data.GetString("button_sprite");
                // The int under popup_title becomes ILokakiID, -1 when absent.
                int sLokakiID = json_data.GetInt("popup_title", -1);
                ActionType_e eAction = StringToAction(json_data.GetString("banner_action"));
                string sActionParam = json_data.GetString("action_param");

                // The category decides the timed flag: SALES is timed and PROMOTION is not.
                if(sCategory == AB_SALES)
                {
                    bIsTimed = true;
                }
                else if(sCategory == AB_PROMOTION)
                {
                    bIsTimed = false;
                }

                // An explicit timed_promo key wins over the category, e.g. PROMOTION with
                // timed_promo true gives a timed campaign.
                if(pJsonObjectHelper.ContainsKey("timed_promo")) bIsTimed = pJsonObjectHelper.GetBool("timed_promo");

                // Each accepted payload replaces the previous campaign outright.
                m_pAbSales = new ABSales(startDate, endDate, bIsTimed, eAction, sBannerURL, sActionParam, sBannerPopupURL, sButtonURL, sLokakiID);
                m_pAbSales.SetExtra(json_data.GetString("extra"));
                WW.debug.log(WW.debug.cat.DINGFEI, sBannerPopupURL);
            }
        }

        // Logged even when no campaign was built.
        WW.debug.log(WW.debug.cat.DINGFEI, "LOADED ABTEST DATA SUCCESSFULLY");
        WW.debug.log(WW.debug.cat.DINGFEI, pJson);
    }

    ActionType_e StringToAction(string sAction)
    {
        // Enum.IsDefined with a string matches member names only and is case-sensitive:
        // "OPEN_BANK" gives OPEN_BANK, while "open_bank" or "1" give NONE.
        if (Enum.IsDefined(typeof(ActionType_e), sAction))            
        { 
            ActionType_e enumParsedValue = (ActionType_e)Enum.Parse(typeof(ActionType_e), sAction);
            return enumParsedValue; 
        }

        return  ActionType_e.NONE;
    }
}
