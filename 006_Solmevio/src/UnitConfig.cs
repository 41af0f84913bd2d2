/*
 * Reads one unit's configuration from an XML node: its enemy, hero and side types, attribute
 * multipliers, per-enemy or per-building defender bonuses, a visual scale and a list of target
 * priorities. The constructor calls Load, which reads the node's attributes and then hands each
 * known child element to its own loader; unknown children are ignored. Lookups by enemy or by
 * building then search the bonus list that loading built.
 */
using System.Collections.Generic;
using System.Xml;

public class UnitConfig
{
	public enum Side
	{
		Player,
		Defender
	}

	// Protected types
	protected EnemyType m_eUnityType;
	protected HeroType m_eHeroType;
	/// <summary>
	/// Stays null when the node has no priorities child.
	/// </summary>
	protected List<UnitPriorityItem> m_pPriorityList;
	public class BaseAttributes
	{
		public float m_fHealth = 1;
		public float m_fAttackSpeed = 1;
		public float m_fAttackDamage = 1;
		public float m_fSpeed = 1;
	};

	// Protected members
	protected BaseAttributes m_pAttributesFactor = new BaseAttributes();

	public class DefenderBonus
	{
		public EnemyType eEnemyType;
		public BUILDING_TYPE eBuilding;
		public BaseAttributes pBaseAttributes = new BaseAttributes();
	};
	protected List<DefenderBonus> m_pDefenderBonusLis = new List<DefenderBonus>();
	protected Side m_eSide;
	public struct VisualModel
	{
        public float Scale;
	};
	protected VisualModel m_pVisualModel; 

	public UnitConfig(System.Xml.XmlNode pNode)
	{
		Load( pNode );
	}

	// public get methods

	public EnemyType GetUnityType()
	{
		return m_eUnityType;
	}

	public HeroType GetHeroType()
	{
		return m_eHeroType;
	}

	/// <summary>
	/// Returns the stored list itself, which may be null; edits by the caller change this config.
	/// The attributes object and bonus list below are returned the same way.
	/// </summary>
	public List<UnitPriorityItem> GetPriorityItemList()
	{
		return m_pPriorityList;
	}

	public Side GetSide()
	{
		return m_eSide;
	}

	public UnitConfig.BaseAttributes GetAttributesFactor()
	{
		return m_pAttributesFactor;
	}

	public List<UnitConfig.DefenderBonus> GetDefenderBonus()
	{
		return m_pDefenderBonusLis;
	}

	/// <summary>
	/// VisualModel is a struct, so the caller gets a copy and changes to it do not reach this
	/// config.
	/// </summary>
	public UnitConfig.VisualModel GetVisualModel()
	{
		return m_pVisualModel;
	}

	// Methods
	// 
	public void Load(System.Xml.XmlNode pNode) 
	{
		// Scale is reset first so that a node without a VisualModel child ends with 1 rather than
		// the struct default of 0.
		m_pVisualModel.Scale = 1;

		//
		//  Load node attribute
		//  
		string sUnityType = LoadString( pNode, "EnemyType" );
		// Absent attributes leave the enum fields at whatever they already held, which are their
		// defaults on a first load.
		if( sUnityType != string.Empty ) {
			m_eUnityType = UnitsSkinManager.ParseEnum<EnemyType>( sUnityType );
		}

		string sHeroType = LoadString( pNode, "HeroType" );
		if( sHeroType != string.Empty ) {
			m_eHeroType = UnitsSkinManager.ParseEnum<HeroType>( sHeroType );
		}

		string sSide = LoadString( pNode, "Side" );
		if( sSide != string.Empty ) {
			m_eSide = UnitsSkinManager.ParseEnum<UnitConfig.Side>( sSide );
		}

		//
		//  Load child nodes
		//  
		foreach( XmlNode pChild in pNode.ChildNodes ) {
			string sName = pChild.Name;
			// Each DefenderBonus child appends an entry, while a repeated priorities,
			// UnitBonusFactor or VisualModel child replaces what an earlier one set.
			if ( sName == "priorities" ) {
				LoadPriorities( pChild );
				continue;
			} else if ( sName == "UnitBonusFactor" ) {
				LoadBonus( pChild );
				continue;
			} else if ( sName == "DefenderBonus" ) {
				LoadDefenderBonus( pChild );
				continue;
			} else if ( sName == "VisualModel" ) {
				LoadVisualModel( pChild );
				continue;
			}
		}
	}

	public void LoadDefenderBonus(XmlNode pNode)
	{
		EnemyType	eEnemy = EnemyType.ENEMY_NAE;
		BUILDING_TYPE	eBuilding = BUILDING_TYPE.Undefined;

		// Enemy
		string sEnemy =  LoadString( pNode, "EnemyType" );
		if( sEnemy != string.Empty ) {
			eEnemy = UnitsSkinManager.ParseEnum<EnemyType>( sEnemy );
		}

		// Building
		string sBuilding =  LoadString( pNode, "BuildingType" );
		if( sBuilding != string.Empty ) {
			eBuilding = UnitsSkinManager.ParseEnum<BUILDING_TYPE>( sBuilding );
		}

		// A bonus that names neither an enemy nor a building is dropped.
		if ( ( eEnemy == EnemyType.ENEMY_NAE ) && ( eBuilding == BUILDING_TYPE.Undefined ) ) 
		{
			return;
		}

		DefenderBonus pDefenderBouns = new DefenderBonus();

		// Base attributes
		pDefenderBouns.pBaseAttributes.m_fHealth = LoadInt( pNode, "Health", 0 ) ;
		pDefenderBouns.pBaseAttributes.m_fAttackDamage = LoadInt( pNode, "Attack", 0 ) ;
		pDefenderBouns.pBaseAttributes.m_fAttackSpeed = LoadFloat( pNode, "AttackSpeed", 1 ) ;
		pDefenderBouns.pBaseAttributes.m_fSpeed = LoadInt( pNode, "Speed", 0 ) ;

		// An entry with only BuildingType keeps ENEMY_NAE as its enemy, and one with only
		// EnemyType keeps Undefined as its building.
		pDefenderBouns.eBuilding = eBuilding;
		pDefenderBouns.eEnemyType = eEnemy;

		m_pDefenderBonusLis.Add( pDefenderBouns );
	}

	public void LoadVisualModel(XmlNode pNode)
	{
		m_pVisualModel.Scale = LoadFloat( pNode, "Scale", 1 ) ;
	}

	public void LoadBonus(XmlNode pNode)
	{
		m_pAttributesFactor.m_fHealth = LoadFloat( pNode, "Health", 1 ) ;
		m_pAttributesFactor.m_fAttackDamage = LoadFloat( pNode, "Attack", 1 ) ;
		m_pAttributesFactor.m_fAttackSpeed = LoadFloat( pNode, "AttackSpeed", 1 ) ;
		m_pAttributesFactor.m_fSpeed = LoadFloat( pNode, "Speed", 1 ) ;
	}

	public void LoadPriorities(System.Xml.XmlNode pNode) 
	{
		// A fresh list is created on each call, so only the last priorities element counts.
		m_pPriorityList = new List<UnitPriorityItem>(); 

		foreach( XmlNode pItemP in pNode.ChildNodes ) {
			if ( pItemP.Name == "priority" ) {
				// Priority entries without a UnityType attribute are skipped.
				string sUnityType = LoadString( pItemP, "UnityType" );
				if( sUnityType != string.Empty ) {
					List<UnityType> pTargetUnits = GetUnitsPriority( sUnityType );
					EnemyType[] eEnemiesPriority = null;
					// The enemy filter is read only when the types include Enemy; otherwise it
					// stays null.
					if ( pTargetUnits.Contains( UnityType.Enemy ) == true )
					{
						eEnemiesPriority = GetEnimiesPriority(pItemP);
					}

					// Nueva entrada de prioridad
					UnitPriorityItem pItemPriorities = new UnitPriorityItem( pTargetUnits.ToArray(), eEnemiesPriority );
					m_pPriorityList.Add( pItemPriorities );

				}
			}
		}
	}

	private List<UnityType> GetUnitsPriority(string sValue)
	{
		List<UnityType> pUnityTypes = new List<UnityType>();

		// The pieces are passed to ParseEnum untrimmed and in order, with duplicates kept.
		if ( sValue.Contains(",") )
		{
			// Se valores
			string[] sTmpValue = sValue.Split(',');
			foreach ( string sTmp in sTmpValue )
			{
				UnityType eType = UnitsSkinManager.ParseEnum<UnityType>( sTmp );
				pUnityTypes.Add( eType );
			}

			return pUnityTypes;
		}

		UnityType eUnit = UnitsSkinManager.ParseEnum<UnityType>( sValue );
		pUnityTypes.Add( eUnit );
		return pUnityTypes;
	}

	private EnemyType[] GetEnimiesPriority(System.Xml.XmlNode pNode) 
	{
		List<EnemyType> pEnemiesList = new List<EnemyType>();

		foreach( XmlNode pItemE in pNode.ChildNodes ) {
			if ( pItemE.Name == "unitPriority" ) {
				string sEnemyType = LoadString( pItemE, "value" );
				if( sEnemyType != string.Empty ) {
					var eEnemyType = UnitsSkinManager.ParseEnum<EnemyType>( sEnemyType );
					pEnemiesList.Add( eEnemyType );
				}
			}
		}
		// Returns null rather than an empty array when no unitPriority child has a value;
		// UnitPriorityItem reads null as any enemy.
		if ( pEnemiesList.Count >= 1 )
			return pEnemiesList.ToArray();
		
		return null;
	}

	public string LoadString(System.Xml.XmlNode pNode, string sKey)
	{
		// XmlNode.Attributes is null for nodes that cannot carry attributes, such as text nodes,
		// hence the first check.
		if( pNode.Attributes != null && pNode.Attributes[sKey] != null ) {
			return pNode.Attributes[sKey].Value;
		}
		return string.Empty;
	}

	public float LoadFloat(System.Xml.XmlNode pNode, string sKey, float fDefault = 1)
	{
		if( pNode.Attributes != null && pNode.Attributes[sKey] != null ) {
			 float fValue = pNode.Attributes[sKey].Value.ToFloat( fDefault );
			return fValue;
		}
		return fDefault;
	}

	public int LoadInt(System.Xml.XmlNode pNode, string sKey, int iDefault = 0 )
	{
		if( pNode.Attributes != null && pNode.Attributes[sKey] != null ) {
			int iValue = pNode.Attributes[sKey].Value.ToInt( iDefault );
			return iValue;
		}
		return iDefault;
	}

	public UnitConfig.DefenderBonus GetBonusForEnemy(EnemyType eEnemy)
	{
		// Returns the first entry in load order whose enemy matches, or null if none does. Because
		// building-only entries carry ENEMY_NAE, a request for ENEMY_NAE returns the first of
		// those.
		foreach ( DefenderBonus pItemBonus in m_pDefenderBonusLis )
		{
			if ( pItemBonus.eEnemyType == eEnemy )
				return pItemBonus;
		}

		return null;
	}

	public UnitConfig.DefenderBonus GetBonusForBuilding(BUILDING_TYPE eBuilding)
	{
		// Same search by building; enemy-only entries carry Undefined, so they match a request for
		// Undefined.
		foreach ( DefenderBonus pItemBonus in m_pDefenderBonusLis )
		{
			if ( pItemBonus.eBuilding == eBuilding )
				return pItemBonus;
		}

		return null;
	}
}
