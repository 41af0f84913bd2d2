/*
 * Fills a popup that describes one skill. SetSkillInfo sets the title, description and level text,
 * spawns the skill's icon from SkillIconFactory and looks up the skill's UnitData for the given
 * level; when data is found, it hands that data to SetSkillBars. SetSkillBars takes chosen stats
 * for each skill and divides each one by the same stat in the level-9 data to get a fill ratio. It
 * writes labels and ratios into the m_vAttributeInfo slots by position, and the number of values
 * decides how many slots are shown. SetGameObjectTarget moves the content and the background arrow
 * beside a target object on the same layer, and the spawned icon is held in m_pSkillIcon until it
 * is replaced or the popup is destroyed.
 */
using UnityEngine;
using System;

/// <summary>
/// Popup subclass that overrides the show and hide fades, lifecycle hooks and shadow color of
/// DorvenexPopupBase; its own state is the serialized widgets below plus the spawned icon and the
/// stored skill type.
/// </summary>
public class SkillInfoPopup : DorvenexPopupBase
{
    /// <summary>
    /// Container that SetGameObjectTarget repositions; when it is unassigned, that method returns
    /// without doing anything.
    /// </summary>
    [SerializeField] protected Transform m_tContent;
    [SerializeField] protected Transform m_tSkillIconContent;
    [SerializeField] protected SpriteText m_labelTitle;
    [SerializeField] protected SpriteText m_labelTarget;
    [SerializeField] protected SpriteText m_labelDescription;
    /// <summary>
    /// Bar slots are filled by position: index 0 gets the first label and the first value passed to
    /// SetBarTextLabels and SetBarValues. A case that leaves a leading slot unused therefore passes
    /// string.Empty and 0.0f so that later values land in their intended slots.
    /// </summary>
    [SerializeField] protected BarInfoItem[] m_vAttributeInfo;
    /// <summary>
    /// Half of this sprite's width is subtracted from the content's x when the popup is placed
    /// beside a target.
    /// </summary>
    [SerializeField] protected SpriteRoot m_imgBackground;
    /// <summary>
    /// SetGameObjectTarget changes only its local y, to line up with the target.
    /// </summary>
    [SerializeField] protected SpriteRoot m_imgBackgroundArrow;
    /// <summary>
    /// Shown in place of the bars when no skill data exists for the requested level, and hidden
    /// when data exists.
    /// </summary>
    [SerializeField] protected SpriteText m_lblHeroesHallHelp;

    /// <summary>
    /// Icon spawned by SkillIconFactory for the current skill. It is despawned before a replacement
    /// is spawned and again on destroy, so this popup holds at most one at a time.
    /// </summary>
    protected SkillIcon m_pSkillIcon = null;
    /// <summary>
    /// SetSkillInfo returns early when its argument equals this value; it starts as
    /// NULL_SKILL_TYPE, which SetSkillInfo already rejects on its first check.
    /// </summary>
    protected SkillType m_eSkillType = SkillType.NULL_SKILL_TYPE;

    #region MonoBehaviour Functions

    /// <summary>
    /// Runs the base teardown first, then releases the held icon and calls Clear on the factory
    /// singleton. The field is set to null so the despawned icon is not reused.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if(m_pSkillIcon != null)
        {
            m_pSkillIcon.Despawn();
            m_pSkillIcon = null;
        }
        SkillIconFactory.GetInstance().Clear();
    }

    #endregion

    #region Animation Functions

    /// <summary>
    /// Fades every sprite in m_pSpritesList from alpha 0 to 1 with linear easing, using 0.2f and
    /// 0.0f as the timing arguments and OnShow as the last argument, and stores the resulting
    /// animator in m_pMainAnimator.
    /// </summary>
    protected override void DoShowAnimation()
    {
        m_pMainAnimator = VelsaniaFade.DoAlpha
            (
                m_pSpritesList.ToArray(),
                EZAnimation.ANIM_MODE.To,
                0.0f,
                1.0f,
                EZAnimation.linear,
                0.2f,
                0.0f,
                null,
                OnShow
            );
    }

    protected override void DoHideAnimation()
    {
        // Clears whatever animator is current before a new one is stored in m_pMainAnimator.
        base.ClearAnimator();
        // Mirror of the show fade: alpha runs from 1 to 0 with the same easing and timing
        // arguments, and OnHide is the last argument.
        m_pMainAnimator = VelsaniaFade.DoAlpha
            (
                m_pSpritesList.ToArray(),
                EZAnimation.ANIM_MODE.To,
                1.0f,
                0.0f,
                EZAnimation.linear,
                0.2f,
                0.0f,
                null,
                OnHide
            );
    }
    #endregion

    #region Override Functions

    /// <summary>
    /// These four lifecycle overrides only forward to the base class and add no behavior of their
    /// own.
    /// </summary>
    protected override void OnWake()
    {
        base.OnWake();
    }

    protected override void AfterWake()
    {
        base.AfterWake();
    }

    protected override void OnClose()
    {
        base.OnClose();
    }

    protected override void OnSleep()
    {
        base.OnSleep();
    }

        /// <summary>
        /// Black with alpha 0, so the shadow color this popup reports is fully transparent.
        /// </summary>
        public override UnityEngine.Color GetShadowColor()
        {
            return new UnityEngine.Color(0.0f, 0.0f, 0.0f, 0.0f);
        }

    #endregion

    #region Public Functions

    /// <summary>
    /// Returns silently on a null target or missing content. When the target sits on a different
    /// layer than the popup, it logs a warning that names the required layer, attaches the target
    /// object as the log context, and returns without moving anything.
    /// </summary>
    public void SetGameObjectTarget(GameObject pTarget)
    {
        if(pTarget == null)
        {
            return;
        }

        if(m_tContent == null)
        {
            return;
        }

        if(pTarget.layer != gameObject.layer)
        {
            Debug.LogWarning(pTarget.name+ " must be at layer "+LayerMask.LayerToName(gameObject.layer), pTarget);
            return;                
        }

        // vPos starts as the target's world position. vPosContent and vPosArrow start from the
        // current local positions, so only the axes assigned below change.
        Vector3 vPos = pTarget.transform.position;
        Vector3 vPosContent = m_tContent.localPosition;
        Vector3 vPosArrow = m_imgBackgroundArrow.transform.localPosition;

        //Mirror to our popup space!
        vPos = m_tContent.InverseTransformDirection(vPos);

        // InverseTransformDirection, applied above, rotates the world position by the inverse of
        // m_tContent's rotation without subtracting its position or applying its scale; the x of
        // that result becomes the content's local x.
        vPosContent.x = vPos.x;

        // When the target has a SpriteRoot, the content moves left by half the target's width, and
        // it then always moves left by half the background's width. Example: converted x 100,
        // target width 40 and background width 200 give 100 - 20 - 100 = -20.
        SpriteRoot pTargetGraphics = pTarget.GetComponent<SpriteRoot>();
        if(pTargetGraphics != null)
        {
            vPosContent.x -= (pTargetGraphics.GetSize().x * 0.5f);

        }

        vPosContent.x -= (m_imgBackground.GetSize().x * 0.5f);
        // Only the arrow's y follows the target; the arrow's x and the content's y and z keep
        // their previous values.
        vPosArrow.y = vPos.y;

        m_tContent.localPosition = vPosContent;
        m_imgBackgroundArrow.transform.localPosition = vPosArrow;
    }

    /// <summary>
    /// A NULL_SKILL_TYPE argument, or one equal to m_eSkillType, returns before anything changes. A
    /// negative iLevel hides the level text but is still passed to GetSkillData below.
    /// </summary>
    public void SetSkillInfo(SkillType eType, int iLevel = 0)
    {
        if (eType == SkillType.NULL_SKILL_TYPE) { return; }
        if (m_eSkillType == eType) { return; }

        m_labelTitle.Text = DorvenexUtility.SkillTypeToString(eType);
        m_labelDescription.Text = DorvenexUtility.SkillTypeToDescription(eType);

        // The level line is optional and skipped when the label is missing. A level of 0 or more
        // shows localized text id 16 with its <Level> placeholder replaced by
        // ToLevelFormat(iLevel), while a negative level deactivates the label.
        if (m_labelTarget != null)
        {
            if (iLevel >= 0)
            {
                m_labelTarget.gameObject.SetActive(true);
                m_labelTarget.Text = Lokaki.GetText(16).Replace("<Level>", DorvenexUtility.ToLevelFormat(iLevel));
            }
            else
            {
                m_labelTarget.gameObject.SetActive(false);
            }
        }

        // The previous icon is despawned before the new one is spawned, so the old instance is not
        // left beside the new one under the icon container.
        if(m_pSkillIcon != null)
        {
            m_pSkillIcon.Despawn();
        }

        // The result is checked for null; on null no icon is placed and m_pSkillIcon holds null
        // until the next call.
        m_pSkillIcon = SkillIconFactory.GetInstance().SpawnSkillIcon(eType, 0, 0);

        if(m_pSkillIcon != null)
        {
            m_pSkillIcon.SetEnabled(true);

            Transform tSkillIcon = m_pSkillIcon.transform;
            // Reparenting keeps the world transform, so local position is then reset to zero and
            // scale to one to put the icon at the container's origin at the container's scale.
            tSkillIcon.parent = m_tSkillIconContent;
            tSkillIcon.localPosition = Vector3.zero;
            tSkillIcon.localScale = Vector3.one;
        
        }

        //Hide all of them by deafult
        for (int i = 0; i < m_vAttributeInfo.Length; i++)
        {
            // Null slots are skipped here. Every slot starts hidden so that no bars from a
            // previous skill remain when no data is found or when the skill has no case in
            // SetSkillBars.
            if(m_vAttributeInfo[i] != null)
            {
                m_vAttributeInfo[i].gameObject.SetActive(false);
            }
        }

        // Exact-level lookup. With data, the bars are built and the help label is hidden; without
        // data, the help label is shown and the bars stay hidden from the loop above.
        UnitData? data = GameDataReader.GetSkillData(eType, iLevel);
        if(data.HasValue)
        {
            SetSkillBars(eType, data.Value);
            m_lblHeroesHallHelp.gameObject.SetActive(false);
        }
        else
        {
            m_lblHeroesHallHelp.gameObject.SetActive(true);
        }

    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Each shown stat becomes the ratio of the skill's value at its level to the same stat in the
    /// level-9 data, for example a cooldown of 8 against a reference of 10 gives a fill of 0.8.
    /// When level-9 data is missing, pSkillData serves as its own reference, so each nonzero stat
    /// gives a ratio of 1.
    /// </summary>
    private void SetSkillBars(SkillType eType, UnitData pSkillData)
    {
        UnitData? upgradeData = GameDataReader.GetSkillData(eType, 9);
        if(!upgradeData.HasValue)
        {
            upgradeData = pSkillData;
        }

        // Scratch ratios for up to six bars; each case fills only the ones it needs, and the rest
        // stay 0.
        float f1 = 0.0f;
        float f2 = 0.0f;
        float f3 = 0.0f;
        float f4 = 0.0f;
        float f5 = 0.0f;
        float f6 = 0.0f;
        int iBarCount = 0;

        // A type with no case here writes no labels or values, leaving every slot hidden from the
        // loop in SetSkillInfo.
        switch (eType)
        {
            // Four bars hold the cooldown, attack, duration and range ratios. Each label is
            // localized text whose <Value> placeholder is replaced by the light-yellow color code
            // followed by the formatted value.
            case SkillType.GROUND_SHAKE:
            {
                f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                f2 = pSkillData.GetAttack() / upgradeData.Value.GetAttack();
                f3 = pSkillData.GetDuration() / upgradeData.Value.GetDuration();
                // Every case with a range bar divides both ranges by 5 before taking the ratio,
                // while its label shows the raw range through ToRangeFormat.
                f4 = (pSkillData.GetRange() / 5) / (upgradeData.Value.GetRange() / 5);

                SetBarTextLabels(
                                Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                                Lokaki.GetText(772).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttack(), false)),
                                Lokaki.GetText(802).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetDuration(), false)),
                                Lokaki.GetText(774).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToRangeFormat(pSkillData.GetRange()))
                                );
                // Four values, so ShowBars makes the first four slots visible and hides any beyond
                // them.
                SetBarValues(f1, f2, f3, f4);
                
            }
            break;
            // Cooldown, duration, attribute bonus 01 and attribute bonus 03 go to slots 0 to 3;
            // bonus 02 is not shown for this skill.
            case SkillType.FURY:
            {
                f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                f2 = pSkillData.GetDuration() / upgradeData.Value.GetDuration();
                f3 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();
                f4 = pSkillData.GetAttributeBonus03() / upgradeData.Value.GetAttributeBonus03();

                SetBarTextLabels(
                                Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                                Lokaki.GetText(773).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetDuration(), false)),
                                Lokaki.GetText(775).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false)),
                                Lokaki.GetText(777).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus03(), false))
                                );
                SetBarValues(f1, f2, f3, f4);
            }
            break;
            // Slot 0 gets an empty label and a 0 fill but is still counted, so three slots are
            // shown, with bonus 01 in slot 1 and bonus 02 in slot 2.
            case SkillType.INCREASE_ARMOR:
            {
                f3 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();
                f4 = pSkillData.GetAttributeBonus02() / upgradeData.Value.GetAttributeBonus02();

                SetBarTextLabels(
                                string.Empty,
                                Lokaki.GetText(778).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false)),
                                Lokaki.GetText(800).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus02(), false))
                                );
                SetBarValues(0.0f, f3, f4);
            }
            break;
            // Four slots with slot 0 left blank; the fills for slots 1 to 3 come from bonuses 01,
            // 02 and 03.
            case SkillType.SPECIAL_MOVE:
            {
                f2 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();
                f3 = pSkillData.GetAttributeBonus02() / upgradeData.Value.GetAttributeBonus02();
                f4 = pSkillData.GetAttributeBonus03() / upgradeData.Value.GetAttributeBonus03();

                SetBarTextLabels(
                                string.Empty,
                                Lokaki.GetText(779).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false)),
                                Lokaki.GetText(801).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus02(), false)),
                                Lokaki.GetText(802).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetDuration(), false))
                                );
                SetBarValues(0.0f, f2, f3, f4);
            }
            break;
            // Cooldown, duration, bonus 01 and bonus 02 fill slots 0 to 3 in that order.
            case SkillType.IRON_FURY:
            {
                f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                f2 = pSkillData.GetDuration() / upgradeData.Value.GetDuration();
                f3 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();
                f4 = pSkillData.GetAttributeBonus02() / upgradeData.Value.GetAttributeBonus02();

                SetBarTextLabels(
                                Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                                Lokaki.GetText(802).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetDuration(), false)),
                                Lokaki.GetText(775).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false)),
                                Lokaki.GetText(818).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus02(), false))
                                );
                SetBarValues(f1, f2, f3, f4);
            }
            break;
            // Five bars: cooldown, attack, range, bonus 01 and bonus 02.
            case SkillType.GRENADE:
            {
                f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                f2 = pSkillData.GetAttack() / upgradeData.Value.GetAttack();
                f3 = (pSkillData.GetRange() / 5) / (upgradeData.Value.GetRange() / 5);
                f4 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();
                f5 = pSkillData.GetAttributeBonus02() / upgradeData.Value.GetAttributeBonus02();

                SetBarTextLabels(
                                Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                                Lokaki.GetText(780).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttack(), false)),
                                Lokaki.GetText(781).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToRangeFormat(pSkillData.GetRange())),
                                Lokaki.GetText(782).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false)),
                                Lokaki.GetText(799).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus02(), false))
                                );
                SetBarValues(f1, f2, f3, f4, f5);
            }
            break;
            // Same stats as the grenade case, except that slot 0 is left blank with a 0 fill in
            // place of cooldown.
            case SkillType.BLAST_SHOT:
            {
                f2 = pSkillData.GetAttack() / upgradeData.Value.GetAttack();
                f3 = (pSkillData.GetRange() / 5) / (upgradeData.Value.GetRange() / 5);
                f4 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();
                f5 = pSkillData.GetAttributeBonus02() / upgradeData.Value.GetAttributeBonus02();

                SetBarTextLabels(
                                string.Empty,
                                Lokaki.GetText(784).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttack(), false)),
                                Lokaki.GetText(781).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToRangeFormat(pSkillData.GetRange())),
                                Lokaki.GetText(783).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false)),
                                Lokaki.GetText(1079).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus02(), false))
                                );
                SetBarValues(0.0f, f2, f3, f4, f5);
            }
            break;
            // Two slots with the first one blank. The label appends a literal percent sign to
            // bonus 01 and, unlike the other cases, adds no color prefix.
            case SkillType.INCREASE_ATTACKRANGE:
            {
                f4 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();

                SetBarTextLabels(
                                string.Empty,
                                Lokaki.GetText(785).Replace("<Value>", UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false) + "%")
                                );
                SetBarValues(0.0f, f4);
            }
            break;
            // Five bars with no range or duration. f3 is left at 0 and not passed, so cooldown,
            // attack and bonuses 01 to 03 go to slots 0 to 4.
            case SkillType.ELECTRIC_CURRENT:
            {
                f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                f2 = pSkillData.GetAttack() / upgradeData.Value.GetAttack();
                f4 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();
                f5 = pSkillData.GetAttributeBonus02() / upgradeData.Value.GetAttributeBonus02();
                f6 = pSkillData.GetAttributeBonus03() / upgradeData.Value.GetAttributeBonus03();

                SetBarTextLabels(
                                Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                                Lokaki.GetText(772).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttack(), false)),
                                Lokaki.GetText(787).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false)),
                                Lokaki.GetText(788).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus02(), false)),
                                Lokaki.GetText(789).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus03(), false))
                                );
                SetBarValues(f1, f2, f4, f5, f6);
            }
            break;
            // Cooldown, duration, range and bonus 01 fill four slots.
            case SkillType.TESLA_SHOT:
            {
                f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                f2 = pSkillData.GetDuration() / upgradeData.Value.GetDuration();
                f3 = (pSkillData.GetRange() / 5) / (upgradeData.Value.GetRange() / 5);
                f4 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();

                SetBarTextLabels(
                                Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                                Lokaki.GetText(790).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetDuration(), false)),
                                Lokaki.GetText(774).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToRangeFormat(pSkillData.GetRange())),
                                Lokaki.GetText(791).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false))
                                );
                SetBarValues(f1, f2, f3, f4);
            }
            break;
            case SkillType.LAST_HIT:
            {
                f2 = pSkillData.GetAttack() / upgradeData.Value.GetAttack();
                f3 = (pSkillData.GetRange() / 5) / (upgradeData.Value.GetRange() / 5);

                SetBarTextLabels(
                                Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                                Lokaki.GetText(772).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttack(), false)),
                                Lokaki.GetText(774).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToRangeFormat(pSkillData.GetRange()))
                                );
                SetBarValues(0.0f, f2, f3);
            }
            break;
            case SkillType.PAYBACK:
            {
                f2 = pSkillData.GetAttack() / upgradeData.Value.GetAttack();
                f3 = (pSkillData.GetRange() / 5) / (upgradeData.Value.GetRange() / 5);
                f4 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();

                SetBarTextLabels(
                                Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                                Lokaki.GetText(772).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttack(), false)),
                                Lokaki.GetText(774).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToRangeFormat(pSkillData.GetRange())),
                                Lokaki.GetText(793).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false))
                                );
                SetBarValues(0.0f, f2, f3, f4);
            }
            break;
            // Cooldown, attack, range and then duration in the fourth slot.
            case SkillType.DASH:
            {
                f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                f2 = pSkillData.GetAttack() / upgradeData.Value.GetAttack();
                f3 = (pSkillData.GetRange() / 5) / (upgradeData.Value.GetRange() / 5);
                f4 = pSkillData.GetDuration() / upgradeData.Value.GetDuration();

                SetBarTextLabels(
                                Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                                Lokaki.GetText(772).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttack(), false)),
                                Lokaki.GetText(803).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToRangeFormat(pSkillData.GetRange())),
                                Lokaki.GetText(804).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetDuration(), false))
                                );
                SetBarValues(f1, f2, f3, f4);
            }
            break;
            // Five bars: cooldown, attack, duration, range and bonus 01.
            case SkillType.EXPLODING_SHIELD:
            {
                f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                f2 = pSkillData.GetAttack() / upgradeData.Value.GetAttack();
                f3 = pSkillData.GetDuration() / upgradeData.Value.GetDuration();
                f4 = (pSkillData.GetRange() / 5) / (upgradeData.Value.GetRange() / 5);
                f5 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();

                SetBarTextLabels(
                                Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                                Lokaki.GetText(792).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttack(), false)),
                                Lokaki.GetText(817).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetDuration(), false)),
                                Lokaki.GetText(797).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToRangeFormat(pSkillData.GetRange())),
                                Lokaki.GetText(795).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false))
                                );
                SetBarValues(f1, f2, f3, f4, f5);
            }
            break;
            // Two slots, with only bonus 01 in slot 1.
            case SkillType.LIFE_STEAL:
            {
                f2 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();

                SetBarTextLabels(
                                string.Empty,
                                Lokaki.GetText(796).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false))
                                );
                SetBarValues(0.0f, f2);
            }
            break;
            // Range goes to slot 1 and bonus 01 to slot 2, with slot 0 blank.
            case SkillType.DAMAGE_BOOST:
            {
                f2 = (pSkillData.GetRange() / 5) / (upgradeData.Value.GetRange() / 5);
                f3 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();

                SetBarTextLabels(
                                string.Empty,
                                Lokaki.GetText(774).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToRangeFormat(pSkillData.GetRange())),
                                Lokaki.GetText(784).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false))
                                );
                SetBarValues(0.0f, f2, f3);
            }
            break;
            // The only case that uses all six ratios. Six slots are shown only if m_vAttributeInfo
            // has at least six, because the setters and ShowBars ignore values beyond the array
            // length.
            case SkillType.HOLDING:
            {
                f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                f2 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();
                f3 = pSkillData.GetDuration() / upgradeData.Value.GetDuration();
                f4 = (pSkillData.GetRange() / 5) / (upgradeData.Value.GetRange() / 5);
                f5 = pSkillData.GetAttributeBonus02() / upgradeData.Value.GetAttributeBonus02();
                f6 = pSkillData.GetAttributeBonus03() / upgradeData.Value.GetAttributeBonus03();

                SetBarTextLabels(
                                Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                                Lokaki.GetText(1435).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false)),
                                Lokaki.GetText(773).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetDuration(), false)),
                                Lokaki.GetText(774).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToRangeFormat(pSkillData.GetRange())),
                                Lokaki.GetText(796).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus02(), false)),
                                Lokaki.GetText(793).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus03(), false))
                                );
                SetBarValues(f1, f2, f3, f4, f5, f6);
            }
            break;
            // Cooldown, duration, bonus 01 and bonus 02 fill slots 0 to 3.
            case SkillType.CALL_TO_WAR:
            {
                f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                f2 = pSkillData.GetDuration() / upgradeData.Value.GetDuration();
                f3 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();
                f4 = pSkillData.GetAttributeBonus02() / upgradeData.Value.GetAttributeBonus02();

                SetBarTextLabels(
                                Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                                Lokaki.GetText(773).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetDuration(), false)),
                                Lokaki.GetText(775).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false)),
                                Lokaki.GetText(1436).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus02(), false))
                                );
                SetBarValues(f1, f2, f3, f4);
            }
            break;
            // Five slots: slot 0 blank, then duration and bonuses 01 to 03.
            case SkillType.VODOO:
            {
                f2 = pSkillData.GetDuration() / upgradeData.Value.GetDuration();
                f3 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();
                f4 = pSkillData.GetAttributeBonus02() / upgradeData.Value.GetAttributeBonus02();
                f5 = pSkillData.GetAttributeBonus03() / upgradeData.Value.GetAttributeBonus03();

                SetBarTextLabels(
                                string.Empty,
                                Lokaki.GetText(773).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetDuration(), false)),
                                Lokaki.GetText(1428).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false)),
                                Lokaki.GetText(1429).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus02(), false)),
                                Lokaki.GetText(1436).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus03(), false))
                                );
                SetBarValues(0.0f, f2, f3, f4, f5);

            }
            break;
            // Three slots: slot 0 blank, range in slot 1 and bonus 01 in slot 2.
            case SkillType.NEARBY_CURE:
            {
                f3 = (pSkillData.GetRange() / 5) / (upgradeData.Value.GetRange() / 5);
                f4 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();

                SetBarTextLabels(
                                string.Empty,
                                Lokaki.GetText(774).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToRangeFormat(pSkillData.GetRange())),
                                Lokaki.GetText(1433).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false))
                                );
                SetBarValues(0.0f, f3, f4);
            }
            break;
            // Has no bars of its own. It fetches SidedStrike data at the same level and recurses
            // with that type, so the SidedStrike case builds the bars against SidedStrike's
            // level-9 data. If that data is missing, an error is logged and all bars stay hidden.
            case SkillType.StanceSkill:
            {
                SkillType sourceType = SkillType.SidedStrike;

                UnitData? stanceSkillData = GameDataReader.GetSkillData(sourceType, pSkillData.GetLevel());
                if(stanceSkillData.HasValue)
                {        
                    SetSkillBars(sourceType, stanceSkillData.Value);
                }
                else
                {
                    Debug.LogError("cant find appropriate skill for "+eType.ToString());
                }

            }
            break;
            // Cooldown, attack, duration and range fill four slots.
            case SkillType.SidedStrike:
            {
                f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                f2 = pSkillData.GetAttack() / upgradeData.Value.GetAttack();
                f3 = pSkillData.GetDuration() / upgradeData.Value.GetDuration();
                f4 = (pSkillData.GetRange() / 5) / (upgradeData.Value.GetRange() / 5);
                SetBarTextLabels(
                    Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                    Lokaki.GetText(1675).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttack(), false)),
                    Lokaki.GetText(787).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetDuration(), false)),
                    Lokaki.GetText(774).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToRangeFormat(pSkillData.GetRange()))
                    );
                SetBarValues(f1, f2, f3, f4);
            }
            break;
            // The armor label is rounded with Mathf.RoundToInt before formatting, so 12.6 shows as
            // 13, while the fill uses the unrounded ratio.
            case SkillType.StanceChange:
            {
                f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                f2 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();
                f3 = pSkillData.GetArmor() / upgradeData.Value.GetArmor();
                SetBarTextLabels(
                    Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                    Lokaki.GetText(1676).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false)),
                    Lokaki.GetText(778).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(Mathf.RoundToInt(pSkillData.GetArmor()), false))
                    );
                SetBarValues(f1, f2, f3);

            }
            break;
            // A cooldown of 0 or less gives slot 0 an empty label and a 0 fill instead of a ratio.
            // Both slots are still shown because two values are always passed.
            case SkillType.INCREASE_EVASION:
            {
                string txt;
                if (pSkillData.GetCooldown() > 0)
                {
                    f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                    txt = Lokaki.GetText(771).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false));
                }else
                {
                    f1 = 0;
                    txt = string.Empty;
                }

                f2 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();
                SetBarTextLabels(
                    txt,
                    Lokaki.GetText(1661).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false))
                    );
                SetBarValues(f1, f2);
            }
            break;
            // Same three stats as StanceChange, with its own label texts and no rounding of armor.
            case SkillType.StanceBoost:
            {
                f1 = pSkillData.GetCooldown() / upgradeData.Value.GetCooldown();
                f2 = pSkillData.GetAttributeBonus01() / upgradeData.Value.GetAttributeBonus01();
                f3 = pSkillData.GetArmor() / upgradeData.Value.GetArmor();
                   SetBarTextLabels(
                    Lokaki.GetText(1662).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetCooldown(), false)),
                    Lokaki.GetText(1663).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetAttributeBonus01(), false)),
                    Lokaki.GetText(1664).Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pSkillData.GetArmor(), false))
                    );
                SetBarValues(f1, f2, f3);
            }
            break;
        }
    }

    /// <summary>
    /// Clamps iNum into 0..m_vAttributeInfo.Length, then activates the first iNum slots and
    /// deactivates the rest. Example: with five slots and iNum 3, slots 0 to 2 are shown and slots
    /// 3 and 4 are hidden.
    /// </summary>
    private void ShowBars(int iNum)
    {
        if(iNum > m_vAttributeInfo.Length)
        {
            iNum = m_vAttributeInfo.Length;
        }

        if(iNum < 0)
        {
            iNum = 0;
        }

        for (int i = 0; i < m_vAttributeInfo.Length; i++)
        {
            if(i < iNum)
            {
                m_vAttributeInfo[i].gameObject.SetActive(true);
            }else
            {
                m_vAttributeInfo[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Writes labels into slots in order and stops at whichever array is shorter. Slots past the
    /// last label keep whatever text they had before; string.Empty is passed where a leading slot
    /// needs no text.
    /// </summary>
    private void SetBarTextLabels(params string[] sLabels)
    {
        for(int i = 0; i < sLabels.Length && i < m_vAttributeInfo.Length; i++)
        {
            m_vAttributeInfo[i].SetLabelInfo(sLabels[i]);
        }
    }

    /// <summary>
    /// Sets each slot's fill, with true as the second argument, then shows exactly as many slots as
    /// values were passed, so the value count decides visibility, not the label count.
    /// </summary>
    private void SetBarValues(params float[] fValues)
    {
        for(int i = 0; i < fValues.Length && i < m_vAttributeInfo.Length; i++)
        {
            m_vAttributeInfo[i].SetProgressBarValue(fValues[i], true);
        }

        ShowBars(fValues.Length);
    }

    /// <summary>
    /// Toggles only the progress-bar part of each slot, up to the shorter of the two arrays,
    /// without changing which slots are active.
    /// </summary>
    private void SetVisibleBars(params bool[] bShow)
    {
        for (int i = 0; i < bShow.Length && i < m_vAttributeInfo.Length; i++)
        {
            m_vAttributeInfo[i].SetProgressBarVisible(bShow[i]);
        }
    }

    #endregion

}
