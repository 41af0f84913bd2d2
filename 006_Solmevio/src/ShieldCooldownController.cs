/*
 * Keeps a cache of shield purchase dates from the server and shares it with the rest of the game
 * through trigger events. The controller is a single object that persists across scene loads.
 * SetEnabled creates it or destroys it. Start subscribes to the restart and purchase events and
 * then requests the dates. A successful response is parsed, cached and broadcast as
 * OnPlayerShieldChanged. A purchase stamps the matching cached entry with the server time. A game
 * restart destroys the controller.
 */
using System.Collections;
using UnityEngine;

public class ShieldCooldownController : SingletonComponent<ShieldCooldownController>
{
    protected ShieldCooldownData[] m_vShieldData; // cache

    /// <summary>
    /// A new object is created only when no instance exists, so repeated calls never make
    /// duplicates. Destroying the object runs OnDestroy, which unregisters the events.
    /// </summary>
    public static void SetEnabled(bool bEnable)
	{
		if (bEnable)
		{
            if(ShieldCooldownController.GetInstance() == null)
            {
                GameObject pGO = new GameObject("ShieldCooldownController");
                pGO.AddComponent<ShieldCooldownController>();
            }
        }
		else
		{
            if(ShieldCooldownController.GetInstance() != null)
            {
                Object.Destroy(ShieldCooldownController.GetInstance().gameObject);
            }
        }
    }

    protected void Start()
    {

        // Add RenrenorTriggerManager events.
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnGameRestart, OnGameRestart);

        // For selling, etc.
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPlayerShieldPurchase, OnPlayerShieldPurchase);

        // The object survives scene changes so the cache stays available. It is torn down only
        // through SetEnabled(false).
        DontDestroyOnLoad(gameObject);

        this.RequestShieldState();
    }

    protected void OnDestroy()
    {
        RenrenorTriggerManager.RemoveEvent(this);
    }

    public void RequestShieldState()
    {
        WebServiceHandler.GetInstance().RequestShieldPurchasesDates(this.OnShieldStateResponse);
    }

    protected void OnShieldStateResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // Any value other than 1 leaves the previous cache in place and fires no event.
        if(passed == 1)
        {
            ArrayList pData = resultJson.ToArray("result");
			ShieldCooldownData[] pShieldCooldownData = JsonObjectHelper.ParseJsonArray<ShieldCooldownData>(pData);
            this.SetShieldData(pShieldCooldownData);
        }
    }

    public void SetShieldData(ShieldCooldownData[] vShieldData)
    {
        m_vShieldData = vShieldData;

        // The whole array goes out as event parameter 0.
        object[] vParams = new object[]{ vShieldData };
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnPlayerShieldChanged, vParams);
    }

    public ShieldCooldownData GetShieldData(ShoppingInfo pShoppingInfo)
    {
        string sData = pShoppingInfo.GetData();
        string[] sTmpArray = sData.Split(';');
        // The first ';'-separated field of the shopping data is taken as the id. For example,
        // "3;..." gives 3, which is then used as an array index.
        int iShieldId = System.Int32.Parse(sTmpArray[0]);

        return GetShieldData(iShieldId);
    }

    public ShieldCooldownData GetShieldData(int iId)
    {
        ShieldCooldownData pData = null;
        // The id is used as a position in the cached array, not compared with each entry's own id.
        // A missing cache or an out-of-range id returns null.
        if (m_vShieldData != null && iId >= 0 && iId < m_vShieldData.Length)
        {
            pData = m_vShieldData[iId];
        }
        return pData;
    }

    protected void OnGameRestart(RenrenorTriggerEvent pEvent)
    {
        ShieldCooldownController.SetEnabled(false);
    }

    protected void OnPlayerShieldPurchase(RenrenorTriggerEvent pEvent)
    {
        ShoppingInfo pShoppingInfo = pEvent.GetParam<ShoppingInfo>(0);
        ShieldCooldownData pShieldData = this.GetShieldData(pShoppingInfo);

        if(pShieldData != null)
        {
            // The server time is used directly as DateTime ticks, the same scale that
            // GetRemainingTick compares against.
            long iTick = DorvenexUtility.GetServerTime(); // get current timestamp
            pShieldData.SetPurchasedDate(new System.DateTime(iTick));
        }
    }

}// End of ShieldCooldownController.
