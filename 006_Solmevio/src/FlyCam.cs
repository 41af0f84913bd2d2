using UnityEngine;

/// <summary>
/// Flies forward at moveSpeed while turning toward WaypointCam.waypoints in order, looping to the
/// first after the last.
/// </summary>
public class FlyCam : MonoBehaviour
{
    public float rotateSpeed = 1.0f;
    public float moveSpeed = 10f;
    public float magnitudeMax = 10.0f;
    private int currentWaypoint = 0;

    // Update is called once per frame
    void Update()
    {
        // The static array is null until a WaypointCam has run Awake or drawn gizmos.
        if (WaypointCam.waypoints.Length > 0)
        {
            //Get a relative vector to the way point to compare with our velocity.
            Vector3 relativePoint = transform.InverseTransformPoint(new Vector3(WaypointCam.waypoints[currentWaypoint].position.x, WaypointCam.waypoints[currentWaypoint].position.y, WaypointCam.waypoints[currentWaypoint].position.z));

            //Get the direction vector towards the next way point
            Vector3 orientationVector = new Vector3(WaypointCam.waypoints[currentWaypoint].position.x, WaypointCam.waypoints[currentWaypoint].position.y, WaypointCam.waypoints[currentWaypoint].position.z);

            //This line is the key to smoothly rotating in the direction we are going
            //We then use Slerp to smoothly turn in that direction
            Quaternion rot = Quaternion.LookRotation(orientationVector - transform.position);
            // Turns a fraction of the way each frame, so the path curves instead of snapping.
            transform.rotation = Quaternion.Slerp(transform.rotation, rot, Time.deltaTime * rotateSpeed);

            //This line makes sure that we keep moving in the direction we are facing
            Vector3 forward = transform.TransformDirection(Vector3.forward);
            transform.position += forward * moveSpeed * Time.deltaTime;

            //We Arrived at the (next) waypoint
            if (relativePoint.magnitude < magnitudeMax)
            {
                // Reached once the waypoint is within magnitudeMax, measured in this camera's
                // local space before this frame's move.
                currentWaypoint++;
                if (currentWaypoint >= WaypointCam.waypoints.Length)
                {
                    currentWaypoint = 0;
                }
            }
        }
    }
}
