/*
 * Pool of power-up GameObjects built from one prefab loaded from Resources. Initialize creates a
 * root object and a stock of inactive copies. GetAnInstance pops an idle copy, or makes a new one
 * when none is left, and tracks it as active. ReturnInstance checks that the object came from this
 * pool, deactivates it and pushes it back. Clear destroys the root, and with it every instance
 * parented under it, then empties both collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PowerUpDrop{
    public class Pool : Dorvenex.IPool<GameObject>{
        // Methods
        public void Initialize(int initialSize = 5) {
            if(m_Initialized) {
                throw new System.Exception("Pool already initilized!");
            }
            if(initialSize < 0) {
                throw new System.Exception("Initial size must be non-negative.");
            }
            m_InitialSize = initialSize;
            m_Prefab = Resources.Load<GameObject>("Prefabs/Item/model_PowerUp") as GameObject;
            m_Prefab.gameObject.name = "PowerUpDrop-Prefab";

            // Parent for every instance, placed at the origin.
            m_RootGameObject = new GameObject("GameObjectPool");
            m_RootGameObject.transform.position = new Vector3(0, 0, 0);
            m_RootGameObject.transform.rotation = Quaternion.identity;

            // Renaming and deactivating act on the loaded prefab itself, so every copy starts
            // inactive.
            m_Prefab.gameObject.SetActive(false);

            this.InitializeDataStructures();

            for(int i = 0; i < m_InitialSize; ++i) {
                m_NotActiveObjects.Push(this.MakeInstance());
            }
            m_IsInitialized = true;
        }

        public IEnumerator GarbageCollector() {
            yield break;
        }

        public GameObject GetAnInstance() {
            if(!m_IsInitialized) {
                throw new System.Exception(string.Format("Pool has not been initialized: {0}", m_RootGameObject.name));
            }
            // Verify if we have an available object over there
            GameObject gameObject = null;
            if(m_NotActiveObjects.Count > 0) {
                gameObject = m_NotActiveObjects.Pop();
            } else {
                gameObject = this.MakeInstance();
            }
            gameObject.SetActive(true);
            // Keyed by the object itself so ReturnInstance can check membership; the value repeats
            // the key.
            m_ActiveObjects.Add(gameObject, gameObject);
            return gameObject;
        }

        public void Clear() {
            m_InitialSize = 0;
            GameObject.Destroy(m_RootGameObject);
            m_ActiveObjects.Clear();
            m_NotActiveObjects.Clear();
            m_IsInitialized = false;
        }

        public void ReturnInstance(GameObject instance) {
            if(instance == null) {
                throw new System.Exception("Instance cannot be null.");
            }
            GameObject gameObject;
            if(m_ActiveObjects.TryGetValue(instance, out gameObject)) {
                m_ActiveObjects.Remove(instance);
                // When the idle stack holds m_InitialSize objects, the size doubles and the stack
                // is rebuilt. With size 5 and five idle objects, the next return raises it to 10.
                // The rebuild pops into a new stack, which reverses the idle order.
                if(m_NotActiveObjects.Count == m_InitialSize) {
                    m_InitialSize *= 2;
                    Stack<GameObject> newStack = new Stack<GameObject>(m_InitialSize);
                    int size = m_NotActiveObjects.Count;
                    for(int i = 0; i < size; ++i) {
                        newStack.Push(m_NotActiveObjects.Pop());
                    }
                    m_NotActiveObjects = newStack;
                }
                instance.SetActive(false);
                m_NotActiveObjects.Push(instance);
            } else {
                // Objects not handed out by GetAnInstance, or returned a second time, are rejected
                // here.
                throw new System.Exception("This instance does not belong to this pool.");
            }
        }

        // Properties
        public GameObject RootGameObject { get { return m_RootGameObject; } }
        public bool IsInitialized { get { return m_IsInitialized; } }

        // ----- Private fields -----
        private Stack<GameObject> 								m_NotActiveObjects;
        private Dictionary<GameObject, GameObject> 				m_ActiveObjects;
        private GameObject 										m_RootGameObject;
        private GameObject										m_Prefab;
        private int												m_InitialSize;
        private bool											m_IsInitialized;
        private bool											m_Initialized;

        // ----- Private methods -----
        private GameObject MakeInstance() {
            GameObject instance = MonoBehaviour.Instantiate(m_Prefab) as GameObject;
            // Parented under the root so Clear destroys it along with the root.
            instance.transform.parent = m_RootGameObject.transform;
            instance.SetActive(false);
            return instance;
        }

        private void InitializeDataStructures() {
            // Existing collections are kept and reused.
            if(m_NotActiveObjects == null) {
                m_NotActiveObjects = new Stack<GameObject>();
            }
            if(m_ActiveObjects == null) {
                m_ActiveObjects = new Dictionary<GameObject, GameObject>();
            }
        }
    }
}
