using System;
using System.Xml.Linq;

/// <summary>
/// Reads the AppConfig file (GameSettings/AppConfig.xml, loaded by GameDataDownloader): the
/// application's store, publisher and name, and the keys of each SDK. The file is XML with one
/// element per section under the root and one element per key in a section:
///
///   &lt;AppConfig&gt;
///     &lt;Config&gt;
///       &lt;AppName&gt;...&lt;/AppName&gt;
///       &lt;Store&gt;GoogleIAB&lt;/Store&gt;          (a QuabeBex.AvailableStore name)
///       &lt;Publisher&gt;RENRENOR&lt;/Publisher&gt;   (a Defs.Publisher_e name)
///       &lt;AndroidGCM&gt;...&lt;/AndroidGCM&gt;
///     &lt;/Config&gt;
///     &lt;Facebook&gt;                          (an SDK section, named as its AvailableSDKs value)
///       &lt;required&gt;false&lt;/required&gt;
///       &lt;appID&gt;...&lt;/appID&gt;
///     &lt;/Facebook&gt;
///   &lt;/AppConfig&gt;
///
/// The text is parsed again only when GameDataDownloader holds a different one.
/// </summary>
public static class RenrenorConfigReader
{
	#region Types

	/// <summary>
	/// The Config section.
	/// </summary>
	public class AppInfo
	{
		public string AppName;
		public string AndroidGCM;
		public ConfigInfo Config;
	}

	public class ConfigInfo
	{
		/// <summary>
		/// The store name as written in the file (GetStore gives it as an AvailableStore).
		/// </summary>
		public string Store;
		public string Publisher;
	}

	#endregion

	#region Members

	public const string SECTION_CONFIG = "Config";
	public const string KEY_REQUIRED = "required";

	private static string m_sLoadedText = null;
	private static XElement m_pRoot = null;
	private static AppInfo m_pAppInfo = null;

	#endregion

	#region Reading

	/// <summary>
	/// The value of sKey in the section sSection, trimmed; an empty string when the file, the
	/// section or the key is missing.
	/// </summary>
	public static string GetValue(string sSection, string sKey)
	{
		XElement pRoot = GetRoot();
		if (pRoot == null) { return string.Empty; }

		XElement pSection = pRoot.Element(sSection);
		if (pSection == null) { return string.Empty; }

		XElement pKey = pSection.Element(sKey);
		if (pKey == null) { return string.Empty; }

		return pKey.Value.Trim();
	}

	/// <summary>
	/// An SDK is required unless its section says required "false", as BaseSDKBehaviour.IsRequired.
	/// </summary>
	public static bool IsRequired(string sSection)
	{
		return GetValue(sSection, KEY_REQUIRED) != "false";
	}

	/// <summary>
	/// The Config section; its fields are empty strings when the file does not give them.
	/// </summary>
	public static AppInfo GetAppConfig()
	{
		GetRoot();
		if (m_pAppInfo == null)
		{
			m_pAppInfo = new AppInfo();
			m_pAppInfo.AppName = GetValue(SECTION_CONFIG, "AppName");
			m_pAppInfo.AndroidGCM = GetValue(SECTION_CONFIG, "AndroidGCM");
			m_pAppInfo.Config = new ConfigInfo();
			m_pAppInfo.Config.Store = GetValue(SECTION_CONFIG, "Store");
			m_pAppInfo.Config.Publisher = GetValue(SECTION_CONFIG, "Publisher");
		}
		return m_pAppInfo;
	}

	/// <summary>
	/// The store of this build; a missing or unknown name gives GoogleIAB, the Android store.
	/// </summary>
	public static QuabeBex.AvailableStore GetStore()
	{
		QuabeBex.AvailableStore eStore;
		if (System.Enum.TryParse(GetAppConfig().Config.Store, false, out eStore) && System.Enum.IsDefined(typeof(QuabeBex.AvailableStore), eStore))
		{
			return eStore;
		}
		return QuabeBex.AvailableStore.GoogleIAB;
	}

	/// <summary>
	/// The publisher of this build; a missing or unknown name gives RENRENOR.
	/// </summary>
	public static Defs.Publisher_e GetPublisher()
	{
		Defs.Publisher_e ePublisher;
		if (System.Enum.TryParse(GetAppConfig().Config.Publisher, false, out ePublisher) && System.Enum.IsDefined(typeof(Defs.Publisher_e), ePublisher))
		{
			return ePublisher;
		}
		return Defs.Publisher_e.RENRENOR;
	}

	#endregion

	#region Parsing

	/// <summary>
	/// The root of the AppConfig text that GameDataDownloader holds (downloaded, stored or
	/// bundled), or null when there is none or it is not XML.
	/// </summary>
	private static XElement GetRoot()
	{
		string sText = GameDataDownloader.GetInstance().GetFile(GameDataDownloader.FILES.AppConfig, true);
		if (sText == m_sLoadedText)
		{
			return m_pRoot;
		}

		m_sLoadedText = sText;
		m_pRoot = null;
		m_pAppInfo = null;
		if (!string.IsNullOrEmpty(sText))
		{
			try
			{
				m_pRoot = XDocument.Parse(sText).Root;
			}
			catch (System.Xml.XmlException e)
			{
				UnityEngine.Debug.LogError("[RenrenorConfigReader] AppConfig is not valid XML: " + e.Message);
			}
		}
		return m_pRoot;
	}

	#endregion
}
