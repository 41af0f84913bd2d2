/*
 * Keeps one persistent manager that queues achievements and displays them one at a time.
 * QueueAchievement appends to the queue and starts the _CheckShowAchievement coroutine if it is
 * not already running. The coroutine waits until the management menu or battle HUD is active and
 * no level is loading. It then spawns a pooled AchievementUnlockItem, polls IsDone, and removes
 * the shown entry. Clearing or pausing stops the coroutine, empties the queue and despawns every
 * pooled item.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

internal class AchievementUnlockManager : MonoBehaviour
{
    [SerializeField]
    SpawnPool m_pUnlockItemPools;

    List<Achievement> m_vAchievesToShow = null;

    AchievementUnlockItem pShowingAchievement = null;

    /// <summary>
    /// Static, so a later scene's copy sees that a manager already exists and destroys itself in
    /// Start.
    /// </summary>
    private static bool m_bCreated = false;

    private bool bRunning = false;

    private bool m_bAnimate = false;
    
    static AchievementUnlockManager m_pInstance;
    public static AchievementUnlockManager Instance
    {
        get
        {
            if (m_pInstance == null)
            {
                m_pInstance = FindObjectOfType(typeof(AchievementUnlockManager)) as AchievementUnlockManager;
            }
            return m_pInstance;
        }
    }

    void Start()
    {
        // A duplicate is destroyed, and only the survivor creates the queue list. QueueAchievement
        // therefore needs Start to have run first.
        if (m_bCreated || (m_pInstance != null && m_pInstance != this))
        {
            Destroy(gameObject);
        }
        else
        {
            m_bCreated = true;
            DontDestroyOnLoad(gameObject);
            m_vAchievesToShow = new List<Achievement>();
            m_pInstance = this;
        }
    }

    public static void Clear()
    {
        if (Instance != null)
        {
            Instance.ClearAchievements();
            Instance.m_bAnimate = false;
        }
    }

    void OnDestroy()
    {
        // The static flag is reset only when no other manager is still found, so a destroyed
        // duplicate does not clear it.
        if (FindObjectOfType(typeof(AchievementUnlockManager)) as AchievementUnlockManager == null)
        {
            m_bCreated = false;
        }
        m_pUnlockItemPools = null;
        m_vAchievesToShow = null;
        pShowingAchievement = null;
    }

    public void QueueAchievement(Achievement pAchieve)
    {
        m_vAchievesToShow.Add(pAchieve);
        if (!bRunning)
        {
            bRunning = true;
            // Started by name so that StopAnims can stop it with StopCoroutine by the same name.
            StartCoroutine("_CheckShowAchievement");
        }
    }

    public void StopAnims()
    {
        bRunning = false;
        // The queue is kept, so the next QueueAchievement restarts from its head.
        StopCoroutine("_CheckShowAchievement");
    }

    IEnumerator _CheckShowAchievement()
    {
        yield return null;

        // When neither panel is shown, this loop retries once per frame through the yield below,
        // without removing anything.
        while (m_vAchievesToShow.Count > 0)
        {
            ManagementMenu pManagement = PanelControllerBase.GetPanel<ManagementMenu>();
            BattleHudController pBattleHud = PanelControllerBase.GetPanel<BattleHudController>();

            yield return null;

            bool bShow = false;
            if (pManagement != null && pManagement.gameObject.activeInHierarchy && !GameModeChanger.GetInstance().IsLoadingLevel())
            {
                bShow = true;
            }

            if (pBattleHud != null && pBattleHud.gameObject.activeInHierarchy && !GameModeChanger.GetInstance().IsLoadingLevel())
            {
                bShow = true;
            }

            if (bShow)
            {
                Achievement pAchieve = m_vAchievesToShow[0];
                // A null entry is removed without spawning an item.
                if (pAchieve != null)
                {
                    GameObject pItemGameObject = this.m_pUnlockItemPools.Spawn(Vector3.zero).gameObject;
                    AchievementUnlockItem pItem = pItemGameObject.GetComponent<AchievementUnlockItem>();

                    // NameTextId must parse as an int to look up the localized name. The item
                    // appears at (0, 80, 10) with no delay.
                    pItem.Show(0.0f, "Textures/GUI/AchievementsGroups/" + pAchieve.Image, Lokaki.GetText(int.Parse(pAchieve.NameTextId)), new Vector3(0.0f, 80.0f, 10.0f));
                    pItem.SetGroupType(pAchieve.Group);

                    // Checks every 0.1 seconds, so the next achievement starts only after this
                    // item's fade-out or an application pause.
                    while (!pItem.IsDone())
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                }

                m_vAchievesToShow.RemoveAt(0);
            }
        }

        bRunning = false;
    }

    public void ClearAchievements()
    {
        StopAllCoroutines();
        bRunning = false;

        if (m_vAchievesToShow != null)
            m_vAchievesToShow.Clear();

        // Also removes an item that is still animating.
        m_pUnlockItemPools.DespawnAll();
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            ClearAchievements();
        }
    }

    public void SetHasToAnimate(bool bAnim)
    {
        m_bAnimate = bAnim;
    }

    public bool HasToShowAnim()
    {
        return m_bAnimate;
    }
}
