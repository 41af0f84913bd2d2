/*
 * Builds a multi-line text report of build constants, publisher, store, asset-bundle and
 * data-source settings, then device, graphics, player, GameCenter, quality, processor and OS
 * details. GetInfoLog gathers the values, locating scene objects with FindObjectOfType, and
 * MakeLog joins them one per line. Placed in a scene, the component writes the report to the log
 * on Start and then destroys its own GameObject; DebugActivator's info command shows the same text
 * in chat.
 */
using UnityEngine;
using QuabeBex;
using BridaBex.Wrappers.Util;

public class GameInfoPrinter : MonoBehaviour {

	// Use this for initialization
	void Start () {
        DumpInfo();
        // DestroyImmediate removes the object inside Start, so the component does its work only
        // once.
        DestroyImmediate(gameObject);
	}

    private static void DumpInfo()
    {
        Log(GetInfoLog());
    }

    public static string GetInfoLog()
    {
        // Without a MapLoadScript in the scene the publisher falls back to RENRENOR.
        MapLoadScript pMap = FindObjectOfType(typeof(MapLoadScript)) as MapLoadScript;
        // With no QuabeBexManager in the scene the stores line reads "null".
        QuabeBexManager pStoreManager = FindObjectOfType<QuabeBexManager>();
        Defs.Publisher_e ePublisher = (pMap != null) ? pMap.m_Publisher : Defs.Publisher_e.RENRENOR;

        string sStore = "null";
        if (pStoreManager != null)
        {
            sStore = pStoreManager.GetDebugStores();
        }
		bool assetBundlesEnabled = GameBundles.IsAssetBundlesEnabled();
        // Each argument becomes one line. The gnv line joins the publisher's integer value, the
        // version number 64 and the configured store's integer value with dots. The id line prints
        // "Null" when the Player instance or its data is missing.
        return MakeLog(
            "==> Build Info",
            "GAME_ID: " + 43300,
			"GAME_VERSION: v.1.3.7.3",
		    "GAME_VERSION_NUMBER: " + 64,
		    "GAME_VERSION_BASE: " + 3,
		    "gnv: " + (int) ePublisher + "." + 64 + "." + (int) RenrenorConfigReader.GetStore(),
		    "stores: " + sStore,
		    "IsCyvoria: " + MapLoadScript.IsCyvoria(),
			"IsAssetBundlesEnabled: " + assetBundlesEnabled,
			"Loads XML From Server[" + GameDataDownloader.LoadsFromServer() + "]",
            "------------------------",
            "Publisher: " + ePublisher,
            "------------------------device",
            "deviceName: " + SystemInfo.deviceName,
            "deviceModel: " + SystemInfo.deviceModel,
            "deviceType: " + SystemInfo.deviceType,
            "deviceUniqueIdentifier: " + SystemInfo.deviceUniqueIdentifier,
            "------------------------ graphics",
            "graphicsDeviceID: " + SystemInfo.graphicsDeviceID,
            "graphicsDeviceName: " + SystemInfo.graphicsDeviceName,
            "graphicsDeviceVendor: " + SystemInfo.graphicsDeviceVendor,
            "graphicsDeviceVersion: " + SystemInfo.graphicsDeviceVersion,
            "graphicsMemorySize: " + SystemInfo.graphicsMemorySize,
            "graphicsPixelFillrate: " + SystemInfo.graphicsPixelFillrate,
            "graphicsShaderLevel: " + SystemInfo.graphicsShaderLevel,
            "------------------------ user",
            "id: " + ((Player.GetInstance() != null && Player.GetInstance().GetData() != null) ? Player.GetInstance().GetData().GetId().ToString() : "Null") ,
            "GC: autenticated[" + RenrenorDirect.GameCenter.HasAutenticated() + "] id[" + RenrenorDirect.GameCenter.GetPlayerIdentifier() + "]",
            "------------------------ quality",
            "currentLevel: " + QualitySettings.GetQualityLevel().ToString(),
            "anisotropicFiltering: " + QualitySettings.anisotropicFiltering.ToString(),
            "antiAliasing: " + QualitySettings.antiAliasing.ToString(),
            "blendWeights: " + QualitySettings.blendWeights.ToString(),
            "lodBias: " + QualitySettings.lodBias.ToString(),
            "masterTextureLimit: " + QualitySettings.masterTextureLimit.ToString(),
            "maximumLODLevel: " + QualitySettings.maximumLODLevel.ToString(),
            "particleRaycastBudget: " + QualitySettings.particleRaycastBudget.ToString(),
            "pixelLightCount: " + QualitySettings.pixelLightCount.ToString(),
            "vSyncCount: " + QualitySettings.vSyncCount.ToString(),
            "------------------------ processor",
            "processorCount: " + SystemInfo.processorCount,
            "processorType: " + SystemInfo.processorType,
            "------------------------ other",
            "operatingSystem: " +  SystemInfo.operatingSystem,
            "systemMemorySize: " + SystemInfo.systemMemorySize
            );
    }

	public static void Log(string sLog)
	{
		// All output goes to RenrenorUtilWrapper.Log under the InfoPrinter tag.
		RenrenorUtilWrapper.Log("InfoPrinter", sLog);
	}

    /// <summary>
    /// Appends a newline after every entry, the last included; with no entries the result is an
    /// empty string.
    /// </summary>
    private static string MakeLog(params string[] sLog)
    {
        string sMakedLog = string.Empty;
        foreach(string log in sLog)
        {
            sMakedLog += log + "\n";
        }

        return sMakedLog;
    }
}
