/// <summary>
/// Holds a player ID and name, set once by the constructor and exposed only through read-only
/// properties that nothing here changes afterwards.
/// </summary>
public class MessageReceiver
{
    private int m_iPlayerID;
    private string m_sPlayerName;

    public MessageReceiver(int iPlayerID, string sPlayerName)
    {
        m_iPlayerID = iPlayerID;
        m_sPlayerName = sPlayerName;
    }

    public int PlayerID {
        get {
            return m_iPlayerID;
        }
    }

    public string PlayerName {
        get {
            return m_sPlayerName;
        }
    }
}
