/*
 * Shows one pending social request in the social report list: a friend request, a clan invite, or
 * a veteran system request or relation. SetItem builds the row from a server hashtable. It stores
 * the ids, fills the labels, sets the waiting state and finally the request type, whose label text
 * depends on the lokakit id stored earlier. The accept, deny and remove handlers call
 * WebServiceHandler with the stored request id and one of the response callbacks. On success those
 * callbacks update friend, clan or veteran data, then call RemoveSelf to drop this row from
 * SocialReportPopup's scroll list.
 */
using UnityEngine;
using System.Collections;

public class ReportSocialItem : UIListItemContainer {

    //link between json strings and the array
    public enum RequestType
    {
        /// <summary>
        /// Any type other than clan_invite and friend_request is converted to one of these members
        /// by name through ConvertEnum.
        /// </summary>
        Friendship,
        ClanInvite,
        VeteranSystemRequest,
        VeteranSystemRelation,
        /// <summary>
        /// The default until SetRequestType runs; with None, accept, deny and remove do nothing.
        /// </summary>
        None
    }

    public SpriteText m_lblPlayerName;
    public SpriteText m_lblClanName;
    public SpriteText m_lblRequestType;
    public SpriteText m_lblWaitingMessage;
    public SimpleSprite m_spriteClanImage;
    public UITiledSprite m_spriteBackground;
    public GameObject m_gButtons;
    [SerializeField] private UIButton m_btnRemove;

    /// <summary>
    /// Set by SetWaitingActive. SetRequestType reads it to hide the remove button for a waiting
    /// VeteranSystemRelation, so it must be set first.
    /// </summary>
    bool m_bWaitingActive = false;

    /// <summary>
    /// Text id from the lokakit field, or -1 when that field is absent; any value above 0 overrides
    /// the type-based request text.
    /// </summary>
    int m_iLokakitId;
    int m_iRequestId;   //what ID the request has
    int m_iInviterId;   //the ID of the player this friend request is from
    /// <summary>
    /// Filled from clan_id for clan invites only, and passed to OnEnterClan when the invite is
    /// accepted.
    /// </summary>
    int m_iClanId;      //the ID of the clan we've invited to

    string m_sInviterName;

    /// <summary>
    /// Row position set by SetItemIndex; SetItem uses its parity to pick the background, so it must
    /// be set before SetItem.
    /// </summary>
    int iItemIndex;
    RequestType m_eRequestType = RequestType.None;
    
    // Use this for initialization
    void Start () {
        
    }
	
	// Update is called once per frame
	void Update () {
	    
	}

    //setters

    public void SetPlayerName(string sName)
    {
        // The name is stored as well as shown, because AddFriend and OnClickItem use it later.
        m_sInviterName = sName;
        m_lblPlayerName.Text = sName;
    }

    public void SetClanName(string sName)
    {
        m_lblClanName.Text = sName;
    }

    public void SetRequestType(RequestType eRequesType)
    {
        //requesttype is set after the rest of the properties,
        //  so update button and waitingmessage show here as well
        m_eRequestType = eRequesType;

        // Lokakit text wins whenever its id is positive. Otherwise clan invites and friend
        // requests get fixed texts, and every other type, veteran ones included, gets an empty
        // label.
        if (m_iLokakitId > 0)
        {
            m_lblRequestType.Text = Lokaki.GetText(m_iLokakitId);
        }
        else if (eRequesType == RequestType.ClanInvite)
            m_lblRequestType.Text = Lokaki.GetText(875);
        else if (eRequesType == RequestType.Friendship)
            m_lblRequestType.Text = Lokaki.GetText(874);
        else
        {
            Debug.Log("[ReportSocialItem] request type not defined (None)");
            m_lblRequestType.Text = string.Empty;
        }

        // Only a waiting VeteranSystemRelation hides the remove button that SetWaitingActive has
        // just shown.
        if (m_eRequestType == RequestType.VeteranSystemRelation && m_bWaitingActive)
        {
            if (m_btnRemove != null)
            {
                m_btnRemove.gameObject.SetActive(false);
            }
        }
    }
    
    public void SetRequestID(int iID)
    {
        m_iRequestId = iID;
    }

    public void SetInviterID(int iID)
    {
        m_iInviterId = iID;
    }

    public void SetBackgroundColor()
    {
    }

    public void SetClanImage(string sImage)
    {
        // Loads the badge by name from Resources; the as cast yields null when no Texture2D is
        // found at that path.
        Texture2D tempTexture = Resources.Load("Textures/GUI/ClanBadge/tex64/" + sImage) as Texture2D;
        m_spriteClanImage.SetTexture(tempTexture);
    }

    public void SetItemIndex(int i)
    {
        iItemIndex = i;
    }

    public void SetClanImageActive(bool active)
    {
        m_spriteClanImage.gameObject.SetActive(active);
    }

    public void SetWaitingActive(bool active)
    {
        m_bWaitingActive = active;

        // The waiting label and remove button are toggled together, and the text is set even when
        // hiding.
        m_lblWaitingMessage.gameObject.SetActive(active);
        m_lblWaitingMessage.Text = Lokaki.GetText(127);

        if (m_btnRemove != null)
        {
            m_btnRemove.gameObject.SetActive(active);
        }
    }

    public void SetButtonsActive(bool active)
    {
        m_gButtons.SetActive(active);
    }

    void OnClickAccept()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");

        // Accept sends 1 and deny sends 0 for the same request id. Accepted clan and friend
        // requests report to OnRequestFriendResponse and veteran requests to
        // OnRequestVeteranResponse, while VeteranSystemRelation and None do nothing.
        if (m_eRequestType == RequestType.ClanInvite)
            WebServiceHandler.GetInstance().AcceptInviteRequest(m_iRequestId, 1, OnRequestFriendResponse);
        else if (m_eRequestType == RequestType.Friendship)
            WebServiceHandler.GetInstance().AcceptFriend(m_iRequestId, 1, OnRequestFriendResponse);
        else if (m_eRequestType == RequestType.VeteranSystemRequest)
            WebServiceHandler.GetInstance().ProcessAcceptVSRequest(m_iRequestId, 1, OnRequestVeteranResponse);
        else if (m_eRequestType == RequestType.VeteranSystemRelation)
        { }
    }

    void OnClickDeny()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");

        // Denied clan and friend requests report to OnRequestDenied, so a failed denial shows an
        // error and a successful one removes the row.
        if (m_eRequestType == RequestType.ClanInvite)
            WebServiceHandler.GetInstance().AcceptInviteRequest(m_iRequestId, 0, OnRequestDenied);
        else if (m_eRequestType == RequestType.Friendship)
            WebServiceHandler.GetInstance().AcceptFriend(m_iRequestId, 0, OnRequestDenied);
        else if (m_eRequestType == RequestType.VeteranSystemRequest)
            WebServiceHandler.GetInstance().ProcessAcceptVSRequest(m_iRequestId, 0, OnRequestVeteranResponse);
        else if (m_eRequestType == RequestType.VeteranSystemRelation)
        { }
    }

    void OnRequestFriendResponse(int passed,string act,string result, JsonObjectHelper resultJson)
    {
        //this response is the result of accepting a friend or clan request
        
        if (passed == 0)
        {
            // On failure the pending timeout for this action is stopped and the row stays. A full
            // clan shows text 409; any other failure shows a generic error popup.
            WebServiceHandler.GetInstance().StopTimeOut(act);

            if (result == "ERROR_CLAN_IS_FULL")
            {
                GenericPopup simplepopup = GenericPopup.Spawn();
                simplepopup.ShowConfirm(Lokaki.GetText(409), null, string.Empty);
            }
            else
            {
                //something went wrong during the adding process
                GenericPopup errorpopup = UIPopupManager.GetPopup<GenericPopup>(false);

                errorpopup.Open();
                errorpopup.SetDescription("\n\nOperation failed, try again later!");
                errorpopup.SetSize(new Vector3(150, 80), false);
            }

            return;
        }

        //Add friend in the friends manager
        if (m_eRequestType == RequestType.ClanInvite)
        {
            // Clan invites enter the clan stored from clan_id. Anything else reaching this point
            // is added as a friend with the stored inviter id and name.
            ClanInfoController.Instance.OnEnterClan(m_iClanId);
        }
        else
        {
            FriendsManager.Instance.AddFriend(m_iInviterId, m_sInviterName);
        }
        // OnFriendAdd fires with the inviter id for clan invites too, before the row is removed.
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnFriendAdd, m_iInviterId);

        RemoveSelf();
    }

    private void OnRequestVeteranResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // Only success is handled. On failure nothing changes, no timeout is stopped here, and the
        // row stays.
        if (passed == 1)
        {
            Hashtable resultHash = resultJson.GetHastable("result");
            // When the result carries a player_save belonging to the local player, its chat role
            // replaces the one in the player data.
            if (resultHash.ContainsKey("player_save"))
            {
                VeteranPlayerData data = new VeteranPlayerData();
                data.FromJsonObject(new JsonObjectHelper(resultHash["player_save"]));

                if (data.GetId() == Player.ID)
                {
                    ChatRoleInfo role = data.GetChatRoleInfo();
                    Player.GetInstance().GetData().SetChatRoleInfo(role);
                }
            }
                // The row is removed on every success, with or without player_save, and the
                // veteran popup is then preloaded and queued.
                RemoveSelf();

            UIPopupManager.Preload<VeteranPopup>();
            VeteranPopup pPopup = UIPopupManager.GetPopup<VeteranPopup>(true);
            if (pPopup != null)
            {
                pPopup.Queue();
            }

        }
    }

    private void OnRequestDenied(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // A failure with ERROR_CLAN_IS_FULL still falls through and removes the row; any other
        // failure shows the error popup and returns, keeping the row.
        if (passed == 0)
        {
            WebServiceHandler.GetInstance().StopTimeOut(act);

            if (result == "ERROR_CLAN_IS_FULL")
            {
            }
            else
            {
                //something went wrong during the adding process
                GenericPopup errorpopup = UIPopupManager.GetPopup<GenericPopup>(false);
                errorpopup.Open();
                errorpopup.SetDescription("\n\nOperation failed, try again later!");
                errorpopup.SetSize(new Vector3(150, 80), false);

                return;
            }
        }

        RemoveSelf();
    }
    
    public void SetItem(Hashtable data)
    {
        // The friend, id, name, status and type fields are read without null checks. A Hashtable
        // indexer returns null for a missing key, so a missing field throws when it is indexed or
        // converted, and int.Parse throws on a non-numeric id.
        Hashtable friendData = (Hashtable)data["friend"];

        if (friendData["id"] != null)
        {
            SetInviterID(int.Parse(friendData["id"].ToString()));
        }

        SetRequestID(int.Parse(data["id"].ToString())); //set the request ID

        SetPlayerName(friendData["name"].ToString()); //name of the person who has asked
        if (friendData["clan_name"] != null)
        {
            SetClanName(friendData["clan_name"].ToString());
        }
        else
        {
            SetClanName(string.Empty);
        }

        if (friendData["clan_logo_path"] != null)
        {
            SetClanImage(friendData["clan_logo_path"].ToString());
        }
        else
        {
            SetClanImageActive(false);
        }

        // Must be stored before SetRequestType below, which reads it to choose the label text.
        if (data["lokakit"] != null)
        {
            m_iLokakitId = int.Parse(data["lokakit"].ToString());
        }
        else
        {
            m_iLokakitId = -1;
        }
        
        // Odd indices get the dark color and even ones white, so index 3 is dark and index 4 is
        // white.
        if (iItemIndex % 2 == 1)
            m_spriteBackground.SetColor(Defs.GUI_LIST_DARK_COLOR);
        else
            m_spriteBackground.SetColor(Color.white);
        
        // A waiting request hides the accept and deny buttons and shows the waiting message and
        // remove button; any other status does the opposite.
        if (data["status"].ToString() == "waiting")
        {
            SetButtonsActive(false);
            SetWaitingActive(true);
        }
        else
        {
            SetButtonsActive(true);
            SetWaitingActive(false);
        }

        // The two known type strings are mapped by hand; any other string is converted by name to
        // RequestType.
        if (data["type"].ToString() == "clan_invite")
        {
            SetRequestType(RequestType.ClanInvite);

            //get the clan_id
            if (data["clan_id"] != null)
            {
                string iD = data["clan_id"].ToString();
                m_iClanId = iD.ToInt(0);
            }
        }
        else if (data["type"].ToString() == "friend_request")
        {
            SetRequestType(RequestType.Friendship);
        }
        else
        {
            SetRequestType(UtilityScript.ConvertEnum<RequestType>(data["type"].ToString()));
        }
    }
    
    private void OnClickRemoveFriendRequest()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");

        // Removing acts only on friend requests, as a denial, and on veteran requests, as a
        // cancel; both report to OnRequestDenied.
        if (m_eRequestType == RequestType.Friendship)
            WebServiceHandler.GetInstance().AcceptFriend(m_iRequestId, 0, OnRequestDenied);
        else if (m_eRequestType == RequestType.VeteranSystemRequest)
            WebServiceHandler.GetInstance().ProcessCancelVSRequest(m_iRequestId, OnRequestDenied);
    }

    protected void RemoveSelf()
    {
        // Looks up the social report popup and removes this item from its scroll list.
        SocialReportPopup pSocialReport = UIPopupManager.GetPopup<SocialReportPopup>(false);
        pSocialReport.GetScrollList().RemoveItem(this, true, true);
    }
    
    public void OnClickItem()
    {
        // Opens the player action popup for the inviter, offering add-friend and remove-friend
        // actions combined with a bitwise OR.
        PlayerInfo pPlayerInfo = new PlayerInfo(m_iInviterId, m_sInviterName, -1);
        GenericPlayerActionPopup pGenericPopup = UIPopupManager.GetPopup<GenericPlayerActionPopup>(false);
        if (pGenericPopup != null)
        {
            pGenericPopup.SetPlayerTarget(pPlayerInfo);
            pGenericPopup.SetUITarget(gameObject);
            pGenericPopup.SetActions(GenericPlayerActionPopup.ACTION.FriendAdd | GenericPlayerActionPopup.ACTION.FriendRemove);
            pGenericPopup.Open();
        }
    }
}
