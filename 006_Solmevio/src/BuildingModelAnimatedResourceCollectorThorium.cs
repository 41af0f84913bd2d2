/*
 * Animates two pistons while idle. Piston 0 moves along local Y with a cubic-in ease and
 * ping-pong, over a distance chosen by the building level. Piston 1 turns from 0 to 180 degrees on
 * Y without ping-pong. Animators are kept per index, created in Start or PlayIdle, and stopped and
 * cleared in Stop.
 */
using UnityEngine;

public class BuildingModelAnimatedResourceCollectorThorium : BuildingModelAnimated
{
	[SerializeField]
	[HideInInspector]
	protected Transform[] m_vAnimatedPiston;
	
	protected EZAnimation[] m_vAnimators = null;
	/// <summary>
	/// Holds the travel of piston 0 along Y for each building level. The array is indexed directly
	/// by GetBuildingLevel(), so with ten entries the level must lie between 0 and 9.
	/// </summary>
	public readonly float [] m_fPistonSize = new float[]{-4.3f,-4,-4.62f,-3.5f,-3.9f,-3,-4.1f,-4.7f,-5.2f,-5.2f};
	// ============================================================================================================================
	// UNITY METHODS ==============================================================================================================
	
	public override void Start()
	{
		base.Start();
		InitAnimatorArray();
	}
	
	public override void Stop()
	{
		base.Stop();
		if (m_vAnimators != null)
		{
			for (int i = 0; i < m_vAnimators.Length; i++)
			{
				if (m_vAnimators[i] != null)
				{
					if (m_vAnimators[i].IsSameSubject(m_vAnimatedPiston[i].gameObject) && m_vAnimators[i].running)
						m_vAnimators[i].Stop();
					m_vAnimators[i] = null;
				}
			}
		}
	}
	
	protected override void PlayIdle()
	{
		base.PlayIdle();
		
		InitAnimatorArray();
		
		Transform tPart;

		float fPistonDuration = 1f;
		float fPistonRotationDuration = 0.625f;
		
		// The base durations are 1 and 0.625 seconds, each divided by the time scale. At scale 2
		// they become 0.5 and 0.3125 seconds.
		fPistonDuration /= GetTimeScale();
		fPistonRotationDuration /= GetTimeScale();

		// Both indices 0 and 1 are read without a length check, so m_vAnimatedPiston needs at
		// least two entries.
		tPart = m_vAnimatedPiston[0];
		if (tPart != null)
		{
			// Up down / Low speed at first then fast down
			m_vAnimators[0] = AnimatePosition.Do(m_vAnimatedPiston[0].gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.zero, new Vector3(0, m_fPistonSize[GetBuildingLevel()], 0), EZAnimation.cubicIn, -fPistonDuration, 0, null, null);
			m_vAnimators[0].pingPong = true;
		}

		tPart = m_vAnimatedPiston[1];
		if (tPart != null)
		{
			// Rotation
			m_vAnimators[1] = AnimateRotation.Do(m_vAnimatedPiston[1].gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(0, 0, 0), new Vector3(0, 180f, 0), EZAnimation.linear, -fPistonRotationDuration, 0, null, null);
			m_vAnimators[1].pingPong = false;
		}
	}
	
	protected void InitAnimatorArray()
	{
		if (m_vAnimators == null)
			m_vAnimators = new EZAnimation[m_vAnimatedPiston.Length];
	}
	
	//============================================================================================================================
	// PUBLIC METHODS ==============================================================================================================
	
	public Transform[] GetPistons()
	{
		return m_vAnimatedPiston;
	}
}
