/// <summary>
/// Base popup for login rewards. The nested RewardItemView fills the widgets of one reward slot:
/// day title, icon or hero model, descriptions, particles and choice button. The popup itself fades
/// in and out, turns rewards into display text and sends the claim. m_iRewardDay must hold the day
/// to claim before RequestRewards runs, because that is the value sent through GetLoginReward. The
/// result comes back through OnReceiveReward, which closes the popup only on success. Inside
/// RewardItemView, the SetImage overloads all end in the path-based and hero-based versions, which
/// never let the icon and the hero model show at once.
/// </summary>
public abstract class BaseLoginRewardPopup : DorvenexPopupBase
{
    [System.Serializable]
    public class RewardItemView : IAutoReference
    {
        public const string IMAGES_PATH = "";

        public UnityEngine.Transform m_tParent;
        public SpriteText m_labelTitle;

        [UnityEngine.SerializeField] protected SpriteText m_labelDescription;
        [UnityEngine.SerializeField] protected SpriteText m_labelDescriptionSub;
        public SimpleSprite m_imageIcon;
        public UIContainer m_pAligner;
        public SpriteText m_lblMessage;
        public UnityEngine.ParticleSystem m_pParticleEffect;
        [UnityEngine.SerializeField] protected UIButton m_buttonChoice;
        [UnityEngine.SerializeField] protected UIHeroModelView m_pHeroModelView;


        /// <summary>
        /// Shows the localized day label, with "&lt;Day&gt;" replaced by the thousand-formatted
        /// day. A day of zero or below hides the label instead.
        /// </summary>
        public void SetTitleDay(int iDay)
        {
            if (m_labelTitle == null) return;

            if (iDay > 0)
            {
                m_labelTitle.gameObject.SetActive(true);
                m_labelTitle.Text = Lokaki.GetText("Check The Prize Date").Replace("<Day>",
                    UtilityScript.ThousandFormat(iDay));
            }
            else
            {
                m_labelTitle.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Picks the icon from the first reward only. An EnemyType reward loads from the TroopItem
        /// bundle by enemy path. Any other enum loads from the LoginReward bundle by its name. A
        /// null first entry clears the icon.
        /// </summary>
        public void SetImage(params LoginRewardInfo[] vRewards)
        {
            if (m_imageIcon == null) return;

            // Resets any offset left by an earlier reward before the new texture is applied.
            m_imageIcon.offset = UnityEngine.Vector3.zero;
            if (vRewards[0] != null)
            {
                string sTroopPath;
                UnityEngine.Texture2D pIconTexture2d = null;
                if (vRewards[0].GetRewardEnum() is EnemyType)
                {
                    var eType = (EnemyType) vRewards[0].GetRewardEnum();
                    sTroopPath = DorvenexUtility.GetEnemyPath(eType);
                    pIconTexture2d = DorvenexBundles.Load<UnityEngine.Texture2D>(DorvenexBundles.BUNDLES.TroopItem, sTroopPath);
                }
                else
                {
                    sTroopPath = "" + vRewards[0].GetRewardEnum().ToString();
                    pIconTexture2d = DorvenexBundles.Load<UnityEngine.Texture2D>(DorvenexBundles.BUNDLES.LoginReward, sTroopPath);
                }
                SetImage(sTroopPath, pIconTexture2d);
            }
            else
            {
                SetImage(string.Empty);
            }
        }

        /// <summary>
        /// Chooses the icon by reward type. Hero shows the first hero found in the model view, Box
        /// shows a box sprite, and any other type clears the icon.
        /// </summary>
        public void SetImage(LoginRewardData.TYPE eType, LoginRewardInfo[] vRewards)
        {
            if (m_imageIcon == null) return;

            if (eType == LoginRewardData.TYPE.Hero)
            {
                HeroType eHero = HeroType.NOT_DEFINED;
                // Scans in order and stops at the first non-null HeroType reward. If none is
                // found, eHero stays NOT_DEFINED and the model view is reset to it.
                for (int i = 0; i < vRewards.Length; i++)
                {
                    LoginRewardInfo pInfo = vRewards[i];
                    if (pInfo != null && pInfo.IsRewardType<HeroType>())
                    {
                        eHero = pInfo.GetRewardEnum<HeroType>();
                        break;
                    }
                }

                SetImage(eHero);
            }
            else if (eType == LoginRewardData.TYPE.Box)
            {
                m_imageIcon.offset = UnityEngine.Vector3.zero;

                // The closed box shows only when there are no rewards. Otherwise the opened sprite
                // follows the first reward's resource: Cash gives variant 2, Thorium gives 3, and
                // Nano or anything else gives 1.
                string sImagePath = "Sprite_BoxBonusClosed";
                if (vRewards != null && vRewards.Length > 0)
                {
                    RESOURCE_TYPE eResType = vRewards[0].GetRewardEnum<RESOURCE_TYPE>();
                    switch (eResType)
                    {
                        case RESOURCE_TYPE.Cash:
                            sImagePath = "Sprite_BoxBonusOpened2"; break;
                        case RESOURCE_TYPE.Thorium:
                            sImagePath = "Sprite_BoxBonusOpened3"; break;
                        case RESOURCE_TYPE.Nano:
                        default:
                            sImagePath = "Sprite_BoxBonusOpened1"; break;
                    }
                }

                UnityEngine.Texture2D pIconTexture2d =
                    DorvenexBundles.Load<UnityEngine.Texture2D>(DorvenexBundles.BUNDLES.LoginReward, sImagePath);
                SetImage(sImagePath, pIconTexture2d);
            }
            else
            {
                SetImage(string.Empty);
            }
        }

        /// <summary>
        /// A null or empty path unloads and hides the icon. Otherwise the path and the optional
        /// preloaded texture go to LoadAssetTexture and the icon is shown.
        /// </summary>
        public void SetImage(string sPath, UnityEngine.Texture2D pTexture2d = null)
        {
            if (m_imageIcon != null)
            {
                if (string.IsNullOrEmpty(sPath))
                {
                   m_imageIcon.UnloadAssetTexture();
                   m_imageIcon.gameObject.SetActive(false);
                }
                else
                {
                    m_imageIcon.LoadAssetTexture(sPath, pTexture2d);
                    m_imageIcon.gameObject.SetActive(true);

                    // Resets the hero model so it does not show over the icon. Passing NOT_DEFINED
                    // keeps SetImage(HeroType) from calling back here.
                    SetImage(HeroType.NOT_DEFINED);
                }
            }
        }

        /// <summary>
        /// A real hero first hides the icon through SetImage(string.Empty), which does not call
        /// back, then goes to the model view. NOT_DEFINED only resets the view. Without a model
        /// view nothing happens.
        /// </summary>
        public void SetImage(HeroType eHero)
        {
            if (m_pHeroModelView != null)
            {
                if (eHero != HeroType.NOT_DEFINED)
                {
                    SetImage(string.Empty);
                }

                m_pHeroModelView.SetHeroType(eHero);
            }
        }

        public void SetDescription(string sText)
        {
            if (m_labelDescription != null)
            {
                // The blue color is applied again on every call, not only once at setup.
                m_labelDescription.SetColor(Defs.GUI_BLUE_COLOR);
                m_labelDescription.Text = sText;
            }
        }

        public void SetDescriptionSub(string sText)
        {
            if (m_labelDescriptionSub != null)
            {
                // An empty subtext hides the label rather than leaving a blank line.
                if (string.IsNullOrEmpty(sText))
                {
                    m_labelDescriptionSub.gameObject.SetActive(false);
                }
                else
                {
                    m_labelDescriptionSub.gameObject.SetActive(true);
                    m_labelDescriptionSub.SetColor(Defs.GUI_BLUE_COLOR);
                    m_labelDescriptionSub.Text = sText;
                }
            }
        }

        public void Realign()
        {
            if (m_pAligner != null)
            {
                m_pAligner.UpdatePosition();
            }
        }

        public void SetMessage(string sMessage)
        {
            m_lblMessage.Text = sMessage;
        }

        public void StopParticleEffect()
        {
            if (m_pParticleEffect != null)
            {
                // Passing true also stops the particle systems in the effect's children.
                m_pParticleEffect.Stop(true);
            }
        }

        public void StartParticleEffect()
        {
            if (m_pParticleEffect != null)
            {
                // Clears old particles, then simulates 1.5 seconds with restart, so the effect
                // appears already built up rather than empty. Then it plays the effect with its
                // children.
                m_pParticleEffect.Clear(true);
                m_pParticleEffect.Simulate(1.5f, true, true);
                m_pParticleEffect.Play(true);
            }
        }

        public void SetButtonEnabled(bool bEnabled)
        {
            if (m_buttonChoice != null)
            {
                m_buttonChoice.SetControlEnabled(bEnabled);
            }
        }

        public void EditorOnScanStart(bool bInverse)
        {
        }

        public void EditorOnScan(bool bInverse)
        {
        }

        /// <summary>
        /// Both properties resolve through m_tParent, so they describe the parent transform's
        /// object.
        /// </summary>
        public UnityEngine.GameObject gameObject
        {
            get { return m_tParent.gameObject; }
        }

        public string name
        {
            get { return gameObject.name; }
        }
    }

    [UnityEngine.SerializeField]
    protected UIButton m_buttonConfirm;
    
    protected int      m_iRewardDay;

    protected abstract LoginRewardBase GetLoginReward();

    protected override void DoShowAnimation()
    {
        base.DoShowAnimationFade();
    }

    protected override void DoHideAnimation()
    {
        base.DoHideAnimationFade();
    }

    /// <summary>
    /// Back input opens the exit-game confirmation rather than closing this popup.
    /// </summary>
    protected override void OnInputBack()
    {
        DorvenexUtility.ShowConfirmExitGamePopup();
    }

    /// <summary>
    /// Keeps only non-empty reward strings and joins them with newlines. For example, "100 Cash",
    /// "" and "5 Nano" give "100 Cash\n5 Nano".
    /// </summary>
    protected string GetRewardsString(LoginRewardInfo[] vRewards)
    {
        var vStringList = new System.Collections.Generic.List<string>(vRewards.Length);
        for (int i = 0; i < vRewards.Length; i++)
        {
            string sReward = vRewards[i].GetRewardString();
            if (!string.IsNullOrEmpty(sReward))
            {
                vStringList.Add(sReward);
            }
        }

        return UtilityScript.Join("\n", vStringList.ToArray());
    }

    protected virtual void OnClickConfirm()
    {
    }

    /// <summary>
    /// Sends the claim for m_iRewardDay with OnReceiveReward as the completion callback. The
    /// positive click sound plays only when RequestRewards returns true.
    /// </summary>
    protected virtual void RequestRewards(LoginRewardData pReward)
    {
        System.Action<bool> cbFinish = OnReceiveReward;
        bool bSuccess = GetLoginReward().RequestRewards(m_iRewardDay, cbFinish, pReward);
        if (bSuccess)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
        }
    }

    /// <summary>
    /// A failed claim leaves the popup open; only success closes it.
    /// </summary>
    protected void OnReceiveReward(bool bSuccess)
    {
        if (bSuccess)
        {
            Close();
        }
    }
}
