/*
 * Singleton that owns the list of offers. Initialize loads them once from GameDataReader, merges
 * per-offer data from the stored login JSON keyed by offer id, and enables the manager only when
 * at least one offer loaded, so OnLoginResponse must run before Initialize for that data to be
 * merged. Lookup methods scan the list in order to pick the main, trigger or running time offer,
 * while ValidateItems and DisableOffer shrink it. OpenGui hands the chosen offer to the offer
 * popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using LitJson;

public class OffersManager : SingletonClass<OffersManager> 
{
	/// <summary>
	/// Calls are dropped from builds without the DEBUG symbol, and the body is empty in any case.
	/// </summary>
	[Conditional("DEBUG")]
	public static void Log(string sLog)
	{
	}
    private bool m_bEnabled;
    private string m_sLoginJsonResponse;
    private List<OfferItemData> m_vOffers;
    private bool m_bInitilizded;

    public void Initialize()
    {
        if (m_bInitilizded) return;

        m_bInitilizded = true;

        List<OfferItemData> vOffers = GameDataReader.GetOffersInfo();

        if (vOffers != null && vOffers.Count > 0)
        {
            m_vOffers = vOffers;
            InitializeOffers(m_vOffers);
        }
        else
        {
            m_vOffers = null;
            m_bEnabled = false;
        }
    }

    private void InitializeOffers(List<OfferItemData> vOffers)
    {
        JsonObjectHelper pHelper = new JsonObjectHelper(m_sLoginJsonResponse);

        foreach (OfferItemData pItemData in vOffers)
        {
            if ( pItemData == null ) continue;

            // A missing entry gives null and leaves the offer's loaded data unchanged.
            Hashtable vParsedItemInfo = pHelper.GetHastable(pItemData.GetId().ToString());

			if (vParsedItemInfo != null)
			{
	            pItemData.MergeWithHash(vParsedItemInfo);
	        }

            pItemData.SetEnabled(true, false);
        }
        m_bEnabled = true;
    }
    /// <summary>
    /// Walks backwards so RemoveAt does not shift items not yet visited; running offers are kept
    /// even when they fail the buy or frequency checks.
    /// </summary>
    public void ValidateItems()
    {
        if (m_vOffers == null) return;

        for ( int iItem = m_vOffers.Count - 1 ; iItem >= 0;iItem -- )
        {
            if ( m_vOffers[iItem] == null )
            {
                continue;
            }

            if (m_vOffers[iItem].IsRunning()) continue;

            if ( !m_vOffers[iItem].CanBeBought () )
            {
                m_vOffers.RemoveAt(iItem);
            }
            else if ( !m_vOffers[iItem].IsAvailableByFrequency())
            {
                m_vOffers.RemoveAt(iItem);
            }
        }
    }
    public List<OfferItemData> Offers
    {
        get
        {
            return m_vOffers;
        }
    }
    /// <summary>
    /// Returns the first running offer with time left; TriggerPass uses a non-null result to block
    /// all other triggers.
    /// </summary>
    public OfferItemData GetFirstAvailableRunningTimeOffer()
    {
        if ( m_vOffers == null || m_vOffers.Count <= 0)
        {
            return null;
        }

        foreach (OfferItemData pOffer in m_vOffers)
        {
            if ( pOffer.IsRunning() && pOffer.GetTime() > 0 )
            {
                return pOffer;
            }
        }

        return null;
    }

    public OfferItemData GetMainOffer()
    {
        if ( m_vOffers == null ) return null;

        foreach (OfferItemData pOffer in m_vOffers)
        {
            if ( pOffer != null )
            {
                return pOffer;
            }
        }
        return null;
    }
    /// <summary>
    /// Picks the first non-null offer that is not an activated time offer and passes the frequency
    /// rules, or null if none does.
    /// </summary>
    public OfferItemData GetTriggerOffer()
    {
		if ( m_vOffers == null ) return null;
        OfferItemData pOffer = null;
        foreach (OfferItemData pItem in m_vOffers)
        {
            if (pItem != null)
            {
                if ( pItem.IsTimeOffer() && pItem.IsActivated()) continue;

                if (pItem.IsAvailableByFrequency())
                {
                    pOffer = pItem;
                    break;
                }
            }
        }
        return pOffer;
    }

    /// <summary>
    /// A null or empty response is stored as an empty string.
    /// </summary>
    public void OnLoginResponse(string sJson)
    {
        if ( sJson == null || sJson == string.Empty )
        {
            m_sLoginJsonResponse = string.Empty;
            return;
        }
		m_sLoginJsonResponse = sJson;
    }

    public bool IsEnabled()
    {
        return m_bEnabled;
    }

    public bool IsAvailable()
    {
        return IsEnabled();
    }

    /// <summary>
    /// Removes the offer from the list so later lookups and trigger scans no longer see it;
    /// IsEnabled stays as it was.
    /// </summary>
    public void DisableOffer(OfferItemData pOffer)
    {
        m_vOffers.Remove(pOffer);
    }

    public static void OpenGui( OfferTriggerDefs eTrigger, OfferItemData pItemData )
    {
        OfferPopup pPopup = UIPopupManager.GetPopup<OfferPopup>(false) as OfferPopup;
        if (pPopup)
        {
            pPopup.Prepare(eTrigger, pItemData);
        }
        else
        {
            UnityEngine.Debug.Log("popup not found...");
        }
    }
    public string Dump()
    {
       string sDump = "Offers:\n";

        if (m_vOffers == null) return sDump;

        foreach (OfferItemData pData in m_vOffers)
        {
            sDump += pData.Dump("\n") + "\n";
        }

        return sDump;
    }
}
