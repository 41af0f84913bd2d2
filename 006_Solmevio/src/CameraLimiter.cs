/*
 * Logs the name of each collider that enters or leaves this object's trigger.
 */
using UnityEngine;

public class CameraLimiter : MonoBehaviour
{
    public void OnTriggerEnter(Collider other)
    {
        Debug.Log("Hit: " + other.name); 
    }

    public void OnTriggerExit(Collider other)
    {
        Debug.Log("Out: " + other.name);
    }
}
