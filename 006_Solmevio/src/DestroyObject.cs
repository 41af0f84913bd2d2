/*
 * Destroys its GameObject m_destroyDelay seconds after Start, one second by default.
 */
using UnityEngine;

public class DestroyObject : MonoBehaviour {
    public float m_destroyDelay = 1.0f;	
	// Use this for initialization
	void Start () {
        Invoke("DestroyGameObject", m_destroyDelay);
	}


    public void DestroyGameObject()
    {
        Destroy(gameObject);
    }
}
