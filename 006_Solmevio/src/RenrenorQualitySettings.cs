/*
 * Reads quality presets and device rules from an XML document and applies one preset to Unity's
 * QualitySettings. The constructor parses QualitySettings/Quality and QualitySettings/device nodes
 * into two lists. SetAutoQuality then picks a level from the first device rule that matches this
 * device, and SetQualityLevel applies the preset with that level. The applied preset is kept in a
 * static field for the shadow helpers, its level is saved to PlayerPrefs, and its metalParticles
 * value is written to GraphicSettings.m_bIsMetalAPI.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class RenrenorQualitySettings 
{
	#region QUALITY STRUCT
	/// <summary>
	/// One auto-quality rule: a device whose traits pass all of the set filters gets this level.
	/// </summary>
	protected struct DeviceCondition
	{
		public int level;
		public int screenWidthBiggerThan;
		
		public string graphic;
		public string deviceModel;
		public string processorType;
		public string platform;
	}

	/// <summary>
	/// Cast to int for masterTextureLimit, so Full is 0 and each further step halves texture
	/// resolution once more.
	/// </summary>
	protected enum TextureLimit
	{
		Full,		// No reduction.
		Half, 		// Half resolution.
		Quarter, 	// Quarter resolution.
		Eighth 		// Eighth resolution.
	}

	/// <summary>
	/// Values are MSAA sample counts written straight to QualitySettings.antiAliasing, so the XML
	/// must hold 0, 2, 4 or 8; Level3 and Max share the value 8.
	/// </summary>
	protected enum AntiAliasingLevel
	{
		Disabled = 0,
		Level1 = 2,
		Level2 = 4,
		Level3 = 8,
		Max = 8
	}

	protected struct QualityLevelSet
	{
		public int level;

		public int pixelLightCount;						// How many simultaneous Per-Pixel lights are rendered.
		public TextureLimit textureQuality;						// Size of texture bigmaps.
		public AnisotropicFiltering anisotropicFiltering;	// Anisotropic filtering mode.
		public AntiAliasingLevel antiAliasing;						// Anti aliasing combination 
		public ShadowLevel shadow;							// Shadowding preset.
		public ShadowProjection shadowProjection;			// How will be projected shadows.
		public int shadowDistance;						// Shadow render distance.
		public ShadowCascades shadowCascades;				// Shadow cascades.
		public BlendWeights blendWeights;					// The amount of bone influences per vertex for a mesh.	
		public VSyncCount vSyncCount;						// Should VSync be enabled.
		public float lodBias;								// The LOD bias.
		public int maximumLODLevel;						// The maximum LOD level.
		public int particleRaycastBudget;					// How many raycasts are allocated to particles.
		public bool metalParticles;						// MetalAPI especific setting to particle world space/local space settings
	}
	
	/// <summary>
	/// Its integer value is used as the Unity quality level index passed to
	/// QualitySettings.SetQualityLevel.
	/// </summary>
	protected enum ShadowLevel
	{
		Disabled = 0,
		Level1 = 1,
		Level2 = 2,
		Level3 = 3,
		Level4 = 4,
		Level5 = 5
	}
	
	/// <summary>
	/// Values are cascade counts cast to int for QualitySettings.shadowCascades.
	/// </summary>
	protected enum ShadowCascades
	{
		None = 0,
		Two = 2,
		Four = 4
	}
	
	/// <summary>
	/// Cast to int for QualitySettings.vSyncCount: 0 is off, 1 is every vertical blank, 2 is every
	/// second one.
	/// </summary>
	protected enum VSyncCount
	{
		DontSynch = 0,
		EveryVBlank = 1,
		EverySecondVBlank = 2
	}
	#endregion
	
	private const string QualityKey = "GameAutoQualityLevel";
	/// <summary>
	/// Number of Quality entries found by the most recent load.
	/// </summary>
	public static int QualityAmount = 0;
	
	private List<QualityLevelSet> m_pQualityList = new List<QualityLevelSet>();
	private List<DeviceCondition> m_pDeviceCondition = new List<DeviceCondition>();
	/// <summary>
	/// Last applied preset, shared by the static shadow helpers. Before any preset is applied its
	/// shadow is 0, which is Disabled, so SetShadowEnabled does nothing.
	/// </summary>
	private static QualityLevelSet m_pCurrentLevelSet;
	
	
	public static int QualityLevel
	{
		// Persisted in PlayerPrefs under QualityKey; -1 means no level has been stored yet.
		get { return PlayerPrefs.GetInt(QualityKey, -1); }
		set { PlayerPrefs.SetInt(QualityKey, value); }
	}

	public RenrenorQualitySettings( XmlDocument pDoc )
	{
		LoadXmlData(pDoc);
	}

	public void LoadXmlData(XmlDocument pDoc)
	{
		// A null document logs and returns, leaving the lists from any earlier load untouched.
		if (pDoc == null)
		{
			Debug.LogError("Noooo XML data...");
			return;
		}

		// Lists are cleared so that reloading replaces entries rather than appending them. Only
		// top-level nodes named QualitySettings are read, and their children other than Quality
		// and device are ignored; the name checks are case-sensitive.
		m_pQualityList.Clear();
		m_pDeviceCondition.Clear();

		foreach (XmlNode pNodeRoot in pDoc.ChildNodes)
		{
			if (pNodeRoot.Name == "QualitySettings")
			{
				foreach (XmlNode pNode in pNodeRoot.ChildNodes)
				{
					if (pNode.Name == "Quality")		AddQualityLevel(pNode);
					else if (pNode.Name == "device")		AddDeviceCondition(pNode);
				}
			}
		}

		QualityAmount = m_pQualityList.Count;
	}
	
	private void AddQualityLevel(XmlNode pNode)
	{
		// Starts from DefaultQualityLevel, but only textureQuality, lodBias and
		// particleRaycastBudget carry that default over when an attribute is missing. Other
		// missing integers become 0, and blendWeights becomes 1. The level attribute must be
		// present, because its Value is read directly.
		QualityLevelSet lQualityLevelSet = DefaultQualityLevel;
		lQualityLevelSet.level 				= RenrenorStringExtensions.ToInt(pNode.Attributes["level"].Value, 0); 		// Level
		lQualityLevelSet.pixelLightCount 	= Int(pNode, "pixelLightCount");// How many simultaneous Per-Pixel lights are rendered.
		lQualityLevelSet.textureQuality 	= (TextureLimit) Int(pNode, "textureQuality", (int)lQualityLevelSet.textureQuality);// Size of texture bigmaps.
		lQualityLevelSet.anisotropicFiltering = (AnisotropicFiltering)Int(pNode, "anisotropicFiltering");// Anisotropic filtering mode.
		lQualityLevelSet.antiAliasing 		=(AntiAliasingLevel)Int(pNode, "antiAliasing");// Anti aliasing combination 
		lQualityLevelSet.shadow = (ShadowLevel)Int(pNode, "shadow");// Shadowding preset.
		lQualityLevelSet.shadowProjection 	= (ShadowProjection)Int(pNode, "shadowProjection");// How will be projected shadows.
		lQualityLevelSet.shadowDistance 	= Int(pNode, "shadowDistance");// Shadow render distance.
		lQualityLevelSet.shadowCascades 	= (ShadowCascades)Int(pNode, "shadowCascades");// Shadow cascades.
		lQualityLevelSet.blendWeights 		= (BlendWeights) Int(pNode, "blendWeights", 1);// The amount of bone influences per vertex for a mesh.	
		lQualityLevelSet.vSyncCount 		= (VSyncCount)Int(pNode, "vSyncCount");// Should VSync be enabled.
		lQualityLevelSet.lodBias 			= Float(pNode, "lodBias", lQualityLevelSet.lodBias);// The LOD bias.
		lQualityLevelSet.maximumLODLevel 	= Int(pNode, "maximumLODLevel");// The maximum LOD level.
		lQualityLevelSet.particleRaycastBudget = Int(pNode, "particleRaycastBudget", lQualityLevelSet.particleRaycastBudget);// How many raycasts are allocated to particles.
		// A missing metalParticles attribute keeps the default value.
		if (pNode.Attributes["metalParticles"] != null) lQualityLevelSet.metalParticles 	= RenrenorStringExtensions.ToBoolean(pNode.Attributes["metalParticles"].Value, true);// MetalAPI especific setting to particle world space/local space settings

		m_pQualityList.Add(lQualityLevelSet);
	}
	
	private void AddDeviceCondition(XmlNode pNode)
	{
		// DefaultCondition leaves the width at -1 and the strings empty, so filters missing from
		// the node are ignored by SetAutoQuality.
		DeviceCondition lDeviceCondition = DefaultCondition;
		lDeviceCondition.level = Int(pNode, "level");
		lDeviceCondition.screenWidthBiggerThan = Int(pNode, "screenWidthBiggerThan");
		lDeviceCondition.graphic = String(pNode, "graphic");
		lDeviceCondition.deviceModel = String(pNode, "deviceModel");
		lDeviceCondition.processorType = String(pNode, "processorType");
		lDeviceCondition.platform = String(pNode, "platform");
		m_pDeviceCondition.Add(lDeviceCondition);
	}

	private string String(XmlNode pNode, string sKey)
	{
		if (pNode.Attributes[sKey] != null) return pNode.Attributes[sKey].Value;
		return string.Empty;
	}
	
	/// <summary>
	/// A missing attribute yields iDefault; a present one is converted by
	/// RenrenorStringExtensions.ToInt with the same default.
	/// </summary>
	private int Int(XmlNode pNode, string sKey, int iDefault = 0)
	{
		if (pNode.Attributes[sKey] != null) return RenrenorStringExtensions.ToInt(pNode.Attributes[sKey].Value, iDefault);
		return iDefault;
	}
	
	private float Float(XmlNode pNode, string sKey, float fDefault = 0)
	{
		if (pNode.Attributes[sKey] != null) return RenrenorStringExtensions.ToFloat(pNode.Attributes[sKey].Value, fDefault);
		return fDefault;
	}
	
	public void SetAutoQuality()
	{

		int lWidth = Screen.width;
		
		string lGraphicDeviceVersion = SystemInfo.graphicsDeviceVersion;
		string lDeviceModel = SystemInfo.deviceModel;
		string lProcessorType = SystemInfo.processorType;
		string lPlatform = Application.platform.ToString();
		
		// Returns here only when both lists are empty. If no rule matches, no level is applied.
		if (m_pQualityList.Count <= 0 && m_pDeviceCondition.Count <= 0)
		{
			Debug.LogError("Coudn't Set auto quality. m_pQualityList.Count[" + m_pQualityList.Count + "] m_pDeviceCondition.Count[" + m_pDeviceCondition.Count + "]");
			return;
		}
		
		for (int i = 0; i < m_pDeviceCondition.Count; i++)
		{
			DeviceCondition lDeviceCondition = m_pDeviceCondition[i];
			// A filter applies only when it is set: a width above 0, or a string longer than two
			// characters. Example: screenWidthBiggerThan 1024 skips a 960-pixel screen but accepts
			// one of exactly 1024. The first matching rule wins, so XML order sets priority.
			if (lDeviceCondition.screenWidthBiggerThan > 0 && lWidth < lDeviceCondition.screenWidthBiggerThan) continue;
			if (lDeviceCondition.graphic.Length > 2 && !lGraphicDeviceVersion.Contains(lDeviceCondition.graphic)) continue;
			if (lDeviceCondition.deviceModel.Length > 2 && !lDeviceModel.Contains(lDeviceCondition.deviceModel)) continue;
			if (lDeviceCondition.processorType.Length > 2 && !lProcessorType.Contains(lDeviceCondition.processorType)) continue;
			if (lDeviceCondition.platform.Length > 2 && !lPlatform.Contains(lDeviceCondition.platform)) continue;
			SetQualityLevel(lDeviceCondition.level);
			break;
		}
	}
	
	public void SetQualityLevel(int iLevel)
	{
		for (int a = 0; a < m_pQualityList.Count; a++) if (m_pQualityList[a].level == iLevel)
		{
			SetQualityLevel(m_pQualityList[a]);
			return;
		}
		// An unknown level falls back to level 2; if 2 is also absent, the guard stops the
		// recursion and nothing is applied. Example: with levels 0 to 2 loaded, a request for 5
		// applies level 2.
		if (iLevel != 2) SetQualityLevel(2);
	}
	
	protected void SetQualityLevel(QualityLevelSet pQuality)
	{
		m_pCurrentLevelSet = pQuality;
		
		// SET
		int nLevel = (int)pQuality.shadow;
		// Switching Unity's quality level loads that level's own values, so it must come before
		// the overrides below or they would be replaced.
		if (QualitySettings.GetQualityLevel() != nLevel) QualitySettings.SetQualityLevel(nLevel);
		
		// pixelLightCount
		QualitySettings.pixelLightCount = pQuality.pixelLightCount;

		// masterTextureLimit
		QualitySettings.masterTextureLimit = (int)pQuality.textureQuality;

		// anisotropicFiltering
		QualitySettings.anisotropicFiltering = pQuality.anisotropicFiltering;

		// antiAliasing
		QualitySettings.antiAliasing = (int)pQuality.antiAliasing;
		
		// SHADOW
		// shadowProjection
		QualitySettings.shadowProjection = pQuality.shadowProjection;
		
		// shadowDistance 
		QualitySettings.shadowDistance = (float)pQuality.shadowDistance;
		
		// shadowCascades
		QualitySettings.shadowCascades = (int)pQuality.shadowCascades;
		
		
		// OTHER
		// blendWeights 
		QualitySettings.blendWeights = pQuality.blendWeights;
		
		// vSyncCount
		QualitySettings.vSyncCount = (int)pQuality.vSyncCount;
		
		// lodBias 
		QualitySettings.lodBias = pQuality.lodBias;
		
		// maximumLODLevel 
		QualitySettings.maximumLODLevel = pQuality.maximumLODLevel;
		
		// particleRaycastBudget
		QualitySettings.particleRaycastBudget = pQuality.particleRaycastBudget;
		
        // Overwrites the Metal flag set by GraphicSettings.SetQuality with the preset's
        // metalParticles value; that flag gates the popup shadow handling.
        GraphicSettings.m_bIsMetalAPI = pQuality.metalParticles;

		// Saving the level lets the next run's GraphicSettings.SetQuality restore it instead of
		// auto-detecting.
		QualityLevel = pQuality.level;

		Dump();
	}
	
	private void Dump()
	{

		string lDump = "==> Dump RenrenorQualitySettings:" 
			+ "\n==> Render" 
			+ "\nQualitySettings.QualityLevel[" + QualitySettings.GetQualityLevel() + "]"
			+ "\nQualitySettings.pixelLightCount[" + QualitySettings.pixelLightCount + "]"
			+ "\nQualitySettings.masterTextureLimit[" + QualitySettings.masterTextureLimit + "]"
			+ "\nQualitySettings.anisotropicFiltering[" + QualitySettings.anisotropicFiltering + "]"
			+ "\nQualitySettings.antiAliasing[" + QualitySettings.antiAliasing + "]"
			+ "\n==> Shadow" 
			+ "\nQualitySettings.shadowProjection[" + QualitySettings.shadowProjection + "]"
			+ "\nQualitySettings.shadowDistance[" + QualitySettings.shadowDistance + "]"
			+ "\nQualitySettings.shadowCascades[" + QualitySettings.shadowCascades + "]"
			+ "\n==> Other" 
			+ "\nQualitySettings.blendWeights[" + QualitySettings.blendWeights + "]" 
			+ "\nQualitySettings.vSyncCount[" + QualitySettings.vSyncCount + "]" 
			+ "\nQualitySettings.lodBias[" + QualitySettings.lodBias + "]"
			+ "\nQualitySettings.maximumLODLevel[" + QualitySettings.maximumLODLevel + "]" 
			+ "\nQualitySettings.particleRaycastBudget [" + QualitySettings.particleRaycastBudget + "]" 
			+ "\n==> Custom"
			+ "\nMetalAPI [" + GraphicSettings.IsMetalAPI() + "]" 
			+ "\n";
	}
	
	
	protected QualityLevelSet DefaultQualityLevel
	{
		get
		{
			QualityLevelSet lQualityLevelSet;
			lQualityLevelSet.level = 0;
			lQualityLevelSet.pixelLightCount = 0;
			lQualityLevelSet.textureQuality = TextureLimit.Eighth;
			lQualityLevelSet.anisotropicFiltering = 0;
			lQualityLevelSet.antiAliasing = AntiAliasingLevel.Disabled;
			lQualityLevelSet.shadow = ShadowLevel.Disabled;
			lQualityLevelSet.shadowProjection = 0;
			lQualityLevelSet.shadowDistance = 0;
			lQualityLevelSet.shadowCascades = ShadowCascades.None;
			lQualityLevelSet.blendWeights = BlendWeights.FourBones;
			lQualityLevelSet.vSyncCount = VSyncCount.DontSynch;
			lQualityLevelSet.lodBias = 0.3f;
			lQualityLevelSet.maximumLODLevel = 0;
			lQualityLevelSet.particleRaycastBudget = 4;
			lQualityLevelSet.metalParticles = false;
			return lQualityLevelSet;
		}
	}
	
	protected DeviceCondition DefaultCondition
	{
		get
		{
			DeviceCondition lQualityLevelSet;
			lQualityLevelSet.level = 0;
			lQualityLevelSet.screenWidthBiggerThan = -1;
			lQualityLevelSet.graphic = string.Empty;
			lQualityLevelSet.deviceModel = string.Empty;
			lQualityLevelSet.processorType = string.Empty;
			lQualityLevelSet.platform = string.Empty;
			return lQualityLevelSet;
		}
	}

	public static void SetShadowEnabled(bool bEnabled)
	{
		// Enabling restores the preset's shadow distance and disabling sets it to 0; presets with
		// shadows disabled are left alone.
		if (m_pCurrentLevelSet.shadow == ShadowLevel.Disabled) return;
		if (bEnabled)
		{
			SetShadowDistance(m_pCurrentLevelSet.shadowDistance);
		}
		else
		{
			SetShadowDistance(0);
		}
	}
	
	public static void SetShadowDistance(float fValue)
	{
		QualitySettings.shadowDistance = fValue;
	}
	
	public static float GetShadowDistance()
	{
		// Returns the preset's value, not the live QualitySettings distance, which
		// SetShadowDistance may have changed.
		return m_pCurrentLevelSet.shadowDistance;
	}
}
