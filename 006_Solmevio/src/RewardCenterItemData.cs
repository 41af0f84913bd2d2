/*
 * Builds one reward center entry from JSON: an id, a list of rewards, a nested "data" object
 * holding a text id and positional parameters, optional free text, and an optional expiration.
 * ToStringDisplay chooses between localized and free text, then expands dynamic tags and parameter
 * tags. DebuggerDisplay reuses that text without color.
 */
using UnityEngine;
using System;
using System.Diagnostics;

[DebuggerDisplay("{DebuggerDisplay}")]
public class RewardCenterItemData : JsonObjectData
{
	protected int m_iId;
	protected DateTime m_stEndDate;
	protected LoginRewardInfo[] m_vRewards;

	protected int m_iLokakiId;
	protected string[] m_vParameters;
	protected string m_sFreeText = null;

	protected bool m_bExpires;

	#region Constructors
	
	public RewardCenterItemData():base()
	{
		
	}
	
	#endregion

	#region JSONizable

	public override void FromJsonObject(JsonObjectHelper pData)
	{
		base.FromJsonObject(pData);

		m_iId = pData.GetInt("id", -1);

		// Rewards come from a JSON string stored inside the outer object, not from a nested
		// object.
		m_vRewards = JsonObjectHelper.ParseJsonArray<LoginRewardInfo>(pData.GetString("reward_json"));

		JsonObjectHelper data = new JsonObjectHelper(pData.GetString("data"));

		m_iLokakiId = data.GetInt("lokakit", -1);

		m_vParameters = data.ToStringArray("params");

		//if text is not present, maybe is a custon string, or came on <data> but we will make everything traslatable
		if(m_iLokakiId == -1)
		{
			if(pData.ContainsKey("free_text"))
			{
                
				m_sFreeText = pData.GetString("free_text");
            }
			else if (data.ContainsKey("free_text"))
			{

                m_sFreeText = data.GetString("free_text");
            }
		}

		int iExpirationTime = pData.GetInt("expiration", -1);

		// A missing or negative expiration means no expiry, and m_stEndDate keeps its default
		// value.
		if(iExpirationTime < 0)
		{
			m_bExpires = false;
		}
		else
		{
			m_bExpires = true;
			m_stEndDate = UtilityScript.GetUnixDate(iExpirationTime);
		}
	}

	#endregion

	#region JSON specific

	public int GetId()
	{
		return m_iId;
	}

	public LoginRewardInfo[] GetRewards()
	{
		return m_vRewards;
	}

	public bool HasExpiration()
	{
		return m_bExpires;
	}

	/// <summary>
	/// Clamped at zero, so it never goes negative once the end time has passed.
	/// </summary>
	public long GetRemainingTime()
	{
		long now = DorvenexUtility.GetServerTime();
		long end = m_stEndDate.Ticks;

		long remain = Math.Max(0, end-now);

		return remain;
	}

	public string ToStringDisplay(bool bWithColor)
	{
		string sDisplay;
        // The localized text is used when there is no free text or when the text id resolves; free
        // text wins only when it exists and the id has no text.
        if (string.IsNullOrEmpty(m_sFreeText) || Lokaki.HasText(m_iLokakiId))
        {
            sDisplay = Lokaki.GetText(m_iLokakiId);
        }
        else
        {
            sDisplay = m_sFreeText;
        }

		//process every dynamic tag
		sDisplay = Lokaki.ReplaceDynamicTags(sDisplay);

		if (m_vParameters != null)
		{
			for (int i = 0; i < m_vParameters.Length; i++)
			{
				// Parameters are numbered from one, so "<Param1>" is replaced by the first
				// element. With bWithColor set, each value is wrapped in the color tag and a
				// closing "[#]".
				string param = "<Param"+(i+1)+">";
				String value = m_vParameters[i];

				if(bWithColor)
				{
					value = Defs.GUI_LIGHT_YELLOW_COLOR + value + "[#]";
				}

				sDisplay = sDisplay.Replace(param, value);
			}
		}

		return sDisplay;


	}

	#endregion

	public string DebuggerDisplay
	{
		get{ return string.Format("ID: {0}, Rewards: x{1}, \"{2}\"",
		                          GetId(),
		                          GetRewards() == null ? 0 : GetRewards().Length,
                                  ToStringDisplay(false)); }
	}
}
