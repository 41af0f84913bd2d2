/// <summary>
/// List item that shows one day's login reward. SetRewardData stores the LoginRewardData in the
/// container's Data and uses it to set the day label, the background toggle state and the hero
/// portrait. The background's toggle states are indexed by LoginRewardData.TYPE values, so a reward
/// type maps straight to a frame; Crystal and Completed serve as extra states. SetCompleted later
/// moves the frame to Completed and hides the portrait, and GetRewardData reads the stored data
/// back.
/// </summary>
public class DayRewardIcon : UIListItemContainer
{
    #region Members
    [UnityEngine.SerializeField] protected UISimpleSprite m_spriteBackground;
    [UnityEngine.SerializeField] protected SimpleSprite m_spriteHeroIcon;
    #endregion


    #region Methods
    /// <summary>
    /// Writes the localized day text into the background's own text child. Unlike
    /// RewardItemView.SetTitleDay, this shows any day number, including zero.
    /// </summary>
    public void SetDay(int iDay)
    {
        if (m_spriteBackground != null && m_spriteBackground.spriteText != null)
        {
            string sText = Lokaki.GetText("Check The Prize Date").Replace("<Day>",
                UtilityScript.ThousandFormat(iDay));
            m_spriteBackground.spriteText.Text = sText;
        }
    }

    public void SetCompleted()
    {
        if (m_spriteBackground != null)
        {
            m_spriteBackground.SetToggleState((int) LoginRewardData.TYPE.Completed);
        }

        if (m_spriteHeroIcon != null)
        {
            m_spriteHeroIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Data is assigned even when it is null, so GetRewardData then returns null, while the label
    /// and frame keep their previous state.
    /// </summary>
    public void SetRewardData(LoginRewardData pRewardData)
    {
        Data = pRewardData;
        if (pRewardData != null)
        {
            SetDay(pRewardData.GetId());

            if (m_spriteBackground != null)
            {
                // -1 means no special frame was chosen; it falls back to the reward type's own
                // index further down.
                int iToogleState = -1;
                LoginRewardData.TYPE eType = pRewardData.GetRewardType();
                switch (eType)
                {
                    // A fixed reward whose first item is Cash uses the Crystal frame. A Fixed day
                    // paying Nano keeps -1 and ends on the Fixed frame.
                    case LoginRewardData.TYPE.Fixed:
                        LoginRewardInfo[] vRewards = pRewardData.GetRewards();
                        if (vRewards != null && vRewards.Length > 0 && vRewards[0] != null)
                        {
                            RESOURCE_TYPE eResType = vRewards[0].GetRewardEnum<RESOURCE_TYPE>();
                            switch (eResType)
                            {
                                case RESOURCE_TYPE.Cash:
                                    iToogleState = (int) LoginRewardData.TYPE.Crystal; break;
                            }
                        }
                        break;
                    
                    case LoginRewardData.TYPE.Hero:
                        iToogleState = (int) LoginRewardData.TYPE.Hero;

                        // The portrait uses the hero's default skin and is reset to full alpha.
                        if (m_spriteHeroIcon != null)
                        {
                            m_spriteHeroIcon.gameObject.SetActive(true);
                            HeroType eHero = pRewardData.GetHeroReward();
                            UnityEngine.Texture2D pTextureReward = DorvenexUtility.GetTextureForHeroPortrait(eHero, AvailableSkin.Default);
                            m_spriteHeroIcon.SetTexture(pTextureReward);
                            m_spriteHeroIcon.SetColorAlpha(1.0f);
                        }
                        break;
                }

                // Hides any portrait left by an earlier call when the new reward is not a hero.
                if (m_spriteHeroIcon != null && eType != LoginRewardData.TYPE.Hero)
                {
                    m_spriteHeroIcon.gameObject.SetActive(false);
                }
                if (iToogleState == -1)
                {
                    iToogleState = (int) eType;
                }
                m_spriteBackground.SetToggleState(iToogleState);
            }
        }
    }

    /// <summary>
    /// Returns null when Data is missing or holds another type.
    /// </summary>
    public LoginRewardData GetRewardData()
    {
        if (Data is LoginRewardData)
        {
            return (LoginRewardData) Data;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Fades the background and its text together; the hero portrait keeps its own alpha.
    /// </summary>
    public void SetColorAlpha(float fAlpha)
    {
        if (m_spriteBackground != null)
        {
            m_spriteBackground.SetColorAlpha(fAlpha);
            if (m_spriteBackground.spriteText != null)
            {
                m_spriteBackground.spriteText.SetColorAlpha(fAlpha);
            }
        }
    }
    #endregion
}
