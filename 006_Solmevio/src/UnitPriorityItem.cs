/*
 * Describes one target filter: a set of unit kinds plus an optional list of enemy types, where
 * null means any enemy.
 */
using UnityEngine;

[System.Serializable]
public class UnitPriorityItem
{
	public UnityType[] m_SeekPriority;
	public EnemyType[] m_SeekPriorityUnity;

	public UnitPriorityItem(UnityType[] pUnityType,EnemyType[] pEnemyType)
	{
		m_SeekPriority = pUnityType;
		m_SeekPriorityUnity = pEnemyType;
	}

	public static UnitPriorityItem All
	{
		get
		{
			// All holds a single element, the UnityType zero value, and no enemy filter.
			return new UnitPriorityItem(new UnityType[1], null);
		}
	}
	
	public bool HasUnit(UnityType eType)
	{
		foreach ( UnityType eUnityType in m_SeekPriority ) 
		{
			if ( eUnityType == eType )
				return true;
		}
		return false;
	}
	
	public bool HasUnit(EnemyType eType)
	{
		if ( ( m_SeekPriorityUnity == null ) || ( m_SeekPriorityUnity.Length <= 0 ) )
			return true;
		
		// When an enemy filter is set, the kinds must include Enemy as well as list this type.
		if ( HasUnit(UnityType.Enemy) == false ) 
			return false;
		
		foreach ( EnemyType eEnemyType in m_SeekPriorityUnity ) 
		{
			if ( eEnemyType == eType )
				return true;
		}
		
		return false;
	}
	
	public bool Matches(BaseUnity pUnit)
	{
		// Only Player and Enemy units are checked, and only against the enemy filter; other kinds,
		// and the UnityType list itself, are not examined here.
		UnityType e = pUnit.GetUnityType();
		
		if ( (e == UnityType.Player) || (e == UnityType.Enemy) )
		{
			if ( HasUnit(((BaseEnemy)pUnit).m_EnemyType) == false )
			{
				return false;
			}
		}
		return true;
	}	
	
	/// <summary>
	/// Builds a debug string such as u[Enemy,Tower,] e[], keeping the trailing commas.
	/// </summary>
	public string GetStrSeekPriority()
	{
		string sUnity = string.Empty; 
		string sEnemy = string.Empty; 
		foreach ( UnityType eUnityType in m_SeekPriority ) 
		{
			sUnity += eUnityType.ToString() + ",";
		}

		if ( m_SeekPriorityUnity != null )
		{
			foreach ( EnemyType eEnemyType in m_SeekPriorityUnity ) 
			{
				sEnemy += eEnemyType.ToString() + ",";
			}
		}

		return "u[" + sUnity + "] e[" +  sEnemy + "]";
	}
};
