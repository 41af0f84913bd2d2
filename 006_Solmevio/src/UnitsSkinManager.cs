/*
 * Keeps a catalogue of purchasable skins, built from GameDataReader and grouped by data name, and
 * marks entries as owned either from a server JSON list or after a successful purchase request. It
 * also writes the chosen hero skin into the player's hero records and applies a skin to a model by
 * loading its main and emissive textures from a bundle into the materials of the model's skinned
 * meshes. The catalogue dictionary is shared state and is rebuilt lazily when null. Only one
 * purchase is tracked at a time through the stored item and callback. The catalogue must exist
 * before LoadAvailableSkins runs, or its ownership marks have nowhere to land.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Paddings.UI;

[DefineInFile("Skins")]
public class UnitsSkinManager : SingletonClass<UnitsSkinManager>
{
    /// <summary>
    /// bError true means sErrorMsg holds text ready for display; on success it is null.
    /// </summary>
    public delegate void OnPuchaseFinish(bool bError, string sErrorMsg);

    public const string SKIN_PREF_PRE = "UnitsSkinManager_";

    /// <summary>
    /// Maps a data name to every catalogue entry with that name, in source order; stays null until
    /// GameDataReader returns a list.
    /// </summary>
    private Dictionary<string, CollectableItemData[]> m_vPurchasableSkinList;

    /// <summary>
    /// Together with m_pPurchasingItem this holds the single in-flight purchase; calling
    /// PurchaseItem again before the reply replaces both.
    /// </summary>
    private OnPuchaseFinish m_pOnPuchaseFinish;
    CollectableItemData m_pPurchasingItem;
    
    /// <summary>
    /// Ends equal to the source list's count, since each entry lands in exactly one group.
    /// </summary>
    protected int m_iTotalSkinAmount;

    /// <summary>
    /// Turns true only after LoadAvailableSkins handles a non-empty string.
    /// </summary>
    private bool m_bReady;

    public UnitsSkinManager() : base()
    {
        FillPurchasaleSkins();
    }

    public bool IsReady()
    {
        return m_bReady;
    }

    /// <summary>
    /// Retries the build when the dictionary is null, and still returns null if the source has no
    /// data.
    /// </summary>
    public Dictionary<string, CollectableItemData[]> GetSkinInfoList()
    {
        if (m_vPurchasableSkinList == null)
        {
            FillPurchasaleSkins();
        }

        return m_vPurchasableSkinList;
    }

    public void FillPurchasaleSkins()
    {
        // The count resets even when the source is null, while any earlier dictionary is kept.
        m_iTotalSkinAmount = 0;

        List<CollectableItemData> pSkinList = GameDataReader.GetSkinInfo();
        // Fill Skin Information
        if (pSkinList == null)
        {
            return;
        }

        m_vPurchasableSkinList = new Dictionary<string, CollectableItemData[]>();

        // Example: names A, B, A; i=0 gathers entries 0 and 2 under A, i=1 gathers entry 1 under
        // B, i=2 is skipped because A exists, giving a total of 3.
        for (int i = 0; i < pSkinList.Count; i++)
        {
            string sSkinDataName = pSkinList[i].m_sDataName;

            if (!m_vPurchasableSkinList.ContainsKey(sSkinDataName))
            {
                List<CollectableItemData> pList = new List<CollectableItemData>();

                for (int j = 0; j < pSkinList.Count; j++)
                {
                    if (pSkinList[j].m_sDataName == sSkinDataName)
                    {
                        pList.Add(pSkinList[j]);
                        m_iTotalSkinAmount++;
                    }
                }

                m_vPurchasableSkinList.Add(sSkinDataName, pList.ToArray());
            }
        }
    }

    // Load Available Skins from json
    public void LoadAvailableSkins(string sJson)
    {
        // A null or empty string returns before m_bReady is set.
        if (sJson == null || sJson == string.Empty)
        {
            return;
        }
        JsonObjectHelper jsonRes = new JsonObjectHelper(sJson);
        ArrayList arrayEntities = jsonRes.ToArray(null);

        // Parse string JSON to own object
        if (arrayEntities != null)
        {
            // Each entity supplies type "t", data "d" and ingot "i"; a missing key gives null from
            // the Hashtable, ToString throws, and m_bReady stays unset.
            foreach (Hashtable sEntity in arrayEntities)
            {
                string sType  = sEntity["t"].ToString();
                string sData  = sEntity["d"].ToString();
                string sIngot = sEntity["i"].ToString();

                SetPurchased(new CollectableItemData(sType, sData, sIngot));
            }
        }

        m_bReady = true;
    }

    public void PurchaseItem(CollectableItemData pItem, OnPuchaseFinish pOnPuchaseFinish)
    {
        Debug.Log("PurchaseItem: " + pItem.m_sDataName);

        m_pOnPuchaseFinish  = pOnPuchaseFinish;
        m_pPurchasingItem = pItem;
        
        // The skin type enum is sent as its integer value; the reply arrives in
        // OnPurchaseResponse, which uses the stored item and callback.
        WebServiceHandler.GetInstance().PurchaseItem(pItem.m_sDataInt, pItem.m_sType, (int)pItem.m_eSkinType, OnPurchaseResponse);
    }

    protected void OnPurchaseResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        Debug.Log("OnPurchaseResponse(" + passed + ", " + act + "," + result + ", " + resultJson + ")");

        Hashtable sResult = resultJson.GetHastable("result");

        // On success, each balance found in "result" is copied into player data: "elixir" to Nano,
        // "gold" to Thorium and "preemium" to Cash; int.Parse throws on non-numeric text.
        if (passed == 1)
        {
            if (sResult.ContainsKey("elixir"))
            {
                Player.GetInstance().GetData().SetNano(int.Parse(sResult["elixir"].ToString()));
            }
            
            if (sResult.ContainsKey("gold"))
            {
                Player.GetInstance().GetData().SetThorium(int.Parse(sResult["gold"].ToString()));
            }
            
            if (sResult.ContainsKey("preemium"))
            {
                Player.GetInstance().GetData().SetCash(int.Parse(sResult["preemium"].ToString()));
            }
            
            SetPurchased(m_pPurchasingItem);
            if (m_pOnPuchaseFinish != null)
            {
                m_pOnPuchaseFinish(false, null);
            }


            HeroType eHeroType = ParseEnum<HeroType>(m_pPurchasingItem.m_sDataName);
            FindMatchPopup popup = UIPopupManager.GetPopup<FindMatchPopup>(true);
            // The analytics context depends on whether the find-match popup is open, else the
            // locker room is assumed.
            string matchType = popup != null && popup.IsOpen() ? "Find Match" : "Hero Locker Room";
            AnalyticsEventsProxy.LogCrystalSpendSkin(matchType, (int) m_pPurchasingItem.m_fPrice, m_pPurchasingItem.m_eSkinType, eHeroType);
        }
        else if (m_pOnPuchaseFinish != null && sResult.ContainsKey("msg"))
        {
            if (sResult["msg"].ToString() == "ERROR_ITEM_ALREADY_BOUGHT")
            {
                m_pOnPuchaseFinish(true, Lokaki.GetText(1294));
            }
            else if (sResult["msg"].ToString() == "ERROR_NOT_ENOUGH_FUNDS")
            {
                m_pOnPuchaseFinish(true, Lokaki.GetText(1295));
            }
            else
            {
                m_pOnPuchaseFinish(true, sResult["msg"].ToString());
            }
        }

        // Cleared in every path, so a later reply cannot act on this item.
        m_pPurchasingItem = null;
    }

    //mark as "Purchased" the item
    private void SetPurchased(CollectableItemData pItem)
    {
        // Finds the group by data name, marks the first entry that reports Equal and stops; an
        // item that is not in the catalogue changes nothing.
        Dictionary<string, CollectableItemData[]> pSkinInfoList = GetSkinInfoList();
        if (pSkinInfoList == null)
        {
            return;
        }

        foreach (KeyValuePair<string, CollectableItemData[]> pSet in pSkinInfoList)
        {
            if (pSet.Key == pItem.m_sDataName)
            {
                foreach (CollectableItemData pData in pSet.Value)
                {
                    if (pData.Equal(pItem))
                    {
                        pData.SetPurchased(true);
                        return;
                    }
                }
            }
        }
    }

    //Return purchasable skins

    private CollectableItemData[] GetPurchasableSkins(string sUnityName)
    {
        return GetSkinList(sUnityName, GetSkinInfoList());
    }

    private CollectableItemData[] GetSkinList(string sUnityName, Dictionary<string, CollectableItemData[]> pList)
    {
        CollectableItemData[] pOut;
        // Strips "_MANAGEMENT" before lookup, so "X_MANAGEMENT" and "X" share one group;
        // TryGetValue leaves null when there is no match.
        pList.TryGetValue(sUnityName.Replace("_MANAGEMENT",string.Empty), out pOut);

        return pOut;
    }

    //Hero / Units SKIN managing

    //Update UI / Gameobject skin
    public void UpdateSkin(GameObject pObject)
    {
        // Searches children too, and does nothing when no BaseUnity is found.
        var unitAux = pObject.GetComponentInChildren<BaseUnity>();
        if (unitAux != null)
        {
            UpdateSkin(unitAux);
        }
    }
    
    public void UpdateSkin(BaseUnity pUnity)
    {
        UpdateSkin(pUnity.GetUnityType(), pUnity.GetUnityTypeName(), pUnity.GetGameObject());
    }

    public void UpdateSkin(UnityType eUnityType, string sUnityTypeName, GameObject pObject)
    {
        // Only Player units are reskinned; every other unit type falls through untouched.
        switch (eUnityType)
        {
            case UnityType.Player:
                HeroType eHeroType = ParseEnum<HeroType>(sUnityTypeName);

                UpdateHeroSkin(eHeroType, pObject);

                break;

            // Do nothing at the moment
            default:
                break;
        }
    }    
    

    public static T ParseEnum<T>(string value)
    {
        try
        {
            // Matching ignores case; on failure the error is logged and the same parse runs again
            // below, so the exception still reaches the caller.
            return (T) System.Enum.Parse(typeof(T), value, true);
        }
        catch (Exception e)
        {
            Debug.LogError(typeof(T)+". ParseEnumError: "+e.Message);
        }
        
        return (T) System.Enum.Parse(typeof(T), value, true);
    }
    
    public void DumpVars()
    {
        string sOut = string.Empty;
        string sSkinTypes = string.Empty;
        foreach (KeyValuePair<string, CollectableItemData[]> vSet in GetSkinInfoList())
        {
            sSkinTypes = string.Empty;
            foreach (CollectableItemData pData in vSet.Value)
            {
                sSkinTypes += pData.m_eSkinType.ToString() + ", ";
            }

            sOut += "[" + vSet.Key + "; " + sSkinTypes + "]  ";
        }
    }

    private AvailableSkin GetUnitySkinIdx(string sUnityTypeName)
    {
        return AvailableSkin.Default;
    }

    private void SetUnitySkinIdx(string sUnityTypeName, int iValue)
    {
    }


    private AvailableSkin GetCurrentSkin(string sUnityTypeName)
    {
        // Get Current Skin
        return GetUnitySkinIdx(sUnityTypeName);
    }    
    
    
    // Working functions

    //Get index of a skin given by a series
    private int GetIndexOf(AvailableSkin eSkin, CollectableItemData[] pSet)
    {
        for (int i = 0; i < pSet.Length; i++)
        {
            if (eSkin == pSet[i].m_eSkinType)
            {
                return i;
            }
        }
        return 0;
    }

    private CollectableItemData SetNextPurchasedSkin(string sUnityTypeName)
    {
        return SetNextSkin(sUnityTypeName, GetSkinInfoList());
    }
    
    private CollectableItemData SetPrevPurchasedSkin(string sUnityTypeName)
    {
        return SetPrevSkin(sUnityTypeName, GetSkinInfoList());
    }
    
    private CollectableItemData SetNextSkin(string sUnityTypeName, Dictionary<string, CollectableItemData[]> pList)
    {
        return null;
    }

    private CollectableItemData SetPrevSkin(string sUnityTypeName, Dictionary<string, CollectableItemData[]> pList)
    {
        return null;
    }

    public int GetTotalSkinAmount()
    {
        return m_iTotalSkinAmount;
    }

    [System.Diagnostics.Conditional("DEBUG")]
    public void Log(string sMsg)
    {
    }

    public CollectableItemData[] GetPurchasableHeroSkins(HeroType eHeroType)
    {
        // The hero enum's name is the catalogue key, so it must match the skin data names.
        return GetPurchasableSkins(eHeroType.ToString());
    }
    
    public void SaveHeroSkin(HeroType eHeroType, AvailableSkin eItem)
    {
        // Nothing is saved without hero data; otherwise the skin goes to the roster entry, to the
        // scene's hero and to the active hero when their types match, then everything is
        // serialized.
        if (Player.GetInstance().GetHeroData() != null)
        {
            //if necessary, serialize / save PLAYER HERO DATA
            HeroInfo pInfo = Player.GetInstance().GetHeroData().GetHeroInfo(eHeroType);
            if (pInfo != null)
            {
                pInfo.SetCurrentSkin(eItem);
            }
            
            //also here for sake of not missing pre-loaded info
            pInfo = SceneBuildingInfo.GetHeroInfo();
            if (pInfo != null && pInfo.GetHeroType() == eHeroType)
            {
                SceneBuildingInfo.GetHeroInfo().SetCurrentSkin(eItem);
            }
            
            pInfo = Player.GetInstance().GetHeroInfo();
            if (eHeroType == pInfo.GetHeroType())
            {
                pInfo.SetCurrentSkin(eItem);
            }
            
            Player.SerializeHero();
        }
    }
    
    public AvailableSkin GetCurrentHeroSkin(HeroType eHeroType)
    {
        HeroData pHeroData = Player.GetInstance().GetHeroData();

        if (pHeroData == null)
        {
            // Missing hero data or an unknown hero both fall back to the default skin.
            return AvailableSkin.Default;
        }

        HeroInfo pHeroInfo = pHeroData.GetHeroInfo(eHeroType);

        if (pHeroInfo != null)
        {
            return pHeroInfo.GetCurrentSkin();
        }

        return AvailableSkin.Default;
    }

    public bool HasThisSkin(HeroType eHero, AvailableSkin eSkin)
    {
        CollectableItemData[] vSkin = GetPurchasableHeroSkins(eHero);
        if (vSkin == null)
        {
            return false;
        }

        // The first entry of the requested type decides ownership.
        foreach (CollectableItemData pSkin in vSkin)
        {
            if (pSkin.GetSkinType() == eSkin)
            {
                return pSkin.HasPurchased();
            }
        }
        return false;
    }
    
    public void UpdateHeroSkin(HeroType eHeroType, GameObject pObject)
    {
        AvailableSkin eCurrentSkin = GetCurrentHeroSkin(eHeroType);

        // While visiting, the visited hero's saved skin replaces the player's own choice.
        if (GameModeChanger.IsVisiting())
        {
            HeroInfo pVisitedHero = SceneBuildingInfo.GetHeroInfo();
            if (pVisitedHero != null)
            {
                eCurrentSkin = pVisitedHero.GetCurrentSkin();
            }
        }

        UpdateHeroSkin(eHeroType, eCurrentSkin, pObject);
    }
    
    private void UpdateHeroSkin(HeroType eHeroType, AvailableSkin eSkin, GameObject pObject, bool bApplyToSharedMateraial = true)
    {
        if (pObject == null)
        {
            return;
        }

        // Both names come from enum ToString; the bundle must hold textures named hero_skin and
        // hero_skin_Emissive.
        String sEmissive = eHeroType + "_" + eSkin + "_Emissive";
        string sSkinName = eHeroType + "_" + eSkin;

        // Passing true includes inactive children, so hidden parts are reskinned too.
        SkinnedMeshRenderer[] skinnedT = pObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        if (skinnedT == null || skinnedT.Length == 0 || skinnedT[0] == null)
        {
            return;
        }

        for (int i = 0; i < skinnedT.Length; i++)
        {
            SkinnedMeshRenderer aSkinnedMesh = skinnedT[i];
            
            if (aSkinnedMesh != null && aSkinnedMesh.sharedMaterial == null)
            {
                continue;
            }

            Material pMaterial = aSkinnedMesh.sharedMaterial;
            Texture mainTexture = pMaterial.GetTexture("_MainTex");
            // Textures are loaded only when the current main texture's name differs from the
            // target, so a renderer that already shows the skin is skipped.
            if (mainTexture == null || mainTexture.name != sSkinName)
            {
                Texture pTextureSkin = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.SkinTextures, sSkinName);

                Texture pTextureEmissive = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.SkinTextures, sEmissive);

                // Editing the shared material changes every renderer that uses it; the else branch
                // uses Renderer.material, which gives this renderer its own copy.
                if (bApplyToSharedMateraial)
                {
                    pMaterial.SetTexture("_MainTex", pTextureSkin);
                    pMaterial.SetTexture("_Illum", pTextureEmissive);
                }
                else
                {
                    aSkinnedMesh.material.SetTexture("_MainTex", pTextureSkin);
                    aSkinnedMesh.material.SetTexture("_Illum", pTextureEmissive);
                }
            }
        }
    }
    
    public void SetHeroSkinType(HeroType eHeroType, GameObject pObject,CollectableItemData pItem)
    {
        SetHeroSkinType(eHeroType, pObject, pItem.m_eSkinType);
    }
    public void SetHeroSkinType(HeroType eHeroType, GameObject pObject, AvailableSkin eItem, bool bApplyToSharedMateraial = true)
    {
        UpdateHeroSkin(eHeroType, eItem, pObject, bApplyToSharedMateraial);
    }
    
    public bool HasHeroSkin(HeroType eType)
    {
        CollectableItemData[] pItems = GetPurchasableSkins(eType.ToString());
        if (pItems != null)
        {
            // True when the catalogue lists any skin for the hero, whether purchased or not.
            return pItems.Length > 0;
        }
        return false;
    }
    
    public CollectableItemData SetHeroNextSkin( HeroType eHeroType, GameObject pObject)
    {
        return null;
    }

    
    public CollectableItemData SetHeroPrevSkin(HeroType eHeroType, GameObject pObject)
    {
        return null;
    }



    // UNIT SKIN FUNCTIONS

    
    public void UpdateUnitSkin(EnemyType eHeroType, GameObject pObject)
    {
    }

    public void ToggleUnitSkin(HeroType eHeroType, GameObject pObject)
    {
    }
    
    private void UpdateUnitSkin(AvailableSkin eSkin, GameObject pObject)
    {
    }
    
    public bool HasUnitSkin(EnemyType eType)
    {
        return false;
    }
}
