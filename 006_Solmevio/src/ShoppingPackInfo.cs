using UnityEngine;

public class ShoppingPackInfo
{
    /// <summary>
    /// Delegate for when we have triggered the server communication, to know if actually the pack could be bought.
    /// </summary>
    /// <param name="pHumbleInfo"></param>
    /// <param name="bMayPurchase"></param>
    public delegate void OnRequestBundle(ShoppingPackInfo pHumbleInfo, bool bMayPurchase);


	protected ShoppingInfo m_pShoppingInfo = null;

	protected int m_iDayLimit = 0;
	protected string m_sWorkerRestriction = string.Empty;

	protected bool m_bIsRequesting = false;
	protected OnRequestBundle m_delCallback = null;

	public ShoppingPackInfo(ShoppingInfo pInfo)
	{
		//Save the shopping info of the pack
		m_pShoppingInfo = pInfo;

		//Get limit information from the shopping info data 2
		int iItemAmount, iPrice;
		// Fills the day limit and worker restriction from data 2; the item amount and price are
		// read but not kept.
		DorvenexUtility.GetStarterPackInfo(pInfo.GetData2(), out iItemAmount, out iPrice, out m_iDayLimit, out m_sWorkerRestriction);
	}

	public bool Matches(ShoppingInfo pInfo)
	{
		if (pInfo == null)
			return (false);

		bool bIsMatched = false;

		//Same reference?
		if (object.ReferenceEquals(m_pShoppingInfo, pInfo))
		{
			bIsMatched = true;
		}
		else
		{   //This shopping info has to pack type and the same item id
			// Two infos match when they share the enum type and the same data value, even if they
			// are different objects.
			if (m_pShoppingInfo.GetEnumType().Equals(pInfo.GetEnumType()) &&
				m_pShoppingInfo.GetData() == pInfo.GetData())
			{
				bIsMatched = true;
			}
		}

		return (bIsMatched);
	}

	public ShoppingInfo GetShoppingInfo()
    {
        return (this.m_pShoppingInfo);
    }

	/// <summary>
	/// Gets the remaining time until the pack or this special offer expired
	/// </summary>
	/// <returns></returns>
	public System.TimeSpan GetRemainingTime()
	{
		// A day limit of -1 means no time limit; MinValue tells callers there is no countdown to
		// show.
		if (m_iDayLimit == -1)
		{   //No remaining time for this purchase there is no time that shown,
			//so we just return "negative infinity"
			return (System.TimeSpan.MinValue);
		}

		return (DorvenexUtility.GetPlayerRemainingTimeUntilEventEnd(m_iDayLimit, 0, 0));
	}

	/// <summary>
	/// Determines whether the pack limitation has expired
	/// </summary>
	/// <returns></returns>
	public bool IsExpired()
	{
		if (m_iDayLimit == -1)
		{   //we do not have a time limit, so we are always not expired
			return (false);
		}


		//Is the total difference from the first day this event was started
		//Those more or equal than the with id given time limit?
		if (EventsHelper.GetTotalElapsedTimeSpanEvent().TotalDays >= m_iDayLimit)
		{
			return (true);
		}


		return (false);
	}

	/// <summary>
	/// Determines whether the pack is available for the given worker amount.
	/// </summary>
	/// <returns>True if the pack is available for the worker amount.</returns>
	public bool IsAvailableForWorker(int iWorkerAmount)
	{
		if (string.IsNullOrEmpty(m_sWorkerRestriction))
		{   //No restrictions for this pack, so it is always available
			return (true);
		}

		//Is the worker amount 0?
		if (m_sWorkerRestriction == "none")
		{   //0 workers is currently not supported in the game!
			return (false);
		}

		//Is the worker amount contained within the string
		if (m_sWorkerRestriction.Contains(iWorkerAmount.ToString()))
		{
			return (true);
		}

		return (false);
	}

	public bool IsRequesting()
	{
		return (m_bIsRequesting);
	}

	/// <summary>
	/// A newer callback replaces the stored one even while a request is running, so only the latest
	/// caller is answered.
	/// </summary>
	public void RequestItem(OnRequestBundle del)
	{
		if (del == null)
		{   //We can't do anything without a callback
			return;
		}

		//Save the callback
		m_delCallback = del;

		//Is already requesting? Do not double trigger the same action
		if (m_bIsRequesting)
		{   //Just leave and wait again for the outcome
			return;
		}

		//We are requesting...
		m_bIsRequesting = true;

		//Send a request for all purchases to the web server...
		//This should return a response which is evaluated in OnRequestPurchasesResponse()
		WebServiceHandler.GetInstance().RequestPurchases(this.OnRequestPurchasesResponse);
	}

	//
	//Callback interfaces
	//
	protected void OnRequestPurchasesResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		//We just respond to every callback
		m_bIsRequesting = false;


		//Assume default we may not purchase the item
		bool bMayPurchase = false;


		//There is still some reasons why this pack is not puchasable, e.g no network connection

		//Just return the error callback to the purchase request callback if there is not
		//an error in the request
		if (passed == 0)
		{
			//Error code returned is NO MONETIZING DATA
			if (result == "ERROR_NO_DATA")
			{
				bMayPurchase = true;
			}
		}
		else
		{
			if (resultJson!=null &&
				resultJson.IsInitialized())
			{
				//Get the result list from the result
				System.Collections.ArrayList purchasesArrList = resultJson.ToArray("result");

				// A successful reply with an empty purchase list leaves bMayPurchase false.
				if (purchasesArrList!=null && purchasesArrList.Count>0)
				{
					if (IsUnavailableOnPurchaseAnyOtherIAP())
					{   //if limited purchase is in place, you cant't buy any others
						bMayPurchase = false;
					}
					else
					{
                        //Currently this features can only be enable on one store at a time
                        string sProductName = this.GetShoppingInfo().GetCurrentProductName();
                        // The store product is looked up by name, and its identifier is compared
                        // with each past purchase's "iap" entry.
                        QuabeBex.StoreProduct renrenorProduct = RenrenorDirect.Store.GetProductByName(sProductName);
                        string sCurrentProductId = renrenorProduct.ProductIdentifier;

						bool bPurchasedOnNormalIAP = false;

						//Search if the product with the current identifier was already
						//bought on the iap
						foreach (System.Collections.Hashtable itemHash in purchasesArrList)
						{
							object oIAPObj = itemHash["iap"];

							if (oIAPObj != null)
							{
								//Examine the event id
								string sIAPID = oIAPObj.ToString();

								if (sCurrentProductId == sIAPID)
								{
									bPurchasedOnNormalIAP = true;

									break;
								}
							}
						}

						//This pack was not previously purchased and is not unavialble
						//for aq special rason, we may purchase
						if (bPurchasedOnNormalIAP == false)
						{
							bMayPurchase = true;
						}
					}
				}
			}
		}


		//We may call the delegate
		if (m_delCallback != null)
		{
			m_delCallback(this, bMayPurchase);
			// Cleared after use so each request answers its callback once.
			m_delCallback = null;
		}
	}

	protected bool IsUnavailableOnPurchaseAnyOtherIAP()
	{
		Defs.Publisher_e ePublisher = WebServiceScript.GetInstance().Publisher;

		//Actually we do not have any other IAPs, so we alway may purchase
		return (false);
	}
}
