/// <summary>
/// One line of a room's chat history as the chat server's history extension returns it: the
/// sender's name and clan, the message text (as it was sent, see InGameChatMessage) and the time
/// of day it was said ("HH:mm", server time).
/// </summary>
public class InGameChatLogMessage
{
	protected string m_sName;
	protected string m_sClan;
	protected string m_sMessage;
	protected string m_sDate;

	public InGameChatLogMessage(string sName, string sClan, string sMessage, string sDate)
	{
		m_sName = sName ?? string.Empty;
		m_sClan = sClan ?? string.Empty;
		m_sMessage = sMessage ?? string.Empty;
		m_sDate = sDate ?? string.Empty;
	}

	public string GetName()
	{
		return m_sName;
	}

	public string GetClan()
	{
		return m_sClan;
	}

	public string GetMessage()
	{
		return m_sMessage;
	}

	public string GetDate()
	{
		return m_sDate;
	}
}
