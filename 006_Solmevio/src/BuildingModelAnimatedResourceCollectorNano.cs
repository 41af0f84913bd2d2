/*
 * Animates up to three parts of the building while idle. Part 0 moves along local Z with
 * ping-pong, part 1 rolls between -7 and 10 degrees on Y with ping-pong, and part 2 keeps turning
 * on Z. Animators sit in an array indexed like m_vAnimatedPart, created in Start or on the first
 * PlayIdle. Stop halts and clears each slot. GetTop, GetHorse and GetDrill return parts 0, 1 and 2
 * when the array is long enough, and null otherwise.
 */
using UnityEngine;

public class BuildingModelAnimatedResourceCollectorNano : BuildingModelAnimated
{
	[HideInInspector]
	[SerializeField]
	protected Transform[] m_vAnimatedPart;
	
	protected EZAnimation[] m_vAnimators = null;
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
					// An animator is stopped only when it is running and IsSameSubject matches the
					// part at the same index. The slot is cleared in both cases.
					if (m_vAnimators[i].IsSameSubject(m_vAnimatedPart[i].gameObject) && m_vAnimators[i].running)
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
		// The base duration is 30/144, about 0.208 seconds, and is then divided by the time scale.
		// At scale 2 it is about 0.104 seconds.
		float fHorseAnimDuration = 30 / 144.0f;
		fHorseAnimDuration /= GetTimeScale();

		// Indices 0, 1 and 2 are read without a length check, so m_vAnimatedPart must hold at
		// least three entries. Null entries are simply skipped.
		tPart = m_vAnimatedPart[0];
		if (tPart != null)
		{
			// Up down
			m_vAnimators[0] = AnimatePosition.Do(tPart.gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.zero, new Vector3(0,0,-0.2f), EZAnimation.linear, -fHorseAnimDuration, 0, null, null);
			m_vAnimators[0].pingPong = true;
		}
		
		tPart = m_vAnimatedPart[1];
		if (tPart != null)
		{
			// Roll
			m_vAnimators[1] = AnimateRotation.Do(tPart.gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(0, -7f, 0), new Vector3(0, 10f, 0), EZAnimation.linear, -fHorseAnimDuration, 0, null, null);
			m_vAnimators[1].pingPong = true;
		}
		
		tPart = m_vAnimatedPart[2];
		if (tPart != null)
		{
			// The drill uses a By rotation whose step of 36 degrees is multiplied by the time
			// scale, and its duration is the fixed timestep. So a faster time scale turns it
			// further per step instead of shortening a duration, as the other two parts do.
			m_vAnimators[2] = AnimateRotationEuler.Do(tPart.gameObject, EZAnimation.ANIM_MODE.By, new Vector3(0, 0, 36f * GetTimeScale()), EZAnimation.linear, -Time.fixedDeltaTime, 0, null, null);
			m_vAnimators[2].pingPong = false;
		}
	}
	
	protected void InitAnimatorArray()
	{
		// The array is created only once, so its length stays at the part count seen on the first
		// call.
		if (m_vAnimators == null)
			m_vAnimators = new EZAnimation[m_vAnimatedPart.Length];
	}
	
	// ============================================================================================================================
	// PUBLIC METHODS =============================================================================================================
	
	public Transform GetTop()
	{
		if (m_vAnimatedPart != null && m_vAnimatedPart.Length > 0)
			return m_vAnimatedPart[0];
		return null;
	}

	public Transform GetHorse()
	{
		if (m_vAnimatedPart != null && m_vAnimatedPart.Length > 1)
			return m_vAnimatedPart[1];
		return null;
	}

	public Transform GetDrill()
	{
		if (m_vAnimatedPart != null && m_vAnimatedPart.Length > 2)
			return m_vAnimatedPart[2];
		return null;
	}
}
