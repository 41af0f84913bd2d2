/*
 * Holds the player's in-game friends, keyed by player id, in a lazily created shared instance. The
 * server friend list replaces that dictionary wholesale. It also asks Facebook, through a Graph
 * FQL request, which of the user's friends use the app, converts the reply into a JSON array
 * string and hands it to a callback. The invite flow shows the Facebook invite dialog, sends the
 * chosen ids to the server and shows a success popup when the server accepts them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Prime31;

public class FriendsManager
{
	/// <summary>
	/// One pending Facebook callback. A new request replaces it, and it is cleared after it fires.
	/// </summary>
	private CommonDefs.StringParameterCommand m_delOnFriendsComplete;

///////////////////////////////////////////////////////////
// private members
    private static FriendsManager m_pInstance;

    /// <summary>
    /// Structure that contains the friends -- Value - Key
    /// Value will be the friend reference
    /// Key will be the the player Id
    /// </summary>
    private Dictionary<int, object> m_vFriendsList;

	/// <summary>
	/// The last Facebook friends JSON. On a failed request the callback receives this previous
	/// value, which is an empty string before any success.
	/// </summary>
	private string m_sfacebookFriendsJsonData = String.Empty;

    public FriendsManager()
    {
        m_vFriendsList = new Dictionary<int, object>();
    }

///////////////////////////////////////////////////////////
// public access usage
    public static FriendsManager Instance
    {
        get
        {
            // Created on first access. After ClearInstance, the next access builds a fresh, empty
            // manager.
            if (m_pInstance == null)
            {
                m_pInstance = new FriendsManager();
            }

            return m_pInstance;
        }
    }

    public static void ClearInstance()
    {
        m_pInstance = null;
    }

    public void AddFriend(int iId, object pFriendObj)
    {
        // An existing entry is never replaced. A duplicate id is only logged.
        if (!m_vFriendsList.ContainsKey(iId))
        {
            m_vFriendsList.Add(iId, pFriendObj);
        }
        else
        {
            Log("Error " + iId + " Key already exists in the list");
        }
    }

    public void RemoveFriend(int iId)
    {
        if (m_vFriendsList.ContainsKey(iId))
        {
            m_vFriendsList.Remove(iId);
        }
    }

    public void GetFriendsList()
    {
        WebServiceHandler.GetInstance().LoadFriendList(OnRequestFriendListResponse);
    }

    /// <summary>
    /// Will retreive the list of facebook friends using GraphAPI
    /// </summary>
    public void GetFacebookFriends(CommonDefs.StringParameterCommand delOnComplete)
    {
		// Stored before the session check. Without a valid session no request is sent, and the
		// callback waits until a later completion.
		m_delOnFriendsComplete = delOnComplete;
		
        Log("GetFacebookFriends");
        if (RenrenorFacebook.IsSessionValid())
        {
            var param = new Dictionary<string, object>();
            // Selects the name, id and small picture of each friend of the current user who also
            // uses this app.
            param["q"] = "SELECT name,uid,pic_small FROM user WHERE uid IN (SELECT uid2 FROM friend WHERE uid1 = me()) AND is_app_user=1";
            RenrenorDirect.Facebook.SendGraphRequest("/fql", Prime31.HTTPVerb.GET, param, this.OnCheckFriendCompletion);
        }
    }

    /// <summary>
    /// Called when the plugin has checked if this facebook account has this application installed
    /// result = { data = [ {name,uid,pic_small} ] }
    /// </summary>
    private void OnCheckFriendCompletion(string error, object result)
    {
        Log("OnCheckFriendCompletion");
        if (error != null)
        {
            UnityEngine.Debug.LogError(error);
        }
        else
        {
            // The plugin result is encoded back to a JSON string so that JsonObjectHelper can
            // parse it.
            var json = new JsonObjectHelper(Json.encode(result));

            ArrayList parts = new ArrayList();
            ArrayList data = json.ToArray("data");

			Log("data:" + MiniJSON.JsonEncode(Json.encode(result)));

            foreach (Hashtable element in data)
            {
                var friendObj = new JsonObjectHelper(element);
                UnityEngine.Debug.Log("Name:" + friendObj.GetString("name") + " id:" + friendObj.GetString("uid") + " picture:" + friendObj.GetString("pic_small"));
                Hashtable friend = new Hashtable();
                // The Facebook keys are renamed: uid becomes fb_id and pic_small becomes fb_photo,
                // which are the keys IsFriend(string) later looks for.
                friend["fb_id"] = friendObj.GetString("uid");
                friend["name"] = friendObj.GetString("name");
                friend["fb_photo"] = friendObj.GetString("pic_small");
                parts.Add(friend);
            }
            if (parts.Count > 0)
            {
                string sJsonResponse = MiniJSON.JsonEncode(parts);
                m_sfacebookFriendsJsonData = sJsonResponse;
            }
            else
            {
                // No matching friends still produces a valid empty JSON array.
                m_sfacebookFriendsJsonData = "[]";
            }
            Log(m_sfacebookFriendsJsonData);
        }

		// Runs after both errors and successes, so the caller always hears back once per completed
		// request.
		if(m_delOnFriendsComplete != null)
		{
			m_delOnFriendsComplete(m_sfacebookFriendsJsonData);
			m_delOnFriendsComplete = null;
		}
    }


    public bool IsFriend(int iGameId)
    {
        if (m_vFriendsList.ContainsKey(iGameId))
        {
            return true;
        }

        return false;
    }

    public bool IsFriend(string iFacebookId)
    {
        // A linear scan over all friends, comparing the fb_id strings.
        foreach (int key in m_vFriendsList.Keys)
        {
            // Entries added from the server response are JsonObjectHelper, so this cast matches
            // them and those added through AddFriend as JsonObjectHelper.
            JsonObjectHelper jsonObject = m_vFriendsList[key] as JsonObjectHelper;

            if (jsonObject != null && jsonObject.GetString("fb_id") == iFacebookId)
            {
                return true;
            }
        }

        return false;
    }

    private void OnRequestFriendListResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        Log("OnRequestFriendListResponse:" + resultJson.GetString("result"));

        // A zero flag is treated as failure, and the current list is left untouched.
        if (passed == 0)
        {
            Log("Request error" + result);
            return;
        }
        else
        {
            ArrayList arr = resultJson.ToArray("result");

            Log("Friends Size:" + arr.Count);

            // Cleared before refilling, so the response replaces the list instead of merging into
            // it.
            m_vFriendsList.Clear();

            foreach (Object pEntry in arr)
            {
                Hashtable friendHashTable = pEntry as Hashtable;

                if (friendHashTable != null)
                {
                    // Each entry keeps its data under "friend". Entries without an "id" all map to
                    // -1, and only the first of them is kept.
                    var jsonObject = new JsonObjectHelper(friendHashTable["friend"]);

                    if (jsonObject != null)
                    {
                        Log("Adding Friend:" + jsonObject.GetInt("id", -1));
                        
                        if (!m_vFriendsList.ContainsKey(jsonObject.GetInt("id", -1)))
                        {
                            m_vFriendsList.Add(jsonObject.GetInt("id", -1), jsonObject);
                        }
                    }
                }
            }
        }
    }

    private void PrintFriends()
    {
        foreach (int key in m_vFriendsList.Keys)
        {
            JsonObjectHelper jsonObject = m_vFriendsList[key] as JsonObjectHelper;
            Log("Friend:" + MiniJSON.JsonEncode(jsonObject.ToHashtable()));
        }
    }

///////////////////////////////////////////////////////////
// observer stuff
    public void InviteFacebookFriends()
    {
        Log("Show Invite Request");
        RenrenorDirect.Facebook.ShowInviteRequest(Lokaki.GetText(1242), OnInviteFinishCallback);
    }

    private void OnInviteFinishCallback(List<string> vFBFriendIDList, string sRequestID, string sError)
    {
        // A cancelled dialog or an empty selection sends nothing to the server.
        if(vFBFriendIDList == null || vFBFriendIDList.Count < 1)
        {
            return;
        }

        // The selected Facebook ids are sent as a JSON array string.
        WebServiceHandler.GetInstance().InviteFbFriends( vFBFriendIDList.toJson(), OnInviteFriendResponse);
    }
    
    public void OnInviteFriendResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == 0)
        {
            return;
        }

        ShowSuccessPopup();
    }

    private void ShowSuccessPopup()
    {
        GenericPopup pPopup = GenericPopup.Spawn();
        if (pPopup != null)
        {
            pPopup.ShowConfirm(
                Lokaki.GetText(1229),
                Lokaki.GetText(1233), 
                null, 
                Lokaki.GetText(33));
            // The close button is hidden, so the popup is dismissed through its confirm button.
            pPopup.SetCloseButtonVisible(false);
        }
    }

    private void Log(string sMsg)
    {
        // All of this class's logging goes through the FRIENDS debug category.
        WW.debug.log(WW.debug.cat.FRIENDS, sMsg);
    }
}
