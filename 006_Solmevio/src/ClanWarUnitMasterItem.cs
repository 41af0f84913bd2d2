/*
 * Shows one row of clan war troop data: the player name, troop type and portrait, used troop
 * count, and a reward with a collect button. The owner fills the row through the Set methods and
 * supplies a collect callback, which the row fires once with the troop type name.
 */
using System;
using System.Collections;
using UnityEngine;

public class ClanWarUnitMasterItem : UIListItemContainer
{
	[SerializeField]
	private SpriteText m_lblTroopCount;

	[SerializeField]
	private SpriteText m_lblCollect;

	[SerializeField]
	private SpriteText m_lblPlayerName;

	[SerializeField]
	private SpriteText m_lblTroopType;

	[SerializeField]
	private SimpleSprite m_imgTroopPortrait;

	private CommonDefs.StringParameterCommand m_delOnClickCollect;

	[SerializeField]
	private UIButton m_btnCollect;

	[SerializeField]
	private AutoSpriteControlBase m_imgBg;

	private int m_iPlayerId;

	public int PlayerID { get; set; }

	/// <summary>
	/// Stays ENEMY_BEETLE until SetTroopPortrait assigns a type; the collect callback reports this
	/// value.
	/// </summary>
	private EnemyType m_eTroopType = EnemyType.ENEMY_BEETLE;

	public EnemyType TroopType
	{
		get
		{
			return m_eTroopType;
		}
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnDestroy()
	{
		m_lblTroopType = null;
		m_lblCollect = null;
		m_lblPlayerName = null;
		m_imgTroopPortrait = null;
		m_delOnClickCollect = null;
	}

	public void SetPlayerName(string sName)
	{
		if (m_lblPlayerName != null)
		{
			m_lblPlayerName.Text = sName;
		}
	}

	public void SetUsedTroopCount(int iValue)
	{
		if (m_lblTroopCount != null)
		{
			// The <Value> placeholder in the localized template is replaced with the
			// thousands-formatted count.
			m_lblTroopCount.Text = Lokaki.GetText(1263).Replace("<Value>", UtilityScript.ThousandFormat(iValue, false));
		}
	}

	public void SetRewardCount(int iValue)
	{
		if (m_lblCollect != null)
		{
			m_lblCollect.Text = Lokaki.GetText(711) + " " + UtilityScript.ThousandFormat(iValue, false);
		}
	}

	public void SetOnClickCollectDel(CommonDefs.StringParameterCommand delOnClickCollect)
	{
		m_delOnClickCollect = delOnClickCollect;
	}

	private void OnClickCollect()
	{
		if (m_delOnClickCollect != null)
		{
			Hashtable hashtable = new Hashtable();
			hashtable["type"] = "troop";
			hashtable["value"] = m_eTroopType.ToString();
			// The callback is cleared after one call, so further clicks do nothing until
			// SetOnClickCollectDel supplies a new one.
			m_delOnClickCollect(m_eTroopType.ToString());
			m_delOnClickCollect = null;
		}
	}

	public void SetCollectBtnVisible(bool bVisible)
	{
		if (m_btnCollect != null)
		{
			m_btnCollect.gameObject.SetActive(bVisible);
		}
	}

	public void SetBackgroundColor(Color c)
	{
		if (m_imgBg != null)
			m_imgBg.SetColor(c);
	}

	public void SetTroopPortrait(EnemyType eType)
	{
		m_eTroopType = eType;
		if (m_lblTroopType != null)
		{
			m_lblTroopType.Text = DorvenexUtility.EnemyTypeToString(eType);
		}
		// The portrait path is built for the type with 0 as the second argument, and the texture
		// is loaded from the TroopItem bundle. Unlike the labels, the portrait sprite is not
		// null-checked.
		string enemyPath = DorvenexUtility.GetEnemyPath(eType, 0);
		Texture2D texture2D = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.TroopItem, enemyPath);
		m_imgTroopPortrait.LoadAssetTexture(enemyPath, texture2D, false);
	}
}
