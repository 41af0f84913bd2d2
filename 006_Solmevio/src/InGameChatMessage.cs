using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// One chat message and what the sender told about himself with it: id, name, clan, chat role,
/// hero and skin, VIP level, queen level, language and sugar, and for the clan's donation requests
/// the request's type, id and free spaces.
///
/// On the chat server a message is a single text; the game sends it as a JSON object (see
/// ToRaw): "m" the text, "n" name, "i" player id, "c" clan id, "r" chat role name, "h" hero,
/// "s" skin, "v" VIP level, "q" queen level, "l" language, "g" sugar, and for a donation request
/// "t" the chat item type, "d" the donation id and "a" the free spaces. A text that is no such
/// object (an admin message, the history of an older client) is read as the plain text.
///
/// The system messages of the clan and global chat controllers travel inside the text with their
/// tag ([ClnSysMsg], [GblSysMsg]); DecodeClanMessage and DecodeGlobalMessage turn them into the
/// localized text.
/// </summary>
public class InGameChatMessage
{
	#region Members

	private const string KEY_MESSAGE = "m";
	private const string KEY_NAME = "n";
	private const string KEY_ID = "i";
	private const string KEY_CLAN = "c";
	private const string KEY_ROLE = "r";
	private const string KEY_HERO = "h";
	private const string KEY_SKIN = "s";
	private const string KEY_VIP = "v";
	private const string KEY_QUEEN = "q";
	private const string KEY_LANGUAGE = "l";
	private const string KEY_SUGAR = "g";
	private const string KEY_TYPE = "t";
	private const string KEY_DONATION = "d";
	private const string KEY_SPACES = "a";

	private const string PATTERN_DONATION_TARGET = "<tg_DonateTgtId>(.+?)<tg_DonateTgtId>";

	protected string m_sMessage = string.Empty;
	protected string m_sName = string.Empty;
	protected int m_iId = -1;
	protected int m_iClanId = -1;
	protected string m_sChatRole = null;
	protected HeroType m_eHero = HeroType.NOT_DEFINED;
	protected AvailableSkin m_eSkin = AvailableSkin.Default;
	protected int m_iVipLevel = 0;
	protected int m_iQueenLevel = 0;
	protected Lokaki.LANGUAGES m_eLanguage = Lokaki.LANGUAGES.English;
	protected int m_iSugar = 0;
	protected CHAT_ITEM_TYPE m_eChatItemType = CHAT_ITEM_TYPE.None;
	protected int m_iDonationId = -1;
	protected int m_iDonationSpaces = -1;
	protected bool m_bSystem = false;

	#endregion

	#region Constructors

	/// <summary>
	/// A message as the chat server delivered it (see the class summary).
	/// </summary>
	public InGameChatMessage(string sRaw)
	{
		m_sMessage = sRaw ?? string.Empty;

		Hashtable hData = null;
		if (m_sMessage.StartsWith("{"))
		{
			try
			{
				hData = MiniJSON.JsonDecode(m_sMessage) as Hashtable;
			}
			catch (Exception)
			{
				hData = null;
			}
		}

		if (hData != null && hData.ContainsKey(KEY_MESSAGE))
		{
			m_sMessage = GetString(hData, KEY_MESSAGE, string.Empty);
			m_sName = GetString(hData, KEY_NAME, string.Empty);
			m_iId = GetInt(hData, KEY_ID, -1);
			m_iClanId = GetInt(hData, KEY_CLAN, -1);
			m_sChatRole = GetString(hData, KEY_ROLE, null);
			m_eHero = (HeroType)GetInt(hData, KEY_HERO, (int)HeroType.NOT_DEFINED);
			m_eSkin = (AvailableSkin)GetInt(hData, KEY_SKIN, (int)AvailableSkin.Default);
			m_iVipLevel = GetInt(hData, KEY_VIP, 0);
			m_iQueenLevel = GetInt(hData, KEY_QUEEN, 0);
			m_eLanguage = (Lokaki.LANGUAGES)GetInt(hData, KEY_LANGUAGE, (int)Lokaki.LANGUAGES.English);
			m_iSugar = GetInt(hData, KEY_SUGAR, 0);
			m_eChatItemType = (CHAT_ITEM_TYPE)GetInt(hData, KEY_TYPE, (int)CHAT_ITEM_TYPE.None);
			m_iDonationId = GetInt(hData, KEY_DONATION, -1);
			m_iDonationSpaces = GetInt(hData, KEY_SPACES, -1);
		}
	}

	public InGameChatMessage(string sMessage, string sName)
	{
		m_sMessage = sMessage ?? string.Empty;
		m_sName = sName ?? string.Empty;
	}

	public InGameChatMessage(string sMessage, string sName, int iId, HeroType eHero, AvailableSkin eSkin, int iClanId,
		Lokaki.LANGUAGES eLanguage, int iVipLevel, int iQueenLevel, int iDonationId, int iDonationSpaces, int iSugar,
		string sChatRole = null, CHAT_ITEM_TYPE eChatItemType = CHAT_ITEM_TYPE.None)
	{
		m_sMessage = sMessage ?? string.Empty;
		m_sName = sName ?? string.Empty;
		m_iId = iId;
		m_eHero = eHero;
		m_eSkin = eSkin;
		m_iClanId = iClanId;
		m_eLanguage = eLanguage;
		m_iVipLevel = iVipLevel;
		m_iQueenLevel = iQueenLevel;
		m_iDonationId = iDonationId;
		m_iDonationSpaces = iDonationSpaces;
		m_iSugar = iSugar;
		m_sChatRole = sChatRole;
		m_eChatItemType = eChatItemType;
	}

	/// <summary>
	/// A line of the game itself (connection state, join notices, decoded system messages).
	/// </summary>
	public static InGameChatMessage SystemMessage(string sMessage)
	{
		InGameChatMessage pMessage = new InGameChatMessage(sMessage, string.Empty);
		pMessage.m_bSystem = true;
		return pMessage;
	}

	/// <summary>
	/// The text this message is sent as.
	/// </summary>
	public string ToRaw()
	{
		Hashtable hData = new Hashtable();
		hData[KEY_MESSAGE] = m_sMessage;
		hData[KEY_NAME] = m_sName;
		hData[KEY_ID] = m_iId;
		hData[KEY_CLAN] = m_iClanId;
		if (m_sChatRole != null)
		{
			hData[KEY_ROLE] = m_sChatRole;
		}
		hData[KEY_HERO] = (int)m_eHero;
		hData[KEY_SKIN] = (int)m_eSkin;
		hData[KEY_VIP] = m_iVipLevel;
		hData[KEY_QUEEN] = m_iQueenLevel;
		hData[KEY_LANGUAGE] = (int)m_eLanguage;
		hData[KEY_SUGAR] = m_iSugar;
		if (m_eChatItemType != CHAT_ITEM_TYPE.None)
		{
			hData[KEY_TYPE] = (int)m_eChatItemType;
			hData[KEY_DONATION] = m_iDonationId;
			hData[KEY_SPACES] = m_iDonationSpaces;
		}
		return MiniJSON.JsonEncode(hData);
	}

	private static string GetString(Hashtable hData, string sKey, string sDefault)
	{
		object oValue = hData[sKey];
		return oValue != null ? oValue.ToString() : sDefault;
	}

	private static int GetInt(Hashtable hData, string sKey, int iDefault)
	{
		object oValue = hData[sKey];
		if (oValue == null)
		{
			return iDefault;
		}
		try
		{
			return Convert.ToInt32(oValue, System.Globalization.CultureInfo.InvariantCulture);
		}
		catch (Exception)
		{
			return iDefault;
		}
	}

	#endregion

	#region Sender

	public int GetId()
	{
		return m_iId;
	}

	public string GetName()
	{
		return m_sName;
	}

	public int GetClanId()
	{
		return m_iClanId;
	}

	public bool HasClan()
	{
		return m_iClanId > 0;
	}

	/// <summary>
	/// The sender's chat role; the role named "NONE" when he sent none.
	/// </summary>
	public ChatRoleInfo GetChatRole()
	{
		return GameDataReader.GetChatRoleInfo(string.IsNullOrEmpty(m_sChatRole) ? "NONE" : m_sChatRole);
	}

	public HeroType GetHeroType()
	{
		return m_eHero;
	}

	public AvailableSkin GetSkinType()
	{
		return m_eSkin;
	}

	public int GetVipLevel()
	{
		return m_iVipLevel;
	}

	public int GetQueenLevel()
	{
		return m_iQueenLevel;
	}

	public Lokaki.LANGUAGES GetLanguage()
	{
		return m_eLanguage;
	}

	public int GetSugarAmount()
	{
		return m_iSugar;
	}

	public bool IsSystemMessage()
	{
		return m_bSystem;
	}

	#endregion

	#region Text

	public string GetMessage()
	{
		return m_sMessage;
	}

	public bool HasMessage()
	{
		return !string.IsNullOrEmpty(m_sMessage);
	}

	public bool ContainsClanTag()
	{
		return m_sMessage.Contains(ClanChatSystemMessagesController.CLAN_SYSTEM_MESSAGE_TAG);
	}

	public bool ContainsGlobalTag()
	{
		return m_sMessage.Contains(GlobalChatSystemMessageController.GLOBAL_SYSTEM_MESSAGE_TAG);
	}

	/// <summary>
	/// Turns the clan system message into its localized text (empty when it can't be read).
	/// </summary>
	public void DecodeClanMessage()
	{
		string sEncoded = m_sMessage.Replace(ClanChatSystemMessagesController.CLAN_SYSTEM_MESSAGE_TAG, string.Empty);
		try
		{
			m_sMessage = ClanChatSystemMessagesController.Instance.DecodeMessage(sEncoded) ?? string.Empty;
		}
		catch (Exception e)
		{
			Debug.LogError("InGameChatMessage.DecodeClanMessage: " + e.Message);
			m_sMessage = string.Empty;
		}
		m_bSystem = true;
	}

	/// <summary>
	/// Turns the global system message into its localized text (empty when it can't be read).
	/// </summary>
	public void DecodeGlobalMessage()
	{
		string sEncoded = m_sMessage.Replace(GlobalChatSystemMessageController.GLOBAL_SYSTEM_MESSAGE_TAG, string.Empty);
		m_sMessage = GlobalChatSystemMessageController.Instance.DecodeMessage(sEncoded) ?? string.Empty;
		m_bSystem = true;
	}

	/// <summary>
	/// The player a clan donation message is for (-1 when it names none).
	/// </summary>
	public int GetDonationTarget()
	{
		Match pMatch = Regex.Match(m_sMessage, PATTERN_DONATION_TARGET);
		int iTarget;
		if (pMatch.Success && int.TryParse(pMatch.Groups[1].Value, out iTarget))
		{
			return iTarget;
		}
		return -1;
	}

	public override string ToString()
	{
		return m_sMessage;
	}

	#endregion

	#region Donation request

	/// <summary>
	/// The kind of a donation request (DonateTroop or DonateDef); None for other messages.
	/// </summary>
	public CHAT_ITEM_TYPE GetChatItemType()
	{
		return m_eChatItemType;
	}

	public bool IsDonationMessage()
	{
		return (m_eChatItemType & (CHAT_ITEM_TYPE.DonateTroop | CHAT_ITEM_TYPE.DonateDef)) != CHAT_ITEM_TYPE.None;
	}

	public int GetDonationID()
	{
		return m_iDonationId;
	}

	public int GetDonationAvailableSpaces()
	{
		return m_iDonationSpaces;
	}

	#endregion
}
