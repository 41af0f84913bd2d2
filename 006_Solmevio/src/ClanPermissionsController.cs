/*
 * Tracks which clan actions the local player may take, based on their clan patent. SetPermissions
 * stores the patent and rebuilds the nine permission flags, and the Can* properties read those
 * flags. The kick, promote and demote checks do not use the flags. Those checks compare patents
 * through ComparePatents, which treats a smaller enum value as the higher rank. The single
 * instance is created on first access to Instance. Call SetPermissions before relying on any
 * answer.
 */
using UnityEngine;

public class ClanPermissionsController
{
    /// <summary>
    /// Created lazily by Instance. After ClearInstance, the next access builds a fresh object with
    /// every flag false and the patent at the enum's default value.
    /// </summary>
    private static ClanPermissionsController m_pInstance;

    protected bool m_bInviteToClan = false;
    protected bool m_bAcceptToClan = false;
    protected bool m_bChangeClanMessage = false;
    protected bool m_bChangeClanName = false;
    protected bool m_bChangeMinSugar = false;
    protected bool m_bChangeJoinType = false;
    protected bool m_bDeclareWar = false;
    protected bool m_bAcceptWar = false;
    protected bool m_bDeclineWar = false;

    /// <summary>
    /// Written only by SetPermissions. Every rank check in this class compares against it.
    /// </summary>
    protected Defs.CLAN_PATENTS m_ePlayerPatent;

    private ClanPermissionsController()
    {
        ResetPermissions();
    }

    public static ClanPermissionsController Instance
    {
        get
        {
            if (m_pInstance == null)
            {
                m_pInstance = new ClanPermissionsController();
            }
            return m_pInstance;
        }
    }

    public static void ClearInstance()
    {
        m_pInstance = null;
    }

    private void ResetPermissions()
    {
        m_bInviteToClan = false;
        m_bAcceptToClan = false;
        m_bChangeClanMessage = false;
        m_bChangeClanName = false;
        m_bChangeMinSugar = false;
        m_bChangeJoinType = false;
        m_bDeclareWar = false;
        m_bAcceptWar = false;
        m_bDeclineWar = false;
    }

    private void FullPermission()
    {
        m_bInviteToClan = true;
        m_bAcceptToClan = true;
        m_bChangeClanMessage = true;
        m_bChangeClanName = true;
        m_bChangeMinSugar = true;
        m_bChangeJoinType = true;
        m_bDeclareWar = true;
        m_bAcceptWar = true;
        m_bDeclineWar = true;
    }

    public bool CanManageClan
    {
        get
        {
            // True if any one management flag is set. For example, a SERGEANT passes through
            // invite or accept alone.
            return CanInviteToClan || CanAcceptToClan || CanChangeClanMessage || CanChangeClanName || CanChangeClanMinSugar || CanChangeClanJoinType;
        }
    }

    public bool CanManageWarRequests
    {
        get
        {
            // Needs all three war flags. Through SetPermissions only GENERAL and CAPTAIN get them,
            // so a SERGEANT gets false.
            return CanDeclareWar && CanAcceptWar && CanDeclineWar;
        }
    }

    public bool CanInviteToClan
    {
        get
        {
            return m_bInviteToClan;
        }
    }

    public bool CanAcceptToClan
    {
        get
        {
            return m_bAcceptToClan;
        }
    }

    public bool CanChangeClanMessage
    {
        get
        {
            return m_bChangeClanMessage;
        }
    }

    public bool CanChangeClanName
    {
        get
        {
            return m_bChangeClanName;
        }
    }

    public bool CanChangeClanMinSugar
    {
        get
        {
            return m_bChangeMinSugar;
        }
    }

    public bool CanChangeClanJoinType
    {
        get
        {
            return m_bChangeJoinType;
        }
    }

    public bool CanDeclareWar
    {
        get
        {
            return m_bDeclareWar;
        }
    }

    public bool CanAcceptWar
    {
        get
        {
            return m_bAcceptWar;
        }
    }

    public bool CanDeclineWar
    {
        get
        {
            return m_bDeclineWar;
        }
    }

    public bool CanKickFromClan(Defs.CLAN_PATENTS eKickingPlayerPatent)
    {
        // The player must strictly outrank the target and also rank strictly above SERGEANT, so
        // sergeants and lower can never kick.
        return ComparePatents(m_ePlayerPatent, eKickingPlayerPatent) > 0 && ComparePatents(m_ePlayerPatent, Defs.CLAN_PATENTS.SERGEANT) > 0;
    }

    public bool CanPromote(Defs.CLAN_PATENTS eMemberPatent)
    {
        if (m_ePlayerPatent == Defs.CLAN_PATENTS.GENERAL)
        {
            // A general may promote only members ranked below CAPTAIN, so captains and generals
            // return false.
            if (ComparePatents(eMemberPatent, Defs.CLAN_PATENTS.CAPTAIN) < 0)
            {
                return true;
            }
            return false;
        }
        // Other ranks must outrank the member and rank above SERGEANT.
        return (ComparePatents(m_ePlayerPatent, eMemberPatent) > 0 && ComparePatents(m_ePlayerPatent, Defs.CLAN_PATENTS.SERGEANT) > 0);
    }

    public bool CanDemote(Defs.CLAN_PATENTS eMemberPatent)
    {
        // The member must rank above NONE, so a member already at NONE cannot be demoted further.
        return ComparePatents(m_ePlayerPatent, eMemberPatent) > 0 && ComparePatents(eMemberPatent, Defs.CLAN_PATENTS.NONE) > 0;
    }

    public void SetPermissions(Defs.CLAN_PATENTS ePatent)
    {
        m_ePlayerPatent = ePatent;
        // Clears flags granted by a previous patent before granting the new set.
        ResetPermissions();

        if (m_ePlayerPatent == Defs.CLAN_PATENTS.GENERAL)
        {
            FullPermission();
        }
        else if (m_ePlayerPatent == Defs.CLAN_PATENTS.CAPTAIN)
        {
            // A captain gets everything except renaming the clan, changing the minimum sugar and
            // changing the join type.
            m_bInviteToClan = true;
            m_bAcceptToClan = true;
            m_bChangeClanMessage = true;
            m_bDeclareWar = true;
            m_bAcceptWar = true;
            m_bDeclineWar = true;
        }
        else if (m_ePlayerPatent == Defs.CLAN_PATENTS.SERGEANT)
        {
            m_bInviteToClan = true;
            m_bAcceptToClan = true;
        }
        else
        {
            ResetPermissions();
        }
    }

    public int ComparePatents(Defs.CLAN_PATENTS eMainPatent, Defs.CLAN_PATENTS ePatentToCompareWith)
    {
        // A smaller enum value means a higher rank, so this returns 1 when eMainPatent outranks
        // the other patent, 0 when they are equal and -1 otherwise.
        if (eMainPatent < ePatentToCompareWith)
        {
            return 1;
        }
        if (eMainPatent == ePatentToCompareWith)
        {
            return 0;
        }
        return -1;
    }

    public Defs.CLAN_PATENTS GetNextPatent(Defs.CLAN_PATENTS eCurrentPatent)
    {
        // When the patent ranks below GENERAL, subtracting one from the enum value gives the next
        // rank up. GENERAL, or any value at or above it, returns GENERAL.
        if (ComparePatents(eCurrentPatent, Defs.CLAN_PATENTS.GENERAL) < 0)
        {
            eCurrentPatent = eCurrentPatent - 1;
            return eCurrentPatent;
        }

        return Defs.CLAN_PATENTS.GENERAL;
    }
}
