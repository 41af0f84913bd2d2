/*
 * Shows a single, lazily created loading overlay over the UI and hides it again. ShowLoading and
 * CloseLoading reach the one instance through GetInstance, which builds the overlay from a
 * Resources prefab on first use. Each Show calls Lock on m_pCloseLocker, and each CloseLoading
 * calls Unlock; the overlay closes only when IsLocked then returns false and m_bCanClose is set.
 * The input mode decides whether UIManager input is locked, or how large the background collider
 * is. While the overlay is shown, a coroutine adds cycling dots to the description at a real-time
 * interval.
 */
using UnityEngine;
using System.Collections;

public class LoadingScreen : AutoReferenceMonoBehaviour 
{
    /// <summary>
    /// Show locks it and CloseLoading unlocks it. Close itself never touches it, so calling Close
    /// directly hides the overlay whatever state the locker is in.
    /// </summary>
    protected readonly RenrenorLocker m_pCloseLocker = new RenrenorLocker();
    /// <summary>
    /// Offset in local z units from the ray camera's position, used by Init to place m_Content.
    /// </summary>
    private const float DISTANCE_FROM_CAMERA = 400.0F;
    [SerializeField] protected GameObject m_Content;
    [SerializeField] protected AutoSpriteControlBase m_Background;
    [SerializeField] protected UIButton m_CancelButton;
    [SerializeField] protected SpriteText m_LabelTitle;
    [SerializeField] protected SpriteText m_LabelDescription;
    [SerializeField] protected SpriteText m_LabelAdditionalInfo;
    [SerializeField] protected UITiledSprite m_imgWindow; 
    public enum INPUT_MODE
    {
        BlockAll,
        AllowAll,
        OnlyThis,
    };
    /// <summary>
    /// CloseLoading closes only while this is true, and SetCloseAvailability sets it. A direct
    /// Close call ignores it.
    /// </summary>
    public bool m_bCanClose = true;
    /// <summary>
    /// Set by Show and cleared by Close. SetText drops text while it is false, and Close does
    /// nothing unless it is true.
    /// </summary>
    protected bool m_bIsLoginOpen;
    /// <summary>
    /// Base text for the dot animation: each step shows this, then m_sProgressText, then the dots.
    /// </summary>
    protected string m_sText;
    /// <summary>
    /// Run only by Close(true), then cleared so it runs at most once. A BlockAll show clears it, so
    /// Close(true) then calls nothing.
    /// </summary>
    protected CommonDefs.SimpleCommand m_delCancelDelegate;
    /// <summary>
    /// Mode of the current show. Close reads it to decide whether to call UnlockInput.
    /// </summary>
    protected INPUT_MODE m_InputMode;
    private const string PROGRESS_STRING = " ({0:0.0%})";
    protected int m_iProgressTotal;
    protected int m_iProgressCur;
    /// <summary>
    /// Inserted between the text and the dots by UpdateTextAnim. UpdateProgress sets it to empty on
    /// every progress change.
    /// </summary>
    protected string m_sProgressText;
    /// <summary>
    /// Created by GetInstance and dropped by Clear.
    /// </summary>
    private static LoadingScreen m_instance = null;
    /// <summary>
    /// Seconds between dot steps, measured with realtimeSinceStartup.
    /// </summary>
    private const float ANIMATION_INTERVAL = 0.35F;
    public const float BACKGROUND_POSZ = 20F;

    //-------------------------------------------------------------------------
    public static LoadingScreen GetInstance() 
    {
        // Deactivated right after instantiation so the overlay stays hidden and IsShowing reports
        // false until the first Show.
        if (m_instance == null) 
        {
            string sPath = "Prefabs/LoadingScreen";
            GameObject pPrefab = Resources.Load(sPath) as GameObject;
            GameObject pObject = GameObject.Instantiate(pPrefab) as GameObject;
            m_instance = pObject.GetComponent<LoadingScreen>();
            m_instance.gameObject.SetActive(false);
            m_instance.Init();
        }
        
        return m_instance;
    }

    //-------------------------------------------------------------------------
    public static void Clear()
    {
        // Only drops the reference and destroys nothing, so the next GetInstance instantiates a
        // fresh overlay.
        m_instance = null;
    }

    //-------------------------------------------------------------------------
    // Use this for initialization
    void Start () 
    {

    }

    //-------------------------------------------------------------------------
    private void Init() 
    {
        // The name is misleading: this is the overlay's own transform. It is moved under
        // UIPanelManager when that exists, then set to that parent's origin.
        Transform parent = gameObject.transform;
        if (UIPanelManager.instance != null)
        {
            parent.parent = UIPanelManager.instance.transform;
        }
        parent.localPosition = Vector3.zero;
        // Set the content on a plane facing the camera.
        if(UIManager.instance)
        {
            Vector3 screenCoords = UIManager.instance.rayCamera.transform.position;
            // Converts the camera position into this object's local space, then shifts it 400
            // along z. For example, a camera at local (0,0,-500) puts the content at (0,0,-100).
            screenCoords = parent.InverseTransformPoint(screenCoords);
            screenCoords.z += DISTANCE_FROM_CAMERA;
            m_Content.transform.localPosition = screenCoords;
        }
            
        // Setup the button callback
        if (m_CancelButton != null) 
        {
            // The button invokes the method named OnClickClose on this component.
            m_CancelButton.scriptWithMethodToInvoke = this;
            m_CancelButton.methodToInvoke = "OnClickClose";
        }
    }

    //-------------------------------------------------------------------------
    public static void CloseLoading()
    {
        if( GetInstance() != null )
        {
            // GetInstance creates a hidden instance if none exists. In that case Close does
            // nothing, because the object is inactive.
            GetInstance().m_pCloseLocker.Unlock();
            if( !GetInstance().m_pCloseLocker.IsLocked() && GetInstance().m_bCanClose )
            {
                GetInstance().Close();
            }
        }
    }

    //-------------------------------------------------------------------------
    public static void ShowLoading(
        string sText = null, 
        INPUT_MODE inputMode = INPUT_MODE.BlockAll, 
        CommonDefs.SimpleCommand cancelDelegate = null, 
        int iProgressTotal = 0)
    {
        // The first call builds the overlay through GetInstance, then forwards the arguments to
        // Show.
        GetInstance().Show(sText, inputMode, cancelDelegate, iProgressTotal);
    }

    //-------------------------------------------------------------------------
    void Update() 
    {
       
    }

    //-------------------------------------------------------------------------
    public virtual void Show(
        string sText = null, 
        INPUT_MODE inputMode = INPUT_MODE.BlockAll, 
        CommonDefs.SimpleCommand cancelDelegate = null,
        int iProgressTotal = 0)
    {
        // Read before activation, so it tells whether the overlay was already open.
        bool bShowing = IsShowing();
        // Activate GameObject
        gameObject.SetActive(true);
        m_bIsLoginOpen = true;
        m_Content.SetActive(true);
        // A null or empty text falls back to the localized default loading label.
        if (sText == null || sText == string.Empty) 
        {
            sText = Lokaki.GetText("LblLoading_toucannoloche");
        }

        // One Lock per Show, paired with one Unlock per CloseLoading.
        m_pCloseLocker.Lock();

        SetTitle(string.Empty);
        // Must come after m_bIsLoginOpen is set, because SetText ignores calls while that flag is
        // false.
        SetText(sText);
        SetAdditionalInfo(null);

        // Stop any text animations.
        StopAllCoroutines();

        // Start a new text animation.
        m_iProgressCur = 0;
        // The counter resets to 0 on every show.
        SetTotal( iProgressTotal );
        // Starts after SetText because UpdateTextAnim reads the label's current text as its base.
        // The StopAllCoroutines above prevents two animations from appending dots together.
        StartCoroutine(UpdateTextAnim(ANIMATION_INTERVAL));

        // Input is held locked only while an open overlay is in BlockAll mode.
        bool bInputLocked = bShowing && m_InputMode == INPUT_MODE.BlockAll;

        // Check to see if we need to lock input.
        m_InputMode = inputMode;

        // Input is locked only when a BlockAll show finds it not already locked; Close unlocks
        // once, so locks and unlocks stay paired.
        if( inputMode == INPUT_MODE.BlockAll)
        {
            m_delCancelDelegate = null;
            if (!bInputLocked) 
            {
                UIManager.instance.LockInput();
            }

            // Hide the dim background and cancel button.
            if (m_CancelButton != null) 
            {
                m_CancelButton.gameObject.SetActive(false);
            }

            // Hides the dim window together with the cancel button.
            m_imgWindow.gameObject.SetActive(false);
        }
        else
        {
            // Releases the lock held by an open BlockAll overlay. For example, ShowLoading()
            // followed by ShowLoading(text, AllowAll) locks once and then unlocks once.
            if (bInputLocked)
            {
                UIManager.instance.UnlockInput();
            }
            m_delCancelDelegate = cancelDelegate;
            // Only a background with a custom collider is resized. OnlyThis stretches its box to
            // 99999 by 99999 so it covers the whole view, and AllowAll shrinks it to zero.
            if(m_Background != null && m_Background.IsCustomCollider())
            {
                Vector3 bgTargetSize = Vector3.zero;
                if( inputMode == INPUT_MODE.OnlyThis )
                {
                    bgTargetSize = new Vector3(99999,99999,0);
                } 
                else if( inputMode == INPUT_MODE.AllowAll )
                {
                    bgTargetSize = Vector3.zero ;
                }

                BoxCollider bCollider = m_Background.GetComponent<BoxCollider>();
                bCollider.size = bgTargetSize;

            }
        }
    }
    
    //-------------------------------------------------------------------------
    public virtual void Close( bool bCancelling = false )
    {
        // Update the state
        if(m_bIsLoginOpen && gameObject.activeInHierarchy)
        {
            // Stop all coroutines
            StopAllCoroutines();
        
            // Deactivate GameObject
            gameObject.SetActive(false);
            // The flag is cleared here, so a second Close does nothing.
            m_bIsLoginOpen = false;

            // Unblock input. If allowed to go through do so
            if( m_InputMode == INPUT_MODE.BlockAll )
            {
                UIManager.instance.UnlockInput();
                // Switching the mode to AllowAll means neither a later Close nor a new Show treats
                // the input lock as still held.
                m_InputMode = INPUT_MODE.AllowAll;
            }
            // Clear the command
            if (bCancelling && m_delCancelDelegate != null) 
            {
                // Runs only for Close(true). CloseLoading calls Close() with false, so it never
                // triggers the delegate.
                m_delCancelDelegate();
                m_delCancelDelegate = null;
            }
        }
    }

    //-------------------------------------------------------------------------
    public void SetText(string sText)
    {
        // Storing m_sText lets the running animation switch to the new text on its next step.
        if (m_bIsLoginOpen) 
        {
            m_LabelDescription.Text = sText;
            m_sText = sText;
        }
    }
    //-------------------------------------------------------------------------
    public void SetTitle(string sText)
    {
        if (m_LabelTitle!=null) 
        {
            m_LabelTitle.Text = sText;            
        }
    }

    //-------------------------------------------------------------------------
    public void SetProgress( int iprogress )
    {
        // Sets the current progress value directly, unlike Progress, which adds to it.
        m_iProgressCur = iprogress;
        UpdateProgress();
    }

    //-------------------------------------------------------------------------
    public void Progress( int iAmount = 1 )
    {
        m_iProgressCur += iAmount;
        UpdateProgress();
    }

    //-------------------------------------------------------------------------
    public void SetTotal( int iTotal )
    {
        m_iProgressTotal = iTotal;
        UpdateProgress();
    }

    //-------------------------------------------------------------------------
    protected void UpdateProgress()
    {
        // Resets the suffix to empty whatever the current and total counts are.
        m_sProgressText = string.Empty;
    }

    //-------------------------------------------------------------------------
    protected virtual IEnumerator UpdateTextAnim(float fInterval) 
    {
        m_sText = m_LabelDescription.Text;
        int i = 0;
        while (true) 
        {
            i++;
            // The dot count cycles 1, 2, 3, 0: "Loading.", "Loading..", "Loading...", "Loading",
            // and then repeats.
            i %= 4;
            m_LabelDescription.Text = m_sText + m_sProgressText + new string('.', i);

            // Real time keeps the dots moving even when Time.timeScale is 0. The inner loop yields
            // one frame at a time until fInterval has passed.
            float fStartTime = Time.realtimeSinceStartup;
            while (true)
            {
                yield return null;
                float fPastTime = Time.realtimeSinceStartup - fStartTime;
                if (fPastTime >= fInterval)
                    break;
            }
        }
    }
    //-------------------------------------------------------------------------
    public void SetCancelButtonVisible(bool bVisible) 
    {
        if (m_CancelButton != null) 
        {
            bool bIsActive = m_CancelButton.gameObject.activeInHierarchy;
            
            // Toggles only on an actual change, and always switches the window and the button
            // together.
            if(bIsActive != bVisible)
            {
                m_CancelButton.gameObject.SetActive(bVisible);
                m_imgWindow.gameObject.SetActive(bVisible);
            }
        }
    }
    
    //-------------------------------------------------------------------------
    // Set Info Text
    public void SetAdditionalInfo(string sText)
    {
        if (m_LabelAdditionalInfo == null)
        {
            return;
        }
        
        // Null or empty text hides the info label; anything else shows it with that text.
        if(sText == null || sText == string.Empty) 
        {
            m_LabelAdditionalInfo.gameObject.active = false;
        }
        else
        {
            m_LabelAdditionalInfo.gameObject.active = true;
            m_LabelAdditionalInfo.Text = sText;
        }
    }

    //-------------------------------------------------------------------------

    public static void SetCloseAvailability( bool bClose )
    {
        // Creates the hidden instance if none exists yet.
        GetInstance().m_bCanClose = bClose;
    }
    //-------------------------------------------------------------------------
    protected bool IsOpen() 
    {
        // Uses activeInHierarchy, so it is also false while a parent object is inactive.
        return gameObject.activeInHierarchy;
    }
    //-------------------------------------------------------------------------
    public static bool IsShowing()
    {
        // Unlike most static helpers here, this never creates the instance.
        if (m_instance != null && m_instance.IsOpen()) 
        {
            return true;
        }
        return false;
    }

    //-------------------------------------------------------------------------
    public static void SetBackgroundVisible( bool bVisible )
    {
        if (m_instance != null && m_instance.m_imgWindow)
        {
            m_instance.m_imgWindow.gameObject.SetActive(bVisible);
        }
    }

    //-------------------------------------------------------------------------
    public RenrenorLocker GetLocker()
    {
        // Callers can Lock or Unlock this directly, which changes when CloseLoading is able to
        // close.
        return m_pCloseLocker;
    }
}
