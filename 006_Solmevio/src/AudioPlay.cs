using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioPlay : MonoBehaviour 
{
	
	// Use this for initialization
	void Start () 
	{
		// RequireComponent ensures an AudioSource exists, so the clip plays as soon as the object
		// starts.
		audio.Play();
	}
}
