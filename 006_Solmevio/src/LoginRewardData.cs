/*
 * Builds one login reward entry from an XML node: SetAttributes reads an id, a type, a weekday and
 * a start and end time of day, then turns each child node into a LoginRewardInfo and picks out a
 * hero reward. The timing methods compare those times with the time of day of a reference date,
 * which defaults to the current server time. Reward queries either return the single hero reward,
 * while the player does not yet own that hero, or filter and total the child rewards by group.
 * SetAttributes must run before any query, because it is the only place that fills these fields.
 */
using System.Xml;
using System;
using System.Collections.Generic;

/// <summary>
/// Represent the login reward information in the config file.
/// </summary>
public class LoginRewardData
{
    /// <summary>
    /// Identifier of the data in XML
    /// </summary>
    protected int m_iId;

    /// <summary>
    /// Type as read from XML; GetRewardType reports Hero instead whenever HasHeroReward holds.
    /// </summary>
    protected TYPE m_eType;

    protected DayOfWeek m_eDay;

    /// <summary>
    /// A time of day, not a date; together with m_stTimeEnd it forms the daily window tested by
    /// IsInEvent.
    /// </summary>
    protected TimeSpan m_stTimeStart;

    protected TimeSpan m_stTimeEnd;

    /// <summary>
    /// Assigned only in SetAttributes and only when the node has child nodes; otherwise it stays
    /// null.
    /// </summary>
    protected LoginRewardInfo[] m_vRewards;

    protected HeroType m_eHeroReward;

    public enum TYPE : int
    {
        Fixed = 0,
        Choice = 1,
        Box = 2,
        Hero = 3,
        // Background states of a day icon (DayRewardIcon) that are no reward type.
        Crystal = 4,
        Completed = 5,
    }

    public LoginRewardData()
    {

    }

    /// <summary>
    /// Sets class attributes with the xml node.
    /// </summary>
    public void SetAttributes(XmlNode node)
    {
        XmlAttribute attr; 
        XmlAttributeCollection attrCol = node.Attributes;
        attr = attrCol["id"];
        if (attr != null)
        {
            // A present but non-numeric id leaves m_iId at 0, since TryParse writes 0 when it
            // fails; only a missing attribute gives -1.
            if (int.TryParse(attr.InnerText, out m_iId))
            {
            }
        }
        else
        {
            m_iId = -1;
        }

        attr = attrCol["type"];
        if (attr != null)
        {
            m_eType = UtilityScript.ConvertEnum<TYPE>(attr.InnerText, TYPE.Fixed);
        }
        else
        {
            m_eType = TYPE.Fixed;
        }

        attr = attrCol["day"];
        if (attr != null)
        {
            // Enum.Parse is case-sensitive here and throws on any name that is not a DayOfWeek
            // member, so a bad day attribute stops SetAttributes before the times and rewards are
            // read.
            m_eDay = (DayOfWeek) Enum.Parse(typeof(DayOfWeek), attr.InnerText);
        }
        else
        {
            m_eDay = DayOfWeek.Sunday;
        }

        attr = attrCol["start"];
        if (attr != null)
        {
            m_stTimeStart = GetTimeSpan(attr.InnerText);
        }
        else
        {
            m_stTimeStart = new TimeSpan(0);
        }

        attr = attrCol["end"];
        if (attr != null)
        {
            m_stTimeEnd = GetTimeSpan(attr.InnerText);
        }
        else
        {
            m_stTimeEnd = new TimeSpan(0);
        }

        if (node.HasChildNodes)
        {
            XmlNodeList rewardsNodeList = node.ChildNodes;
            // One slot per child node, so rewards keep their XML order.
            m_vRewards = new LoginRewardInfo[rewardsNodeList.Count];
            for (int iReward = 0; iReward < m_vRewards.Length; iReward++)
            {
                LoginRewardInfo pRewardInfo = new LoginRewardInfo();
                pRewardInfo.SetAttributes(rewardsNodeList[iReward].Attributes);

                // The last hero child decides the hero reward. A non-hero first child sets it to
                // NOT_DEFINED.
                if (pRewardInfo.IsRewardType<HeroType>())
                {
                    m_eHeroReward = pRewardInfo.GetRewardEnum<HeroType>();
                }
                else if (iReward == 0)
                {
                    m_eHeroReward = HeroType.NOT_DEFINED;
                }
                m_vRewards[iReward] = pRewardInfo;
            }
        }
    }

    protected TimeSpan GetTimeSpan(string sData)
    {
        int[] iTimeHour = new int[3];
        // Expects "h:m:s". Example: "08:30:00" gives 8h30m. A string with any other number of
        // parts gives zero, and a non-numeric part stays 0, so "08:xx:15" gives 8h0m15s.
        string[] sTimeSplit = sData.Split(':');
        if (sTimeSplit.Length == iTimeHour.Length)
        {
            for (int i = 0; i < iTimeHour.Length; i++)
            {
                int iValue;
                if (int.TryParse(sTimeSplit[i], out iValue))
                {
                    iTimeHour[i] = iValue;
                }
            }
        }
        return new TimeSpan(iTimeHour[0], iTimeHour[1], iTimeHour[2]);
    }

    public TimeSpan GetRemainingTimeToStart(DateTime? stDateReference = null)
    {
        if (stDateReference == null)
        {
            // Server time is used as ticks, so the reference keeps the server's clock rather than
            // the device's.
            stDateReference = new DateTime(DorvenexUtility.GetServerTime());
        }

        TimeSpan stTimeReference = new TimeSpan(stDateReference.Value.Hour, stDateReference.Value.Minute, stDateReference.Value.Second);
        // The date part of the reference is dropped. Example: start 10:00:00 with a reference at
        // 08:30:00 gives 01:30:00; at 11:00:00 it gives -01:00:00, meaning the start has already
        // passed today.
        return m_stTimeStart - stTimeReference;
    }

    public TimeSpan GetRemainingTimeToEnd(DateTime? stDateReference = null)
    {
        if (stDateReference == null)
        {
            stDateReference = new DateTime(DorvenexUtility.GetServerTime());
        }

        TimeSpan stTimeReference = new TimeSpan(stDateReference.Value.Hour, stDateReference.Value.Minute, stDateReference.Value.Second);
        return m_stTimeEnd - stTimeReference;
    }


    public Boolean IsInEvent(DateTime? stDateReference = null)
    {
        if (stDateReference == null)
        {
            stDateReference = new DateTime(DorvenexUtility.GetServerTime());
        }
        // Matches only on the configured weekday, with both ends of the window inclusive; a window
        // whose end is earlier than its start matches no time.
        if (stDateReference.Value.DayOfWeek == m_eDay)
        {
            TimeSpan stTimeReference = new TimeSpan(stDateReference.Value.Hour, stDateReference.Value.Minute, stDateReference.Value.Second);
            if (stTimeReference.Ticks >= m_stTimeStart.Ticks && stTimeReference.Ticks <= m_stTimeEnd.Ticks)
            {
                return true;
            }
        }

        return false;
    }

    public int GetId()
    {
        return m_iId;
    }

    public TYPE GetRewardType()
    {
        // The XML type is overridden only while the hero is still unowned, so once the player owns
        // that hero the entry reports its XML type again.
        if (HasHeroReward())
        {
            return TYPE.Hero;
        }
        else
        {
            return m_eType;
        }
    }
    
    public DayOfWeek GetDayOfWeek()
    {
        return m_eDay;
    }

    public TimeSpan GetTimeStart()
    {
        return m_stTimeStart;
    }

    public TimeSpan GetTimeEnd()
    {
        return m_stTimeEnd;
    }

    public LoginRewardInfo[] GetRewards()
    {
        return m_vRewards;
    }

    public LoginRewardInfo[] GetRewards(int iGroup)
    {
        LoginRewardInfo[] vResult;
        // In the hero case iGroup is ignored. The result holds the first child whose reward enum
        // equals the hero, and its single slot stays null if no child matches.
        if (HasHeroReward())
        {
            vResult = new LoginRewardInfo[1];
            HeroType eHeroType = GetHeroReward();
            for (int i = 0; i < m_vRewards.Length; i++)
            {
                if (m_vRewards[i] != null)
                {
                    if (eHeroType.Equals(m_vRewards[i].GetRewardEnum()))
                    {
                        vResult[0] = m_vRewards[i];
                        break;
                    }
                }
            }
        }
        else
        {
            // The capacity only pre-sizes the list; more matching rewards still fit.
            List<LoginRewardInfo> vAllInGroup = new List<LoginRewardInfo>(m_vRewards.Length / 2); //the half of rewards(only one day of reward is in this technique) number is our max number to reserve

            for (int i = 0; i < m_vRewards.Length; i++)
            {
                if (m_vRewards[i].GetGroup() == iGroup)
                {
                    vAllInGroup.Add(m_vRewards[i]);
                }
            }

            // All children of the requested group in XML order; the array is empty if none match.
            vResult = vAllInGroup.ToArray();
        }

        return vResult;
    }

    public void GetRewardGroupsProbability(out int[] vGroups, out float[] vProbability)
    {
        // Sums child probabilities per group. Example: children (group 1, 0.2), (group 2, 0.5) and
        // (group 1, 0.3) give group 1 a total of 0.5 and group 2 a total of 0.5.
        Dictionary<int, float> dctGroupProbability = new Dictionary<int, float>(m_vRewards.Length/2);
        for (int i = 0; i < m_vRewards.Length; i++)
        {
            int iGroup = m_vRewards[i].GetGroup();
            float fProbability = m_vRewards[i].GetProbability();
            if (dctGroupProbability.ContainsKey(iGroup))
            {
                dctGroupProbability[iGroup] += fProbability;
            }
            else
            {
                dctGroupProbability[iGroup] = fProbability;
            }
        }

        vGroups = new int[dctGroupProbability.Count];
        vProbability = new float[dctGroupProbability.Count];

        // vGroups and vProbability are filled in step, so the same index in each describes the
        // same group.
        int j = 0;
        foreach (KeyValuePair<int, float> pair in dctGroupProbability)
        {
            vGroups[j] = pair.Key;
            vProbability[j] = pair.Value;
            j++;
        }
    }

    public int[] GetGroups()
    {
        List<int> vGroup = new List<int>();

        // Yields each distinct group once, in the order it first appears among the children.
        for (int i = 0; i < m_vRewards.Length; i++)
        {
            int iGroup = m_vRewards[i].GetGroup();
            if (!vGroup.Contains(iGroup))
            {
                vGroup.Add(iGroup);
            }
        }

        return vGroup.ToArray();
    }

    /// <summary>
    /// Calculates the local time from initialization of the event from the reference date.
    /// </summary>
    protected DateTime GetEventTimeLocal(DateTime? stDateReference = null)
    {
        if (stDateReference == null)
        {
            stDateReference = new DateTime(DorvenexUtility.GetServerTime());
        }

        // DayOfWeek runs from Sunday (0) to Saturday (6), so the raw difference lies between -6
        // and 6; the same day gives 0.
        int iRemainingDays = m_eDay - stDateReference.Value.DayOfWeek;
        // Days ahead, wrapping the week. Example: event Monday (1) seen on Wednesday (3) gives
        // -2+7=5.
        if (m_eDay < stDateReference.Value.DayOfWeek)
        {
            //Warning assuming 1 week remaining
            iRemainingDays += 7;
        }

        DateTime stCurrentTime = DateTime.Now.AddDays(iRemainingDays);
        return stCurrentTime;
    }

    /// <summary>
    /// Calculates the local time from when the event will start.
    /// </summary>
    public DateTime GetTimeStartLocal(DateTime? stDateReference = null)
    {
        if (stDateReference == null)
        {
            stDateReference = new DateTime(DorvenexUtility.GetServerTime());
        }
        DateTime stTimeStart = GetEventTimeLocal(stDateReference);

        // The start time of day minus the reference time of day is added to the day-shifted date.
        // Example: an event on Monday at 10:00 seen on Wednesday at 09:00 adds 5 days plus 01:00.
        stTimeStart = stTimeStart.Add(GetRemainingTimeToStart(stDateReference));

        return stTimeStart;
    }

    /// <summary>
    /// Calculates the local time from when the event will finish.
    /// </summary>
    public DateTime GetTimeEndLocal(DateTime? stDateReference = null)
    {
        if (stDateReference == null)
        {
            stDateReference = new DateTime(DorvenexUtility.GetServerTime());
        }
        DateTime stTimeStart = GetEventTimeLocal(stDateReference);

        // Same day shift as GetTimeStartLocal, but offset by the end time of the window.
        stTimeStart = stTimeStart.Add(GetRemainingTimeToEnd(stDateReference));

        return stTimeStart;
    }

    public bool HasHeroReward()
    {
        bool bResult = true;
        // True only when a hero is set and the player does not already hold it; with no Player
        // instance or no hero data, a set hero still counts as offered.
        if (m_eHeroReward == HeroType.NOT_DEFINED)
        {
            bResult = false;
        }
        else if (Player.GetInstance() != null)
        {
            HeroData pHeroData = Player.GetInstance().GetHeroData();
            if (pHeroData != null && pHeroData.HasHeroInfo(m_eHeroReward))
            {
                bResult = false;
            }
        }

        return bResult;
    }

    public HeroType GetHeroReward()
    {
        return m_eHeroReward;
    }
}
