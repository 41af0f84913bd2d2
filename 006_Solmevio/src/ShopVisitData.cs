/*
 * Tracks which shop sections have been seen and whether that set changed since the last load or
 * save. It serializes the set as a JSON object under "visited".
 */
using System.Collections;
using System.Collections.Generic;

public class ShopVisitData : IJsonObject
{
	/// <summary>
	/// Set by SetVisited when a stored value flips. Cleared by ToJson and at the end of FromJson,
	/// so loading alone never counts as a change.
	/// </summary>
	protected bool							m_bChanged;				//!< Self Explanatory
	protected readonly Dictionary<SHOPPING_SECTION, bool>
											m_dVisitedSections = new Dictionary<SHOPPING_SECTION, bool>(6);		//!< Self Explanatory

	public string ToJson()
	{
		m_bChanged = false;
		System.Collections.Hashtable pToSave = new System.Collections.Hashtable();
		pToSave["visited"] = m_dVisitedSections;
		return MiniJSON.JsonEncode(pToSave);
	}

	public void FromJson(string sJson)
	{
		// Keys are converted to SHOPPING_SECTION, and unknown names become None, which SetVisited
		// ignores. A null value counts as false.
		JsonObjectHelper pJson = new JsonObjectHelper(sJson);
		if( pJson.IsInitialized() && pJson.ContainsKey("visited") )
		{
            Hashtable pSections = pJson.GetHastable("visited");
            foreach(DictionaryEntry pSection in pSections)
            {
                SHOPPING_SECTION section = UtilityScript.ConvertEnum<SHOPPING_SECTION>(pSection.Key.ToString(), SHOPPING_SECTION.None);
                bool bVisited = false;
                if(pSection.Value != null) bVisited = bool.Parse(pSection.Value.ToString());
                SetVisited(section, bVisited);
            }
		}
		m_bChanged = false;
    }

	public void SetVisited(SHOPPING_SECTION eSection, bool bVisited)
	{
		if( eSection == SHOPPING_SECTION.None)
			return;

		// Update Flag
		bool bChanged = IsVisited(eSection);
		m_dVisitedSections[eSection] = bVisited;

		//Update HasChanged
		if(bChanged != bVisited)
			m_bChanged = true;
	}

	public bool IsVisited(params SHOPPING_SECTION[] vSection)
	{
		// Returns true only when every listed section other than None is stored as true. A null
		// array returns false. An empty list, or one holding only None, returns true.
		bool bVisited = false;
		// No section given: not visited
		if( vSection != null)
		{
			bVisited = true;
			for(int i = 0; i < vSection.Length; i++)
			{
				SHOPPING_SECTION eSection = vSection[i];
				// This is a "pass" for None section
				if(eSection == SHOPPING_SECTION.None)
					continue;

				bool isVisited;
				if( m_dVisitedSections.TryGetValue(eSection, out isVisited) )
				{
					if(isVisited == false)
					{
						bVisited = false;
						break;
					}
				}else
				{
					bVisited = false;
					break;
				}
			}
		}


		return bVisited;
	}

	public bool HasChanged()
	{
		return m_bChanged;
	}
}
