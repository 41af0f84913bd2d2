/*
 * While the left mouse button is held, raycasts from the mouse through the main camera. On the
 * press frame it spawns prefab 2 units above the hit point; on later held frames it moves target
 * to the hit point.
 */
using UnityEngine;

public class TesteNavMesh: MonoBehaviour
{
    public GameObject target;
    public GameObject prefab;

	// Use this for initialization
	void Start ()
    {
	}

	// Update is called once per frame
	void Update ()
    {
        if (Input.GetKey(KeyCode.Mouse0))
        {
            Ray ray = Camera.mainCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                // GetKeyDown is true only on the press frame, so a click spawns once and a hold
                // drags the target.
                if (Input.GetKeyDown(KeyCode.Mouse0))
                {
                    Spawn(hit.point);
                }
                else
                {
                    MoveTarget(hit.point);
                }
            }
        }
	}

    public void MoveTarget(Vector3 point)
    {
        target.transform.position = point;
    }

    public void Spawn(Vector3 point)
    {
        Instantiate(prefab, point + new Vector3(0.0f, 2.0f, 0.0f), Quaternion.identity);
    }
}
