/*
 * Each frame sends this object's NavMeshAgent toward the object named TARGET found at Start, and
 * does nothing while that target is missing or destroyed.
 */
using UnityEngine;

public class TestNavMeshAgent : MonoBehaviour {

	private Transform target;
	private NavMeshAgent agent;

	void Start () 
	{
		target = GameObject.Find ("TARGET").transform;
		agent = gameObject.GetComponent<NavMeshAgent> ();
	}
	
	void Update () 
	{
		if(target)
		{
			agent.SetDestination(target.position);
		}
	}
}
