/*
 * Turns this object every frame to face the main camera transform that GameWorld returned at
 * Start.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour {
    private Transform          m_transform;
    private Transform          m_camera;

    private void Start()
    {        
        m_transform     = transform;    
        m_camera        =GameWorld.GetInstance().GetMainCamera().GetTransform();
    }

    private void Update()
    {
        m_transform.LookAt(m_camera);
    }
}
