/*
 * Handles system notices for the public chat room using the same paired-tag format as clan
 * notices, under its own prefix. A lazily created single instance queues encoded messages while
 * the public room is not joined. SendMessage sends at once when the room is joined, and
 * TryToSendPendingMessages flushes the queue; in both paths each message is sent with the prefix
 * and also decoded and added to the local public view. DecodeMessage looks up the text for the
 * <msglkk> id and fills its placeholders from <tg_...> pairs, returning an empty string on any
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;


public class GlobalChatSystemMessageController
{
    /// <summary>
    /// Prepended to every message sent to the public room; queued entries are stored without it.
    /// </summary>
    public static string GLOBAL_SYSTEM_MESSAGE_TAG = "[GblSysMsg]";

    protected static string PATTERN_MESSAGE_LOKAKI_ID_TAG = "<msglkk>(.+?)<msglkk>";

    protected static string TAG_PREFIX = "tg_";
    protected static string PATTERN = "<TagName>(.+?)<TagName>";

    private static GlobalChatSystemMessageController m_pInstance = null;

    /// <summary>
    /// Encoded messages waiting for the public room, in send order; a fresh instance after
    /// ClearInstance starts empty.
    /// </summary>
    protected List<string> m_lPendingMessages = null;

    private GlobalChatSystemMessageController()
    {
        m_lPendingMessages = new List<string>();
    }

    public static GlobalChatSystemMessageController Instance
    {
        get
        {
            if (m_pInstance == null)
            {
                m_pInstance = new GlobalChatSystemMessageController();
            }
            return m_pInstance;
        }
    }

    public static void ClearInstance()
    {
        m_pInstance = null;
    }

    public void TryToSendPendingMessages()
    {
        Log("Try to send global pending messages. " + m_lPendingMessages.Count);
        if (m_lPendingMessages.Count > 0 && InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Public) != null && InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Public).IsInRoom())
        {
            // Entries are sent and shown in queue order, and the queue is emptied only after all
            // of them have been sent.
            for (int i = 0; i < m_lPendingMessages.Count; ++i)
            {
                string sMessage = m_lPendingMessages[i];

                InGameChat.GetInstance().SendChatMessage(GLOBAL_SYSTEM_MESSAGE_TAG + sMessage, CHAT_ITEM_TYPE.Public);

                InGameChatMessage inGameMessage = InGameChatMessage.SystemMessage(DecodeMessage(sMessage));
                ChatController.AddMessage(inGameMessage, CHAT_ITEM_TYPE.Public);
            }
            m_lPendingMessages.Clear();
        }
    }

    public void SendMessage(string sEncodedMessage)
    {
        Log("Teste:" + sEncodedMessage);
        // Unlike the clan controller, a direct send here also adds the decoded message to the
        // local view.
        if (InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Public) != null && InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Public).IsInRoom())
        {
            InGameChat.GetInstance().SendChatMessage(GLOBAL_SYSTEM_MESSAGE_TAG + sEncodedMessage, CHAT_ITEM_TYPE.Public);
            InGameChatMessage inGameMessage = InGameChatMessage.SystemMessage(DecodeMessage(sEncodedMessage));
            ChatController.AddMessage(inGameMessage, CHAT_ITEM_TYPE.Public);
        }
        else
        {
            m_lPendingMessages.Add(sEncodedMessage);
        }
    }

    protected string CreatPatternByTag(string sTagName)
    {
        return PATTERN.Replace("<TagName>", sTagName);
    }

    protected string ExtractFromEncodedMessage(string sEncodedMessage, string sPatternTag)
    {
        MatchCollection matches = Regex.Matches(sEncodedMessage, sPatternTag);
        if (matches.Count > 0)
        {
            return matches[0].Groups[1].Value;
        }
        else
        {
            return string.Empty;
        }
    }

    protected MatchCollection ExtractTagsFromLakakiText(string sLokakiText)
    {
        MatchCollection matches = Regex.Matches(sLokakiText, @"\<(.+?)\>");
        if (matches.Count > 0)
        {
            return matches;
        }
        return null;
    }

    /// <summary>
    /// Method responsible for creating the system message into another string and returning the result
    /// </summary>
    public string DecodeMessage(string sEncodedMessage)
    {
        string sDecodedMessage = string.Empty;
        string lokakiIdString = ExtractFromEncodedMessage(sEncodedMessage, PATTERN_MESSAGE_LOKAKI_ID_TAG);
        try
        {
            if (lokakiIdString != string.Empty)
            {
                string lokakiText = Lokaki.GetText(Convert.ToInt32(lokakiIdString));
                MatchCollection tags = ExtractTagsFromLakakiText(lokakiText);
                // Starting from the looked-up text means a text without placeholders is returned
                // as is.
                sDecodedMessage = lokakiText;
                if (tags != null)
                {
                    List<string> tagForPattern = new List<string>();
                    List<string> sendingTag = new List<string>();
                    foreach (Match m in tags)
                    {
                        Log("FOUND A TAG:" + m.Value);
                        tagForPattern.Add(m.Value.ToString());
                        sendingTag.Add(m.Value.ToString().Insert(1, TAG_PREFIX));
                    }

                    sDecodedMessage = lokakiText;
                    for (int i = 0; i < tagForPattern.Count; i++)
                    {
                        string sWord = string.Empty;
                        // These placeholders carry text ids, so their values are parsed and looked
                        // up in turn, while other placeholders take the raw value; for example
                        // "<EventName>" searches "<tg_EventName>(.+?)<tg_EventName>" and passes
                        // the captured id to Lokaki.GetText.
                        if (tagForPattern[i] == "<EventName>" || tagForPattern[i] == "<LeagueName>")
                        {
                            sWord = Lokaki.GetText(Convert.ToInt32(ExtractFromEncodedMessage(sEncodedMessage, CreatPatternByTag(sendingTag[i]))));
                        }
                        else
                        {
                            sWord = ExtractFromEncodedMessage(sEncodedMessage, CreatPatternByTag(sendingTag[i]));
                        }
                        // Replace swaps every occurrence, so a repeated placeholder is filled on
                        // its first pass and later passes find nothing left to replace.
                        sDecodedMessage = sDecodedMessage.Replace(tagForPattern[i], sWord);
                    }
                }
                Log("DECODED_TEXT:" + sDecodedMessage);
                return sDecodedMessage;
            }
            else
            {
                Log("RETURNING A FREAKING EMPTY STRING");
                return string.Empty;
            }
        }
        catch (Exception e)
        {
            // A non-numeric id or any other exception during decoding yields an empty string
            // instead of propagating.
            Log("GOT SOME UNKNOWN ERROR:" + e.StackTrace);
            return string.Empty;
        }
    }

    private void Log(string msg)
    {
        WW.debug.log(WW.debug.cat.Chat, msg);
    }
}
