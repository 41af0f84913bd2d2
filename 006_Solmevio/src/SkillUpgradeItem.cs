using UnityEngine;
using System;

/// <summary>
/// A list item representing the skill upgrade in the context of the shop for a specific Skill.
/// </summary>
public class SkillUpgradeItem : UIListItemContainer, IAutoReference, IPoolObject
{
	/// <summary>
	/// Enumeration to describe the state of the skill upgrade item.
	/// </summary>
	public enum SkillUpgradeState
	{
		/// <summary>
		/// State if the upgrade is not done
		/// </summary>
		Not_Upgraded = 0,
		/// <summary>
		/// State if the upgrade is done
		/// </summary>
		Upgraded = 1,
		/// <summary>
		/// State if the upgrade is the next upgrade possible
		/// </summary>
		Next = 2,
		/// <summary>
		/// State if the upgrade is the last possible
		/// </summary>
		Last = 4,
		/// <summary>
		/// State if the upgrade has another upgrade possible after
		/// </summary>
		HasNext = 8,
		/// <summary>
		/// STate if the upgrade has a next upgrade that can be made by the hero.
		/// </summary>
		HasNextUpgradable = 16
	};
	
	private const float ANIM_TIME = 0.25f;
	
	/// <summary>
	/// Shop list entry showing one skill upgrade level and its ring, lines and state icon.
	/// </summary>
	private Vector3 INV_SIZE = new Vector3(0.0001f, 0.0001f, 0.0001f);
	private Vector3 ICON_UPGRADE_SIZE = (Vector2)new Vector2(25.2f, 25.2f);
	private Vector3 ICON_OFFSET = new Vector3(0f, 20.25f, 0f);
	
	/// <summary>
	/// Front sprite to represent the upgrade of the skill.
	/// </summary>
	[SerializeField]
	private UISimpleSprite m_spriteSkillUpgradeRing;
	/// <summary>
	/// Line sprite to separate the skill levels.
	/// </summary>
	[SerializeField]
	private UISimpleSprite m_spriteSkillUpgradeLine;
	/// <summary>
	/// Background sprite of an empty skill upgradable that is not yet upgraded.
	/// </summary>
	[SerializeField]
	private UISimpleSprite m_spriteSkillUpgradeEmpty;
	/// <summary>
	/// Line sprite to separate the skill levels.
	/// </summary>
	[SerializeField]
	private UISimpleSprite m_spriteSkillUpgradeLineEmpty;
	/// <summary>
	/// Text to represent the value of the upgrade of the skill.
	/// </summary>
	[SerializeField]
	private SpriteText m_lblLevel;
	/// <summary>
	/// Auto sprite button to receive the input of the button and report to its parent.
	/// </summary>
	[SerializeField]
	private AutoSpriteControlBase m_btnSelector;
	/// <summary>
	/// Auto sprite with the stats of the skill upgrade.
	/// </summary>
	[SerializeField]
	private UISimpleSprite m_spriteUpgradesStates;
	/// <summary>
	/// A glowing sprite to show if it is available to upgrade but there is not enough cash.
	/// </summary>
	[SerializeField]
	protected UISimpleSprite m_spriteSkillAvailable;
	
	/// <summary>
	/// Flag to know if the item is upgraded.
	/// </summary>
	private bool m_bUpgraded;
	/// <summary>
	/// Value that represent the level of the skill upgrade.
	/// </summary>
	private int m_iLevel;
	/// <summary>
	/// Combined with |= in AddState, so the values act as bit flags; Not_Upgraded is 0 and can't be
	/// tested with HasFlag.
	/// </summary>
	private float m_fDelay;
	/// <summary>
	/// Current state of the skill upgrade item.
	/// </summary>
	private SkillUpgradeItem.SkillUpgradeState m_eState;
	/// <summary>
	/// Index of the upgrade state for the sprite animator to play.
	/// </summary>
	private int m_iState;
	
	/// <summary>
	/// Pool in which the upgrade item belong.
	/// </summary>
	private IPool m_pool;
	
	/// <summary>
	/// Gets or sets the level value of the upgrade with the alignment in the text.
	/// </summary>
	public int Level
	{
		get
		{
			return m_iLevel;
		}
		set
		{
			if (m_lblLevel != null)
			{
				m_lblLevel.Text = Lokaki.GetText(809)
					.Replace("<Value>", DorvenexUtility.ToLevelFormat(value));
			}
			
			m_iLevel = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the index of this skill.
	/// </summary>
	public int SkillIndex
	{
		get;
		set;
	}
	
	public SkillType Skill
	{
		get;
		set;
	}

	public SkillUpgradeState State
	{
		set
		{
			m_eState = value;
		}
		get
		{
			return m_eState;
		}
	}
	
	#region Unity
	/// <summary>
	/// Starts this instance.
	/// </summary>
	private void Start()
	{
	}
	
	/// <summary>
	/// Updates this instance.
	/// </summary>
	private void Update()
	{
	}
	#endregion
	
	#region IPoolObject
	/// <summary>
	/// Called when the object spawns from the pool.
	/// </summary>
	public void OnSpawn()
	{
	}
	
	/// <summary>
	/// Called when the object despawns to the pool.
	/// </summary>
	public void OnDespawn()
	{
	}
	
	/// <summary>
	/// Called when it is time to despawn the object.
	/// </summary>
	/// <param name='fTime'>
	/// The time to despawn the object.
	/// </param>
	public void OnDespawnIn(float fTime)
	{
	}
	
	/// <summary>
	/// Gets or sets the pool owner of the object.
	/// </summary>
	public IPool PoolOwner
	{
		get
		{
			return m_pool;
		}
		set
		{
			m_pool = value;
		}
	}
	#endregion

	/// <summary>
	/// Start is forced so the sprite's states exist before SetToggleState; the even "enabled" index
	/// becomes the base for SetState.
	/// </summary>
	public void SetUpgradeIcon(SkillType eType)
	{
		if(m_spriteUpgradesStates != null)
		{
			m_spriteUpgradesStates.Start();
			m_spriteUpgradesStates.SetToggleState(GetSkillState(eType,true));
			m_iState = GetSkillState(eType,true);
		}
	}

	/// <summary>
	/// The glow is reset first and only turned on again when HasNextUpgradable is set on a level
	/// that isn't upgraded.
	/// </summary>
	public void SetState(SkillUpgradeState eState)
	{
		if(m_spriteSkillAvailable != null)
		{
			m_spriteSkillAvailable.gameObject.SetActive(false);
		}

		if(HasFlag(eState, SkillUpgradeState.Upgraded))
		{
			if(HasFlag(eState, SkillUpgradeState.HasNext))
			{
				m_spriteSkillUpgradeLine.gameObject.SetActive(true);
			}
			else
			{
				m_spriteSkillUpgradeLine.gameObject.SetActive(false);
				m_spriteSkillUpgradeLineEmpty.gameObject.SetActive(true);
			}
			m_spriteSkillUpgradeRing.gameObject.SetActive(true);

			// Toggle states come in pairs per skill type: even is the upgraded icon, odd the
			// not-upgraded one; e.g. DAMAGE uses 2 and 3.
			if(m_iState % 2 != 0)
			{
				m_iState--;
			}

			m_spriteUpgradesStates.SetToggleState(m_iState);
		}
		else if(HasFlag(eState, SkillUpgradeState.Next))
		{
			m_spriteSkillUpgradeRing.gameObject.SetActive(false);
			m_spriteSkillUpgradeLine.gameObject.SetActive(false);
			m_spriteSkillUpgradeLineEmpty.gameObject.SetActive(true);

			if(m_iState %2 == 0)
			{
				m_iState++;
			}

			m_spriteUpgradesStates.SetToggleState(m_iState);
		}
		else
		{
			m_spriteSkillUpgradeRing.gameObject.SetActive(false);
			m_spriteSkillUpgradeLine.gameObject.SetActive(false);
			m_spriteSkillUpgradeLineEmpty.gameObject.SetActive(true);

			if(m_iState %2 == 0)
			{
				m_iState++;
			}

			m_spriteUpgradesStates.SetToggleState(m_iState);
		}

		// Runs after the line setup above, so an upgradable next level can turn the filled line
		// back on.
		if(HasFlag(eState, SkillUpgradeState.HasNextUpgradable))
		{
			if(HasFlag(eState, SkillUpgradeState.Upgraded) == false)
			{
				if(m_spriteSkillAvailable != null)
				{
					m_spriteSkillAvailable.gameObject.SetActive(true);
				}
			}

			if(HasFlag(eState, SkillUpgradeState.HasNext))
			{
				m_spriteSkillUpgradeLine.gameObject.SetActive(true);
			}
		}

		// Last overrides every earlier line choice: the final level shows no connecting line.
		if(HasFlag(eState, SkillUpgradeState.Last))
		{
			m_spriteSkillUpgradeLine.gameObject.SetActive(false);
			m_spriteSkillUpgradeLineEmpty.gameObject.SetActive(false);
		}

		m_eState = eState;

		// Reassigning the clipping rect reapplies clipping to sprites that were just activated.
		if (Clipped)
		{
			ClippingRect = ClippingRect;
		}
	}

	public void AddState(SkillUpgradeState eState)
	{
		m_eState |= eState;
	}

	/// <summary>
	/// True only when every bit of eFlag is set; with eFlag 0 it is always true.
	/// </summary>
	public bool HasFlag(SkillUpgradeState eState, SkillUpgradeState eFlag)
	{
		return eFlag == (eState & eFlag);
	}

	public void SetInputDelegate(EZInputDelegate pdel)
	{
		m_btnSelector.Data = this;
		m_btnSelector.SetInputDelegate(pdel);
	}

	/// <summary>
	/// Unknown types map to 0, the BONUS enabled icon.
	/// </summary>
	public int GetSkillState(SkillType eType, bool bEnabled)
	{
		switch(eType)
		{
		case SkillType.UPGRADE_BONUS:
			return bEnabled ? 0 : 1;
		case SkillType.UPGRADE_DAMAGE:
			return bEnabled ? 2 : 3;
		case SkillType.UPGRADE_EFFECT:
			return bEnabled ? 4 : 5;
		case SkillType.UPGRADE_MULTIPLE:
			return bEnabled ? 6 : 7;
		case SkillType.UPGRADE_RADIUS:
			return bEnabled ? 8 : 9;
		case SkillType.UPGRADE_TIME:
			return bEnabled ? 10 : 11;
		default:
			return 0;

		}
	}
	
	#region IAutoReference
	public void EditorOnScanStart(bool bInverse)
	{
	}
	
	public void EditorOnScan(bool bInverse)
	{
	}
	
	GameObject IAutoReference.gameObject
	{
		get
		{
			return gameObject;
		}
	}	
	
	string IAutoReference.name
	{
		get
		{
			return base.name;
		}
	}
	#endregion
}
