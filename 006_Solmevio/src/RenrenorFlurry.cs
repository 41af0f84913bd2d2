using UnityEngine;

using BridaBex.Wrappers.Flurry;

#if UNITY_EDITOR
using UnityEditor;
#endif

[DefineInFile("Renrenor Flurry", typeof(RenrenorAnalyticsManager), "Analytics")]
public class RenrenorFlurry : BaseSDKBehaviour, IRenrenorAnalytics
{
    private string m_sAppID = string.Empty;

    public override AvailableSDKs GetSdkType()
    {
        return AvailableSDKs.Flurry;
    }

    public override bool Validate()
    {
        m_sAppID        = RenrenorConfigReader.GetValue("Flurry", "appID");

        return m_sAppID.Length > 0;
    }
    public override string DumpKeys()
    {
        Validate();
        return GetSdkType() + @". Keys: m_sAppID[" + m_sAppID + @"]";
    }

    public override void OnInitialize()
    {
        RenrenorFlurryWrapper.Initialize(m_sAppID);
    }

    #region IRenrenorAnalytics implementation

    public void InitializeAnalytics()
    {
        Initialize();
    }

    public AvailableAnalytics GetAnalyticType()
    {
        return AvailableAnalytics.Flurry;
    }

    #region Logs
    public void LogEvent(string sEventId)
    {
        RenrenorFlurryWrapper.LogEvent(sEventId);
    }

    public void LogEventWithParam(string sEventId, string sKey, string sValue)
    {
        RenrenorFlurryWrapper.LogEventWithParam(sEventId, sKey, sValue);
    }

    public void LogEventWithParams(string sEventId, bool bTimed, params string[] sParams)
    {
        RenrenorFlurryWrapper.LogEventWithParams(sEventId, bTimed, sParams);
    }
        
    public void EndTimedEvent(string sEventId, params string[] sParams)
    {
        RenrenorFlurryWrapper.EndTimedEvent(sEventId, sParams);
    }

    public void LogError(string sErrorId, string sMessage)
    {
        RenrenorFlurryWrapper.LogError(sErrorId, sMessage);
    }

    public void LogPurchase(QuabeBex.StoreProduct pStoreProduct, string sPrice)
    {
        RenrenorFlurryWrapper.LogPurchase(pStoreProduct.Name, sPrice);
    }
        
    #endregion Logs

    public void SetUserProps(string sUserId, int iUserAge, string sUserGender)
    {
        RenrenorFlurryWrapper.SetUserProps(sUserId, iUserAge, sUserGender);
    }

    public void Finish()
    {
        RenrenorFlurryWrapper.Finish();
    }
    #endregion

}
