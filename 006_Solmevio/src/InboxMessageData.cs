/*
 * Holds one inbox message's ID, sender ID and name, subject, body and date. Values are set once in
 * the constructor and exposed only through getters, so a stored instance cannot change;
 * InboxManager keeps one as the open message, and compose uses its Subject for the reply template.
 */
using UnityEngine;

public class InboxMessageData
{
    private int m_iMessageID;
    private int m_iSenderID;
    private string m_sSenderName;
    private string m_sSubject;
    private string m_sMessage;
    private string m_sDate;

    /// <summary>
    /// Stores each value as given, with no checks.
    /// </summary>
    public InboxMessageData(int iMessageID, int iSenderID, string sSenderName, string sSubject, string sMessage, string sDate)
    {
        m_iMessageID = iMessageID;
        m_iSenderID = iSenderID;
        m_sSenderName = sSenderName;
        m_sSubject = sSubject;
        m_sMessage = sMessage;
        m_sDate = sDate;
    }
    
    public int MessageID
    {
        get
        {
            return m_iMessageID;
        }
    }
    
    public int SenderID
    {
        get
        {
            return m_iSenderID;
        }
    }

    public string SenderName
    {
        get
        {
            return m_sSenderName;
        }
    }
    
    public string Subject
    {
        get
        {
            return m_sSubject;
        }
    }

    public string Message
    {
        get
        {
            return m_sMessage;
        }
    }

    public string Date
    {
        get
        {
            return m_sDate;
        }    
    }
}
