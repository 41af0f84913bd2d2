/*
 * Draws an OnGUI debug panel in one column. The first button expands or collapses it, and once
 * expanded there are buttons for starting the tutorial, showing the FPS, and choosing each quality
 * level. Button positions come from a Rect grid built in Awake from the screen resolution.
 */
using UnityEngine;

public class GameDebugUI : MonoBehaviour
{
    Rect[,] Rects;
    int BUTTON_WIDTH    = 150;
    int BUTTON_HEIGHT   = 50 ;
    
    public int  WIDTH_MAX     =  8;
    public int  HEIGHT_MAX    =  10;
    
    bool m_bShowUI = false;


    // Use this for initialization
    void Awake ()
    {
        // The screen is split into WIDTH_MAX columns and HEIGHT_MAX rows; a width of 1920 with 8
        // columns gives buttons 240 wide.
        BUTTON_WIDTH  = (Screen.currentResolution.width) / (int)WIDTH_MAX; 
        BUTTON_HEIGHT = (Screen.currentResolution.height) / (int)HEIGHT_MAX;


        Rects = new Rect[BUTTON_WIDTH,BUTTON_HEIGHT];
        for (int iii = 0;iii < BUTTON_WIDTH;++iii)
        {
            for (int jjj = 0;jjj < BUTTON_HEIGHT;++jjj)
            {
                // The first index sets y and the second sets x, so Rects[Cnt,0] puts each button
                // at x = 0 and y = Cnt * BUTTON_HEIGHT, stacking them down the left edge.
                Rects[iii,jjj] = new Rect(jjj*BUTTON_WIDTH,iii*BUTTON_HEIGHT,BUTTON_WIDTH,BUTTON_HEIGHT);
            }
        }
        
    }

    void OnGUI ()
    {
        int Cnt = 0;//column 
            
        // The post-increment moves Cnt to the next row after each button is placed.
        if(GUI.Button(Rects[Cnt++,0], m_bShowUI ? "<<<" : ">>>"))
        {
            m_bShowUI = !m_bShowUI;
        }

        if (!m_bShowUI)
            return;

        if (GUI.Button(Rects[Cnt++,0], "Start Tutorial"))
        {
            TutorialBattle.Initialize(true, true);
        }

        if (GUI.Button(Rects[Cnt++,0], "FPS"))
        {
            DebugActivator dbg = SingletonClass<DebugActivator>.GetInstance();
            dbg.ShowFPS(null);
        }

        for (int iii = 0;iii < RenrenorQualitySettings.QualityAmount;++iii)
        {
            // A star marks the quality level that is currently active.
            if (GUI.Button(Rects[Cnt++,0], ((RenrenorQualitySettings.QualityLevel == iii?"* ":string.Empty) + "Quality" + iii)))
            {
                GraphicSettings.SetQualityLevel (iii);
            }

        }
    }
}
