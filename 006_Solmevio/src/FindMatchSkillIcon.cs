/*
 * Hosts one spawned skill icon under this object, with name and level labels, and forwards presses
 * on it to a click callback. SetSkill first calls Clear, then spawns an icon from the factory,
 * places it over the background, registers OnInputSkillIcon and keeps the icon. Clear unregisters
 * the input, despawns the icon and drops the callback, and it also runs when the object is
 * destroyed. Because SetSkill calls Clear, a callback given through SetOnClickDelegate before
 * SetSkill is lost, so set it afterwards.
 */
using System;
using UnityEngine;

public class FindMatchSkillIcon : MonoBehaviour
{
    //---------------------------
    //  Variables 
    //---------------------------
    [SerializeField]
    protected SpriteText m_labelName;

    [SerializeField]
    protected SpriteText m_labelLevel;

    [SerializeField]
    protected bool m_bOnlyLevelDigit = false;

    [SerializeField]
    protected SpriteBase m_imgBackground;

    protected SkillIcon m_pSkillIcon;

    protected Action<SkillIcon> m_delOnClick;

    //--------------------------------------
    // INITIALIZE
    //--------------------------------------
    protected void OnDestroyed()
    {
        Clear();
    }

    /// <summary>
    /// Unity calls this on destruction. It routes to Clear so the spawned icon is despawned and not
    /// left under a dead parent.
    /// </summary>
    private void OnDestroy()
    {
        OnDestroyed();
    }

    //--------------------------------------
    // ACTIONS
    //--------------------------------------   
    public void SetSkill(SkillType eSkillType, int iLevel = 0)
    {
        // Releases the previous icon and its callback before a new one is spawned.
        Clear();

        SkillIcon pSkillIcon = SkillIconFactory.GetInstance().SpawnSkillIcon(eSkillType, iLevel);
        if (pSkillIcon != null)
        {
            Transform pSkillIconTransform = pSkillIcon.GetTransform();
            pSkillIconTransform.parent = transform;
            pSkillIconTransform.localScale = Vector3.one;
            pSkillIconTransform.localPosition = Vector3.zero;
            if (m_imgBackground != null)
            {
                pSkillIcon.SetSize(m_imgBackground.GetSize());
                // Takes the background's world position shifted by -1 on z, after the icon was
                // matched to the background's size.
                pSkillIconTransform.position = m_imgBackground.transform.position - new Vector3(0, 0, 1);
            }

            pSkillIcon.AddInputDelegate(OnInputSkillIcon);
            // A negative level means the skill is inactive. The icon is disabled and the level
            // label shows the inactive text, unless m_bOnlyLevelDigit is set, in which case even a
            // negative level is formatted as a number.
            if (iLevel < 0)
            {
                pSkillIcon.SetEnabled(false);
            }
            else
            {
                pSkillIcon.SetEnabled(true);
            }

            if (m_labelName != null)
            {
                m_labelName.Text = DorvenexUtility.SkillTypeToString(eSkillType);
            }

            if (m_labelLevel != null)
            {
                if (m_bOnlyLevelDigit)
                {
                    m_labelLevel.Text = DorvenexUtility.ToLevelFormat(iLevel);
                }
                else if (iLevel >= 0)
                {
                    m_labelLevel.Text = Lokaki.GetText("Skill_Icon_Info").Replace("<Level>", DorvenexUtility.ToLevelFormat(iLevel));
                }
                else
                {
                    m_labelLevel.Text = Lokaki.GetText("Details_Inactive_Skill");
                }
            }

            // Stored only on success. If the factory returns nothing, m_pSkillIcon stays null
            // after Clear and only a log line is written.
            m_pSkillIcon = pSkillIcon;
        }
        else
        {
            Debug.Log("Skill not found: " + eSkillType.ToString());
        }
    }

    public void SetOnClickDelegate(Action<SkillIcon> delOnClick)
    {   
        m_delOnClick = delOnClick;
    }

    protected void OnInputSkillIcon(ref POINTER_INFO ptr)
    {
        // Only press events fire the callback, and only while both an icon and a callback exist.
        if (ptr.evt == Defs.GUI_PRESS_EVENT && m_pSkillIcon != null && m_delOnClick != null)
        {
            m_delOnClick(m_pSkillIcon);
        }
    }   
   
    public void Clear()
    {
        m_delOnClick = null;
        if (m_pSkillIcon != null)
        {
            m_pSkillIcon.RemoveInputDelegate(OnInputSkillIcon);
            m_pSkillIcon.Despawn();
            m_pSkillIcon = null;
        }
    }

    public SpriteRoot GetSkillIcon()
    {
        return m_pSkillIcon;
    }

    public void AnimateSkillIcon()
    {
        // The icon and the background both scale from zero to full size over 0.5 s with no delay.
        float fTime = 0.5f;

        if (m_pSkillIcon != null)
        {           
            AnimateScale.Do(m_pSkillIcon.gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.zero, Vector3.one, EZAnimation.expOut, fTime, 0.0f);
        }

        if (m_imgBackground != null)
        {
            AnimateScale.Do(m_imgBackground.gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.zero, Vector3.one, EZAnimation.expOut, 0.5f, 0.0f);
        }
    }
}
