/*
 * Shows a popup describing one hero skill. It works in two modes: a read-only list of the skill's
 * stats at one level, or an upgrade preview that compares the hero's current level with a target
 * level and lets the player confirm. Open records the hero, the skill, the levels, the callback
 * and the caller data, expands the skill into one or two related skill types, and reads the hero's
 * current level before opening. Waking shows the first skill type through SetSkillIndex, which
 * goes through SetVisibleSkillData to either the plain stat list or the bonus comparison. When two
 * types exist, the other one sits on a secondary button that cycles between them. The popup owns
 * the skill icons it spawns and despawns each one when it is replaced or the popup is destroyed.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;

/// <summary>
/// Show and hide animations and wake hooks override DorvenexPopupBase. Several setters skip a label
/// that is left unassigned, while others use their fields without a null check.
/// </summary>
public class HeroesHallSkillPopup : DorvenexPopupBase
{
	/// <summary>
	/// Size of the attribute table. Slot i of every value array matches template i from
	/// DorvenexUtility.GetSkillProperties: 0 cooldown, 1 attack, 2 duration, 3 range, 4 to 8
	/// attribute bonuses, 9 attack speed, 10 speed, 11 armor.
	/// </summary>
	public const int MAX_ATTRIBUTES = 12;

	[SerializeField]
	private SpriteText m_lblWindowTitle;

	[SerializeField]
	private SpriteText m_lblSkillName;

	[SerializeField]
	private SpriteText m_lblSkillLevel;

	[SerializeField]
	private UIButton m_btnUpgrade;

	[SerializeField]
	private UIButton m_btnBack;

	[SerializeField]
	private UIContainer m_pAlignerDescription;

	[SerializeField]
	private SpriteText m_lblSkillDescription;

	[SerializeField]
	private SpriteText m_lblSkillProperties;

	[SerializeField]
	[Header("Skill Upgrade Info")]
	private GameObject m_pUpgradeInfoObjs;

	[SerializeField]
	private SpriteText m_lblUpgradeCost;

	[SerializeField]
	private SpriteText m_lblUpgradeInfo;

	[SerializeField]
	protected SpriteText m_labelTotalSkillPoints;

	[SerializeField]
	[Header("Secondary Skill")]
	protected UIButton m_buttonSecondarySkill;

	[SerializeField]
	protected SpriteText m_labelSecondarySkillName;

	/// <summary>
	/// Icon spawned inside the secondary button; only SetSecondarySkill replaces or clears it.
	/// </summary>
	protected SkillIcon m_pSecondarySkillIcon;

	/// <summary>
	/// Callback invoked on upgrade confirmation with m_pSkillData; it is set to null after it
	/// fires.
	/// </summary>
	protected CommonDefs.ParameterCommand m_delOnConfirmUpgrade;

	/// <summary>
	/// Level shown in the level label, and the target level in upgrade mode.
	/// </summary>
	protected int m_iLevel;

	/// <summary>
	/// The hero's level of this skill when the popup opened, or 0 when there is no hero data or
	/// hero info; cost and stat changes are measured from it.
	/// </summary>
	protected int m_iStartLevel;

	protected SkillType m_eSkillType;

	/// <summary>
	/// One entry for ordinary skills and two for the stance pairs built in InitSkill; m_iSkillIndex
	/// selects the entry on display.
	/// </summary>
	protected SkillType[] m_vSkillTypes;

	protected int m_iSkillIndex;

	protected SkillIcon m_pIcon;

	protected SkillIcon m_pUpgradeIcon;

	protected HeroType m_eHero;

	/// <summary>
	/// Caller data handed back through the callback; it must be a Hashtable whenever a callback is
	/// given, because the upgrade click casts it.
	/// </summary>
	protected object m_pSkillData;

	protected bool m_bIsUpgrading;

	/// <summary>
	/// Local offset of the main icon: 25 units above the level label.
	/// </summary>
	private Vector3 SKILL_OFFSET = new Vector3(0f, 25f, 0f);

	private Vector3 UPGRADE_ICON_OFFSET = new Vector3(-25f, 0f, 0f);

	/// <summary>
	/// Back button positions: the alternate one is used in view mode, and the initial one supplies
	/// only the y in upgrade mode, with x taken from the upgrade button.
	/// </summary>
	private Vector3 BACK_BUTTON_ALT_POS = new Vector3(-78f, -22.70961f, 0f);

	private Vector3 BACK_BUTTON_INIT_POS = new Vector3(0f, -18f, 0f);

	/// <summary>
	/// SetSkillIndex, which OnWake calls, reads m_vSkillTypes, m_iLevel, m_iStartLevel and
	/// m_bIsUpgrading, so all of them are filled here before the base Open(). InitSkill runs first
	/// so that m_vSkillTypes matches eSkill.
	/// </summary>
	public void Open(HeroType eHero, SkillType eSkill, int iLvl, CommonDefs.ParameterCommand delOnConfirmUpgrade = null, object pReturnData = null, bool bUpgrade = false)
	{
		m_eHero = eHero;
		m_iLevel = iLvl;
		m_eSkillType = eSkill;
		m_pSkillData = pReturnData;
		m_bIsUpgrading = bUpgrade;
		m_delOnConfirmUpgrade = delOnConfirmUpgrade;
		InitSkill(eSkill);
		// With no hero data or hero info the start level stays 0, so the cost becomes Max(1,
		// iLvl).
		m_iStartLevel = 0;
		if (Player.GetInstance().GetHeroData() != null)
		{
			HeroInfo heroInfo = Player.GetInstance().GetHeroData().GetHeroInfo(eHero);
			if (heroInfo != null)
			{
				m_iStartLevel = heroInfo.GetSkillLevel(eSkill);
			}
		}
		Open();
	}

	/// <summary>
	/// Button handlers are attached once here and detached in OnDestroy.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		if (m_btnBack != null)
		{
			m_btnBack.SetInputDelegate(OnClickBackButton);
		}
		if (m_btnUpgrade != null)
		{
			m_btnUpgrade.SetInputDelegate(OnClickUpgradeButton);
		}
	}

	/// <summary>
	/// Shows the first skill type on each wake and hides the secondary button; AfterWake then
	/// decides whether to reveal it.
	/// </summary>
	protected override void OnWake()
	{
		base.OnWake();
		SetSkillIndex(0);
		if (m_buttonSecondarySkill != null)
		{
			m_buttonSecondarySkill.gameObject.SetActive(false);
		}
	}

	protected override void AfterWake()
	{
		base.AfterWake();
		if (m_buttonSecondarySkill == null || !HasSecondarySkill())
		{
			return;
		}
		m_buttonSecondarySkill.gameObject.SetActive(true);
		// The secondary button slides in from the right by the width of its collider bounds over
		// half a second: with a rest x of 100 and a width of 40 it starts at 140. Without a
		// collider it animates from its rest position to itself.
		float duration = 0.5f;
		Vector3 vStartPos = m_buttonSecondarySkill.GetTransform().localPosition;
		Vector3 vRestPos = vStartPos;
		if (m_buttonSecondarySkill.gameObject.collider != null)
		{
			Bounds bounds = m_buttonSecondarySkill.gameObject.collider.bounds;
			vStartPos.x += bounds.size.x;
		}
		AnimatePosition.Do(m_buttonSecondarySkill.gameObject, EZAnimation.ANIM_MODE.FromTo, vStartPos, vRestPos, EZAnimation.quadraticOut, duration, 0f, null, null);
	}

	/// <summary>
	/// Despawns both owned icons, clears the secondary icon through SetSecondarySkill(NOT_DEFINED),
	/// and detaches the handlers attached in Awake.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (m_pIcon != null)
		{
			m_pIcon.Despawn();
			m_pIcon = null;
		}
		if (m_pUpgradeIcon != null)
		{
			m_pUpgradeIcon.Despawn();
			m_pUpgradeIcon = null;
		}
		SetSecondarySkill(SkillType.NOT_DEFINED);
		m_btnBack.RemoveInputDelegate(OnClickBackButton);
		m_btnUpgrade.RemoveInputDelegate(OnClickUpgradeButton);
	}

	/// <summary>
	/// StanceSkill expands to SidedStrike and BlastWave, so StanceSkill itself is never displayed.
	/// StanceChange expands to itself plus StanceChange2. Every other skill stays a single entry
	/// and gets no secondary button.
	/// </summary>
	protected void InitSkill(SkillType eSkillType)
	{
		if (eSkillType == SkillType.StanceSkill)
		{
			m_vSkillTypes = new SkillType[2]
			{
				SkillType.SidedStrike,
				SkillType.BlastWave
			};
		}
		else if (eSkillType == SkillType.StanceChange)
		{
			m_vSkillTypes = new SkillType[2]
			{
				SkillType.StanceChange,
				SkillType.StanceChange2
			};
		}
		else
		{
			m_vSkillTypes = new SkillType[1] { eSkillType };
		}
	}

	protected void SetVisibleSkillData(SkillType eSkillType)
	{
		// Cleared first because only the bonus path fills this label again.
		m_lblUpgradeInfo.Text = string.Empty;
		SetSkillName(DorvenexUtility.SkillTypeToString(eSkillType));
		SetSkillDescription(eSkillType);
		SetSkillIcon(eSkillType);
		// Upgrade mode shows current against target stats and a cost of CalcCost(start, target);
		// view mode lists the stats at m_iLevel only.
		if (m_bIsUpgrading)
		{
			SetUpgrading(true);
			SetSkillPropertiesBonus(m_iLevel, m_iStartLevel, eSkillType);
			SetUpgradeCost(CalcCost(m_iStartLevel, m_iLevel));
		}
		else
		{
			SetUpgrading(false);
			SetSkillProperties(eSkillType);
		}
	}

	/// <summary>
	/// The popup starts at almost-zero scale and drops 10 units onto its rest position with a
	/// backOut ease, calling OnShow at the end. The scale call has zero duration after the default
	/// delay, so the popup snaps to full size at that moment.
	/// </summary>
	protected override void DoShowAnimation()
	{
		Vector3 vRestPos = base.transform.localPosition;
		base.transform.localScale = CommonDefs.Vector3AlmostZero;
		AnimatePosition.Do(base.gameObject, EZAnimation.ANIM_MODE.FromTo, vRestPos + new Vector3(0f, 10f), vRestPos, EZAnimation.backOut, GetShowAnimDur(), 0f, null, OnShow);
		AnimateScale.Do(base.gameObject, EZAnimation.ANIM_MODE.FromTo, CommonDefs.Vector3AlmostZero, Vector3.one, EZAnimation.linear, 0f, GetDefaultAnimDelay(), null, null);
	}

	protected override void DoHideAnimation()
	{
		// Hands the hide animation to Scheduler.Execute instead of running it inside this call.
		Scheduler.Execute(_DoHideAnimation);
	}

	private void _DoHideAnimation()
	{
		// Mirrors the show animation: the popup rises 10 units with backIn and calls OnHide when
		// done, while its scale snaps to almost zero after the default delay.
		Vector3 vRestPos = base.transform.localPosition;
		AnimatePosition.Do(base.gameObject, EZAnimation.ANIM_MODE.FromTo, vRestPos, vRestPos + new Vector3(0f, 10f), EZAnimation.backIn, GetHideAnimDur(), 0f, null, OnHide);
		AnimateScale.Do(base.gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.one, CommonDefs.Vector3AlmostZero, EZAnimation.linear, 0f, GetDefaultAnimDelay(), null, null);
	}

	private void OnClickBackButton(ref POINTER_INFO ptr)
	{
		// Only the press event closes the popup; other pointer events are ignored.
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			Close();
		}
	}

	private void OnClickUpgradeButton(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Shop_OnBuyHC");
			// The purchase sound plays on every press, even with no callback. Before the callback
			// runs, the new level and the points spent are written into the caller's Hashtable:
			// start 2 and target 4 write iNewLevel 4 and iSpentPoints 2.
			if (m_delOnConfirmUpgrade != null)
			{
				((Hashtable)m_pSkillData)["iNewLevel"] = m_iLevel;
				((Hashtable)m_pSkillData)["iSpentPoints"] = CalcCost(m_iStartLevel, m_iLevel);
				m_delOnConfirmUpgrade(m_pSkillData);
				// The callback is cleared before Close, so a second press before the popup is gone
				// skips this block and reports nothing twice.
				m_delOnConfirmUpgrade = null;
				Close();
			}
		}
	}

	protected void OnClickSecondarySkill()
	{
		if (HasSecondarySkill())
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			// Wraps around the list: with two entries, index 1 goes to (1 + 1) % 2 = 0.
			int iIndex = (m_iSkillIndex + 1) % m_vSkillTypes.Length;
			SetSkillIndex(iIndex);
		}
	}

	protected void SetSkillIcon(SkillType eType)
	{
		// The previous icon is despawned so that switching skill types leaves none behind.
		if (m_pIcon != null)
		{
			m_pIcon.Despawn();
			m_pIcon = null;
		}
		// The level label always shows m_iLevel, whichever skill type is on display.
		m_lblSkillLevel.Text = Lokaki.GetText(809).Replace("<Value>", DorvenexUtility.ToLevelFormat(m_iLevel));
		SkillIcon skillIcon = SkillIconFactory.GetInstance().SpawnSkillIcon(eType, 0, 0);
		skillIcon.transform.parent = m_lblSkillLevel.transform.parent;
		skillIcon.transform.localPosition = m_lblSkillLevel.transform.localPosition + SKILL_OFFSET;
		skillIcon.transform.localScale = Vector3.one;
		skillIcon.SetEnabled(true);
		m_pIcon = skillIcon;
	}

	private void SetSkillDescription(SkillType eType)
	{
		if (m_lblSkillDescription != null)
		{
			m_lblSkillDescription.Text = DorvenexUtility.SkillTypeToDescription(eType);
		}
	}

	private void SetSkillName(string sName)
	{
		if (m_lblSkillName != null)
		{
			m_lblSkillName.Text = sName;
		}
		if (m_lblWindowTitle != null)
		{
			m_lblWindowTitle.Text = sName;
		}
	}

	/// <summary>
	/// The upgrade button is enabled only when the remaining points cover the cost; 1 point against
	/// a cost of 2 disables it. With no hero info the remaining points count as 0, and since
	/// CalcCost never returns less than 1, the button is then disabled.
	/// </summary>
	private void SetUpgradeCost(int iCostValue)
	{
		HeroInfo heroInfo = Player.GetInstance().GetHeroInfo();
		int iRemainingPoints = 0;
		if (heroInfo != null)
		{
			iRemainingPoints = heroInfo.GetRemainingSkillPoints();
		}
		if (m_btnUpgrade != null)
		{
			if (iRemainingPoints >= iCostValue)
			{
				m_btnUpgrade.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}
			else
			{
				m_btnUpgrade.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			}
		}
		if (m_lblUpgradeCost != null)
		{
			m_lblUpgradeCost.Text = Lokaki.GetText(1531).Replace("<Value>", UtilityScript.ThousandFormat(iCostValue));
		}
		if (m_labelTotalSkillPoints != null)
		{
			m_labelTotalSkillPoints.Text = Lokaki.GetText(1530).Replace("<SkillPoints>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormat(iRemainingPoints) + "[#]");
		}
	}

	/// <summary>
	/// Builds the view-mode stat list. Each non-empty template from GetSkillProperties gets its
	/// &lt;Value&gt; replaced by the coloured value in the same slot, and the lines are joined with
	/// newlines and no trailing one.
	/// </summary>
	private void SetSkillProperties(SkillType eType)
	{
		string[] skillProperties = DorvenexUtility.GetSkillProperties(eType);
		StringBuilder stringBuilder = new StringBuilder(string.Empty);
		UnitData? skillData = GameDataReader.GetSkillData(eType, m_iLevel);
		string[] vValueTexts = new string[MAX_ATTRIBUTES];
		// When no data exists for this level the texts stay null, and Replace with a null value
		// removes <Value>, which leaves the bare template.
		if (skillData.HasValue)
		{
			vValueTexts[0] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(skillData.Value.GetCooldown()) + "[#]";
			vValueTexts[1] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(skillData.Value.GetAttack()) + "[#]";
			vValueTexts[2] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(skillData.Value.GetDuration()) + "[#]";
			// Range is shown divided by 5, so a range of 50 displays as 10; armor is rounded to a
			// whole number first.
			vValueTexts[3] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(skillData.Value.GetRange() / 5f) + "[#]";
			vValueTexts[4] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(skillData.Value.GetAttributeBonus01()) + "[#]";
			vValueTexts[5] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(skillData.Value.GetAttributeBonus02()) + "[#]";
			vValueTexts[6] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(skillData.Value.GetAttributeBonus03()) + "[#]";
			vValueTexts[7] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(skillData.Value.GetAttributeBonus04()) + "[#]";
			vValueTexts[8] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(skillData.Value.GetAttributeBonus05()) + "[#]";
			vValueTexts[9] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(skillData.Value.GetAttackSpeed()) + "[#]";
			vValueTexts[10] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(skillData.Value.GetSpeed()) + "[#]";
			vValueTexts[11] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(Mathf.RoundToInt(skillData.Value.GetArmor())) + "[#]";
		}
		for (int i = 0; i < skillProperties.Length; i++)
		{
			if (skillProperties[i] != string.Empty)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append('\n');
				}
				stringBuilder.Append(skillProperties[i].Replace("<Value>", vValueTexts[i]));
			}
		}
		m_lblSkillProperties.Text = stringBuilder.ToString();
		// View mode has no upgrade icon, so any icon left from upgrade mode is removed before the
		// aligner lays out the description block again.
		if (m_pUpgradeIcon != null)
		{
			m_pUpgradeIcon.Despawn();
			m_pUpgradeIcon = null;
		}
		if (m_pAlignerDescription != null)
		{
			m_pAlignerDescription.UpdatePosition();
		}
	}

	/// <summary>
	/// Builds the upgrade comparison. The properties label lists each attribute at the start level,
	/// with the change to the target level appended where it differs. The upgrade info label lists
	/// the target values of the changed attributes.
	/// </summary>
	private void SetSkillPropertiesBonus(int iLevel, int iStartLevel, SkillType eSkillType)
	{
		string[] skillProperties = DorvenexUtility.GetSkillProperties(eSkillType);
		StringBuilder stringBuilder = new StringBuilder(string.Empty);
		StringBuilder upgradeInfoBuilder = new StringBuilder(string.Empty);
		// A negative start level is clamped to 0, so -1 reads the data for level 0.
		iStartLevel = Mathf.Max(0, iStartLevel);
		UnitData? startSkillData = GameDataReader.GetSkillData(eSkillType, iStartLevel);
		UnitData? targetSkillData = GameDataReader.GetSkillData(eSkillType, iLevel);
		float[] vTargetValues = new float[MAX_ATTRIBUTES];
		float[] vChanges = new float[MAX_ATTRIBUTES];
		string[] vValueTexts = new string[MAX_ATTRIBUTES];
		// The branch tests the field m_iLevel; when the call comes from SetVisibleSkillData, that
		// field equals iLevel.
		if (m_iLevel > 0)
		{
			if (startSkillData.HasValue)
			{
				// These texts carry no closing [#] tag; the [#FFFFFF] prefix added to each line
				// further down resets the colour.
				vValueTexts[0] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetCooldown());
				vValueTexts[1] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttack());
				vValueTexts[2] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetDuration());
				vValueTexts[3] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetRange() / 5f);
				vValueTexts[4] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttributeBonus01());
				vValueTexts[5] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttributeBonus02());
				vValueTexts[6] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttributeBonus03());
				vValueTexts[7] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttributeBonus04());
				vValueTexts[8] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttributeBonus05());
				vValueTexts[9] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttackSpeed());
				vValueTexts[10] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetSpeed());
				vValueTexts[11] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(Mathf.RoundToInt(startSkillData.Value.GetArmor()));
			}
			// Changes and targets are filled only when both levels have data; otherwise they stay
			// 0 and no change is shown.
			if (startSkillData.HasValue && targetSkillData.HasValue)
			{
				vChanges[0] = targetSkillData.Value.GetCooldown() - startSkillData.Value.GetCooldown();
				vChanges[1] = targetSkillData.Value.GetAttack() - startSkillData.Value.GetAttack();
				vChanges[2] = targetSkillData.Value.GetDuration() - startSkillData.Value.GetDuration();
				vChanges[3] = targetSkillData.Value.GetRange() / 5f - startSkillData.Value.GetRange() / 5f;
				vChanges[4] = targetSkillData.Value.GetAttributeBonus01() - startSkillData.Value.GetAttributeBonus01();
				vChanges[5] = targetSkillData.Value.GetAttributeBonus02() - startSkillData.Value.GetAttributeBonus02();
				vChanges[6] = targetSkillData.Value.GetAttributeBonus03() - startSkillData.Value.GetAttributeBonus03();
				vChanges[7] = targetSkillData.Value.GetAttributeBonus04() - startSkillData.Value.GetAttributeBonus04();
				vChanges[8] = targetSkillData.Value.GetAttributeBonus05() - startSkillData.Value.GetAttributeBonus05();
				vChanges[9] = targetSkillData.Value.GetAttackSpeed() - startSkillData.Value.GetAttackSpeed();
				vChanges[10] = targetSkillData.Value.GetSpeed() - startSkillData.Value.GetSpeed();
				vChanges[11] = Mathf.RoundToInt(targetSkillData.Value.GetArmor()) - Mathf.RoundToInt(startSkillData.Value.GetArmor());
				vTargetValues[0] = targetSkillData.Value.GetCooldown();
				vTargetValues[1] = targetSkillData.Value.GetAttack();
				vTargetValues[2] = targetSkillData.Value.GetDuration();
				vTargetValues[3] = targetSkillData.Value.GetRange() / 5f;
				vTargetValues[4] = targetSkillData.Value.GetAttributeBonus01();
				vTargetValues[5] = targetSkillData.Value.GetAttributeBonus02();
				vTargetValues[6] = targetSkillData.Value.GetAttributeBonus03();
				vTargetValues[7] = targetSkillData.Value.GetAttributeBonus04();
				vTargetValues[8] = targetSkillData.Value.GetAttributeBonus05();
				vTargetValues[9] = targetSkillData.Value.GetAttackSpeed();
				vTargetValues[10] = targetSkillData.Value.GetSpeed();
				vTargetValues[11] = Mathf.RoundToInt(targetSkillData.Value.GetArmor());
			}
			for (int i = 0; i < vValueTexts.Length; i++)
			{
				if (skillProperties[i] != string.Empty && !IsApproximatelyZero(vChanges[i]))
				{
					// Start attack 120 and target 150 give a change of 30, appended in orange
					// after the yellow 120. Attributes that change by less than 0.001 either way
					// get no change appended.
					vValueTexts[i] += "[#FF771F] " + UtilityScript.ThousandFormatFloat(vChanges[i], true);
				}
			}
		}
		else if (targetSkillData.HasValue)
		{
			// At level 0 or below, the target data supplies the listed values.
			vValueTexts[0] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(targetSkillData.Value.GetCooldown());
			vValueTexts[1] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(targetSkillData.Value.GetAttack());
			vValueTexts[2] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(targetSkillData.Value.GetDuration());
			vValueTexts[3] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(targetSkillData.Value.GetRange() / 5f);
			vValueTexts[4] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(targetSkillData.Value.GetAttributeBonus01());
			vValueTexts[5] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(targetSkillData.Value.GetAttributeBonus02());
			vValueTexts[6] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(targetSkillData.Value.GetAttributeBonus03());
			vValueTexts[7] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(targetSkillData.Value.GetAttributeBonus04());
			vValueTexts[8] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(targetSkillData.Value.GetAttributeBonus05());
			vValueTexts[9] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(targetSkillData.Value.GetAttackSpeed());
			vValueTexts[10] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(targetSkillData.Value.GetSpeed());
			vValueTexts[11] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(Mathf.RoundToInt(targetSkillData.Value.GetArmor()));
			// The -1 fill makes vChanges non-positive, so the level-0 branch below adds no gain
			// lines.
			for (int j = 0; j < vChanges.Length; j++)
			{
				vChanges[j] = -1f;
				vTargetValues[j] = -1f;
			}
		}
		else if (startSkillData.HasValue)
		{
			// Only start-level data exists here, so its values are listed instead.
			vValueTexts[0] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetCooldown());
			vValueTexts[1] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttack());
			vValueTexts[2] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetDuration());
			vValueTexts[3] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetRange() / 5f);
			vValueTexts[4] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttributeBonus01());
			vValueTexts[5] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttributeBonus02());
			vValueTexts[6] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttributeBonus03());
			vValueTexts[7] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttributeBonus04());
			vValueTexts[8] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttributeBonus05());
			vValueTexts[9] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetAttackSpeed());
			vValueTexts[10] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(startSkillData.Value.GetSpeed());
			vValueTexts[11] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(Mathf.RoundToInt(startSkillData.Value.GetArmor()));
			for (int k = 0; k < vChanges.Length; k++)
			{
				vChanges[k] = -1f;
				vTargetValues[k] = -1f;
			}
		}
		else
		{
			for (int l = 0; l < vChanges.Length; l++)
			{
				// With no data at all the values are empty strings, and every template shows
				// without a number.
				vValueTexts[l] = string.Empty;
				vChanges[l] = -1f;
				vTargetValues[l] = -1f;
			}
		}
		for (int m = 0; m < skillProperties.Length; m++)
		{
			if (skillProperties[m] == string.Empty)
			{
				continue;
			}
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append('\n');
			}
			stringBuilder.Append("[#FFFFFF]").Append(skillProperties[m].Replace("<Value>", vValueTexts[m]));
			string sUpgradeLine = string.Empty;
			// For a positive level, each attribute with a nonzero change gets an upgrade line
			// showing its target value; attack going from 120 to 150 yields the attack template
			// with 150 in orange.
			if (m_iLevel > 0)
			{
				if (!IsApproximatelyZero(vChanges[m]))
				{
					sUpgradeLine = "[#FF771F]" + skillProperties[m].Replace("<Value>", UtilityScript.ThousandFormatFloat(vTargetValues[m]) + string.Empty) + "[#FFFFFF]";
				}
			}
			else if (vChanges[m] > 0f)
			{
				sUpgradeLine = "[#FF771F]" + skillProperties[m].Replace("<Value>", UtilityScript.ThousandFormatFloat(vTargetValues[m]) + string.Empty) + "[#FFFFFF]";
			}
			if (sUpgradeLine != string.Empty)
			{
				if (upgradeInfoBuilder.Length > 0)
				{
					upgradeInfoBuilder.Append('\n');
				}
				upgradeInfoBuilder.Append(sUpgradeLine);
			}
		}
		m_lblSkillProperties.Text = stringBuilder.ToString();
		m_lblUpgradeInfo.Text = upgradeInfoBuilder.ToString();
		if (m_pUpgradeIcon != null)
		{
			m_pUpgradeIcon.Despawn();
			m_pUpgradeIcon = null;
		}
		if (targetSkillData.HasValue)
		{
			// The target level's upgrade type picks the icon; UPGRADE_SKILL_ICON means the skill's
			// own icon is used.
			SkillType skillType = DorvenexUtility.UpgradeStringToEnum(targetSkillData.Value.GetUpgradeType());
			if (skillType == SkillType.UPGRADE_SKILL_ICON)
			{
				skillType = eSkillType;
			}
			m_pUpgradeIcon = SkillIconFactory.GetInstance().SpawnSkillIcon(skillType, 0, 0);
			m_pUpgradeIcon.transform.parent = m_lblUpgradeInfo.transform.parent;
			// Placed 25 units left of the upgrade info label.
			m_pUpgradeIcon.transform.localPosition = m_lblUpgradeInfo.transform.localPosition + UPGRADE_ICON_OFFSET;
			m_pUpgradeIcon.transform.localScale = Vector3.one;
			m_pUpgradeIcon.Value = 1f;
		}
		if (m_pAlignerDescription != null)
		{
			m_pAlignerDescription.UpdatePosition();
		}
	}

	/// <summary>
	/// Writes sText followed by each of the 12 values into vSource, dividing slot 3 by 5 as the
	/// range is elsewhere; both arrays need at least MAX_ATTRIBUTES entries.
	/// </summary>
	protected void AppendToAttributes(string sText, string[] vSource, float[] vValues)
	{
		for (int i = 0; i < MAX_ATTRIBUTES; i++)
		{
			if (i == 3)
			{
				vSource[i] = sText + (vValues[i] / 5f).ToString();
			}
			else
			{
				vSource[i] = sText + vValues[i];
			}
		}
	}

	/// <summary>
	/// View mode hides the upgrade info group and the upgrade button and moves the back button to
	/// its alternate position. Upgrade mode shows both buttons and puts the back button at y -18,
	/// using the upgrade button's x.
	/// </summary>
	private void SetUpgrading(bool bUpgrading)
	{
		if (!bUpgrading)
		{
			m_pUpgradeInfoObjs.SetActive(false);
			m_btnBack.transform.localPosition = BACK_BUTTON_ALT_POS;
			if (m_pUpgradeIcon != null)
			{
				m_pUpgradeIcon.Despawn();
				m_pUpgradeIcon = null;
			}
			m_btnUpgrade.gameObject.SetActive(false);
			m_btnBack.gameObject.SetActive(true);
		}
		else
		{
			m_pUpgradeInfoObjs.SetActive(true);
			if (m_btnUpgrade != null)
			{
				Vector3 vBackPos = BACK_BUTTON_INIT_POS;
				vBackPos.x = m_btnUpgrade.transform.localPosition.x;
				m_btnBack.transform.localPosition = vBackPos;
			}
			m_btnUpgrade.gameObject.SetActive(true);
			m_btnBack.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// One point per level gained and never less than 1: start 3 and final 5 cost 2, while equal
	/// levels or a lower final level cost 1.
	/// </summary>
	protected int CalcCost(int iStartLevel, int iFinalLevel)
	{
		return Mathf.Max(1, iFinalLevel - iStartLevel);
	}

	/// <summary>
	/// The bounds are strict: 0.0005 counts as zero, 0.001 does not.
	/// </summary>
	protected bool IsApproximatelyZero(float fValue)
	{
		if (fValue < 0.001f && fValue > -0.001f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// True only for the two-entry lists that InitSkill builds for StanceSkill and StanceChange.
	/// </summary>
	public bool HasSecondarySkill()
	{
		bool result = false;
		if (m_vSkillTypes != null && m_vSkillTypes.Length > 1)
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// A missing list or an out-of-range index is ignored and nothing changes. After entry iIndex
	/// is shown, the next entry goes onto the secondary button; with two entries, showing index 0
	/// puts index 1 there.
	/// </summary>
	protected void SetSkillIndex(int iIndex)
	{
		if (m_vSkillTypes != null && iIndex >= 0 && iIndex < m_vSkillTypes.Length)
		{
			m_iSkillIndex = iIndex;
			SetVisibleSkillData(m_vSkillTypes[iIndex]);
			if (HasSecondarySkill())
			{
				int iNextIndex = (iIndex + 1) % m_vSkillTypes.Length;
				SetSecondarySkill(m_vSkillTypes[iNextIndex]);
			}
		}
	}

	/// <summary>
	/// Always despawns the current secondary icon first. NOT_DEFINED stops there, which OnDestroy
	/// uses for cleanup; any other type spawns a new icon inside the button and sets the name
	/// label.
	/// </summary>
	public void SetSecondarySkill(SkillType eSkillType)
	{
		if (m_pSecondarySkillIcon != null)
		{
			m_pSecondarySkillIcon.Despawn();
			m_pSecondarySkillIcon = null;
		}
		if (eSkillType != SkillType.NOT_DEFINED)
		{
			Transform pButtonTransform = null;
			if (m_buttonSecondarySkill != null)
			{
				pButtonTransform = m_buttonSecondarySkill.GetTransform();
			}
			if (pButtonTransform != null)
			{
				SkillIcon skillIcon = SkillIconFactory.GetInstance().SpawnSkillIcon(eSkillType, 0, 0);
				if (skillIcon != null)
				{
					skillIcon.GetTransform().parent = pButtonTransform;
					skillIcon.GetTransform().localPosition = new Vector3(0f, 0f, -1f);
					skillIcon.GetTransform().localScale = Vector3.one;
					skillIcon.SetEnabled(true);
				}
				m_pSecondarySkillIcon = skillIcon;
			}
			if (m_labelSecondarySkillName != null)
			{
				m_labelSecondarySkillName.Text = UtilityScript.GetEnumLokakiText(eSkillType);
			}
		}
	}
}
