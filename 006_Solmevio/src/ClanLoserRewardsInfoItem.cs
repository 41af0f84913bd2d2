/*
 * Shows one row of loser rewards: either oil and thorium amounts, or a troop count with a troop
 * image, plus a name, an optional medal and an alternating background. SetResources and
 * SetTroopType each show their own reward group and hide the other. SetMedal picks the medal
 * sprite state from a medal name.
 */
using UnityEngine;

public class ClanLoserRewardsInfoItem : UIListItemContainer
{
	enum REWARD_TYPES : int
	{
		NONE = 0,
		RESOURCES = 1,
		TROOPS = 2,
	}

	[SerializeField]
	SpriteText m_lblOilReward;

	[SerializeField]
	SpriteText m_lblThroiumReward;

	[SerializeField]
	SpriteText m_lblTroopRewards;
	
	[SerializeField]
	SpriteText m_lblItemName;

	[SerializeField]
	GameObject m_objTroopRewards;

	[SerializeField]
	GameObject m_objResourceRewards;

	[SerializeField]
	GameObject m_objMedal;

	[SerializeField]
	UISimpleSprite m_imgTroop;

	[SerializeField]
	UISimpleSprite m_imgMedal;

	[SerializeField]
	AutoSpriteControlBase m_imgBackground;

	/// <summary>
	/// Each name's index here is the medal sprite state: Attacks 0, Defense 1, Victories 2,
	/// Targeted 3, Sugar 4.
	/// </summary>
	readonly string[] m_vMedalTypes = {"Attacks", "Defense", "Victories", "Targeted", "Sugar"};


	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	/// <summary>
	/// Clears the references to the troop image and the three reward labels.
	/// </summary>
	void OnDestroy()
	{
		m_imgTroop = null;

		m_lblOilReward = null;
		
		m_lblThroiumReward = null;
		
		m_lblTroopRewards = null;
	}

	public void SetResources(int iOil, int iThorium)
	{
		m_lblOilReward.Text = UtilityScript.AbbreviateNumber(iOil);
		m_lblThroiumReward.Text = UtilityScript.AbbreviateNumber(iThorium);
		m_objTroopRewards.SetActive(false);
		m_objResourceRewards.SetActive(true);
	}

	public void SetTroopType(EnemyType eEnemy, int iTroops)
	{
		m_lblTroopRewards.Text = UtilityScript.ThousandFormat(iTroops);
		// Troop rows still reset both resource labels to zero while their group is hidden.
		m_lblOilReward.Text = UtilityScript.AbbreviateNumber(0);
		m_lblThroiumReward.Text = UtilityScript.AbbreviateNumber(0);
		m_objTroopRewards.SetActive(true);
		m_objResourceRewards.SetActive(false);

		m_imgTroop.SetState(EnemyToState(eEnemy));
	}

	/// <summary>
	/// Maps each listed enemy type to its troop sprite state, 0 to 6. Any other type falls back to
	/// 0, the same state as the beetle.
	/// </summary>
	int EnemyToState(EnemyType eEnemy)
	{
		switch(eEnemy)
		{
		case EnemyType.ENEMY_BEETLE:
			return 0;
		case EnemyType.ENEMY_SPIDER:
			return 1;
		case EnemyType.ENEMY_TATU_BALL:
			return 2;
		case EnemyType.ENEMY_TICK:
			return 3;
		case EnemyType.ENEMY_THIEF:
			return 4;
		case EnemyType.ENEMY_FIRE_BEETLE:
			return 5;
		case EnemyType.ENEMY_MOSQUITO:
			return 6;
		}

		return 0;
	}

	public void SetMedal(string sName)
	{
		m_imgTroop.gameObject.SetActive(true);
		if(sName == m_vMedalTypes[0])
		{
			m_imgMedal.SetState(0);
		}
		else if(sName == m_vMedalTypes[1])
		{
			m_imgMedal.SetState(1);		
		}
		else if(sName == m_vMedalTypes[2])
		{
			m_imgMedal.SetState(2);
		}
		else if(sName == m_vMedalTypes[3])
		{
			m_imgMedal.SetState(3);
		}
		else if(sName == m_vMedalTypes[4])
		{
			m_imgMedal.SetState(4);
		}
		else
		{
			// Any name not in the medal list, such as the "None" the popup passes, hides the medal
			// image.
			m_imgMedal.gameObject.SetActive(false);
		}
	}

	public void SetName(string str)
	{
		if(m_lblItemName != null)
		{
			m_lblItemName.Text = str;
		}
	}

	/// <summary>
	/// The popup passes 0 or 1 here to alternate row backgrounds.
	/// </summary>
	public void SetBackgroundState(int iState)
	{
		if(m_imgBackground != null)
		{
			m_imgBackground.SetState(iState);
		}
	}
}
