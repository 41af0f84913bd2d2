/*
 * Shows a mission's thorium, nano and experience rewards and switches between a resources panel
 * and a completed panel. SetRewards chooses the base amounts or the amounts for a given medal,
 * optionally applies the locked look through SetLocked, then writes each amount through its
 * setter. Each setter formats the number with thousand separators and does nothing if its label is
 * missing.
 */
using UnityEngine;

public class FindMatchRewardInfoView : MonoBehaviour
{
    [SerializeField]
    protected UISimpleSprite m_imgThorium;

    [SerializeField]
    protected UISimpleSprite m_imgNano;

    [SerializeField]
    protected UISimpleSprite m_imgExperience;

    [SerializeField]
    protected SpriteText m_labelThorium;

    [SerializeField]
    protected SpriteText m_labelNano;

    [SerializeField]
    protected SpriteText m_labelExperience;

    [SerializeField]
    protected GameObject m_pDialogResources;

    [SerializeField]
    protected GameObject m_pDialogCompleted;

    public void SetThorium(int iValue)
    {
        if (m_labelThorium != null)
        {
            m_labelThorium.Text = UtilityScript.ThousandFormat(iValue);
        }
    }

    public void SetNano(int iValue)
    {
        if (m_labelNano != null)
        {
            m_labelNano.Text = UtilityScript.ThousandFormat(iValue);
        }
    }

    public void SetExperience(int iValue)
    {
        if (m_labelExperience != null)
        {
            m_labelExperience.Text = UtilityScript.ThousandFormat(iValue);
        }
    }

    public void SetRewards(MissionInfo pData, MEDAL eMedal = MEDAL.None, bool bIgnoreLock = false)
    {
        int iThorium;
        int iNano;
        int iExperience;
        // MEDAL.None selects the mission's base amounts; any other medal selects that medal's
        // reward amounts.
        if (eMedal == MEDAL.None)
        {
            iThorium = pData.GetThorium();
            iNano = pData.GetNano();
            iExperience = pData.GetExperience();
        }
        else
        {
            iThorium = pData.GetThoriumReward(eMedal);
            iNano = pData.GetNanoReward(eMedal);
            iExperience = pData.GetExperienceReward(eMedal);
        }

        // bIgnoreLock keeps the current lock look. Otherwise the look follows the mission's lock
        // state, with true passed through as SetColor's second argument.
        if (!bIgnoreLock)
        {
            SetLocked(pData.IsLocked(), true);
        }
        SetThorium(iThorium);
        SetNano(iNano);
        SetExperience(iExperience);
    }

    public void SetLocked(bool bLock, bool bIgnoreUpdate = false)
    {
        // Every index is 0 when unlocked and 1 when locked. The three icons toggle to that state,
        // and each label either applies that style index or gets black or the disabled color.
        int iColorIndex = 0;
        int iPictureIndex = 0;
        int iLabelStyleIndex = 0;
        Color eDefColor = Color.black;
        int iLabelStateIndex = 0;

        if (bLock)
        {
            iColorIndex = 1;
            iPictureIndex = 1;
            iLabelStyleIndex = 1;
            eDefColor = Defs.GUI_DISABLED_TEXT_COLOR;
            iLabelStateIndex = 1;
        }

        if (m_imgThorium != null)
        {
            m_imgThorium.SetToggleState(iColorIndex, false);
        }

        if (m_imgNano != null)
        {
            m_imgNano.SetToggleState(iPictureIndex, false);
        }

        if (m_imgExperience != null)
        {
            m_imgExperience.SetToggleState(iLabelStyleIndex, false);
        }
        
        SpriteText[] vText = {
            m_labelThorium,
            m_labelNano,
            m_labelExperience
        };
        
        for (int i = 0; i < vText.Length; ++i)
        {
            if (vText[i] != null)
            {
                if (vText[i].HasStyleName())
                {
                    vText[i].ApplyStyleIndex(iLabelStateIndex);
                }
                else
                {
                    vText[i].SetColor(eDefColor, bIgnoreUpdate);
                }
            }
        }
    }

    public void SetCompleted(bool bCompleted)
    {
        // Both panels are required; if either is missing, neither changes. Otherwise exactly one
        // of them is active.
        if (m_pDialogResources == null || m_pDialogCompleted == null)
        {
            return;
        }

        m_pDialogResources.SetActive(!bCompleted);
        m_pDialogCompleted.SetActive(bCompleted);
    }
}
