/*
 * Behaviour for the TestFairy SDK that reads "appToken" from the "TestFairy" config section and
 * treats an empty token as invalid. Start calls Initialize, and OnInitialize records this
 * component in a static field that the static SetCorrelationId checks before acting.
 */
using UnityEngine;

public class RenrenorTestFairy : BaseSDKBehaviour
{
#pragma warning disable 414
    private string m_AppToken;
    private static RenrenorTestFairy m_pInstance;

    public override AvailableSDKs GetSdkType()
    {
        return AvailableSDKs.TestFairy;
    }

    public override bool Validate()
    {
        m_AppToken = RenrenorConfigReader.GetValue("TestFairy", "appToken");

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
        // The static reference lets static callers reach the live component without holding a
        // reference to it.
        m_pInstance = this;
    }

    void Start()
    {
        Initialize();
    }

    public static void SetCorrelationId(string sID)
    {
        if (m_pInstance != null)
        {
        }
    }
}
