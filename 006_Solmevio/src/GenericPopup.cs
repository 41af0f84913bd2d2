/*
 * Pooled, reusable dialog that shows a title, description, bottom text and up to three buttons,
 * and records which one the user chose. Callers get an instance from Spawn or SpawnForQueue, which
 * load the prefab once into a persistent pool and call Start, which resets the popup on first use;
 * they then call a Show helper or the setters. Setters that change buttons only raise a flag, and
 * LateUpdate lays out buttons and description once per frame. A click records an INPUT_TYPE and
 * closes; OnSleep later runs the matching callback and the close callback, resets the popup and
 * returns it to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GenericPopup : DorvenexPopupBase
{
	/// <summary>
	/// Prefab name looked up in the Popups bundle by GetGenericPopupPool.
	/// </summary>
	const string RESOURCE_PATH = "GenericPopup";
	/// <summary>
	/// Basis for spacing two buttons in _CheckButtons: with the default width of 230, 0.45 * 230 =
	/// 103.5, so each button sits 51.75 units either side of centre.
	/// </summary>
	const float BUTTON_WIDTH_FACTOR = 0.45f;

	/// <summary>
	/// Shared by all instances; created lazily by GetGenericPopupPool and dropped by Clear.
	/// </summary>
	static ManagedSpawnPool m_GenericPopupPool;
    /// <summary>
    /// Records how the popup was dismissed; OnSleep reads it to pick which callback to run, and
    /// Reset sets it back to None.
    /// </summary>
    public enum INPUT_TYPE
    {
        None = 0,
        Closed,
        Confirmed,
        Canceled,
        ThirdOption
    };

    [SerializeField] protected Transform m_content;
    [SerializeField] protected SpriteText m_labelTitle;
    [SerializeField] protected SpriteTextBase m_labelDescription;
    [SerializeField] protected SpriteText m_labelBottom;
    [SerializeField] protected Transform m_ButtonsContent;
    [SerializeField] protected UIButton m_btnConfirm;
    [SerializeField] protected UIButton m_btnCancel;
    [SerializeField] protected UIButton m_btnThirdOption;
    [SerializeField] protected SpriteText m_labelThirdOption;
    [SerializeField] protected AutoSpriteControlBase m_imgPanel;
    [SerializeField] protected AutoSpriteControlBase m_imgArrow;
    [SerializeField] protected ResourceIcon m_imgResourceConfirm;
    [SerializeField] protected UIContainer m_pAlignerResource;

    /// <summary>
    /// Every IColorable under m_content, gathered once in Awake; CancelCurrentAnimation compares it
    /// with the second animator's subject.
    /// </summary>
    protected IColorable[] m_vSprites;
    /// <summary>
    /// Each callback is set to null after it runs so it fires once. Confirm, cancel and
    /// m_delOnClose run from OnSleep after closing; click-close runs right after the close button
    /// is handled.
    /// </summary>
    protected CommonDefs.SimpleCommand m_delOnClickClose;
    protected CommonDefs.SimpleCommand m_delOnClickConfirm;
    protected CommonDefs.SimpleCommand m_delOnClickCancel;
    protected CommonDefs.SimpleCommand m_delOnClose;
    protected CommonDefs.SimpleCommand m_delOnThirdOption;
    protected object m_Data;
    protected INPUT_TYPE m_inputType;
    protected Vector3 m_vArrowStartPosition;
    protected Vector3 m_vArrowFinalPosition;
    protected Vector3 m_vSize;
    protected Vector3 m_vDescriptionOffset;
    /// <summary>
    /// Makes Start's body run once per instance, although Spawn and Open both call Start directly
    /// and Unity may call it as well.
    /// </summary>
    protected bool m_bDidStart;
    /// <summary>
    /// Set by CheckButtons so _CheckButtons runs once in the next LateUpdate rather than after
    /// every setter.
    /// </summary>
    protected bool m_bCheckButtons;
    /// <summary>
    /// Stays true until _AutoResize sees a description with positive height, so the resize is
    /// retried every frame until the label has measured its text.
    /// </summary>
    protected bool m_bDoAutoResize;
    protected EZAnimation m_pSecondAnimator;
    /// <summary>
    /// Set only by ActivateThirdOptionButton with non-empty text; DeactivateThirdOptionButton
    /// clears it.
    /// </summary>
    protected bool m_bThirdOptionActivated;

    /// <summary>
    /// Once set, GetGenericPopupPool does not try the bundle load again, even after a failure; only
    /// Clear resets it.
    /// </summary>
    static bool m_bAlreadyLoaded = false;
    readonly static Vector3 m_vDefaultSize = new Vector3(230f, 150f);
	/// <summary>
	/// Panel size used when a third button is shown.
	/// </summary>
	readonly static Vector3 m_vPopupSizeWithThreeBtn = new Vector3(250f,150f);
    /// <summary>
    /// Extra height that _AutoResize adds to the measured description height; x is zero, so the
    /// width is kept.
    /// </summary>
    readonly static Vector3 m_vAutoResizeExtents = new Vector3(0f, 80f);

	/// <summary>
	/// Builds the pool on the first call. If the prefab is missing or lacks a GenericPopup
	/// component it logs and returns null, and later calls also return null without retrying until
	/// Clear runs.
	/// </summary>
	public static ManagedSpawnPool GetGenericPopupPool()
	{
		if ( m_GenericPopupPool == null && !m_bAlreadyLoaded )
		{
			m_bAlreadyLoaded = true;
			
			string sResourcePath = RESOURCE_PATH;

			GameObject popupPrefab = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.Popups, sResourcePath);
			
			if ( popupPrefab == null )
			{
				Debug.LogError("Couldn't find \"" + sResourcePath + "\"! Make sure you have created that prefab correctly!");
				return null;
			}
			if ( popupPrefab.GetComponent<GenericPopup>() == null )
			{
				Debug.LogError("Couldn't find GenericPopup Component in this prefab!", popupPrefab);
				return null;
			}

			m_GenericPopupPool = SpawnPool.Create<ManagedSpawnPool>(popupPrefab, popupPrefab.name + "Pool", false);
			m_GenericPopupPool.m_Persistent = true;
		}
		return m_GenericPopupPool;
	}

	/// <summary>
	/// Empties and drops the pool and lets the next GetGenericPopupPool call load the prefab again.
	/// </summary>
	public static void Clear()
	{
		if (m_GenericPopupPool)
			m_GenericPopupPool.Clear(false);
		m_GenericPopupPool = null;
		m_bAlreadyLoaded = false;
	}

	/// <summary>
	/// Returns null when no pool can be built. Start is called here so a new instance is reset
	/// before the caller configures it, instead of on the later frame when Unity would run it.
	/// </summary>
	public static GenericPopup Spawn()
	{
		if ( GetGenericPopupPool() == null ) return null;
		
		GenericPopup popup = GetGenericPopupPool().Spawn<GenericPopup>();
		
		popup.Start();
		
		return popup;
	}

	/// <summary>
	/// Spawns and queues the popup in UIPopupManager; if another popup is showing, the instance is
	/// hidden until its turn. The priority overload of Queue is used only when a priority is given.
	/// </summary>
	public static GenericPopup SpawnForQueue(UIPopupManager.DelegateCommand delegateOnCall, int? iPriority = null)
	{
		GenericPopup genericPopup = Spawn();
		if (!UIPopupManager.GetInstance().IsFreePopup())
		{
			genericPopup.gameObject.SetActive(false);
		}
		
		if (iPriority != null)
		{
			genericPopup.Queue(delegateOnCall, (int)iPriority);
		}
		else
		{
			genericPopup.Queue(delegateOnCall);
		}
		
		return genericPopup;
	}

    /// <summary>
    /// Hooks confirm and cancel to OnClickConfirm and OnClickCancel by method name; the third
    /// button is hooked later, in ActivateThirdOptionButton.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (m_btnConfirm != null)
        {
            m_btnConfirm.scriptWithMethodToInvoke = this;
            m_btnConfirm.methodToInvoke = "OnClickConfirm";
        }
        if (m_btnCancel != null)
        {
            m_btnCancel.scriptWithMethodToInvoke = this;
            m_btnCancel.methodToInvoke = "OnClickCancel";
        }

        if (m_btnCancel != null)
        {
            m_btnCancel.SetColor(Defs.GUI_BUTTON_RED);
        }

        DorvenexUtility.SetButtonColor(m_btnConfirm, true);
        DorvenexUtility.SetButtonColor(m_btnThirdOption, true);

        // Passing true includes inactive children, so sprites hidden at Awake are still collected.
        Component[] vComponents = m_content.gameObject.GetComponentsInChildren(typeof(IColorable), true);
        m_vSprites = new IColorable[vComponents.Length];
        for (int i = 0; i < vComponents.Length; i++)
        {
            m_vSprites[i] = (IColorable)vComponents[i];
        }
    }

	protected override void Start ()
    {
        if (m_bDidStart == false)
        {
            m_bDidStart = true;
            // Reset runs before base.Start, so labels, buttons and size are at their defaults when
            // the base class starts.
            Reset();
            base.Start();
        }
	}

    /// <summary>
    /// Applies the deferred layout after all setters for the frame have run. The resource aligner
    /// is repositioned after the buttons have moved.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (m_bCheckButtons)
        {
            m_bCheckButtons = false;
            _CheckButtons();

            if (m_pAlignerResource != null)
                m_pAlignerResource.UpdatePosition();
        }

        if (m_bDoAutoResize)
        {
            if (_AutoResize())
            {
                m_bDoAutoResize = false;
            }
        }
    }

    /// <summary>
    /// Back input is accepted only when this is the open, non-animating current popup, input is
    /// unlocked and no loading screen shows, and some way to dismiss exists: a visible close
    /// button, shadow-click closing, or a cancel callback. Otherwise the base decides.
    /// </summary>
    protected override bool IsBackInputEnabled()
    {
        if (UIManager.Exists() && !UIManager.instance.IsInputLocked() && IsOpen() && !IsAnimating() && UIPopupManager.GetInstance().GetCurrentPopup() == this && !LoadingScreen.IsShowing())
        {
            if (m_btnClose != null && m_btnClose.gameObject.activeInHierarchy || (!m_bDisableClose && m_bCloseOnClickShadow) || m_delOnClickCancel != null)
                return true;
        }

        return base.IsBackInputEnabled();
    }

    /// <summary>
    /// With a visible close button and shadow closing enabled, back acts as cancel when a cancel
    /// callback exists, otherwise as the close button. Failing that, a cancel callback is called
    /// directly, without closing or setting m_inputType; otherwise the base handles it.
    /// </summary>
    protected override void OnInputBack()
    {
        if (m_btnClose != null && m_btnClose.gameObject.activeInHierarchy && !m_bDisableClose && m_bCloseOnClickShadow 
            && (m_delOnClickClose != null || m_delOnClickCancel != null)
            && (m_delOnClickCancel != null || m_delOnClickClose != null))
        {
            if (m_delOnClickCancel != null)
            {
                OnClickCancel();
                return;
            }
            else if (m_delOnClickClose != null)
            {
                OnClickCloseButton();
                return;
            }
        }
        if (m_delOnClickCancel != null)
        {
            m_delOnClickCancel();
            return;
        }
        base.OnInputBack();
    }

    /// <summary>
    /// Calls Start so an instance opened without Spawn is still reset once. A queued popup also has
    /// its content re-enabled before opening.
    /// </summary>
    public override void Open()
    {
        Start();
        if (IsQueued())
        {
            m_content.gameObject.SetActive(true);
        }
        base.Open();
    }

    protected override void OnWake()
    {
        base.OnWake();

        // Plays the translate show animation after the base wake logic.
        DoShowAnimation();
    }

    protected override void AfterWake()
    {
        base.AfterWake();
    }

    protected override void OnClose()
    {
        base.OnClose();

        HideArrow();
    }

    /// <summary>
    /// Runs after the popup has closed. It fires the callback that matches m_inputType, then
    /// m_delOnClose, then resets and despawns. For Confirmed, the confirm callback runs first, then
    /// the close callback, then Reset sets m_inputType back to None.
    /// </summary>
    protected override void OnSleep()
    {
        if (m_inputType == INPUT_TYPE.Confirmed)
        {
            if (m_delOnClickConfirm != null)
            {
                m_delOnClickConfirm();
                m_delOnClickConfirm = null;
            }
        }
        else if (m_inputType == INPUT_TYPE.Canceled)
        {
            if (m_delOnClickCancel != null)
            {
                m_delOnClickCancel();
                m_delOnClickCancel = null;
            }
        }
        else if (m_inputType == INPUT_TYPE.ThirdOption)
        {
            if (m_delOnThirdOption != null)
            {
                m_delOnThirdOption();
                m_delOnThirdOption = null;
            }
        }
        if (m_delOnClose != null)
        {
            m_delOnClose();
            m_delOnClose = null;
        }

        base.OnSleep();
        // Modal again, so the next spawn of this pooled instance starts modal.
        m_bModal = true;
        Reset();

		// Despawn comes last, so the instance goes back into the pool already reset.
		if (GetGenericPopupPool() != null)
			GetGenericPopupPool().Despawn(gameObject);
    }

    /// <summary>
    /// Stops only animations whose subject is this popup's content or its sprite set, leaving other
    /// animations alone.
    /// </summary>
    protected override void CancelCurrentAnimation()
    {
        if (IsAnimating())
        {
            if (m_pMainAnimator != null && m_pMainAnimator.GetSubject() == m_content.gameObject)
            {
                m_pMainAnimator.Stop();
            }
            if (m_pSecondAnimator != null && m_pSecondAnimator.GetSubject() == m_vSprites)
            {
                m_pSecondAnimator.Stop();
            }
        }
    }

    protected override void DoShowAnimation()
    {
        DoShowAnimationTranslate();
    }

    protected override void DoHideAnimation()
    {
        DoHideAnimationTranslate();
    }

    protected override EZAnimation.Interpolator GetHideAnimInterpolator()
    {
        return new EZAnimation.Interpolator(EZAnimation.quadraticOut);
    }

    /// <summary>
    /// Show and hide both use the base default duration.
    /// </summary>
    protected override float GetShowAnimDur()
    {
        return GetDefaultAnimDelay();
    }

    protected override float GetHideAnimDur()
    {
        return GetDefaultAnimDelay();
    }

    public override void Unqueue()
    {
        base.Unqueue();
    }

    /// <summary>
    /// With bPixelSize the vector is applied as the panel's pixel size, and the panel's resulting
    /// size is used. If the new x and y equal the cached size, the method returns early. For
    /// 230x150 the title goes to y 75, the bottom text to y -52.5, the close button to (115, 75),
    /// the button row to y -50, and text wraps at 207.
    /// </summary>
    public void SetSize(Vector3 vSize, bool bPixelSize = false)
    {
        Vector3 vNewSize = Vector3.zero;

        if (bPixelSize)
        {
            m_imgPanel.PixelSize = vSize;
            vNewSize = m_imgPanel.GetSize();
        }
        else
        {
            vNewSize = vSize;
        }
        if (m_vSize.x == vNewSize.x && m_vSize.y == vNewSize.y)
        {
            return;
        }
        m_vSize = vNewSize;

        m_imgPanel.SetSize(vNewSize);

        Vector3 vPos = new Vector3(0f, vNewSize.y * 0.5f);
        m_labelTitle.GetTransform().localPosition = vPos;

        vPos = new Vector3(0f, vNewSize.y * 0.35f);
        vPos.y *= -1f;
        m_labelBottom.GetTransform().localPosition = vPos;

        vPos = 0.5f * vNewSize;
        m_btnClose.GetTransform().localPosition = vPos;

        vPos.x = 0;
        vPos.y = -(vNewSize.y * 0.5f) + 25f;
        vPos.z = -1f;
        m_ButtonsContent.localPosition = vPos;

        float fNewMaxWidth = vNewSize.x * 0.9f;
        m_labelDescription.maxWidth = fNewMaxWidth;
        m_labelBottom.maxWidth = fNewMaxWidth;
    }

    /// <summary>
    /// Only requests the resize. The work waits for LateUpdate, because the description can report
    /// zero height until it has laid out its text.
    /// </summary>
    public void AutoResize()
    {
        m_bDoAutoResize = true;
    }

    /// <summary>
    /// Keeps the width, takes the description's height and adds 80: a description 60 high gives
    /// 230x140 on the default panel. Returns false while that height is zero or less, so LateUpdate
    /// tries again next frame.
    /// </summary>
    protected bool _AutoResize()
    {
        Vector3 vNewSize = m_vSize;
        vNewSize.y = m_labelDescription.GetSize().y;

        if (vNewSize.y > 0f)
        {
            vNewSize += m_vAutoResizeExtents;
            SetSize(vNewSize);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns labels, buttons, callbacks, data and size to their defaults. The empty confirm and
    /// cancel labels hide both buttons and queue a layout pass. Called on the first Start and in
    /// OnSleep before despawning.
    /// </summary>
    public void Reset()
    {
        m_inputType = INPUT_TYPE.None;

        SetSize(m_vDefaultSize);
        SetPosition(Vector3.zero);
        SetTitle(string.Empty);
        SetDescription(string.Empty);
        SetBottomText(string.Empty);
        SetConfirmLabel(string.Empty);
        SetCancelLabel(string.Empty);
        SetCloseButtonVisible(true);
        SetClickCloseDelegate();
        SetOnCloseDelegate();
        SetData(null);
        HideArrow(false);
        SetDescriptionOffset(Vector3.zero);
        SetBackgroundColor(Color.black);
        DeactivateThirdOptionButton();
        SetConfirmResource(RESOURCE_TYPE.Undefined);

        m_bDoAutoResize = false;
    }

    protected void CheckButtons()
    {

        m_bCheckButtons = true;

    }

    /// <summary>
    /// One active button is centred. Otherwise confirm goes right and cancel left, symmetrically;
    /// with a third option, they move to plus and minus 80 and the third button takes the centre.
    /// </summary>
    protected void _CheckButtons()
    {
        bool bConfirmActive = m_btnConfirm.gameObject.activeSelf;
        bool bCancelActive = m_btnCancel.gameObject.activeSelf;

        // XOR is true only when exactly one of the two buttons is active.
        if (bConfirmActive ^ bCancelActive)
        {
            UIButton pButton;
            if (bConfirmActive)
                pButton = m_btnConfirm; else
                pButton = m_btnCancel;
           
            pButton.GetTransform().localPosition = Vector3.zero;
            pButton.Text = pButton.text;
        }
        else
        {
            Vector3 vSize = m_btnConfirm.GetSize();

            vSize.x = BUTTON_WIDTH_FACTOR * m_vSize.x;

            Vector3 vPos = new Vector3(vSize.x * 0.5f, 0f);
            m_btnConfirm.GetTransform().localPosition = vPos;
            vPos.x *= -1f;
            m_btnCancel.GetTransform().localPosition = vPos;

            m_btnConfirm.Text = m_btnConfirm.text;
            m_btnCancel.Text = m_btnCancel.text;

            if (m_bThirdOptionActivated)
            {
                m_btnThirdOption.GetTransform().localPosition = Vector3.zero;
                m_btnConfirm.GetTransform().localPosition = new Vector3(80f, 0);
                m_btnCancel.GetTransform().localPosition = new Vector3(-80f, 0);
            }

        }

        // A description without a title is raised when a button shows: on a 150-high panel it
        // moves to y 22.5. Every other case centres it, and then the SetDescriptionOffset value is
        // added.
        bool bHaveDescription = m_labelDescription.gameObject.activeSelf;
        bool bHaveTitle = m_labelTitle.gameObject.activeSelf;

        Vector3 vPosition;

        if (bHaveDescription && !bHaveTitle)
        {
            if (bConfirmActive || bCancelActive)
            {
                vPosition = new Vector3(0f, m_vSize.y * 0.5f * 0.3f);
                m_labelDescription.GetTransform().localPosition = vPosition;
            }
            else
            {
                vPosition = Vector3.zero;
            }
        }
        else vPosition = Vector3.zero;

        vPosition += m_vDescriptionOffset;

        m_labelDescription.GetTransform().localPosition = vPosition;
    }

    public void SetPosition(Vector3 vPos)
    {
        m_content.localPosition = vPos;
    }

    /// <summary>
    /// Null or empty hides the label instead of showing blank text; SetDescription and
    /// SetBottomText follow the same rule.
    /// </summary>
    public void SetTitle(string sText)
    {
        if (string.IsNullOrEmpty(sText))
        {
            m_labelTitle.gameObject.SetActive(false);
        }
        else
        {
            m_labelTitle.gameObject.SetActive(true);
            m_labelTitle.Text = sText;
        }
    }

    public void SetDescription(string sText)
    {
        if (string.IsNullOrEmpty(sText))
        {
            m_labelDescription.gameObject.SetActive(false);
        }
        else
        {
            m_labelDescription.gameObject.SetActive(true);
            m_labelDescription.Text = sText;
        }
    }

    public void SetBottomText(string sText)
    {
        if (string.IsNullOrEmpty(sText))
        {
            m_labelBottom.gameObject.SetActive(false);
        }
        else
        {
            m_labelBottom.gameObject.SetActive(true);
            m_labelBottom.Text = sText;
        }
    }

    /// <summary>
    /// An empty label hides the button and drops its callback. Either way a layout pass is queued
    /// for the next LateUpdate; SetCancelLabel works the same.
    /// </summary>
    public void SetConfirmLabel(string sText, CommonDefs.SimpleCommand delConfirm = null)
    {
        if (string.IsNullOrEmpty(sText))
        {
            m_btnConfirm.gameObject.SetActive(false);
            m_delOnClickConfirm = null;
        }
        else
        {
            m_btnConfirm.gameObject.SetActive(true);
            m_btnConfirm.text = sText;
            m_delOnClickConfirm = delConfirm;
        }
        CheckButtons();
    }

    public void SetCancelLabel(string sText, CommonDefs.SimpleCommand delCancel = null)
    {
        if (string.IsNullOrEmpty(sText))
        {
            m_btnCancel.gameObject.SetActive(false);
            m_delOnClickCancel = null;
        }
        else
        {
           m_btnCancel.gameObject.SetActive(true);
           m_btnCancel.text = sText;
           m_delOnClickCancel = delCancel;
        }
        CheckButtons();
    }

    /// <summary>
    /// Changes the active state only when it differs from the requested one.
    /// </summary>
    public void SetCloseButtonVisible(bool bVisible)
    {
        if (m_btnClose.gameObject.activeSelf != bVisible)
            m_btnClose.gameObject.SetActive(bVisible);
    }

    public void SetClickCloseDelegate(CommonDefs.SimpleCommand delClose = null)
    {
        m_delOnClickClose = delClose;
    }

    public void SetOnCloseDelegate(CommonDefs.SimpleCommand delClose = null)
    {
        m_delOnClose = delClose;
    }

    public void SetData(object data)
    {
        m_Data = data;
    }

    public void PointTo(GameObject pGameObject, Vector3 vAnimPosition, float fRotation = 0f)
    {
    }
    
    public void SetDescriptionOffset(Vector3 vPos)
    {
        m_vDescriptionOffset = vPos;
    }

    public void SetBackgroundColor(Color color)
    {
    }

    /// <summary>
    /// Does nothing when the prefab has no resource icon; Undefined hides the icon.
    /// </summary>
    public void SetConfirmResource(RESOURCE_TYPE eResource)
    {
        if (m_imgResourceConfirm == null)
            return;

        if (eResource == RESOURCE_TYPE.Undefined)
        {
            m_imgResourceConfirm.gameObject.SetActive(false);
        }
        else
        {
            m_imgResourceConfirm.gameObject.SetActive(true);
            m_imgResourceConfirm.SetResourceState(eResource);
        }
    }

    /// <summary>
    /// Callbacks run from OnSleep still see the user's choice, because Reset clears it only after
    /// they return.
    /// </summary>
    public INPUT_TYPE GetInputType()
    {
        return m_inputType;
    }

    public object GetData()
    {
        return m_Data;
    }

    /// <summary>
    /// Records the choice and starts closing; the confirm callback itself runs later, in OnSleep.
    /// </summary>
    protected void OnClickConfirm()
    {
        m_inputType = INPUT_TYPE.Confirmed;
        Close();

        if (VelsaniaAudioList.GetInstance() != null)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
        }
    }

    protected void OnClickCancel()
    {
        m_inputType = INPUT_TYPE.Canceled;
        Close();
        if (VelsaniaAudioList.GetInstance())
        {
            VelsaniaAudioList.GetInstance().Play("Click_Negative");
        }
    }

    /// <summary>
    /// Unlike confirm and cancel, the click-close callback runs right after the base close
    /// handling. m_delOnClose still runs later in OnSleep.
    /// </summary>
    protected override void OnClickCloseButton()
    {
        m_inputType = INPUT_TYPE.Closed;
        base.OnClickCloseButton();

        if (m_delOnClickClose != null)
        {
            m_delOnClickClose();
            m_delOnClickClose = null;
        }
    }

    /// <summary>
    /// The callback is set to null after it runs, so it fires only once, whether this method or
    /// OnSleep reaches it first.
    /// </summary>
    protected void OnClickThirdOptionButton()
    {
        m_inputType = INPUT_TYPE.ThirdOption;
        Close();

        if (m_delOnThirdOption != null)
        {
            m_delOnThirdOption();
            m_delOnThirdOption = null;
        }
    }

    /// <summary>
    /// Coroutine: starts the arrow transparent, waits half a second, fades it in over 0.3 s, then
    /// moves it between the two stored positions every 0.5 s in an endless loop until stopped.
    /// </summary>
    protected IEnumerator ShowArrow()
    {
        m_imgArrow.SetColor(new Color(1f, 1f, 1f, 0f));

        yield return new WaitForSeconds(0.5f);

        float fAnimDur1 = 0.5f;
        float fAnimDur2 = 0.5f;

        VelsaniaFade.DoAlpha(m_imgArrow, EZAnimation.ANIM_MODE.To, 1f, new EZAnimation.Interpolator(EZAnimation.linear), 0.3f, 0f);

        while (true)
        {

            AnimatePosition.Do(m_imgArrow.gameObject, EZAnimation.ANIM_MODE.By,
                m_vArrowStartPosition, m_vArrowFinalPosition,
                new EZAnimation.Interpolator(EZAnimation.linear), fAnimDur1);

            yield return new WaitForSeconds(fAnimDur1);

            AnimatePosition.Do(m_imgArrow.gameObject, EZAnimation.ANIM_MODE.By,
                m_vArrowFinalPosition, m_vArrowStartPosition,
                new EZAnimation.Interpolator(EZAnimation.linear), fAnimDur2);

            yield return new WaitForSeconds(fAnimDur2);
        }
    }

	public void HideArrow(bool bAnimate = true)
	{
	}

	/// <summary>
	/// Shifts both endpoints by the same vector, so the bounce distance does not change.
	/// </summary>
	public void AddArrowOffset(Vector3 vOffset)
	{
		m_vArrowStartPosition += vOffset;
		m_vArrowFinalPosition += vOffset;
	}

    /// <summary>
    /// Empty labels fall back to localized texts fetched by id. This calls the base Open overload
    /// with the delay, so this class's Open and its Start call are bypassed; the content is filled
    /// in after opening.
    /// </summary>
    public void ShowYesCancel(string sTitle, string sDescription,
        CommonDefs.SimpleCommand confirmCallback = null, CommonDefs.SimpleCommand cancelCallback = null,
        string sConfirmLabel = "", string sCancelLabel = "",
        float fDelay = 0f)
    {
        if (string.IsNullOrEmpty(sConfirmLabel))
        {
            sConfirmLabel = Lokaki.GetText(223);
        }

        if (string.IsNullOrEmpty(sCancelLabel))
        {
            sCancelLabel = Lokaki.GetText(224);
        }

        base.Open(fDelay);
        SetTitle(sTitle);
        SetDescription(sDescription);
        SetConfirmLabel(sConfirmLabel, confirmCallback);
        SetCancelLabel(sCancelLabel, cancelCallback);
        SetCloseButtonVisible(true);
    }

    /// <summary>
    /// Passes an empty title, so the title label is hidden.
    /// </summary>
    public void ShowYesCancel(string sDescription, 
        CommonDefs.SimpleCommand confirmCallback = null, CommonDefs.SimpleCommand cancelCallback = null, 
        string sConfirmLabel = "", string sCancelLabel = "",
        float fDelay = 0)
    {
        ShowYesCancel(string.Empty, sDescription, confirmCallback, cancelCallback, sConfirmLabel, sCancelLabel, fDelay);
    }

    /// <summary>
    /// Single-button dialog: cancel is hidden, so _CheckButtons centres the confirm button.
    /// </summary>
    public void ShowConfirm(string sTitle, string sDescription, 
        CommonDefs.SimpleCommand confirmCallback = null, string sConfirmLabel = "")
    {
        if (string.IsNullOrEmpty(sConfirmLabel))
        {
            sConfirmLabel = Lokaki.GetText(15);
        }

        Open();
        SetTitle(sTitle);
        SetDescription(sDescription);
        SetConfirmLabel(sConfirmLabel, confirmCallback);
        SetCancelLabel(string.Empty);
        SetCloseButtonVisible(true);
    }

    public void ShowConfirm(string sDescription,
        CommonDefs.SimpleCommand confirmCallback = null, string sConfirmLabel = "")
    {
        ShowConfirm(string.Empty, sDescription, confirmCallback, sConfirmLabel);
    }

    /// <summary>
    /// Shows no buttons except close. onCloseCallback runs from OnSleep however the popup is
    /// dismissed.
    /// </summary>
    public void ShowMessage(string sTitle, string sDescription,
        CommonDefs.SimpleCommand onCloseCallback = null, string sBottomText = "")
    {
        Open();
        SetTitle(sTitle);
        SetDescription(sDescription);
        SetBottomText(sBottomText);
        SetConfirmLabel(string.Empty);
        SetCancelLabel(string.Empty);
        SetCloseButtonVisible(true);
        SetOnCloseDelegate(onCloseCallback);
    }

    public void ShowMessage(string sDescription,
        CommonDefs.SimpleCommand onCloseCallback = null, string sBottomText = "")
    {
        ShowMessage(string.Empty, sDescription, onCloseCallback, sBottomText);
    }

    /// <summary>
    /// Clears the text and callback as well as hiding the button; the panel size is left unchanged.
    /// </summary>
    public void DeactivateThirdOptionButton()
    {
        m_bThirdOptionActivated = false;
        m_btnThirdOption.gameObject.SetActive(false);
        m_labelThirdOption.Text = string.Empty;
        m_delOnThirdOption = null;
    }

    /// <summary>
    /// With text, it hooks the button by method name and widens the panel to 250x150. With empty
    /// text, it hides the button and drops the callback.
    /// </summary>
    public void ActivateThirdOptionButton(string sText, CommonDefs.SimpleCommand delConfirm = null)
    {
        if (string.IsNullOrEmpty(sText))
        {
            m_btnThirdOption.gameObject.SetActive(false);
            m_delOnThirdOption = null;
        }
        else
        {
            m_bThirdOptionActivated = true;
            m_btnThirdOption.gameObject.SetActive(true);
            m_labelThirdOption.Text = sText;
            m_delOnThirdOption = delConfirm;

            m_btnThirdOption.scriptWithMethodToInvoke = this;
            m_btnThirdOption.methodToInvoke = "OnClickThirdOptionButton";

			SetSize(m_vPopupSizeWithThreeBtn, false);
        }
    }

    /// <summary>
    /// A UIAnimatedButton gets a default colour; any other button is coloured directly with
    /// SetColor.
    /// </summary>
    public void SetButtonColor(Color pOkColor,Color pCancelColor)
    {
        if(m_btnCancel != null)
        {    
            if(m_btnCancel is UIAnimatedButton)
            {
                (m_btnCancel as UIAnimatedButton).SetDefaultColor(pOkColor);        
            }
            else            
                m_btnCancel.SetColor(pOkColor);       
        }
        if(m_btnConfirm != null)
        {
            if(m_btnConfirm is UIAnimatedButton)
            {
                (m_btnConfirm as UIAnimatedButton).SetDefaultColor(pCancelColor);                
            }
            else
                m_btnConfirm.SetColor(pOkColor);
        }
    }
}
