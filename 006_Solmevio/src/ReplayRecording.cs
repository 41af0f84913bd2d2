/*
 * Captures a battle as a replay: ReplayVCR builds up setup data and timed actions while recording,
 * and ReplayRecording carries that state to and from JSON. StartRecording resets every field and
 * stamps the start time. Most Record methods then fill in setup values or append actions, and
 * ignore calls made during playback. GetCurrentRecording hands the VCR's collections to a new
 * ReplayRecording by reference. StopRecording saves that recording's compressed JSON to a file and
 * stores a recording on GameModeChanger. Loading goes the other way through FromJson or
 * FromCompressedJson, which rebuild actions, hero data and unit data from the JSON strings that
 * ToJson nests inside the top-level object.
 */
using System.Collections;
using System.Collections.Generic;
using Google2u;
using UnityEngine;

// Data Helper Class  
public class ReplayRecording : IJsonObject
{
	// JSON Keys
	public const string SEED_CONFIGURATION_JSON_KEY = "SD";
	public const string ARMY_DATA_JSON_KEY = "AD";
	public const string BUILDING_LAYOUT_JSON_KEY = "BL";
	public const string ACTIONS_JSON_KEY = "ACT";
	public const string HERO_TYPE_JSON_KEY = "HT";
	public const string HERO_INFO_JSON_KEY = "HI";
	public const string HERO_UNIT_DATA_JSON_KEY = "HD";
	public const string DEFENSOR_HERO_INFO_JSON_KEY = "DHI";
	public const string DEFENSOR_HERO_UNIT_DATA_JSON_KEY = "DHD";
	public const string ENEMY_UNIT_DATA_JSON_KEY = "EUD";
	public const string DEFENSOR_UNIT_DATA_JSON_KEY = "DUD";
	public const string TEAM_LOAD_JSON_KEY = "TL";
	public const string DEFENSOR_DATA_JSON_KEY = "DD";
	public const string CLAN_DEFENSOR_DATA_JSON_KEY = "CDD";
	public const string BATTLE_CALC_ASSEMBLY_NAME_JSON_KEY = "BCAN";
	public const string BATTLE_CALC_TYPE_NAME_JSON_KEY = "BCTN";
	public const string END_TIME_JSON_KEY = "ET";
	public const string RESOURCE_COUNT_CONFIGURATION_JSON_KEY = "RCC";

	// JSON Keys
	private const string ATTACKER_INFO_DATA_JSON_KEY = "PID";
	private const string BATTLE_ID = "BI";
	private const string DEFENDER_PLAYER_INFO_DATA_JSON_KEY = "EPID";
	private const string ENEMY_SUGAR_JSON_KEY = "ES";
	private const string IS_FULL_RECORDING = "IFR";
	private const string MAX_STEALABLE_NANO_JSON_KEY = "MSN";
	private const string MAX_STEALABLE_THORIUM_JSON_KEY = "MST";
	private const string PLAYER_SUGAR_JSON_KEY = "PS";
	/// <summary>
	/// ToJson always writes the literal "0.3" under this key, whatever m_sReplaySystemVersion
	/// holds; FromJson reads it back into that field, or null when it is absent.
	/// </summary>
	private const string REPLAY_SYSTEM_VERSION = "RSV";
	private const string IS_WAR_BATTLE_JSON_KEY = "IWB";

	/// <summary>
	/// True for recordings built by ReplayVCR.GetCurrentRecording and false for the snapshots from
	/// GenerateRecordingCheckpoint; FromJson defaults it to false when the key is missing.
	/// </summary>
	public bool m_bIsFullRecording;
	public bool m_bIsWarBattle;
	/// <summary>
	/// Both unit tables are keyed by enemy type name. In memory each value is a UnitData, but in
	/// JSON each value is that unit's own JSON string. FromJson converts the strings to UnitData
	/// and ToJson converts them back by casting each value, so a value of any other type makes
	/// ToJson throw.
	/// </summary>
	public Hashtable m_dDefensorTypesUnitData;
	public Hashtable m_dEnemyTypesUnitData;
	public Hashtable m_dResourceCountData;
	/// <summary>
	/// Stored in the JSON as a nested object exactly as held, with no per-entry conversion, unlike
	/// the two unit tables.
	/// </summary>
	public Hashtable m_dSeedsDictionary;
	public HeroType m_eHeroSpawnType;
	public TeamType m_eTeamToLoad;
	public List<ReplayBattleAction> m_lActions;
	public HeroInfo m_pSpawnDefensorHeroInfo;
	public UnitData m_pSpawnDefensorHeroUnitData;
	public HeroInfo m_pSpawnHeroInfo;
	public UnitData m_pSpawnHeroUnitData;
	/// <summary>
	/// Seconds into the battle at which the recording ends; -1 marks it unset, both as the FromJson
	/// default and after PrepareNewRecording.
	/// </summary>
	public float m_fEndTime;
	public int m_iBattleId;
	public string m_sArmyDataJson;
	public string m_sAttackerInfoJson;
	public string m_sBattleCalculatorAssemblyName;
	public string m_sBattleCalculatorTypeName;
	public string m_sBuildingLayoutJson;
	public string m_sClanDefensorJsonData;
	public string m_sDefenderPlayerInfoJson;
	public string m_sDefensorJsonData;
	/// <summary>
	/// Sugar values use -1 for unset and are forced to 0 in checkpoints.
	/// </summary>
	public long m_iEnemySugar;
	public int m_iMaxStealableNano;
	public int m_iMaxStealableThorium;
	public long m_iPlayerSugar;
	public string m_sReplaySystemVersion;

	#region Helper Functions
	/// <summary>
	/// Deep-copies by a JSON round trip, so the clone shares no actions, unit data or tables with
	/// this object. The one field that can differ is m_sReplaySystemVersion, which comes back as
	/// "0.3". The hero unit data and both unit tables must be non-null, since ToJson dereferences
	/// them.
	/// </summary>
	public ReplayRecording Clone()
	{
		ReplayRecording lClone = new ReplayRecording();
		lClone.FromJson(this.ToJson());

		return lClone;
	}

	/// <summary>
	/// Expects the output of ToCompressedJson: UnCompress must restore the plain JSON that FromJson
	/// parses.
	/// </summary>
	public void FromCompressedJson(string sJson)
	{
		FromJson(StringCompressionUtility.UnCompress(sJson));
	}

	public void FromJson(string sJson)
	{
		// The JSON is decoded twice: once for the helper's typed getters and once as a raw
		// Hashtable, which is used only for the action array.
		JsonObjectHelper lHelper = new JsonObjectHelper(MiniJSON.JsonDecode(sJson));
		Hashtable table = (Hashtable)MiniJSON.JsonDecode(sJson);

		m_bIsFullRecording = lHelper.GetBool(IS_FULL_RECORDING, false);
		m_iBattleId = lHelper.GetInt(BATTLE_ID, -1);
		m_sReplaySystemVersion = lHelper.GetString(REPLAY_SYSTEM_VERSION, null);

		m_dSeedsDictionary = lHelper.GetHastable(SEED_CONFIGURATION_JSON_KEY);
		m_sArmyDataJson = lHelper.GetString(ARMY_DATA_JSON_KEY, null);
		m_sBuildingLayoutJson = lHelper.GetString(BUILDING_LAYOUT_JSON_KEY, null);
		m_eTeamToLoad = lHelper.GetEnum<TeamType>(TEAM_LOAD_JSON_KEY);

		// Each action is stored as its own JSON string inside the array, as ToJson writes it, so
		// each element is cast to string and parsed separately. The array must be present, because
		// a foreach over a null list throws.
		ArrayList lArray = table[ACTIONS_JSON_KEY] as ArrayList;
		m_lActions = new List<ReplayBattleAction>();
		foreach (object lObject in lArray)
		{
			ReplayBattleAction lBattleAction = new ReplayBattleAction();
			lBattleAction.FromJson((string)lObject);
			m_lActions.Add(lBattleAction);
		}

		m_eHeroSpawnType = lHelper.GetEnum<HeroType>(HERO_TYPE_JSON_KEY);
		// All four hero objects are created new before parsing, even when their key holds null, so
		// these fields are non-null once FromJson returns.
		m_pSpawnHeroUnitData = new UnitData();
		m_pSpawnHeroUnitData.FromJson(lHelper.GetString(HERO_UNIT_DATA_JSON_KEY, null));
		m_pSpawnHeroInfo = new HeroInfo();
		m_pSpawnHeroInfo.FromJson(lHelper.GetString(HERO_INFO_JSON_KEY, null));
		m_pSpawnDefensorHeroUnitData = new UnitData();
		m_pSpawnDefensorHeroUnitData.FromJson(lHelper.GetString(DEFENSOR_HERO_UNIT_DATA_JSON_KEY, null));
		m_pSpawnDefensorHeroInfo = new HeroInfo();
		m_pSpawnDefensorHeroInfo.FromJson(lHelper.GetString(DEFENSOR_HERO_INFO_JSON_KEY, null));
		m_sDefensorJsonData = lHelper.GetString(DEFENSOR_DATA_JSON_KEY, null);
		m_sClanDefensorJsonData = lHelper.GetString(CLAN_DEFENSOR_DATA_JSON_KEY, null);

		// Copying the keys into an ArrayList first lets the loop overwrite each value while
		// iterating the copy rather than the table it changes. A key K that holds a JSON string
		// ends up holding the UnitData parsed from that string.
		m_dEnemyTypesUnitData = lHelper.GetHastable(ENEMY_UNIT_DATA_JSON_KEY);
		var lKeys = new ArrayList(m_dEnemyTypesUnitData.Keys);
		for (int i = 0; i < lKeys.Count; i++)
		{
			object lKey = lKeys [i];
			UnitData lData = new UnitData();
			lData.FromJson((string)m_dEnemyTypesUnitData[lKey]);
			m_dEnemyTypesUnitData[lKey] = lData;
		}

		// Same string-to-UnitData conversion as above, for the defensor table.
		m_dDefensorTypesUnitData = lHelper.GetHastable(DEFENSOR_UNIT_DATA_JSON_KEY);
		lKeys = new ArrayList(m_dDefensorTypesUnitData.Keys);
		for (int i = 0; i < lKeys.Count; i++)
		{
			object lKey = lKeys [i];
			UnitData lData = new UnitData();
			lData.FromJson((string)m_dDefensorTypesUnitData[lKey]);
			m_dDefensorTypesUnitData[lKey] = lData;
		}

		m_sBattleCalculatorAssemblyName = lHelper.GetString(BATTLE_CALC_ASSEMBLY_NAME_JSON_KEY, null);
		m_sBattleCalculatorTypeName = lHelper.GetString(BATTLE_CALC_TYPE_NAME_JSON_KEY, null);
		m_bIsWarBattle = lHelper.GetBool(IS_WAR_BATTLE_JSON_KEY, false);
		m_sAttackerInfoJson = lHelper.GetString(ATTACKER_INFO_DATA_JSON_KEY, null);
		m_sDefenderPlayerInfoJson = lHelper.GetString(DEFENDER_PLAYER_INFO_DATA_JSON_KEY, null);
		// Missing numeric keys default to -1, the same unset marker that PrepareNewRecording uses.
		m_iPlayerSugar = lHelper.GetLong(PLAYER_SUGAR_JSON_KEY, -1);
		m_iEnemySugar = lHelper.GetLong(ENEMY_SUGAR_JSON_KEY, -1);
		m_iMaxStealableThorium = lHelper.GetInt(MAX_STEALABLE_THORIUM_JSON_KEY, -1);
		m_iMaxStealableNano = lHelper.GetInt(MAX_STEALABLE_NANO_JSON_KEY, -1);
		m_dResourceCountData = lHelper.GetHastable(RESOURCE_COUNT_CONFIGURATION_JSON_KEY);
		m_fEndTime = lHelper.GetFloat(END_TIME_JSON_KEY, -1);
	}

	public string ToCompressedJson()
	{
		return StringCompressionUtility.Compress(ToJson());
	}

	public string ToJson()
	{
		Hashtable hash = new Hashtable();
		// Hashtable does not keep insertion order, so the order of these Add calls says nothing
		// about the key order in the output JSON.
		hash.Add(REPLAY_SYSTEM_VERSION, "0.3");

		hash.Add(IS_FULL_RECORDING, m_bIsFullRecording);
		hash.Add(BATTLE_ID, m_iBattleId);

		hash.Add(SEED_CONFIGURATION_JSON_KEY, m_dSeedsDictionary);
		hash.Add(ARMY_DATA_JSON_KEY, m_sArmyDataJson);
		hash.Add(BUILDING_LAYOUT_JSON_KEY, m_sBuildingLayoutJson);
		// Enums are written as their names, which FromJson reads back through GetEnum.
		hash.Add(TEAM_LOAD_JSON_KEY, m_eTeamToLoad.ToString());

		// Each action is encoded to its own JSON string and the array of strings is nested,
		// matching the per-element parse in FromJson.
		string[] lActionStrings = new string[m_lActions.Count];
		for (int i = 0; i < lActionStrings.Length; i++)
		{
			lActionStrings[i] = m_lActions[i].ToJson();
		}
		hash.Add(ACTIONS_JSON_KEY, lActionStrings);

		hash.Add(HERO_TYPE_JSON_KEY, m_eHeroSpawnType.ToString());
		// A null hero info is written as an explicit null so the key still appears. The hero unit
		// data gets no such check and must be non-null; PrepareNewRecording and FromJson both
		// create it.
		if (m_pSpawnHeroInfo != null)
		{
			hash.Add(HERO_INFO_JSON_KEY, m_pSpawnHeroInfo.ToJson());
		}
		else
		{
			hash.Add(HERO_INFO_JSON_KEY, null);
		}
		hash.Add(HERO_UNIT_DATA_JSON_KEY, m_pSpawnHeroUnitData.ToJson());
		if (m_pSpawnDefensorHeroInfo != null)
		{
			hash.Add(DEFENSOR_HERO_INFO_JSON_KEY, m_pSpawnDefensorHeroInfo.ToJson());
		}
		else
		{
			hash.Add(DEFENSOR_HERO_INFO_JSON_KEY, null);
		}
		hash.Add(DEFENSOR_HERO_UNIT_DATA_JSON_KEY, m_pSpawnDefensorHeroUnitData.ToJson());
		hash.Add(END_TIME_JSON_KEY, m_fEndTime);

		hash.Add(DEFENSOR_DATA_JSON_KEY, m_sDefensorJsonData);
		hash.Add(CLAN_DEFENSOR_DATA_JSON_KEY, m_sClanDefensorJsonData);

		// Each UnitData is turned back into its JSON string under the same key. The key list is
		// rebuilt on each pass, but its order stays the same because the table is not changed
		// inside the loop. With three entries, i runs from 0 to 2 and reaches each key exactly
		// once.
		Hashtable lEnemyDataHash = new Hashtable();
		for (int i = 0; i < m_dEnemyTypesUnitData.Keys.Count; i++)
		{
			object lKey = new ArrayList (m_dEnemyTypesUnitData.Keys)[i];
			UnitData lData = (UnitData)m_dEnemyTypesUnitData[lKey];

			lEnemyDataHash.Add(lKey, lData.ToJson());
		}
		hash.Add(ENEMY_UNIT_DATA_JSON_KEY, lEnemyDataHash);

		Hashtable lDefensorDataHash = new Hashtable();
		for (int i = 0; i < m_dDefensorTypesUnitData.Keys.Count; i++)
		{
			object lKey = new ArrayList (m_dDefensorTypesUnitData.Keys)[i];
			UnitData lData = (UnitData)m_dDefensorTypesUnitData[lKey];

			lDefensorDataHash.Add(lKey, lData.ToJson());
		}
		hash.Add(DEFENSOR_UNIT_DATA_JSON_KEY, lDefensorDataHash);

		hash.Add(BATTLE_CALC_ASSEMBLY_NAME_JSON_KEY, m_sBattleCalculatorAssemblyName);
		hash.Add(BATTLE_CALC_TYPE_NAME_JSON_KEY, m_sBattleCalculatorTypeName);
		hash.Add(IS_WAR_BATTLE_JSON_KEY, m_bIsWarBattle);
		hash.Add(ATTACKER_INFO_DATA_JSON_KEY, m_sAttackerInfoJson);
		hash.Add(DEFENDER_PLAYER_INFO_DATA_JSON_KEY, m_sDefenderPlayerInfoJson);
		hash.Add(PLAYER_SUGAR_JSON_KEY, m_iPlayerSugar);
		hash.Add(ENEMY_SUGAR_JSON_KEY, m_iEnemySugar);
		hash.Add(MAX_STEALABLE_NANO_JSON_KEY, m_iMaxStealableNano);
		hash.Add(MAX_STEALABLE_THORIUM_JSON_KEY, m_iMaxStealableThorium);
		hash.Add(RESOURCE_COUNT_CONFIGURATION_JSON_KEY, m_dResourceCountData);

		return MiniJSON.JsonEncode(hash);
	}

	/// <summary>
	/// Linear scan that stops at the first action of the given type; it returns false when the
	/// action list is null or empty.
	/// </summary>
	public bool ContainsEvent(ReplayBattleActionType eActionType)
	{
		bool bResult = false;
		if (m_lActions != null)
		{
			for (int i = 0; i < m_lActions.Count; i++)
			{
				ReplayBattleAction lAction = m_lActions[i];
				if (lAction.m_eType == eActionType)
				{
					bResult = true;
					break;
				}
			}
		}
		return bResult;
	}
	#endregion
}

/// <summary>
/// Implements a VCR, which records and replays gameplay
/// </summary>
public class ReplayVCR
{
	// Recording State
	protected HeroType m_eHeroSpawnType;
	/// <summary>
	/// Setup state filled in by the Record methods between StartRecording and StopRecording;
	/// subclasses can reach the protected part.
	/// </summary>
	protected TeamType m_eTeamToLoad;
	protected List<ReplayBattleAction> m_lActions;
	protected HeroInfo m_pSpawnDefensorHeroInfo;
	protected UnitData m_pSpawnDefensorHeroUnitData;
	protected HeroInfo m_pSpawnHeroInfo;
	protected UnitData m_pSpawnHeroUnitData;
	protected string m_sArmyDataJson;
	protected string m_sBuildingLayoutJson;

	/// <summary>
	/// Time.time at the moment PrepareNewRecording ran, which is the zero point for
	/// CurrentRecordingTime; it stays 0 until the first StartRecording.
	/// </summary>
	private float m_fRecordingTime;
	private bool m_bIsRecording;
	private bool m_bIsWarBattle;
	private Hashtable m_dDefensorTypesUnitData;
	private Hashtable m_dEnemyTypesUnitData;
	/// <summary>
	/// Created only by PrepareNewRecording and not by the constructor, so it is null until
	/// StartRecording runs; RecordBuildingLayout fills it only while recording.
	/// </summary>
	private Hashtable m_dResourceCountData;

	private Hashtable m_dSeedsDictionary;
	private float m_fEndTime;
	private int m_iBattleId;
	private long m_iEnemySugar;
	private int m_iMaxStealableNano;
	private int m_iMaxStealableThorium;
	private long m_iPlayerSugar;
	private string m_sAttackerInfoJson;
	private string m_sBattleCalculatorAssemblyName;
	private string m_sBattleCalculatorTypeName;
	private string m_sClanDefensorJsonData;
	private string m_sDefenderPlayerInfoJson;
	private string m_sDefensorJsonData;
	private string m_sReplaySystemVersion;

	/// <summary>
	/// Creates the action list and three of the tables so the VCR can be read before recording
	/// starts; StartRecording replaces them all with fresh ones.
	/// </summary>
	public ReplayVCR()
	{
		m_lActions = new List<ReplayBattleAction>();
		m_dEnemyTypesUnitData = new Hashtable();
		m_dDefensorTypesUnitData = new Hashtable();
		m_dSeedsDictionary = new Hashtable();
	}

	public float CurrentRecordingTime
	{
		// Seconds since recording started, measured with Unity's Time.time: a recording started at
		// 12.5 and read at 40 gives 27.5.
		get { return Time.time - m_fRecordingTime; }
	}

	public bool IsRecording
	{
		get { return m_bIsRecording; }
	}

	/// <summary>
	/// Snapshot of an unfinished battle. It takes a full recording, zeroes both sugar values and
	/// sets the end time to the seconds elapsed so far. It then marks the recording partial and
	/// takes the war flag from BattleInspector instead of the recorded one. The action list and
	/// tables are shared with the VCR, so actions recorded later also appear in this object until
	/// it is serialized.
	/// </summary>
	public ReplayRecording GenerateRecordingCheckpoint()
	{
		ReplayRecording lResult = GetCurrentRecording();

		lResult.m_iPlayerSugar = 0;
		lResult.m_iEnemySugar = 0;
		lResult.m_fEndTime = CurrentRecordingTime;
		lResult.m_bIsFullRecording = false;
		lResult.m_bIsWarBattle = BattleInspector.GetInstance().IsWarBattle();

		return lResult;
	}

	public string GetAsJsonRecording()
	{
		return GetCurrentRecording().ToJson();
	}

	/// <summary>
	/// Assigns the VCR's objects by reference, not as copies: the action list, the tables and the
	/// hero objects are shared with the live recorder. Use ToJson, as GetAsJsonRecording does, or
	/// Clone to freeze the state. The result is always marked full.
	/// </summary>
	public ReplayRecording GetCurrentRecording()
	{
		return new ReplayRecording
		{
			m_sArmyDataJson = m_sArmyDataJson,
			m_sBuildingLayoutJson = m_sBuildingLayoutJson,
			m_sDefensorJsonData = m_sDefensorJsonData,
			m_sClanDefensorJsonData = m_sClanDefensorJsonData,
			m_eTeamToLoad = m_eTeamToLoad,
			m_lActions = m_lActions,
			m_pSpawnDefensorHeroInfo = m_pSpawnDefensorHeroInfo,
			m_pSpawnDefensorHeroUnitData = m_pSpawnDefensorHeroUnitData,
			m_eHeroSpawnType = m_eHeroSpawnType,
			m_pSpawnHeroInfo = m_pSpawnHeroInfo,
			m_pSpawnHeroUnitData = m_pSpawnHeroUnitData,
			m_dEnemyTypesUnitData = m_dEnemyTypesUnitData,
			m_dDefensorTypesUnitData = m_dDefensorTypesUnitData,
			m_dSeedsDictionary = m_dSeedsDictionary,
			m_sBattleCalculatorAssemblyName = m_sBattleCalculatorAssemblyName,
			m_sBattleCalculatorTypeName = m_sBattleCalculatorTypeName,
			m_sDefenderPlayerInfoJson = m_sDefenderPlayerInfoJson,
			m_sAttackerInfoJson = m_sAttackerInfoJson,
			m_iPlayerSugar = m_iPlayerSugar,
			m_iEnemySugar = m_iEnemySugar,
			m_iMaxStealableNano = m_iMaxStealableNano,
			m_iMaxStealableThorium = m_iMaxStealableThorium,
			m_dResourceCountData = m_dResourceCountData,
			m_bIsWarBattle = m_bIsWarBattle,
			m_fEndTime = m_fEndTime,
			m_sReplaySystemVersion = m_sReplaySystemVersion,
			m_iBattleId = m_iBattleId,
			m_bIsFullRecording = true
		};
	}

	/// <summary>
	/// Parses plain JSON; compressed data needs ReplayRecording.FromCompressedJson.
	/// </summary>
	public ReplayRecording GetFromJson(string pJson)
	{
		ReplayRecording lResult = new ReplayRecording();
		lResult.FromJson(pJson);
		return lResult;
	}

	/// <summary>
	/// Drops the action silently while a replay is playing or when no recording is active; unlike
	/// the other guarded Record methods, it logs nothing. The caller's list is stored as the
	/// action's data without being copied.
	/// </summary>
	public void RecordAction(ReplayBattleActionType pType, float pOcurredTime, List<object> pData)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			return;
		}

		ReplayBattleAction lEvent = new ReplayBattleAction();
		lEvent.m_eType = pType;
		lEvent.m_lData = pData;
		lEvent.m_iOccurredTime = pOcurredTime;
		m_lActions.Add(lEvent);
	}

	/// <summary>
	/// Wraps the arguments in a new list; a call with no extra arguments records an empty data
	/// list.
	/// </summary>
	public void RecordAction(ReplayBattleActionType pType, float pOcurredTime, params object[] pData)
	{
		RecordAction(pType, pOcurredTime, new List<object>(pData));
	}

	/// <summary>
	/// Like most setters here, it is ignored during playback, and it logs an error and is ignored
	/// when StartRecording has not run.
	/// </summary>
	public void RecordArmyData(string pArmyDataJson)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		m_sArmyDataJson = pArmyDataJson;
	}

	public void RecordAttackerPlayerData(string sAttackerInfoJson)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		m_sAttackerInfoJson = sAttackerInfoJson;
	}

	/// <summary>
	/// This setter, RecordBattleId and RecordRandomSeedConfiguration have no recording or playback
	/// guard. StartRecording resets the calculator names, the battle id and the seed table, so
	/// these three values survive only if they are set after StartRecording.
	/// </summary>
	public void RecordBattleCalculatorType(string sAssemblyName, string sTypeName)
	{
		m_sBattleCalculatorAssemblyName = sAssemblyName;
		m_sBattleCalculatorTypeName = sTypeName;
	}

	/// <summary>
	/// StartRecording resets this id to -1.
	/// </summary>
	public void RecordBattleId(int iId)
	{
		m_iBattleId = iId;
	}

	/// <summary>
	/// Stores the layout and the team. For every resource collector or store building, it also
	/// stores the building's current resource count, keyed by its in-battle id. Hashtable.Add
	/// throws on a duplicate id, so each building id can be added only once per recording.
	/// </summary>
	public void RecordBuildingLayout(string pJson, TeamType pTeamToLoad, BaseBuilding[] vLoadedBuildings)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		m_sBuildingLayoutJson = pJson;
		m_eTeamToLoad = pTeamToLoad;

		foreach (BaseBuilding lBuilding in vLoadedBuildings)
		{
			if (lBuilding is ResourceColletor)
			{
				ResourceColletor lResourceColletor = (ResourceColletor)lBuilding;
				m_dResourceCountData.Add(lResourceColletor.m_iDuringBattleId, lResourceColletor.GetResourceCount());
			}
			if (lBuilding is StoreBuilding)
			{
				StoreBuilding lStore = (StoreBuilding)lBuilding;
				m_dResourceCountData.Add(lStore.m_iDuringBattleId, lStore.GetResourceCount(RESOURCE_TYPE.Undefined));
			}
		}
	}

	public void RecordDefenderPlayerData(string sDefenderPlayerInfoJson)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		m_sDefenderPlayerInfoJson = sDefenderPlayerInfoJson;
	}

	public void RecordDefensorClanData(string pClanDefensorJsonData)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		m_sClanDefensorJsonData = pClanDefensorJsonData;
	}

	public void RecordDefensorData(string pDefensorJsonData)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		m_sDefensorJsonData = pDefensorJsonData;
	}

	public void RecordDefensorHeroData(UnitData pData, HeroInfo pHeroInfo)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		m_pSpawnDefensorHeroInfo = pHeroInfo;
		m_pSpawnDefensorHeroUnitData = pData;
	}

	public void RecordDefensorUnitData(EnemyType eType, UnitData pData)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		// Only the first UnitData recorded for a type is kept, and later calls for the same type
		// are ignored. The key is the enum name, the same string form that the JSON round trip
		// uses.
		if (!m_dDefensorTypesUnitData.ContainsKey(eType.ToString()))
		{
			m_dDefensorTypesUnitData.Add(eType.ToString(), pData);
		}
	}

	/// <summary>
	/// Same first-wins rule as RecordDefensorUnitData, applied to the enemy table.
	/// </summary>
	public void RecordEnemyUnitData(EnemyType eType, UnitData pData)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		if (!m_dEnemyTypesUnitData.ContainsKey(eType.ToString()))
		{
			m_dEnemyTypesUnitData.Add(eType.ToString(), pData);
		}
	}

	public void RecordHeroData(UnitData pSpawnHeroData)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		m_pSpawnHeroUnitData = pSpawnHeroData;
	}

	public void RecordHeroInfo(HeroInfo pSpawnHeroInfo)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		m_pSpawnHeroInfo = pSpawnHeroInfo;
	}

	public void RecordHeroType(HeroType eSpawnHeroType)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		m_eHeroSpawnType = eSpawnHeroType;
	}

	public void RecordIsWarBattle(bool bIsWarBattle)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}
		m_bIsWarBattle = bIsWarBattle;
	}

	public void RecordMaxStealableNano(int iMaxStealableNano)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		m_iMaxStealableNano = iMaxStealableNano;
	}

	public void RecordMaxStealableThorium(int iMaxStealableThorium)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		m_iMaxStealableThorium = iMaxStealableThorium;

	}

	/// <summary>
	/// Converts the dictionary to a Hashtable so it can be nested as a JSON object; there is no
	/// recording or playback guard.
	/// </summary>
	public void RecordRandomSeedConfiguration(Dictionary<string, int> pConfiguration)
	{
		m_dSeedsDictionary = Extensions.ToHashtable(pConfiguration);
	}

	/// <summary>
	/// The int arguments are widened into the long sugar fields.
	/// </summary>
	public void RecordSugarData(int iPlayerSugar, int iEnemySugar)
	{
		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		m_iPlayerSugar = iPlayerSugar;
		m_iEnemySugar = iEnemySugar;
	}

	/// <summary>
	/// Resets all state before setting the flag, so anything recorded in an earlier session is
	/// discarded.
	/// </summary>
	public void StartRecording()
	{
		PrepareNewRecording();

		m_bIsRecording = true;
	}

	/// <summary>
	/// Checks IsRecording before playback, so a stop without a start logs an error even during
	/// playback.
	/// </summary>
	public void StopRecording(float pRecordingEndTime)
	{
		if (!IsRecording)
		{
			Debug.LogError("Recorder not initialized. Please call StartRecording before attempint to record anything.");
			return;
		}

		if (ReplaySystem.Instance.IsPlaying)
		{
			return;
		}

		m_fEndTime = pRecordingEndTime;
		m_bIsRecording = false;

		// Any exception from the file write is swallowed, and the finally block still hands
		// GameModeChanger a recording built from the same state, so the in-memory replay survives
		// a failed save.
		try
		{
			FileManager.SaveFile("ReplayFile.dat", GetCurrentRecording().ToCompressedJson());
		}
		catch
		{
		}
		finally
		{
			GameModeChanger.GetInstance().m_pCurrentRecording = this.GetCurrentRecording();
		}
	}

	/// <summary>
	/// -1 and empty strings mark unset values, and the version matches the literal that ToJson
	/// writes. Hero infos start as null, which ToJson writes as null, while the hero unit data
	/// start as new empty objects that ToJson can always encode.
	/// </summary>
	private void PrepareNewRecording()
	{
		m_sReplaySystemVersion = "0.3";
		m_iBattleId = -1;
		m_lActions = new List<ReplayBattleAction>();
		m_dDefensorTypesUnitData = new Hashtable();
		m_dEnemyTypesUnitData = new Hashtable();
		m_dSeedsDictionary = new Hashtable();
		m_dResourceCountData = new Hashtable();
		m_eHeroSpawnType = HeroType.NOT_DEFINED;
		m_eTeamToLoad = TeamType.NONE;
		m_fEndTime = -1;
		m_pSpawnHeroUnitData = new UnitData();
		m_pSpawnHeroInfo = null;
		m_pSpawnDefensorHeroUnitData = new UnitData();
		m_pSpawnDefensorHeroInfo = null;
		m_sDefensorJsonData = string.Empty;
		m_sClanDefensorJsonData = string.Empty;
		m_sArmyDataJson = string.Empty;
		m_sBuildingLayoutJson = string.Empty;
		m_fRecordingTime = Time.time;
		m_sBattleCalculatorAssemblyName = string.Empty;
		m_sBattleCalculatorTypeName = string.Empty;
		m_sAttackerInfoJson = string.Empty;
		m_sDefenderPlayerInfoJson = string.Empty;
		m_iPlayerSugar = -1;
		m_iEnemySugar = -1;
		m_iMaxStealableNano = -1;
		m_iMaxStealableThorium = -1;
		m_bIsWarBattle = false;
	}
}
