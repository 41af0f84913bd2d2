/*
 * Fills a static array, shared with readers such as FlyCam, with the Transforms of this object and
 * all its children. It also draws each one as a pair of spheres in the editor.
 */
using UnityEngine;

public class WaypointCam : MonoBehaviour
{
    //We use the child transforms as an array of waypoints
    public static Transform[] waypoints;
    public Color WaypointsColor = new Color(1.0F, 0.0F, 0.0F, 1.0F);
    public bool draw = true;

    void Awake()
    {
        waypoints = gameObject.GetComponentsInChildren<Transform>();
    }

    void OnDrawGizmos()
    {
        if (draw)
        {
            // The array is refilled on every gizmo draw, and this overwrites the shared static
            // array.
            waypoints = gameObject.GetComponentsInChildren<Transform>();
            foreach (Transform pos in waypoints)
            {
                Gizmos.color = WaypointsColor;
                Gizmos.DrawSphere(pos.position, 1);
                Gizmos.color = WaypointsColor;
                Gizmos.DrawWireSphere(pos.position, 6);
            }
        }
    }
}
