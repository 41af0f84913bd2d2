using UnityEngine;

/// <summary>
/// Empty behaviour; attaching it adds no logic.
/// </summary>
public class RagdollController : MonoBehaviour
{

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
