using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class UnitySound
{
	public string clipName;
	public AudioClip clip;
}

/// <summary>
/// Plays named clips on child objects it creates and keeps each source paired by index with its
/// clip name, so both lists must change together.
/// </summary>
public class AudioManager : MonoBehaviour 
{	
	
	/// <summary>
	/// Sounds which will be used
	/// </summary>
	public List<UnitySound> unitySounds;
	private List<AudioSource> createdSoundsSource;
	private List<string> createdSoundsClipsName;
	
	// Use this for initialization
	void Start ()
	{
		createdSoundsSource = new List<AudioSource>();
		createdSoundsClipsName = new List<string>();
   	}


	/// <summary>
	/// Every entry whose name matches starts its own source, so duplicate names in unitySounds play
	/// more than once; an unknown name plays nothing.
	/// </summary>
	public void PlaySound(string soundName, bool loop, float volume, float pitch, Vector3 soundPosition)
	{
		foreach(UnitySound unitySound in unitySounds)
		{
			if(unitySound.clipName.Equals(soundName))
			{
				// create a new gameobject to add the audio source to, and set its position to the sound position
					GameObject newSoundPlayer = new GameObject(soundName + "FX");
					newSoundPlayer.transform.position = soundPosition;
				
				// make this new gameobject a child of the gameobject that spawned it
					newSoundPlayer.transform.parent = transform;
					
				// add the audiosource component
					AudioSource newSoundAudioSource = (AudioSource)newSoundPlayer.AddComponent<AudioSource>();
				
				// add the clip to the audiosource
					newSoundAudioSource.clip = unitySound.clip;
				
				// additional setup: loop, volume and pitch
					newSoundAudioSource.loop = loop;
					newSoundAudioSource.volume = volume;
					newSoundAudioSource.pitch = pitch;
				
				// start playing sound effect
					newSoundAudioSource.Play();
				
				// if it doesn't loop, invoke a method to delete it after the clip is finished playing
					if (!loop)
						Invoke("ClearAudioSources", unitySound.clip.length);
				
				// add this audiosource to the created audio sources list
					createdSoundsSource.Add(newSoundAudioSource);
					createdSoundsClipsName.Add(soundName);
				
			}
		}
	}
	
	/// <summary>
	/// Stops every source made for this name, destroys its object and removes it from the lists.
	/// </summary>
	public void StopSound(string sName)
	{
		for(int i = 0; i < createdSoundsSource.Count; i++)
		{
			if(createdSoundsClipsName[i].Equals(sName))
			{
				AudioSource audioToStop = createdSoundsSource[i];
				
				audioToStop.Stop();
				Destroy(audioToStop.gameObject);
				createdSoundsSource.RemoveAt(i);
				createdSoundsClipsName.RemoveAt(i);
				i--;
			}
			
		}
	}
	
	
	public void ClearAudioSources()
	{
        // for all the created audio sources
        for (int index = 0; index < createdSoundsSource.Count; index++)
        {
			// check if it is not playing and if it is not a looped audio source
            if (!createdSoundsSource[index].loop && !createdSoundsSource[index].isPlaying)
            {
				// destroy the audio source
               	Destroy(createdSoundsSource[index].gameObject);
				
				// remove the audio source from the lists
               	createdSoundsSource.RemoveAt(index);
               	// After RemoveAt the loop index still advances, so the entry that moved into this
               	// slot is skipped until the next sweep.
               	createdSoundsClipsName.RemoveAt(index);
            }
        }
    }
}
