/*
 * Displays one clan member row and keeps the member's id, sugar, role, clan and friend state for
 * list code to read back. SetInfo fills everything from one server hashtable, and setting ClanRole
 * converts the role to a patent and respawns the rank icon. PromoteMe and DemoteMe step the role
 * by one, within limits checked through ClanPermissionsController. SetDelegate wires the row's
 * button so handlers receive this item as Data.
 */
using System;
using System.Collections;
using UnityEngine;

public class MemberInfoItem : UIListItemContainer
{
	[SerializeField]
	private SpriteText m_lblSugarValue;

	[SerializeField]
	private SpriteText m_lblDharmaValue;

	[SerializeField]
	private SpriteText m_lblPlayerName;

	[SerializeField]
	private SpriteText m_lblPlayerRanking;

	[SerializeField]
	private UISimpleSprite m_spriteSelector;

	[SerializeField]
	private UISimpleSprite m_spriteFrameBackground;

	[SerializeField]
	private UIButton m_btnSelectItem;

	[SerializeField]
	private SimpleSprite m_imgPatentIcon;

	[SerializeField]
	private SpriteText m_lblLastLogin;

	[SerializeField]
	private UISimpleSprite m_imgOnlineStatus;

	private int m_iSugar;

	private int m_iPlayerId;

	private int m_iClanRole;

	private int m_iClanId;

	private bool m_bIsFriend;

	private ClanIcon m_pPatentIcon;

	private Defs.CLAN_PATENTS m_ePatent;

	private bool m_bIsOnline;

	private void Awake()
	{
		m_bIsFriend = false;
		m_bIsOnline = false;
		// The last-login label starts hidden and is shown only by SetLastLogin.
		m_lblLastLogin.gameObject.SetActive(false);
	}

	public int Sugar
	{
		get
		{
			return m_iSugar;
		}
	}

	public int ClanRole
	{
		get
		{
			return m_iClanRole;
		}
		set
		{
			m_iClanRole = value;
			// Every assignment, including those from PromoteMe and DemoteMe, goes through here, so
			// the patent and icon stay in step with the number.
			m_ePatent = DorvenexUtility.ConvertValueToPatent(m_iClanRole);
			SetPatentIcon(m_ePatent);
		}
	}

	public Defs.CLAN_PATENTS ClanPatent
	{
		get
		{
			return m_ePatent;
		}
	}

	public int ClanId
	{
		get
		{
			return m_iClanId;
		}
		set
		{
			m_iClanId = value;
		}
	}

	public bool IsFriend
	{
		get
		{
			return m_bIsFriend;
		}
		set
		{
			m_bIsFriend = value;
		}
	}

	public void SetPlayerId(int iId)
	{
		m_iPlayerId = iId;
	}

	public int GetPlayerId()
	{
		return m_iPlayerId;
	}

	public void SetName(string sName)
	{
		m_lblPlayerName.Text = sName;
	}

	public void SetRanking(int iRank)
	{
		m_lblPlayerRanking.Text = UtilityScript.ThousandFormat(iRank, false);
	}

	public void SetSugar(int iValue)
	{
		m_iSugar = iValue;
		m_lblSugarValue.Text = UtilityScript.ThousandFormat(m_iSugar, false);
	}

	public void SetDharma(int iValue)
	{
		m_lblDharmaValue.Text = UtilityScript.ThousandFormat(iValue, false);
	}

	public void SetSelected(bool bSelected)
	{
		m_spriteSelector.gameObject.SetActive(bSelected);
	}

	public void SetDelegate(EZInputDelegate delOnClickMember)
	{
		m_btnSelectItem.Data = this;
		m_btnSelectItem.AddInputDelegate(delOnClickMember);
	}

	public void SetFrameColor(Color pColor)
	{
		m_spriteFrameBackground.SetColor(pColor);
	}

	public void SetSelectorColor(Color pColor)
	{
		m_spriteSelector.SetColor(pColor);
	}

	public string GetPlayerName()
	{
		return m_lblPlayerName.Text;
	}

	private void SetPatentIcon(Defs.CLAN_PATENTS ePatent)
	{
		if (m_pPatentIcon != null)
		{
			// The previous icon is despawned before a new one is spawned and made a child, so a
			// row holds at most one patent icon.
			m_pPatentIcon.Despawn();
		}
		m_pPatentIcon = ClanIconFactory.GetInstance().SpawnClanPatentIcon(DorvenexUtility.GetPatentIconName(ePatent), m_imgPatentIcon);
		MakeChild(m_pPatentIcon.gameObject);
	}

	public void PromoteMe()
	{
		// Promotion lowers the role number and is allowed only while the patent compares below
		// CAPTAIN. DemoteMe raises the number while the patent compares above NONE.
		if (ClanPermissionsController.Instance.ComparePatents(m_ePatent, Defs.CLAN_PATENTS.CAPTAIN) < 0)
		{
			ClanRole--;
		}
	}

	public void DemoteMe()
	{
		if (ClanPermissionsController.Instance.ComparePatents(m_ePatent, Defs.CLAN_PATENTS.NONE) > 0)
		{
			ClanRole++;
		}
	}

	public void SetIsOnline(bool bOnline)
	{
		if (bOnline)
		{
			m_bIsOnline = true;
			m_imgOnlineStatus.gameObject.SetActive(true);
		}
		else
		{
			m_bIsOnline = false;
			m_imgOnlineStatus.gameObject.SetActive(false);
		}
	}

	public void SetLastLogin(DateTime pLastLoginDate)
	{
		// Measures elapsed ticks since the login. The label appears only for an offline member
		// after at least 10 minutes: 12 minutes shows the formatted time in place of <time>, while
		// 9 minutes leaves the label hidden. It is never hidden again here.
		long ticks = DorvenexUtility.GetServerTime() - pLastLoginDate.Ticks;
		if (!m_bIsOnline && DorvenexUtility.TicksToMinutes(ticks) >= 10.0)
		{
			string arg = DorvenexUtility.GroupsTimeFormat(DorvenexUtility.ToDateFormat(ticks), 1);
			m_lblLastLogin.gameObject.SetActive(true);
			m_lblLastLogin.Text = Lokaki.GetText(1188).Replace("<time>", arg);
		}
	}

	public void SetInfo(Hashtable hash)
	{
		JsonObjectHelper jsonObjectHelper = new JsonObjectHelper(hash);
		SetName(jsonObjectHelper.GetString("name"));
		SetSugar(jsonObjectHelper.GetInt("throphies", -1));
		SetDharma(jsonObjectHelper.GetInt("dharma_points", -1));
		SetPlayerId(jsonObjectHelper.GetInt("id", -1));
		// Online state must be set before SetLastLogin, which reads it. The sugar value comes from
		// the throphies key.
		SetIsOnline(jsonObjectHelper.GetInt("is_online", -1) > 0);
		SetLastLogin(UtilityScript.GetUnixDate((int)jsonObjectHelper.GetLong("last_save", -1L)));
		IsFriend = FriendsManager.Instance.IsFriend(jsonObjectHelper.GetInt("id", -1));
	}
}
