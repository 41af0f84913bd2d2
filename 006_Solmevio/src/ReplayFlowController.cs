/*
 * Handles the replay playback buttons for speed, pause and return to base, and forwards each press
 * to the ReplayPlaybackDevice. SetReplayPlayer must be called before any button is pressed.
 */
using UnityEngine;

public class ReplayFlowController : AutoReferenceMonoBehaviour
{
    public SpriteText m_txtSpeedChanger;
    public UIButton m_btnSpeedChanger;
    public UIButton m_btnPause;
    public SpriteText m_txtPause;

    protected ReplayPlaybackDevice m_pReplayPlayer;

    /// <summary>
    /// Speed factors, paired by index with the text IDs below.
    /// </summary>
    private int[] m_vSpeedList = { 
        1, 
        2 
    };

    private int[] m_vSpeedListLokaki = { 
        1702, 
        1701 
    };

    private int m_iSpeedIndex = 0;
    private bool m_bPaused = false;

    public void SetReplayPlayer(ReplayPlaybackDevice pReplayPlayer)
    {
        m_pReplayPlayer = pReplayPlayer;
    }

    private void Start()
    {
        // The label starts on the first speed, matching the starting index of 0.
        m_txtSpeedChanger.Text = Lokaki.GetText(m_vSpeedListLokaki[0]); 
    }

    protected void OnClickSpeedChange()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);

        // Cycles through the speeds: from index 1, the increment gives 2, which equals the length,
        // so it wraps to 0.
        m_iSpeedIndex = ++m_iSpeedIndex >= m_vSpeedList.Length ? 0 : m_iSpeedIndex;
        string _lokaki = Lokaki.GetText(m_vSpeedListLokaki[m_iSpeedIndex]); 
        int _speedInt = m_vSpeedList[m_iSpeedIndex];

        m_txtSpeedChanger.Text = _lokaki;
        // Speed 1 resets playback speed instead of scaling it.
        if (_speedInt == 1)
            m_pReplayPlayer.ResetReplaySpeed();
        else
            m_pReplayPlayer.ScaleReplaySpeed(_speedInt);
    }

    protected void OnClickPause()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
        // The label and the player state are both toggled from the same flag, so they stay in
        // step.
        m_bPaused = !m_bPaused;
        m_txtPause.Text = m_bPaused ? Lokaki.GetText(1700) : Lokaki.GetText(1699);
        if (m_bPaused)
            m_pReplayPlayer.Pause();
        else
            m_pReplayPlayer.Resume();
    }

    protected void OnClickBackToBase()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
        m_pReplayPlayer.Stop();
        // IsFinished is cleared before leaving, so the finished state does not remain set after
        // the replay.
        m_pReplayPlayer.IsFinished = false;
        GameModeChanger.GetInstance().LoadMyBase();
    }

}
