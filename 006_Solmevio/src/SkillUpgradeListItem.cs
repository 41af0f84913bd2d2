/*
 * Holds the widgets of one skill row in the upgrade list and switches them between a locked look
 * and an unlocked look that shows the level and the upgrade list.
 */
using UnityEngine;

public class SkillUpgradeListItem : AutoReferenceMonoBehaviour 
{
	[SerializeField]
	protected UIScrollList m_scrollList;
	[SerializeField]
	protected SpriteText m_lblLocked;
	[SerializeField]
	protected SpriteText m_lblSkillLevel;
	[SerializeField]
	protected SpriteText m_lblSkillName;
	[SerializeField]
	protected UISimpleSprite m_spriteSkillUpgradeRing;
	[SerializeField]
	protected UISimpleSprite m_spriteSkillAvailable;

	private SkillIcon m_pSkillIcon;

	#region Properties
	public UIScrollList ScrollList
	{
		get
		{
			return m_scrollList;
		}	
	}
	public SpriteText LockedLabel
	{
		get
		{
			return m_lblLocked;	
		}
	}
	
	public SpriteText LevelLabel
	{
		get
		{
			return m_lblSkillLevel;	
		}
	}
	
	public SkillIcon SkillIcon
	{
		get
		{
			return m_pSkillIcon;	
		}
		set
		{
			m_pSkillIcon = value;	
		}
	}
	
	public UnitData? SkillData
	{
		get;
		set;
	}
	#endregion
	
	#region Methods
	/// <summary>
	/// Both branches clear the scroll list. Locking sets the skill icon value to 0 and hides the
	/// level and list, and unlocking sets it to 1. SkillIcon must be assigned before this call,
	/// because the collider helpers read its BoxCollider unchecked.
	/// </summary>
	public void SetLocked(bool bLocked)
	{
		if (bLocked)
		{
			if (SkillIcon != null)
				SkillIcon.Value = 0f;
			LockedLabel.gameObject.SetActive(true);
			LevelLabel.gameObject.SetActive(false);
			ScrollList.gameObject.SetActive(false);
			ActivateUnlockSkillButton();
			ScrollList.ClearList(false);
		}
		else
		{
			if (SkillIcon != null)
				SkillIcon.Value = 1f;
			LockedLabel.gameObject.SetActive(false);
			LevelLabel.gameObject.SetActive(true);
			ScrollList.gameObject.SetActive(true);
			
			DeactivateUnlockSkillButton();
			ScrollList.ClearList(false);
		}
		
	}

	public void SetSkillName(string sName)
	{
		if(m_lblSkillName != null)
		{
			m_lblSkillName.Text = sName;
		}
	}
	
	private void ActivateUnlockSkillButton()
	{
		//Increase the highlighted area by the button to be able to touch the unlock text
		BoxCollider currentCollider = SkillIcon.GetComponent<BoxCollider>();
		// The collider is 250 wide and centered 105 units to the right of the icon.
		currentCollider.size = new Vector3(250, 40, 0);
		currentCollider.center = new Vector3(105, 0, 0);
	}
	
	private void DeactivateUnlockSkillButton()
	{
		BoxCollider currentCollider = SkillIcon.GetComponent<BoxCollider>();
		// Restores the icon-only 40 by 40 collider centered on the icon.
		currentCollider.size = new Vector3(40, 40, 0);
		currentCollider.center = Vector3.zero;
	}
	
	/// <summary>
	/// The ring and the glow are set independently, and missing sprites are skipped.
	/// </summary>
	public void SetUpgraded(bool bUpgraded, bool bAvailable)
	{
		if (m_spriteSkillUpgradeRing != null)
		{
			m_spriteSkillUpgradeRing.gameObject.SetActive(bUpgraded);
		}
		if (m_spriteSkillAvailable != null)
		{
			m_spriteSkillAvailable.gameObject.SetActive(bAvailable);
		}
	}
	
	#endregion
}
