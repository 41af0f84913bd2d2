/*
 * Reads one public key from the UnityPerformance config section and starts Unity crash reporting
 * with it; an empty key fails Validate, and the base Initialize then disables the component.
 */
using UnityEngine;


public class RenrenorUnityPerformance : BaseSDKBehaviour
{
    string m_PublicKey = string.Empty;

    public override AvailableSDKs GetSdkType() { return AvailableSDKs.UnityPerformance; }

    public override bool Validate()
    {
        m_PublicKey = RenrenorConfigReader.GetValue("UnityPerformance", "publicKey");

        if (Application.isPlaying)
        {
        }
        return m_PublicKey.Length > 0;
    }

    public override string DumpKeys()
    {
        Validate();
        return GetSdkType() + "Keys: m_PublicKey[" + m_PublicKey + "]";
    }

    public override void OnInitialize()
    {
        // Validate has already filled the key here, because the base Initialize calls it before
        // OnInitialize.
        UnityEngine.CrashLog.CrashReporting.Init(m_PublicKey, string.Empty, string.Empty);
    }
}
