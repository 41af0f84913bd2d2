/*
 * Sends the veteran and recruit system's web requests and turns each reply into a
 * RenrenorTriggerManager event, so listeners get parsed results rather than raw JSON. Each public
 * Request method calls one WebServiceHandler operation with a callback, and the callback checks
 * passed == 1 before parsing. The player-list requests fire a start event first and share one
 * callback, and both the list and the own-status replies go through ProcessResponsePlayer, which
 * accepts a single object, an array or a nested player_data list. The progress and own-status
 * callbacks fire nothing when a call fails. The link and reward requests pick their operation from
 * the local player's chat role.
 */
using System;

public class VeteranSystemController : SingletonClass<VeteranSystemController>
{

    #region VeteranList
    /// <summary>
    /// Request current player list
    /// </summary>
    public void RequestVeteranList(string sFilter = null)
    {
        // The start event fires before the request is sent; the matching receive event comes from
        // OnRequestVeteranPlayerListResponse, including on failure.
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerListStartRequest);

        // A null or empty filter asks for the recommended list; any other filter is sent as a
        // search.
        if (string.IsNullOrEmpty(sFilter))
        {
            WebServiceHandler.GetInstance().RequestRecommededVeteranList(0, OnRequestVeteranPlayerListResponse);
        }
        else
        {
            // A filter of only spaces passes the empty check above, trims to an empty string and
            // is still sent as a search.
            sFilter = sFilter.Trim();
            WebServiceHandler.GetInstance().ProcessSearchVeteran(sFilter, OnRequestVeteranPlayerListResponse);
        }
    }

    /// <summary>
    /// Request current player list
    /// </summary>
    public void RequestNoobList(string sFilter = null)
    {
        // Same flow as RequestVeteranList but with the recruit operations. Both raise the same
        // start and receive events, so a listener cannot tell from the events which list arrived.
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerListStartRequest);

        if (string.IsNullOrEmpty(sFilter))
        {
            WebServiceHandler.GetInstance().RequestRecommededRecruitList(0, OnRequestVeteranPlayerListResponse);
        }
        else
        {
            sFilter = sFilter.Trim();
            WebServiceHandler.GetInstance().ProcessSearchRecruit(sFilter, OnRequestVeteranPlayerListResponse);
        }
    }

    /// <summary>
    /// My Recruit List request. (For both NEW and VETERAN)
    /// </summary>
    public void RequestMyNoobList()
    {
        // Shares the start event and the list callback with the two list requests above.
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerListStartRequest);

        WebServiceHandler.GetInstance().RequestMyRecruits(OnRequestVeteranPlayerListResponse);
    }

    /// <param name="passed">If true, the API is passed</param>
    /// <param name="act">API act value</param>
    /// <param name="result">The json string returns from the server</param>
    /// <param name="resultJson">Decoded result into JsonObjectHelper</param>
    protected void OnRequestVeteranPlayerListResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // A failed request fires the receive event with an empty list, so listeners waiting since
        // the start event still get a reply.
        var vListResult = new VeteranPlayerData[0];
        if (passed == 1)
        {
            // The result can still be empty when the reply has no result key or holds no player
            // entries.
            vListResult = ProcessResponsePlayer(resultJson);
        }

        // Wrapping keeps the array as a single event argument. A bare VeteranPlayerData[] converts
        // to object[] through array covariance and would be taken as the argument list itself.
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerListReceive, new object[] { vListResult });
    }
    #endregion

    #region RecruitProgress
    /// <summary>
    /// Request VETERAN's recruit progress detail.
    /// </summary>
    /// <param name="iPlayerId"></param>
    public void RequestProgressDetail(int iPlayerId)
    {
        // No start event is raised here; the only event comes from
        // OnRequestProgressDetailResponse.
        WebServiceHandler.GetInstance().RequestRecruitProgress(iPlayerId, OnRequestProgressDetailResponse);
    }

    /// <param name="passed">If true, the API is passed</param>
    /// <param name="act">API act value</param>
    /// <param name="result">The json string returns from the server</param>
    /// <param name="resultJson">Decoded result into JsonObjectHelper</param>
    protected void OnRequestProgressDetailResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // When passed is not 1 no event fires, so listeners get no progress reply at all.
        if (passed == 1)
        {
            // These defaults are sent when result is missing or null or the quest list fails to
            // load: an empty array and not completed.
            bool[] vResult = new bool[0];
            var bFullCompleted = false;

            if (resultJson.ContainsKey("result"))
            {
                var resultHt = resultJson.GetHastable("result");                

                if (resultHt != null)
                {
                    var result2Json = new JsonObjectHelper(resultHt);
                    // The server result is keyed by quest id as a string, but the flags are
                    // ordered by the local quest list, not by the server's keys.
                    var vQuestList = GameDataReader.GetVeteranQuestInfoAll();

                    if (vQuestList == null)
                    {
                        UnityEngine.Debug.LogError("Couldnt load quests in VeteranSystemConfigs.xml !");
                    }
                    else
                    {
                        vResult = new bool[vQuestList.Length];
                        // Starts true and any false flag clears it, so an empty quest list reports
                        // fully completed with an empty array.
                        bFullCompleted = true;

                        for (int i = 0; i < vQuestList.Length; i++)
                        {
                            var iQuestId = vQuestList[i].GetId();
                            // For example, quest ids 1, 2 and 3 with a server result of
                            // {"1":true,"3":true} give [true,false,true] and not completed,
                            // because the missing key 2 reads with the false default.
                            var bResult = result2Json.GetBool(iQuestId.ToString(), false);
                            vResult[i] = bResult;

                            if (!bResult)
                            {
                                bFullCompleted = false;
                            }
                        }
                    }
                }
            }
            // The flags array and the completion flag go out as two separate event arguments.
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerProgressReceive, vResult, bFullCompleted);

        }
    }

    #endregion

    #region Graduation
    /// <summary>
    /// Request VETERAN to graduate recruit when he/she completed all quests
    /// </summary>
    /// <param name="iPlayerId"></param>
    public void RequestGraduate(int iPlayerId)
    {
        WebServiceHandler.GetInstance().ProcessRecruitGraduation(iPlayerId, OnRequestGraduateResponse);
    }

    protected void OnRequestGraduateResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        var bResult = false;
        if (passed == 1)
        {
            // A true bool result counts as success. Otherwise the same key is read again as a
            // string, and the text SUCCESS also counts.
            bResult = resultJson.GetBool("result", false);
            if (!bResult)
            {
                var sResult = resultJson.GetString("result", string.Empty);
                if (sResult == "SUCCESS")
                    bResult = true;
            }
        }

        // Fires on a failed call too, with false.
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerGraduate, bResult);
    }
    #endregion

    #region MyStatus
    /// <summary>
    /// Request my status for VETERAN TYPE
    /// </summary>
    public void RequestMyVeteran()
    {
        // Both own-status requests share OnRequestVeteranPlayer; this one sends no player id,
        // while RequestMyStatus passes Player.ID.
        WebServiceHandler.GetInstance().RequestRecruitProfilePageInfo(OnRequestVeteranPlayer);
    }

    /// <summary>
    /// Request my status for NEW TYPE
    /// </summary>
    public void RequestMyStatus()
    {
        WebServiceHandler.GetInstance().RequestVeteranProfile(Player.ID, OnRequestVeteranPlayer);
    }

    protected void OnRequestVeteranPlayer(int passed, string act, string result, JsonObjectHelper resultJson)
    {

        // When passed is not 1 no detail event fires.
        if (passed == 1)
        {
            VeteranPlayerData pMyData = null;

            bool bGraduated = false;

            VeteranPlayerData[] vResults = ProcessResponsePlayer(resultJson);

            // Only the first parsed player is reported; pMyData stays null when the reply holds no
            // player entry.
            if (vResults.Length > 0)
                pMyData = vResults[0];

            // graduated is read at the top level first and only then inside result; if it is
            // absent in both places it stays false.
            if (resultJson.ContainsKey("graduated"))
            {
                bGraduated = resultJson.GetBool("graduated", false);
            }
            else if (resultJson.ContainsKey("result"))
            {
                var resultHt = resultJson.GetHastable("result");
                if (resultHt != null && resultHt.ContainsKey("graduated"))
                {
                    var rJson = new JsonObjectHelper(resultHt);
                    bGraduated = rJson.GetBool("graduated", false);
                }
            }

            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerDetailReceive, pMyData, bGraduated);
        }
    }
    #endregion

    #region LinkStartOrAccept
    /// <summary>
    /// Send a link request if type is NEW or accept request if type is VETERAN
    /// </summary>
    /// <param name="iPlayerId"></param>
    public void RequestLink(int iPlayerId)
    {
        // Sends a null name, so the link event reports null for it.
        RequestLink(iPlayerId, null);
    }

    public void RequestLink(int iPlayerId, string sPlayerName)
    {

        // Nothing is sent, and no event fires, when the player data or role is missing or the role
        // is neither veteran nor new.
        if (Player.GetInstance().GetData() != null)
        {
            var roleInfo = Player.GetInstance().GetData().GetChatRoleInfo();

            if (roleInfo != null)
            {
                // The two branches differ only in message type. Each lambda captures iPlayerId and
                // sPlayerName so the response event can report which player the request was for.
                if (roleInfo.IsPatent("veteran"))
                {
                    // Veteran accept request from recruit to be one
                    WebServiceHandler.GetInstance().ProcessVSRequest(iPlayerId, ServerMessageType.VSYSTEM_VETERAN_RECRUIT,
                        (passed, act, result, resultJson) => OnRequestLinkResponse(passed, resultJson, iPlayerId, sPlayerName));
                }
                else if (roleInfo.IsPatent("new"))
                {
                    // Send recruit request to veteran player, not started yet
                    WebServiceHandler.GetInstance().ProcessVSRequest(iPlayerId, ServerMessageType.VSYSTEM_RECRUIT_TO_VETERAN,
                        (passed, act, result, resultJson)=> OnRequestLinkResponse(passed, resultJson, iPlayerId, sPlayerName));
                }
            }
        }
    }

    /// <summary>
    /// Only passed decides the outcome; the reply body is not read.
    /// </summary>
    protected void OnRequestLinkResponse(int passed, JsonObjectHelper resultJson, int iPlayerId, string sName)
    {
        var bResult = false;
        if (passed == 1)
        {
            bResult = true;
        }

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerLinkSend, bResult, iPlayerId, sName);
    }
    #endregion

    #region CollectReward
    /// <summary>
    /// Collect reward recruit completed all quests + veteran completed graduated
    /// Does nothing when either of this conditions not achieved.
    /// </summary>
    public void RequestCollectReward()
    {
        // Unlike RequestLink, any role that is not veteran, new included, uses the recruit reward
        // call. Nothing is sent when the data or role is missing.
        if (Player.GetInstance().GetData() != null)
        {
            var roleInfo = Player.GetInstance().GetData().GetChatRoleInfo();

            if (roleInfo != null)
            {
                if (roleInfo.IsPatent("veteran"))
                {
                    WebServiceHandler.GetInstance().ProcessCollectVeteranReward(Player.ID, OnCollectRewardResponse);
                }
                else
                {
                    WebServiceHandler.GetInstance().ProcessCollectRecruitReward(Player.ID, OnCollectRewardResponse);
                }
            }
        }
    }

    protected void OnCollectRewardResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        var bResult = false;
        var bCollectedSomething = false;
        if (passed == 1)
        {
            bResult = true;
            var resultHt = new JsonObjectHelper(resultJson.GetHastable("result"));
            // all_collected true means nothing was left to collect, so bCollectedSomething is its
            // inverse. A missing key reads as false and so reports something collected.
            var bAllCollected = resultHt.GetBool("all_collected", false);

            if (bAllCollected)
            {
                bCollectedSomething = false;
            }
            else
            {
                bCollectedSomething = true;
            }
        }

        // bCollectedSomething can only be true when bResult is true.
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerRewardCollected, bResult, bCollectedSomething);
    }
    #endregion

    #region CancelOrRemove
    /// <summary>
    /// Remove or cancell given noob
    /// </summary>
    /// <param name="iPlayerId"></param>
    public void RequestRemoveNoob(int iPlayerId)
    {
        // Removing a recruit and cancelling training, below, both raise
        // OnVeteranPlayerLinkCancelled, so a listener sees only the bool and not which action it
        // was.
        WebServiceHandler.GetInstance().ProcessRemoveRecruit(iPlayerId, OnRemoveNoobResponse);
    }

    protected void OnRemoveNoobResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        var bResult = false;
        if (passed == 1)
        {
            bResult = true;
        }

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerLinkCancelled, bResult);
    }
    #endregion

    #region CancelTrain
    /// <summary>
    /// Call the web service function ProcessCancelTrainning.
    /// </summary>
    public void RequestCancelTrain()
    {
        // Takes no player id, unlike the remove request.
        WebServiceHandler.GetInstance().ProcessCancelTrainning(OnCancelTrainResponse);
    }

    /// <param name="passed">If true, the API is passed</param>
    /// <param name="act">API act value</param>
    /// <param name="result">The json string returns from the server</param>
    /// <param name="resultJson">Decoded result into JsonObjectHelper</param>
    protected void OnCancelTrainResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        var bResult = false;
        if (passed == 1)
        {
            bResult = true;

        }

        // The same event and outcome rule as OnRemoveNoobResponse.
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerLinkCancelled, bResult);
    }
    #endregion

    #region ProcessResult
    /// <summary>
    /// result may be an object or an array. An array is wrapped in a new table under player_data so
    /// that the Hashtable overload handles both shapes. With no result key, or neither shape, the
    /// returned array is empty.
    /// </summary>
    public static VeteranPlayerData[] ProcessResponsePlayer(JsonObjectHelper pResultJson)
    {
        var vResults = new System.Collections.Generic.List<VeteranPlayerData>();

        if (pResultJson.ContainsKey("result"))
        {
            var resultHastable = pResultJson.GetHastable("result");//It can be multiple
            if (resultHastable != null)
            {
                vResults.AddRange(ProcessResponsePlayer(resultHastable));
            }
            else
            {
                var resultArray = pResultJson.ToArray("result");
                if (resultArray != null)
                {
                    resultHastable = new System.Collections.Hashtable();
                    resultHastable["player_data"] = resultArray;
                    vResults.AddRange(ProcessResponsePlayer(resultHastable));
                }

            }
        }
        return vResults.ToArray();
    }

    /// <summary>
    /// Recursive. A list under player_data is walked element by element, a table under player_data
    /// is recursed into, and a table with id becomes one VeteranPlayerData. A table with neither
    /// key, or null, adds nothing.
    /// </summary>
    public static VeteranPlayerData[] ProcessResponsePlayer(System.Collections.Hashtable pHashtable)
    {
        var vResults = new System.Collections.Generic.List<VeteranPlayerData>();
        if (pHashtable != null)
        {

            // Array
            if (pHashtable.Contains("player_data"))
            {

                var dataObject = pHashtable["player_data"];
                if (dataObject is System.Collections.ArrayList)
                {
                    var values = ((System.Collections.ArrayList)dataObject);

                    for (int i = 0; i < values.Count; i++)
                        vResults.AddRange(ProcessResponsePlayer((System.Collections.Hashtable)values[i]));
                }
                else if (dataObject is System.Collections.Hashtable)
                {
                    vResults.AddRange(ProcessResponsePlayer((System.Collections.Hashtable)dataObject));
                }
            }
            else if (pHashtable.Contains("id"))
            {
                VeteranPlayerData pData = new VeteranPlayerData();
                // The whole table is handed to FromJsonObject, so any fields beside id are read
                // from this same level.
                pData.FromJsonObject(new JsonObjectHelper(pHashtable));
                vResults.Add(pData);
            }
        }
        return vResults.ToArray();
    }
    #endregion


}
