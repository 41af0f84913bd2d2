/*
 * Provides one IWebService for the whole process. The engine recorded under the PlayerPrefs key
 * "WSEngine" selects either the BestHTTP or the WWW implementation. An existing scene component is
 * reused before a new GameObject is created. LoadConfigs stores the server's engine choice first,
 * then applies BestHTTP tuning, then hands the invisible actions to the instance.
 */
using UnityEngine;
using System;
using BestHTTP;
using static MiniJSON;

/// <summary>
/// WebService Handler.
/// </summary>
[DefineInFile("WebServiceScript")]
public class WebServiceScript: MonoBehaviour
{
	/// <summary>
	/// The instance stays cached until Clear, so a later change to the stored engine has no effect
	/// on an existing instance.
	/// </summary>
	private static IWebService m_pIntance = null;

	private static WebServiceEngine m_DefaultWebServiceEngine = WebServiceEngine.WWW;

	public delegate void ResultHandler(int passed, string act, string result, JsonObjectHelper resultJson);

	/// <summary>
	/// The values of the server's DSSO setting (ServerDefs.GetSSO): under AUTHORITY_R1 the server's
	/// reply makes a cash payment final, under SIMPLE_HC2SC the client applies it at once.
	/// </summary>
	public enum ServerSerciveOption
	{
		AUTHORITY_R1 = 1,
		SIMPLE_HC2SC = 2
	}

	public static IWebService GetInstance()
	{
		if (m_pIntance == null)
		{
			WebServiceEngine enumWSEngine = GetWSEngine();

			if (enumWSEngine == WebServiceEngine.BestHttp)
				m_pIntance = (IWebService)FindObjectOfType(typeof(BestHttpWebService));
			else
				m_pIntance = (IWebService)FindObjectOfType(typeof(WWWWebService));

			if (m_pIntance == null)
			{
				if (enumWSEngine == WebServiceEngine.BestHttp)
					m_pIntance = new GameObject("WebServiceScript").AddComponent<BestHttpWebService>();
				else
					m_pIntance = new GameObject("WebServiceScript").AddComponent<WWWWebService>();
			}

			// SetWSConfig checks this recorded engine rather than reading PlayerPrefs again.
			m_pIntance.WSEngine = enumWSEngine;
		}

		return m_pIntance;
	}

	public static void Clear()
	{
		// Only the cached reference is dropped, so the next GetInstance may find the same
		// component again through FindObjectOfType.
		m_pIntance = null;
	}

	public static WebServiceEngine GetWSEngine()
	{
		if(PlayerPrefs.HasKey("WSEngine"))
		{
			string sValue = PlayerPrefs.GetString("WSEngine");
			return UtilityScript.ConvertEnum<WebServiceEngine>(sValue, WebServiceEngine.WWW);
		}
		else
			return m_DefaultWebServiceEngine;
	}

	public static void LoadConfigs()
	{
		ServerDefs serverDefs = WebServiceHandler.ServerDefs;

		// This must run before SetWSConfig, whose GetInstance call then builds the new engine if
		// no instance exists yet.
		SetWSEngine(serverDefs.GetWebServiceEngine());
		SetWSConfig(serverDefs.GetWebServiceConfig());
		GetInstance().InitInvisibleActionsFromJson(serverDefs.GetInvisbleActions());
	}

	public static void SetWSEngine(string sValue)
	{
		// A null or empty value stores the default engine name instead of clearing the key.
		if(sValue == null || string.Equals(sValue, string.Empty))
			sValue = m_DefaultWebServiceEngine.ToString();

		PlayerPrefs.SetString("WSEngine", sValue);
		Debug.Log("WSEngine:" + sValue);
	}

	public static void SetWSConfig(string sValue)
	{
		if(sValue == null || string.Equals(sValue, string.Empty))
			return;

		// Only the BestHTTP engine takes these settings, and under WWW the config is ignored.
		if(GetInstance().WSEngine == WebServiceEngine.BestHttp)
		{
			JsonObjectHelper jsonObj = new JsonObjectHelper(sValue);
			if(jsonObj.IsInitialized())
			{
				// The JSON gives each timeout in whole seconds.
				HTTPManager.ConnectTimeout 			= TimeSpan.FromSeconds(jsonObj.GetInt("ConnectTimeout", -1));
				HTTPManager.RequestTimeout 			= TimeSpan.FromSeconds(jsonObj.GetInt("RequestTimeout", -1));
				HTTPManager.KeepAliveDefaultValue 	= jsonObj.GetBool("KeepAliveDefaultValue", false);
				HTTPManager.MaxConnectionIdleTime 	= TimeSpan.FromSeconds(jsonObj.GetInt("MaxConnectionIdleTime", -1));
				HTTPManager.IsCachingDisabled 		= jsonObj.GetBool("IsCachingDisabled", false);
				// An absent key or a value outside 0–255 keeps the current connection limit.
				byte bMaxConnectionPerServer;
				if(byte.TryParse(jsonObj.GetString("MaxConnectionPerServer", null), out bMaxConnectionPerServer))
					HTTPManager.MaxConnectionPerServer 	= bMaxConnectionPerServer;
			}
		}
	}
}
