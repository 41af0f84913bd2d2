/*
 * Requests a room's chat history from a SmartFox server extension and turns the reply into a list
 * of InGameChatLogMessage entries for a callback the caller supplies. RequestChatHistory stores
 * the callback and the expected room id, registers OnExtensionResponse for extension responses and
 * sends an "SFSChatHistory" request. OnExtensionResponse joins the returned "history" string array
 * into one string and passes it to LoadHistoryExtension. LoadHistoryExtension splits that string
 * into records of NAME=, CLAN=, MSG= and DATE= attributes and reads the trailing "iIdx=" value
 * through ExtractIndex. The callback fires only when the room id in the response matches the one
 * last requested.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;

using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Core;
using Sfs2X.Entities.Data;

/// <summary>
/// RequestChatHistory(sRoomName, iRoomID, iLastReadIdx, _OnHistoryListResponseHandler);
/// channel: iClanID / eExtensionMessageType.Chat
/// dataObject: Game=game id, player=player id, channel = clan id, message = message
/// results history[hour of day, mil sec][Game || player || channel][responder name][message or translated message]
/// </summary>
public class ChatExtension
{
    private const string ATTR_NAME = "NAME=";
    private const string ATTR_CLAN = "CLAN=";
    private const string ATTR_MSG = "MSG=";
    private const string ATTR_DATE = "DATE=";

    SmartFox m_pSmartFox;
    /// <summary>
    /// Room id of the latest request; a response that carries any other id is ignored.
    /// </summary>
    int m_iRequestRoomID;

    public delegate void ChatHistoryReceivedCallback(List<InGameChatLogMessage> pLogMessage, int iChatIndex);
    /// <summary>
    /// Holds the callback for the latest request only; each new request replaces it and Clear sets
    /// it to null.
    /// </summary>
    ChatHistoryReceivedCallback m_pHistoryReceived = null;

    public ChatExtension(SmartFox pSmartFox)
    {
        m_pSmartFox = pSmartFox;
    }

    public void RequestChatHistory(string sRoomName, int iRoomID, int iLastReadIdx, ChatHistoryReceivedCallback pCallback)
    {
        // The listener is removed and added again on every request, so only one is ever
        // registered; it is removed after a response for the matching room.
        m_pSmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        m_pSmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        m_pHistoryReceived = pCallback;
        m_iRequestRoomID = iRoomID;

        Log("RequestChatHistory sClanId[" + sRoomName + "]  iRoomID[" + iRoomID + "]");

        // "roomId" is sent as the room name string, while the reply's "roomId" is read back as an
        // int and compared with iRoomID.
        var reqObj = new SFSObject();
        reqObj.PutUtfString("from", "Game");
        reqObj.PutInt("logIndex", iLastReadIdx);
        reqObj.PutUtfString("roomId", sRoomName);
        var request = new ExtensionRequest("SFSChatHistory", reqObj);
        m_pSmartFox.Send(request);
    }
    void OnExtensionResponse(BaseEvent pEvent)
    {
        IDictionary pParameters = pEvent.Params;

        // A different extension command reaching this listener falls through with no effect.
        string pCmd = pParameters["cmd"].ToString();

        if (pCmd == "SFSChatHistory")
        {
            ISFSObject dt = (SFSObject)pParameters["params"];

            // The history entries are concatenated with no separator, so record boundaries come
            // only from the ";_NAME" markers inside the text.
            string[] tabs = dt.GetUtfStringArray("history");

            StringBuilder sb = new StringBuilder();
            UTF8Encoding encoding = new UTF8Encoding();

            for(int i=0;i<tabs.Length;i++)
            {
                // send the data again and do the encoding
                byte[] encodedBytes = encoding.GetBytes(tabs[i].ToCharArray(), 0, tabs[i].Length);
                string _part = encoding.GetString(encodedBytes, 0, encodedBytes.Length);

                // add message
                sb.Append( _part );
            }
            string dataObject = sb.ToString();

            // Clan Room Id
            int iRoomId = dt.GetInt("roomId");

            Log(
                "OnExtensionResponse\n  type[" + pEvent.Type + "]" +
                " dataObject:" + dataObject, 2
            );

            LoadHistoryExtension(dataObject, iRoomId);
        }
    }

    void LoadHistoryExtension(string sData, int iRoomId)
    {
        // Example: ";_NAME=Ann;_CLAN=Red;_MSG=hi;_DATE=12:00%x;iIdx=5" splits into "" and
        // "=Ann;_CLAN=Red;_MSG=hi;_DATE=12:00%x;iIdx=5"; the tail trim below leaves
        // "=Ann;_CLAN=Red;_MSG=hi;_DATE=12:00%x".
        var arSFSChatRoomLogsInString = sData.Split(new string[1] { ";_NAME" }, StringSplitOptions.None);

        // extract index form last string
        string m_sLastString = arSFSChatRoomLogsInString[ arSFSChatRoomLogsInString.Length - 1 ];
        if (m_sLastString.Contains(";iIdx="))
        {
            m_sLastString = m_sLastString.Remove( m_sLastString.IndexOf(";iIdx=") );
            arSFSChatRoomLogsInString[ arSFSChatRoomLogsInString.Length - 1 ] = m_sLastString;
        }

        List<InGameChatLogMessage> mlLogs = new List<InGameChatLogMessage>();
        // The index is read from the untrimmed data, so removing the ";iIdx=" tail above does not
        // affect it.
        int iChatIndex = ExtractIndex(sData);

        // a check of room number
        if (iRoomId == m_iRequestRoomID)
        {
            foreach (string m_sMessage in arSFSChatRoomLogsInString)
            {
                // Pieces shorter than two characters, such as the empty piece before the first
                // ";_NAME", are skipped.
                if ( m_sMessage.Length < 2 )
                    continue;
                
                // Restores the ";_NAME" marker removed by the split, so the record splits on ";_"
                // into "", "NAME=Ann", "CLAN=Red", "MSG=hi" and "DATE=12:00%x".
                var m_sSender = ";_NAME" + m_sMessage;

                var LogAttrs = m_sSender.Split(new string[1]{";_"}, StringSplitOptions.None);

                string m_sLogName = string.Empty;
                string m_sLogClan = string.Empty;
                string m_sLogMsg = string.Empty;
                string m_sLogTime = string.Empty;
                // Each attribute is tested against all four keys; a later piece containing a key
                // overwrites the value taken from an earlier one, and a key that never appears
                // leaves its field empty.
                foreach (string m_sAttr in LogAttrs)
                {
                    m_sLogName = (m_sAttr.Contains(ATTR_NAME) ? m_sAttr.Replace(ATTR_NAME, string.Empty).Trim() : m_sLogName);
                    m_sLogClan = (m_sAttr.Contains(ATTR_CLAN) ? m_sAttr.Replace(ATTR_CLAN, string.Empty).Trim() : m_sLogClan);
                    m_sLogMsg = (m_sAttr.Contains(ATTR_MSG) ? m_sAttr.Replace(ATTR_MSG, string.Empty).Trim() : m_sLogMsg);
                    m_sLogTime = (m_sAttr.Contains(ATTR_DATE) ? m_sAttr.Replace(ATTR_DATE, string.Empty).Trim() : m_sLogTime);
                }

                // MUST REMOVE "%"
                var m_nIndex = m_sLogTime.IndexOf('%');
                // Cuts the date at the first '%', so "12:00%x" becomes "12:00"; with no '%', or
                // one at position 0, the whole string is kept.
                m_sLogTime = m_sLogTime.Substring(0, (m_nIndex > 0) ? m_nIndex : m_sLogTime.Length);

                Log("Log: room[" + iRoomId + "] " + m_sLogName + "[" + m_sLogClan + "] said: " + m_sLogMsg + " at[" + m_sLogTime + "]", 3);

                try
                {
                    // A constructor that throws only drops that record; the rest of the list is
                    // still built.
                    mlLogs.Add(new InGameChatLogMessage(m_sLogName, m_sLogClan, m_sLogMsg, m_sLogTime));
                }
                catch (System.Exception pException)
                {
                    Log("CHAT ERROR:" + pException.StackTrace);
                }
            }

            if (m_pHistoryReceived != null)
            {
                // Receives the possibly empty list and the parsed index, which is 5 in the
                // example.
                m_pHistoryReceived(mlLogs, iChatIndex);
            }
            else
            {
                Log("ChatExtension.m_pHistoryReceived == null! has no callback");
            }

            // Reached only for the matching room; after a response for another room the listener
            // stays registered for a later one.
            m_pSmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        }

    }
    protected int ExtractIndex(string m_sData)
    {
        int iChatIndex = 0;
        // Only a match past position 0 is read; otherwise the index stays 0.
        int index = m_sData.IndexOf("iIdx=");
        if (index > 0)
        {
            // For "...;iIdx=5;..." the substring starts at "iIdx=", is cut at the next ';' or '%',
            // loses its key and leaves "5".
            string _no = m_sData.Substring(index);
            if( _no.Contains(";") ) {
                _no = _no.Substring(0, _no.IndexOf(";"));
            }
            if( _no.Contains("%") ) {
                _no = _no.Substring(0, _no.IndexOf("%"));
            }
            _no = _no.Replace("iIdx=", string.Empty);

            // If parsing fails, TryParse sets iChatIndex to 0.
            int.TryParse(_no, out iChatIndex);
        }
        return iChatIndex;
    }

    public void Clear()
    {
        // Only the callback is dropped; a registered listener stays in place, and a later matching
        // response is logged as having no callback.
        m_pHistoryReceived = null;
    }

    void Log(string sLog, int iPriority = 1)
    {
        WW.debug.log(WW.debug.cat.Chat, sLog, iPriority);
    }
}
