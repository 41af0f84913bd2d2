using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// Reads the game data files that GameDataDownloader holds (GameDataDownloader.FILES) through the
/// data classes that parse them, and answers by type and level. Each file is parsed once and kept
/// until ClearCache, which the downloader calls before a new download pass.
///
/// Every file is an XML document whose root element's children are the entries. The leveled unit
/// files (buildings, towers, enemies, heroes, skills, research) hold one element per type and
/// level, with the "type" and "level" attributes and the UnitData child elements
/// (&lt;Unit type="MainHall" level="0"&gt;&lt;iSize&gt;3&lt;/iSize&gt;...&lt;/Unit&gt;).
/// </summary>
public static class GameDataReader
{
	#region Cache

	/// <summary>Parsed documents by file. A file that is missing or not XML is cached as null.</summary>
	private static Dictionary<GameDataDownloader.FILES, XmlDocument>	m_dDocuments	= new Dictionary<GameDataDownloader.FILES, XmlDocument>();

	/// <summary>Unit data by file, then type value, then level.</summary>
	private static Dictionary<string, Dictionary<int, SortedDictionary<int, XmlNode>>>	m_dUnitNodes	= new Dictionary<string, Dictionary<int, SortedDictionary<int, XmlNode>>>();

	private static Dictionary<int, SortedDictionary<int, UnitData>>	m_dBuildingData;
	private static Dictionary<int, SortedDictionary<int, UnitData>>	m_dEnemyData;
	private static Dictionary<int, SortedDictionary<int, UnitData>>	m_dHeroData;
	private static Dictionary<int, SortedDictionary<int, UnitData>>	m_dSkillData;
	private static Dictionary<int, SortedDictionary<int, UnitData>>	m_dResearchData;
	private static SortedDictionary<int, UnitData>					m_dMissionData;

	private static Dictionary<string, string>	m_dServerDefs;
	private static List<LeagueData>				m_lLeagueData;
	private static List<ChatRoleInfo>			m_lChatRoleInfo;
	private static List<UnitConfig>				m_lUnitsConfig;
	private static List<VipData>				m_lVipData;
	private static List<VeteranInfo>			m_lVeteranInfo;
	private static List<VeteranQuestInfo>		m_lVeteranQuestInfo;
	private static LoginRewardData[]			m_vDailyReward;
	private static LoginRewardData[]			m_vTimeReward;

	/// <summary>
	/// Drops every parsed file, so the next read parses the data the downloader holds now.
	/// </summary>
	public static void ClearCache()
	{
		m_dDocuments.Clear();
		m_dUnitNodes.Clear();

		m_dBuildingData		= null;
		m_dEnemyData		= null;
		m_dHeroData			= null;
		m_dSkillData		= null;
		m_dResearchData		= null;
		m_dMissionData		= null;

		m_dServerDefs		= null;
		m_lLeagueData		= null;
		m_lChatRoleInfo		= null;
		m_lUnitsConfig		= null;
		m_lVipData			= null;
		m_lVeteranInfo		= null;
		m_lVeteranQuestInfo	= null;
		m_vDailyReward		= null;
		m_vTimeReward		= null;
	}

	/// <summary>
	/// The parsed file, or null when the downloader has no data for it or the text is not XML.
	/// bReload parses the file's current text again.
	/// </summary>
	private static XmlDocument GetDocument(GameDataDownloader.FILES eFile, bool bReload = false)
	{
		XmlDocument pDoc;
		if (!bReload && m_dDocuments.TryGetValue(eFile, out pDoc))
		{
			return pDoc;
		}

		pDoc = null;
		string sText = GameDataDownloader.GetInstance().GetFile(eFile, true);
		if (!string.IsNullOrEmpty(sText))
		{
			try
			{
				pDoc = new XmlDocument();
				pDoc.LoadXml(sText.TrimStart('\uFEFF'));
			}
			catch (XmlException e)
			{
				Debug.LogError("[GameDataReader] " + eFile + " is not valid XML: " + e.Message);
				pDoc = null;
			}
		}

		m_dDocuments[eFile] = pDoc;
		return pDoc;
	}

	/// <summary>
	/// The element children of the file's root element, in file order.
	/// </summary>
	private static List<XmlNode> GetEntries(GameDataDownloader.FILES eFile)
	{
		List<XmlNode> lEntries = new List<XmlNode>();
		XmlDocument pDoc = GetDocument(eFile);
		if (pDoc != null && pDoc.DocumentElement != null)
		{
			AddElementChildren(pDoc.DocumentElement, lEntries);
		}
		return lEntries;
	}

	private static void AddElementChildren(XmlNode pParent, List<XmlNode> lOut)
	{
		foreach (XmlNode pChild in pParent.ChildNodes)
		{
			if (pChild.NodeType == XmlNodeType.Element)
			{
				lOut.Add(pChild);
			}
		}
	}

	#endregion

	#region Attribute helpers

	private static string GetAttribute(XmlNode pNode, string sName, string sDefault = null)
	{
		XmlAttribute pAttr = pNode.Attributes != null ? pNode.Attributes[sName] : null;
		return pAttr != null ? pAttr.Value : sDefault;
	}

	private static int GetIntAttribute(XmlNode pNode, string sName, int iDefault = 0)
	{
		int iValue;
		string sValue = GetAttribute(pNode, sName);
		if (sValue != null && int.TryParse(sValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue))
		{
			return iValue;
		}
		return iDefault;
	}

	private static float GetFloatAttribute(XmlNode pNode, string sName, float fDefault = 0f)
	{
		float fValue;
		string sValue = GetAttribute(pNode, sName);
		if (sValue != null && float.TryParse(sValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out fValue))
		{
			return fValue;
		}
		return fDefault;
	}

	private static float[] ParseFloatList(string sValues)
	{
		if (string.IsNullOrEmpty(sValues))
		{
			return null;
		}

		string[] vParts = sValues.Split(',');
		float[] vValues = new float[vParts.Length];
		for (int i = 0; i < vParts.Length; ++i)
		{
			float.TryParse(vParts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out vValues[i]);
		}
		return vValues;
	}

	private static string[] ParseStringList(string sValues)
	{
		if (string.IsNullOrEmpty(sValues))
		{
			return new string[0];
		}

		string[] vParts = sValues.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < vParts.Length; ++i)
		{
			vParts[i] = vParts[i].Trim();
		}
		return vParts;
	}

	/// <summary>
	/// The member of T that the text names, or false when it names none.
	/// </summary>
	private static bool TryParseEnum<T>(string sName, out T eValue) where T : struct
	{
		eValue = default(T);
		if (string.IsNullOrEmpty(sName))
		{
			return false;
		}
		sName = sName.Trim();
		return Enum.IsDefined(typeof(T), sName) && Enum.TryParse<T>(sName, out eValue);
	}

	#endregion

	#region Leveled unit data

	/// <summary>
	/// The entries of a leveled unit file by type value and level. The type attribute names a
	/// member of T; entries whose type T does not define are skipped.
	/// </summary>
	private static Dictionary<int, SortedDictionary<int, UnitData>> ReadUnitTable<T>(params GameDataDownloader.FILES[] vFiles) where T : struct
	{
		Dictionary<int, SortedDictionary<int, UnitData>> dTable = new Dictionary<int, SortedDictionary<int, UnitData>>();

		foreach (GameDataDownloader.FILES eFile in vFiles)
		{
			foreach (XmlNode pNode in GetEntries(eFile))
			{
				T eType;
				if (!TryParseEnum<T>(GetAttribute(pNode, "type"), out eType))
				{
					continue;
				}

				// Entries of another variant than 0 are kept apart, see GetBuildingData.
				int iKey = Convert.ToInt32(eType);
				int iVariant = GetIntAttribute(pNode, "variant", 0);
				if (iVariant != 0)
				{
					iKey = VariantKey(iKey, iVariant);
				}

				SortedDictionary<int, UnitData> dLevels;
				if (!dTable.TryGetValue(iKey, out dLevels))
				{
					dLevels = new SortedDictionary<int, UnitData>();
					dTable[iKey] = dLevels;
				}

				UnitData stData = new UnitData(pNode);
				dLevels[stData.GetLevel()] = stData;
			}
		}

		return dTable;
	}

	private static int VariantKey(int iType, int iVariant)
	{
		return iType + (iVariant << 16);
	}

	private static UnitData? GetLevelData(Dictionary<int, SortedDictionary<int, UnitData>> dTable, int iKey, int iLevel)
	{
		SortedDictionary<int, UnitData> dLevels;
		UnitData stData;
		if (dTable.TryGetValue(iKey, out dLevels) && dLevels.TryGetValue(iLevel, out stData))
		{
			return stData;
		}
		return null;
	}

	/// <summary>
	/// The highest level the table holds for the type, or -1 when it holds none.
	/// </summary>
	private static int GetMaxLevel(Dictionary<int, SortedDictionary<int, UnitData>> dTable, int iKey)
	{
		SortedDictionary<int, UnitData> dLevels;
		int iMax = -1;
		if (dTable.TryGetValue(iKey, out dLevels))
		{
			foreach (int iLevel in dLevels.Keys)
			{
				iMax = iLevel;
			}
		}
		return iMax;
	}

	private static Dictionary<int, SortedDictionary<int, UnitData>> BuildingTable
	{
		get
		{
			if (m_dBuildingData == null)
				m_dBuildingData = ReadUnitTable<BUILDING_TYPE>(GameDataDownloader.FILES.BuildingConfigs, GameDataDownloader.FILES.TowerConfigs);
			return m_dBuildingData;
		}
	}

	private static Dictionary<int, SortedDictionary<int, UnitData>> EnemyTable
	{
		get
		{
			if (m_dEnemyData == null)
				m_dEnemyData = ReadUnitTable<EnemyType>(GameDataDownloader.FILES.EnemyConfigs);
			return m_dEnemyData;
		}
	}

	private static Dictionary<int, SortedDictionary<int, UnitData>> HeroTable
	{
		get
		{
			if (m_dHeroData == null)
				m_dHeroData = ReadUnitTable<HeroType>(GameDataDownloader.FILES.HeroConfigs);
			return m_dHeroData;
		}
	}

	private static Dictionary<int, SortedDictionary<int, UnitData>> SkillTable
	{
		get
		{
			if (m_dSkillData == null)
				m_dSkillData = ReadUnitTable<SkillType>(GameDataDownloader.FILES.SkillConfigs);
			return m_dSkillData;
		}
	}

	private static Dictionary<int, SortedDictionary<int, UnitData>> ResearchTable
	{
		get
		{
			if (m_dResearchData == null)
				m_dResearchData = ReadUnitTable<EnemyType>(GameDataDownloader.FILES.ResearchConfigs);
			return m_dResearchData;
		}
	}

	/// <summary>
	/// The data of a building or tower at a level (BuildingConfigs and TowerConfigs). iVariant
	/// picks the entries with that "variant" attribute; entries without it are variant 0.
	/// </summary>
	public static UnitData? GetBuildingData(BUILDING_TYPE eType, int iLevel = 0, int iVariant = 0)
	{
		int iKey = (int)eType;
		if (iVariant != 0)
		{
			iKey = VariantKey(iKey, iVariant);
		}
		return GetLevelData(BuildingTable, iKey, iLevel);
	}

	public static int GetBuildingMaxLevel(BUILDING_TYPE eType)
	{
		return GetMaxLevel(BuildingTable, (int)eType);
	}

	/// <summary>
	/// The data of a unit at a level (EnemyConfigs).
	/// </summary>
	public static UnitData? GetEnemyData(EnemyType eType, int iLevel = 0)
	{
		return GetLevelData(EnemyTable, (int)eType, iLevel);
	}

	public static int GetEnemyMaxLevel(EnemyType eType)
	{
		return GetMaxLevel(EnemyTable, (int)eType);
	}

	/// <summary>
	/// The data of a hero at a level (HeroConfigs). The MaximumValue entry holds the maximum of
	/// each attribute.
	/// </summary>
	public static UnitData? GetHeroData(HeroType eType, int iLevel = 0)
	{
		return GetLevelData(HeroTable, (int)eType, iLevel);
	}

	public static int GetHeroMaxLevel(HeroType eType)
	{
		return GetMaxLevel(HeroTable, (int)eType);
	}

	/// <summary>
	/// The data of a skill at a level (SkillConfigs).
	/// </summary>
	public static UnitData? GetSkillData(SkillType eType, int iLevel)
	{
		return GetLevelData(SkillTable, (int)eType, iLevel);
	}

	public static int GetMaxSkillLevel(SkillType eType)
	{
		return GetMaxLevel(SkillTable, (int)eType);
	}

	/// <summary>
	/// The research of a unit at a level (ResearchConfigs): its price and time.
	/// </summary>
	public static UnitData? GetResearchData(EnemyType eType, int iLevel)
	{
		return GetLevelData(ResearchTable, (int)eType, iLevel);
	}

	public static int GetResearchMaxLevel(EnemyType eType)
	{
		return GetMaxLevel(ResearchTable, (int)eType);
	}

	#endregion

	#region Heroes

	/// <summary>
	/// The HeroConfigs element of a hero at a level, or null.
	/// </summary>
	private static XmlNode GetHeroNode(HeroType eHero, int iLevel)
	{
		foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.HeroConfigs))
		{
			HeroType eType;
			if (TryParseEnum<HeroType>(GetAttribute(pNode, "type"), out eType) && eType == eHero
				&& GetIntAttribute(pNode, "level", 0) == iLevel)
			{
				return pNode;
			}
		}
		return null;
	}

	private static int GetChildInt(XmlNode pNode, string sName, int iDefault)
	{
		int iValue;
		XmlNode pChild = pNode != null ? pNode[sName] : null;
		if (pChild != null && int.TryParse(pChild.InnerText.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue))
		{
			return iValue;
		}
		return iDefault;
	}

	/// <summary>
	/// The cash a hero gives for reaching a level: the "iLevelUpReward" element of that level in
	/// HeroConfigs, 0 when it has none.
	/// </summary>
	public static int GetLevelUplReward(HeroType eHero, int iLevel)
	{
		return GetChildInt(GetHeroNode(eHero, iLevel), "iLevelUpReward", 0);
	}

	/// <summary>
	/// For each level i of the hero, the experience needed to reach level i+1: the "iExp" element
	/// of each level in HeroConfigs. Null when the hero has no data.
	/// </summary>
	public static int[] GetLevelExperience(HeroType eHero)
	{
		int iMaxLevel = GetHeroMaxLevel(eHero);
		if (iMaxLevel < 0)
		{
			return null;
		}

		// One entry a level below the top (the top level has no next one), so ExperienceSystem's
		// maximum level, the table's length, is the data's.
		int[] vLevels = new int[iMaxLevel];
		for (int i = 0; i < iMaxLevel; ++i)
		{
			vLevels[i] = GetChildInt(GetHeroNode(eHero, i), "iExp", 0);
		}
		return vLevels;
	}

	/// <summary>
	/// Whether the heroes hall spawns a defending hero: the "HeroDefenderEnabled" server setting.
	/// </summary>
	public static bool IsHeroDefenderEnabled()
	{
		string sValue = GetServerDefsValue("HeroDefenderEnabled");
		bool bValue;
		if (sValue != null && bool.TryParse(sValue.Trim(), out bValue))
		{
			return bValue;
		}
		return sValue != null && sValue.Trim() == "1";
	}

	#endregion

	#region Names

	/// <summary>
	/// The name of a member: the first declared of the members that share its value, so aliases
	/// give one name.
	/// </summary>
	private static string GetDeclaredName(Type pEnumType, object pValue)
	{
		long lValue = Convert.ToInt64(pValue);
		foreach (System.Reflection.FieldInfo pField in pEnumType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
		{
			if (Convert.ToInt64(pField.GetRawConstantValue()) == lValue)
			{
				return pField.Name;
			}
		}
		return pValue.ToString();
	}

	/// <summary>
	/// The name of a hero in the data and the server requests.
	/// </summary>
	public static string HeroTypeToName(HeroType eType)
	{
		return GetDeclaredName(typeof(HeroType), eType);
	}

	/// <summary>
	/// The name of a unit in the data, the prefabs ("BattleUnity_" + name) and the pools.
	/// </summary>
	public static string EnemyTypeToName(EnemyType eType)
	{
		return GetDeclaredName(typeof(EnemyType), eType);
	}

	/// <summary>
	/// The unit a name gives back; a name that is no unit gives ENEMY_NAE.
	/// </summary>
	public static EnemyType EnemyTypeToNameInverse(string sName)
	{
		EnemyType eType;
		if (TryParseEnum<EnemyType>(sName, out eType))
		{
			return eType;
		}
		return EnemyType.ENEMY_NAE;
	}

	#endregion

	#region Server definitions

	/// <summary>
	/// A value of the server definitions: the "value" of the &lt;Def key="..."&gt; entry of
	/// ServerDefsOverride, else of ServerDefs; null when neither has the key. bForceLoad parses both
	/// files again first.
	/// </summary>
	public static string GetServerDefsValue(string sKey, bool bForceLoad = false)
	{
		if (m_dServerDefs == null || bForceLoad)
		{
			if (bForceLoad)
			{
				GetDocument(GameDataDownloader.FILES.ServerDefs, true);
				GetDocument(GameDataDownloader.FILES.ServerDefsOverride, true);
			}

			Dictionary<string, string> dDefs = new Dictionary<string, string>();
			foreach (GameDataDownloader.FILES eFile in new GameDataDownloader.FILES[] { GameDataDownloader.FILES.ServerDefs, GameDataDownloader.FILES.ServerDefsOverride })
			{
				foreach (XmlNode pNode in GetEntries(eFile))
				{
					string sDefKey = GetAttribute(pNode, "key");
					if (sDefKey != null)
					{
						dDefs[sDefKey] = GetAttribute(pNode, "value", string.Empty);
					}
				}
			}
			m_dServerDefs = dDefs;
		}

		string sValue;
		if (sKey != null && m_dServerDefs.TryGetValue(sKey, out sValue))
		{
			return sValue;
		}
		return null;
	}

	#endregion

	#region Leagues

	/// <summary>
	/// The league of a level (LeagueDataConfig), or null.
	/// </summary>
	public static LeagueData GetLeagueData(int iLevel)
	{
		if (m_lLeagueData == null)
		{
			m_lLeagueData = new List<LeagueData>();
			foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.LeagueDataConfig))
			{
				m_lLeagueData.Add(new LeagueData(
					GetIntAttribute(pNode, "level"),
					GetIntAttribute(pNode, "maxClans"),
					GetIntAttribute(pNode, "minSugar"),
					GetIntAttribute(pNode, "maxDayDonation"),
					GetIntAttribute(pNode, "maxPool"),
					GetIntAttribute(pNode, "lokaki"),
					GetIntAttribute(pNode, "minVictories"),
					GetAttribute(pNode, "icon", string.Empty)));
			}
		}

		return m_lLeagueData.Find(delegate(LeagueData pData) { return pData.Level == iLevel; });
	}

	#endregion

	#region Shopping

	/// <summary>
	/// The enums a shopping item's "enum" attribute may name.
	/// </summary>
	private static readonly Type[] SHOPPING_ITEM_ENUMS = new Type[]
	{
		typeof(BUILDING_TYPE), typeof(RESOURCE_TYPE), typeof(SHOPPING_MISC), typeof(EnemyType), typeof(HeroType),
	};

	/// <summary>
	/// A new ShoppingInfo for a ShoppingInfo entry: its item type is the "type" member of the enum
	/// its "enum" attribute names, the rest are the ShoppingInfo attributes. Null when the entry
	/// names no known member.
	/// </summary>
	private static ShoppingInfo CreateShoppingInfo(XmlNode pNode)
	{
		string sEnum = GetAttribute(pNode, "enum");
		string sType = GetAttribute(pNode, "type");
		if (sEnum == null || sType == null)
		{
			return null;
		}

		foreach (Type pEnumType in SHOPPING_ITEM_ENUMS)
		{
			if (pEnumType.Name == sEnum.Trim() && Enum.IsDefined(pEnumType, sType.Trim()))
			{
				ShoppingInfo pInfo = new ShoppingInfo();
				pInfo.SetAttributes(pNode.Attributes);
				pInfo.SetItemType((Enum)Enum.Parse(pEnumType, sType.Trim()));
				return pInfo;
			}
		}
		return null;
	}

	/// <summary>
	/// Every shopping item in file order, each a new object.
	/// </summary>
	private static List<ShoppingInfo> ReadShoppingInfo()
	{
		List<ShoppingInfo> lInfo = new List<ShoppingInfo>();
		foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.ShoppingInfo))
		{
			ShoppingInfo pInfo = CreateShoppingInfo(pNode);
			if (pInfo != null)
			{
				lInfo.Add(pInfo);
			}
		}
		return lInfo;
	}

	private static bool MatchesShoppingType(ShoppingInfo pInfo, Enum eType)
	{
		if (eType is SHOPPING_SECTION)
		{
			return pInfo.GetShoppingSection() == (SHOPPING_SECTION)eType;
		}
		return pInfo.GetEnumType() != null && pInfo.GetEnumType().Equals(eType);
	}

	/// <summary>
	/// The iIndex-th shopping item (in file order) of an item type; for a SHOPPING_SECTION, the
	/// iIndex-th item of that section. A new object each call; null when there is none.
	/// </summary>
	public static ShoppingInfo GetShoppingInfo(Enum eType, int iIndex = 0)
	{
		int iFound = 0;
		foreach (ShoppingInfo pInfo in ReadShoppingInfo())
		{
			if (MatchesShoppingType(pInfo, eType))
			{
				if (iFound == iIndex)
				{
					return pInfo;
				}
				++iFound;
			}
		}
		return null;
	}

	/// <summary>
	/// Every shopping item, or those of one item type (or section), sorted by priority and
	/// discount when bSort is set. Null when the file is missing.
	/// </summary>
	public static ShoppingInfo[] GetAllShoppingItemInfo(bool bSort, Enum eType = null)
	{
		if (GetDocument(GameDataDownloader.FILES.ShoppingInfo) == null)
		{
			return null;
		}

		List<ShoppingInfo> lInfo = ReadShoppingInfo();
		if (eType != null)
		{
			lInfo = lInfo.FindAll(delegate(ShoppingInfo pInfo) { return MatchesShoppingType(pInfo, eType); });
		}
		if (bSort)
		{
			lInfo.Sort();
		}
		return lInfo.ToArray();
	}

	/// <summary>
	/// The buildings recommended at a main hall level (ShoppingRecommended): the &lt;Building
	/// type="..." amount="..."&gt; children of the &lt;Recommended id="..." mainHallLevel="..."&gt;
	/// entry of list iList (id 0 when absent).
	/// </summary>
	public static BuildingAmountData[] GetShoppingRecommendedBuildings(int iList, int iMainHallLevel)
	{
		List<BuildingAmountData> lData = new List<BuildingAmountData>();
		foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.ShoppingRecommended))
		{
			if (GetIntAttribute(pNode, "id", 0) != iList || GetIntAttribute(pNode, "mainHallLevel", -1) != iMainHallLevel)
			{
				continue;
			}

			List<XmlNode> lChildren = new List<XmlNode>();
			AddElementChildren(pNode, lChildren);
			foreach (XmlNode pChild in lChildren)
			{
				BUILDING_TYPE eType;
				if (TryParseEnum<BUILDING_TYPE>(GetAttribute(pChild, "type"), out eType))
				{
					lData.Add(new BuildingAmountData(eType, GetIntAttribute(pChild, "amount", 0)));
				}
			}
		}
		return lData.ToArray();
	}

	/// <summary>
	/// The names of the in-app products (the "name" of each &lt;Product&gt; of IAPInfo).
	/// </summary>
	public static List<string> GetIAPInfo()
	{
		List<string> lNames = new List<string>();
		XmlDocument pDoc = GetIAPInfoXML();
		if (pDoc != null)
		{
			foreach (XmlNode pNode in pDoc.GetElementsByTagName("Product"))
			{
				string sName = GetAttribute(pNode, "name");
				if (sName != null)
				{
					lNames.Add(sName);
				}
			}
		}
		return lNames;
	}

	/// <summary>
	/// The IAPInfo document, whose &lt;Product&gt; elements the store reads.
	/// </summary>
	public static XmlDocument GetIAPInfoXML()
	{
		return GetDocument(GameDataDownloader.FILES.IAPInfo);
	}

	#endregion

	#region Building limits

	/// <summary>
	/// How many of each building a main hall level allows (BuildingLimitsConfigs): the
	/// &lt;Building type="..." limit="..."&gt; children of the &lt;Limits mainHallLevel="..."&gt;
	/// entry. Null when the level has no entry.
	/// </summary>
	public static Dictionary<BUILDING_TYPE, int> GetBuildingLimit(int iMainHallLevel)
	{
		foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.BuildingLimitsConfigs))
		{
			if (GetIntAttribute(pNode, "mainHallLevel", -1) != iMainHallLevel)
			{
				continue;
			}

			Dictionary<BUILDING_TYPE, int> dLimit = new Dictionary<BUILDING_TYPE, int>();
			List<XmlNode> lChildren = new List<XmlNode>();
			AddElementChildren(pNode, lChildren);
			foreach (XmlNode pChild in lChildren)
			{
				BUILDING_TYPE eType;
				if (TryParseEnum<BUILDING_TYPE>(GetAttribute(pChild, "type"), out eType))
				{
					dLimit[eType] = GetIntAttribute(pChild, "limit", 0);
				}
			}
			return dLimit;
		}
		return null;
	}

	/// <summary>
	/// What the next main hall level adds: for each building whose limit at level iLevel + 1 is
	/// above its limit at iLevel, the increase. Null when level iLevel + 1 has no entry.
	/// </summary>
	public static Dictionary<BUILDING_TYPE, int> GetBuildingLimitDifference(int iLevel)
	{
		Dictionary<BUILDING_TYPE, int> dNext = GetBuildingLimit(iLevel + 1);
		if (dNext == null)
		{
			return null;
		}

		Dictionary<BUILDING_TYPE, int> dCurrent = GetBuildingLimit(iLevel) ?? new Dictionary<BUILDING_TYPE, int>();
		Dictionary<BUILDING_TYPE, int> dDifference = new Dictionary<BUILDING_TYPE, int>();
		foreach (KeyValuePair<BUILDING_TYPE, int> pLimit in dNext)
		{
			int iCurrent;
			dCurrent.TryGetValue(pLimit.Key, out iCurrent);
			if (pLimit.Value > iCurrent)
			{
				dDifference[pLimit.Key] = pLimit.Value - iCurrent;
			}
		}
		return dDifference;
	}

	#endregion

	#region Missions

	private static SortedDictionary<int, UnitData> MissionTable
	{
		get
		{
			if (m_dMissionData == null)
			{
				m_dMissionData = new SortedDictionary<int, UnitData>();
				foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.MissionConfigs))
				{
					UnitData stData = new UnitData(pNode);
					m_dMissionData[stData.GetLevel()] = stData;
				}
			}
			return m_dMissionData;
		}
	}

	/// <summary>
	/// The mission of a level (MissionConfigs), or null.
	/// </summary>
	public static UnitData? GetMissionInfo(int iLevel)
	{
		UnitData stData;
		if (MissionTable.TryGetValue(iLevel, out stData))
		{
			return stData;
		}
		return null;
	}

	/// <summary>
	/// The missions, by level, whose iMissionType is one of the given kinds.
	/// </summary>
	public static UnitData[] GetMissionInfoAll(params MISSION[] vTypes)
	{
		List<UnitData> lData = new List<UnitData>();
		foreach (UnitData stData in MissionTable.Values)
		{
			if (Array.IndexOf(vTypes, (MISSION)stData.GetMissionType()) >= 0)
			{
				lData.Add(stData);
			}
		}
		return lData.ToArray();
	}

	#endregion

	#region Chat roles

	/// <summary>
	/// The chat role of a name (ChatRoleInfoConfigs, each entry a ChatRoleInfo whose index is its
	/// position in the file), or null.
	/// </summary>
	public static ChatRoleInfo GetChatRoleInfo(string sRole)
	{
		if (m_lChatRoleInfo == null)
		{
			m_lChatRoleInfo = new List<ChatRoleInfo>();
			foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.ChatRoleInfoConfigs))
			{
				ChatRoleInfo pInfo = new ChatRoleInfo();
				pInfo.SetXmlNode(pNode);
				pInfo.SetIndex(m_lChatRoleInfo.Count);
				m_lChatRoleInfo.Add(pInfo);
			}
		}

		if (sRole == null)
		{
			return null;
		}
		return m_lChatRoleInfo.Find(delegate(ChatRoleInfo pInfo) { return pInfo.GetName() == sRole.Trim(); });
	}

	#endregion

	#region Unit configs

	private static List<UnitConfig> UnitsConfig
	{
		get
		{
			if (m_lUnitsConfig == null)
			{
				m_lUnitsConfig = new List<UnitConfig>();
				foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.UnitsConfig))
				{
					m_lUnitsConfig.Add(new UnitConfig(pNode));
				}
			}
			return m_lUnitsConfig;
		}
	}

	/// <summary>
	/// The config of a hero on a side (UnitsConfig, the entry with those HeroType and Side
	/// attributes), or null.
	/// </summary>
	public static UnitConfig GetHeroConfig(HeroType eHero, UnitConfig.Side eSide)
	{
		return UnitsConfig.Find(delegate(UnitConfig pConfig) { return pConfig.GetHeroType() == eHero && pConfig.GetSide() == eSide; });
	}

	/// <summary>
	/// The config of a unit (UnitsConfig, the first entry with that EnemyType attribute), or null.
	/// </summary>
	public static UnitConfig GetUnitsConfig(EnemyType eType)
	{
		return UnitsConfig.Find(delegate(UnitConfig pConfig) { return pConfig.GetUnityType() == eType; });
	}

	#endregion

	#region VIP

	/// <summary>
	/// The VIP ranks (VipConfigs, each entry a VipData) in file order.
	/// </summary>
	private static List<VipData> VipDataList
	{
		get
		{
			if (m_lVipData == null)
			{
				m_lVipData = new List<VipData>();
				foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.VipConfigs))
				{
					VipData pData = new VipData();
					pData.SetXmlNode(pNode);
					m_lVipData.Add(pData);
				}
			}
			return m_lVipData;
		}
	}

	public static int GetVipDataCount()
	{
		return VipDataList.Count;
	}

	public static VipData[] GetVipDataAll()
	{
		return VipDataList.ToArray();
	}

	/// <summary>
	/// The ranks iFromRank to iToRank merged into one (VipData.CreateMergeData, in rank order);
	/// null when no rank lies in the range.
	/// </summary>
	public static VipData GetVipDataSum(int iFromRank, int iToRank)
	{
		List<VipData> lRanks = VipDataList.FindAll(delegate(VipData pData)
		{
			return pData.GetRank() >= iFromRank && pData.GetRank() <= iToRank;
		});
		lRanks.Sort(delegate(VipData x, VipData y) { return x.GetRank().CompareTo(y.GetRank()); });

		VipData pSum = null;
		foreach (VipData pData in lRanks)
		{
			pSum = (pSum == null) ? pData : pSum.CreateMergeData(pData);
		}
		return pSum;
	}

	#endregion

	#region Veterans

	/// <summary>
	/// The veteran levels (the &lt;Veteran&gt; entries of VeteranSystemConfigs) and the veteran
	/// quests (the children of its &lt;Quests&gt; entry, each named after its quest).
	/// </summary>
	private static void ReadVeteranSystem()
	{
		if (m_lVeteranInfo != null)
		{
			return;
		}

		m_lVeteranInfo = new List<VeteranInfo>();
		m_lVeteranQuestInfo = new List<VeteranQuestInfo>();
		foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.VeteranSystemConfigs))
		{
			if (pNode.Name == "Veteran")
			{
				VeteranInfo pInfo = new VeteranInfo();
				pInfo.SetXmlNode(pNode);
				m_lVeteranInfo.Add(pInfo);
			}
			else if (pNode.Name == "Quests")
			{
				List<XmlNode> lQuests = new List<XmlNode>();
				AddElementChildren(pNode, lQuests);
				foreach (XmlNode pQuest in lQuests)
				{
					VeteranQuestInfo pQuestInfo = new VeteranQuestInfo();
					pQuestInfo.SetXmlNode(pQuest);
					m_lVeteranQuestInfo.Add(pQuestInfo);
				}
			}
		}
	}

	public static VeteranInfo[] GetVeteranInfoAll()
	{
		ReadVeteranSystem();
		return m_lVeteranInfo.ToArray();
	}

	/// <summary>
	/// The veteran level iLevel, or null.
	/// </summary>
	public static VeteranInfo GetVeteranInfo(int iLevel)
	{
		ReadVeteranSystem();
		return m_lVeteranInfo.Find(delegate(VeteranInfo pInfo) { return pInfo.GetLevel() == iLevel; });
	}

	/// <summary>
	/// The highest veteran level, or null.
	/// </summary>
	public static VeteranInfo GetVeteranInfoMax()
	{
		ReadVeteranSystem();
		VeteranInfo pMax = null;
		foreach (VeteranInfo pInfo in m_lVeteranInfo)
		{
			if (pMax == null || pInfo.GetLevel() > pMax.GetLevel())
			{
				pMax = pInfo;
			}
		}
		return pMax;
	}

	public static VeteranQuestInfo[] GetVeteranQuestInfoAll()
	{
		ReadVeteranSystem();
		return m_lVeteranQuestInfo.ToArray();
	}

	#endregion

	#region Login rewards

	private static LoginRewardData[] ReadLoginRewards(GameDataDownloader.FILES eFile)
	{
		List<LoginRewardData> lData = new List<LoginRewardData>();
		foreach (XmlNode pNode in GetEntries(eFile))
		{
			LoginRewardData pData = new LoginRewardData();
			pData.SetAttributes(pNode);
			lData.Add(pData);
		}
		return lData.ToArray();
	}

	/// <summary>
	/// The daily login rewards (DailyReward, each entry a LoginRewardData) in file order.
	/// </summary>
	public static LoginRewardData[] GetDailyReward()
	{
		if (m_vDailyReward == null)
		{
			m_vDailyReward = ReadLoginRewards(GameDataDownloader.FILES.DailyReward);
		}
		return m_vDailyReward;
	}

	/// <summary>
	/// The daily login reward whose id is iDay, or null.
	/// </summary>
	public static LoginRewardData GetDailyReward(int iDay)
	{
		return Array.Find(GetDailyReward(), delegate(LoginRewardData pData) { return pData.GetId() == iDay; });
	}

	/// <summary>
	/// The timed login rewards (TimeReward, each entry a LoginRewardData) in file order.
	/// </summary>
	public static LoginRewardData[] GetTimeReward()
	{
		if (m_vTimeReward == null)
		{
			m_vTimeReward = ReadLoginRewards(GameDataDownloader.FILES.TimeReward);
		}
		return m_vTimeReward;
	}

	#endregion

	#region War and event rewards

	/// <summary>
	/// The war end rewards: the comma list "values" of the &lt;EndWarRewards&gt; entry of
	/// EndWarRewardsConfig, or null.
	/// </summary>
	public static float[] GetEndWarRewards()
	{
		foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.EndWarRewardsConfig))
		{
			if (pNode.Name == "EndWarRewards")
			{
				return ParseFloatList(GetAttribute(pNode, "values"));
			}
		}
		return null;
	}

	/// <summary>
	/// Column iIndex of the loser reward row sKey (a &lt;LoserReward key="..." values="..."&gt; entry
	/// of EndWarRewardsConfig); 0 when there is none.
	/// </summary>
	public static int GetLoserEndWarRewards(string sKey, int iIndex)
	{
		foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.EndWarRewardsConfig))
		{
			if (pNode.Name == "LoserReward" && GetAttribute(pNode, "key") == sKey)
			{
				float[] vValues = ParseFloatList(GetAttribute(pNode, "values"));
				if (vValues != null && iIndex >= 0 && iIndex < vValues.Length)
				{
					return Mathf.RoundToInt(vValues[iIndex]);
				}
				return 0;
			}
		}
		return 0;
	}

	/// <summary>
	/// The nano a war attack on a player of a level can take (WarAttackRewards, &lt;Reward
	/// level="..." value="..."&gt;): the value of the highest level not above it, 0 when none is.
	/// </summary>
	public static int GetWarAttackReward(int iLevel)
	{
		int iBestLevel = int.MinValue;
		int iValue = 0;
		foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.WarAttackRewards))
		{
			int iEntryLevel = GetIntAttribute(pNode, "level", int.MinValue);
			if (iEntryLevel <= iLevel && iEntryLevel > iBestLevel)
			{
				iBestLevel = iEntryLevel;
				iValue = GetIntAttribute(pNode, "value", 0);
			}
		}
		return iValue;
	}

	/// <summary>
	/// The warlord event's points multiplier: the "bonusMult" attribute of the WarlordRewardsConfig
	/// root, 1 when absent.
	/// </summary>
	public static int GetWarlordEventBonusMult()
	{
		XmlDocument pDoc = GetDocument(GameDataDownloader.FILES.WarlordRewardsConfig);
		if (pDoc == null || pDoc.DocumentElement == null)
		{
			return 1;
		}
		return GetIntAttribute(pDoc.DocumentElement, "bonusMult", 1);
	}

	/// <summary>
	/// The clan reward of a warlord event rank (WarlordRewardsConfig, &lt;Reward rank="..."
	/// value="..."&gt;), 0 for a rank without one.
	/// </summary>
	public static int GetWarlordRewardValue(int iRank)
	{
		foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.WarlordRewardsConfig))
		{
			if (GetIntAttribute(pNode, "rank", int.MinValue) == iRank)
			{
				return GetIntAttribute(pNode, "value", 0);
			}
		}
		return 0;
	}

	/// <summary>
	/// The boss event's reward factor of a medal (ScoreEventParamsConfig, &lt;MedalFactor
	/// medal="Gold" value="..."&gt;), 1 when the medal has none.
	/// </summary>
	public static float GetBossEventMedalFactor(MEDAL eMedal)
	{
		foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.ScoreEventParamsConfig))
		{
			MEDAL eEntryMedal;
			if (pNode.Name == "MedalFactor" && TryParseEnum<MEDAL>(GetAttribute(pNode, "medal"), out eEntryMedal) && eEntryMedal == eMedal)
			{
				return GetFloatAttribute(pNode, "value", 1f);
			}
		}
		return 1f;
	}

	#endregion

	#region Collectables, offers, news, quality

	/// <summary>
	/// The skins (Collectables, &lt;Item type="HERO_SKIN" price="..." priceFactor="..." data="..."
	/// skin="..." resource="..." lokaki="..."&gt;) in file order; null when the file is missing.
	/// </summary>
	public static List<CollectableItemData> GetSkinInfo()
	{
		if (GetDocument(GameDataDownloader.FILES.Collectables) == null)
		{
			return null;
		}

		List<CollectableItemData> lItems = new List<CollectableItemData>();
		foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.Collectables))
		{
			lItems.Add(new CollectableItemData(
				GetAttribute(pNode, "type", string.Empty),
				GetAttribute(pNode, "price", string.Empty),
				GetAttribute(pNode, "priceFactor", string.Empty),
				GetAttribute(pNode, "data", string.Empty),
				GetAttribute(pNode, "skin", string.Empty),
				GetAttribute(pNode, "resource", string.Empty),
				GetAttribute(pNode, "lokaki", string.Empty)));
		}
		return lItems;
	}

	/// <summary>
	/// The offers (OfferPopup, each entry an OfferItemData) in file order.
	/// </summary>
	public static List<OfferItemData> GetOffersInfo()
	{
		List<OfferItemData> lOffers = new List<OfferItemData>();
		foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.OfferPopup))
		{
			lOffers.Add(new OfferItemData(pNode));
		}
		return lOffers;
	}

	/// <summary>
	/// The welcome screen news of a language (Headlines, &lt;New id="..." countries="BR,US"
	/// stores="GoogleIAB" action="OpenUrl" actionUrl="..." image="..." title="..."
	/// description="..." template="BannerFull" language="English" time="5"&gt;) in file order.
	/// </summary>
	public static WelcomeScreenNewInfo[] GetWelcomeScreenNews(Lokaki.LANGUAGES eLanguage)
	{
		List<WelcomeScreenNewInfo> lNews = new List<WelcomeScreenNewInfo>();
		foreach (XmlNode pNode in GetEntries(GameDataDownloader.FILES.Headlines))
		{
			Lokaki.LANGUAGES eNewsLanguage;
			if (!TryParseEnum<Lokaki.LANGUAGES>(GetAttribute(pNode, "language"), out eNewsLanguage) || eNewsLanguage != eLanguage)
			{
				continue;
			}

			List<QuabeBex.AvailableStore> lStores = new List<QuabeBex.AvailableStore>();
			foreach (string sStore in ParseStringList(GetAttribute(pNode, "stores")))
			{
				QuabeBex.AvailableStore eStore;
				if (TryParseEnum<QuabeBex.AvailableStore>(sStore, out eStore))
				{
					lStores.Add(eStore);
				}
			}

			WelcomeScreenNewInfo.ACTION eAction;
			TryParseEnum<WelcomeScreenNewInfo.ACTION>(GetAttribute(pNode, "action"), out eAction);
			WelcomeScreenNewInfo.TEMPLATE eTemplate;
			TryParseEnum<WelcomeScreenNewInfo.TEMPLATE>(GetAttribute(pNode, "template"), out eTemplate);

			lNews.Add(new WelcomeScreenNewInfo(
				GetIntAttribute(pNode, "id"),
				ParseStringList(GetAttribute(pNode, "countries")),
				lStores.ToArray(),
				eAction,
				GetAttribute(pNode, "actionUrl", string.Empty),
				GetAttribute(pNode, "image", string.Empty),
				GetAttribute(pNode, "title", string.Empty),
				GetAttribute(pNode, "description", string.Empty),
				eTemplate,
				eNewsLanguage,
				GetFloatAttribute(pNode, "time", 0f)));
		}
		return lNews.ToArray();
	}

	/// <summary>
	/// The QualitySettings document, whose root &lt;QualitySettings&gt; the quality settings read.
	/// </summary>
	public static XmlDocument GetQualitySettings()
	{
		return GetDocument(GameDataDownloader.FILES.QualitySettings);
	}

	#endregion
}
