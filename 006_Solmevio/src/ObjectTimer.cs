/*
 * Splits a formatted remaining time into separate day, hour, minute and second segments under one
 * container. SetTimeLabel formats the ticks with the same helper the progress label uses. SetDate
 * checks the text for each locale suffix, showing each matching segment with its parsed value and
 * hiding the rest, while counting the visible segments and noting the smallest unit found.
 * UpdatedTimerVisibility asks the container to re-lay out only when that layout may have changed.
 * Init must run before use (ObjectProgressIcon calls it in Awake), and OnDisable clears the
 * tracking so the next update always re-lays out.
 */
using UnityEngine;

public class ObjectTimer : MonoBehaviour 
{
    [SerializeField] protected ObjectProgressDateInfo m_pDay;
    [SerializeField] protected ObjectProgressDateInfo m_pHour;
    [SerializeField] protected ObjectProgressDateInfo m_pMinute;
    [SerializeField] protected ObjectProgressDateInfo m_pSecond;

    [SerializeField] protected UIContainer m_pTimerContainer;

    /// <summary>
    /// The last layout that was applied, compared in UpdatedTimerVisibility to avoid needless
    /// re-layout.
    /// </summary>
    protected int m_iCurrentSuffixAmount = 0;
    protected string m_sCurrentLastSuffix;
    protected bool m_bHasUpdatedOnce = false;

    protected VelsaniaTimingChecker m_pTimer;

    public void Init()
    {
        m_pTimer = new VelsaniaTimingChecker(10); 
        // Together with OnDisable, this ensures the first SetDate after Init or re-enable always
        // triggers a layout pass.
        m_iCurrentSuffixAmount = 0;
        m_bHasUpdatedOnce = false;
        if(m_pDay != null)
            m_pDay.m_bAlwaysUpdate = true;
        if(m_pMinute != null)
            m_pMinute.m_bAlwaysUpdate = true;
        if(m_pMinute != null)
            m_pMinute.m_bAlwaysUpdate = true;

    }

    void OnDisable()
    {
        m_iCurrentSuffixAmount = 0;
        m_bHasUpdatedOnce = false;
    }

    public void SetTimeLabel(long iTimeInTicks)
    {
        string sFinishText = DorvenexUtility.ToDateFormat(iTimeInTicks, 2, false);
        SetDate(sFinishText);
    }

    private void SetDate(string progressText)
    {
        int iSuffixAmount = 0;
        string sLastSuffix =string.Empty;
        // The checks run from days down to seconds, so each match overwrites sLastSuffix. Text
        // with hour and minute suffixes gives a count of 2, with the minute suffix last.
        if (progressText.Contains(DorvenexUtility.GetLocaleDaySuffix()))
        {
            m_pDay.SetSuffix(DorvenexUtility.GetLocaleDaySuffix());
            m_pDay.SetInfo(DorvenexUtility.GetTimeFromDate(progressText, DorvenexUtility.GetLocaleDaySuffix()));
            m_pDay.gameObject.SetActive(true);
            sLastSuffix = DorvenexUtility.GetLocaleDaySuffix();
            iSuffixAmount++;
        }
        else
        {
            m_pDay.gameObject.SetActive(false);
        }

        if (progressText.Contains(DorvenexUtility.GetLocaleHourSuffix()))
        {
            m_pHour.SetSuffix(DorvenexUtility.GetLocaleHourSuffix());
            m_pHour.SetInfo(DorvenexUtility.GetTimeFromDate(progressText, DorvenexUtility.GetLocaleHourSuffix()));
            m_pHour.gameObject.SetActive(true);
            sLastSuffix = DorvenexUtility.GetLocaleHourSuffix();
            iSuffixAmount++;
        }
        else
        {
            m_pHour.gameObject.SetActive(false);
        }

        if (progressText.Contains(DorvenexUtility.GetLocaleMinuteSuffix()))
        {
            m_pMinute.SetSuffix(DorvenexUtility.GetLocaleMinuteSuffix());
            m_pMinute.SetInfo(DorvenexUtility.GetTimeFromDate(progressText, DorvenexUtility.GetLocaleMinuteSuffix()));
            m_pMinute.gameObject.SetActive(true);
            sLastSuffix = DorvenexUtility.GetLocaleMinuteSuffix();
            iSuffixAmount++;
        }
        else
        {
            m_pMinute.gameObject.SetActive(false);
        }

        if (progressText.Contains(DorvenexUtility.GetLocaleSecondSuffix()))
        {
            m_pSecond.SetSuffix(DorvenexUtility.GetLocaleSecondSuffix());
            m_pSecond.SetInfo(DorvenexUtility.GetTimeFromDate(progressText, DorvenexUtility.GetLocaleSecondSuffix()));
            m_pSecond.gameObject.SetActive(true);
            sLastSuffix = DorvenexUtility.GetLocaleSecondSuffix();
            iSuffixAmount++;
        }
        else
        {
            m_pSecond.gameObject.SetActive(false);
        }
        UpdatedTimerVisibility(iSuffixAmount, sLastSuffix);
    }

    private void UpdatedTimerVisibility(int iSuffixAmount, string sLastSuffix)
    {
        // A re-layout happens when the segment count or last unit changes, on the first update,
        // and on every update while only one segment shows.
        if (iSuffixAmount != m_iCurrentSuffixAmount || sLastSuffix != m_sCurrentLastSuffix || iSuffixAmount == 1 || !m_bHasUpdatedOnce)
        {
            m_bHasUpdatedOnce = true;
            m_iCurrentSuffixAmount = iSuffixAmount;
            m_sCurrentLastSuffix = sLastSuffix;
            m_pTimerContainer.UpdatePosition();
        }

        
    }
}
