/*
 * Shows one online reward entry inside a layout container: a level title, a remaining-time
 * countdown, and either completed or running content. SetRewardData stores the data, refreshes the
 * countdown and picks the content. Update then recomputes the remaining time against server time
 * whenever the cooldown checker allows. For container layout, the view reports its alignment and
 * size from the background sprite.
 */
using UnityEngine;

public class OnlineRewardDataView : AutoReferenceMonoBehaviour, IContainerItem
{
    [SerializeField] protected SpriteText m_labelRewardName;
    [SerializeField] protected SpriteText m_labelTimeRemaining;
    [SerializeField] protected UISimpleSprite m_spriteBackground;
    [SerializeField] protected UIButton m_buttonCollect;

    [Header("Content")]
    [SerializeField] protected GameObject m_pContentCompleted;
    [SerializeField] protected GameObject m_pContentRunning;

    /// <summary>
    /// Explicit interface implementation that gives IContainerItem this component's own GameObject.
    /// </summary>
    GameObject IContainerItem.gameObject { get { return gameObject; } }

    protected OnlineRewardData m_pRewardData;
    /// <summary>
    /// Throttles countdown refreshes. Update recomputes only when MayEndFrame(true) returns true.
    /// </summary>
    protected VelsaniaTimingChecker m_pTimerCooldown;

    //-------------------------------------------------------------------------
    public OnlineRewardDataView()
    {
    }

    //-------------------------------------------------------------------------
    protected void Update()
    {
        if (m_pTimerCooldown != null && m_pTimerCooldown.MayEndFrame(true))
        {
            UpdateRemainingTime();
        }
    }

    //-------------------------------------------------------------------------
    public void SetRewardData(OnlineRewardData pRewardData)
    {
        // A new checker is created on every SetRewardData call.
        m_pTimerCooldown = new VelsaniaTimingChecker(10);
        m_pTimerCooldown.SetDelayRate(1f);

        m_pRewardData = pRewardData;
        // Runs before the null check below. UpdateRemainingTime returns early when the data is
        // null, so no time is written in that case.
        UpdateRemainingTime();

        if (pRewardData == null)
        {
            // With no data, the running content and the time label are shown, but the background
            // is hidden.
            SetCompleted(false);

            if (m_spriteBackground != null)
            {
                m_spriteBackground.gameObject.SetActive(false);
            }
        }
        else
        {
            SetCompleted(pRewardData.IsCompleted());

            if (m_spriteBackground != null)
            {
                m_spriteBackground.gameObject.SetActive(true);
            }

            if (m_labelRewardName != null)
            {
                // Fills the "<Level>" placeholder of the localized template with the level in
                // thousands format.
                m_labelRewardName.Text = Lokaki.GetText("Lbl_lvl_caeopiye_cc_num")
                    .Replace("<Level>", UtilityScript.ThousandFormat(pRewardData.GetLevel()));
            }
        }
    }

    //-------------------------------------------------------------------------
    protected void UpdateRemainingTime()
    {
        if (m_pRewardData == null)
        {
            return;
        }

        if (m_labelTimeRemaining == null)
        {
            return;
        }

        long ticks = OnlineRewardController.GetServerTime();
        // Server time arrives as ticks. The reward data turns the resulting DateTime into
        // remaining seconds.
        System.DateTime pTime = new System.DateTime(ticks);
        float fRemainingTime = m_pRewardData.GetRemainingTime(pTime);
        
        SetRemainingTime(fRemainingTime);
    }

    //-------------------------------------------------------------------------
    public void SetRemainingTime(float fRemainingTime)
    {
        if (m_labelTimeRemaining != null)
        {
            // The seconds are converted to ticks and then formatted as a date/time string.
            string sTime = DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(fRemainingTime));
            m_labelTimeRemaining.Text = sTime;
        }
    }

    //-------------------------------------------------------------------------
    public void SetCompleted(bool bCompleted)
    {
        if (m_pContentCompleted != null)
        {
            // Completed and running content are mutually exclusive. The countdown shows only while
            // the reward is running.
            m_pContentCompleted.gameObject.SetActive(bCompleted);
        }

        if (m_pContentRunning != null)
        {
            m_pContentRunning.gameObject.SetActive(!bCompleted);
        }

        if (m_labelTimeRemaining != null)
        {
            m_labelTimeRemaining.gameObject.SetActive(!bCompleted);
        }
    }

    //-------------------------------------------------------------------------
    public ContainerAlignment.Alignment_Type GetAlignment(int axis)
    {
        // Without a background, falls back to Center alignment and zero size, so the container can
        // still lay the item out.
        if (m_spriteBackground != null)
        {
            return m_spriteBackground.GetAlignment(axis);
        }

        return ContainerAlignment.Alignment_Type.Center;
    }

    //-------------------------------------------------------------------------
    public Vector3 GetSize()
    {
        if (m_spriteBackground != null)
        {
            return m_spriteBackground.GetSize();
        }

        return Vector3.zero;
    }

    //-------------------------------------------------------------------------
    public SpriteText GetTimeRemainingLabel()
    {
        return m_labelTimeRemaining;
    }

    //-------------------------------------------------------------------------
    public OnlineRewardData GetRewardData()
    {
        return m_pRewardData;
    }

    //-------------------------------------------------------------------------
    public GameObject GetContentCompleted()
    {
        return m_pContentCompleted;
    }
}
