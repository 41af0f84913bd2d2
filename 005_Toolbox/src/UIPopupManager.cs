using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// UIPopup manager class.
/// Keeps track of UIPopups being shown and create and manage pools for each different UIPopup type.
/// This class is a singleton and, as the regular UIManager, it will instantiate itself on first use.
/// </summary>
public class UIPopupManager
{
    /// <summary>
    /// Delegate when we call popup after pop it from queue list.
    /// </summary>
    /// <param name="popup">The popup who we want to do something</param>
    public delegate void DelegateCommand(UIPopup popup);

    #region Consts
    /// Standard resource path for prefabs and props loading. Be sure to cover this path always.
    private const string RESOURCE_PATH = "Prefabs/Popup/";

    /// <summary>
    /// PoolManager pool that provides the modal shadow sprites.
    /// </summary>
    private const string SHADOWS_POOL_NAME = "ShadowPool";

    /// <summary>
    /// Z distance between stacked popups; each new popup sits this far on the -z side of the
    /// previous one.
    /// </summary>
    public const float INTERVAL_POSZ = 252f;

    /// <summary>
    /// A shadow sits this far on the +z side of its popup.
    /// </summary>
    public const float BACKGROUND_POSZ = 22f;
    #endregion

    /// <summary>
    /// Created lazily on first GetInstance; this is a plain object, not a scene component.
    /// </summary>
    private static UIPopupManager m_Instance;

    protected SpawnPool m_pBackgroundsPool;
    protected Transform m_pPanelParent;

    protected readonly List<UIPopup> m_lPopups = new List<UIPopup>();
    internal readonly List<PopupQueueItem> m_lQueuedPopups = new List<PopupQueueItem>();

    /// <summary>
    /// Static, so cached popups outlive ClearInstance unless RemovePopupsSingleton removed them.
    /// Holds one instance per popup type.
    /// </summary>
    private static readonly Dictionary<Type, UIPopup> m_dInstances = new Dictionary<Type, UIPopup>();

    //-------------------------METHODS------------------------
    public static UIPopupManager GetInstance()
    {
        if (!HasInstance())
        {
            m_Instance = new UIPopupManager();
        }

        return m_Instance;
    }

    public static bool HasInstance()
    {
        return m_Instance != null;
    }

    public static void ClearInstance()
    {
        RemovePopupsSingleton();
        m_Instance = null;
    }

    #region Static getters
    /// <summary>
    /// Gets a UIPopup based on its type.
    /// </summary>
    /// <param name="type">The type of the UIPopup.</param>
    /// <param name="bDontCreateInstance">If set to true do not instantiate the prefab in case the UIPopup is not instantiated.</param>
    /// <returns>
    /// The UIPopup instance or null if not found or instantiated.
    /// </returns>
    public static T GetPopup<T>(bool bDontCreateInstance = false) where T : UIPopup
    {
        UIPopup pObject = GetPopup(typeof(T), bDontCreateInstance);
        if (pObject != null && pObject is T)
        {
            return (T)pObject;
        }
        return null;
    }

    public static string GetPopupsDir()
    {
        return RESOURCE_PATH;
    }

    public static UIPopup GetPopup(Type type, bool bDontCreateInstance = false)
    {
        UIPopup result = null;
        if (type == null)
        {
            return null;
        }

        UIPopup pInstance;
        // A destroyed instance compares equal to null under Unity's check, so a new one is
        // instantiated.
        if (m_dInstances.TryGetValue(type, out pInstance) && (pInstance != null))
        {

        }
        else if (!bDontCreateInstance)
        {
            GameObject pPrefab = GetPopupPrefab(type);
            if (pPrefab != null)
            {
                var pNewInstance = (GameObject)UnityEngine.Object.Instantiate(pPrefab);
                pInstance = (UIPopup)pNewInstance.GetComponent(type);
                m_dInstances[type] = pInstance;
            }
        }
        // Only an exact type match is returned, so a component of a derived type found on the
        // prefab yields null.
        if (pInstance != null && pInstance.GetType() == type)
        {
            result = pInstance;
        }
        return result;
    }

    /// <summary>
    /// Gets the UIPopup prefab attached with the script associated with the type.
    /// </summary>
    /// <param name="type">The type of UIPopup.</param>
    /// <returns>
    /// A reference to the UIPopup prefab.
    /// </returns>
    public static GameObject GetPopupPrefab(Type type)
    {
        // The prefab must be named exactly after the type, e.g. "Prefabs/Popup/" plus the class
        // name.
        string sPath = GetPopupsDir() + type.Name;
        GameObject pPrefabObject = null;
        // Bundles take precedence; when a bundle instance exists but lacks the popup, Resources is
        // not tried.
        if (GameBundles.GetFirstInstance() != null)
        {
            pPrefabObject = (GameObject)GameBundles.GetFirstInstance().Load("Popups", type.Name, typeof(GameObject));
            if (pPrefabObject == null)
            {
                return null;
            }
        }
        else
        {
            pPrefabObject = (GameObject)UnityEngine.Resources.Load(sPath, typeof(GameObject));
            if (pPrefabObject==null)
            {
                return null;
            }
        }

        // A prefab without the component counts as not found.
        if (pPrefabObject.GetComponent(type) == null)
        {
            return null;
        }
        
        return pPrefabObject;
    }

    /// <summary>
    /// Close the UIPopup instantiated of <paramref name="type"/>.
    /// </summary>
    /// <param name="type">The UIPopup's type.</param>
    public static void ClosePopup(Type type)
    {
        UIPopup popup = GetPopup(type, true);
        if (popup != null)
        {
            popup.Close();
        }
    }

    /// <summary>
    /// Opens a UIPopup of type T, instantiating it if needed.
    /// </summary>
    /// <typeparam name="T">The type of the UIPopup.</typeparam>
    /// <returns>The UIPopup instance or null if it couldn't be loaded.</returns>
    public static T OpenPopup<T>() where T : UIPopup
    {
        var popup = GetPopup<T>();
        if (popup != null)
        {
            popup.Open();
            return popup;
        }
        return null;
    }

    /// <summary>
    /// Closes the UIPopup of type T if instantiated.
    /// </summary>
    /// <typeparam name="T">The type of the UIPopup.</typeparam>
    public static void ClosePopup<T>() where T : UIPopup
    {
        ClosePopup(typeof(T));
    }

    public static bool IsOpen<T>() where T : UIPopup
    {
        var popup = GetPopup<T>(true);
        if(popup != null && popup.IsOpen())
        {
            return true;
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Preload the specified instance of UIPopup.
    /// </summary>
    /// <typeparam name="T">The type of the UIPopup.</typeparam>
    public static void Preload<T>() where T : UIPopup
    {
        var popup = GetPopup<T>(true);
        if (popup == null)
        {
            popup = GetPopup<T>();
            // Toggling active runs Awake and the enable/disable callbacks now rather than at first
            // open.
            popup.gameObject.SetActive(true);
            popup.gameObject.SetActive(false);
        }
    }

    #region PopupRemoval
    /// <summary>
    /// Removes UIPopups from singleton container and its GameObjects.
    /// If there's any popup listed and not active it will remove it too.
    /// </summary>
    public static void RemovePopupsSingleton()
    {
        // the list is needed because the dictionary is modified while iterated and an exception is thrown
        var removeList = new List<Type>();
        bool bAnyRemoved = false;

        // Checks each popup, to separate those that are not needed anymore.
        foreach (var listedPopup in m_dInstances)
        {
            // Popups that are open or queued are kept.
            if (listedPopup.Value == null || (!listedPopup.Value.IsOpen() && !listedPopup.Value.IsQueued()))
            {
                removeList.Add(listedPopup.Key);
            }
        }

        // Remove them from singleton container
        for (int i = 0; i < removeList.Count; ++i)
        {
            UIPopup toRemove = m_dInstances[removeList[i]];
            if (toRemove != null && toRemove.gameObject != null)
            {
                // Destroy takes effect at the end of the frame, so the entry is already gone when
                // the popup's OnDestroy calls RemovePopup.
                UnityEngine.Object.Destroy(toRemove.gameObject);
            }
            if (m_dInstances.Remove(removeList[i]))
            {
                bAnyRemoved = true;
            }
        }

        // Do necessary post removal iterations
        if(bAnyRemoved)
        {
            ScheduleUnloadAsset();
        }
    }

    /// <summary>
    /// Removes the popup.
    /// There's no impediment to pass a null UIPopup, since it is a no-op.
    /// </summary>
    /// <param name="pPopup">P popup.</param>
    /// <param name="bForceRemove">If set to <c>true</c> B force remove.</param>
    public static bool RemovePopup(UIPopup pPopup, bool bForceRemove = false)
    {
        if(pPopup == null)
        {
            // A null popup counts as handled.
            return true;
        }

        bool bFoundAtLeastOne = true;
        bool bAnyRemoved = false;

        UIPopup pRegisteredPopup = null;
        // Only the registered instance of its type touches the dictionary; any other instance is
        // destroyed and reports false.
        if (m_dInstances.TryGetValue(pPopup.GetType(), out pRegisteredPopup) && pRegisteredPopup != null && object.ReferenceEquals(pRegisteredPopup, pPopup))
        {
            if (!bForceRemove)
            {
                // If we are supposed to keep it, nullify the current object so both UIPopup.OnDestroy and the dictionary don't interact.
                if (pPopup.IsOpen() || pPopup.IsQueued())
                {
                    // Unless forced, an open or queued popup keeps its dictionary entry, and the
                    // call reports false.
                    pRegisteredPopup = null;
                }
            }
        }
        else
        {
            pRegisteredPopup = null;
        }

        if (pPopup.gameObject != null)
        {
            UnityEngine.Object.Destroy(pPopup.gameObject);
        }

        if (pRegisteredPopup != null)
        {
            bAnyRemoved = m_dInstances.Remove(pRegisteredPopup.GetType());
            bFoundAtLeastOne = true;
        }
        else
        {
            bFoundAtLeastOne = false;
        }

        if (bAnyRemoved)
        {
            ScheduleUnloadAsset();
        }

        return bFoundAtLeastOne;
    }

    /// <summary>
    /// Removes the popup.
    /// <typeparam name="T">The type of the UIPopup.</typeparam>
    /// <param name="bForceRemove">if set to <c>true</c> [b force remove].</param>
    public static bool RemovePopup<T>(bool bForceRemove = false) where T : UIPopup
    {
        return RemovePopup(GetPopup<T>(true), bForceRemove);
    }

    private static void ScheduleUnloadAsset()
    {}

    private static void _UnloadUnusedAssets()
    {}
    #endregion PopupRemoval

    #region Player prefs methods
    public static UIPopup GetPopup(string sPopupName)
    {
        Type pPopupType = GetPopupType(sPopupName);
        return GetPopup(pPopupType);
    }

    public static void ClosePopup(string sPopupName)
    {
        Type pPopupType = GetPopupType(sPopupName);
        ClosePopup(pPopupType);
    }

    public static Type GetPopupType(string sPopupName)
    {
        // Names without an assembly are retried in Assembly-CSharp, where Unity compiles game
        // scripts.
        Type pPopupType = Type.GetType(sPopupName);
        if (pPopupType == null)
        {
            pPopupType = Type.GetType(sPopupName + ",Assembly-CSharp");
        }
        return pPopupType;
    }
    #endregion Player prefs methods

    #region Debug methods
    private static void Dump()
    {
        var sb = new System.Text.StringBuilder();
        int i = 0;
        foreach (KeyValuePair<Type, UIPopup> pair in m_dInstances)
        {
        }
    }
    #endregion
    #region Exposed methods
    public SpawnPool GetBackgroundsPool()
    {
        if (m_pBackgroundsPool == null)
        {
            m_pBackgroundsPool = PoolManager.Pools.GetPool<SpawnPool>(SHADOWS_POOL_NAME);
        }
        return m_pBackgroundsPool;
    }

    public Transform GetMainPanelParent()
    {
        if (m_pPanelParent == null)
        {
            m_pPanelParent = UIPanelManager.instance.transform;
        }
        return m_pPanelParent;
    }

    public void Clear()
    {
        ClearQueue();
        CloseAllPopups();
    }

    #region Popup queue methods
    /// <summary>
    /// Stacks the popup in front of the last one: after a popup at -252, the new one goes to -504.
    /// </summary>
    internal void ShowPopupMenu(UIPopup popup)
    {
        if (popup != null)
        {
            #region Position
            Vector3 vPosition = Vector3.zero;
            if (m_lPopups.Count > 0)
            {
                vPosition.z = m_lPopups[m_lPopups.Count - 1].transform.localPosition.z;
            }
            vPosition.z -= INTERVAL_POSZ;
            #endregion
            #region Put popup in the Main Panel
            Transform pTransform = popup.transform;
            pTransform.parent = GetMainPanelParent();
            pTransform.localPosition = vPosition;
            #endregion
            #region Shows popup
            // Held through the show animation; OnShow releases it, or the else branch below when
            // Show refuses.
            UIManager.instance.LockInput();
            if (popup.Show())
            {
                #region Shadow
                if (popup.m_bModal)
                {
                    AutoSpriteControlBase pShadow = null;
                    if (GetBackgroundsPool() != null)
                    {
                        pShadow = GetBackgroundsPool().Spawn<AutoSpriteControlBase>();
                    }
                    else
                    {
                        Debug.LogWarning("BackgroundsPool is not available");
                    }
                    // The shadow goes 22 behind its popup, e.g. popup at -504, shadow at -482.
                    vPosition.z += BACKGROUND_POSZ;
                    if (pShadow != null)
                    {
                        pShadow.transform.parent = GetMainPanelParent();
                        pShadow.transform.localPosition = vPosition;
                        pShadow.SetColor(popup.GetShadowColor());
                        // Fades from fully transparent to the popup's shadow color.
                        ShadowFadeInEffect(pShadow, popup.GetShadowColor(), popup.GetShadowDuration());
                        popup.m_pShadow = pShadow;
                    }
                    // The shadow delegate is only added when a shadow exists.
                    if (popup.m_bShadowReceiveInput)
                    {
                        popup.AddShadowDelegate();
                    }

                }
                #endregion
                #region Add popup to list and draw rest of the list
                m_lPopups.Add(popup);
                float fCameraDistance = UIManager.instance.rayCamera.transform.position.z - popup.transform.position.z;
                // When the new popup comes within 252 of the ray camera, every popup and shadow
                // shifts +252, keeping spacing but moving the stack away from the camera.
                if (Math.Abs(fCameraDistance) <= INTERVAL_POSZ)
                {
                    for (int i = 0; i < m_lPopups.Count; ++i)
                    {
                        UIPopup pItem = m_lPopups[i];
                        Transform pPopupTransform = pItem.transform;
						
                        vPosition = pPopupTransform.localPosition;
                        vPosition.z += INTERVAL_POSZ;
                        pPopupTransform.transform.localPosition = vPosition;
						
                        if (pItem.m_pShadow != null)
                        {
                            vPosition = pItem.m_pShadow.GetTransform().localPosition;
                            vPosition.z += INTERVAL_POSZ;
                            pItem.m_pShadow.GetTransform().localPosition = vPosition;
                        }
                    }
                }
                #endregion
            }
            else
            {
                UIManager.instance.UnlockInput();
            }
            #endregion
        }
    }

    internal bool ClosePopup(UIPopup popup)
    {
        if (UIManager.HasInstance())
        {
            // Held until OnHide after the hide animation, or released below when Hide refuses.
            UIManager.instance.LockInput();
        }
        if (popup && popup.Hide())
        {
            if (popup.m_bShadowReceiveInput)
            {
                popup.RemoveShadowDelegate();
            }
            // Removed at once, so the next popup becomes current while this one still animates
            // out.
            m_lPopups.Remove(popup);
            return true;
        }
        if (UIManager.HasInstance())
        {
            UIManager.instance.UnlockInput();
        }
        return false;
    }

    public bool CloseCurrentPopup()
    {
        return this.ClosePopup(GetCurrentPopup());
    }

    public bool CloseAllPopups()
    {
        bool bAny = false;
        // Runs backwards because each Close removes the entry from m_lPopups.
        for (int i = m_lPopups.Count - 1; i >= 0; --i)
        {
            UIPopup popup = m_lPopups[i];
            if (popup != null)
            {
                var bClosed = popup.Close();
                if (!bAny && bClosed)
                {
                    bAny = true;
                }
            }
        }
        return bAny;
    }

    /// <summary>
    /// The last list entry is the top popup; BringToFront swaps entries to keep this true.
    /// </summary>
    public UIPopup GetCurrentPopup()
    {
        int iCount = m_lPopups.Count;
        if (iCount > 0)
        {
            return m_lPopups[iCount - 1];
        }
        return null;
    }

    public IList<UIPopup> GetOpenPopups()
    {
        return m_lPopups.AsReadOnly();
    }

    internal void OnPopupSleep()
    {
        CheckQueue();
    }

    protected void ShadowFadeInEffect(AutoSpriteControlBase pShadow, Color cFinalColor, float fDuration)
    {
        FadeSpriteAlpha.Do(pShadow, EZAnimation.ANIM_MODE.FromTo, new Color(0f, 0f, 0f, 0f), cFinalColor,
            new EZAnimation.Interpolator(EZAnimation.linear), fDuration);
    }

    /// <summary>
    /// Moves the popup one step forward by swapping z with the nearest popup in front, e.g. popup
    /// at -252 and neighbour at -504 trade places. Each shadow moves by the same delta: 252, in
    /// opposite directions.
    /// </summary>
    internal void BringToFront(UIPopup pPopup)
    {
        if (pPopup == null)
        {
            return;
        }
        if (!pPopup.IsOpen())
        {
            return;
        }

		Transform pPopupTransform = pPopup.transform;
        UIPopup pNextPopup = null;
        Transform pNextTransform = null;
        int iOwnIndex = -1, iNextPopup = -1;
        //Find the popup with the lowest z that is superior to the one we are bringing to front
        for (int i = 0; i < m_lPopups.Count; ++i)
        {
            UIPopup pItem = m_lPopups[i];
            if(pItem==null)
            {
                continue;
            }
            if (pItem == pPopup)
            {
                iOwnIndex = i;
                continue;
            }
            Transform pItemTransform = pItem.transform;
            if (pItemTransform.localPosition.z < pPopupTransform.localPosition.z)
            {
                if (pNextTransform == null || pItemTransform.localPosition.z > pNextTransform.localPosition.z)
                {
                    pNextPopup = pItem;
                    pNextTransform = pItemTransform;
                    iNextPopup = i;
                }
            }
        }

        if (pNextPopup != null)
        {
            float fTemp = pPopupTransform.localPosition.z;
            Vector3 vNewPosition = pPopupTransform.localPosition;
            vNewPosition.z = pNextTransform.localPosition.z;
            pPopupTransform.localPosition = vNewPosition;
            vNewPosition = pNextTransform.localPosition;
            vNewPosition.z = fTemp;
            pNextTransform.localPosition = vNewPosition;
            fTemp = pPopupTransform.localPosition.z - fTemp;

            if (pPopup.GetShadow() != null)
            {
                pPopup.GetShadow().transform.Translate(0f, 0f, fTemp);
            }
            if (pNextPopup.GetShadow() != null)
            {
                pNextPopup.GetShadow().transform.Translate(0f, 0f, -fTemp);
            }

            // The list entries are swapped too, so list order keeps matching z order.
            m_lPopups[iOwnIndex] = pNextPopup;
            m_lPopups[iNextPopup] = pPopup;
        }
    }
    #endregion
    #endregion
    #region Queue methods
    /// <summary>
    /// Check if we need to show a queued popup.
    /// </summary>
    protected void CheckQueue()
    {
        // Queued popups appear only when no popup is open.
        if (m_lPopups.Count <= 0 && m_lQueuedPopups.Count > 0)
        {
            int iLast = m_lQueuedPopups.Count - 1;
            // sort and get the highest priority object
            m_lQueuedPopups.Sort();
            PopupQueueItem item = m_lQueuedPopups[iLast];
            m_lQueuedPopups.RemoveAt(iLast);
            if (item.m_popup != null)
            {
                if (item.m_popup.MayShowQueue())
                {
                    // Cleared first so the popup no longer counts as queued when it opens.
                    item.m_popup.m_pQueueItem = null;
                    item.Show();
                }
                else
                {
                    // Cancel this item. There's no need to do OnPopupSleep here, since CheckQueue is being called from OnPopupSleep.
                    item.Clear();
                    OnPopupSleep();
                }
            }
            else
            {
                // Cancel this request. The popup was null somewhere along the line.
                OnPopupSleep();
            }
        }
    }

    internal void QueuePopup(UIPopup popup, DelegateCommand delegateOnCall, int iPriority)
    {
        if (popup == null)
        {
            return;
        }
        if (popup.IsQueued() || popup.IsOpen())
        {
            return;
        }

        PopupQueueItem item = new PopupQueueItem(popup, delegateOnCall, iPriority);

        // With nothing open or waiting, the popup shows at once; a vetoed popup is dropped, not
        // queued.
        if (IsFreePopup())
        {
            if (popup.MayShowQueue())
            {
                item.Show();
            }
        }
        else
        {
            // to prevent popup from destroying due to schedule time
            popup.CancelRemoveSchedule();

            popup.m_pQueueItem = item;
            m_lQueuedPopups.Add(item);
        }
    }

    internal void UnqueuePopup(PopupQueueItem popupQueueItem)
    {
        if (popupQueueItem == null)
        {
            return;
        }

        popupQueueItem.m_popup.m_pQueueItem = null;
        m_lQueuedPopups.Remove(popupQueueItem);
    }

    public void ClearQueue()
    {
        for (int i = 0; i < m_lQueuedPopups.Count; ++i)
        {
            m_lQueuedPopups[i].Clear();
        }
        m_lQueuedPopups.Clear();
    }

    public bool IsFreePopup()
    {
        return m_lPopups.Count <= 0 && m_lQueuedPopups.Count == 0;
    }

    public bool HasQueuePopup()
    {
        return m_lQueuedPopups.Count > 0;
    }
    #endregion
}
