using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Volume and on/off of each SOUND_GROUP, kept through GameSaver, and playing of audio sources
/// under their group's volume. A source's own volume when first played is its base volume; it
/// plays at base volume × the group's volume × the master volume (0 while either is off), and
/// follows later changes of those settings.
/// </summary>
public class VelsaniaSound
{
	#region Fields

	protected static VelsaniaSound				m_pInstance;

	protected Dictionary<SOUND_GROUP, float>	m_dVolume		= new Dictionary<SOUND_GROUP, float>();
	protected Dictionary<SOUND_GROUP, bool>		m_dEnabled		= new Dictionary<SOUND_GROUP, bool>();
	protected Dictionary<AudioSource, float>	m_dBaseVolume	= new Dictionary<AudioSource, float>();
	protected Dictionary<AudioSource, SOUND_GROUP>	m_dSourceGroup	= new Dictionary<AudioSource, SOUND_GROUP>();

	#endregion

	#region Instance

	protected static VelsaniaSound GetInstance()
	{
		if (m_pInstance == null)
			m_pInstance = new VelsaniaSound();
		return m_pInstance;
	}

	/// <summary>
	/// Forgets the sources played so far and the settings read; they are read again when needed.
	/// </summary>
	public static void ClearInstance()
	{
		m_pInstance = null;
	}

	#endregion

	#region Settings

	public static float GetSoundGroupVolume(SOUND_GROUP eGroup)
	{
		VelsaniaSound pSound = GetInstance();
		float fVolume;
		if (!pSound.m_dVolume.TryGetValue(eGroup, out fVolume))
		{
			fVolume = GameSaver.GetSoundGroupVolume(eGroup, 1f);
			pSound.m_dVolume[eGroup] = fVolume;
		}
		return fVolume;
	}

	public static void SetSoundGroupVolume(SOUND_GROUP eGroup, float fVolume)
	{
		GetInstance().m_dVolume[eGroup] = fVolume;
		GameSaver.SetSoundGroupVolume(eGroup, fVolume);
		GetInstance().UpdateSources();
	}

	public static bool IsSoundGroupEnabled(SOUND_GROUP eGroup)
	{
		VelsaniaSound pSound = GetInstance();
		bool bEnabled;
		if (!pSound.m_dEnabled.TryGetValue(eGroup, out bEnabled))
		{
			bEnabled = GameSaver.IsSoundGroupEnabled(eGroup, true);
			pSound.m_dEnabled[eGroup] = bEnabled;
		}
		return bEnabled;
	}

	public static void SetSoundGroupEnabled(SOUND_GROUP eGroup, bool bEnabled)
	{
		GetInstance().m_dEnabled[eGroup] = bEnabled;
		GameSaver.SetSoundGroupEnabled(eGroup, bEnabled);
		GetInstance().UpdateSources();
	}

	/// <summary>
	/// The factor a sound of this group plays at: the group's volume times the master volume, 0
	/// while either is off.
	/// </summary>
	public static float GetGroupFactor(SOUND_GROUP eGroup)
	{
		if (!IsSoundGroupEnabled(SOUND_GROUP.Master))
			return 0f;

		float fFactor = GetSoundGroupVolume(SOUND_GROUP.Master);
		if (eGroup != SOUND_GROUP.Master && eGroup != SOUND_GROUP.SOUND_GROUP_ALL)
		{
			if (!IsSoundGroupEnabled(eGroup))
				return 0f;
			fFactor *= GetSoundGroupVolume(eGroup);
		}
		return fFactor;
	}

	#endregion

	#region Play

	/// <summary>
	/// Plays pSource now under eGroup's volume; bOneShot plays its clip once over whatever the
	/// source is playing.
	/// </summary>
	public static void Play(AudioSource pSource, SOUND_GROUP eGroup, bool bOneShot)
	{
		if (pSource == null)
			return;

		GetInstance().Track(pSource, eGroup);
		if (bOneShot)
			pSource.PlayOneShot(pSource.clip);
		else
			pSource.Play();
	}

	/// <summary>
	/// Plays pSource after fDelay seconds under eGroup's volume.
	/// </summary>
	public static void Play(AudioSource pSource, SOUND_GROUP eGroup, float fDelay)
	{
		if (pSource == null)
			return;

		GetInstance().Track(pSource, eGroup);
		if (fDelay > 0f)
		{
			Scheduler.Execute(delegate()
			{
				if (pSource != null)
					pSource.Play();
			}, fDelay);
		}
		else
			pSource.Play();
	}

	protected void Track(AudioSource pSource, SOUND_GROUP eGroup)
	{
		if (!m_dBaseVolume.ContainsKey(pSource))
			m_dBaseVolume[pSource] = pSource.volume;
		m_dSourceGroup[pSource] = eGroup;
		pSource.volume = m_dBaseVolume[pSource] * GetGroupFactor(eGroup);
	}

	protected void UpdateSources()
	{
		List<AudioSource> vSources = new List<AudioSource>(m_dSourceGroup.Keys);
		foreach (AudioSource pSource in vSources)
		{
			if (pSource == null)
			{
				m_dSourceGroup.Remove(pSource);
				m_dBaseVolume.Remove(pSource);
				continue;
			}
			pSource.volume = m_dBaseVolume[pSource] * GetGroupFactor(m_dSourceGroup[pSource]);
		}
	}

	#endregion
}
