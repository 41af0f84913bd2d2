/*
 * Swings the antenna back and forth on its local Z axis between +25 and -25 degrees while the idle
 * animation runs. Stop halts that swing and resets the antenna's rotation.
 */
using UnityEngine;

public class BuildingModelAnimatedResearchCenter : BuildingModelAnimated
{
	[SerializeField]
	[HideInInspector]
	protected Transform m_tAntenna = null;
	
	protected EZAnimation m_pAntennaAnimator = null;
	
	// ============================================================================================================================
	// UNITY METHODS ==============================================================================================================
	
	public override void Stop()
	{
		base.Stop();
		if (m_pAntennaAnimator != null)
		{
			// The animator is stopped only while it is running and IsSameSubject matches the
			// antenna's GameObject. In that case the antenna is snapped back to identity rotation.
			// The reference is dropped either way.
			if (m_pAntennaAnimator.IsSameSubject(m_tAntenna.gameObject) && m_pAntennaAnimator.running)
			{
				m_pAntennaAnimator.Stop();
				m_tAntenna.localRotation = Quaternion.identity;
			}
			m_pAntennaAnimator = null;
		}
	}

	protected override void PlayIdle()
	{
		base.PlayIdle();
		
		float fAnimDuration = 0.5f;
		// Example: at a time scale of 2 the 0.5 second swing takes 0.25 seconds.
		fAnimDuration /= GetTimeScale();

		m_pAntennaAnimator = AnimateRotation.Do(m_tAntenna.gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(0, 0, 25), new Vector3(0, 0, -25), EZAnimation.linear, -fAnimDuration, 0, null, null);
		m_pAntennaAnimator.pingPong = true;
	}
	
	public Transform GetAntenna()
	{
		return m_tAntenna;
	}
}
