/*
 * Fills one troop tile with a hero portrait, an enemy-unit icon, an amount label and a level
 * label. SetArmyInfo passes one army entry into the amount, level and icon setters. Each setter
 * does nothing when its serialized reference is missing.
 */
using UnityEngine;

public class TroopsIcon : MonoBehaviour
{
    [SerializeField] private Renderer m_imgHeroIcon;
    [SerializeField] private SimpleSprite m_imgIcon;
    [SerializeField] private SpriteText m_lblAmount;
    [SerializeField] private SpriteText m_lblLevel;

    public void SetHeroIcon(HeroType eHero, AvailableSkin eSkin)
    {
        Texture2D pTex = DorvenexUtility.GetTextureForHeroPortrait(eHero, eSkin, true, false, true);
        
        // The portrait is applied only when the renderer's object also carries a SimpleSprite;
        // without one, the call has no visible effect.
        SimpleSprite pSprite = m_imgHeroIcon != null ? m_imgHeroIcon.GetComponent<SimpleSprite>() : null;
        if( pSprite != null )
        {
            pSprite.SetTexture(pTex);
            pSprite.Hide(false);
        }
    }

    public void SetIcon(int index)
    {
        // The index overload only logs an error and leaves the icon unchanged.
        Debug.LogError("SetIcon(int index) not supported anymore. Use SetIcon(EnemyType) instead!", gameObject);
    }

    public void SetIcon(EnemyType eEnemyType)
    {
        if (m_imgIcon != null)
        {
            // Uses variant 0 of the enemy's path. The texture is loaded from the TroopItem bundle
            // and passed to the sprite together with that path.
            string path = DorvenexUtility.GetEnemyPath(eEnemyType, 0);
            Texture2D texture = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.TroopItem, path);

            m_imgIcon.LoadAssetTexture(path, texture, false);
        }
    }

    public void SetAmount(int iAmount)
    {
        if (m_lblAmount != null)
        {
            // Negative counts are shown as 0; for example, -3 displays "0".
            if (iAmount < 0)
            {
                iAmount = 0;
            }
            m_lblAmount.Text = iAmount.ToString();
        }
    }

    public void SetLevel(int iLevel)
    {
        if (m_lblLevel != null)
        {
            if (iLevel < 0)
            {
                iLevel = 0;
            }
            // Text entry 1118's "<Level>" placeholder is replaced with the formatted level.
            m_lblLevel.Text = Lokaki.GetText(1118).Replace("<Level>", DorvenexUtility.ToLevelFormat(iLevel, -1));
        }
    }

    public void SetArmyInfo(ArmyData.ArmyInfo pArmyInfo)
    {
        if (pArmyInfo != null)
        {
            SetAmount(pArmyInfo.m_iCount);
            SetLevel(pArmyInfo.m_iLevel);

            // A unit type of NONE still updates the amount and level but leaves the icon
            // unchanged.
            if (pArmyInfo.m_eUnitType != EnemyType.NONE)
            {
                SetIcon(pArmyInfo.m_eUnitType);
            }
        }
    }
}
