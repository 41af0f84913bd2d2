// Stands in for the game's web service: the configuration it hands out, that is the game's own data
// files (006_Solmevio/Resources/GameSettings and Lokaki) and the server definitions ("defs").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace GameServer
{
	public class GameData
	{
		static readonly string[] SUB_FOLDERS = { "GameSettings", "Lokaki" };

		public string Root { get; private set; }

		public GameData(string sRoot)
		{
			Root = sRoot;
		}

		/// <summary>
		/// Walks up from the current directory, then from the program's base directory, to the first
		/// folder holding 006_Solmevio/Resources.
		/// </summary>
		public static string FindResources()
		{
			foreach (string sStart in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				DirectoryInfo pDir = new DirectoryInfo(sStart);
				while (pDir != null)
				{
					string sPath = Path.Combine(pDir.FullName, "006_Solmevio", "Resources");
					if (Directory.Exists(sPath))
						return sPath;
					pDir = pDir.Parent;
				}
			}
			return null;
		}

		/// <summary>
		/// A file by the name the client asks for ("BuildingConfigs.xml", "Lokakit.txt"); the name
		/// without folders is looked for in GameSettings/ and Lokaki/. Null when there is none.
		/// </summary>
		public string FindFile(string sName)
		{
			if (Root == null || string.IsNullOrEmpty(sName))
				return null;
			sName = Path.GetFileName(sName.Replace('\\', '/'));
			foreach (string sSub in SUB_FOLDERS)
			{
				string sPath = Path.Combine(Root, sSub, sName);
				if (File.Exists(sPath))
					return sPath;
			}
			// The same name with another extension (a resource stored as .bytes or .txt).
			string sBase = Path.GetFileNameWithoutExtension(sName);
			foreach (string sSub in SUB_FOLDERS)
			{
				string sDir = Path.Combine(Root, sSub);
				if (!Directory.Exists(sDir))
					continue;
				foreach (string sPath in Directory.GetFiles(sDir, sBase + ".*"))
				{
					if (!sPath.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
						return sPath;
				}
			}
			return null;
		}

		public string ReadFile(string sName)
		{
			string sPath = FindFile(sName);
			return sPath == null ? null : File.ReadAllText(sPath);
		}

		/// <summary>
		/// Full file name -> change date (Unix seconds of the last write), the bundle
		/// GameDataDownloader.SetFileChangeDate reads to decide whether a stored copy is current.
		/// </summary>
		public JsonObject FileDates()
		{
			JsonObject pDates = new JsonObject();
			if (Root == null)
				return pDates;
			foreach (string sSub in SUB_FOLDERS)
			{
				string sDir = Path.Combine(Root, sSub);
				if (!Directory.Exists(sDir))
					continue;
				foreach (string sPath in Directory.GetFiles(sDir))
				{
					if (sPath.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
						continue;
					long lDate = new DateTimeOffset(File.GetLastWriteTimeUtc(sPath)).ToUnixTimeSeconds();
					pDates[Path.GetFileName(sPath)] = lDate.ToString();
				}
			}
			return pDates;
		}

		/// <summary>
		/// The server definitions, read by ServerDefs (short keys). DSSO 2 (SIMPLE_HC2SC) has the client
		/// apply its spending at once and push it to the server, which keeps the balances (player_save
		/// carries no resources); CSS 0 turns the response cache off; CRS 0 keeps
		/// requests uncompressed; DCH 0 turns cheat handling off; LS 0 keeps the server save
		/// authoritative over the local one; SB, the shop's banner address, is empty (no sale art).
		/// </summary>
		public static JsonObject ServerDefs()
		{
			string[] vHeroes = { "HERO_MAXIMUS", "HERO_CHARGER", "HERO_IRONLADY", "HERO_TESLA", "HERO_STICKS", "HERO_StanceChanger", "HERO_BAD_TESLA" };
			JsonObject pHallRequirement = new JsonObject();
			JsonObject pUnlockMode = new JsonObject();
			for (int i = 0; i < vHeroes.Length; i++)
			{
				pHallRequirement[vHeroes[i]] = i + 1;
				pUnlockMode[vHeroes[i]] = i == 0 ? "Thorium" : "Cash";
			}

			return new JsonObject
			{
				["MODE"] = "dev",
				["DSSO"] = 2,
				["DT"] = 15,
				["SI"] = 2,
				["LT"] = 1,
				["MR"] = 3,
				["DCH"] = 0,
				["CT"] = 500,
				["CSS"] = 0,
				["CANA"] = "[]",
				["CRS"] = 0,
				["LS"] = 0,
				["CO"] = false,
				["DMWA"] = 5,
				["UCF"] = 1,
				["RFL"] = 0,
				["SKT"] = 0,
				["DBT"] = 180,
				["FWST"] = Ints(10, 50, 75, 110, 170, 250, 380, 580, 750, 900, 1000, 1100, 1200, 1300, 1400, 1500),
				["DST"] = Ints(0, 43200, 57600, 86400),
				["DWST"] = Ints(0, 43200, 57600, 86400),
				["BTD"] = 500,
				["BTER_MAX"] = 40,
				["BTER_MIN"] = 1,
				["WBTD"] = 500,
				["WBTER_MAX"] = 40,
				["WBTER_MIN"] = 1,
				["BT_SUGW2"] = new JsonObject { ["-2"] = Ints(5, 20), ["-1"] = Ints(8, 25), ["0"] = Ints(10, 30), ["1"] = Ints(15, 35), ["2"] = Ints(20, 40) },
				["SWT"] = 3,
				["TNR"] = 200,
				["TTR"] = 200,
				["TSR"] = 10,
				["MHRP"] = 1,
				["CBR"] = 0.5,
				["GCR"] = Ints(1, 1000, 10000, 100000, 1000000, 10000000),
				["GCG"] = Ints(1, 5, 25, 125, 600, 3000),
				["GER"] = Ints(1, 1000, 10000, 100000, 1000000, 10000000),
				["GEG"] = Ints(1, 5, 25, 125, 600, 3000),
				["GTR"] = Ints(60, 3600, 86400, 604800),
				["GTG"] = Ints(1, 20, 260, 1000),
				["RAFC"] = 3,
				["DCD"] = "none",
				["SB"] = string.Empty,
				["CCF"] = 5000,
				["CZ-NAME"] = "chat",
				["MIN_CWM"] = 10,
				["CMML"] = 50,
				["HR"] = pHallRequirement,
				["PH"] = pUnlockMode,
				["HXM"] = 1,
				["DDET"] = 600,
				["EVT_TC"] = new JsonArray(Ints(500, 300, 100), Ints(400, 200, 80), Ints(300, 150, 60), Ints(200, 100, 40), Ints(150, 80, 30), Ints(120, 60, 25), Ints(100, 50, 20), Ints(80, 40, 15), Ints(60, 30, 10), Ints(40, 20, 5)),
				["EVT_TC_MAX_MEMB"] = 10,
				["EVTWMULT"] = 2,
				["EVTWD"] = 86400,
				["EVTWPW"] = 3600,
				["EVTWCD"] = 86400,
				["EVTWL"] = 86400,
				["CLCD"] = 3600,
				["CMDD"] = 5,
				["CMUD"] = 20,
				["TLWR"] = 5,
				["RRPC"] = 0.2,
				["VGPC"] = 0.1,
				["SB"] = string.Empty,
			};
		}

		#region Prices and grants the service works out from the game's data

		/// <summary>
		/// The four skills of each hero, in the order a new hero holds them (the game's defaults).
		/// </summary>
		public static readonly Dictionary<string, string[]> HERO_SKILLS = new Dictionary<string, string[]>
		{
			{ "HERO_MAXIMUS", new[] { "GROUND_SHAKE", "FURY", "INCREASE_ARMOR", "SPECIAL_MOVE" } },
			{ "HERO_IRONLADY", new[] { "GRENADE", "IRON_FURY", "BLAST_SHOT", "INCREASE_ATTACKRANGE" } },
			{ "HERO_TESLA", new[] { "ELECTRIC_CURRENT", "TESLA_SHOT", "PAYBACK", "LAST_HIT" } },
			{ "HERO_CHARGER", new[] { "EXPLODING_SHIELD", "DASH", "LIFE_STEAL", "DAMAGE_BOOST" } },
			{ "HERO_STICKS", new[] { "HOLDING", "CALL_TO_WAR", "VODOO", "NEARBY_CURE" } },
			{ "HERO_StanceChanger", new[] { "StanceSkill", "StanceChange", "INCREASE_EVASION", "StanceBoost" } },
		};

		XElement Xml(string sFile)
		{
			string sText = ReadFile(sFile);
			return sText == null ? null : XElement.Parse(sText);
		}

		/// <summary>
		/// A value of a unit of a data file (BuildingConfigs style: Unit type level, one element a
		/// value), or iDefault.
		/// </summary>
		public int UnitInt(string sFile, string sType, int iLevel, string sValue, int iDefault = 0)
		{
			XElement pRoot = Xml(sFile);
			XElement pUnit = pRoot == null ? null : pRoot.Elements("Unit").FirstOrDefault(o => (string)o.Attribute("type") == sType && (string)o.Attribute("level") == iLevel.ToString());
			XElement pValue = pUnit == null ? null : pUnit.Element(sValue);
			int iResult;
			return pValue != null && int.TryParse(pValue.Value, out iResult) ? iResult : iDefault;
		}

		/// <summary>The highest level of a unit in a data file, -1 when it has none.</summary>
		public int UnitMaxLevel(string sFile, string sType)
		{
			XElement pRoot = Xml(sFile);
			if (pRoot == null)
				return -1;
			return pRoot.Elements("Unit").Where(o => (string)o.Attribute("type") == sType).Select(o => (int)o.Attribute("level")).DefaultIfEmpty(-1).Max();
		}

		/// <summary>A server definition of ServerDefs.xml (ServerDefsOverride.xml first), or null.</summary>
		public string Def(string sKey)
		{
			foreach (string sFile in new[] { "ServerDefsOverride.xml", "ServerDefs.xml" })
			{
				XElement pRoot = Xml(sFile);
				XElement pDef = pRoot == null ? null : pRoot.Elements("Def").FirstOrDefault(o => (string)o.Attribute("key") == sKey);
				if (pDef != null)
					return (string)pDef.Attribute("value");
			}
			return null;
		}

		/// <summary>A server definition of ServerDefs.xml as a whole number, or iDefault.</summary>
		public int DefInt(string sKey, int iDefault)
		{
			int iValue;
			return int.TryParse(Def(sKey), out iValue) ? iValue : iDefault;
		}

		public float DefFloat(string sKey, float fDefault)
		{
			float fValue;
			return float.TryParse(Def(sKey), NumberStyles.Float, CultureInfo.InvariantCulture, out fValue) ? fValue : fDefault;
		}

		/// <summary>A collectable of Collectables.xml by its type, data and skin, or null.</summary>
		public XElement Collectable(string sType, string sData, int iSkin)
		{
			XElement pRoot = Xml("Collectables.xml");
			return pRoot == null ? null : pRoot.Elements("Item").FirstOrDefault(o => (string)o.Attribute("type") == sType && (string)o.Attribute("data") == sData && (string)o.Attribute("skin") == iSkin.ToString());
		}

		/// <summary>The quests of a recruit (VeteranSystemConfigs' Quests).</summary>
		public IEnumerable<XElement> VeteranQuests()
		{
			XElement pRoot = Xml("VeteranSystemConfigs.xml");
			XElement pQuests = pRoot == null ? null : pRoot.Element("Quests");
			return pQuests == null ? Enumerable.Empty<XElement>() : pQuests.Elements("Quest");
		}

		#endregion

		static JsonArray Ints(params int[] vValues)
		{
			JsonArray pArray = new JsonArray();
			foreach (int iValue in vValues)
				pArray.Add(iValue);
			return pArray;
		}
	}
}
