/*
 * Base summary popup that shows the rewards earned after a mission and the follow-up buttons for
 * continue, replay, retry and share. Awake hides the event badges and removes the retry and share
 * buttons when the publisher or server settings rule them out. It also sets those fields to null,
 * so every later call skips those buttons. Start then decides which buttons are visible from the
 * tutorial, game mode, recorder and Facebook session state. Callers push amounts through the Set*
 * methods, spawn a 3D hero model under a waypoint, and fade the spent army list in or out. Sharing
 * runs as a chain: OnClickShare asks for permission, OnAuthorize shares after a delay, and
 * OnShareComplete ends it.
 */
using UnityEngine;

public abstract class SummaryPopup : DorvenexPopupBase
{
	[SerializeField] protected SpriteText m_labelEarnedThorium = null;
	[SerializeField] protected SpriteText m_labelEarnedNano = null;
	[SerializeField] protected SpriteText m_labelEarnedTrophy = null;
	[SerializeField] protected SpriteText m_labelEarnedExperience = null;
	[SerializeField] protected SpriteText m_labelEarnedEventPoints = null;
	[SerializeField] protected UIButton m_buttonContinue = null;
	[SerializeField] protected UIButton m_buttonWatchReplay = null;
	[SerializeField] protected UIButton m_buttonRetry = null;
	[SerializeField] protected UIButton m_buttonShare = null;
	[SerializeField] protected EventBonusBadge m_pThoriumEventBadge = null;
	[SerializeField] protected EventBonusBadge m_pOilEventBadge = null;
	[SerializeField] protected EventBonusBadge m_pExpEventBadge = null;

	[SerializeField] protected Transform m_waypointHeroSpawn = null;
	[SerializeField] protected GameObject m_gEventPointsBox = null;

	/// <summary>
	/// Spent army list, kept hidden on wake and by SetSpentArmyData until SetSpentArmyVisible shows
	/// it.
	/// </summary>
	[SerializeField] protected WelcomeScreenArmyScrollList m_pWelcomeScreenArmyScrollList = null;
	protected GameObject m_pHeroInstance = null;
	/// <summary>
	/// Hero type from the last InstantiateHero call, read by UpdateHeroSkin, including its delayed
	/// call.
	/// </summary>
	protected HeroType m_eHeroType;

	protected override void Awake()
	{
		base.Awake();

		// Badges start hidden; only the Activate*BannerEvent methods show them, for example
		// SetExperience when an experience bonus applies.
		this.DeactivateThoriumBannerEvent();
		this.DeactivateOilBannerEvent();
		this.DeactivateExpBannerEvent();

		this.SetEventPointsBoxVisible( GameModeChanger.IsBossEvent() );

		// Hiding and then nulling the field matters: SetRetryButtonVisible in Start and
		// SetButtonsEnabled skip null buttons, so the button cannot be shown again.
		if (this.m_buttonRetry != null && RenrenorConfigReader.GetPublisher() == Defs.Publisher_e.TREXMT)
		{
			this.m_buttonRetry.gameObject.SetActive(false);
			this.m_buttonRetry = null;
		}

		// When the server defs are missing the button is kept; it is only removed when they are
		// present and report Facebook as off.
		if (this.m_buttonShare)
		{
			// Hide share button if Facebook is off on serverdefs.
			if (WebServiceHandler.GetInstance().m_ServerDefs != null 
				&& !WebServiceHandler.GetInstance().m_ServerDefs.IsFacebookEnabledEnabled())
			{
				this.m_buttonShare.gameObject.SetActive(false);
				this.m_buttonShare = null;
			}
		}
	}

	protected override void Start()
	{
		base.Start();

		// This tutorial check is not final, because the recorder check below can still hide the
		// button.
		if (Tutorial.IsRunning())
		{
			this.DeactivateWatchReplayButton();
		}
		else
		{
			this.ActivateWatchReplayButton();
		}

		// Retry is only shown for single-player missions outside boss events; a button removed in
		// Awake stays hidden.
		this.SetRetryButtonVisible( ( !GameModeChanger.IsBossEvent() && GameModeChanger.IsSinglePlayer() ) );


		// Hides replay when no recorder exists or it cannot record, overriding the activation
		// above.
		if (RenrenorDirect.Everyplay == null || !RenrenorEveryplay.CanRecord())
		{
			this.DeactivateWatchReplayButton();
		}

		this.SetShareButtonActive(RenrenorFacebook.IsSessionValid() && !Tutorial.IsRunning());
	}
	
	protected override void OnWake()
	{
		base.OnWake();

		// Hidden on each wake; SetSpentArmyVisible shows it again later.
		if (this.m_pWelcomeScreenArmyScrollList != null)
		{
			this.m_pWelcomeScreenArmyScrollList.gameObject.SetActive(false);
		}
	}

	protected override void AfterWake()
	{
		base.AfterWake();
	}

	protected override void OnClose()
	{
		base.OnClose();
	}

	protected override void OnSleep()
	{
		base.OnSleep();
	}

	/// <summary>
	/// Back input and the close button both route to OnClickContinue, which in this class only
	/// plays the click sound.
	/// </summary>
	protected override void OnInputBack()
	{
		this.OnClickContinue();
	}

	protected override bool IsBackInputEnabled()
	{
		// Back is always allowed while no loading screen shows; otherwise the base class decides.
		if (LoadingScreen.IsShowing() == false)
		{
			return true;
		}
		return base.IsBackInputEnabled();
	}

	protected virtual void OnClickWatchReplay()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		RenrenorDirect.Everyplay.PlayLastRecording();
	}

	protected virtual void OnClickContinue()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
	}

	protected void OnClickRetry()
	{
		// Reloads the level of the current mission; with no mission info the click does nothing,
		// not even the sound.
		MissionInfo mission = Player.GetInstance().GetMissionInfo();

		if (mission != null)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");

			int iLevel = mission.GetLevel();
			GameModeChanger.GetInstance().LoadMission(iLevel);
			Debug.Log("#TodoFlurry: OnClickRetry");
		}
	}

	protected virtual void OnClickShare()
	{
		// Returns before the sound plays, so with Facebook disabled the click gives no feedback.
		if (RenrenorFacebook.IsEnable() == false)
		{
			// Facebook must be enabled.
			return;
		}

		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		RenrenorDirect.Facebook.TakeScreenshotNow();
		// OnAuthorize receives the permission result, and the button is disabled meanwhile so
		// repeated clicks cannot start another request.
		RenrenorDirect.Facebook.ReauthorizeSharPermission(OnAuthorize);
		SetShareEnabled(false);
	}

	public void OnAuthorize(bool bSuccess)
	{
		// On success the share runs 0.5 seconds later with a localized message and OnShareComplete
		// as its callback; on failure the button is enabled again for another try.
		if (bSuccess)
		{
			this.StartCoroutine(Helpers.WaitAction(0.5f, () =>
			{
				string sMessage = Lokaki.GetText(1254);
				RenrenorDirect.Facebook.ShareScreenshot(sMessage, "Summary Popup", OnShareComplete, string.Empty);
			}));
		}
		else
		{
			SetShareEnabled(true);
		}
	}

	public void OnShareComplete(string sShareID)
	{
		// The button stays disabled after a finished share; only a failed authorization enables it
		// again.
		SetShareEnabled(false);
	}

	/// <summary>
	/// Each Set* label method skips a missing label and shows the amount in thousands format.
	/// </summary>
	public void SetThorium(int iAmount)
	{
		if (this.m_labelEarnedThorium != null)
		{
			m_labelEarnedThorium.Text = UtilityScript.ThousandFormat(iAmount);
		}
	}

	public void SetNano(int iAmount)
	{
		if (this.m_labelEarnedNano != null)
		{
			m_labelEarnedNano.Text = UtilityScript.ThousandFormat(iAmount);
		}
	}

	public virtual void SetTrophy(int iAmount)
	{
		if (this.m_labelEarnedTrophy != null)
		{
			m_labelEarnedTrophy.Text = UtilityScript.ThousandFormat(iAmount);
		}
	}	

	public void SetExperience(int iAmount)
	{
		// Calculate event bonus.
		float fFactor = DorvenexUtility.GetTotalExpFactor();
		// For example, a factor of 1.5 with 200 earned gives an event amount of 300 and a bonus of
		// 100, so the badge shows 200 plus 100 and the label shows 300. A factor of 1 or less
		// leaves the badge hidden and shows the raw amount.
		if(fFactor > 1.0f)
		{
			int iEventAmount = Mathf.RoundToInt(fFactor * iAmount);
			int iEventBonusAmount = iEventAmount - iAmount;
			this.ActivateExpBannerEvent(iAmount, iEventBonusAmount);

			if (this.m_labelEarnedExperience != null)
			{
				m_labelEarnedExperience.Text = UtilityScript.ThousandFormat(Mathf.RoundToInt(iEventAmount));
			}
		}
		else
		{
			if (this.m_labelEarnedExperience != null)
			{
				m_labelEarnedExperience.Text = UtilityScript.ThousandFormat(iAmount);
			}
		}
	}

	public void SetEventPoints(int iAmount)
	{
		if(this.m_labelEarnedEventPoints != null)
		{
			m_labelEarnedEventPoints.Text = UtilityScript.ThousandFormat(iAmount);
		}
	}

	protected void SetRetryButtonVisible(bool bVisible)
	{
		if (this.m_buttonRetry != null)
		{
			this.m_buttonRetry.gameObject.SetActive(bVisible);
		}
	}

	protected void ActivateWatchReplayButton()
	{
		this.SetReplayButtonActive(true);
	}

	public void DeactivateWatchReplayButton()
	{
		this.SetReplayButtonActive(false);
	}

	public void EnableWatchReplayButton()
	{
		this.SetReplayButtonEnabled(true);
	}

	public void DisableWatchReplayButton()
	{
		this.SetReplayButtonEnabled(false);
	}

	/// <summary>
	/// Active shows or hides the whole button, while SetReplayButtonEnabled keeps it visible and
	/// switches it between the normal and disabled states.
	/// </summary>
	public void SetReplayButtonActive(bool bAtive)
	{
		if (this.m_buttonWatchReplay == null)
		{
			return;
		}
		if (bAtive)
		{
			this.m_buttonWatchReplay.gameObject.SetActive(true);
		}
		else
		{
			this.m_buttonWatchReplay.gameObject.SetActive(false);
		}
	}

	public void SetReplayButtonEnabled(bool bEnabled)
	{
		if (this.m_buttonWatchReplay == null)
		{
			return;
		}
		if (bEnabled)
		{
			this.m_buttonWatchReplay.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		}
		else
		{
			this.m_buttonWatchReplay.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
	}

	public void ActiveShareButton()
	{
		this.SetShareButtonActive(true);
	}

	/// <summary>
	/// As with the replay pair, Active toggles visibility, while SetShareEnabled only switches the
	/// control state.
	/// </summary>
	public void SetShareButtonActive(bool bEnabled)
	{
		if(m_buttonShare)
		{
			m_buttonShare.gameObject.SetActive(bEnabled);
		}
	}

	public void SetShareEnabled(bool bEnabled)
	{
		if(m_buttonShare)
		{
			m_buttonShare.SetControlState((bEnabled == true) ? UIButton.CONTROL_STATE.NORMAL : 
				UIButton.CONTROL_STATE.DISABLED);
		}
	}

	/// <summary>
	/// The type is stored first because UpdateHeroSkin reads it. An existing instance is cleared by
	/// despawning everything in the given hero type's pool before a new model is spawned.
	/// </summary>
	protected virtual void InstantiateHero(HeroType eHero)
	{
		this.m_eHeroType = eHero;
		
		SpawnPool pHeroPool = DorvenexUtility.GetHeroesGUIModelPool(eHero);
		
		if(this.m_pHeroInstance != null)
		{
			if(pHeroPool != null)
			{
				pHeroPool.DespawnAll();
			}			
			this.m_pHeroInstance = null;
		}

		if(pHeroPool != null)
		{
			this.m_pHeroInstance = pHeroPool.Spawn(Vector3.zero, null);
		}			
			
		if(this.m_pHeroInstance != null)
		{
			// The model is parented to the waypoint, reset to unit scale at the local origin, and
			// finally turned 180 degrees about Y.
			this.m_pHeroInstance.transform.parent = this.m_waypointHeroSpawn;
			this.m_pHeroInstance.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			this.m_pHeroInstance.transform.localScale = Vector3.one;
			this.m_pHeroInstance.transform.localPosition = Vector3.zero;
			this.m_pHeroInstance.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
			
			if(eHero == HeroType.HERO_StanceChanger)
			{
				this.UpdateHeroStance();
			}
			
			Animation pAnimation = this.m_pHeroInstance.GetComponentInChildren<Animation>();
			if(pAnimation != null)
			{
				// Stance changer models supply their own idle clip through GetModelIdle.
				pAnimation.Play(this.GetModelIdle());
			}

			this.OnAdd3DModelRoot(this.m_pHeroInstance);
		}

		// The skin is applied now and again 0.1 seconds later; Invoke finds the method by its name
		// string, so renaming UpdateHeroSkin breaks the delayed call.
		this.Invoke("UpdateHeroSkin", 0.1f);
		this.UpdateHeroSkin();
	}
	
	protected void UpdateHeroStance()
	{
	}

	protected void UpdateHeroSkin()
	{
		UnitsSkinManager.GetInstance().UpdateHeroSkin(this.m_eHeroType, this.m_pHeroInstance);
	}
	
	/// <summary>
	/// Plays the given clip and queues the idle clip, so the model returns to idle afterward.
	/// </summary>
	protected void PlayHeroAnimation(string sAnimName)
	{
		Animation pAnimation = this.m_pHeroInstance.GetComponentInChildren<Animation>();
		if (pAnimation != null)
		{
			pAnimation.Play(sAnimName);
			pAnimation.PlayQueued(this.GetModelIdle());
		}
	}

	protected string GetModelIdle()
	{
		// Falls back to Idle when there is no instance or the instance has no StanceChangerModel
		// on its root object.
		string sAnimIdle = "Idle";
		if (this.m_pHeroInstance != null)
		{
			StanceChangerModel pModel = this.m_pHeroInstance.GetComponent<StanceChangerModel>();
			if(pModel != null)
			{
				sAnimIdle = pModel.GetAnimationIdle();
			}
		}
		return sAnimIdle;
	}

	/// <summary>
	/// Shows the badge with its title, bonus icon, base amount and bonus amount, and does nothing
	/// when the badge is not assigned.
	/// </summary>
	public void ActivateThoriumBannerEvent(int iAmount, int iBonusAmount)
	{
		if (this.m_pThoriumEventBadge != null)
		{
			this.m_pThoriumEventBadge.Activate();
			this.m_pThoriumEventBadge.SetTitle(Lokaki.GetText(25));
			this.m_pThoriumEventBadge.SetBonusImage(EventBonusBadge.BONUS_TYPE.THORIUM);
			this.m_pThoriumEventBadge.SetValue(iAmount);
			this.m_pThoriumEventBadge.SetBonusValue(iBonusAmount);
		}
	}

	protected void DeactivateThoriumBannerEvent()
	{
		if (this.m_pThoriumEventBadge != null)
		{
			this.m_pThoriumEventBadge.Deactivate();
		}
	}

	public void ActivateOilBannerEvent(int iAmount, int iBonusAmount)
	{
		if (this.m_pOilEventBadge != null)
		{
			this.m_pOilEventBadge.Activate();
			this.m_pOilEventBadge.SetTitle(Lokaki.GetText(26));
			this.m_pOilEventBadge.SetBonusImage(EventBonusBadge.BONUS_TYPE.OIL);
			this.m_pOilEventBadge.SetValue(iAmount);
			this.m_pOilEventBadge.SetBonusValue(iBonusAmount);
		}
	}

	protected void DeactivateOilBannerEvent()
	{
		if (this.m_pOilEventBadge != null)
		{
			this.m_pOilEventBadge.Deactivate();
		}
	}

	public void ActivateExpBannerEvent(int iAmount, int iBonusAmount)
	{
		if(this.m_pExpEventBadge != null)
		{
			this.m_pExpEventBadge.Activate();
			this.m_pExpEventBadge.SetTitle(Lokaki.GetText(871));
			this.m_pExpEventBadge.SetBonusImage(EventBonusBadge.BONUS_TYPE.EXP);
			this.m_pExpEventBadge.SetValue(iAmount);
			this.m_pExpEventBadge.SetBonusValue(iBonusAmount);
		}
	}

	protected void DeactivateExpBannerEvent()
	{
		if (this.m_pExpEventBadge != null)
		{
			this.m_pExpEventBadge.Deactivate();
		}
	}


	protected void SetEventPointsBoxVisible(bool bVisible)
	{
		if (this.m_gEventPointsBox != null)
		{
			this.m_gEventPointsBox.SetActive(bVisible);
		}
	}	

	protected override void OnClickCloseButton()
	{
		this.OnClickContinue();
	}

	/// <summary>
	/// Buttons nulled in Awake are skipped through Unity's object null check.
	/// </summary>
	public override void SetButtonsEnabled(bool bEnabled)
	{
		base.SetButtonsEnabled(bEnabled);
		
		if (this.m_buttonContinue)
		{
			this.m_buttonContinue.SetControlEnabled(bEnabled);
		}
		if (this.m_buttonWatchReplay)
		{
			this.m_buttonWatchReplay.SetControlEnabled(bEnabled);
		}
		if (this.m_buttonRetry)
		{
			this.m_buttonRetry.SetControlEnabled(bEnabled);
		}
		if (this.m_buttonShare)
		{
			this.m_buttonShare.SetControlEnabled(bEnabled);
		}
	}

	/// <summary>
	/// Sets the list data but keeps the list hidden; SetSpentArmyVisible reveals it.
	/// </summary>
	public void SetSpentArmyData(ArmyData pArmyData)
	{
		if (this.m_pWelcomeScreenArmyScrollList != null)
		{
			this.m_pWelcomeScreenArmyScrollList.SetArmyData(pArmyData);
			this.m_pWelcomeScreenArmyScrollList.gameObject.SetActive(false);
		}
	}

	public void SetSpentArmyVisible(bool bVisible, bool bAnimate)
	{
		if(this.m_pWelcomeScreenArmyScrollList == null)
		{
			return;
		}

		// An empty list is forced hidden without animation, whatever the caller asked for.
		if(this.m_pWelcomeScreenArmyScrollList.IsEmpty())
		{
			bVisible = false;
			bAnimate = false;
		}

		if(bAnimate)
		{
			// Includes inactive children, so the sprites are found even while the list is hidden.
			Component[] aComponents = this.m_pWelcomeScreenArmyScrollList.GetComponentsInChildren(typeof(IColorable), true);
			IColorable[] aSprites = new IColorable[aComponents.Length];
			for (int i = 0; i < aComponents.Length; ++i)
			{
				aSprites[i] = (IColorable)aComponents[i];
			}

			if(bVisible)
			{
				// The object is activated before the 0 to 1 alpha fade over 0.3 seconds, so the
				// fade can be seen.
				this.m_pWelcomeScreenArmyScrollList.gameObject.SetActive(true);
				VelsaniaFade.DoAlpha(aSprites, EZAnimation.ANIM_MODE.By, 0.0f, 1.0f, EZAnimation.linear, 0.3f, 0.0f, null, null);
			}
			else
			{
				// After fading out, the callback hides the list through the non-animated path and
				// resets alpha to 1, so a later non-animated show is not left transparent.
				VelsaniaFade.DoAlpha(aSprites, EZAnimation.ANIM_MODE.By, 1.0f, 0.0f, EZAnimation.linear, 0.3f, 0.0f, null,
				                (EZAnimation anim) =>
				                {
					SetSpentArmyVisible(false, false);
					for(int i=0; i<aSprites.Length; ++i)
					{	
						if(aSprites[i] != null)
						{
							aSprites[i].SetColorAlpha(1.0f);
						}
					}
				});
			}
		}
		else
		{
			this.m_pWelcomeScreenArmyScrollList.gameObject.SetActive(bVisible);
		}
	}
}
