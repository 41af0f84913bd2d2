using UnityEngine;

/// <summary>
/// This class is the Analytics driver for the Testflight Service that provide cloud hosting for apps in beta.
/// It also has a crash reporter.
/// </summary>
public class RenrenorTestFlight : BaseSDKBehaviour
{
    public string m_AppToken;

    public override AvailableSDKs GetSdkType()
    {
        return AvailableSDKs.TestFlight;
    }

    public override bool Validate()
    {
        m_AppToken = RenrenorConfigReader.GetValue("TestFlight", "appToken");

        if (Application.isPlaying)
        {

        }

        return m_AppToken.Length > 0;
    }

    public override string DumpKeys()
    {
        Validate();
        return GetSdkType() + "Keys: " +
            "m_AppToken[" + m_AppToken + "]";
    }

    public override void OnInitialize()
    {
#if UNITY_EDITOR || UNITY_ANDROID || UNITY_STANDALONE
#else
        BridaBex.Wrappers.TestFlight.RenrenorTestflightWrapper.Init(m_AppToken);
#endif
    }
    /// <summary>
    /// It logs and reports in the sharing site their log or error , not only error.
    /// </summary>
    /// <param name="sLog"></param>
    public static void TFLog(string sLog)
    {
#if UNITY_EDITOR || UNITY_ANDROID || UNITY_STANDALONE
#else
        BridaBex.Wrappers.TestFlight.RenrenorTestflightWrapper.TFLog(sLog);
#endif
    }
    /// <summary>
    /// It is like a breadcrumb that helps to isolate the moment in the history of the app usage so your team play in it and have a metric when paths to too successful end.
    /// </summary>
    /// <param name="sLog"></param>
    public static void TFCheckpoint(string sLog)
    {
#if UNITY_EDITOR || UNITY_ANDROID || UNITY_STANDALONE
#else
        BridaBex.Wrappers.TestFlight.RenrenorTestflightWrapper.TFCheckpoint(sLog);
#endif
    }
    /// <summary>
    /// We pop up the feedback notification from Testflight and ask the users how his experience and comments about the bugs they spot during the play..
    /// </summary>
    public static void TFLaunchFeedback()
    {
#if UNITY_EDITOR || UNITY_ANDROID || UNITY_STANDALONE
#else
        BridaBex.Wrappers.TestFlight.RenrenorTestflightWrapper.TFLaunchFeedback();
#endif
    }
}
