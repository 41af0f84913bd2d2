// Stand-in for the Fast Shadows asset (`FS_ShadowManager`, `FS_ShadowSimple`, `FS_ShadowManagerMesh`).
// A renderer is not rebuilt: the shadows draw nothing; the manager and the shadows hold what is set
// (registered shadows, static state, size, material, and which shadow meshes are shown).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Keeps the registered shadows and the shown/hidden state of the shadow meshes by name.</summary>
public class FS_ShadowManager : MonoBehaviour
{
	private static FS_ShadowManager m_pManager;

	private List<FS_ShadowSimple> m_lShadows = new List<FS_ShadowSimple>();
	private HashSet<string> m_lHidden = new HashSet<string>();

	/// <summary>The manager (created on a new GameObject the first time).</summary>
	public static FS_ShadowManager Manager()
	{
		if (m_pManager == null)
		{
			m_pManager = new GameObject("FS_ShadowManager").AddComponent<FS_ShadowManager>();
		}
		return m_pManager;
	}

	internal void RegisterShadow(FS_ShadowSimple pShadow)
	{
		if (!m_lShadows.Contains(pShadow))
		{
			m_lShadows.Add(pShadow);
		}
	}

	internal void RemoveShadow(FS_ShadowSimple pShadow)
	{
		m_lShadows.Remove(pShadow);
	}

	/// <summary>Forgets every registered shadow.</summary>
	public void Clear()
	{
		m_lShadows.Clear();
	}

	/// <summary>Shows the shadow mesh of that name.</summary>
	public void ShowShadow(string sMeshName)
	{
		m_lHidden.Remove(sMeshName);
	}

	/// <summary>Hides the shadow mesh of that name.</summary>
	public void HideShadow(string sMeshName)
	{
		m_lHidden.Add(sMeshName);
	}

	/// <summary>Shows the shadow mesh of that name, then hides it after fTime seconds.</summary>
	public void BlinkShadowMesh(string sMeshName, float fTime)
	{
		ShowShadow(sMeshName);
		StartCoroutine(HideAfter(sMeshName, fTime));
	}

	private IEnumerator HideAfter(string sMeshName, float fTime)
	{
		yield return new WaitForSeconds(fTime);
		HideShadow(sMeshName);
	}
}

/// <summary>A simple blob shadow under an object.</summary>
public class FS_ShadowSimple : MonoBehaviour
{
	/// <summary>Half the shadow's width (world units).</summary>
	public float girth = 1f;

	public Material shadowMaterial;

	private bool m_bIsStatic;

	/// <summary>Whether the shadow is baked into the static mesh (does not follow the object).</summary>
	public bool isStatic
	{
		get { return m_bIsStatic; }
	}

	public void Register()
	{
		FS_ShadowManager.Manager().RegisterShadow(this);
	}

	public void Remove()
	{
		FS_ShadowManager.Manager().RemoveShadow(this);
	}

	public void SetStatic(bool bStatic)
	{
		m_bIsStatic = bStatic;
	}

	/// <summary>Sets the static state after the given seconds.</summary>
	public void SetStaticInSeconds(float fSeconds, bool bStatic)
	{
		StartCoroutine(SetStaticLater(fSeconds, bStatic));
	}

	private IEnumerator SetStaticLater(float fSeconds, bool bStatic)
	{
		yield return new WaitForSeconds(fSeconds);
		SetStatic(bStatic);
	}
}

/// <summary>A combined shadow mesh (named "ShadowMesh…" after its material).</summary>
public class FS_ShadowManagerMesh : MonoBehaviour
{
}
