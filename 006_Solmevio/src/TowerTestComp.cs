/*
 * Loops a cannon animation with Invoke. The cannon turns by a random 20 to 99 degrees about z over
 * 1 s, then scales to 1.2 for 0.1 s and scales back for 0.1 s. It then waits before turning again.
 * Invoke names these methods by string, so renaming them breaks the loop.
 */
using UnityEngine;

public class TowerTestComp : MonoBehaviour
{
    private const float SHOOT_TIME = 0.1f;

    public GameObject m_CannonObj;
    private Transform m_pTransform;

    // Use this for initialization
    private void Start()
    {
        m_pTransform = transform;
        SetRandonOrientation();
        Application.targetFrameRate = 60;
    }

    public void SetRandonOrientation()
    {
        iTween.RotateAdd(m_CannonObj, new Vector3(0.0f, 0.0f, Random.Range(20, 100)), 1);
        Invoke("Shoot", 1.0f);
    }

    public void Shoot()
    {
        iTween.ScaleTo(m_CannonObj, new Vector3(1.2f, 1.2f, 1.0f), TowerTestComp.SHOOT_TIME);
        Invoke("Shoot2", TowerTestComp.SHOOT_TIME);
    }

    public void Shoot2()
    {
        iTween.ScaleTo(m_CannonObj, new Vector3(1.0f, 1.0f, 1.0f), TowerTestComp.SHOOT_TIME);
        // Integer Random.Range excludes its maximum, so the delay is 1 or 2 s.
        Invoke("SetRandonOrientation", Random.Range(1, 3)); //random
    }
}
