/*
 * Shows the inbox's message list. Each Show clears the old entries and requests the list from the
 * web service; on success it stores each message as a Hashtable and fills the scroll list with one
 * pooled item per message. The Compose and Feedback buttons clear the report popup list and hand
 * over to InboxManager, and clicking an item opens it in the reader through the manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InboxMain : MonoBehaviour
{    
    [SerializeField] private UIButton m_btnCompose;
    [SerializeField] private UIButton m_btnFeedback;
    [SerializeField] private UIScrollList m_pScrollList;
    [SerializeField] private SpawnPool m_pInboxLogPool;
    [SerializeField] private InboxManager m_pInboxManager;
    [SerializeField] private SpriteText m_labelNoMessages;
    
    /// <summary>
    /// Raw message records from the last successful load, in server order; created in Awake and
    /// emptied by ClearMessages before each request.
    /// </summary>
    List<Hashtable> m_lInboxMessages;
    
    void Awake()
    {
        m_lInboxMessages = new List<Hashtable>();
    }

    public void Show()
    {
        gameObject.SetActive(true);
        LoadMessages();
    }
    
    public void Hide()
    {
        gameObject.SetActive(false);
    }
    
    private void OnClickCompose()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0.0f, null);
        m_pInboxManager.ClearList();
        m_pInboxManager.ShowSearch();
    }
    
    private void OnClickFeedback()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0.0f, null);
        m_pInboxManager.ClearList();
        m_pInboxManager.ShowCompose(InboxCompose.ComposeMode.FEEDBACK);
    }
    
    private void LoadMessages()
    {
        // Clearing before the request keeps a reload from appending to the previous list.
        ClearMessages();        

        WebServiceHandler.GetInstance().RequestMessageList(null, OnLoadMessagesComplete);
    }
    
    private void OnLoadMessagesComplete (int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // On failure the empty label is shown and the loading screen is closed; the list stays
        // empty after ClearMessages.
        if(passed == 0)
        {
            m_labelNoMessages.gameObject.SetActive(true);
            LoadingScreen.CloseLoading();
            return;
        }
        
        JsonObjectHelper jsonInfo = new JsonObjectHelper(result);          
        // The result text is parsed as a JSON array whose elements are expected to be objects, and
        // foreach casts each one to Hashtable.
        ArrayList inboxMessages = jsonInfo.ToArray();

        foreach(Hashtable message in inboxMessages)
        {
            m_lInboxMessages.Add(message);
        }
        
        // Stops a PopulateList started earlier by name, then starts it again for the new data.
        StopCoroutine("PopulateList");
        StartCoroutine("PopulateList");
    }
    
    private void PopulateList() 
    {
        if(m_lInboxMessages.Count == 0)
        {
            m_labelNoMessages.gameObject.SetActive(true);
        }
        else
        {
            m_labelNoMessages.gameObject.SetActive(false);
            for (int i = 0; i < m_lInboxMessages.Count; i++)
            {
                // Missing fields fall back to defaults: id to -1 and text fields to null.
                // open_mode and opened are applied only when present, so otherwise the item keeps
                // its own default.
                JsonObjectHelper jsonInfo = new JsonObjectHelper(m_lInboxMessages[i]);
                InboxMessageItem inboxMessageIndex = m_pInboxLogPool.Spawn<InboxMessageItem>();
                inboxMessageIndex.SetMessageID(jsonInfo.GetInt("id", -1));
                if (jsonInfo.ContainsKey("open_mode"))
                {
                    inboxMessageIndex.SetOpenMode(jsonInfo.GetString("open_mode", null));
                }
                // The order number is the index in the loaded list, 0 for the first message.
                inboxMessageIndex.SetOrderNumber(i);
                inboxMessageIndex.SetSenderName(jsonInfo.GetString("player_name", null));
                inboxMessageIndex.SetSubject(jsonInfo.GetString("title", null));
                inboxMessageIndex.SetDate(jsonInfo.GetString("date", null));
                if (jsonInfo.ContainsKey("opened"))
                {
                    bool bOpened = jsonInfo.GetBool("opened", false);
                    inboxMessageIndex.SetOpened(bOpened);
                }
                inboxMessageIndex.SetOnClickOpenCallback(OpenReader);           
                m_pScrollList.AddItem (inboxMessageIndex);
            }
        }
    }
    
    private void OpenReader(object messageDatas)
    {
        m_pInboxManager.ClearList();
        // The item passes its data as object; the cast throws InvalidCastException if it is not an
        // InboxMessageData.
        m_pInboxManager.ShowReader((InboxMessageData)messageDatas);
    }
    
    private void ClearMessages()
    {
        for (int i = 0; i < m_lInboxMessages.Count; i++)
        {
            m_lInboxMessages[i] = null;
        }
        
        m_lInboxMessages.Clear();
        m_pScrollList.ClearList(true);
    }
}
