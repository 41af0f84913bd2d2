/*
 * A pooled list row that shows one clan member's war results, read from a server hashtable, plus a
 * rank and a background tint that the caller sets. The pool hooks are empty, and only PoolOwner
 * stores state.
 */
using UnityEngine;
using System.Collections;

public class ClanWarResultInfoItem : UIListItemContainer, IPoolObject
{
	[SerializeField] private SpriteText m_lblRankValue;
	[SerializeField] private SpriteText m_lblMemberName;
	[SerializeField] private SpriteText m_lblAttacksValue;
	[SerializeField] private SpriteText m_lblDefensesValue;
	[SerializeField] private SpriteText m_lblSugarAcquired;
	[SerializeField] private SpriteText m_lblRewardValue;
	[SerializeField] private AutoSpriteControlBase	m_spriteBackground;

    private int m_iCount;
    private IPool m_pool;

	#region IPoolObject implementation
	public virtual void OnSpawn ()
	{
		
	}

	public virtual void OnDespawn ()
	{
		
	}

	public virtual void OnDespawnIn (float fTime)
	{
		
	}

	public IPool PoolOwner {
		get {
			return m_pool;
		}
		set {
			m_pool = value;
		}
	}

	#endregion
	public void SetItem(Hashtable pHash)
	{
		// A null hashtable leaves every label as it was.
		if( pHash != null)
		{
            JsonObjectHelper memberData = new JsonObjectHelper(pHash);
            // A missing key yields the -1 default, which Max clamps to 0, so an absent count is
            // shown as 0.
            m_lblSugarAcquired.Text = Mathf.Max(0, memberData.GetInt("sugar_acquired", -1)).ToString();
            m_lblAttacksValue.Text = Mathf.Max(0, memberData.GetInt("attack_count", -1)).ToString();
            m_lblDefensesValue.Text = Mathf.Max(0, memberData.GetInt("success_defence_count", -1)).ToString();
            m_lblMemberName.Text = memberData.GetString("name");
            // The prize sum is not clamped. With 50 bonus and 100 normal it shows 150, with only
            // normal 100 present it shows 99, and with both keys missing it shows -2.
            m_lblRewardValue.Text = (memberData.GetInt("bonus_prize", -1) + memberData.GetInt("normal_prize", -1)).ToString();
		}

	}

	public void SetBgColor( Color pColor )
	{
		if( m_spriteBackground != null )
		{
			m_spriteBackground.Color = pColor;
		}
	}

	public void SetRank(int iRank)
	{
		m_lblRankValue.Text = UtilityScript.ThousandFormat( iRank, false );
	}
}
