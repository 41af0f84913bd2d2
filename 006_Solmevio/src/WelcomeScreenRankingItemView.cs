/*
 * A league ranking row showing a name, a rank and a sugar amount from WelcomeScreenLeagueInfo,
 * with the numbers thousands-formatted. An icon shows whether the rank difference is zero,
 * positive or negative. The background cycles through its states by row index. The last state is
 * kept for the row of the player or the player's own clan, which IsSelf finds by comparing IDs.
 */
using UnityEngine;

public class WelcomeScreenRankingItemView : UIListItemContainer 
{
	[SerializeField] protected UISimpleSprite		m_imgRankingDifference;
	[SerializeField] protected SpriteText			m_labelRanking;
	[SerializeField] protected SpriteText			m_labelName;
	[SerializeField] protected UISimpleSprite		m_imgBackground;
	[SerializeField] protected SpriteText			m_labelSugar;

	#region Public methods

	public void SetData(WelcomeScreenLeagueInfo pData)
	{
		if(pData != null)
		{
			SetName(pData.GetName());
			SetRanking(pData.GetRank());
			SetSugar(pData.GetSugar());
		}

		// The data is stored even when it is null, and GetData then returns null.
		Data =  pData;
	}
	
	public WelcomeScreenLeagueInfo GetData()
	{
		if(Data is WelcomeScreenLeagueInfo)
			return (WelcomeScreenLeagueInfo)Data;
		return null;
	}
	
	public void SetRanking(int iRanking)
	{
		if(m_labelRanking != null)
		{
			m_labelRanking.Text = UtilityScript.ThousandFormat(iRanking, false);
		}
	}

	public void SetName(string sName)
	{
		if(m_labelName != null)
		{
			m_labelName.Text = sName;
		}
	}

	public void SetSugar(int iSugar)
	{
		if(m_labelSugar != null)
		{
			m_labelSugar.Text = UtilityScript.ThousandFormat(iSugar, false);
		}
	}

	public void SetDifference(int iDifference)
	{
		if(m_imgRankingDifference == null)
			return;

		// State 0 is for no difference, 1 for a positive difference and 2 for a negative one.
		int iIndex = 0;
		if(iDifference == 0)
		{
			iIndex = 0;
		}
		else if(iDifference > 0)
		{
			iIndex = 1;
		}
		else
		{
			iIndex = 2;
		}
		m_imgRankingDifference.SetToggleState(iIndex,false);
	}
	#endregion public methods


	#region Protected methods
	protected override void OnIndexChanged (int iIndex)
	{
		base.OnIndexChanged (iIndex);

		if(m_imgBackground != null)
		{
			int iBackgroundIndex = 0;
			// The last state is kept for the row IsSelf finds, and the other rows cycle through
			// the rest. With 3 states, rows alternate between 0 and 1, and the own row gets 2.
			int iTotalStates = m_imgBackground.States.Length-1;

			if(IsSelf())
			{
				iBackgroundIndex = iTotalStates;
			}
			else
			{
				iBackgroundIndex = iIndex%iTotalStates;
			}

			m_imgBackground.SetToggleState(iBackgroundIndex, false);
		}
	}

	protected bool IsSelf()
	{
		WelcomeScreenLeagueInfo pData = GetData();

		if(pData != null)
		{
			if(pData.IsPlayer())
			{
				// A player entry counts as self only when the player's data exists and its ID
				// matches. Without that data the result is false.
				if(Player.GetInstance().GetData() != null)
				{
					return pData.GetId() == Player.GetInstance().GetData().GetId();
				}
			}
			else if(pData.IsClan())
			{
				// A clan entry counts as self when its ID equals the current clan ID.
				return ClanInfoController.Instance.ClanId == pData.GetId() ; 
			}


		}
		return false;
	}
	#endregion protected methods

}
