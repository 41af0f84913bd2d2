/*
 * Lets code outside MonoBehaviours start coroutines through one shared instance: the first
 * instance enabled becomes the static instance, and any other instance enabled later destroys its
 * own GameObject.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PowerUpDrop {
    public class CoroutineManager : MonoBehaviour {
        private static CoroutineManager m_Instance;

        private void OnEnable() {
            if (m_Instance == null) {
                m_Instance = this;
            }
            else if (this != m_Instance) {
                Destroy(this.gameObject);
            }
        }

        public void LaunchNotManageCoroutine(IEnumerator i) {
            StartCoroutine(i);
        }

        /// <summary>
        /// An instance must already have been enabled, because this goes straight through
        /// m_Instance.
        /// </summary>
        public static void StartNotManageCoroutine(IEnumerator i) {
            m_Instance.LaunchNotManageCoroutine(i);
        }

        public static CoroutineManager GetInstance {
            get {
                return m_Instance;
            }
        }
    }
}
