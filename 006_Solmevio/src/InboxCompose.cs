/*
 * Drives the inbox compose screen in two modes: NORMAL, where the user picks friends as recipients
 * and types a subject, and FEEDBACK, where the only recipient is a fixed developer-team entry and
 * the subject comes from a label. Recipients live in InboxManager's shared list; this class
 * rebuilds its scroll list from that list and removes entries from both when a receiver item is
 * deleted. Show must run before any interaction: it resets the subject menu, applies the mode,
 * collapses the recipient list and restores the drop buttons' colliders. Sending goes through
 * WebServiceHandler, and on success the shared state is cleared and InboxManager returns to the
 * main screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class InboxCompose : InboxContentBase
{
    public enum ComposeMode
    {
        NORMAL,
        FEEDBACK
    };

    /// <summary>
    /// Local Y positions and viewable heights for the collapsed (horizontal) and expanded
    /// (vertical) recipient list, plus the drop-menu backdrop's Y for each of the two menus that
    /// share it.
    /// </summary>
    private const float SCROOL_HORIZONTAL_HEIGHT = 11.0f;
    private const float SCROOL_HORIZONTAL_POSITION_Y = 0.0f;
    private const float SCROOL_VERTICAL_HEIGHT = 92.7f;
    private const float SCROOL_VERTICAL_POSITION_Y = -55.5f;
    private const float DROP_FRIENDS_BACKGROUND_POSITION_Y = 35.0f;
    private const float DROP_SUBJECTS_BACKGROUND_POSITION_Y = 19.0f;
    
    [SerializeField] private UIButton m_btnCompose;
    [SerializeField] private UIButton m_btnSend;    
    [SerializeField] private UIButton m_btnCancel;
    [SerializeField] private UIButton m_btnAddFriends;
    [SerializeField] private UIButton m_btnDropFriends;
    [SerializeField] private UIButton m_btnDropSubjects;
    [SerializeField] private InboxManager m_pInboxManager;
    [SerializeField] private SpawnPool m_pInboxReceiverItemPool;
    [SerializeField] private UIScrollList m_pReceiversScroll;    
    [SerializeField] private GameObject m_gDropMenuBackground;
    [SerializeField] private UITiledSprite m_imgDropMenuSelector;
    [SerializeField] private DevelopmentSubjectMenu m_pDevSubjectsMenu;
    [SerializeField] private UITextField m_textfieldSubject;
    [SerializeField] private UITextField m_textfieldBodyMessage;
    [SerializeField] private SpriteText m_labelSubjectToDevelopers;
    /// <summary>
    /// Set only by SetComposeMode; OnClickSend, OnClickBackButton and UpdateReceiversField branch
    /// on it, and InboxManager reads it back through GetComposeMode to reopen compose in the same
    /// mode.
    /// </summary>
    private ComposeMode m_eCurrentMode;
    /// <summary>
    /// True while the recipient list is collapsed into one horizontal row; OnClickDropFriends
    /// toggles on this flag.
    /// </summary>
    private bool m_bScrollHorizontal;
    private bool m_bSubjectsMenuIsOpen;
    /// <summary>
    /// Original collider size per drop button, index 0 for friends and 1 for subjects; null means
    /// the size has not been captured yet, so SetFullScreenCollider can tell a stored size from an
    /// empty slot.
    /// </summary>
    protected Vector3?[] m_vDropSubjectsColliderSize = new Vector3?[2];

    public void Show(ComposeMode eMode)
    {
        m_textfieldBodyMessage.SetInputDelegate(OnClickBodyMessageField);
        m_textfieldBodyMessage.AddValueChangedDelegate(OnInputTextMessage);
        
        gameObject.SetActive(true);
        
        // Closes the subject menu and hides the shared backdrop before the mode decides which drop
        // button is visible.
        SubjectMenuInitialState();

        if (m_btnCompose != null)
        {
            m_btnCompose.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        }
        
        SetComposeMode(eMode);
        // Runs after SetComposeMode because that call rebuilds the recipient items; this lays them
        // out in the collapsed row and shrinks the friends collider back.
        SetToHorizontalScroll();
        DorvenexUtility.SetupTextFieldForName(m_textfieldSubject);
        
        // Send starts enabled only when the body already holds text, such as a draft kept from an
        // earlier visit; OnInputTextMessage applies the same rule while typing.
        if (m_textfieldBodyMessage.Text != string.Empty)
        {
            m_btnSend.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        }
        else
        {
            m_btnSend.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        }

        // Restores both drop buttons to their real collider size, so a full-screen collider from a
        // menu left open does not survive a reopen.
        for (int i = 0; i < m_vDropSubjectsColliderSize.Length; i++)
        {
            SetFullScreenCollider(i, false);
        }
    }
    
    public void Hide()
    {
        gameObject.SetActive(false);
    }
    
    private void OnClickBodyMessageField(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
        }
    }
    
    public void SetComposeMode(ComposeMode eMode)
    {
        if (eMode == ComposeMode.FEEDBACK)
        {
            m_eCurrentMode = ComposeMode.FEEDBACK;
            m_btnAddFriends.gameObject.SetActive(false);
            m_btnDropFriends.gameObject.SetActive(false);
            m_btnDropSubjects.gameObject.SetActive(true);
            m_labelSubjectToDevelopers.gameObject.SetActive(true);
            m_textfieldSubject.gameObject.SetActive(false);         
            // Replaces the whole receiver list with the single developer-team entry, dropping any
            // friends picked earlier.
            SetSendToDeveloperTeam();
        }
        else
        {
            m_eCurrentMode = ComposeMode.NORMAL;
            m_btnAddFriends.gameObject.SetActive(true);
            m_btnDropFriends.gameObject.SetActive(true);
            m_btnDropSubjects.gameObject.SetActive(false);
            m_labelSubjectToDevelopers.gameObject.SetActive(false);
            m_textfieldSubject.gameObject.SetActive(true);
        }
        
        // Rebuilds the visible items from the updated shared list; in FEEDBACK their delete
        // buttons are disabled.
        UpdateReceiversField();

        // When a message is open in the manager, the subject becomes the localized reply template
        // with every "<Subject>" token replaced by that message's subject; this runs in both modes
        // even though FEEDBACK hides the subject field.
        if (m_pInboxManager.GetCurrentMessageDatas() != null)
        {
            string sSubjectReplacement = Lokaki.GetText("pp_inbox_actions_reply_rules_2").Replace("<Subject>", m_pInboxManager.GetCurrentMessageDatas().Subject);
            m_textfieldSubject.Text = sSubjectReplacement;
        }
    }
    
    public ComposeMode GetComposeMode()
    {
        return m_eCurrentMode;
    }

    private void OnClickSend()
    {
        // At least one receiver is required; with none, a negative sound plays and the manager
        // shows an error instead of sending.
        if (HasRecipient())
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive", 0.0f, null);

            int iType;
            string sSubject;
            if (m_eCurrentMode == ComposeMode.FEEDBACK)
            {
                // Feedback goes out as type 2 with the developer label as subject; NORMAL messages
                // use type 1 and the typed subject.
                iType = 2;
                sSubject = m_labelSubjectToDevelopers.Text;                
                // When DebugActivator accepts the body text, no request is sent: the completion
                // handler is called directly with passed = 1, so the screen clears and returns to
                // main as if the message had been sent.
                if (DebugActivator.OnChatMessage(m_textfieldBodyMessage.Text))
                {
                    OnSendMessageComplete(1, string.Empty, string.Empty, null);
                    return;
                }
            }
            else
            {
                iType = 1;
                sSubject = m_textfieldSubject.Text;
            }
            // Recipient IDs follow list order; in FEEDBACK this is the single value -1 added by
            // SetSendToDeveloperTeam.
            WebServiceHandler.GetInstance().SendInboxMessage(iType, sSubject, m_textfieldBodyMessage.Text, GetTheRecipientsID(), OnSendMessageComplete);
        }
        else
        {
            VelsaniaAudioList.GetInstance().Play("Feedback_Negative", 0.0f, null);
            m_pInboxManager.ShowErrorMessage(Lokaki.GetText("pp_error_no_recipient"));
        }
    }
    
    private void OnClickCancel()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Negative", 0.0f, null);
        // Discards the draft: receivers, the report popup list and both texts are cleared before
        // ShowMain returns to the main screen.
        m_pInboxManager.ClearMessageReceiversList();
        m_pInboxManager.ClearList();
        ClearSubject();
        ClearBodyMessage();
        m_pInboxManager.ShowMain();
    }
    
    private void OnClickAddFriends()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0.0f, null);
        m_pInboxManager.ShowSearch();
    }
    
    private void OnClickDropFriends()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0.0f, null);

        // Each click toggles between the collapsed row and the expanded list.
        if (m_bScrollHorizontal == true)
        {
            SetToVerticalScroll();
        }
        else
        {
            SetToHorizontalScroll();
        }
    }
    
    private void OnClickDropSubjects()
    {
        // The open flag, not the menu's visibility, decides whether this click opens or closes the
        // subjects menu.
        if(m_bSubjectsMenuIsOpen == true)
        {
            CloseSubjectsMenu();
            VelsaniaAudioList.GetInstance().Play("Click_Negative", 0.0f, null);
        }   
        else
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive", 0.0f, null);
            OpenSubjectMenu();
        }
    }

    public override void OnClickBackButton()
    {
        base.OnClickBackButton();
        
        // In FEEDBACK the developer-team receiver is removed so it does not linger in the shared
        // list for a later NORMAL compose; in NORMAL the picked friends stay in the list.
        if (m_eCurrentMode == ComposeMode.FEEDBACK)
        {
            m_pInboxManager.ClearMessageReceiversList();
            m_pInboxManager.ClearList();
        }
        m_pInboxManager.BackToPreviousScreen();
    }
    
    private void OnSendMessageComplete(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // A failed send returns without touching anything, so recipients, subject and body stay in
        // place for another try.
        if (passed == 0)
        {
            return;
        }

        Debug.Log("[InboxCompose] Message has been sent!");
        // On success the draft is discarded the same way Cancel does it, then a confirmation popup
        // is shown if one can be spawned.
        m_pInboxManager.ClearMessageReceiversList();
        m_pInboxManager.ClearList();
        
        ClearSubject();
        ClearBodyMessage();
        
        m_pInboxManager.ShowMain();
        
        GenericPopup popMessageSent = GenericPopup.Spawn();
        if (popMessageSent != null)
        {
            popMessageSent.ShowConfirm(Lokaki.GetText("popup_SUCCESSFUL"), Lokaki.GetText("ppc_inbox_msg_sent"));
        }
    }

    private void UpdateReceiversField()
    {
        // Clears the previous items first so repeated calls don't stack duplicates; one pooled
        // item is then spawned per shared receiver, in list order.
        m_pReceiversScroll.ClearList(true);
        List<MessageReceiver> lReceivers = m_pInboxManager.GetMessageReceivers();
        for (int iIndex=0;iIndex<lReceivers.Count;iIndex++)
        {
            InboxReceiverItem InboxReceiverIndex = m_pInboxReceiverItemPool.Spawn<InboxReceiverItem>();
            if (m_eCurrentMode == ComposeMode.FEEDBACK)
            {
                // The developer-team entry cannot be deleted in FEEDBACK.
                InboxReceiverIndex.DisableDeleteButton();
            }
            else
            {
                InboxReceiverIndex.EnableDeleteButton();
            }
            InboxReceiverIndex.SetReceiverDatas(lReceivers[iIndex]);
            InboxReceiverIndex.SetCallbackOnClickDelete(RemoveReceiverItem);
            m_pReceiversScroll.AddItem(InboxReceiverIndex);
        }
    }
    
    private void RemoveReceiverItem(object pReceiverItem)
    {
        // The callback hands the item back as object, and the cast expects an InboxReceiverItem.
        // The receiver leaves the shared list by PlayerID and the item leaves the scroll list,
        // which keeps both in step.
        InboxReceiverItem pInboxReceiver = (InboxReceiverItem)pReceiverItem;

        m_pInboxManager.RemoveMessageReceiverByPlayerID(pInboxReceiver.GetMessageReceiver().PlayerID);
        m_pReceiversScroll.RemoveItem(pInboxReceiver, true, true);
    }
    
    private void SetSendToDeveloperTeam()
    {
        // Clears the shared list and the visible items; UpdateReceiversField, which SetComposeMode
        // runs right after, rebuilds the items from the one entry added here.
        m_pInboxManager.ClearMessageReceiversList();
        m_pReceiversScroll.ClearList(true);
        
        m_pInboxManager.AddMessageReceiver(new MessageReceiver(-1, Lokaki.GetText("ppc_dev_team")));
    }
    
    private void SetToVerticalScroll()
    {
        m_bScrollHorizontal = false;
        m_pReceiversScroll.orientation = UIScrollList.ORIENTATION.VERTICAL;
        m_pReceiversScroll.alignment = UIScrollList.ALIGNMENT.LEFT_TOP;
        // Expands to the taller area, moves the list to its expanded Y, and shows the backdrop at
        // the friends position with the subjects selector hidden.
        m_pReceiversScroll.viewableArea.y = SCROOL_VERTICAL_HEIGHT;
        
        Vector3 vVertividualScrollPosition = m_pReceiversScroll.transform.localPosition;
        vVertividualScrollPosition.y = SCROOL_VERTICAL_POSITION_Y;
        m_pReceiversScroll.transform.localPosition = vVertividualScrollPosition;         
        
        m_gDropMenuBackground.SetActive(true);
        m_imgDropMenuSelector.gameObject.SetActive(false);

        Vector3 vDropVertividualBackgroundPosition = m_gDropMenuBackground.transform.localPosition;
        vDropVertividualBackgroundPosition.y = DROP_FRIENDS_BACKGROUND_POSITION_Y;
        m_gDropMenuBackground.transform.localPosition = vDropVertividualBackgroundPosition;
        
        m_pReceiversScroll.PositionItems();
        m_pReceiversScroll.UpdateCamera();

        // Enlarging the friends button's collider to full screen makes a tap anywhere hit that
        // button, whose handler collapses the list again.
        SetFullScreenCollider(0, true);
    }
    
    private void SetToHorizontalScroll()
    {
        m_bScrollHorizontal = true;
        m_pReceiversScroll.orientation = UIScrollList.ORIENTATION.HORIZONTAL;
        m_pReceiversScroll.alignment = UIScrollList.ALIGNMENT.CENTER;
        m_pReceiversScroll.viewableArea.y = SCROOL_HORIZONTAL_HEIGHT;
        
        Vector3 vhorizontalScrollPosition = m_pReceiversScroll.transform.localPosition;
        vhorizontalScrollPosition.y = SCROOL_HORIZONTAL_POSITION_Y;
        m_pReceiversScroll.transform.localPosition = vhorizontalScrollPosition;
        
        // Hides the shared backdrop, which is the same object the subjects menu uses.
        m_gDropMenuBackground.SetActive(false);
        m_pReceiversScroll.PositionItems();
        m_pReceiversScroll.UpdateCamera();

        // Shrinks the friends collider back to its stored size.
        SetFullScreenCollider(0, false);
    }    

    public void OpenSubjectMenu()
    {
        m_bSubjectsMenuIsOpen = true;
        m_gDropMenuBackground.SetActive(true);
        m_imgDropMenuSelector.gameObject.SetActive(true);
        
        m_pDevSubjectsMenu.Show();

        // The backdrop is shared with the friends list, so it is moved to the subjects position on
        // each open.
        Vector3 vDropMenuBackgroundPosition = m_gDropMenuBackground.transform.localPosition;
        vDropMenuBackgroundPosition.y = DROP_SUBJECTS_BACKGROUND_POSITION_Y;
        m_gDropMenuBackground.transform.localPosition = vDropMenuBackgroundPosition;
        
        // With the subjects button's collider full screen, a tap anywhere reaches
        // OnClickDropSubjects, which closes the menu.
        SetFullScreenCollider(1, true);
    }
    
    public void CloseSubjectsMenu()
    {
        m_bSubjectsMenuIsOpen = false;
        m_gDropMenuBackground.SetActive(false);

        m_pDevSubjectsMenu.Hide();

        SetFullScreenCollider(1, false);
    }
    
    private void SubjectMenuInitialState()
    {
        m_bSubjectsMenuIsOpen = false;
        m_gDropMenuBackground.SetActive(false);
        m_imgDropMenuSelector.gameObject.SetActive(false);
        // Resets the selector to local (0, 0, -0.1) so it starts from the same spot on every Show.
        m_imgDropMenuSelector.transform.localPosition = new Vector3(0.0f, 0.0f, -0.1f);
        m_pDevSubjectsMenu.Hide();        
    }
    
    public void ClearSubject()
    {
        // Both the typed subject and the developer label are emptied, so one call clears the
        // subject in either mode.
        if (m_textfieldSubject.Text != string.Empty)
        {
            m_textfieldSubject.Text = string.Empty;
        }
        
        if (m_labelSubjectToDevelopers.Text != string.Empty)
        {
            m_labelSubjectToDevelopers.Text = string.Empty;
        }
    }
    
    public void ClearBodyMessage()
    {
        if (m_textfieldBodyMessage.Text != string.Empty)
        {
            m_textfieldBodyMessage.Text = string.Empty;
        }
    }

    private bool HasRecipient()
    {
        if (m_pInboxManager.GetMessageReceivers().Count > 0)
        {
            return true;
        }
        return false;
    }
    
    private int[] GetTheRecipientsID()
    {
        List<MessageReceiver> lReceivers = m_pInboxManager.GetMessageReceivers();
        // Copies each receiver's PlayerID in list order; for example, receivers with IDs 12 and 40
        // give [12, 40].
        int[] iIDs = new int[lReceivers.Count];
        
        for (int iIndex=0;iIndex<lReceivers.Count;iIndex++)
        {
            iIDs[iIndex] = lReceivers[iIndex].PlayerID;
        }
        
        return iIDs;
    }

    protected void OnInputTextMessage(IUIObject pControl)
    {
        // Keeps Send disabled while the body is empty; only changes from a UITextField are
        // counted.
        if (pControl is UITextField)
        {
            if (m_textfieldBodyMessage.Text != string.Empty)
            {
                m_btnSend.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }
            else
            {
                m_btnSend.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            }
        }
    }    

    /// <summary>
    /// iButtonIndex 0 is the friends drop button and 1 the subjects drop button; any other index does
    /// nothing. On the first call the button's real size is stored so it can be restored later.
    /// Full screen makes x and y 9999 and keeps the original z, for example (120, 30, 1) becomes
    /// (9999, 9999, 1).
    /// </summary>
    protected void SetFullScreenCollider(int iButtonIndex, bool bFullScreen)
    {
        UIButton btn=null;
        switch (iButtonIndex)
        {
            case 0:
                btn = m_btnDropFriends;
            break;
            
            case 1:
                btn = m_btnDropSubjects;
            break;
                
        }

        // Indices other than 0 and 1 leave btn null and return here, before the two-slot cache is
        // indexed.
        if (btn == null)
            return;

        BoxCollider pCollider = btn.GetComponent<BoxCollider>();

        if (pCollider == null)
            return;

        // The size is captured before any change, so even when the first call asks for full
        // screen, the stored value is the real size.
        if (!m_vDropSubjectsColliderSize[iButtonIndex].HasValue)
            m_vDropSubjectsColliderSize[iButtonIndex] = pCollider.size;

        if (bFullScreen)
        {
            Vector3 v = 9999f * Vector3.one;
            v.z = m_vDropSubjectsColliderSize[iButtonIndex].Value.z;
            pCollider.size =  v;
        }
        else
            pCollider.size = m_vDropSubjectsColliderSize[iButtonIndex].Value;
    }
}
