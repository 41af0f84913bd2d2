using Prime31;
using System.Collections;
using UnityEngine;

/// <summary>
/// Welcome Screen Hot notfication info wrapper for all its data.
/// </summary>
[System.Diagnostics.DebuggerDisplay("Type:{m_eType}, LokakiID:{m_iLokakiId}, Params:{m_vParams.Length}")]
public class WelcomeScreenHotInfo : JsonObjectData
{
    /** Enumeration type of hot info. Need to match back end too. */
    public enum TYPE
    {
        FriendRequest,
        MessagesUnread,
        ClanInviteRequest,
        ClanRequest,
        WarNews
    };

    protected int m_iLokakiId; // Lokaki ID for output string.
    protected TYPE m_eType; // Type of notification.
    protected string[] m_vParams; // Custom parameters for lokaki.

    protected bool m_bRead; // Is the message already read? as we need to check if it's all read when showing too.
    protected string m_sDisplayString;

    /** Default constructor. */
    public WelcomeScreenHotInfo()
    {
    }

    /** Convert to compact json string, if you need to send it to back end. */
    public override string ToJson()
    {
        return string.Empty; // Not used for now.
    }

    /** Parse compact json string if you retrieve it from the back end or to created from stored local file. */
    public override void FromJsonObject(JsonObjectHelper pData)
    {
        if(pData.IsInitialized())
        {
            // Parse ID.
            if(pData.ContainsKey("lokakit_id"))
            {
                m_iLokakiId = pData.GetInt("lokakit_id");
            }

            // Parse TYPE.
            if(pData.ContainsKey("type"))
            {
                m_eType = pData.GetEnum<TYPE>("type");
            }

            // Parse parameters.
            if(pData.ContainsKey("param"))
            {
                // Every entry is stored as its ToString form. GetParam then reads the first
                // character as a type tag.
                ArrayList vParamsParse = pData.ToArray("param");
                m_vParams = new string[vParamsParse.Count];
                for(int i=0; i<m_vParams.Length; i++)
                {
                    m_vParams[i] = vParamsParse[i].ToString();
                }
            }
            else
            {
                // An empty array instead of null lets CreateDisplayString and GetParam index it
                // without null checks.
                m_vParams = new string[0];
            }

            // The display string is built once at parse time, so a later language change does not
            // update it until the data is parsed again.
            m_sDisplayString = this.CreateDisplayString();
            m_bRead = false;
        }
        else
        {
            m_sDisplayString = "You got 2 MellonPan(s)!";
        }
    }

    /** Create showable notification message. */
	protected string CreateDisplayString()
	{
		string sResult = Lokaki.GetText(m_iLokakiId);

        RenrenorColor pColor = (RenrenorColor)Defs.GUI_LIGHT_YELLOW_COLOR;
		if (m_vParams.Length > 0)
		{
			for (int i = 0; i < m_vParams.Length; i++)
			{
				string sParam = GetParam(i);
				// Each parameter is wrapped in a light yellow color tag, then replaces the
				// one-based placeholder: parameter 0 fills "<Param1>".
				sParam = "[#"+pColor.ToHex()+"]" + sParam + "[#]";

				sResult = sResult.Replace("<Param"+(i+1)+">", sParam);
			}
		}

		return sResult;
	}

    /** Gets parameter, if readable of it. */
    protected string GetParam(int iIndex)
    {
        // Checking if the index are valid but we don't want array index overlfow problem later.
        if (iIndex < 0  || iIndex >= this.m_vParams.Length)
        {
            return string.Empty;
        }

        string sParam = this.m_vParams[iIndex];
        if (sParam.Length > 0)
        {
            // An "s" prefix means text and is stripped. An "i" prefix means an integer, shown with
            // thousands formatting, and an unparsable number becomes 0. Any other value is
            // returned unchanged.
            if (sParam[0] == 's')
            {
                return sParam.Substring(1); // Remove its tag.                
            }
            else if (sParam[0] == 'i')
            {
                int iNum;
                int.TryParse(sParam.Substring(1), out iNum);
                return UtilityScript.ThousandFormat(iNum, false);
            }
            else
            {
                return sParam;
            }
        }
		return sParam;
    }

    /** Gets showable message of this. */
    public string GetDisplayString()
    {
        return m_sDisplayString;
    }

    /** Checks if the data is readable or not. */
    public bool IsRead()
    {
        return m_bRead;
    }

    /** Sets this to read or not read. */
    public void SetRead(bool bRead)
    {
        m_bRead = bRead;
    }

    /** Execute action related to this notification. */
    public void ExecuteAction()
    {
        switch(m_eType)
        {
            // Friend requests and clan invites both open the social popup on its Visitor tab.
            case TYPE.FriendRequest: // The same need the same stuffs.
            case TYPE.ClanInviteRequest:
                {
                    // Check its pendings.
                    this.OpenSocialAtTab(SocialReportPopup.TAB.Visitor);
                }
                break;
            case TYPE.MessagesUnread:
                {
                    // Check its pendings.
                    this.OpenSocialAtTab(SocialReportPopup.TAB.Inbox);
                }
                break;
            case TYPE.ClanRequest:
            case TYPE.WarNews:
                {
                    UIPopupManager.OpenPopup<ClanMenuPopup>();
                }
                break;
            default:
                break;
        }
    }

    // This is utility for social at a specific tab.
    protected void OpenSocialAtTab(SocialReportPopup.TAB eTab)
    {
        SocialReportPopup pPopup = UIPopupManager.GetPopup<SocialReportPopup>();
        if (pPopup != null)
        {
            pPopup.Open();
            pPopup.OpenFirst(eTab);
        }
    }

}// End of Notifications

/// <summary>
/// Info wrapper data for the Welcome Screen. This contains all messages to show for a specific player from its backend.
/// </summary>
public class WelcomeScreenHotData
{
    protected WelcomeScreenHotInfo[] m_vHot;
    /// <summary>
    /// This records the last index read through GetInfo and is the base for NextIndex and
    /// PreviousIndex.
    /// </summary>
    protected int m_iIndex; // unreadable but can nav

    /** Constructor. */
    public WelcomeScreenHotData(WelcomeScreenHotInfo[] vHot)
    {
        m_vHot = vHot;
        m_iIndex = 0;
    }

    /** Gets the info by index and marked it as read. */
    public WelcomeScreenHotInfo GetInfo(int iIndex)
    {
        // Stop if we don't have any info data.
        if(m_vHot == null)
        {
            return null;
        }

        // Out of range.
        if(iIndex < 0 || iIndex >= m_vHot.Length)
        {
            return null;
        }

        if(m_vHot[iIndex] != null)
        {
            m_vHot[iIndex].SetRead(true); 
        }

        m_iIndex = iIndex;

        return m_vHot[iIndex];
    }

    /** Gets unread count. */
    public int GetUnreadCount()
    {
        int iUnread = 0;
        if(m_vHot != null)
        {
            for(int i=0; i<m_vHot.Length; i++)
            {
                // Null entries count as unread, because they can never be marked read.
                if(m_vHot[i] == null || m_vHot[i].IsRead() == false)
                {
                    iUnread++;
                }
            }
        }
        return iUnread;
    }

    /** Gets welcome screen hot info list count. */
    public int GetCount()
    {
        if(m_vHot != null)
        {
            return m_vHot.Length;
        }
        return 0;
    }

    public int GetCurrentIndex()
    {
        return m_iIndex;
    }

    /** Gets possible next index for swapping. */
    public int NextIndex()
    {
        // The upper clamp is the count, not count minus one, so on the last item this returns an
        // index that GetInfo rejects with null.
        return Mathf.Clamp(m_iIndex+1, 0, GetCount());
    }

    /** Gets possible previous index for swapping. */
    public int PreviousIndex()
    {
        return Mathf.Clamp(m_iIndex-1, 0, GetCount());
    }
}    // End of WelcomeScreenHotData
