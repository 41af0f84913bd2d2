using UnityEngine;

/// <summary>
/// Plays one music at a time under the Music group's volume, fading between musics, out when
/// stopped or paused and in when resumed. A hidden object that survives level loads runs the fades.
/// </summary>
public class MusicPlayer : MonoBehaviour
{
	#region Fields

	protected static MusicPlayer	m_pInstance;

	protected AudioSource			m_pCurrent;
	protected AudioSource			m_pFadingOut;
	protected float					m_fFadingOutStart;

	/// <summary>Fade of the current music: from m_fFadeFrom to m_fFadeTo over m_fFadeDuration.</summary>
	protected float					m_fFade				= 1f;
	protected float					m_fFadeFrom			= 1f;
	protected float					m_fFadeTo			= 1f;
	protected float					m_fFadeDuration;
	protected float					m_fFadeElapsed;
	protected float					m_fFadeOutDuration;
	protected float					m_fFadeOutElapsed;

	protected bool					m_bStopAtFadeEnd;
	protected bool					m_bPauseAtFadeEnd;

	#endregion

	#region Instance

	protected static MusicPlayer GetInstance()
	{
		if (m_pInstance == null)
		{
			GameObject pObject = new GameObject("MusicPlayer");
			DontDestroyOnLoad(pObject);
			m_pInstance = pObject.AddComponent<MusicPlayer>();
		}
		return m_pInstance;
	}

	protected void OnDestroy()
	{
		if (m_pInstance == this)
			m_pInstance = null;
	}

	#endregion

	#region Public API

	/// <summary>
	/// Makes pSource the music: the one playing fades out over fFadeOut seconds while pSource
	/// starts at fStartTime seconds into its clip and fades in over fFadeIn seconds. Nothing
	/// changes when pSource is already the music and is playing.
	/// </summary>
	public static void TogglePlaySoundWithFade(AudioSource pSource, float fFadeOut, float fFadeIn, float fStartTime)
	{
		MusicPlayer pPlayer = GetInstance();
		if (pSource == null)
			return;
		if (pSource == pPlayer.m_pCurrent && pSource.isPlaying && !pPlayer.m_bStopAtFadeEnd && !pPlayer.m_bPauseAtFadeEnd)
			return;

		if (pPlayer.m_pFadingOut != null && pPlayer.m_pFadingOut != pSource)
			pPlayer.m_pFadingOut.Stop();
		pPlayer.m_pFadingOut = null;

		if (pPlayer.m_pCurrent != null && pPlayer.m_pCurrent != pSource)
		{
			if (fFadeOut > 0f && pPlayer.m_pCurrent.isPlaying)
			{
				pPlayer.m_pFadingOut		= pPlayer.m_pCurrent;
				pPlayer.m_fFadingOutStart	= pPlayer.m_fFade;
				pPlayer.m_fFadeOutDuration	= fFadeOut;
				pPlayer.m_fFadeOutElapsed	= 0f;
			}
			else
				pPlayer.m_pCurrent.Stop();
		}

		pPlayer.m_pCurrent = pSource;
		pSource.loop = true;
		pSource.time = fStartTime;
		pPlayer.StartFade(0f, 1f, fFadeIn);
		pSource.Play();
		pPlayer.ApplyVolume();
	}

	/// <summary>
	/// Fades the music out over fFade seconds and stops it.
	/// </summary>
	public static void StopSound(float fFade = 0f)
	{
		MusicPlayer pPlayer = GetInstance();
		if (pPlayer.m_pCurrent == null)
			return;

		pPlayer.StartFade(pPlayer.m_fFade, 0f, fFade);
		pPlayer.m_bStopAtFadeEnd = true;
		pPlayer.CheckFadeEnd();
	}

	/// <summary>
	/// Fades the music out over fFade seconds and pauses it.
	/// </summary>
	public static void Pause(float fFade = 0f)
	{
		MusicPlayer pPlayer = GetInstance();
		if (pPlayer.m_pCurrent == null)
			return;

		pPlayer.StartFade(pPlayer.m_fFade, 0f, fFade);
		pPlayer.m_bPauseAtFadeEnd = true;
		pPlayer.CheckFadeEnd();
	}

	/// <summary>
	/// Goes on with the paused music, fading it in over fFade seconds.
	/// </summary>
	public static void Resume(float fFade = 0f)
	{
		MusicPlayer pPlayer = GetInstance();
		if (pPlayer.m_pCurrent == null)
			return;

		pPlayer.m_bStopAtFadeEnd = false;
		pPlayer.m_bPauseAtFadeEnd = false;
		pPlayer.StartFade(pPlayer.m_fFade, 1f, fFade);
		if (!pPlayer.m_pCurrent.isPlaying)
			pPlayer.m_pCurrent.Play();
		pPlayer.ApplyVolume();
	}

	#endregion

	#region Fades

	protected void StartFade(float fFrom, float fTo, float fDuration)
	{
		m_bStopAtFadeEnd	= false;
		m_bPauseAtFadeEnd	= false;
		m_fFadeFrom			= fFrom;
		m_fFadeTo			= fTo;
		m_fFadeDuration		= fDuration;
		m_fFadeElapsed		= 0f;
		m_fFade				= fDuration > 0f ? fFrom : fTo;
	}

	protected void CheckFadeEnd()
	{
		if (m_fFadeElapsed < m_fFadeDuration || m_pCurrent == null)
			return;

		if (m_bStopAtFadeEnd)
			m_pCurrent.Stop();
		else if (m_bPauseAtFadeEnd)
			m_pCurrent.Pause();
		m_bStopAtFadeEnd	= false;
		m_bPauseAtFadeEnd	= false;
	}

	protected void ApplyVolume()
	{
		float fGroup = VelsaniaSound.GetGroupFactor(SOUND_GROUP.Music);
		if (m_pCurrent != null)
			m_pCurrent.volume = m_fFade * fGroup;
		if (m_pFadingOut != null)
			m_pFadingOut.volume = m_fFadingOutStart * (1f - m_fFadeOutElapsed / m_fFadeOutDuration) * fGroup;
	}

	/// <summary>
	/// Moves the fades on by the frame's time and follows the Music group's volume.
	/// </summary>
	protected void Update()
	{
		float fDelta = Time.unscaledDeltaTime;

		if (m_fFadeElapsed < m_fFadeDuration)
		{
			m_fFadeElapsed = Mathf.Min(m_fFadeElapsed + fDelta, m_fFadeDuration);
			m_fFade = Mathf.Lerp(m_fFadeFrom, m_fFadeTo, m_fFadeElapsed / m_fFadeDuration);
			CheckFadeEnd();
		}

		if (m_pFadingOut != null)
		{
			m_fFadeOutElapsed += fDelta;
			if (m_fFadeOutElapsed >= m_fFadeOutDuration)
			{
				m_pFadingOut.Stop();
				m_pFadingOut = null;
			}
		}

		ApplyVolume();
	}

	#endregion
}
