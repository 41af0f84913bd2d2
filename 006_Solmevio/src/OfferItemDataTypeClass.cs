/*
 * Represents one reward item of an offer: its type flag and comma-split data, which the Check
 * methods read to decide whether the player can still use the item. CanBeBought runs the check
 * matching each set flag. Types without a check, such as Crystal or Shield, always pass.
 */
using UnityEngine;

public class OfferItemDataTypeClass
{
    public OffersTypeDef m_eType;
    public string[] m_sData;

    public OfferItemDataTypeClass(OffersTypeDef eType, string sData)
    {
        m_eType = eType;
        // The checks read index 0 as the hero, or as the worker count, and index 1 as the level
        // count or skin number.
        m_sData = sData.Split(new char[] { ',' });
    }

    public bool CanBeBought()
    {
        if ((m_eType & OffersTypeDef.HeroLevel) > 0 && !CheckHeroLevel())
        {
            return false;
        }
        if ((m_eType & OffersTypeDef.Worker) > 0 && !CheckWorker())
        {
            return false;
        }
        if ((m_eType & OffersTypeDef.HeroSkin) > 0 && !CheckSkin())
        {
            return false;
        }
        if ((m_eType & OffersTypeDef.BoostXP) > 0 && !CheckBoostXP())
        {
            return false;
        }
        return true;
    }

    public bool CheckHeroLevel()
    {
        if (m_sData == null)
            return true;

        HeroType eHero = UnitsSkinManager.ParseEnum<HeroType>(m_sData[0]);
        HeroInfo pHero = Player.GetInstance().GetHeroData().GetHeroInfo(eHero);
        if (pHero == null)
        {
            // A hero the player does not have makes the item unbuyable.
            return false;
        }
        int iCurrentLevel = pHero.GetLevel();
        int iOtherLevel = m_sData[1].ToInt();

        int iMaxLevel = GameDataReader.GetHeroMaxLevel(eHero);
        // Example: a hero at level 8 offered 3 levels with a maximum of 10 fails, since 8 + 3 = 11
        // > 10.
        return (iCurrentLevel + iOtherLevel) <= iMaxLevel;

    }
    public bool CheckWorker()
    {
        if (m_sData == null)
            return true;

        int iCurrentNum = Player.GetInstance().GetData().GetWorkerAmount();
        int iOtherNum = m_sData[0].ToInt();
        return ((iCurrentNum + iOtherNum) <= Defs.MAX_WORKER);
    }
    public bool CheckSkin()
    {
        if (m_sData == null)
            return true;

        HeroType eHero = UnitsSkinManager.ParseEnum<HeroType>(m_sData[0]);
        HeroInfo pHero = Player.GetInstance().GetHeroData().GetHeroInfo(eHero);
        if (pHero == null)
        {
            return false;
        }
        AvailableSkin eSkin = (AvailableSkin)m_sData[1].ToInt();

        // The item is buyable only while the player lacks that skin.
        return !SingletonClass<UnitsSkinManager>.GetInstance().HasThisSkin(eHero, eSkin);
    }

    public bool CheckBoostXP()
    {
        if (m_sData == null)
            return true;

        HeroType eHero = UnitsSkinManager.ParseEnum<HeroType>(m_sData[0]);
        HeroInfo pHero = Player.GetInstance().GetHeroData().GetHeroInfo(eHero);
        if (pHero == null)
        {
            return false;
        }

        // The item is buyable only while the hero has no boost.
        return !Player.GetInstance().GetHeroData().GetHeroInfo(eHero).HasBoost();
    }

    public string Dump()
    {
        return "type[" + m_eType.ToString() + "] data:" + m_sData.toString() + "; ";
    }
}
