using UnityEngine;

public class HUDFPS : MonoBehaviour {
	
	public float updateInterval = 0.5f;
	float accum=0; // FPS accumulated over the interval
	int frames=0; // Frames drawn over the interval
    float timeleft; // Left time for current interval
    public float FPS;



    void Start(){
		 // timeleft is set but not read by any code in this class.
		 timeleft = updateInterval;

         Destroy(guiText);
	}
}
