/*
 * Builds clan system notices as strings of paired tags, sends them to the clan chat room behind a
 * fixed prefix, and turns such strings back into readable text. A single lazily created instance
 * keeps the player name, enemy clan name, time left and patent that callers set before calling a
 * Send method. Most Send methods check CanSendMessage, concatenate TagWord outputs starting with a
 * <msglkk> text id, hand the result to SendMessage and clear the fields with ResetInfos; the two
 * time-left methods instead fill a looked-up text directly and only add it to the local clan view.
 * SendMessage queues the string while the clan room is not joined, and TryToSendPendingMessages
 * later sends the queue and shows each entry locally through DecodeMessage. DecodeMessage looks up
 * the text for the id, finds its <Name> placeholders and fills each one from the matching
 * <tg_Name> pair.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class ClanChatSystemMessagesController
{
    public const string CLAN_DONATION_TYPE = "Donation";
    /// <summary>
    /// Prepended to every message sent to the clan room; queued entries are stored without it.
    /// </summary>
    public static string CLAN_SYSTEM_MESSAGE_TAG = "[ClnSysMsg]";

    /// <summary>
    /// Each pattern captures, non-greedily, the text between two identical tags;
    /// ExtractFromEncodedMessage uses group 1 of the first match.
    /// </summary>
    protected static string PATTERN_MESSAGE_LOKAKI_ID_TAG = "<msglkk>(.+?)<msglkk>";
    protected static string PATTERN_PLAYER_NAME_TAG = "<tg_PlayerName>(.+?)<tg_PlayerName>";
    protected static string PATTERN_CLAN_NAME_TAG = "<tg_ClanName>(.+?)<tg_ClanName>";
    protected static string PATTERN_TIME_TAG = "<time>(.+?)<time>";
    protected static string PATTERN_ROLE_LOKAKI_ID_TAG = "<tg_role>(.+?)<tg_role>";
    protected static string PATTERN_AMOUNT_TAG = "<tg_Value>(.+?)<tg_Value>";

    /// <summary>
    /// Inserted after '&lt;' to turn a text placeholder such as "&lt;PlayerName&gt;" into the
    /// "&lt;tg_PlayerName&gt;" tag used in encoded messages.
    /// </summary>
    protected static string TAG_PREFIX = "tg_";
    /// <summary>
    /// Template for CreatPatternByTag; both "&lt;TagName&gt;" occurrences are replaced.
    /// </summary>
    protected static string PATTERN = "<TagName>(.+?)<TagName>";
    protected static string PATTERN_DONATION_PLAYER_ID = "<tg_DonateTgtId>(.+?)<tg_DonateTgtId>";

    private static ClanChatSystemMessagesController m_pInstance = null;

    protected string m_sPlayerName = null;
    protected string m_sClanEnemyName = null;
    protected long m_lTimeLeft = default(long);
    /// <summary>
    /// Set by callers and not cleared by ResetInfos, so it keeps its last value across messages.
    /// </summary>
    protected Defs.CLAN_PATENTS m_ePatent = default(Defs.CLAN_PATENTS);
    /// <summary>
    /// Set once by SendTimeLeftToStartsWarMessage; only the constructor clears it, so that notice
    /// is shown once per instance.
    /// </summary>
    protected bool m_bHasSentWarStartsMessage = false;
    /// <summary>
    /// Encoded messages waiting for the clan room, kept in send order.
    /// </summary>
    protected List<string> m_lPendingMessages = null;

    private ClanChatSystemMessagesController()
    {
        m_bHasSentWarStartsMessage = false;
        m_lPendingMessages = new List<string>();
        ResetInfos();
    }

    /// <summary>
    /// Created on first access; after ClearInstance the next access builds a fresh instance with an
    /// empty queue and cleared fields.
    /// </summary>
    public static ClanChatSystemMessagesController Instance
    {
        get
        {
            if (m_pInstance == null)
            {
                m_pInstance = new ClanChatSystemMessagesController();
            }
            return m_pInstance;
        }
    }

    public static void ClearInstance()
    {
        m_pInstance = null;
    }

    /// <summary>
    /// A time left of -1 means none is set; SendWarDeclaredMessage then leaves the time value
    /// empty.
    /// </summary>
    public void ResetInfos()
    {
        m_sPlayerName = string.Empty;
        m_sClanEnemyName = string.Empty;
        m_lTimeLeft = -1;
    }

    public string PlayerName
    {
        get
        {
            return m_sPlayerName;
        }
        set
        {
            m_sPlayerName = value;
        }
    }

    public string ClanEnemyName
    {
        get
        {
            return m_sClanEnemyName;
        }
        set
        {
            m_sClanEnemyName = value;
        }
    }

    public long TimeLeft
    {
        get
        {
            return m_lTimeLeft;
        }
        set
        {
            m_lTimeLeft = value;
        }
    }

    public Defs.CLAN_PATENTS Patent
    {
        get
        {
            return m_ePatent;
        }
        set
        {
            m_ePatent = value;
        }
    }

    public void SendJoinedMessage()
    {
        if (!CanSendMessage())
        {
            return;
        }

        string messageToSend = string.Empty;
        // Produces "<msglkk>1189<msglkk><tg_PlayerName>name<tg_PlayerName>", where the name is the
        // PlayerName set beforehand.
        messageToSend += TagWord(1189.ToString(), PATTERN_MESSAGE_LOKAKI_ID_TAG);
        messageToSend += TagWord(m_sPlayerName, PATTERN_PLAYER_NAME_TAG);

        SendMessage(messageToSend);

        ResetInfos();
    }

    public void SendPromotedMessage()
    {
        if (!CanSendMessage())
        {
            return;
        }

        string messageToSend = string.Empty;
        messageToSend += TagWord(1190.ToString(), PATTERN_MESSAGE_LOKAKI_ID_TAG);
        messageToSend += TagWord(m_sPlayerName, PATTERN_PLAYER_NAME_TAG);
        // The role is stored as a text id derived from the patent, which DecodeMessage looks up
        // again for the <role> placeholder.
        messageToSend += TagWord(DorvenexUtility.ClanPatentLokakiID(m_ePatent).ToString(), PATTERN_ROLE_LOKAKI_ID_TAG);

        SendMessage(messageToSend);

        ResetInfos();
    }

    public void SendDemotedMessage()
    {
        if (!CanSendMessage())
        {
            return;
        }

        string messageToSend = string.Empty;
        messageToSend += TagWord(1191.ToString(), PATTERN_MESSAGE_LOKAKI_ID_TAG);
        messageToSend += TagWord(m_sPlayerName, PATTERN_PLAYER_NAME_TAG);
        messageToSend += TagWord(DorvenexUtility.ClanPatentLokakiID(m_ePatent).ToString(), PATTERN_ROLE_LOKAKI_ID_TAG);

        SendMessage(messageToSend);
        
        ResetInfos();
    }

    public void SendKickedMessage()
    {
        if (!CanSendMessage())
        {
            return;
        }

        string messageToSend = string.Empty;
        messageToSend += TagWord(1192.ToString(), PATTERN_MESSAGE_LOKAKI_ID_TAG);
        messageToSend += TagWord(m_sPlayerName, PATTERN_PLAYER_NAME_TAG);

        SendMessage(messageToSend);

        ResetInfos();
    }

    public void SendLeftMessage()
    {
        if (!CanSendMessage())
        {
            return;
        }

        string messageToSend = string.Empty;
        messageToSend += TagWord(1193.ToString(), PATTERN_MESSAGE_LOKAKI_ID_TAG);
        messageToSend += TagWord(m_sPlayerName, PATTERN_PLAYER_NAME_TAG);

        SendMessage(messageToSend);

        ResetInfos();
    }

    public void SendWarDeclaredMessage()
    {
        if (!CanSendMessage())
        {
            return;
        }

        string messageToSend = string.Empty;
        // Zero or -1 leaves the time empty; a positive seconds value is converted by the
        // DorvenexUtility helpers and written as text.
        if (m_lTimeLeft > 0)
        {
            messageToSend = DorvenexUtility.TicksToHours(DorvenexUtility.SecondsToTick(m_lTimeLeft)).ToString();
        }

        string sLokaki = string.Empty;
        sLokaki += TagWord(1194.ToString(), PATTERN_MESSAGE_LOKAKI_ID_TAG);
        sLokaki += TagWord(m_sClanEnemyName, PATTERN_CLAN_NAME_TAG);
        // sLokaki is built here and then passed to SendMessage.
        sLokaki += TagWord(messageToSend, PATTERN_TIME_TAG);

        SendMessage(sLokaki);

        ResetInfos();
    }

    public void SendReadyForWarMessage()
    {
        if (!CanSendMessage())
        {
            return;
        }

        string sLokaki = string.Empty;
        sLokaki += TagWord(1196.ToString(), PATTERN_MESSAGE_LOKAKI_ID_TAG);

        // Unlike the other Send methods, this one keeps the stored fields.
        SendMessage(sLokaki);
    }

    /// <summary>
    /// Fills the looked-up text directly and adds it only to the local clan view; nothing is sent
    /// to the room and CanSendMessage is not checked.
    /// </summary>
    public void SendTimeLeftToEndsWarMessage()
    {
        string messageToSend = string.Empty;
        long lTimeLeft = ClanInfoController.Instance.WarTimer;
        if (lTimeLeft > 0.0)
        {
            messageToSend = DorvenexUtility.TicksToHours(DorvenexUtility.SecondsToTick(lTimeLeft)).ToString();
        }

        // Goes through the property, so the enemy name is stored in the shared field and then
        // cleared by ResetInfos below.
        ClanEnemyName = ClanInfoController.Instance.WarTargetName;
        string sLokaki = Lokaki.GetText(1195).Replace("<ClanName>", m_sClanEnemyName).Replace("<time>", messageToSend);

        AddMessage(sLokaki);

        ResetInfos();
    }

    public void HasToSendTimeLeftToEndsWar(long lTimeLeft)
    {
        // Fires only when the seconds value equals exactly 43200, 21600 or 3600; a value that
        // skips past these points sends nothing.
        if (lTimeLeft == TimeSpan.FromHours(12.0).TotalSeconds || lTimeLeft == TimeSpan.FromHours(6.0).TotalSeconds || lTimeLeft == TimeSpan.FromHours(1.0).TotalSeconds)
        {
            SendTimeLeftToEndsWarMessage();
        }
    }

    /// <summary>
    /// Uses the same local-only display as above, guarded by the one-time flag.
    /// </summary>
    public void SendTimeLeftToStartsWarMessage()
    {
        if (!m_bHasSentWarStartsMessage)
        {
            m_bHasSentWarStartsMessage = true;

            string messageToSend = string.Empty;
            long lTimeLeft = ClanInfoController.Instance.WarCooldownTime;
            if (lTimeLeft > 0.0)
            {
                messageToSend = DorvenexUtility.TicksToHours(DorvenexUtility.SecondsToTick(lTimeLeft)).ToString();
            }

            ClanEnemyName = ClanInfoController.Instance.WarTargetName;
            string sLokaki = Lokaki.GetText(1194).Replace("<ClanName>", m_sClanEnemyName).Replace("<time>", messageToSend);

            AddMessage(sLokaki);

            ResetInfos();
        }
    }

    public void SendMessage(string sEncodedMessage)
    {
        // Sent at once only while the clan room exists and is joined, otherwise queued; a direct
        // send does not add the message to the local view, whereas flushed queue entries are
        // added.
        if (InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Clan) != null && InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Clan).IsInRoom())
        {
            InGameChat.GetInstance().SendChatMessage(CLAN_SYSTEM_MESSAGE_TAG + sEncodedMessage, CHAT_ITEM_TYPE.Clan);
        }
        else
        {
            m_lPendingMessages.Add(sEncodedMessage);
        }
    }

    public void TryToSendPendingMessages()
    {
        if (m_lPendingMessages.Count > 0 && InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Clan) != null && InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Clan).IsInRoom())
        {
            // Each queued entry is sent with the prefix and also decoded and shown locally; the
            // queue is emptied only after the loop.
            for (int i = 0; i < m_lPendingMessages.Count; ++i)
            {
                string sMessage = m_lPendingMessages[i];

                InGameChat.GetInstance().SendChatMessage(CLAN_SYSTEM_MESSAGE_TAG + sMessage, CHAT_ITEM_TYPE.Clan);

                InGameChatMessage inGameMessage = InGameChatMessage.SystemMessage(DecodeMessage(sMessage));
                ChatController.AddMessage(inGameMessage, CHAT_ITEM_TYPE.Clan);
            }
            m_lPendingMessages.Clear();
        }
    }

    protected void AddMessage(string sMessage)
    {
        ChatController.AddMessage(InGameChatMessage.SystemMessage(sMessage), CHAT_ITEM_TYPE.Clan);
    }

    protected bool CanSendMessage()
    {
        // All four conditions must hold; a Send method that fails this returns before building
        // anything, so its notice is neither sent nor queued and the stored fields are kept.
        if (InGameChat.IsEnabled() && InGameChat.GetInstance().IsConnected() && !InGameChat.GetInstance().IsChangingRoom() && InGameChat.GetInstance().IsRoomExist(InGameChat.GetInstance().GetRoomName(CHAT_ITEM_TYPE.Clan)))
        {
            return true;
        }
        return false;
    }

    protected string TagWord(string sWord, string sPatternTag)
    {
        // Patterns are matched by string value; an unknown pattern yields an empty string, which
        // adds nothing to the message.
        if (sPatternTag == PATTERN_MESSAGE_LOKAKI_ID_TAG)
        {
            return "<msglkk>" + sWord + "<msglkk>";
        }
        else if (sPatternTag == PATTERN_PLAYER_NAME_TAG)
        {
            return "<tg_PlayerName>" + sWord + "<tg_PlayerName>";
        }
        else if (sPatternTag == PATTERN_CLAN_NAME_TAG)
        {
            return "<tg_ClanName>" + sWord + "<tg_ClanName>";
        }
        else if (sPatternTag == PATTERN_TIME_TAG)
        {
            return "<tg_time>" + sWord + "<tg_time>";
        }
        else if (sPatternTag == PATTERN_ROLE_LOKAKI_ID_TAG)
        {
            return "<tg_role>" + sWord + "<tg_role>";
        }
        else if (sPatternTag == PATTERN_AMOUNT_TAG)
        {
            return "<tg_Value>" + sWord + "<tg_Value>";
        }
        else
        {
            return string.Empty;
        }
    }

    protected string ExtractFromEncodedMessage(string sEncodedMessage, string sPatternTag)
    {
        MatchCollection matches = Regex.Matches(sEncodedMessage, sPatternTag);
        if (matches.Count > 0)
        {
            // Example: "<tg_Value>(.+?)<tg_Value>" applied to "...<tg_Value>30<tg_Value>..."
            // returns "30"; with no match the result is empty.
            return matches[0].Groups[1].Value;
        }
        else
        {
            return string.Empty;
        }
    }

    protected string CreatPatternByTag(string sTagName)
    {
        // Example: "<tg_role>" gives "<tg_role>(.+?)<tg_role>".
        return PATTERN.Replace("<TagName>", sTagName);
    }

    protected MatchCollection ExtractTagsFromLakakiText(string sLokakiText)
    {
        // Returns every "<...>" placeholder in text order, duplicates included, or null when there
        // is none.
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
        if (lokakiIdString != string.Empty)
        {
            // Convert.ToInt32 throws if the id is not numeric, and this method does not catch it.
            string lokakiText = Lokaki.GetText(Convert.ToInt32(lokakiIdString));
            MatchCollection tags = ExtractTagsFromLakakiText(lokakiText);
            if (tags != null)
            {
                List<string> tagForPattern = new List<string>();
                List<string> sendingTag = new List<string>();
                foreach (Match m in tags)
                {
                    tagForPattern.Add(m.Value.ToString());
                    sendingTag.Add(m.Value.ToString().Insert(1, TAG_PREFIX));
                }

                sDecodedMessage = lokakiText;
                // Example: text "<PlayerName> joined" yields placeholder "<PlayerName>", search
                // tag "<tg_PlayerName>", value "Ann" from the encoded message and result "Ann
                // joined"; a placeholder with no matching pair is replaced by empty text.
                for (int i = 0; i < tagForPattern.Count; i++)
                {
                    string sWord = string.Empty;
                    // The role value is itself a text id, so it is parsed and looked up instead of
                    // inserted as is.
                    if (tagForPattern[i] == "<role>")
                    {
                        sWord = Lokaki.GetText(Convert.ToInt32(ExtractFromEncodedMessage(sEncodedMessage, CreatPatternByTag(sendingTag[i]))));
                    }
                    else
                    {
                        sWord = ExtractFromEncodedMessage(sEncodedMessage, CreatPatternByTag(sendingTag[i]));
                    }
                    sDecodedMessage = sDecodedMessage.Replace(tagForPattern[i], sWord);
                }
            }
            return sDecodedMessage;
        }
        return string.Empty;
    }

    public void SendDonationMessage(int iAmount, TroopDonationType eType, string sPlayerName, int iPlayerId)
    {
        if (!CanSendMessage())
        {
            return;
        }

        string sLokaki = string.Empty;
        // Any type other than UNIT uses the second text id.
        if (eType == TroopDonationType.UNIT)
        {
            sLokaki += TagWord(1340.ToString(), PATTERN_MESSAGE_LOKAKI_ID_TAG);
        }
        else
        {
            // Potion
            sLokaki += TagWord(1341.ToString(), PATTERN_MESSAGE_LOKAKI_ID_TAG);
        }
        // The donor name comes from the stored PlayerName, while sPlayerName and iPlayerId
        // describe the recipient and go into their own tags.
        sLokaki += TagWord(m_sPlayerName, PATTERN_PLAYER_NAME_TAG);
        sLokaki += TagWord(iAmount.ToString(), PATTERN_AMOUNT_TAG);
        sLokaki += "<tg_TargetPlayer>" + sPlayerName + "<tg_TargetPlayer>";
        sLokaki += "<tg_DonateTgtId>" + iPlayerId + "<tg_DonateTgtId>";

        SendMessage(sLokaki);

        ResetInfos();
    }

    public bool HasDonationTarget(string message)
    {
        // True when the message carries a recipient id pair, as written by SendDonationMessage.
        return Regex.IsMatch(message, PATTERN_DONATION_PLAYER_ID);
    }

    public int ExtractTargetId(string message)
    {
        string sPlayerId = ExtractFromEncodedMessage(message, PATTERN_DONATION_PLAYER_ID);
        int id = -1;
        // TryParse sets id to 0 when the id is missing or not numeric, so such messages yield 0.
        int.TryParse(sPlayerId, out id);
        return id;
    }
}
