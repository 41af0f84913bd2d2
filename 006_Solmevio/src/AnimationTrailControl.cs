using UnityEngine;

/// <summary>
/// The weapon trails of a unit's model: the trails under the animated object draw only while one
/// of the m_vTrailAnimations plays (the unit calls OnAnimate with each animation it starts).
/// </summary>
public class AnimationTrailControl : MonoBehaviour
{
	/// <summary>
	/// The animations that draw the trails (the attacks).
	/// </summary>
	[SerializeField]
	protected string[] m_vTrailAnimations = new string[0];

	protected TrailRenderer[] m_vTrails = new TrailRenderer[0];

	/// <summary>
	/// Finds the trails under the object that plays the animations; they start off.
	/// </summary>
	public void Init(GameObject pAnimationObject)
	{
		if (pAnimationObject == null)
		{
			return;
		}

		m_vTrails = pAnimationObject.GetComponentsInChildren<TrailRenderer>(true);
		SetTrailsEnabled(false);
	}

	public void OnAnimate(string sAnimationName)
	{
		bool bEnabled = false;
		for (int i = 0; i < m_vTrailAnimations.Length; ++i)
		{
			if (m_vTrailAnimations[i] == sAnimationName)
			{
				bEnabled = true;
				break;
			}
		}
		SetTrailsEnabled(bEnabled);
	}

	protected void SetTrailsEnabled(bool bEnabled)
	{
		for (int i = 0; i < m_vTrails.Length; ++i)
		{
			if (m_vTrails[i] != null)
			{
				m_vTrails[i].enabled = bEnabled;
			}
		}
	}
}
