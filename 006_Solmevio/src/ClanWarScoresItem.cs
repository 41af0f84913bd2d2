/*
 * Shows one row of the clan war score list: SetItem fills the labels from a row Hashtable and
 * keeps its bonus_flag for the screen's medal check, SetMedal lines up medals beside an anchor,
 * and SetBgColor tints the row.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Controls the item you can add into The ClanWarScores
/// </summary>

public class ClanWarScoresItem : UIListItemContainer 
{
	[SerializeField] protected SpriteText 		m_lblPlayerName;
	[SerializeField] protected SpriteText 		m_lblPlayerSugarValue;
	[SerializeField] private SpriteText			m_lblAttacksValue;
	[SerializeField] private SpriteText			m_lblDefensesValue;
	[SerializeField] private SpriteText 		m_lblPositionValue;
	[SerializeField] protected Transform		m_wpMedalsAnchor;
	[SerializeField] protected AutoSpriteControlBase 	m_spriteBackground;
	
	/// <summary>
	/// Number of medals placed so far, which gives each new medal its slot; Init resets it.
	/// </summary>
	protected int								m_iMedals;
	protected int								m_iBonusFlag;

	public int BonusFlag{ get { return m_iBonusFlag; } }

	static readonly Vector3 OFFSET = new Vector3(19,0,0);

	/// <summary>
	/// Counts pass through ThousandFormat; iPosition is the 1-based rank given by the caller.
	/// </summary>
	public virtual void SetItem(Hashtable pHash, int iPosition)
	{
		JsonObjectHelper pHelper = new JsonObjectHelper(pHash);
		
		m_lblAttacksValue.Text = UtilityScript.ThousandFormat(pHelper.GetInt("attack_count"), false);
		m_lblDefensesValue.Text = UtilityScript.ThousandFormat(pHelper.GetInt("success_defence_count"), false);
		m_lblPlayerName.Text = pHelper.GetString("name");
		m_lblPlayerSugarValue.Text = UtilityScript.ThousandFormat(pHelper.GetInt("sugar_acquired"), false);
		m_lblPositionValue.Text = UtilityScript.ThousandFormat(iPosition, false);
		
		// Read by ClanWarScores.CheckScoreMedal through BonusFlag.
		m_iBonusFlag = pHelper.GetInt("bonus_flag");
	}

	public void Init()
	{
		m_iMedals = 0;
	}
	
	public virtual void SetMedal(GameObject objMedal)
	{
		if(objMedal != null)
		{
			objMedal.SetActive(true);
			MakeChild(objMedal);
			Vector3 v3Pos = m_wpMedalsAnchor.transform.position;
			// Each medal sits 19 units to the right of the one before, in world space: the third
			// medal (m_iMedals 2) lands at the anchor plus (38, 0, 0).
			objMedal.transform.position = v3Pos + OFFSET * m_iMedals;
			
			++m_iMedals;
		}
	}
	
	public void SetBgColor(Color pColor)
	{
		if(m_spriteBackground != null)
		{
			m_spriteBackground.Color = pColor;
		}
	}
}
