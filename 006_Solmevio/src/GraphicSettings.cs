/*
 * Applies graphics quality once per run and, on Metal, hides the shadows of 3D models shown in
 * popups. The first Awake sets a static flag, loads quality through SetQuality and subscribes to
 * popup events; later instances return at once. When a model is added to a popup, the
 * shadow-casting renderers under its parent are switched off and remembered. They are switched
 * back on when a popup closes and the free-popup state has changed.
 */
using UnityEngine;
using System.Collections.Generic;

public class GraphicSettings : MonoBehaviour
{
	private static bool m_bStarted = false;

	public static bool m_bIsMetalAPI;
	public static bool m_bIsMetalDebug;

	private static RenrenorQualitySettings m_pQuality;

	public static bool m_bConfigSetted;

	private List<Renderer> m_pShadowCasters = new List<Renderer>();
	private bool bLastFreePopup;

	private void Awake()
	{
		if (m_bConfigSetted) return;
		m_bConfigSetted = true;

		SetQuality();

		UIPopup.OnOpenPopup += UIPopup_OnOpenPopup;
		UIPopup.OnClosePopup += UIPopup_OnClosePopup;
		UIPopup.OnAdd3DModel += UIPopup_OnAdd3DModel;
	}

	public static bool IsMetalAPI() { return m_bIsMetalAPI; }
	public static bool IsMetalDebug() { return m_bIsMetalDebug; }

	void UIPopup_OnClosePopup(UIPopup pPopup)
	{
		if (!IsMetalAPI() || !UIPopupManager.HasInstance()) return;
		// bLastFreePopup is reset to false on open or model add, so the restore runs when the
		// manager then reports a free popup.
		if (bLastFreePopup != UIPopupManager.GetInstance().IsFreePopup())
		{
			bLastFreePopup = true;
			BackShadowCast(pPopup.gameObject);
		}
	}
	
	void UIPopup_OnAdd3DModel(GameObject pObject)
	{
		if (!IsMetalAPI() || !UIPopupManager.HasInstance()) return;
		bLastFreePopup = false;
		RemoveShadowCast(pObject.transform.parent.gameObject);
	}

	void UIPopup_OnOpenPopup(UIPopup pPopup)
	{
		if (!IsMetalAPI() || !UIPopupManager.HasInstance()) return;
		bLastFreePopup = false;
	}

	void BackShadowCast(GameObject pRoot)
	{
		for (int a = 0; a < m_pShadowCasters.Count; a++)
		{
			m_pShadowCasters[a].castShadows = true;
		}
		// Clearing the list after restoring means each recorded renderer is turned back on only
		// once.
		m_pShadowCasters.Clear();
	}

	void RemoveShadowCast(GameObject pRoot)
	{
		Renderer[] lRenderes = pRoot.GetComponentsInChildren<Renderer>(true);
		for (int a = 0; a < lRenderes.Length; a++)
		{
			if (lRenderes[a].castShadows)
			{
				lRenderes[a].castShadows = false;
				m_pShadowCasters.Add(lRenderes[a]);
			}
		}
	}


	public static void SetQuality()
	{
		// MetalAPI
		if (!m_bIsMetalAPI) m_bIsMetalAPI = SystemInfo.graphicsDeviceVersion.StartsWith("Metal");

		// LOAD LEVELS AND SET 
		m_pQuality = new RenrenorQualitySettings(GameDataReader.GetQualitySettings());

		// The XML is reloaded on every call, but a level is applied only on the first. A stored
		// level (not -1) wins over auto detection.
		if (m_bStarted) return;
		m_bStarted = true;

		if (RenrenorQualitySettings.QualityLevel != -1)
		{
			MainteinStoredQuality();
			return;
		}
		
		// AUTO LEVEL
		m_pQuality.SetAutoQuality();
	}
	
	public static void SetQualityLevel(int iLevel)
	{
		if (m_pQuality == null) Debug.LogError("XML not loaded yet");

		RenrenorQualitySettings.QualityLevel = iLevel;
		m_pQuality.SetQualityLevel(iLevel);
	}
	
	private static void MainteinStoredQuality()
	{
		m_pQuality.SetQualityLevel(RenrenorQualitySettings.QualityLevel);
	}
}
