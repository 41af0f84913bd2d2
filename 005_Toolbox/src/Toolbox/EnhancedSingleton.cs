/*
 * Gives each closed type T one shared instance, reached through Instance, which lazily finds an
 * existing one in the loaded scenes or creates a new GameObject to hold it. Awake lets the first
 * instance to wake claim the static slot and keeps its GameObject across scene loads, while later
 * duplicates remove their own component. OnApplicationQuit on the claimed instance sets a flag
 * that stops Instance from creating a replacement during shutdown.
 */
using UnityEngine;
using System.Collections;

namespace Toolbox
{

    /// <summary>
    /// This is a base class for every singleton in the project. For more
    /// information on how to use it, read the instructions here:
    /// http://wiki.unity3d.com/index.php/Singleton
    /// </summary>
    public class EnhancedSingleton<T> : EnhancedBehaviour
        where T : EnhancedBehaviour
    {
        /// <summary>
        /// Static fields exist once per closed generic type, so each T has its own instance, lock
        /// and quit flag.
        /// </summary>
        private static T m_pInstance = null;
        private static object m_pLock = new object();
        private static bool m_bApplicationIsQuitting = false;
        public static T Instance
        {
            get
            {
                string typeName = typeof(T).ToString();

                // The lock stops two threads from both finding nothing and each creating an
                // instance. Unity's == treats a destroyed instance as null, so after destruction
                // the next read searches again.
                lock (m_pLock)
                {
                    if (m_pInstance == null)
                    {
                        // Check if an instance already exists in the scene graph. 
                        T[] instances = FindObjectsOfType(typeof(T)) as T[];
                        // With duplicates, the first one found is used and returned straight away;
                        // which one that is depends on the search order.
                        if (instances.Length > 1)
                        {
                            Debug.LogWarning("[SINGLETON] Something went really wrong  - there should never be more than 1 singleton! Reopening the scene might fix it.");
                            m_pInstance = instances[0];
                            return m_pInstance;
                        }

                        if (instances.Length == 1)
                            m_pInstance = instances[0];

                        if (m_pInstance == null)
                        {
                            // Once the registered instance has received OnApplicationQuit, no new
                            // object is made and null is returned, so callers must handle null.
                            if (m_bApplicationIsQuitting) {
                                Debug.LogWarning("[SINGLETON] Instance '" + typeName +
                                    "' already destroyed on application quit." +
                                    " Won't create again - returning null."
                                );
                                return null;
                            }
                            // Nothing exists - we have to add a new
                            // singleton to the scene.
                            var singleton = new GameObject();
                            m_pInstance = singleton.AddComponent<T>();
                            m_pInstance.gameObject.name = "[SINGLETON] " + m_pInstance.gameObject.name;
                            // Don't let the singleton get destroyed when the
                            // scene is changed.
                            DontDestroyOnLoad(m_pInstance);

                            Debug.LogWarning("[SINGLETON] An instance of " + typeName +
                                " is needed in the scene, so '" + singleton +
                                "' was created with DontDestroyOnLoad."
                            );
                        }
                        else
                        {
                            Debug.LogWarning("[SINGLETON] Using instance already created: " +
                                m_pInstance.gameObject.name
                            );
                        }
                    }

                    return m_pInstance;
                }
            }
        }

        // Called when the script object is set up (after all GameObjects are initialized). 
        protected override void Awake()
        {
            // The first instance to wake claims the slot and is kept across scene loads. A later
            // one with a different instance ID destroys only this component, leaving its
            // GameObject and other components in place.
            if (m_pInstance == null) {
                m_pInstance = this as T;
                m_pInstance.gameObject.name = "[SINGLETON] " +m_pInstance.gameObject.name;
                DontDestroyOnLoad(m_pInstance.gameObject);
            } else {
                if (m_pInstance.GetInstanceID() != base.GetInstanceID()) {
                    Destroy(this);
                }
            }
        }

        protected override IEnumerator OnApplicationQuit()
        {
            if (m_pInstance != null)
            {
            // Only the registered instance sets the flag, so a duplicate quitting does not block
            // creation.
            if (m_pInstance.GetInstanceID() == base.GetInstanceID())
            {  m_bApplicationIsQuitting = true; }
            }   
            yield return null;
        }
    }

}
