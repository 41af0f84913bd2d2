/*
 * One row of the clan member list, with labels for rank, name and trophies, a selection highlight,
 * a background tint and an icon spawned from the role number. The owning list fills each row
 * through the setters.
 */
using UnityEngine;

public class ClanDetailsMemberInfoItem : UIListItemContainer {
	
	[SerializeField]
	private SpriteText m_lblPlayerRank;
	[SerializeField]
	private SpriteText m_lblPlayerName;
	[SerializeField]
	private SpriteText m_lblSugarValue;
	[SerializeField]
	private UIButton m_btnMemberSelect;
	[SerializeField]
	private UISimpleSprite m_spriteSelector;
	[SerializeField]
	private UISimpleSprite m_spriteBackground;
	[SerializeField]
	private SimpleSprite m_imgPatentIcon;	
	
	protected ClanIcon m_pPatentIcon;
	protected int m_iClanRole;
	private bool m_bIsFriend;
	private int m_iPlayerId = -1;
	public bool m_bHalfIcon = true;


	public bool IsFriend {
		set {
			m_bIsFriend = value;
		}
		get {
			return m_bIsFriend;
		}
	}

	/// <summary>
	/// Each assignment replaces the shown patent icon. ClanPatent is derived from the same stored
	/// value.
	/// </summary>
	public int ClanRole {
		set {
			m_iClanRole = value;
			SetPatentIcon(DorvenexUtility.ConvertValueToPatent(m_iClanRole));
		}
		get {
			return m_iClanRole;
		}
	}

	public Defs.CLAN_PATENTS ClanPatent {
		get {
			return DorvenexUtility.ConvertValueToPatent(m_iClanRole);
		}
	}
	
	private void Start() {
	}
	
	public void SetRank(int iRank) {
		m_lblPlayerRank.Text = UtilityScript.ThousandFormat(iRank, false);
	}

	public void SetPlayerName(string sName) {
		m_lblPlayerName.Text = sName;
	}
	
	public void SetPlayerSugar(int iValue) {
		m_lblSugarValue.Text = UtilityScript.ThousandFormat(iValue, false);
	}
	
	public void SetPlayerPatent(int iState) {
	}
	
	public void SetSelected(bool bSelect) {
		m_spriteSelector.gameObject.SetActive(bSelect);
	}
	
	public void SetPlayerId(int iId) {
		m_iPlayerId = iId;
	}
	
	public int GetPlayerId() {
		return m_iPlayerId;
	}
	
	public void SetFrameColor(Color pColor) {
		m_spriteBackground.SetColor(pColor);
	}
	
	/// <summary>
	/// Storing this row as the button's Data lets one shared handler serve every row and recover
	/// which row was clicked.
	/// </summary>
	public void SetInputDelegate(EZInputDelegate delOnClickMember) {
		m_btnMemberSelect.Data = this;
		m_btnMemberSelect.SetInputDelegate(delOnClickMember);
	}
	
	/// <summary>
	/// Returns an empty string when the name label is unassigned.
	/// </summary>
	public string GetPlayerName() {
		if (m_lblPlayerName != null) {
			return m_lblPlayerName.Text;			
		}
		
		return string.Empty;
	}

	/// <summary>
	/// The old icon is despawned before the new one is spawned against the placeholder sprite, so
	/// repeated role changes leave one icon, which is then attached under this list item.
	/// </summary>
	private void SetPatentIcon(Defs.CLAN_PATENTS ePatent) {
		if (m_pPatentIcon != null) {
			m_pPatentIcon.Despawn();
		}

		m_pPatentIcon = ClanIconFactory.GetInstance().SpawnClanPatentIcon(DorvenexUtility.GetPatentIconName(ePatent), m_imgPatentIcon);	
		
		base.MakeChild(m_pPatentIcon.gameObject);
	}
}
