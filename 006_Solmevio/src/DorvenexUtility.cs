using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's shared helpers: the server clock and time texts, number and level formats, the texts,
/// colours, textures and paths of the game's types, prices and purchases, the army, the camera, and
/// the popups and shortcuts several screens open.
/// </summary>
public static class DorvenexUtility
{
	#region Server time

	/// <summary>Server time (ticks) when it was last set, and the real time it was set at.</summary>
	static long		m_lServerTicks		= -1;
	static float	m_fServerTimeSetAt;

	/// <summary>
	/// Sets the server's clock (UTC ticks) as the server gave it.
	/// </summary>
	public static void SetServerTime(long lTicks)
	{
		m_lServerTicks = lTicks;
		m_fServerTimeSetAt = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// The server's clock now (UTC ticks): the last time the server gave plus the real time passed
	/// since; the device's clock while the server gave none.
	/// </summary>
	public static long GetServerTime()
	{
		if (m_lServerTicks < 0)
			return DateTime.UtcNow.Ticks;
		return m_lServerTicks + SecondsToTick(Time.realtimeSinceStartup - m_fServerTimeSetAt);
	}

	public static DateTime GetServerTimeDate()
	{
		return new DateTime(GetServerTime(), DateTimeKind.Utc);
	}

	/// <summary>
	/// The server's clock as a Unix time (seconds since 1970 UTC).
	/// </summary>
	public static int GetServerTimeUnix()
	{
		return (int)((GetServerTime() - UtilityScript.UNIX_EPOCH.Ticks) / TimeSpan.TicksPerSecond);
	}

	/// <summary>
	/// Ticks passed on the server's clock since the date.
	/// </summary>
	public static long GetServerDatePast(DateTime pDate)
	{
		return GetServerTime() - pDate.Ticks;
	}

	/// <summary>
	/// Ticks left on the server's clock until the date (negative once it passed).
	/// </summary>
	public static long GetServerDateRemaining(DateTime pDate)
	{
		return pDate.Ticks - GetServerTime();
	}

	/// <summary>
	/// The next server date at the time of day sTimeOfDay ("H:mm:ss"): today when that time is
	/// still ahead, else tomorrow.
	/// </summary>
	public static DateTime GetServerNextDate(string sTimeOfDay)
	{
		TimeSpan pTimeOfDay;
		if (!TimeSpan.TryParse(sTimeOfDay, CultureInfo.InvariantCulture, out pTimeOfDay))
			pTimeOfDay = TimeSpan.Zero;

		DateTime pNow = GetServerTimeDate();
		DateTime pNext = pNow.Date + pTimeOfDay;
		if (pNext <= pNow)
			pNext = pNext.AddDays(1);
		return pNext;
	}

	/// <summary>
	/// The time left of an event that lasts iDays days, iHours hours and iMinutes minutes from the
	/// player's event login (negative once it ended).
	/// </summary>
	public static TimeSpan GetPlayerRemainingTimeUntilEventEnd(int iDays, int iHours = 0, int iMinutes = 0)
	{
		return new TimeSpan(iDays, iHours, iMinutes, 0) - EventsHelper.GetTotalElapsedTimeSpanEvent();
	}

	#endregion

	#region Tick conversions

	public static long SecondsToTick(double dSeconds)
	{
		return (long)(dSeconds * TimeSpan.TicksPerSecond);
	}

	public static int TicksToSeconds(long lTicks)
	{
		return (int)(lTicks / TimeSpan.TicksPerSecond);
	}

	public static float TicksToSecondsFloat(long lTicks)
	{
		return (float)lTicks / TimeSpan.TicksPerSecond;
	}

	public static double TicksToMinutes(long lTicks)
	{
		return (double)lTicks / TimeSpan.TicksPerMinute;
	}

	public static int TicksToHours(long lTicks)
	{
		return (int)(lTicks / TimeSpan.TicksPerHour);
	}

	public static int TicksToDays(long lTicks)
	{
		return (int)(lTicks / TimeSpan.TicksPerDay);
	}

	#endregion

	#region Time texts

	/// <summary>The Lokaki texts of a day, hour, minute and second count ("&lt;value&gt;d"...).</summary>
	static readonly int[] TIME_GROUP_TEXTS = { 18, 19, 20, 21 };

	/// <summary>
	/// A duration as groups of days, hours, minutes and seconds, each a Lokaki text (18 to 21) with
	/// its two-digit value. Groups that are zero are left out (all of them with bShowZeroGroups
	/// unset), except that a zero duration shows its seconds. iMaxGroups (when above 0) keeps only
	/// the first groups; bSpaced puts a space between groups. A negative duration counts as zero.
	/// </summary>
	public static string ToDateFormat(long lTicks, bool bShowZeroGroups = false, int iMaxGroups = 0, bool bSpaced = false)
	{
		TimeSpan pSpan = new TimeSpan(Math.Max(0L, lTicks));
		int[] vValues = { (int)pSpan.TotalDays, pSpan.Hours, pSpan.Minutes, pSpan.Seconds };

		List<string> vGroups = new List<string>();
		bool bStarted = false;
		for (int i = 0; i < vValues.Length; ++i)
		{
			bool bShow = vValues[i] > 0 || (bShowZeroGroups && bStarted);
			if (!bShow)
				continue;
			bStarted = true;
			vGroups.Add(Lokaki.GetText(TIME_GROUP_TEXTS[i]).Replace("<value>", vValues[i].ToString("00")));
		}
		if (vGroups.Count == 0)
			vGroups.Add(Lokaki.GetText(TIME_GROUP_TEXTS[3]).Replace("<value>", "00"));

		if (iMaxGroups > 0 && vGroups.Count > iMaxGroups)
			vGroups.RemoveRange(iMaxGroups, vGroups.Count - iMaxGroups);
		return string.Join(bSpaced ? " " : string.Empty, vGroups.ToArray());
	}

	/// <summary>
	/// A duration as a whole number of the unit (hours: the hour text of Lokaki 19).
	/// </summary>
	public static string ToDateFormat(long lTicks, TimeUnit eUnit)
	{
		long lHours = Math.Max(0L, lTicks) / TimeSpan.TicksPerHour;
		return Lokaki.GetText(TIME_GROUP_TEXTS[1]).Replace("<value>", lHours.ToString(CultureInfo.InvariantCulture));
	}

	public static string ToDateFormat(long lTicks, int iMaxGroups, bool bSpaced = false)
	{
		return ToDateFormat(lTicks, false, iMaxGroups, bSpaced);
	}

	/// <summary>
	/// A date in the format sFormat (a .NET date format such as "HH:mm"); bNextDay adds the
	/// "next day" mark (text "%Time_Next_Day").
	/// </summary>
	public static string ToDateFormat(DateTime pDate, string sFormat, bool bNextDay = false)
	{
		string sText = pDate.ToString(sFormat, CultureInfo.InvariantCulture);
		if (bNextDay)
			sText = Lokaki.GetText("%Time_Next_Day") + sText;
		return sText;
	}

	/// <summary>
	/// sTemplate with "&lt;Time&gt;" replaced by the date and time ("dd/MM/yyyy HH:mm") of pDate, the
	/// tag its texts give a remaining time in elsewhere.
	/// </summary>
	public static string ToDateTimeFormat(string sTemplate, DateTime pDate)
	{
		return sTemplate.Replace("<Time>", pDate.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// The groups of a time text (each a number with its unit) one after the other.
	/// </summary>
	static List<string> SplitTimeGroups(string sDate)
	{
		List<string> vGroups = new List<string>();
		StringBuilder pGroup = new StringBuilder();
		bool bInUnit = false;
		foreach (char c in sDate)
		{
			if (char.IsWhiteSpace(c))
				continue;
			bool bDigit = char.IsDigit(c);
			if (bDigit && bInUnit)
			{
				vGroups.Add(pGroup.ToString());
				pGroup.Length = 0;
			}
			bInUnit = !bDigit;
			pGroup.Append(c);
		}
		if (pGroup.Length > 0)
			vGroups.Add(pGroup.ToString());
		return vGroups;
	}

	/// <summary>
	/// The first iGroups groups of a time text from ToDateFormat ("01d05h30m" with 2 gives
	/// "01d05h").
	/// </summary>
	public static string GroupsTimeFormat(string sDate, int iGroups = 2)
	{
		List<string> vGroups = SplitTimeGroups(sDate);
		if (vGroups.Count > iGroups)
			vGroups.RemoveRange(iGroups, vGroups.Count - iGroups);
		return string.Concat(vGroups.ToArray());
	}

	/// <summary>
	/// A time text with a space between its groups ("01d05h" gives "01d 05h").
	/// </summary>
	public static string PutSpaceBetweenDate(string sDate)
	{
		return string.Join(" ", SplitTimeGroups(sDate).ToArray());
	}

	/// <summary>
	/// The number of the group of a time text whose unit is sSuffix ("01d05h" with "h" gives "05");
	/// "00" when the text has no such group.
	/// </summary>
	public static string GetTimeFromDate(string sDate, string sSuffix)
	{
		foreach (string sGroup in SplitTimeGroups(sDate))
		{
			int iDigits = 0;
			while (iDigits < sGroup.Length && char.IsDigit(sGroup[iDigits]))
				++iDigits;
			if (sGroup.Substring(iDigits) == sSuffix)
				return sGroup.Substring(0, iDigits);
		}
		return "00";
	}

	static string GetLocaleSuffix(int iGroup)
	{
		return Lokaki.GetText(TIME_GROUP_TEXTS[iGroup]).Replace("<value>", string.Empty).Trim();
	}

	public static string GetLocaleDaySuffix()		{ return GetLocaleSuffix(0); }
	public static string GetLocaleHourSuffix()		{ return GetLocaleSuffix(1); }
	public static string GetLocaleMinuteSuffix()	{ return GetLocaleSuffix(2); }
	public static string GetLocaleSecondSuffix()	{ return GetLocaleSuffix(3); }

	/// <summary>
	/// A countdown in seconds as "m:ss".
	/// </summary>
	public static string TimeToStringFormat(long lSeconds)
	{
		lSeconds = Math.Max(0L, lSeconds);
		return (lSeconds / 60).ToString(CultureInfo.InvariantCulture) + ":" + (lSeconds % 60).ToString("00");
	}

	/// <summary>
	/// The day's name in the language in use.
	/// </summary>
	public static string ToDayOfWeekString(this DayOfWeek eDay)
	{
		string sCulture;
		switch (Lokaki.GetUsingLanguage())
		{
			case Lokaki.LANGUAGES.BR:		sCulture = "pt-BR";	break;
			case Lokaki.LANGUAGES.SP:		sCulture = "es";	break;
			case Lokaki.LANGUAGES.TR:		sCulture = "tr";	break;
			case Lokaki.LANGUAGES.KR:		sCulture = "ko";	break;
			case Lokaki.LANGUAGES._RUSSIAN:	sCulture = "ru";	break;
			default:						sCulture = "en";	break;
		}
		return CultureInfo.GetCultureInfo(sCulture).DateTimeFormat.GetDayName(eDay);
	}

	#endregion

	#region Number formats

	/// <summary>
	/// A level as its number; with iMaxLevel at 0 or above, no higher than it.
	/// </summary>
	public static string ToLevelFormat(this int iLevel, int iMaxLevel = -1)
	{
		if (iMaxLevel >= 0 && iLevel > iMaxLevel)
			iLevel = iMaxLevel;
		return iLevel.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A value and, when given, its change: "value (change)".
	/// </summary>
	public static string ToInfoFormat(string sValue, string sChange = null)
	{
		if (string.IsNullOrEmpty(sChange))
			return sValue;
		return sValue + " (" + sChange + ")";
	}

	public static string ToHealthFormat(float fHealth)
	{
		return UtilityScript.ThousandFormat((long)Mathf.RoundToInt(fHealth));
	}

	public static string ToGenericFloatFormat(float fValue)
	{
		return UtilityScript.ThousandFormatFloat(fValue);
	}

	/// <summary>
	/// A range in tiles (5 world units each); bTiles false gives the world units.
	/// </summary>
	public static string ToRangeFormat(float fRange, bool bTiles = false)
	{
		return UtilityScript.ThousandFormatFloat(bTiles ? fRange / 5f : fRange);
	}

	/// <summary>
	/// An amount of money in dollars ("$4.99").
	/// </summary>
	public static string ToCurrencyFormat(float fValue)
	{
		return "$" + fValue.ToString("0.00", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A clan badge's number as its texture names it ("07").
	/// </summary>
	public static string GetBadgeFormat(int iBadge)
	{
		return iBadge.ToString("00");
	}

	/// <summary>
	/// Sprite text colour tags ("[#rrggbb]", "[#]") as rich text tags ("&lt;color=#rrggbb&gt;",
	/// "&lt;/color&gt;").
	/// </summary>
	public static string ConvertHexColorTagsToRichTextTags(string sText)
	{
		if (string.IsNullOrEmpty(sText))
			return sText;

		StringBuilder pBuilder = new StringBuilder(sText.Length);
		int i = 0;
		while (i < sText.Length)
		{
			if (sText[i] == '[' && i + 1 < sText.Length && sText[i + 1] == '#')
			{
				int iEnd = sText.IndexOf(']', i);
				if (iEnd > 0)
				{
					string sHex = sText.Substring(i + 2, iEnd - i - 2);
					pBuilder.Append(sHex.Length == 0 ? "</color>" : "<color=#" + sHex + ">");
					i = iEnd + 1;
					continue;
				}
			}
			pBuilder.Append(sText[i]);
			++i;
		}
		return pBuilder.ToString();
	}

	/// <summary>
	/// A URL with its "&lt;language&gt;" and "%language%" tags replaced by the chosen language.
	/// </summary>
	public static string ReplaceUrlTags(string sUrl)
	{
		if (string.IsNullOrEmpty(sUrl))
			return sUrl;
		string sLanguage = GameSaver.GetLanguage().ToString();
		return sUrl.Replace("<language>", sLanguage).Replace("%language%", sLanguage);
	}

	#endregion

	#region Texts of the game's types

	// Names come from the [LokakiID] of the enum value (UtilityScript.GetEnumLokakiText): its first
	// id is the name, its second the description. A value without one shows its member name. Texts
	// the enums give no id for are looked up by key: "Mission_<MISSION>", "Trash_<level>",
	// "Hero_Bios_<HeroType>", "Hero_Tips_<HeroType>", "ClanPatent_<CLAN_PATENTS>",
	// "League_<LEAGUE>", "Cash_Pack_<value>", "Cash_Pack_Description_<value>".

	public static string HeroTypeToString(HeroType eType)
	{
		return UtilityScript.GetEnumLokakiText(eType);
	}

	public static string EnemyTypeToString(this EnemyType eType)
	{
		return UtilityScript.GetEnumLokakiText(eType);
	}

	public static string BuildingTypeToString(BUILDING_TYPE eType)
	{
		return UtilityScript.GetEnumLokakiText(eType);
	}

	public static string ResourceTypeToString(this RESOURCE_TYPE eType)
	{
		return UtilityScript.GetEnumLokakiText(eType);
	}

	public static string SkillTypeToString(SkillType eType)
	{
		return UtilityScript.GetEnumLokakiText(eType, 0);
	}

	public static string SkillTypeToDescription(SkillType eType)
	{
		return UtilityScript.GetEnumLokakiText(eType, 1);
	}

	public static string SkillVisionTypeToString(VISION_TYPE eType)
	{
		return UtilityScript.GetEnumLokakiText(eType);
	}

	public static string ShoppingSectionTypeToString(SHOPPING_SECTION eSection)
	{
		return UtilityScript.GetEnumLokakiText(eSection);
	}

	public static string GetMissionName(MISSION eMission)
	{
		return Lokaki.GetText("Mission_" + eMission);
	}

	public static string GetTrashName(int iLevel)
	{
		return Lokaki.GetText("Trash_" + iLevel);
	}

	public static string GetHeroBios(HeroType eHero)
	{
		return Lokaki.GetText("Hero_Bios_" + eHero);
	}

	public static string GetHeroTips(HeroType eHero)
	{
		return Lokaki.GetText("Hero_Tips_" + eHero);
	}

	public static string ClanPatentToString(Defs.CLAN_PATENTS ePatent)
	{
		return Lokaki.GetText(ClanPatentLokakiID(ePatent));
	}

	/// <summary>
	/// The text id of a clan rank's name (sent in clan chat messages, which every client reads in
	/// its own language); -1 when the table has none.
	/// </summary>
	public static int ClanPatentLokakiID(Defs.CLAN_PATENTS ePatent)
	{
		return Lokaki.GetTextId("ClanPatent_" + ePatent);
	}

	/// <summary>
	/// The text id of a league's name; -1 when the table has none.
	/// </summary>
	public static int LeagueNameLokakiID(LEAGUE eLeague)
	{
		return Lokaki.GetTextId("League_" + eLeague);
	}

	/// <summary>
	/// A clan role number (1 general ... 3 sergeant) as its rank; any other number is NONE.
	/// </summary>
	public static Defs.CLAN_PATENTS ConvertValueToPatent(int iRole)
	{
		if (Enum.IsDefined(typeof(Defs.CLAN_PATENTS), iRole))
			return (Defs.CLAN_PATENTS)iRole;
		return Defs.CLAN_PATENTS.NONE;
	}

	/// <summary>
	/// The icon of a clan rank ("Patent_GENERAL"...).
	/// </summary>
	public static string GetPatentIconName(Defs.CLAN_PATENTS ePatent)
	{
		return "Patent_" + ePatent;
	}

	/// <summary>
	/// The skill an upgrade's type names (the skill data's upgrade type); UPGRADE_SKILL_ICON when it
	/// names none.
	/// </summary>
	public static SkillType UpgradeStringToEnum(string sUpgradeType)
	{
		return UtilityScript.ConvertEnum<SkillType>(sUpgradeType, SkillType.UPGRADE_SKILL_ICON);
	}

	/// <summary>
	/// The name of a crystal pack of iPackValue (0: the free crystals).
	/// </summary>
	public static string CashTypeToString(int iPackValue)
	{
		return Lokaki.GetText("Cash_Pack_" + iPackValue);
	}

	public static string CashTypeToDescription(int iPackValue)
	{
		return Lokaki.GetText("Cash_Pack_Description_" + iPackValue);
	}

	public static string CashTypeToImagePath(int iPackValue)
	{
		return "Textures/GUI/Shopping/CashPack_" + iPackValue;
	}

	#endregion

	#region Building names in saves

	/// <summary>
	/// Building classes written shortened in the base saves ("ct").
	/// </summary>
	static readonly Dictionary<Type, string> BUILDING_CLASS_SHORT_NAMES = new Dictionary<Type, string>
	{
		{ typeof(BaseTower),		"BT" },
		{ typeof(NanoBotsCamp),		"NBC" },
		{ typeof(NanoBotsFactory),	"NBF" },
	};

	/// <summary>
	/// The name a base save gives a building class: "BT", "NBC", "NBF" for towers, camps and
	/// factories, else the class name.
	/// </summary>
	public static string ToBuildingClassTypeName(Type pType)
	{
		string sName;
		if (BUILDING_CLASS_SHORT_NAMES.TryGetValue(pType, out sName))
			return sName;
		return pType.Name;
	}

	/// <summary>
	/// The building class a base save names; null when no building class has that name.
	/// </summary>
	public static Type ParseBuildingClassTypeName(string sName)
	{
		if (string.IsNullOrEmpty(sName))
			return null;

		foreach (KeyValuePair<Type, string> pPair in BUILDING_CLASS_SHORT_NAMES)
		{
			if (pPair.Value == sName)
				return pPair.Key;
		}

		Type pType = typeof(BaseBuilding).Assembly.GetType(sName, false);
		if (pType != null && typeof(BaseBuilding).IsAssignableFrom(pType) && !pType.IsAbstract)
			return pType;
		return null;
	}

	public static string ToBuildingEnumName(BUILDING_TYPE eType)
	{
		return eType.ToString();
	}

	/// <summary>
	/// The building type a base save names ("bt"); _NONE when it names none.
	/// </summary>
	public static BUILDING_TYPE ParseBuildingEnumName(string sName)
	{
		return UtilityScript.ConvertEnum<BUILDING_TYPE>(sName, BUILDING_TYPE._NONE);
	}

	#endregion

	#region Save versions

	/// <summary>
	/// Marks a save with its format version ("_version").
	/// </summary>
	public static void AddJSonVersion(Hashtable pHashtable, int iVersion)
	{
		pHashtable["_version"] = iVersion;
	}

	/// <summary>
	/// The format version of a save; -1 when it has none.
	/// </summary>
	public static int GetJSonVersion(JsonObjectHelper pJson)
	{
		return pJson.GetInt("_version", -1);
	}

	#endregion

	#region Colours

	/// <summary>
	/// The colour a resource's amounts are written in.
	/// </summary>
	public static Color GetResourceColor(this RESOURCE_TYPE eType)
	{
		switch (eType)
		{
			case RESOURCE_TYPE.Thorium:		return new Color(1f, 0.84f, 0.25f);
			case RESOURCE_TYPE.Nano:		return new Color(0.85f, 0.45f, 1f);
			case RESOURCE_TYPE.Cash:
			case RESOURCE_TYPE.FreeCash:
			case RESOURCE_TYPE.AdCash:		return new Color(0.45f, 1f, 0.45f);
			case RESOURCE_TYPE.Trophy:		return new Color(1f, 0.7f, 0.2f);
			default:						return Color.white;
		}
	}

	/// <summary>
	/// The colour of a unit's card: defenders' cards are blue, attackers' green.
	/// </summary>
	public static Color GetGambEnemyCardColor(EnemyType eType)
	{
		return IsEnemyTypeDefensor(eType) ? new Color(0.55f, 0.75f, 1f) : new Color(0.6f, 1f, 0.6f);
	}

	/// <summary>
	/// The back of a unit's card: its vision type (iVision), what it targets (the vision type's
	/// text) and its description (text "Unit_Description_&lt;unit&gt;").
	/// </summary>
	public static void GetGambEnemyCardInfoFlippedWithGamb(EnemyType eType, out int iVision, out string sTarget, out string sDescription)
	{
		UnitData? pData = GameDataReader.GetEnemyData(eType, 0);
		VISION_TYPE eVision = pData.HasValue ? pData.Value.GetVisionTypeEnum() : VISION_TYPE.All;
		iVision = (int)eVision;
		sTarget = SkillVisionTypeToString(eVision);
		sDescription = Lokaki.GetText("Unit_Description_" + GameDataReader.EnemyTypeToName(eType));
	}

	/// <summary>
	/// A sprite's buttons in their normal colour, or greyed out when not enabled.
	/// </summary>
	public static void SetButtonColor(AutoSpriteControlBase pButton, bool bEnabled)
	{
		if (pButton == null)
			return;
		pButton.SetColor(bEnabled ? Color.white : (Color)CommonDefs.DEFAULT_COLOR_DISABLED);
	}

	#endregion

	#region Textures, paths and pools

	static Texture2D LoadTexture(string sPath)
	{
		return Resources.Load(sPath, typeof(Texture2D)) as Texture2D;
	}

	static string SkinSuffix(AvailableSkin eSkin)
	{
		return eSkin == AvailableSkin.Default ? string.Empty : "_" + eSkin;
	}

	/// <summary>
	/// A hero's portrait in a skin: the locked portrait when not bUnlocked, the small one when
	/// bSmall, the framed one when bFramed.
	/// </summary>
	public static Texture2D GetTextureForHeroPortrait(HeroType eHero, AvailableSkin eSkin = AvailableSkin.Default, bool bUnlocked = true, bool bSmall = false, bool bFramed = false)
	{
		string sPath = "Textures/GUI/HeroPortraits/" + eHero + SkinSuffix(eSkin);
		if (!bUnlocked)	sPath += "_Locked";
		if (bSmall)		sPath += "_Small";
		if (bFramed)	sPath += "_Frame";
		return LoadTexture(sPath);
	}

	/// <summary>
	/// The chat portrait of a hero (small when bSmall).
	/// </summary>
	public static Texture2D GetTextureForChatPortrait(HeroType eHero, AvailableSkin eSkin, bool bSmall)
	{
		return LoadTexture("Textures/GUI/ChatPortraits/" + eHero + SkinSuffix(eSkin) + (bSmall ? "_Small" : string.Empty));
	}

	public static Texture2D GetTextureForChatPortrait(HeroType eHero, bool bSmall)
	{
		return GetTextureForChatPortrait(eHero, AvailableSkin.Default, bSmall);
	}

	/// <summary>
	/// The chat portrait of a line sent by no player (the system, a developer).
	/// </summary>
	public static Texture2D GetTextureForChatPortrait(ChatPortraitType eType, bool bSmall)
	{
		return LoadTexture("Textures/GUI/ChatPortraits/" + eType + (bSmall ? "_Small" : string.Empty));
	}

	/// <summary>
	/// The icon of a chat role (by its name).
	/// </summary>
	public static Texture2D GetTextureForChatRole(string sRole)
	{
		return LoadTexture("Textures/GUI/ChatRoles/" + sRole);
	}

	public static Texture2D GetTextureForChatRole(ChatRoleInfo pRole)
	{
		return pRole == null ? null : GetTextureForChatRole(pRole.GetName());
	}

	/// <summary>
	/// The battle button texture of a hero's skin (the pressed one when bSelected).
	/// </summary>
	public static Texture2D GetGUISkinTexture(HeroType eHero, AvailableSkin eSkin, bool bSelected)
	{
		return DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.UISkinTextures, eHero + SkinSuffix(eSkin) + (bSelected ? "_On" : "_Off"));
	}

	/// <summary>
	/// The battle button texture of a skin item of the shop (its hero and skin).
	/// </summary>
	public static Texture2D GetGUISkinTexture(CollectableItemData pData)
	{
		if (pData == null)
			return null;
		return GetGUISkinTexture((HeroType)pData.m_sDataInt.ToInt(), pData.GetSkinType(), true);
	}

	/// <summary>
	/// The badge of a VIP rank, in the size iSize (0 small, 1 big).
	/// </summary>
	public static Texture2D GetVipTexture(int iVipRank, int iSize = 0)
	{
		return LoadTexture("Textures/GUI/Vip/Vip" + iVipRank + (iSize > 0 ? "_Big" : string.Empty));
	}

	/// <summary>
	/// The troop card of a unit (in the TroopItem bundle) for a card style (0 normal, 1 flipped,
	/// 4 empty).
	/// </summary>
	public static string GetEnemyPath(EnemyType eType, int iStyle = 0)
	{
		return GameDataReader.EnemyTypeToName(eType) + "_" + iStyle;
	}

	/// <summary>
	/// The troop card of a unit in a render mode (a member of the bundles' render modes).
	/// </summary>
	public static string GetEnemyPath(EnemyType eType, Enum eRenderMode)
	{
		return GameDataReader.EnemyTypeToName(eType) + "_" + eRenderMode;
	}

	/// <summary>
	/// The icon of an achievement group (greyed when not bEnabled).
	/// </summary>
	public static string GetAchievementIconPath(AchievementDefs.GROUP_TYPE eGroup, bool bEnabled)
	{
		return "Textures/GUI/Achievements/" + eGroup + (bEnabled ? string.Empty : "_Off");
	}

	public static string GetMissionIconPath(MISSION eMission, bool bLocked = false)
	{
		return "Textures/GUI/Missions/" + eMission + (bLocked ? "_Locked" : string.Empty);
	}

	/// <summary>
	/// The prefab of a hero's portrait sprite, by portrait style.
	/// </summary>
	public static string GetNewHeroPortraitPath(int iStyle, HeroType eHero)
	{
		return "Prefabs/GUI/HeroPortraits/Portrait" + iStyle + "_" + eHero;
	}

	/// <summary>
	/// The pool named sPoolName; made (from the prefab sPrefabName of the heroes bundle, kept over
	/// level loads) when it does not exist yet. Null when the prefab is missing.
	/// </summary>
	public static SpawnPool ForceGetHeroPool(string sPoolName, string sPrefabName)
	{
		SpawnPool pPool;
		if (PoolManager.Pools != null && PoolManager.Pools.TryGetValue<SpawnPool>(sPoolName, out pPool) && pPool != null)
			return pPool;

		GameObject pPrefab = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.HeroesPrefabs, sPrefabName);
		if (pPrefab == null)
			return null;

		pPool = SpawnPool.Create(pPrefab, sPoolName, false, 0, 0);
		UnityEngine.Object.DontDestroyOnLoad(pPool.gameObject);
		return pPool;
	}

	/// <summary>
	/// The pool of a hero's level-up model.
	/// </summary>
	public static SpawnPool GetHeroesGUIModelPool(HeroType eHero)
	{
		string sName = ResourceDefs.GetHeroPrefabName(eHero, 3);
		return ForceGetHeroPool(sName + "Pool", sName);
	}

	/// <summary>
	/// The scale of a hero's model on screens: its visual model scale in the hero config.
	/// </summary>
	public static float GetHeroesGUIScale(HeroType eHero)
	{
		UnitConfig pConfig = GameDataReader.GetHeroConfig(eHero, UnitConfig.Side.Player);
		return pConfig != null ? pConfig.GetVisualModel().Scale : 1f;
	}

	/// <summary>Popup textures kept loaded by the popups that use them often.</summary>
	static readonly Dictionary<string, Texture2D> m_dRetainedTextures = new Dictionary<string, Texture2D>();

	static void RetainPopupTexture(string sName)
	{
		if (!m_dRetainedTextures.ContainsKey(sName))
			m_dRetainedTextures[sName] = LoadTexture("Textures/GUI/Popups/" + sName);
	}

	public static void RemainPopupTextureEnemy()		{ RetainPopupTexture("Enemy"); }
	public static void RemainPopupTextureGuild()		{ RetainPopupTexture("Guild"); }
	public static void RemainPopupTextureShopping()		{ RetainPopupTexture("Shopping"); }
	public static void RemainPopupTextureSocial()		{ RetainPopupTexture("Social"); }

	#endregion

	#region Platform

	/// <summary>
	/// Z offset of the shop buttons in front of the panels.
	/// </summary>
	public const float ESHOP_BUTTON_Z = -5f;

	/// <summary>
	/// The platform name sent to the server.
	/// </summary>
	public static string GetPlatform()
	{
#if UNITY_ANDROID
		return "Android";
#else
		return Application.platform.ToString();
#endif
	}

	#endregion

	#region Prices and purchases

	/// <summary>
	/// The price of iCount units at iPrice each.
	/// </summary>
	public static int ApplyPriceDiscount(int iPrice, int iCount)
	{
		return iPrice * iCount;
	}

	/// <summary>
	/// The price after a price factor (0.8 takes 20 % off), rounded.
	/// </summary>
	public static int ApplyPriceDiscount(int iPrice, float fFactor)
	{
		return Mathf.RoundToInt(iPrice * fFactor);
	}

	/// <summary>
	/// The price factor of a shop entry (1 when there is none).
	/// </summary>
	public static float GetShoppingInfoFinalPriceFactor(ShoppingInfo pInfo)
	{
		if (pInfo == null || pInfo.GetPriceFactor() <= 0f)
			return 1f;
		return pInfo.GetPriceFactor();
	}

	/// <summary>
	/// The price of an offer pack without the offer: the store price of its normal product; null
	/// when the entry has no offer or the store has no such product.
	/// </summary>
	public static float? GetPackOldPrice(ShoppingInfo pInfo)
	{
		if (pInfo == null || !pInfo.HasOfferProduct())
			return null;
		QuabeBex.StoreProduct pProduct = RenrenorDirect.Store.GetProductByName(pInfo.GetProductName());
		if (pProduct == null)
			return null;
		return RenrenorStringExtensions.ToFloat(pProduct.Price, 0f);
	}

	/// <summary>
	/// The resource a unit or building is bought with (Thorium, else Nano, else crystals) and its
	/// price after the price factor.
	/// </summary>
	public static void GetDataPrice(out int iPrice, out RESOURCE_TYPE eType, UnitData pData, float fFactor = 1f)
	{
		if (pData.HasPriceThorium() && pData.GetPriceThorium() > 0)
		{
			eType = RESOURCE_TYPE.Thorium;
			iPrice = pData.GetPriceThorium();
		}
		else if (pData.HasPriceNano() && pData.GetPriceNano() > 0)
		{
			eType = RESOURCE_TYPE.Nano;
			iPrice = pData.GetPriceNano();
		}
		else if (pData.HasPriceCash() && pData.GetPriceCash() > 0)
		{
			eType = RESOURCE_TYPE.Cash;
			iPrice = pData.GetPriceCash();
		}
		else
		{
			eType = RESOURCE_TYPE.Undefined;
			iPrice = 0;
		}
		iPrice = ApplyPriceDiscount(iPrice, fFactor);
	}

	/// <summary>
	/// The player's amount of a resource.
	/// </summary>
	static int GetPlayerResource(RESOURCE_TYPE eType)
	{
		PlayerInfo pData = Player.GetInstance().GetData();
		switch (eType)
		{
			case RESOURCE_TYPE.Thorium:	return pData.GetThorium();
			case RESOURCE_TYPE.Nano:	return pData.GetNano();
			case RESOURCE_TYPE.Cash:	return pData.GetCash();
			default:					return 0;
		}
	}

	/// <summary>
	/// True when the player has iAmount of the resource; iPlayerValue is what the player has.
	/// </summary>
	public static bool PlayerMayPurchase(RESOURCE_TYPE eType, int iAmount, out int iPlayerValue)
	{
		iPlayerValue = GetPlayerResource(eType);
		return eType == RESOURCE_TYPE.Undefined || iPlayerValue >= iAmount;
	}

	/// <summary>
	/// True when the player can pay the unit or building (after the price factor); eType is the
	/// resource it costs and iMissing how much of it the player lacks (0 when enough).
	/// </summary>
	public static bool PlayerMayPurchase(UnitData pData, out RESOURCE_TYPE eType, out int iMissing, float fFactor = 1f)
	{
		int iPrice, iPlayerValue;
		GetDataPrice(out iPrice, out eType, pData, fFactor);
		bool bMay = PlayerMayPurchase(eType, iPrice, out iPlayerValue);
		iMissing = bMay ? 0 : iPrice - iPlayerValue;
		return bMay;
	}

	public static bool PlayerMayPurchase(UnitData pData, float fFactor = 1f)
	{
		RESOURCE_TYPE eType;
		int iMissing;
		return PlayerMayPurchase(pData, out eType, out iMissing, fFactor);
	}

	/// <summary>
	/// Takes iAmount of the resource from the player.
	/// </summary>
	public static void PlayerBuyData(RESOURCE_TYPE eType, int iAmount)
	{
		PlayerInfo pData = Player.GetInstance().GetData();
		switch (eType)
		{
			case RESOURCE_TYPE.Thorium:	Player.SpendThorium(iAmount);	break;
			case RESOURCE_TYPE.Nano:	Player.SpendNano(iAmount);		break;
			case RESOURCE_TYPE.Cash:	pData.RemoveCash(iAmount);		break;
		}
	}

	/// <summary>
	/// Charges the player the price of iCount units or buildings.
	/// </summary>
	public static void PlayerBuyData(UnitData pData, int iCount = 1)
	{
		int iPrice;
		RESOURCE_TYPE eType;
		GetDataPrice(out iPrice, out eType, pData);
		PlayerBuyData(eType, ApplyPriceDiscount(iPrice, iCount));
	}

	/// <summary>
	/// Charges the player the price of the unit or building after the price factor.
	/// </summary>
	public static void PlayerBuyData(UnitData pData, float fFactor)
	{
		int iPrice;
		RESOURCE_TYPE eType;
		GetDataPrice(out iPrice, out eType, pData, fFactor);
		PlayerBuyData(eType, iPrice);
	}

	/// <summary>
	/// Crystals worth an amount of a resource (Thorium, Nano) or of time in seconds (Undefined):
	/// linear between the server's conversion points, and past the last one along the last segment.
	/// Nothing costs nothing; anything else costs at least one crystal.
	/// </summary>
	public static int CalcResourceToGems(RESOURCE_TYPE eType, int iAmount)
	{
		if (iAmount <= 0)
			return 0;

		int[] vRange, vGems;
		GetGemsConversion(eType, out vRange, out vGems);
		int iPoints = Mathf.Min(vRange == null ? 0 : vRange.Length, vGems == null ? 0 : vGems.Length);
		if (iPoints == 0)
			return iAmount;
		if (iPoints == 1)
			return Mathf.Max(1, vGems[0]);

		int i = 0;
		while (i < iPoints - 2 && iAmount > vRange[i + 1])
			++i;
		float fSpan = Mathf.Max(1, vRange[i + 1] - vRange[i]);
		float fGems = vGems[i] + (iAmount - vRange[i]) * (vGems[i + 1] - vGems[i]) / fSpan;
		return Mathf.Max(1, Mathf.CeilToInt(fGems));
	}

	/// <summary>
	/// The amount the crystal conversion starts at: iAmount, raised to the first conversion point.
	/// </summary>
	public static int CalcMinimunResourceToGemsValue(RESOURCE_TYPE eType, int iAmount)
	{
		int[] vRange, vGems;
		GetGemsConversion(eType, out vRange, out vGems);
		if (vRange == null || vRange.Length == 0)
			return iAmount;
		return Mathf.Max(iAmount, vRange[0]);
	}

	static void GetGemsConversion(RESOURCE_TYPE eType, out int[] vRange, out int[] vGems)
	{
		vRange = null;
		vGems = null;
		ServerDefs pDefs = WebServiceHandler.GetInstance() != null ? WebServiceHandler.GetInstance().m_ServerDefs : null;
		if (pDefs == null)
			return;

		switch (eType)
		{
			case RESOURCE_TYPE.Thorium:
				vRange = pDefs.GetGoldConversionRange();
				vGems = pDefs.GetGoldConversionGems();
				break;
			case RESOURCE_TYPE.Nano:
				vRange = pDefs.GetElixirConversionRange();
				vGems = pDefs.GetElixirConversionGems();
				break;
			default:
				vRange = pDefs.GetTimeConversionRange();
				vGems = pDefs.GetTimeConversionGems();
				break;
		}
	}

	/// <summary>
	/// The amount of a resource that fills fPercentage (0 to 1) of the player's storage.
	/// </summary>
	public static int GetResourcePercentage(RESOURCE_TYPE eType, float fPercentage)
	{
		PlayerInfo pData = Player.GetInstance().GetData();
		int iMax = eType == RESOURCE_TYPE.Nano ? pData.GetMaximumNano() : pData.GetMaximumThorium();
		return Mathf.RoundToInt(iMax * fPercentage);
	}

	/// <summary>
	/// The VIP rank a total spending reaches: the highest rank whose minimum purchase it meets (0
	/// below the first).
	/// </summary>
	public static int GetVipRankForSpendAmount(float fSpent)
	{
		VipData[] vVip = GameDataReader.GetVipDataAll();
		int iRank = 0;
		if (vVip == null)
			return iRank;
		for (int i = 0; i < vVip.Length; ++i)
		{
			if (vVip[i] != null && fSpent >= vVip[i].GetMinPurchase() && vVip[i].GetRank() > iRank)
				iRank = vVip[i].GetRank();
		}
		return iRank;
	}

	/// <summary>
	/// A starter pack's data ("workers,shieldSeconds,cash,name" or "amount,price,days,restriction"):
	/// its four fields.
	/// </summary>
	public static void GetStarterPackInfo(string sData, out int iFirst, out int iSecond, out int iThird, out string sFourth)
	{
		string[] vFields = (sData ?? string.Empty).Split(',');
		iFirst	= vFields.Length > 0 ? vFields[0].ToInt() : 0;
		iSecond	= vFields.Length > 1 ? vFields[1].ToInt() : 0;
		iThird	= vFields.Length > 2 ? vFields[2].ToInt() : 0;
		sFourth	= vFields.Length > 3 ? vFields[3].Trim() : string.Empty;
	}

	/// <summary>
	/// A worker pack's data ("days,cash"): its days and its crystal amount text.
	/// </summary>
	public static void GetWorkerPackInfo(string sData, out int iDays, out string sCashAmount)
	{
		string[] vFields = (sData ?? string.Empty).Split(',');
		iDays		= vFields.Length > 0 ? vFields[0].ToInt() : 0;
		sCashAmount	= vFields.Length > 1 ? vFields[1].Trim() : string.Empty;
	}

	/// <summary>
	/// The crystal price of the next worker: the data lists the price of each worker in turn
	/// ("250,500,1000,2000"); past the list, the last price.
	/// </summary>
	public static int GetWorkerPrice(string sData, int iWorkerAmount)
	{
		string[] vPrices = (sData ?? string.Empty).Split(',');
		if (vPrices.Length == 0)
			return 0;
		int iIndex = Mathf.Clamp(iWorkerAmount - 1, 0, vPrices.Length - 1);
		return vPrices[iIndex].ToInt();
	}

	/// <summary>
	/// A shield's length in seconds: of its shop data "id;seconds", the part after the ';'.
	/// </summary>
	public static int GetShieldDuration(string sData)
	{
		return sData.Substring(sData.IndexOf(';') + 1).ToInt();
	}

	/// <summary>
	/// The trophies a battle gives (iResult 1 for a win) or takes (0 for a loss): the server's
	/// reward range, moved towards its top when the defender has more trophies than the attacker
	/// (iTrophyDifference below 0) and towards its bottom when fewer.
	/// </summary>
	public static int CalculateTrophyAmount(int iTrophyDifference, bool bWar, int iDefenderMainHallLevel, int iResult)
	{
		ServerDefs pDefs = WebServiceHandler.GetInstance().m_ServerDefs;
		int iWar = bWar ? 1 : 0;
		int iMin = pDefs.GetBattleTrophyEarningRewardMin(iWar);
		int iMax = pDefs.GetBattleTrophyEarningRewardMax(iWar);
		int iDiffMin = pDefs.GetBattleTrophyDifferenceMin(iWar);
		int iDiffMax = pDefs.GetBattleTrophyDifferenceMax(iWar);

		float fT = 0.5f;
		if (iDiffMax != iDiffMin)
			fT = Mathf.InverseLerp(iDiffMax, iDiffMin, iTrophyDifference);
		if (iResult == 0)
			fT = 1f - fT;
		return Mathf.RoundToInt(Mathf.Lerp(iMin, iMax, fT));
	}

	/// <summary>
	/// Type, amount and raw data of a reward written as type and data texts: "army" with
	/// "UNIT,amount", "crystal"/"gold"/"elixir" with the amount, or an enum member name (resource,
	/// unit, hero, skin) with the amount.
	/// </summary>
	public static void ParseRewardInfo(string sType, string sData, out Enum eType, out int iAmount, out string sRawData)
	{
		eType = null;
		iAmount = 0;
		sRawData = sData;
		sType = sType == null ? string.Empty : sType.Trim();

		switch (sType)
		{
			case "army":
			{
				string[] vFields = (sData ?? string.Empty).Split(',');
				eType = GameDataReader.EnemyTypeToNameInverse(vFields[0].Trim());
				iAmount = vFields.Length > 1 ? vFields[1].ToInt() : 0;
				return;
			}
			case "crystal":	eType = RESOURCE_TYPE.Cash;		iAmount = sData.ToInt();	return;
			case "gold":	eType = RESOURCE_TYPE.Thorium;	iAmount = sData.ToInt();	return;
			case "elixir":	eType = RESOURCE_TYPE.Nano;		iAmount = sData.ToInt();	return;
		}

		Type[] vEnums = { typeof(RESOURCE_TYPE), typeof(EnemyType), typeof(HeroType), typeof(AvailableSkin) };
		foreach (Type pEnum in vEnums)
		{
			if (sType.Length > 0 && Enum.IsDefined(pEnum, sType))
			{
				eType = (Enum)Enum.Parse(pEnum, sType);
				iAmount = sData.ToInt();
				return;
			}
		}
	}

	/// <summary>
	/// The login reward save text as PlayerInfo.GetLoginRewardData reads it back: the reward's id
	/// ("id"), whether it was collected ("co") and its group ("gr", left out when null).
	/// </summary>
	public static string GetLoginRewardJson(int iId, bool bCollected, int? iGroup)
	{
		Hashtable pData = new Hashtable();
		pData["id"] = iId;
		pData["co"] = bCollected;
		if (iGroup.HasValue)
			pData["gr"] = iGroup.Value;
		return JsonObjectHelper.Encode(pData);
	}

	/// <summary>
	/// The experience factor of battles: the running event's (a double experience event's
	/// multiplier), times the current hero's boost factor while it has one.
	/// </summary>
	public static float GetTotalExpFactor()
	{
		float fFactor = SingletonClass<GameEventsManager>.GetInstance().GetXpEventMultiplier();
		HeroInfo pHero = Player.GetInstance() != null ? Player.GetInstance().GetHeroInfo() : null;
		if (pHero != null && pHero.HasBoost())
			fFactor *= pHero.GetBoostFactor();
		return fFactor;
	}

	/// <summary>
	/// How far (0 to 1) a hero is through its current level.
	/// </summary>
	public static float GetHeroExpProgress(HeroType eHero)
	{
		HeroInfo pInfo = Player.GetInstance().GetHeroData().GetHeroInfo(eHero);
		if (pInfo == null)
			return 0f;
		return ExperienceSystem.GetLevelProgress(eHero, pInfo.GetExperience(), pInfo.GetLevel());
	}

	#endregion

	#region Rewards

	/// <summary>
	/// Checks that the player's storages can hold the resource rewards: when one cannot, asks
	/// whether to collect anyway (the rest is lost), and collects through pOnCollect on yes.
	/// Collects at once when all fit.
	/// </summary>
	public static void VerifySpaceForRewards(LoginRewardInfo[] vRewards, CommonDefs.SimpleCommand pOnCollect)
	{
		PlayerInfo pData = Player.GetInstance().GetData();
		if (vRewards != null)
		{
			foreach (LoginRewardInfo pReward in vRewards)
			{
				if (pReward == null || !pReward.IsRewardType<RESOURCE_TYPE>())
					continue;
				RESOURCE_TYPE eType = pReward.GetRewardEnum<RESOURCE_TYPE>();
				if ((eType == RESOURCE_TYPE.Thorium || eType == RESOURCE_TYPE.Nano) && !pData.HasEnoughSpace(eType, pReward.GetAmount()))
				{
					GenericPopup pPopup = GenericPopup.Spawn();
					if (pPopup != null)
					{
						pPopup.ShowYesCancel(Lokaki.GetText("str_storage_full_title"), Lokaki.GetText("str_storage_full_collect"), pOnCollect, null, string.Empty, string.Empty);
						return;
					}
				}
			}
		}
		if (pOnCollect != null)
			pOnCollect();
	}

	/// <summary>
	/// When the player's storage cannot hold iAmount more of the resource, asks whether to take it
	/// anyway (pOnContinue on yes) and returns true; returns false when it fits.
	/// </summary>
	public static bool ShowResourceFull(RESOURCE_TYPE eType, int iAmount, CommonDefs.SimpleCommand pOnContinue)
	{
		if (iAmount <= 0 || Player.GetInstance().GetData().HasEnoughSpace(eType, iAmount))
			return false;

		GenericPopup pPopup = GenericPopup.Spawn();
		if (pPopup == null)
			return false;
		pPopup.ShowYesCancel(Lokaki.GetText("str_storage_full_title"), Lokaki.GetText("str_storage_full_collect"), pOnContinue, null, string.Empty, string.Empty);
		return true;
	}

	#endregion

	#region Buildings

	/// <summary>
	/// The building of the lowest level (the first of them); null for none.
	/// </summary>
	public static BaseBuilding GetLowerLevelBuilding(BaseBuilding[] vBuildings)
	{
		BaseBuilding pLowest = null;
		if (vBuildings == null)
			return null;
		foreach (BaseBuilding pBuilding in vBuildings)
		{
			if (pBuilding != null && (pLowest == null || pBuilding.GetLevel() < pLowest.GetLevel()))
				pLowest = pBuilding;
		}
		return pLowest;
	}

	/// <summary>
	/// The buildings that can be upgraded now: not at their top level, not upgrading and whose next
	/// level the main hall level allows.
	/// </summary>
	public static BaseBuilding[] FilterUpgradeableBuildings(BaseBuilding[] vBuildings, int iMainHallLevel)
	{
		List<BaseBuilding> vResult = new List<BaseBuilding>();
		if (vBuildings == null)
			return vResult.ToArray();
		foreach (BaseBuilding pBuilding in vBuildings)
		{
			if (pBuilding == null || pBuilding.IsMaxLevel() || pBuilding.IsUpgrading())
				continue;
			if (pBuilding.m_pBuildingSettings.GetRequiredMainHallLevel() > iMainHallLevel)
				continue;
			vResult.Add(pBuilding);
		}
		return vResult.ToArray();
	}

	public static bool MayUpgradeBuildings(BaseBuilding[] vBuildings)
	{
		return FilterUpgradeableBuildings(vBuildings, BuildingsInfoManager.GetInstance().GetMainHallLevel()).Length > 0;
	}

	/// <summary>
	/// The resource and the total price of upgrading the buildings to their next level (trash: of
	/// removing it, its own level's price, as the menu shows it); with a main hall level (0 or
	/// above), only the buildings that level lets upgrade count.
	/// </summary>
	public static void GetUpgradeCost(BaseBuilding[] vBuildings, out RESOURCE_TYPE eType, out int iCost, int iMainHallLevel = -1)
	{
		eType = RESOURCE_TYPE.Undefined;
		iCost = 0;
		if (vBuildings == null)
			return;
		foreach (BaseBuilding pBuilding in vBuildings)
		{
			if (pBuilding == null)
				continue;
			if (iMainHallLevel >= 0 && pBuilding.m_pBuildingSettings.GetRequiredMainHallLevel() > iMainHallLevel)
				continue;
			BuildingSettings pSettings = pBuilding.m_pBuildingSettings;
			bool bTrash = pBuilding.IsTrash();
			int iThorium = bTrash ? pSettings.GetPriceThorium() : pSettings.GetPriceThoriumUpgrade();
			int iNano = bTrash ? pSettings.GetPriceNano() : pSettings.GetPriceNanoUpgrade();
			if (iThorium > 0)
			{
				eType = RESOURCE_TYPE.Thorium;
				iCost += iThorium;
			}
			else if (iNano > 0)
			{
				eType = RESOURCE_TYPE.Nano;
				iCost += iNano;
			}
		}
	}

	/// <summary>
	/// Upgrades the buildings when the player can pay: true on success. When every worker is busy
	/// (a trap needs none), opens the purchase of a worker's time instead, as a new building is
	/// refused (ManagementMenu.OnClickConfirm); when the resource is short, the purchase of the
	/// missing amount. Either retries through pOnRetry; false then.
	/// </summary>
	public static bool TryUpgradeBuildings(BaseBuilding[] vBuildings, CommonDefs.SimpleCommand pOnRetry)
	{
		BaseBuilding[] vUpgradeable = FilterUpgradeableBuildings(vBuildings, BuildingsInfoManager.GetInstance().GetMainHallLevel());
		if (vUpgradeable.Length == 0)
			return false;

		if (!(vUpgradeable[0] is BaseTrap) && BuildingsInfoManager.GetInstance().GetBusyWorkersAmount() >= Player.GetInstance().GetData().GetWorkerAmount())
		{
			UpgradePurchasePopup pWorkerPopup = UIPopupManager.OpenPopup<UpgradePurchasePopup>();
			if (pWorkerPopup != null)
			{
				pWorkerPopup.SetDefaultTarget();
				pWorkerPopup.SetOnSuccessPurchase(pOnRetry);
			}
			return false;
		}

		RESOURCE_TYPE eType;
		int iCost, iPlayerValue;
		GetUpgradeCost(vUpgradeable, out eType, out iCost);
		if (!PlayerMayPurchase(eType, iCost, out iPlayerValue))
		{
			ResourcePurchasePopup pPopup = UIPopupManager.GetPopup<ResourcePurchasePopup>();
			if (pPopup != null)
			{
				pPopup.SetNeededResource(eType, iCost - iPlayerValue, pOnRetry);
				pPopup.Open();
			}
			return false;
		}

		return ManagementInputReceiver.GetInstance().UpgradeBuilding();
	}

	/// <summary>
	/// Selects the first building of the types that can be upgraded and moves the camera to it.
	/// </summary>
	public static void SelectFirstUpgradeableBuilding(BUILDING_TYPE[] vTypes)
	{
		int iMainHallLevel = BuildingsInfoManager.GetInstance().GetMainHallLevel();
		foreach (BUILDING_TYPE eType in vTypes)
		{
			EncodedList<BaseBuilding> vList = BuildingsInfoManager.GetInstance().GetBuildingList(eType);
			if (vList == null)
				continue;
			BaseBuilding[] vUpgradeable = FilterUpgradeableBuildings(vList.ToArray(), iMainHallLevel);
			if (vUpgradeable.Length > 0)
			{
				BaseBuilding pBuilding = GetLowerLevelBuilding(vUpgradeable);
				ManagementInputReceiver.GetInstance().SetSelectedBuilding(pBuilding);
				CameraMoveTo(pBuilding.GetPosition(), 0.5f, null);
				return;
			}
		}
	}

	/// <summary>
	/// The next main hall level (above iMainHallLevel) that lets the player have more buildings of
	/// the type; -1 when none does.
	/// </summary>
	public static int GetBuildingNextLimitIncreaseLevel(BUILDING_TYPE eType, int iMainHallLevel)
	{
		Dictionary<BUILDING_TYPE, int> dCurrent = GameDataReader.GetBuildingLimit(iMainHallLevel);
		int iCurrent = 0;
		if (dCurrent != null)
			dCurrent.TryGetValue(eType, out iCurrent);

		int iMaxLevel = GameDataReader.GetBuildingMaxLevel(BUILDING_TYPE.MainHall);
		for (int iLevel = iMainHallLevel + 1; iLevel <= iMaxLevel; ++iLevel)
		{
			Dictionary<BUILDING_TYPE, int> dLimit = GameDataReader.GetBuildingLimit(iLevel);
			int iLimit;
			if (dLimit != null && dLimit.TryGetValue(eType, out iLimit) && iLimit > iCurrent)
				return iLevel;
		}
		return -1;
	}

	/// <summary>
	/// The description of a building type (text "Building_Info_&lt;BUILDING_TYPE&gt;").
	/// </summary>
	public static string GetBuildingInfo(BUILDING_TYPE eType)
	{
		return Lokaki.GetText("Building_Info_" + eType);
	}

	/// <summary>
	/// The buildings the main hall's next level unlocks (the types whose limit grows) and by how
	/// many.
	/// </summary>
	public static Dictionary<BUILDING_TYPE, int> GetAntHillUnlockList(int iMainHallLevel)
	{
		Dictionary<BUILDING_TYPE, int> dUnlock = new Dictionary<BUILDING_TYPE, int>();
		Dictionary<BUILDING_TYPE, int> dDifference = GameDataReader.GetBuildingLimitDifference(iMainHallLevel);
		if (dDifference == null)
			return dUnlock;
		foreach (KeyValuePair<BUILDING_TYPE, int> pPair in dDifference)
		{
			if (pPair.Value > 0)
				dUnlock[pPair.Key] = pPair.Value;
		}
		return dUnlock;
	}

	/// <summary>
	/// The destroyed traps among the buildings.
	/// </summary>
	public static BaseBuilding[] GetTrapRepairAll(BaseBuilding[] vBuildings)
	{
		List<BaseBuilding> vTraps = new List<BaseBuilding>();
		if (vBuildings == null)
			return vTraps.ToArray();
		foreach (BaseBuilding pBuilding in vBuildings)
		{
			if (pBuilding != null && pBuilding.IsTrap() && pBuilding.GetBuildingState() == BuildingState.DESTROYED)
				vTraps.Add(pBuilding);
		}
		return vTraps.ToArray();
	}

	/// <summary>
	/// The destroyed traps the player can pay to repair (each costs its build price), in order
	/// while the money lasts; eType is the resource and iTotalPrice what they cost together.
	/// </summary>
	public static BaseBuilding[] CalcTrapRepairAll(BaseBuilding[] vBuildings, out RESOURCE_TYPE eType, out int iTotalPrice)
	{
		eType = RESOURCE_TYPE.Thorium;
		iTotalPrice = 0;
		List<BaseBuilding> vPurchasable = new List<BaseBuilding>();
		foreach (BaseBuilding pTrap in GetTrapRepairAll(vBuildings))
		{
			RESOURCE_TYPE eTrapType;
			int iPrice = GetRepairPrice(pTrap, out eTrapType);
			int iPlayerValue;
			if (vPurchasable.Count == 0)
				eType = eTrapType;
			if (eTrapType != eType || !PlayerMayPurchase(eType, iTotalPrice + iPrice, out iPlayerValue))
				continue;
			iTotalPrice += iPrice;
			vPurchasable.Add(pTrap);
		}
		return vPurchasable.ToArray();
	}

	static int GetRepairPrice(BaseBuilding pTrap, out RESOURCE_TYPE eType)
	{
		BuildingSettings pSettings = pTrap.m_pBuildingSettings;
		if (pSettings.GetPriceThorium() > 0)
		{
			eType = RESOURCE_TYPE.Thorium;
			return pSettings.GetPriceThorium();
		}
		eType = RESOURCE_TYPE.Nano;
		return Mathf.Max(0, pSettings.GetPriceNano());
	}

	/// <summary>
	/// Repairs the destroyed traps among the buildings when the player can pay them all: true on
	/// success. When the resource is short, opens the purchase of the missing amount (which retries
	/// through pOnRetry) and returns false.
	/// </summary>
	public static bool TryRepairTraps(BaseBuilding[] vBuildings, CommonDefs.SimpleCommand pOnRetry)
	{
		BaseBuilding[] vTraps = GetTrapRepairAll(vBuildings);
		if (vTraps.Length == 0)
			return false;

		int iTotal = 0;
		RESOURCE_TYPE eType = RESOURCE_TYPE.Thorium;
		foreach (BaseBuilding pTrap in vTraps)
			iTotal += GetRepairPrice(pTrap, out eType);

		int iPlayerValue;
		if (!PlayerMayPurchase(eType, iTotal, out iPlayerValue))
		{
			ResourcePurchasePopup pPopup = UIPopupManager.GetPopup<ResourcePurchasePopup>();
			if (pPopup != null)
			{
				pPopup.SetNeededResource(eType, iTotal - iPlayerValue, pOnRetry);
				pPopup.Open();
			}
			return false;
		}

		PlayerBuyData(eType, iTotal);
		WebServiceHandler.GetInstance().AddPendingResource(eType, -iTotal);
		foreach (BaseBuilding pTrap in vTraps)
			pTrap.StartRepair(true);
		return true;
	}

	#endregion

	#region Army and heroes

	static readonly EnemyType[] ENEMY_TYPES =
	{
		EnemyType.ENEMY_BEETLE, EnemyType.ENEMY_MOSQUITO, EnemyType.ENEMY_SPIDER, EnemyType.ENEMY_TICK,
		EnemyType.ENEMY_TATU_BALL, EnemyType.ENEMY_THIEF, EnemyType.ENEMY_FIRE_BEETLE, EnemyType.ENEMY_SCARAB,
	};

	static readonly EnemyType[] DEFENSOR_TYPES = { EnemyType.ENEMY_DEFENDER_MINION, EnemyType.ENEMY_DEFENDER_BOSS };

	static readonly HeroType[] GAME_HEROES =
	{
		HeroType.HERO_MAXIMUS, HeroType.HERO_IRONLADY, HeroType.HERO_TESLA, HeroType.HERO_CHARGER,
		HeroType.HERO_STICKS, HeroType.HERO_StanceChanger,
	};

	/// <summary>
	/// The troops the factories train (a new array).
	/// </summary>
	public static EnemyType[] GetEnemyTypesList()
	{
		return (EnemyType[])ENEMY_TYPES.Clone();
	}

	/// <summary>
	/// The defenders the defender factories train (a new array).
	/// </summary>
	public static EnemyType[] GetDefensorTypesList()
	{
		return (EnemyType[])DEFENSOR_TYPES.Clone();
	}

	public static bool IsEnemyTypeDefensor(EnemyType eType)
	{
		return Array.IndexOf(DEFENSOR_TYPES, eType) >= 0;
	}

	/// <summary>
	/// The heroes a player can have (a new array).
	/// </summary>
	public static HeroType[] GameHeroesList()
	{
		return (HeroType[])GAME_HEROES.Clone();
	}

	/// <summary>
	/// The army space one unit of the type takes at the level (its data's size; 1 without data).
	/// </summary>
	public static int GetEnemySize(EnemyType eType, int iLevel = 0)
	{
		UnitData? pData = GameDataReader.GetEnemyData(eType, Mathf.Max(0, iLevel));
		return pData.HasValue ? Mathf.Max(1, pData.Value.GetSize()) : 1;
	}

	/// <summary>
	/// The army space the camps have left.
	/// </summary>
	public static int GetArmyAvailableSpace()
	{
		ArmyData pArmy = Player.GetInstance().GetArmyData();
		int iUsed = pArmy != null ? pArmy.GetTotalSpace() : 0;
		return BuildingsInfoManager.GetInstance().GetMaxBotsCapacity() - iUsed;
	}

	/// <summary>
	/// The army of the kind (the clan's donated troops, or the player's own) kept in the buildings
	/// of the type: camps hold troops, defender factories defenders.
	/// </summary>
	public static ArmyData GetArmyData(BUILDING_TYPE eBuilding, ARMY_TYPE eArmy)
	{
		ArmyData pSource = eArmy == ARMY_TYPE.Clan ? Player.GetInstance().GetArmyDataClan() : Player.GetInstance().GetArmyData();
		if (pSource == null)
			return null;

		bool bDefenders = eBuilding == BUILDING_TYPE.DefensorFactory;
		ArmyData pResult = new ArmyData();
		foreach (ArmyData.ArmyInfo pInfo in pSource.GetAllArmy())
		{
			if (IsEnemyTypeDefensor(pInfo.m_eUnitType) == bDefenders)
				pResult.AddTroop(pInfo.m_eUnitType, pInfo.m_iLevel, pInfo.m_iCount, pInfo.m_eSkinType, pInfo.m_eHeroType);
		}
		return pResult;
	}

	/// <summary>
	/// The clan donation space left in the buildings of the type; iCount is the space used and
	/// iMax the buildings' donation capacity.
	/// </summary>
	public static int GetAvailableSpaceDonation(BUILDING_TYPE eBuilding, out int iCount, out int iMax)
	{
		ArmyData pArmy = GetArmyData(eBuilding, ARMY_TYPE.Clan);
		iCount = pArmy != null ? pArmy.GetTotalSpace() : 0;
		iMax = BuildingsInfoManager.GetInstance().GetMaxCapacityDonation(eBuilding);
		return iMax - iCount;
	}

	public static int GetAvailableSpaceDonation(BUILDING_TYPE eBuilding)
	{
		int iCount, iMax;
		return GetAvailableSpaceDonation(eBuilding, out iCount, out iMax);
	}

	/// <summary>
	/// Seconds it takes to train all the units.
	/// </summary>
	public static int GetTotalTimeToTrainUnities(ArmyData.ArmyInfo[] vUnits)
	{
		int iTotal = 0;
		if (vUnits == null)
			return iTotal;
		foreach (ArmyData.ArmyInfo pInfo in vUnits)
		{
			UnitData? pData = GameDataReader.GetEnemyData(pInfo.m_eUnitType, pInfo.m_iLevel);
			if (pData.HasValue)
				iTotal += pData.Value.GetBuildTime() * pInfo.m_iCount;
		}
		return iTotal;
	}

	public static int GetTotalUnitiesFrom(ArmyData.ArmyInfo[] vUnits)
	{
		int iTotal = 0;
		if (vUnits == null)
			return iTotal;
		foreach (ArmyData.ArmyInfo pInfo in vUnits)
			iTotal += pInfo.m_iCount;
		return iTotal;
	}

	/// <summary>
	/// The texts (Lokaki templates) of a skill's stats, by position: 0 attack, 1 cooldown,
	/// 2 duration, 3 range, 4-8 attribute bonuses 1-5, 9 attack speed, 10 speed, 11 armor. Each is
	/// the text "Skill_Property_&lt;SkillType&gt;_&lt;position&gt;"; empty where the skill has none.
	/// </summary>
	public static string[] GetSkillProperties(SkillType eType)
	{
		string[] vProperties = new string[12];
		for (int i = 0; i < vProperties.Length; ++i)
			vProperties[i] = Lokaki.GetText("Skill_Property_" + eType + "_" + i);
		return vProperties;
	}

	/// <summary>
	/// The factor that makes a unit's attack animation last its attack time (the animation's
	/// length over the unit's attack speed); 1 when either is unknown.
	/// </summary>
	public static float CalculateAnimationSpeed(BaseUnity pUnit, string sAnimation)
	{
		if (pUnit == null || string.IsNullOrEmpty(sAnimation))
			return 1f;
		Animation pAnimation = pUnit.GetComponentInChildren<Animation>();
		if (pAnimation == null || pAnimation[sAnimation] == null)
			return 1f;
		float fAttackTime = pUnit.GetAttackSpeed();
		if (fAttackTime <= 0f)
			return 1f;
		return pAnimation[sAnimation].length / fAttackTime;
	}

	public static HeroType GetSelectedHero()
	{
		return Player.GetInstance().GetData().GetCurrentHeroType();
	}

	/// <summary>
	/// True when heroes get tired after battles (the server's tired hero setting).
	/// </summary>
	public static bool UsesHeroStamina()
	{
		return WebServiceHandler.GetInstance() != null && WebServiceHandler.GetInstance().m_ServerDefs != null
			&& WebServiceHandler.GetInstance().m_ServerDefs.IsTiredHeroEnabled();
	}

	/// <summary>
	/// True when the player already has the permanent coffee buff (on any hero).
	/// </summary>
	public static bool HasPermanentIgnoreTiredBuff()
	{
		if (Player.GetInstance() == null || Player.GetInstance().GetHeroData() == null)
			return false;
		HeroInfo[] vHeroes = Player.GetInstance().GetHeroData().GetHeroInfoAll();
		if (vHeroes == null)
			return false;
		foreach (HeroInfo pHero in vHeroes)
		{
			if (pHero != null && pHero.IsIgnoreTiredPermanent())
				return true;
		}
		return false;
	}

	/// <summary>
	/// When the hero is tired, offers to wake it now for the crystals of its rest left (the rest
	/// speed-up, HeroDataController.TryRestHero; pOnContinue is called once the rest has succeeded)
	/// and returns true; false when the hero can fight.
	/// </summary>
	public static bool IsHeroTired(HeroType eHero, CommonDefs.SimpleCommand pOnContinue = null)
	{
		if (!UsesHeroStamina())
			return false;
		HeroInfo pInfo = Player.GetInstance().GetHeroData().GetHeroInfo(eHero);
		if (pInfo == null || !pInfo.IsTired() || pInfo.IsIgnoreTiredEnabled())
			return false;

		GenericPopup pPopup = GenericPopup.Spawn();
		pPopup.SetConfirmResource(RESOURCE_TYPE.Cash);
		Action<RenrenorTriggerEvent> delRested = delegate(RenrenorTriggerEvent pEvent) { if (pEvent.GetParam<bool>(0) && pOnContinue != null) pOnContinue(); };
		pPopup.ShowConfirm(Lokaki.GetText(1867), Lokaki.GetText(1862), delegate {
			RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnHeroRestSpeedupFinish, delRested, 1);
			if (!HeroDataController.TryRestHero(eHero))
				RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnHeroRestSpeedupFinish, delRested);
		},
			UtilityScript.ThousandFormat(HeroDataController.CalcHeroSpeedupPrice(pInfo), false));
		return true;
	}

	public static bool IsCurrentHeroTired(CommonDefs.SimpleCommand pOnContinue)
	{
		return IsHeroTired(GetSelectedHero(), pOnContinue);
	}

	#endregion

	#region Camera

	static CameraInputReceiver GetCameraRig()
	{
		return UnityEngine.Object.FindObjectOfType(typeof(CameraInputReceiver)) as CameraInputReceiver;
	}

	/// <summary>
	/// Glides the camera to look at vPosition over fTime seconds (with pInterpolator, linear by
	/// default); the camera stays there afterwards.
	/// </summary>
	public static void CameraMoveTo(Vector3 vPosition, float fTime, EZAnimation.Interpolator pInterpolator = null)
	{
		CameraInputReceiver pRig = GetCameraRig();
		if (pRig == null)
			return;

		Vector3 vTarget = new Vector3(vPosition.x, pRig.transform.position.y, vPosition.z);
		SetCameraRigTarget(pRig, vTarget);
		if (fTime <= 0f)
		{
			pRig.transform.position = vTarget;
			return;
		}

		pRig.SetLockMovement(true);
		AnimatePosition.Do(pRig.gameObject, EZAnimation.ANIM_MODE.To, vTarget, pInterpolator ?? new EZAnimation.Interpolator(EZAnimation.linear), fTime, 0f, null,
			delegate(EZAnimation pAnimation)
			{
				if (pRig != null)
					pRig.SetLockMovement(false);
			});
	}

	/// <summary>
	/// The rig eases towards its target position each frame; a move sets that target so the rig
	/// stays where it was moved.
	/// </summary>
	static void SetCameraRigTarget(BaseInputReceiver pRig, Vector3 vTarget)
	{
		System.Reflection.FieldInfo pField = typeof(BaseInputReceiver).GetField("m_vTargetPosition", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		if (pField != null)
			pField.SetValue(pRig, vTarget);
	}

	/// <summary>
	/// Glides the camera to look at the building.
	/// </summary>
	public static void CameraMoveTo(BaseBuilding pBuilding, float fTime, EZAnimation.Interpolator pInterpolator = null)
	{
		if (pBuilding != null)
			CameraMoveTo(pBuilding.GetPosition(), fTime, pInterpolator);
	}

	/// <summary>
	/// Animates the camera's zoom value to fZoom over fTime seconds.
	/// </summary>
	public static void CameraZoomTo(float fZoom, float fTime, EZAnimation.Interpolator pInterpolator = null)
	{
		BaseCamera pCamera = GameWorld.GetInstance() != null ? GameWorld.GetInstance().GetMainCamera() : null;
		if (pCamera == null)
			return;
		if (fTime <= 0f)
		{
			pCamera.Value = fZoom;
			return;
		}
		AnimateFloatValue.Do(pCamera, EZAnimation.ANIM_MODE.To, fZoom, pInterpolator ?? new EZAnimation.Interpolator(EZAnimation.linear), fTime);
	}

	/// <summary>
	/// Zooms to fPercent (0 fully in, 100 fully out) of the camera's zoom range over fTime seconds.
	/// </summary>
	public static void CameraZoomPercent(float fPercent, float fTime, EZAnimation.Interpolator pInterpolator = null)
	{
		BaseCamera pCamera = GameWorld.GetInstance() != null ? GameWorld.GetInstance().GetMainCamera() : null;
		if (pCamera == null)
			return;
		float fRange = pCamera.m_fMaxZoomIn + pCamera.m_fMaxZoomOut;
		CameraZoomTo(-(pCamera.m_fMaxZoomIn + fRange * fPercent / 100f), fTime, pInterpolator);
	}

	/// <summary>
	/// Brings the camera's zoom between fZoomA and fZoomB when bClamp (either may be null: no
	/// bound) and gives the rig position that looks at the main hall (the rig's own position
	/// without one).
	/// </summary>
	public static Vector3 AdjustCameraZoom(float? fZoomA, float? fZoomB, bool bClamp)
	{
		BaseCamera pCamera = GameWorld.GetInstance() != null ? GameWorld.GetInstance().GetMainCamera() : null;
		if (bClamp && pCamera != null && fZoomA.HasValue && fZoomB.HasValue)
			pCamera.Value = Mathf.Clamp(pCamera.Value, Mathf.Min(fZoomA.Value, fZoomB.Value), Mathf.Max(fZoomA.Value, fZoomB.Value));

		CameraInputReceiver pRig = GetCameraRig();
		Vector3 vRig = pRig != null ? pRig.transform.position : Vector3.zero;
		BaseBuilding pMainHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
		if (pMainHall == null)
			return vRig;
		Vector3 vHall = pMainHall.GetPosition();
		return new Vector3(vHall.x, vRig.y, vHall.z);
	}

	/// <summary>
	/// Places a screen's preview camera so the building model of the type (at the level; -1 the
	/// first) fits its view: farther for bigger buildings.
	/// </summary>
	public static void AdjustObjToCamera(BUILDING_TYPE eType, Camera pCamera, int iLevel = -1)
	{
		if (pCamera == null)
			return;
		UnitData? pData = GameDataReader.GetBuildingData(eType, Mathf.Max(0, iLevel));
		int iTiles = pData.HasValue ? Mathf.Max(1, pData.Value.GetSize()) : 1;
		Vector3 vPosition = pCamera.transform.localPosition;
		vPosition.z = -20f * iTiles;
		pCamera.transform.localPosition = vPosition;
	}

	/// <summary>
	/// The point of the GUI (the default EZ GUI camera's world) over a point of the scene, as the
	/// scene camera shows it; in tParent's local space when given.
	/// </summary>
	public static Vector3 GetSceneToGUIPos(Vector3 vWorld, Transform tParent = null)
	{
		Camera pScene = GameWorld.GetCamera();
		Camera pGUICamera = UIManager.instance != null ? UIManager.instance.GetDefaultUICamera().camera : null;
		if (pScene == null || pGUICamera == null)
			return vWorld;

		Vector3 vScreen = pScene.WorldToScreenPoint(vWorld);
		vScreen.z = pGUICamera.nearClipPlane + 1f;
		Vector3 vGUI = pGUICamera.ScreenToWorldPoint(vScreen);
		return tParent != null ? tParent.InverseTransformPoint(vGUI) : vGUI;
	}

	/// <summary>
	/// The GUI positions of the screen's corners moved in by the offsets (top left, bottom right);
	/// null without a GUI camera.
	/// </summary>
	public static Vector3[] CalculateLimitPosition(Vector3 vTopLeftOffset, Vector3 vBottomRightOffset)
	{
		if (UIManager.instance == null)
			return null;
		Camera pGUICamera = UIManager.instance.GetDefaultUICamera().camera;
		if (pGUICamera == null)
			return null;

		float fDepth = pGUICamera.nearClipPlane + 1f;
		Vector3 vTopLeft = pGUICamera.ScreenToWorldPoint(new Vector3(0f, Screen.height, fDepth)) + vTopLeftOffset;
		Vector3 vBottomRight = pGUICamera.ScreenToWorldPoint(new Vector3(Screen.width, 0f, fDepth)) + vBottomRightOffset;
		return new Vector3[] { vTopLeft, vBottomRight };
	}

	/// <summary>
	/// A ground position on the tile grid (5 world units a tile).
	/// </summary>
	public static Vector3 RoundPosition(Vector3 vPosition)
	{
		return new Vector3(Mathf.Round(vPosition.x / 5f) * 5f, vPosition.y, Mathf.Round(vPosition.z / 5f) * 5f);
	}

	/// <summary>
	/// The middle of the buildings' positions.
	/// </summary>
	public static Vector3 Vector3Center(BaseBuilding[] vBuildings)
	{
		List<Vector3> vPositions = new List<Vector3>();
		foreach (BaseBuilding pBuilding in vBuildings)
		{
			if (pBuilding != null)
				vPositions.Add(pBuilding.GetPosition());
		}
		return UtilityScript.Vector3Center(vPositions.ToArray());
	}

	#endregion

	#region Scene objects

	/// <summary>
	/// The behaviour of the invisible objects: only a host for coroutines.
	/// </summary>
	public class InvisibleBehaviour : MonoBehaviour
	{
	}

	/// <summary>
	/// A new empty object that survives level loads, with a behaviour to run coroutines on.
	/// </summary>
	public static MonoBehaviour CreateInvisibleGameObject(string sName)
	{
		GameObject pObject = new GameObject(sName);
		UnityEngine.Object.DontDestroyOnLoad(pObject);
		return pObject.AddComponent<InvisibleBehaviour>();
	}

	/// <summary>
	/// Gives a building its box collider (fHalfExtent on each side of the ground), a kinematic
	/// rigidbody, and, when bDynamicObstacle, the obstacle that updates the path grid.
	/// </summary>
	public static void CreateRigidBody(BaseBuilding pBuilding, float fHalfExtent, bool bDynamicObstacle)
	{
		GameObject pObject = pBuilding.gameObject;
		BoxCollider pCollider = pObject.GetComponent<BoxCollider>();
		if (pCollider == null)
			pCollider = pObject.AddComponent<BoxCollider>();
		pCollider.size = new Vector3(fHalfExtent * 2f, fHalfExtent * 2f, fHalfExtent * 2f);
		pCollider.center = new Vector3(0f, fHalfExtent, 0f);

		Rigidbody pBody = pObject.GetComponent<Rigidbody>();
		if (pBody == null)
			pBody = pObject.AddComponent<Rigidbody>();
		pBody.isKinematic = true;
		pBody.useGravity = false;

		if (bDynamicObstacle && pObject.GetComponent<DynamicGridObstacle>() == null)
			pObject.AddComponent<DynamicGridObstacle>();
	}

	/// <summary>
	/// Makes a marker transform (a point of a model) draw nothing.
	/// </summary>
	public static void SetAsDummy(Transform tMarker)
	{
		if (tMarker == null)
			return;
		Renderer pRenderer = tMarker.GetComponent<Renderer>();
		if (pRenderer != null)
			pRenderer.enabled = false;
	}

	/// <summary>
	/// Lets the towers attack (bAttack) or keeps them from attacking.
	/// </summary>
	public static void SetTowersPacific(bool bAttack)
	{
		EncodedList<BaseTower> vTowers = BuildingsInfoManager.GetInstance().GetTowers();
		foreach (BaseTower pTower in vTowers)
		{
			if (pTower != null)
				pTower.SetPacific(!bAttack);
		}
	}

	/// <summary>
	/// The building that holds a mission's treasure; null when the battle has none.
	/// </summary>
	public static BaseBuilding GetTreasureBuilding()
	{
		BattleInspector pInspector = BattleInspector.GetInstance();
		BattleCalculatorTreasureHunt pCalculator = pInspector != null ? pInspector.GetBattleCalculator() as BattleCalculatorTreasureHunt : null;
		return pCalculator != null ? pCalculator.GetTreasureBuilding() : null;
	}

	#endregion

	#region Screens and popups

	/// <summary>
	/// Shows the tab iIndex as the chosen one (sprite state 0) and the others as not (state 1).
	/// </summary>
	public static void SetTabActiveIndex(UISimpleSprite[] vTabs, int iIndex)
	{
		if (vTabs == null)
			return;
		for (int i = 0; i < vTabs.Length; ++i)
		{
			if (vTabs[i] != null)
				vTabs[i].SetState(i == iIndex ? 0 : 1);
		}
	}

	/// <summary>
	/// Sets a text field up for a player or clan name: the name length limit.
	/// </summary>
	public static void SetupTextFieldForName(UITextField pField)
	{
		if (pField == null)
			return;
		pField.maxLength = NameValidator.GetCharactersMax();
	}

	/// <summary>
	/// Writes how many characters of the field's limit are used ("5/12").
	/// </summary>
	public static void UpdateLabelLimits(SpriteText pLabel, UITextField pField)
	{
		if (pLabel == null || pField == null)
			return;
		int iLength = pField.Text != null ? pField.Text.Length : 0;
		pLabel.Text = iLength + "/" + NameValidator.GetCharactersMax();
	}

	/// <summary>
	/// Shakes the object for a moment and gives the seconds until the next shake.
	/// </summary>
	public static float ShakeDailyBox(GameObject pObject)
	{
		if (pObject != null)
		{
			AnimateRotation pShake = AnimateRotation.Do(pObject, EZAnimation.ANIM_MODE.By, new Vector3(0f, 0f, 10f), new EZAnimation.Interpolator(EZAnimation.linear), 0.1f, 0f, null, null);
			pShake.pingPong = true;
			pShake.pingPongAmount = 2;
		}
		return 3f;
	}

	/// <summary>
	/// A message with a title and one button.
	/// </summary>
	public static void ShowInfoPopup(string sTitle, string sButton, string sMessage)
	{
		GenericPopup pPopup = GenericPopup.Spawn();
		if (pPopup != null)
			pPopup.ShowMessage(sTitle, sMessage, null, sButton);
	}

	/// <summary>
	/// The explanation of a coffee shop item.
	/// </summary>
	public static void ShowInfoPopupCoffee(ShoppingInfo pInfo)
	{
		ShowInfoPopup(Lokaki.GetText("Coffee_Info_Title"), Lokaki.GetText(1022), Lokaki.GetText("Coffee_Info_" + (pInfo != null ? pInfo.GetData() : string.Empty)));
	}

	/// <summary>
	/// Asks whether to quit the game, and quits on yes.
	/// </summary>
	public static void ShowConfirmExitGamePopup()
	{
		GenericPopup pPopup = GenericPopup.Spawn();
		if (pPopup != null)
			pPopup.ShowYesCancel(Lokaki.GetText("str_exit_game_popup_title"), Lokaki.GetText("str_exit_game_popup_body"), Application.Quit, null, Lokaki.GetText("str_ok"), Lokaki.GetText("str_cancel"));
	}

	/// <summary>
	/// Tells the player iNeededCash crystals (the price) are needed and offers the shop's bank.
	/// </summary>
	public static void ShowConfirmGoToShopping(int iNeededCash)
	{
		GenericPopup pPopup = GenericPopup.Spawn();
		if (pPopup == null)
			return;
		string sMessage = Lokaki.GetText("str_not_enough_crystals").Replace("<Amount>", UtilityScript.ThousandFormat(iNeededCash));
		pPopup.ShowYesCancel(Lokaki.GetText("lbl_error_title"), sMessage, delegate() { OpenShop(SHOPPING_SECTION.Bank.ToString()); }, null, string.Empty, string.Empty);
	}

	/// <summary>
	/// Asks the player to rate the game and, on yes, remembers it and opens the game's store page.
	/// </summary>
	public static void ShowRatemePopup()
	{
		GenericPopup pPopup = GenericPopup.Spawn();
		if (pPopup == null)
			return;
		pPopup.ShowYesCancel(Lokaki.GetText("RateMePopupTitle"), Lokaki.GetText("RateMePopupInfo"), delegate()
		{
			DorvenexGameSaver.SetHasRatedMe(true);
			Application.OpenURL(WebServiceHandler.GetInstance().m_ServerDefs.GetGameUrl());
		}, null, Lokaki.GetText("YesText"), Lokaki.GetText("NoText"));
	}

	/// <summary>
	/// Opens the Elvotor store (its login view) when that SDK is in the scene.
	/// </summary>
	public static void ShowElvotorStore()
	{
		RenrenorElvotorSDK pSDK = UnityEngine.Object.FindObjectOfType(typeof(RenrenorElvotorSDK)) as RenrenorElvotorSDK;
		if (pSDK != null && pSDK.IsAvailable())
			pSDK.ShowViewLogin();
	}

	/// <summary>
	/// A floating text over a position showing a resource gain ("+150"), in the resource's colour,
	/// for fDuration seconds.
	/// </summary>
	public static void ShowResourceFloatingText(Vector3 vPosition, int iAmount, RESOURCE_TYPE eType, float fDuration)
	{
		GameTextInfo pText = GameTextInfo.Spawn(vPosition, UtilityScript.ThousandFormat(iAmount, true));
		if (pText != null)
		{
			pText.SetAnimationParameters(null, fDuration);
			SetTextColor(pText, eType);
		}
	}

	/// <summary>
	/// As above, over a transform (moved by vOffset).
	/// </summary>
	public static void ShowResourceFloatingText(Transform tReference, int iAmount, RESOURCE_TYPE eType, float fDuration, Vector3 vOffset)
	{
		GameTextInfo pText = GameTextInfo.Spawn(tReference, UtilityScript.ThousandFormat(iAmount, true));
		if (pText != null)
		{
			pText.SetTextOffset(vOffset);
			pText.SetAnimationParameters(null, fDuration);
			SetTextColor(pText, eType);
		}
	}

	static void SetTextColor(GameTextInfo pText, RESOURCE_TYPE eType)
	{
		SpriteText pLabel = pText.GetComponentInChildren<SpriteText>();
		if (pLabel != null)
			pLabel.SetColor(GetResourceColor(eType));
	}

	/// <summary>
	/// Opens the inbox to write a message to the player.
	/// </summary>
	public static void OpenPopupSendPrivateMessage(int iPlayerId, string sPlayerName)
	{
		SocialReportPopup pPopup = UIPopupManager.GetPopup<SocialReportPopup>();
		if (pPopup == null)
			return;
		pPopup.OpenFirst(SocialReportPopup.TAB.Inbox);
		pPopup.SetMessageTo(new MessageReceiver(iPlayerId, sPlayerName));
		pPopup.Open();
	}

	/// <summary>
	/// Opens the shop at the item or section sParam names (a SHOPPING_SECTION, RESOURCE_TYPE,
	/// BUILDING_TYPE or SHOPPING_MISC member); the shop's first section for none.
	/// </summary>
	public static void OpenShop(string sParam)
	{
		ShoppingPopup pPopup = UIPopupManager.GetPopup<ShoppingPopup>();
		if (pPopup == null)
			return;

		if (!string.IsNullOrEmpty(sParam))
		{
			if (Enum.IsDefined(typeof(SHOPPING_SECTION), sParam))		{ pPopup.Open((SHOPPING_SECTION)Enum.Parse(typeof(SHOPPING_SECTION), sParam)); return; }
			if (Enum.IsDefined(typeof(RESOURCE_TYPE), sParam))			{ pPopup.Open((RESOURCE_TYPE)Enum.Parse(typeof(RESOURCE_TYPE), sParam)); return; }
			if (Enum.IsDefined(typeof(BUILDING_TYPE), sParam))			{ pPopup.Open((BUILDING_TYPE)Enum.Parse(typeof(BUILDING_TYPE), sParam)); return; }
			if (Enum.IsDefined(typeof(SHOPPING_MISC), sParam))			{ pPopup.Open((SHOPPING_MISC)Enum.Parse(typeof(SHOPPING_MISC), sParam)); return; }
		}
		pPopup.Open();
	}

	/// <summary>
	/// Opens the heroes hall at the hero sParam names (the current hero for none).
	/// </summary>
	public static void OpenHeroesHall(string sParam)
	{
		HeroesHallPopup pPopup = UIPopupManager.GetPopup<HeroesHallPopup>();
		if (pPopup != null)
			pPopup.Open(UtilityScript.ConvertEnum<HeroType>(sParam, GetSelectedHero()));
	}

	/// <summary>
	/// Opens the training of the first troop factory, at the troop sParam names when it names one.
	/// </summary>
	public static void OpenFactory(string sParam)
	{
		BaseBuilding pFactory = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.NanoBotsFactory);
		TrainArmyPopup pPopup = UIPopupManager.GetPopup<TrainArmyPopup>();
		if (pPopup == null || pFactory == null)
			return;
		pPopup.SetFactory(pFactory);
		EnemyType eUnit = UtilityScript.ConvertEnum<EnemyType>(sParam, EnemyType.ENEMY_NAE);
		if (eUnit != EnemyType.ENEMY_NAE)
			pPopup.Open(eUnit);
		else
			pPopup.Open();
	}

	/// <summary>
	/// Opens the popup named sPopupName.
	/// </summary>
	public static void TryOpenPopup(string sPopupName)
	{
		if (string.IsNullOrEmpty(sPopupName))
			return;
		UIPopup pPopup = UIPopupManager.GetPopup(sPopupName);
		if (pPopup != null)
			pPopup.Open();
	}

	/// <summary>
	/// Opens the battle search.
	/// </summary>
	public static void DoFindMatch()
	{
		UIPopupManager.OpenPopup<FindMatchPopup>();
	}

	/// <summary>
	/// Runs a news or event shortcut by its action name.
	/// </summary>
	public static void ExecuteShortcutAction(string sAction, string sParam)
	{
		ExecuteShortcutAction(UtilityScript.ConvertEnum<WelcomeScreenNewInfo.ACTION>(sAction, WelcomeScreenNewInfo.ACTION.DoNothing), sParam);
	}

	/// <summary>
	/// Runs a news or event shortcut: opens the URL, popup, shop, heroes hall, factory, Elvotor
	/// store or web view it names.
	/// </summary>
	public static void ExecuteShortcutAction(WelcomeScreenNewInfo.ACTION eAction, string sParam)
	{
		switch (eAction)
		{
			case WelcomeScreenNewInfo.ACTION.OpenUrl:			Application.OpenURL(ReplaceUrlTags(sParam));	break;
			case WelcomeScreenNewInfo.ACTION.OpenPopup:			TryOpenPopup(sParam);							break;
			case WelcomeScreenNewInfo.ACTION.OpenShop:			OpenShop(sParam);								break;
			case WelcomeScreenNewInfo.ACTION.OpenHeroesHall:	OpenHeroesHall(sParam);							break;
			case WelcomeScreenNewInfo.ACTION.OpenFactory:		OpenFactory(sParam);							break;
			case WelcomeScreenNewInfo.ACTION.OpenElvotor:		ShowElvotorStore();								break;
			case WelcomeScreenNewInfo.ACTION.OpenWebView:		WebViewPopup.OpenUrl(ReplaceUrlTags(sParam), string.Empty, new Vector2(0.8f, 0.8f));	break;
		}
	}

	/// <summary>
	/// Removes from the clan chat the donation requests that have no space left to donate to.
	/// </summary>
	public static void RemoveDisabledClanDonationItems(UIScrollList pList)
	{
		if (pList == null)
			return;
		for (int i = pList.Count - 1; i >= 0; --i)
		{
			IUIListObject pItem = pList.GetItem(i);
			ClanChatItemView pView = pItem != null ? pItem.gameObject.GetComponent<ClanChatItemView>() : null;
			if (pView == null || pView.GetChatItemData() == null)
				continue;
			InGameChatMessage pContent = pView.GetChatItemData().GetContent();
			if (pContent != null && pContent.GetDonationID() > 0 && pContent.GetDonationAvailableSpaces() <= 0)
				pList.RemoveItem(i, true);
		}
	}

	/// <summary>
	/// True while a game event dresses the screens (an event is running).
	/// </summary>
	public static bool IsEventUI()
	{
		return SingletonClass<GameEventsManager>.GetInstance().GetCurrentEventType() != GameEventsManager.EVENT_TYPE.NONE;
	}

	/// <summary>
	/// Plays a music of the audio list (fading from the one playing).
	/// </summary>
	public static void PlayBGM(string sName)
	{
		VelsaniaAudioList pList = VelsaniaAudioList.GetInstance();
		if (pList == null)
			return;
		VelsaniaAudioList.AudioItem pItem = pList.GetAudioByName(sName);
		AudioSource pSource = pItem != null ? pItem.GetAudioSource() : null;
		if (pSource != null)
			MusicPlayer.TogglePlaySoundWithFade(pSource, 1f, 1f, 0f);
	}

	#endregion
}
