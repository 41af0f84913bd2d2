using UnityEngine;
using System.Collections.Generic;

public class SkillIconFactory
{
    private const string ICON_PREFAB_PATH = "Prefabs/IngameIcons/Skill/";

    // Create this factory for creating icon in the specific menu that we need like Info
    private static SkillIconFactory m_instance;

    protected readonly Dictionary<string, SpawnPool> m_dPools = new Dictionary<string, SpawnPool>();

    /** Constructor. */
    public SkillIconFactory()
    {
        
    }

    /** Accessor for its instance. */
    public static SkillIconFactory GetInstance()
    {
        if(m_instance == null)
        {
            m_instance = new SkillIconFactory();
        }

        return m_instance;
    }

    /** Requested clearing its static and unaccessable reference of its instance
      * Used usually on Unload Menu Resources, just in case.
      * But not it's destroyed immediately, make sure that you clear it every
      * start of new game so old references won't be kept.
      */
    public static void ClearInstance()
    {
        m_instance = null;
    }

    /** Gets spawn pool if it's already been instantiated. create it if necessary. */
    protected SpawnPool GetPool(SkillType eType, int iLevel, int iType, bool bNoDefault)
    {
        // CRITICAL: can't call UnityEngine.Resources.Load() in the awake of prefab instance when the app is closing
        if (!Application.isPlaying) return null;
        SpawnPool sp;
        string sPoolKey = GetIconKey(eType, iLevel, iType);
        // A cached entry whose pool has been destroyed compares equal to null in Unity, so it is
        // loaded again.
        if (!m_dPools.TryGetValue(sPoolKey, out sp) || sp == null)
        {
            string sPath = ICON_PREFAB_PATH + sPoolKey;
            SkillIcon pPrefab = DorvenexBundles.Load<SkillIcon>(DorvenexBundles.BUNDLES.SkillIcons, sPoolKey);
            // Failed loads are not cached, so a missing icon is retried from the bundle on every
            // call.
            if (pPrefab == null)
            {
                // it happens a lot, we will fallback to the default icon
                sp = null;
            }
            else
            {
                sp = SpawnPool.Create(pPrefab.gameObject, sPoolKey, false, 0, 0);        // disable AutoClear since this pool is sharable across scenes
                m_dPools[sPoolKey] = sp;
            }
        }

        // the type can't load its icon, let's try to load a default one
        if (bNoDefault == false && eType != SkillType.NOT_DEFINED && sp == null)
        {
            // The fallback uses type 0 so the default key is just NOT_DEFINED. Because eType is
            // NOT_DEFINED, this recursion stops after one level.
            sp = GetPool(SkillType.NOT_DEFINED, iLevel, 0, false);
        }
        return sp;
    }

    /** Spawns new instance of requested skill icon (new or cached). */
    public SkillIcon SpawnSkillIcon(SkillType eType, int iLevel = 0 , int iType = 0)
    {
        SkillIcon icon = null;
        SpawnPool pool = GetPool(eType, iLevel, iType, false);
        if (pool != null)
        {
            icon = pool.Spawn<SkillIcon>();
            if (icon != null)
            {
                icon.SetSkillType(eType);
                icon.SetSkillLevel(iLevel);
            }
        }
        return icon;
    }

    public bool HasSkillIcon(SkillType eType, int iLevel = 0, int iType = 0)
    {
        // Passing bNoDefault as true means a missing icon is not hidden by the default one, so
        // this reports only icons that really exist.
        SpawnPool pool = GetPool(eType, iLevel, iType, true);
        bool bHave = false;
        if (pool != null)
        {
            bHave = true;
        }
        return bHave;
    }

    /** Gets icon type. */
    private string GetIconKey(SkillType eType, int iLevel, int iType)
    {
        string sKey = eType.ToString();
        // Types 0 and 1 share the plain key, and 2 and above are added as a suffix, for example
        // "Fire2". The level is never part of the key.
        if (iType > 1) sKey += iType.ToString();
        return sKey;
    }

    public void Clear()
    {
        List<string> lRemovedPoolKeys = new List<string>();
        foreach (var pool in m_dPools.Values)
        {
            if (pool != null)
            {
                pool.Clear(true);
                // Pools that still have active icons are kept in the map. Only emptied pools are
                // destroyed and their keys removed.
                if (pool.ActiveCount == 0)
                {
                    lRemovedPoolKeys.Add(pool.GetName());
                    UnityEngine.Object.Destroy(pool.gameObject);
                }
            }    
        }

        // Remove destroyed/cleared references.
        for (int i=0; i<lRemovedPoolKeys.Count; ++i)
        {
            m_dPools.Remove(lRemovedPoolKeys[i]);
        }
    }
}
