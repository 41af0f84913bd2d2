/*
 * A list row for one member of the clan that lost a clan war; the name and score labels come from
 * ClanWarScoresItem. SetItem reads the member's id, war score and reward JSON. The collect button
 * stays visible only for the local player, and only when the reward holds gold or elixir above
 * zero. A collect click runs a chain: a resource-full check for oil, then one for thorium, and
 * finally the collect callback. That callback is cleared after one call, so each delegate set by
 * SetCollectDelegate can request the reward at most once.
 */
using UnityEngine;
using System.Collections;

public class ClanWarResultLoserItem : ClanWarScoresItem 
{
	[SerializeField] private SpriteText 	m_lblPlayerRank;
	[SerializeField] private SpriteText 	m_lblThoriumReward;
	[SerializeField] private SpriteText 	m_lblOilReward;

	[SerializeField] private UIButton 		m_btnCollect;
	
	private CommonDefs.StringParameterCommand	m_delOnClickCollect;
	private int									m_iOil;
	private int									m_iThorium;

    public int PlayerID
    {
        get;
        set;
    }

	public void SetRewards(int iOil = 0, int iThorium = 0 )
	{
		if( m_lblOilReward != null )
		{
			m_lblOilReward.Text = UtilityScript.AbbreviateNumber( iOil );
		}

		if( m_lblThoriumReward != null )
		{
			m_lblThoriumReward.Text = UtilityScript.AbbreviateNumber( iThorium );
		}
	}

	public void SetCollectDelegate( CommonDefs.StringParameterCommand delOnClickCollect )
	{
		m_delOnClickCollect = delOnClickCollect;
	}

	public void SetCollectVisible( bool bVisible)
	{
		if( m_btnCollect != null )
		{
			m_btnCollect.gameObject.SetActive(bVisible);
		}
	}

	private void OnClickCollect()
	{
		if( m_delOnClickCollect != null )
		{
			// When ShowResourceFull returns false, the thorium step runs at once. When it returns
			// true, OilChecked is only handed over as its callback.
			if( !DorvenexUtility.ShowResourceFull( RESOURCE_TYPE.Nano, m_iOil, OilChecked ) )
			{
				OilChecked();
			}
		}
	}

	private void OilChecked()
	{
		if( !DorvenexUtility.ShowResourceFull( RESOURCE_TYPE.Thorium , m_iThorium , CollectResources ) )
		{
			CollectResources();
		}
	}

	private void CollectResources()
	{
		if( m_delOnClickCollect != null )
		{
			Hashtable pData = new Hashtable();
			pData [ "type" ] = "resources";
			m_delOnClickCollect( "resources" );
			// Clearing the delegate means a second collect click does nothing until
			// SetCollectDelegate is called again.
			m_delOnClickCollect = null;
		}
	}

    public override void SetItem(Hashtable pHash, int iPosition)
    {
        JsonObjectHelper memberData = new JsonObjectHelper(pHash);

        if (!memberData.IsInitialized())
        {
            return;
        }
        PlayerID = memberData.GetInt("id");

        // CheckReward first shows or hides the button from the player check alone.
        // SetCollectVisible below then hides it again unless a positive reward was found.
        bool bHasReward = CheckReward(memberData.GetString("rewards_json"), memberData.GetInt("id") == Player.ID);

        SetCollectVisible(bHasReward && PlayerID == Player.ID);

        SetSugar(memberData.GetInt("war_score"));

        m_lblPlayerRank.Text = UtilityScript.ThousandFormat(iPosition, false);
        m_lblPlayerName.Text = memberData.GetString("name");
    }

    private void SetSugar(int iVal)
    {
        // A negative score is tinted light red; zero or more is tinted light yellow.
        if (iVal < 0)
        {
            m_lblPlayerSugarValue.Color = Defs.GUI_LIGHT_RED_COLOR;
        }
        else
        {
            m_lblPlayerSugarValue.Color = Defs.GUI_LIGHT_YELLOW_COLOR;
        }
        m_lblPlayerSugarValue.Text = UtilityScript.ThousandFormat(iVal, false);
    }

    /// <summary>
    /// Both reward labels are first reset to 0. A positive "gold" value feeds the thorium label and
    /// m_iThorium, and a positive "elixir" value feeds the oil label and m_iOil. The method returns
    /// true if either value is positive. For example, gold 0 and elixir 300 shows thorium 0, shows
    /// oil 300 and returns true.
    /// </summary>
    private bool CheckReward(string sJson, bool bIsPlayer = false)
    {
        m_btnCollect.gameObject.SetActive(bIsPlayer);
        JsonObjectHelper rewardData = new JsonObjectHelper(sJson);

        m_lblThoriumReward.Text = UtilityScript.AbbreviateNumber(0);
        m_lblOilReward.Text = UtilityScript.AbbreviateNumber(0);

        if (rewardData != null && rewardData.IsInitialized())
        {
            if (rewardData.GetInt("gold") > 0)
            {
                m_iThorium = rewardData.GetInt("gold");
                m_lblThoriumReward.Text = UtilityScript.AbbreviateNumber(rewardData.GetInt("gold"));
            }

            if (rewardData.GetInt("elixir") > 0)
            {
                m_iOil = rewardData.GetInt("elixir");
                m_lblOilReward.Text = UtilityScript.AbbreviateNumber(rewardData.GetInt("elixir"));
            }

            if (rewardData.GetInt("gold") > 0 || rewardData.GetInt("elixir") > 0)
            {
                return true;
            }
        }

        return false;
    }

	void Start () 
	{
		
	}
	
	void Update () 
	{
		
	}
}
