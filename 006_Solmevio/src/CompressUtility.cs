/*
 * Restores JSON that was shortened by swapping long key fragments for two-character "#" tokens.
 * Each mode pairs a fragment array with a token array by index. DecompressJson runs Replace for
 * every pair in turn on the accumulating string. The mode comes from the constructor or SetMode
 * and defaults to BUILDS.
 */
using System;
using UnityEngine;

public class CompressUtility
{
    public enum COMPRESS_TYPE
    {
        NONE,
        BUILDS,
        HERO,
        RESEARCH,
        BUILD_ORDER,
    }
    COMPRESS_TYPE m_Mode = COMPRESS_TYPE.BUILDS;

    /// <summary>
    /// Fragment i pairs with token i in m_BuildsReplaceKeys, so both arrays must keep the same
    /// order; for example, "#B" expands back to the "sBuildingId": key.
    /// </summary>
    string[] m_BuildsReplacableKeys = { "\"classType\":\"BaseTower\",", "\"sBuildingId\":", "\"vPos\":[", "\"iRepairStartTime\":", "\"eBuildingState\":\"READY\",", "\"eBuildingType\":\"Barrier\"", "\"iLevel\":", "\"classType\":\"StoreBuilding\"," };
    string[] m_BuildsReplaceKeys = { "#A", "#B", "#C", "#D", "#E", "#F", "#G", "#H" };


    /// <summary>
    /// The token list skips "#I", but the indices still line up: "#H" is index 7 ("iLevel":) and
    /// "#J" is index 8 ({"iExp":).
    /// </summary>
    string[] m_HeroReplacableKeys = { "\"eHeroType\":\"HERO_MAXIMUS\",", "\"eHeroType\":\"HERO_IRONLADY\",", "\"eHeroType\":\"HERO_TESLA\",", "\"eHeroType\":\"HERO_CHARGER\"", "\"eSkillType\":\"GROUND_SHAKE\"},", "\"eSkillType\":\"FURY\"},", "\"eSkillType\":\"INCREASE_ARMOR\"},", "\"iLevel\":", "{\"iExp\":", "\"_version\":", "\"eSkillType\":", "\"eHeroType\":\"HERO_STICKS\"" };
    string[] m_HeroReplaceKeys = { "#A", "#B", "#C", "#D", "#E", "#F", "#G", "#H", "#J", "#K", "#L", "#M" };


    /// <summary>
    /// Same fragments and tokens as BUILDS, so RESEARCH mode decompresses the same way.
    /// </summary>
    string[] m_ResearchReplacableKeys = { "\"classType\":\"BaseTower\",", "\"sBuildingId\":", "\"vPos\":[", "\"iRepairStartTime\":", "\"eBuildingState\":\"READY\",", "\"eBuildingType\":\"Barrier\"", "\"iLevel\":", "\"classType\":\"StoreBuilding\"," };
    string[] m_ResearchReplaceKeys = { "#A", "#B", "#C", "#D", "#E", "#F", "#G", "#H" };

    string[] m_BOReplacableKeys = {
        "BuildingMainHall0",
        "BuildingExtractorThorium",
        "BuildingExtractorNano",
        "BuildingWarehouseThorium",
        "BuildingWarehouseNano",
        "BuildingResearchCenter",
        "BuildingNanoBotsCamp",
        "BuildingNanoBotsFactory",
        "BuildingHeroesHall",
        "BuildingDefensorFactory",
        "BuildingBarrier",
        "BuildingSpeedTower",
        "BuildingStrongTower",
        "BuildingSplashTower",
        "BuildingAntiAirTower",
        "BuildingChainTower"
    };
    /// <summary>
    /// Sixteen tokens, "#A" to "#P", for sixteen building ids; for example, "#K" at index 10
    /// becomes BuildingBarrier.
    /// </summary>
    string[] m_BOReplaceKeys = { "#A", "#B", "#C", "#D", "#E", "#F", "#G", "#H", "#I", "#J", "#K", "#L", "#M", "#N", "#O", "#P" };


    public CompressUtility(COMPRESS_TYPE mode = COMPRESS_TYPE.BUILDS)
    {
        SetMode(mode);
    }

    public void SetMode(COMPRESS_TYPE mode)
    {
        m_Mode = mode;
    }

    public string CompressJson(string json)
    {
        if (json == null || json == string.Empty || json == " " || json == "none" || m_Mode == COMPRESS_TYPE.NONE)
        {
            return json;
        }

		return json;
    }
	
    public string DecompressJson(string json)
    {
        // Null, empty, a single space, the literal "none", or NONE mode all come back untouched
        // before any replacement runs.
        if (json == null || json == string.Empty || json == " " || json == "none" || m_Mode == COMPRESS_TYPE.NONE)
        {
            return json;
        }

        // Each Replace returns a new string. With BUILDS, {#B"A1"} becomes {"sBuildingId":"A1"},
        // and tokens that are absent from the text change nothing.
        string sUncompress = json;

        if (m_Mode == COMPRESS_TYPE.BUILDS)
        {
            // The loop runs to the fragment array's length and uses that index on the token array,
            // so a token array shorter than its fragments throws IndexOutOfRangeException.
            for (int i = 0; i < m_BuildsReplacableKeys.Length; i++)
            {
                sUncompress = sUncompress.Replace(m_BuildsReplaceKeys[i], m_BuildsReplacableKeys[i]);
            }
        }
        else if (m_Mode == COMPRESS_TYPE.HERO)
        {
            for (int i = 0; i < m_HeroReplacableKeys.Length; i++)
            {
                sUncompress = sUncompress.Replace(m_HeroReplaceKeys[i], m_HeroReplacableKeys[i]);
            }
        }
        else if (m_Mode == COMPRESS_TYPE.RESEARCH)
        {
            for (int i = 0; i < m_ResearchReplacableKeys.Length; i++)
            {
                sUncompress = sUncompress.Replace(m_ResearchReplaceKeys[i], m_ResearchReplacableKeys[i]);
            }
        }
        else if (m_Mode == COMPRESS_TYPE.BUILD_ORDER)
        {
            for (int i = 0; i < m_BOReplacableKeys.Length; i++)
            {
                sUncompress = sUncompress.Replace(m_BOReplaceKeys[i], m_BOReplacableKeys[i]);
            }
		}

        return sUncompress;
    }
}
