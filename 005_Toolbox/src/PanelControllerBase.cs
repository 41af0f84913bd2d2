using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Controller for one UIPanelBase. It opens and closes the panel through UIPanelManager, plays
/// music on wake and sleep, and can register as the single instance of its type.
/// </summary>
public class PanelControllerBase : AutoReferenceMonoBehaviour, IGUIBase
{
    [Serializable]
    protected class MenuMusicSetting
    {
        [HideInInspector()]
        public PanelControllerBase m_pMenu;
        public AudioSource m_AudioToPlayOnWake;
        public AudioSource m_AudioToPlayOnSleep;
        public float m_fadeInTime = 0f;
        public float m_fadeOutTime = 1.0f;
        public float m_audioStartTime = 1.5f;

        public void OnWake()
        {
            PlayNewSound(m_AudioToPlayOnWake);
        }//    void OnWake()

        public void OnSleep()
        {
            PlayNewSound(m_AudioToPlayOnSleep);
        }//    void OnSleep()

        private void PlayNewSound( AudioSource audio)
        {
            // Without a source, the music player is not called at all.
            if (audio != null)
            {
                MusicPlayer.TogglePlaySoundWithFade(audio, m_fadeOutTime, m_fadeInTime, m_audioStartTime);
            }//    if
        }//    void PlayNewSound()        
    }//    protected class MenuMusicSetting
        
    public bool m_IsSingleton = false;
	
	internal UIPanelBase m_panel;

	internal bool m_bIsOpen = false;

	private bool m_bIsAnimating = false;

	private UIPanelManager.SHOW_MODE m_showMode;

    protected UIButton[] m_vManagementMenuButtons;

    [SerializeField()]
    protected MenuMusicSetting m_AudioSetting = new MenuMusicSetting();

    #region singleton things    
    /// <summary>
    /// One entry per runtime type, filled only by panels with m_IsSingleton set.
    /// </summary>
    private static readonly Dictionary<Type, PanelControllerBase> m_dInstances = new Dictionary<Type, PanelControllerBase>();

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>
    /// The instance.
    /// </value>
    /// <typeparam name='T'>
    /// The 1st type parameter.
    /// </typeparam>
    public static T GetPanel<T>() where T : PanelControllerBase
    {        
        // Returns null unless a panel of exactly type T is registered, because keys come from
        // GetType(). A destroyed panel also yields null through Unity's overloaded null check.
        T ops = null;

        PanelControllerBase instance;
        Type type = typeof(T);
        
        if (m_dInstances.TryGetValue(type, out instance) && instance != null)
        {
        }//    if

        if (instance != null && instance is T)
        {
            ops = (T)instance;
        }//    if
        return ops;
    }//    public static T GetPanel<T>()

    private static void AddPanel(PanelControllerBase panel)
    {
        if (!panel.m_IsSingleton)
            return;

        PanelControllerBase current;

        Type type = panel.GetType();
        // The first live panel of a type keeps the slot and later ones are not stored. An entry
        // whose panel was destroyed is replaced.
        if (m_dInstances.TryGetValue(type, out current) && current != null)
        {
            return;
        }//    if

        m_dInstances[type] = panel;
    }//    static public void AddPanel()

    private static void RemovePanel(PanelControllerBase panel)
    {
        if (!panel.m_IsSingleton)
            return;

        PanelControllerBase current;

        Type type = panel.GetType();
        // Only when this panel is the one registered for its type, destroys its game object and
        // then drops the entry.
        if (m_dInstances.TryGetValue(type, out current) && current == panel)
        {
            if (current != null)
            {
				if(current.gameObject != null)
                	Destroy(current.gameObject);
            }//    if
            m_dInstances.Remove(type);
        }//    if
    }//    static public void RemovePanel()
    #endregion//    singleton things

	public UIPanelBase GetPanel()
	{
		return m_panel;
	}//    void GetPanel()

    protected virtual void Awake()
    {
        m_AudioSetting.m_pMenu = this;
        if (m_IsSingleton)
        {
            AddPanel(this);
        }//    if
    }//    void Awake()
    
    protected virtual void Start()
    {
    }//    void Start()

    protected virtual void OnEnable()
    {
    }//    void OnEnable()

    protected virtual void OnDestroy()
    {
        if (m_IsSingleton)
        {
            RemovePanel(this);
        }//    if
    }//    void OnDestroy()

	public virtual void OnBringInStart()
	{
		// Panels deactivated on dismiss are reactivated before their wake music starts.
		if( GetPanel().deactivateAllOnDismiss)
			GetPanel().gameObject.SetActive(true);

        m_AudioSetting.OnWake();
	}//    virtual void OnBringInStart()

	public virtual void OnBringInEnd()
	{
	}//    virtual void OnBringInEnd()

	public virtual void OnDismissStart()
	{
        // Sleep audio plays only when the panel now on top has a controller without wake audio, so
        // it does not compete with wake music. With no current panel, nothing plays.
        UIPanelBase pCurrentPanel = UIPanelManager.instance.CurrentPanel;
        if (pCurrentPanel != null)
        {
            PanelControllerBase pPanel = pCurrentPanel.GetPanelController();
            if (pPanel != null && !pPanel.HasWakeAudio())
            {
                this.m_AudioSetting.OnSleep();
            }//    if
        }//    if
	}//    virtual void OnDismissStart()

    public virtual void OnDismissEnd()
    {
		if( GetPanel().deactivateAllOnDismiss)
			GetPanel().gameObject.SetActive(false);


    }//    virtual void OnDismissEnd()

    /// <summary>
    /// Gets the show mode.
    /// </summary>
    /// <returns>
    /// The show mode.
    /// </returns>
    protected UIPanelManager.SHOW_MODE GetShowMode()
    {
        return m_showMode;
    }//    UIPanelManager.SHOW_MODE GetShowMode()

    /// <summary>
    /// Sets the show mode.
    /// </summary>
    /// <param name='mode'>
    /// Mode.
    /// </param>
    internal void SetShowMode(UIPanelManager.SHOW_MODE mode)
    {
        m_showMode = mode;
    }//    void SetShowMode()

    /// <summary>
    /// Sets the animating.
    /// </summary>
    /// <param name='bAnimating'>
    /// B animating.
    /// </param>
    internal void SetAnimating(bool bAnimating)
    {
        m_bIsAnimating = bAnimating;
    }//    void SetAnimating()

	public virtual void Open()
	{
		UIPanelManager.instance.BringIn(GetPanel());
	}//    void Open()

	public bool Close()
	{
		// Only the panel on top can be closed. In any other case this returns false without moving
		// back.
		if(UIPanelManager.instance.CurrentPanel == GetPanel())
			return UIPanelManager.instance.MoveBack();
		return false;
	}//    bool Close()

    public bool IsOpen()
    {
        return m_bIsOpen;
    }//    bool IsOpen()

    public bool IsAnimating()
    {
        return m_bIsAnimating;
    }//    bool IsAnimating()
	
	public virtual void OpenImmediate()
	{
		UIPanelManager.instance.BringInImmediate(GetPanel());

	}//    void OpenImmediate()
    /// <summary>
    /// Opens the panel after a delay.
    /// </summary>
    /// <param name='fTime'>
    /// F time.
    /// </param>
    public virtual void Open( float fTime)
    {
      // Invoke calls the parameterless Open by name. Cancelling first makes repeated calls restart
      // the delay instead of opening twice.
      CancelInvoke("Open");
      Invoke("Open", fTime);
    }//    void Open()

    public bool HasWakeAudio()
    {
        return m_AudioSetting.m_AudioToPlayOnWake != null;
    }//    bool HasWakeAudio()

    public bool HasSleepAudio()
    {
        return m_AudioSetting.m_AudioToPlayOnSleep != null;
    }//    bool HasSleepAudio()

    Transform IGUIBase.transform
    {
        get
        {
            return base.transform;
        }
    }

    private UIButton[] GetButtons()
    {
        // Buttons are collected once, including inactive children. Buttons added later are not
        // included.
        if (m_vManagementMenuButtons == null)
        {
            m_vManagementMenuButtons = base.GetComponentsInChildren<UIButton>(true);
        }//    if
        return m_vManagementMenuButtons;
    }//    Button[] GetButtons()

    public virtual void SetButtonsEnabled(bool bEnabled)
    {
        if (GetButtons() != null)
        {
            for (int iButton = 0; iButton < GetButtons().Length; iButton++)
            {
                // Inactive buttons are skipped and keep their previous enabled state.
                if (GetButtons()[iButton] != null && GetButtons()[iButton].gameObject.activeInHierarchy)
                {
                    GetButtons()[iButton].SetControlEnabled(bEnabled);
                }//    if
            }//    for(int ... )
        }//    if
    }//    void SetButtonsEnabled()

}//    public class PanelControllerBase : AutoReferenceMonoBehaviour
