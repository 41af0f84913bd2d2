/*
 * Switches one material of the building mesh between two shader keyword sets on a timer while the
 * idle animation runs. PlayIdle creates the timer once, with a delay of 0.5 seconds divided by the
 * animation time scale, and applies the on keyword. Update then flips the flag and reapplies the
 * keywords each time the timer fires. Stop discards the timer and applies the off keyword. The
 * pillar transforms are only stored and handed out.
 */
using UnityEngine;
using System;

public class BuildingModelAnimatedDefensorFactory : BuildingModelAnimated
{
	[SerializeField]
	protected Transform[] m_vPillars;
	
	// --- Colorize Shader Index ---
	[HideInInspector]
	[SerializeField]
	protected int m_iShaderIndex = 0;
	// --- Colorize Shader Index ---
	
	protected VelsaniaTimingChecker m_pTimer = null;
	/// <summary>
	/// Holds which keyword set was applied last; Update inverts it and passes the new value in the
	/// same expression.
	/// </summary>
	protected bool m_bIsNewUv = false;
	/// <summary>
	/// These arrays are assigned whole to the material, so each toggle replaces the material's
	/// entire keyword list rather than adding one keyword.
	/// </summary>
	private string[] p_mShaderKey_TEST_ON = new string[] { "TEST_ON" };
	private string[] p_mShaderKey_TEST_OFF = new string[] { "TEST_OFF" };

	// ============================================================================================================================
	// UNITY METHODS ==============================================================================================================

	protected void Update()
	{
		if (m_pTimer != null && m_pTimer.MayEndFrame())
			SetNewUv(m_bIsNewUv = !m_bIsNewUv);
	}

	// ============================================================================================================================
	// PROTECTED METHODS ==========================================================================================================

	protected override void PlayIdle()
	{
		base.PlayIdle();

		// The null check stops repeated idle calls from restarting the timer, and only Stop clears
		// it. Example: with a time scale of 2 the delay becomes 0.25 seconds.
		if (m_pTimer == null)
		{
			m_pTimer = new VelsaniaTimingChecker(10);
			float fUvAnimDelay = 0.5f;
			fUvAnimDelay /= GetTimeScale();
			m_pTimer.SetDelayRate(fUvAnimDelay);
			SetNewUv(true);
			m_bIsNewUv = true;
		}
	}

	public override void Stop()
	{
		base.Stop();
		// With the timer cleared, Update stops toggling, and the keyword is then forced back to
		// the off set.
		m_pTimer = null;
		SetNewUv(false);
	}
	
	// --- Colorize Shader Index ---
	protected Material GetMaterial()
	{
		// The material is looked up once from the renderer's materials at m_iShaderIndex and then
		// cached. A negative index leaves it null, and SetNewUv then does nothing.
		if (m_pMaterial == null && m_iShaderIndex >= 0)
			m_pMaterial = GetComponent<MeshFilter>().renderer.materials[m_iShaderIndex];
		
		return m_pMaterial;
	}
	// --- Colorize Shader Index ---

	protected void SetNewUv(bool bNewUv)
	{
		if (GetMaterial() == null)
			return;
		if (bNewUv)
			GetMaterial().shaderKeywords = p_mShaderKey_TEST_ON;
		else
			GetMaterial().shaderKeywords = p_mShaderKey_TEST_OFF;
	}
	
	// ============================================================================================================================
	// PUBLIC METHODS =============================================================================================================
	
	public bool HasPillar()
	{
		return true;
	}

	public Transform[] GetPillars()
	{
		return m_vPillars;
	}
}
