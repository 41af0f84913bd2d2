/*
 * Runs a queue of tutorial steps inside one popup. Each step can show a border, a message box, a
 * dialogue box with a speaker, and arrows. Steps are queued with AddTutorialStep, and the popup
 * only opens when the queue is not empty. After the popup wakes, Finish takes the first step and
 * SetTutorialStep shows it. Later calls to Finish end the current step and either start the next
 * one or close the popup. As one step gives way to the next, only the panels whose presence
 * changes are shown or hidden. m_pCurrentTutorial and m_lTutorialsToShow are the shared state that
 * all these methods read and change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialPopup : UIPopup, ITutorialStep
{
	private const string TUTORIAL_ARROW_POOL_PATH = "TutorialArrowPool";
	
	[SerializeField]
	protected SpriteRoot m_imgBorderTop;
	
	[SerializeField]
	protected SpriteRoot m_imgBorderBottom;
	
	[SerializeField]
	protected SpriteText m_labelMessage;
	
	[SerializeField]
	protected SpriteRoot m_imgMessageLeft;
	
	[SerializeField]
	protected SpriteRoot m_imgMessageRight;
	
	[SerializeField]
	protected SpriteText m_labelDialogueTitle;
	
	[SerializeField]
	protected SpriteText m_labelDialogueContent;
	
	[SerializeField]
	protected SpriteRoot m_imgDialogueSpeaker;
	
	[SerializeField]
	protected SpriteRoot m_imgDialogueBackground;
	
	[SerializeField]
	private UISimpleSprite[] m_tgSpeakers;
	
	[SerializeField]
	protected GameObject m_pBorders;
	[SerializeField]
	protected Transform m_tMessage;
	[SerializeField]
	protected Transform m_tDialogue;
	
	/// <summary>
	/// Rest positions captured in Awake; offsets and slide animations are always measured from
	/// these, so repeated offsets do not accumulate.
	/// </summary>
	protected Vector3 m_vPositionBorderTop;
	protected Vector3 m_vPositionBorderBottom;
	/// <summary>
	/// Lazily filled caches of the colorable children under the message and dialogue roots, used
	/// for alpha fades.
	/// </summary>
	protected IColorable[] m_vSpritesMessage;
	protected IColorable[] m_vSpritesDialogue;
	protected Vector3 m_vPositionMessage;
	protected Vector3 m_vPositionDialogue;
	
	/// <summary>
	/// Step currently on screen; null means no step is active, which Finish and AfterWake use to
	/// decide whether to start the first queued step.
	/// </summary>
	protected TutorialSettings m_pCurrentTutorial;
	
	protected VelsaniaAnimateSpriteTextFadeFlow m_pAnimationDialogueContent;
	
	/// <summary>
	/// Pending steps in FIFO order; Finish takes index 0 each time.
	/// </summary>
	protected readonly List<TutorialSettings> m_lTutorialsToShow = new List<TutorialSettings>();
	
	private static HeroType m_eLastSpokenHero = HeroType.NOT_DEFINED;
	
	/// <summary>
	/// Counts down while Space is held or six or more touches are down; it starts at 0, so the
	/// first frame of holding ends the current step, and holding keeps ending a step roughly every
	/// 0.3 s.
	/// </summary>
	private float m_fCheatTimer = 0.0f;
	
	/// <summary>
	/// Hides every speaker sprite, then turns on the one mapped to the character. Indices 0 to 4
	/// must match the inspector order of m_tgSpeakers; an unmapped character leaves all of them
	/// hidden.
	/// </summary>
	private void SetSpeaker(TutorialSettings.Character eChar)
	{
		if (m_tgSpeakers == null || m_tgSpeakers.Length <= 0)
		{
			return;
		}
		foreach (var sprite in m_tgSpeakers)
		{
			sprite.gameObject.SetActive(false);
		}
		
		HeroType hero = HeroType.NOT_DEFINED;
		int iIndex = -1;
		switch (eChar)
		{
		case TutorialSettings.Character.Maximus:
			iIndex = 0;
			hero = HeroType.HERO_MAXIMUS;
			break;
			
		case TutorialSettings.Character.Gilgamesh:
			iIndex = 1;
			hero = HeroType.HERO_CHARGER;
			break;
			
		case TutorialSettings.Character.Queen:
			iIndex = 2;
			break;
			
		case TutorialSettings.Character.IronLady:
			iIndex = 3;
			hero = HeroType.HERO_IRONLADY;
			break;
			
		case TutorialSettings.Character.Tmeplar:
			iIndex = 4;
			hero = HeroType.HERO_TESLA;
			break;
		}
		
		if (iIndex >= 0)
		{
			m_tgSpeakers[iIndex].gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Plays a one-shot animation on the hero's unit if it exists in the world. TESLA and CHARGER
	/// use one clip, MAXIMUS and IRONLADY another, and any other hero plays nothing.
	/// </summary>
	private void SetHeroTalkAnim(HeroType eHero)
	{
		BaseHero pHero = GameWorld.GetUnitsManager().GetHero(eHero);
		if (pHero) {
			string pAnimation = string.Empty;
			switch (eHero) {
			case HeroType.HERO_TESLA:
			case HeroType.HERO_CHARGER:
				pAnimation = "FindMatchAnimation";
				break;
				
			case HeroType.HERO_MAXIMUS:
			case HeroType.HERO_IRONLADY:
				pAnimation = "Victory";
				break;
			}
			if (pAnimation != string.Empty) {
				pHero.AnimateOnce(pAnimation);
			}
		}
	}
	
	/// <summary>
	/// Stores the authored local positions before any offset or animation moves these objects.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		if (m_imgBorderTop != null)
		{
			m_vPositionBorderTop = m_imgBorderTop.transform.localPosition;
		}
		if (m_imgBorderBottom != null)
		{
			m_vPositionBorderBottom = m_imgBorderBottom.transform.localPosition;
		}
		if (m_tMessage != null)
		{
			m_vPositionMessage = m_tMessage.localPosition;
		}
		if (m_tDialogue != null)
		{
			m_vPositionDialogue = m_tDialogue.localPosition;
		}
	}
	
	/// <summary>
	/// Refuses to open with an empty queue, because AfterWake would otherwise find no step and
	/// close straight away.
	/// </summary>
	override public void Open()
	{
		if (!IsOpen())
		{
			if (m_lTutorialsToShow.Count > 0)
			{
				base.Open();
			}
			else
			{
				Debug.LogWarning("Can't Open a TutorialPopup without Tutorial Settings! (use AddTutorialStep)");
			}
		}
	}
	
	/// <summary>
	/// No show tween; OnShow is run through the Scheduler instead of being called inline.
	/// </summary>
	protected override void DoShowAnimation()
	{
		Scheduler.Execute(new CommonDefs.SimpleCommand(OnShow));
	}

	protected override void DoHideAnimation()
	{
		// Hides at once, with no animation.
		OnHide(null);
	}

	/// <summary>
	/// Resets every panel to hidden and empty without animation, so the first step always starts
	/// from a blank state.
	/// </summary>
	protected override void OnWake()
	{
		SetBorderVisible(false, false);
		SetMessageVisible(false, false);
		SetDialogueVisible(false, false);
		
		SetDialogueContent(string.Empty, false);
		SetDialogueTitle(string.Empty);
		SetMessageText(string.Empty);
		
		foreach (var sprite in m_tgSpeakers)
		{
			sprite.gameObject.SetActive(false);
		}
		
		base.OnWake();
	}
	
	/// <summary>
	/// If no step has been started yet, Finish takes the first queued one and shows it.
	/// </summary>
	protected override void AfterWake()
	{
		base.AfterWake();
		if (m_pCurrentTutorial == null) {
			Finish();
		}
	}

	protected override void OnClose()
	{
		base.OnClose();
	}

	protected override void OnSleep()
	{
		base.OnSleep();
		
		SetBackgroundEnabled(false);
	}

	/// <summary>
	/// Fully transparent shadow: it only catches input and never darkens the screen.
	/// </summary>
	public override Color GetShadowColor()
	{
		return new Color(0, 0, 0, 0);
	}

	protected override Vector3 GetInitialSize()
	{
		return Vector3.one;
	}

	protected override bool IsBackInputEnabled()
	{
		return true;
	}
	
	/// <summary>
	/// Back/close behaviour depends on the step: Skip acts like a tap, and any other value asks
	/// whether to exit the game. With no active step, nothing happens.
	/// </summary>
	protected override void OnClickCloseButton()
	{
		if (m_pCurrentTutorial != null) {
			if (m_pCurrentTutorial.GetBackAction() == TutorialSettings.BACK_ACTION.Skip) {
				Step();
			} else {
				DorvenexUtility.ShowConfirmExitGamePopup();
			}
		}
	}
	
	protected void OnShow()
	{
		OnShow(null);
	}
	
	/// <summary>
	/// Both entry points queue first and then open; if the popup is already open, AddTutorialStep
	/// has already started the step when needed, and Open does nothing.
	/// </summary>
	public void Open(TutorialSettings[] vSettings)
	{
		AddTutorialStep(vSettings);
		Open();
	}
	
	public void StartStep(TutorialSettings vSettings)
	{
		AddTutorialStep(new TutorialSettings[] { vSettings });
		Open();
	}
	
	public string GetStepName()
	{
		return "Defafult";
	}

	/// <summary>
	/// Builds a fresh settings object that carries only the message text, so borders, dialogue,
	/// arrows and delegates of the source are not used.
	/// </summary>
	public void SetJustMessage(TutorialSettings pSetting)
	{
		TutorialSettings pNewSettings = new TutorialSettings();
		pNewSettings.SetMessage(pSetting.m_sMessage);
		
		StartStep(pNewSettings);
	}
	
	/// <summary>
	/// A press on the shadow only advances steps that have dialogue or end with a tap; other steps
	/// ignore it.
	/// </summary>
	protected override void OnInputShadow(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			if (m_pCurrentTutorial != null)
			{
				if (m_pCurrentTutorial.HasDialogue() || m_pCurrentTutorial.EndsWithTap())
				{
					Step();
				}
			}
		}
	}
	
	/// <summary>
	/// Empties the queue first, so the Finish call ends the current step and closes instead of
	/// moving on.
	/// </summary>
	public void Clear()
	{
		m_lTutorialsToShow.Clear();
		Finish();
	}
	
	/// <summary>
	/// Null or empty input is ignored. When the popup is closed, the steps are only queued, and
	/// AfterWake starts them later.
	/// </summary>
	public void AddTutorialStep(params TutorialSettings[] vSettings)
	{
		if (vSettings == null)
		{
			return;
		}
		if (vSettings.Length <= 0)
		{
			return;
		}
		
		if (IsOpen())
		{
			// When the popup is open but idle (no current step and nothing queued), Finish is
			// called at once to start the newly added first step; otherwise the steps simply wait
			// their turn.
			bool bNoStepedStartedYet = (m_pCurrentTutorial == null) && (m_lTutorialsToShow.Count == 0);
			m_lTutorialsToShow.AddRange(vSettings);
			if (bNoStepedStartedYet)
			{
				Finish();
			}
		}
		else
		{
			m_lTutorialsToShow.AddRange(vSettings);
		}
	}

	protected override void OnInputBack()
	{
		DorvenexUtility.ShowConfirmExitGamePopup();
	}
	
	/// <summary>
	/// Shows one step. Passing null only clears the current step.
	/// </summary>
	public void SetTutorialStep(TutorialSettings pSettings)
	{
		if (pSettings != null)
		{
			TutorialSettings pPreviousTs = m_pCurrentTutorial;
			
			// The start delegate may re-enter this popup, for example by calling Finish or
			// starting another step; if the current step changed during it, this setup is
			// abandoned.
			pSettings.DoStartDelegate();
			if (!ReferenceEquals(pPreviousTs, m_pCurrentTutorial))
			{
				return;
			}
			
			// Hides and disables the step's target objects while it runs; Finish restores them.
			pSettings.SetButtonsEnabled(false);
			pSettings.SetObjectsVisible(false);
			if (pSettings.HasArrow())
			{
				InitArrowPool();
			}
			pSettings.SetArrowsVisible(true);
			SetSpeaker(pSettings.GetCurrentCharacter());
			
			// Steps that need a tap, have dialogue, or lock input keep the shadow collider on, so
			// presses are caught; others let input through to the game.
			if (pSettings.HasDialogue() || pSettings.EndsWithTap() || pSettings.IsLockInput())
			{
				SetBackgroundEnabled(false);
			}
			else
			{
				SetBackgroundEnabled(true);
			}
			if (pSettings.IsAutoFinish())
			{
				StartCoroutine(ScheduleFinishTutorial(pSettings));
			}
			
			// Panels are faded in here only for the first step; between steps, Finish has already
			// changed only the panels that differ.
			if (m_pCurrentTutorial == null)
			{
				if (pSettings.HasBorder())
				{
					SetBorderVisible(true, true);
				}
				if (pSettings.HasMessage())
				{
					SetMessageVisible(true, true);
				}
				if (pSettings.HasDialogue())
				{
					SetDialogueVisible(true, true);
				}
			}
			
			if (pSettings.HasMessage())
			{
				SetMessageOffset(pSettings.m_vMessageOffset);
				SetMessageText(pSettings.m_sMessage);
			}
			if (pSettings.HasDialogue())
			{
				SetDialogueOffset(pSettings.m_vDialogueOffset);
				SetDialogueTitle(pSettings.m_sDialogueTitle);
				SetDialogueContent(pSettings.m_sDialogueContent, true);
			}
		}
		// Assigned after the panel logic above, because that logic relies on the previous step
		// still being stored here.
		m_pCurrentTutorial = pSettings;
		
		if (pSettings != null)
		{
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnTutorialStepStart, new object[]{pSettings.m_sName});
		}
	}
	
	/// <summary>
	/// A tap works in two stages: the first completes the typing animation of the dialogue, and the
	/// next finishes the step, but only if the step ends with a tap.
	/// </summary>
	public void Step()
	{
		if (IsAnimatingDialogueContent())
		{
			EndAnimatingDialogueContent();
		}
		else if (m_pCurrentTutorial != null && m_pCurrentTutorial.EndsWithTap())
		{
			Finish();
		}
	}

	/// <summary>
	/// Ends the current step (event, end animation, restore buttons, objects and arrows, end
	/// delegate) and then starts the next queued step, or closes after 0.5 s if the queue is empty.
	/// Returns true only if a step was active.
	/// </summary>
	public bool Finish()
	{
		bool bSomethingFinished = false;
		TutorialSettings pNextTutorial = null;
		if (m_pCurrentTutorial != null)
		{
			bSomethingFinished = true;
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnTutorialStepFinish, new object[]{m_pCurrentTutorial.m_sName});
			
			EndAnimatingDialogueContent();
			m_pCurrentTutorial.SetButtonsEnabled(true);
			m_pCurrentTutorial.SetObjectsVisible(true);
			m_pCurrentTutorial.SetArrowsVisible(false);
			m_pCurrentTutorial.DoEndDelegate();
		}
		
		if (m_lTutorialsToShow.Count > 0)
		{
			pNextTutorial = m_lTutorialsToShow[0];
		}
		
		if (m_pCurrentTutorial != null)
		{
			if (pNextTutorial == null)
			{
				if (m_pCurrentTutorial.HasBorder())
				{
					SetBorderVisible(false, true);
				}
				if (m_pCurrentTutorial.HasMessage())
				{
					SetMessageVisible(false, true);
				}
				if (m_pCurrentTutorial.HasDialogue())
				{
					SetDialogueVisible(false, true);
				}
			}
			else
			{
				// Compares the two steps' panel flags. Example: current has border and message,
				// next has only message, so only the border is hidden and the message stays
				// without flickering.
				if (pNextTutorial.HasBorder() != m_pCurrentTutorial.HasBorder())
				{
					SetBorderVisible(pNextTutorial.HasBorder(), true);
				}
				if (pNextTutorial.HasMessage() != m_pCurrentTutorial.HasMessage())
				{
					SetMessageVisible(pNextTutorial.HasMessage(), true);
				}
				if (pNextTutorial.HasDialogue() != m_pCurrentTutorial.HasDialogue())
				{
					SetDialogueVisible(pNextTutorial.HasDialogue(), true);
				}
			}
		}
		
		if (pNextTutorial != null)
		{
			m_lTutorialsToShow.RemoveAt(0);
			SetTutorialStep(pNextTutorial);
		}
		else if (m_pCurrentTutorial != null)
		{
			m_lTutorialsToShow.Clear();
			m_pCurrentTutorial = null;
			Close(0.5f);
		}
		
		return bSomethingFinished;
	}
	
	/// <summary>
	/// Finishes only when the current step has a non-empty name equal to sName, so a stale request
	/// for an older step does nothing.
	/// </summary>
	public bool Finish(string sName)
	{
		if (m_pCurrentTutorial == null)
		{
			return false;
		}
		if (string.IsNullOrEmpty(sName) || string.IsNullOrEmpty(m_pCurrentTutorial.m_sName))
		{
			return false;
		}
		if (m_pCurrentTutorial.m_sName == sName)
		{
			return Finish();
		}
		return false;
	}
	
	public string GetCurrentTutorialName()
	{
		if (m_pCurrentTutorial != null)
		{
			return m_pCurrentTutorial.m_sName;
		}
		return null;
	}
	
	/// <summary>
	/// Built once on first use; colorable children added to the message root later are not
	/// included.
	/// </summary>
	public IColorable[] GetSpritesMessage()
	{
		if (m_vSpritesMessage == null)
		{
			if (m_tMessage != null)
			{
				Component[] vList = m_tMessage.GetComponentsInChildren(typeof(IColorable), true);
				m_vSpritesMessage = new IColorable[vList.Length];
				for (int iX = 0; iX < vList.Length; iX++)
				{
					m_vSpritesMessage[iX] = vList[iX] as IColorable;
				}
			}
			else
			{
				m_vSpritesMessage = new IColorable[0];
			}
		}
		return m_vSpritesMessage;
	}
	
	public IColorable[] GetSpritesDialogue()
	{
		if (m_vSpritesDialogue == null)
		{
			if (m_tDialogue != null)
			{
				Component[] vList = m_tDialogue.GetComponentsInChildren(typeof(IColorable), true);
				m_vSpritesDialogue = new IColorable[vList.Length];
				for (int iX = 0; iX < vList.Length; iX++)
				{
					// The content label's slot is left null so it is kept out of the dialogue
					// alpha set; its visibility is driven by SetDialogueContent and its flow
					// animation instead.
					if (m_labelDialogueContent != null && ReferenceEquals(vList[iX], m_labelDialogueContent))
					{
						m_vSpritesDialogue[iX] = null;
					}
					else
					{
						m_vSpritesDialogue[iX] = vList[iX] as IColorable;
					}
				}
			}
			else
			{
				m_vSpritesDialogue = new IColorable[0];
			}
		}
		return m_vSpritesDialogue;
	}
	
	/// <summary>
	/// Animated show slides the top border down from one border height above its rest position, and
	/// the bottom border up from one height below it. Example: top rest y 100, height 20, so it
	/// moves from 120 to 100. Hiding swaps the endpoints and deactivates the borders after the 0.3
	/// s slide.
	/// </summary>
	public void SetBorderVisible(bool bVisible, bool bAnimate=false)
	{
		if (m_pBorders == null || m_imgBorderTop == null || m_imgBorderBottom == null)
		{
			return;
		}
		
		if (bAnimate)
		{
			Vector3 vFrom, vTo;
			Vector3 vDecoyTop = m_vPositionBorderTop;
			Vector3 vDecoyBottom = m_vPositionBorderBottom;
			
			vFrom = m_vPositionBorderTop;
			vFrom.y += m_imgBorderTop.GetSize().y;
			
			vTo = m_vPositionBorderBottom;
			vTo.y -= m_imgBorderBottom.GetSize().y;
			
			if (bVisible)
			{
				m_pBorders.SetActive(true);
			}
			else
			{
				UtilityScript.Swap(ref vFrom, ref vDecoyTop);
				UtilityScript.Swap(ref vTo, ref vDecoyBottom);
				Scheduler.ActiveObject(m_pBorders, false, 0.3f);
			}
			
			AnimatePosition.Do(m_imgBorderTop.gameObject, EZAnimation.ANIM_MODE.FromTo, vFrom, vDecoyTop, new EZAnimation.Interpolator(EZAnimation.linear), 0.3f, 0, null, null);
			AnimatePosition.Do(m_imgBorderBottom.gameObject, EZAnimation.ANIM_MODE.FromTo, vTo, vDecoyBottom, new EZAnimation.Interpolator(EZAnimation.linear), 0.3f, 0, null, null);
		}
		else
		{
			m_pBorders.SetActive(bVisible);
			m_imgBorderTop.transform.localPosition = m_vPositionBorderTop;
			m_imgBorderBottom.transform.localPosition = m_vPositionBorderBottom;
		}
	}
	
	/// <summary>
	/// Waits m_fAutoFinish seconds, then finishes only if that same step is still current, so a
	/// step already ended by a tap is not skipped twice.
	/// </summary>
	protected IEnumerator ScheduleFinishTutorial(TutorialSettings pSetting)
	{
		if (pSetting != null) {
			yield return new WaitForSeconds(pSetting.m_fAutoFinish);
			if (ReferenceEquals(m_pCurrentTutorial, pSetting)) {
				Finish();
			}
		}
	}
	
	/// <summary>
	/// Animated hide fades 1 to 0 and deactivates the root after the same duration.
	/// </summary>
	public void SetMessageVisible(bool bVisible, bool bAnimate=false)
	{
		if (bAnimate)
		{
			float fFrom = 0f, fTo = 1f;
			float fDur = GetShowAnimDur();
			
			if (bVisible)
			{
				m_tMessage.gameObject.SetActive(true);
			}
			else
			{
				UtilityScript.Swap(ref fFrom, ref fTo);
				
				Scheduler.ActiveObject(m_tMessage.gameObject, false, fDur);
			}
			
			VelsaniaFade.DoAlpha(GetSpritesMessage(), EZAnimation.ANIM_MODE.FromTo, fFrom, fTo, new EZAnimation.Interpolator(EZAnimation.linear), fDur, 0, null, null);
		}
		else
		{
			if (bVisible)
			{
				m_tMessage.gameObject.SetActive(true);
				IColorable[] pSprites = GetSpritesMessage();
				for (int iX = 0; iX < pSprites.Length; iX++)
				{
					if (pSprites[iX] != null)
					{
						pSprites[iX].SetColorAlpha(1f);
					}
				}
			}
			else
			{
				m_tMessage.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// The background height is the rendered text height plus BaseHeight; empty text gives only
	/// BaseHeight. Example: bounds 40 and BaseHeight 10 give 50.
	/// </summary>
	public void SetMessageText(string sText)
	{
		if (m_labelMessage == null)
		{
			return;
		}
		
		m_labelMessage.Text = sText;
		
		float fHeight = 0;
		if (!string.IsNullOrEmpty(sText))
		{
			fHeight = m_labelMessage.renderer.bounds.size.y;
		}
		
		fHeight += m_labelMessage.BaseHeight;
		
		SetMessageBackgroundHeight(fHeight);
	}
	
	protected void SetMessageBackgroundHeight(float fHeight)
	{
		if (m_imgMessageLeft == null || m_imgMessageRight == null)
		{
			return;
		}
		
		m_imgMessageLeft.SetSize(m_imgMessageLeft.width, fHeight);
		m_imgMessageRight.SetSize(m_imgMessageRight.width, fHeight);
	}

	/// <summary>
	/// Showing plays the balloon sound every time, animated or not.
	/// </summary>
	public void SetDialogueVisible(bool bVisible, bool bAnimate=false)
	{
		if (bVisible)
		{
			VelsaniaAudioList.GetInstance().Play("Tutorial_ChangeBallon");
			IColorable[] pSprites = GetSpritesDialogue();
			m_tDialogue.gameObject.SetActive(true);
			if (bAnimate)
			{
				VelsaniaFade.DoAlpha(pSprites, EZAnimation.ANIM_MODE.FromTo, 0, 1, new EZAnimation.Interpolator(EZAnimation.linear), GetShowAnimDur(), 0, null, null);
			}
			else
			{
				for (int iX = 0; iX < pSprites.Length; iX++)
				{
					if (pSprites[iX] != null)
					{
						pSprites[iX].SetColorAlpha(1f);
					}
				}
			}
		}
		else
		{
			EndAnimatingDialogueContent();
			
			if(bAnimate)
			{
				// For the fade-out, the content label is appended to the cached sprites, because
				// the cache holds null in its place.
				IColorable[] pSprites = new IColorable[GetSpritesDialogue().Length + 1];
				System.Array.Copy(GetSpritesDialogue(), pSprites, GetSpritesDialogue().Length);
				pSprites[GetSpritesDialogue().Length] = m_labelDialogueContent;

				float fDur = GetHideAnimDur();
				VelsaniaFade.DoAlpha(pSprites, EZAnimation.ANIM_MODE.To, 0, new EZAnimation.Interpolator(EZAnimation.linear), fDur, 0, null, null);
				
				// The root is only deactivated after the fade, and DeactiveDialogue checks again
				// that the new step has no dialogue.
				Scheduler.Execute(new CommonDefs.SimpleCommand(DeactiveDialogue), fDur);
			}
			else
			{
				m_tDialogue.gameObject.SetActive(false);
			}
		}
	}

	protected void DeactiveDialogue()
	{
		if (m_pCurrentTutorial == null || !m_pCurrentTutorial.HasDialogue())
		{
			m_tDialogue.gameObject.SetActive(false);
		}
	}
	
	public void SetDialogueTitle(string sText)
	{
		if (m_labelDialogueTitle == null)
		{
			return;
		}
		
		if (m_labelDialogueTitle.Text != sText)
		{
			m_labelDialogueTitle.Text = sText;
		}
	}
	
	/// <summary>
	/// Resets alpha to 1, then either types the text in as a flow animation or marks the animation
	/// as ended at once.
	/// </summary>
	public void SetDialogueContent(string sText, bool bAnimate=false)
	{
		if (m_labelDialogueContent == null)
		{
			return;
		}
		
		m_labelDialogueContent.Text = sText;
		m_labelDialogueContent.SetColorAlpha(1f);
		if (bAnimate)
		{
			m_pAnimationDialogueContent = UtilityScript.AnimateTextFlow(m_labelDialogueContent, 0.05f, 1f);
			m_pAnimationDialogueContent.CompletedDelegate = OnEndDialogueAnimation;
		}
		else
		{
			OnEndDialogueAnimation(null);
		}
	}
	
	/// <summary>
	/// Once the text is fully shown, input passes through to the game again, unless the step waits
	/// for a tap or locks input.
	/// </summary>
	protected void OnEndDialogueAnimation(EZAnimation pAnim)
	{
		if (m_pCurrentTutorial != null && !m_pCurrentTutorial.EndsWithTap() && !m_pCurrentTutorial.IsLockInput())
		{
			SetBackgroundEnabled(true);
		}
	}
	
	/// <summary>
	/// Drops the stored animation if it now animates another subject, treating it as finished.
	/// </summary>
	public bool IsAnimatingDialogueContent()
	{
		if(m_pAnimationDialogueContent != null)
		{
			if (m_pAnimationDialogueContent.IsSameSubject(m_labelDialogueContent))
			{
				return m_pAnimationDialogueContent.running;
			}
			else
			{
				m_pAnimationDialogueContent = null;
			}
		}
		return false;
	}
	
	public void EndAnimatingDialogueContent()
	{
		if (IsAnimatingDialogueContent())
		{
			m_pAnimationDialogueContent.End();
		}
	}
	
	public void SetMessageOffset(Vector3 vOffset)
	{
		if (m_tMessage != null)
		{
			m_tMessage.localPosition = m_vPositionMessage + vOffset;
		}
	}
	
	public void SetDialogueOffset(Vector3 vOffset)
	{
		if (m_tDialogue != null)
		{
			m_tDialogue.localPosition = m_vPositionDialogue + vOffset;
		}
	}

	/// <summary>
	/// Enabling the background turns the shadow collider off, so presses reach the game; disabling
	/// turns it on so the shadow catches them.
	/// </summary>
	protected void SetBackgroundEnabled(bool bEnable)
	{
		if (GetShadow() != null)
		{
			if(bEnable)
			{
				GetShadow().collider.enabled = false;
			}
			else
			{	
				GetShadow().collider.enabled = true;
			}
		}
	}
	
	
	
	private static SpawnPool CreateArrowPool()
	{
		GameObject pPrefab = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.Popups, TUTORIAL_ARROW_POOL_PATH);
		if (pPrefab != null)
		{
			GameObject pObj = Instantiate(pPrefab) as GameObject;
			if (pObj)
			{
				return pObj.GetComponent<SpawnPool>();
			}
		}
		return null;
	}
	
	/// <summary>
	/// Creates the arrow pool from the bundle only if none is registered yet, names it with the
	/// path constant and starts it explicitly.
	/// </summary>
	public static void InitArrowPool()
	{
		if (DorvenexPools.GetTutorialArrowPool() == null)
		{
			SpawnPool pArrowPool = CreateArrowPool();
			if (pArrowPool != null)
			{
				pArrowPool.m_PoolName = TUTORIAL_ARROW_POOL_PATH;
				pArrowPool.Start();
			}
		}
	}
	
	protected override void Update()
	{
		base.Update();
		
		if(Input.GetKey(KeyCode.Space))
		{
			m_fCheatTimer -= Time.deltaTime;
		}
		else if(Input.touchCount >= 6)
		{
			m_fCheatTimer -= Time.deltaTime;
		}
		
		if(m_fCheatTimer < 0.0f)
		{
			Finish();
			m_fCheatTimer = 0.3f;
		}
	}

	public void SetManager(MonoBehaviour pManager)
	{
		
	}
}
