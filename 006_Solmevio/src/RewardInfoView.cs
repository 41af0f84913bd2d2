/*
 * Displays one LoginRewardInfo inside a reward row by activating one of four content groups
 * (resource, enemy, hero or chat role), chosen from the runtime type of the reward enum, and
 * filling in that group's icon, texture and labels. SetRewardData is the entry point: it writes
 * the amount labels, then SetIcon picks the group. As an IContainerItem, the view reports a size
 * taken from the widest of its active textures and resource amount label, which the surrounding
 * container uses for layout.
 */
using UnityEngine;

public class RewardInfoView : AutoReferenceMonoBehaviour, IContainerItem {

    // RESOURCE
    [Header("Resource")]
    [SerializeField]
    protected GameObject m_pContentResource;
    [SerializeField]
    protected ResourceIcon m_pResourceIcon;
    [SerializeField]
    protected SpriteText m_labelResourceAmount;

    // ENEMY
    [SerializeField]
    [Header("Enemy")]
    protected GameObject m_pContentEnemy;
    [SerializeField]
    protected SimpleSprite m_textureEnemy;
    [SerializeField]
    protected SpriteText m_labelEnemyAmount;

    // HERO
    [SerializeField]
    [Header("Hero")]
    protected GameObject m_pContentHero;
    [SerializeField]
    protected SimpleSprite m_textureHero;
    [SerializeField]
    protected SpriteText m_labelBonuxExp;
    [SerializeField]
    protected SpriteText m_labelCoffeeDuration;

    // CHATROLE
    [Header("ChatRole")]
    [SerializeField]
    protected GameObject m_pContentChatRole;
    [SerializeField]
    protected SimpleSprite m_textureChatRole;

    // Locals
    protected Transform m_tTitle;

    protected LoginRewardInfo m_pRewardInfo;


    public void SetRewardData(LoginRewardInfo pRewardInfo)
    {
        // A null reward leaves the widgets as they were but still clears the stored reward.
        if (pRewardInfo != null)
        {
            SetAmountLabel(pRewardInfo.GetAmount());
            SetIcon(pRewardInfo);
        }
        m_pRewardInfo = pRewardInfo;
    }

    public void SetIcon(LoginRewardInfo pRewardInfo)
    {
        string sRewardData		= pRewardInfo.GetRewardData();
        System.Enum pRewardEnum = pRewardInfo.GetRewardEnum();
        int	 iAmount			= pRewardInfo.GetAmount();
        
        bool bResource = false;
        bool bEnemy = false;
        bool bHero = false;
        bool bChatRole = false;
        // A reward without an enum is treated as a chat role named by its reward data string; if
        // no ChatRoleInfo matches, every content group ends up hidden.
        if (pRewardEnum == null)
        {
            if (!string.IsNullOrEmpty(sRewardData))
            {
                ChatRoleInfo pInfo = GameDataReader.GetChatRoleInfo(sRewardData);
                if (pInfo != null)
                {
                    bChatRole = true;
                    if (m_textureChatRole != null)
                    {
                        Texture2D pTexture = DorvenexUtility.GetTextureForChatRole(pInfo.GetName());
                        m_textureChatRole.SetTexture(pTexture);
                    }
                }
            }
        }
        else if (pRewardEnum is RESOURCE_TYPE)
        {
            RESOURCE_TYPE eResEnum = (RESOURCE_TYPE)pRewardEnum;
            bResource = true;
            if (m_pResourceIcon != null)
            {
                m_pResourceIcon.SetResourceState(eResEnum);
            }
        }
        else if (pRewardEnum is EnemyType)
        {
            EnemyType eEnemyEnum = (EnemyType)pRewardEnum;
            bEnemy = true;
            if (m_textureEnemy != null)
            {
                // Enemy art is loaded from the troop bundle at the path for variant 0; if the load
                // fails, the previous texture stays.
                string sPath = DorvenexUtility.GetEnemyPath(eEnemyEnum,0);
                Texture2D pTexture = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.TroopItem, sPath);
                if (pTexture != null)
                {
                    m_textureEnemy.SetTexture(pTexture);
                }
            }
        }
        else if (pRewardEnum is HeroType)
        {
            bHero = true;
            HeroType eHeroEnum = (HeroType)pRewardEnum;

            int iStatBonus = 0;
            bool bCoffTime = false;
            Texture2D pTexture = null;

            // The reward data string selects the hero variant: super_coffee uses a fixed energy
            // sprite, coffee treats the amount as seconds and shows it as a duration, and
            // otherwise a negative amount is an experience bonus.
            if (sRewardData == "super_coffee")
            {
                pTexture = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.LoginReward, "Sprite_Permanent_Energy");
            }
            else if(sRewardData == "coffee")
            {
                bCoffTime = true;
                if (m_labelCoffeeDuration != null)
                {
                    long lCurrTick = DorvenexUtility.SecondsToTick(iAmount);
                    m_labelCoffeeDuration.Text = DorvenexUtility.ToDateFormat(lCurrTick, false, 1, false);
                }
            }
            else if (iAmount < 0)
            {
                // Example: an amount of -250 becomes a bonus of 250 and skin 0 for the portrait.
                iStatBonus = Mathf.Abs(iAmount);
                iAmount = 0;
            }

            if (m_textureHero != null && pTexture == null)
            {
                // When no fixed sprite was chosen, the remaining amount is cast to AvailableSkin
                // to pick the portrait.
                AvailableSkin skin = (AvailableSkin)iAmount;
                pTexture = DorvenexUtility.GetTextureForHeroPortrait(eHeroEnum, skin);
            }

            if (m_textureHero != null)
            {
                if (pTexture != null)
                {
                    m_textureHero.SetTexture(pTexture);
                }
            }

            if (m_labelBonuxExp != null)
            {
                // Bonuses below 1 hide the experience label; the coffee label shows only for
                // coffee rewards.
                if (iStatBonus < 1)
                {
                    m_labelBonuxExp.gameObject.SetActive(false);
                }
                else
                {
                    m_labelBonuxExp.gameObject.SetActive(true);
                    m_labelBonuxExp.Text = Lokaki.GetText("Reward_ExpBonus").Replace("<Amoun>", UtilityScript.ThousandFormat(iStatBonus));
                }
            }

            if (m_labelCoffeeDuration != null)
            {
                m_labelCoffeeDuration.gameObject.SetActive(bCoffTime);
            }
        }

        // At most one flag was set above, so these toggles leave at most one content group
        // visible; an enum of any other type hides them all.
        if (m_pContentResource != null)
        {
            m_pContentResource.SetActive(bResource);
        }
        if (m_pContentEnemy != null)
        {
            m_pContentEnemy.SetActive(bEnemy);
        }
        if (m_pContentHero != null)
        {
            m_pContentHero.SetActive(bHero);
        }
        if (m_pContentChatRole != null)
        {
            m_pContentChatRole.SetActive(bChatRole);
        }
    }

    public void SetAmountLabel(int iAmount)
    {
        // The same text goes to both the enemy and resource labels whatever the reward type; only
        // the visible group shows it.
        string pAmountText = UtilityScript.ThousandFormat(iAmount);

        if (m_labelEnemyAmount != null)
        {
            m_labelEnemyAmount.Text = pAmountText;
        }

        if (m_labelResourceAmount != null)
        {
            m_labelResourceAmount.Text = pAmountText;
        }
    }

    // IContainerItem Methods
    public ContainerAlignment.Alignment_Type GetAlignment(int axis)
    {
        // Alignment follows the enemy texture when it is assigned, and is Right otherwise.
        if (m_textureEnemy != null)
        {
            return m_textureEnemy.GetAlignment(axis);
        }

        return ContainerAlignment.Alignment_Type.Right;
    }

    public Vector3 GetSize()
    {
        Vector3 vSpriteSize = Vector3.zero;
        Vector3 vTextSize = Vector3.zero;

        // activeSelf reads each object's own flag, so a texture counts here even when its content
        // group is inactive.
        if (m_textureEnemy != null && m_textureEnemy.gameObject.activeSelf)
        {
            // Vector3.Max keeps the largest value on each axis across the checked textures.
            vSpriteSize = Vector3.Max(vSpriteSize, m_textureEnemy.GetSize());
        }
        if (m_textureHero != null && m_textureHero.gameObject.activeSelf)
        {
            vSpriteSize = Vector3.Max(vSpriteSize, m_textureHero.GetSize());
        }
        if (m_textureChatRole != null && m_textureChatRole.gameObject.activeSelf)
        {
            vSpriteSize = Vector3.Max(vSpriteSize, m_textureChatRole.GetSize());
        }
        if (m_labelResourceAmount != null && m_labelResourceAmount.gameObject.activeSelf)
        {
            vTextSize = m_labelResourceAmount.GetSize();
        }

        Vector3 vSize;
        // The resource label's size wins only when it is wider than the largest texture; equal
        // widths keep the texture size.
        if (vTextSize.x > vSpriteSize.x)
        {
            vSize = vTextSize;
        }
        else
        {
            vSize = vSpriteSize;
        }
        return vSize;
    }
    GameObject IContainerItem.gameObject
    {
        get { return gameObject; }
    }
}
