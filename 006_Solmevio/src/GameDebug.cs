/*
 * Draws a debug overlay with OnGUI: frames per second averaged over half-second windows, managed
 * memory refreshed every 51 frames, and the milliseconds from camera culling to end of rendering.
 * Update feeds the FPS and memory values, while the OnPreCull and OnPostRender callbacks feed the
 * frame time.
 */
using UnityEngine;
using xy;
using System;

public class GameDebug : MonoBehaviour {
    public  bool m_DisplayFPS = true;
    public  bool m_DisplayMemory  = false;
    public  bool m_DisplayFrameTime  = true;
#region FPS
    private float fUpdateInterval;
    private double dLastInterval;
    private float fFrames = 0;
    private double  dFps;
#endregion

#region MEMORY

    private int iMemoryCount = 0;
    private string sMemoryLog = string.Empty;

#endregion
    
    void Awake()
    {
        GameRestarter.AddDontDestroy(gameObject);
        
    }

	// Use this for initialization
	void Start () {
	    fUpdateInterval = 0.5f;
        dLastInterval = Time.realtimeSinceStartup;
        fFrames = 0;
                		
	}

    void OnGUI() {

        if (m_DisplayFPS)
        {
            GUILayout.Label("                                   " + dFps.ToString("f2"));
        }

        if (m_DisplayMemory)
        {
            GUILayout.Label("                                   " + sMemoryLog);
        }

        if (m_DisplayFrameTime)
        {
            GUILayout.Label("                                   " + m_Diff);
        }
        
        
    }
	
	// Update is called once per frame
	void Update () {
        if (m_DisplayFPS)
        {
            updateFPS();
        }

        if (m_DisplayMemory)
        {
            // Post-increment compares the old count, so with the counter reset to 0 the update
            // runs on every 51st frame; GC.GetTotalMemory(true) forces a collection before
            // measuring.
            if (iMemoryCount++ >= 50)
            {
                updateMemory();
                iMemoryCount = 0;
            }
        }

	

	}

#region FPS
    private void updateFPS()
    {
        fFrames += 1F;
        double dNow = Time.realtimeSinceStartup;
        if (dNow > dLastInterval + fUpdateInterval)
        {
            // Frames divided by elapsed seconds, e.g. 31 frames over 0.52 s gives about 59.6; the
            // frame count and window start then reset.
            dFps = fFrames / (dNow - dLastInterval);
            fFrames = 0;
            dLastInterval = dNow;
        }
    }
#endregion

#region MEMORY
    private void updateMemory()
    {
        long iMemory = GC.GetTotalMemory(true);
        // The {0:0,0} format adds group separators, e.g. 12345678 shows as 12,345,678 where commas
        // are the separator.
        sMemoryLog = "mem: " + String.Format("{0:0,0}", iMemory);
    }
#endregion


    DateTime m_dt;
    double m_Diff;
   void OnPreCull()
   {

       m_dt = DateTime.Now;
   }

   void OnPostRender()
   {
       // Milliseconds between the OnPreCull and OnPostRender callbacks, measured with wall-clock
       // DateTime.Now.
       m_Diff = DateTime.Now.Subtract(m_dt).TotalMilliseconds;
   }
}
