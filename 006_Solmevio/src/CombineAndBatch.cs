/*
 * Caches its direct children in childs at Start, then statically batches everything under this
 * object each time a first touch begins.
 */
using UnityEngine;

public class CombineAndBatch : MonoBehaviour
{
    public Transform[] childs;
    public Transform Theparent;

    void Start()
    {
        childs =  new Transform[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
            childs[i] = transform.GetChild(i);
    }

    void Update()
    {
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
                StaticBatchingUtility.Combine(gameObject);
        }
    }
}
