/*
 * Holds one login reward as a boxed enum type, an amount, an optional group and probability, and a
 * raw data string for rewards that are not enums. It is filled from XML attributes by
 * SetAttributes or from JSON by FromJsonObject, and written back by ToJsonHashtable. Typed readers
 * pair IsRewardType<T> with GetRewardEnum<T>, because GetRewardEnum<T> returns default(T) on a
 * mismatch, and the text methods build localized strings from those checks.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;

using UnityEngine;

using ObjectType = UnityEngine.Object;

[DebuggerDisplay("{DebuggerDisplay}")]
public class LoginRewardInfo : JsonObjectData
{
	/// <summary>
	/// SetAttributes stores only a RESOURCE_TYPE, EnemyType or HeroType here, while FromJsonObject
	/// stores whatever ParseRewardInfo returns.
	/// </summary>
	protected Enum	 	m_eType;
	protected string 	m_sRawData;
	protected EncodedInt m_iAmount;
	protected EncodedInt m_iGroup;
	protected float 	m_fProbability;

	//-------------------------------------------------------------------
	/// <summary>
	/// Empty constructor
	/// </summary>
	public LoginRewardInfo()
	{
	}

	//-------------------------------------------------------------------
	/// <summary>
	/// Constructor
	/// </summary>
	public LoginRewardInfo(System.Enum eType, int iAmount, string sRawData)
	{
		m_eType = eType;
		m_iAmount = iAmount;
		m_sRawData = sRawData;
	}

	//-------------------------------------------------------------------
	public override Hashtable ToJsonHashtable()
	{
		Hashtable jsonHash = new Hashtable();
		
		string sType = string.Empty;
		string sData = string.Empty;
		
		// Enemy rewards are written as type "army", with the enemy type and amount joined by a
		// comma; resource rewards carry only the amount.
		if( IsRewardType<EnemyType>() )
		{
			sType = "army";
			sData = UtilityScript.Join<object>(",", m_eType, m_iAmount);
		}
		else if( IsRewardType<RESOURCE_TYPE>() )
		{
			sData = m_iAmount.ToString();
			// Only these three resources get a type name; any other resource, hero or raw-data
			// reward is written with an empty type. Example: Thorium with amount 500 gives type
			// "gold" and data "500".
			switch(GetRewardEnum<RESOURCE_TYPE>())
			{
			case RESOURCE_TYPE.Cash:
				sType = "crystal";
				break;
			case RESOURCE_TYPE.Thorium:
				sType = "gold";
				break;
			case RESOURCE_TYPE.Nano:
				sType = "elixir";
				break;
			}
		}
		
		jsonHash["type"] = sType;
		jsonHash["data"] = sData;
		
		return jsonHash;
	}
	
	public override void FromJsonObject(JsonObjectHelper pData)
	{
		base.FromJsonObject(pData);
		
		if( pData.IsInitialized() )
		{
			string type = pData.GetString( "type", null );
			string data = pData.GetString( "data", null );
			
			int amount = 0;
			Enum newType;
			string rawData;
			
			DorvenexUtility.ParseRewardInfo(type, data, out newType, out amount, out rawData);

			m_eType = newType;
			m_iAmount = amount;
			m_sRawData = rawData;
		}
	}

	public void SetAttributes(XmlAttributeCollection attributes)
	{
		XmlAttribute attr = attributes["name"];
		if (attr != null)
		{
			string value = attr.InnerText;
			// The first enum that defines the name wins, in the order RESOURCE_TYPE, EnemyType,
			// HeroType; a missing or unmatched name leaves m_eType unchanged.
			if (Enum.IsDefined(typeof(RESOURCE_TYPE), value) )
			{
				m_eType = UtilityScript.ConvertEnum<RESOURCE_TYPE>(value);
			}
			else if (Enum.IsDefined(typeof(EnemyType), value))
			{
				m_eType = GameDataReader.EnemyTypeToNameInverse(value);
			}
			else if (Enum.IsDefined(typeof(HeroType), value))
			{
				m_eType = UtilityScript.ConvertEnum<HeroType>(value);
			}
		}
		
		attr = attributes["amount"];
		// Amount and group fall back to -1 when the attribute is missing or not an integer.
		m_iAmount = -1;
		int iAmount;
		if (attr != null && Int32.TryParse(attr.InnerText, out iAmount))
		{
			m_iAmount = iAmount;
		}

		attr = attributes["group"];
		m_iGroup = -1;
		int iGroup;
		if (attr != null && Int32.TryParse(attr.InnerText, out iGroup))
		{
			m_iGroup = iGroup;
		}

		attr = attributes["prob"];
		// The current probability is passed to ToFloat as its fallback, and a missing prob
		// attribute resets it to 0.
		if (attr != null)
		{
			m_fProbability = attr.InnerText.ToFloat(m_fProbability);
		}
		else
		{
			m_fProbability = 0.0f;
		}
	}
	
	public Enum GetRewardEnum()
	{
		return m_eType;
	}

	public bool IsRewardType<T>() where T : struct, IComparable, IConvertible, IFormattable
	{
		Type type = typeof(T);

		bool returnValue = false;

		// A non-enum T is true only for ChatRoleInfo with non-empty raw data; otherwise the
		// runtime type of m_eType must equal T, and a null m_eType gives false.
		if( !type.IsEnum )
		{
			//	check not enum reward types here
			if( string.IsNullOrEmpty(m_sRawData) )
			{
				returnValue = false;
			}
			else if( type == typeof(ChatRoleInfo) )
			{
				returnValue = true;
			}
		}
		else if( m_eType != null )
		{
			if( type == typeof(AvailableSkin) )
			{
				if( m_eType.GetType() == typeof(HeroType) && (int)m_iAmount > 0 )
				{
					returnValue = true;
				}
				else
				{
					//	all skin rewards count as an item
					returnValue = true;
				}
			}
			else if( m_eType.GetType() == type )
			{
				returnValue = true;
			}
		}
		else
		{
			returnValue = false;
		}

		return returnValue;
	}

	public T GetRewardEnum<T>() where T : struct, IComparable, IConvertible, IFormattable
	{
		// On a mismatch this returns the enum's zero value, which cannot be told apart from a real
		// reward of that member, so callers check IsRewardType<T> first.
		if( m_eType != null && m_eType.GetType() == typeof(T) )
		{
			return (T)(object)m_eType;
		}
		
		return default(T);
	}

	public string GetRewardData()
	{
		return m_sRawData;
	}

	public int GetAmount()
	{
		return m_iAmount;
	}

	public int GetGroup()
	{
		return m_iGroup;
	}

	public float GetProbability()
	{
		return m_fProbability;
	}
	
	//-------------------------------------------------------------------
	public string GetRewardString( bool bColour = true )
	{
		// Hero rewards give empty text; any other reward fills the <ItemAmount> and <ItemName>
		// placeholders of localized text 1119.
		if(GetRewardEnum() is HeroType)
		{
			return string.Empty;
		}
		else
		{
			string sRewardTypeName = GetRewardTypeName(bColour);
			return Lokaki.GetText(1119).Replace("<ItemAmount>", UtilityScript.ThousandFormat((long)GetAmount(), false)).Replace("<ItemName>", sRewardTypeName);
		}
	}

	public string GetRewardTypeName( bool bColour = false )
	{
		if( IsRewardType<RESOURCE_TYPE>() )
		{
			RESOURCE_TYPE eResourceType = GetRewardEnum<RESOURCE_TYPE>();
			string sResourceName = GetRewardEnum<RESOURCE_TYPE>().ResourceTypeToString();

			if( bColour )
			{
				// The name is prefixed with the resource's colour and followed by "[#]".
				sResourceName = eResourceType.GetResourceColor() + sResourceName + "[#]";
			}

			return sResourceName;
		}
		else if( IsRewardType<EnemyType>() )
		{
			return GetRewardEnum<EnemyType>().EnemyTypeToString();
		}

		return "null";
	}

	public string DebuggerDisplay
	{
		get
		{
			// Shows "Type xAmount" with a thousand-formatted amount, or the raw data when there is
			// no enum type.
			if( m_eType != null )
			{
				return string.Format("{0} x{1}", m_eType.ToString(), UtilityScript.ThousandFormat((long)(int)m_iAmount, false));
			}
			else
			{
				return m_sRawData;
			}
		}
	}
}
