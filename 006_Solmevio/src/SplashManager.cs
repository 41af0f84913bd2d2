/*
 * Shows a series of logos one after another. Each logo fades in for 0.5 s, stays for
 * m_fVisibleDuration seconds, then fades out. The fade-in callback starts the waiting coroutine,
 * which starts the fade-out. The fade-out callback moves to the next logo, or calls Stop after the
 * last one. With the default 3 s, each logo takes 4 s.
 */
using UnityEngine;
using System.Collections;

public class SplashManager : MonoBehaviour {

	private const float FADE_DURATION = 0.5f;
	
	[SerializeField]		private UITiledSprite m_imgBackground;
	[SerializeField]		private UISimpleSprite[] m_lLogos;
	
	[SerializeField]		private float m_fVisibleDuration = 3.0f;
	
	private int m_iCurrentLogoIndex;
	
	private bool m_bIsPlaying;
	private CommonDefs.SimpleCommand m_callbackOnFinishSplash;
	

	void Awake()
	{
		m_bIsPlaying = false;
		// Logos start fully transparent so that only the fades reveal them.
		TurnAllLogosTransparent();
	}
	
	
	public void Play(CommonDefs.SimpleCommand OnFinishSplash = null)
	{
		m_callbackOnFinishSplash = OnFinishSplash;
		m_bIsPlaying = true;
		m_iCurrentLogoIndex = 0;
		// With no logos, Stop runs at once, so the finish callback fires at once.
		if (m_lLogos.Length > 0)
		{
			FadeInCurrentLogoAnim();
		}
		else
		{
			Stop();
		}
	}
	
	public void Stop()
	{
		m_bIsPlaying = false;
		// The callback is cleared after it runs, so it fires only once per Play. A second Stop
		// does nothing.
		if(m_callbackOnFinishSplash != null)
		{
			m_callbackOnFinishSplash();
			m_callbackOnFinishSplash = null;
		}
	}
	
	public void ChangeBackgroundColor(Color color)
	{
		m_imgBackground.SetColor(color);
	}
	
	
	#region IsPlaying (public)
	
	public bool IsPlaying
	{
		get{return m_bIsPlaying;}
	}
	
	#endregion
	#region TurnAllLogosTransparent (private)
	
	private void TurnAllLogosTransparent()
	{
		for (int i = 0; i < m_lLogos.Length; ++i)
		{
			m_lLogos[i].SetColorAlpha(0);
		}
	}
	
	#endregion
	#region FadeInCurrentLogoAnim (private)
	
	private void FadeInCurrentLogoAnim()
	{
		VelsaniaFade.Do(m_lLogos[m_iCurrentLogoIndex], EZAnimation.ANIM_MODE.FromTo, new Color(0, 0, 0, 0), new Color(0, 0, 0, 1), new EZAnimation.Interpolator(EZAnimation.expOut), SplashManager.FADE_DURATION, 0, null, OnFadeInCurrentLogo);
	}
	
	private void OnFadeInCurrentLogo(EZAnimation anim)
	{
		// The coroutine is started by its method name.
		StartCoroutine("ShowCurrentLogo");
	}
	
	private IEnumerator ShowCurrentLogo()
	{
		yield return new WaitForSeconds(m_fVisibleDuration);
		
		FadeOutCurrentLogoAnim();
		
	}
	
	#endregion
	#region FadeOutCurrentLogoAnim (private)
	
	private void FadeOutCurrentLogoAnim()
	{
		VelsaniaFade.Do(m_lLogos[m_iCurrentLogoIndex], EZAnimation.ANIM_MODE.FromTo, new Color(0, 0, 0, 1), new Color(0, 0, 0, 0), new EZAnimation.Interpolator(EZAnimation.expOut), SplashManager.FADE_DURATION, 0, null, OnFadeOutCurrentLogo);
	}
	
	private void OnFadeOutCurrentLogo(EZAnimation anim)
	{
		m_iCurrentLogoIndex++;
		// With 3 logos, after the logo at index 2 fades out the index becomes 3, and Stop ends the
		// splash.
		if ( m_iCurrentLogoIndex >= m_lLogos.Length)
		{
			Stop();
		}
		else
		{
			FadeInCurrentLogoAnim();
		}
	}
	
	#endregion
}
