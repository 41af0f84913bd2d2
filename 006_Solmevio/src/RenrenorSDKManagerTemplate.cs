using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class is the template for RenrenorSDKManagers.
/// If your class is derived from this one the SDK will be managed by RenrenorSDKManager an will follow RenrenorSDK rules
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class RenrenorSDKManagerTemplate<T> : SingletonComponent<T> where T : RenrenorSDKManagerTemplate<T>
{
    // This array contains the references for the MonoBehaviours that will provide the SDK functionality.
    [SerializeField]
    private MonoBehaviour[] m_MonoRefList;

    // This contains the final T types of the MonoBehaviour Array to avoid rebuilding the list over and over
    private List<T> m_pSDKList = new List<T>();

    /// <summary>
    /// This method fills the SDK's list with the MonoBeahviours from the editor
    /// </summary>
    protected virtual void Awake()
    {
        // Each serialized reference is cast to T, so an element of another type throws during
        // Awake. A null array leaves the list empty.
        if (m_MonoRefList != null) { foreach (MonoBehaviour pMono in m_MonoRefList) { m_pSDKList.Add((T)(object)pMono); } }
    }

    /// <summary>
    /// Returns the live list, not a copy, so callers that change it change the manager's list.
    /// </summary>
    protected List<T> GetComponents() { return m_pSDKList; }
}
