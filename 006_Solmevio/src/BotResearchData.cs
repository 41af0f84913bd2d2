/*
 * Keeps a level per enemy type in a dictionary and saves it as a JSON object whose keys are the
 * enum names. Both directions walk the same merged list of enemy and defender types from
 * GetEnemyList, so types outside that list are neither written nor loaded. Levels are capped at
 * the game data maximum on load, while SetBotLevel and AddBotLevel store any value given.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class BotResearchData : IJsonObject {
	//Public methods
	public BotResearchData()
	{

	}

	/*
	 * IMPLEMENT INTERFACE
	*/
	public string ToJson()
	{
		System.Collections.Hashtable hashObj = ToJsonHashtable();
		
		return MiniJSON.JsonEncode(hashObj);
	}
	
	public void FromJson(string sJson)
	{
		FromJsonObject(new JsonObjectHelper(sJson));
	}
	
	public virtual System.Collections.Hashtable ToJsonHashtable()
	{
		Hashtable pHashtable = new Hashtable();

		EnemyType[] vEnemyList = GetEnemyList();
		for (int i = 0; i < vEnemyList.Length; i++)
		{
			EnemyType eType = vEnemyList[i];
			// Hashtable.Add throws on a repeated key, so the merged list must name each type once.
			pHashtable.Add(eType.ToString(), GetBotLevel(eType));
		}
		
		return pHashtable;
	}
	
	public virtual void FromJsonObject(JsonObjectHelper data)
	{
		if (data.IsInitialized() == false)
		{
			return;
		}
		
		int iLevel;
		EnemyType[] vEnemyList = GetEnemyList();
		for (int i = 0; i < vEnemyList.Length; i++)
		{
			EnemyType eType = vEnemyList[i];
			// A missing key reads as -1 and becomes level 0; the level is then capped, e.g. a
			// stored 9 with a maximum of 6 loads as 6.
			iLevel = data.GetInt(eType.ToString(), -1);
			
			if (iLevel == -1)
				iLevel = 0;
			int maxIndex = GameDataReader.GetEnemyMaxLevel(eType);
			iLevel = Mathf.Min(maxIndex, iLevel);
			
			// Only listed types are set here; entries for other types left from earlier are not
			// cleared.
			m_dBotLevel[eType] = iLevel;
		}
	}
	
	
	public void SetBotLevel(EnemyType eType, int iLevel)
	{
		m_dBotLevel[eType] = iLevel;
	}

	public void AddBotLevel(EnemyType eType, int iLevelToAdd = 1)
	{
		SetBotLevel(eType, GetBotLevel(eType) + iLevelToAdd);
	}
	
	public int GetBotLevel(EnemyType eType)
	{
		int iValue = 0;

		// Types never set or loaded report level 0.
		if (m_dBotLevel.TryGetValue(eType, out iValue) == false)
		{
			iValue = 0;
		}

		return iValue;
	}

	public void Clear()
	{
		m_dBotLevel.Clear();
	}

	//Protected members. Attributes and methods
	protected readonly Dictionary<EnemyType, int> m_dBotLevel = new Dictionary<EnemyType, int>();

	//Helper functions
	public static readonly EnemyType[] vAvailableEnemy = new EnemyType[]
	{
		//These are the enemies that researching can improve
		EnemyType.ENEMY_BEETLE,
        EnemyType.ENEMY_SPIDER,
        EnemyType.ENEMY_TATU_BALL,
        EnemyType.ENEMY_THIEF,
        EnemyType.ENEMY_SCARAB,
        EnemyType.ENEMY_TICK,
        EnemyType.ENEMY_FIRE_BEETLE,
		EnemyType.ENEMY_MOSQUITO,
	};

	protected EnemyType[] GetEnemyList()
	{
		return UtilityScript.Merge(DorvenexUtility.GetEnemyTypesList(), DorvenexUtility.GetDefensorTypesList());
	}
}
