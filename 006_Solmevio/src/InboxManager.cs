/*
 * Coordinates the inbox's four screens: every Show method records the screen being left, shows one
 * screen and hides the other three. It also owns the state those screens share: the recipient list
 * that compose and search edit, the message currently open, and a single error banner that fades
 * in and out. Only one step of history is kept, so going back from a restored screen returns to
 * the screen just left.
 */
using UnityEngine;
using System.Collections.Generic;

public class InboxManager : MonoBehaviour
{
    public enum InboxScreen
    {
        MAIN,
        COMPOSE,
        READER,
        SEARCH
    }
    
    [SerializeField] private InboxMain m_pInboxMain;
    [SerializeField] private InboxReader m_pInboxReader;    
    [SerializeField] private InboxCompose m_pInboxCompose;
    [SerializeField] private InboxSearch m_pInboxSearch;    
    [SerializeField] private SpriteText m_labelErrorMessage;
    [SerializeField] private UITiledSprite m_imgErrorBackground;
    [SerializeField] private GameObject m_errorMessage;
    
    /// <summary>
    /// Screen that was current before the last Show call; BackToPreviousScreen reads it.
    /// </summary>
    private InboxScreen m_ePreviousScreen;
    private InboxScreen m_eCurrentScreen;
    
    private List<MessageReceiver> m_lMessageReceivers;
    private InboxMessageData m_pCurrenteMessageDatas;
    private bool m_bIsShowingErrorMessage;
    
    void Awake()
    {
        m_lMessageReceivers = new List<MessageReceiver>();
    }
    
    /// <summary>
    /// Returns the live list rather than a copy; InboxCompose reads and counts it directly.
    /// </summary>
    public List<MessageReceiver> GetMessageReceivers()
    {
        return m_lMessageReceivers;
    }
    
    public InboxReader GetReader()
    {
        return m_pInboxReader;
    }
    
    public InboxScreen GetCurrentScreen()
    {
        return m_eCurrentScreen;
    }

    public void SetCurrentMessageDatas(InboxMessageData pMessageDatas)
    {
        m_pCurrenteMessageDatas = pMessageDatas;
    }
    
    public InboxMessageData GetCurrentMessageDatas()
    {
        return m_pCurrenteMessageDatas;
    }
    
    public void ShowMain()
    {
        m_ePreviousScreen = m_eCurrentScreen;
        m_eCurrentScreen = InboxScreen.MAIN;
        // Going to main resets shared state: the open message, recipients, the popup list and both
        // compose texts are cleared.
        ResetAllInfos();
        m_pInboxMain.Show();
        m_pInboxReader.Hide();
        m_pInboxCompose.Hide();
        m_pInboxSearch.Hide();
    }
    
    public void ShowReader(InboxMessageData pMessageDatas)
    {
        m_ePreviousScreen = m_eCurrentScreen;
        m_eCurrentScreen = InboxScreen.READER;
        m_pInboxMain.Hide();
        m_pInboxReader.Show(pMessageDatas);
        m_pInboxCompose.Hide();
        m_pInboxSearch.Hide();
    }
    
    public void ShowCompose(InboxCompose.ComposeMode eMode)
    {
        m_ePreviousScreen = m_eCurrentScreen;
        m_eCurrentScreen = InboxScreen.COMPOSE;
        m_pInboxMain.Hide();
        m_pInboxReader.Hide();
        m_pInboxCompose.Show(eMode);
        m_pInboxSearch.Hide();
    }
    
    public void ShowComposeFor(MessageReceiver m_pMessage)
    {
        // Hands the receiver to the search screen before opening compose in NORMAL mode.
        m_pInboxSearch.SetMessageReceiver(m_pMessage);
        ShowCompose(InboxCompose.ComposeMode.NORMAL);
    }
    
    public void ShowSearch()
    {
        m_ePreviousScreen = m_eCurrentScreen;
        m_eCurrentScreen = InboxScreen.SEARCH;
        m_pInboxMain.Hide();
        m_pInboxReader.Hide();
        m_pInboxCompose.Hide();
        m_pInboxSearch.Show();
    }
    
    public void ClearList()
    {
        // Clears the scroll list of the SocialReportPopup fetched from UIPopupManager.
        UIPopupManager.GetPopup<SocialReportPopup>(false).GetScrollList().ClearList(true);
    }
    
    public void BackToPreviousScreen()
    {
        // COMPOSE reopens in the mode compose last used, and READER reshows the stored message;
        // MAIN and any other value fall through to ShowMain. Each Show overwrites the previous
        // screen, so two backs in a row move between the same two screens.
        if (m_ePreviousScreen == InboxScreen.COMPOSE)
        {
            ShowCompose(m_pInboxCompose.GetComposeMode());
        }
        else if (m_ePreviousScreen == InboxScreen.READER)
        {
            ShowReader(m_pCurrenteMessageDatas);
        }
        else if (m_ePreviousScreen == InboxScreen.SEARCH)
        {
            ShowSearch();
        }
        else
        {
            ShowMain();
        }
    }
    
    public void AddMessageReceiver(MessageReceiver pMessageReceiver)
    {
        // Duplicates by PlayerID are ignored, so adding the same player twice keeps one entry.
        if (!FindMessageReceiverByPlayerID(pMessageReceiver.PlayerID))
        {
            m_lMessageReceivers.Add(pMessageReceiver);
        }
    }
    
    public void RemoveMessageReceiverByPlayerID(int iID)
    {
        for (int iIndex=0;iIndex<m_lMessageReceivers.Count;iIndex++)
        {
            if (iID == m_lMessageReceivers[iIndex].PlayerID)
            {
                
                // The slot is set to null and Remove(null) then drops the first null entry; break
                // stops after the first matching ID, and AddMessageReceiver keeps IDs unique.
                m_lMessageReceivers[iIndex] = null; 
                m_lMessageReceivers.Remove(m_lMessageReceivers[iIndex]);
                break;
            }
        }
    }
    
    public bool FindMessageReceiverByPlayerID(int iID)
    {
        for (int iIndex=0;iIndex<m_lMessageReceivers.Count;iIndex++)
        {
            if (iID == m_lMessageReceivers[iIndex].PlayerID)
            {
                return true;
            }
        }
        return false;
    }
    
    public void ClearMessageReceiversList()
    {
        for (int iIndex=0;iIndex<m_lMessageReceivers.Count;iIndex++)
        {
            m_lMessageReceivers[iIndex] = null;
        }
        m_lMessageReceivers.Clear();
    }

    public void ResetAllInfos()
    {
        m_pCurrenteMessageDatas = null;
        ClearMessageReceiversList();
        ClearList();
        m_pInboxCompose.ClearSubject();
        m_pInboxCompose.ClearBodyMessage();
    }
    
    public void ShowErrorMessage(string sErrorMessage)
    {
        // While a banner is showing, further errors are ignored rather than queued.
        if (!m_bIsShowingErrorMessage)
        {
            m_bIsShowingErrorMessage = true;
            m_labelErrorMessage.SetColor(Defs.GUI_LIGHT_RED_COLOR);
            m_labelErrorMessage.Text = sErrorMessage;
            m_errorMessage.SetActive(true);
            // Fades the label and background in from transparent over 0.5, then issues matching
            // fade-outs that carry an extra 2.0 value; the background fade-out passes
            // OnErrorAnimationFinished as its callback.
            VelsaniaFade.Do(m_labelErrorMessage, EZAnimation.ANIM_MODE.FromTo, 
                new Color(0.0f, 0.0f, 0.0f, 0.0f), 
                new Color(0.0f, 0.0f, 0.0f, 1.0f), 
                EZAnimation.expOut, 0.5f);
            VelsaniaFade.Do(m_imgErrorBackground, EZAnimation.ANIM_MODE.FromTo, 
                new Color(0.0f, 0.0f, 0.0f, 0.0f), 
                new Color(0.0f, 0.0f, 0.0f, 1.0f), 
                EZAnimation.expOut, 0.5f);        
            VelsaniaFade.Do(m_labelErrorMessage, EZAnimation.ANIM_MODE.FromTo, 
                new Color(0.0f, 0.0f, 0.0f, 1.0f), 
                new Color(0.0f, 0.0f, 0.0f, 0.0f), 
                EZAnimation.expOut, 0.5f, 2.0f);
            VelsaniaFade.Do(m_imgErrorBackground, EZAnimation.ANIM_MODE.FromTo, 
                new Color(0.0f, 0.0f, 0.0f, 1.0f), 
                new Color(0.0f, 0.0f, 0.0f, 0.0f), 
                EZAnimation.expOut, 0.5f, 
                2.0f, null, OnErrorAnimationFinished);
        }
    }
    
    void OnErrorAnimationFinished(EZAnimation anim)
    {
        // Hides the banner and clears the flag so the next error can show.
        m_errorMessage.SetActive(false);
        m_bIsShowingErrorMessage = false;
    }

    public InboxContentBase GetInboxReader()
    {
        return m_pInboxReader;
    }
    
    public InboxContentBase GetInboxCompose()
    {
        return m_pInboxCompose;
    }
    
    public InboxContentBase GetInboxSearch()
    {
        return m_pInboxSearch;
    }
}
