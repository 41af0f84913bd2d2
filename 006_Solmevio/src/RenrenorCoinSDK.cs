using UnityEngine;

public class RenrenorCoinSDK : BaseSDKBehaviour
{
    /// <summary>
    /// Shared by the static helpers below, which do nothing while it is null.
    /// </summary>
    static RenrenorCoinSDK m_pInstance;
    private string m_PublicKey = string.Empty;
    private string m_PrivateKey = string.Empty;

    public override AvailableSDKs GetSdkType() { return AvailableSDKs.Coin; }

    /// <summary>
    /// checks if the sdk has already been initialized
    /// </summary>
    /// <returns>true if the plugin has been initiated for android or ios</returns>
    public override bool IsAvailable() { return m_pInstance != null; }


    /// <summary>
    /// Gets the section regarding the CoinV1
    /// </summary>
    /// <returns></returns>
    public override bool Validate()
    {
        m_PublicKey = RenrenorConfigReader.GetValue("Coin", "publicKey");
        m_PrivateKey = RenrenorConfigReader.GetValue("Coin", "privateKey");

        if (Application.isPlaying)
        {
        }

        // Both keys must be non-empty.
        return (m_PublicKey.Length > 0 && m_PrivateKey.Length > 0);
    }

    /// <summary>
    /// Keys are public and private, it's fine to have secrent keys itself because this game is not built around multi-player requiring invasive security
    /// </summary>
    public override string DumpKeys()
    {
        Validate();
        return GetSdkType() + "Keys: m_PublicKey[" + m_PublicKey + "] m_PrivateKey[" + m_PrivateKey + "]";
    }

    public override void OnInitialize()
    {
        if (IsAvailable()) { BridaBex.Wrappers.Coin.RenrenorCoinWrapper.Initialize(m_PublicKey, m_PrivateKey); }
    }

    public static bool HasInstance() { return m_pInstance != null; }
    /// <summary>
    /// Without an instance these return false and never reach the wrapper. Otherwise they pass on
    /// the wrapper's result.
    /// </summary>
    public static bool OnStartPlayGame(string sStage = "") { if (HasInstance()) { return BridaBex.Wrappers.Coin.RenrenorCoinWrapper.OnStartPlayGame(sStage); } return false; }
    public static bool OnFinishPlayGame(double dScore) { if (HasInstance()) { return BridaBex.Wrappers.Coin.RenrenorCoinWrapper.OnFinishPlayGame(dScore); } return false; }
}
