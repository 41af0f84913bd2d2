/*
 * Runs the loading screen: on Start it either plays a chain of splash sprites, fading each in and
 * out through the AnimateScreens coroutine, or fades straight to the last sprite. In both cases
 * OnShow then reveals the progress bar, a random tip, a spinning loader and the version label once
 * the last sprite is up. The field i is the shared cursor that Show advances, Hide fades from, and
 * OnShow and the tap handler test. Callers can swap the progress area for a scaling login button
 * and back, and Update watches multi-touch holds to fire an optional callback passed with that
 * button.
 */
using System.Collections;
using UnityEngine;


//Loading popup class, it has a lot of stuff because we didn't want another popup class (THIS CLASS IS NOT BASED ON SINGLETON)
public class LoadingGamePopup : BeltaroFullPopup
{
	[SerializeField]
	private SpriteText	m_lblGameVersion;
    #region player login
	[SerializeField]
	private GameObject m_BtnLogin;
    CommonDefs.SimpleCommand m_pOnClickLogin;
    bool m_bInputWasLocked;
    #endregion

    #region splash screens

    [SerializeField]
    private UISimpleSprite m_SplashImage;
    const string OBVOVIO_SPLASH_ATLAS = "Textures/GUI/Splash/Obvovio/GuiLoadGameBackground";
    const string Z2_SPLASH_ATLAS = "Textures/GUI/Splash/TALVAREN/GuiLoadGameBackground";
    const string DEFAULT_SPLASH_ATLAS = "";
    public UISimpleSprite CurrentSplash
    {
        get { return m_SplashImage; }
    }

    /// <summary>
    /// Skips the base animation and calls OnShow at once, so the loading widgets appear here only
    /// when i already sits on the last splash or splash is off; otherwise it only opens the skip
    /// window.
    /// </summary>
    protected override void DoShowAnimation()
    {
        OnShow(null);
    }
    protected override void DoHideAnimation()
    {
        OnHide(null);
    }

    protected override void OnClose()
    {
        base.OnClose();
    }

    protected override void OnHide(EZAnimation anim)
    {
        base.OnHide( anim );
    }

    #endregion

    #region SPLASH
    /// <summary>
    /// Splash sequence in display order; the last entry is the loading background, sized twice the
    /// screen height wide and never faded out by Hide.
    /// </summary>
    public UISimpleSprite[] m_spriteSplashScreen;
	public float DELAY_TIME;
	public float BLACK_SCREEN_TIME = 1.0f;
	public float SHOW_HIDE_TIME = 0.5f;
    private bool bCanSkip = false;
    public bool bUseSplash = true;
    private bool bCallOnFinish = false;
    private bool bCheatStarted = true;
    /// <summary>
    /// Index of the splash being shown: -1 before the first Show, then 0 up to Length, where Length
    /// means the sequence is over.
    /// </summary>
    public int i;
    /// <summary>
    /// Index last handed to Hide; starting at -2 keeps it unequal to i until the first Hide, which
    /// lets a tap skip the current splash.
    /// </summary>
    [SerializeField]
    private int LastHided;
    #endregion

    public BarInfoItem m_ProgressBar;
    public UIButton m_btnBackground;
    public PackedSprite m_circleLoading;
    public bool bCanStartGame;
    public TipSystem m_tipSystem;
    [SerializeField]
    private AudioSource		m_aLoadingTriggerSound;
    #region CHEAT CALL BACKS
    /// <summary>
    /// Multi-touch hold state read by Update: bToggler alternates each frame while two or more
    /// fingers are down, and iTouchCounter counts the frames it switched on.
    /// </summary>
    bool bToggler = false;
    int iTouchCounter = 0;
    CommonDefs.SimpleCommand m_pCheatCallback;
    #endregion
    protected override void Awake()
    {
        // 150 px wider and 300 px taller than the screen so the background covers the whole view.
        m_btnBackground.PixelSize = new Vector2(Screen.width + 150, Screen.height + 300);
        if (bUseSplash)
        {
            m_spriteSplashScreen[m_spriteSplashScreen.Length - 1].PixelSize = new Vector2(Screen.height * 2, Screen.height);
        }
        m_lblGameVersion.gameObject.SetActive(false);
        if (m_BtnLogin)
        {
            m_BtnLogin.SetActive(false);
        }
        base.Awake();
    }


	protected  override void Start()
	{
		base.Start();

        m_aLoadingTriggerSound.Play();
		
		m_ProgressBar.SetLabelInfo(string.Empty);
		foreach(UISimpleSprite spriteObj in m_spriteSplashScreen)
		{
			spriteObj.SetColorAlpha(0f);
		}
        // With i at -1 the first AnimateScreens pass uses zero waits, since it tests i before Show
        // increments it.
        i = -1;
        LastHided = -2;

        bCanSkip = false;
        bCallOnFinish = false;

        if (bUseSplash)
        {
            m_ProgressBar.gameObject.SetActive(false);
            m_tipSystem.gameObject.SetActive(false);

			StartCoroutine(AnimateScreens());
        }
        else
        {
			StartCoroutine(StartLoading());
        }
	}
    /// <summary>
    /// Used when splash is off: after half a second it fades in the last splash sprite, and its
    /// OnShow callback shows the loading widgets because bUseSplash is false.
    /// </summary>
    IEnumerator StartLoading()
    {
        yield return new WaitForSeconds(0.5f);
        m_spriteSplashScreen[m_spriteSplashScreen.Length - 1].PixelSize = new Vector2(Screen.height * 2, Screen.height);
        VelsaniaFade.Do(m_spriteSplashScreen[m_spriteSplashScreen.Length - 1], EZAnimation.ANIM_MODE.To, new Color(0f, 0f, 0f, 0f), new Color(0f, 0f, 0f, 1f),
                EZAnimation.expOut, 0.5f, 0.0f, OnShow, null, true);
    }
    public override void Open()
    {
        base.Open();
    }
	
	
	
	public void SetProgressStartGame(float fPerc)
	{
	}
	
	/// <summary>
	/// fCur 3 and fMax 10 show the label "3/10" and fill 0.3; with fMax 0, float division gives
	/// infinity or NaN instead of throwing.
	/// </summary>
	public void SetProgressUpdating(float fCur, float fMax)
	{
		m_ProgressBar.SetLabelValue(fCur + "/" + fMax);
		m_ProgressBar.SetProgressBarValue(fCur/fMax, false);
	}

#region SPLASH FUNCTIONS


	/// <summary>
	/// Plays one splash step: Show advances i and fades the sprite in, the first wait holds it,
	/// Hide fades it out, and the second wait leaves a black gap. With three sprites, sprite 0 is
	/// shown and hidden with no waits, sprites 1 and 2 each hold for DELAY_TIME, sprite 2 is never
	/// faded out, and a fourth pass moves i to 3 and stops.
	/// </summary>
	public IEnumerator AnimateScreens()
	{
        float fBlackScrTime;
        float fDelay;
        if (i == -1)
        {
            fBlackScrTime = fDelay = 0f;
        }
        else
        {
            fDelay = DELAY_TIME;
            fBlackScrTime = BLACK_SCREEN_TIME;
        }
		Show();
		yield return new WaitForSeconds(fDelay);

        // Taps can skip only until the hold ends; OnShow opens this window when the fade-in
        // finishes.
        bCanSkip = false;

		Hide();
		
		yield return new WaitForSeconds(fBlackScrTime);
        
        // Restarts itself while sprites remain; StopAllCoroutines first drops any other pending
        // pass, so only one chain advances i.
        if (i < m_spriteSplashScreen.Length )
        {
            StopAllCoroutines();
            StartCoroutine(AnimateScreens());
        }
	}
	
	
	public void Show()
	{
		i++;
        if (i < m_spriteSplashScreen.Length )
        {
            float fDelay;
            if (i == 0) { fDelay = 0.0f; }else{ fDelay = SHOW_HIDE_TIME;}
			// Compares by reference with the last entry: ordinary splashes fill the screen, and
			// the final one gets a 2:1 size based on screen height.
			if(m_spriteSplashScreen[i] != m_spriteSplashScreen[m_spriteSplashScreen.Length - 1])
			{
				m_spriteSplashScreen[i].PixelSize = new Vector2(Screen.width, Screen.height);
                VelsaniaFade.Do(m_spriteSplashScreen[i], EZAnimation.ANIM_MODE.To, new Color(0f, 0f, 0f, 0f), new Color(0f, 0f, 0f, 1f), EZAnimation.expOut, fDelay, 0.0f, OnShow, null, true);
            }
            else
			{
				m_spriteSplashScreen[i].PixelSize = new Vector2(Screen.height * 2, Screen.height);
                VelsaniaFade.Do(m_spriteSplashScreen[i], EZAnimation.ANIM_MODE.To, new Color(0f, 0f, 0f, 0f), new Color(0f, 0f, 0f, 1f), EZAnimation.expOut, fDelay, 0.0f, OnShow, null, true);
			}
		}
        else
        {
            StopAllCoroutines();
        }
	}
	
	/// <summary>
	/// Gathers every child SpriteRoot and SpriteText into the inherited m_pSpritesList, opens the
	/// popup and fades them all from alpha 0 to 1 over the hide duration; HideAnimation fades them
	/// back to 0 without opening.
	/// </summary>
	public void ShowAnimation()
	{
		m_pSpritesList.Clear();
		SpriteRoot[] vSpriteRootObjects = gameObject.GetComponentsInChildren<SpriteRoot>();
		SpriteText[] vSpriteTextObjects = gameObject.GetComponentsInChildren<SpriteText>();
		if( vSpriteRootObjects != null)
		{
			m_pSpritesList.AddRange(vSpriteRootObjects);
		}
		if(vSpriteTextObjects != null)
		{
			m_pSpritesList.AddRange(vSpriteTextObjects);
		}		
		Open();
        VelsaniaFade.DoAlpha(m_pSpritesList.ToArray(), EZAnimation.ANIM_MODE.To, 0f, 1f, EZAnimation.linear, GetHideAnimDur(), 0f, null, null);
	}
	
	public void HideAnimation()
	{
        m_pSpritesList.Clear();
        SpriteRoot[] vSpriteRootObjects = gameObject.GetComponentsInChildren<SpriteRoot>();
        SpriteText[] vSpriteTextObjects = gameObject.GetComponentsInChildren<SpriteText>();
        if (vSpriteRootObjects != null)
        {
            m_pSpritesList.AddRange(vSpriteRootObjects);
        }
        if (vSpriteTextObjects != null)
        {
            m_pSpritesList.AddRange(vSpriteTextObjects);
        }
        VelsaniaFade.DoAlpha(m_pSpritesList.ToArray(), EZAnimation.ANIM_MODE.To, 1f, 0f, EZAnimation.linear, GetHideAnimDur(), 0f, null, null);
			
	}
	
	/// <summary>
	/// Records i as hidden and fades that sprite out; when a tap set bCallOnFinish, the fade ends
	/// in OnHideSkip, which resumes the sequence, and the flag is cleared so later fades carry no
	/// callback.
	/// </summary>
	public void Hide()
	{
        LastHided = i;
        // The last sprite is excluded, so it stays on screen behind the loading widgets.
        if (i < m_spriteSplashScreen.Length - 1 )
        {
			float fDelay;
            if (i == 0) { fDelay = 0.0f; } else { fDelay = SHOW_HIDE_TIME; }
            if (bCallOnFinish)
            {
                VelsaniaFade.Do( m_spriteSplashScreen[i], EZAnimation.ANIM_MODE.To, new Color( 0f, 0f, 0f, 1f ), new Color( 0f, 0f, 0f, 0f ),
                    EZAnimation.expOut, SHOW_HIDE_TIME, 0.0f, OnHideSkip, null, true );
                bCallOnFinish = false;
            }
            else
            {
                VelsaniaFade.Do( m_spriteSplashScreen[i], EZAnimation.ANIM_MODE.To, new Color( 0f, 0f, 0f, 1f ), new Color(0f, 0f, 0f, 0f),
                    EZAnimation.expOut, SHOW_HIDE_TIME, 0.0f, null, null, true );
            }
        }
	}

    public void OnHideSkip(EZAnimation anim)
    {
        StartCoroutine(AnimateScreens());
    }

    /// <summary>
    /// Fade-in callback: on the last sprite, or with splash off, it shows the progress area with
    /// its bar hidden, a random tip, the looping loader and the version, and sets bCanStartGame; on
    /// earlier sprites it only allows skipping.
    /// </summary>
    public void OnShow( EZAnimation anim )
    {
        if (i == m_spriteSplashScreen.Length - 1 || !bUseSplash)
        {
            bCanStartGame = true;
            m_ProgressBar.gameObject.SetActive(true);
            m_ProgressBar.GetProgressBar().gameObject.SetActive(false);
            m_tipSystem.gameObject.SetActive(true);
            m_tipSystem.ShowRandomTip();
            m_circleLoading.gameObject.SetActive(true);
            m_circleLoading.PlayAnim("Loading");
            ShowGameVersion();
            return;
        }
        else
        {
            bCanSkip = true;
        }
    }

    /// <summary>
    /// On a mouse press or a single new touch, cuts the current splash short by stopping the timed
    /// chain and fading the sprite out with OnHideSkip, which restarts AnimateScreens for the next
    /// sprite.
    /// </summary>
    private void OnClickSkip()
    {
        if (Input.GetMouseButtonDown(0) ||
            (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began))
        {
            Debug.Log("OnClickScreen");
            // Skips only a sprite not yet hidden, inside the array, whose fade-in has finished
            // while its hold still runs.
            if (LastHided != i && i < m_spriteSplashScreen.Length && bCanSkip)
            {
                StopAllCoroutines();
                bCallOnFinish = true;
                Hide();
            }
        }
    }

    #endregion


    /// <summary>
    /// Destroys the referenced components, not their GameObjects, and then clears the references.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        // This loop's i is a local that shadows the field i.
        for (int i = m_spriteSplashScreen.Length - 1; i >= 0; i--)
        {
            Destroy(m_spriteSplashScreen[i]);
            m_spriteSplashScreen[i] = null;
        }
        Destroy(m_circleLoading);
        Destroy(m_btnBackground);
        Destroy(m_ProgressBar);
        Destroy(m_tipSystem);

        m_spriteSplashScreen = null;
        m_circleLoading = null;
        m_btnBackground = null;
        m_ProgressBar = null;
        m_tipSystem = null;
    }

    protected void ShowGameVersion()
	{
		m_lblGameVersion.Text = WebServiceScript.GetInstance().VersionInfo;
		m_lblGameVersion.gameObject.SetActive(true);
	}


    #region PLAYER LOGIN
    /// <summary>
    /// Hides the progress bar and tip and pops the login button in from near-zero scale with a 0.5
    /// s bounce; the cheat callback is stored even when there is no button.
    /// </summary>
    public void ShowLoginButton(CommonDefs.SimpleCommand pOnClick, CommonDefs.SimpleCommand pCheatCallback=null)
    {
        m_pOnClickLogin = pOnClick;
        if (m_BtnLogin)
        {
            // Remembers the lock so that CloseLoginButton can restore it once the button no longer
            // needs input.
            m_bInputWasLocked = UIManager.instance.IsInputLocked();
            UIManager.instance.UnlockInput();

            m_ProgressBar.gameObject.SetActive(false);
            m_tipSystem.gameObject.SetActive(false);
                      
            m_BtnLogin.SetActive(true);
            m_BtnLogin.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
            AnimateScale.Do(m_BtnLogin, EZAnimation.ANIM_MODE.To, new Vector3(0.001f, 0.001f, 0.001f), Vector3.one, EZAnimation.bounceOut, 0.5f, 0.0f, null, null);
        }

        m_pCheatCallback = pCheatCallback;
    }

    /// <summary>
    /// Restores the recorded input lock and drops the click callback; a visible button shrinks away
    /// first, and only then are the button hidden and the progress bar and tip brought back.
    /// </summary>
    public void CloseLoginButton()
    {
        if (m_bInputWasLocked)
        {
            UIManager.instance.LockInput();
        }
        m_pOnClickLogin = null;
        if (m_BtnLogin)
        {
            if (m_BtnLogin.activeInHierarchy)
            {
                m_BtnLogin.SetActive(true);
                AnimateScale.Do(m_BtnLogin, EZAnimation.ANIM_MODE.To, Vector3.one, new Vector3(0.001f, 0.001f, 0.001f), EZAnimation.bounceIn, 0.5f, 0.0f, null,
                    delegate(EZAnimation anim)
                    {
                        m_BtnLogin.SetActive(false);
                        m_ProgressBar.gameObject.SetActive(true);
                        m_tipSystem.gameObject.SetActive(true);
                    });
            }
        }
    }

    public void OnClickLoginButton()
	{
        if (m_pOnClickLogin != null)
		{
            m_pOnClickLogin();
        }
    }
    #endregion

    /// <summary>
    /// Counts touches not in their Began phase. While two or more stay down, bToggler flips each
    /// frame, so iTouchCounter rises every second frame, and from the sixth rise on each rise calls
    /// the cheat callback. Lifting every finger resets the count, while one finger keeps it but
    /// clears bToggler.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        int numTouches = 0;
        foreach (Touch touch in Input.touches)
        {
            if (touch.phase != TouchPhase.Began)
            {
                numTouches++;
            }
        }
        if (numTouches > 0)
        {
            if (!bCheatStarted)
            {
                bCheatStarted = true;
            }
            if ( numTouches > 1 && !bToggler)
            {
                bToggler = true;
                iTouchCounter++;
                if (iTouchCounter > 5 && m_pCheatCallback != null)
                {
                    m_pCheatCallback();                    
                }
            }
            else
            {
                bToggler = false;
            }
        }
        else
        {
            iTouchCounter = 0;
        }
    }
}
