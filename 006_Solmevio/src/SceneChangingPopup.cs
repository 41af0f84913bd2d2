/*
 * A full-screen loading cover for scene changes. It lives across scene loads, and its two door
 * halves slide together on show and apart on hide. Showing also starts a progress coroutine and a
 * spinner. Waking fades out music, zooms the camera and, outside the tutorial, preloads an
 * interstitial and shows a banner. Closing fires OnLoadingEnds, may show the interstitial and
 * always hides the banner. Callbacks queued with AddDelegateOnOpen run once the popup has fully
 * woken.
 */
using UnityEngine;
using System.Collections;

public class SceneChangingPopup : UIPopup
{
  [SerializeField]
  private GameObject m_LoadingSlots;
  [SerializeField]
  private GameObject m_LoadingFills;
  [SerializeField]
  private PackedSprite m_pCircleLoading;

	private UISimpleSprite[] m_vLoadingFills;
  private UISimpleSprite[] m_vLoadingSlots;
	private int m_iLastTreshold = 0;

  [SerializeField]
  protected GameObject m_pDoorTop;

  [SerializeField]
  protected GameObject m_pDootBot;

  private Vector3 TOP_FINAL_POS = new Vector3(-147.8435f, -51.51682f);
  private Vector3 BOT_FINAL_POS = new Vector3(-147.8435f, -257.3847f);

  private bool m_bIsPreviousModeTutorial;

  protected IColorable[] m_vFadeSprites;

  protected override void Awake()
  {
    base.Awake();
    // Keeps the popup alive while the scene it covers is unloaded.
    GameObject.DontDestroyOnLoad(this);
  }

  private void AnimateCircleLoading()
  {
    m_pCircleLoading.PlayAnim("Loading");
  }

  private void StopCircleLoadingAnimation()
  {
    m_pCircleLoading.PauseAnim();
  }

  protected override void DoShowAnimation()
  {
    // The doors take the popup's depth so they draw at the same layer whatever z it was opened at.
    TOP_FINAL_POS.z = transform.localPosition.z;
    BOT_FINAL_POS.z = transform.localPosition.z;

    // Stopping first ensures only one progress coroutine runs after repeated shows.
    StopCoroutine("_UpdateLoading");
    StartCoroutine("_UpdateLoading");
    AnimateCircleLoading();

    EZAnimator.instance.Stop(m_pDoorTop);
    EZAnimator.instance.Stop(m_pDootBot);
    // The top door starts 300 units above its resting point and the bottom door 300 below. Both
    // meet over the same 1 s duration.
    AnimatePosition.Do(
      m_pDoorTop,
      EZAnimation.ANIM_MODE.FromTo,
      TOP_FINAL_POS + new Vector3(0, 300),
      TOP_FINAL_POS,
      new EZAnimation.Interpolator(EZAnimation.cubicInOut),
      GetShowAnimDur(),
      0
    );

    // Only the bottom door's animation is kept as the main animator and carries OnShow. This works
    // because both doors share one duration.
    m_pMainAnimator = AnimatePosition.Do(
      m_pDootBot,
      EZAnimation.ANIM_MODE.FromTo,
      BOT_FINAL_POS - new Vector3(0, 300),
      BOT_FINAL_POS,
      new EZAnimation.Interpolator(EZAnimation.cubicInOut),
      GetShowAnimDur(),
      0,
      null,
      OnShow
    );
  }

  protected override void DoHideAnimation()
  {
    EZAnimator.instance.Stop(m_pDoorTop);
    EZAnimator.instance.Stop(m_pDootBot);

    StopCoroutine("_UpdateLoading");
    AnimatePosition.Do(
      m_pDoorTop,
      EZAnimation.ANIM_MODE.FromTo,
      TOP_FINAL_POS,
      TOP_FINAL_POS + new Vector3(0, 300),
      new EZAnimation.Interpolator(EZAnimation.cubicInOut),
      GetShowAnimDur(),
      0
    );

    m_pMainAnimator = AnimatePosition.Do(
      m_pDootBot,
      EZAnimation.ANIM_MODE.FromTo,
      BOT_FINAL_POS,
      BOT_FINAL_POS - new Vector3(0, 300),
      new EZAnimation.Interpolator(EZAnimation.cubicInOut),
      GetShowAnimDur(),
      0,
      null,
      OnHide
    );
  }

  protected override void OnWake()
  {
    // Records the mode before the scene change, so OnClose can skip the interstitial when either
    // the old or the new mode is the tutorial.
    m_bIsPreviousModeTutorial = GameModeChanger.IsTutorial();

    if (!m_bIsPreviousModeTutorial)
    {
      PreloadAd();
      ShowBanner();
    }
    MusicPlayer.StopSound(0.5f);
    base.OnWake();
    // Unparents the popup, since DontDestroyOnLoad only keeps root objects across loads.
    transform.parent = null;

    DoZoomOut();
  }

  protected override void AfterWake()
  {
    base.AfterWake();
    if (m_delOnOpen != null)
    {
      // Each callback runs for one opening only, because the chain is cleared after it fires.
      m_delOnOpen();
      m_delOnOpen = null;
    }
  }

  protected override void OnClose()
  {
    base.OnClose();
    RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnLoadingEnds);

    if (!GameModeChanger.IsTutorial() && !m_bIsPreviousModeTutorial)
    {
      ShowAd();
    }

    // The banner is hidden on every close, even when no interstitial was allowed.
    RenrenorDirect.Ads.HideBanner();
  }

  protected override void OnSleep()
  {
    base.OnSleep();
    StopCircleLoadingAnimation();
  }

  public override void Open()
  {
    base.Open();
    
    // Sets world z to 908 + 400 = 1308, keeping x and y.
    float fZ = 900 + 8;
    fZ += 400f;
    transform.position = new Vector3(transform.position.x, transform.position.y, fZ);
  }

  private void PreloadAd()
  {
    string eventType = "Default";
    string[] gameTags = Player.GetInstance().GetData().GetTags();
    // Ads are requested only when the ad helper allows this event type for the player's tags.
    if (AdSystemHelper.CanShowEvent(eventType, gameTags))
    {
      RenrenorDirect.Ads.PreloadAd(eventType);
    }
  }

  private void ShowBanner()
  {
    string eventType = "Banner";
    string[] gameTags = Player.GetInstance().GetData().GetTags();
    if (AdSystemHelper.CanShowEvent(eventType, gameTags))
    {
      RenrenorDirect.Ads.ShowBanner(eventType);
    }   
  }

  private void ShowAd()
  {
    string eventType = "Default";
    string[] gameTags = Player.GetInstance().GetData().GetTags();
    if (AdSystemHelper.CanShowEvent(eventType, gameTags))
    {
      if (!GameModeChanger.IsTutorial() && !m_bIsPreviousModeTutorial)
      {
        RenrenorDirect.Ads.ShowAd("Interstitial");
      }
    }
  }

  protected override void OnHide(EZAnimation anim)
  {
    base.OnHide(anim);
  }

  protected override EZAnimation.Interpolator GetShowAnimInterpolator()
  {
    return new EZAnimation.Interpolator(EZAnimation.linear);
  }

  protected override EZAnimation.Interpolator GetHideAnimInterpolator()
  {
    return new EZAnimation.Interpolator(EZAnimation.linear);
  }

  protected override float GetShowAnimDur()
  {
    return 1f;
  }

  protected override float GetHideAnimDur()
  {
    return 1f;
  }

  protected override bool IsBackInputEnabled()
  {
    return false;
  }

  protected override Vector3 GetInitialSize()
  {
    return CommonDefs.Vector3AlmostZero;
  }

  public override Color GetShadowColor()
  {
    // Returns a random shadow alpha between 0 and 1 on each call and logs the value.
    float fRand = Random.Range(0f, 1f);
    Debug.Log("fRand[" + fRand + "]");
    return new Color(0f, 0f, 0f, fRand);
  }

  #region ADD_ON_OPEN

  public void AddDelegateOnOpen(CommonDefs.SimpleCommand del)
  {
    // Combine appends to the chain, and a null existing chain just becomes the new delegate.
    m_delOnOpen = (CommonDefs.SimpleCommand)System.Delegate.Combine(m_delOnOpen, del);
  }

  protected CommonDefs.SimpleCommand m_delOnOpen;

  #endregion

  public void Init()
  {
  }


	private void SetLoading()
	{
		if(m_LoadingSlots != null)
		{
			m_vLoadingSlots = m_LoadingSlots.GetComponentsInChildren<UISimpleSprite>();
			for(int i =0; i < m_vLoadingSlots.Length; i++)
			{
				// Lays slots out left to right 9.3 units apart, keeping each one's y and z.
				m_vLoadingSlots[i].transform.localPosition = new Vector3(i*9.3f, m_vLoadingSlots[i].transform.localPosition.y, m_vLoadingSlots[i].transform.localPosition.z);

			}
			m_vLoadingFills = m_LoadingFills.GetComponentsInChildren<UISimpleSprite>();
			for(int i =0; i < m_vLoadingFills.Length; i++)
			{
				// Each fill takes the y of the slot with the same index, so there must be at least
				// as many slots as fills. All fills start hidden.
				m_vLoadingFills[i].transform.localPosition = new Vector3(i*9.3f, m_vLoadingSlots[i].transform.localPosition.y, m_vLoadingFills[i].transform.localPosition.z);
				m_vLoadingFills[i].gameObject.SetActive(false);
			}
		}

	}

	private void SetLoadingValue(float fLoad)
	{
    if (m_vLoadingSlots != null)
    {
      // Truncates toward zero: with 10 slots and fLoad 0.45, 4 fills show. Fills are indexed by
      // slot count, so both arrays must be the same length.
      int iMaxDots = (int)((float)(m_vLoadingSlots.Length) * fLoad);
      for (int i = 0; i < m_vLoadingSlots.Length; i++)
      {
        if (i < iMaxDots)
        {
          m_vLoadingFills[i].gameObject.SetActive(true);
        }
        else
        {
          m_vLoadingFills[i].gameObject.SetActive(false);
        }
      }
    }
	}

  private IEnumerator _TestLoading()
  {
    yield return null;
  }

	private IEnumerator _UpdateLoading()
	{
    float iPerc = GameModeChanger.GetInstance().GetProgess();
		// While reported progress stays 0, the local value climbs in 0.1 steps every 0.1 s up to
		// about 0.8. The loop ends by itself only when that value reaches 1; otherwise
		// DoHideAnimation stops it. Each pass steps the spinner by one frame's time.
		while(true){
      float fNewPerc = GameModeChanger.GetInstance().GetProgess();
			if(iPerc < 0.8f && fNewPerc == 0)
			{
				iPerc += 0.1f;
				yield return new WaitForSeconds(0.1f);
			}
      m_pCircleLoading.StepAnim(Time.deltaTime);

      if (iPerc >= 1f)
        yield break;

      yield return null;
		}
	}

  protected void DoZoomOut()
  {
    if (GameWorld.HasInstance() && GameWorld.GetInstance().GetMainCamera() != null)
    {
      float zoomDelta = -50f;
      // By mode shifts the camera value by -50 relative to its current value, over the 1 s hide
      // duration.
      AnimateFloatValue.Do(GameWorld.GetInstance().GetMainCamera(), EZAnimation.ANIM_MODE.By, zoomDelta, new EZAnimation.Interpolator(EZAnimation.cubicInOut), GetHideAnimDur());
    }
  }
}
