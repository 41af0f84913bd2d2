/*
 * Stretches this object's X scale by the camera aspect over CommonDefs.SCREEN_MAIN_RATIO once,
 * then removes the component.
 */
using UnityEngine;

public class ResizeCamera : MonoBehaviour
{
    protected void Start()
    {
        Camera PCamera = gameObject.GetComponent<Camera>();

        if (PCamera == null)
        {
            PCamera = Camera.main;
        }

        if (PCamera == null)
        {
            Debug.LogWarning("couldnt find any camera.!");
            return;
        }

        var fCurrentRatio = PCamera.aspect;
    
        // Y and Z are copied from the camera's transform, not this object's.
        var vScale = PCamera.transform.localScale;

        vScale.x = fCurrentRatio / CommonDefs.SCREEN_MAIN_RATIO;

        gameObject.transform.localScale = vScale;

        Destroy(this);
    }
}
