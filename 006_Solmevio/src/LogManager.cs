/*
 * Shows one on-screen message at a time from a queue and removes each message after its own
 * display time. Start must run before AddMessage, Update or OnGUI, because it creates the lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class LogManager : MonoBehaviour {

    public static LogManager instance;
	private Rect logManagerRect;

	List<string> logMessages;
	List<float> logMessageDisplayTime;
	
	float messageTime;
	
	
	// Use this for initialization
	void Start ()
    {
        instance = this;
		logMessages = new List<string>();
		logMessageDisplayTime = new List<float>();
	}
    
    public static void ClearInstance()
    {
        instance = null;
    }
	
	// Update is called once per frame
	void Update ()
    {
		if(logMessages.Count > 0)
		{
			// messageTime counts only for the head message and restarts at 0 for the next one.
			if(messageTime > logMessageDisplayTime[0])
			{
				logMessages.RemoveAt(0);	
				logMessageDisplayTime.RemoveAt(0);
				messageTime = 0;
			}
			else
			{
				messageTime += Time.deltaTime;
			}
		}
	}
	
	#region Public Mathods
	
	
	public void AddMessage(string message, float time)
	{
		if(!logMessages.Contains(message))
		{
			// A duplicate of a queued text is ignored, and a negative time becomes 1 second.
			if(time < 0)
				time = 1.0f;
			
			logMessages.Add(message);
			logMessageDisplayTime.Add(time);
		}
		
	}
	
	
	#endregion
	
	void OnGUI()
	{
		// Draws a centred box of half the screen width and 30% of its height, so on 1920 by 1080
		// it sits at x 480, y 378 and measures 960 by 324.
		logManagerRect = new Rect(Screen.width/2- Screen.width*0.25f,Screen.height/2-Screen.height*0.15f,Screen.width*0.5f,Screen.height*0.3f);
		
		
		if(logMessages.Count > 0)
		{
			GUILayout.BeginArea(logManagerRect);
			GUILayout.Box(""+logMessages[0]);
			GUILayout.EndArea();
		}
	}
}
