/*
 * Connects the MarlinMobile analytics service to the shared SDK layer. Validate reads the token
 * from the "MarlinMobile" config section, keeps it in m_sSDKToken, and reports the SDK as usable
 * only when that token is non-empty. DumpKeys runs Validate first, so its output always shows the
 * freshly read token. InitializeAnalytics sends the analytics-side start request to the base
 * Initialize.
 */
using UnityEngine;

using Segment.Intelligence.Services;

public class RenrenorMarlinMobile : BaseSDKBehaviour, IRenrenorAnalytics
{
#pragma warning disable 414
    private string m_sSDKToken;

    private MarlinMobileService m_pMarlinMobileService;

   
    #region BaseSDKBehaviour

    public override AvailableSDKs GetSdkType()
    {
        return AvailableSDKs.MarlinMobile;
    }

    public override bool Validate()
    {
        m_sSDKToken = RenrenorConfigReader.GetValue("MarlinMobile", "token");

        if (Application.isPlaying)
        {
        }

        // A token of length zero makes the SDK report itself invalid.
        return m_sSDKToken.Length > 0;
    }

    public override string DumpKeys()
    {
        // Re-reading the config here means DumpKeys works even if Validate was never called
        // before.
        Validate();
        return GetSdkType() + ". Keys: " +
             "token[" + m_sSDKToken + "]";
    }

    public override void OnInitialize()
    {

    }
    

    public override void RemoveFromProject(bool bRevert)
    {
        // The base removal runs first, then the MarlinSdk_lib Android asset folder is moved, and
        // the same bRevert flag drives both steps.
        base.RemoveFromProject(bRevert);
        BaseSDKBehaviour.MoveAndroidAssetFolder("MarlinSdk_lib", bRevert);
    }

    #endregion

    #region IRenrenorAnalytics

    public void InitializeAnalytics()
    {
        Initialize();
    }

    public AvailableAnalytics GetAnalyticType()
    {
        return AvailableAnalytics.MarlinMobile;
    }

    public void LogEvent(string sEventId)
    {
       
    }

    public void LogEventWithParam(string sEventId, string sKey, string sValue)
    {
        
    }

    public void LogEventWithParams(string sEventId, bool bTimed, params string[] sParams)
    {
        
    }

    public void EndTimedEvent(string sEventId, params string[] sParams)
    {
        
    }

    public void LogError(string sErrorId, string sMessage)
    {
        
    }

    public void LogPurchase(QuabeBex.StoreProduct pStoreProduct, string sPrice)
    {
        
    }

    public void SetUserProps(string sUserId, int iUserAge, string sUserGender)
    {
        
    }
#endregion
}
