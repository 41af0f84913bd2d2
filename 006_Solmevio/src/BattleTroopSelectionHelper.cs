/*
 * Builds and drives the battle troop bar. InitUnits spawns one pooled TroopsItemData per enemy
 * type the army holds, pads the scroll list with empty items to seven, and adds the hero button to
 * the container. InitHero configures that button. Both route clicks to OnSelectItem, which records
 * the selection, notifies m_pOnSelectUnitDelegate and moves the selector sprite onto the clicked
 * image. UpdateTroopsInfo refreshes counts from an ArmyData. The Replay methods enable only the
 * items a replay step concerns.
 */
using UnityEngine;

public class BattleTroopSelectionHelper : MonoBehaviour
{
    #region MEMBERS
    public delegate void OnSelectUnitDelegate(TroopsItemData pData);

    [SerializeField]
    private SpawnPool m_poolTroopItems = null;
    [SerializeField]
    private UIContainer m_pTroopsContainer = null;
    [SerializeField]
    private GameObject m_pHeroObject = null;

    [SerializeField]
    private UISimpleSprite m_imgSelector = null;
    [SerializeField]
    private BattleHeroButtonItemData m_pHeroButtonData = null;

    [SerializeField]
    private UISimpleSprite m_imgScrollMask = null;
    [SerializeField]
    private UIScrollList m_scrollList;

    /// <summary>
    /// Indexed like DorvenexUtility.GetEnemyTypesList. Slots for types the army has none of stay
    /// null, and empty padding items are never stored here.
    /// </summary>
    private TroopsItemData[] m_vTroopItems;
    private TroopsItemData m_pCurrentSelectedData = null;
    /// <summary>
    /// Filled lazily by GetArmyDataAll from TroopsManager unless SetArmyData supplied one first.
    /// </summary>
    private ArmyData m_pArmyData = null;

    public OnSelectUnitDelegate m_pOnSelectUnitDelegate;

    #endregion

    #region MONOBHEVIOR
    /// <summary>
    /// Destroying this object releases the pooled troop items and drops its references.
    /// </summary>
    void OnDestroy()
    {
        // Moved to OnDestroy so that in case the application is stopped 
        // while this item still exists then it doesn't break the destruction
        if (m_poolTroopItems != null)
        {
            m_poolTroopItems.Clear(false);
        }

        m_vTroopItems = null;

        m_pHeroButtonData = null;

        m_imgSelector = null;
        m_pHeroObject = null;
    }
    #endregion

    #region METHODS
    public BattleHeroButtonItemData GetHeroButtonData()
    {
        return m_pHeroButtonData;
    }

    /// <summary>
    /// Fetched from TroopsManager only once; later calls return the same object until SetArmyData
    /// replaces it.
    /// </summary>
    public ArmyData GetArmyDataAll()
    {
        if (m_pArmyData == null)
        {
            m_pArmyData = TroopsManager.GetInstance().GetArmyDataAll();
        }

        return m_pArmyData;
    }
    public void SetArmyData(ArmyData pArmyData)
    {
        m_pArmyData = pArmyData;
    }

    public void InitUnits()
    {
        EnemyType[] vTypes = DorvenexUtility.GetEnemyTypesList();
        // Sized to the full type list so slot i always matches vTypes[i], even though most slots
        // may stay null.
        m_vTroopItems = new TroopsItemData[vTypes.Length];

        // Reset Scroller Positions
        m_scrollList.ClearList(false);

        if (vTypes != null && m_poolTroopItems != null)
        {
            ArmyData pPlayerInfo = GetArmyDataAll();

            for (int i = 0; i < vTypes.Length; ++i)
            {
                // Types with a zero or negative amount get no item, leaving their slot null.
                int iValue = pPlayerInfo.GetAmountByType(vTypes[i]);

                if (iValue <= 0)
                {
                    continue;
                }

                TroopsItemData pNewItem = m_poolTroopItems.Spawn<TroopsItemData>();
                if (pNewItem != null)
                {
                    pNewItem.SetOnSelectDelegate(OnSelectItem);                    
                    pNewItem.SetEnemyType(vTypes[i]);
                    // Called with 0 here; UpdateTroopsInfo later calls UpdateInfo with the army's
                    // real amount.
                    pNewItem.UpdateInfo(0);

                    m_vTroopItems[i] = pNewItem;

                    if (m_scrollList != null)
                    {
                        m_scrollList.AddItem(pNewItem);
                    }
                }
                else
                {
                    // Error
                    m_poolTroopItems.Clear(false);
                    // A failed spawn clears the pool and stops creating items for the remaining
                    // types.
                    break;
                }
            }

            // Fill With Empty Items
            if (m_scrollList != null)
            {
                // Pads the bar to seven slots. For example, three held types add four empty items.
                // The padding items are not in m_vTroopItems, so UpdateTroopsInfo and
                // SetControlsEnabled skip them.
                while (m_scrollList.Count < 7)
                {
                    TroopsItemData pNewItem = m_poolTroopItems.Spawn<TroopsItemData>();
                    if (pNewItem != null)
                    {
                        pNewItem.SetEmpty();
                        m_scrollList.AddItem(pNewItem);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Disable Mask if not needed
            if (m_imgScrollMask != null && m_scrollList != null)
            {
                // Padding stops at seven, so the count exceeds seven only when the army holds more
                // than seven troop types.
                if (m_scrollList.Count > 7)
                {
                    m_imgScrollMask.gameObject.SetActive(true);
                }
                else
                {
                    m_imgScrollMask.gameObject.SetActive(false);
                }
            }

            // Add Hero Button to Container
            if (m_pHeroObject != null && m_pHeroButtonData != null)
            {
                // The hero button joins the container only when both the hero object and its
                // button data are assigned.
                m_pTroopsContainer.AddItem(m_pHeroButtonData , true);
            }
        }
    }

    public void InitHero()
    {
        if (m_pHeroButtonData != null)
        {
            HeroInfo pHeroInfo = null;

            // With hero stamina in use, only an available hero is shown; otherwise the player's
            // hero is used.
            if (DorvenexUtility.UsesHeroStamina() == true)
            {
                pHeroInfo = Player.GetInstance().GetAvailableHeroInfo();
            }
            else
            {
                pHeroInfo = Player.GetInstance().GetHeroInfo();
            }

            if (pHeroInfo != null)
            {
                m_pHeroButtonData.SetHero(pHeroInfo.GetHeroType(), pHeroInfo.GetCurrentSkin());
            }
            // The click delegate is set even when no hero info was found.
            m_pHeroButtonData.SetOnSelectDelegate(OnSelectItem);
        }
    }

    public void OnSelectItem(TroopsItemData go, SpriteRoot img)
    {
        // Clicks are ignored while a replay is playing.
        if (ReplaySystem.Instance.IsPlaying)
        {
            return;
        }

        Transform pTroop = go.transform;
        m_pCurrentSelectedData = go;

        if (m_pOnSelectUnitDelegate != null)
        {
            m_pOnSelectUnitDelegate(go);
        }

        EnemyType eSelectedEnemy = TroopsManager.GetInstance().GetSelectedEnemy();
        // Read after the delegate runs, so a selection change made by the delegate is seen here.
        // With no selected enemy, the selector is hidden instead.
        if (m_imgSelector != null && img != null && eSelectedEnemy != EnemyType.ENEMY_NONE)
        {
            m_imgSelector.GetTransform().parent = img.transform;
            // Subtracting (0, 0, -1) adds 1 to z, so an image at z 5 puts the selector at z 6.
            m_imgSelector.GetTransform().position = img.transform.position - new Vector3( 0, 0, -1f);
            m_imgSelector.gameObject.SetActive(true);

            // The selector is 10% larger than the clicked image.
            m_imgSelector.SetSize(img.GetSize() * 1.1f);
            m_imgSelector.GetTransform().localScale = Vector3.one;

            // Set Collider
            if (go is BattleHeroButtonItemData)
            {
                m_imgSelector.Unclip();
                m_imgSelector.ignoreClipping = true;
            }
            else
            {
                m_imgSelector.ignoreClipping = false;
                go.AddChild(m_imgSelector.gameObject);
                m_imgSelector.UpdateCollider();
            }
        }
        else if (m_imgSelector != null)
        {
            m_imgSelector.gameObject.SetActive(false);
        }
    }

    public void UpdateTroopsInfo(ArmyData pArmyData, bool bcanSpawnHero)
    {
        EnemyType[] vTypes = DorvenexUtility.GetEnemyTypesList();

        // Only slots InitUnits filled are updated, each looked up by the item's own EnemyType.
        if (vTypes != null && pArmyData != null && m_vTroopItems != null)
        {
            // Update current values
            for (int i = 0; i < m_vTroopItems.Length; ++i)
            {
                if (m_vTroopItems[i] != null)
                {
                    int iValue = pArmyData.GetAmountByType(m_vTroopItems[i].EnemyType);
                    m_vTroopItems[i].UpdateInfo(iValue);
                }
            }
        }

        // Update HeroButton
        if (m_pHeroButtonData != null && m_pHeroButtonData.GetButton() != null)
        {
            // The hero button's enabled state follows bcanSpawnHero, whatever the troop counts.
            m_pHeroButtonData.GetButton().SetControlEnabled(bcanSpawnHero);
        }
    }

    public void SetControlsEnabled(bool bEnabled)
    {
        if (m_vTroopItems != null)
        {
            for (int i = 0; i < m_vTroopItems.Length; ++i)
            {
                // Hero button entries are left as they are.
                if (m_vTroopItems[i] is BattleHeroButtonItemData)
                {
                    continue;
                }
                if (m_vTroopItems[i] != null && m_vTroopItems[i].GetButton() != null)
                {
                    m_vTroopItems[i].GetButton().SetControlEnabled(bEnabled);
                }
            }
        }
    }

    public Transform GetTutorialFirstTroopButton()
    {
        if (m_vTroopItems != null)
        {
            // Slots for types with no troops stay null, so the first filled slot is returned.
            for (int i = 0; i < m_vTroopItems.Length; ++i)
            {
                if (m_vTroopItems[i] != null)
                {
                    return m_vTroopItems[i].transform;
                }
            }
        }

        return null;
    }

    public Transform GetTutorialHeroTroopButton()
    {
        if (m_pHeroButtonData != null)
        {
            // Returns the hero object's transform; the check is on the button data, not the
            // object.
            return m_pHeroObject.transform;
        }

        return null;
    }

    public void SetHeroButtonVisible(bool bEnabled)
    {
        if (m_pHeroButtonData != null)
        {
            m_pHeroButtonData.gameObject.SetActive(bEnabled);
        }

        // If the hero was the last selection, the selector is hidden whether the button is being
        // shown or hidden.
        if (m_pCurrentSelectedData != null && m_pCurrentSelectedData.EnemyType == EnemyType.ENEMY_HERO)
        {
            m_imgSelector.gameObject.SetActive(false);
        }
    }

    public GameObject[] GetTroopItems()
    {
        // One entry per scroll list item, padding included. Entries stay null where GetItem
        // returns null.
        GameObject[] aTroops = new GameObject[m_scrollList.Count];

        // Fill vector
        for (int i = 0; i < m_scrollList.Count; ++i)
        {
            if (m_scrollList.GetItem(i) != null)
            {
                aTroops[i] = m_scrollList.GetItem(i).gameObject;
            }
        }

        return aTroops;
    }

    /// <summary>
    /// Linear search that returns the first item of the given type, or null.
    /// </summary>
    public TroopsItemData GetItemData(EnemyType eEnemyType)
    {
        for (int i = 0; i < m_scrollList.Count; ++i)
        {
            TroopsItemData pItemData = m_scrollList.GetItem(i).gameObject.GetComponent<TroopsItemData>();
            if (pItemData.EnemyType == eEnemyType)
            {
                return pItemData;
            }
        }

        return null;
    }
    #endregion

    #region Replay
    /// <summary>
    /// Every item except ENEMY_NAE is enabled, all counts show 0, and the hero button is shown.
    /// </summary>
    public void FocusOnHero()
    {
        for (int i = 0; i < m_scrollList.Count; ++i)
        {
            TroopsItemData pItemData = m_scrollList.GetItem(i).gameObject.GetComponent<TroopsItemData>();
            pItemData.SetEnabled(pItemData.EnemyType != EnemyType.ENEMY_NAE);
            pItemData.UpdateInfo(0);
        }

        m_pHeroButtonData.gameObject.SetActive(true);
    }
    /// <summary>
    /// Only items of eEnemy stay enabled, every item receives iAmount, and the hero button is
    /// hidden.
    /// </summary>
    public void FocusOnUnit(EnemyType eEnemy, int iAmount)
    {
        for (int i = 0; i < m_scrollList.Count; ++i)
        {
            TroopsItemData pItemData = m_scrollList.GetItem(i).gameObject.GetComponent<TroopsItemData>();
            pItemData.SetEnabled(pItemData.EnemyType == eEnemy);
            pItemData.UpdateInfo(iAmount);
        }

        m_pHeroButtonData.gameObject.SetActive(false);
    }

    public void ShowAllAvailable()
    {
        // Counts are refreshed from the full army with hero spawning disabled before items are
        // re-enabled.
        UpdateTroopsInfo(GetArmyDataAll(), false);

        for (int i = 0; i < m_scrollList.Count; ++i)
        {
            TroopsItemData pItemData = m_scrollList.GetItem(i).gameObject.GetComponent<TroopsItemData>();
            // Items of type ENEMY_NONE keep their current enabled state.
            if (pItemData.EnemyType != EnemyType.ENEMY_NONE)
            {
                pItemData.SetEnabled(true);
            }
        }
    }
    #endregion
}
