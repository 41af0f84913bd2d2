/*
 * Shows a hero's level-up screen: the spawned 3D hero model plays a level-up animation, and the
 * screen shows the new level, the cash reward and the skill points. A caller first calls
 * Open(HeroType), which records the hero before the base class wakes the popup, and then calls
 * SetLevelDifference, which computes the rewards for that hero. While the popup is awake the
 * camera is locked and music is paused. Going to sleep credits the stored cash, restores the menu
 * and music, and clears the per-show state. Closing can also queue the hero in the heroes hall and
 * a rate-me prompt, and the share button posts a screenshot to Facebook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static RenrenorDirect;

public class HeroLevelUpPopup : BeltaroFullPopup
{
	[SerializeField] private SpriteText m_lblSkillPoints;
	[SerializeField] private SpriteText m_lblRewards;
	[SerializeField] private SpriteText m_lblLevel;
	[SerializeField] private SpriteText m_lblHeroName;
	
	[SerializeField] private Transform m_pHeroSpawnWayPoint;
	[SerializeField] private ParticleSystem m_particleLevelUpFX;

    [SerializeField]
    protected UIContainer m_pRewardsContainer;

	/// <summary>
	/// Model spawned from the hero's GUI pool and parented under m_pHeroSpawnWayPoint; null when
	/// the pool gave nothing or after OnSleep.
	/// </summary>
	private GameObject m_pHeroInstance = null;
    protected HeroType m_eHeroType;
    /// <summary>
    /// Single-element array holding the GUI model pool of m_eHeroType, filled in Open(HeroType).
    /// </summary>
    protected SpawnPool[] m_vPools;
    /// <summary>
    /// Cash computed by SetLevelDifference; it is only added to the player in OnSleep and then
    /// reset to zero.
    /// </summary>
    private int m_iRewardValue = 0;
    /// <summary>
    /// Number of levels gained in this show; read by the rate-me checks and reported to
    /// EventsHelper in OnSleep.
    /// </summary>
    private int m_iLevelUpDiff = 0;

    [SerializeField]
    private UIButton m_btnContinue;

    [SerializeField]
    private UIButton m_btnShare;

    [SerializeField]
    protected FindMatchBoostedEffect m_pEffect = null;

	public HeroLevelUpPopup(){}

	public void SetLevel(int iLevel)
	{
		m_lblLevel.Text = DorvenexUtility.ToLevelFormat(iLevel);
	}
	
	public void SetReward(int iTotalReward)
	{
		m_lblRewards.Text = UtilityScript.ThousandFormat(iTotalReward, false);
	}

	public void SetSkillReward(int iSkillPoints)
    {
        // Replaces the <Value> token of the localized text with the count.
        m_lblSkillPoints.Text = Lokaki.GetText("SkillPointsText").Replace("<Value>",iSkillPoints.ToString());;
    }

    protected override void Start()
    {
        base.Start();
        // The share button is shown only while a Facebook session is valid and no tutorial is
        // running.
        this.SetShareActived(RenrenorFacebook.IsSessionValid() && !Tutorial.IsRunning());
    }

    /// <summary>
    /// Must come before the base Open, because OnWake reads m_eHeroType to spawn the model and set
    /// the name label.
    /// </summary>
    public void Open(HeroType eHeroType)
    {
    	m_eHeroType = eHeroType;
        m_vPools = new SpawnPool[1];
        m_vPools[0] = DorvenexUtility.GetHeroesGUIModelPool(m_eHeroType);
    	Open();
    }

    override protected void Awake()
    {
        base.Awake();
    }

    override protected void OnWake()
    {
        base.OnWake();

        InstantiateHero();
        m_lblHeroName.Text = DorvenexUtility.HeroTypeToString(m_eHeroType);

        // Unlocked again in OnSleep.
        GameWorld.GetInstance().GetMainCamera().m_bLockCameraPosition = true;

        if (m_pEffect != null)
        {
            m_pEffect.SetBoosted(m_eHeroType, true, true);
        }
    }

	override protected void AfterWake()
	{
		base.AfterWake();

		// Paired with MusicPlayer.Resume in OnClose.
		MusicPlayer.Pause(0.3f);

        VelsaniaAudioList.GetInstance().Play("Screen_LevelUp");
        if (m_pRewardsContainer != null)
        {
            m_pRewardsContainer.UpdatePosition();
        }
	}

    public override bool Close()
    {
        OfferTriggerEvents.OnHeroLevelUp();
        return base.Close();
    }

    override protected void OnDestroy()
    {
        base.OnDestroy();
    }

    override protected void OnClose()
    {
        base.OnClose();
        MusicPlayer.Resume();
    }

    override protected void OnSleep()
    {
        base.OnSleep();
        if (WebServiceHandler.HasInstance() && WebServiceHandler.GetInstance().m_ServerDefs != null
            && WebServiceHandler.GetInstance().m_ServerDefs.IsHideMenuOnLevelUp())
        {
            ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
            if (pMenu != null)
            {
                pMenu.gameObject.SetActive(true);
            }
        }
        GameWorld.GetInstance().GetMainCamera().m_bLockCameraPosition = false;

        TutorialFirstSteps.Finish(new string[] { "Victory_WaitLevelUpPopup" });

        EventsHelper.OnHeroLevelUp(m_eHeroType, m_iLevelUpDiff);



        DorvenexUtility.PlayBGM("ManagementBGM");

        // The reward is credited here on sleep rather than when computed, and the field is cleared
        // below so that a later show does not credit it again.
        Player.GetInstance().GetData().AddCash(m_iRewardValue);

        m_pHeroInstance = null;
        Player.GetInstance().SetHeroInfoBattle(null);

        m_iRewardValue = 0;
        m_iLevelUpDiff = 0;
    }

    override protected void DoShowAnimation()
    {
        base.DoShowAnimation();
        Vector3 vPos = transform.localPosition;

        // Starts at zero scale so the popup grows in while it drops 10 units down to its resting
        // position; OnShow fires when the position animation finishes.
        transform.localScale = Vector3.zero;

        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, vPos + new Vector3(0f, 10f), vPos, new EZAnimation.Interpolator(EZAnimation.backOut), 0.6f, 0.0f, null, OnShow);
        AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.zero, Vector3.one , new EZAnimation.Interpolator(EZAnimation.linear), 0.0f, 0.25f, null, null);
    }

    override protected void DoHideAnimation()
    {
        // The hide animation is handed to the Scheduler rather than started directly in this call.
        Scheduler.Execute(new CommonDefs.SimpleCommand(_DoHideAnimation));
    }

    private void _DoHideAnimation()
    {
        Vector3 vPos = transform.localPosition;

        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, vPos, vPos + new Vector3(0f, 10f), new EZAnimation.Interpolator(EZAnimation.backIn), 0.6f, 0.0f, null, OnHide);
        // Shrinks to a tiny non-zero scale while the popup rises 10 units; OnHide fires when the
        // movement completes.
        AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.one, new Vector3(0.0001f, 0.000001f, 0.000001f), new EZAnimation.Interpolator(EZAnimation.linear), 0.0f, 0.2f, null, null);
    }

    /// <summary>
    /// Uses m_eHeroType, so call it after Open(HeroType). Example: going from level 3 to level 5
    /// gives a difference of 2, so the cash is the reward for level 5 plus the reward for level 4,
    /// and the skill points are 2. A difference of zero or less skips the loop and gives zero for
    /// both.
    /// </summary>
    public void SetLevelDifference(int iPrevLevel, int iCurLevel)
    {
    	int iLevelDiff = iCurLevel - iPrevLevel;
        
    	int iRewardTotal = 0;
        int iSkillTotal = 0;
        for (int i = 0; i < iLevelDiff; ++i)
		{
        	iRewardTotal += GameDataReader.GetLevelUplReward(m_eHeroType, (iCurLevel - i));
            iSkillTotal++;
		}
        
        m_iRewardValue = iRewardTotal;
        
		SetReward(iRewardTotal);
        SetSkillReward(iSkillTotal);

        m_iLevelUpDiff = iLevelDiff;
    }

    private void InstantiateHero()
    {
    	// The old model is cleared by despawning everything in the pool, not only the tracked
    	// instance.
    	SpawnPool pPool = DorvenexUtility.GetHeroesGUIModelPool(m_eHeroType);

		if (m_pHeroInstance != null)
		{
			if(pPool != null)
				pPool.DespawnAll();
			m_pHeroInstance = null;
		}
		
		if (pPool != null)
		{
			m_pHeroInstance = pPool.Spawn(Vector3.zero);
		}
        
		if (m_pHeroInstance)
		{
			Transform pHero = m_pHeroInstance.transform;
			pHero.parent = m_pHeroSpawnWayPoint;
			pHero.localPosition = Vector3.zero;
			// The model is scaled 12 times and turned 180 degrees on Y, under the waypoint.
			pHero.localScale = new Vector3(12.0f,12.0f,12.0f);
			pHero.localEulerAngles = new Vector3(0.0f,180.0f,0.0f);
			
			// Stopping by name first means a re-spawn restarts the animation sequence instead of
			// running two copies.
			StopCoroutine("_DoLoopAnim");
			StartCoroutine("_DoLoopAnim");

			OnAdd3DModelRoot(m_pHeroInstance.gameObject);
		}

        // Runs even when no model was spawned, with a null instance.
        this.UpdateHeroSkin();
	}

    protected void UpdateHeroSkin()
    {
        SingletonClass<UnitsSkinManager>.GetInstance().UpdateHeroSkin(m_eHeroType, m_pHeroInstance);
    }

    IEnumerator _DoLoopAnim()
	{
		// Waits one frame before touching the model, and quits if the model has been cleared by
		// then.
		yield return null;
		
		if (m_pHeroInstance == null) // My current instance is not up to date
		{
			yield break;         // Stop Coroutine
		}
		
		Animation pAnim = m_pHeroInstance.GetComponentInChildren<Animation>();
		// Plays one full Idle cycle, then LevelUp, then queues a crossfade back to Idle. The model
		// must have an Animation component with an Idle clip.
		float fWaitTime = pAnim.GetClip("Idle").length;
		
		pAnim.Play("Idle");
		yield return new WaitForSeconds(fWaitTime);
		pAnim.Play("LevelUp", PlayMode.StopSameLayer);
		pAnim.CrossFadeQueued("Idle");
	}

    override protected void OnClickCloseButton()
    {

        // The delegate runs once the close is done: it queues this hero in the heroes hall popup,
        // if that popup exists, and may queue the rate-me prompt unless the player has already
        // answered it.
        CloseAndDoSomething(delegate()
        {
            HeroesHallPopup pPopup = UIPopupManager.GetPopup<HeroesHallPopup>();
            if (pPopup != null)
            {
                pPopup.Queue(m_eHeroType);
            }

            if(this.HasToShowRateMePopup() && !DorvenexGameSaver.HasRatedMe())
            {
                this.PrepareToShowRateMePopup();
            }
        });

        base.OnClickCloseButton();
    }

    private void OnShareClick()
    {
        // The screenshot is taken before reauthorizing, so it shows the popup as it is now. The
        // button stays disabled while the request is pending.
        Facebook.TakeScreenshotNow();
        Facebook.ReauthorizeSharPermission(this.OnAuthorize);
        this.SetShareEnabled(false);
    }

    public void OnAuthorize(bool bSuccess)
    {
        if (bSuccess)
        {
            // POSTING LEVEL UP IN TIMELINE
            StartCoroutine(Helpers.WaitAction(0.5f, delegate()
            {
                // After half a second, the <Hero> and <Level> tokens are filled in from the labels
                // already shown.
                string sFinalMessage = Lokaki.GetText("LevelUpFacebookShareMessage").Replace("<Hero>", m_lblHeroName.text).Replace("<Level>", m_lblLevel.text);
                Facebook.ShareScreenshot(sFinalMessage, "Level Up Popup", OnShareComplete);
            }));
        }
        else
        {
            // The button is only re-enabled when authorization fails; after a successful share it
            // stays disabled.
            this.SetShareEnabled(true);
        }
    }

    public void OnShareComplete(string sShareID)
    {
        this.SetShareEnabled(false);
    }

    /// <summary>
    /// Changes only the button's control state; SetShareActived below shows or hides the whole
    /// button.
    /// </summary>
    public void SetShareEnabled(bool bEnabled)
    {
        if (m_btnShare)
        {
            m_btnShare.SetControlState(bEnabled ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED);
        }
    }

    public void SetShareActived(bool bEnabled)
    {
        if (m_btnShare)
        {
            m_btnShare.gameObject.SetActive(bEnabled);
        }
    }

    /// <summary>
    /// Decides whether this level-up crosses a multiple of the server threshold N. Heroes whose
    /// formatted level is at least N are counted. If none are, the answer is false. If exactly one
    /// is, and the current hero is at least N, it passes when level % N is less than the levels
    /// just gained. Example: N = 5, level 11, gained 2 gives 11 % 5 = 1, which is less than 2, so
    /// true. Every other case falls back to the summed raw levels.
    /// </summary>
    private bool HasToShowRateMePopup()
    {
        if (Player.GetInstance().GetHeroData() == null)
        {
            return false;
        }

        int iCountHeroIsntTheFirst = 0;
        int iTotalLevelUp = 0;
        int iNecessaryTimes = WebServiceHandler.GetInstance().m_ServerDefs.GetLevelUpTimesToShowRateme();
        HeroType[] eAllHeroes = Player.GetInstance().GetHeroData().GetAllHeroesAvailable(false);

        for (int j = 0; j < eAllHeroes.Length; j++)
        {
            iTotalLevelUp += Player.GetInstance().GetHeroData().GetHeroInfo(eAllHeroes[j]).GetLevel();
            // The level is formatted to text and parsed back to an integer before the comparison,
            // while the running total adds the raw level.
            int level = System.Convert.ToInt32(DorvenexUtility.ToLevelFormat(Player.GetInstance().GetHeroData().GetHeroInfo(eAllHeroes[j]).GetLevel()));
            if (level >= iNecessaryTimes)
            {
                iCountHeroIsntTheFirst++;
            }
        }

        if (iCountHeroIsntTheFirst > 0)
        {
            if (iCountHeroIsntTheFirst == 1)
            {
                HeroInfo pCurrentHero = Player.GetInstance().GetHeroInfo();
                int currentHero = System.Convert.ToInt32(DorvenexUtility.ToLevelFormat(pCurrentHero.GetLevel()));
                if (currentHero >= iNecessaryTimes)
                {
                    if (currentHero % iNecessaryTimes < m_iLevelUpDiff)
                    {
                        return true;
                    }
                    else
                    {
                        return this.HasLeveledUpNecessaryTimes(iTotalLevelUp, iNecessaryTimes);
                    }
                }
                else
                {
                    return this.HasLeveledUpNecessaryTimes(iTotalLevelUp, iNecessaryTimes);
                }
            }
            else
            {
                return this.HasLeveledUpNecessaryTimes(iTotalLevelUp, iNecessaryTimes);
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Needs at least 2N total levels, then checks whether a multiple of N was crossed. Example: N
    /// = 5, total 21, gained 2 gives 21 % 5 = 1, so true; a total of 23 gives 3, so false.
    /// </summary>
    private bool HasLeveledUpNecessaryTimes(int iTotalLevelUp, int iNecessaryTimes)
    {
        if (iTotalLevelUp >= 2 * iNecessaryTimes)
        {
            int remainder = iTotalLevelUp % iNecessaryTimes;
            if (remainder < m_iLevelUpDiff)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    private void PrepareToShowRateMePopup()
    {
        // Queues a GenericPopup; ShowRateMePopup fills it in when its turn comes.
        GenericPopup pPopup = GenericPopup.SpawnForQueue(this.ShowRateMePopup);
    }

    private void ShowRateMePopup(UIPopup popup)
    {
        if (popup != null)
        {
            if (popup is GenericPopup)
            {
                GenericPopup pPopup = (GenericPopup) popup;
                string sTitle = Lokaki.GetText("RateMePopupTitle");
                string sInfo = Lokaki.GetText("RateMePopupInfo");
                string sYesText = Lokaki.GetText("YesText");
                string sNotNowText = Lokaki.GetText("NotNow");
                string sNoText = Lokaki.GetText("NoText");
                
                // The Yes and No buttons map to OnClickRateMe and OnClickNever, and a third button
                // maps to OnClickNotNow.
                pPopup.ShowYesCancel(sTitle, sInfo, this.OnClickRateMe, this.OnClickNever, sYesText, sNoText, 0f);
                pPopup.ActivateThirdOptionButton(sNotNowText, this.OnClickNotNow);
            }
            else
            {
                // A popup that is not a GenericPopup is opened as it is, without the rate-me text.
                popup.Open();
            }
        }
    }

    private void OnClickRateMe()
    {
        Debug.Log("[HeroLevelUpPopup] Rate me button clicked!");
        // Marking the game as rated stops the prompt from being queued again from
        // OnClickCloseButton.
        DorvenexGameSaver.SetHasRatedMe(true);
        AnalyticsManager.LogEventWithParam("[UI] a. Tap button distribution", "Rate me conversion", "accept");
		Application.OpenURL(WebServiceHandler.GetInstance().m_ServerDefs.GetGameUrl());
		EventsHelper.OnUITapped("Rate-me","RateMe");
    }

    private void OnClickNotNow()
    {
        Debug.Log("[HeroLevelUpPopup] Not now button clicked!");
        // Leaves the flag false, so a later level-up can prompt again.
        DorvenexGameSaver.SetHasRatedMe(false);
        AnalyticsManager.LogEventWithParam("[UI] a. Tap button distribution", "Rate me conversion", "not now");
		EventsHelper.OnUITapped("Rate-me","Not Now");
    }

    private void OnClickNever()
    {
        Debug.Log("[HeroLevelUpPopup] Never button clicked!");
        // Sets the same flag as rating, so the prompt is never queued again, but no store page
        // opens.
        DorvenexGameSaver.SetHasRatedMe(true);
        AnalyticsManager.LogEventWithParam("[UI] a. Tap button distribution", "Rate me conversion", "never");
		EventsHelper.OnUITapped("Rate-me","Never");
    }
}
