/// <summary>
/// Holds one friend invitation as an invite id, a friend id and a friend name, all fixed at
/// construction and exposed through read-only properties.
/// </summary>
public class InviteFriendData
{
    protected int m_iInviteID;
    protected int m_iFriendID;
    protected string m_sFriendName;

    public InviteFriendData(int iInviteID,int iFriendID, string sFriendName)
    {
        m_iInviteID = iInviteID;
        m_iFriendID = iFriendID;
        m_sFriendName = sFriendName;
    }

    public int InviteID { get { return m_iInviteID; } }
    
    public int FriendID { get { return m_iFriendID; } }

    public string FriendName { get { return m_sFriendName; } }
}
