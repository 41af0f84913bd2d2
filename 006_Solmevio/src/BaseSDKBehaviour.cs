using UnityEngine;
using System;
using System.IO;

/// <summary>
/// Base class for the RenrenorSDK. Every RenrenorSDK should inherit from this class since it's used in the RenrenorSDKManager to check the implemented SDKs
/// </summary>
public class BaseSDKBehaviour : MonoBehaviour, IRenrenorSDK
{
    protected bool m_bInitialized = false;

    public virtual AvailableSDKs GetSdkType() { throw new NotImplementedException("You must implement GetSdkType Method to know witch SDK you are managing!"); }

    public virtual string GetXmlKey() { return GetSdkType().ToString(); }

    protected string GetXmlValue(string sKey) { return RenrenorConfigReader.GetValue(GetXmlKey(), sKey); }

    /// <summary>
    /// Runs at most once per instance. The flag is set before validation, so a second call returns
    /// even if the component was disabled.
    /// </summary>
    public void Initialize()
    {
        if (m_bInitialized) { return; }// Shouldn't ever be true

        m_bInitialized = true;
        bool bValidated = Validate();
        bool bIsRequired = IsRequired();
        // An SDK that fails validation or is marked not required destroys its own component, and
        // OnInitialize is never reached.
        if (!bValidated || !bIsRequired) { Disable(); return; }

        OnInitialize();
    }

    /// <summary>
    /// This method is used to check if the SDK can be accessible, for example AndroidSystemMessage doens't work on iOS
    /// if it's included on the platform it will be required but when running it should return false
    /// </summary>
    /// <returns></returns>
    public virtual bool IsAvailable()
    {
        return true;
    }

    /// <summary>
    /// This will remove the script component so the methods won't be available
    /// </summary>
    public virtual void Disable()
    {
        UnityEngine.Object.Destroy(this);
    }

    public virtual bool IsRequired()
    {
        // Required unless the config value is exactly "false". A missing or different value counts
        // as required.
        return GetXmlValue("required") != "false";
    }

    /// <summary>
    /// This should contain all the check we need on the validation files.
    /// for example for AVSAN should be obtaining the keys and validating that the keys are filled with the text from the file
    /// </summary>
    /// <returns></returns>	
    public virtual bool Validate()
    {
        try
        {
        }
        catch (Exception)
        {
        }

        // The base validation always fails, so a subclass that doesn't override it is disabled by
        // Initialize.
        return false;
    }
    /// <summary>
    /// This method must contain all the native methods call for the SDK and get the component
    /// </summary>
    public virtual void OnInitialize()
    {
        // Reached only after Validate and IsRequired pass, so any subclass that can pass them must
        // override this.
        throw new NotImplementedException("You must implement this method either knowing that won't be used " + GetSdkType());
    }

    public virtual string DumpKeys()
    {
        return name + ".[" + GetType() + "] DumpKeys not implemented! ";
    }

    /// <summary>
    /// allows to emove the folder from the android plugin folder
    /// </summary>
    /// <param name="bRevert"></param>
    public virtual void RemoveFromProject(bool bRevert) { }

    public static void MoveAndroidAssetFolder(string sAssetDir, bool bRevert = false)
    {
        MoveAssetFolder("Assets/Plugins/Android/" + sAssetDir, bRevert);
    }

    public static void MoveAssetFolder(string sAssetDir, bool bRevert = false)
    {
        string _sRenrenorTempDir = ("RenrenorTemp");

        string sSourceDir = sAssetDir;
        // Keeps the last path segment, e.g. "Assets/Plugins/Android/Facebook-Plugin-Library" gives
        // "Facebook-Plugin-Library".
        string folder = sSourceDir.Substring(sSourceDir.LastIndexOf("/") + 1);
        string sRenrenorFolder = _sRenrenorTempDir + "/" + folder;

        //Revert
        if (bRevert)
        {
            string sZ = sSourceDir;
            sSourceDir = sRenrenorFolder;
            sRenrenorFolder = sZ;
        }

        // The temp directory sits at the project root, beside Assets.
        string sRenrenorTempDir = Application.dataPath.Replace("/Assets", string.Empty) + "/" + _sRenrenorTempDir;

        if (!Directory.Exists(sRenrenorTempDir)) { Directory.CreateDirectory(sRenrenorTempDir); }
    }

    static bool IsEmpty(string sDir)
    {
        string[] directories = Directory.GetDirectories(sDir);
        string[] files = Directory.GetFiles(sDir);
        // Empty only when there are neither subdirectories nor files.
        return (directories.Length == 0) && (files.Length == 0);
    }
}
