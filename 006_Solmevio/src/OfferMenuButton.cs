/*
 * Shows a countdown button for the first running timed offer and hides it when there is none.
 * Start and Initialize hide it in tutorials or when offers are off, and otherwise TryInitialize
 * fetches the offer and starts the countdown. Update then takes real elapsed time off the
 * remaining time about once per second. When the time runs out or the offer stops running,
 * Deactivate clears the label, plays the shrink animation and tells the offer its time is over.
 */
using UnityEngine;

public class OfferMenuButton : ManagementMenuEventIcon {
    public SpriteText m_OfferTimeTxt;
    public float m_lTimeLeft = 50000;
    private bool m_bIsActivated = false;
    private float m_lLastUpdate;
    public float m_fLastSaveTime = 0;
    private OfferItemData m_pCurrentOfferItemData;
    private bool m_bIsManagement = false;

    public void StartManagement()
    {
        m_bIsManagement = true;
    }

    /// <summary>
    /// Tutorials hide the button for good here; TryInitialize would later return early anyway.
    /// </summary>
    private void Start() {
        if (GameModeChanger.IsTutorial()) {
            gameObject.SetActive(false);
            return;
        }
        Initialize();
    }

    private void Initialize() {
        // With offers disabled, the button stays inactive and TryInitialize is never reached from
        // here.
        if (!SingletonClass<OffersManager>.GetInstance().IsEnabled()) {
            m_bIsActivated = false;
            gameObject.SetActive(false);
            return;
        }

        TryInitialize();
    }

    public void TryInitialize()
    {
        if (GameModeChanger.IsTutorial())
            return;

        m_pCurrentOfferItemData = SingletonClass<OffersManager>.GetInstance().GetFirstAvailableRunningTimeOffer();

        if (m_pCurrentOfferItemData != null)
        {            
            m_pCurrentOfferItemData.Dump(" ");            

            // An active countdown is not restarted, so calling this again while running keeps the
            // current remaining time.
            if (!m_bIsActivated)
            {
                m_fLastSaveTime = m_pCurrentOfferItemData.GetTime();
                StartCountdown();
                Open();
            }
        }
        else
        {
            m_bIsActivated = false;
            Close();
        }        
    }

    public void Open()
    {
        // The button starts at near-zero scale so the bounce animation grows it to full size as it
        // appears.
        transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
        AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, new Vector3(0.001f, 0.001f, 0.001f), new Vector3(1, 1, 1), EZAnimation.bounceOut, 0.6f);
        gameObject.SetActive(true);
    }

    public void Close()
    {
        // An already hidden button is not animated, so OnFinishAnim never runs for it.
        if (gameObject.activeSelf)
        {
            transform.localScale = new Vector3(1, 1, 1);
            AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, new Vector3(1, 1, 1), new Vector3(0.001f, 0.001f, 0.001f), EZAnimation.bounceIn, 0.6f, 0, OnFinishAnim);
        }
    }

    /// <summary>
    /// Called when the shrink animation ends, so the button is hidden only after it has visibly
    /// shrunk.
    /// </summary>
    public void OnFinishAnim(EZAnimation anim)
    {
        gameObject.SetActive(false);
    }

    private void Update() {
        float _time = GetTime();
        // The countdown steps only when more than one second has passed, and it subtracts the true
        // gap, so a 1.2 s gap removes 1.2 s.
        if (m_bIsActivated && _time - m_lLastUpdate > 1) {
            if (!m_pCurrentOfferItemData.IsRunning())
            {
                Deactivate();
                return;
            }

            SetTimeLeft(m_lTimeLeft - (_time - m_lLastUpdate));
            m_lLastUpdate = _time;
        }
    }

    public float GetTime() {
        return Time.realtimeSinceStartup;
    }

    public void StartCountdown() {
        m_bIsActivated = true;
        // The offer time is cast to long, so any fraction of a second is dropped before it is
        // stored.
        SetTimeLeft((long)m_pCurrentOfferItemData.GetTime());
        Open();
        m_lLastUpdate = m_pCurrentOfferItemData.GetRunningSince();
    }

    public void Deactivate() {
        m_bIsActivated = false;
        m_OfferTimeTxt.Text = string.Empty;
        Close();

        m_pCurrentOfferItemData.OnTimeFinish();
    }

    public void SetTimeLeft(float iTime) {
        m_lTimeLeft = iTime;
        // Zero or less ends the countdown through OnTimeFinish, which reaches Deactivate.
        if (m_lTimeLeft > 0) {
            m_OfferTimeTxt.Text = FormatTimeLeft(m_lTimeLeft);
        }
        else {
            OnTimeFinish();
        }
    }


    public void OnTimeFinish()
    {        
        Deactivate();
    }

    /// <summary>
    /// Shows the two largest units. For example, 3725 s is 1 h 2 m 5 s and shows "1h 2m", 90061 s
    /// shows "1d 1h", and 59 s shows "0m 59s".
    /// </summary>
    protected string FormatTimeLeft(float lTime) {
		System.TimeSpan _time = new System.TimeSpan(0,0,(int)lTime);
        string _strFormat = string.Empty;
        if (_time.Days > 0) {
            _strFormat = "<day>d <hour>h";
        }
        else if (_time.Hours > 0) {
            _strFormat = "<hour>h <minute>m";
        }
        else {
            _strFormat = "<minute>m <sec>s";
        }

        return _strFormat.Replace("<day>", _time.Days.ToString()).Replace("<hour>",_time.Hours.ToString()).Replace("<minute>",_time.Minutes.ToString()).Replace("<sec>",_time.Seconds.ToString());
    }

    public void OnButtonClick()
    {
        OffersManager.OpenGui(OfferTriggerDefs.None, m_pCurrentOfferItemData);       
    }

}
