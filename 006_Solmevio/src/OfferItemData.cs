/*
 * Holds one store offer parsed from an XML node: its ids, frequencies, optional timer, trigger and
 * item lists with matching bit masks, and optional requisites. Callers decide whether to show it
 * through CanBeBought and IsAvailableByFrequency. UpdateOfferOpen counts each showing locally, in
 * per-offer PlayerPrefs and on the server, and the server's reply is merged back to update the
 * counter and the remaining time. Timed offers run through SetTime and SetRunning, and reaching
 * zero time disables the offer in OffersManager.
 */
using SolmevioOffers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class OfferItemData
{
    private List<OfferTriggerDataClass> m_vOfferTriggerItemDataList = new List<OfferTriggerDataClass>();
    private List<OfferItemDataTypeClass> m_vOfferItemDataList = new List<OfferItemDataTypeClass>();

    private  int m_iId;
    private  string m_sData;
    private  string m_sOfferName;
    private  string m_sBannerUrl;

    /// <summary>
    /// Frequencies default to -1 when their attribute is missing, which each frequency check treats
    /// as no limit.
    /// </summary>
    private float m_fFrequency;
    private float m_fSessionFrequency;
    private float m_fDailyFrequency;
    private string m_sSegmentCheck;
    private float m_fTime;
    private bool m_bShowChancesRibbon;
    
    /// <summary>
    /// Set by triggers or SetEnabled; cleared when time runs out or a frequency check fails.
    /// </summary>
    private bool m_bActivated = false;
    private bool m_bRunning = false;

    private int m_iFrequencyCounter = 0;
    private int m_iSessionFrequencyCounter = 0;

    /// <summary>
    /// Real time since startup of the last change of m_bRunning; stays -1 until the first change.
    /// </summary>
    private float m_fStartedAt = -1f;

    /// <summary>
    /// Bit masks OR-ed from every parsed item and trigger, so ContainsOfferType and
    /// ContainsOfferTrigger can test membership without walking the lists.
    /// </summary>
    OffersTypeDef m_eAvailableOffers = OffersTypeDef.None;
    OfferTriggerDefs m_eAvailableTriggers = OfferTriggerDefs.None;

    
    private OfferRequisitesDataClass m_pRequisites = null;

    private bool m_bRejected = false;

    public OfferItemData(XmlNode pNode)
    {
        LoadXmlData(pNode);

        m_iFrequencyCounter = m_iSessionFrequencyCounter = 0;
    }
    public int GetId()
    {
        return m_iId;
    }
    public string GetData()
    {
        return m_sData;
    }

    public string GetName()
    {
        return m_sOfferName;
    }
    public string GetBannerURL()
    {
        return m_sBannerUrl;
    }
    public float GetFrequency()
    {
        return m_fFrequency;
    }
    public float GetSessionFrequency()
    {
        return m_fSessionFrequency;
    }
    public float GetDailyFrequency()
    {
        return m_fDailyFrequency;
    }
    public float GetTime()
    {
        return m_fTime;
    }
    public int GetFrequencyCount()
    {
        return m_iFrequencyCounter;
    }
    public bool ShouldShowChancesRibbon()
    {
        return m_bShowChancesRibbon;
    }
    
    public void SetTime(float fTime)
    {
        // Zero time ends the offer before the value is stored, and a positive value starts it. A
        // negative value only stores the value.
        if(fTime==0)
        {
            OnTimeFinish();            
        }
        m_fTime = fTime;

        if (fTime > 0)
            SetRunning(true);
    }
    public void SetRunning(bool bRunning)
    {
        // The timestamp moves only on a real change, so calling SetRunning(true) again keeps the
        // original start.
        if (m_bRunning != bRunning)
        {
            m_fStartedAt = Time.realtimeSinceStartup;
        }

        m_bRunning = bRunning;
    }
    public float GetRunningSince()
    {
        return m_fStartedAt;
    }
    public void LoadXmlData(XmlNode pNode)
    {
        // The id, data, image and time attributes are read without null checks and must be
        // present; the other attributes fall back to defaults.
        m_iId = pNode.Attributes["id"].Value.ToInt();
       
        m_sData = pNode.Attributes["data"].Value;

        m_sBannerUrl = pNode.Attributes["image"].Value;

        m_fFrequency = GetFloatAttributeValue(pNode, "offer_frequency");
        m_fSessionFrequency = GetFloatAttributeValue(pNode, "session_frequency");
        m_fDailyFrequency = GetFloatAttributeValue(pNode, "daily_frequency");
        m_sSegmentCheck = GetStringAttributeValue(pNode, "segment");

        m_bShowChancesRibbon = false;
        if (pNode.Attributes["showChancesRibbon"] != null)
        {
            // Only the exact text "true" enables the ribbon; "True" or "1" leave it off.
            m_bShowChancesRibbon = pNode.Attributes["showChancesRibbon"].Value == "true";
        }

        m_fTime = pNode.Attributes["time"].Value.ToFloat();

        // Children with other names are skipped. A second requisites child replaces the first,
        // because AddRequisites overwrites the field.
        foreach (XmlNode pChild in pNode.ChildNodes)
        {
            if (pChild.Name == "trigger")
            {
                AddOfferTrigger(GetAttributeValue(pChild, "name"),
                GetAttributeValue(pChild, "option"),
                GetAttributeValue(pChild, "odds"));
            }
            else if (pChild.Name == "item")
            {
                AddOfferType(GetAttributeValue(pChild, "type"), GetAttributeValue(pChild, "data"));

                continue;
            }
            else if (pChild.Name == "requisites")
            {
                AddRequisites(pChild);
                continue;
            }
        }


        Dump(" ");
    }
    private string GetAttributeValue(XmlNode pNode, string sName)
    {
        if(pNode.Attributes[sName]!=null)
        {
            return pNode.Attributes[sName].Value;
        }
        return string.Empty;
    }

    private float GetFloatAttributeValue(XmlNode pNode, string sName, float fDefault = -1)
    {
        if (pNode.Attributes[sName] != null)
        {
            return pNode.Attributes[sName].Value.ToFloat(fDefault);
        }
        
        return fDefault;
    }

    private string GetStringAttributeValue(XmlNode pNode, string sName, string sDefault = null)
    {
        XmlAttribute pAttribute = pNode.Attributes[sName];
        if (pAttribute != null)
        {
            return pAttribute.Value;
        }

        return sDefault;
    }

    private void AddOfferType(string sOfferType, string sData)
    {
        OffersTypeDef eType = OfferTypeToFlag(sOfferType);

        // Unknown type names map to None and are dropped, so they neither join the list nor set a
        // bit.
        if (eType != OffersTypeDef.None)
        {
            OfferItemDataTypeClass pNewItemData = new OfferItemDataTypeClass(eType, sData);
            m_eAvailableOffers |= eType;
            m_vOfferItemDataList.Add(pNewItemData);
        }
    }

    void AddOfferTrigger(string sOfferType, string sOptions, string sOdds)
    {
        OfferTriggerDefs eType = OfferTriggerTypeToFlag(sOfferType);
        // Trigger names that convert to None are ignored in the same way.
        if (eType != OfferTriggerDefs.None)
        {
            m_eAvailableTriggers |= eType;
            m_vOfferTriggerItemDataList.Add(new OfferTriggerDataClass(eType, sOptions, sOdds));
        }

    }

    public bool IsRejected()
    {
        return m_bRejected;
    }
    public bool CanBeBought()
    {
        //---Filter requisitos para que no salga la oferta y poder evitar triggers.
        if (m_pRequisites != null && !m_pRequisites.CanShowOffer())
        {
            return false;
        }
        // Every item must pass its own check. An offer with no items and no requisites can always
        // be bought.
        foreach (OfferItemDataTypeClass pItemType in m_vOfferItemDataList)
        {
            if (!pItemType.CanBeBought())
            {
                return false;
            }
        }

        return true;
    }
    public  bool ContainsOfferTrigger(OfferTriggerDefs eTriggerType)
    {
        // True if any bit of eTriggerType is set, so a combined mask matches when the offer has
        // any one of those triggers.
        return ((m_eAvailableTriggers & eTriggerType) > 0);
    }
    public  void AddRequisites(XmlNode pNewNode)
    {
        m_pRequisites = new OfferRequisitesDataClass(pNewNode);
    }
    public bool ContainsOfferType(OffersTypeDef eItemType)
    {
        return ((m_eAvailableOffers & eItemType) > 0);
    }
    private void MergeWithServerResponse(Hashtable sJson)
    {
        MergeWithHash(sJson);
    }

    public void MergeWithHash(Hashtable pHash)
    {
        if (pHash != null)
        {
            // "hc" is read without a null check, so a hash lacking it throws; "tleft" is optional.
            string sCounter = pHash["hc"].ToString();

            if (pHash["tleft"] != null)
            {
                string sTimeLeft = pHash["tleft"].ToString();
                // A remaining time of 0 goes through SetTime, so it finishes and disables the
                // offer.
                SetTime(sTimeLeft.ToFloat()); // Time in seconds.
            }
            
            m_iFrequencyCounter = sCounter.ToInt();
        }
    }

    public void OnTriggerEnter(OfferTriggerDefs eType)
    {
        m_bActivated = true;
    }

    public bool IsProductAvailable()
    {
        return QuabeBex.QuabeBexManager.GetInstance().IsProductAvailable(GetData());
    }
    public bool IsActivated()
    {
        return m_bActivated;
    }

    public bool IsRunning()
    {
        return m_bRunning;
    }

    public bool IsTimeOffer()
    {
        return GetTime() > 0;
    }
    public void SetEnabled(bool bEnable, bool bTryShow = false)
    {
        m_bActivated = bEnable;

        if (bTryShow && IsTimeOffer())
        {
            SetRunning(true);

            ManagementMenu pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
            if (pManagementMenu != null && pManagementMenu.GetOfferMenuButton() != null)
                pManagementMenu.GetOfferMenuButton().TryInitialize();
        }

        // Disabling refreshes the offer menu button whatever the offer type. Enabling refreshes it
        // only for a timed offer shown with bTryShow.
        if(!bEnable && PanelControllerBase.GetPanel<ManagementMenu>() != null && PanelControllerBase.GetPanel<ManagementMenu>().GetOfferMenuButton() != null)
        {
            PanelControllerBase.GetPanel<ManagementMenu>().GetOfferMenuButton().TryInitialize();
        }
    }
    public  OfferTriggerDataClass GetTriggerData(OfferTriggerDefs eType)
    {
        // The first entry whose type matches exactly wins; the result is null when the offer has
        // no such trigger.
        foreach (OfferTriggerDataClass pItemTrigger in m_vOfferTriggerItemDataList)
        {
            if(pItemTrigger.m_eType == eType)
            {
                return pItemTrigger;
            }
        }
        return null;
    }
    public  OfferItemDataTypeClass GetItemDataType(OffersTypeDef eType)
    {
        foreach (OfferItemDataTypeClass pItemType in m_vOfferItemDataList)
        {
            if(pItemType.m_eType == eType)
            {
                return pItemType;
            }
        }
        return null;
    }
    public void OnTimeFinish()
    {
        m_bActivated = false;
        SetRunning(false);

        SingletonClass<OffersManager>.GetInstance().DisableOffer(this);
    }

    public bool IsAvailableByFrequency()
    {
        bool bAvailable = _IsAvailableByFrequency();

        // A failed check also clears the activation, so the offer has to be triggered again later.
        if (!bAvailable)
        {
            m_bActivated = false;
        }

        return bAvailable;
    }
    /// <summary>
    /// Returns true if the offer can be shown based on segments, daily and item frequency.
    /// </summary>
    private bool _IsAvailableByFrequency()
    {
        // A session frequency in (0, 1] acts as a fraction of sessions: 0.25 gives 1 / 0.25 = 4,
        // so only session counts divisible by 4 pass. Values above 1 skip this step and act only
        // as the per-session cap below.
        if (m_fSessionFrequency > 0 && m_fSessionFrequency <= 1)
        {
            int iSessionNumber = DorvenexGameSaver.GetSessionCount();
            float fFreqChance = 1f / m_fSessionFrequency;

            if(iSessionNumber % fFreqChance != 0)
            {
                return false;
            }
        }

        if (m_fFrequency > 0 && m_iFrequencyCounter >= m_fFrequency)
        {
            return false;
        }
        // With a fractional value such as 0.25, the cap is reached after one showing, since 1 >=
        // 0.25.
        if (m_fSessionFrequency > 0 && m_iSessionFrequencyCounter >= m_fSessionFrequency)
        {
            return false;
        }
        if (!IsAvailableByDailyFrequency())
        {
            return false;
        }
        if (!IsAvailableBySegment())
        {
            return false;
        }
        return true;
    }
    
    protected int GetDailyOpenCount()
    {
        DateTime pToday = Today;
        DateTime pLastSave = LoadDate("LastShow");
        
        // Both dates come from the shifted Today, so the shift cancels out. With nothing stored,
        // LoadDate returns a date five days back, the difference is 5 and the count resets.
        double fDayDifference = (pToday.Subtract(pLastSave)).TotalDays;

        // A gap of a full day or more resets the stored count to 0 before it is returned.
        if(fDayDifference >= 1)
        {
            StoreInt("DailyOpenCount", 0);
            return 0;
        }

        return LoadInt("DailyOpenCount", 0);
    }

    protected void IncrementDailyOpenCount()
    {
        int iCount = GetDailyOpenCount();
        ++iCount;
        StoreInt("DailyOpenCount", iCount);
        // Stamping the day on each increment lets GetDailyOpenCount reset the count on a later
        // day.
        StoreDate("LastShow", Today);
    }

    protected bool IsAvailableByDailyFrequency()
    {
        if (m_fDailyFrequency == -1)
            return true;

        // Example: a daily frequency of 2 allows showings while the count is 0 or 1.
        return (GetDailyOpenCount() < m_fDailyFrequency);
    }

    public bool IsAvailableBySegment()
    {
        if (string.IsNullOrEmpty(m_sSegmentCheck))
            return true;

        if(PlayerSegmentSystem.HasTag(m_sSegmentCheck))
        {
            return true;
        }
        return false;
    }

    public void UpdateOfferOpen(OfferTriggerDefs eTriggerType)
    {
        ++m_iSessionFrequencyCounter;
        ++m_iFrequencyCounter;
        
        // The session, lifetime and daily counters rise before the server call, and the reply
        // later overwrites the lifetime counter with the server's value. The call sends 1 for
        // timed offers, 0 otherwise, plus the trigger name.
        IncrementDailyOpenCount();

        WebServiceHandler.GetInstance().UpdateUserOffer(GetId(), GetTime() > 0 ? 1 : 0, eTriggerType.ToString(), OnResponse);
    }


    private void OnResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // Only a positive pass flag merges the result; on failure the local counters stay as
        // incremented.
        if (passed > 0)
        {
            MergeWithServerResponse(resultJson.GetHastable("result"));
        }
    }

    /// <summary>
    /// Per-offer key prefix: id 7 gives keys like "OfferItemData_7_DailyOpenCount", so each offer
    /// keeps separate counts.
    /// </summary>
    protected string GetOfferPrePrefs()
    {
        return "OfferItemData_" + GetId() + "_";
    }

    protected void StoreDate(string sKey, DateTime pDate)
    {
        RenrenorPlayerPrefs.StoreDate(GetOfferPrePrefs() + sKey, pDate);
    }

    protected DateTime LoadDate(string sKey)
    {
        return RenrenorPlayerPrefs.LoadDate(GetOfferPrePrefs() + sKey, Today.AddDays(-5));
    }

    protected void StoreInt(string sKey, int iValue)
    {
        PlayerPrefs.SetInt(GetOfferPrePrefs() + sKey, iValue);
    }

    protected int LoadInt(string sKey, int iDefault = 0)
    {
        return PlayerPrefs.GetInt(GetOfferPrePrefs() + sKey, iDefault);
    }

    private DateTime Today
    {
        get
        {
            // The day after the local calendar day, used for both stored and compared dates.
            return DateTime.Today.AddDays(1);
        }
    }

    public string Dump(string sSpace = " ")
    {
        string sData = string.Empty;
        string sTrigger = string.Empty;

        foreach (OfferTriggerDataClass pTrigger in m_vOfferTriggerItemDataList)
        {
            sTrigger += pTrigger.Dump();
        }

        foreach (OfferItemDataTypeClass pReward in m_vOfferItemDataList)
        {
            sData += pReward.Dump();
        }

        string sRet = "------- Dump OfferItemData: \n" +
            "iId[" + m_iId + "]" + sSpace +
            "Data[" + m_sData + "] " + sSpace +
            "Offer[" + m_sOfferName + "] " + sSpace +
            "Frequency[" + m_fFrequency + "] " + sSpace +
            "SessionFrequency[" + m_fSessionFrequency + "] " + sSpace +
            "Time[" + m_fTime + "] " + sSpace +
            "Running[" + m_bRunning + "] " + sSpace +
            "Activated[" + m_bActivated + "] " + sSpace +
            "Items: " + sData + sSpace + 
            "triggers: " + sTrigger + sSpace +
            "----------------------------";

        return sRet;
    }

    /// <summary>
    /// Only these six names map to a type. Any other string, including the empty one returned for a
    /// missing attribute, yields None.
    /// </summary>
    public static OffersTypeDef OfferTypeToFlag(string sOfferType)
    {
        switch (sOfferType)
        {
            case "hero_level":
                return OffersTypeDef.HeroLevel;
            case "hero_skin":
                return OffersTypeDef.HeroSkin;
            case "worker":
                return OffersTypeDef.Worker;
            case "shield":
                return OffersTypeDef.Shield;
            case "crystal":
                return OffersTypeDef.Crystal;
            case "hero_boost":
                return OffersTypeDef.BoostXP;
        }
        return OffersTypeDef.None;
    }

    public static OfferTriggerDefs OfferTriggerTypeToFlag(string sOfferType)
    {
        return UtilityScript.ConvertEnum<OfferTriggerDefs>(sOfferType);
    }
}
